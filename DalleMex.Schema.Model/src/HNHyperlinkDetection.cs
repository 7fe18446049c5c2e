/*
 * Describes one hyperlink-detection rule: an optional matcher that selects source text, plus text
 * settings that control how the link target is searched and resolved, stored as a hyperlink
 * element. ToXmlString and LoadFromXml use the same attribute names, several of which differ from
 * the field names, so both methods must change together. LoadFromXml restores style, format and
 * pattern matchers only.
 */
using System;
using System.Xml;

namespace DalleMex.Schema.Model
{
	/// <summary>
	/// This class defines the matcher to create hyperlinks.
	/// </summary>
	public class HNHyperlinkDetection
	{
		/// <summary>
		/// The constructor leaves this null, and ToXmlString and ToString both work without it.
		/// </summary>
		public HNMatcher Matcher;
		public string Name = "";
		public string SubtractionMatchersProducingTargetTopicTitle = "";
		/// <summary>
		/// Starts as %T on a constructed object. LoadFromXml always overwrites it with the decoded
		/// searchparameterstargettopictitle attribute, so a loaded object keeps %T only if the XML
		/// holds it.
		/// </summary>
		public string TargetTopicTitle = "%T";
		public string SearchForTargetTopics = "";
		public string SubtractionMatchersProducingPublicationTitle = "";
		public string PublicationTitle = "";
		public string Frame = "";
		public string DatabaseToSearch = "";
		public string LinkResolutionASPX = "";
		public string AdditionalParameters = "";



		public HNHyperlinkDetection()
		{
        }


		/// <summary>
		/// This ToString() method is only used to display the object 
		/// and should not be used for XML serialization.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
            return Name;
		}
		/// <summary>
		/// Create XML from the class.
		/// </summary>
		/// <returns></returns>
		public string ToXmlString(string indent)
		{
            string subindent = indent + " ";
            string ostr = indent + "<hyperlink";
            // The name attribute is followed by a bare line feed instead of Environment.NewLine.
            // XML allows whitespace between attributes, so parsing is unaffected.
            ostr = ostr + " name=\"" + HNSchema.EncodeAttributeValue(Name) + "\"\n";
            ostr = ostr + " titlesubtractors=\"" + HNSchema.EncodeAttributeValue(SubtractionMatchersProducingTargetTopicTitle) + "\"";
            ostr = ostr + " searchfortargettopics=\"" + HNSchema.EncodeAttributeValue(SearchForTargetTopics) + "\"";
            // XML permits the space before the equals sign, so LoadFromXml still finds
            // publicationsubtractors by its name.
            ostr = ostr + " publicationsubtractors =\"" + HNSchema.EncodeAttributeValue(SubtractionMatchersProducingPublicationTitle) + "\"";
            ostr = ostr + " frame=\"" + HNSchema.EncodeAttributeValue(Frame) + "\"";
            // An empty TargetTopicTitle is written as an empty attribute without calling the
            // encoder.
            ostr = ostr + " searchparameterstargettopictitle=\"" 
                + ((TargetTopicTitle == "") ? "" : HNSchema.EncodeAttributeValue(TargetTopicTitle))
                + "\"";
            ostr = ostr + " searchparameterspublicationtitle=\"" + HNSchema.EncodeAttributeValue(PublicationTitle) + "\"";
            ostr = ostr + " database=\"" + HNSchema.EncodeAttributeValue(DatabaseToSearch) + "\"";
            ostr = ostr + " linkresolutionaspx=\"" + HNSchema.EncodeAttributeValue(LinkResolutionASPX) + "\"";
            ostr = ostr + " additionalparameters=\"" + HNSchema.EncodeAttributeValue(AdditionalParameters) + "\"";
            // The matcher XML follows the start tag on the same line, with no line break between
            // them.
            ostr = ostr + ">";
            if (Matcher != null)
            {
                ostr = ostr + Matcher.ToXmlString(subindent);
            }
            ostr = ostr + indent + "</hyperlink>" + Environment.NewLine;
            return ostr;
		}

		/// <summary>
		/// Create class from XML data.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public static HNHyperlinkDetection LoadFromXml(XmlNode node)
		{
			// A null node gives a default object, with TargetTopicTitle still set to %T.
			if(node == null)
			{
                return new HNHyperlinkDetection(); // empty
			}

            HNHyperlinkDetection hnHyperlinkDetection = new HNHyperlinkDetection();

            // Every attribute is decoded unconditionally here, with no presence check before each
            // read as HNGlossaryTerm has.
            hnHyperlinkDetection.Name = HNSchema.DecodeAttributeValue(node.Attributes["name"]);
            hnHyperlinkDetection.SubtractionMatchersProducingTargetTopicTitle = HNSchema.DecodeAttributeValue(node.Attributes["titlesubtractors"]);
            hnHyperlinkDetection.SearchForTargetTopics = HNSchema.DecodeAttributeValue(node.Attributes["searchfortargettopics"]);
            hnHyperlinkDetection.SubtractionMatchersProducingPublicationTitle = HNSchema.DecodeAttributeValue(node.Attributes["publicationsubtractors"]);
            hnHyperlinkDetection.Frame = HNSchema.DecodeAttributeValue(node.Attributes["frame"]);
            hnHyperlinkDetection.TargetTopicTitle = HNSchema.DecodeAttributeValue(node.Attributes["searchparameterstargettopictitle"]);
            hnHyperlinkDetection.PublicationTitle = HNSchema.DecodeAttributeValue(node.Attributes["searchparameterspublicationtitle"]);
            hnHyperlinkDetection.DatabaseToSearch = HNSchema.DecodeAttributeValue(node.Attributes["database"]);
            hnHyperlinkDetection.LinkResolutionASPX = HNSchema.DecodeAttributeValue(node.Attributes["linkresolutionaspx"]);
            hnHyperlinkDetection.AdditionalParameters = HNSchema.DecodeAttributeValue(node.Attributes["additionalparameters"]);

            XmlNode subnode = node.SelectSingleNode("matcher");
            if (subnode != null)
            {
                // A matcher without a type attribute throws. Field and unknown types leave Matcher
                // null.
                switch (subnode.Attributes["type"].Value)
                {
                    case "style":
                        hnHyperlinkDetection.Matcher = HNStyleMatcher.LoadFromXml(subnode);
                        break;
                    case "format":
                        hnHyperlinkDetection.Matcher = HNFormatMatcher.LoadFromXml(subnode);
                        break;
                    case "pattern":
                        hnHyperlinkDetection.Matcher = HNPatternMatcher.LoadFromXml(subnode);
                        break;
                }
            }

            return hnHyperlinkDetection;
		}

	} // public class HNHyperlinkDetection

} // DalleMex.
