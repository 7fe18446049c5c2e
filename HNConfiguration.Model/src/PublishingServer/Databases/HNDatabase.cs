/*
 * Represents a Database entry under the publishing server's databases as an element with five
 * string attributes. Building from an XmlNode first registers all five through the default
 * constructor. LoadAttributes then fills them, and each child node is kept as a comment or an
 * opaque unknown node. Clone copies the enabled flag and attributes, and also the children when
 * deep.
 */
using System;
using System.Xml;
using HNConfiguration.Model;

namespace HNConfiguration.Model.PublishingServer.Databases
{
	public class HNDatabase : HNElement
	{
		public const string ElementName = "Database";
		public const string ElementPath = "/DallemexConfiguration/PublishingServer/Databases/Database";

		public override string TagName
		{
			get { return ElementName; }
		}
		public override string XPath
		{
			get { return ElementPath; }
		}

		// HNAttribute Accessors
		public string Type
		{
			get { return attributes["Type"].Value; }
			set { attributes["Type"].Value = value; }
		}
		public string Name
		{
			get { return attributes["Name"].Value; }
			set { attributes["Name"].Value = value; }
		}	
		public string HttpUrlApproval
		{
			get { return attributes["HttpUrlApproval"].Value; }
			set { attributes["HttpUrlApproval"].Value = value; }
		}
		public string HttpUrlProduction
		{
			get { return attributes["HttpUrlProduction"].Value; }
			set { attributes["HttpUrlProduction"].Value = value; }
		}
		public string DefaultReader
		{
			get { return attributes["DefaultReader"].Value; }
			set { attributes["DefaultReader"].Value = value; }
		}	


		// Constructor
		public HNDatabase() : base()
		{
			// All five entries share the pattern .*, which also matches an empty string.
			attributes.Add(new HNAttribute("Type", false, @".*", ""));
			attributes.Add(new HNAttribute("Name", false, @".*", ""));
			attributes.Add(new HNAttribute("HttpUrlApproval", false, @".*", ""));
			attributes.Add(new HNAttribute("HttpUrlProduction", false, @".*", ""));
			attributes.Add(new HNAttribute("DefaultReader", false, @".*", ""));
		}
		// XmlNode Constructor
		public HNDatabase(XmlNode cfgNode) : this()
		{
			if (cfgNode != null)
			{
				// The flag comes from the tag's local name, so a prefixed Database tag loads as a
				// disabled element whose attributes are still read.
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
						// XmlComment nodes report "#comment" as their local name, which is how
						// comments are told apart from elements and text.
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
		public HNDatabase Clone() { return (HNDatabase)this.Clone(true); }
		public override HNNode Clone(bool deep)
		{
			HNDatabase copy = new HNDatabase();
			copy.isEnabled = this.isEnabled;
			// Without this Clear, the copy would hold the constructor's five defaults followed by
			// five copies.
			copy.attributes.Clear();
			for (int i = 0, c = this.attributes.Count; i < c; i++)
				copy.attributes.Add(this.attributes[i].Clone());
			// A shallow clone gets no children at all, rather than shared references to the
			// original's children.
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
