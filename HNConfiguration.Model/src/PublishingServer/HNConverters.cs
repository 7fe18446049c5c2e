/*
 * Configuration element for the Converters section, whose only recognised children are
 * SelectContentType elements; every other XML child becomes a comment or unknown node. It declares
 * no attributes, offers typed wrappers over the HNElement child methods and performs no checks.
 */
using System.Collections;
using System.Xml;

namespace HNConfiguration.Model.PublishingServer
{
	/// <summary>
	/// HN Converters
	/// </summary>
	public class HNConverters : HNElement
	{
		public const  string ElementName = "Converters";
		public const  string ElementPath = "/DallemexConfiguration/PublishingServer/Converters";

		public override string TagName
		{
			get{ return ElementName; }
		}

		public override string XPath
		{
			get{ return ElementPath; }
		}

		public HNConverters() : base()
		{
		}

		public HNConverters(XmlNode cfgNode) : this()
		{
			if(cfgNode == null)
				return;
			// Only the enabled flag and the children are read from the XML node; LoadAttributes is
			// not called, so attributes on this node are not taken over.
			this.isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);
			XmlNodeList children = cfgNode.ChildNodes;
			for(int x = 0, cntX = children.Count; x < cntX; x++)
			{
				string nodeName = children[x].LocalName;
				switch(nodeName)
				{
					case "#comment":
						this.AddChild(new HNComment(children[x]));
						break;
					// Both the enabled and the disabled spelling of the tag become an
					// HNSelectContentType built from the raw node.
					case "SelectContentType":
					case "Disabled_SelectContentType":
						this.AddChild(new Converters.HNSelectContentType(children[x]));
						break;
					default:
						this.AddChild(new HNUnknownNode(children[x]));
						break;
				}
			}
		}
		
		public HNConverters Clone()
		{
			return (HNConverters)Clone(true);
		}
		public override HNNode Clone(bool deep)
		{
			// The attributes are copied one clone at a time. A deep copy also clones each child in
			// order through AddChild, while a shallow copy has none. All copies get new Ids.
			HNConverters converters = new HNConverters();

			converters.isEnabled = this.isEnabled;

			converters.attributes.Clear();

			for(int a = 0, cntA = this.attributes.Count; a < cntA; a++)
				converters.attributes.Add(this.attributes[a].Clone());

			if(deep)
			{
				for(int e = 0, cntE = this.children.Count; e < cntE; e++)
					converters.AddChild(this.children[e].Clone(deep));
			}

			return converters;
		}

		/// <summary>
		/// Lists the direct SelectContentType children in child order, disabled ones included.
		/// </summary>
		public Converters.HNSelectContentType[] AllSelectContentTypeElements
		{
			get
			{
				ArrayList list = new ArrayList();
				for(int i = 0, cnt = this.children.Count; i < cnt;i++)
					if(this.children[i] is Converters.HNSelectContentType)
						list.Add(this.children[i]);
				return (Converters.HNSelectContentType[])list.ToArray(typeof(Converters.HNSelectContentType));
			}
		}

		/// <summary>
		/// InsertChild throws for an index outside 0 to Count-1 or for a node that is already
		/// present; its false result for a path mismatch is discarded.
		/// </summary>
		public void Insert(int index, Converters.HNSelectContentType hnElement)
		{
			InsertChild(index, hnElement);
		}

		/// <summary>
		/// Adding a node that is already a child moves it to the end.
		/// </summary>
		public void Add(Converters.HNSelectContentType hnElement)
		{
			AddChild(hnElement);
		}

		/// <summary>
		/// Returns nothing even when the path test refuses the node.
		/// </summary>
		public void Remove(Converters.HNSelectContentType hnElement)
		{
			RemoveChild(hnElement);
		}

		/// <summary>
		/// This method is used to check the logical correctness of this element.
		/// </summary>
		protected override void check()
		{
		}
	}
}
