/*
 * Holds the settings for one publishing-server module, read from a single XML configuration node.
 * The constructor reads the node's attributes one after another. Before each read it records that
 * setting's XPath, so a failure can say which setting broke. ServiceInterval, RequestInterval,
 * Timeout, ConversionDirectory and PublishingDirectory must be present. The other attributes keep
 * their field defaults when absent. An optional Failover child element fills a nested HNFailover,
 * and UseFailover reports whether that object exists. Any exception during reading becomes a
 * single ArgumentException.
 */
using System;
using System.Web;
using System.Xml;
using DalleMex.Common;

namespace DalleMex.Common.Configuration.PublishingServer
{
    /// <summary>
    /// Specialized configuration class for module HNKnowledgeTransformation
    /// </summary>
    public class HNKnowledgeTransformation
    {
        /// <summary>
        /// An empty string marks the name as unset, so the getter falls back to the shared default.
        /// </summary>
        private string _EventLogName = "";
        /// <summary>
        /// Any negative value, not just -1, makes the getter return the shared default level.
        /// </summary>
        private int _EventLogLevel = -1;
        /// <summary>
        /// The constructor always overwrites this default and the next two, since their attributes
        /// are required. They can only change afterwards through the setters.
        /// </summary>
        private double _ServiceInterval = 5000; // 5 seconds
        private int _RequestInterval = 10; // 10 minutes
        private int _Timeout = 1800000; // 30 minutes. What a long time!
        /// <summary>
        /// This default and the ones below are kept whenever the matching attribute is absent from
        /// the node.
        /// </summary>
        private int _RetryFailedLimit = 3; // Three times OK.
        private string _ConversionDirectory = "";
        private string _PublishingDirectory = "";
        private bool waitForAllFormats = true;
        private bool continueOnFail = false;
        private int concurrentRequestsLimit = 8;

        public string EventLogName
        {
            get
            {
                // Only the empty string triggers the fallback. A null assigned through the setter
                // is returned as is.
                if (_EventLogName == "")
                    return HNConfigurationPublishingServer.DefaultEventLogName;
                else
                    return _EventLogName;
            }
            set
            {
                _EventLogName = value;
            }
        }

        public int EventLogLevel
        {
            get
            {
                // For example, a configured level of 0 is returned unchanged, while -1 or -5
                // returns the default.
                if (_EventLogLevel < 0)
                    return HNConfigurationPublishingServer.DefaultEventLogLevel;
                else
                    return _EventLogLevel;
            }
            set
            {
                _EventLogLevel = value;
            }
        }


        public double ServiceInterval
        {
            get
            {
                return _ServiceInterval;
            }
            set
            {
                _ServiceInterval = value;
            }
        }

        /// <summary>
        ///  Time in minutes between request for listing of requests.
        /// </summary>
        public int RequestInterval
        {
            get
            {
                return _RequestInterval;
            }
            set
            {
                _RequestInterval = value;
            }
        }

        /// <summary>
        /// Timeout in milliseconds waiting for conversion to be completed.
        /// </summary>
        public int Timeout
        {
            get
            {
                return _Timeout;
            }
            set
            {
                _Timeout = value;
            }
        }

        /// <summary>
        /// Limit on number of times a request will be retried after failing.
        /// </summary>
        public int RetryFailedLimit
        {
            get
            {
                return _RetryFailedLimit;
            }
            set
            {
                _RetryFailedLimit = value;
            }
        }

        public string ConversionDirectory
        {
            get
            {
                return _ConversionDirectory;
            }
            set
            {
                _ConversionDirectory = value;
            }
        }

        public string PublishingDirectory
        {
            get
            {
                return _PublishingDirectory;
            }
            set {
                _PublishingDirectory = value;
            }
        }


        public bool WaitForAllFormats {
            get {
                return waitForAllFormats;
            }
            set {
                waitForAllFormats = value;
            }
        }

        public bool ContinueOnFail {
            get {
                return continueOnFail;
            }
            set {
                continueOnFail = value;
            }
        }

        public int ConcurrentRequestsLimit {
            get {
                return concurrentRequestsLimit;
            }
            set {
                concurrentRequestsLimit = value;
            }
        }



        private bool _UseFileIO = false;
        /// <summary>
        /// Read from the optional UseFileIO attribute and false when it is absent.
        /// </summary>
        public bool UseFileIO
        {
            get
            {
                return _UseFileIO;
            }
            set
            {
                _UseFileIO = value;
            }
        }

        private HNFailover _Failover = null;
        public HNFailover Failover
        {
            get
            {
                return _Failover;
            }
            set
            {
                _Failover = value;
            }
        }

        /// <summary>
        /// True whenever a Failover object is set, whether by the constructor or by the setter.
        /// </summary>
        public bool UseFailover
        {
            get
            {
                return !(_Failover == null);
            }
        }

