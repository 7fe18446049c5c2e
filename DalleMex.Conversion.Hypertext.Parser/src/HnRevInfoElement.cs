/*
 * Builds a revision record element holding an id, a revision type, an author and a date, written
 * as a self-closing tag with no children. The public constructor derives the id from the type,
 * author and date, and the clone constructor copies attribute values into a fresh collection.
 */
using System;
using System.Text;
using System.Xml;

using DalleMex.Common;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// HnRevInfoElement.
	/// </summary>	
	
	public class HnRevInfoElement: HnElement
	{
		#region Publics (and constant)
		/// <summary>
		/// Element name.
		/// </summary>
	    public const string ElementName = "revInfo";
	    
		public override string TagName { get { return ElementName; }}
	    
		protected HnRevInfoElementAttributes attributes;
		
		public HnRevInfoElementAttributes Attributes {get { return attributes; } set { attributes = value; }}
		
		#endregion
		
		#region Constructors
		
		public HnRevInfoElement(HnRevisionTypes type, string author, string date)
		{			
			// The id is the first three letters of the lowercased type name followed by the hex
			// string hash of author plus date. For example, Insertion gives "ins" and Deletion
			// gives "del". A null author or date counts as "", so the same type, author and date
			// give the same id within a run.
			string typeValue = type.ToString().ToLower();
			string authorValue = (author == null ? "" : author);
			string dateValue = (date == null ? "" : date);
			string idValue = typeValue.Substring(0,3) + ((authorValue+dateValue).GetHashCode().ToString("x"));
			attributes = new HnRevInfoElementAttributes(idValue, typeValue, authorValue, dateValue);
		}

		// Clone constructor		

		internal HnRevInfoElement(HnRevInfoElement hnElement)
		{
			// Uses the internal parameterless attributes constructor to create the four entries
			// before CopyTo fills them.
			attributes = new HnRevInfoElementAttributes();
			hnElement.attributes.CopyTo(attributes);
		}
		
		#endregion
		
		#region ToHnXml public

		internal override HnNode Clone(bool deep)
		{
			// The element has no children, so deep makes no difference.
			return new HnRevInfoElement(this);
		}
			
		public override string ToHnXml(string indent)
		{
			if (Ignore)
				return "";

			StringBuilder sb = new StringBuilder();
			sb.Append(indent).Append("<").Append(FullQualifiedTagName);
				sb.Append(attributes.ToHnXml()).Append(" />").Append(Environment.NewLine);
			return sb.ToString();
		}
		
		#endregion

		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}
		
		#region HnRevInfoElementAttributes (inner class)
		// -------------------------- HnRevInfoElementAttributes -------------------
		
		public class HnRevInfoElementAttributes: HnAttributeCollection
		{
			#region Properties and indexers

			/// <summary>
			/// Id and Type have no setters; they are fixed by the constructor or by a clone's
			/// CopyTo.
			/// </summary>
			public string Id
			{
				get { return this["id"].Value; }
			}
			
			public string Type
			{
				get { return this["type"].Value; }
			}

			public string Author
			{
				get { return this["author"].Value; }
				set{ this["author"].Value = value; }
			}
			
			public string Date
			{
				get { return this["date"].Value; }
				set{ this["date"].Value = value; }
			}

			#endregion
			
			#region Constructors
	
			/// <summary>
			/// Creates empty attributes for cloning; type is optional here but required in the
			/// public constructor.
			/// </summary>
			internal HnRevInfoElementAttributes()
			{
				Add(new HnAttribute("id", HnAttributeUsageTypes.Required));
				Add(new HnAttribute("type", HnAttributeUsageTypes.Optional));
				Add(new HnAttribute("author", HnAttributeUsageTypes.Optional));
				Add(new HnAttribute("date", HnAttributeUsageTypes.Optional));
			}
		
			public HnRevInfoElementAttributes(string id, string type,
										  string author, string date)
			{		
				Add(new HnAttribute("id", id, HnAttributeUsageTypes.Required));
				Add(new HnAttribute("type", type, HnAttributeUsageTypes.Required));
				Add(new HnAttribute("author", author, HnAttributeUsageTypes.Optional));
				Add(new HnAttribute("date", date, HnAttributeUsageTypes.Optional));
			}
			
			#endregion
		}
		#endregion
	}
}
