/*
 * Reads broken-link checking settings from one XML element, including a list of credentials taken
 * from its Credentials/Credential children. Optional attributes keep the field defaults when
 * absent, while ServiceSchedule and ServiceStartTime are required. The event log name and level
 * fall back to the publishing server's defaults when they are read while still unset. Any failure
 * while reading becomes an ArgumentException naming the attribute being read and the element's
 * path from the root.
 */
using System;
using System.Xml;


namespace DalleMex.Common.Configuration.PublishingServer
{
    public class HNBrokenLink
	{
		private string _EventLogName = "";
        /// <summary>
        /// An empty stored name means unset, so the getter returns
        /// HNConfigurationPublishingServer.DefaultEventLogName; assigning "" restores that
        /// fallback.
        /// </summary>
        public string EventLogName { get { return (_EventLogName == "" ? HNConfigurationPublishingServer.DefaultEventLogName : _EventLogName); } set { _EventLogName = value; } }
		private int _EventLogLevel = -1;
        /// <summary>
        /// -1 marks unset: any negative value, stored or configured, makes the getter return the
        /// publishing server default, so only 0 and above override it.
        /// </summary>
        public int EventLogLevel { get { return (_EventLogLevel >= 0 ? _EventLogLevel : HNConfigurationPublishingServer.DefaultEventLogLevel); } set { _EventLogLevel = value; } }
		private string _ServiceSchedule = "";
        public string ServiceSchedule { get { return _ServiceSchedule; } set { _ServiceSchedule = value; } }
		private string _ServiceStartTime = "";
        public string ServiceStartTime { get { return _ServiceStartTime; } set { _ServiceStartTime = value; } }
		private bool _CheckExternalLinks = true;
        public bool CheckExternalLinks { get { return _CheckExternalLinks; } set { _CheckExternalLinks = value; } }
		private bool _CheckOutsideLinks = false;
        public bool CheckOutsideLinks { get { return _CheckOutsideLinks; } set { _CheckOutsideLinks = value; } }
		/// <summary>
		/// Kept when OutsideLinkTimeout is absent or empty.
		/// </summary>
		private int _OutsideLinkTimeout = 10000;
        public int OutsideLinkTimeout { get { return _OutsideLinkTimeout; } set { _OutsideLinkTimeout = value; } }
		private string outsideLinkProxy;
        public string OutsideLinkProxy { get { return outsideLinkProxy; } set { outsideLinkProxy = value; } }
		private string outsideLinkProxyExcludes;
        public string OutsideLinkProxyExcludes { get { return outsideLinkProxyExcludes; } set { outsideLinkProxyExcludes = value; } }
		private string _HttpUrlBrokenLink = "";
        public string HttpUrlBrokenLink { get { return _HttpUrlBrokenLink; } set { _HttpUrlBrokenLink = value; } }
		private string _SendErrorMailTo = "";
        public string SendErrorMailTo { get { return _SendErrorMailTo; } set { _SendErrorMailTo = value; } }

		private System.Collections.Generic.List<HNCredential> credentials = new System.Collections.Generic.List<HNCredential>();
        public System.Collections.Generic.List<HNCredential> Credentials { get { return credentials; } set { credentials = value; } }

