/*
 * Builds the row content for one attribute of an HNElement as text. In edit mode the row gets a
 * text box, plus validators unless the pattern matches anything; otherwise it gets a read-only
 * span with the HTML-encoded value. The four constructors differ only in whether the label
 * defaults to the attribute name and whether the text box calls the client script ccUpdateText on
 * change. Each constructor body runs after the HnTableRowInput base constructor and fills the
 * inherited inputSpan using the inherited hnAttribute, baseId and isEditMode.
 */
using HNConfiguration.Model;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;


namespace HNConfiguration.Controls
{
	public class HnTableRowText : HnTableRowInput
	{
		/// <summary>
		/// Null when the row is built in view mode, because only the edit branch creates the box.
		/// </summary>
		protected TextBox valueTextBox;
		public TextBox ValueTextBox {
			get {
				return valueTextBox;
			}
		}

		/// <summary>
		/// Null in view mode and whenever the pattern, with leading ^ and trailing $ trimmed, is
		/// exactly ".*".
		/// </summary>
		protected RegularExpressionValidator validator;
		public RegularExpressionValidator Validator {
			get {
				return validator;
			}
		}

		/// <summary>
		/// Reads valueTextBox.ID, so it must run after the text box exists; it is only called from
		/// the edit branches, after the regular expression validator has been added. When the
		/// attribute's pattern allows an empty string, it adds nothing. Otherwise the required
		/// check reuses the pattern's error message and goes into the same error div.
		/// </summary>
		private void AddRequiredValidator(HtmlGenericControl spanError) {
			if (!this.hnAttribute.PatternAllowsEmptyString) {
				RequiredFieldValidator rfValidator = new RequiredFieldValidator();
				rfValidator.CssClass = "ErrorLabel";
				rfValidator.EnableClientScript = true;
				rfValidator.Display = ValidatorDisplay.Dynamic;
				rfValidator.ControlToValidate = valueTextBox.ID;
				rfValidator.ErrorMessage = HnTools.GetPatternErrorMessage(this.hnAttribute);

				spanError.Controls.Add(rfValidator);
			}
		}

		/// <summary>
		/// Uses the attribute name as the label and always wires the change handler.
		/// </summary>
		public HnTableRowText(HNElement hnElement, string attributeName, HnCss hnCss, bool isEditMode)
			: base(hnElement, attributeName, hnCss, attributeName, isEditMode) {

			if (this.isEditMode) {
				HtmlGenericControl spanRight = new HtmlGenericControl("div");
				spanRight.Attributes["class"] = "TextRight";

				valueTextBox = new TextBox();
				// The same baseId serves as the control ID, as the validators' ControlToValidate
				// and as the argument to the client-side update call, so these stay in step.
				valueTextBox.ID = baseId;
				valueTextBox.CssClass = "TextRight";
				valueTextBox.Text = this.hnAttribute.Value;
				// baseId is placed inside single quotes in the script, so the client function
				// receives the box ID as a string.
				valueTextBox.Attributes["onchange"] = String.Format("ccUpdateText('{0}');", baseId);

				inputSpan.Controls.Add(valueTextBox);

				// add error label as run-time validator, if pattern is not ^.*$
				if (this.hnAttribute.Pattern.TrimStart('^').TrimEnd('$') != ".*") {
					// TrimStart and TrimEnd remove every leading ^ and trailing $. So "^.*$", ".*"
					// and "^^.*$$" all skip validation, while "^.+$" trims to ".+" and gets
					// validators.
					HtmlGenericControl spanError = new HtmlGenericControl("div");
					spanError.Attributes["class"] = "ErrorLabel";

					validator = new RegularExpressionValidator();
					validator.CssClass = "ErrorLabel";
					validator.EnableClientScript = true;
					validator.Display = ValidatorDisplay.Dynamic;
					// ControlToValidate needs the box to have an id in the same naming container;
					// the box uses baseId.
					validator.ControlToValidate = valueTextBox.ID;
					// The attribute's raw pattern is used unchanged, anchors included.
					validator.ValidationExpression = hnAttribute.Pattern;
					validator.ErrorMessage = HnTools.GetPatternErrorMessage(this.hnAttribute);

					spanError.Controls.Add(validator);
					// Runs after the regular expression validator is added, so both messages share
					// one error div and the required message comes second.
					AddRequiredValidator(spanError);
					// The error div is appended after the text box, so any message renders next to
					// the input it checks.
					inputSpan.Controls.Add(spanError);
				}
			} else {
				// The nobr wrapper keeps the shown value on one line.
				HtmlGenericControl nobr = new HtmlGenericControl("nobr");

				HtmlGenericControl valueSpan = new HtmlGenericControl("span");
				valueSpan.Attributes["class"] = "Value";
				// A null or empty value renders as a non-breaking space so the span keeps a
				// visible cell. Any other value is HTML-encoded, so "a<b" displays literally
				// instead of being parsed as markup.
				valueSpan.Controls.Add(new LiteralControl(
					(hnAttribute == null || hnAttribute.Value == null || hnAttribute.Value == "" ? "&nbsp;" : HttpUtility.HtmlEncode(hnAttribute.Value))));
				nobr.Controls.Add(valueSpan);
				inputSpan.Controls.Add(nobr);
			}
		}

