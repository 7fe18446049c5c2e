using System;
using System.Xml;

namespace DalleMex.Schema.Model
{
	/// <summary>
	/// Contains a pattern matcher
	/// </summary>
	public class HNPatternMatcher : HNMatcher
	{

		///<summary>
		/// Pattern to match
		///</summary>
		public string PatternName;
		/// <summary>
		/// List of "|" seperated subpatterns 
		/// </summary>
		public string SubPattern;

		/// <summary>
		/// Public constructor.
		/// </summary>
		public HNPatternMatcher()
		{
			// The base type keeps this tag so callers can tell the matcher kinds apart without a
			// type test.
			MatcherType = "PatternMatcher";
		}

		/// <summary>
		/// Overridden ToString function.
		/// </summary>
		/// <returns>String representation of this object.</returns>
		public override string ToString()
		{
			// An empty name gives an empty string, so an unnamed matcher shows as blank in lists.
			if (this.PatternName != "")
				return "Pattern[" + this.PatternName + "]";
			return "";
		}

		/// <summary>
		/// Get the Xml string representation of the HNPatternMatcher object.
		/// </summary>
		/// <param name="indent">Number of spaces.</param>
		/// <returns>Xml string representation.</returns>
		public override string ToXmlString(string indent)
		{
			string indentedXml = indent;

			// Pattern, property and style matchers all write a "matcher" element and differ only
			// in the type attribute; a reader must look at type to know which class to build.
			indentedXml += "<matcher type=\"pattern\"";
			indentedXml += " name=\"" + HNSchema.EncodeAttributeValue(this.PatternName) + "\"";
			// SubPattern is written as one attribute value, so its "|" separated parts stay as one
			// string.
			indentedXml += " matchersubtractors=\"" + HNSchema.EncodeAttributeValue(this.SubPattern) + "\"";
			indentedXml += " />" + System.Environment.NewLine;

			return indentedXml;
		}

		/// <summary>
		/// Load the HNPatternMatcher object from the given XmlNode.
		/// </summary>
		/// <param name="node">Xml node to be parsed.</param>
		/// <returns>HNPatternMatcher object.</returns>
		public static HNPatternMatcher LoadFromXml(XmlNode node)
		{
			// A missing node gives a matcher with no name or subpatterns, so a load never returns
			// null.
			if (node == null)
				return new HNPatternMatcher();

			HNPatternMatcher hnPatternMatcher = new HNPatternMatcher();
			// A missing attribute reads as an empty string.
			hnPatternMatcher.PatternName = HNSchema.DecodeAttributeValue(node.Attributes["name"]);
			hnPatternMatcher.SubPattern = HNSchema.DecodeAttributeValue(node.Attributes["matchersubtractors"]);

			return hnPatternMatcher;	
		}
	}
}
