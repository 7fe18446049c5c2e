/*
 * Represents a self-closing bookmark marker identified by an id and a position, with an optional
 * name and index. The constructors fill both the read-only Id and Position fields and a nested
 * attribute collection, and only the attribute collection is written out, so the two start out
 * equal. A bookmark has no children, so cloning copies only its attributes. It can be written
 * either inline or on its own indented line.
 */
using System;
using System.Text;
using System.Xml;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnBookmarkElement : HnElement
	{
		public const string ElementName = "bookmark";

		public override string TagName
		{
			get
			{
				return ElementName;
			}																 
		}

		protected HnBookmarkElementAttributes attributes;
		public HnBookmarkElementAttributes Attributes
		{
			get
			{
				return attributes;
			}
			set 
			{
				attributes = value;
			}
		}
	
		protected string id;
		public string Id
		{
			get
			{
				return id;
			}
		}
		
		protected HnPositionTypes position;
		public HnPositionTypes Position
		{
			get
			{
				return position;
			}
		}
		
		public HnBookmarkElement(string id, HnPositionTypes position)
		{
			this.id       = id;
			this.position = position;

			// The position's enum name is lowercased for the pos attribute, so a member named
			// Start would be written as start.
			attributes = new HnBookmarkElementAttributes(id, position.ToString().ToLower());
		}

		public HnBookmarkElement(string id, HnPositionTypes position, string name, int index)
		{
			this.id       = id;
			this.position = position;

			attributes = new HnBookmarkElementAttributes(id, position.ToString().ToLower());
			attributes.Name = name;
			// The index is stored as its decimal string, so 3 becomes "3".
			attributes.Index = index.ToString();
		}

		internal HnBookmarkElement(HnBookmarkElement hnElement)
		{
			this.id       = hnElement.id;
			this.position = hnElement.position;

			// A fresh collection is filled from the source, so the clone can change its attributes
			// without touching the original's.
			attributes = new HnBookmarkElementAttributes();
			hnElement.attributes.CopyTo(attributes);
		}

		internal override HnNode Clone(bool deep)
		{
			// The deep flag makes no difference, since a bookmark has no child nodes.
			return new HnBookmarkElement(this);
		}

		public override string ToHnXml(string indent)
		{
			if (this.Ignore)
				return "";

			// The inline form: unlike ToIndentedHnXml, it does not use the indent argument and
			// adds no line break after the tag.
			StringBuilder sb = new StringBuilder();
			sb.Append("<").Append(this.FullQualifiedTagName);
			sb.Append(attributes.ToHnXml()).Append(" />");

			return sb.ToString();
		}

		public string ToIndentedHnXml(string indent)
		{
			if (this.Ignore)
				return "";

			StringBuilder sb = new StringBuilder();
			sb.Append(indent).Append("<").Append(this.FullQualifiedTagName);
			sb.Append(attributes.ToHnXml()).Append(" />").Append(Environment.NewLine);

			return sb.ToString();
		}

		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}

		public class HnBookmarkElementAttributes : HnAttributeCollection
		{
			#region Public Properties

			public string Id
			{
				get
				{
					return this["id"].Value;
				}
			}

			public string Position
			{
				get
				{
					return this["pos"].Value;
				}
			}

			public string Name
			{
				get
				{
					return this["name"].Value;
				}
				set
				{
					this["name"].Value = value;
				}
			}

			public string Index
			{
				get
				{
					return this["index"].Value;
				}
				set
				{
					this["index"].Value = value;
				}
			}

			#endregion

			#region Constructors

			/// <summary>
			/// Registers the same four attributes with empty values. The copy constructor then
			/// fills them through CopyTo, and the named properties above rely on these four entries
			/// being present.
			/// </summary>
			internal HnBookmarkElementAttributes() : base()
			{
				Add(new HnAttribute("id", HnAttributeUsageTypes.Required));
				Add(new HnAttribute("pos", HnAttributeUsageTypes.Required));
				Add(new HnAttribute("name", HnAttributeUsageTypes.Optional));
				Add(new HnAttribute("index", HnAttributeUsageTypes.Optional));
			}

			public HnBookmarkElementAttributes(string id, string pos) : base()
			{
				Add(new HnAttribute("id", id, HnAttributeUsageTypes.Required));
				Add(new HnAttribute("pos", pos, HnAttributeUsageTypes.Required));
				Add(new HnAttribute("name", HnAttributeUsageTypes.Optional));
				Add(new HnAttribute("index", HnAttributeUsageTypes.Optional));
			}

			#endregion
		}
	}
}
