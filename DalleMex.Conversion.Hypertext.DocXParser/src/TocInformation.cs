using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using log4net;

using DalleMex.Schema.Model;

using DalleMex.Conversion.Hypertext.Parser;
using DalleMex.Conversion.Hypertext.Parser.Schema;

namespace DalleMex.Conversion.Hypertext.DocXParser
{
    /// <summary>
    /// this class is a container for the matcher associated and the resulting level for a toc topic.
    /// it is used to output what the real level of a topic is and why.
    /// it is the returnvalue to the DocXTocDetector.CheckForTopics()
    /// </summary>
    public class TocMatcher
    {
        /// <summary>
        /// the matcher used to identify the toc entry
        /// </summary>
        private HnMatcher matcher;
        /// <summary>
        /// the matcher used to identify the toc entry
        /// </summary>
        public HnMatcher Matcher
        {
            get { return matcher; }
            set { matcher = value; }
        }
        /// <summary>
        /// the position of the toc entry in the array the detector used.
        /// so the level is this value +1.
        /// </summary>
        private int level = -1;
        /// <summary>
        /// the position of the toc entry in the array the detector used.
        /// so the level is this value +1.
        /// </summary>
        public int Level
        {
            get { return level; }
            set { level = value; }
        }
        public TocMatcher(HnMatcher hnMatcher)
        {
            matcher = hnMatcher;
        }
    }


    /// <summary>
    /// this class handles the detection of toc entries.
    /// so it subtypes hndetector and works with a array of
    /// breakerlevels, which contains the toc definition of the project.
    /// </summary>
    public class DocXTocDetector : HnDetector
    {
        private HnStylesElement docStyles;
        private DocXSettings docXSettings;
        private XmlNamespaceManager nsmgr;

        /// <summary>
        /// constructor, which gets array of breakers levels with toc definition, document styles, and namespaces
        /// </summary>
        /// <param name="tocLevels">array with breaker levels with toc definition</param>
        /// <param name="styles">document styles</param>
        /// <param name="nsmgr">namespace manager of current doc</param>
        public DocXTocDetector(ArrayList tocLevels, HnStylesElement styles, DocXSettings docXSettings, XmlNamespaceManager nsmgr)
        {
            foreach (HNBreakerLevel topicLevel in tocLevels)
            {

                HnDetectorEntry dec = new HnDetectorEntry(this, topicLevel);
                foreach (HNMatcher matcher in topicLevel.Matchers)
                {
                    dec.Matchers.Add(matcher);
                }
                hnDetectorEntries.Add(dec);
            }
            docStyles = styles;
            this.docXSettings = docXSettings;
            this.nsmgr = nsmgr;
        }

        /// <summary>
        /// this is the extraction mode.
        /// the toc detector is only interested in complete matched paragraphs,
        /// so return the ExtractIfCompleted-Mode.
        /// </summary>
        public override HnExtractionMode ExtractionMode
        {
            get
            {
                return HnExtractionMode.ExtractIfCompleted;
            }
        }

        /// <summary>
        /// this is the function overriding the HnDetector.AllowMatchInLinkingElements.
        /// there should be no toc with links. this could let the system slow down.
        /// so return false.
        /// </summary>
        public override bool AllowMatchInLinkingElements
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// this is the main checking function of the toc detector.
        /// it is called several times during the conversion process of a document.
        /// it gets all breaker levels and its matchers and calls for everyone the on match function until one matches.
        /// use DocXTocDectector.OnMatch for single matcher checks.
        /// </summary>
        /// <param name="ndParagraph"></param>
        /// <returns></returns>
        public TocMatcher CheckForTopics(XmlNode ndParagraph)
        {
            TocMatcher tocMatcher = null;
            // Levels are checked in array order and the first matching matcher wins, so a
            // paragraph that fits matchers on several levels always gets the lowest level index
            // that matches.
            for (int n = 0; n < hnDetectorEntries.Count && tocMatcher == null; n++)
            {
                // go through all matchers
                for (int m = 0; m < hnDetectorEntries[n].Matchers.Count && tocMatcher == null; m++)
                {
                    // OnMatch returns a new TocMatcher on success, so a non-null result ends both
                    // loops through the loop conditions.
                    tocMatcher = OnMatch(hnDetectorEntries[n].Matchers[m], ndParagraph);
                }
                if (tocMatcher != null)
                {
                    // The level reported is the array position plus one, so the first breaker
                    // level gives level 1. This overwrites the default of -1 set in TocMatcher.
                    tocMatcher.Level = n + 1;
                    break;
                }
            }
            return tocMatcher;
        }

