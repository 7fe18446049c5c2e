/*
 * Represents a paragraph style definition whose attributes combine the inherited paragraph
 * formatting with identifying fields such as type, styleId and names. Its style type is always
 * Para, and it serializes as a single self-closing element. The linked list style id and level are
 * kept on the object but are not part of that output.
 */
using System;
using System.Text;
using System.Xml;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Summary description for HnParagraphStyleElement.
	/// </summary>
	public class HnParagraphStyleElement : HnStyleElement
	{

		public class HnParagraphStyleElementAttributes : HnParagraphAttributeCollection
		{
			public string StyleId
			{
				get
				{
					return this["styleId"].Value;
				}
				set
				{
					this["styleId"].Value = value;
				}
			}

			public string Name
			{
				get
				{
					return this["Name"].Value;
				}
				set
				{
					this["Name"].Value = value;
				}
			}

			public string DisplayName
			{
				get
				{
					return this["displayName"].Value;
				}
				set
				{
					this["displayName"].Value = value;
				}
			}

			public string Aliases
			{
				get
				{
					return this["aliases"].Value;
				}
				set
				{
					this["aliases"].Value = value;
				}
			}


			/// <summary>
			/// The base constructor has already added the paragraph attributes, so these five go in
			/// at position 0 ahead of them. Type, fixed to para, and styleId are required, while
			/// Name, displayName and aliases are optional. The Name key starts with a capital
			/// letter, unlike the others, and the property above must use the same spelling.
			/// </summary>
			public HnParagraphStyleElementAttributes(string styleId) : base()
			{
				this.Insert(0, new HnAttribute[] {
					new HnAttribute("type", "para", SimpleTypes.HnAttributeUsageTypes.Required),
					new HnAttribute("styleId", styleId, SimpleTypes.HnAttributeUsageTypes.Required),
					new HnAttribute("Name", SimpleTypes.HnAttributeUsageTypes.Optional),
					new HnAttribute("displayName", SimpleTypes.HnAttributeUsageTypes.Optional),
					new HnAttribute("aliases", SimpleTypes.HnAttributeUsageTypes.Optional) });
			}
		}

		protected HnParagraphStyleElementAttributes attributes;

		public HnParagraphStyleElementAttributes Attributes
		{
			get { return this.attributes; }
			set { this.attributes = value; }
		}

		public override SimpleTypes.HnStyleTypes StyleType
		{
			get
			{
				return SimpleTypes.HnStyleTypes.Para;
			}
		}

		/// <summary>
		/// list id of the linked list style; never null
		/// </summary>
		public string LinkedListStyleListId
		{
			get { return this.linkedListStyleListId; }
			// A null value is stored as an empty string, which, together with the field's empty
			// initial value, keeps the getter from ever returning null.
			set { this.linkedListStyleListId = value == null ? "" : value; }
		}

		/// <summary>
		/// list level of the linked list style; never null
		/// </summary>
		public string LinkedListStyleListLevel
		{
			get { return this.linkedListStyleListLevel; }
			set { this.linkedListStyleListLevel = value == null ? "" : value; }
		}

		protected string linkedListStyleListId = "";
		protected string linkedListStyleListLevel = "";

		public HnParagraphStyleElement(string styleId) : base(styleId)
		{
			this.attributes = new HnParagraphStyleElementAttributes(styleId);
		}

		#region internal use only
		internal override HnNode Clone(bool deep)
		{
			return null; //a style has nothing to clone
		}

		public override string ToHnXml(string indent)
		{
			if (this.Ignore) return "";

			StringBuilder sb = new StringBuilder();

			// The indent is written before the tag and a line break after it, so each style takes
			// exactly one line at the given indent.
			sb.Append(indent).Append("<").Append(this.FullQualifiedTagName);
			sb.Append(this.attributes.ToHnXml()).Append("/>").Append(Environment.NewLine);

			return sb.ToString();
		}

		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}
		#endregion
	}
}
