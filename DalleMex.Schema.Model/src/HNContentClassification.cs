using System;
using System.Xml;

namespace DalleMex.Schema.Model
{
	/// <summary>
	/// This class defines a content classification selected by a matcher.
	/// </summary>
	public class HNContentClassification
	{
        /// <summary>
        /// Written even when empty, so the attribute is always present in the XML.
        /// </summary>
        public string CssClassification = "";
        public HNMatcher Matcher = null;



        public HNContentClassification()
		{
        }


		/// <summary>
		/// This ToString() method is only used to display the object 
		/// and should not be used for XML serialization.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
            // A missing matcher shows as an empty string before the separator.
            return ((Matcher == null) ? "" : Matcher.ToString()) + " : " + CssClassification;
		}
		/// <summary>
		/// Create XML from the class.
		/// </summary>
		/// <returns></returns>
		public string ToXmlString(string indent)
		{
            string subindent = indent + " ";
            string ostr = indent + "<classification";
            ostr = ostr + " cssclassification=\"" + HNSchema.EncodeAttributeValue(CssClassification) + "\">"
                + Environment.NewLine;
            // With no matcher the element holds only the attribute, and it loads back with Matcher
            // left null.
            if (Matcher != null)
            {
                ostr = ostr + Matcher.ToXmlString(subindent);
            }
            ostr = ostr + indent + "</classification>" + Environment.NewLine;
            return ostr;
		}

		/// <summary>
		/// Create class from XML data.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public static HNContentClassification LoadFromXml(XmlNode node)
		{
			if(node == null)
			{
                return new HNContentClassification(); // empty
			}

            HNContentClassification hnContentClassification = new HNContentClassification();

            // A style, format, pattern or field matcher is restored. Any other matcher type under
            // the element is ignored on load.
            hnContentClassification.CssClassification = HNSchema.DecodeAttributeValue(node.Attributes["cssclassification"]);

            XmlNode subnode = node.SelectSingleNode("matcher");
            if (subnode != null)
            {
                // A matcher element without a type attribute throws here.
                switch (subnode.Attributes["type"].Value)
                {
                    case "style":
                        hnContentClassification.Matcher = HNStyleMatcher.LoadFromXml(subnode);
                        break;
                    case "format":
                        hnContentClassification.Matcher = HNFormatMatcher.LoadFromXml(subnode);
                        break;
                    case "pattern":
                        hnContentClassification.Matcher = HNPatternMatcher.LoadFromXml(subnode);
                        break;
                    case "field":
                        hnContentClassification.Matcher = HNFieldMatcher.LoadFromXml(subnode);
                        break;
                }
            }

            return hnContentClassification;
		}

	} // public class HNContentClassification

} // DalleMex.