		/// <summary>
		/// Same construction as the first constructor, but with a caller-supplied label passed to
		/// the base.
		/// </summary>
		public HnTableRowText(HNElement hnElement, string attributeName, HnCss hnCss, string label, bool isEditMode)
			: base(hnElement, attributeName, hnCss, label, isEditMode) {

			if (this.isEditMode) {
				HtmlGenericControl spanRight = new HtmlGenericControl("div");
				spanRight.Attributes["class"] = "TextRight";

				valueTextBox = new TextBox();
				valueTextBox.ID = baseId;
				valueTextBox.CssClass = "TextRight";
				valueTextBox.Text = this.hnAttribute.Value;
				valueTextBox.Attributes["onchange"] = String.Format("ccUpdateText('{0}');", baseId);

				inputSpan.Controls.Add(valueTextBox);

				// add error label as run-time validator, if pattern is not ^.*$
				if (this.hnAttribute.Pattern.TrimStart('^').TrimEnd('$') != ".*") {
					HtmlGenericControl spanError = new HtmlGenericControl("div");
					spanError.Attributes["class"] = "ErrorLabel";

					validator = new RegularExpressionValidator();
					validator.CssClass = "ErrorLabel";
					validator.EnableClientScript = true;
					validator.Display = ValidatorDisplay.Dynamic;
					validator.ControlToValidate = valueTextBox.ID;
					validator.ValidationExpression = hnAttribute.Pattern;
					validator.ErrorMessage = HnTools.GetPatternErrorMessage(this.hnAttribute);
					spanError.Controls.Add(validator);

					// A regular expression validator skips empty input, so an empty value would
					// pass even a pattern that rejects it. The required validator closes that gap
					// when a pattern is set.
					AddRequiredValidator(spanError);

					inputSpan.Controls.Add(spanError);
				}
			} else {
				HtmlGenericControl nobr = new HtmlGenericControl("nobr");

				HtmlGenericControl valueSpan = new HtmlGenericControl("span");
				valueSpan.Attributes["class"] = "Value";
				valueSpan.Controls.Add(new LiteralControl(
					(hnAttribute == null || hnAttribute.Value == null || hnAttribute.Value == "" ? "&nbsp;" : HttpUtility.HtmlEncode(hnAttribute.Value))));
				nobr.Controls.Add(valueSpan);
				inputSpan.Controls.Add(nobr);
			}
		}

