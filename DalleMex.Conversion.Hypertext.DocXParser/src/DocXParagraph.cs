/*
 * Builds a paragraph element from a w:p node. It resolves the paragraph style, layers direct
 * formatting onto it, keeps only the overrides on the element, publishes the full effective
 * attributes as the shared current paragraph attributes, and loads the inline contents. When the
 * contents hold tabs, it walks the loaded nodes, measures text with System.Drawing fonts to track
 * the horizontal position in points, and gives each tab symbol a tabWidth that reaches the next
 * stop. That stop comes from the paragraph's tab list or, failing that, from the default stop
 * interval. The constructor runs Load at once and, at debug level, logs a short preview.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using DalleMex.Common;
using System.Reflection;
using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;
using log4net.Layout;
using DalleMex.Conversion.Hypertext.Parser;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;
using DalleMex.Conversion.Hypertext.Parser.AttributeTypes;
using System.Globalization;
using System.Drawing;

namespace DalleMex.Conversion.Hypertext.DocXParser
{
    ///-------------------------------------------------------------------
    ///
    /// <Summary>
    ///     DocX 段落類別。
    /// </Summary>
    ///
    ///-------------------------------------------------------------------
    public class DocXParagraph : HnParagraphElement
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private DocXTopic docXTopic;
        private DocXSettings docXSettings;
        private XmlDocument doc;
        private XmlNamespaceManager nsmgr;

        public DocXParagraph(XmlNode pNode, DocXTopic docXTopic)
        {
            this.docXTopic = docXTopic;
            docXSettings = this.docXTopic.Document.docXSettings;
            doc = this.docXTopic.AppXmlDocument;
            nsmgr = this.docXTopic.xmlNamespaceManager;
            Load(pNode);

            // The preview drops everything up to and including the first '>' (the element's start
            // tag), and text longer than 64 characters is cut to 60 followed by an ellipsis.
            if (log.IsDebugEnabled)
            {
                string xmlText = ToHnXml();
                xmlText = xmlText.Substring(xmlText.IndexOf('>') + 1);
                if (xmlText.Length > 64)
                {
                    xmlText = xmlText.Substring(0, 60) + " ...";
                }
                log.DebugFormat("para [{0}][{1}]", Attributes.Class, xmlText);
            }
        }

        #region Load

        internal void Load(XmlNode pNode)
        {
            try
            {
                HnInlineContents pContents;
                string paraStyleId;

                // The style id comes from w:pPr/w:pStyle; when it is absent or names a style the
                // topic doesn't define, the settings' default paragraph style is used, so the
                // lookup below relies on that default being defined.
                paraStyleId = DocXTools.AttributeValue(pNode.SelectSingleNode("w:pPr/w:pStyle/@w:val", nsmgr), docXSettings.ParagraphStyleId);
                if (null == docXTopic.TopicElement.Styles.ParagraphStyles[paraStyleId])
                {
                    paraStyleId = docXSettings.ParagraphStyleId;
                }
                var paraStyleAttributes = docXTopic.TopicElement.Styles.ParagraphStyles[paraStyleId].Attributes;
                paraStyleAttributes.CopyTo(attributes, false, false);

                // Direct formatting from w:pPr, together with the sibling w:sectPr, is layered
                // onto the style's attributes.
                DocXStyles.FillParagraphStyle(attributes, pNode.SelectSingleNode("w:pPr", nsmgr), pNode.SelectSingleNode("../w:sectPr", nsmgr), nsmgr);
                // These copies must come before Subtract strips the style's values, because tab
                // measurement below reads the full effective set from combinedStyleAttributes.
                attributes.CopyTo(combinedStyleAttributes);

                // This collection is shared across the document's parsers; the annotation parser
                // saves and restores it around comment bodies.
                attributes.CopyTo(docXSettings.CurrentParagraphAttributes);

                pContents = contents;

                // After subtraction the element keeps only values that differ from its style, and
                // the style itself is named through Class.
                attributes.Subtract(paraStyleAttributes);

                attributes.Class = paraStyleId;
                docXSettings.CurrentParagraphStyleId = paraStyleId;

                DocXParagraphBase hnParaBase = new DocXParagraphBase(docXTopic);
                hnParaBase.LoadContents(pNode, pContents);

                //處理Tab
                if (hnParaBase.ContainsTabs)
                {
                    // MarginLeft is a point value such as "18pt"; the suffix is stripped and the
                    // number is parsed invariantly, with empty meaning 0. Measurement starts from
                    // this margin.
                    string leftStr = combinedStyleAttributes.MarginLeft;
                    double left = string.IsNullOrEmpty(leftStr) ? 0 : double.Parse(leftStr.Replace("pt", ""), NumberFormatInfo.InvariantInfo);
                    var tabs = getTabList();
                    checkTabWidth(pContents.AllNodes, combinedStyleAttributes.CharacterStyle, left, tabs);
                }
            }
            catch (Exception ex)
            {
                // Parser exceptions pass through; anything else is wrapped, so callers see a
                // single exception type.
                if (ex is HnXmlParserException)
                {
                    throw ex;
                }
                throw new HnXmlParserException("Can not process content.", ex);
            }
        }

        /// <summary>
        /// 對段落中的tab計算tabwidth
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="cac"></param>
        /// <param name="left"></param>
        /// <param name="tabs"></param>
        private double checkTabWidth(HnNode[] nodes, HnCharacterAttributeCollection cac, double left, List<double> tabs)
        {
            // Plain text from other node kinds is buffered and measured in one call just before a
            // character element, a tab, or the end, using the font of this level. Character
            // elements recurse with their own combined style and continue from the position they
            // return. Any exception stops the walk, and the position reached so far is returned.
            try
            {
                HnCharacterElement sChr;
                HnImageElement sImg;
                HnSymbolElement sTab;
                string text;
                StringBuilder sbText = new StringBuilder();

                foreach (HnNode node in nodes)
                {
                    switch (node.TagName)
                    {
                        case HnCharacterElement.ElementName:
                            sChr = (HnCharacterElement)node;
                            left += getTextWidth(sbText.ToString(), cac);
                            sbText = new StringBuilder();

                            left = checkTabWidth(
                                sChr.Children,
                                sChr.CombinedStyleAttributes,
                                left, tabs);
                            break;

                        case HnImageElement.ElementName:
                            sImg = (HnImageElement)node;
                            // Image width is treated as pixels at 96 per inch and converted to
                            // points, so a 96-wide image adds 72pt.
                            left += double.Parse(sImg.Attributes.Width) * 72 / 96;
                            break;

                        case HnSymbolElement.ElementName:
                            sTab = (HnSymbolElement)node;
                            text = sTab.Attributes.Special;
                            if (text == HnSymbolTypeAttribute.GetName(HnSymbolTypes.Tab))
                            {
                                left += getTextWidth(sbText.ToString(), cac);
                                sbText = new StringBuilder();

                                // The stop is the first entry in list order that lies beyond the
                                // current position.
                                double tabStop = double.NaN;
                                double tab = 0.0;
                                for (int j = 0, k = tabs.Count; j < k; j++)
                                {
                                    tab = tabs[j];
                                    if (left < tab)
                                    {
                                        tabStop = tab;
                                        break;
                                    }
                                }
                                // Without a listed stop, default stops at multiples of TabStop are
                                // tried. With left 100 and TabStop 36, the loop tries 36, 72 and
                                // 108, picks 108, and the tab width becomes 8pt. A negative left
                                // never enters the loop, so no stop is found.
                                if (double.IsNaN(tabStop) && docXSettings.TabStop > 0)
                                {
                                    tab = 0.0;
                                    while(tab <= left) {
                                        tab += docXSettings.TabStop;
                                        if (left < tab)
                                        {
                                            tabStop = tab;
                                            break;
                                        }
                                    }
                                }

                                // When no stop is found, the tab gets no tabWidth and the position
                                // does not advance.
                                if (!double.IsNaN(tabStop))
                                {
                                    double tabWidth = tabStop - left;
                                    sTab.Attributes["tabWidth"] = new HnAttribute("tabWidth", string.Format("{0}pt", tabWidth.ToString(NumberFormatInfo.InvariantInfo)));
                                    left = tabStop;
                                }

                            }
                            break;

                        default:
                            sbText.Append(node.InnerText);
                            break;

                    }
                }

                left += getTextWidth(sbText.ToString(), cac);

            }
            catch (Exception)
            {
            }

            return left;
        }

        /// <summary>
        /// 產生tab位置陣列
        /// </summary>
        /// <returns></returns>
        private List<double> getTabList()
        {
            // Stops are in points from the paragraph's Tabs, with the hanging position (left
            // margin plus wIndHanging) added as an extra stop. Example: tabs 36 and 72 with a
            // hanging position of 50 give 36, 50, 72; a hanging position of 90 is appended after
            // 72. Without Tabs, only a positive hanging position is listed, and a parse failure
            // returns whatever was collected.
            var list = new List<double>();
            try
            {
                string leftStr = combinedStyleAttributes.MarginLeft;
                double left = string.IsNullOrEmpty(leftStr) ? 0 : double.Parse(leftStr.Replace("pt", ""), NumberFormatInfo.InvariantInfo);
                double hangingLeft = 0;
                if (combinedStyleAttributes["wIndHanging"] != null)
                {
                    hangingLeft = left + double.Parse(combinedStyleAttributes["wIndHanging"].Value.Replace("pt", ""), NumberFormatInfo.InvariantInfo);
                }
                double tab = 0;
                if (combinedStyleAttributes.Tabs != "")
                {
                    double[] tabList = new HnTabList(combinedStyleAttributes.Tabs, "pt", 2).Tabs;
                    double last = 0;
                    for (int i = 0, n = tabList.Length; i < n; i++)
                    {
                        tab = tabList[i];
                        if (last < hangingLeft && hangingLeft < tab)
                        {
                            list.Add(hangingLeft);
                        }
                        list.Add(tab);
                        last = tab;
                    }
                    if (last <= hangingLeft)
                    {
                        list.Add(hangingLeft);
                    }
                }
                else if (hangingLeft > 0)
                {
                    list.Add(hangingLeft);
                }
            }
            catch (Exception)
            {
            }

            return list;
        }

        /// <summary>
        /// 取得文字長度。
        /// </summary>
        /// <returns></returns>
        private double getTextWidth(string text, HnCharacterAttributeCollection cac)
        {
            // Empty text measures 0 without creating a font. Font size falls back from the
            // character attributes to the document default, then to 12pt when that is empty too.
            double width = 0f;
            if (text.Length > 0)
            {
                HnLength hnFs;
                hnFs = new HnLength(String.IsNullOrEmpty(cac.FontSize) ? docXSettings.FontSize : cac.FontSize, "pt");
                float fs = hnFs.IsEmpty ? 12f : (float)hnFs.Number;
                string fn;
                fn = cac.FontName;
                if (String.IsNullOrEmpty(fn))
                {
                    // With no font name, a paragraph whose outline level is present and not "9"
                    // uses the major font; every other paragraph uses the minor font.
                    HnAttribute olvl = combinedStyleAttributes["wOutlineLvl"];
                    fn = ((olvl != null) && (olvl.Value != "9")) ? docXSettings.MajorFontName : docXSettings.MinorFontName;
                }
                System.Drawing.FontStyle fontStyle = System.Drawing.FontStyle.Regular;
                // Any non-empty attribute value turns on the matching style flag.
                if (cac.Bold != "")
                { fontStyle |= System.Drawing.FontStyle.Bold; }
                if (cac.Italic != "")
                { fontStyle |= System.Drawing.FontStyle.Italic; }
                if (cac.Strike != "")
                { fontStyle |= System.Drawing.FontStyle.Strikeout; }
                if (cac.Underline != "")
                { fontStyle |= System.Drawing.FontStyle.Underline; }
                // The font is disposed after measuring; the measurement itself is done by
                // DocXTools.GetTextLength.
                using (Font font = new Font(fn, fs, fontStyle))
                    width = DocXTools.GetTextLength(text, font);
            }
            return width;
        }

        #endregion
    }
}
