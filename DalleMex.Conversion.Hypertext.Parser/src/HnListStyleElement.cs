/*
 * Describes a list style keyed by a list id and a level. It builds its style id from both values
 * and passes that id to the base style element. The same id is also stored in its attributes,
 * together with a fixed type of list. Serialization then writes one indented, self-closing line
 * that carries all four values.
 */
using System;
using System.Text;
using System.Xml;

namespace DalleMex.Conversion.Hypertext.Parser
{

	public class HnListStyleElement
		: HnStyleElement
	{

		public const char StyleIdSeparator = '.';

		/// <summary>
		/// Joins the two parts behind a List prefix, with the separator between them, so listId 4
		/// and level 2 give List4.2. Nothing is validated, so a null part is formatted as empty
		/// text.
		/// </summary>
		public static string GetStyleId(string listId, string listLevel)
		{
			return String.Format("List{0}{1}{2}", listId, StyleIdSeparator, listLevel);
		}

		public HnListStyleElementAttributes Attributes
		{
			get { return attributes; }
			set { attributes = value; }
		}

		public override SimpleTypes.HnStyleTypes StyleType
		{
			get { return SimpleTypes.HnStyleTypes.List; }
		}

		protected HnListStyleElementAttributes attributes = null;
		

		public HnListStyleElement(string listId, string listLevel) :
			base(GetStyleId(listId, listLevel))
		{
			// The attributes are built from the same arguments, so their styleId matches the id
			// given to the base constructor.
			attributes = new HnListStyleElementAttributes(listId, listLevel);
		}

		internal override HnNode Clone(bool deep)
		{
			return null;
		}


		#region To Hypertext XML String methods

		public override string ToHnXml(string indent)
		{
			if (this.Ignore) return "";
			StringBuilder builder = new StringBuilder();
			// Unlike the inline elements, this one is indented and ends with a newline, so each
			// style takes its own line.
			builder.Append(indent).Append("<").Append(FullQualifiedTagName);
			builder.Append(attributes.ToHnXml()).Append("/>").Append(Environment.NewLine);
			return builder.ToString();
		}
		
		#endregion

		#region Hypertext XML parse methods

		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}
		#endregion


		#region HnListStyleElementAttributes class

		public class HnListStyleElementAttributes
			: HnListAttributeCollection
		{
			/// <summary>
			/// These properties are read-only, so the values stay as they were set when the style
			/// was constructed.
			/// </summary>
			public string StyleId { get { return this["styleId"].Value; } }
			public string ListId { get { return this["listId"].Value; } }
			public string ListLevel { get { return this["listLevel"].Value; } }
			public HnListStyleElementAttributes(string listId, string listLevel)
			{
				// All four attributes are required and get their values here, so StyleId, ListId
				// and ListLevel read back exactly what the constructor received.
				Insert(0,
					new HnAttribute("type", "list", SimpleTypes.HnAttributeUsageTypes.Required),
					new HnAttribute("styleId", GetStyleId(listId, listLevel), SimpleTypes.HnAttributeUsageTypes.Required),
					new HnAttribute("listId", listId, SimpleTypes.HnAttributeUsageTypes.Required),
					new HnAttribute("listLevel", listLevel, SimpleTypes.HnAttributeUsageTypes.Required)
				);
			}
		}
		#endregion

	}
}
