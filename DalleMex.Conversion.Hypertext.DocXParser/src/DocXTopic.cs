/*
 * Keeps one Word topic's numbering state during conversion and builds the topic's content from the
 * w:body of its XML. FootnoteIndex, BookmarkIndex and CommentIndex each turn a source id into a
 * stable 1-based number, in the order ids are first seen. Footnotes and endnotes that need a
 * number mark are collected in the two lists. SectionEndReached then gives them their marks, using
 * the number format and start of the section whose properties are in SectPrNode.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Xml;

using log4net;

using DalleMex.Conversion.Hypertext.Parser;

namespace DalleMex.Conversion.Hypertext.DocXParser
{
    /// <summary>
    /// Represents a Word file mapped to DocX
    /// </summary>
    public class DocXTopic : HnTopic
    {
        internal int FootnoteCounter = 0;
        internal int EndnoteCounter = 0;

        /// <summary>
        /// Notes waiting for a mark. SectionEndReached numbers and empties this list.
        /// </summary>
        internal HnInlineContents NumberedFootnotes = new HnInlineContents();
        /// <summary>
        /// Counts notes that already have a mark. It is never reset, so numbering goes on across
        /// sections and is added to each section's start value.
        /// </summary>
        private int FootnoteCounterNumbered = 0;
        internal HnInlineContents NumberedEndnotes = new HnInlineContents();
        private int EndnoteCounterNumbered = 0;

        private StringCollection footnoteIds = new StringCollection();
        /// <summary>
        /// Known ids give back their first position and new ids are appended. For example, ids "5",
        /// "2", "5" give 1, 2, 1.
        /// </summary>
        internal int FootnoteIndex(string id)
        {
            int n = 0;
            if (footnoteIds.Contains(id))
            {
                n = footnoteIds.IndexOf(id);
            }
            else
            {
                n = footnoteIds.Count;
                footnoteIds.Add(id);
            }
            return n + 1;
        }

        internal int BookmarkCounter = 0;
        private StringCollection bookmarkIds = new StringCollection();
        /// <summary>
        /// Uses the same first-seen, 1-based numbering as FootnoteIndex, but keeps its own list.
        /// </summary>
        internal int BookmarkIndex(string id)
        {
            int n = 0;
            if (bookmarkIds.Contains(id))
            {
                n = bookmarkIds.IndexOf(id);
            }
            else
            {
                n = bookmarkIds.Count;
                bookmarkIds.Add(id);
            }
            return n + 1;
        }

        internal int CommentCounter = 0;
        private StringCollection commentIds = new StringCollection();
        /// <summary>
        /// Uses the same first-seen, 1-based numbering, kept apart from footnotes and bookmarks.
        /// </summary>
        internal int CommentIndex(string id)
        {
            int n = 0;
            if (commentIds.Contains(id))
            {
                n = commentIds.IndexOf(id);
            }
            else
            {
                n = commentIds.Count;
                commentIds.Add(id);
            }
            return n + 1;
        }

        /// <summary>
        /// Section properties read by SectionEndReached. When this is null, notes are numbered in
        /// decimal from 1.
        /// </summary>
        internal XmlNode SectPrNode = null;

        internal bool IsOversized = false;
        internal DocXTopic OversizedBaseTopic;
        internal string TocMatcherSubtractionPattern = "";
        internal int OversizedTopicIndex = 1;

        /// <summary>
        /// Gives the base document as a DocXDocument; the cast throws if it is some other
        /// HnDocument type.
        /// </summary>
        public new DocXDocument Document
        {
            get
            {
                return (DocXDocument)base.Document;
            }
            set
            {
                base.Document = value;
            }
        }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public DocXTopic(string topicID, HnDocument doc) : base(topicID, doc)
        {
        }

        public DocXTopic(HnDocument doc) : base(doc)
        {
        }

        /// <summary>
        /// The topic's content is the parsed body of its Word part.
        /// </summary>
        protected override HnContentElement CreateContent()
        {
            return new DocXBody(AppXmlDocument.SelectSingleNode("/w:document/w:body", this.xmlNamespaceManager), this);
        }

        internal void SectionEndReached()
        {
            // With both lists empty nothing runs, so the counters stay as they are.
            if (NumberedFootnotes.Count > 0 || NumberedEndnotes.Count > 0)
            {
                string numFmtString = "decimal";
                int startNumber = 1;
                if (SectPrNode != null)
                {
                    numFmtString = DocXTools.AttributeValue(SectPrNode.SelectSingleNode("w:footnotePr/w:numFmt/@w:val", this.xmlNamespaceManager), "decimal");
                    startNumber = DocXTools.AttributeInteger(SectPrNode.SelectSingleNode("w:footnotePr/w:numStart/@w:val", this.xmlNamespaceManager), 1);
                }

                HnFootnoteElement fn;
                string s;
                for (int n = 0, c = NumberedFootnotes.Count; n < c; n++)
                {
                    // Only footnote elements get a mark and move the counter on. Other entries are
                    // skipped, but they are still removed by the Clear below.
                    if (NumberedFootnotes[n] is HnFootnoteElement)
                    {
                        // For example, with numStart 1 and two footnotes already numbered, this
                        // note gets the formatted value 3.
                        s = DocXTools.GetNumberFormatString(numFmtString, (startNumber + FootnoteCounterNumbered));
                        fn = (HnFootnoteElement)NumberedFootnotes[n];
                        fn.Mark.Add(new DalleMex.Conversion.Hypertext.Parser.HnTextNode(s));
                        FootnoteCounterNumbered++;
                    }
                }
                NumberedFootnotes.Clear();

                // Endnotes go back to the same defaults and then read their own settings from
                // w:endnotePr. They count with a counter kept apart from footnotes.
                startNumber = 1;
                numFmtString = "decimal";
                s = string.Empty;
                if (SectPrNode != null)
                {
                    numFmtString = DocXTools.AttributeValue(SectPrNode.SelectSingleNode("w:endnotePr/w:numFmt/@w:val", this.xmlNamespaceManager), "decimal");
                    startNumber = DocXTools.AttributeInteger(SectPrNode.SelectSingleNode("w:endnotePr/w:numStart/@w:val", this.xmlNamespaceManager), 1);
                }
                for (int n = 0, c = NumberedEndnotes.Count; n < c; n++)
                {
                    if (NumberedEndnotes[n] is HnFootnoteElement)
                    {
                        s = DocXTools.GetNumberFormatString(numFmtString, startNumber + EndnoteCounterNumbered);
                        fn = (HnFootnoteElement)NumberedEndnotes[n];
                        fn.Mark.Add(new DalleMex.Conversion.Hypertext.Parser.HnTextNode(s));
                        EndnoteCounterNumbered++;
                    }
                }
                NumberedEndnotes.Clear();
            }
        }
    }
}