		/// <summary>
		/// Uses the attribute name as the label. It attaches the change handler only when
		/// enableRemoteUpdate is true.
		/// </summary>
		public HnTableRowText(HNElement hnElement, string attributeName, HnCss hnCss, bool isEditMode, bool enableRemoteUpdate)
			: base(hnElement, attributeName, hnCss, attributeName, isEditMode) {

			if (this.isEditMode) {
				HtmlGenericControl spanRight = new HtmlGenericControl("div");
				spanRight.Attributes["class"] = "TextRight";

				valueTextBox = new TextBox();
				valueTextBox.ID = baseId;
				valueTextBox.CssClass = "TextRight";
				valueTextBox.Text = this.hnAttribute.Value;
				// Without remote update, changes reach the server only on an ordinary postback.
				if (enableRemoteUpdate) {
					valueTextBox.Attributes["onchange"] = String.Format("ccUpdateText('{0}');", baseId);
				}

				inputSpan.Controls.Add(valueTextBox);

				// add error label as run-time validator, if pattern is not ^.*$
				if (this.hnAttribute.Pattern.TrimStart('^').TrimEnd('$') != ".*") {
					HtmlGenericControl spanError = new HtmlGenericControl("div");
					spanError.Attributes["class"] = "ErrorLabel";

					validator = new RegularExpressionValidator();
					validator.CssClass = "ErrorLabel";
					validator.EnableClientScript = true;
					validator.Display = ValidatorDisplay.Dynamic;
					validator.ControlToValidate = valueTextBox.ID;
					validator.ValidationExpression = hnAttribute.Pattern;
					validator.ErrorMessage = HnTools.GetPatternErrorMessage(this.hnAttribute);

					spanError.Controls.Add(validator);
					AddRequiredValidator(spanError);
					inputSpan.Controls.Add(spanError);
				}
			} else {
				HtmlGenericControl nobr = new HtmlGenericControl("nobr");

				HtmlGenericControl valueSpan = new HtmlGenericControl("span");
				valueSpan.Attributes["class"] = "Value";
				valueSpan.Controls.Add(new LiteralControl(
					(hnAttribute == null || hnAttribute.Value == null || hnAttribute.Value == "" ? "&nbsp;" : HttpUtility.HtmlEncode(hnAttribute.Value))));
				nobr.Controls.Add(valueSpan);
				inputSpan.Controls.Add(nobr);
			}
		}

		/// <summary>
		/// Caller-supplied label, with the change handler attached only when enableRemoteUpdate is
		/// true.
		/// </summary>
		public HnTableRowText(HNElement hnElement, string attributeName, HnCss hnCss, string label, bool isEditMode, bool enableRemoteUpdate)
			: base(hnElement, attributeName, hnCss, label, isEditMode) {

			if (this.isEditMode) {
				HtmlGenericControl spanRight = new HtmlGenericControl("div");
				spanRight.Attributes["class"] = "TextRight";

				valueTextBox = new TextBox();
				valueTextBox.ID = baseId;
				valueTextBox.CssClass = "TextRight";
				valueTextBox.Text = this.hnAttribute.Value;
				// When this is false, the box has no onchange attribute, and the other markup and
				// validators are built exactly as in the other constructors.
				if (enableRemoteUpdate) {
					valueTextBox.Attributes["onchange"] = String.Format("ccUpdateText('{0}');", baseId);
				}

				inputSpan.Controls.Add(valueTextBox);

				// add error label as run-time validator, if pattern is not ^.*$
				if (this.hnAttribute.Pattern.TrimStart('^').TrimEnd('$') != ".*") {
					// Created only for a restrictive pattern, so a catch-all pattern leaves no
					// empty error div in the output.
					HtmlGenericControl spanError = new HtmlGenericControl("div");
					spanError.Attributes["class"] = "ErrorLabel";

					validator = new RegularExpressionValidator();
					validator.CssClass = "ErrorLabel";
					validator.EnableClientScript = true;
					validator.Display = ValidatorDisplay.Dynamic;
					validator.ControlToValidate = valueTextBox.ID;
					validator.ValidationExpression = hnAttribute.Pattern;
					validator.ErrorMessage = HnTools.GetPatternErrorMessage(this.hnAttribute);

					spanError.Controls.Add(validator);
					// For a pattern such as "^.+$" that rejects empty input, this adds the
					// required check the regular expression check would skip for a blank box.
					AddRequiredValidator(spanError);
					inputSpan.Controls.Add(spanError);
				}
			} else {
				HtmlGenericControl nobr = new HtmlGenericControl("nobr");

				HtmlGenericControl valueSpan = new HtmlGenericControl("span");
				valueSpan.Attributes["class"] = "Value";
				// Same view-mode rendering as the other constructors, whatever enableRemoteUpdate
				// was.
				valueSpan.Controls.Add(new LiteralControl(
					(hnAttribute == null || hnAttribute.Value == null || hnAttribute.Value == "" ? "&nbsp;" : HttpUtility.HtmlEncode(hnAttribute.Value))));
				nobr.Controls.Add(valueSpan);
				inputSpan.Controls.Add(nobr);
			}
		}
	}
}
