/*
 * Defines a fixed set of paragraph formatting attributes (margins, borders, padding, indent, line
 * height and spacing, alignment, background color, tabs) together with a nested character
 * attribute collection. Each property reads or writes the attribute of the same name through the
 * base collection's string indexer. The constructor registers every one of those names. The copy,
 * subtract and serialize methods act on both the paragraph attributes and the nested character
 * style, always paragraph level first.
 */
using System.Text;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnParagraphAttributeCollection : HnAttributeCollection
	{
		/// <summary>
		/// This property, like every one below, depends on the constructor having added an
		/// attribute under exactly the same name. The name strings here and in the constructor must
		/// stay identical.
		/// </summary>
		public string MarginLeft
		{
			get { return this["marginLeft"].Value; }
			set { this["marginLeft"].Value = value; }
		}
		public string MarginTop
		{
			get { return this["marginTop"].Value; }
			set { this["marginTop"].Value = value; }
		}
		public string MarginRight
		{
			get { return this["marginRight"].Value; }
			set { this["marginRight"].Value = value; }
		}
		public string MarginBottom
		{
			get { return this["marginBottom"].Value; }
			set { this["marginBottom"].Value = value; }
		}
		public string Border
		{
			// Border reads and writes the attribute named "border" that the constructor adds.
			get { return this["border"].Value; }
			set { this["border"].Value = value; }
		}
		public string BorderLeft
		{
			get { return this["borderLeft"].Value; }
			set { this["borderLeft"].Value = value; }
		}
		public string BorderTop
		{
			get { return this["borderTop"].Value; }
			set { this["borderTop"].Value = value; }
		}
		public string BorderRight
		{
			get { return this["borderRight"].Value; }
			set { this["borderRight"].Value = value; }
		}
		public string BorderBottom
		{
			get { return this["borderBottom"].Value; }
			set { this["borderBottom"].Value = value; }
		}
		public string PaddingLeft
		{
			get { return this["paddingLeft"].Value; }
			set { this["paddingLeft"].Value = value; }
		}
		public string PaddingTop
		{
			get { return this["paddingTop"].Value; }
			set { this["paddingTop"].Value = value; }
		}
		public string PaddingRight
		{
			get { return this["paddingRight"].Value; }
			set { this["paddingRight"].Value = value; }
		}
		public string PaddingBottom
		{
			get { return this["paddingBottom"].Value; }
			set { this["paddingBottom"].Value = value; }
		}
		public string Indent
		{
			get { return this["indent"].Value; }
			set { this["indent"].Value = value; }
		}
		public string LineHeight
		{
			get { return this["lineHeight"].Value; }
			set { this["lineHeight"].Value = value; }
		}
		public string LineSpacing
		{
			get { return this["lineSpacing"].Value; }
			set { this["lineSpacing"].Value = value; }
		}
		public string Align
		{
			get { return this["align"].Value; }
			set { this["align"].Value = value; }
		}
		public string BackgroundColor
		{
			get { return this["backgroundColor"].Value; }
			set { this["backgroundColor"].Value = value; }
		}
		public string Tabs
		{
			get { return this["tabs"].Value; }
			set { this["tabs"].Value = value; }
		}

		/// <summary>
		/// Created once in the constructor and never replaced, since there is no setter. CopyTo and
		/// Subtract reach the other instance's field directly.
		/// </summary>
		protected HnCharacterAttributeCollection characterStyle;
		public HnCharacterAttributeCollection CharacterStyle {get{return this.characterStyle;}}

		public HnParagraphAttributeCollection() : base()
		{
			// Registers nineteen attributes: four margins, five borders, four paddings and six
			// layout values. Each property above expects its name to be present.
			this.Add(new HnAttribute("marginLeft"));
			this.Add(new HnAttribute("marginTop"));
			this.Add(new HnAttribute("marginRight"));
			this.Add(new HnAttribute("marginBottom"));

			this.Add(new HnAttribute("border"));
			this.Add(new HnAttribute("borderLeft"));
			this.Add(new HnAttribute("borderTop"));
			this.Add(new HnAttribute("borderRight"));
			this.Add(new HnAttribute("borderBottom"));

			this.Add(new HnAttribute("paddingLeft"));
			this.Add(new HnAttribute("paddingTop"));
			this.Add(new HnAttribute("paddingRight"));
			this.Add(new HnAttribute("paddingBottom"));

			this.Add(new HnAttribute("indent"));
			this.Add(new HnAttribute("lineHeight"));
			this.Add(new HnAttribute("lineSpacing"));
			this.Add(new HnAttribute("align"));
			this.Add(new HnAttribute("backgroundColor"));
			this.Add(new HnAttribute("tabs"));

			this.characterStyle = new HnCharacterAttributeCollection();
		}

		public void CopyTo(HnParagraphAttributeCollection pac)
		{
			// Copies the paragraph-level attributes through the base method, then the character
			// style into pac's own character style, so both levels reach the target.
			base.CopyTo(pac);
			this.characterStyle.CopyTo(pac.characterStyle);
		}
		public void CopyTo(HnParagraphAttributeCollection pac, bool noEmptyValues)
		{
			// The noEmptyValues flag goes unchanged to both the paragraph-level copy and the
			// character-level copy.
			base.CopyTo(pac, noEmptyValues);
			this.characterStyle.CopyTo(pac.characterStyle, noEmptyValues);
		}
		public void CopyTo(HnParagraphAttributeCollection pac, bool noEmptyValues, bool noNewAttributes)
		{
			// Both flags go to both levels, so paragraph and character attributes follow the same
			// copy rules.
			base.CopyTo(pac, noEmptyValues, noNewAttributes);
			this.characterStyle.CopyTo(pac.characterStyle, noEmptyValues, noNewAttributes);
		}

		public void Subtract(HnParagraphAttributeCollection pac)
		{
			// Subtracts at both levels: the base attributes against pac, and the character style
			// against pac's character style.
			base.Subtract(pac);
			this.characterStyle.Subtract(pac.characterStyle);
		}

		public override string ToHnXml()
		{
			StringBuilder buffer = new StringBuilder();

			// Writes every paragraph attribute in index order, then appends the character style,
			// all as one flat string.
			for (int i=0, aLength=base.Count; i<aLength; i++)
				buffer.Append(this[i].ToHnXml());

			buffer.Append(this.characterStyle.ToHnXml());

			return buffer.ToString();
		}
	}
}
