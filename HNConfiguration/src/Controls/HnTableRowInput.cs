/*
 * Rows that pair a label with an input area: the constructor ties the row to one attribute of an
 * element and adds an empty span to the right cell, where subclasses put their input controls.
 * Error text is held in two properties and only turned into markup at PreRender, so callers can
 * set ErrorLabel and IsErrorLabelVisible at any point before rendering.
 */
using HNConfiguration.Model;
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace HNConfiguration.Controls
{
	public abstract class HnTableRowInput : HnTableRow
	{
		protected HNElement hnElement = null;
		protected HNAttribute hnAttribute = null;
		protected HtmlGenericControl inputSpan;

		private string errorLabel;
		public string ErrorLabel {
			get {
				return errorLabel;
			}
			set {
				errorLabel = value;
			}
		}

		private bool isErrorLabelVisible;
		public bool IsErrorLabelVisible {
			get {
				return isErrorLabelVisible;
			}
			set {
				isErrorLabelVisible = value;
			}
		}

		/// <summary>
		/// With a null element the base row receives an empty id and so makes its own random one,
		/// and hnAttribute stays null; otherwise the row id comes from HnTools.CreateAttributeId
		/// with the element id and the attribute name.
		/// </summary>
		public HnTableRowInput(HNElement hnElement, string attributeName, HnCss hnCss, string label, bool isEditMode)
		 : base(hnElement == null ? "" : HnTools.CreateAttributeId(hnElement.Id, attributeName), hnCss, label, isEditMode)
		{
			this.hnElement = hnElement;
			this.hnAttribute = (hnElement == null ? null : hnElement.Attributes[attributeName]);

			inputSpan = new HtmlGenericControl("span");
			inputSpan.Attributes["class"] = hnCss.Css;
			RightCell.Controls.Add(inputSpan);
			PreRender += new EventHandler(HnTableRowInput_PreRender);
		}

		/// <summary>
		/// Makes the label editable by adding an event handler.
		/// </summary>
		/// <param name="labelId"></param>
		/// <param name="eventHandler"></param>
		public void MakeLabelEditable(string labelId, EventHandler eventHandler) {
			// Outside edit mode the left cell is left as is; in edit mode the stored label
			// (already "&nbsp;" if it was empty) becomes the text box's starting text.
			if (isEditMode) {
				leftCell.Controls.Clear();

				// create and add the left cell
				HtmlGenericControl spanLeft = new HtmlGenericControl("span");
				spanLeft.Attributes["class"] = this.hnCss.Css;

				TextBox leftTextBox = new TextBox();
				leftTextBox.ID = labelId;
				leftTextBox.CssClass = "TextLeft";
				leftTextBox.Text = label;

				if (eventHandler != null) {
					leftTextBox.AutoPostBack = true;
					leftTextBox.TextChanged += eventHandler;
				}

				spanLeft.Controls.Add(leftTextBox);
				leftCell.Controls.Add(spanLeft);
			}
		}

		private void HnTableRowInput_PreRender(object sender, EventArgs e) {
			// The error div is appended after whatever the subclass placed in inputSpan, so it
			// renders below the input, and only when all three conditions hold.
			if (isEditMode && isErrorLabelVisible &&
				errorLabel != null && errorLabel != "") {
				HtmlGenericControl errorLabelSpan = new HtmlGenericControl("div");
				errorLabelSpan.Attributes["class"] = "ErrorLabel";
				errorLabelSpan.Controls.Add(new LiteralControl(errorLabel));
				inputSpan.Controls.Add(errorLabelSpan);
			}
		}
	}
}
