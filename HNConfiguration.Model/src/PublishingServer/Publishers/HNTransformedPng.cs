using System;
using System.Xml;
using HNConfiguration.Model;

namespace HNConfiguration.Model.PublishingServer.Publishers
{
    /// <summary>
    /// 'DallemexConfiguration/PublishingServer/Publishers/Publisher/ConstructionRules/TransformedPng' element.
    /// </summary>
    public class HNTransformedPng : HNElement
    {
        #region constants

        /// <summary>
        /// Element name.
        /// </summary>
        public const string ElementName = "TransformedPng";

        /// <summary>
        /// Element path.
        /// </summary>
        public const string ElementPath = "/DallemexConfiguration/PublishingServer/Publishers/Publisher/ConstructionRules/TransformedPng";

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
		/// Gets or sets the 'Url' attribute.
		/// </summary>
		public string Url
		{
			get { return attributes["Url"].Value; }
			set { attributes["Url"].Value = value; }
		}

		#endregion // Attribute properties

		#region Additional read only properties

		#endregion // Additional read only properties

		#region Construction

		/// <summary>
		/// Constructor for creating new elements.
		/// </summary>
		public HNTransformedPng()
		{
			// Url accepts any text and check adds no messages, so this element is never flagged.
			attributes.Add(new HNAttribute("Url", false, ".*", ""));
		}

		/// <summary>
		/// Constructor used when opening a configuration file.
		/// </summary>
		public HNTransformedPng(XmlNode cfgNode) : this()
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
        public HNTransformedPng Clone()
        {
            return (HNTransformedPng)Clone(true);
        }

        /// <summary>
        /// Clones an element.
        /// </summary>
        public override HNNode Clone(bool deep)
		{
			HNTransformedPng hn = new HNTransformedPng();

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
