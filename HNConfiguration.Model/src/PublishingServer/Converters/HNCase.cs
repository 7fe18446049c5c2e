/*
 * Configuration element for one Case entry under SelectContentType, with a required Value
 * attribute and an optional RestrictToExtension attribute. It is parsed, cloned and serialised
 * through the HNElement base and has no checks of its own.
 */
using System.Xml;

namespace HNConfiguration.Model.PublishingServer.Converters
{
	/// <summary>
	/// HNCase definition.
	/// </summary>
	public class HNCase : HNElement
	{
		public const string ElementName = "Case";
		public const string ElementPath = "/DallemexConfiguration/PublishingServer/Converters/SelectContentType/Case";

		public override string TagName
		{
			get { return ElementName; }
		}

		public override string XPath
		{
			get { return ElementPath; }
		}

        public string Value
        {
            get { return this.attributes["Value"].Value; }
            set { this.attributes["Value"].Value = value; }
        }

		public string RestrictToExtension
		{
			get { return this.attributes["RestrictToExtension"].Value; }
			set { this.attributes["RestrictToExtension"].Value = value; }
		}

		public HNCase() : base()
		{
			// Value is not nullable, so it is written even when empty; RestrictToExtension is
			// nullable and left out when empty.
			this.attributes.Add(new HNAttribute("Value", false, ".*", ""));
			this.attributes.Add(new HNAttribute("RestrictToExtension", true, ".*", ""));
		}

		public HNCase(XmlNode cfgNode) : this()
		{
			if(cfgNode == null)
				return;
			// The enabled flag comes from the tag prefix before the attributes are loaded. Every
			// child other than a comment is kept as an unknown node.
			this.isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);
			LoadAttributes(cfgNode);
			XmlNodeList children = cfgNode.ChildNodes;
			for(int x = 0, cntX = children.Count; x < cntX; x++)
			{
				string nodeName = children[x].LocalName;
				switch(nodeName)
				{
					case "#comment":
						this.AddChild(new HNComment(children[x]));
						break;
					default:
						this.AddChild(new HNUnknownNode(children[x]));
						break;
				}
			}
		}

		public HNCase Clone()
		{
			return (HNCase)Clone(true);
		}
		public override HNNode Clone(bool deep)
		{
			// The copy starts with fresh default attributes, which are cleared so that the copied
			// attributes replace them. The copy gets a new Id, and when deep is false it has no
			// children.
			HNCase hnCase = new HNCase();

			hnCase.isEnabled = this.isEnabled;

			hnCase.attributes.Clear();

			for(int a = 0, cntA = this.attributes.Count; a < cntA; a++)
				hnCase.attributes.Add(this.attributes[a].Clone());

			if(deep)
			{
				for(int e = 0, cntE = this.children.Count; e < cntE; e++)
					hnCase.AddChild(this.children[e].Clone(deep));
			}

			return hnCase;
		}

		/// <summary>
		/// This method is used to check the logical correctness of this element.
		/// </summary>
		protected override void check()
		{
		}
	}
}
