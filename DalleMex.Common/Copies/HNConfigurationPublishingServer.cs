/*
 * Each child setting of the section becomes its own object, exposed read-only through a property.
 * The two defaults are static, so constructing a second instance re-reads them and changes them
 * for every user. A malformed default attribute stops construction with an ArgumentException
 * before any child object exists. The children are then built in a fixed order, with Publishers
 * before Transformers.
 */
using System;
using System.Xml;
using System.Security;
using System.Security.Permissions;

namespace DalleMex.Common
{
	/// <summary>
	/// Reads the /DallemexConfiguration/PublishingServer section. The static defaults are set here
	/// first, then each child object is built.
	/// </summary>
	public class HNConfigurationPublishingServer : HNConfiguration
	{
		// publishing server configuration data
		//
		private static string _DefaultEventLogName = "LogDalleMex";
		/// <summary>
		/// Parsed with int.Parse from the DefaultEventLogLevel attribute; no range check is made,
		/// so a negative value is kept as given.
		/// </summary>
		private static int _DefaultEventLogLevel = 1;	// general messages
		
		/// <summary>
		/// Holds the PublishingServer element, or null when the document has none. The setter lets
		/// callers replace it without rebuilding the child objects.
		/// </summary>
		private XmlNode _ConfigNode = null;
		private DalleMex.Common.Configuration.PublishingServer.HNInstrumentation _Instrumentation;
		private DalleMex.Common.Configuration.PublishingServer.HNBrokenLink _BrokenLink;
		private DalleMex.Common.Configuration.PublishingServer.HNKnowledgeTransformation _KnowledgeTransformation;
		private DalleMex.Common.Configuration.PublishingServer.HNMasterIndex _MasterIndex;
		private DalleMex.Common.Configuration.PublishingServer.HNSmtp _Smtp;
		private DalleMex.Common.Configuration.PublishingServer.HNConverterCollection _Converters;
		private DalleMex.Common.Configuration.PublishingServer.HNPublisherCollection _Publishers;
		private DalleMex.Common.Configuration.PublishingServer.HNTransformerCollection _Transformers;		
		private DalleMex.Common.Configuration.PublishingServer.HNDatabaseCollection _Databases;

		/// <summary>
		/// the name of the event log to be applied on all configuration objects
		/// </summary>
		public static string DefaultEventLogName
		{
			get	{ return _DefaultEventLogName; }
		}

		/// <summary>
		/// the event log level to be applied on all configuration objects
		/// </summary>
		public static int DefaultEventLogLevel
		{
			get { return _DefaultEventLogLevel; }
		}
		
		public XmlNode ConfigNode
		{
			get { return _ConfigNode; }
			set { _ConfigNode = value; }
		}
		
		public DalleMex.Common.Configuration.PublishingServer.HNInstrumentation Instrumentation
		{
			get { return _Instrumentation; }
		}

		public DalleMex.Common.Configuration.PublishingServer.HNBrokenLink BrokenLink
		{
			get { return _BrokenLink; }
		}

		public DalleMex.Common.Configuration.PublishingServer.HNKnowledgeTransformation KnowledgeTransformation
		{
			get { return _KnowledgeTransformation; }
		}

		public DalleMex.Common.Configuration.PublishingServer.HNMasterIndex MasterIndex
		{
			get { return _MasterIndex; }
		}

		public DalleMex.Common.Configuration.PublishingServer.HNSmtp Smtp
		{
			get { return _Smtp; }
		}

		public DalleMex.Common.Configuration.PublishingServer.HNConverterCollection Converters
		{
			get { return _Converters; }
		}

		public DalleMex.Common.Configuration.PublishingServer.HNPublisherCollection Publishers
		{
			get { return _Publishers; }
		}

		public DalleMex.Common.Configuration.PublishingServer.HNTransformerCollection Transformers
		{
			get	{ return _Transformers; }
		}

