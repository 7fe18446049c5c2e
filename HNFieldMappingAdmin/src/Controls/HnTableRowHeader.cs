/*
 * A header table row that inserts a center cell holding an info text and can also place an
 * "Enabled" checkbox in the base row's right cell. The constructor builds the info markup and
 * keeps its Literal, so InfoText can later change the text in place. CreateEnabledCheck is a
 * separate step, and EnabledCheckBox stays null until it is called. The center cell is set to 98%
 * width and the right cell to 1%, so the info text takes the spare width.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace HNFieldMappingAdmin.Controls
{
    public class HnTableRowHeader : HnTableRow
    {
        protected TableCell centerCell;
        private Literal infoTextLiteral;
        private CheckBox enabledCheckBox;

        public TableCell CenterCell { get { return centerCell;} }
        /// <summary>
        /// Informal description text.
        /// </summary>
        public string InfoText
        {
            get { return infoTextLiteral.Text; }
            set
            {
                // Empty text is shown as &nbsp; so the cell keeps its height; the getter then
                // returns "&nbsp;" and not "".
                infoTextLiteral.Text = (value == null || value == "" ? "&nbsp;" : value);
            }
        }
        public CheckBox EnabledCheckBox { get { return enabledCheckBox; } }

        public HnTableRowHeader(string id, HnCss hnCss, string label, bool isEditMode, string infoText)
            : base(id, hnCss, label, isEditMode)
        {
            // Create center cell.
            centerCell = new TableCell();
            centerCell.CssClass = this.hnCss.IndentCss + "Center";
            HtmlGenericControl centerOuterSpan = new HtmlGenericControl("span");
            centerOuterSpan.Attributes["class"] = this.hnCss.Css;
            HtmlGenericControl centerInnerNoBr = new HtmlGenericControl("nobr");
            HtmlGenericControl centerInfoSpan = new HtmlGenericControl("span");
            // The info span's ID is derived from baseId by HnTools.
            centerInfoSpan.ID = HnTools.GetTableRowHeaderInfoId(baseId);
            centerInfoSpan.Attributes["class"] = "Info";
            // The literal is kept in a field so the InfoText setter can update the text after
            // construction.
            infoTextLiteral = new Literal(); // Pointer to text input for setting while setting value.
            // This must follow the creation of the literal, because the setter writes to it.
            InfoText = infoText;
            centerInfoSpan.Controls.Add(infoTextLiteral);
            centerInnerNoBr.Controls.Add(centerInfoSpan);
            centerOuterSpan.Controls.Add(centerInnerNoBr);
            centerCell.Controls.Add(centerOuterSpan);
            // The center cell goes in at position 2 of the row's cells.
            Cells.AddAt(2, centerCell);
            
            // Set centerCell and rightCell styles after addition to the row.
            centerCell.Attributes["style"] = "width:98%";
            rightCell.Attributes["style"] = "width:1%";
            
        }

        /// <summary>
        /// Each call creates another checkbox with the same ID and adds it to the right cell.
        /// </summary>
        public void CreateEnabledCheck(bool isEnabled, EventHandler eventHandler)
        {
            rightCell.HorizontalAlign = HorizontalAlign.Right;
            enabledCheckBox = new CheckBox();
            HtmlGenericControl rightOuterSpan = new HtmlGenericControl("span");
            rightOuterSpan.Attributes["class"] = hnCss.Css;
            HtmlGenericControl rightInnerNoBr = new HtmlGenericControl("nobr");
            enabledCheckBox.ID = baseId + "IsEnabledCheckBox";
            enabledCheckBox.Checked = isEnabled;
            enabledCheckBox.Text = "Enabled";
            // With a null handler, the checkbox still renders, but no CheckedChanged handler is
            // attached.
            if (eventHandler != null)
            {
                enabledCheckBox.CheckedChanged += eventHandler;
            }
            // Puts the "Enabled" caption to the left of the box.
            enabledCheckBox.TextAlign = TextAlign.Left;
            rightInnerNoBr.Controls.Add(enabledCheckBox);
            rightOuterSpan.Controls.Add(rightInnerNoBr);
            rightCell.Controls.Add(rightOuterSpan);
        }
    }
}
