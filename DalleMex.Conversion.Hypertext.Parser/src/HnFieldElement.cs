/*
 * Childless "field" element holding required name and content attributes, written out as one
 * self-closing tag. Copying and cloning duplicate the attribute collection. Serialization may add
 * a revId attribute taken from the element's revision id.
 */
using System;
using System.Text;
using System.Xml;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Represents a (global) field element.
	/// </summary>
	/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnFieldElement"]/*' />
	public class HnFieldElement : HnElement
	{
		#region Public Constants
		public const string ElementName = "field";
		#endregion

		#region Private data - Instance variables
		/// <summary>
		/// Every constructor creates this collection, with name and content as its first two
		/// attributes.
		/// </summary>
		protected HnFieldElementAttributes attributes;
		#endregion

		public override string TagName
		{
			get { return ElementName; }
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnFieldElement"]/Member[@name="Attributes"]/*' />
		public HnFieldElementAttributes Attributes
		{
			get { return attributes; }
			set { attributes = value; }
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnFieldElement"]/Constructor[@name="HnFieldElement"]/*' />
		public HnFieldElement(string name, string content)
		{
			attributes = new HnFieldElementAttributes(name, content);
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnFieldElement"]/Constructor[@name="HnFieldElement"]/*' />
		internal HnFieldElement(HnFieldElement hnElement)
		{
			attributes = new HnFieldElementAttributes();
			// Copies into a fresh collection, so the copy's attribute collection is a separate
			// object from the source's.
			hnElement.attributes.CopyTo(attributes);
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnFieldElement"]/Member[@name="Clone"]/*' />
		internal override HnNode Clone(bool deep)
		{
			// The deep flag makes no difference, because a field has no children.
			return new HnFieldElement(this);
		}


		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnFieldElement"]/Member[@name="ToHnXml"]/*' />
		public override string ToHnXml(string indent)
		{
			if (Ignore)
				return "";

			// The revId attribute is added only when this element has a revision id, does not
			// already carry the attribute, and has no parent carrying one. This keeps the id from
			// repeating on nodes inside a revised parent. The insertion changes attributes
			// permanently, so a later call sees the attribute and does not add it twice.
			if (revisionId != null && attributes["revId"] == null && (ParentNode == null || ParentNode.RevisionId == null))
				attributes.Insert(0, new HnAttribute("revId", revisionId, HnAttributeUsageTypes.Optional));
				
			StringBuilder rc = new StringBuilder();


			// The indent argument is not used; the output is one line with no newline.
			rc.Append("<").Append(FullQualifiedTagName);
			rc.Append(attributes.ToHnXml()).Append(" />");

			return rc.ToString();
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnFieldElement"]/Member[@name="Load"]/*' />
		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}
	
		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnFieldElement"]/Class[@name="HnFieldElementAttribute"]/*' />
		public class HnFieldElementAttributes : HnAttributeCollection
		{
			/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnFieldElement"]/Class[@name="HnFieldElementAttribute"]/Member[@name="Name"]/*' />
			public string Name
			{
				// Both properties rely on the constructors having added the attribute. If it were
				// removed, the indexer would return null and reading Value would throw.
				get { return this["name"].Value; }
				set { this["name"].Value = value; }
			}

			/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnFieldElement"]/Class[@name="HnFieldElementAttribute"]/Member[@name="Content"]/*' />
			public string Content
			{
				get { return this["content"].Value; }
				set { this["content"].Value = value; }
			}

			/// <summary>
			/// Creates both attributes without values, for the copy constructor to fill.
			/// </summary>
			internal HnFieldElementAttributes()
			{
				Add(new HnAttribute("name", HnAttributeUsageTypes.Required));
				Add(new HnAttribute("content", HnAttributeUsageTypes.Required));
			}

			/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnFieldElement"]/Class[@name="HnFieldElementAttribute"]/Constructor[@name="HnFieldElementAttribute"]/*' />
			public HnFieldElementAttributes(string name, string content)
			{
				Add(new HnAttribute("name", name, HnAttributeUsageTypes.Required));
				Add(new HnAttribute("content", content, HnAttributeUsageTypes.Required));
			}
			
		}
	}
}
