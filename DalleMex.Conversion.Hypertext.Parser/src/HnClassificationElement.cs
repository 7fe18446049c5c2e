/*
 * Represents a classification element that holds inline contents and carries two required
 * attributes, type and cssclass, and writes itself back out as hypertext XML. Clone copies the
 * attributes through the internal copy constructor. When deep is set, it also clones each child
 * into the new element's contents. Children and RemoveChild give callers access to those contents
 * through the parent-element interface.
 */
using System;
using System.Text;
using System.Xml;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnClassificationElement
		: HnElement, IHnParentElement
	{
		public const string ElementName = "classification";
		public override string TagName { get { return ElementName; } }
		
		protected HnClassificationElementAttributes attributes;
		public HnClassificationElementAttributes Attributes
		{
			get { return attributes; }
			set { attributes = value; }
		}

		public HnInlineContents Contents
		{
			get { return contents; }
			set { contents = value; }
		}
		protected HnInlineContents contents = new HnInlineContents();
		
		public HnClassificationElement()
		{
			attributes = new HnClassificationElementAttributes();
		}
		/// <summary>
		/// Only the attributes are copied; the new element starts with its own empty contents, which
		/// Clone fills with copies of the source's children when deep is set.
		/// </summary>
		internal HnClassificationElement(HnClassificationElement hnClassificationElement)
		{
			attributes = new HnClassificationElementAttributes();
			hnClassificationElement.attributes.CopyTo(attributes);
		}
		
		/// <summary>
		/// A shallow clone gets the source's attributes and no children. A deep clone clones each
		/// child recursively with deep still set, so a source with two text children yields a clone
		/// with two new child nodes in the same order.
		/// </summary>
		internal override HnNode Clone(bool deep)
		{
			HnClassificationElement clone = new HnClassificationElement(this);
			if (deep)
			{
				for (int i=0, c=contents.Count; i<c; i++)
					clone.contents.Add(contents[i].Clone(deep));
			}
			return clone;
		}


		#region To Hypertext XML String methods

		public override string ToHnXml(string indent)
		{
			// An ignored element writes nothing, so its children are left out of the output as
			// well.
			if (this.Ignore) return "";
			StringBuilder builder = new StringBuilder();
			// The indent argument is not used here, so the element and its contents come out on
			// one line, as in <tag attrs>children</tag>.
			builder.Append("<").Append(FullQualifiedTagName);
			builder.Append(attributes.ToHnXml()).Append(">");
			builder.Append(contents.ToHnXml());
			builder.Append("</").Append(FullQualifiedTagName).Append(">");
			return builder.ToString();
		}
		
		#endregion

		#region Hypertext XML parse methods

		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}

		#endregion

		/// <summary>
		/// Setting Children replaces all of the contents: the collection is cleared first, then the
		/// given nodes are added in their array order.
		/// </summary>
		public HnNode[] Children { get { return contents.AllNodes; } set { contents.Clear(); contents.AddRange(value); } }
		public void RemoveChild(HnNode childNode)
		{
			contents.Remove(childNode);
		}



		#region HnClassificationElementAttributes class

		public class HnClassificationElementAttributes
			: HnAttributeCollection
		{
			/// <summary>
			/// The constructor registers both attribute names, so these indexer lookups find an
			/// entry, and both are marked Required.
			/// </summary>
			public string Type { get { return this["type"].Value; } set { this["type"].Value = value; } }
			public string CssClass { get { return this["cssclass"].Value; } set { this["cssclass"].Value = value; } }
			public HnClassificationElementAttributes()
			{
				Add(new HnAttribute("type", SimpleTypes.HnAttributeUsageTypes.Required));
				Add(new HnAttribute("cssclass", SimpleTypes.HnAttributeUsageTypes.Required));
			}
		}
		#endregion

	}
}
