/*
 * Represents a TransformedLinkInternal construction rule, an element carrying one Rule attribute.
 * Loading from an XmlNode runs the default constructor first, so Rule exists when LoadAttributes
 * fills it. Children are kept as comments or unknown nodes so they are carried along unchanged.
 * Clone returns a fresh instance with the enabled flag and attributes copied and, for a deep copy,
 * each child cloned in turn.
 */
using System;
using System.Xml;
using HNConfiguration.Model;

namespace HNConfiguration.Model.PublishingServer.Publishers
{
	public class HNTransformedLinkInternal : HNElement
	{
		public const string ElementName = "TransformedLinkInternal";
		public const string ElementPath = "/DallemexConfiguration/PublishingServer/Publishers/Publisher/ConstructionRules/TransformedLinkInternal";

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
		public HNTransformedLinkInternal() : base()
		{
			attributes.Add(new HNAttribute("Rule", false, @".*", ""));
		}
		// XmlNode Constructor
		public HNTransformedLinkInternal(XmlNode cfgNode) : this()
		{
			if (cfgNode != null)
			{
				// A tag beginning with DisabledPrefix yields a disabled element. A null node skips
				// all loading and leaves the constructor's defaults.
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
		public HNTransformedLinkInternal Clone() { return (HNTransformedLinkInternal)this.Clone(true); }
		public override HNNode Clone(bool deep)
		{
			// The copy starts from a fresh instance, so its Rule entry has to be cleared before
			// the original's attributes are copied in.
			HNTransformedLinkInternal copy = new HNTransformedLinkInternal();
			copy.isEnabled = this.isEnabled;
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
