/*
 * Renders one boolean field of an element as a table row, choosing between an editable checkbox
 * and plain text by the edit flag passed to the base row. The base constructor runs first and sets
 * the fields each body relies on: the element, its matching attribute or null, the row id baseId,
 * and the inputSpan cell that receives the content. Every constructor reads the stored value from
 * the attribute or the element text and compares it to "true" in the same way, so the checkbox
 * state and the read-only text agree.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace HNFieldMappingAdmin.Controls
{
    /// <summary>
    /// The four constructors differ only in the row label (the attribute name or a separate label)
    /// and in whether the client click update is wired.
    /// </summary>
    public class HnTableRowCheck : HnTableRowInput
    {
        /// <summary>
        /// Stays null when the row is built in read-only mode, since only the edit branch creates
        /// it.
        /// </summary>
        private CheckBox valueCheckBox;

        /// <summary>
        /// Callers must test for null, because a read-only row exposes no checkbox.
        /// </summary>
        public CheckBox ValueCheckBox { get { return valueCheckBox; } }

        /// <summary>
        /// Passes attributeName to the base twice, so the attribute name also serves as the row
        /// label.
        /// </summary>
        public HnTableRowCheck(HNFieldMappingAdmin.Model.HNElement hnElement, string attributeName, HnCss hnCss, bool isEditMode,
            string valueLabel, string readOnlyValueTextChecked, string readOnlyValueTextUnchecked
        )
            : base(hnElement, attributeName, hnCss, attributeName, isEditMode)
        {
            if (this.isEditMode)
            {
                valueCheckBox = new CheckBox();
                // Using baseId as the control ID makes the posted form value and the client script
                // argument share one name, so each row needs its own baseId.
                valueCheckBox.ID = baseId;
                valueCheckBox.CssClass = "CheckRight";
                // The value is read from the attribute when it exists, otherwise from the element
                // text. Only the exact, case-sensitive string "true" counts as checked.
                valueCheckBox.Checked = (hnAttribute != null ? hnAttribute.Value : this.hnElement.InnerText) == "true" ? true : false;
                valueCheckBox.Text = valueLabel;
                valueCheckBox.TextAlign = TextAlign.Right;
                // The client click handler is looked up by the checkbox id, which equals baseId.
                valueCheckBox.Attributes["onclick"] = String.Format("ccUpdateCheck('{0}');", baseId);
                // Adding to inputSpan places the checkbox in the input cell that the base row
                // prepared.
                inputSpan.Controls.Add(valueCheckBox);
            }
            else
            {
                // The read-only text shows the caller's label for the checked or unchecked state.
                string value = (hnAttribute != null ? hnAttribute.Value : this.hnElement.InnerText) == "true" ? (readOnlyValueTextChecked) : (readOnlyValueTextUnchecked);
                // An empty label is shown as "false"; a null label falls through to &nbsp;.
                value = value == "" ? "false" : value;
                // The nobr wrapper keeps the shown value on one line, and the Value class styles
                // it like other read-only values.
                HtmlGenericControl innerInputNoBr = new HtmlGenericControl("nobr");
                HtmlGenericControl valueSpan = new HtmlGenericControl("span");
                valueSpan.Attributes["class"] = "Value";
                // Example: a stored "false" with an unchecked label of "" becomes "false", while a
                // null unchecked label becomes &nbsp; so the cell keeps its height.
                valueSpan.Controls.Add(new LiteralControl(value == null || value == "" ? "&nbsp;" : value));
                innerInputNoBr.Controls.Add(valueSpan);
                inputSpan.Controls.Add(innerInputNoBr);
            }
        }
        /// <summary>
        /// Behaves like the first constructor, except that the caller's label is shown instead of
        /// the attribute name.
        /// </summary>
        public HnTableRowCheck(HNFieldMappingAdmin.Model.HNElement hnElement, string attributeName, HnCss hnCss, string label, bool isEditMode,
            string valueLabel, string readOnlyValueTextChecked, string readOnlyValueTextUnchecked
        )
            : base(hnElement, attributeName, hnCss, label, isEditMode)
        {
            if (this.isEditMode)
            {
                valueCheckBox = new CheckBox();
                valueCheckBox.ID = baseId;
                valueCheckBox.CssClass = "CheckRight";
                // Example: a stored "True" or " true" is not equal to "true", so the box starts
                // unchecked.
                valueCheckBox.Checked = (hnAttribute != null ? hnAttribute.Value : this.hnElement.InnerText) == "true" ? true : false;
                valueCheckBox.Text = valueLabel;
                valueCheckBox.TextAlign = TextAlign.Right;
                valueCheckBox.Attributes["onclick"] = String.Format("ccUpdateCheck('{0}');", baseId);
                inputSpan.Controls.Add(valueCheckBox);
            }
            else
            {
                string value = (hnAttribute != null ? hnAttribute.Value : this.hnElement.InnerText) == "true" ? (readOnlyValueTextChecked) : (readOnlyValueTextUnchecked);
                value = value == "" ? "false" : value;
                HtmlGenericControl innerInputNoBr = new HtmlGenericControl("nobr");
                HtmlGenericControl valueSpan = new HtmlGenericControl("span");
                valueSpan.Attributes["class"] = "Value";
                valueSpan.Controls.Add(new LiteralControl(value == null || value == "" ? "&nbsp;" : value));
                innerInputNoBr.Controls.Add(valueSpan);
                inputSpan.Controls.Add(innerInputNoBr);
            }
        }
        /// <summary>
        /// Behaves like the first constructor, with enableRemoteUpdate deciding whether clicks call
        /// the client update script.
        /// </summary>
        public HnTableRowCheck(HNFieldMappingAdmin.Model.HNElement hnElement, string attributeName, HnCss hnCss, bool isEditMode,
            string valueLabel, string readOnlyValueTextChecked, string readOnlyValueTextUnchecked, bool enableRemoteUpdate
        )
            : base(hnElement, attributeName, hnCss, attributeName, isEditMode)
        {
            if (this.isEditMode)
            {
                valueCheckBox = new CheckBox();
                valueCheckBox.ID = baseId;
                valueCheckBox.CssClass = "CheckRight";
                // The initial checked state is computed the same way whether or not remote update
                // is enabled.
                valueCheckBox.Checked = (hnAttribute != null ? hnAttribute.Value : this.hnElement.InnerText) == "true" ? true : false;
                valueCheckBox.Text = valueLabel;
                valueCheckBox.TextAlign = TextAlign.Right;
                // Without remote update, a click only changes the checkbox locally.
                if (enableRemoteUpdate)
                {
                    valueCheckBox.Attributes["onclick"] = String.Format("ccUpdateCheck('{0}');", baseId);
                }
                inputSpan.Controls.Add(valueCheckBox);
            }
            else
            {
                // Read-only rows ignore enableRemoteUpdate, because the flag only matters in edit
                // mode.
                string value = (hnAttribute != null ? hnAttribute.Value : this.hnElement.InnerText) == "true" ? (readOnlyValueTextChecked) : (readOnlyValueTextUnchecked);
                // The swap from empty to "false" applies to whichever label was picked, so an
                // empty checked label also reads "false" for a stored "true".
                value = value == "" ? "false" : value;
                HtmlGenericControl innerInputNoBr = new HtmlGenericControl("nobr");
                HtmlGenericControl valueSpan = new HtmlGenericControl("span");
                valueSpan.Attributes["class"] = "Value";
                valueSpan.Controls.Add(new LiteralControl(value == null || value == "" ? "&nbsp;" : value));
                innerInputNoBr.Controls.Add(valueSpan);
                inputSpan.Controls.Add(innerInputNoBr);
            }
        }
        /// <summary>
        /// Combines a separate label with the remote update switch, and its behaviour covers what
        /// the other three constructors do.
        /// </summary>
        public HnTableRowCheck(HNFieldMappingAdmin.Model.HNElement hnElement, string attributeName, HnCss hnCss, string label, bool isEditMode,
            string valueLabel, string readOnlyValueTextChecked, string readOnlyValueTextUnchecked, bool enableRemoteUpdate
        )
            : base(hnElement, attributeName, hnCss, label, isEditMode)
        {
            if (this.isEditMode)
            {
                valueCheckBox = new CheckBox();
                valueCheckBox.ID = baseId;
                valueCheckBox.CssClass = "CheckRight";
                valueCheckBox.Checked = (hnAttribute != null ? hnAttribute.Value : this.hnElement.InnerText) == "true" ? true : false;
                valueCheckBox.Text = valueLabel;
                valueCheckBox.TextAlign = TextAlign.Right;
                // When the flag is false, no onclick attribute is written at all, so the rendered
                // input has no script hook.
                if (enableRemoteUpdate)
                {
                    valueCheckBox.Attributes["onclick"] = String.Format("ccUpdateCheck('{0}');", baseId);
                }
                inputSpan.Controls.Add(valueCheckBox);
            }
            else
            {
                string value = (hnAttribute != null ? hnAttribute.Value : this.hnElement.InnerText) == "true" ? (readOnlyValueTextChecked) : (readOnlyValueTextUnchecked);
                // Because this step has already replaced "", only a null label reaches the &nbsp;
                // fallback below.
                value = value == "" ? "false" : value;
                HtmlGenericControl innerInputNoBr = new HtmlGenericControl("nobr");
                HtmlGenericControl valueSpan = new HtmlGenericControl("span");
                valueSpan.Attributes["class"] = "Value";
                // The literal is inserted without HTML encoding, so any markup in the caller's
                // label text is rendered as markup.
                valueSpan.Controls.Add(new LiteralControl(value == null || value == "" ? "&nbsp;" : value));
                innerInputNoBr.Controls.Add(valueSpan);
                inputSpan.Controls.Add(innerInputNoBr);
            }
        }
    }
}
