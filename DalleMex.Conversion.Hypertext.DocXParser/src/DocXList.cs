/*
 * Turns one numbered or bulleted paragraph node into a list element that holds a single item. The
 * constructor takes the shared settings and the namespace manager from the topic. Load then
 * resolves the paragraph and list styles and keeps only direct formatting in the element's own
 * attributes. It may also register a derived list style when the paragraph mark's run properties
 * change how the bullet looks. Bullet text is built from per-level counters kept in a
 * document-wide table, measured with a font, and combined with margins and tab stops to pick a
 * layout type and the item, bullet and text geometry. Load also writes the current paragraph
 * attributes and style id into the shared settings, for parsing that follows.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Reflection;
using DalleMex.Conversion.Hypertext.Parser;
using DalleMex.Conversion.Hypertext.Parser.AttributeTypes;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;
using DalleMex.Common;
using log4net;
using System.Collections;
using System.IO;
using System.Drawing;

namespace DalleMex.Conversion.Hypertext.DocXParser
{
    public class DocXList : HnListElement
    {
        /// <summary>
        /// The topic, its settings and its namespace manager are all taken from the topic before
        /// Load runs, because every XPath query in Load needs the namespace manager.
        /// </summary>
        private DocXTopic docXTopic;
        private DocXSettings docXSettings;
        private XmlDocument doc;
        private XmlNamespaceManager nsmgr;

        /// <summary>
        /// These are set by Load. numId and ilvl fall back to the paragraph style's linked list
        /// when the paragraph names none, and absNumId is looked up from numId.
        /// </summary>
        private string absNumId;
        private string numId;
        private string ilvl;

        /// <summary>
        /// Set once, at the end of Load, by updateListHash.
        /// </summary>
        private int listHash;

        public int ListHash { get { return listHash; } }

        /// <summary>
        /// The item is loaded at once from the paragraph node, so the debug line reports the class
        /// that Load chose.
        /// </summary>
        public DocXList(XmlNode pNode, DocXTopic docXTopic)
        {
            this.docXTopic = docXTopic;
            this.docXSettings = this.docXTopic.Document.docXSettings;
            this.doc = this.docXTopic.AppXmlDocument;
            this.nsmgr = this.docXTopic.xmlNamespaceManager;

            Load(pNode);

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("list [{0}]", this.Attributes.Class);
            }
        }

        /// <summary>
        /// Builds the one list item from a w:p node: styles first, then bullet text, then geometry,
        /// then the paragraph runs.
        /// </summary>
        internal void Load(XmlNode pNode)
        {
            // A paragraph with no pStyle falls back to the configured default paragraph style id.
            string styleId = DocXTools.AttributeValue(pNode.SelectSingleNode("w:pPr/w:pStyle/@w:val", nsmgr), docXSettings.ParagraphStyleId);
            ilvl = DocXTools.AttributeValue(pNode.SelectSingleNode("w:pPr/w:numPr/w:ilvl/@w:val", nsmgr), "");
            numId = DocXTools.AttributeValue(pNode.SelectSingleNode("w:pPr/w:numPr/w:numId/@w:val", nsmgr), "");

            HnParagraphStyleElement overallParagraphStyle = docXTopic.TopicElement.Styles.ParagraphStyles[styleId];
            // When styleId names no paragraph style, the default paragraph style is used. A
            // character style with that id, if there is one, is copied onto the default style's
            // character attributes, which changes that shared style object.
            if (overallParagraphStyle == null)
            {
                overallParagraphStyle = docXTopic.TopicElement.Styles.ParagraphStyles[docXSettings.ParagraphStyleId];

                HnCharacterStyleElement charStyle = docXTopic.TopicElement.Styles.CharacterStyles[styleId];
                if (charStyle != null)
                {
                    charStyle.Attributes.CopyTo(overallParagraphStyle.Attributes.CharacterStyle);
                }
            }

            if (numId == "")
            {
                numId = overallParagraphStyle.LinkedListStyleListId;
            }
            if (ilvl == "")
            {
                ilvl = overallParagraphStyle.LinkedListStyleListLevel;
            }

            // absNumId is the key for the counters, so numIds that share an abstract numbering
            // also share their counters.
            absNumId = docXTopic.Document.ListAbstractNumIds[numId];

            string listStyleId = GetStyleId(numId, ilvl);
            HnListStyleElement overallListStyle = docXTopic.TopicElement.Styles.ListStyles[listStyleId];

            // The combined attributes start from the paragraph style, and the list style is then
            // laid over them.
            overallParagraphStyle.Attributes.CopyTo(this.combinedStyleAttributes.ParagraphStyle, true, false);
            overallListStyle.Attributes.CopyTo(this.combinedStyleAttributes, true, false);

            // The tab stops of the list style and of the paragraph style are merged and written
            // back as the combined paragraph tabs.
            HnTabList tabs = new HnTabList(overallListStyle.Attributes.ParagraphStyle.Tabs, "pt", 2);
            HnTabList overallParagraphTabs = new HnTabList(overallParagraphStyle.Attributes.Tabs, "pt", 2);
            if (overallParagraphTabs.Count > 0)
            {
                double[] tabArray = overallParagraphTabs.Tabs;
                for (int i = 0, j = tabArray.Length; i < j; i++)
                {
                    tabs.Add(tabArray[i]);
                }
            }
            this.combinedStyleAttributes.ParagraphStyle.Tabs = tabs.ToString();


            // Direct paragraph properties, and the section properties found beside the paragraph,
            // are applied last so that they override both styles.
            DocXStyles.FillParagraphStyle(this.combinedStyleAttributes.ParagraphStyle, pNode.SelectSingleNode("w:pPr", nsmgr), pNode.SelectSingleNode("../w:sectPr", nsmgr), nsmgr);

            // The element's own paragraph attributes take the combined values, and the values the
            // two styles already supply are then subtracted, which leaves only the direct
            // formatting.
            this.combinedStyleAttributes.ParagraphStyle.CopyTo(this.attributes.ParagraphStyle, false, true);
            this.attributes.ParagraphStyle.Subtract(overallParagraphStyle.Attributes);
            this.attributes.Subtract(overallListStyle.Attributes);

            this.attributes.Class = listStyleId;
            this.attributes.ParagraphStyleId = styleId;

            // This hash is taken before the bullet character style is merged. A different hash
            // after the merge means the paragraph mark changed how the bullet looks.
            string combinedStyleHash = this.combinedStyleAttributes.ToHnXml().GetHashCode().ToString("x");

            // The bullet character style starts from the paragraph style's character style and
            // adds the paragraph mark run properties (w:pPr/w:rPr). The list style's bullet
            // character attributes are copied over it, and the result is written back into the
            // combined attributes.
            HnCharacterAttributeCollection bulletCharacterStyle = new HnCharacterAttributeCollection();
            overallParagraphStyle.Attributes.CharacterStyle.CopyTo(bulletCharacterStyle);
            DocXStyles.FillCharacterStyle(bulletCharacterStyle, pNode.SelectSingleNode("w:pPr/w:rPr", nsmgr), nsmgr);
            this.combinedStyleAttributes.BulletCharacterStyle.CopyTo(bulletCharacterStyle, true, false);
            bulletCharacterStyle.CopyTo(this.combinedStyleAttributes.BulletCharacterStyle);
            string bulletCharacterStyleHash = this.combinedStyleAttributes.ToHnXml().GetHashCode().ToString("x");

            if (combinedStyleHash != bulletCharacterStyleHash)
            {
                // The derived id is the list style id without its first four characters, plus the
                // new hash. The derived style is registered once per topic and reused by later
                // items.
                string shortListStyleId = listStyleId.Remove(0, 4);
                string newListStyleId = GetStyleId(shortListStyleId, bulletCharacterStyleHash);

                if (docXTopic.TopicElement.Styles.ListStyles[newListStyleId] == null)
                {
                    HnListStyleElement newListStyle = new HnListStyleElement(shortListStyleId, bulletCharacterStyleHash);
                    this.combinedStyleAttributes.CopyTo(newListStyle.Attributes);

                    docXTopic.TopicElement.Styles.ListStyles.Add(newListStyle);
                }
                this.attributes.Class = newListStyleId;
            }

            // Later parsing reads this through docXSettings.
            this.attributes.ParagraphStyle.CopyTo(docXSettings.CurrentParagraphAttributes);

            HnListItemElement listItem = new HnListItemElement();

            HnListItemBulletElement bullet = listItem.Bullet;

            HnLength length;
            double bulletTextWidth;
            // Image bullets get a fixed text width of 4.0, in the same units as the margins below.
            if (this.combinedStyleAttributes.BulletType == HnListItemBulletTypes.Image)
            {
                string sourceFileName = this.combinedStyleAttributes.BulletImageSource;
                // The image name is rewritten from the topic0_ prefix to this topic's Sorter. The
                // file is copied within the resources directory only when the source exists and
                // the target does not yet exist.
                string destFileName = sourceFileName.Replace("topic0_", string.Format("topic{0}_", docXTopic.Sorter.ToString()));
                this.attributes.BulletImageSource = destFileName;

                bulletTextWidth = 4.0;

                string resourcesDir = Path.Combine(docXTopic.DocumentSettings.OutputDirectoryPath, docXTopic.DocumentSettings.ResourcesSubDirectory);
                string sourcePath = Path.Combine(resourcesDir, sourceFileName);
                string destPath = Path.Combine(resourcesDir, destFileName);

                if (File.Exists(sourcePath) && !File.Exists(destPath))
                {
                    File.Copy(sourcePath, destPath, true);
                }
            }
            else
            {
                // This document-wide table keys counters as "absNumId.level" and stores the last
                // number used at each level.
                Hashtable counters = docXTopic.Document.ListIndices;

                string text = this.combinedStyleAttributes.BulletTextTemplate;
                string key = absNumId + "." + ilvl;
                int counter = 1;
                // An existing key yields the next number. A new key starts from BulletStart, or
                // from 0 when no start is given. If parsing fails, nothing is added and counter
                // stays 1, though it is still stored below.
                if (counters.ContainsKey(key))
                {
                    counter = (int)counters[key] + 1;
                }
                else
                {
                    try
                    {
                        counter = string.IsNullOrEmpty(this.combinedStyleAttributes.BulletStart) ? 0 : int.Parse(this.combinedStyleAttributes.BulletStart);
                        if (!string.IsNullOrEmpty(this.combinedStyleAttributes.BulletStart))
                        {
                            counter = int.Parse(this.combinedStyleAttributes.BulletStart); // start at counter above, if specified
                        }

                        counters.Add(key, counter);
                   }
                    catch
                    { }

                }

                // The first item of a numId seen in the document restarts the level at
                // BulletStart, so a new numId that reuses an abstract numbering begins afresh. If
                // BulletStart does not parse, the counter computed above is kept.
                if (!docXTopic.Document.ListStartedNumIds.Contains(numId))
                {
                    try
                    {
                        counter = int.Parse(this.combinedStyleAttributes.BulletStart); // start at counter above, if specified
                    }
                    catch
                    { }
                    docXTopic.Document.ListStartedNumIds.Add(numId);
                }
                // Stores the value even when an earlier parse failed, so the next item at this
                // level counts on from it.
                counters[key] = counter;

                // Levels 0 through ilvl are filled in: a missing outer level is seeded with its
                // list style's BulletStart, or with 1. Each %n placeholder (n = level + 1) is
                // replaced by that level's formatted counter. Example: template "%1.%2." at ilvl 1
                // with counters 3 and 2 gives "3.2.".
                for (int i = 0, j = int.Parse(ilvl); i <= j; i++)
                {
                    key = absNumId + "." + i.ToString();
                    if (!counters.ContainsKey(key))
                    {
                        try
                        {
                            HnListStyleElement listStyle = this.docXTopic.TopicElement.Styles.ListStyles[GetStyleId(numId, i.ToString())];
                            if (listStyle != null)
                            {
                                int begin = string.IsNullOrEmpty(listStyle.Attributes.BulletStart) ? 1 : int.Parse(listStyle.Attributes.BulletStart);
                                counters.Add(key, begin);
                            }
                            else
                            {
                                counters.Add(key, 1);
                            }


                        }
                        catch
                        {
                            counters.Add(key, 1);
                        }
                    }
                    counter = (int)counters[key];
                    text = text.Replace(string.Format("%{0}", i + 1), formatBulletNumber(counter));
                }

                // Counters for deeper levels, up to level 10, are dropped, so a deeper level
                // restarts at its start value after an outer item appears.
                for (int i = int.Parse(ilvl) + 1, max = 10; i <= max; i++)
                {
                    key = absNumId + "." + i.ToString();
                    if (counters.ContainsKey(key))
                    {
                        counters.Remove(key);
                    }
                    else
                    {
                        max = 10;
                    }

                }

                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("List[{0}.{1}] bullet: before='{2}'; after='{3}'", absNumId, ilvl, this.combinedStyleAttributes.BulletTextTemplate, text);
                }

                bullet.Attributes.Text = text;

                // The bullet is measured with a font built from the bullet character style. The
                // size falls back to the settings font size, and to 12 when no length is found.
                // Any non-empty bold, italic, strike or underline value switches that style on.
                string fontSize = this.combinedStyleAttributes.BulletCharacterStyle.FontSize;
                if (fontSize == "")
                {
                    fontSize = docXSettings.FontSize;
                }
                length = new HnLength(fontSize, "pt");
                string fontName = this.combinedStyleAttributes.BulletCharacterStyle.FontName;
                float emSize = length.IsEmpty ? 12 : (float)length.Number;

                FontStyle fontStyle = FontStyle.Regular;

                if (this.combinedStyleAttributes.BulletCharacterStyle.Bold != "")
                    fontStyle |= FontStyle.Bold;
                if (this.combinedStyleAttributes.BulletCharacterStyle.Italic != "")
                    fontStyle |= FontStyle.Italic;
                if (this.combinedStyleAttributes.BulletCharacterStyle.Strike != "")
                    fontStyle |= FontStyle.Strikeout;
                if (this.combinedStyleAttributes.BulletCharacterStyle.Underline != "")
                    fontStyle |= FontStyle.Underline;

                using (Font font = new Font(fontName, emSize, fontStyle))
                    bulletTextWidth = DocXTools.GetTextLength(bullet.Attributes.Text, font);
                // A NaN width is treated as zero, so the geometry below stays numeric.
                if (Double.IsNaN(bulletTextWidth))
                {
                    bulletTextWidth = 0;
                }
            }

            // Lengths are in points, and a missing length counts as 0. The text's first line
            // starts at margin + padding (paragraphFirstLineStart). The bullet text ends at margin
            // + indent + bullet width (textStart).
            length = new HnLength(this.combinedStyleAttributes.ParagraphStyle.MarginLeft, "pt");
            double paragraphMarginLeft = length.IsEmpty ? 0 : length.Number;
            length = new HnLength(this.combinedStyleAttributes.ParagraphStyle.Indent, "pt");
            double paragraphIndent = length.IsEmpty ? 0 : length.Number;

            length = new HnLength(this.combinedStyleAttributes.ParagraphStyle.PaddingLeft, "pt");
            double paragraphPaddingLeft = length.IsEmpty ? 0 : length.Number;

            double paragraphFirstLineStart = paragraphMarginLeft + paragraphPaddingLeft;
            double textStart = paragraphMarginLeft + paragraphIndent + bulletTextWidth;

            double tabStop = Double.NaN;
            // When the bullet's SpaceAfter is set, the tab stop nearest to textStart plus that
            // space wins over the first reachable stop.
            length = new HnLength(bullet.Attributes.SpaceAfter, "pt");
            double rowSpaceLength = length.IsEmpty ? Double.NaN : length.Number;

            double testLength;
            double minimumLength = Double.MaxValue;
            double minimumTabStop = Double.NaN;
            // The first explicit tab stop at or beyond textStart is taken. If none qualifies,
            // tabStop is left as NaN.
            if (this.combinedStyleAttributes.ParagraphStyle.Tabs != "")
            {
                double[] tabStops = new HnTabList(this.combinedStyleAttributes.ParagraphStyle.Tabs, "pt", 2).Tabs;

                for (int i = 0, j = tabStops.Length; i < j; i++)
                {
                    tabStop = tabStops[i];

                    if (!Double.IsNaN(rowSpaceLength))
                    {
                        testLength = Math.Abs(tabStop - textStart - rowSpaceLength);
                        if (testLength < minimumLength)
                        {
                            minimumLength = testLength;
                            minimumTabStop = tabStop;
                        }
                    }

                    if (textStart <= tabStop)
                    {
                        // Setting i to j and breaking both end the loop, and they skip the NaN
                        // reset below, so the found stop is kept.
                        i = j;
                        break;
                    }
                    tabStop = Double.NaN;
                }
            }

            // With no explicit stop, the default tab interval is stepped forward until it reaches
            // textStart; for example, an interval of 36 and a textStart of 50 give 72. A positive
            // padding whose first-line start lies between textStart and that stop takes its place,
            // acting like a hanging indent.
            if (Double.IsNaN(tabStop))
            {
                try
                {
                    double defaultTabStop = docXSettings.TabStop;
                    tabStop = defaultTabStop;
                    if (defaultTabStop > 0)
                    {
                        while (tabStop < textStart)
                            tabStop += defaultTabStop;
                    }

                    // tabAfterMarginLeftWithPadding
                    if (0 < paragraphPaddingLeft && textStart < paragraphFirstLineStart && paragraphFirstLineStart < tabStop)
                    {
                        tabStop = paragraphFirstLineStart;

                        if (!Double.IsNaN(rowSpaceLength))
                        {
                            testLength = Math.Abs(tabStop - textStart - rowSpaceLength);
                            if (testLength < minimumLength)
                            {
                                minimumLength = testLength;
                                minimumTabStop = tabStop;
                            }
                        }
                    }

                }
                catch
                { }
            }

            // If there is still no stop, for example because reading the settings tab stop threw,
            // the text starts one point after the bullet text.
            if (Double.IsNaN(tabStop))
            {
                tabStop = textStart + 1;
            }

            // A stop chosen by the SpaceAfter distance overrides every rule above.
            if (minimumLength < Double.MaxValue)
            {
                tabStop = minimumTabStop;
            }

            // The types are tested in order. type1 applies when the tab stop is at or before the
            // first-line start. type2 applies when the bullet text ends before that start and the
            // tab lies beyond it. type3 applies when the bullet text reaches the first-line start.
            // "obsolete" results only when a comparison involves NaN.
            bool type1 = tabStop <= paragraphFirstLineStart;
            bool type2 = paragraphFirstLineStart < tabStop && paragraphMarginLeft + paragraphIndent + bulletTextWidth < paragraphFirstLineStart;
            bool type3 = paragraphFirstLineStart <= paragraphMarginLeft + paragraphIndent + bulletTextWidth;

            this.Attributes.ListLayout = type1 ? "type1" : type2 ? "type2" : type3 ? "type3" : "obsolete";

            // Example: margin 36, indent -18, padding 0, bullet width 6 and a default tab of 36
            // give a first-line start of 36, a textStart of 24 and a tabStop of 36, which is
            // type1. The results are item left 36, item indent -18, bullet left 18, bullet width
            // 18, text left 36, text indent 0 and text padding -18.
            double liLeft = paragraphMarginLeft;
            double buLeft = paragraphMarginLeft + paragraphIndent;
            double taLeft = type1 ? tabStop : paragraphFirstLineStart;
            double liIndent = buLeft - liLeft;
            double liPaddingLeft = paragraphPaddingLeft;
            double buWidth = tabStop - buLeft;
            double taIndent = type1 ? 0 : buLeft + buWidth - taLeft;
            double taPaddingLeft = type1 ? paragraphPaddingLeft - buWidth : 0;

            attributes.ItemLeft = new HnLength(liLeft, "pt").ToString();
            attributes.ItemIndent = new HnLength(liIndent, "pt").ToString();
            attributes.ItemPaddingLeft = new HnLength(liPaddingLeft, "pt").ToString();
            attributes.BulletLeft = new HnLength(buLeft, "pt").ToString();
            attributes.BulletWidth = new HnLength(buWidth, "pt").ToString();
            attributes.TextLeft = new HnLength(taLeft, "pt").ToString();
            attributes.TextIndent = new HnLength(taIndent, "pt").ToString();
            attributes.TextPaddingLeft = new HnLength(taPaddingLeft, "pt").ToString();

            // Run after the geometry is written, so the hash reflects the final values.
            updateListHash();

            this.docXSettings.CurrentParagraphStyleId = styleId; // In section properties, the paragraph style id of all List Paragraphs is necessary

            // The paragraph runs go into the single list item only after the shared settings for
            // this paragraph are in place.
            DocXParagraphBase paragraphParser = new DocXParagraphBase(docXTopic);
            paragraphParser.LoadContents(pNode, listItem.Contents);
            listItems.Add(listItem);
        }

        /// <summary>
        /// Concatenates the class, bullet left, bullet width and text left strings, then hashes the
        /// result. Items with identical values get equal hashes, though different values can still
        /// collide.
        /// </summary>
        private void updateListHash()
        {
            StringBuilder classAndBulletLeftWidth = new StringBuilder();
            classAndBulletLeftWidth.Append(Attributes.Class);
            classAndBulletLeftWidth.Append(Attributes.BulletLeft);
            classAndBulletLeftWidth.Append(Attributes.BulletWidth);
            classAndBulletLeftWidth.Append(Attributes.TextLeft);

            listHash = classAndBulletLeftWidth.ToString().GetHashCode();
        }

        /// <summary>
        /// Formats one level counter according to the combined BulletType. Unknown types fall back
        /// to decimal.
        /// </summary>
        private string formatBulletNumber(int number)
        {
            string result;
            StringBuilder sb;

            switch (combinedStyleAttributes.BulletType)
            {
                case "decimal":
                    result = number.ToString();
                    break;
                case "upperRoman":
                case "lowerRoman":

                    sb = new StringBuilder();

                    // Roman numerals are used only for 1 to 3999, and other values stay decimal.
                    // Example: 1994 becomes M, then CM (leaving 94), XC (leaving 4) and IV, giving
                    // MCMXCIV.
                    if ((number > 3999) || (number < 1))
                    {
                        result = number.ToString();
                    }
                    else
                    {
                        while (number >= 1000)
                        {
                            sb.Append("M");
                            number -= 1000;
                        }
                        if (number > 899)
                        {
                            sb.Append("CM");
                            number -= 900;
                        }
                        if (number > 499)
                        {
                            sb.Append("D");
                            number -= 500;
                        }
                        if (number > 399)
                        {
                            sb.Append("CD");
                            number -= 400;
                        }
                        while (number > 99)
                        {
                            sb.Append("C");
                            number -= 100;
                        }
                        if (number > 89)
                        {
                            sb.Append("XC");
                            number -= 90;
                        }
                        if (number > 49)
                        {
                            sb.Append("L");
                            number -= 50;
                        }
                        if (number > 39)
                        {
                            sb.Append("XL");
                            number -= 40;
                        }
                        while (number > 9)
                        {
                            sb.Append("X");
                            number -= 10;
                        }
                        if (number > 8)
                        {
                            sb.Append("IX");
                            number -= 9;
                        }
                        if (number > 4)
                        {
                            sb.Append("V");
                            number -= 5;
                        }
                        if (number > 3)
                        {
                            sb.Append("IV");
                            number -= 4;
                        }
                        while (number > 0)
                        {
                            sb.Append("I");
                            number--;
                        }

                        result = combinedStyleAttributes.BulletType == "upperRoman" ? sb.ToString() : sb.ToString().ToLower();
                    }

                    break;
                case "upperLetter":
                case "lowerLetter":

                    // Letters: number - 1 is split into a remainder mod 26 and a quotient, and the
                    // letter for the remainder is repeated quotient + 1 times. So 1 gives A, 27
                    // gives AA and 28 gives BB.
                    sb = new StringBuilder();
                    number--;
                    int remainder = number % 26;
                    number /= 26;

                    for (int i = 0; i <= number; i++)
                    {
                        sb.Append(Convert.ToChar(65 + remainder).ToString());
                    }

                    result = combinedStyleAttributes.BulletType == "upperLetter" ? sb.ToString() : sb.ToString().ToLower();

                    break;

                case "hex":
                    // Hex uses uppercase digits, so 26 gives 1A.
                    result = number.ToString("X");
                    break;

                default:
                    result = number.ToString(); // unsupported                
                    break;
            }

            return result;
        }

        /// <summary>
        /// One logger is shared by all instances of this class.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
