/*
 * Extends the base table row with a center cell holding an info text span and, on request, an
 * Enabled check box in the right cell. The constructor inserts the center cell at position 2 and
 * widens it to take most of the row. CreateEnabledCheck may be called afterwards and is the only
 * place that creates the check box.
 */
using HNConfiguration.Model;
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace HNConfiguration.Controls {
    public class HnTableRowHeader : HnTableRow {

        protected TableCell centerCell;

        private Literal infoTextLiteral;
        private CheckBox enabledCheckBox;

        public TableCell CenterCell {
            get { return centerCell; }
        }

        public string InfoText {
            get {
                return infoTextLiteral.Text;
            }
            set {
                // Null or empty becomes a non-breaking space so the cell keeps its height; the
                // getter then returns "&nbsp;", not the empty string.
                infoTextLiteral.Text = (value == null || value == "") ? "&nbsp;" : value;
            }
        }

        /// <summary>
        /// Null until CreateEnabledCheck has been called.
        /// </summary>
        public CheckBox EnabledCheckBox {
            get { return enabledCheckBox; }
        }

        public HnTableRowHeader(string id, HnCss hnCss, string label, bool isEditMode,
            string infoText)
            : base(id, hnCss, label, isEditMode) {
            centerCell = new TableCell();
            centerCell.CssClass = this.hnCss.IndentCss + "Center";

            HtmlGenericControl span;
            HtmlGenericControl nobr;
            HtmlGenericControl control;

            span = new HtmlGenericControl("span");
            span.Attributes["class"] = this.hnCss.Css;
            nobr = new HtmlGenericControl("nobr");

            control = new HtmlGenericControl("span");
            // E.g. a baseId of "Host" gives the span id "HostInfo".
            control.ID = HnTools.GetTableRowHeaderInfoId(baseId);
            control.Attributes["class"] = "Info";
            infoTextLiteral = new Literal();
            // Assigned through the property after the literal exists, so an empty info text is
            // rendered as "&nbsp;".
            InfoText = infoText;
            control.Controls.Add(infoTextLiteral);

            nobr.Controls.Add(control);
            span.Controls.Add(nobr);
            centerCell.Controls.Add(span);

            // Inserted at index 2, so it sits after the first two cells the base row added and
            // before any cell that follows them.
            Cells.AddAt(2, centerCell);

            // 98% and 1% make the center cell take the free width while the right cell shrinks to
            // its content.
            centerCell.Attributes["style"] = "width:98%";
            rightCell.Attributes["style"] = "width:1%";
        }

        public void CreateEnabledCheck(bool isEnabled, EventHandler eventHandler) {
            rightCell.HorizontalAlign = HorizontalAlign.Right;
            HtmlGenericControl span;
            HtmlGenericControl nobr;

            enabledCheckBox = new CheckBox();

            span = new HtmlGenericControl("span");
            span.Attributes["class"] = hnCss.Css;
            nobr = new HtmlGenericControl("nobr");
            // The id is baseId plus "IsEnabledCheckBox"; HnTools.ExtractEnableCheckBoxBaseId
            // removes that suffix to get baseId back.
            enabledCheckBox.ID = baseId + "IsEnabledCheckBox";
            enabledCheckBox.Checked = isEnabled;
            enabledCheckBox.Text = "Enabled";
            // Without a handler the box does not post back when changed; its state reaches the
            // server only with the next postback.
            if (eventHandler != null) {
                enabledCheckBox.AutoPostBack = true;
                enabledCheckBox.CheckedChanged += eventHandler;
            }
            enabledCheckBox.TextAlign = TextAlign.Left;
            nobr.Controls.Add(enabledCheckBox);
            span.Controls.Add(nobr);
            rightCell.Controls.Add(span);
        }
    }
}
