/*
 * Provides the shared base for attribute-editing rows and the text-field row built on it.
 * HnTableRowInput ties a row to one attribute of an HNElement, adding that attribute with an empty
 * value when the element lacks it. It also adds an input span to the right cell for subclasses to
 * fill, and at PreRender it may append an error message there. HnTableRowText fills that span with
 * a TextBox in edit mode, or with the attribute value as read-only text otherwise. Its four
 * constructors differ only in whether the label is given or taken from the attribute name, and
 * whether the TextBox calls the page script ccUpdateText on change.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using HNFieldMappingAdmin.Model;

namespace HNFieldMappingAdmin.Controls
{
    public abstract class HnTableRowInput : HnTableRow
    {
        protected HtmlGenericControl inputSpan;
        protected HNElement hnElement;
        protected HNAttribute hnAttribute;
        
        /// <summary>
        /// Both error fields are read only at PreRender, so they may be set at any point after
        /// construction and before rendering.
        /// </summary>
        private string errorLabel;
        private bool isErrorLabelVisible;
        
        public string ErrorLabel
        {
        	get { return errorLabel; }
        	set { errorLabel = value; }
        }
        
        public bool IsErrorLabelVisible
        {
        	get { return isErrorLabelVisible; }
        	set { isErrorLabelVisible = value; }
        }
        
        /// <summary>
        /// A null element gives an empty ID, which the base row replaces with a generated one;
        /// otherwise HnTools.CreateAttributeId builds the ID from the element ID and attribute
        /// name.
        /// </summary>
        public HnTableRowInput(
            HNElement hnElement,
            string attributeName,
            HnCss hnCss,
            string label,
            bool isEditMode)
            : base(
                hnElement == null ? "" : HnTools.CreateAttributeId(
                    hnElement.Id,
                    attributeName),
                hnCss,
                label,
                isEditMode)
        {
            this.hnElement = hnElement;
            // An empty attributeName leaves hnAttribute null, and HnTableRowText then edits the
            // element's InnerText instead.
            if (hnElement != null && attributeName != "")
            {
                this.hnAttribute = this.hnElement.Attributes[attributeName];
                if (this.hnAttribute == null)
                {
                    // Building the row changes the model: a missing attribute is added to the
                    // element with an empty value. From here on, hnAttribute is set whenever
                    // hnElement is set and attributeName is not empty.
                    this.hnAttribute = new HNAttribute(
                        attributeName,
                        true,
                        "");
                    this.hnElement.Attributes.Add(this.hnAttribute);
                }
            }

            // All subclass content goes into this span in the right cell: the text box, the radio
            // table, the read-only value and the error message.
            this.inputSpan = new HtmlGenericControl("span");
            this.inputSpan.Attributes["class"] = hnCss.Css;
            this.rightCell.Controls.Add(this.inputSpan);
            
            this.PreRender += new EventHandler(HnTableRowInput_PreRender);
        }
        
        /// <summary>
        /// Only in edit mode: replaces the left cell's label with a TextBox that has the given ID
        /// and is prefilled with the stored label. Clearing the cell also drops the menu
        /// placeholder, so a menu button added afterwards does not appear. A non-null handler turns
        /// on AutoPostBack, so editing the text posts the page back and raises TextChanged on the
        /// server.
        /// </summary>
        public void MakeLabelEditable(string labelId, EventHandler eventHandler)
        {
            if (this.isEditMode)
            {
                this.leftCell.Controls.Clear();

                HtmlGenericControl span = new HtmlGenericControl("span");
                span.Attributes["class"] = hnCss.Css;

                TextBox valueTextBox = new TextBox();
                valueTextBox.ID = labelId;
                valueTextBox.CssClass = "TextLeft";
                valueTextBox.Text = this.label;
                if (eventHandler != null)
                {
                    valueTextBox.AutoPostBack = true;
                    valueTextBox.TextChanged += eventHandler;
                }
                span.Controls.Add(valueTextBox);
                
                this.leftCell.Controls.Add(span);
            }
        }
        
        /// <summary>
        /// Runs after the base row's PreRender handler, which was subscribed first. The message is
        /// added only in edit mode, with the visible flag set and non-empty text, and is inserted
        /// as raw markup after the input.
        /// </summary>
        void HnTableRowInput_PreRender(object sender, EventArgs e)
        {
            if (this.isEditMode && isErrorLabelVisible && errorLabel != null && errorLabel != "")
            {
                HtmlGenericControl errorLabelDiv = new HtmlGenericControl("div");
                errorLabelDiv.Attributes["class"] = "ErrorLabel";
                errorLabelDiv.Controls.Add(new LiteralControl(errorLabel));
                this.inputSpan.Controls.Add(errorLabelDiv);
            }
        }        
    }

    public class HnTableRowText : HnTableRowInput
    {
        protected TextBox valueTextBox;

        public TextBox ValueTextBox
        {
        	get { return this.valueTextBox; }
        }
        
        /// <summary>
        /// The label defaults to the attribute name, and the text box always calls ccUpdateText
        /// with the row's base ID on change.
        /// </summary>
        public HnTableRowText(
            HNElement hnElement,
            string attributeName,
            HnCss hnCss,
            bool isEditMode) : base(
                hnElement,
                attributeName,
                hnCss,
                attributeName,
                isEditMode)
        {
            if (this.isEditMode)
            {
                HtmlGenericControl valueSpan = new HtmlGenericControl("div");
                valueSpan.Attributes["class"] = "TextRight";

                this.valueTextBox = new TextBox();
                this.valueTextBox.ID = this.baseId;
                this.valueTextBox.CssClass = "TextRight";
                // In edit mode hnElement must not be null: with no attribute the box shows the
                // element's InnerText, otherwise the attribute value. The box ID is the base ID,
                // the same value passed to ccUpdateText.
                this.valueTextBox.Text = (this.hnAttribute == null ? this.hnElement.InnerText : this.hnAttribute.Value);
                this.valueTextBox.Attributes["onchange"] = string.Format(
                    "ccUpdateText('{0}');",
                    this.baseId);
                this.inputSpan.Controls.Add(this.valueTextBox);
            }
            else
            {
                HtmlGenericControl nobr = new HtmlGenericControl("nobr");
                HtmlGenericControl valueSpan = new HtmlGenericControl("span");
                valueSpan.Attributes["class"] = "Value";
                // Read-only text shows only the attribute value, never InnerText, and emits it as
                // raw markup; a null or empty value renders as a non-breaking space.
                valueSpan.Controls.Add(
                    new LiteralControl(
                        this.hnAttribute == null ||
                        this.hnAttribute.Value == null ||
                        this.hnAttribute.Value == ""
                            ? "&nbsp;"
                            : this.hnAttribute.Value));
                nobr.Controls.Add(valueSpan);

                this.inputSpan.Controls.Add(nobr);
            }
        }

        /// <summary>
        /// Same as the first constructor, but with an explicit label for the left cell.
        /// </summary>
        public HnTableRowText(
            HNElement hnElement,
            string attributeName,
            HnCss hnCss,
            string label,
            bool isEditMode) : base(
                hnElement,
                attributeName,
                hnCss,
                label,
                isEditMode)
        {
            if (this.isEditMode)
            {
                HtmlGenericControl valueSpan = new HtmlGenericControl("div");
                valueSpan.Attributes["class"] = "TextRight";

                this.valueTextBox = new TextBox();
                this.valueTextBox.ID = this.baseId;
                this.valueTextBox.CssClass = "TextRight";
                this.valueTextBox.Text = (this.hnAttribute == null ? this.hnElement.InnerText : this.hnAttribute.Value);
                this.valueTextBox.Attributes["onchange"] = string.Format(
                    "ccUpdateText('{0}');",
                    this.baseId);
                this.inputSpan.Controls.Add(this.valueTextBox);
            }
            else
            {
                HtmlGenericControl nobr = new HtmlGenericControl("nobr");
                HtmlGenericControl valueSpan = new HtmlGenericControl("span");
                valueSpan.Attributes["class"] = "Value";
                valueSpan.Controls.Add(
                    new LiteralControl(
                        this.hnAttribute == null ||
                        this.hnAttribute.Value == null ||
                        this.hnAttribute.Value == ""
                            ? "&nbsp;"
                            : this.hnAttribute.Value));
                nobr.Controls.Add(valueSpan);

                this.inputSpan.Controls.Add(nobr);
            }
        }
        
        /// <summary>
        /// With enableRemoteUpdate false the onchange attribute is left off, so editing the text
        /// runs no page script.
        /// </summary>
        public HnTableRowText(
            HNElement hnElement,
            string attributeName,
            HnCss hnCss,
            bool isEditMode,
            bool enableRemoteUpdate) : base(
                hnElement,
                attributeName,
                hnCss,
                attributeName,
                isEditMode)
        {
            if (this.isEditMode)
            {
                HtmlGenericControl valueSpan = new HtmlGenericControl("div");
                valueSpan.Attributes["class"] = "TextRight";

                this.valueTextBox = new TextBox();
                this.valueTextBox.ID = this.baseId;
                this.valueTextBox.CssClass = "TextRight";
                this.valueTextBox.Text = (this.hnAttribute == null ? this.hnElement.InnerText : this.hnAttribute.Value);
                if (enableRemoteUpdate)
                {
                    this.valueTextBox.Attributes["onchange"] = string.Format(
                        "ccUpdateText('{0}');",
                        this.baseId);
                }
                this.inputSpan.Controls.Add(this.valueTextBox);
            }
            else
            {
                HtmlGenericControl nobr = new HtmlGenericControl("nobr");
                HtmlGenericControl valueSpan = new HtmlGenericControl("span");
                valueSpan.Attributes["class"] = "Value";
                valueSpan.Controls.Add(
                    new LiteralControl(
                        this.hnAttribute == null ||
                        this.hnAttribute.Value == null ||
                        this.hnAttribute.Value == ""
                            ? "&nbsp;"
                            : this.hnAttribute.Value));
                nobr.Controls.Add(valueSpan);

                this.inputSpan.Controls.Add(nobr);
            }
        }

        /// <summary>
        /// Combines the explicit label with the optional onchange script.
        /// </summary>
        public HnTableRowText(
            HNElement hnElement,
            string attributeName,
            HnCss hnCss,
            string label,
            bool isEditMode,
            bool enableRemoteUpdate) : base(
                hnElement,
                attributeName,
                hnCss,
                label,
                isEditMode)
        {
            if (this.isEditMode)
            {
                HtmlGenericControl valueSpan = new HtmlGenericControl("div");
                valueSpan.Attributes["class"] = "TextRight";

                this.valueTextBox = new TextBox();
                this.valueTextBox.ID = this.baseId;
                this.valueTextBox.CssClass = "TextRight";
                this.valueTextBox.Text = (this.hnAttribute == null ? this.hnElement.InnerText : this.hnAttribute.Value);
                if (enableRemoteUpdate)
                {
                    this.valueTextBox.Attributes["onchange"] = string.Format(
                        "ccUpdateText('{0}');",
                        this.baseId);
                }
                this.inputSpan.Controls.Add(this.valueTextBox);
            }
            else
            {
                HtmlGenericControl nobr = new HtmlGenericControl("nobr");
                HtmlGenericControl valueSpan = new HtmlGenericControl("span");
                valueSpan.Attributes["class"] = "Value";
                valueSpan.Controls.Add(
                    new LiteralControl(
                        this.hnAttribute == null ||
                        this.hnAttribute.Value == null ||
                        this.hnAttribute.Value == ""
                            ? "&nbsp;"
                            : this.hnAttribute.Value));
                nobr.Controls.Add(valueSpan);

                this.inputSpan.Controls.Add(nobr);
            }
        }
    }
}
