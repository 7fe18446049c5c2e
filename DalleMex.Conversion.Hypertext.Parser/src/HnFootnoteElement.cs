using System.Text;
using System.Xml;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// The reference mark of a footnote or endnote inside running text. The note itself follows
	/// as an inner content element with the same id; the mark text is added once the numbering
	/// of the section is known, or taken from the custom mark runs.
	/// </summary>
	public class HnFootnoteElement : HnElement
	{
		public const string ElementName = "footnote";

		public override string TagName
		{
			get { return ElementName; }
		}

		protected HnFootnoteElementAttributes attributes;
		public HnFootnoteElementAttributes Attributes
		{
			get { return this.attributes; }
			set { this.attributes = value; }
		}

		protected HnInlineContents mark = new HnInlineContents();
		public HnInlineContents Mark
		{
			get { return this.mark; }
			set { this.mark = value; }
		}

		public HnFootnoteElement(string id, int index)
		{
			this.attributes = new HnFootnoteElementAttributes(id, index.ToString());
		}

		internal HnFootnoteElement(HnFootnoteElement hnElement)
		{
			this.attributes = new HnFootnoteElementAttributes("", "");
			hnElement.attributes.CopyTo(this.attributes);
		}

		internal override HnNode Clone(bool deep)
		{
			HnFootnoteElement clone = new HnFootnoteElement(this);
			for (int i = 0, c = this.mark.Count; i < c; i++)
				clone.mark.Add(deep ? this.mark[i].Clone(deep) : this.mark[i]);
			return clone;
		}

		/// <summary>
		/// Written inline, without indent or line break.
		/// </summary>
		public override string ToHnXml(string indent)
		{
			if (this.Ignore) return "";

			StringBuilder sb = new StringBuilder();
			sb.Append("<").Append(this.FullQualifiedTagName);
			sb.Append(this.attributes.ToHnXml()).Append(">");
			sb.Append(this.mark.ToHnXml());
			sb.Append("</").Append(this.FullQualifiedTagName).Append(">");
			return sb.ToString();
		}

		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}

		public class HnFootnoteElementAttributes : HnAttributeCollection
		{
			public HnFootnoteElementAttributes(string id, string index)
			{
				this.Add(new HnAttribute("id", id, HnAttributeUsageTypes.Required));
				this.Add(new HnAttribute("index", index, HnAttributeUsageTypes.Required));
			}
		}
	}
}
