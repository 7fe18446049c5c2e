using System;
using System.Xml;

namespace DalleMex.Schema.Model
{
	/// <summary>
	/// Contains a property matcher
	/// </summary>
	public class HNPropertyMatcher : HNMatcher
	{
		///<summary>
		/// Property to match
		///</summary>
		public string PropertyName="";
		/// <summary>
		/// List of "|" seperated substyles 
		/// </summary>
		public string SubProperty="";

		/// <summary>
		/// Public constructor.
		/// </summary>
		public HNPropertyMatcher()
		{
			// The base type keeps this tag so callers can tell the matcher kinds apart without a
			// type test.
			MatcherType = "PropertyMatcher";
		}

		/// <summary>
		/// Overridden ToString function.
		/// </summary>
		/// <returns>String representation of this object.</returns>
		public override string ToString()
		{
			// An empty name gives an empty string, so an unnamed matcher shows as blank in lists.
			if (this.PropertyName != "")
				return "Property[" + this.PropertyName + "]";
			return "";
		}

		/// <summary>
		/// Get the Xml string representation of the HNPropertyMatcher object.
		/// </summary>
		/// <param name="indent">Number of spaces.</param>
		/// <returns>Xml string representation.</returns>
		public override string ToXmlString(string indent)
		{
			string indentedXml = indent;

			// Shares the "matcher" element with the pattern and style matchers; only
			// type="property" tells them apart.
			indentedXml += "<matcher type=\"property\"";
			indentedXml += " name=\"" + HNSchema.EncodeAttributeValue(this.PropertyName) + "\"";
			indentedXml += " matchersubtractors=\"" + HNSchema.EncodeAttributeValue(this.SubProperty) + "\"";
			indentedXml += " />" + System.Environment.NewLine;

			return indentedXml;
		}

		/// <summary>
		/// Load the HNPropertyMatcher object from the given XmlNode.
		/// </summary>
		/// <param name="node">Xml node to be parsed.</param>
		/// <returns>HNPropertyMatcher object.</returns>
		public static HNPropertyMatcher LoadFromXml(XmlNode node)
		{
			// A missing node gives an empty matcher, so a load never returns null.
			if (node == null)
				return new HNPropertyMatcher();

            HNPropertyMatcher hnPropertyMatcher = new HNPropertyMatcher();
            // A missing attribute reads as an empty string.
            hnPropertyMatcher.PropertyName = HNSchema.DecodeAttributeValue(node.Attributes["name"]);
            hnPropertyMatcher.SubProperty = HNSchema.DecodeAttributeValue(node.Attributes["matchersubtractors"]);

			return hnPropertyMatcher;	
		}
	}
}
