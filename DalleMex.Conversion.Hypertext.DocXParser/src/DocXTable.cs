/*
 * Converts a WordprocessingML table node into the hypertext table model in two passes. The first
 * pass walks each w:tr and w:tc, creating one cell element per grid column and one WordMLCellInfo
 * per grid slot; every slot covered by a span or merge shares the same record. Styles are layered
 * from the table style, its wholeTable and conditional cell styles, then table, row and cell
 * properties. Column widths are then emitted in points or percent. When the table has no cell
 * spacing, a second pass moves each shared border onto one side and merges collisions, then
 * replaces cell attributes with deduplicated style classes.
 */
using System;
using System.Xml;
using DalleMex.Conversion.Hypertext.Parser;
using DalleMex.Conversion.Hypertext.Parser.AttributeTypes;

namespace DalleMex.Conversion.Hypertext.DocXParser {
    /// <summary>
    /// Builds itself from the table node as soon as it is constructed; the rows, columns and
    /// attributes members it fills are inherited from HnTableElement.
    /// </summary>
    public class DocXTable : HnTableElement {
        /// <summary>
        /// Topic context captured in the constructor: the topic exposes the style collections where
        /// new paragraph and cell styles are registered, and the shared settings hold the current
        /// paragraph, character and table style ids.
        /// </summary>
        DocXTopic docXTopic;
        DocXSettings docXSettings;
        private XmlDocument doc;
        /// <summary>
        /// Namespace manager passed to every XPath query below; it has to resolve the w prefix
        /// those queries use.
        /// </summary>
        private XmlNamespaceManager nsmgr;
        /// <summary>
        /// Resolved table style; fillCellStyleAttributes reads its conditional cell styles, so Load
        /// sets it before any row is processed.
        /// </summary>
        HnTableStyleElement tableStyle;
        /// <summary>
        /// Last cell started by a non-continuation w:tc. It outlives a single loop iteration so
        /// that a horizontal continuation or vertical merge in a later w:tc still refers to the
        /// cell that began the merge.
        /// </summary>
        HnTableCellElement currentCell;

        /// <summary>
        /// Context is captured before Load runs, because Load reads nsmgr, docXSettings and the
        /// topic's styles.
        /// </summary>
        public DocXTable(XmlNode tblNode, DocXTopic docXTopic) {
            log.Debug(">DocXTable");
            this.docXTopic = docXTopic;
            docXSettings = docXTopic.Document.docXSettings;
            doc = docXTopic.AppXmlDocument;
            nsmgr = docXTopic.xmlNamespaceManager;
            Load(tblNode);
            log.Debug("<DocXTable");
        }

