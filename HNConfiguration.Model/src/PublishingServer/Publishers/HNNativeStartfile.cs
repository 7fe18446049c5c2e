/*
 * Represents a NativeStartfile construction rule as an element with a single Rule attribute. The
 * XmlNode constructor registers Rule through the default constructor before LoadAttributes fills
 * it, and keeps each child node as a comment or an unknown node. Clone copies the enabled flag and
 * the attribute, and also the children when deep.
 */
using System;
using System.Xml;
using HNConfiguration.Model;

namespace HNConfiguration.Model.PublishingServer.Publishers
{
	public class HNNativeStartfile : HNElement
	{
		public const string ElementName = "NativeStartfile";
		public const string ElementPath = "/DallemexConfiguration/PublishingServer/Publishers/Publisher/ConstructionRules/NativeStartfile";

		public override string TagName
		{
			get { return ElementName; }
		}
		public override string XPath
		{
			get { return ElementPath; }
		}

		// HNAttribute Accessors
		public string Rule
		{
			get { return attributes["Rule"].Value; }
			set { attributes["Rule"].Value = value; }
		}

		// Constructor
		public HNNativeStartfile() : base()
		{
			// The Rule accessor above looks this entry up by the same name, so both strings must
			// match.
			attributes.Add(new HNAttribute("Rule", false, @".*", ""));
		}
		// XmlNode Constructor
		public HNNativeStartfile(XmlNode cfgNode) : this()
		{
			if (cfgNode != null)
			{
				isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);
				// Attributes
				LoadAttributes(cfgNode);
				// Children
				XmlNodeList nodeList = cfgNode.ChildNodes;
				for (int i = 0; i < nodeList.Count; i++)
				{
					String name = nodeList[i].LocalName;
					switch (name)
					{
						case "#comment":
							AddChild(new HNComment(nodeList[i]));
							break;
						default:
							AddChild(new HNUnknownNode(nodeList[i]));
							break;
					}
				}
			}
		}

		// Clone
		public HNNativeStartfile Clone() { return (HNNativeStartfile)this.Clone(true); }
		public override HNNode Clone(bool deep)
		{
			HNNativeStartfile copy = new HNNativeStartfile();
			copy.isEnabled = this.isEnabled;
			// Clear removes the Rule entry added by the constructor, so the copy ends up with only
			// the original's attributes.
			copy.attributes.Clear();
			for (int i = 0, c = this.attributes.Count; i < c; i++)
				copy.attributes.Add(this.attributes[i].Clone());
			if (deep)
				for (int i = 0, c = this.children.Count; i < c; i++)
					copy.AddChild(this.children[i].Clone(deep));
			return copy;
		}
		
		// Required methods
		protected override void check()
		{
		}
	}
}
