/*
 * Represents a "content" element whose children are the items of an HnBlockContents collection.
 * Serialization writes that collection between an opening and a closing tag at the given indent.
 * The Children accessors read and replace the collection's items, and RemoveChild takes paragraphs
 * out of it.
 */
using System;
using System.Xml;
using System.Text;
using AT=DalleMex.Conversion.Hypertext.Parser.AttributeTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnContentElement : HnElement, IHnParentElement
	{
		public const string ElementName = "content";

		public override string TagName
		{
			get
			{
				return ElementName;
			}
		}

		protected HnBlockContents contents = new HnBlockContents();
		public HnBlockContents Contents
		{
			get
			{
				return this.contents;
			}
			set
			{
				this.contents = value;
			}
		}

		public HnContentElement()
		{
		}

		internal override HnNode Clone(bool deep)
		{
			return null;
		}

		public override string ToHnXml(string indent)
		{
			if (this.Ignore)
				return "";

			// The contents are serialized without added indentation, so only the enclosing tags
			// carry the indent passed in.
			string myContents = contents.ToHnXml();
			StringBuilder result = new StringBuilder();
			result.Append(indent).Append("<").Append(this.FullQualifiedTagName).Append(">").Append(Environment.NewLine);
			result.Append(myContents);
			result.Append(indent).Append("</").Append(this.FullQualifiedTagName).Append(">").Append(Environment.NewLine);

			return result.ToString();
		}

		#region loading content
		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}
		#endregion
		#region Implementation of IHnParentElement

		public HnNode[] Children 
		{ 
			get
			{
				return this.contents.AllElements;
			}
			set
			{
				// The collection is cleared first, so the new array replaces the old items
				// completely instead of adding to them.
				this.contents.Clear();
				this.contents.AddRange(value);
			}
		}

		public void RemoveChild(HnNode childNode)
		{
			// Only paragraph elements are removed. Any other node passed in is left where it is.
			if (childNode is HnParagraphElement)
				this.contents.Remove(childNode);
		}
		#endregion
	}
}