        /// <summary>
        /// this is the single matcher function.
        /// it checks if the given matcher matches to the paragraph.
        /// so refering to the type it calls the title style, format char or pattern checks.
        /// </summary>
        /// <param name="hnMatcher">the matcher used for checking</param>
        /// <param name="ndParagraph">the paragraph that might be the title of a new topic</param>
        /// <returns>the matcher if matched or null</returns>
        public TocMatcher OnMatch(HnMatcher hnMatcher, XmlNode ndParagraph)
        {
            bool b = false;
            // A null paragraph never matches, whatever the matcher.
            if (ndParagraph != null)
            {
                // A matcher that is none of the three known types leaves b false and never
                // matches.
                if (hnMatcher is HnStyleMatcher) b = CheckStyle((HnStyleMatcher)hnMatcher, ndParagraph);
                if (hnMatcher is HnFormatMatcher) b = CheckFormat((HnFormatMatcher)hnMatcher, ndParagraph);
                if (hnMatcher is HnPatternMatcher) b = CheckPattern((HnPatternMatcher)hnMatcher, ndParagraph);
                if (b)
                {
                    return new TocMatcher(hnMatcher);
                }
            }
            return null;
        }

        /// <summary>
        /// test if the paragraph matchs by its style.
        /// the given matcher is a style matcher so it can be casted to the specific class and work with the functions available.
        /// </summary>
        /// <param name="hnStyleMatcher">the matcher (style matcher) used for checking</param>
        /// <param name="ndParagraph">the paragraph that might be the title of a new topic</param>
        /// <returns>true if matched else false</returns>
        private bool CheckStyle(HnStyleMatcher hnStyleMatcher, XmlNode ndParagraph)
        {
            if (ndParagraph.SelectSingleNode("w:pPr/w:pStyle", nsmgr) != null)
            {
                // The style reference is selected a second time here; both selections return the
                // same node.
                XmlNode reference = ndParagraph.SelectSingleNode("w:pPr/w:pStyle", nsmgr);
                string sid = reference.Attributes["w:val"].Value;
                if (sid != null)
                {
                    HnParagraphStyleElement pStyle = docStyles.ParagraphStyles[sid];
                    // A matcher with an empty style name never matches by style, even if its regex
                    // would accept the name.
                    if (pStyle != null && hnStyleMatcher.MatcherStyleName != "")
                    {
                        string s = "";
                        // The internal name, then the display name, then each comma-separated
                        // alias is tested in that order; the first match returns.
                        if(!String.IsNullOrEmpty(pStyle.Attributes["Name"].Value))
                        {
                            s = pStyle.Attributes["Name"].Value;
                            if (hnStyleMatcher.StyleRegex.IsMatch(s))
                            {
                                return true;
                            }
                        }
                        if(!string.IsNullOrEmpty(pStyle.Attributes["displayName"].Value))
                        {
                            s = pStyle.Attributes["displayName"].Value;
                            if (hnStyleMatcher.StyleRegex.IsMatch(s))
                            {
                                return true;
                            }
                        }
                        if (!String.IsNullOrEmpty(pStyle.Attributes["aliases"].Value))
                        {
                            System.Collections.Specialized.StringCollection styleAliases = new System.Collections.Specialized.StringCollection();
                            // Splitting on ',' keeps any spaces around aliases, so the regex sees
                            // them with their spaces. Empty entries, for example from a trailing
                            // comma, are skipped below.
                            styleAliases.AddRange(pStyle.Attributes["aliases"].Value.Split(','));
                            for (int i = 0, count=styleAliases.Count; i < count; i++)
                            {
                                if (! String.IsNullOrEmpty(styleAliases[i])) {
                                    s = styleAliases[i];
                                    if (hnStyleMatcher.StyleRegex.IsMatch(s))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// test if the paragraph matchs by its format (fs, ...).
        /// the given matcher is a format matcher so it can be casted to the specific class and work with the functions available.
        /// </summary>
        /// <param name="hnFormatMatcher">the matcher (format matcher) used for checking</param>
        /// <param name="ndParagraph">the paragraph that might be the title of a new topic</param>
        /// <returns>true if matched else false</returns>
        private bool CheckFormat(HnFormatMatcher hnFormatMatcher, XmlNode ndParagraph)
        {
            // Without a paragraph style reference, the id falls back to the default paragraph
            // style id from the settings.
            string id = DocXTools.AttributeValue(ndParagraph.SelectSingleNode("w:pPr/w:pStyle/@w:val", nsmgr), docXSettings.ParagraphStyleId);
            HnParagraphAttributeCollection pac = this.docStyles.ParagraphStyles[id].Attributes;

            // A fresh collection is built for each check, so direct formatting from a previous
            // paragraph does not carry into this one.
            hnFormatMatcher.PAC = new HnParagraphAttributeCollection();
            pac.CopyTo(hnFormatMatcher.PAC);

            // Direct paragraph properties and the section properties are layered on top of the
            // copied style attributes.
            DocXStyles.FillParagraphStyle(hnFormatMatcher.PAC, ndParagraph.SelectSingleNode("w:pPr", nsmgr), ndParagraph.SelectSingleNode("../w:sectPr", nsmgr), nsmgr);

            // Without run properties, only the paragraph's own character style decides the match.
            if (ndParagraph.SelectSingleNode("./w:r/w:rPr", nsmgr) == null)
            {
                return hnFormatMatcher.isFormatMatching(hnFormatMatcher.PAC.CharacterStyle);
            }
            else
            {
                XmlNodeList runs;
                HnCharacterAttributeCollection cac = new HnCharacterAttributeCollection();

                // First each run's character style is merged in, then each run's direct
                // formatting. Every run must keep the merged format matching; a single failing run
                // rejects the whole paragraph.
                runs = ndParagraph.SelectNodes("./w:r/w:rPr/w:rStyle/@w:val", nsmgr);
                for (int n = 0, count = runs.Count; n < count; n++)
                {
                    id = runs[n].Value;
                    cac = this.docStyles.CharacterStyles[id].Attributes;
                    cac.CopyTo(hnFormatMatcher.PAC.CharacterStyle, true);
                    if (!hnFormatMatcher.isFormatMatching(hnFormatMatcher.PAC.CharacterStyle))
                    {
                        return false;
                    }
                }
                runs = ndParagraph.SelectNodes("./w:r/w:rPr", nsmgr);
                for (int n = 0, count = runs.Count; n < count; n++)
                {
                    // Each run's direct formatting is filled into a fresh collection, so it
                    // neither changes a style definition nor carries over to the next run.
                    cac = new HnCharacterAttributeCollection();
                    DocXStyles.FillCharacterStyle(cac, runs[n], nsmgr);
                    cac.CopyTo(hnFormatMatcher.PAC.CharacterStyle, true);
                    if (!hnFormatMatcher.isFormatMatching(hnFormatMatcher.PAC.CharacterStyle))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// test if the paragraph matchs by its complete title text (pattern).
        /// the given matcher is a pattern matcher so it can be casted to the specific class and work with the functions available.
        /// </summary>
        /// <param name="hnPatternMatcher">the matcher (pattern matcher) used for checking</param>
        /// <param name="ndParagraph">the paragraph that might be the title of a new topic</param>
        /// <returns>true if matched else false</returns>
        private bool CheckPattern(HnPatternMatcher hnPatternMatcher, XmlNode ndParagraph)
        {
            // Text from runs under section properties is left out, so only the visible title text
            // is tested.
            XmlNodeList resultRunTextNl = ndParagraph.SelectNodes(".//w:r[not(ancestor::w:sectPr)]/w:t", nsmgr);
            StringBuilder resultRunTextSb = new StringBuilder();

            foreach (XmlNode resultRunText in resultRunTextNl)
            {
                resultRunTextSb.Append(resultRunText.InnerText);
            }

            // A paragraph with no run text never matches a pattern.
            if (resultRunTextSb.Length > 0)
            {
                string tocTitle = resultRunTextSb.ToString();
                // A new Regex is built on every call from the matcher's pattern after conversion
                // by getRegxPattern.
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(HnMatcher.getRegxPattern(hnPatternMatcher.MatchPattern));
                System.Text.RegularExpressions.Match m = r.Match(tocTitle);
                // The match must cover the whole title. For example, a 12-character title needs a
                // 12-character match. Because a match of that length must start at position 0, a
                // partial hit inside longer text does not count.
                if (m != null && m.Success && m.Length == tocTitle.Length)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
