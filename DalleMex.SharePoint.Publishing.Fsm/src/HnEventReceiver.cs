/*
 * Turns SharePoint item events (check-in, add, update, before-delete and a custom context event)
 * into publish or delete requests for a finite state machine helper. Each event override runs its
 * work under elevated privileges: it calls initialize, opens the site and web, reads list info,
 * and then decides between onPublish and onDelete. onPublish resolves a field mapping and a folder
 * path, then builds a request per file or list item with computeMetadata, configureMetadata and
 * WriteSPFields. The steps share state through instance fields, so each event must set them before
 * the helpers run, and each event disposes its web and site in its finally block.
 */
using System;
using System.IO;
using System.Web;
using Microsoft.SharePoint.Administration;

namespace DalleMex.SharePoint.Publishing.Fsm
{
	/// <summary>
	/// Handles item events; one event's working values live in the instance fields below. The
	/// fields are set in event order: spItemEventProperties, spSite, spWeb, list info, spListItem,
	/// then the folder values that onPublish fills.
	/// </summary>
	public class HnEventReceiver : Microsoft.SharePoint.SPItemEventReceiver
	{
		/// <summary>
		/// Category string passed to every HnLogger call in this class.
		/// </summary>
		private const string traceCategory = "HnEventReceiver";
		/// <summary>
		/// Static, so it is shared by every receiver instance in the process. initialize resets it
		/// from configuration each time. When true, the receiver also writes information entries to
		/// systemLog.
		/// </summary>
		public static bool IsTraceEnabled = false;

		/// <summary>
		/// Created in initialize; stays null when initialize fails before reaching it, and later
		/// calls on it would then throw.
		/// </summary>
		DalleMex.Common.HNSystemLog systemLog;
		/// <summary>
		/// Full path of WssFieldMapping.xml. HnContentClassMapping reads it to decide whether a
		/// list is enabled and which fields map to request properties.
		/// </summary>
		private string fieldMappingFile = "";
		/// <summary>
		/// Taken from the MasterIndexConnection attribute and passed to
		/// HNFiniteStateMachineUtilities.
		/// </summary>
		private string connectionString = "";

		/// <summary>
		/// Full URL of the current item (web URL plus item URL), set by onPublish and used to fetch
		/// the file or folder.
		/// </summary>
		private string afterUrl = "";
		private string webUrl = "";
		/// <summary>
		/// Hex string of the hash of the folder's absolute path. onPublish sets it, and
		/// computeMetadata copies it into Folder_ID.
		/// </summary>
		private string folderId = "";
		/// <summary>
		/// Colon-separated web-title path plus the item's URL segments, built by onPublish and
		/// copied into Folder_Path.
		/// </summary>
		private string folderPath = "";
		/// <summary>
		/// URL of the folder that holds the item; for a file, onPublish cuts the file name off.
		/// </summary>
		private string folderUrl = "";
		/// <summary>
		/// Server-relative path of the web, URL-decoded with the slashes trimmed.
		/// calculateFolderPath matches it against site collection names.
		/// </summary>
		private string absolutePath = "";

		/// <summary>
		/// Value of the maintain-external-publication field or its mapped default. It is set by
		/// maintainExternalPublication and later decides between "PublishMeta" and "Publish".
		/// </summary>
		private string mepValue = "";

		/// <summary>
		/// Only the opening tag of the list schema, closed as an empty element by getListInfo and
		/// sent as "listdefinitionxml" metadata.
		/// </summary>
		private string listDefinitionXml = "";
		/// <summary>
		/// ServerTemplate attribute value taken from the list schema, used to check in the mapping
		/// file whether the list is enabled.
		/// </summary>
		private string listDefinitionId = "";

		/// <summary>
		/// Name of the event being handled, used only in trace messages about ProcessSoapMessage.
		/// </summary>
		private string eventType = "";

		/// <summary>
		/// Default publish mode passed to the state machine helper unless the PublishMode attribute
		/// overrides it.
		/// </summary>
		private string fsmPublishMode = "createNewMainEntry";

		HnFieldProxy fieldProxy;
		HNFiniteStateMachineUtilities fsmUtilities;

		/// <summary>
		/// Item being processed. For context events it comes from GetItemByUniqueId; otherwise from
		/// GetItemById. onPublishListItem swaps it briefly for WriteSPFields.
		/// </summary>
		Microsoft.SharePoint.SPListItem		spListItem			= null;
		Microsoft.SharePoint.SPItemEventProperties	spItemEventProperties		= null;
		/// <summary>
		/// Opened inside the elevated delegate of each event and disposed in that event's finally
		/// block, together with spWeb.
		/// </summary>
		Microsoft.SharePoint.SPSite		spSite				= null;
		Microsoft.SharePoint.SPWeb		spWeb				= null;

		/// <summary>
		/// True for document libraries; set by onPublish, and by ItemDeleting from the item's
		/// object type.
		/// </summary>
		bool isFileEvent = false;
		bool isListEvent = false;
		/// <summary>
		/// Set by maintainExternalPublication when the item really has a non-empty value for the
		/// mapped field (not just the default).
		/// </summary>
		bool mepFieldExists = false;
		/// <summary>
		/// configureMetadata sets this to true when the mapping names any format field. Together
		/// with mepFieldExists it decides whether an item with no formats selected is deleted.
		/// </summary>
		bool isAnyFormatFieldSet = false;

		/// <summary>
		/// Set only by ContextEvent; switches off the maintain-external-publication and draft
		/// checks in onPublishFile and turns on the context overrides.
		/// </summary>
		bool isContextEvent = false;
		string contextSendTo = null;
		string contextContentType = null;
		string contextPublicationDate = null;
		string contextAction = null;
		/// <summary>
		/// Extra name/value pairs parsed from ReceiverData starting at the fifth entry; each is
		/// added to the request as metadata.
		/// </summary>
		System.Collections.Specialized.NameValueCollection contextAdditionalParameters = null;

