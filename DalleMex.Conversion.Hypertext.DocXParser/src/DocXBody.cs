/*
 * Parses a body node's blocks into this element's contents with a block parser, then tells the
 * topic that its section has ended.
 */
using DalleMex.Conversion.Hypertext.Parser;
using System.Xml;

namespace DalleMex.Conversion.Hypertext.DocXParser
{
    public class DocXBody : HnContentElement
    {
        public DocXBody(XmlNode bodyNode, DocXTopic docXTopic)
        {
            DocXBlockParser docXParser = new DocXBlockParser(docXTopic);
            docXParser.Parse(bodyNode, contents);

            docXTopic.SectionEndReached();
        }
    }
}
