/*
 * Models an Output element under SelectContentType, with a Format attribute and an ordered list of
 * conversion-step children. The XmlNode constructor reads the enabled state from the tag prefix
 * and loads file attributes over the defaults. It then wraps each child as a comment, conversion
 * step or unknown node, so all of them are written back. Clone builds a fresh element and swaps
 * its default attributes for copies of the source's. A deep clone also copies the children through
 * AddChild. check records an error when Format is empty, and CheckInfoXml reports it.
 */
using System.Collections;
using System.Xml;

namespace HNConfiguration.Model.PublishingServer.Converters
{
	/// <summary>
	/// HNOutput definition.
	/// </summary>
	public class HNOutput : HNElement
	{
		public const string ElementName = "Output";
		public const string ElementPath = "/DallemexConfiguration/PublishingServer/Converters/SelectContentType/Output";

		public override string TagName
		{
			get { return ElementName; }
		}

		public override string XPath
		{
			get { return ElementPath; }
		}

		public string Format
		{
			get { return this.attributes["Format"].Value; }
			set { this.attributes["Format"].Value = value; }
		}

		public HNOutput() : base()
		{
			// Format defaults to "Source" and its pattern lists the accepted values.
			this.attributes.Add(new HNAttribute("Format", false, "Source|Native|Pdf|Flash|Audio|Transformed", "Source"));
		}

		public HNOutput(XmlNode cfgNode) : this()
		{
			if(cfgNode == null)
				return;
			this.isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);
			LoadAttributes (cfgNode);
			XmlNodeList children = cfgNode.ChildNodes;
			for(int x = 0, cntX = children.Count; x < cntX; x++)
			{
				string nodeName = children[x].LocalName;
				switch(nodeName)
				{
					case "#comment":
						this.AddChild(new HNComment(children[x]));
						break;
					case "ConversionStep":
					// A disabled step is parsed into the same type and takes its state from the
					// tag prefix.
					case "Disabled_ConversionStep":
						this.AddChild(new HNConversionStep(children[x]));
						break;
					default:
						this.AddChild(new HNUnknownNode(children[x]));
						break;
				}
			}
		}

		public HNOutput Clone()
		{
			return (HNOutput)Clone(true);
		}
		public override HNNode Clone(bool deep)
		{
			HNOutput output = new HNOutput();

			output.isEnabled = this.isEnabled;

			// Without clearing, the default Format would sit beside the copied one.
			output.attributes.Clear();

			for(int a = 0, cntA = this.attributes.Count; a < cntA; a++)
				output.attributes.Add(this.attributes[a].Clone());

			if(deep)
			{
				for(int e = 0, cntE = this.children.Count; e < cntE; e++)
					output.AddChild(this.children[e].Clone(deep));
			}

			return output;
		}

		/// <summary>
		/// This method is used to check the logical correctness of this element.
		/// </summary>
		protected override void check()
		{
			// check of enabled state
			if(!this.IsEnabled)
				return;
			// check of required attributes
			if (string.IsNullOrEmpty(this.Format))
			{
				// A file value Format="" overwrites the "Source" default in LoadAttributes and
				// lands here.
				string info = "The Format is not set. A publication error may occur.";
				this.checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Error, info));
			}
		}

		public HNConversionStep[] AllConversionStepElements
		{
			get
			{
				ArrayList list = new ArrayList();
				// Comments and unknown nodes are skipped; steps keep document order.
				for(int i = 0, cnt = this.children.Count; i < cnt;i++)
					if(this.children[i] is HNConversionStep)
						list.Add(this.children[i]);
				return (HNConversionStep[])list.ToArray(typeof(HNConversionStep));
			}
		}

		/// <summary>
		/// InsertChild rejects the end position, so an appended step must go through Add.
		/// </summary>
		public void Insert(int index, HNConversionStep hnElement)
		{
			// InsertChild's bool is dropped, so a node at another path is ignored, while a bad
			// index throws.
			InsertChild(index, hnElement);
		}

		public void Add(HNConversionStep hnElement)
		{
			AddChild(hnElement);
		}

		public void Remove(HNConversionStep hnElement)
		{
			RemoveChild(hnElement);
		}
	}
}