		/// <summary>
		/// Reads dallemexconfig.xml from the LAYOUTS\dallemex folder, then sets up the system log
		/// and the state machine helper. Every event calls it first. Any failure is caught and
		/// reported, so the caller carries on with whatever fields were set before the failure, and
		/// systemLog or fsmUtilities can still be null.
		/// </summary>
		private void initialize()
		{
		    // Prefix for the failure text; the message of the caught exception and of each inner
		    // exception are appended to it below.
		    string errMessage = "Error initializing DalleMex Event Receiver due to:";
		    try
		    {
			    HnLogger.Verbose(traceCategory, ">initialize()");

			    System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();

			    // GetGenericSetupPath resolves a folder below the SharePoint install directory, so
			    // the configuration must sit under TEMPLATE\LAYOUTS\dallemex on each server.
			    string configurationFile = System.IO.Path.Combine(Microsoft.SharePoint.Utilities.SPUtility.GetGenericSetupPath(@"TEMPLATE\LAYOUTS\dallemex"), "dallemexconfig.xml");
			    // The file is opened read-only but lets other processes read, write or delete it
			    // at the same time. The using block closes the stream once the document is loaded.
			    using (FileStream stream = new FileStream(configurationFile, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
			    {
				    xmlDocument.Load(stream);
			    }

			    // When this node is missing, xmlNode is null and the next attribute access throws.
			    // The catch below handles it and the remaining fields keep their defaults.
			    System.Xml.XmlNode xmlNode = xmlDocument.SelectSingleNode("/DallemexConfiguration/Transmission/FiniteStateMachine");

			    string logName = null;
			    // Lookup order: the FiniteStateMachine node first, then its parent Transmission
			    // node, then the fixed name "LogDalleMex".
			    if (xmlNode.Attributes["EventLogName"] != null) logName = xmlNode.Attributes["EventLogName"].Value;
			    if (string.IsNullOrEmpty(logName) && xmlNode.ParentNode.Attributes["EventLogName"] != null) logName = xmlNode.ParentNode.Attributes["EventLogName"].Value;
			    if (string.IsNullOrEmpty(logName)) logName = "LogDalleMex";
			    HnLogger.Verbose(traceCategory, string.Format("EventLogName: {0}", logName));

			    // Tracing is reset first so a bad level leaves it off. Only level 9 turns it on:
			    // "9" gives true, "1" gives false, and "x" makes int.Parse throw, which is
			    // swallowed and leaves false.
			    HnEventReceiver.IsTraceEnabled = false;
			    try
			    {
				    string eventLogLevelString = null;
				    if (xmlNode.Attributes["EventLogLevel"] != null) eventLogLevelString = xmlNode.Attributes["EventLogLevel"].Value;
				    if (string.IsNullOrEmpty(eventLogLevelString) && xmlNode.ParentNode.Attributes["EventLogLevel"] != null) eventLogLevelString = xmlNode.ParentNode.Attributes["EventLogLevel"].Value;
				    if (string.IsNullOrEmpty(eventLogLevelString)) eventLogLevelString = "1";
				    HnEventReceiver.IsTraceEnabled = int.Parse(eventLogLevelString) == 9;
			    }
			    catch {}
			    HnLogger.Verbose(traceCategory, string.Format("IsTraceEnabled: {0}", HnEventReceiver.IsTraceEnabled));

			    // The log is created before the optional settings below so they can be traced to
			    // it.
			    systemLog = new DalleMex.Common.HNSystemLog(logName, "HnFsmEventReceiver");

			    // PublishMode is optional; without it the field keeps "createNewMainEntry".
			    if (xmlNode.Attributes["PublishMode"] != null) fsmPublishMode = xmlNode.Attributes["PublishMode"].Value;
			    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(string.Format("fsmPublishMode: '{0}'", fsmPublishMode));

			    // ExcludedMetaDataNames is a static property on HNMainEntry, so the value set here
			    // applies process-wide and not just to this receiver.
			    if (xmlNode.Attributes["ExcludedMetaDataNames"] != null) DalleMex.SharePoint.Publishing.Fsm.MasterIndexDatabase.HNMainEntry.ExcludedMetaDataNames = xmlNode.Attributes["ExcludedMetaDataNames"].Value;
			    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(string.Format("fsmExcludedMetaDataNames: '{0}'", DalleMex.SharePoint.Publishing.Fsm.MasterIndexDatabase.HNMainEntry.ExcludedMetaDataNames));

			    // The MasterIndexConnection attribute is required: when it is missing, .Value on
			    // null throws, the catch below runs, and fsmUtilities is never created.
			    connectionString = xmlNode.Attributes["MasterIndexConnection"].Value;
			    // The trace shows only whether a connection string is set ("***"), never its text.
			    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(string.Format("connectionString: '{0}'", string.IsNullOrEmpty(connectionString) ? "" : "***"));

			    // Only the path is stored here; the file is read later through
			    // HnContentClassMapping.
			    fieldMappingFile = System.IO.Path.Combine(Microsoft.SharePoint.Utilities.SPUtility.GetGenericSetupPath(@"TEMPLATE\LAYOUTS\dallemex"), "WssFieldMapping.xml");
			    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(string.Format("fieldMappingFile: '{0}'", fieldMappingFile));

			    // The helper is created last, after systemLog, so its SystemLog can be assigned at
			    // once.
			    fsmUtilities = new HNFiniteStateMachineUtilities(connectionString, fsmPublishMode);
			    fsmUtilities.SystemLog = systemLog;
		    }
		    catch (Exception ex)
		    {
			    HnLogger.Warning(traceCategory, string.Format("Failed to initialize event receiver: {0}", ex.Message));

			    errMessage = errMessage + Environment.NewLine + ex.Message;
			    // Each inner exception's message is appended directly after the previous one, down
			    // to the innermost exception.
			    while (ex.InnerException != null)
			    {
				    errMessage += ex.InnerException.Message;
				    ex = ex.InnerException;
			    }
    
			    // When the event properties are already known, the message is reported through
			    // them. Otherwise it goes to the Windows Application log, and any failure to write
			    // there is ignored.
			    if (spItemEventProperties != null)
				    spItemEventProperties.ErrorMessage = errMessage;
			    else
			    {
				    try
				    {
					    System.Diagnostics.EventLog eventLog = new System.Diagnostics.EventLog("Application");
					    eventLog.Source = "HnFsmEventReceiver";
					    eventLog.WriteEntry(errMessage, System.Diagnostics.EventLogEntryType.Error);
				    }
				    catch {}
			    }
		    }
		    finally
		    {
			    HnLogger.Verbose(traceCategory, "<initialize()");
		    }
		}

		/// <summary>
		/// Handles the custom context event. ReceiverData holds
		/// "contentType;publicationDate;sendTo;action;name=value;...", and only file items are
		/// processed.
		/// </summary>
		public override void ContextEvent(Microsoft.SharePoint.SPItemEventProperties properties)
		{
		    // The delegate is built first and then run under RunWithElevatedPrivileges. Because
		    // spSite is created inside it, the site and web are opened under the elevated
		    // identity.
		    Microsoft.SharePoint.SPSecurity.CodeToRunElevated restoreSecurityContext = null;
		    try
		    {
		    	    if (restoreSecurityContext == null)
		    	    {
				    restoreSecurityContext = delegate()
				    {
					    HnLogger.Information(traceCategory, ">event ContextEvent()");

					    initialize();

					    eventType = "ContextEvent";

					    HnLogger.Information(traceCategory, string.Format("ContextEvent: '{0}'", properties.ReceiverData));
					    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(string.Format("ReceiverData: '{0}'", properties.ReceiverData));

					    this.spItemEventProperties		= properties;
					    this.spSite				= new Microsoft.SharePoint.SPSite(properties.SiteId);
					    // For a context event, the web is found by ContextId and the list by
					    // ContextCollectionId, not by ListId.
					    this.spWeb				= spSite.OpenWeb(properties.Context.ContextId);
    
					    Microsoft.SharePoint.SPList spList = spWeb.Lists[properties.Context.ContextCollectionId];
					    if (spList == null) return;
					    // List info must be read before onPublish or onDelete, which use
					    // listDefinitionId and listDefinitionXml.
					    getListInfo(spList);

					    this.spListItem = spList.GetItemByUniqueId(properties.Context.ContextObjectId);

					    // Folders and plain list items are skipped; only file items go on.
					    if (spList != null && spListItem != null && spListItem.FileSystemObjectType == Microsoft.SharePoint.SPFileSystemObjectType.File)
					    {
						    isContextEvent = true;

						    string receiverData = properties.ReceiverData;
						    // Empty ReceiverData returns after isContextEvent is already set, and
						    // neither publish nor delete runs.
						    if (string.IsNullOrEmpty(receiverData)) return;
						    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(string.Format("Context event receiver data: '{0}'", receiverData));
						    // Example: "Report;;team;delete;Region=North;Draft" gives content type
						    // "Report", an empty publication date, send-to "team", action
						    // "delete", and the additional parameters Region=North and
						    // AdditionalMetaData_2=Draft.
						    string[] receiverDataValues = receiverData.Split(';');

						    contextContentType		= (receiverDataValues.Length > 0 ? receiverDataValues[0] : null);
						    contextPublicationDate	= (receiverDataValues.Length > 1 ? receiverDataValues[1] : null);
						    contextSendTo		= (receiverDataValues.Length > 2 ? receiverDataValues[2] : null);
						    // Only a fourth entry equal to "delete" (in any case) selects
						    // deletion; a missing or other value selects "publish".
						    contextAction		= (receiverDataValues.Length > 3 && string.Equals(receiverDataValues[3], "delete", StringComparison.CurrentCultureIgnoreCase) ? "delete" : "publish");

						    contextAdditionalParameters = new System.Collections.Specialized.NameValueCollection();
						    // Entries from index 4 on are extra metadata. Index 4 is numbered 1 in
						    // the default names and traces.
						    for (int i = 4; i < receiverDataValues.Length; i++)
						    {
							    string name = null;
							    string value = receiverDataValues[i];
							    // Text before the first '=' is the name and the rest is the value.
							    // "a=b=c" gives name "a" and value "b=c".
							    int nameIndex = value.IndexOf('=');
							    if (nameIndex >= 0)
							    {
								    name = value.Substring(0, nameIndex);
								    value = value.Substring(name.Length + 1);
							    }
							    // An entry without '=' or with an empty name, such as "=x", gets a
							    // generated name, for example AdditionalMetaData_1 for index 4.
							    if (string.IsNullOrEmpty(name)) name = string.Format("AdditionalMetaData_{0}", i - 3);
							    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(string.Format("Additional parameter[{0}]: metadata[{1}]='{2}'", i - 3, name, value));
							    contextAdditionalParameters.Add(name, value);
						    }

						    switch (contextAction)
						    {
							    case "delete":	onDelete(); break;
							    default:		onPublish(); break;
						    }
					    }
				    };
			    }
			    // Exceptions from inside the delegate come back through this call and are caught
			    // below.
			    Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(restoreSecurityContext);
		    }
		    catch (Exception ex)
		    {
			    // Errors go to systemLog when it exists; otherwise to the event's ErrorMessage;
			    // otherwise nowhere.
			    if (systemLog != null)
				    systemLog.CreateError("Error: " + ex.Message + ex.StackTrace);
			    else if (spItemEventProperties != null)
				    spItemEventProperties.ErrorMessage = "Error: " + ex.Message;
		    }
		    finally
		    {
			    // The exit trace is wrapped so that a null systemLog cannot stop the disposal
			    // below.
			    try
			    {
				    HnLogger.Information(traceCategory, "<ContextEvent()");
				    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation("<ContextEvent()");
			    }
			    catch {}

			    // The web is disposed before the site that opened it, and both fields are cleared.
			    if (spWeb != null)
			    {
				    spWeb.Dispose();
				    spWeb = null;
			    }
			    if (spSite != null)
			    {
				    spSite.Dispose();
				    spSite = null;
			    }
		    }
		}

		/// <summary>
		/// Publishes a document when it is checked in, provided the library is enabled in the
		/// mapping file and, if moderated, the item is approved.
		/// </summary>
		public override void ItemCheckedIn(Microsoft.SharePoint.SPItemEventProperties properties)
		{
		    Microsoft.SharePoint.SPSecurity.CodeToRunElevated restoreSecurityContext = null;
		    try
		    {
		    	    if (restoreSecurityContext == null)
		    	    {
				    restoreSecurityContext = delegate()
				    {
					    HnLogger.Information(traceCategory, ">event ItemCheckedIn()");

					    initialize();

					    eventType = "ItemCheckedIn";

					    HnLogger.Information(traceCategory, string.Format("ItemCheckedIn: '{0}'", properties.AfterUrl));
					    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(string.Format("ItemCheckedIn: '{0}'", properties.AfterUrl));
    
					    this.spItemEventProperties		= properties;
					    this.spSite				= new Microsoft.SharePoint.SPSite(properties.SiteId);
					    this.spWeb				= spSite.OpenWeb(properties.RelativeWebUrl);
    
					    Microsoft.SharePoint.SPList spList = spWeb.Lists[properties.ListId];
					    if (spList == null) return;
					    getListInfo(spList);

					    // Only document libraries with a real item ID go on; generic lists are
					    // ignored on check-in.
					    if (spList != null && spList.BaseType == Microsoft.SharePoint.SPBaseType.DocumentLibrary && properties.ListItemId > 0)
					    {
						    // IsListEnabled looks up the list template ID and title in the mapping
						    // file; a list that is not listed produces no request.
						    if (!HnContentClassMapping.IsListEnabled(listDefinitionId, spList.Title, fieldMappingFile, systemLog)) return;

						    spListItem = spList.GetItemById(properties.ListItemId);
						    if (spListItem != null)
						    {
							    // In a moderated library a pending or rejected check-in produces
							    // nothing; approval later raises an update that ItemUpdated
							    // handles.
							    if (spList.EnableModeration && spListItem.ModerationInformation.Status != Microsoft.SharePoint.SPModerationStatusType.Approved) return;
							    onPublish();
						    }
					    }
				    };
			    }
			    Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(restoreSecurityContext);
		    }
		    catch (Exception ex)
		    {
			    if (systemLog != null)
				    systemLog.CreateError("Error: " + ex.Message + ex.StackTrace);
			    else if (spItemEventProperties != null)
				    spItemEventProperties.ErrorMessage = "Error: " + ex.Message;
		    }
		    finally
		    {
			    try
			    {
				    HnLogger.Information(traceCategory, "<ItemCheckedIn()");
				    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation("<ItemCheckedIn()");
			    }
			    catch {}

			    if (spWeb != null)
			    {
				    spWeb.Dispose();
				    spWeb = null;
			    }
			    if (spSite != null)
			    {
				    spSite.Dispose();
				    spSite = null;
			    }
		    }
		}

		/// <summary>
		/// Publishes a new item when the list is enabled and the item is already in a publishable
		/// state.
		/// </summary>
		public override void ItemAdded(Microsoft.SharePoint.SPItemEventProperties properties)
		{
		    Microsoft.SharePoint.SPSecurity.CodeToRunElevated restoreSecurityContext = null;
		    try
		    {
		    	    if (restoreSecurityContext == null)
		    	    {
				    restoreSecurityContext = delegate()
				    {
					    HnLogger.Information(traceCategory, ">event ItemAdded()");

					    initialize();

					    eventType = "ItemAdded";

					    HnLogger.Information(traceCategory, string.Format("ItemAdded: '{0}'", properties.AfterUrl));
					    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(string.Format("ItemAdded: '{0}'", properties.AfterUrl));
    
					    // This check runs before the site is opened, so there is nothing to
					    // dispose on this early return.
					    if (properties.ListItem == null) return;

					    this.spItemEventProperties		= properties;
					    this.spSite				= new Microsoft.SharePoint.SPSite(properties.SiteId);
					    this.spWeb				= spSite.OpenWeb(properties.RelativeWebUrl);
    
					    Microsoft.SharePoint.SPList spList = spWeb.Lists[properties.ListId];
					    if (spList == null) return;
					    getListInfo(spList);

					    if (spList != null && properties.ListItemId > 0)
					    {
						    this.spListItem = spList.GetItemById(properties.ListItemId);
						    if (this.spListItem != null)
						    {
							    HnLogger.Verbose(traceCategory, string.Format("listDefinitionId: '{0}'; listTitle: '{1}'", listDefinitionId, spList.Title));
							    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(string.Format("listDefinitionId: '{0}'; listTitle: '{1}'", listDefinitionId, spList.Title));
							    if (!HnContentClassMapping.IsListEnabled(listDefinitionId, spList.Title, fieldMappingFile, systemLog)) return;
							    HnLogger.Verbose(traceCategory, string.Format("ForceCheckout: '{0}'; EnableModeration: '{1}'; IsApproved: '{2}'", spList.ForceCheckout, spList.EnableModeration, (spListItem.ModerationInformation != null && spListItem.ModerationInformation.Status == Microsoft.SharePoint.SPModerationStatusType.Approved)));
							    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(string.Format("ForceCheckout: '{0}'; EnableModeration: '{1}'; IsApproved: '{2}'", spList.ForceCheckout, spList.EnableModeration, (spListItem.ModerationInformation != null && spListItem.ModerationInformation.Status == Microsoft.SharePoint.SPModerationStatusType.Approved)));
							    // Because && binds tighter than ||, this reads as (library and (no
							    // forced checkout and no moderation, or approved)) or generic
							    // list. Generic list items are therefore always published when
							    // they are added.
							    if (spList.BaseType == Microsoft.SharePoint.SPBaseType.DocumentLibrary && ((!spList.ForceCheckout && !spList.EnableModeration) || (spListItem.ModerationInformation != null && spListItem.ModerationInformation.Status == Microsoft.SharePoint.SPModerationStatusType.Approved)) || spList.BaseType == Microsoft.SharePoint.SPBaseType.GenericList)
							    {
								    onPublish();
							    }
						    }
					    }
					    return;
				    };
			    }
			    Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(restoreSecurityContext);
		    }
		    catch (Exception ex)
		    {
			    try
			    {
				    HnLogger.Error(traceCategory, "Failed to process ItemAdded: " + ex.Message);
			    }
			    catch {}
			    
			    if (systemLog != null)
				    systemLog.CreateError("Error: " + ex.Message + ex.StackTrace);
			    else if (spItemEventProperties != null)
				    spItemEventProperties.ErrorMessage = "Error: " + ex.Message;
		    }
		    finally
		    {
			    try
			    {
				    HnLogger.Information(traceCategory, "<ItemAdded()");
				    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation("<ItemAdded()");
			    }
			    catch {}
			    
			    if (spWeb != null)
			    {
				    spWeb.Dispose();
				    spWeb = null;
			    }
			    if (spSite != null)
			    {
				    spSite.Dispose();
				    spSite = null;
			    }
		    }
		}

		/// <summary>
		/// Publishes on property or content updates, following rules that combine moderation,
		/// versioning and forced checkout.
		/// </summary>
		public override void ItemUpdated(Microsoft.SharePoint.SPItemEventProperties properties)
		{
		    Microsoft.SharePoint.SPSecurity.CodeToRunElevated restoreSecurityContext = null;
		    try
		    {
		    	    if (restoreSecurityContext == null)
		    	    {
				    restoreSecurityContext = delegate()
				    {
					    HnLogger.Information(traceCategory, ">event ItemUpdated()");

					    initialize();

					    eventType = "ItemUpdated";

					    HnLogger.Information(traceCategory, string.Format("ItemUpdated: '{0}'", properties.AfterUrl));
					    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(string.Format("ItemUpdated: '{0}'", properties.AfterUrl));

					    // When the checked-out-by property goes from set to empty, the update came
					    // from a check-in. ItemCheckedIn handles that case, so it is skipped here.
					    if (properties.AfterProperties["vti_sourcecontrolcheckedoutby"] == null && properties.BeforeProperties["vti_sourcecontrolcheckedoutby"] != null)
					    {
						    HnLogger.Information(traceCategory, "Event was  caused by check-in and therefore skipped");
						    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation("Event was  caused by check-in and therefore skipped");
						    return;
					    }

					    if (properties.ListItem == null) return;
					    this.spItemEventProperties		= properties;
					    this.spSite				= new Microsoft.SharePoint.SPSite(properties.SiteId);
					    this.spWeb				= spSite.OpenWeb(properties.RelativeWebUrl);
    
					    Microsoft.SharePoint.SPList spList = spWeb.Lists[properties.ListId];
					    if (spList == null) return;
					    getListInfo(spList);

					    if (spList != null && properties.ListItemId > 0)
					    {
						    // Lists that are neither document libraries nor generic lists never
						    // produce requests.
						    if (spList.BaseType != Microsoft.SharePoint.SPBaseType.DocumentLibrary && spList.BaseType != Microsoft.SharePoint.SPBaseType.GenericList) return;

						    this.spListItem = spList.GetItemById(properties.ListItemId);
						    if (this.spListItem != null)
						    {
							    if (!HnContentClassMapping.IsListEnabled(listDefinitionId, spList.Title, fieldMappingFile, systemLog)) return;

							    bool isFileBaseType = (spList.BaseType == Microsoft.SharePoint.SPBaseType.DocumentLibrary);
							    bool forceCheckout = spList.ForceCheckout;
							    bool enableModeration = spList.EnableModeration;
							    // Gives "none" when versioning is off, "minormajor" when minor
							    // versions are on, and "major" otherwise.
							    string versioningMode = (!spList.EnableVersioning ? "none" : (spList.EnableMinorVersions ? "minormajor" : "major"));
							    // True when checkout is not forced or the file is currently not
							    // checked out.
							    bool isCheckedIn = (!forceCheckout || (spListItem.File != null && spListItem.File.CheckOutType == Microsoft.SharePoint.SPFile.SPCheckOutType.None));
							    bool isApproved = (spListItem.ModerationInformation != null && spListItem.ModerationInformation.Status == Microsoft.SharePoint.SPModerationStatusType.Approved);

							    if (isFileBaseType)
							    {
								    // Moderated library: with versioning, only an approved item is
								    // published here; without versioning, the switch does nothing.
								    if (enableModeration)
								    {
									    switch (versioningMode)
									    {
										    case "none": break;
										    case "minormajor":
										    case "major": if (!isApproved) break; onPublish(); break;
									    }
								    }
								    else
								    {
									    // Unmoderated library. In minormajor mode, forced checkout
									    // publishes only once the file is checked in. In major
									    // mode, forced checkout publishes nothing. In none mode,
									    // only libraries without forced checkout are published.
									    switch (versioningMode)
									    {
										    case "minormajor":
											    if (forceCheckout)
											    {
												    if (!isCheckedIn) break; // do not publish if file was only checkout (SPFile.Ver is already updated)
												    onPublish(); 
												    break;
											    }
											    onPublish();
											    break;
										    case "major": if (forceCheckout) break; onPublish(); break;  // do not publish SPFile.Ver=major again if file was just checkout
										    default: if (!forceCheckout) onPublish(); break;
									    }
								    }
							    }

							    // This part runs after the switch whatever it did. For libraries
							    // it returns when the file is still checked out under forced
							    // checkout, or, without forced checkout, when the list is not
							    // moderated or the item is approved. Generic lists always reach
							    // onPublish here.
							    if (isFileBaseType)
							    {
								    if (forceCheckout && !isCheckedIn) return;  // do not publish if file was only checkout (SPFile.Ver is already updated)
							    }
							    if (isFileBaseType && !forceCheckout)
							    {
								    if (!enableModeration || isApproved) return;
							    }
							    onPublish();
						    }
					    }
					    return;
				    };
			    }
			    Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(restoreSecurityContext);
		    }
		    catch (Exception ex)
		    {
			    if (systemLog != null)
				    systemLog.CreateError("Error: " + ex.Message + ex.StackTrace);
			    else if (spItemEventProperties != null)
				    spItemEventProperties.ErrorMessage = "Error: " + ex.Message;

			    // The error also goes to the LogDalleMex event log, including the messages of
			    // inner exceptions.
			    LogError(ex);
		    }
		    finally
		    {
			    try
			    {
				    HnLogger.Information(traceCategory, "<ItemUpdated()");
				    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation("<ItemUpdated()");
			    }
			    catch {}

			    if (spWeb != null)
			    {
				    spWeb.Dispose();
				    spWeb = null;
			    }
			    if (spSite != null)
			    {
				    spSite.Dispose();
				    spSite = null;
			    }
		    }
		}

		/// <summary>
		/// Runs before the delete takes effect, so the item and its folder can still be read to
		/// build delete requests.
		/// </summary>
		public override void ItemDeleting(Microsoft.SharePoint.SPItemEventProperties properties)
		{
		    Microsoft.SharePoint.SPSecurity.CodeToRunElevated restoreSecurityContext = null;
		    try
		    {
		    	    if (restoreSecurityContext == null)
		    	    {
				    restoreSecurityContext = delegate()
				    {
					    HnLogger.Information(traceCategory, ">event ItemDeleting()");

					    initialize();

					    eventType = "ItemDeleting";

					    HnLogger.Information(traceCategory, string.Format("ItemDeleting: '{0}'", properties.BeforeUrl));
					    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(string.Format("ItemDeleting: '{0}'", properties.BeforeUrl));

					    this.spItemEventProperties		= properties;
					    this.spSite				= new Microsoft.SharePoint.SPSite(properties.SiteId);
					    this.spWeb				= spSite.OpenWeb(properties.RelativeWebUrl);
    
					    Microsoft.SharePoint.SPList spList = spWeb.Lists[properties.ListId];
					    if (spList == null) return;
					    getListInfo(spList);

					    // The item must still be reachable through the event properties, because
					    // onDelete reads its UniqueId and Folder from there.
					    if (spList != null && properties.ListItem != null)
					    {
						    if (!HnContentClassMapping.IsListEnabled(listDefinitionId, spList.Title, fieldMappingFile, systemLog)) return;

						    if (spList.BaseType == Microsoft.SharePoint.SPBaseType.DocumentLibrary || spList.BaseType == Microsoft.SharePoint.SPBaseType.GenericList)
						    {
							    this.spListItem = spList.GetItemById(properties.ListItemId);
							    // onPublish does not run for deletes, so the web URL that onDelete
							    // needs for folder IDs is set here.
							    this.webUrl = properties.WebUrl;
							    this.isFileEvent = (properties.ListItem.FileSystemObjectType == Microsoft.SharePoint.SPFileSystemObjectType.File);
							    onDelete();
						    }
					    }
					    return;
				    };
			    }
			    Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(restoreSecurityContext);
		    }
		    catch (Exception ex)
		    {
			    if (systemLog != null)
				    systemLog.CreateError("Error: " + ex.Message);
			    else if (spItemEventProperties != null)
				    spItemEventProperties.ErrorMessage = "Error: " + ex.Message;
		    }
		    finally
		    {
			    try
			    {
				    HnLogger.Information(traceCategory, "<ItemDeleting()");
				    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation("<ItemDeleting()");
			    }
			    catch {}

			    if (spWeb != null)
			    {
				    spWeb.Dispose();
				    spWeb = null;
			    }
			    if (spSite != null)
			    {
				    spSite.Dispose();
				    spSite = null;
			    }
		    }
		}

		/// <summary>
		/// Resolves the content class, the field mapping and the folder data for spListItem. It
		/// then publishes a single file or list item, or each entry of a folder.
		/// </summary>
		void onPublish()
		{
		    try
		    {
			    HnLogger.Information(traceCategory, ">onPublish()");
			    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(">onPublish()");

			    // webUrl is set from the opened web; computeMetadata and the folder IDs below
			    // build on it.
			    webUrl = this.spWeb.Url;

			    string defaultContentClass = "";
			    // For a context event, the content type from ReceiverData becomes the default
			    // class, falling back to the list title. Other events use the list title.
			    if (isContextEvent)
			    {
				    defaultContentClass = contextContentType;
				    if (string.IsNullOrEmpty(defaultContentClass))
				    {
					    defaultContentClass = spWeb.Lists[spItemEventProperties.Context.ContextCollectionId].Title;
				    }
				    // Example: web path "/sites/team/sub" becomes "sites/team/sub" after URL
				    // decoding and the trim below.
				    absolutePath = HttpUtility.UrlDecode(new Uri(webUrl).AbsolutePath);
			    }
			    else
			    {
				    defaultContentClass = spWeb.Lists[spItemEventProperties.ListId].Title;
				    absolutePath = HttpUtility.UrlDecode(new Uri(spItemEventProperties.WebUrl).AbsolutePath);
			    }
			    absolutePath = absolutePath.Trim(new char[] { '/' });

			    // This local variable shadows the folderPath field. The field is set further down
			    // from it, with the item URL appended.
			    string folderPath = calculateFolderPath();
			    // First tries a mapping section named after the item's content type, and then the
			    // default class with the default flag on. When neither is found, nothing is
			    // published.
			    HnContentClassMapping folderMapping = HnContentClassMapping.ParseFromFile(spListItem.ContentType.Name, folderPath, fieldMappingFile, false, systemLog);
			    if (folderMapping == null) folderMapping = HnContentClassMapping.ParseFromFile(defaultContentClass, folderPath, fieldMappingFile, true, systemLog);
			    if (folderMapping == null)
			    {
				    systemLog.CreateWarning("Unable to find matching library or default library section in the field mapping file.");
				    return;
			    }

			    isFileEvent = (spListItem.ParentList.BaseType == Microsoft.SharePoint.SPBaseType.DocumentLibrary);
			    isListEvent = (spListItem.ParentList.BaseType == Microsoft.SharePoint.SPBaseType.GenericList);
			    this.afterUrl = webUrl + "/" + spListItem.Url;
			    // Example: "Root:Dept:Team" with item URL "Shared Documents/Reports/a.docx" gives
			    // "Root:Dept:Team:Shared Documents:Reports:a.docx".
			    this.folderPath = folderPath + ":" + spListItem.Url.Replace("/", ":").Trim(new char[] { ':' });
			    this.folderUrl = webUrl + "/" + spListItem.Url;
			    // For a file, the URL is cut back to its containing folder; a folder item keeps
			    // its own URL.
			    if (spListItem.FileSystemObjectType == Microsoft.SharePoint.SPFileSystemObjectType.File)
			    {
				    this.folderUrl = this.folderUrl.Substring(0, this.folderUrl.LastIndexOf("/"));
			    }
			    // The hex hash of the folder's absolute path, formed the same way as in
			    // deleteFolderAndSubFolders, so later folder deletes carry the same ID.
			    this.folderId = (new Uri(folderUrl)).AbsolutePath.GetHashCode().ToString("x");

			    if (spListItem.FileSystemObjectType == Microsoft.SharePoint.SPFileSystemObjectType.File)
			    {
				    if (isFileEvent)
				    {
					    Microsoft.SharePoint.SPFile spFile = spWeb.GetFile(afterUrl);
					    onPublishFile(spFile, folderMapping, defaultContentClass);
				    }
				    else
				    {
					    // A file-type item outside a document library is published as a list item.
					    onPublishListItem(spListItem, folderMapping, defaultContentClass);
				    }
			    }
			    else if (spListItem.FileSystemObjectType == Microsoft.SharePoint.SPFileSystemObjectType.Folder)
			    {
				    Microsoft.SharePoint.SPFolder spFolder = spWeb.GetFolder(afterUrl);

				    if (isFileEvent)
				    {
					    // A folder in a library publishes each file directly in it, skipping files
					    // under long-term checkout. Subfolders are not visited.
					    foreach (Microsoft.SharePoint.SPFile spFile in spFolder.Files)
					    {
						    if (spFile.CheckOutStatus != Microsoft.SharePoint.SPFile.SPCheckOutStatus.LongTerm)
						    {
							    onPublishFile(spFile, folderMapping, defaultContentClass);
						    }
					    }
				    }
				    else
				    {
					    foreach (Microsoft.SharePoint.SPListItem folderItem in spFolder.Item.ListItems)
					    {
						    onPublishListItem(folderItem, folderMapping, defaultContentClass);
					    }
				    }
			    }
		    }
		    catch (Exception ex)
		    {
			    // Any failure ends publishing for this event with one error entry; the caller does
			    // not see it.
			    systemLog.CreateError("Unexpected error occured in OnPublish() method:" + Environment.NewLine + ex.Message);
		    }
		    finally
		    {
			    HnLogger.Information(traceCategory, "<onPublish()");
			    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation("<onPublish()");
		    }
		}

		/// <summary>
		/// Builds a Publish or PublishMeta request for one file and passes it to the state machine.
		/// The fieldProxy reads from the item of the spFile argument.
		/// </summary>
		void onPublishFile(Microsoft.SharePoint.SPFile spFile, HnContentClassMapping mapping, string defaultContentClass)
		{
		    try
		    {
			    this.fieldProxy = new HnFieldProxy(spFile.Item);

			    // For context events the user's choice comes from ReceiverData, so the
			    // maintain-external-publication field is not checked.
			    if (!isContextEvent)
			    {
				    if (!maintainExternalPublication(mapping, defaultContentClass))
				    {
					    HnLogger.Verbose(traceCategory, "External publication will not be maintained.");
					    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation("External publication will not be maintained.");
					    return;
				    }
			    }

			    // When the field value equals the mapping's meta-only value (case-insensitive),
			    // only metadata is published, under the element name "PublishMeta".
			    string soapElementName = (!string.IsNullOrEmpty(mepValue) && mepValue.ToLower() == mapping.Fields.MaintainExternalPublication.MetaOnlyValue.ToLower()) ? "PublishMeta" : "Publish";

			    // Unless it is a context event or the mapping allows drafts, a minor version such
			    // as 1.2 is not published; 2.0 is.
			    if (!isContextEvent && !mapping.PublishDrafts && spFile.MinorVersion != 0)
			    {
				    HnLogger.Verbose(traceCategory, string.Format("No context event, drafts will not be published and the minor version is {0}.", spFile.MinorVersion));
				    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(string.Format("No context event, drafts will not be published and the minor version is {0}.", spFile.MinorVersion));
				    return;
			    }

			    DalleMex.Common.HNDmsApi publish = new DalleMex.Common.HNDmsApi(soapElementName, "SharePoint", this.systemLog, false);
			    computeMetadata(spFile, publish, mapping, defaultContentClass);

			    // Errors here are ignored, and the defaults below are applied again, because a
			    // throw inside configureMetadata skips its own closing defaults.
			    try
			    {
				    configureMetadata(publish, mapping, defaultContentClass);
			    }
			    catch {}

			    if (publish.Doc_Type.IsNull || (string)publish.Doc_Type == "")
			    {
				    publish.Doc_Type = defaultContentClass;
			    }
			    if (publish.Pub_Title.IsNull || string.IsNullOrEmpty(publish.Pub_Title.Value.Trim()))
			    {
				    // Example: Source_Filename "Report.docx" gives the title "Report".
				    publish.Pub_Title = System.IO.Path.GetFileNameWithoutExtension(publish.Source_Filename.Value);
			    }
			    if (publish.Document_Title.IsNull || (string)publish.Document_Title == "")
			    {
				    publish.Document_Title = System.IO.Path.GetFileNameWithoutExtension((string)publish.Source_Filename);
			    }

			    if (isContextEvent)
			    {
				    if (!string.IsNullOrEmpty(contextPublicationDate))
				    {
					    try 
					    { 
						    // The date must match "yyyy-MM-dd HH:mm:ss" exactly in invariant
						    // culture; any other text leaves the request date unchanged.
						    publish.Request_Publication_Date = System.DateTime.ParseExact(contextPublicationDate, "yyyy-MM-dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
					    }
					    catch {}
				    }
				    if (!string.IsNullOrEmpty(contextSendTo)) 
				    { 
					    publish.Notification_Email_App = contextSendTo;
				    }
    
				    // Context parameters are added as plain metadata after the mapped fields.
				    for (int i = 0, count = contextAdditionalParameters.Count; i < count; i++)
				    {
					    publish.AddMetaData(contextAdditionalParameters.GetKey(i), contextAdditionalParameters[i]);
				    }
			    }

			    // if there is no Substance_Format field, then publication format metadata fields are used for decision
			    if (!mepFieldExists && isAnyFormatFieldSet)
			    {
				    // Deletion applies only when the mapping names format fields and the item has
				    // no maintain-external-publication value. A context "publish", or any single
				    // format flag being true, keeps the publication; otherwise it is deleted.
				    bool delete = true;
				    if (contextAction == "publish") delete = false;
				    if (delete && publish.Source_Format.Value) delete = false;
				    if (delete && publish.HTML_Format.Value) delete = false;
				    if (delete && publish.PDF_Format.Value) delete = false;
				    if (delete && publish.PDFA_Format.Value) delete = false;
				    if (delete && publish.Flash_Format.Value) delete = false;
				    if (delete && publish.Transformed_Format.Value) delete = false;
				    if (delete && publish.Audio_Format.Value) delete = false;

				    if (delete == true)
				    {
					    HnLogger.Verbose(traceCategory, "No conversion formats selected. Publication will be deleted");
					    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation("No conversion formats selected. Publication will be deleted");
					    onDelete();
					    return;
				    }
			    }

			    // Every non-empty item field is added as typed metadata after the mapped
			    // properties are set.
			    WriteSPFields(publish);
			    try
			    {
				    // Size, last-modified time and modifier are added as metadata. If one of them
				    // fails, it and the ones after it are skipped without an error.
				    publish.AddMetaData("hnfilelength", spFile.Length.ToString(), "int64");
				    // "HH" is the 24-hour clock, so 13:30 and 01:30 give different text.
				    publish.AddMetaData("hnfiletimelastmodified", spFile.TimeLastModified.ToString("yyyy-MM-dd HH:mm:ss"), "datetime");
				    publish.AddMetaData("hnfilemodifiedby", spFile.ModifiedBy.Name, "name");
			    }
			    catch {}
			    // CopyMetaData runs after the last metadata is added and before the SOAP message
			    // is passed to the state machine.
			    publish.CopyMetaData();

			    HnLogger.Verbose(traceCategory, string.Format("ProcessSoapMessage [{0}, {1}]", eventType, soapElementName));
			    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(string.Format("ProcessSoapMessage [{0}, {1}]", eventType, soapElementName));

			    fsmUtilities.ProcessSoapMessage(publish.SoapMessage);
		    }
		    catch (Exception ex)
		    {
			    systemLog.CreateError("Unexpected error occured while creating request for 'Publish' event due to:" + Environment.NewLine + ex.Message + ex.StackTrace);
		    }
		}

		/// <summary>
		/// Builds a Publish or PublishMeta request for one list item, whose content is its field
		/// values rather than a file.
		/// </summary>
		void onPublishListItem(Microsoft.SharePoint.SPListItem spListItem, HnContentClassMapping mapping, string defaultContentClass)
		{
		    try
		    {
			    this.fieldProxy = new HnFieldProxy(spListItem);

			    // Unlike files, list items always go through the maintain-external-publication
			    // check, even for context events.
			    if (!maintainExternalPublication(mapping, defaultContentClass)) return;

			    string soapElementName = (!string.IsNullOrEmpty(mepValue) && mepValue.ToLower() == mapping.Fields.MaintainExternalPublication.MetaOnlyValue.ToLower()) ? "PublishMeta" : "Publish";

			    DalleMex.Common.HNDmsApi publish = new DalleMex.Common.HNDmsApi(soapElementName, "SharePoint", this.systemLog, false);
			    computeMetadata(spListItem, publish, mapping, defaultContentClass);
			    // Here configureMetadata is not guarded, so a failure in it ends this item in the
			    // outer catch.
			    configureMetadata(publish, mapping, defaultContentClass);

			    if (publish.Doc_Type.IsNull || (string)publish.Doc_Type == "")
			    {
				    publish.Doc_Type = defaultContentClass;
			    }
			    if (publish.Pub_Title.IsNull || string.IsNullOrEmpty(publish.Pub_Title.Value.Trim()))
			    {
				    publish.Pub_Title = System.IO.Path.GetFileNameWithoutExtension(publish.Source_Filename.Value);
			    }
			    if (publish.Document_Title.IsNull || (string)publish.Document_Title == "")
			    {
				    publish.Document_Title = System.IO.Path.GetFileNameWithoutExtension((string)publish.Source_Filename);
			    }

			    if (isContextEvent)
			    {
				    if (!string.IsNullOrEmpty(contextPublicationDate))
				    {
					    try 
					    { 
						    publish.Request_Publication_Date = System.DateTime.ParseExact(contextPublicationDate, "yyyy-MM-dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
					    }
					    catch {}
				    }
				    if (!string.IsNullOrEmpty(contextSendTo)) 
				    { 
					    publish.Notification_Email_App = contextSendTo;
				    }
    
				    for (int i = 0, count = contextAdditionalParameters.Count; i < count; i++)
				    {
					    publish.AddMetaData(contextAdditionalParameters.GetKey(i), contextAdditionalParameters[i]);
				    }
			    }

			    // if there is no Substance_Format field, then publication format metadata fields are used for decision
			    if (!mepFieldExists && isAnyFormatFieldSet)
			    {
				    bool delete = true;
				    if (contextAction == "publish") delete = false;
				    if (delete && publish.Source_Format.Value) delete = false;
				    if (delete && publish.HTML_Format.Value) delete = false;
				    if (delete && publish.PDF_Format.Value) delete = false;
				    if (delete && publish.PDFA_Format.Value) delete = false;
				    if (delete && publish.Flash_Format.Value) delete = false;
				    if (delete && publish.Transformed_Format.Value) delete = false;
				    if (delete && publish.Audio_Format.Value) delete = false;

				    if (delete == true)
				    {
					    onDelete();
					    return;
				    }
			    }

			    // WriteSPFields reads the spListItem field, so the field points at this item
			    // briefly and is restored for the caller, which may still be looping over a
			    // folder.
			    Microsoft.SharePoint.SPListItem original = this.spListItem;
			    this.spListItem = spListItem;
			    if (this.spListItem != null) WriteSPFields(publish);
			    this.spListItem = original;

			    // The finished SOAP message is serialized and its bytes become the request's
			    // Source.
			    MemoryStream memoryStream = new MemoryStream();
			    publish.SerializeSoapMessage(memoryStream);
			    publish.Source = new DalleMex.Common.HNBlob(memoryStream.ToArray());
		    }
		    catch (Exception ex)
		    {
			    systemLog.CreateError("Unexpected error occured while creating request for 'Publish' event due to:" + Environment.NewLine + ex.Message + ex.StackTrace);
		    }
		}

		/// <summary>
		/// Sends PubDelete for a file item. For a folder it sends FolderDelete for the folder and
		/// its subfolders, or, when the folder no longer exists, for every existing folder in the
		/// list and its root folder.
		/// </summary>
		void onDelete()
		{
		    try
		    {
			    if (spListItem.FileSystemObjectType == Microsoft.SharePoint.SPFileSystemObjectType.File)
			    {
				    DalleMex.Common.HNDmsApi delete = new DalleMex.Common.HNDmsApi("PubDelete", "SharePoint", this.systemLog, false);
				    // The ID is the same hash of the item's UniqueId that computeMetadata uses for
				    // Pub_ID, so the delete targets the matching publication.
				    delete.Pub_ID = spItemEventProperties.ListItem.UniqueId.ToString("N").GetHashCode().ToString("x");
				    delete.CopyMetaData();

				    HnLogger.Verbose(traceCategory, string.Format("ProcessSoapMessage [{0}, PubDelete]", eventType));
				    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(string.Format("ProcessSoapMessage [{0}, PubDelete]", eventType));

				    fsmUtilities.ProcessSoapMessage(delete.SoapMessage);
			    }
			    else
			    {
				    // absolutePath is recomputed from the event's web URL because onPublish, which
				    // otherwise sets it, may not have run.
				    absolutePath = HttpUtility.UrlDecode(new Uri(spItemEventProperties.WebUrl).AbsolutePath);
				    absolutePath = absolutePath.Trim(new char[] { '/' });

				    string folderPath = calculateFolderPath();
				    // The item's own folder and everything below it get delete requests, children
				    // before parents.
				    if (spItemEventProperties.ListItem.Folder.Exists)
				    {
					    deleteFolderAndSubFolders(spItemEventProperties.ListItem.Folder, folderPath);
				    }
				    else
				    { 
					    // Each folder is handled on its own, so a failing folder logs a warning
					    // and the rest go on.
					    Microsoft.SharePoint.SPList spList = spWeb.Lists[spItemEventProperties.ListId];
					    Microsoft.SharePoint.SPListItemCollection spFolderCollection = spList.Folders;
					    for (int i = 0; i < spFolderCollection.Count; i++)
					    {
						    Microsoft.SharePoint.SPFolder folder = null;
						    try
						    {
							    folder = spFolderCollection[i].Folder;
							    if (folder.Exists)
							    {
								    deleteFolderAndSubFolders(folder, folderPath);
							    }
						    }
						    catch (Exception ex)
						    {
							    if (folder != null)
								    systemLog.CreateWarning(string.Format("Can not create delete request for folder '{0}' due to error: {1}.", folder.Name, ex.Message));
							    else
								    systemLog.CreateWarning(string.Format("Can not create delete request due to error: {0}.", ex.Message));
						    }
					    }
					    try
					    {
						    // The cast throws for lists that are not document libraries; the catch
						    // then logs a warning and no root-folder delete is sent.
						    Microsoft.SharePoint.SPDocumentLibrary documentLibrary = (Microsoft.SharePoint.SPDocumentLibrary)spList;
						    DalleMex.Common.HNDmsApi delete = new DalleMex.Common.HNDmsApi("FolderDelete", "SharePoint", this.systemLog, false);
						    string relativePath = documentLibrary.RootFolder.Url.Replace("/", ":").Trim(new char[] { ':' });
						    // The root folder ID uses the same hash-of-path formula as the other
						    // folder IDs.
						    delete.Folder_ID = (new Uri(webUrl + "/" + documentLibrary.RootFolder.Url)).AbsolutePath.GetHashCode().ToString("x");
						    delete.Folder_Path = folderPath + ":" + relativePath;
						    delete.CopyMetaData();

						    HnLogger.Verbose(traceCategory, string.Format("ProcessSoapMessage [{0}, FolderDelete]", eventType));
						    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(string.Format("ProcessSoapMessage [{0}, FolderDelete]", eventType));

						    fsmUtilities.ProcessSoapMessage(delete.SoapMessage);
					    }
					    catch (Exception ex)
					    {
						    systemLog.CreateWarning(string.Format("Can not create delete request for the root folder: {0}.", ex.Message));
					    }
				    } 
			    }
		    }
		    catch (Exception ex)
		    {
			    systemLog.CreateError("Unexpected error occured while processing 'Delete' event:" + Environment.NewLine + ex.Message);
		    }
		}

		/// <summary>
		/// Recurses depth-first and sends each subfolder's FolderDelete before its parent's. For A
		/// containing B containing C, the order is C, B, A.
		/// </summary>
		void deleteFolderAndSubFolders(Microsoft.SharePoint.SPFolder folder, string location)
		{
		    Microsoft.SharePoint.SPFolderCollection subFolders = folder.SubFolders;
		    for (int i = 0; i < subFolders.Count; i++)
		    {
			    if (subFolders[i].Exists)
			    {
				    deleteFolderAndSubFolders(subFolders[i], location);
			    }
		    }

		    DalleMex.Common.HNDmsApi delete = new DalleMex.Common.HNDmsApi("FolderDelete", "SharePoint", this.systemLog, false);
		    delete.Folder_ID = (new Uri(webUrl + "/" + folder.Url)).AbsolutePath.GetHashCode().ToString("x");
		    // Example: location "Root:Team" and folder URL "Docs/A/B" give "Root:Team:Docs:A:B".
		    delete.Folder_Path = location + ":" + folder.Url.Replace("/", ":").Trim(new char[] { ':' });
		    delete.CopyMetaData();

		    HnLogger.Verbose(traceCategory, string.Format("ProcessSoapMessage [{0}, FolderDelete]", eventType));
		    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(string.Format("ProcessSoapMessage [{0}, FolderDelete]", eventType));

		    fsmUtilities.ProcessSoapMessage(delete.SoapMessage);
		}

		/// <summary>
		/// Keeps only the list schema's opening tag and extracts its ServerTemplate value. Any
		/// parse error leaves the earlier values in place.
		/// </summary>
		void getListInfo(Microsoft.SharePoint.SPList list)
		{
		    try
		    {
			    listDefinitionXml = list.SchemaXml;
			    // Example: a schema starting with "<List ID=... ServerTemplate=\"101\" Title=...>"
			    // is cut at its first '>' and closed with " />".
			    listDefinitionXml = listDefinitionXml.Substring(0, listDefinitionXml.IndexOf(">")) + " />";

			    // 16 is the length of " ServerTemplate=", so the substring starts at the opening
			    // quote of the value.
			    listDefinitionId = listDefinitionXml.Substring(listDefinitionXml.IndexOf(" ServerTemplate=") + 16);
			    // The appended " />" ensures a space exists even when ServerTemplate is the last
			    // attribute. Cutting at it and trimming quotes turns "\"101\"" into 101.
			    listDefinitionId = listDefinitionId.Substring(0, listDefinitionId.IndexOf(" "));
			    listDefinitionId = listDefinitionId.Trim(new char[] {'"', '\''});
		    }
		    catch {}
		}

		/// <summary>
		/// Builds a colon-separated path of web titles from the site's top web down to the current
		/// web. It returns an empty string when no web can be opened.
		/// </summary>
		private string calculateFolderPath()
		{
		    string folderPath = string.Empty;
		    try
		    {
			    bool hasSites = false;
			    foreach (Microsoft.SharePoint.Administration.SPWebApplication webApplication in Microsoft.SharePoint.Administration.SPWebService.ContentService.WebApplications)
			    {
				    folderPath = string.Empty;
				    hasSites = false;

				    try
				    {
					    // A web application whose Sites cannot be read is treated as having no
					    // sites.
					    if (webApplication.Sites != null && webApplication.Sites.Count > 0) hasSites = true;
				    }
				    catch {}
                                    
				    if (hasSites)
				    {
					    Microsoft.SharePoint.Administration.SPSiteCollection siteCollection = webApplication.Sites;

					    System.Collections.Specialized.StringCollection sites = new System.Collections.Specialized.StringCollection();
					    sites.AddRange(siteCollection.Names);

					    string relativeSite = "";
					    // Finds the site collection whose name equals absolutePath or is a prefix
					    // of it followed by '/'. For example, "sites/team" matches
					    // "sites/team/sub" but not "sites/teamx".
					    if (absolutePath != "")
					    {
						    string value;
						    for (int i = 0; i < sites.Count; i++)
						    {
							    if (sites[i] != "")
							    {
								    value = sites[i] + "/";
								    if (absolutePath == sites[i] || absolutePath.StartsWith(value))
								    {
									    relativeSite = sites[i];
									    break;
								    }
							    }
						    }
					    }

					    // by SPWeb.Title
					    Microsoft.SharePoint.SPWeb spCurrentWeb = null;
					    try
					    {
						    if (absolutePath != "")
						    {
							    if (relativeSite != "")
							    {
								    // The site-collection prefix is removed so the web is opened
								    // relative to spSite. "sites/team/sub" with "sites/team" opens
								    // "sub".
								    spCurrentWeb = spSite.OpenWeb(absolutePath.Replace(relativeSite, "").Trim(new char[] { '/' }));
							    }
							    else
							    {
								    spCurrentWeb = spSite.OpenWeb(absolutePath);
							    }
						    }
						    else
						    {
							    // An empty path opens the site's root web.
							    spCurrentWeb = spSite.OpenWeb();
						    }

						    // Walks up through ParentWeb. Titles Team, then Dept, then Root give
						    // ":Root:Dept:Team", which the trim below turns into "Root:Dept:Team".
						    while (spCurrentWeb != null)
						    {
							    folderPath = ":" + spCurrentWeb.Title + folderPath;

							    Microsoft.SharePoint.SPWeb webToClose = spCurrentWeb;
							    spCurrentWeb = spCurrentWeb.ParentWeb;
							    try
							    {
								    // Each web is closed once its parent has been fetched, so no
								    // web opened here stays open.
								    webToClose.Close();
								    webToClose.Dispose();
							    }
							    catch {}
						    }
					    }
					    catch { }
					    finally
					    {
						    try
						    {
							    if (spCurrentWeb != null)
							    {
								    spCurrentWeb.Close();
								    spCurrentWeb.Dispose();
							    }
						    }
						    catch {}
					    }
					    folderPath = folderPath.Trim(new char[] { ':' });
					    // The first web application that gives a non-empty path wins; otherwise
					    // the loop moves on with an empty path.
					    if (!string.IsNullOrEmpty(folderPath)) break;
				    }
			    }
		    }
		    catch (Exception ex)
		    {
			    systemLog.CreateWarning("Unable to calculate the document library path:" + Environment.NewLine + ex.Message);
		    }
		    return folderPath;
		}

		/// <summary>
		/// Returns false when the request must not be built: after calling onDelete for the delete
		/// value, for the nothing value, or for an unknown value. It returns true for publish,
		/// meta-only, missing configuration or errors.
		/// </summary>
		bool maintainExternalPublication(HnContentClassMapping mapping, string defaultContentClass)
		{
		    // Reset for each call, because onPublish may call this once per file in a folder.
		    this.mepValue = null;
		    this.mepFieldExists = false;

		    // Without a mapped field name, the item is always published.
		    if (mapping.Fields.MaintainExternalPublication != null && !string.IsNullOrEmpty(mapping.Fields.MaintainExternalPublication.DmsFieldname))
		    {
			    try
			    {
				    try
				    {
					    this.mepValue = fieldProxy.GetFieldValue(mapping.Fields.MaintainExternalPublication.DmsFieldname);
				    }
				    catch {}

				    // An empty or unreadable field falls back to the mapping's default, and
				    // mepFieldExists stays false.
				    if (string.IsNullOrEmpty(this.mepValue))
				    {
					    systemLog.CreateInformation(string.Format("MaintainExternalPublication field named '{0}' not found. Using default value '{1}'", mapping.Fields.MaintainExternalPublication.DmsFieldname, mapping.Fields.MaintainExternalPublication.DefaultValue));
					    this.mepValue = mapping.Fields.MaintainExternalPublication.DefaultValue;
				    }
				    else
				    {
					    this.mepFieldExists = true;
				    }

				    if (!string.IsNullOrEmpty(this.mepValue))
				    {
					    // Values are compared case-insensitively, for example "Delete" matches
					    // "delete".
					    if (this.mepValue.ToLower() == mapping.Fields.MaintainExternalPublication.DeleteValue.ToLower())
					    {
						    onDelete();
						    return false;
					    }
					    else if (this.mepValue.ToLower() == mapping.Fields.MaintainExternalPublication.NothingValue.ToLower())
					    {
						    return false;
					    }
					    else if (this.mepValue.ToLower() != mapping.Fields.MaintainExternalPublication.MetaOnlyValue.ToLower() && this.mepValue.ToLower() != mapping.Fields.MaintainExternalPublication.PublishValue.ToLower()) 
					    {
						    return false;
					    }
				    }
				    else
				    {
					    // With neither a field value nor a default, a warning is logged and the
					    // item is still published.
					    systemLog.CreateWarning(string.Format("'{0}' field value is null or empty or no default value has been specified", mapping.Fields.MaintainExternalPublication.DmsFieldname));
				    }
			    }
			    catch (Exception ex)
			    {
				    systemLog.CreateWarning(string.Format("Can not process '{0}' field due to: {1}", mapping.Fields.MaintainExternalPublication.DmsFieldname, ex.Message));
			    }
		    }
		    return true;
		}

		/// <summary>
		/// Fills the request's IDs, version, reference link, modification data and full file
		/// content from a library file, then adds the site and list metadata.
		/// </summary>
		void computeMetadata(Microsoft.SharePoint.SPFile spFile, DalleMex.Common.HNDmsApi dmsApi, HnContentClassMapping mapping, string defaultContentClass)
		{
		    Microsoft.SharePoint.SPListItem spListItem = spFile.Item;

		    // IDs and versions
		    dmsApi.Pub_ID = spListItem.UniqueId.ToString("N").GetHashCode().ToString("x");
		    // Doc_ID hashes the UniqueId hash together with the major and minor version, so each
		    // version gets its own Doc_ID while Pub_ID stays the same.
		    dmsApi.Doc_ID = string.Format("{0} {1} {2}", spListItem.UniqueId.ToString("N").GetHashCode(), spFile.MajorVersion, spFile.MinorVersion).GetHashCode().ToString("x");
		    dmsApi.Folder_ID = this.folderId;
		    dmsApi.Folder_Path = this.folderPath;
		    long version = 0;
		    try
		    {
			    // Major version in the upper 32 bits and minor version shifted by 16. For version
			    // 3.2: 3<<32 = 12884901888, plus 2<<16 = 131072, gives 12885032960.
			    version = ((Int64)spFile.MajorVersion) << 32;
			    version += (spFile.MinorVersion) << 16;
		    }
		    catch {}
		    dmsApi.Version = version;
    
		    // file identifiers
		    dmsApi.Source_Filename = spFile.Name;
		    string item_id = spFile.Item.ID.ToString();
		    // Link to the library's display form, extended below with the item ID and the folder
		    // as a query.
		    string url = webUrl + "/" + spFile.Item.ParentList.RootFolder.Url + "/Forms/DispForm.aspx";
		    string rootFolder = (new Uri(folderUrl)).PathAndQuery;
		    // The path keeps spaces as "%20". UrlEncode turns '%' into "%25", giving "%2520", and
		    // the replace restores "%20", while slashes become "%2f".
		    rootFolder = HttpUtility.UrlEncode(rootFolder).Replace("%2520", "%20");
		    dmsApi.Reference_DMS = (new Uri(url)).AbsoluteUri + "?ID=" + item_id + "&RootFolder=" + rootFolder;
    
		    // modified field
		    try
		    {
			    // The modified time is converted to local time. The catch leaves Last_Mod_Date
			    // unset if reading it fails.
			    dmsApi.Last_Mod_Date = spFile.TimeLastModified.ToLocalTime();
		    }
		    catch {}
		    try
		    {
			    dmsApi.Last_Mod_By = spFile.ModifiedBy.Name;
		    }
		    catch {}

		    // document content
		    dmsApi.Doc_Type = defaultContentClass;
    
		    System.IO.Stream stream = null;
		    try
		    {
			    dmsApi.Source = new DalleMex.Common.HNBlob();
			    // The whole file is read into memory. Read is called until the buffer is full
			    // or the stream ends.
			    stream = spFile.OpenBinaryStream();
			    dmsApi.Source.Value = new byte[stream.Length];
			    byte[] buffer = dmsApi.Source.Value;
			    int offset = 0, read;
			    while (offset < buffer.Length && (read = stream.Read(buffer, offset, buffer.Length - offset)) > 0) offset += read;
		    }
		    finally
		    {
			    // The stream is closed even when reading fails; the exception still reaches the
			    // caller.
			    if (stream != null) stream.Close();
		    }
		    // additional metadata
		    additionalComputedValues(dmsApi, spFile);
		}

		/// <summary>
		/// Same role as the file overload, but the content is the item's fields. The version is
		/// fixed at 1.0 and the modification data comes from the field proxy.
		/// </summary>
		void computeMetadata(Microsoft.SharePoint.SPListItem spListItem, DalleMex.Common.HNDmsApi dmsApi, HnContentClassMapping mapping, string defaultContentClass)
		{
		    // IDs and versions
		    dmsApi.Pub_ID = spListItem.UniqueId.ToString("N").GetHashCode().ToString("x");
		    // The hex UniqueId hash is joined with the number of versions and hashed again. For
		    // example, "1a2b3c" with 4 versions hashes "1a2b3c4", so each new version gets a new
		    // Doc_ID.
		    dmsApi.Doc_ID = (spListItem.UniqueId.ToString("N").GetHashCode().ToString("x") + spListItem.Versions.Count).GetHashCode().ToString("x");
		    dmsApi.Folder_ID = this.folderId;
		    dmsApi.Folder_Path = this.folderPath;
		    // 1<<32 = 4294967296, which means major version 1 and minor version 0 in the layout
		    // noted on the next line.
		    long version = 1;
		    version <<= 32;
		    dmsApi.Version = version;		// (64-bit) 32 major version, 16 minor version, 16 save version
    
		    // file identifiers
		    dmsApi.Source_Filename = spListItem.Name + ".xml";
		    string item_id = spListItem.ID.ToString();
		    string url = webUrl + "/" + spListItem.ParentList.RootFolder.Url + "/Forms/DispForm.aspx";
		    string rootFolder = (new Uri(folderUrl)).PathAndQuery;
		    rootFolder = HttpUtility.UrlEncode(rootFolder).Replace("%2520", "%20");
		    dmsApi.Reference_DMS = (new Uri(url)).AbsoluteUri + "?ID=" + item_id + "&RootFolder=" + rootFolder;

		    // modified field
		    dmsApi.Last_Mod_Date = DateTime.Parse(fieldProxy.GetFieldValue("Modified"));
		    // DateTime.Parse on the line above throws when the Modified value is empty or not a
		    // date, and the request is then dropped in onPublishListItem's catch.
		    dmsApi.Last_Mod_By = fieldProxy.GetFieldValue("Modified By");
		    if (dmsApi.Last_Mod_Date == null) dmsApi.Last_Mod_Date = DateTime.Now.ToLocalTime();
		    if (dmsApi.Last_Mod_By == null) dmsApi.Last_Mod_By = "";

		    // document content
		    dmsApi.Doc_Type = defaultContentClass;
		    // A one-byte Source; the item's data reaches the request as metadata and through the
		    // serialized message.
		    dmsApi.Source = new DalleMex.Common.HNBlob(new byte[1]);

		    // additional metadata
		    additionalComputedValues(dmsApi, null);
		}

		/// <summary>
		/// Adds site, web, list and folder metadata taken from the spSite, spWeb and spListItem
		/// fields, plus the list's field definitions, so those fields must be set before it is
		/// called.
		/// </summary>
		private void additionalComputedValues(DalleMex.Common.HNDmsApi dmsApi, Microsoft.SharePoint.SPFile file)
		{
		    Microsoft.SharePoint.SPList spList = this.spListItem.ParentList;

		    // SP meta information
		    dmsApi.AddMetaData("sitecollectionurl", spSite.Url);
		    // sitename is the web's URL name; sitetitle is its display title.
		    dmsApi.AddMetaData("sitename", spWeb.Name);
		    dmsApi.AddMetaData("sitetitle", spWeb.Title);

		    string spSiteRelativeUrl = spSite.ServerRelativeUrl;
		    string spWebRelativeUrl = spWeb.ServerRelativeUrl;
		    // Example: site "/sites/team" and web "/sites/team/sub" give "sub". For the root web
		    // the result is empty.
		    if (spWebRelativeUrl.StartsWith(spSiteRelativeUrl))
		    {
			    spWebRelativeUrl = spWebRelativeUrl.Substring(spSiteRelativeUrl.Length).TrimStart(new char[] { '/' });
		    }
		    dmsApi.AddMetaData("relativesiteurl", spWebRelativeUrl);
	
		    dmsApi.AddMetaData("listtitle", spList.Title);

		    // Example: item "Shared Documents/Reports/a.docx" gives folder "Shared
		    // Documents/Reports", then "Reports" once the root "Shared Documents" is removed. An
		    // item in the root gives an empty string.
		    string spListRelativeFolderUrl = this.spListItem.Url;
		    int lastSlashIndex = spListRelativeFolderUrl.LastIndexOf('/');
		    if (lastSlashIndex != -1) spListRelativeFolderUrl = spListRelativeFolderUrl.Substring(0, lastSlashIndex);
		    string relativerootFolderUrl = spList.RootFolder.Url;
		    if (spListRelativeFolderUrl.StartsWith(relativerootFolderUrl)) 
		    {
			    spListRelativeFolderUrl = spListRelativeFolderUrl.Substring(relativerootFolderUrl.Length).TrimStart(new char[] { '/' });
		    }

		    dmsApi.AddMetaData("relativepath", spListRelativeFolderUrl);
		    dmsApi.AddMetaData("webrelativelisturl", spList.RootFolder.Url);
		    dmsApi.AddMetaData("listrelativefolderurl", spListRelativeFolderUrl);
		    // Always sent as an empty value.
		    dmsApi.AddMetaData("doxtopIsSocialPubSite", "");

		    if (!string.IsNullOrEmpty(listDefinitionXml)) dmsApi.AddMetaData("listdefinitionxml", listDefinitionXml);
		    if (!string.IsNullOrEmpty(listDefinitionId)) dmsApi.AddMetaData("listdefinitionid", listDefinitionId);

		    try
		    {

			    string sListXml = this.spListItem.ParentList.SchemaXml;
			    // 9 is the length of "</Fields>", so the cut keeps the whole Fields element.
			    string sFieldsXml = sListXml.Substring(sListXml.IndexOf("<Fields>"));
			    sFieldsXml = sFieldsXml.Substring(0, sFieldsXml.IndexOf("</Fields>") + 9);
			    try
			    {
				    // 8 and 17 remove "<Fields>" at the front and "</Fields>" at the end (8 + 9).
				    string sTempFieldsXml = sFieldsXml.Substring(8, sFieldsXml.Length - 17);
				    string fieldXml;
				    System.Text.StringBuilder sb = new System.Text.StringBuilder();
				    sb.Append("<Fields>");
				    int index = sTempFieldsXml.IndexOf("<Field ");
				    while (index > -1)
				    {
					    // Each "<Field ..." tag is cut at its first '>', a trailing '/' is
					    // dropped, and the tag is closed as " />". Child elements of each field
					    // are therefore left out.
					    sTempFieldsXml = sTempFieldsXml.Substring(index);
					    fieldXml = sTempFieldsXml.Substring(0, sTempFieldsXml.IndexOf(">")).TrimEnd(new char[] { '/' });
					    sb.Append(fieldXml).Append(" />");
					    // Searching from 7, the length of "<Field ", skips the tag just handled
					    // and finds the next one.
					    index = sTempFieldsXml.IndexOf("<Field ", 7);
				    }
				    sb.Append("</Fields>");
				    sFieldsXml = sb.ToString();
			    }
			    catch {}
			    dmsApi.AddMetaData("_hnlistfields", sFieldsXml);
		    }
		    catch {}

		}

		/// <summary>
		/// For each request property whose source field the mapping names, it copies the field's
		/// value through fieldProxy. It then fills Doc_Type and the titles from defaults when they
		/// are still empty.
		/// </summary>
		void configureMetadata(DalleMex.Common.HNDmsApi dmsApi, HnContentClassMapping mapping, string defaultContentClass)
		{
		    string fieldValue = null;

		    if (mapping != null)
		    {
			    if (!string.IsNullOrEmpty(mapping.Fields.Doc_Type_DmsFieldname))
			    {
				    // A mapped field with an empty value clears the Doc_Type set by
				    // computeMetadata; the default is applied again at the end.
				    dmsApi.Doc_Type = fieldProxy.GetFieldValue(mapping.Fields.Doc_Type_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Pub_Category_DmsFieldname))
			    {
				    dmsApi.Pub_Category = fieldProxy.GetFieldValue(mapping.Fields.Pub_Category_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Pub_Title_DmsFieldname))
			    {
				    dmsApi.Pub_Title = fieldProxy.GetFieldValue(mapping.Fields.Pub_Title_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Document_Title_DmsFieldname))
			    {
				    dmsApi.Document_Title = fieldProxy.GetFieldValue(mapping.Fields.Document_Title_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Language_DmsFieldname))
			    {
				    dmsApi.Language = fieldProxy.GetFieldValue(mapping.Fields.Language_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Request_Priority_DmsFieldname))
			    {
				    dmsApi.Request_Priority = fieldProxy.GetFieldValue(mapping.Fields.Request_Priority_DmsFieldname); 
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Request_Publication_Date_DmsFieldname))
			    {
				    // Date fields are parsed with DateTime.Parse in the current culture. Empty
				    // values are skipped, and values that cannot be parsed only log a warning.
				    fieldValue = fieldProxy.GetFieldValue(mapping.Fields.Request_Publication_Date_DmsFieldname);
				    if (!string.IsNullOrEmpty(fieldValue))
				    {
					    try
					    { 
						    dmsApi.Request_Publication_Date = DateTime.Parse(fieldValue);
					    }
					    catch (Exception ex) { systemLog.CreateWarning(string.Format("Can not convert {0} to a datetime value due to: {1}", fieldValue, ex.Message)); }
				    }
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Request_Effective_Date_DmsFieldname))
			    {
				    fieldValue = fieldProxy.GetFieldValue(mapping.Fields.Request_Effective_Date_DmsFieldname);
				    if (!string.IsNullOrEmpty(fieldValue))
				    {
					    try
					    { 
						    dmsApi.Request_Effective_Date = DateTime.Parse(fieldValue);
					    }
					    catch (Exception ex) { systemLog.CreateWarning(string.Format("Can not convert {0} to a datetime value due to: {1}", fieldValue, ex.Message)); }
				    }
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Request_Expiration_Date_DmsFieldname))
			    {
				    fieldValue = fieldProxy.GetFieldValue(mapping.Fields.Request_Expiration_Date_DmsFieldname);
				    if (!string.IsNullOrEmpty(fieldValue))
				    {
					    try
					    { 
						    dmsApi.Request_Expiration_Date = DateTime.Parse(fieldValue);
					    }
					    catch (Exception ex) { systemLog.CreateWarning(string.Format("Can not convert {0} to a datetime value due to: {1}", fieldValue, ex.Message)); }
				    }
			    }
    
			    if (!string.IsNullOrEmpty(mapping.Fields.Pub_Database_Prod_DmsFieldname))
			    {
				    dmsApi.Pub_Database_Prod = fieldProxy.GetFieldValue(mapping.Fields.Pub_Database_Prod_DmsFieldname);
			    }

			    if (!string.IsNullOrEmpty(mapping.Fields.Transformed_Format_DmsFieldname))
			    {
				    dmsApi.Transformed_Format = fieldProxy.GetFieldValue(mapping.Fields.Transformed_Format_DmsFieldname);
				    // Naming any of the seven format fields sets isAnyFormatFieldSet, which turns
				    // on the "no format selected means delete" rule in the publish methods.
				    isAnyFormatFieldSet = true;
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Transformed_Options_DmsFieldname))
			    {
				    dmsApi.Transformed_Options = fieldProxy.GetFieldValue(mapping.Fields.Transformed_Options_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.XSLT_Name_DmsFieldname))
			    {
				    dmsApi.XSLT_Name = fieldProxy.GetFieldValue(mapping.Fields.XSLT_Name_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Audio_Format_DmsFieldname))
			    {
				    dmsApi.Audio_Format = fieldProxy.GetFieldValue(mapping.Fields.Audio_Format_DmsFieldname);
				    isAnyFormatFieldSet = true;
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Audio_Options_DmsFieldname))
			    {
				    dmsApi.Audio_Options = fieldProxy.GetFieldValue(mapping.Fields.Audio_Options_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Flash_Format_DmsFieldname))
			    {
				    dmsApi.Flash_Format = fieldProxy.GetFieldValue(mapping.Fields.Flash_Format_DmsFieldname);
				    isAnyFormatFieldSet = true;
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Flash_Options_DmsFieldname))
			    {
				    dmsApi.Flash_Options = fieldProxy.GetFieldValue(mapping.Fields.Flash_Options_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.PDF_Format_DmsFieldname))
			    {
				    dmsApi.PDF_Format = fieldProxy.GetFieldValue(mapping.Fields.PDF_Format_DmsFieldname);
				    isAnyFormatFieldSet = true;
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.PDFA_Format_DmsFieldname))
			    {
				    dmsApi.PDFA_Format = fieldProxy.GetFieldValue(mapping.Fields.PDFA_Format_DmsFieldname);
				    isAnyFormatFieldSet = true;
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.PDF_Options_DmsFieldname))
			    {
				    dmsApi.PDF_Options = fieldProxy.GetFieldValue(mapping.Fields.PDF_Options_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.HTML_Format_DmsFieldname))
			    {
				    dmsApi.HTML_Format = fieldProxy.GetFieldValue(mapping.Fields.HTML_Format_DmsFieldname);
				    isAnyFormatFieldSet = true;
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.HTML_Options_DmsFieldname))
			    {
				    dmsApi.HTML_Options = fieldProxy.GetFieldValue(mapping.Fields.HTML_Options_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Source_Format_DmsFieldname))
			    {
				    dmsApi.Source_Format = fieldProxy.GetFieldValue(mapping.Fields.Source_Format_DmsFieldname);
				    isAnyFormatFieldSet = true;
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Source_Options_DmsFieldname))
			    {
				    dmsApi.Source_Options = fieldProxy.GetFieldValue(mapping.Fields.Source_Options_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Schema_Name_DmsFieldname))
			    {
				    dmsApi.Schema_Name = fieldProxy.GetFieldValue(mapping.Fields.Schema_Name_DmsFieldname);
			    }

			    if (!string.IsNullOrEmpty(mapping.Fields.Notification_Email_App_DmsFieldname))
			    {
				    dmsApi.Notification_Email_App = fieldProxy.GetFieldValue(mapping.Fields.Notification_Email_App_DmsFieldname); 
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Notification_Email_Prod_DmsFieldname))
			    {
				    dmsApi.Notification_Email_Prod = fieldProxy.GetFieldValue(mapping.Fields.Notification_Email_Prod_DmsFieldname); 
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Publication_Readers_DmsFieldname))
			    {
				    dmsApi.Publication_Readers = fieldProxy.GetFieldValue(mapping.Fields.Publication_Readers_DmsFieldname);
			    }

			    if (!string.IsNullOrEmpty(mapping.Fields.Comment_DmsFieldname))
			    {
				    dmsApi.Comment = fieldProxy.GetFieldValue(mapping.Fields.Comment_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Search_Data_DmsFieldname))
			    {
				    dmsApi.Search_Data = fieldProxy.GetFieldValue(mapping.Fields.Search_Data_DmsFieldname);
			    }

			    if (!string.IsNullOrEmpty(mapping.Fields.Custom1_DmsFieldname))
			    {
				    dmsApi.Custom1 = fieldProxy.GetFieldValue(mapping.Fields.Custom1_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Custom2_DmsFieldname))
			    {
				    dmsApi.Custom2 = fieldProxy.GetFieldValue(mapping.Fields.Custom2_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Custom3_DmsFieldname))
			    {
				    dmsApi.Custom3 = fieldProxy.GetFieldValue(mapping.Fields.Custom3_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Custom4_DmsFieldname))
			    {
				    dmsApi.Custom4 = fieldProxy.GetFieldValue(mapping.Fields.Custom4_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Custom5_DmsFieldname))
			    {
				    dmsApi.Custom5 = fieldProxy.GetFieldValue(mapping.Fields.Custom5_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Custom6_DmsFieldname))
			    {
				    dmsApi.Custom6 = fieldProxy.GetFieldValue(mapping.Fields.Custom6_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Custom7_DmsFieldname))
			    {
				    dmsApi.Custom7 = fieldProxy.GetFieldValue(mapping.Fields.Custom7_DmsFieldname);
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Custom_Date_DmsFieldname))
			    {
				    fieldValue = fieldProxy.GetFieldValue(mapping.Fields.Custom_Date_DmsFieldname);
				    if (!string.IsNullOrEmpty(fieldValue))
				    {
					    try
					    { 
						    dmsApi.Custom_Date = DateTime.Parse(fieldValue);
					    }
					    catch (Exception ex) { systemLog.CreateWarning(string.Format("Can not convert {0} to a datetime value due to: {1}", fieldValue, ex.Message)); }
				    }
			    }
			    if (!string.IsNullOrEmpty(mapping.Fields.Taxonomy_Data_DmsFieldname))
			    {
				    dmsApi.Infomapper_MenuData = fieldProxy.GetFieldValue(mapping.Fields.Taxonomy_Data_DmsFieldname);
			    }
		    }
		    // Empty type falls back to the default class, and empty titles fall back to the file
		    // name without its extension.
		    if (dmsApi.Doc_Type.IsNull || (string)dmsApi.Doc_Type == "")
		    {
			    dmsApi.Doc_Type = defaultContentClass;
		    }
		    if (dmsApi.Pub_Title.IsNull || (string)dmsApi.Pub_Title == "")
		    {
			    dmsApi.Pub_Title = System.IO.Path.GetFileNameWithoutExtension((string)dmsApi.Source_Filename);
		    }
		    if (dmsApi.Document_Title.IsNull || (string)dmsApi.Document_Title == "")
		    {
			    dmsApi.Document_Title = System.IO.Path.GetFileNameWithoutExtension((string)dmsApi.Source_Filename);
		    }
		}

		/// <summary>
		/// Copies each non-empty field of the spListItem field into the request as metadata under
		/// its lowercased internal name, tagged with a type by field kind. A trace of all fields is
		/// written at the end.
		/// </summary>
		void WriteSPFields(DalleMex.Common.HNDmsApi dmsApi)
		{
		    string sSpName = "";
		    string sSpValue = "";
		    Microsoft.SharePoint.SPFieldType sSpType = Microsoft.SharePoint.SPFieldType.Invalid;
		    System.Text.StringBuilder sb = new System.Text.StringBuilder();
		    sb.AppendLine("Processing fields:");
		    try
		    {
			    foreach (Microsoft.SharePoint.SPField sSpField in spListItem.Fields)
			    {
				    try
				    {
					    sSpName = sSpField.InternalName;
					    sSpType = sSpField.Type;

					    sb.Append(" field['" + sSpName + "'] (Type='" + sSpType.ToString() + "')");
					    // fieldProxy reads from the item it was built for; onPublishListItem
					    // points spListItem at that same item before calling here.
					    sSpValue = fieldProxy.GetFieldValue(sSpField.InternalName);
					    sb.AppendLine(" = '" + sSpValue + "'");

					    // Empty values are skipped, so no metadata entry is added for blank
					    // fields.
					    if (!string.IsNullOrEmpty(sSpValue))
					    {
						    switch (sSpType)
						    {
							    case Microsoft.SharePoint.SPFieldType.Note:
								    dmsApi.AddMetaData(sSpName.ToLower(), sSpValue);
								    break;
							    case Microsoft.SharePoint.SPFieldType.Boolean:
								    if (sSpValue != null) dmsApi.AddMetaData(sSpName.ToLower(), sSpValue, "boolean");
								    break;
							    case Microsoft.SharePoint.SPFieldType.DateTime:
								    if (sSpValue != null) dmsApi.AddMetaData(sSpName.ToLower(), sSpValue, "datetime");
								    break;
							    case Microsoft.SharePoint.SPFieldType.Guid:
								    if (sSpValue != null) 
								    {
									    // Guid values are sent as 32 hex digits without hyphens;
									    // text that is not a Guid throws and only this field is
									    // skipped.
									    Guid sGuid = new Guid(sSpValue);
									    dmsApi.AddMetaData(sSpName.ToLower(), sGuid.ToString("n"));
								    }
								    break;
							    case Microsoft.SharePoint.SPFieldType.Currency:
								    if (sSpValue != null) dmsApi.AddMetaData(sSpName.ToLower(), sSpValue, "currency");
								    break;
							    case Microsoft.SharePoint.SPFieldType.Integer:
								    if (sSpValue != null) 
								    {
									    dmsApi.AddMetaData(sSpName.ToLower(), sSpValue, "int32");
								    }
								    break;
							    case Microsoft.SharePoint.SPFieldType.Number:
								    if (sSpValue != null) dmsApi.AddMetaData(sSpName.ToLower(), sSpValue, "double");
								    break;
							    case Microsoft.SharePoint.SPFieldType.Text:
							    case Microsoft.SharePoint.SPFieldType.URL:
							    case Microsoft.SharePoint.SPFieldType.CrossProjectLink:
								    if (sSpValue != null) dmsApi.AddMetaData(sSpName.ToLower(), sSpValue);
								    break;
							    case Microsoft.SharePoint.SPFieldType.User:
								    if (sSpValue != null) dmsApi.AddMetaData(sSpName.ToLower(), sSpValue, "name");
								    break;
							    case Microsoft.SharePoint.SPFieldType.Choice:
							    case Microsoft.SharePoint.SPFieldType.MultiChoice:
							    case Microsoft.SharePoint.SPFieldType.GridChoice:
								    if (sSpValue != null) 
								    {
									    // Leading and trailing ';' are removed and the rest is
									    // split into a list. "A;B;" becomes ["A", "B"].
									    string[] tableValues = sSpValue.Trim(";".ToCharArray()).Split(new char[] {';'});
									    dmsApi.AddMetaData(sSpName.ToLower(), tableValues, "string");
								    }
								    break;
							    // Attachment fields are never sent.
							    case Microsoft.SharePoint.SPFieldType.Attachments:
								    break;
							    case Microsoft.SharePoint.SPFieldType.Lookup:
							    case Microsoft.SharePoint.SPFieldType.Computed:
							    case Microsoft.SharePoint.SPFieldType.Calculated:
								    // Lookup, computed and calculated fields are sent as text,
								    // except the field named "metainfo".
								    if (sSpName.ToLower() != "metainfo")
								    {
									    dmsApi.AddMetaData(sSpName.ToLower(), sSpValue);
								    }
								    break;
							    case Microsoft.SharePoint.SPFieldType.Invalid:
								    dmsApi.AddMetaData(sSpName.ToLower(), sSpValue);
								    break;
							    // Any other field type, for example a file or counter field, is
							    // not sent.
							    default:
								    break;
						    }
					    }
				    }
				    catch (Exception ex)
				    {
					    // One failing field logs a warning and the loop goes on with the next
					    // field.
					    HnLogger.Warning(traceCategory, "Adding metadata '" + sSpName + "' failed. (Type='" + sSpType.ToString() + "')" + ex.Message);
					    systemLog.CreateWarning("Adding metadata '" + sSpName + "' failed. (Type='" + sSpType.ToString() + "')" + ex.Message);
				    }
			    }
			    // The trace includes every field with its type and value, including fields that
			    // were skipped.
			    HnLogger.Verbose(traceCategory, sb.ToString());
			    if (HnEventReceiver.IsTraceEnabled) systemLog.CreateInformation(sb.ToString());
		    }
		    catch (Exception ex)
		    {
			    systemLog.CreateError("WriteSPFields failed due [" + ex.Message + "]");
		    }
		}

		/// <summary>
		/// Writes the full chain of inner exception messages to the "LogDalleMex" event log. Any
		/// failure while logging is swallowed.
		/// </summary>
		void LogError(Exception ex)
		{
		    try
		    {
			    string errMessage = ex.Message;
			    while (ex.InnerException != null)
			    {
				    errMessage += ex.InnerException.Message;
				    ex = ex.InnerException;
			    }
			    System.Diagnostics.EventLog eventLog = new System.Diagnostics.EventLog("LogDalleMex");
			    eventLog.Source = "HnFsmEventReceiver";
			    eventLog.WriteEntry(errMessage, System.Diagnostics.EventLogEntryType.Error);
		    }
		    catch {}
		}
	}
}
