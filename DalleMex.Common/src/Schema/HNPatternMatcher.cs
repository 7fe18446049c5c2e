using System;
using System.Xml;

namespace DalleMex.Common.Schema
{
	/// <summary>
	/// HNPattern provides a match for specific text patterns within the Microsoft Word Document
	/// </summary>
	public class HNPatternMatcher: HNMatcher
	{
		public string PatternName;
		public string SubPattern;

		#region Public Methods

		/// <summary>
		/// Constructor for the Pattern Matcher, used to filter content by named text patterns
		/// </summary>
		public HNPatternMatcher()
		{
			MatcherType = "PatternMatcher";
		}

		public override string ToString()
		{
			// An empty pattern name gives an empty string.
			if (PatternName != "")
			{
				return "Pattern[" + PatternName + "]";
			}
			return "";
		}

		public override string ToXmlString(string indent)
		{
			// These attribute names must match the ones LoadFromXml reads, so the element
			// round-trips.
			string xml = indent + "<matcher type=\"pattern\"";
			xml += " name=\"" + HNSchema.EncodeAttributeValue(this.PatternName) + "\"";
			xml += " matchersubtractors=\"" + HNSchema.EncodeAttributeValue(this.SubPattern) + "\"";
			xml += " />" + Environment.NewLine;
			return xml;
		}

		#endregion

		#region Static Methods
		public static HNPatternMatcher LoadFromXml(XmlNode node)
		{
			// A null node yields a matcher with no name or subpattern set, though MatcherType is
			// already filled in by the constructor.
			if (node == null)
			{
				return new HNPatternMatcher();
			}
			else
			{
				HNPatternMatcher matcher = new HNPatternMatcher();
				matcher.PatternName = HNSchema.DecodeAttributeValue(node.Attributes["name"]);
				matcher.SubPattern = HNSchema.DecodeAttributeValue(node.Attributes["matchersubtractors"]);
				return matcher;
			}
		}
		#endregion
	}
}
