using System;
using System.Xml;
using System.Configuration;

using DalleMex.Common.Configuration;


namespace DalleMex.Common.Configuration.PublishingServer
{

	/// <summary>
	/// One transformer entry: the class to load, its assembly, error behaviour and the publishers
	/// for its results.
	/// </summary>
	public class HNTransformer
	{
		private string		_Name;
		public string		Name			{ get { return _Name; } }

		///<summary>The ClassName to load for this transformer	 </summary>
		private string		_ClassName;
		public string		ClassName		{ get { return _ClassName; } }

		///<summary>The AssemblyFile to load this transformer from	 </summary>
		private string		_AssemblyFile;
		public string		AssemblyFile	{ get { return _AssemblyFile; } }

		///<summary>On error in this transformer break|continue|retry [default=break] </summary>
		private string		onError = "break";
		public string		OnError { get { return onError; } set { onError = value; } }

		///<summary>A collection of publishers to publish results from this transformer	 </summary>
		private HNPublisher[]	_PublishUsing;
		public HNPublisher[]	PublishUsing { get { return _PublishUsing; } }

		/// <summary>
		/// Wildcard transformer with a single default publisher, used when no configured entry
		/// applies.
		/// </summary>
		public HNTransformer()
		{
			_Name			= "*";
			_ClassName		= "*";
			_AssemblyFile	= "";
			onError			= "break";

			_PublishUsing = new HNPublisher[1];
			_PublishUsing[0] = new HNPublisher();
		}

		/// <summary>
		/// Publisher names in PublishUsing are looked up in the given collection, which must
		/// already hold every publisher referenced.
		/// </summary>
		public HNTransformer(XmlNode node, ref HNPublisherCollection publishers)
		{
			#region

			// Read required properties from config. XML
			string scope		= "";
			string identifier	= "";
			try 
			{
				scope = "transformer";
				identifier = "@Name";			_Name			= node.Attributes["Name"].Value;
				identifier = "@ClassName";		_ClassName		= node.Attributes["ClassName"].Value;
				identifier = "@AssemblyFile";	_AssemblyFile	= node.Attributes["AssemblyFile"]==null ? "" : node.Attributes["AssemblyFile"].Value;
				// Lowercased before the check, so "Retry" and "RETRY" are accepted as "retry".
				identifier = "@OnError";		onError			= node.Attributes["OnError"] == null ? "break" : node.Attributes["OnError"].Value.ToLower();
				if (onError != "break" && onError != "continue" && onError != "retry")
				{
					// Caught below and reported as an ArgumentException naming @OnError.
					throw new Exception( string.Format("Invalid value '{0}'", onError) );
				} 

				identifier = "PublishUsing";
				XmlNodeList nPublishers = node.SelectNodes("PublishUsing");
				
				// With no PublishUsing children this is an empty array, not the single default
				// publisher of the parameterless constructor.
				_PublishUsing = new HNPublisher[nPublishers.Count];
				for(int i=0; i<nPublishers.Count; i++)
				{
					identifier = "PublishUsing/@PublisherName";					_PublishUsing[i] = publishers[nPublishers[i].Attributes["PublisherName"].Value];
					// A null lookup result means an unknown name. The identifier is swapped for a
					// text naming that publisher, so the final message says which one is missing.
					if( _PublishUsing[i] == null ) 
					{ 
						identifier = string.Format("No publisher settings found for 'Publisher[@Name='{0}']'.",nPublishers[i].Attributes["PublisherName"].Value); 
						throw new Exception("Invalid or missing configuration settings."); 
					}
				}

			}
			catch 
			{
				string path = "";
				try
				{
					for( XmlNode xmlNode = node; xmlNode != null; xmlNode = xmlNode.ParentNode )
					{
						if( xmlNode.NodeType == XmlNodeType.Element )
							path = "/" + xmlNode.Name + path;
					}
				}
				catch { }
				throw new ArgumentException( string.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.",scope,identifier,System.Environment.NewLine,path), path );
			}
			#endregion	
		}
	}


	/// <summary>
	/// Limits and folders for knowledge transformation, read from attributes of its node.
	/// </summary>
	public class HNKnowledgeTransformation
	{
		///<summary>The name of the log you want to write the events from the service to.	  </summary>
		private string _EventLogName = "";
		public string EventLogName { get { return _EventLogName == "" ? HNConfigurationPublishingServer.DefaultEventLogName : _EventLogName; } set { _EventLogName = value; } }

		///<summary>The log-level for entire node	 
		/// Level	Description	
		///
		///0- Trace	
		///(Trace off when Trace=false) 	Information which is only useful during development of the application. 
		///
		///1- Information	(default)	Information which may be useful for diagnostic purposes, when necessary. 
		///
		///2- Error	Provides information about exceptions and errors, which can aid the diagnostic process.
		///3- Critical	Information of extremely high significance, such as the loss of a back-end server.	  
		/// </summary>
		private int _EventLogLevel = -1;
		/// <summary>
		/// Negative means unset and falls back to the publishing server default level.
		/// </summary>
		public int EventLogLevel { get { return _EventLogLevel >= 0 ? _EventLogLevel : HNConfigurationPublishingServer.DefaultEventLogLevel; } set { _EventLogLevel = value; } }

