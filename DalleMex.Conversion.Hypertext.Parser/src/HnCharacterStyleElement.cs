using System;
using System.Text;
using System.Xml;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// A character style: the style identity attributes ahead of the character formatting
	/// attributes, written as a self-closing style element.
	/// </summary>
	public class HnCharacterStyleElement : HnStyleElement
	{
		public class HnCharacterStyleElementAttributes : HnCharacterAttributeCollection
		{
			/// <summary>
			/// As with paragraph styles, the XML attribute name is "Name" with a capital letter.
			/// </summary>
			public string Name
			{
				get { return this["Name"].Value; }
				set { this["Name"].Value = value; }
			}

			public string DisplayName
			{
				get { return this["displayName"].Value; }
				set { this["displayName"].Value = value; }
			}

			public string Aliases
			{
				get { return this["aliases"].Value; }
				set { this["aliases"].Value = value; }
			}

			public HnCharacterStyleElementAttributes(string styleId) : base()
			{
				this.Insert(0, new HnAttribute[] {
					new HnAttribute("type", "char", SimpleTypes.HnAttributeUsageTypes.Required),
					new HnAttribute("styleId", styleId, SimpleTypes.HnAttributeUsageTypes.Required),
					new HnAttribute("Name", SimpleTypes.HnAttributeUsageTypes.Optional),
					new HnAttribute("displayName", SimpleTypes.HnAttributeUsageTypes.Optional),
					new HnAttribute("aliases", SimpleTypes.HnAttributeUsageTypes.Optional) });
			}
		}

		protected HnCharacterStyleElementAttributes attributes;

		public HnCharacterStyleElementAttributes Attributes
		{
			get { return this.attributes; }
			set { this.attributes = value; }
		}

		public override SimpleTypes.HnStyleTypes StyleType
		{
			get { return SimpleTypes.HnStyleTypes.Char; }
		}

		public HnCharacterStyleElement(string styleId) : base(styleId)
		{
			this.attributes = new HnCharacterStyleElementAttributes(styleId);
		}

		internal override HnNode Clone(bool deep)
		{
			return null; //a style has nothing to clone
		}

		public override string ToHnXml(string indent)
		{
			if (this.Ignore) return "";

			StringBuilder sb = new StringBuilder();
			sb.Append(indent).Append("<").Append(this.FullQualifiedTagName);
			sb.Append(this.attributes.ToHnXml()).Append("/>").Append(Environment.NewLine);
			return sb.ToString();
		}

		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}
	}
}
