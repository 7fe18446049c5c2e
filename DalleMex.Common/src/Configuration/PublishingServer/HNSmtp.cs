/*
 * Turns publishing-server XML configuration elements into settings objects. One class reads mail
 * settings: a server, plus sender, recipient and definition-file values for four notification
 * audiences. The other reads link-checking service settings and a list of credentials. Each
 * constructor reads its attributes in a fixed order, recording in nodeName and subNodeName which
 * setting it is about to read. If any read throws, whether from a missing required attribute or an
 * unparsable number, the catch rebuilds the node's element path from its ancestors and rethrows an
 * ArgumentException naming that setting and path. Optional attributes that are absent keep their
 * field defaults.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using DalleMex.Common;


namespace DalleMex.Common.Configuration.PublishingServer
{
    public class HNSmtp
    {
        /// <summary>
        /// Plain holder for one notification audience. Every string starts as "" so that an
        /// attribute missing from the config leaves an empty value rather than null. Name is a
        /// fixed label assigned by the HNSmtp constructor and is not read from XML.
        /// </summary>
        public class HNAudience
        {
            string _From = "";
            public string From
            {
                get { return _From; }
                set { _From = value; }
            }

            string _DefinitionFile = "";
            public string DefinitionFile
            {
                get { return _DefinitionFile; }
                set { _DefinitionFile = value; }
            }

            string _To = "";
            public string To
            {
                get { return _To; }
                set { _To = value; }
            }

            string _Name = "";
            public string Name
            {
                get { return _Name; }
                set { _Name = value; }
            }

            public HNAudience()
            { }
        }

        private string _Server;
        public string Server
        {
            get { return _Server; }
            set { _Server = value; }
        }
        /// <summary>
        /// After the constructor returns, each of the four audiences is set, even when its element
        /// is absent from the config.
        /// </summary>
        HNSmtp.HNAudience _Approval;
        public HNSmtp.HNAudience Approval
        {
            get { return _Approval; }
            set { _Approval = value; }
        }
        HNSmtp.HNAudience _Production;
        public HNSmtp.HNAudience Production
        {
            get { return _Production; }
            set { _Production = value; }
        }
        HNSmtp.HNAudience _BrokenLink;
        public HNSmtp.HNAudience BrokenLink
        {
            get { return _BrokenLink; }
            set { _BrokenLink = value; }
        }
        HNSmtp.HNAudience _PublicationError;
        public HNSmtp.HNAudience PublicationError
        {
            get { return _PublicationError; }
            set { _PublicationError = value; }
        }

        /// <summary>
        /// Initialzes the object with the appropriate xml node
        /// </summary>
        /// <param name="node">config node</param>
        public HNSmtp(System.Xml.XmlNode node)
        {
            // nodeName and subNodeName track progress so the catch can report which section and
            // attribute was being read when the failure happened. Each is updated just before the
            // read it describes.
            string nodeName = "smtp";
            string subNodeName = "";
            try
            {
                subNodeName = "@Server";
                // Server is required. When the attribute is missing the indexer yields null and
                // reading Value throws, which the catch turns into an ArgumentException for
                // @Server.
                _Server = node.Attributes["Server"].Value;
                nodeName = "smtp 'Approval'";
                _Approval = new HNSmtp.HNAudience();
                _Approval.Name = "Approval";
                subNodeName = "Approval/@From";
                // Optional attributes are looked up by XPath relative to the smtp node. When the
                // element or attribute is absent, SelectSingleNode returns null and the field
                // keeps "".
                if (node.SelectSingleNode("Approval/@From") != null)
                    _Approval.From = node.SelectSingleNode("Approval/@From").Value;
                subNodeName = "Approval/@To";
                if (node.SelectSingleNode("Approval/@To") != null)
                    _Approval.To = node.SelectSingleNode("Approval/@To").Value;
                subNodeName = "Approval/@DefinitionFile";
                if (node.SelectSingleNode("Approval/@DefinitionFile") != null)
                    _Approval.DefinitionFile = node.SelectSingleNode("Approval/@DefinitionFile").Value;

                nodeName = "smtp 'Production'";
                _Production = new HNSmtp.HNAudience();
                _Production.Name = "Production";
                subNodeName = "Production/@From";
                if (node.SelectSingleNode("Production/@From") != null)
                    _Production.From = node.SelectSingleNode("Production/@From").Value;
                subNodeName = "Production/@To";
                if (node.SelectSingleNode("Production/@To") != null)
                    _Production.To = node.SelectSingleNode("Production/@To").Value;
                subNodeName = "Approval/@DefinitionFile";
                if (node.SelectSingleNode("Production/@DefinitionFile") != null)
                    _Production.DefinitionFile = node.SelectSingleNode("Production/@DefinitionFile").Value;

                nodeName = "smtp 'BrokenLink'";
                // Only From and DefinitionFile are read for this audience, so its To stays "".
                _BrokenLink = new HNSmtp.HNAudience();
                _BrokenLink.Name = "BrokenLink";
                subNodeName = "BrokenLink/@From";
                if (node.SelectSingleNode("BrokenLink/@From") != null)
                    _BrokenLink.From = node.SelectSingleNode("BrokenLink/@From").Value;
                subNodeName = "Approval/@DefinitionFile";
                if (node.SelectSingleNode("BrokenLink/@DefinitionFile") != null)
                    _BrokenLink.DefinitionFile = node.SelectSingleNode("BrokenLink/@DefinitionFile").Value;

                nodeName = "smtp 'PublicationError'";
                _PublicationError = new HNSmtp.HNAudience();
                _PublicationError.Name = "PublicationError";
                subNodeName = "PublicationError/@From";
                if (node.SelectSingleNode("PublicationError/@From") != null)
                    _PublicationError.From = node.SelectSingleNode("PublicationError/@From").Value;
                subNodeName = "PublicationError/@To";
                if (node.SelectSingleNode("PublicationError/@To") != null)
                    _PublicationError.To = node.SelectSingleNode("PublicationError/@To").Value;
                subNodeName = "PublicationError/@DefinitionFile";
                if (node.SelectSingleNode("PublicationError/@DefinitionFile") != null)
                    _PublicationError.DefinitionFile = node.SelectSingleNode("PublicationError/@DefinitionFile").Value;

            }
            catch
            {
                // create a friendly message of what the user needs to fix
                string xpath = "";
                // Path building has its own empty catch so that any failure here still ends in the
                // ArgumentException below rather than a different exception.
                try
                {
                    System.Xml.XmlNode currentNode = node;
                    while (currentNode != null)
                    {
                        // Only element nodes add a segment, so the document node ends the walk
                        // without contributing. For example, an smtp element inside
                        // <configuration><publishing> gives "/configuration/publishing/smtp".
                        if (currentNode.NodeType == XmlNodeType.Element)
                            xpath = "/" + currentNode.Name + xpath;
                        currentNode = currentNode.ParentNode;
                    }
                }
                catch { }
                // The message names the section and attribute, then puts the quoted path on a new
                // line. For example, a missing Server gives "Invalid or missing configuration
                // settings for smtp: @Server" followed by "'/configuration/publishing/smtp'." The
                // path is also passed as the exception's parameter name.
                throw new ArgumentException(string.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", nodeName, subNodeName, Environment.NewLine, xpath), xpath);
            }
        }
    }

    /// <summary>
    /// Settings for a link-checking service read from one XML element. The event-log getters fall
    /// back to defaults from HNConfigurationPublishingServer when the config leaves them unset.
    /// </summary>
    public class HNBrokenLink
    {
        /// <summary>
        /// One credential entry of four strings: URL, username, password and domain.
        /// </summary>
        public class HNCredential
        {
            public string Url;
            public string Username;
            public string Password;
            public string Domain;
            public HNCredential()
            {
                Url = "";
                Username = "";
                Password = "";
                Domain = "";
            }
            public HNCredential(string url, string username, string password, string domain)
            {
                Url = url;
                Username = username;
                Password = password;
                Domain = domain;
            }
            /// <summary>
            /// All four attributes are required here. A Credential element missing any of them
            /// throws, and the HNBrokenLink constructor reports that under "Credentials".
            /// </summary>
            public HNCredential(System.Xml.XmlNode node)
            {
                Url = node.Attributes["Url"].Value;
                Username = node.Attributes["Username"].Value;
                Password = node.Attributes["Password"].Value;
                Domain = node.Attributes["Domain"].Value;
            }
        }

        private string _EventLogName = "";
        public string EventLogName
        {
            // An empty stored name, which is the initial value, means unset, so the shared default
            // name is returned. Setting "" restores that fallback.
            get { return _EventLogName == "" ? HNConfigurationPublishingServer.DefaultEventLogName : _EventLogName; }
            set { _EventLogName = value; }
        }

        /// <summary>
        /// -1 marks the level as unset. The getter returns the shared default for any negative
        /// value, so a configured -3 also yields the default, while 0 is kept.
        /// </summary>
        private int _EventLogLevel = -1;
        public int EventLogLevel
        {
            get { return _EventLogLevel < 0 ? HNConfigurationPublishingServer.DefaultEventLogLevel : _EventLogLevel; }
            set { _EventLogLevel = value; }
        }

        private string _ServiceSchedule = "";
        public string ServiceSchedule
        {
            get { return _ServiceSchedule; }
            set { _ServiceSchedule = value; }
        }
        private string _ServiceStartTime = "";
        public string ServiceStartTime
        {
            get { return _ServiceStartTime; }
            set { _ServiceStartTime = value; }
        }
        /// <summary>
        /// Opt-out flag. The constructor sets it false only for the text "false" in any case; any
        /// other value leaves it true.
        /// </summary>
        private bool _CheckExternalLinks = true;
        public bool CheckExternalLinks
        {
            get { return _CheckExternalLinks; }
            set { _CheckExternalLinks = value; }
        }
        /// <summary>
        /// Opt-in flag. Only "true" in any case turns it on; "yes" or "1" leave it false.
        /// </summary>
        private bool _CheckOutsideLinks = false;
        public bool CheckOutsideLinks
        {
            get { return _CheckOutsideLinks; }
            set { _CheckOutsideLinks = value; }
        }
        /// <summary>
        /// The default of 10000 is kept when the attribute is absent or empty. A non-numeric value
        /// makes Convert.ToInt32 throw into the catch.
        /// </summary>
        private int _OutsideLinkTimeout = 10000;
        public int OutsideLinkTimeout
        {
            get { return _OutsideLinkTimeout; }
            set { _OutsideLinkTimeout = value; }
        }
        private string outsideLinkProxy = "";
        public string OutsideLinkProxy
        {
            get { return outsideLinkProxy; }
            set { outsideLinkProxy = value; }
        }
        private string outsideLinkProxyExcludes = "";
        public string OutsideLinkProxyExcludes
        {
            get { return outsideLinkProxyExcludes; }
            set { outsideLinkProxyExcludes = value; }
        }
        private string _HttpUrlBrokenLink = "";
        public string HttpUrlBrokenLink
        {
            get { return _HttpUrlBrokenLink; }
            set { _HttpUrlBrokenLink = value; }
        }
        private string _SendErrorMailTo = "";
        public string SendErrorMailTo
        {
            get { return _SendErrorMailTo; }
            set { _SendErrorMailTo = value; }
        }
        /// <summary>
        /// Filled by the constructor with one entry per Credentials/Credential child, in document
        /// order.
        /// </summary>
        private List<HNBrokenLink.HNCredential> credentials = new List<HNBrokenLink.HNCredential>();
        public List<HNBrokenLink.HNCredential> Credentials
        {
            get { return credentials; }
            set { credentials = value; }
        }

        public HNBrokenLink(System.Xml.XmlNode node)
        {
            // Parsing follows the same progress-tracking pattern as the HNSmtp constructor. Here
            // ServiceSchedule and ServiceStartTime are the required attributes.
            string nodeName = "broken link";
            string subNodeName = "";

            try
            {
                subNodeName = "@EventLogName";
                if (node.Attributes["EventLogName"] != null)
                    _EventLogName = node.Attributes["EventLogName"].Value;
                subNodeName = "@EventLogLevel";
                // int.Parse throws on non-numeric text such as "high", which the catch reports as
                // @EventLogLevel.
                if (node.Attributes["EventLogLevel"] != null)
                    _EventLogLevel = int.Parse(node.Attributes["EventLogLevel"].Value);
                subNodeName = "@ServiceSchedule";
                // The schedule is stored lower-cased, so "Daily" and "daily" compare equal
                // afterwards.
                _ServiceSchedule = node.Attributes["ServiceSchedule"].Value.ToLower();

                subNodeName = "@ServiceStartTime";
                _ServiceStartTime = node.Attributes["ServiceStartTime"].Value;

                subNodeName = "@CheckExternalLinks";
                if (node.Attributes["CheckExternalLinks"] != null)
                    _CheckExternalLinks = node.Attributes["CheckExternalLinks"].Value.ToLower() == "false" ? false : true;
                subNodeName = "@CheckOutsideLinks";
                if (node.Attributes["CheckOutsideLinks"] != null)
                    _CheckOutsideLinks = node.Attributes["CheckOutsideLinks"].Value.ToLower() == "true" ? true : false;
                subNodeName = "@OutsideLinkTimeout";
                if (node.Attributes["OutsideLinkTimeout"] != null)
                    _OutsideLinkTimeout = node.Attributes["OutsideLinkTimeout"].Value == "" ? _OutsideLinkTimeout : System.Convert.ToInt32(node.Attributes["OutsideLinkTimeout"].Value);
                subNodeName = "@OutsideLinkProxy";
                if (node.Attributes["OutsideLinkProxy"] != null)
                    outsideLinkProxy = node.Attributes["OutsideLinkProxy"].Value;
                subNodeName = "@OutsideLinkProxyExcludes";
                if (node.Attributes["OutsideLinkProxyExcludes"] != null)
                    outsideLinkProxyExcludes = node.Attributes["OutsideLinkProxyExcludes"].Value;
                subNodeName = "@HttpUrlBrokenLink";
                if (node.Attributes["HttpUrlBrokenLink"] != null)
                    _HttpUrlBrokenLink = node.Attributes["HttpUrlBrokenLink"].Value;
                subNodeName = "@SendErrorMailTo";
                if (node.Attributes["SendErrorMailTo"] != null)
                    _SendErrorMailTo = node.Attributes["SendErrorMailTo"].Value;
                subNodeName = "@SendErrorMailTo";
                if (node.Attributes["SendErrorMailTo"] != null)
                    _SendErrorMailTo = node.Attributes["SendErrorMailTo"].Value;

                subNodeName = "Credentials";
                credentials.Clear();
                // SelectNodes returns an empty list when there is no Credentials element, which
                // leaves credentials empty. Each matching node goes through HNCredential's XML
                // constructor.
                XmlNodeList credentialNodes = node.SelectNodes("Credentials/Credential");
                for (int i = 0, count = credentialNodes.Count; i < count; i++)
                    credentials.Add(new HNBrokenLink.HNCredential(credentialNodes[i]));

            }
            catch
            {
                // create a friendly message of what the user needs to fix
                string xpath = "";
                // Same path building and message as in HNSmtp. For example, a Credential missing
                // Domain yields "...for broken link: Credentials" followed by the element path.
                try
                {
                    System.Xml.XmlNode currentNode = node;
                    while (currentNode != null)
                    {
                        if (currentNode.NodeType == XmlNodeType.Element)
                            xpath = "/" + currentNode.Name + xpath;
                        currentNode = currentNode.ParentNode;
                    }
                }
                catch { }
                throw new ArgumentException(string.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", nodeName, subNodeName, Environment.NewLine, xpath), xpath);
            }

        }
    }
}