		///<summary>The interval between checks for knowledges to be transformed.	  </summary>
		private double _ServiceInterval = 5000;
		public double ServiceInterval { get { return _ServiceInterval; } set { _ServiceInterval = value; } }

		///<summary>Timeout in milliseconds for a knowledge transformation.	  </summary>
		private int _Timeout = 1800000;
		public int Timeout { get { return _Timeout; } set { _Timeout = value; } }

		///<summary>Retry limit for a knowledge transformation.	  </summary>
		private int _RetryFailedLimit = 3;
		public int RetryFailedLimit { get { return _RetryFailedLimit; } set { _RetryFailedLimit = value; } }

		///<summary>The work directory for libraries. Wild-cards are not allowed!	 </summary>
		private string workDirectory = "";
		public string WorkDirectory { get { return workDirectory; } set { workDirectory = value; } }

		///<summary>The directory where the result of the conversion is placed. Wild-cards are not allowed!	 </summary>
		private string outputDirectory = "";
		public string OutputDirectory { get { return outputDirectory; } set { outputDirectory = value; } }


		///<summary>The URL through which the server can reach this web-site.	 </summary>
		private string conversionUrl = "";
		public string ConversionUrl { get { return conversionUrl; } set { conversionUrl = value; } }

		///<summary>The error-message to match to retry publishing a conversion.	 </summary>
		private string retryPublishOnErrorMessageMatch = "";
		public string RetryPublishOnErrorMessageMatch { get { return retryPublishOnErrorMessageMatch; } set { retryPublishOnErrorMessageMatch = value; } }

		///<summary>The amount of concurrently transformation requests to allow.	</summary>
		private int concurrentRequestsLimit = 4;
		public int ConcurrentRequestsLimit { get { return concurrentRequestsLimit; } set { concurrentRequestsLimit = value; } }

		///<summary>How to access the knowledge file and asset files (default: use of FileStream)		</summary>
		private bool useFileIO = false;
		public bool UseFileIO { get { return useFileIO; } set { useFileIO = value; } }

		///<summary>Wait for all formats to be converted before publishing conversion results		</summary>
		private bool waitForAllFormats = true;
		public bool WaitForAllFormats { get { return waitForAllFormats; } set { waitForAllFormats = value; } }

		public HNKnowledgeTransformation(XmlNode node)
		{
			#region Read and store RoutingServiceConfiguration properties

			// Read required properties from config. XML
			string scope		= "knowledge transformation";
			string identifier	= "";
			try 
			{
				identifier = "@EventLogName";			if( node.Attributes["EventLogName"] != null ) { _EventLogName = node.Attributes["EventLogName"].Value; }
				identifier = "@EventLogLevel";			if( node.Attributes["EventLogLevel"] != null ) { _EventLogLevel = Int32.Parse(node.Attributes["EventLogLevel"].Value); }
				// ServiceInterval, Timeout, WorkDirectory, OutputDirectory and ConversionUrl are
				// required. The other attributes keep their field defaults when absent.
				identifier = "@ServiceInterval";		_ServiceInterval = double.Parse(node.Attributes["ServiceInterval"].Value);
				identifier = "@Timeout";				_Timeout = Int32.Parse(node.Attributes["Timeout"].Value);
				identifier = "@RetryFailedLimit";		if( node.Attributes["RetryFailedLimit"] != null ) { _RetryFailedLimit = Int32.Parse(node.Attributes["RetryFailedLimit"].Value); }
				identifier = "@WorkDirectory";			workDirectory = node.Attributes["WorkDirectory"].Value;
				identifier = "@OutputDirectory";		outputDirectory = node.Attributes["OutputDirectory"].Value;
				identifier = "@ConversionUrl";			conversionUrl = node.Attributes["ConversionUrl"].Value;
				identifier = "@RetryPublishOnErrorMessageMatch";	if( node.Attributes["RetryPublishOnErrorMessageMatch"] != null ) { retryPublishOnErrorMessageMatch = node.Attributes["RetryPublishOnErrorMessageMatch"].Value; }
				identifier = "@ConcurrentRequestsLimit"; 			if( node.Attributes["ConcurrentRequestsLimit"] != null ) { concurrentRequestsLimit = Int32.Parse(node.Attributes["ConcurrentRequestsLimit"].Value); }
				// True only for "true" in any case. Any other value, such as "yes", turns it off.
				identifier = "@UseFileIO"; 						if( node.Attributes["UseFileIO"] != null ) { useFileIO = string.Equals("true", node.Attributes["UseFileIO"].Value, StringComparison.CurrentCultureIgnoreCase); }
				// False only for "false" in any case. Any other value, such as "no", leaves it on.
				identifier = "@WaitForAllFormats"; 				if( node.Attributes["WaitForAllFormats"] != null ) { waitForAllFormats = !string.Equals("false", node.Attributes["WaitForAllFormats"].Value, StringComparison.CurrentCultureIgnoreCase); }
			}
			catch 
			{
				string path = "";
				try
				{
					for( XmlNode xmlNode = node; xmlNode != null; xmlNode = xmlNode.ParentNode )
					{
						if( xmlNode.NodeType == XmlNodeType.Element )
							path = "/" + xmlNode.Name + path;
					}
				}
				catch { }
				throw new ArgumentException( string.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.",scope,identifier,System.Environment.NewLine,path), path );
			}			
			#endregion
		}
	}
}
