/*
 * Builds the publishing server's configuration view from the XML document supplied by the base
 * configuration class. The constructor reads two attributes of the PublishingServer element into
 * static defaults, then hands each child element to its own section class and keeps the results,
 * which the read-only properties expose. The static defaults are shared by every instance, so each
 * new instance overwrites them with what its document holds. Transformers are built after
 * Publishers and receive that collection by reference, so that order must be kept.
 */
using System;
using System.Xml;

namespace DalleMex.Common
{
    public class HNConfigurationPublishingServer : HNConfiguration
    {
        #region Private Members
        /// <summary>
        /// The PublishingServer element itself, exposed through ConfigNode; null when the document
        /// has no such element, and the setter lets callers replace it.
        /// </summary>
        private XmlNode _ConfigNode;
        /// <summary>
        /// Static, so the value read by the most recent constructor holds for the whole process;
        /// "LogDalleMex" stays in effect when no instance was built or the attribute was never
        /// present.
        /// </summary>
        private static string _DefaultEventLogName = "LogDalleMex";
        /// <summary>
        /// Also static and overwritten on each construction; stays 1 unless a DefaultEventLogLevel
        /// attribute parses as an integer.
        /// </summary>
        private static int _DefaultEventLogLevel = 1;
        /// <summary>
        /// Null when the document has no Instrumentation element, since the constructor only builds
        /// it when the node exists; the same holds for _BrokenLink.
        /// </summary>
        private DalleMex.Common.Configuration.PublishingServer.HNInstrumentation _Instrumentation;
        private DalleMex.Common.Configuration.PublishingServer.HNBrokenLink _BrokenLink;
        private DalleMex.Common.Configuration.PublishingServer.HNKnowledgeTransformation _KnowledgeTransformation;
        private DalleMex.Common.Configuration.PublishingServer.HNMasterIndex _MasterIndex;
        private DalleMex.Common.Configuration.PublishingServer.HNSmtp _Smtp;
        private DalleMex.Common.Configuration.PublishingServer.HNPublisherCollection _Publishers;
        private DalleMex.Common.Configuration.PublishingServer.HNTransformerCollection _Transformers;
        private DalleMex.Common.Configuration.PublishingServer.HNDatabaseCollection _Databases;
        #endregion
        #region Public Methods
        /// <summary>
        /// Gets the default event log name.
        /// </summary>
        /// <value>The default event log name.</value>
        public static String DefaultEventLogName
        {
            get { return _DefaultEventLogName; }
        }
        /// <summary>
        /// Gets the default event log level.
        /// </summary>
        /// <value>The default event log level.</value>
        public static Int32 DefaultEventLogLevel
        {
            get { return _DefaultEventLogLevel; }
        }
        /// <summary>
        /// Gets or sets the config node.
        /// </summary>
        /// <value>The config node.</value>
        public XmlNode ConfigNode
        {
            get { return _ConfigNode; }
            set { _ConfigNode = value; }
        }
        /// <summary>
        /// Gets the instrumentation.
        /// </summary>
        /// <value>The instrumentation.</value>
        public DalleMex.Common.Configuration.PublishingServer.HNInstrumentation Instrumentation
        {
            get { return _Instrumentation; }
        }
        /// <summary>
        /// Gets the broken link.
        /// </summary>
        /// <value>The broken link.</value>
        public DalleMex.Common.Configuration.PublishingServer.HNBrokenLink BrokenLink
        {
            get { return _BrokenLink; }
        }
        /// <summary>
        /// Gets the knowledge transformation.
        /// </summary>
        /// <value>The knowledge transformation.</value>
        public DalleMex.Common.Configuration.PublishingServer.HNKnowledgeTransformation KnowledgeTransformation
        {
            get { return _KnowledgeTransformation; }
        }
        /// <summary>
        /// Gets the master index.
        /// </summary>
        /// <value>The master index.</value>
        public DalleMex.Common.Configuration.PublishingServer.HNMasterIndex MasterIndex
        {
            get { return _MasterIndex; }
        }
        /// <summary>
        /// Gets the smtp.
        /// </summary>
        /// <value>The smtp.</value>
        public DalleMex.Common.Configuration.PublishingServer.HNSmtp Smtp
        {
            get { return _Smtp; }
        }
        /// <summary>
        /// Gets the publishers.
        /// </summary>
        /// <value>The publishers.</value>
        public DalleMex.Common.Configuration.PublishingServer.HNPublisherCollection Publishers
        {
            get { return _Publishers; }
        }
        /// <summary>
        /// Gets the transformers.
        /// </summary>
        /// <value>The transformers.</value>
        public DalleMex.Common.Configuration.PublishingServer.HNTransformerCollection Transformers
        {
            get { return _Transformers; }
        }
        /// <summary>
        /// Gets the databases.
        /// </summary>
        /// <value>The databases.</value>
        public DalleMex.Common.Configuration.PublishingServer.HNDatabaseCollection Databases
        {
            get { return _Databases; }
        }
        #endregion
        #region Constructors
        /// <summary>
		/// Constructs and initializes a new instance of this class from the various "DallemexConfiguration/PublishingServer" configuration XML elements.
		/// </summary>
        public HNConfigurationPublishingServer()
            : base()
        {
            // Read through the inherited ConfigurationXmlDocument after base() has run; every
            // XPath query below is absolute from the document root.
            XmlNode doc = ConfigurationXmlDocument;
            XmlNode node;

            _ConfigNode = doc.SelectSingleNode ("/DallemexConfiguration/PublishingServer");
            
            string sectionName = "publishing server";
            string lastReadConfigurationProperty = "";

            // Only the two attribute reads sit in this try; the child sections below raise their
            // own errors. Example: DefaultEventLogLevel="abc" makes int.Parse throw, and the
            // caller gets an ArgumentException reading "Invalid or missing configuration settings
            // for publishing server: @DefaultEventLogLevel" followed by a line break and
            // '/DallemexConfiguration/PublishingServer'.
            try
            {
                // Updated before each read so the catch block can name the attribute that failed.
                lastReadConfigurationProperty = "@DefaultEventLogName";
                node = doc.SelectSingleNode("/DallemexConfiguration/PublishingServer/@DefaultEventLogName");
                // A missing attribute leaves the current static value in place, which may come
                // from an earlier instance rather than the initial default.
                if (node != null)
                    _DefaultEventLogName = node.Value;
                lastReadConfigurationProperty = "@DefaultEventLogLevel";
                node = doc.SelectSingleNode("/DallemexConfiguration/PublishingServer/@DefaultEventLogLevel");
                if (node != null)
                    _DefaultEventLogLevel = int.Parse(node.Value);
            }
            catch
            {
                // The path is fixed text rather than walked up from a node, and it is also passed
                // as the exception's parameter name.
                string path = "/DallemexConfiguration/PublishingServer";
                throw new ArgumentException(String.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", sectionName, lastReadConfigurationProperty, Environment.NewLine, path), path);
            }

            // Instrumentation and BrokenLink are optional: without their element the matching
            // property returns null.
            node = doc.SelectSingleNode("/DallemexConfiguration/PublishingServer/Instrumentation");
            if (node != null)
                _Instrumentation = new DalleMex.Common.Configuration.PublishingServer.HNInstrumentation(node);

            node = doc.SelectSingleNode("/DallemexConfiguration/PublishingServer/BrokenLink");
            if (node != null)
                _BrokenLink = new DalleMex.Common.Configuration.PublishingServer.HNBrokenLink(node);

            // The remaining sections are constructed even when SelectSingleNode returns null, so
            // each section class decides what an absent element means.
            node = doc.SelectSingleNode("/DallemexConfiguration/PublishingServer/KnowledgeTransformation");
            _KnowledgeTransformation = new DalleMex.Common.Configuration.PublishingServer.HNKnowledgeTransformation(node);

            node = doc.SelectSingleNode("/DallemexConfiguration/PublishingServer/MasterIndex");
            _MasterIndex = new DalleMex.Common.Configuration.PublishingServer.HNMasterIndex(node);

            node = doc.SelectSingleNode("/DallemexConfiguration/PublishingServer/Smtp");
            _Smtp = new DalleMex.Common.Configuration.PublishingServer.HNSmtp(node);

            node = doc.SelectSingleNode("/DallemexConfiguration/PublishingServer/Publishers");
            _Publishers = new DalleMex.Common.Configuration.PublishingServer.HNPublisherCollection(node);

            node = doc.SelectSingleNode("/DallemexConfiguration/PublishingServer/Transformers");
            // Needs _Publishers already built; because it is passed by ref, the transformer
            // collection can replace the field, and Publishers then returns whatever it left
            // there.
            _Transformers = new DalleMex.Common.Configuration.PublishingServer.HNTransformerCollection(node, ref _Publishers);

            node = doc.SelectSingleNode("/DallemexConfiguration/PublishingServer/Databases");
            // HNDatabaseCollection stores each Database child in a Hashtable under its Key, so two
            // entries with the same key make Hashtable.Add throw during this constructor.
            _Databases = new DalleMex.Common.Configuration.PublishingServer.HNDatabaseCollection(node);
        }
        #endregion
    }
}
