/*
 * Turns Word annotation markup (bookmark starts and ends, comment ranges and references, and
 * inserted or deleted content) into hypertext elements appended to either a block or an inline
 * content list. Each Parse overload picks the target list and sets isBlock, then processAnnotation
 * dispatches on the node's qualified name; nodes with any other name are ignored. Comment ranges
 * and references also load the comments part named in the document relationships and parse the
 * matching comment body with a nested block parser. Around that nested parse, the topic's shared
 * namespace manager is swapped, and the shared current paragraph attributes are saved and
 * restored. Tracked changes are logged on the topic's revision list, and their children are parsed
 * in place.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;
using log4net.Layout;
using DalleMex.Conversion.Hypertext.Parser;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;
using DalleMex.Conversion.Hypertext.Parser.AttributeTypes;
using System.IO;
using DalleMex.Common;

namespace DalleMex.Conversion.Hypertext.DocXParser
{
    ///-------------------------------------------------------------------
    ///
    /// <Summary>
    ///     DocX 文檔註解剖析類別。
    /// </Summary>
    ///
    ///-------------------------------------------------------------------
    #region class DocXAnnotationParser
    public class DocXAnnotationParser
    {
        private DocXTopic docXTopic;
        private DocXSettings docXSettings;
        private XmlDocument doc;
        /// <summary>
        /// Captured at construction and written back to the topic after a comment body is parsed,
        /// so whatever manager the topic holds when this parser is built is the one put back.
        /// </summary>
        private XmlNamespaceManager nsmgr;
        /// <summary>
        /// Each Parse call sets exactly one of the two content targets and clears the other;
        /// isBlock records which one processAnnotation appends to.
        /// </summary>
        private HnBlockContents hnBlockContents;
        private HnInlineContents hnInlineContents;
        private bool isBlock;

        public DocXAnnotationParser(DocXTopic docXTopic)
        {
            this.docXTopic = docXTopic;
            docXSettings = this.docXTopic.Document.docXSettings;
            doc = this.docXTopic.AppXmlDocument;
            nsmgr = this.docXTopic.xmlNamespaceManager;
        }

        /// <summary>
        /// The same instance can be reused for block and inline calls because each overload resets
        /// all three target fields before dispatching.
        /// </summary>
        public void Parse(XmlNode annotationNode, HnBlockContents contents)
        {
            hnBlockContents = contents;
            hnInlineContents = null;
            isBlock = true;
            processAnnotation(annotationNode);
        }

        public void Parse(XmlNode annotationNode, HnInlineContents contents)
        {
            hnBlockContents = null;
            hnInlineContents = contents;
            isBlock = false;
            processAnnotation(annotationNode);
        }

        #region processAnnotation
        private void processAnnotation(XmlNode annotationNode)
        {
            string nodeId, name, author, date, content;
            int index;
            string commentsPath;
            XmlDocument comments;

            switch (annotationNode.Name)
            {
                #region bookmarkStart
                case ("w:bookmarkStart"):
                    // A missing w:id falls back to the hex hash of a new Guid, which gives an
                    // effectively random id that no counterpart start, end or comment carries.
                    nodeId = DocXTools.AttributeValue(annotationNode.Attributes["w:id"], Guid.NewGuid().GetHashCode().ToString("x"));
                    index = docXTopic.BookmarkIndex(nodeId);
                    name = DocXTools.AttributeValue(annotationNode.Attributes["w:name"], "");
                    content = string.Format("Bookmark{0}", nodeId);
                    if (isBlock)
                    {
                        hnBlockContents.Add(new HnBookmarkElement(content, HnPositionTypes.Start, name, index));
                    }
                    else
                    {
                        hnInlineContents.Add(new HnBookmarkElement(content, HnPositionTypes.Start, name, index));
                    }
                    break;
                #endregion

                #region bookmarkEnd
                case ("w:bookmarkEnd"):
                    nodeId = DocXTools.AttributeValue(annotationNode.Attributes["w:id"], Guid.NewGuid().GetHashCode().ToString("x"));
                    index = docXTopic.BookmarkIndex(nodeId);
                    // An end tag usually has no w:name, so the name is taken from the
                    // bookmarkStart with the same id anywhere in the main document, and is empty
                    // when none is found.
                    name = DocXTools.AttributeValue(annotationNode.Attributes["w:name"], DocXTools.AttributeValue(doc.SelectSingleNode(string.Format("//w:bookmarkStart[@w:id='{0}']/@w:name", nodeId), nsmgr), ""));
                    content = string.Format("Bookmark{0}", nodeId);
                    if (isBlock)
                    {
                        hnBlockContents.Add(new HnBookmarkElement(content, HnPositionTypes.End, name, index));
                    }
                    else
                    {
                        hnInlineContents.Add(new HnBookmarkElement(content, HnPositionTypes.End, name, index));
                    }
                    break;
                #endregion

                #region commentRangeStart
                case ("w:commentRangeStart"):
                    nodeId = DocXTools.AttributeValue(annotationNode.Attributes["w:id"], Guid.NewGuid().GetHashCode().ToString("x"));
                    index = docXTopic.CommentIndex(nodeId);
                    content = string.Format("Comment{0}", nodeId);
                    // A Start is emitted here only when a matching commentRangeEnd lies under the
                    // same parent; otherwise the end or reference node emits it later, which keeps
                    // each Start and End pair inside one container.
                    if (annotationNode.ParentNode.SelectSingleNode(string.Format(".//w:commentRangeEnd[@w:id='{0}']", nodeId), nsmgr) != null)
                    {
                        if (isBlock)
                        {
                            hnBlockContents.Add(new HnCommentElement(content, HnPositionTypes.Start, index));
                        }
                        else
                        {
                            hnInlineContents.Add(new HnCommentElement(content, HnPositionTypes.Start, index));
                        }
                    }
                    break;
                #endregion

                #region commentRangeEnd, commentReference
                // Both node kinds share this logic. A Start is added when no commentRangeStart
                // with this id is under the same parent, mirroring the check in the start case,
                // and an End is added for a range end or for a reference with no range end beside
                // it. Example: start, end and reference in one paragraph give a Start from the
                // start node, an End from the end node, and no marker from the reference.
                case ("w:commentRangeEnd"):

                case ("w:commentReference"):
                    nodeId = DocXTools.AttributeValue(annotationNode.Attributes["w:id"], Guid.NewGuid().GetHashCode().ToString("x"));
                    index = docXTopic.CommentIndex(nodeId);
                    content = string.Format("Comment{0}", nodeId);
                    bool hasRangeStart = (annotationNode.ParentNode.SelectSingleNode(string.Format(".//w:commentRangeStart[@w:id='{0}']", nodeId), nsmgr) != null);
                    bool hasRangeEnd = (annotationNode.ParentNode.SelectSingleNode(string.Format(".//w:commentRangeEnd[@w:id='{0}']", nodeId), nsmgr) != null);
                    bool rangeEnd = (annotationNode.Name == "w:commentRangeEnd");
                    
                    if (!hasRangeStart)
                    {
                        if (isBlock)
                        {
                            hnBlockContents.Add(new HnCommentElement(content, HnPositionTypes.Start, index));
                        }
                         else
                        {
                            hnInlineContents.Add(new HnCommentElement(content, HnPositionTypes.Start, index));                        }
                    }
                    if (rangeEnd || !hasRangeEnd)
                    {
                        if (isBlock)
                        {
                            hnBlockContents.Add(new HnCommentElement(content, HnPositionTypes.End, index));
                        }
                        else
                        {
                            hnInlineContents.Add(new HnCommentElement(content, HnPositionTypes.End, index));
                        }
                    }

                    // The comments part is located through the relationship of the comments type;
                    // when there is none, only the markers above are emitted.
                    XmlNode targetNode = docXTopic.Document.documentRels.SelectSingleNode(
                        "//_:Relationship[@Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/comments']/@Target", docXTopic.Document.documentRelsNsmgr);
                    if (targetNode == null)
                    {
                        break;
                    }
                    // The relationship target uses forward slashes and is relative to the document
                    // folder, so it is converted to the local separator and combined with that
                    // folder. A target that resolves outside the folder, for example by climbing
                    // out with "..", is skipped.
                    commentsPath = targetNode.Value.Replace('/', Path.DirectorySeparatorChar);
                    commentsPath = Path.Combine(docXTopic.Document.documentFolderPath, commentsPath);
                    if (!isInsideFolder(docXTopic.Document.documentFolderPath, commentsPath))
                    {
                        break;
                    }
                    comments = new XmlDocument();
                    // With no resolver, Load does not fetch external DTDs or entities that the
                    // part refers to.
                    comments.XmlResolver = null;
                    comments.Load(commentsPath);
                    // Prefixes are rebuilt from the xmlns: declarations on the comments root so
                    // that w: resolves against this document's name table; a default namespace
                    // declaration has an empty prefix and is not added. The topic keeps this
                    // manager during the nested parse, and it is restored at the end of the case.
                    docXTopic.xmlNamespaceManager = new XmlNamespaceManager(comments.NameTable);
                    foreach (XmlAttribute attr in comments.DocumentElement.Attributes)
                    {
                        if ((attr.Prefix == "xmlns") && !docXTopic.xmlNamespaceManager.HasNamespace(attr.LocalName))
                        {
                            docXTopic.xmlNamespaceManager.AddNamespace(attr.LocalName, attr.Value);
                        }
                    }
                    XmlNode commentNode = comments.SelectSingleNode(string.Format("/w:comments/w:comment[@w:id='{0}']", nodeId), docXTopic.xmlNamespaceManager);
                    if (commentNode != null)
                    {
                        var comment = new HnInnerContentElement(content, HnInnerContentTypeTypes.Comment);
                        // Author, initials and date are copied as plain strings; absent attributes
                        // become empty.
                        comment.Attributes.CreateBy = DocXTools.AttributeValue(commentNode.Attributes["w:author"], "");
                        comment.Attributes.CreateByAbbreviated = DocXTools.AttributeValue(commentNode.Attributes["w:initials"], "");
                        comment.Attributes.CreateDate = DocXTools.AttributeValue(commentNode.Attributes["w:date"], "");
                        // Parsing comment paragraphs overwrites
                        // docXSettings.CurrentParagraphAttributes, because DocXParagraph.Load
                        // copies each paragraph's attributes there. The surrounding paragraph's
                        // values are therefore saved here and copied back once the body is parsed.
                        var curAtts = new HnParagraphAttributeCollection();
                        docXSettings.CurrentParagraphAttributes.CopyTo(curAtts);
                        var blockParser = new DocXBlockParser(docXTopic);
                        blockParser.Parse(commentNode, comment.Contents);
                        curAtts.CopyTo(docXSettings.CurrentParagraphAttributes);
                        if (isBlock) { hnBlockContents.Add(comment); } else { hnInlineContents.Add(comment); }
                    }
                    docXTopic.xmlNamespaceManager = nsmgr;
                    break;
                #endregion

                #region ins, del
                case ("w:del"):
                case ("w:ins"):
                    // The revision info goes onto the topic's list with no link to the content;
                    // the changed content, deleted text included, is then parsed into the same
                    // target as ordinary content.
                    author = DocXTools.AttributeValue(annotationNode.Attributes["w:author"], "");
                    date = DocXTools.AttributeValue(annotationNode.Attributes["w:date"], "");
                    if (annotationNode.Name == "w:del")
                    {
                        docXTopic.TopicElement.RevInfos.List.Add(new HnRevInfoElement(HnRevisionTypes.Deletion, author, date));
                    }
                    else
                    {
                        docXTopic.TopicElement.RevInfos.List.Add(new HnRevInfoElement(HnRevisionTypes.Insertion, author, date));
                    }

                    // Block-level changes can hold whole paragraphs and go through the block
                    // parser; inline ones hold runs and are loaded as paragraph contents.
                    if (isBlock)
                    {
                        var childParser = new DocXBlockParser(docXTopic);
                        childParser.Parse(annotationNode, hnBlockContents);
                    }
                    else
                    {
                        var paragraphParser = new DocXParagraphBase(docXTopic);
                        paragraphParser.LoadContents(annotationNode, hnInlineContents);
                    }
                    break;
                #endregion
            }
        }
        #endregion

        /// <summary>
        /// Both paths are made absolute and the base gets a trailing separator, so a base of
        /// C:\docs accepts C:\docs\a.xml but not C:\docsx\a.xml. The comparison ignores case, and
        /// an empty folder means the current directory.
        /// </summary>
        private static bool isInsideFolder(string folder, string path)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
    }
    #endregion // class DocXAnnotationParser
}