        /// <summary>
        /// Configuration settings specific for this module. Collect settings from
        /// a configuration node and validate them.
        /// </summary>
        /// <param name="node"></param>
        public HNKnowledgeTransformation(XmlNode node)
        {
            // This string is used for error messages.
            string SectionName = "knowledge transformation";

            // This string contains the XPath to the element or attribute
            // that is currently being processed.
            string XPath = "";

            try
            {
                // XPath is reassigned before each read so the catch block can name the setting
                // that failed.
                XPath = "@EventLogName";
                if (node.Attributes["EventLogName"] != null)
                    _EventLogName = node.Attributes["EventLogName"].Value;

                XPath = "@EventLogLevel";
                // Int32.Parse throws on text such as "abc" or on values beyond the Int32 range.
                // The catch below turns that into the ArgumentException.
                if (node.Attributes["EventLogLevel"] != null)
                    _EventLogLevel = Int32.Parse(node.Attributes["EventLogLevel"].Value);

                XPath = "@ServiceInterval";
                // There is no null check here. A missing attribute makes .Value throw, which is
                // what makes this setting required.
                _ServiceInterval = Double.Parse(node.Attributes["ServiceInterval"].Value);

                XPath = "@RequestInterval";
                _RequestInterval = Int32.Parse(node.Attributes["RequestInterval"].Value);

                XPath = "@Timeout";
                _Timeout = Int32.Parse(node.Attributes["Timeout"].Value);

                XPath = "@RetryFailedLimit";
                if (node.Attributes["RetryFailedLimit"] != null)
                    _RetryFailedLimit = Int32.Parse(node.Attributes["RetryFailedLimit"].Value);

                XPath = "@ConversionDirectory";
                _ConversionDirectory = node.Attributes["ConversionDirectory"].Value;

                XPath = "@PublishingDirectory";
                _PublishingDirectory = node.Attributes["PublishingDirectory"].Value;

                XPath = "@WaitForAllFormats";
                if (node.Attributes["WaitForAllFormats"] != null)
                    waitForAllFormats = (node.Attributes["WaitForAllFormats"].Value.ToLower() == "true");

                XPath = "@ContinueOnFail";
                if (node.Attributes["ContinueOnFail"] != null)
                    continueOnFail = (node.Attributes["ContinueOnFail"].Value.ToLower() == "true");

                XPath = "@ConcurrentRequestsLimit";
                // The parsed value is taken as is, so zero or a negative number is accepted.
                if (node.Attributes["ConcurrentRequestsLimit"] != null)
                    concurrentRequestsLimit = Int32.Parse(node.Attributes["ConcurrentRequestsLimit"].Value);

                XPath = "@UseFileIO";
                if (node.Attributes["UseFileIO"] != null)
                    _UseFileIO = (node.Attributes["UseFileIO"].Value.ToLower() == "true");

                // The Failover element is optional, but once it is present all four of its
                // attributes are required.
                if (node.SelectSingleNode("Failover") != null)
                {
                    // The object is assigned before its attributes are read. If a read fails, the
                    // exception still leaves the constructor, so no partly filled instance is
                    // returned to the caller.
                    _Failover = new HNFailover();
                    XPath = "Failover/@ServerName";
                    _Failover.ServerName = node.SelectSingleNode("Failover/@ServerName").Value;
                    XPath = "Failover/@FailoverServerName";
                    _Failover.FailoverServerName = node.SelectSingleNode("Failover/@FailoverServerName").Value;
                    XPath = "Failover/@RequestDelay";
                    // RequestDelay must parse as an Int32, under the same rules as the other
                    // integer attributes.
                    _Failover.RequestDelay = Int32.Parse(node.SelectSingleNode("Failover/@RequestDelay").Value);
                    XPath = "Failover/@RequestsToProcessView";
                    _Failover.RequestsToProcessView = node.SelectSingleNode("Failover/@RequestsToProcessView").Value;
                }

            }
            catch
            {
                // The absolute path is built by walking up through ParentNode and prepending each
                // element's name. For example, node KT under Publishing under configuration gives
                // "/configuration/Publishing/KT". The document node is not an element, so it adds
                // nothing.
                string FullXPath = "";
                // Errors while building the path are swallowed, so the ArgumentException is raised
                // even when the path stays empty.
                try
                {
                    XmlNode n;
                    for (n = node; !(n == null); n = n.ParentNode)
                        if (n.NodeType == XmlNodeType.Element)
                            FullXPath = "/" + n.Name + FullXPath;
                }
                catch
                {
                }
                // The message holds the section name, the relative XPath of the failing setting, a
                // line break and the absolute path, which is also passed as the parameter name.
                // The caught exception is not attached as an inner exception.
                throw new ArgumentException(
                    string.Format(
                        "Invalid or missing configuration settings for {0}: {1}{2}'{3}'.",
                        SectionName, XPath, Environment.NewLine, FullXPath),
                    FullXPath);
            }
        }

        /// <summary>
        /// A plain holder for the failover settings. Its public fields are filled only by the
        /// constructor above, with no validation beyond parsing.
        /// </summary>
        public class HNFailover
        {
            public string ServerName;
            public string FailoverServerName;
            public int RequestDelay;
            public string RequestsToProcessView;
        }
    }
}
