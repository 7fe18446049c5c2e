/*
 * Builds the style tables of a converted Word document from the parts of a .docx package stored
 * under a folder. The settings, theme, numbering and styles parts are found through the main
 * document's relationships and read into XML documents. Only styles that the body actually
 * references, plus each type's default style, become character, paragraph, list and table style
 * elements. Each add method resolves a style's basedOn chain recursively, base first. The static
 * Fill methods layer attributes by passing each current value back in as the default argument, so
 * later calls override earlier ones. Load must run first, because every add and parse method
 * queries the doc, nsmgr, numDoc and numNsmgr fields it sets.
 */
using System;
using System.Xml;
using log4net;
using System.Reflection;
using System.Collections.Specialized;
using System.IO;

using DalleMex.Conversion.Hypertext.Parser;
using DalleMex.Conversion.Hypertext.Parser.AttributeTypes;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.DocXParser
{
    /// <summary>
    /// Style collection of a DocX topic, filled once by the constructor. The parsed elements go
    /// into the characterStyles, paragraphStyles, listStyles and tableStyles collections inherited
    /// from HnStylesElement.
    /// </summary>
    public class DocXStyles : HnStylesElement
    {
        /// <summary>
        /// Class-wide logger; in the code here only FillListLevelStyle writes to it, and only at
        /// debug level.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds the last part loaded by Load: settings, then theme, then styles. After Load, the
        /// add and parse methods run their /w:styles queries against it, so the styles part has to
        /// stay the last one loaded.
        /// </summary>
        private XmlDocument doc;
        /// <summary>
        /// Namespace manager matching doc, rebuilt for each part: it maps w for settings and
        /// styles, and a for the theme.
        /// </summary>
        private XmlNamespaceManager nsmgr;
        /// <summary>
        /// Document settings of the topic, kept for FillListLevelStyle, which needs them when it
        /// creates picture-bullet images.
        /// </summary>
        private HnDocumentSettings documentSettings;

        /// <summary>
        /// Path of the numbering part. It is static, so every instance and the static
        /// FillListLevelStyle share the value set by the latest Load; the picture-bullet branch
        /// uses it to locate the numbering part's relationships and folder.
        /// </summary>
        private static string numDocPath = null;

        /// <summary>
        /// Numbering part and its namespace manager. The manager is built from the root element's
        /// own prefix declarations and stays null when the package has no numbering relationship.
        /// </summary>
        private XmlDocument numDoc;
        private XmlNamespaceManager numNsmgr;

        private StringCollection removableCharStyleAttributes = new StringCollection();
        private StringCollection removableParaStyleAttributes = new StringCollection();
        private string[] removableListStyleAttributes = new string[] { "" };

        internal static string[] CnfStyleIds =
            new string[] {
                "firstRow",
                "lastRow",
                "firstCol",
                "lastCol",
                "band1Vert",
                "band2Vert",
                "band1Horz",
                "band2Horz",
                "neCell",
                "nwCell",
                "seCell",
                "swCell"
            };


        /// <summary>
        /// Parses everything during construction, so a new DocXStyles is complete once the
        /// constructor returns.
        /// </summary>
        public DocXStyles(DocXTopic docXTopic) {

            Load(docXTopic);
        }

        /// <summary>
        /// Reads the package parts in a fixed order and then collects the used styles. It also
        /// writes defaults into the DocXSettings of the topic's document and refills the document's
        /// numId-to-abstractNumId table. The local processed collections make sure each style id is
        /// added at most once per call.
        /// </summary>
        internal void Load(DocXTopic docXTopic) {

            documentSettings = docXTopic.DocumentSettings;

            StringCollection processedCharStyles = new StringCollection();
            StringCollection processedParaStyles = new StringCollection();
            StringCollection processedListStyles = new StringCollection();
            StringCollection processedTableStyles = new StringCollection();
            StringCollection listLinkedParaStyles = new StringCollection();

            string str;
            XmlNode node, parentNode;
            XmlNodeList nodes;

            string filePath;

            DocXDocument docXDoc = docXTopic.Document;
            DocXSettings docXSettings = docXDoc.docXSettings;

            // settings
            doc = new XmlDocument();
            // The '_' prefix is resolved through documentRelsNsmgr. The selected @Target is
            // relative to the document folder and uses '/' separators, hence the Replace before
            // combineInFolder, which throws when the target leaves that folder.
            parentNode = docXDoc.documentRels.SelectSingleNode("//_:Relationship[@Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/settings']/@Target", docXDoc.documentRelsNsmgr);
            if (parentNode != null) {
                filePath = combineInFolder(docXDoc.documentFolderPath, parentNode.Value.Replace('/', Path.DirectorySeparatorChar));
                // The settings part is read only for the default tab stop.
                doc.Load(filePath);
                nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace(
                    "w",
                    "http://schemas.openxmlformats.org/wordprocessingml/2006/main");

                // defaultTabStop is stored in twentieths of a point, so with 20 as the divisor a
                // w:val of 720 yields 36, which is also the value passed for an absent element.
                docXSettings.TabStop = DocXTools.AttributeDouble(doc.SelectSingleNode(@"/w:settings/w:defaultTabStop/@w:val", nsmgr), 20, 36);
            }

            // theme
            parentNode = docXDoc.documentRels.SelectSingleNode("//_:Relationship[@Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/theme']/@Target", docXDoc.documentRelsNsmgr);
            if (parentNode != null) {
                filePath = combineInFolder(docXDoc.documentFolderPath, parentNode.Value.Replace('/', Path.DirectorySeparatorChar));
                doc.Load(filePath);
                nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace(
                    "a",
                    "http://schemas.openxmlformats.org/drawingml/2006/main");

                // Theme Latin typefaces, empty strings when absent. They become the fallback
                // fonts: the major font for paragraphs that have an outline level, the minor font
                // for the rest.
                docXSettings.MajorFontName = DocXTools.AttributeValue(doc.SelectSingleNode(@"/a:theme/a:themeElements/a:fontScheme[1]/a:majorFont/a:latin/@typeface", nsmgr), "");
                docXSettings.MinorFontName = DocXTools.AttributeValue(doc.SelectSingleNode(@"/a:theme/a:themeElements/a:fontScheme[1]/a:minorFont/a:latin/@typeface", nsmgr), "");
            }

            // numbering
            numDoc = new XmlDocument();
            // Reset so that a reload without a numbering part does not keep the previous manager.
            numNsmgr = null;
            parentNode = docXDoc.documentRels.SelectSingleNode("//_:Relationship[@Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/numbering']/@Target", docXDoc.documentRelsNsmgr);
            if (parentNode != null) {
                // Stored in the static field because the static FillListLevelStyle resolves
                // picture-bullet images relative to this path.
                numDocPath = combineInFolder(docXDoc.documentFolderPath, parentNode.Value.Replace('/', Path.DirectorySeparatorChar));
                numDoc.Load(numDocPath);
                numNsmgr = new XmlNamespaceManager(numDoc.NameTable);
                // Copies only the prefixed xmlns declarations of the root, since a default
                // namespace declaration has an empty Prefix; the first declaration of a prefix
                // wins. This lets later XPath use w:, v: and r: against the numbering part without
                // a fixed list.
                XmlAttributeCollection attrCol = numDoc.DocumentElement.Attributes;
                foreach (XmlAttribute attr in attrCol) {
                    if (attr.Prefix == "xmlns" && !numNsmgr.HasNamespace(attr.LocalName)) {
                        numNsmgr.AddNamespace(attr.LocalName, attr.Value);
                    }
                }
                // abstract num ids from numbering
                {
                    // Shared table in the document, cleared so that a repeated Load starts fresh.
                    // Every w:num must carry w:numId and a w:abstractNumId child. For a repeated
                    // numId only the first mapping is kept.
                    StringDictionary abstractNumIds = docXTopic.Document.ListAbstractNumIds;
                    abstractNumIds.Clear();
                    nodes = numDoc.SelectNodes(@"/w:numbering/w:num", numNsmgr);
                    for (int i = 0, ni = nodes.Count; i < ni; i++) {
                        node = nodes[i];
                        str = node.Attributes["w:numId"].Value;
                        string abstractNumId = node.SelectSingleNode(@"w:abstractNumId/@w:val", numNsmgr).Value;
                        if (!abstractNumIds.ContainsKey(str)) {
                            abstractNumIds.Add(str, abstractNumId);
                        }
                    }
                }
            }//if (parentNode != null) // numbering

            // styles.xml
            XmlDocument xmlDoc = docXDoc.document;
            // The main document part; its body decides which styles get converted.
            XmlNamespaceManager xmlNsmgr = docXDoc.documentNsmgr;
            parentNode = docXDoc.documentRels.SelectSingleNode("//_:Relationship[@Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles']/@Target", docXDoc.documentRelsNsmgr);
            if (parentNode != null) {
                filePath = combineInFolder(docXDoc.documentFolderPath, parentNode.Value.Replace('/', Path.DirectorySeparatorChar));
                // Reusing doc replaces the settings or theme part. From here on, doc and nsmgr
                // refer to the styles part, which addCharacterStyle and the other add methods
                // query.
                doc.Load(filePath);
                nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace(
                    "w",
                    "http://schemas.openxmlformats.org/wordprocessingml/2006/main");

                // w:sz is in half-points, so a factor of 2 turns a w:val of 24 into 12pt; "10pt"
                // is passed for when rPrDefault has no size.
                docXSettings.FontSize = DocXTools.GetPointLength(doc.SelectSingleNode(@"/w:styles/w:docDefaults/w:rPrDefault/w:rPr/w:sz/@w:val", nsmgr), 2, 1, "10pt");
                // The default style id of each type is the style flagged w:default='1'. An empty
                // string means there is none; the later add calls then find no node and add
                // nothing.
                docXSettings.CharacterStyleId = DocXTools.AttributeValue(doc.SelectSingleNode(@"/w:styles/w:style[@w:type='character'][@w:default='1']/@w:styleId", nsmgr), "");
                docXSettings.ParagraphStyleId = DocXTools.AttributeValue(doc.SelectSingleNode(@"/w:styles/w:style[@w:type='paragraph'][@w:default='1']/@w:styleId", nsmgr), "");
                docXSettings.ListStyleId = DocXTools.AttributeValue(doc.SelectSingleNode(@"/w:styles/w:style[@w:type='list'][@w:default='1']/@w:styleId", nsmgr), "");
                docXSettings.TableStyleId = DocXTools.AttributeValue(doc.SelectSingleNode(@"/w:styles/w:style[@w:type='table'][@w:default='1']/@w:styleId", nsmgr), "");

                // document character styles
                nodes = xmlDoc.SelectNodes(@"/w:document/w:body//w:p//w:rPr/w:rStyle/@w:val", xmlNsmgr);
                // Character styles referenced by runs anywhere inside body paragraphs, nested
                // tables included. The processed list limits each id to a single addCharacterStyle
                // call.
                for (int i = 0, ni = nodes.Count; i < ni; i++) {
                    str = nodes[i].Value;
                    if (!processedCharStyles.Contains(str)) {
                        addCharacterStyle(str);
                        processedCharStyles.Add(str);
                    }
                }
                // The default character style is added even if no run names it.
                if (!processedCharStyles.Contains(docXSettings.CharacterStyleId)) {
                    addCharacterStyle(docXSettings.CharacterStyleId);
                    processedCharStyles.Add(docXSettings.CharacterStyleId);
                }

                // document paragraph styles
                nodes = xmlDoc.SelectNodes(@"/w:document/w:body//w:p/w:pPr/w:pStyle/@w:val", xmlNsmgr);
                for (int i = 0, ni = nodes.Count; i < ni; i++) {
                    str = nodes[i].Value;
                    if (!processedParaStyles.Contains(str)) {
                        addParagraphStyle(str, docXSettings);
                        processedParaStyles.Add(str);
                        // linked list styles
                        if (paragraphStyles[str] != null) {
                            // Reached only when addParagraphStyle actually added the style; the
                            // null check guards the case where no paragraph style had this id.
                            string linkedListId = paragraphStyles[str].LinkedListStyleListId;
                            // A non-empty list id means the style or one of its bases has w:numPr.
                            // Such styles get a second pass below, for paragraphs that carry no
                            // numPr of their own.
                            if (linkedListId != "" && !listLinkedParaStyles.Contains(str)) {
                                listLinkedParaStyles.Add(str);
                            }
                            // linked list style mini-fixes
                            if (paragraphStyles[str].Attributes.CharacterStyle.FontName == "") {
                                // Font fallback by outline level. Any wOutlineLvl other than "9",
                                // the value FillParagraphStyle stores when no level is set, picks
                                // the theme major font. So a heading style at level 0 gets
                                // MajorFontName and a body style gets MinorFontName.
                                HnAttribute wOutlineLvlAttr = paragraphStyles[str].Attributes["wOutlineLvl"];
                                paragraphStyles[str].Attributes.CharacterStyle.FontName =
                                    wOutlineLvlAttr != null && wOutlineLvlAttr.Value != "9" ?
                                        docXSettings.MajorFontName :
                                        docXSettings.MinorFontName;
                            }
                            // Size fallback to the docDefaults size read above.
                            if (paragraphStyles[str].Attributes.CharacterStyle.FontSize == "") {
                                paragraphStyles[str].Attributes.CharacterStyle.FontSize = docXSettings.FontSize;
                            }
                        }
                    }
                }
                // Default paragraph style, with the same linked-list bookkeeping as the loop
                // above.
                if (!processedParaStyles.Contains(docXSettings.ParagraphStyleId)) {
                    addParagraphStyle(docXSettings.ParagraphStyleId, docXSettings);
                    processedParaStyles.Add(docXSettings.ParagraphStyleId);
                    if (paragraphStyles[docXSettings.ParagraphStyleId] != null) {
                        string linkedListId = paragraphStyles[docXSettings.ParagraphStyleId].LinkedListStyleListId;
                        if (linkedListId != "" && !listLinkedParaStyles.Contains(docXSettings.ParagraphStyleId)) {
                            listLinkedParaStyles.Add(docXSettings.ParagraphStyleId);
                        }
                    }
                }
                // document list styles
                nodes = xmlDoc.SelectNodes(@"/w:document/w:body//w:p/w:pPr[w:numPr]", xmlNsmgr);
                // Only pPr elements that contain w:numPr are selected. Paragraphs numbered purely
                // through their style are handled by the listLinkedParaStyles loop further down.
                for (int i = 0, ni = nodes.Count; i < ni; i++) {
                    try {
                        node = nodes[i];
                        string paraStyle = DocXTools.AttributeValue(node.SelectSingleNode("w:pStyle/@w:val", xmlNsmgr), "");
                        string numId = DocXTools.AttributeValue(node.SelectSingleNode("w:numPr/w:numId/@w:val", xmlNsmgr), "");
                        // An empty numId inside numPr defers to the paragraph style's linked list.
                        // If neither gives one, numId stays empty and no list style is made for
                        // this paragraph.
                        if (numId == "" && paragraphStyles[paraStyle] != null) {
                            numId = paragraphStyles[paraStyle].LinkedListStyleListId;
                        }
                        // numId "0" switches numbering off for a paragraph in WordprocessingML, so
                        // it produces no list style.
                        if (numId != "" && numId != "0") {
                            string lvl = DocXTools.AttributeValue(node.SelectSingleNode("w:numPr/w:ilvl/@w:val", xmlNsmgr), "");
                            // The same style fallback applies to the level when numPr has no
                            // w:ilvl.
                            if (lvl == "" && paragraphStyles[paraStyle] != null) {
                                lvl = paragraphStyles[paraStyle].LinkedListStyleListLevel;
                            }
                            // Combined id of list and level; it serves both as the key for
                            // skipping repeats and to fetch the element back from listStyles.
                            str = HnListElement.GetStyleId(numId, lvl);
                            if (!processedListStyles.Contains(str)) {
                                addListStyle(str, numId, lvl, docXSettings);
                                processedListStyles.Add(str);
                                try {
                                    // Lower levels quoted in this level's text also need styles.
                                    // Example: lvl "2" with level text "%1.%2.%3" runs j = 0 and
                                    // 1, finds "%1" and "%2", and adds the styles for levels "0"
                                    // and "1". From here on, lvl and str are reused as loop
                                    // variables.
                                    if (lvl != "0") {
                                        // prefix character styles for the levels used in the level text
                                        string lvlText = ((HnListAttributeCollection)listStyles[str].Attributes).BulletTextTemplate;
                                        // Any exception in this block, such as a non-numeric level
                                        // in int.Parse or a failed lookup, is caught by an empty
                                        // catch. That ends only the lower-level step, and the
                                        // paragraph loop goes on.
                                        for (int j = 0, nj = int.Parse(lvl); j < nj; j++) {

                                            try {

                                                lvl = j.ToString();

                                                if (!string.IsNullOrEmpty(lvlText)) {

                                                    if (lvlText.IndexOf("%" + (j + 1).ToString()) > -1) {
                                                        str = HnListElement.GetStyleId(numId, lvl);
                                                        addListStyle(str, numId, lvl, docXSettings);
                                                        processedListStyles.Add(str);
                                                    }
                                                }

                                            } catch { }
                                        }
                                    }
                                } catch { }
                            }
                        }
                    } catch (Exception ex) {
                        // Other failures for a paragraph abort Load, with the original exception
                        // kept as the inner exception.
                        throw new HnXmlParserException("Can not process style information.", ex);
                    }
                }
                // Second pass over the list-linked paragraph styles. The XPath finds paragraphs
                // that use the style but have no w:numPr, so their list comes only from the style
                // and was not seen by the loop above.
                for (int i = 0, ni = listLinkedParaStyles.Count; i < ni; i++) {
                    try {
                        str = listLinkedParaStyles[i];
                        // paragraphs whose list comes only from their paragraph style
                        if (xmlDoc.SelectNodes(@"/w:document/w:body//w:p[w:pPr/w:pStyle/@w:val='" + str + @"'][not(w:pPr/w:numPr)]", xmlNsmgr).Count > 0) {
                            // paragraphStyles[str] is set here, because only ids whose style was
                            // loaded were put into listLinkedParaStyles.
                            string numId = paragraphStyles[str].LinkedListStyleListId;
                            string lvl = paragraphStyles[str].LinkedListStyleListLevel;
                            str = HnListElement.GetStyleId(numId, lvl);
                            if (!processedListStyles.Contains(str)) {
                                addListStyle(str, numId, lvl, docXSettings);
                                processedListStyles.Add(str);
                                try {
                                    // Same lower-level pass as for directly numbered paragraphs,
                                    // driven by the level text of the linked list style.
                                    if (lvl != "0") {

                                        // prefix character styles for the levels used in the level text
                                        string textTemplate = ((HnListAttributeCollection)listStyles[str].Attributes).BulletTextTemplate;
                                        for (int j = 0, nj = int.Parse(lvl); j < nj; j++) {

                                            try {

                                                lvl = j.ToString();

                                                if (!string.IsNullOrEmpty(textTemplate)) {

                                                    if (textTemplate.IndexOf("%" + (j + 1).ToString()) > -1) {
                                                        str = HnListElement.GetStyleId(numId, lvl);
                                                        addListStyle(str, numId, lvl, docXSettings);
                                                        processedListStyles.Add(str);
                                                    }
                                                }

                                            } catch { }
                                        }
                                    }
                                } catch { }
                            }
                        }
                    } catch (Exception ex) {
                        throw new HnXmlParserException("Can not process style information.", ex);
                    }
                }
                // document table styles
                nodes = xmlDoc.SelectNodes(@"/w:document/w:body//w:tbl/w:tblPr/w:tblStyle/@w:val", xmlNsmgr);
                // Table styles named by any table in the body, nested ones included, each added
                // once; the default table style follows.
                for (int i = 0, ni = nodes.Count; i < ni; i++) {
                    str = nodes[i].Value;
                    if (!processedTableStyles.Contains(str)) {
                        addTableStyle(str);
                        processedTableStyles.Add(str);
                    }
                }
                if (!processedTableStyles.Contains(docXSettings.TableStyleId)) {
                    addTableStyle(docXSettings.TableStyleId);
                    processedTableStyles.Add(docXSettings.TableStyleId);
                }
            }
        }

        /// <summary>
        /// Looks the id up among character-type styles only, so an unknown or empty id adds
        /// nothing. The display name copies w:name, and the properties come from the whole basedOn
        /// chain.
        /// </summary>
        private void addCharacterStyle(string styleId) {
            XmlNode styleNode = doc.SelectSingleNode(@"/w:styles/w:style[@w:type='character'][@w:styleId='" + styleId + @"']", nsmgr);
            if (styleNode == null) {
                return;
            }
            HnCharacterStyleElement hnCharacterStyle = new HnCharacterStyleElement(styleId);
            // style name
            hnCharacterStyle.Attributes.Name = DocXTools.AttributeValue(styleNode.SelectSingleNode(@"w:name/@w:val", nsmgr), "");
            hnCharacterStyle.Attributes.DisplayName = hnCharacterStyle.Attributes.Name;
            hnCharacterStyle.Attributes.Aliases = DocXTools.AttributeValue(styleNode.SelectSingleNode(@"w:aliases/@w:val", nsmgr), "");
            // style body
            parseBasedOnCharacterStyle(styleNode, hnCharacterStyle.Attributes);
            // append
            characterStyles.Add(hnCharacterStyle);
        }

        /// <summary>
        /// Recurses into the base style before filling from this node's rPr, so the root of the
        /// chain is applied first and each derived style overwrites what it sets. Example: a base
        /// with bold and 10pt and a child with 12pt give bold at 12pt. The base lookup starts at
        /// the document root and does not filter on w:type.
        /// </summary>
        private void parseBasedOnCharacterStyle(XmlNode styleNode, HnCharacterAttributeCollection cac) {
            if (styleNode == null) {
                return;
            }
            string basedOnStyleId = DocXTools.AttributeValue(styleNode.SelectSingleNode(@"w:basedOn/@w:val", nsmgr), "");
            if (basedOnStyleId != "") {
                parseBasedOnCharacterStyle(
                    styleNode.SelectSingleNode(@"/w:styles/w:style[@w:styleId='" + basedOnStyleId + @"']", nsmgr),
                    cac);
            }
            FillCharacterStyle(cac, styleNode.SelectSingleNode(@"w:rPr", nsmgr), nsmgr);
        }

        /// <summary>
        /// Public and static, so other parsers can apply a run-property block to an attribute
        /// collection. Each property is read with its current value as the default argument, so
        /// repeated calls layer defaults, styles and direct formatting in call order. A null rPr
        /// leaves cac untouched.
        /// </summary>
        public static void FillCharacterStyle(HnCharacterAttributeCollection cac, XmlNode rPrNode, XmlNamespaceManager nsmgr) {
            if (rPrNode == null) {
                return;
            }

            cac.Border = DocXTools.GetBorder(rPrNode.SelectSingleNode(@"w:bdr", nsmgr), @"000000", cac.Border);
            cac.BackgroundColor = DocXTools.GetBackgroundColor(rPrNode.SelectSingleNode(@"w:shd", nsmgr), cac.BackgroundColor);
            cac.ForegroundColor = DocXTools.GetForegroundColor(rPrNode.SelectSingleNode(@"w:color", nsmgr), @"000000", cac.ForegroundColor);
            // Font name: w:hAnsi is preferred, then w:ascii. When neither is present, the current
            // FontName is kept rather than cleared.
            string str = "";
            if (str == "") {
                str = DocXTools.AttributeValue(rPrNode.SelectSingleNode(@"w:rFonts/@w:hAnsi", nsmgr), "");
            }
            if (str == "") {
                str = DocXTools.AttributeValue(rPrNode.SelectSingleNode(@"w:rFonts/@w:ascii", nsmgr), "");
            }
            if (str != "") {
                cac.FontName = str;
            }
            // Half-points again: a w:val of 21 gives 10.5 points. An empty result leaves the size
            // unchanged.
            str = DocXTools.GetPointLength(rPrNode.SelectSingleNode(@"w:sz/@w:val", nsmgr), 2, 1, cac.FontSize);
            if (str != "") {
                cac.FontSize = str;
            }
            cac.Bold = DocXTools.GetOnOff(rPrNode.SelectSingleNode(@"w:b", nsmgr), cac.Bold);
            cac.Italic = DocXTools.GetOnOff(rPrNode.SelectSingleNode(@"w:i", nsmgr), cac.Italic);
            // The w:dstrike result is passed as the default for w:strike. So a single or a double
            // strike both set Strike, and w:strike decides when both appear.
            cac.Strike = DocXTools.GetOnOff(rPrNode.SelectSingleNode(@"w:strike", nsmgr), DocXTools.GetOnOff(rPrNode.SelectSingleNode(@"w:dstrike", nsmgr), cac.Strike));
            cac.Underline = DocXTools.GetUnderline(rPrNode.SelectSingleNode(@"w:u", nsmgr), cac.Underline);
            cac.VerticalAlign = DocXTools.GetCharVerticalAlign(rPrNode.SelectSingleNode(@"w:vertAlign", nsmgr), cac.VerticalAlign);
            cac.Caps = DocXTools.GetOnOff(rPrNode.SelectSingleNode(@"w:caps", nsmgr), cac.Caps);
            cac.SmallCaps = DocXTools.GetOnOff(rPrNode.SelectSingleNode(@"w:smallCaps", nsmgr), cac.SmallCaps);
            // The five effect elements are chained, each call receiving the previous result, so
            // their order decides which one wins when several are present.
            cac.Effects = DocXTools.GetEffects(rPrNode.SelectSingleNode(@"w:effect", nsmgr), cac.Effects);
            cac.Effects = DocXTools.GetEffects(rPrNode.SelectSingleNode(@"w:emboss", nsmgr), cac.Effects);
            cac.Effects = DocXTools.GetEffects(rPrNode.SelectSingleNode(@"w:imprint", nsmgr), cac.Effects);
            cac.Effects = DocXTools.GetEffects(rPrNode.SelectSingleNode(@"w:outline", nsmgr), cac.Effects);
            cac.Effects = DocXTools.GetEffects(rPrNode.SelectSingleNode(@"w:shadow", nsmgr), cac.Effects);
            // w:vanish takes precedence over w:specVanish, in the same chained way as the strike
            // properties.
            cac.Hidden = DocXTools.GetOnOff(rPrNode.SelectSingleNode(@"w:vanish", nsmgr), DocXTools.GetOnOff(rPrNode.SelectSingleNode(@"w:specVanish", nsmgr), cac.Hidden));
            // w:w is a percentage. A value of 0 or an absent element leaves CharScaling as it is,
            // while 150 becomes "150%".
            int charScaling = DocXTools.AttributeInteger(rPrNode.SelectSingleNode(@"w:w/@w:val", nsmgr), 0);
            if (charScaling > 0) {
                cac.CharScaling = string.Format("{0}%", charScaling);
            }
            // w:spacing is in twentieths of a point, so a w:val of 40 is 2 points; w:position is
            // in half-points.
            cac.CharSpacing = DocXTools.GetPointLength(rPrNode.SelectSingleNode(@"w:spacing/@w:val", nsmgr), 20, 1, cac.CharSpacing);
            cac.CharVerticalPosition = DocXTools.GetPointLength(rPrNode.SelectSingleNode(@"w:position/@w:val", nsmgr), 2, 1, cac.CharVerticalPosition);
        }

        /// <summary>
        /// Builds a paragraph style from its full basedOn chain, fills a missing font and size from
        /// the theme and docDefaults, and records the list the chain links to. An id with no
        /// paragraph-type style adds nothing.
        /// </summary>
        private void addParagraphStyle(string styleId, DocXSettings docXSettings) {
            XmlNode styleNode = doc.SelectSingleNode(@"/w:styles/w:style[@w:type='paragraph'][@w:styleId='" + styleId + @"']", nsmgr);
            if (styleNode == null) {
                return;
            }
            HnParagraphStyleElement hnParagraphStyle = new HnParagraphStyleElement(styleId);
            // style body
            string linkedListStyleListId = parseBasedOnParagraphStyle(styleNode, hnParagraphStyle.Attributes);
            if (hnParagraphStyle.Attributes.CharacterStyle.FontName == "") {
                HnAttribute wOutlineLvlAttr = hnParagraphStyle.Attributes["wOutlineLvl"];
                hnParagraphStyle.Attributes.CharacterStyle.FontName =
                    wOutlineLvlAttr != null && wOutlineLvlAttr.Value != "9" ?
                        docXSettings.MajorFontName :
                        docXSettings.MinorFontName;
            }
            if (hnParagraphStyle.Attributes.CharacterStyle.FontSize == "") {
                hnParagraphStyle.Attributes.CharacterStyle.FontSize = docXSettings.FontSize;
            }
            // style name
            hnParagraphStyle.Attributes.Name = DocXTools.AttributeValue(styleNode.SelectSingleNode(@"w:name/@w:val", nsmgr), "");
            hnParagraphStyle.Attributes.DisplayName = hnParagraphStyle.Attributes.Name;
            hnParagraphStyle.Attributes.Aliases = DocXTools.AttributeValue(styleNode.SelectSingleNode(@"w:aliases/@w:val", nsmgr), "");
            // linked list style
            // "." - no numId was found in any style in inheritance chain
            if (linkedListStyleListId != ".") {
                // The parse result has the form "numId.ilvl". Example: "5.0" gives list "5" and
                // level "0". ".2" means a level but no numId anywhere in the chain; it gives an
                // empty list id, which the callers treat as no list.
                string[] stringValues = linkedListStyleListId.Split('.');
                hnParagraphStyle.LinkedListStyleListId = stringValues[0];
                hnParagraphStyle.LinkedListStyleListLevel = stringValues[1];
            }
            // append
            paragraphStyles.Add(hnParagraphStyle);
        }

        /// <summary>
        /// Recursive: the base chain is applied first, and only the root style also receives
        /// docDefaults, so the defaults sit under every explicit setting. Returns "numId.ilvl",
        /// where the nearest style that sets each value wins, and "." for a null node. Example: a
        /// parent giving "3.1" and a child setting numId 4 without ilvl give "4.1". parseListStyle
        /// also calls this with a list-type style node.
        /// </summary>
        private string parseBasedOnParagraphStyle(XmlNode styleNode, HnParagraphAttributeCollection pac) {
            if (styleNode == null) {
                return ".";
            }
            string wNumId = DocXTools.AttributeValue(styleNode.SelectSingleNode(@"w:pPr/w:numPr/w:numId/@w:val", nsmgr), "");
            string wILvl = DocXTools.AttributeValue(styleNode.SelectSingleNode(@"w:pPr/w:numPr/w:ilvl/@w:val", nsmgr), "");
            string basedOnStyleId = DocXTools.AttributeValue(styleNode.SelectSingleNode(@"w:basedOn/@w:val", nsmgr), "");
            if (basedOnStyleId != "") {
                // paraList:
                // "." - no numId was found in any parent style
                string paraList =
                    parseBasedOnParagraphStyle(
                        styleNode.SelectSingleNode(@"/w:styles/w:style[@w:styleId='" + basedOnStyleId + @"']", nsmgr),
                        pac);
                // The style's own numId and ilvl take precedence; inherited values only fill the
                // gaps.
                if (paraList != ".") {
                    string[] stringValues = paraList.Split('.');
                    wNumId = wNumId != "" ? wNumId : stringValues[0];
                    wILvl = wILvl != "" ? wILvl : stringValues[1];
                }
            } else {
                FillParagraphStyle(pac, styleNode.SelectSingleNode(@"/w:styles/w:docDefaults/w:pPrDefault/w:pPr", nsmgr), null, nsmgr);
                FillCharacterStyle(pac.CharacterStyle, styleNode.SelectSingleNode(@"/w:styles/w:docDefaults/w:rPrDefault/w:rPr", nsmgr), nsmgr);
            }
            // Order matters: pPr first, then the run properties inside pPr, then the style's rPr,
            // so rPr wins for any character property set in both places.
            FillParagraphStyle(pac, styleNode.SelectSingleNode(@"w:pPr", nsmgr), null, nsmgr);
            FillCharacterStyle(pac.CharacterStyle, styleNode.SelectSingleNode(@"w:pPr/w:rPr", nsmgr), nsmgr);
            FillCharacterStyle(pac.CharacterStyle, styleNode.SelectSingleNode(@"w:rPr", nsmgr), nsmgr);
            // A numId with no level anywhere in the chain means level 0: numId "7" alone returns
            // "7.0".
            if (wNumId != "" && wILvl == "") {
                wILvl = "0";
            }
            return wNumId + "." + wILvl;
        }

        /// <summary>
        /// Static; applies one pPr block over the current values of pac. Besides the visible
        /// properties it keeps raw helper attributes (wOutlineLvl, wIndLeft, wIndHanging,
        /// wIndFirstLine), so later layers can combine their indents with the inherited ones. A
        /// null pPr changes nothing.
        /// </summary>
        public static void FillParagraphStyle(HnParagraphAttributeCollection pac, XmlNode pPrNode, XmlNode sectPrNode, XmlNamespaceManager nsmgr) {
            if (pPrNode == null) {
                return;
            }

            // Borders
            pac.BorderLeft = DocXTools.GetBorder(pPrNode.SelectSingleNode(@"w:pBdr/w:left", nsmgr), @"000000", pac.BorderLeft);
            pac.BorderTop = DocXTools.GetBorder(pPrNode.SelectSingleNode(@"w:pBdr/w:top", nsmgr), @"000000", pac.BorderTop);
            pac.BorderRight = DocXTools.GetBorder(pPrNode.SelectSingleNode(@"w:pBdr/w:right", nsmgr), @"000000", pac.BorderRight);
            pac.BorderBottom = DocXTools.GetBorder(pPrNode.SelectSingleNode(@"w:pBdr/w:bottom", nsmgr), @"000000", pac.BorderBottom);

            // Margins
            pac.MarginTop = DocXTools.GetPointLength(pPrNode.SelectSingleNode(@"w:spacing/@w:before", nsmgr), 20, 2, pac.MarginTop);
            pac.MarginBottom = DocXTools.GetPointLength(pPrNode.SelectSingleNode(@"w:spacing/@w:after", nsmgr), 20, 2, pac.MarginBottom);

            // "9" serves as the no-level value and is stored when no layer has set one, so every
            // filled style carries wOutlineLvl. An inherited level survives when this pPr has
            // none.
            string wOutlineLvl = (pac["wOutlineLvl"] == null ? "9" : pac["wOutlineLvl"].Value);
            pac["wOutlineLvl"] = new HnAttribute("wOutlineLvl", DocXTools.AttributeValue(pPrNode.SelectSingleNode(@"w:outlineLvl/@w:val", nsmgr), wOutlineLvl));
            // Indent
            double indLeft = (pac["wIndLeft"] == null) ? double.NaN : new HnLength(pac["wIndLeft"].Value, "pt").Number;
            // NaN marks that no left indent is known yet. An inherited wIndLeft is read back in
            // points and replaced when this node has w:ind/@w:left.
            indLeft = DocXTools.AttributeDouble(pPrNode.SelectSingleNode(@"w:ind/@w:left", nsmgr), 20, indLeft);
            if (!double.IsNaN(indLeft)) {
                pac["wIndLeft"] = new HnAttribute("wIndLeft", new HnLength(indLeft, "pt").ToString());
            }
            // w:hanging takes precedence over w:firstLine. Whichever is set here replaces the
            // other inherited attribute, so only one survives. A hanging value is negated so that
            // indFirstLine is signed.
            double indFirstLine = DocXTools.AttributeDouble(pPrNode.SelectSingleNode(@"w:ind/@w:hanging", nsmgr), 20, double.NaN);
            if (!double.IsNaN(indFirstLine)) {
                pac["wIndHanging"] = new HnAttribute("wIndHanging", new HnLength(indFirstLine, "pt").ToString());
                if (pac["wIndFirstLine"] != null) {
                    pac.Remove("wIndFirstLine");
                }
                indFirstLine = -indFirstLine;
            } else {
                indFirstLine = DocXTools.AttributeDouble(pPrNode.SelectSingleNode(@"w:ind/@w:firstLine", nsmgr), 20, double.NaN);
                if (!double.IsNaN(indFirstLine)) {
                    pac["wIndFirstLine"] = new HnAttribute("wIndFirstLine", new HnLength(indFirstLine, "pt").ToString());
                    if (pac["wIndHanging"] != null) {
                        pac.Remove("wIndHanging");
                    }
                } else if (pac["wIndHanging"] != null) {
                    // Neither value is given here, so the inherited hanging or first-line
                    // attribute supplies the signed value.
                    indFirstLine = -new HnLength(pac["wIndHanging"].Value, "pt").Number;
                    if (pac["wIndFirstLine"] != null) {
                        pac.Remove("wIndFirstLine");
                    }
                } else if (pac["wIndFirstLine"] != null) {
                    indFirstLine = new HnLength(pac["wIndFirstLine"].Value, "pt").Number;
                }
            }
            // Example: a left indent of 720 twips (36pt) with hanging 360 (18pt) gives
            // indFirstLine -18, so MarginLeft is 18pt, Indent 0 and PaddingLeft 18pt. With
            // firstLine 360 instead, MarginLeft is 36pt, Indent 18pt and PaddingLeft 0.
            if (!double.IsNaN(indLeft)) {
                if (!double.IsNaN(indFirstLine)) {
                    if (indFirstLine < 0) {
                        pac.MarginLeft = new HnLength(indLeft + indFirstLine, "pt", 2).ToString();
                        pac.Indent = new HnLength(0, "pt", 2).ToString();
                        pac.PaddingLeft = new HnLength(-indFirstLine, "pt", 2).ToString();
                    } else {
                        pac.MarginLeft = new HnLength(indLeft, "pt", 2).ToString();
                        pac.Indent = new HnLength(indFirstLine, "pt", 2).ToString();
                        pac.PaddingLeft = new HnLength(0, "pt", 2).ToString();
                    }
                } else {
                    pac.MarginLeft = new HnLength(indLeft, "pt", 2).ToString();
                }
            } else if (!double.IsNaN(indFirstLine)) {
                // With only a first-line value known, it goes straight to Indent, and it is
                // negative for a hanging indent.
                pac.Indent = new HnLength(indFirstLine, "pt", 2).ToString();
            }
            pac.MarginRight = DocXTools.GetPointLength(pPrNode.SelectSingleNode(@"w:ind/@w:right", nsmgr), 20, 2, pac.MarginRight);
            // Others
            pac.LineHeight = DocXTools.GetPointLength(pPrNode.SelectSingleNode(@"w:spacing/@w:line", nsmgr), 20, 2, pac.LineHeight);
            // "both" becomes "justify"; other w:jc values pass through unchanged.
            pac.Align = DocXTools.AttributeValue(pPrNode.SelectSingleNode(@"w:jc/@w:val", nsmgr), pac.Align);
            if (pac.Align == @"both") {
                pac.Align = @"justify";
            }
            pac.BackgroundColor = DocXTools.GetBackgroundColor(pPrNode.SelectSingleNode(@"w:shd", nsmgr), pac.BackgroundColor);
            // tabulation
            XmlNodeList nodes = pPrNode.SelectNodes(@"w:tabs/w:tab", nsmgr);
            // Tab stops start from the inherited list. Each w:tab adds its position in points, or
            // removes it when w:val is "clear"; "clear" is also the default passed for a missing
            // w:val.
            if (nodes.Count > 0) {
                HnTabList tabList = new HnTabList(pac.Tabs, "pt", 2);
                double pos;
                for (int i = 0, ni = nodes.Count; i < ni; i++) {
                    pos = DocXTools.AttributeDouble(nodes[i].Attributes["w:pos"], 20, double.NaN);
                    if (DocXTools.AttributeValue(nodes[i].Attributes[@"w:val"], @"clear") == @"clear") {
                        tabList.Remove(pos);
                    } else {
                        tabList.Add(pos);
                    }
                }
                pac.Tabs = tabList.ToString();
            }
        }

        /// <summary>
        /// Applies one w:lvl definition to a list attribute collection. A text level sets the
        /// bullet type, list type, alignment, start, level text, the level's own placeholder and
        /// lvlRestart. The placeholder is "%" plus ilvl + 1, so ilvl 2 gives "%3", and it requires
        /// a numeric w:ilvl. A picture level becomes an unordered list whose bullet is an image
        /// file taken from the numbering part's relationships.
        /// </summary>
        public static void FillListLevelStyle(
            HnListAttributeCollection lac,
            XmlNode lvlNode,
            XmlNamespaceManager nsmgr,
            HnDocumentSettings docSettings,
            DocXSettings docXSettings)
        {
            if (lvlNode == null) {
                return;
            }
            string wLvlPicBulletId = DocXTools.AttributeValue(lvlNode.SelectSingleNode(@"w:lvlPicBulletId/@w:val", nsmgr), "");
            // No picture bullet: w:isLgl forces "decimal", otherwise w:numFmt decides. Only
            // "bullet" gives an unordered list.
            if (wLvlPicBulletId == "") {
                lac.BulletType = "decimal";
                if (lvlNode.SelectSingleNode(@"w:isLgl", nsmgr) == null) {
                    lac.BulletType = DocXTools.AttributeValue(lvlNode.SelectSingleNode(@"w:numFmt/@w:val", nsmgr), lac.BulletType);
                }
                lac.ListType = lac.BulletType == "bullet" ? HnListTypes.Unordered : HnListTypes.Ordered;
                lac.BulletAlign = DocXTools.AttributeValue(lvlNode.SelectSingleNode(@"w:lvlJc/@w:val", nsmgr), lac.BulletAlign);
                lac.BulletStart = DocXTools.AttributeValue(lvlNode.SelectSingleNode(@"w:start/@w:val", nsmgr), lac.BulletStart);
                // An empty start is stored as "0".
                if (string.IsNullOrEmpty(lac.BulletStart)) {
                    lac.BulletStart = "0";
                }
                // The bullet font is w:rFonts hAnsi, then ascii, then the theme minor font. Its
                // charset comes from docXSettings.FontCharsets, and anything other than a
                // two-character value falls back to "00", as does any exception in this block.
                string bulletCharset = "00";
                try {
                    string bulletFontName = "";
                    if (bulletFontName == "") {
                        bulletFontName = DocXTools.AttributeValue(lvlNode.SelectSingleNode(@"w:rPr/w:rFonts/@w:hAnsi", nsmgr), "");
                    }
                    if (bulletFontName == "") {
                        bulletFontName = DocXTools.AttributeValue(lvlNode.SelectSingleNode(@"w:rPr/w:rFonts/@w:ascii", nsmgr), "");
                    }
                    if (bulletFontName == "") {
                        bulletFontName = docXSettings.MinorFontName;
                    }

                    bulletCharset = docXSettings.FontCharsets[bulletFontName];
                    // "Bad" charset?
                    if (bulletCharset == null || bulletCharset.Length != 2) {
                        bulletCharset = "00";
                    }

                    // Debug logging only. Its own failures are ignored and cannot change
                    // bulletCharset.
                    if (DocXStyles.log.IsDebugEnabled) {
                        try {
                            string abstractNumId = lvlNode.ParentNode.Attributes["w:abstractNumId"].Value;
                            string ilvl = lvlNode.Attributes["w:ilvl"].Value;
                            if (DocXStyles.log.IsDebugEnabled) {
                                DocXStyles.log.DebugFormat(
                                    "FillListLevelStyle [{0}.{1}]: fontName='{2}'; charset='{3}'",
                                    abstractNumId,
                                    ilvl,
                                    bulletFontName,
                                    bulletCharset);
                            }
                        } catch { }
                    }

                } catch (Exception exc) {
                    if (DocXStyles.log.IsDebugEnabled) {
                        DocXStyles.log.DebugFormat(
                            "Failed to get list bullet fontname/charset [{0}].",
                            exc.Message);
                    }
                    bulletCharset = "00";
                }
                // Only the "02" charset runs the level text through DocXTools.Normalize.
                if (bulletCharset == "02") {
                    lac.BulletTextTemplate = DocXTools.Normalize(DocXTools.AttributeValue(lvlNode.SelectSingleNode(@"w:lvlText/@w:val", nsmgr), lac.BulletTextTemplate));
                } else {
                    lac.BulletTextTemplate = DocXTools.AttributeValue(lvlNode.SelectSingleNode(@"w:lvlText/@w:val", nsmgr), lac.BulletTextTemplate);
                }

                // placeholder of this level in the level text
                lac.BulletTextTemplateIndexVar = "%" + (int.Parse(lvlNode.Attributes["w:ilvl"].Value) + 1).ToString();
                // List style restart on upper level 
                if (lac["lvlRestart"] == null) {
                    // After a text level, lvlRestart is always present. The first layer stores ""
                    // when w:lvlRestart is absent, and a later layer without it keeps the earlier
                    // value.
                    lac.Add(new HnAttribute("lvlRestart", DocXTools.AttributeValue(lvlNode.SelectSingleNode(@"w:lvlRestart/@w:val", nsmgr), "")));
                } else {
                    lac["lvlRestart"] =
                        new HnAttribute(
                            "lvlRestart",
                            DocXTools.AttributeValue(lvlNode.SelectSingleNode(@"w:lvlRestart/@w:val", nsmgr), lac["lvlRestart"].Value));
                }
            } else {
                // Picture bullets always make an unordered list.
                lac.ListType = HnListTypes.Unordered;
                lac.BulletType = HnListItemBulletTypes.Image;
                HnImageElement imageElement = new HnImageElement();
                // The absolute XPath searches the numbering document that owns lvlNode and needs
                // the v and r prefixes that Load copied into numNsmgr. The r:id is then resolved
                // through the numbering part's relationships, relative to the folder of
                // numDocPath.
                XmlNode lvlPicBulletIdNode = lvlNode.SelectSingleNode(@"/w:numbering/w:numPicBullet[@w:numPicBulletId='" + wLvlPicBulletId + @"']/w:pict/v:shape/v:imagedata/@r:id", nsmgr);
                XmlDocument numDocRels = DocXDocument.GetRelsXmlDocument(numDocPath);
                string filePath = combineInFolder(Path.GetDirectoryName(numDocPath), DocXDocument.GetRelsTargetPathById(lvlPicBulletIdNode.Value, numDocRels).Replace('/', Path.DirectorySeparatorChar));
                imageElement.CreateImageFromFile(filePath, docSettings);
                lac.BulletImageSource = imageElement.Attributes.Source;
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and throws InvalidDataException when the target
        /// does not lie inside the folder, compared case-insensitively. Example: folder "word" with
        /// target "..\..\x.xml" resolves above "word" and throws, while "media\a.png" passes. An
        /// empty folder means the current directory. The returned path is the plain combination,
        /// not the absolute one.
        /// </summary>
        private static string combineInFolder(string folderPath, string relativePath) {
            string folderFull = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? "." : folderPath);
            string fullPath = Path.GetFullPath(Path.Combine(folderFull, relativePath));
            // The separator is appended so that a sibling folder such as "word2" does not count as
            // inside "word".
            string prefix = folderFull.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folderFull : folderFull + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) {
                throw new InvalidDataException("Relationship target points outside of the document folder: " + relativePath);
            }
            return Path.Combine(folderPath, relativePath);
        }

        /// <summary>
        /// Looks up the w:num for listId; if there is none, no style is added. After parsing, a
        /// missing font falls back to the theme font by outline level, as for paragraph styles.
        /// </summary>
        private void addListStyle(string styleId, string listId, string listLevel, DocXSettings docXSettings) {
            XmlNode listNode = numDoc.SelectSingleNode(@"/w:numbering/w:num[@w:numId='" + listId + @"']", numNsmgr);
            if (listNode == null) {
                return;
            }
            HnListStyleElement hnListStyle = new HnListStyleElement(listId, listLevel);
            parseListStyle(listNode, listLevel, hnListStyle.Attributes, docXSettings);
            if (hnListStyle.Attributes.ParagraphStyle.CharacterStyle.FontName == "") {
                HnAttribute wOutlineLvlAttr = hnListStyle.Attributes.ParagraphStyle["wOutlineLvl"];
                hnListStyle.Attributes.ParagraphStyle.CharacterStyle.FontName =
                    wOutlineLvlAttr != null && wOutlineLvlAttr.Value != "9" ?
                        docXSettings.MajorFontName :
                        docXSettings.MinorFontName;
            }

            listStyles.Add(hnListStyle);
        }

        /// <summary>
        /// Layers one list level from lowest to highest priority. First come a numStyleLink's list
        /// style and the w:num it points to, then the abstract definition's level, then
        /// startOverride, then a w:lvlOverride level. Each layer overwrites what it sets, because
        /// the Fill methods pass current values as defaults.
        /// </summary>
        private void parseListStyle(XmlNode listNode, string lvl, HnListAttributeCollection lac, DocXSettings docXSettings) {
            if (listNode == null) {
                return;
            }
            string abstractNumId = DocXTools.AttributeValue(listNode.SelectSingleNode(@"w:abstractNumId/@w:val", numNsmgr), "");
            string numStyleStyleId = DocXTools.AttributeValue(numDoc.SelectSingleNode(@"/w:numbering/w:abstractNum[@w:abstractNumId='" + abstractNumId + @"']/w:numStyleLink/@w:val", numNsmgr), "");
            // The linked list style's paragraph properties go into lac.ParagraphStyle. The numId
            // it returns, if any, is parsed recursively as the base for this level.
            if (numStyleStyleId != "") {
                string paraList =
                    parseBasedOnParagraphStyle(
                        doc.SelectSingleNode(@"/w:styles/w:style[@w:type='list'][@w:styleId='" + numStyleStyleId + @"']", nsmgr),
                        lac.ParagraphStyle);
                if (paraList != ".") {
                    string[] stringValues = paraList.Split('.');
                    parseListStyle(
                        numDoc.SelectSingleNode(@"/w:numbering/w:num[@w:numId='" + stringValues[0] + @"']", numNsmgr),
                        lvl,
                        lac,
                        docXSettings);
                }
            }
            XmlNode lvlNode =
                numDoc.SelectSingleNode(
                    string.Concat(
                        @"/w:numbering/w:abstractNum[@w:abstractNumId='",
                        abstractNumId,
                        @"']/w:lvl[@w:ilvl='",
                        lvl,
                        @"']"), numNsmgr);
            if (lvlNode != null) {
                // A paragraph style named by the level is copied in only if it was loaded, that
                // is, if the body or the defaults referenced it. The level's own pPr and rPr then
                // override it.
                string pStyleId = DocXTools.AttributeValue(lvlNode.SelectSingleNode(@"w:pStyle/@w:val", nsmgr), "");
                if (paragraphStyles[pStyleId] != null) {
                    paragraphStyles[pStyleId].Attributes.CopyTo(lac.ParagraphStyle);
                }
                FillListLevelStyle(lac, lvlNode, numNsmgr, documentSettings, docXSettings);
                FillParagraphStyle(lac.ParagraphStyle, lvlNode.SelectSingleNode(@"w:pPr", nsmgr), null, nsmgr);
                FillCharacterStyle(lac.ParagraphStyle.CharacterStyle, lvlNode.SelectSingleNode(@"w:pPr/w:rPr", nsmgr), nsmgr);
                // A level without rPr marks the bullet style with fillFromParagraph="1". A level
                // with rPr removes that marker and fills the bullet character style itself, so the
                // latest layer decides.
                if (lvlNode.SelectSingleNode(@"w:rPr", nsmgr) == null) {
                    if (lac.BulletCharacterStyle["fillFromParagraph"] == null) {
                        lac.BulletCharacterStyle.Add(new HnAttribute("fillFromParagraph", "1"));
                    }
                } else {
                    if (lac.BulletCharacterStyle["fillFromParagraph"] != null) {
                        lac.BulletCharacterStyle.Remove("fillFromParagraph");
                    }
                    FillCharacterStyle(lac.BulletCharacterStyle, lvlNode.SelectSingleNode(@"w:rPr", nsmgr), nsmgr);
                }
            }
            // "startOverride"
            if (listNode.SelectSingleNode(@"w:lvlOverride[@w:ilvl='" + lvl + "']/w:startOverride/@w:val", nsmgr) != null) {
                // startOverride replaces the start value and is also recorded as an attribute of
                // its own.
                lac.BulletStart = DocXTools.AttributeValue(listNode.SelectSingleNode(@"w:lvlOverride[@w:ilvl='" + lvl + "']/w:startOverride/@w:val", nsmgr), lac.BulletStart);
                lac.Add(new HnAttribute("startOverride", DocXTools.AttributeValue(listNode.SelectSingleNode(@"w:lvlOverride[@w:ilvl='" + lvl + "']/w:startOverride/@w:val", nsmgr), "")));
            }
            // A complete level inside lvlOverride is applied last, over the abstract definition.
            lvlNode = listNode.SelectSingleNode("w:lvlOverride[@w:ilvl='" + lvl + @"']/w:lvl", nsmgr);
            if (lvlNode != null) {
                FillListLevelStyle(lac, lvlNode, numNsmgr, documentSettings, docXSettings);
                FillParagraphStyle(lac.ParagraphStyle, lvlNode.SelectSingleNode(@"w:pPr", nsmgr), null, nsmgr);
                FillCharacterStyle(lac.ParagraphStyle.CharacterStyle, lvlNode.SelectSingleNode(@"w:pPr/w:rPr", nsmgr), nsmgr);
                if (lvlNode.SelectSingleNode(@"w:rPr", nsmgr) == null) {
                    if (lac.BulletCharacterStyle["fillFromParagraph"] == null) {
                        lac.BulletCharacterStyle.Add(new HnAttribute("fillFromParagraph", "1"));
                    }
                } else {
                    if (lac.BulletCharacterStyle["fillFromParagraph"] != null) {
                        lac.BulletCharacterStyle.Remove("fillFromParagraph");
                    }
                    FillCharacterStyle(lac.BulletCharacterStyle, lvlNode.SelectSingleNode(@"w:rPr", nsmgr), nsmgr);
                }
            }
        }

        /// <summary>
        /// A wholeTable cell style is created first with Ignore set, so parseBasedOnTableStyle
        /// always finds it and fills the table-wide cell, paragraph and run properties into it.
        /// Unknown ids add nothing.
        /// </summary>
        private void addTableStyle(string styleId) {
            XmlNode styleNode = doc.SelectSingleNode(@"/w:styles/w:style[@w:type='table'][@w:styleId='" + styleId + @"']", nsmgr);
            if (styleNode == null) {
                return;
            }
            HnTableStyleElement hnTableStyle = new HnTableStyleElement(styleId);
            // style name
            hnTableStyle.Attributes.Name = DocXTools.AttributeValue(styleNode.SelectSingleNode(@"w:name/@w:val", nsmgr), "");
            hnTableStyle.Attributes.DisplayName = hnTableStyle.Attributes.Name;
            HnTableCellStyleElement hnTableCellStyle = new HnTableCellStyleElement("wholeTable");
            hnTableCellStyle.Ignore = true;
            hnTableStyle.CellStyles.Add(hnTableCellStyle);
            // style body
            parseBasedOnTableStyle(styleNode, hnTableStyle);
            // append
            tableStyles.Add(hnTableStyle);
        }

        /// <summary>
        /// Base styles are applied first. Then each w:tblStylePr region gets or creates its own
        /// cell style, marked Ignore when new, and is filled from its tcPr, pPr and rPr; only the
        /// wholeTable region also reads tblPr.
        /// </summary>
        private void parseBasedOnTableStyle(XmlNode styleNode, HnTableStyleElement hnTableStyle) {
            if (styleNode == null) {
                return;
            }
            string basedOnStyleId = DocXTools.AttributeValue(styleNode.SelectSingleNode(@"w:basedOn/@w:val", nsmgr), "");
            if (basedOnStyleId != "") {
                parseBasedOnTableStyle(styleNode.SelectSingleNode(@"/w:styles/w:style[@w:styleId='" + basedOnStyleId + @"']", nsmgr), hnTableStyle);
            }
            // The wholeTable cell style created in addTableStyle receives the style-level tblPr
            // cell settings, tcPr, pPr and rPr.
            HnTableCellStyleElement hnTableCellStyle = hnTableStyle.CellStyles["wholeTable"];
            FillTableStyle(hnTableStyle.Attributes, hnTableCellStyle.Attributes, styleNode.SelectSingleNode(@"w:tblPr", nsmgr), nsmgr);
            FillTableCellStyle(hnTableCellStyle.Attributes, styleNode.SelectSingleNode(@"w:tcPr", nsmgr), nsmgr);
            FillParagraphStyle(hnTableCellStyle.Attributes.ParagraphStyle, styleNode.SelectSingleNode(@"w:pPr", nsmgr), null, nsmgr);
            FillCharacterStyle(hnTableCellStyle.Attributes.ParagraphStyle.CharacterStyle, styleNode.SelectSingleNode(@"w:rPr", nsmgr), nsmgr);
            XmlNodeList nodes = styleNode.SelectNodes(@"w:tblStylePr", nsmgr);
            string styleType;
            for (int i = 0, ni = nodes.Count; i < ni; i++) {
                // Every tblStylePr needs a w:type. A type seen again, first in a base style and
                // then in a derived one, reuses the same cell style, so the derived values
                // override.
                styleType = nodes[i].Attributes["w:type"].Value;
                if (hnTableStyle.CellStyles[styleType] == null) {
                    hnTableCellStyle = new HnTableCellStyleElement(styleType);
                    hnTableCellStyle.Ignore = true;
                    hnTableStyle.CellStyles.Add(hnTableCellStyle);
                } else {
                    hnTableCellStyle = hnTableStyle.CellStyles[styleType];
                }
                if (styleType == "wholeTable") {
                    FillTableStyle(hnTableStyle.Attributes, hnTableCellStyle.Attributes, nodes[i].SelectSingleNode(@"w:tblPr", nsmgr), nsmgr);
                }
                FillTableCellStyle(hnTableCellStyle.Attributes, nodes[i].SelectSingleNode(@"w:tcPr", nsmgr), nsmgr);
                FillParagraphStyle(hnTableCellStyle.Attributes.ParagraphStyle, nodes[i].SelectSingleNode(@"w:pPr", nsmgr), null, nsmgr);
                FillCharacterStyle(hnTableCellStyle.Attributes.ParagraphStyle.CharacterStyle, nodes[i].SelectSingleNode(@"w:rPr", nsmgr), nsmgr);
                // Region borders on the table's outer sides are moved into tableBorder attributes
                // and cleared on the cell. Rows, vertical bands and wholeTable move left and
                // right; columns, horizontal bands and wholeTable move top and bottom. Example: a
                // firstRow region with a left border ends with tableBorderLeft set and BorderLeft
                // "". Corner regions such as neCell match no suffix and keep their borders.
                if (styleType.EndsWith("Row") || styleType.EndsWith("Vert") || styleType.EndsWith("wholeTable")) {
                    if (hnTableCellStyle.Attributes.BorderLeft != "") {
                        hnTableCellStyle.Attributes["tableBorderLeft"] = new HnAttribute("tableBorderLeft", hnTableCellStyle.Attributes.BorderLeft);
                        hnTableCellStyle.Attributes.BorderLeft = "";
                    }
                    if (hnTableCellStyle.Attributes.BorderRight != "") {
                        hnTableCellStyle.Attributes["tableBorderRight"] = new HnAttribute("tableBorderRight", hnTableCellStyle.Attributes.BorderRight);
                        hnTableCellStyle.Attributes.BorderRight = "";
                    }
                }
                if (styleType.EndsWith("Col") || styleType.EndsWith("Horz") || styleType.EndsWith("wholeTable")) {
                    if (hnTableCellStyle.Attributes.BorderTop != "") {
                        hnTableCellStyle.Attributes["tableBorderTop"] = new HnAttribute("tableBorderTop", hnTableCellStyle.Attributes.BorderTop);
                        hnTableCellStyle.Attributes.BorderTop = "";
                    }
                    if (hnTableCellStyle.Attributes.BorderBottom != "") {
                        hnTableCellStyle.Attributes["tableBorderBottom"] = new HnAttribute("tableBorderBottom", hnTableCellStyle.Attributes.BorderBottom);
                        hnTableCellStyle.Attributes.BorderBottom = "";
                    }
                }
            }
        }

        /// <summary>
        /// Applies a tblPr block to the table attributes. When tcac is not null, it also sets the
        /// table-wide cell attributes: inside borders, copies of the outer borders and default cell
        /// margins. The old margin and padding are captured first, because the left indent is
        /// computed relative to them.
        /// </summary>
        public static void FillTableStyle(HnTableAttributeCollection tac, HnTableCellAttributeCollection tcac, XmlNode tblPrNode, XmlNamespaceManager nsmgr) {
            if (tblPrNode == null) {
                return;
            }
            string tmpMarginLeft = tac.MarginLeft;
            string tmpPaddingLeft = (tcac != null ? tcac.PaddingLeft : "0 pt");
            // Borders
            tac.BorderLeft = DocXTools.GetBorder(tblPrNode.SelectSingleNode(@"w:tblBorders/w:left", nsmgr), @"000000", tac.BorderLeft);
            tac.BorderTop = DocXTools.GetBorder(tblPrNode.SelectSingleNode(@"w:tblBorders/w:top", nsmgr), @"000000", tac.BorderTop);
            tac.BorderRight = DocXTools.GetBorder(tblPrNode.SelectSingleNode(@"w:tblBorders/w:right", nsmgr), @"000000", tac.BorderRight);
            tac.BorderBottom = DocXTools.GetBorder(tblPrNode.SelectSingleNode(@"w:tblBorders/w:bottom", nsmgr), @"000000", tac.BorderBottom);
            // A null tcac is accepted; then only the table itself is updated.
            if (tcac != null) {
                tcac["insideV"] = new HnAttribute("insideV", DocXTools.GetBorder(tblPrNode.SelectSingleNode(@"w:tblBorders/w:insideV", nsmgr), @"000000", tcac["insideV"] == null ? "" : tcac["insideV"].Value));
                tcac["insideH"] = new HnAttribute("insideH", DocXTools.GetBorder(tblPrNode.SelectSingleNode(@"w:tblBorders/w:insideH", nsmgr), @"000000", tcac["insideH"] == null ? "" : tcac["insideH"].Value));
                if (tac.BorderLeft != "") {
                    tcac["tableBorderLeft"] = new HnAttribute("tableBorderLeft", tac.BorderLeft);
                }
                if (tac.BorderTop != "") {
                    tcac["tableBorderTop"] = new HnAttribute("tableBorderTop", tac.BorderTop);
                }
                if (tac.BorderRight != "") {
                    tcac["tableBorderRight"] = new HnAttribute("tableBorderRight", tac.BorderRight);
                }
                if (tac.BorderBottom != "") {
                    tcac["tableBorderBottom"] = new HnAttribute("tableBorderBottom", tac.BorderBottom);
                }
                // override
                tcac.PaddingLeft = DocXTools.GetTypedLength(tblPrNode.SelectSingleNode(@"w:tblCellMar/w:left", nsmgr), tcac.PaddingLeft);
                tcac.PaddingTop = DocXTools.GetTypedLength(tblPrNode.SelectSingleNode(@"w:tblCellMar/w:top", nsmgr), tcac.PaddingTop);
                tcac.PaddingRight = DocXTools.GetTypedLength(tblPrNode.SelectSingleNode(@"w:tblCellMar/w:right", nsmgr), tcac.PaddingRight);
                tcac.PaddingBottom = DocXTools.GetTypedLength(tblPrNode.SelectSingleNode(@"w:tblCellMar/w:bottom", nsmgr), tcac.PaddingBottom);
            }
            tac.Width = DocXTools.GetTypedLength(tblPrNode.SelectSingleNode(@"w:tblW", nsmgr), tac.Width);
            // Cell spacing is doubled: a w:tblCellSpacing of 2pt stores 4pt. An empty value leaves
            // CellSpacing unchanged.
            HnLength tmpLen = new HnLength(DocXTools.GetTypedLength(tblPrNode.SelectSingleNode(@"w:tblCellSpacing", nsmgr), ""), "pt");
            tac.CellSpacing = (tmpLen.IsEmpty ? tac.CellSpacing : new HnLength(2 * tmpLen.Number, tmpLen.Unit).ToString());
            string tmpIndent = DocXTools.GetTypedLength(tblPrNode.SelectSingleNode(@"w:tblInd", nsmgr), "");
            HnLength indent = new HnLength("0", "pt");
            HnLength padding = new HnLength("0", "pt");
            // With tblInd, the margin is the indent minus the cell left padding when both use the
            // same unit: tblInd 10pt with padding 5pt gives MarginLeft 5pt.
            if (tmpIndent != "") {
                indent = new HnLength(tmpIndent, "pt");
                padding = new HnLength((tcac != null ? tcac.PaddingLeft : "0 pt"), "pt");
                // number only, margins
                if (indent.Unit == padding.Unit) {
                    indent.Number -= padding.Number;
                }
                tac.MarginLeft = indent.ToString();
            } else if (tmpMarginLeft != "" && tcac != null && tmpPaddingLeft != tcac.PaddingLeft) {
                // Without tblInd, but with a cell left padding changed by this block, the earlier
                // margin is shifted by the change: margin 5pt, old padding 5pt and new padding 8pt
                // give 5 + 5 - 8 = 2pt.
                indent = new HnLength(tmpMarginLeft, "pt");
                padding = new HnLength(tmpPaddingLeft, "pt");
                // number only, margins
                if (indent.Unit == padding.Unit) {
                    indent.Number += padding.Number;
                }
                padding = new HnLength((tcac != null ? tcac.PaddingLeft : "0 pt"), "pt");
                // number only, margins
                if (indent.Unit == padding.Unit) {
                    indent.Number -= padding.Number;
                }
                tac.MarginLeft = indent.ToString();
            }
            if (indent.Number > 0) {
                tac.MarginLeft = indent.ToString();
            }
            tac.Align = DocXTools.AttributeValue(tblPrNode.SelectSingleNode(@"w:jc/@w:val", nsmgr), tac.Align);
            tac.BackgroundColor = DocXTools.GetBackgroundColor(tblPrNode.SelectSingleNode(@"w:shd", nsmgr), tac.BackgroundColor);
        }

        /// <summary>
        /// Applies a tcPr block to cell attributes. Each property keeps its current value when its
        /// element is absent; a null tcPr changes nothing.
        /// </summary>
        public static void FillTableCellStyle(HnTableCellAttributeCollection tcac, XmlNode tcPrNode, XmlNamespaceManager nsmgr) {
            if (tcPrNode == null) {
                return;
            }
            tcac.Width = DocXTools.GetTypedLength(tcPrNode.SelectSingleNode(@"w:tcW", nsmgr), tcac.Width);
            // vMerge yields the w:val value if present, "continue" if the element has no w:val,
            // and otherwise the current value. hMerge is read the same way, after which gridSpan,
            // when present, wins for ColSpan.
            tcac.RowSpan = DocXTools.AttributeValue(tcPrNode.SelectSingleNode(@"w:vMerge/@w:val", nsmgr), tcPrNode.SelectSingleNode(@"w:vMerge", nsmgr) != null ? "continue" : tcac.RowSpan);
            string tmpColspan = tcac.ColSpan;
            tmpColspan = DocXTools.AttributeValue(tcPrNode.SelectSingleNode(@"w:hMerge/@w:val", nsmgr), tcPrNode.SelectSingleNode(@"w:hMerge", nsmgr) != null ? "continue" : tmpColspan);
            tmpColspan = DocXTools.AttributeValue(tcPrNode.SelectSingleNode(@"w:gridSpan/@w:val", nsmgr), tmpColspan);
            tcac.ColSpan = tmpColspan;
            // Borders
            tcac.BorderLeft = DocXTools.GetBorder(tcPrNode.SelectSingleNode(@"w:tcBorders/w:left", nsmgr), @"000000", tcac.BorderLeft);
            tcac.BorderTop = DocXTools.GetBorder(tcPrNode.SelectSingleNode(@"w:tcBorders/w:top", nsmgr), @"000000", tcac.BorderTop);
            tcac.BorderRight = DocXTools.GetBorder(tcPrNode.SelectSingleNode(@"w:tcBorders/w:right", nsmgr), @"000000", tcac.BorderRight);
            tcac.BorderBottom = DocXTools.GetBorder(tcPrNode.SelectSingleNode(@"w:tcBorders/w:bottom", nsmgr), @"000000", tcac.BorderBottom);
            // Inside borders get null as the default. They are stored only when a real border
            // results, meaning not null, empty, "none" or "nil".
            string tmpInside = DocXTools.GetBorder(tcPrNode.SelectSingleNode(@"w:tcBorders/w:insideV", nsmgr), @"000000", null);
            if (tmpInside != null && tmpInside != "" && tmpInside != "none" && tmpInside != "nil") {
                tcac["insideV"] = new HnAttribute("insideV", tmpInside);
            }
            tmpInside = DocXTools.GetBorder(tcPrNode.SelectSingleNode(@"w:tcBorders/w:insideH", nsmgr), @"000000", null);
            if (tmpInside != null && tmpInside != "" && tmpInside != "none" && tmpInside != "nil") {
                tcac["insideH"] = new HnAttribute("insideH", tmpInside);
            }
            tcac.PaddingLeft = DocXTools.GetTypedLength(tcPrNode.SelectSingleNode(@"w:tcMar/w:left", nsmgr), tcac.PaddingLeft);
            tcac.PaddingTop = DocXTools.GetTypedLength(tcPrNode.SelectSingleNode(@"w:tcMar/w:top", nsmgr), tcac.PaddingTop);
            tcac.PaddingRight = DocXTools.GetTypedLength(tcPrNode.SelectSingleNode(@"w:tcMar/w:right", nsmgr), tcac.PaddingRight);
            tcac.PaddingBottom = DocXTools.GetTypedLength(tcPrNode.SelectSingleNode(@"w:tcMar/w:bottom", nsmgr), tcac.PaddingBottom);
            // "center" maps to "middle". Other w:vAlign values, or none at all, leave
            // VerticalAlign unchanged.
            switch (DocXTools.AttributeValue(tcPrNode.SelectSingleNode(@"w:vAlign/@w:val", nsmgr), null)) {
                case @"top":
                    tcac.VerticalAlign = @"top";
                    break;
                case @"center":
                    tcac.VerticalAlign = @"middle";
                    break;
                case @"bottom":
                    tcac.VerticalAlign = @"bottom";
                    break;
            }
            tcac.BackgroundColor = DocXTools.GetBackgroundColor(tcPrNode.SelectSingleNode(@"w:shd", nsmgr), tcac.BackgroundColor);
        }

        #region Xml Serialization
        /// <summary>
        /// Serialization adds nothing of its own and returns what the base styles element produces.
        /// </summary>
        public override string ToHnXml(string indent) {
            return base.ToHnXml(indent);
        }
        #endregion Xml Serialization
    }
}
