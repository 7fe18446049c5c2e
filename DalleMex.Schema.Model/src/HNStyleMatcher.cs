using System;
using System.Xml;

namespace DalleMex.Schema.Model
{
	/// <summary>
	/// Contains a style matcher
	/// </summary>
	public class HNStyleMatcher : HNMatcher
	{
		///<summary>
		/// Style to match
		///</summary>
		public string StyleName="";
		/// <summary>
		/// List of "|" seperated substyles 
		/// </summary>
		public string SubStyle="";

		/// <summary>
		/// Public constructor.
		/// </summary>
		public HNStyleMatcher()
		{
			// The base type keeps this tag so callers can tell the matcher kinds apart without a
			// type test.
			MatcherType = "StyleMatcher";
		}

		/// <summary>
		/// Overridden ToString function.
		/// </summary>
		/// <returns>String representation of this object.</returns>
		public override string ToString()
		{
			// An empty name gives an empty string, so an unnamed matcher shows as blank in lists.
			if (this.StyleName != "")
				return "Style[" + this.StyleName + "]";
			return "";
		}

		/// <summary>
		/// Get the Xml string representation of the HNStyleMatcher object.
		/// </summary>
		/// <param name="indent">Number of spaces.</param>
		/// <returns>Xml string representation.</returns>
		public override string ToXmlString(string indent)
		{
			string indentedXml = indent;

			// Shares the "matcher" element with the pattern and property matchers; only
			// type="style" tells them apart.
			indentedXml += "<matcher type=\"style\"";
			indentedXml += " name=\"" + HNSchema.EncodeAttributeValue(this.StyleName) + "\"";
			indentedXml += " matchersubtractors=\"" + HNSchema.EncodeAttributeValue(this.SubStyle) + "\"";
			indentedXml += " />" + System.Environment.NewLine;

			return indentedXml;
		}

		/// <summary>
		/// Load the HNStyleMatcher object from the given XmlNode.
		/// </summary>
		/// <param name="node">Xml node to be parsed.</param>
		/// <returns>HNStyleMatcher object.</returns>
		public static HNStyleMatcher LoadFromXml(XmlNode node)
		{
			// A missing node gives an empty matcher, so a load never returns null.
			if (node == null)
				return new HNStyleMatcher();

			HNStyleMatcher hnStyleMatcher = new HNStyleMatcher();
			// A missing attribute reads as an empty string.
			hnStyleMatcher.StyleName = HNSchema.DecodeAttributeValue(node.Attributes["name"]);
			hnStyleMatcher.SubStyle = HNSchema.DecodeAttributeValue(node.Attributes["matchersubtractors"]);

			return hnStyleMatcher;	
		}
	}
}
