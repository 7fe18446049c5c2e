using System;
using System.Xml;
using HNConfiguration.Model;

namespace HNConfiguration.Model.PublishingServer.Smtp
{
    /// <summary>
    /// 'DallemexConfiguration/PublishingServer/Smtp/Production' element.
    /// </summary>
    public class HNProduction : HNElement
    {
        #region constants

        /// <summary>
        /// Element name.
        /// </summary>
        public const string ElementName = "Production";

        /// <summary>
        /// Element path.
        /// </summary>
        public const string ElementPath = "/DallemexConfiguration/PublishingServer/Smtp/Production";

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
		/// Gets or sets the 'From' attribute.
		/// </summary>
		public string From
		{
			get { return attributes["From"].Value; }
			set { attributes["From"].Value = value; }
		}

		/// <summary>
		/// Gets or sets the 'DefinitionFile' attribute.
		/// </summary>
		public string DefinitionFile
		{
			get { return attributes["DefinitionFile"].Value; }
			set { attributes["DefinitionFile"].Value = value; }
		}

		#endregion // Attribute properties

		#region Additional read only properties

		#endregion // Additional read only properties

		#region Construction

		/// <summary>
		/// Constructor for creating new elements.
		/// </summary>
		public HNProduction()
		{
			attributes.Add(new HNAttribute("From", false, ".*", ""));
			attributes.Add(new HNAttribute("DefinitionFile", false, ".*", ""));
		}

		/// <summary>
		/// Constructor used when opening a configuration file.
		/// </summary>
		public HNProduction(XmlNode cfgNode) : this()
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
        public HNProduction Clone()
        {
            return (HNProduction)Clone(true);
        }

        /// <summary>
        /// Clones an element.
        /// </summary>
        public override HNNode Clone(bool deep)
		{
			HNProduction hn = new HNProduction();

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

			// Both an unset and a missing definition file are warnings only, not errors.
			if (DefinitionFile == "")
			{
				message = "The DefinitionFile is not set. A publication warning may occur.";
				checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Warning, message));
			}
			else if (!System.IO.File.Exists(DefinitionFile))
			{
				message = string.Format("The DefinitionFile '{0}' does not exist. A publication warning may occur.", DefinitionFile);
				checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Warning, message));
			}
		}
		#endregion // Check
		#endregion // Specialized methods
	}
}
