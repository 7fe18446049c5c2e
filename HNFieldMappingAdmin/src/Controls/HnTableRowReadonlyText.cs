using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace HNFieldMappingAdmin.Controls
{
    /// <summary>
    /// A display-only row: no id and never in edit mode, with the text placed in the base row's
    /// right cell.
    /// </summary>
    public class HnTableRowReadonlyText : HnTableRow
    {
        public HnTableRowReadonlyText(string leftText, string rightText, HnCss hnCss)
            : base(null, hnCss, leftText, false)
        {
            //  Create rightOuterSpan and set its class name.
            HtmlGenericControl rightOuterSpan = new HtmlGenericControl("span");
            rightOuterSpan.Attributes["class"] = hnCss.Css;
            HtmlGenericControl rightInnerNoBr = new HtmlGenericControl("nobr");
            HtmlGenericControl rightSpan = new HtmlGenericControl("span");
            rightSpan.Attributes["class"] = "Value";
            // Empty or null text is shown as &nbsp; so the cell does not collapse.
            rightSpan.Controls.Add(new LiteralControl(rightText == null || rightText == "" ? "&nbsp;" : rightText));
            rightInnerNoBr.Controls.Add(rightSpan);
            rightOuterSpan.Controls.Add(rightInnerNoBr);
            rightCell.Controls.Add(rightOuterSpan);
        }
    }
}
