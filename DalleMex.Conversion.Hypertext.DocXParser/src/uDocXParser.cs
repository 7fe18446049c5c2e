/*
 * Turns the child elements of a WordprocessingML node into block objects and appends them to one
 * HnBlockContents collection. Paragraphs become paragraphs or lists, tables become tables, and
 * comment, bookmark and revision markers go to a DocXAnnotationParser. Section properties are
 * handed to the topic. Any other element is searched recursively, so wrapped blocks are still
 * found. Errors come out as HnXmlParserException.
 */
using System;
using System.Xml;
using DalleMex.Conversion.Hypertext.Parser;

namespace DalleMex.Conversion.Hypertext.DocXParser
{
    public class DocXCharacterStyleElement : HnCharacterStyleElement
    {
        public DocXCharacterStyleElement(string styleId)
            : base(styleId)
        {
        }

        internal void Load(XmlNode xmlNode, XmlNamespaceManager nsmgr)
        {
        }
    }

    public class DocXBlockParser
    {
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        private DocXTopic docXTopic;

        private XmlDocument doc;
        private XmlNamespaceManager nsmgr;
        private HnBlockContents contents;

        internal string traceParentElementNumber = "";
        private int traceElementCount = 0;

        /// <summary>
        /// The XML document and namespace manager come from the topic, so the topic must have them
        /// set before the parser is built.
        /// </summary>
        public DocXBlockParser(DocXTopic docXTopic)
        {
            this.docXTopic = docXTopic;
            doc = this.docXTopic.AppXmlDocument;
            nsmgr = this.docXTopic.xmlNamespaceManager;
        }

        public void Parse(XmlNode parentNode, HnBlockContents contents)
        {
            // The collection is kept in a field so that each recursive parseNode call appends to
            // it. Each Parse call replaces it.
            this.contents = contents;
            parseNode(parentNode);
        }

        private void parseNode(XmlNode node)
        {
            // A null node adds nothing.
            if (node == null) return;

            foreach (XmlNode n in node.ChildNodes)
            {
                try
                {
                    // Text, whitespace and comment nodes are skipped. Only elements become blocks.
                    if (n.NodeType != XmlNodeType.Element) continue;

                    log.Debug(string.Format("Processing <{0}> in topic '{1}' ('{2}').", n.Name, docXTopic.Heading, docXTopic.TopicID));

                    switch (n.Name)
                    {
                        case "w:p":
                            if (DocXParagraphBase.IsList(n, docXTopic))
                            {
                                // This is true only when the last block added has the list tag
                                // name. It is false when the collection is empty.
                                bool secondListPara = contents.Count > 0 ? string.Compare(contents[contents.Count - 1].TagName, HnListElement.ElementName) == 0 : false;

                                bool addList = true;
                                bool isNextList = false;
                                // The list is built before the merge check, even when only its
                                // first item is kept.
                                DocXList grandList = new DocXList(n, docXTopic);

                                if (secondListPara)
                                {
                                    // The cast assumes a block with the list tag name is a
                                    // DocXList.
                                    DocXList dl = (DocXList)contents[contents.Count - 1];
                                    // Say two list paragraphs in a row have the same ListHash. The
                                    // first adds a new DocXList. The second adds its item to that
                                    // list, giving one list with two items. A different hash
                                    // starts a separate list.
                                    isNextList = dl.ListHash == grandList.ListHash;
                                    if (isNextList)
                                    {
                                        dl.ListItems.Add(grandList.ListItems[0]);
                                        addList = false;
                                    }
                                }

                                if (addList)
                                    contents.Add(grandList);
                            }
                            else
                            {
                                contents.Add(new DocXParagraph(n, docXTopic));
                            }
                            break;
                        case "w:tbl":
                            contents.Add(new DocXTable(n, docXTopic));
                            break;
                        case "w:commentRangeStart":
                        case "w:commentRangeEnd":
                        case "w:commentReference":
                        case "w:bookmarkStart":
                        case "w:bookmarkEnd":
                        case "w:del":
                        case "w:ins":
                            // A new annotation parser is made for each marker, and it writes into
                            // the same collection.
                            DocXAnnotationParser annotationParser = new DocXAnnotationParser(docXTopic);
                            annotationParser.Parse(n, contents);

                            break;
                        case "w:sectPr":
                            // The node is stored before SectionEndReached is called, so the
                            // handler can read it.
                            docXTopic.SectPrNode = n;
                            docXTopic.SectionEndReached();
                            break;

                        case "w:cfChunk":
                            // Conditional formatting. Can be simply ignored.
                            break;

                        default:
                            // Unknown elements are descended into, so the recursion goes as deep
                            // as the XML nesting.
                            parseNode(n);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Parser exceptions from deeper recursion pass through, so each error is
                    // wrapped only once, at the innermost level.
                    if (e is HnXmlParserException) throw e;
                    throw new HnXmlParserException(string.Format("Can not transform topic '{0}' [{1}].", docXTopic.Heading, e.StackTrace), e);
                }
            }
        }
    }
}
