using System;
namespace DalleMex.Common.Schema
{
	/// <summary>
	/// Represents a Content Classification within the DallemexSchema.
	/// </summary>
	public class HNContentClassification
	{
		#region Public Variables

		#region Matcher

		public HNMatcher Matcher;

		#endregion

		#region CSS Style to apply on determined class

		/// <summary>
		/// Css style to be applied on documents with this classification.
		/// </summary>
		public string CssClassification = "";
		#endregion

		#endregion


		#region Constructors

		/// <summary>
		/// Constructs and initializes a new instance of this class from the by passing in the Dallemex Configuration Content Classification Store attributes.
		/// </summary>
		public HNContentClassification()
		{
		}
		#endregion

		public override string ToString()
		{
			return (Matcher != null ? Matcher.ToString() : "") + " : " + CssClassification;
		}


		/// <summary>
		/// Provides XML from this Dallemex Schema Content Classification object..
		/// </summary>
		/// <param name="indent">string to append before the first lineof the string</param>
		/// <returns>an xml string in the dallemex schema.</returns>
		public string ToXmlString(string indent)
		{
			string childIndent = indent + " ";
			string returnString = indent + "<classification" + " cssclassification=\"" +  HNSchema.EncodeAttributeValue(CssClassification) + "\">" + Environment.NewLine;

			if (Matcher != null)
			{
				returnString += Matcher.ToXmlString(childIndent);
			}

			returnString += indent + "</classification>" + Environment.NewLine;
			return returnString;
		}


		/// <summary>
		/// Creates a Content Classification object from an XML node.
		/// </summary>
		/// <param name="node">an XML node set to the dallemex content classification node</param>
		/// <returns>Content Classification object.</returns>
		public static HNContentClassification LoadFromXml(System.Xml.XmlNode node)
		{
			if (node == null)
			{
				return new HNContentClassification();
			}

			HNContentClassification newHNContentClassification = new HNContentClassification();

			#region cssclassification

			newHNContentClassification.CssClassification  = HNSchema.DecodeAttributeValue(node.Attributes["cssclassification"]);

			#endregion

			#region Matcher

			System.Xml.XmlNode MatcherNode = node.SelectSingleNode("matcher");

			if (MatcherNode != null)
			{
				string attribValue = MatcherNode.Attributes["type"].Value;

				switch (attribValue)
				{
					case "style":
						newHNContentClassification.Matcher = HNStyleMatcher.LoadFromXml(MatcherNode);
						break;
					case "format":
						newHNContentClassification.Matcher = HNFormatMatcher.LoadFromXml(MatcherNode);
						break;
					case "pattern":
						newHNContentClassification.Matcher = HNPatternMatcher.LoadFromXml(MatcherNode);
						break;
					case "field":
						newHNContentClassification.Matcher = HNFieldMatcher.LoadFromXml(MatcherNode);
						break;
				}
			}

			#endregion

			return newHNContentClassification;
		}
	}
}
