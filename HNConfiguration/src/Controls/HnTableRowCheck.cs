/*
 * Renders one boolean attribute of an element as a table-row input. In edit mode it is a checkbox
 * that is checked only when the attribute value is exactly "true"; otherwise it is a read-only
 * span showing one of two caller-supplied texts. The four constructors differ in two ways: whether
 * the row label is passed in or taken from attributeName, and whether the click script is
 * optional. Each constructor relies on baseId, hnAttribute, inputSpan and isEditMode having been
 * set by the base constructor first.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace HNConfiguration.Controls
{
	// <summary>
	/// CheckBox element for HN Administration web application.
	/// </summary>
	public class HnTableRowCheck : HnTableRowInput
	{
		/// <summary>
		/// Set only in edit mode; it stays null when the row is built read-only.
		/// </summary>
		private CheckBox valueCheckBox;

		/// <summary>
		/// Callers must check for null, since read-only rows never create the checkbox.
		/// </summary>
		public CheckBox ValueCheckBox
		{
			get
			{
				return valueCheckBox;
			}
		}


		/// <summary>
		/// Uses attributeName as the row label and always wires the click script.
		/// </summary>
		public HnTableRowCheck(HNConfiguration.Model.HNElement hnElement,
			string attributeName,
			HnCss hnCss,
			bool isEditMode,
			string valueLabel,
			string readOnlyValueTextChecked,
			string readOnlyValueTextUnchecked) : 
			base(hnElement, attributeName, hnCss, attributeName, isEditMode)
		{
			if (this.isEditMode)
			{
				valueCheckBox = new CheckBox();
				// The checkbox takes the base id, so the id passed to the click script below names
				// this very control.
				valueCheckBox.ID = baseId;
				valueCheckBox.CssClass = "CheckRight";
				// Only the exact string "true" checks the box; "True", "1", an empty string or
				// null leave it unchecked.
				valueCheckBox.Checked = (hnAttribute.Value == "true");
				valueCheckBox.Text = valueLabel;
				valueCheckBox.TextAlign = TextAlign.Right;
				// Every click calls the page script ccUpdateCheck with the checkbox id; with a
				// baseId of "Enabled" it would run ccUpdateCheck('Enabled');.
				valueCheckBox.Attributes["onclick"] = string.Format("ccUpdateCheck('{0}');", baseId);
				inputSpan.Controls.Add(valueCheckBox);
			}
			else
			{
				// Read-only mode applies the same exact "true" test to pick which of the two
				// caller texts to show.
				string selectedValue = (hnAttribute.Value == "true") ? readOnlyValueTextChecked : readOnlyValueTextUnchecked;

				// The nobr wrapper keeps the value text on one line.
				HtmlGenericControl nobr = new HtmlGenericControl("nobr");

				HtmlGenericControl span = new HtmlGenericControl("span");
				span.Attributes["class"] = "Value";
				// A null or empty text renders as &nbsp; so the value cell keeps its height.
				span.Controls.Add(new LiteralControl((selectedValue == null || selectedValue == "") ? "&nbsp;" : selectedValue));
				nobr.Controls.Add(span);

				inputSpan.Controls.Add(nobr);
			}
		}


		/// <summary>
		/// Same as the first constructor, except the row label is given separately from
		/// attributeName.
		/// </summary>
		public HnTableRowCheck(HNConfiguration.Model.HNElement hnElement,
			string attributeName,
			HnCss hnCss,
			string label,
			bool isEditMode,
			string valueLabel,
			string readOnlyValueTextChecked,
			string readOnlyValueTextUnchecked) : 
			base(hnElement, attributeName, hnCss, label, isEditMode)
		{
			if (this.isEditMode)
			{
				valueCheckBox = new CheckBox();
				valueCheckBox.ID = baseId;
				valueCheckBox.CssClass = "CheckRight";
				valueCheckBox.Checked = (hnAttribute.Value == "true");
				valueCheckBox.Text = valueLabel;
				valueCheckBox.TextAlign = TextAlign.Right;
				valueCheckBox.Attributes["onclick"] = string.Format("ccUpdateCheck('{0}');", baseId);
				inputSpan.Controls.Add(valueCheckBox);
			}
			else
			{
				string selectedValue = (hnAttribute.Value == "true") ? readOnlyValueTextChecked : readOnlyValueTextUnchecked;

				HtmlGenericControl nobr = new HtmlGenericControl("nobr");

				HtmlGenericControl span = new HtmlGenericControl("span");
				span.Attributes["class"] = "Value";
				span.Controls.Add(new LiteralControl((selectedValue == null || selectedValue == "") ? "&nbsp;" : selectedValue));
				nobr.Controls.Add(span);

				inputSpan.Controls.Add(nobr);
			}
		}

		/// <summary>
		/// Like the first constructor, but the click script is attached only when
		/// enableRemoteUpdate is true.
		/// </summary>
		public HnTableRowCheck(HNConfiguration.Model.HNElement hnElement,
			string attributeName,
			HnCss hnCss,
			bool isEditMode,
			string valueLabel,
			string readOnlyValueTextChecked,
			string readOnlyValueTextUnchecked,
			bool enableRemoteUpdate) : 
			base(hnElement, attributeName, hnCss, attributeName, isEditMode)
		{
			if (this.isEditMode)
			{
				valueCheckBox = new CheckBox();
				valueCheckBox.ID = baseId;
				valueCheckBox.CssClass = "CheckRight";
				valueCheckBox.Checked = (hnAttribute.Value == "true");
				valueCheckBox.Text = valueLabel;
				valueCheckBox.TextAlign = TextAlign.Right;

				// With the flag false the checkbox still renders and can be toggled, but clicking
				// it calls no ccUpdateCheck.
				if (enableRemoteUpdate)
				{
					valueCheckBox.Attributes["onclick"] = string.Format("ccUpdateCheck('{0}');", baseId);
				}

				inputSpan.Controls.Add(valueCheckBox);
			}
			else
			{
				string selectedValue = (hnAttribute.Value == "true") ? readOnlyValueTextChecked : readOnlyValueTextUnchecked;

				HtmlGenericControl nobr = new HtmlGenericControl("nobr");

				HtmlGenericControl span = new HtmlGenericControl("span");
				span.Attributes["class"] = "Value";
				span.Controls.Add(new LiteralControl((selectedValue == null || selectedValue == "") ? "&nbsp;" : selectedValue));
				nobr.Controls.Add(span);

				inputSpan.Controls.Add(nobr);
			}
		}


		/// <summary>
		/// Combines an explicit label with the optional click script.
		/// </summary>
		public HnTableRowCheck(HNConfiguration.Model.HNElement hnElement,
			string attributeName,
			HnCss hnCss,
			string label,
			bool isEditMode,
			string valueLabel,
			string readOnlyValueTextChecked,
			string readOnlyValueTextUnchecked,
			bool enableRemoteUpdate) : 
			base(hnElement, attributeName, hnCss, label, isEditMode)
		{
			if (this.isEditMode)
			{
				valueCheckBox = new CheckBox();
				valueCheckBox.ID = baseId;
				valueCheckBox.CssClass = "CheckRight";
				valueCheckBox.Checked = (hnAttribute.Value == "true");
				valueCheckBox.Text = valueLabel;
				valueCheckBox.TextAlign = TextAlign.Right;

				if (enableRemoteUpdate)
				{
					valueCheckBox.Attributes["onclick"] = string.Format("ccUpdateCheck('{0}');", baseId);
				}

				inputSpan.Controls.Add(valueCheckBox);
			}
			else
			{
				// The read-only branch ignores enableRemoteUpdate; the flag matters only in edit
				// mode.
				string selectedValue = (hnAttribute.Value == "true") ? readOnlyValueTextChecked : readOnlyValueTextUnchecked;

				HtmlGenericControl nobr = new HtmlGenericControl("nobr");

				HtmlGenericControl span = new HtmlGenericControl("span");
				span.Attributes["class"] = "Value";
				span.Controls.Add(new LiteralControl((selectedValue == null || selectedValue == "") ? "&nbsp;" : selectedValue));
				nobr.Controls.Add(span);

				inputSpan.Controls.Add(nobr);
			}
		}
	}
}
