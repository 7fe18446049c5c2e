/*
 * Builds a row of empty header cells that sets the column layout of an HnTable, with class names
 * taken from the indent and style of the given HnCss.
 */
using System.Web.UI.WebControls;

namespace HNConfiguration.Controls {

    public class HnTableGridCols : TableRow {

        public HnTableGridCols(HnCss hnCss, bool isBody) {
            CssClass = hnCss.StyleCss + "Head";

            TableHeaderCell cell;
            cell = new TableHeaderCell();
            cell.CssClass = hnCss.IndentCss + "Indent";
            cell.Text = "&nbsp;";
            Cells.Add(cell);
            cell = new TableHeaderCell();
            cell.CssClass = hnCss.IndentCss + "Left";
            cell.Text = "&nbsp;";
            Cells.Add(cell);
            // isBody gives three cells (Indent, Left, Right); otherwise a Center cell is added
            // between Left and Right, matching rows that insert a center cell.
            if (isBody) {
                cell = new TableHeaderCell();
                cell.CssClass = hnCss.IndentCss + "Right";
                cell.Text = "&nbsp;";
                Cells.Add(cell);
            } else {
                cell = new TableHeaderCell();
                cell.CssClass = hnCss.IndentCss + "Center";
                cell.Text = "&nbsp;";
                Cells.Add(cell);
                cell = new TableHeaderCell();
                cell.CssClass = hnCss.IndentCss + "Right";
                cell.Text = "&nbsp;";
                Cells.Add(cell);
            }
        }
    }
}
