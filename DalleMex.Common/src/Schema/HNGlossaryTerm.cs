/*
 * Holds one glossary definition as public fields plus an optional matcher, and converts it to and
 * from a glossarydefinition XML element. LoadFromXml decodes attributes through
 * HNSchema.DecodeAttributeValue and picks a matcher class from the child matcher element's type,
 * while ToXmlString encodes them through HNSchema.EncodeAttributeValue and appends the matcher's
 * own XML. The loader also accepts the names term and definitions, which the writer never emits,
 * so a loaded and rewritten element uses name and definition.
 */
using System;
using System.Text;
using System.Xml;

namespace DalleMex.Common.Schema
{
	/// <summary>
	/// A HNGlossaryTerm object implies all details about a glossary item, including a set of matchers, the bounding text, and
	/// supressed text.
	/// </summary>
	public class HNGlossaryTerm
	{
		/// <summary>
		/// Null unless LoadFromXml finds a matcher element of a known type; ToXmlString then writes
		/// no matcher.
		/// </summary>
		public HNMatcher Matcher;
		public string Name = "";
		public string Type = "";
		public string Definition = "";
		public string TitleSubtractors = "";
		public string Publication = "";
		public string DatabaseToSearch = "";
		public string LinkHandler = "";
		public string LinkParameters = "";
		public string Frame = "";

		public HNGlossaryTerm()
		{
		}

		public override string ToString()
		{
			return this.Name;
		}

		public string ToXmlString(string indent)
		{
			// Child elements are indented one space deeper than this element.
			string tabstop = indent + " ";
			StringBuilder xmlDefinition = new StringBuilder();
			xmlDefinition.Append(indent).Append("<glossarydefinition").Append(" ");
			xmlDefinition.Append("name=\"").Append(HNSchema.EncodeAttributeValue(this.Name)).Append("\" ");
			xmlDefinition.Append("type=\"").Append(HNSchema.EncodeAttributeValue(this.Type)).Append("\" ");
			xmlDefinition.Append("definition=\"").Append(HNSchema.EncodeAttributeValue(this.Definition)).Append("\" ");
			xmlDefinition.Append("titlesubtractors=\"").Append(HNSchema.EncodeAttributeValue(this.TitleSubtractors)).Append("\" ");
			xmlDefinition.Append("publication=\"").Append(HNSchema.EncodeAttributeValue(this.Publication)).Append("\" ");
			xmlDefinition.Append("database=\"").Append(HNSchema.EncodeAttributeValue(this.DatabaseToSearch)).Append("\" ");
			xmlDefinition.Append("linkhandler=\"").Append(HNSchema.EncodeAttributeValue(this.LinkHandler)).Append("\" ");
			xmlDefinition.Append("linkparameters=\"").Append(HNSchema.EncodeAttributeValue(this.LinkParameters)).Append("\" ");
			// The opening tag ends without a newline, so a matcher's XML, which starts with its
			// own indent, follows on the same line; with no matcher, indent "  " gives "
			// <glossarydefinition ...>  </glossarydefinition>" on one line.
			xmlDefinition.Append("frame=\"").Append(HNSchema.EncodeAttributeValue(this.Frame)).Append("\">");
			if (this.Matcher != null)
			{
				xmlDefinition.Append(this.Matcher.ToXmlString(tabstop));
			}
			xmlDefinition.Append(indent).Append("</glossarydefinition>").Append(Environment.NewLine);
			return xmlDefinition.ToString();
		}

		#region Static Methods
		/// <summary>
		/// A null node gives a term whose strings are all empty, including Type, unlike the
		/// "static" default used when a node lacks a type attribute.
		/// </summary>
		public static HNGlossaryTerm LoadFromXml(XmlNode node)
		{
			if (node == null)
			{
				return new HNGlossaryTerm();
			}
			else
			{
				// The term attribute takes precedence over name when both are present.
				HNGlossaryTerm term = new HNGlossaryTerm();
														//<glossarydefinition name="" type="" definition="" titlesubtractors=""
														// publication="" database="" linkhandler="" linkparameters="" frame="">
				if (node.Attributes["term"] != null) term.Name = HNSchema.DecodeAttributeValue(node.Attributes["term"]);
				else term.Name = HNSchema.DecodeAttributeValue(node.Attributes["name"]);

				if (node.Attributes["type"] != null) term.Type = HNSchema.DecodeAttributeValue(node.Attributes["type"]);
				else term.Type = "static";

				// The plural definitions attribute wins over definition; if neither exists,
				// Definition stays empty.
				if (node.Attributes["definitions"] != null) term.Definition = HNSchema.DecodeAttributeValue(node.Attributes["definitions"]);
				else if (node.Attributes["definition"] != null) term.Definition = HNSchema.DecodeAttributeValue(node.Attributes["definition"]);

				if (node.Attributes["titlesubtractors"] != null) term.TitleSubtractors = HNSchema.DecodeAttributeValue(node.Attributes["titlesubtractors"]);
				if (node.Attributes["publication"] != null) term.Publication = HNSchema.DecodeAttributeValue(node.Attributes["publication"]);
				if (node.Attributes["database"] != null) term.DatabaseToSearch = HNSchema.DecodeAttributeValue(node.Attributes["database"]);
				if (node.Attributes["linkhandler"] != null) term.LinkHandler = HNSchema.DecodeAttributeValue(node.Attributes["linkhandler"]);
				if (node.Attributes["linkparameters"] != null) term.LinkParameters = HNSchema.DecodeAttributeValue(node.Attributes["linkparameters"]);
				if (node.Attributes["frame"] != null) term.Frame = HNSchema.DecodeAttributeValue(node.Attributes["frame"]);

				// Only a direct child named matcher is read, and it must carry a type attribute; a
				// type other than style, format or pattern leaves Matcher null.
				XmlNode matcherNode = node.SelectSingleNode("matcher");
				if (matcherNode != null)
				{
					//<matcher type="style" styles="" paragraphpattern="" subtractors="" propertytype="" propertyoptions=""/>
					switch (matcherNode.Attributes["type"].Value)
					{
						case "style": term.Matcher = HNStyleMatcher.LoadFromXml(matcherNode); break;
						case "format": term.Matcher = HNFormatMatcher.LoadFromXml(matcherNode); break;
						case "pattern": term.Matcher = HNPatternMatcher.LoadFromXml(matcherNode); break;
					}
				}
				return term;
			}
		}
		#endregion
	}
}
