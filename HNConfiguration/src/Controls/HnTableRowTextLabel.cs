/*
 * Text rows that can show an extra caption to the right of the value, wrapped in a span whose id
 * comes from HnTools.GetTableRowTextLabelId. In edit mode the caption is placed right after the
 * value text box, which then gets the "TextLabelRight" class; otherwise it goes at the end of the
 * input span. The Literal is always created, even with no caption, so ValueTextBoxLabel is never
 * null.
 */
using HNConfiguration.Model;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace HNConfiguration.Controls
{
	public class HnTableRowTextLabel : HnTableRowText
	{
		private Literal valueTextBoxLabel;
		public Literal ValueTextBoxLabel {
			get {
				return valueTextBoxLabel;
			}
		}

		/// <summary>
		/// The attribute name doubles as the row's label.
		/// </summary>
		public HnTableRowTextLabel(HNElement hnElement, string attributeName, HnCss hnCss, bool isEditMode, string valueRightLabel)
			: base(hnElement, attributeName, hnCss, attributeName, isEditMode) {

			if (this.isEditMode) {
				valueTextBox.CssClass = "TextLabelRight";
			}

			valueTextBoxLabel = new Literal();
			if (valueRightLabel != null && valueRightLabel != "") {
				HtmlGenericControl spanLabel = new HtmlGenericControl("span");
				spanLabel.ID = HnTools.GetTableRowTextLabelId(baseId);
				spanLabel.Attributes["class"] = "TextLabelRightLabel";

				valueTextBoxLabel.Text = valueRightLabel;
				spanLabel.Controls.Add(valueTextBoxLabel);

				if (this.isEditMode) {
					// Needs valueTextBox to already have a parent; the caption is inserted just
					// after the text box, using Add when the box is the parent's last child and
					// AddAt otherwise.
					ControlCollection cc = valueTextBox.Parent.Controls;
					if (cc.IndexOf(valueTextBox) == cc.Count - 1)
						cc.Add(spanLabel);
					else
						cc.AddAt(cc.IndexOf(valueTextBox) + 1, spanLabel);
				} else {
					inputSpan.Controls.Add(spanLabel);
				}
			}
		}

		public HnTableRowTextLabel(HNElement hnElement, string attributeName, HnCss hnCss, string label, bool isEditMode, string valueRightLabel)
			: base(hnElement, attributeName, hnCss, label, isEditMode) {

			if (this.isEditMode) {
				valueTextBox.CssClass = "TextLabelRight";
			}

			valueTextBoxLabel = new Literal();
			if (valueRightLabel != null && valueRightLabel != "") {
				HtmlGenericControl spanLabel = new HtmlGenericControl("span");
				spanLabel.ID = HnTools.GetTableRowTextLabelId(baseId);
				spanLabel.Attributes["class"] = "TextLabelRightLabel";

				valueTextBoxLabel.Text = valueRightLabel;
				spanLabel.Controls.Add(valueTextBoxLabel);

				if (this.isEditMode) {
					ControlCollection cc = valueTextBox.Parent.Controls;
					if (cc.IndexOf(valueTextBox) == cc.Count - 1)
						cc.Add(spanLabel);
					else
						cc.AddAt(cc.IndexOf(valueTextBox) + 1, spanLabel);
				} else {
					inputSpan.Controls.Add(spanLabel);
				}
			}
		}

		/// <summary>
		/// Splits a millisecond count into units, showing only units above zero: "3723004" gives ms
		/// 4, s 3, m 2, h 1, so "(equals 1h 2m 3s 4ms)". Zero or a negative value gives "(equals)",
		/// and text that int.Parse rejects, including null or a value out of range, gives an empty
		/// string.
		/// </summary>
		public static string MilliSecondsInfo(string milliSeconds) {
			try {
				int total = int.Parse(milliSeconds);
				int ms = total % 1000;
				total /= 1000;
				int s = total % 60;
				total /= 60;
				int m = total % 60;
				total /= 60;
				int h = total;
				StringBuilder sb = new StringBuilder();
				sb.Append("(equals");
				if (h > 0) {
					sb.Append(" ").Append(h).Append("h");
				}
				if (m > 0) {
					sb.Append(" ").Append(m).Append("m");
				}
				if (s > 0) {
					sb.Append(" ").Append(s).Append("s");
				}
				if (ms > 0) {
					sb.Append(" ").Append(ms).Append("ms");
				}
				sb.Append(")");
				return sb.ToString();
			} catch {
				return "";
			}
		}
	}
}
