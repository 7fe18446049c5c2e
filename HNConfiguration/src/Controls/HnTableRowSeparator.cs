/*
 * Turns a base table row into a visual separator. The base row is built with an empty id and label
 * outside edit mode, then each cell's content is replaced by a span classed with the indent plus
 * "Separator" that holds only a non-breaking space. The same span pattern is repeated for the
 * indent, left, center and right cells.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace HNConfiguration.Controls {

    public class HnTableRowSeparator : HnTableRow {

        protected TableCell centerCell;

        public TableCell CenterCell {
            get { return centerCell; }
        }

        public HnTableRowSeparator(HnCss hnCss)
            : base("", hnCss, "", false) {
            // Clearing first drops whatever the base constructor put in the cell, so only the
            // separator span remains.
            indentCell.Controls.Clear();
            HtmlGenericControl span = new HtmlGenericControl("span");
            span.Attributes["class"] = hnCss.Css;
            HtmlGenericControl control = new HtmlGenericControl("span");
            control.Attributes["class"] = this.hnCss.IndentCss + "Separator";
            control.Controls.Add(new LiteralControl("&nbsp;"));
            span.Controls.Add(control);
            indentCell.Controls.Add(span);

            leftCell.Controls.Clear();
            span = new HtmlGenericControl("span");
            span.Attributes["class"] = hnCss.Css;
            control = new HtmlGenericControl("span");
            control.Attributes["class"] = this.hnCss.IndentCss + "Separator";
            control.Controls.Add(new LiteralControl("&nbsp;"));
            span.Controls.Add(control);
            leftCell.Controls.Add(span);

            // The center cell is handled only when set, while the indent, left and right cells are
            // used without a check.
            if (centerCell != null) {
                centerCell.Controls.Clear();
                span = new HtmlGenericControl("span");
                span.Attributes["class"] = hnCss.Css;
                control = new HtmlGenericControl("span");
                control.Attributes["class"] = this.hnCss.IndentCss + "Separator";
                control.Controls.Add(new LiteralControl("&nbsp;"));
                span.Controls.Add(control);
                centerCell.Controls.Add(span);
            }

            rightCell.Controls.Clear();
            span = new HtmlGenericControl("span");
            span.Attributes["class"] = hnCss.Css;
            control = new HtmlGenericControl("span");
            control.Attributes["class"] = this.hnCss.IndentCss + "Separator";
            control.Controls.Add(new LiteralControl("&nbsp;"));
            span.Controls.Add(control);
            rightCell.Controls.Add(span);
        }
    }
}
