/*
 * Models one Conversion entry of the configuration as an element with six string attributes that
 * can be read from an XmlNode, edited and cloned. The XmlNode constructor first runs the default
 * constructor to register every attribute. LoadAttributes then fills them, and each child node is
 * wrapped as a comment or an opaque unknown node. Replace rewrites the raw XML of those unknown
 * children. Clone builds a fresh instance with copied attributes and, when deep, copied children.
 */
using System;
using System.Xml;
using HNConfiguration.Model;

namespace HNConfiguration.Model.Conversions
{
	public class HNConversion : HNElement
	{
		public const string ElementName = "Conversion";
		public const string ElementPath = "/DallemexConfiguration/Conversions/Conversion";

		public override string TagName
		{
			get { return ElementName; }
		}
		public override string XPath
		{
			get { return ElementPath; }
		}

		// HNAttribute Accessors
		public string Name
		{
			// Each accessor indexes the list by the exact name registered in the constructor, so
			// renaming one without the other breaks the lookup.
			get { return attributes["Name"].Value; }
			set { attributes["Name"].Value = value; }
		}
		public string Extensions
		{
			get { return attributes["Extensions"].Value; }
			set { attributes["Extensions"].Value = value; }
		}
		public string DocTypes
		{
			get { return attributes["DocTypes"].Value; }
			set { attributes["DocTypes"].Value = value; }
		}
		public string Timeout
		{
			get { return attributes["Timeout"].Value; }
			set { attributes["Timeout"].Value = value; }
		}
		public string OnError
		{
			get { return attributes["OnError"].Value; }
			set { attributes["OnError"].Value = value; }
		}
		public string Type
		{
			get { return attributes["Type"].Value; }
			set { attributes["Type"].Value = value; }
		}	

		// Replace XML text in HNUnknownNode
		public void Replace(string find, string replace)
		{
			// Only direct children are visited, and only unknown nodes change; comments keep their
			// text. This is String.Replace, so a null or empty find string throws, and every
			// occurrence is replaced: "aXa" with find "a" and replace "b" becomes "bXb".
			foreach (HNNode node in children)
			{
				if (node is HNUnknownNode)
				{
					HNUnknownNode unknownNode = (HNUnknownNode)node;
					unknownNode.NodeXml = unknownNode.NodeXml.Replace(find, replace);
				}
			}
		}
		// Constructor
		public HNConversion() : base()
		{
			attributes.Add(new HNAttribute("Name", false, @".+", ElementName));
			attributes.Add(new HNAttribute("Extensions", true, @".*", ""));
			attributes.Add(new HNAttribute("DocTypes", true, @".*", ""));
			// Timeout is the only entry here with a digits-only pattern, and its "600000" matches
			// that pattern.
			attributes.Add(new HNAttribute("Timeout", true, @"[0-9]+", "600000"));
			attributes.Add(new HNAttribute("OnError", true, @".*", ""));
			attributes.Add(new HNAttribute("Type", false, @".*", ""));
		}
		// XmlNode Constructor
		public HNConversion(XmlNode cfgNode) : this()
		{
			if (cfgNode != null)
			{
				// A tag starting with DisabledPrefix loads as disabled, and its attributes are
				// still read. A null node skips all loading and keeps the constructor's defaults.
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
							// Every child that is not a comment, text as well as elements, is kept
							// whole as an unknown node.
							AddChild(new HNUnknownNode(nodeList[i]));
							break;
					}
				}
			}
		}

		// Clone
		public HNConversion Clone() { return (HNConversion)this.Clone(true); }
		public override HNNode Clone(bool deep)
		{
			HNConversion copy = new HNConversion();
			copy.isEnabled = this.isEnabled;
			// Clear drops the defaults the constructor just added, so the copied attributes are
			// not appended after duplicates.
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
