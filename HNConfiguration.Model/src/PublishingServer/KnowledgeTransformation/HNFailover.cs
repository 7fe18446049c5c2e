using System;
using System.Xml;
using HNConfiguration.Model;

namespace HNConfiguration.Model.PublishingServer.KnowledgeTransformation
{
    /// <summary>
    /// 'DallemexConfiguration/PublishingServer/KnowledgeTransformation/Failover' element.
    /// </summary>
    public class HNFailover : HNElement
    {
        #region constants

        /// <summary>
        /// Element name.
        /// </summary>
        public const string ElementName = "Failover";
        public const string DisabledElementName = DisabledPrefix + ElementName;

        /// <summary>
        /// Element path.
        /// </summary>
        public const string ElementPath = "/DallemexConfiguration/PublishingServer/KnowledgeTransformation/Failover";

        #endregion // constants

        #region Read only properties

        /// <summary>
        /// Gets the TagName (underlying XML tag name for the element).
        /// </summary>
        public override string TagName
        {
            get { return ElementName; }
        }

        /// <summary>
        /// Gets the unique element path to this element.
        /// </summary>
        public override string XPath
		{
			get { return ElementPath; }
		}

		#endregion // Read only properties

		#region Attribute properties

		/// <summary>
		/// Gets or sets the 'ServerName' attribute.
		/// </summary>
		public string ServerName
		{
			get { return attributes["ServerName"].Value; }
			set { attributes["ServerName"].Value = value; }
		}

		/// <summary>
		/// Gets or sets the 'FailoverServerName' attribute.
		/// </summary>
		public string FailoverServerName
		{
			get { return attributes["FailoverServerName"].Value; }
			set { attributes["FailoverServerName"].Value = value; }
		}

		/// <summary>
		/// Gets or sets the 'RequestDelay' attribute.
		/// </summary>
		public string RequestDelay
		{
			get { return attributes["RequestDelay"].Value; }
			set { attributes["RequestDelay"].Value = value; }
		}

		/// <summary>
		/// Gets or sets the 'RequestsToProcessView' attribute.
		/// </summary>
		public string RequestsToProcessView
		{
			get { return attributes["RequestsToProcessView"].Value; }
			set { attributes["RequestsToProcessView"].Value = value; }
		}

		#endregion // Attribute properties

		#region Additional read only properties

		#endregion // Additional read only properties

		#region Construction

		/// <summary>
		/// Constructor for creating new elements.
		/// </summary>
		public HNFailover()
		{
			attributes.Add(new HNAttribute("ServerName", false, ".*", ""));
			attributes.Add(new HNAttribute("FailoverServerName", false, ".*", ""));
			// Empty is allowed; a set value must be a positive integer such as "250".
			attributes.Add(new HNAttribute("RequestDelay", false, "([1-9][0-9]*)?", ""));
			// Any text is accepted and check does not inspect these attributes.
			attributes.Add(new HNAttribute("RequestsToProcessView", false, ".*", ""));
		}

		/// <summary>
		/// Constructor used when opening a configuration file.
		/// </summary>
		public HNFailover(XmlNode cfgNode) : this()
		{
            if (cfgNode == null) return;

			isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);
			LoadAttributes(cfgNode);

			XmlNodeList childNodes = cfgNode.ChildNodes;
			for (int i = 0, count = childNodes.Count; i < count; ++i)
			{
				string localName = childNodes[i].LocalName;
				switch (localName)
				{
					case HNComment.UntrimmedName: AddChild(new HNComment(childNodes[i])); break;
					default: AddChild(new HNUnknownNode(childNodes[i])); break;
				}
			}
        }

        /// <summary>
        /// Clones an element.
        /// </summary>
        public HNFailover Clone()
        {
            return (HNFailover)Clone(true);
        }

        /// <summary>
        /// Clones an element.
        /// </summary>
        public override HNNode Clone(bool deep)
		{
			HNFailover hn = new HNFailover();

			hn.isEnabled = isEnabled;
			hn.attributes.Clear();
			for (int i = 0, count = attributes.Count; i < count; ++i) hn.attributes.Add(attributes[i].Clone());
			if (deep)
			{
				for (int i = 0, count = children.Count; i < count; ++i) hn.AddChild(children[i].Clone(deep));
			}

			return hn;
		}
		#endregion // Construction
		#region Helper methods

		#endregion // Helper methods

		#region Specialized methods

		#region Check
		/// <summary>
		/// Checks the current node without recursing.
		/// </summary>
		protected override void check()
		{
		}
		#endregion // Check
		#endregion // Specialized methods
	}
}