		public DalleMex.Common.Configuration.PublishingServer.HNDatabaseCollection Databases
		{
			get { return _Databases; }
		}

		
		/// <summary>
		/// default constructor - gets configuration from xml doc
		/// </summary>
		public HNConfigurationPublishingServer()
		{	// configuration data is provided as an XmlNode
			// given the name of a registered configuration section
			XmlNode xmlDoc = ConfigurationXmlDocument;
			// ConfigurationXmlDocument comes from the HNConfiguration base class. The selected
			// node is kept, but the children below are selected again by absolute path from the
			// whole document.
			_ConfigNode = xmlDoc.SelectSingleNode("/DallemexConfiguration/PublishingServer");

			// read DefaultEventLogName and DefaultEventLogLevel from publishing server configuration node
			XmlNode xmlEventLog;
			string objectName = "publishing server";
			// location names the attribute being read, so the error message can say which one
			// failed.
			String location = "";

			try
			{	location = "@DefaultEventLogName";
				xmlEventLog = xmlDoc.SelectSingleNode("/DallemexConfiguration/PublishingServer/@DefaultEventLogName");
				// An absent attribute keeps the current static default rather than resetting it.
				if (xmlEventLog != null)
					_DefaultEventLogName = xmlEventLog.Value;

				location = "@DefaultEventLogLevel";
				xmlEventLog = xmlDoc.SelectSingleNode("/DallemexConfiguration/PublishingServer/@DefaultEventLogLevel");
				if (xmlEventLog != null)
					_DefaultEventLogLevel = int.Parse(xmlEventLog.Value);
			}
			catch
			{	// throw exception with error context
				// Unlike the child classes, the element path here is a fixed string rather than
				// one walked up from a node.
				String xpath = "/DallemexConfiguration/PublishingServer";
				throw new ArgumentException(
					String.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", 
					objectName, location, Environment.NewLine, xpath),
					xpath);
			}

			// get publishing server configuration settings for each object
			xmlEventLog = xmlDoc.SelectSingleNode("/DallemexConfiguration/PublishingServer/Instrumentation");
			// Instrumentation and BrokenLink stay null when their element is absent, so callers
			// must check them before use.
			if (xmlEventLog != null)
				_Instrumentation = new Configuration.PublishingServer.HNInstrumentation(xmlEventLog);

			xmlEventLog = xmlDoc.SelectSingleNode("/DallemexConfiguration/PublishingServer/BrokenLink");
			if (xmlEventLog != null)
				_BrokenLink = new Configuration.PublishingServer.HNBrokenLink(xmlEventLog);

			xmlEventLog = xmlDoc.SelectSingleNode("/DallemexConfiguration/PublishingServer/KnowledgeTransformation");
			// From here on, each constructor receives the node as selected, null included, so
			// handling of a missing element is left to that class.
			_KnowledgeTransformation = new Configuration.PublishingServer.HNKnowledgeTransformation(xmlEventLog);

			xmlEventLog = xmlDoc.SelectSingleNode("/DallemexConfiguration/PublishingServer/MasterIndex");
			_MasterIndex = new Configuration.PublishingServer.HNMasterIndex(xmlEventLog);

			xmlEventLog = xmlDoc.SelectSingleNode("/DallemexConfiguration/PublishingServer/Smtp");
			_Smtp = new Configuration.PublishingServer.HNSmtp(xmlEventLog);

			xmlEventLog = xmlDoc.SelectSingleNode("/DallemexConfiguration/PublishingServer/Converters");
			_Converters = new Configuration.PublishingServer.HNConverterCollection(xmlEventLog);

			xmlEventLog = xmlDoc.SelectSingleNode("/DallemexConfiguration/PublishingServer/Publishers");
			// The Publishers element must exist: HNPublisherCollection calls SelectNodes on the
			// node without a null check, so a missing element throws NullReferenceException.
			_Publishers = new Configuration.PublishingServer.HNPublisherCollection(xmlEventLog);

			xmlEventLog = xmlDoc.SelectSingleNode("/DallemexConfiguration/PublishingServer/Transformers");
			// Publishers must be built before this line, because the transformer collection takes
			// _Publishers by reference.
			_Transformers = new Configuration.PublishingServer.HNTransformerCollection(xmlEventLog, ref _Publishers);
			
			xmlEventLog = xmlDoc.SelectSingleNode("/DallemexConfiguration/PublishingServer/Databases");
			_Databases = new Configuration.PublishingServer.HNDatabaseCollection(xmlEventLog);
		}

	}
}
