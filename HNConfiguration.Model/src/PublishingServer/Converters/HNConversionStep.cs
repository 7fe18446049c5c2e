using System;
using System.Xml;
using HNConfiguration.Model;

namespace HNConfiguration.Model.PublishingServer.Converters
{
    /// <summary>
    /// 'DallemexConfiguration/PublishingServer/Converters/SelectContentType/Output/ConversionStep' element.
    /// </summary>
    public class HNConversionStep : HNElement
    {
        #region constants

        /// <summary>
        /// Element name.
        /// </summary>
        public const string ElementName = "ConversionStep";

        /// <summary>
        /// Element path.
        /// </summary>
        public const string ElementPath = "/DallemexConfiguration/PublishingServer/Converters/SelectContentType/Output/ConversionStep";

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
		/// Gets or sets the 'Path' attribute.
		/// </summary>
		public string Path
		{
			get { return attributes["Path"].Value; }
			set { attributes["Path"].Value = value; }
		}

		#endregion // Attribute properties

		#region Additional read only properties

		#endregion // Additional read only properties

		#region Construction

		/// <summary>
		/// Constructor for creating new elements.
		/// </summary>
		public HNConversionStep()
		{
			// A new step defaults to the literal "path", which check reports as a missing
			// directory unless changed.
			attributes.Add(new HNAttribute("Path", false, ".*", "path"));
		}

		/// <summary>
		/// Constructor used when opening a configuration file.
		/// </summary>
		public HNConversionStep(XmlNode cfgNode) : this()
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
        public HNConversionStep Clone()
        {
            return (HNConversionStep)Clone(true);
        }

        /// <summary>
        /// Clones an element.
        /// </summary>
        public override HNNode Clone(bool deep)
		{
			HNConversionStep hn = new HNConversionStep();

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
			if (!isEnabled) return;

			string message;

			// IsNullOrEmpty, so a null Path is also treated as unset.
			if (string.IsNullOrEmpty(Path))
			{
				message = "The Path is not set. A publication error may occur.";
				checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Error, message));
			}
			else if (!System.IO.Directory.Exists(Path))
			{
				message = string.Format("The Path '{0}' does not exist. A publication error may occur.", Path);
				checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Warning, message));
			}
		}
		#endregion // Check
		#endregion // Specialized methods
	}
}