		public HNBrokenLink(XmlNode node)
		{
            string sectionName = "broken link";
			string currentAttribute = "";
			try
			{
				currentAttribute = "@EventLogName";
				if (node.Attributes["EventLogName"] != null)
				{
					_EventLogName = node.Attributes["EventLogName"].Value;
				}
				currentAttribute = "@EventLogLevel";
				if (node.Attributes["EventLogLevel"] != null)
				{
					_EventLogLevel = int.Parse(node.Attributes["EventLogLevel"].Value);
				}
				currentAttribute = "@ServiceSchedule";
				// Required; a missing attribute throws and is reported as @ServiceSchedule. The
				// value is stored lower-cased.
				_ServiceSchedule = node.Attributes["ServiceSchedule"].Value.ToLower();
				currentAttribute = "@ServiceStartTime";
				_ServiceStartTime = node.Attributes["ServiceStartTime"].Value;
				currentAttribute = "@CheckExternalLinks";
				if (node.Attributes["CheckExternalLinks"] != null)
				{
					// Anything but a case-insensitive "false" enables this check, whereas
					// CheckOutsideLinks below is enabled only by "true", matching their opposite
					// field defaults.
					_CheckExternalLinks = (node.Attributes["CheckExternalLinks"].Value.ToLower() == "false" ? false : true);
				}
				currentAttribute = "@CheckOutsideLinks";
				if (node.Attributes["CheckOutsideLinks"] != null)
				{
					_CheckOutsideLinks = (node.Attributes["CheckOutsideLinks"].Value.ToLower() == "true" ? true : false);
				}
                currentAttribute = "@OutsideLinkTimeout";
                if (node.Attributes["OutsideLinkTimeout"] != null)
                {
                    // An empty value keeps 10000; otherwise Convert.ToInt32 throws on text that is
                    // not a whole number, and this is reported as @OutsideLinkTimeout.
                    _OutsideLinkTimeout = (node.Attributes["OutsideLinkTimeout"].Value == "" ? this._OutsideLinkTimeout : Convert.ToInt32(node.Attributes["OutsideLinkTimeout"].Value));
                }
                currentAttribute = "@OutsideLinkProxy";
                if (node.Attributes["OutsideLinkProxy"] != null)
                {
                    this.outsideLinkProxy = node.Attributes["OutsideLinkProxy"].Value;
                }
                currentAttribute = "@OutsideLinkProxyExcludes";
                if (node.Attributes["OutsideLinkProxyExcludes"] != null)
                {
                    this.outsideLinkProxyExcludes = node.Attributes["OutsideLinkProxyExcludes"].Value;
                }
                currentAttribute = "@HttpUrlBrokenLink";
				if (node.Attributes["HttpUrlBrokenLink"] != null)
				{
					_HttpUrlBrokenLink = node.Attributes["HttpUrlBrokenLink"].Value;
				}
				currentAttribute = "@SendErrorMailTo";
				if (node.Attributes["SendErrorMailTo"] != null)
				{
					_SendErrorMailTo = node.Attributes["SendErrorMailTo"].Value;
				}
				currentAttribute = "@SendErrorMailTo";
				if (node.Attributes["SendErrorMailTo"] != null)
				{
					_SendErrorMailTo = node.Attributes["SendErrorMailTo"].Value;
				}

				currentAttribute = "Credentials";
                credentials.Clear();
				// Adds one HNCredential per Credentials/Credential child, in document order; with
				// no such children the list stays empty.
				XmlNodeList credNodes = node.SelectNodes("Credentials/Credential");
                for (int i = 0, iCount = credNodes.Count; i < iCount; i++)
				{
                    // A credential missing any of its four attributes throws, and this is reported
                    // under the Credentials label.
                    credentials.Add(new HNCredential(credNodes[i]));
				}
			}
			catch
			{
				string path = "";
				try
				{
					// Builds the element path from the root down, skipping non-element nodes such
					// as the document node; failures here are swallowed so the exception below is
					// always thrown.
					for (XmlNode currentNode = node; currentNode != null; currentNode = currentNode.ParentNode)
					{
						if (currentNode.NodeType == XmlNodeType.Element)
						{
							path = "/" + currentNode.Name + path;
						}
					}
				}
				catch
				{
				}
				throw new ArgumentException(string.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", sectionName, currentAttribute, Environment.NewLine, path), path);
			}
		}

        /// <summary>
        /// One set of logon details for a URL. The XML constructor requires the Url, Username,
        /// Password and Domain attributes and throws if any is absent; the parameterless
        /// constructor gives empty strings rather than null.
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
			public HNCredential(XmlNode node)
			{
				Url = node.Attributes["Url"].Value;
				Username = node.Attributes["Username"].Value;
				Password = node.Attributes["Password"].Value;
				Domain = node.Attributes["Domain"].Value;
			}
		}
	}
}