        /// <summary>
        /// Cells must be created in grid order, one row.Cells entry per grid column, because the
        /// second pass indexes row.Cells by grid column. docXSettings.ParagraphStyleId is
        /// overwritten for each cell and restored in the finally block.
        /// </summary>
        internal void Load(XmlNode tblNode) {
            // A table without its own w:tblStyle uses the default table style id from the
            // settings.
            string tableStyleId = DocXTools.AttributeValue(tblNode.SelectSingleNode("w:tblPr/w:tblStyle/@w:val", nsmgr), docXSettings.TableStyleId);
            tableStyle = docXTopic.TopicElement.Styles.TableStyles[tableStyleId];

            // An unknown style id falls back to the default id; the code after this assumes that
            // style exists, since tableStyle is dereferenced without a check.
            if (tableStyle == null) {
                tableStyleId = docXSettings.TableStyleId;
                tableStyle = docXTopic.TopicElement.Styles.TableStyles[tableStyleId];
            }

            // Rows are taken directly under w:tbl or one element deeper, so rows wrapped in an
            // intermediate element are included, in document order.
            XmlNodeList wRows = tblNode.SelectNodes("./w:tr | ./*/w:tr", nsmgr);
            int rowCount = wRows.Count;
            // The column count comes from w:tblGrid rather than from the cells; the cell grid and
            // width array below are sized to it.
            XmlNodeList gridCols = tblNode.SelectNodes("w:tblGrid/w:gridCol", nsmgr);
            int columnCount = gridCols.Count;

            // With no rows or no grid columns, Load returns before touching attributes, rows or
            // columns.
            if (rowCount == 0 || columnCount == 0) return;

            double[] columnWidths = new double[columnCount];
            // Initial widths come from each gridCol's w:w attribute; a plain cell with a dxa tcW
            // can later replace its column's entry.
            for (int i = 0, n = columnCount; i < n; i++) {
                columnWidths[i] = DocXTools.AttributeDouble(gridCols[i].Attributes["w:w"], 20, 0);
            }

            // tableAttributes is a merged view of the style plus the table's own tblPr, used for
            // decisions such as CellSpacing and Width, while attributes is what the table element
            // itself carries.
            HnTableAttributeCollection tableAttributes = new HnTableAttributeCollection();
            //--- Attributes of the table org
            tableStyle.Attributes.CopyTo(tableAttributes);
            // Cell defaults start from the style's wholeTable cell style; each row starts again
            // from this collection.
            HnTableCellAttributeCollection tableCellStyleAttributes = new HnTableCellAttributeCollection();
            //--- Attributes of the table type (WholeTable)
            tableStyle.CellStyles["wholeTable"].Attributes.CopyTo(tableCellStyleAttributes);
            // tblPr
            DocXStyles.FillTableStyle(attributes, tableCellStyleAttributes, tblNode.SelectSingleNode("w:tblPr", nsmgr), nsmgr);
            // The class names the style id actually resolved, which may be the fallback id.
            attributes.Class = tableStyleId;
            // Copied after tblPr was applied, so the table's own properties are layered over the
            // style's in tableAttributes.
            attributes.CopyTo(tableAttributes, true);

            // Properties placed directly on the table node (tcPr, pPr, rPr) are folded into the
            // cell defaults.
            DocXStyles.FillTableCellStyle(tableCellStyleAttributes, tblNode.SelectSingleNode("w:tcPr", nsmgr), nsmgr);

            DocXStyles.FillParagraphStyle(tableCellStyleAttributes.ParagraphStyle, tblNode.SelectSingleNode("w:pPr", nsmgr), null, nsmgr);
            DocXStyles.FillCharacterStyle(tableCellStyleAttributes.ParagraphStyle.CharacterStyle, tblNode.SelectSingleNode("w:rPr", nsmgr), nsmgr);

            // The paragraph and character styles current in the settings when the table starts are
            // copied into the cell paragraph style, so cell text inherits the surrounding context.
            HnParagraphStyleElement paragraphStyle = docXTopic.TopicElement.Styles.ParagraphStyles[docXSettings.ParagraphStyleId];
            if (paragraphStyle != null) {
                paragraphStyle.Attributes.CopyTo(tableCellStyleAttributes.ParagraphStyle, true, true);
            }

            HnCharacterStyleElement characterStyle = docXTopic.TopicElement.Styles.CharacterStyles[docXSettings.CharacterStyleId];
            if (characterStyle != null) {
                characterStyle.Attributes.CopyTo(tableCellStyleAttributes.ParagraphStyle.CharacterStyle, true, true);
            }

            HnTableRowElement row;
            HnTableCellElement cell;
            HnTableCellAttributeCollection cellStyleAttributes = new HnTableCellAttributeCollection();
            // Record of the last started cell; a horizontal continuation adds its span to this
            // record.
            WordMLCellInfo currentWordMLCellInfo = null;
            string insideHBorder = "", insideVBorder = "";
            int startGridIndex, colspan;
            string cnfStyle, horizontalMerge, verticalMerge;
            string border;
            string cellRightBorder, cellBottomBorder;

            // One record per grid slot. Slots covered by a span or merge hold the same
            // WordMLCellInfo, so changes made through any slot, such as RowSpan or the
            // combined-border flags, are seen from all of them.
            WordMLCellInfo[,] cellInfos = new WordMLCellInfo[rowCount, columnCount];
            // True when the merged table attributes have no cell spacing; only then do the row's
            // outer borders stand in for absent cell borders and the second pass move and combine
            // shared borders.
            bool noBorders = tableAttributes.CellSpacing == "";
            //--- Save paragraph class
            string saveParaStyle = docXSettings.ParagraphStyleId;

            // Any failure inside is wrapped in HnXmlParserException, and the finally block
            // restores the paragraph style id that each cell replaces.
            try {

                for (int rowIndex = 0, n = wRows.Count; rowIndex < n; rowIndex++) {
                    XmlNode wRow = wRows[rowIndex];
                    row = new HnTableRowElement();

                    ///--------------
                    /// 1) table row style modifications:
                    ///
                    /// <w:trPr> <w:cnfStyle w:val="000000000000"/> </w:trPr>
                    /// <w:tr style='height:19pt'>
                    /// 
                    cnfStyle = DocXTools.AttributeValue(wRow.SelectSingleNode("w:trPr/w:cnfStyle/@w:val", nsmgr), "000000000000");
                    // gridBefore counts the leading grid columns this row leaves empty; gridAfter
                    // below does the same for trailing columns.
                    int gridBefore = DocXTools.AttributeInteger(wRow.SelectSingleNode("w:trPr/w:gridBefore/@w:val", nsmgr), 0);
                    row.Attributes.Height = DocXTools.GetPointLength(wRow.SelectSingleNode("w:trPr/w:trHeight/@w:val", nsmgr), 20, 2, null);

                    /// initialize cell styles with table style
                    cellStyleAttributes.Clear();
                    // Cleared first so tblPrEx overrides and cnfStyle layers from the previous row
                    // do not carry into this one.
                    tableCellStyleAttributes.CopyTo(cellStyleAttributes);

                    // Each outer border of the row prefers a table-level border entry in the cell
                    // defaults and falls back to the table's own border attribute.
                    string rowLeftBorder = cellStyleAttributes["tableBorderLeft"] == null ? attributes.BorderLeft : cellStyleAttributes["tableBorderLeft"].Value;
                    string rowTopBorder = cellStyleAttributes["tableBorderTop"] == null ? attributes.BorderTop : cellStyleAttributes["tableBorderTop"].Value;
                    string rowRightBorder = cellStyleAttributes["tableBorderRight"] == null ? attributes.BorderRight : cellStyleAttributes["tableBorderRight"].Value;
                    string rowBottomBorder = cellStyleAttributes["tableBorderBottom"] == null ? attributes.BorderBottom : cellStyleAttributes["tableBorderBottom"].Value;

                    /// 2) individual table border modifications:
                    /// <w:trPr> <w:cnfStyle w:val="001000000000"/> </w:trPr>
                    /// <w:tr style='page-break-inside:avoid;height:19pt'>
                    /// <w:tblPrEx>
                    ///     <w:tblBorders>
                    ///                 <w:top w:val="nil"/>
                    ///                 <w:left w:val="nil"/>
                    ///                 <w:bottom w:val="nil"/>
                    ///                 <w:right w:val="nil"/>
                    ///                 <w:insideH w:val="nil"/>
                    ///                 <w:insideV w:val="nil"/>
                    ///     </w:tblBorders>
                    /// </w:tblPrEx>

                    if (wRow.SelectSingleNode("w:tblPrEx/w:tblBorders", nsmgr) != null) {
                        // Table property exceptions change the outer borders for this row only; a
                        // side the exception omits keeps its previous value, and 000000 is passed
                        // as the default color.
                        XmlNode tblBorders = wRows[rowIndex].SelectSingleNode("w:tblPrEx/w:tblBorders", nsmgr);
                        rowLeftBorder = DocXTools.GetBorder(tblBorders.SelectSingleNode("w:left", nsmgr), "000000", rowLeftBorder);
                        rowTopBorder = DocXTools.GetBorder(tblBorders.SelectSingleNode("w:top", nsmgr), "000000", rowTopBorder);
                        rowRightBorder = DocXTools.GetBorder(tblBorders.SelectSingleNode("w:right", nsmgr), "000000", rowRightBorder);
                        rowBottomBorder = DocXTools.GetBorder(tblBorders.SelectSingleNode("w:bottom", nsmgr), "000000", rowBottomBorder);
                        // insideV and insideH have no equivalent attribute in hnml, so they are kept as plain attributes
                        border = DocXTools.GetBorder(tblBorders.SelectSingleNode("w:insideV", nsmgr), "000000", null);
                        if (border != null)
                            cellStyleAttributes["insideV"] = new HnAttribute("insideV", border);
                        border = DocXTools.GetBorder(tblBorders.SelectSingleNode("w:insideH", nsmgr), "000000", null);
                        if (border != null)
                            cellStyleAttributes["insideH"] = new HnAttribute("insideH", border);
                    }

                    // The row's conditional formatting mask is layered over the row defaults
                    // before any cell copies them.
                    fillCellStyleAttributes(cellStyleAttributes, cnfStyle);

                    // Each skipped leading grid column gets a dummy cell holding one space,
                    // keeping row.Cells aligned with the grid; these dummies are not marked
                    // Ignore, so they go through the second pass like real cells.
                    if (gridBefore > 0) {
                        for (int i = 0; i < gridBefore; i++) {
                            cell = new HnTableCellElement();
                            cell.Attributes.Add(new HnAttribute("isDummy", "1"));
                            // Don't remove this since empty cells can kill pdf creation
                            cell.Contents.Add(new HnTextNode(" "));
                            row.Cells.Add(cell);

                            currentWordMLCellInfo = new WordMLCellInfo();
                            currentWordMLCellInfo.IsDummy = true;
                            currentWordMLCellInfo.StartRowIndex = rowIndex;
                            currentWordMLCellInfo.StartColIndex = 0;
                            cellInfos[rowIndex, i] = currentWordMLCellInfo;
                        }
                    }
                    // startGridIndex is the grid column where the next w:tc begins; it advances by
                    // each cell's colspan.
                    startGridIndex = gridBefore;

                    // Cells are found up to two elements below the row, which includes cells
                    // nested in wrapper elements. At most columnCount w:tc elements are read from
                    // a row.
                    XmlNodeList cells = wRow.SelectNodes("./w:tc | ./*/w:tc | ./*/*/w:tc", nsmgr);
                    for (int i = 0, cellCount = cells.Count; i < cellCount && i < columnCount; i++) {
                        XmlNode wCell = cells[i];

                        /// 3) table cell style modifications:
                        /// <w:tc>
                        /// <w:tcPr>
                        /// <w:cnfStyle w:val="000000100000"/>
                        /// <w:tcW w:w="4968" w:type="dxa"/> 
                        ///                     <w:gridSpan w:val="8"/> 
                        ///                     <w:hMerge w:val="continue"/> 
                        ///                     <w:vMerge w:val="restart"/> 
                        /// <w:shd w:val="clear" w:color="auto" w:fill="F3F3F3"/> 
                        /// <w:tcBorders>
                        ///     <w:right w:val="nil"/>
                        /// </w:tcBorders> 
                        

                        cnfStyle = DocXTools.AttributeValue(wCell.SelectSingleNode("w:tcPr/w:cnfStyle/@w:val", nsmgr), "000000000000");
                        // A missing gridSpan means 1. For hMerge and vMerge, an element without
                        // w:val counts as continue, and an absent element leaves the value null.
                        colspan = DocXTools.AttributeInteger(wCell.SelectSingleNode("w:tcPr/w:gridSpan/@w:val", nsmgr), 1);
                        horizontalMerge = DocXTools.AttributeValue(wCell.SelectSingleNode("w:tcPr/w:hMerge/@w:val", nsmgr), wCell.SelectSingleNode("w:tcPr/w:hMerge", nsmgr) != null ? "continue" : null);
                        verticalMerge = DocXTools.AttributeValue(wCell.SelectSingleNode("w:tcPr/w:vMerge/@w:val", nsmgr), wCell.SelectSingleNode("w:tcPr/w:vMerge", nsmgr) != null ? "continue" : null);

                        // A cell that starts a merge or stands alone gets a new element and a new
                        // record at its starting grid column.
                        if (horizontalMerge != "continue") {
                            currentCell = new HnTableCellElement();
                            row.Cells.Add(currentCell);

                            currentWordMLCellInfo = new WordMLCellInfo();
                            currentWordMLCellInfo.StartRowIndex = rowIndex;
                            currentWordMLCellInfo.StartColIndex = startGridIndex;
                            currentWordMLCellInfo.ColSpan = colspan;
                            cellInfos[rowIndex, startGridIndex] = currentWordMLCellInfo;
                        } else if (colspan > 0) {
                            currentWordMLCellInfo.ColSpan = (currentWordMLCellInfo.ColSpan + colspan);
                            HnTableCellElement dummyCell = new HnTableCellElement();
                            dummyCell.Ignore = true;
                            row.Cells.Add(dummyCell);
                            cellInfos[rowIndex, startGridIndex] = currentWordMLCellInfo;
                        }
                        // Each further grid column of a span gets an ignored placeholder pointing
                        // to the same record, keeping one row.Cells entry per grid column.
                        if (colspan > 1) {
                            for (int j = 1; j < colspan; j++) {
                                HnTableCellElement dummyCell = new HnTableCellElement();
                                dummyCell.Ignore = true;
                                row.Cells.Add(dummyCell);
                                cellInfos[rowIndex, startGridIndex + j] = currentWordMLCellInfo;
                            }
                        }
                        /// <w:vMerge w:val="continue"/>
                        if (verticalMerge != null) {
                            switch (verticalMerge) {
                                case "restart":
                                    // nothing to do since this is the initial cell 
                                    break;
                                // A vertical continuation hides the cell just created and extends
                                // the record of the cell above at the same grid column, so the row
                                // above must hold a record there. Example: restart in row 2,
                                // continue in rows 3 and 4 gives that record RowSpan 3.
                                case "continue":
                                    currentCell.Ignore = true;
                                    // merge in a previous cell
                                    currentWordMLCellInfo = cellInfos[rowIndex - 1, startGridIndex];
                                    currentWordMLCellInfo.RowSpan++;
                                    cellInfos[rowIndex, startGridIndex] = currentWordMLCellInfo;
                                    break;
                            }
                        }
                        // Only an unspanned, unmerged cell with a dxa width changes its column
                        // width; widths of 0 or less are ignored, and when several rows qualify
                        // the last one processed wins.
                        if ((colspan == 1) && (horizontalMerge == null) && (verticalMerge == null)) {
                            XmlNode wCellWidth = wCell.SelectSingleNode("w:tcPr/w:tcW", nsmgr);
                            if ((wCellWidth != null) && (DocXTools.AttributeValue(wCellWidth.Attributes["w:type"], "") == "dxa")) {
                                double columnWidth = DocXTools.AttributeDouble(wCellWidth.Attributes["w:w"], 20, 0);
                                if (columnWidth > 0) {
                                    columnWidths[startGridIndex] = columnWidth;
                                }
                            }
                        }

                        // For a merged cell, the shared record receives the row defaults again
                        // from each row it covers; the cell's own cnfStyle mask and tcPr are then
                        // layered on top.
                        cellStyleAttributes.CopyTo(currentWordMLCellInfo.Attributes, false, false);

                        fillCellStyleAttributes(currentWordMLCellInfo.Attributes, cnfStyle);

                        // to set new attribute (class, height) 
                        DocXStyles.FillTableCellStyle(currentWordMLCellInfo.Attributes, wCell.SelectSingleNode("w:tcPr", nsmgr), nsmgr);
                        // insideV and insideH are read after the cell properties are applied; they
                        // serve as the fallback for any interior side the cell leaves empty.
                        insideVBorder = currentWordMLCellInfo.Attributes["insideV"] == null ? "" : currentWordMLCellInfo.Attributes["insideV"].Value;
                        insideHBorder = currentWordMLCellInfo.Attributes["insideH"] == null ? "" : currentWordMLCellInfo.Attributes["insideH"].Value;

                        // Right and bottom borders are captured before left and top are resolved,
                        // for the spanned-cell branches below.
                        cellRightBorder = currentWordMLCellInfo.Attributes.BorderRight;
                        cellBottomBorder = currentWordMLCellInfo.Attributes.BorderBottom;

                        // combine borders
                        //----  Borderlines Left
                        if (currentWordMLCellInfo.Attributes.BorderLeft != "") {
                            // Left side: an explicit cell border wins; otherwise, without cell
                            // spacing, the first w:tc of the row takes the row's outer left
                            // border; otherwise insideV applies. A side counts as present unless
                            // it is null, empty, none or nil.
                            border = currentWordMLCellInfo.Attributes.BorderLeft;
                        } else if (noBorders && (i == 0)) {
                            border = rowLeftBorder;
                        } else border = insideVBorder;
                        currentWordMLCellInfo.HasBorderLeft = (border != null) && !(border == "") && !(border == "none") && !(border == "nil");
                        currentWordMLCellInfo.Attributes.BorderLeft = border;
                        //----  Borderlines TOP
                        if (currentWordMLCellInfo.Attributes.BorderTop != "") {
                            // Top side follows the left-side order, with the row's outer top
                            // border as fallback only for the first row and insideH otherwise.
                            border = currentWordMLCellInfo.Attributes.BorderTop;
                        } else if (noBorders && (rowIndex == 0)) {
                            border = rowTopBorder;
                        } else border = insideHBorder;
                        currentWordMLCellInfo.HasBorderTop = (border != null) && !(border == "") && !(border == "none") && !(border == "nil");
                        currentWordMLCellInfo.Attributes.BorderTop = border;
                        // Combined flags start as the cell's own visibility; the second pass sets
                        // them when a neighbor's border is moved onto this edge.
                        currentWordMLCellInfo.HasCombinedBorderLeft = currentWordMLCellInfo.HasBorderLeft;
                        currentWordMLCellInfo.HasCombinedBorderTop = currentWordMLCellInfo.HasBorderTop;

                        //-----  Border RIGHT
                        if ((currentWordMLCellInfo.ColSpan > 1) && (cellRightBorder != "")) {
                            // The row's outer right border applies only when the cell ends on the
                            // last grid column, e.g. StartColIndex 2 plus ColSpan 2 in a 4-column
                            // grid; otherwise insideV is the fallback.
                            border = cellRightBorder;
                        } else if (currentWordMLCellInfo.Attributes.BorderRight != "") {
                            border = currentWordMLCellInfo.Attributes.BorderRight;
                        } else if (noBorders && (currentWordMLCellInfo.StartColIndex + currentWordMLCellInfo.ColSpan == columnCount)) {
                            border = rowRightBorder;
                        } else border = insideVBorder;
                        currentWordMLCellInfo.HasBorderRight = (border != null) && !(border == "") && !(border == "none") && !(border == "nil");
                        currentWordMLCellInfo.Attributes.BorderRight = border;

                        //-----    Border BOTTOM
                        if ((currentWordMLCellInfo.RowSpan > 1) && (cellBottomBorder != "")) {
                            // Bottom side follows the right-side order; the row's outer bottom
                            // border applies when rowIndex plus the RowSpan accumulated so far
                            // equals rowCount, else insideH.
                            border = cellBottomBorder;
                        } else if (currentWordMLCellInfo.Attributes.BorderBottom != "") {
                            border = currentWordMLCellInfo.Attributes.BorderBottom;
                        } else if (noBorders && (rowIndex + currentWordMLCellInfo.RowSpan == rowCount)) {
                            border = rowBottomBorder;
                        } else border = insideHBorder;
                        currentWordMLCellInfo.HasBorderBottom = (border != null) && !(border == "") && !(border == "none") && !(border == "nil");
                        currentWordMLCellInfo.Attributes.BorderBottom = border;

                        currentWordMLCellInfo.HasCombinedBorderRight = currentWordMLCellInfo.HasBorderRight;
                        currentWordMLCellInfo.HasCombinedBorderBottom = currentWordMLCellInfo.HasBorderBottom;


                        //--------------------- insert paragraph style for this cell

                        if (!currentCell.Ignore) {
                            // Placeholders and vertical continuations get no content or style.
                            // Justified alignment is dropped from the cell paragraph style before
                            // it is hashed.
                            if (currentWordMLCellInfo.Attributes.ParagraphStyle.Align == "justify") {
                                currentWordMLCellInfo.Attributes.ParagraphStyle.Align = "";
                            }
                            // The style name is the hex hash of the serialized paragraph style, so
                            // cells with identical styles share one entry; a style is registered
                            // only when its name is still unused.
                            string paraStyleHash = currentWordMLCellInfo.Attributes.ParagraphStyle.ToHnXml().GetHashCode().ToString("x");

                            string styleName = "cell_" + paraStyleHash;
                            if (docXTopic.TopicElement.Styles.ParagraphStyles[styleName] == null) {
                                HnParagraphStyleElement ps = new HnParagraphStyleElement(styleName);
                                currentWordMLCellInfo.Attributes.ParagraphStyle.CopyTo(ps.Attributes);
                                docXTopic.TopicElement.Styles.ParagraphStyles.Add(ps);
                            }

                            // Becomes the current paragraph style in the shared settings while
                            // this cell's content is parsed; Load restores the saved id in
                            // finally.
                            docXSettings.ParagraphStyleId = styleName;

                            if (wCell != null) {
                                // For a horizontal continuation, currentCell is still the cell
                                // that began the merge, so a continuation is parsed only when it
                                // holds runs, and its content goes into that cell.
                                if (horizontalMerge != "continue" || wCell.SelectSingleNode("*//w:r", nsmgr) != null) {
                                    new DocXBlockParser(docXTopic).Parse(wCell, currentCell.Contents);
                                }
                            }

                            // A cell is never left without content; a single space is added
                            // instead.
                            if (currentCell.Contents.Count < 1) currentCell.Contents.Add(new HnTextNode(" "));

                        }

                        // Advancing by the span makes the next w:tc start after every grid column
                        // this one covers.
                        startGridIndex = startGridIndex + colspan;
                    }




                    // Trailing dummy cells mirror the gridBefore ones, but their records carry the
                    // grid column they occupy.
                    int gridAfter = DocXTools.AttributeInteger(wRows[rowIndex].SelectSingleNode("w:trPr/w:gridAfter/@w:val", nsmgr), 0);
                    if (gridAfter > 0) {
                        for (int i = 0; i < gridAfter; i++) {
                            cell = new HnTableCellElement();
                            cell.Attributes.Add(new HnAttribute("isDummy", "1"));
                            // Don't remove this since empty cells can kill pdf creation
                            cell.Contents.Add(new HnTextNode(" "));
                            row.Cells.Add(cell);

                            currentWordMLCellInfo = new WordMLCellInfo();
                            currentWordMLCellInfo.IsDummy = true;
                            currentWordMLCellInfo.StartRowIndex = rowIndex;
                            currentWordMLCellInfo.StartColIndex = startGridIndex + i;
                            cellInfos[rowIndex, (startGridIndex + i)] = currentWordMLCellInfo;
                        }
                    }
                    rows.Add(row);
                }

                // Summed after all rows, so widths changed by plain dxa cells are included.
                double totalWidth = 0;
                for (int i = 0, n = columnCount; i < n; i++) totalWidth += columnWidths[i];

                string tableWidth = tableAttributes.Width;
                // Columns are emitted in percent when the table width ends with %, otherwise in
                // points.
                string unit = tableWidth.EndsWith("%") ? "%" : "pt";
                // A Fixed layout forces point widths and sets the table width to the sum of the
                // columns.
                if (DocXTools.AttributeValue(tblNode.SelectSingleNode("w:tblPr/w:tblLayout/@w:type", nsmgr), null) == "Fixed") {
                    unit = "pt";
                    attributes.Width = new HnLength(totalWidth, unit, 2).ToString();
                }

                for (int i = 0; i < columnCount; i++) {
                    HnTableColumnElement column = new HnTableColumnElement();
                    switch (unit) {
                        case "pt":
                            column.Attributes.Width = new HnLength(columnWidths[i], unit, 2).ToString();
                            break;
                        case "%":
                            // Each column gets its share of the total, e.g. columns of 100 and 300
                            // give 25% and 75%.
                            column.Attributes.Width = new HnLength(100 * columnWidths[i] / totalWidth, unit, 1).ToString();
                            break;
                    }

                    columns.Columns.Add(column);
                }

                // Without cell spacing the table draws no outer border of its own; the edges are
                // carried by the cell borders.
                if (noBorders) {
                    attributes.BorderLeft = "none";
                    attributes.BorderTop = "none";
                    attributes.BorderRight = "none";
                    attributes.BorderBottom = "none";
                }

                // Reused for each cell to hold the attributes that are hashed into a cell style
                // name.
                HnTableCellAttributeCollection saveCellAttributes = new HnTableCellAttributeCollection();
                // Second pass, row by row and left to right. Flags for the cells to the right and
                // below are set while visiting the current cell, before those cells are reached,
                // so this loop order is required.
                for (int rowIndex = 0; rowIndex < rowCount; rowIndex++) {
                    // maybe split on multiple lines
                    row = rows[rowIndex];
                    for (int columnIndex = 0; columnIndex < columnCount; columnIndex++) {
                        //--  Look at inline borderstyles
                        cell = row.Cells[columnIndex];
                        // Ignored placeholders are skipped, so each record's edges are handled
                        // once, at the cell where it starts, using the record's spans.
                        if (!cell.Ignore) {
                            currentWordMLCellInfo = cellInfos[rowIndex, columnIndex];
                            // The record's resolved attributes, borders included, are copied onto
                            // the cell before its borders are rewritten.
                            currentWordMLCellInfo.Attributes.CopyOnlyCellAttributesTo(cell.Attributes, false, true);
                            if (noBorders) {

                                int rowSpan = currentWordMLCellInfo.RowSpan;
                                int colSpan = currentWordMLCellInfo.ColSpan;

                                /*
                                 Processing of all borders is performed pairwise and
                                 independent of which row or collumn is examined. Due to the
                                 internal representation that concept introduces unecessay
                                 overhead, but is still easier to implement. The property
                                 combinedBorder* allows to cleanup explicit borders.
                                 possible collisions are resolved heuristically:
                                 - -1 is selected in case of equality in width
                                 - width is the primary factor, followed by style
                                 */
                                //-----  Border LEFT
                                if ((columnIndex > 0) && (currentWordMLCellInfo.HasCombinedBorderLeft)) {

                                    // When this cell has no own left border but the edge is
                                    // marked, the left neighbor's resolved right border is drawn
                                    // as this cell's left border.
                                    if (!currentWordMLCellInfo.HasBorderLeft) {
                                        row.Cells[columnIndex].Attributes.BorderLeft = cellInfos[rowIndex, columnIndex - 1].Attributes.BorderRight;
                                        //-- fix also rows
                                        if (rowSpan > 1) {
                                            // For a cell spanning several rows, the neighbors
                                            // beside it are checked; if some have a right border
                                            // and some do not, a single left border here cannot
                                            // match, so each neighbor gets its own right border
                                            // back and this cell's left border is cleared.
                                            bool acceptBorder = false;
                                            bool blockBorder = false;
                                            for (int i = rowIndex; i < rowIndex + rowSpan; i++) {
                                                bool hasBorder = cellInfos[i, (columnIndex - 1)].HasBorderRight;
                                                if (hasBorder) {
                                                    acceptBorder = true;
                                                }
                                                if (!hasBorder) {
                                                    blockBorder = true;
                                                }
                                            }
                                            if (acceptBorder) {
                                                if (blockBorder) {
                                                    for (int i = rowIndex; i < rowIndex + rowSpan; i++) {
                                                        rows[i].Cells[columnIndex - 1].Attributes.BorderRight = cellInfos[i, (columnIndex - 1)].Attributes.BorderRight;
                                                    }
                                                    row.Cells[columnIndex].Attributes.BorderLeft = "";
                                                }
                                            }
                                        }
                                    } else {
                                        // When this cell also has a left border, both sides are
                                        // merged into one with HnBorder.Combine.
                                        row.Cells[columnIndex].Attributes.BorderLeft = combineBorders(currentWordMLCellInfo.Attributes.BorderLeft, cellInfos[rowIndex, columnIndex - 1].Attributes.BorderRight);
                                    }
                                }



                                //--- fix groundlines          
                                if ((rowIndex + rowSpan) < rowCount) {
                                    // Not touching the last row: a visible bottom border marks
                                    // every cell under the span as having a top line, and this
                                    // cell's bottom is cleared, so the line is drawn once as the
                                    // top of the cells below.
                                    if (cellInfos[rowIndex, columnIndex].HasBorderBottom) {
                                        for (int i = columnIndex; i < columnIndex + colSpan; i++) {
                                            cellInfos[rowIndex + rowSpan, i].HasCombinedBorderTop = true;
                                        }
                                    }
                                    rows[rowIndex].Cells[columnIndex].Attributes.BorderBottom = "";
                                }



                                //-----    Border TOP


                                if ((rowIndex > 0) && (currentWordMLCellInfo.HasCombinedBorderTop)) {
                                    // The top edge mirrors the left edge: the upper neighbor's
                                    // bottom border is used when this cell has none, with the same
                                    // mixed-neighbor check across a column span.
                                    if (!currentWordMLCellInfo.HasBorderTop) {
                                        row.Cells[columnIndex].Attributes.BorderTop = cellInfos[rowIndex - 1, columnIndex].Attributes.BorderBottom;
                                        //-- fix collision and columns                                        
                                        if (colSpan > 1) {
                                            bool acceptBorder = false;
                                            bool blockBorder = false;
                                            for (int i = columnIndex; i < columnIndex + colSpan; i++) {
                                                bool hasBorder = cellInfos[(rowIndex - 1), i].HasBorderBottom;
                                                if (hasBorder) {
                                                    acceptBorder = true;
                                                }
                                                if (!hasBorder) {
                                                    blockBorder = true;
                                                }
                                            }
                                            if (acceptBorder) {
                                                if (blockBorder) {
                                                    for (int i = columnIndex; i < columnIndex + colSpan; i++) {
                                                        rows[(rowIndex - 1)].Cells[i].Attributes.BorderBottom = cellInfos[(rowIndex - 1), i].Attributes.BorderBottom;
                                                    }
                                                    row.Cells[columnIndex].Attributes.BorderTop = "";
                                                }
                                            }
                                        }
                                    } else {
                                        // When this cell also has a top border, both sides are
                                        // merged into one.
                                        row.Cells[columnIndex].Attributes.BorderTop = combineBorders(currentWordMLCellInfo.Attributes.BorderTop, cellInfos[rowIndex - 1, columnIndex].Attributes.BorderBottom);
                                    }
                                }



                                //-----  Border RIGHT
                                //---- fix righ hand multiple bordered cells
                                if ((columnIndex + colSpan) < columnCount) {
                                    // Not touching the last column: a visible right border marks
                                    // the cells to the right across every spanned row, and this
                                    // cell's right is cleared so the line appears as their left
                                    // border.
                                    if (cellInfos[rowIndex, columnIndex].HasBorderRight) {
                                        for (int i = rowIndex; i < rowIndex + rowSpan; i++) {
                                            cellInfos[i, columnIndex + colSpan].HasCombinedBorderLeft = true;
                                        }
                                    }
                                    rows[rowIndex].Cells[columnIndex].Attributes.BorderRight = "";
                                }
                            }


                            // Spans are cleared before hashing so cells that differ only in span
                            // share one cell style; they are set again after the attributes are
                            // replaced by the class.
                            cell.Attributes.RowSpan = "";
                            cell.Attributes.ColSpan = "";
                            //--  Hashing cell style to avoid duplicates - 
                            //--- of course creates more files in HTMLHelp (IE)
                            //--- (but save one file in jHelp and print)
                            cell.Attributes.CopyOnlyCellAttributesTo(saveCellAttributes, false, true);
                            // Cell styles use the same hash naming as the paragraph styles, so
                            // identical attribute sets map to one registered style.
                            string cellStyleName = "cell_" + saveCellAttributes.ToHnXml().GetHashCode().ToString("x");
                            if (docXTopic.TopicElement.Styles.TableCellStyles[cellStyleName] == null) {
                                HnTableCellStyleElement tcs = new HnTableCellStyleElement(cellStyleName);

                                saveCellAttributes.CopyOnlyCellAttributesTo(tcs.Attributes, false, true);

                                docXTopic.TopicElement.Styles.TableCellStyles.Add(tcs);
                            }
                            //---   now clear the attributes
                            cell.Attributes.Clear();
                            cell.Attributes.Class = cellStyleName;
                            //---  add colspan and rowspan
                            if (1 < currentWordMLCellInfo.RowSpan) {
                                cell.Attributes.RowSpan = currentWordMLCellInfo.RowSpan.ToString();
                            }
                            if (1 < currentWordMLCellInfo.ColSpan) {
                                cell.Attributes.ColSpan = currentWordMLCellInfo.ColSpan.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Any failure while building the table surfaces as HnXmlParserException with the
                // original exception as its inner exception.
                throw new HnXmlParserException("Can not process table.", ex);
            }
            finally {
                // Runs on success and failure alike, so later content sees the paragraph style
                // that was current before the table.
                docXSettings.ParagraphStyleId = saveParaStyle;
            }
        }

        /// <summary>
        /// cnfStyle is a 12-character mask of 0 and 1. Each 1 at position i applies the table
        /// style's cell style named DocXStyles.CnfStyleIds[i], in position order; an all-zero or
        /// wrong-length mask changes nothing, and an absent conditional style is skipped. Example:
        /// 001000000000 applies only the entry at index 2.
        /// </summary>
        private void fillCellStyleAttributes(HnTableCellAttributeCollection attributes, string cnfStyle) {
            if ((cnfStyle == "000000000000") || cnfStyle.Length != 12) return;

            char[] properties = cnfStyle.ToCharArray();
            for (int i = 0; i < 12; i++) {
                if (properties[i] == '1') {
                    HnTableCellStyleElement cellStyle = tableStyle.CellStyles[DocXStyles.CnfStyleIds[i]];

                    if (cellStyle != null) {
                        cellStyle.Attributes.CopyTo(attributes, true);
                    }
                }
            }
        }

        /// <summary>
        /// Parses both border strings into HnBorder values and returns their combination as a
        /// string.
        /// </summary>
        private string combineBorders(string borderAttribute1, string borderAttribute2) {
            HnBorder border1 = new HnBorder(borderAttribute1);
            HnBorder border2 = new HnBorder(borderAttribute2);

            return border1.Combine(border2).ToString();
        }

        /// <summary>
        /// Logger for the declaring type, used for the constructor's entry and exit messages.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Per-grid-slot record kept between the two passes; merged cells share one instance.
        /// HasBorder flags tell whether the cell's own resolved side is visible; HasCombinedBorder
        /// flags tell whether any line lies on that edge, including one moved from a neighbor.
        /// </summary>
        private class WordMLCellInfo {
            public bool IsDummy;
            public int StartRowIndex;
            public int StartColIndex;
            public bool HasBorderLeft;
            public bool HasBorderTop;
            public bool HasBorderRight;
            public bool HasBorderBottom;
            public bool HasCombinedBorderLeft;
            public bool HasCombinedBorderTop;
            public bool HasCombinedBorderRight;
            public bool HasCombinedBorderBottom;
            public string Class = "";
            /// <summary>
            /// Spans start at 1 and grow only through horizontal continuations and vertical merges.
            /// </summary>
            public int RowSpan = 1;
            public int ColSpan = 1;
            public HnTableCellAttributeCollection Attributes = new HnTableCellAttributeCollection();

            public WordMLCellInfo() {
            }

            /// <summary>
            /// Copies only the dummy flag and the spans; indexes, border flags and attributes start
            /// fresh.
            /// </summary>
            public WordMLCellInfo(WordMLCellInfo cellInfo) {
                IsDummy = cellInfo.IsDummy;
                RowSpan = cellInfo.RowSpan;
                ColSpan = cellInfo.ColSpan;
            }
        }
    }
}
