/*
 * Models a self-closing bullet marker for a list item, with text and spaceAfter attributes. It
 * also has an internal Index that is written as an extra index attribute when it is positive.
 * Clone copies only the attributes, because the bullet has no children, and Index is not carried
 * over to the clone.
 */
using System;
using System.Xml;
using System.Text;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnListItemBulletElement
		: HnElement
	{
		public const string ElementName = "bullet";
		public override string TagName { get { return ElementName; } }

		/// <summary>
		/// Zero means unset: ToHnXml writes index only for values above zero, so an Index of 3
		/// gives index='3', while 0 or a negative value is left out.
		/// </summary>
		internal int Index = 0;
		
		protected HnListItemBulletElementAttributes attributes;
		public HnListItemBulletElementAttributes Attributes
		{
			get { return attributes; }
			set { attributes = value; }
		}

		public HnListItemBulletElement()
		{
			attributes = new HnListItemBulletElementAttributes();
		}
		internal HnListItemBulletElement(HnListItemBulletElement hnElement)
		{
			attributes = new HnListItemBulletElementAttributes();
			hnElement.attributes.CopyTo(attributes);
		}
		
		internal override HnNode Clone(bool deep)
		{
			return new HnListItemBulletElement(this);
		}


		#region To Hypertext XML String methods

		public override string ToHnXml(string indent)
		{
			if (this.Ignore) return "";
			StringBuilder builder = new StringBuilder();
			builder.Append("<").Append(FullQualifiedTagName);
			if (this.Index > 0) builder.Append(String.Format(" index='{0}'", this.Index));
			// The tag is always closed with " />", so the bullet never has content.
			builder.Append(attributes.ToHnXml()).Append(" />");
			return builder.ToString();
		}
		
		#endregion

		#region Hypertext XML parse methods

		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}

		#endregion

		public class HnListItemBulletElementAttributes
			: HnAttributeCollection
		{
			public string Text { get { return this["text"].Value; } set { this["text"].Value = value; } }
			public string SpaceAfter { get { return this["spaceAfter"].Value; } set { this["spaceAfter"].Value = value; } }
			public HnListItemBulletElementAttributes()
			{
				// Unlike the classification attributes, these two are added without a usage type.
				Add(new HnAttribute("text"));
				Add(new HnAttribute("spaceAfter"));
			}
		}

	}
}
