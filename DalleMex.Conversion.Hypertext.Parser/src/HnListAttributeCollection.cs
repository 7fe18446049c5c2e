/*
 * Holds the attributes of a list element together with two nested style collections, one for its
 * paragraphs and one for its bullet characters, and turns all of them into a single attribute
 * string. The CopyTo overloads copy all three collections into another list collection while
 * keeping the target's own styleId, listId and listLevel entries. The overloads differ only in the
 * flags they pass down. ToHnXml writes the list attributes first, then the bullet character style,
 * then the paragraph style and finally its character style.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Die HnListAttributes-Klasse enthaelt Attribute, welche die Eigenschaften des HnListElement-Elements beeinflussen
	/// </summary>
	public class HnListAttributeCollection : HnAttributeCollection
	{
		/// <summary>
		/// Der Typ der Liste, z. B. bullet oder enumeartion ("bullet", "enum")
		/// </summary>
		public string ListType
		{
			get { return this["listType"].Value; }
			set { this["listType"].Value = value; }
		}

		/// <summary>
		/// Der Aufzaehlungszeichensatz, der fuer diese Liste verwendet werden soll (abhaengig von "listType")
		/// </summary>
		public string BulletType
		{
			get { return this["bulletType"].Value; }
			set { this["bulletType"].Value = value; }
		}

		/// <summary>
		/// Die Ausrichtung der Aufzaehlungszeichen dieser Liste
		/// </summary>
		public string BulletAlign
		{
			get { return this["bulletAlign"].Value; }
			set { this["bulletAlign"].Value = value; }
		}

		public string BulletImageSource
		{
			get { return this["bulletImageSource"].Value; }
			set { this["bulletImageSource"].Value = value; }
		}

		public string BulletStart
		{
			get { return this["bulletStart"].Value; }
			set { this["bulletStart"].Value = value; }
		}

		public string BulletTextTemplate
		{
			get { return this["bulletTextTemplate"].Value; }
			set { this["bulletTextTemplate"].Value = value; }
		}

		public string BulletTextTemplateIndexVar
		{
			get { return this["bulletTextTemplateIndexVar"].Value; }
			set { this["bulletTextTemplateIndexVar"].Value = value; }
		}

		public string ParagraphStyleId
		{
			get { return this["paragraphStyleId"].Value; }
			set { this["paragraphStyleId"].Value = value; }
		}

		protected HnParagraphAttributeCollection paragraphStyle;
		public HnParagraphAttributeCollection ParagraphStyle
		{
			get { return paragraphStyle; }
		}

		protected HnCharacterAttributeCollection bulletCharacterStyle;
		public HnCharacterAttributeCollection BulletCharacterStyle
		{
			get { return bulletCharacterStyle; }
		}

		/// <summary>
		/// Registers the eight list attributes with no value, so the named properties above always
		/// find their entry. Both style collections start out empty.
		/// </summary>
		public HnListAttributeCollection()
		{
			Add(new HnAttribute("listType"));
			Add(new HnAttribute("bulletType"));
			Add(new HnAttribute("bulletAlign"));
			Add(new HnAttribute("bulletImageSource"));
			Add(new HnAttribute("bulletStart"));
			Add(new HnAttribute("bulletTextTemplate"));
			Add(new HnAttribute("bulletTextTemplateIndexVar"));
			Add(new HnAttribute("paragraphStyleId"));

			paragraphStyle = new HnParagraphAttributeCollection();
			bulletCharacterStyle = new HnCharacterAttributeCollection();
		}

		public void CopyTo(HnListAttributeCollection lac)
		{
			// This class registers none of these three names, so the lookups can return null. Any
			// entries the target does have are saved here and put back into their slots after the
			// base copy, so those slots keep holding the target's own attribute objects.
			HnAttribute styleId = lac["styleId"];
			HnAttribute listId = lac["listId"];
			HnAttribute listLevel = lac["listLevel"];

			// All other attributes
			base.CopyTo(lac);

			bulletCharacterStyle.CopyTo(lac.bulletCharacterStyle);
			paragraphStyle.CopyTo(lac.paragraphStyle);
			if (styleId != null)				
				lac["styleId"] = styleId;
			if (listId != null)				
				lac["listId"] = listId;
			if (listLevel != null)				
				lac["listLevel"] = listLevel;
		}

		/// <summary>
		/// Works like the overload above, but passes noEmptyValues to the base copy and to both
		/// style collections.
		/// </summary>
		public void CopyTo(HnListAttributeCollection lac, bool noEmptyValues)
		{
			HnAttribute styleId = lac["styleId"];
			HnAttribute listId = lac["listId"];
			HnAttribute listLevel = lac["listLevel"];

			// All other attributes
			base.CopyTo(lac, noEmptyValues);

			bulletCharacterStyle.CopyTo(lac.bulletCharacterStyle, noEmptyValues);
			paragraphStyle.CopyTo(lac.paragraphStyle, noEmptyValues);
			if (styleId != null)				
				lac["styleId"] = styleId;
			if (listId != null)				
				lac["listId"] = listId;
			if (listLevel != null)				
				lac["listLevel"] = listLevel;
		}

		/// <summary>
		/// Works the same way again, and also passes noNewAttributes to all three copies.
		/// </summary>
		public void CopyTo(HnListAttributeCollection lac, bool noEmptyValues, bool noNewAttributes)
		{
			HnAttribute styleId = lac["styleId"];
			HnAttribute listId = lac["listId"];
			HnAttribute listLevel = lac["listLevel"];

			// All other attributes
			base.CopyTo(lac, noEmptyValues, noNewAttributes);

			bulletCharacterStyle.CopyTo(lac.bulletCharacterStyle, noEmptyValues, noNewAttributes);
			paragraphStyle.CopyTo(lac.paragraphStyle, noEmptyValues, noNewAttributes);
			if (styleId != null)				
				lac["styleId"] = styleId;
			if (listId != null)				
				lac["listId"] = listId;
			if (listLevel != null)				
				lac["listLevel"] = listLevel;
		}

		public override string ToHnXml()
		{
			StringBuilder sb = new StringBuilder();

			for (int i = 0, ic = this.Count; i < ic; i++)
				sb.Append(this[i].ToHnXml());

			// Each bullet character attribute is written through ToPrefixedHnXml with the prefix
			// "bullet".
			for (int i = 0, ic = bulletCharacterStyle.Count; i < ic; i++)
				sb.Append(bulletCharacterStyle[i].ToPrefixedHnXml("bullet", true));

			// Paragraph style attributes that are not list attributes are written, followed by its character style
			StringCollection listAttributeNames = new StringCollection();
			// Collects the names this collection has already written. A paragraph attribute with
			// the same name, such as bulletAlign, is then skipped, so the tag does not get it
			// twice. The check is case-sensitive.
			listAttributeNames.AddRange(AllAttributeNames);

			for (int  i = 0, ic = paragraphStyle.Count; i < ic; i++)
			{
				if (!listAttributeNames.Contains(paragraphStyle[i].Name))
				{
					sb.Append(paragraphStyle[i].ToHnXml());
				}
			}

			// The paragraph's character style comes last and is written without any filtering.
			sb.Append(paragraphStyle.CharacterStyle.ToHnXml());

			return sb.ToString();

		}
	}
}
