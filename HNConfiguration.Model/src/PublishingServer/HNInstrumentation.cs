/*
 * Configuration element for instrumentation settings, with optional File and Trace attributes. Its
 * XML children are kept only as comments or unknown nodes, and it performs no checks.
 */
using System.Xml;

namespace HNConfiguration.Model.PublishingServer
{
	/// <summary>
	/// HNInstrumentation definition.
	/// </summary>
	public class HNInstrumentation : HNElement
	{
        public const string ElementName = "Instrumentation";
        public const string ElementPath = "/DallemexConfiguration/PublishingServer/Instrumentation";

		public override string TagName
		{
			get{ return ElementName; }
		}

		public override string XPath
		{
			get{ return ElementPath; }
		}

		/// <summary>
		/// Reads the entry declared in the constructor; this fails if the attribute collection was
		/// replaced by one without "File".
		/// </summary>
		public string File
		{
			get { return this.attributes["File"].Value; }
			set { this.attributes["File"].Value = value; }
		}
		public string Trace
		{
			get { return this.attributes["Trace"].Value; }
			set { this.attributes["Trace"].Value = value; }
		}

        public HNInstrumentation(): base()
		{
            // Both attributes are nullable, so an empty File or Trace is left out when written and
            // ignored by the change hash.
            this.attributes.Add(new HNAttribute("File", true, ".*", ""));
            this.attributes.Add(new HNAttribute("Trace", true, ".*", ""));
		}

		public HNInstrumentation(XmlNode cfgNode) : this()
		{
			if(cfgNode == null)
				return;
			// The enabled flag is read from the tag prefix first, then the attributes are loaded
			// over the declared defaults.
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

		public HNInstrumentation Clone()
		{
			return (HNInstrumentation)Clone(true);
		}
		public override HNNode Clone(bool deep)
		{
			// The default attributes are cleared and replaced with clones of this element's
			// attributes; the copy has a new Id.
			HNInstrumentation instrumentation = new HNInstrumentation();

			instrumentation.isEnabled = this.isEnabled;

			instrumentation.attributes.Clear();

			for(int a = 0, cntA = this.attributes.Count; a < cntA; a++)
				instrumentation.attributes.Add(this.attributes[a].Clone());

			// Only a deep copy takes over the children, including comments and unknown nodes.
			if(deep)
			{
				for(int e = 0, cntE = this.children.Count; e < cntE; e++)
					instrumentation.AddChild(this.children[e].Clone(deep));
			}

			return instrumentation;
		}

		/// <summary>
		/// This method is used to check the logical correctness of this element.
		/// </summary>
		protected override void check()
		{
		}
	}
}
