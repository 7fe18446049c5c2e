/*
 * Declares the delegate for configuration events, the severity levels for check messages and one
 * enum member per kind of configuration node. The HNNodeTypes names spell the element path with
 * underscores between levels. For example, DmsServer_FilesystemConnector matches
 * /DallemexConfiguration/DmsServer/FilesystemConnector.
 */
namespace HNConfiguration.Model
{
	public delegate void HNConfigurationEventHandler(object sender, HNConfigurationEventInfo info);
	/// <summary>
	/// Elements add these levels to checkInfos. An empty QueueDirectory is an Error, an unset To is
	/// a Warning, and a connector without watch folders is Info.
	/// </summary>
	public enum HNElementCheckInfoType {Error, Warning, Info};
	public enum HNNodeTypes
	{
		/// <summary>
		/// Members take implicit values from zero in declaration order, so inserting one shifts the
		/// value of every later member.
		/// </summary>
		Configuration,
		_Comment,
		DmsServer,
		DmsServer_DocumentManagementSystem,
		DmsServer_FilesystemConnector,
		DmsServer_FilesystemConnector_WatchFolder,
		Transmission,
		Transmission_EventRouter,
		Transmission_Soap,
		Transmission_Soap_Service,
		Transmission_FiniteStateMachine,
		PublishingServer,
		PublishingServer_BrokenLink,
		PublishingServer_KnowledgeTransformation,
		PublishingServer_KnowledgeTransformation_Failover, 
		PublishingServer_MasterIndex,
		PublishingServer_Smtp,
		PublishingServer_Smtp_Approval,
		PublishingServer_Smtp_Production,
		PublishingServer_Smtp_BrokenLink,
		PublishingServer_Converters,
		PublishingServer_Converters_Watermark,
		PublishingServer_Converters_SelectContentType,
		PublishingServer_Converters_SelectContentType_Case,
		PublishingServer_Converters_SelectContentType_Converter,
		PublishingServer_Publishers,
		PublishingServer_Publishers_Publisher,
		PublishingServer_Publishers_Publisher_ConstructionRules,
		PublishingServer_Publishers_Publisher_ConstructionRules_NativeResource,
		PublishingServer_Publishers_Publisher_ConstructionRules_NativeStartfile,
		PublishingServer_Publishers_Publisher_ConstructionRules_TransformedResource,
		PublishingServer_Publishers_Publisher_ConstructionRules_TransformedLinkInternal,
		PublishingServer_Publishers_Publisher_ConstructionRules_TransformedLinkExternal,
		PublishingServer_Publishers_Publisher_ConstructionRules_TransformedLinkExternal_Link,
		PublishingServer_Publishers_Publisher_ConstructionRules_TransformedPopup,
		PublishingServer_Transformers,
		PublishingServer_Databases,
		Unknown
	};
}
