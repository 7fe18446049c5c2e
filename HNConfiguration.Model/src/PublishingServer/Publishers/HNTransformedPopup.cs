/*
 * Configuration element for a TransformedPopup construction rule with one required Url attribute.
 * Its XML children are kept as comments or unknown nodes, and it has no checks of its own.
 */
using System.Xml;

namespace HNConfiguration.Model.PublishingServer.Publishers
{
	/// <summary>
	/// HNTransformedPopup definition.
	/// </summary>
	public class HNTransformedPopup : HNElement
	{
		public const  string ElementName = "TransformedPopup";
		public const  string ElementPath = "/DallemexConfiguration/PublishingServer/Publishers/Publisher/ConstructionRules/TransformedPopup";

		public override string TagName
		{
			get{ return ElementName; }
		}

		public override string XPath
		{
			get{ return ElementPath; }
		}

        public string Url
        {
            // Reads the entry declared in the constructor; this fails if the attribute collection
            // was replaced by one without "Url".
            get { return this.attributes["Url"].Value; }
            set { this.attributes["Url"].Value = value; }
        }

		public HNTransformedPopup() : base()
		{
            // Url is not nullable, so it is written and hashed even when its value is empty.
            this.attributes.Add(new HNAttribute("Url", false, ".*", ""));
		}

		public HNTransformedPopup(XmlNode cfgNode) : this()
		{
			if(cfgNode == null)
				return;
			// The enabled flag comes from the Disabled_ tag prefix, and the loaded attributes then
			// override the declared default.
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

		public HNTransformedPopup Clone()
		{
			return (HNTransformedPopup)Clone(true);
		}
		public override HNNode Clone(bool deep)
		{
			// The default Url attribute is cleared so that the cloned attributes replace it; the
			// copy gets a new Id.
			HNTransformedPopup transformedPopup = new HNTransformedPopup();

			transformedPopup.isEnabled = this.isEnabled;

			transformedPopup.attributes.Clear();

			for(int a = 0, cntA = this.attributes.Count; a < cntA; a++)
				transformedPopup.attributes.Add(this.attributes[a].Clone());

			// Only a deep copy clones the children, one by one and in order.
			if(deep)
			{
				for(int e = 0, cntE = this.children.Count; e < cntE; e++)
					transformedPopup.AddChild(this.children[e].Clone(deep));
			}

			return transformedPopup;
		}

		/// <summary>
		/// This method is used to check the logical correctness of this element.
		/// </summary>
		protected override void check()
		{
		}
	}
}
