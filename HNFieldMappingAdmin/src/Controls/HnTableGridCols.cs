/*
 * Builds a header row of placeholder cells holding non-breaking spaces. The row class is the style
 * fragment plus "Head", and each cell's class is the indent fragment plus a column role.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace HNFieldMappingAdmin.Controls {
  public class HnTableGridCols : TableRow {
    public HnTableGridCols(HnCss hnCss, bool isBody) {
      CssClass = hnCss.StyleCss+"Head";
      TableHeaderCell indentCell = new TableHeaderCell();
      indentCell.CssClass = hnCss.IndentCss+"Indent";
      indentCell.Text = "&nbsp;";
      Cells.Add(indentCell);
      TableHeaderCell leftCell = new TableHeaderCell();
      leftCell.CssClass = hnCss.IndentCss+"Left";
      leftCell.Text = "&nbsp;";
      Cells.Add(leftCell);
      // Body rows get three cells (indent, left, right); any other row adds a center cell, for
      // four. With Level1 and Heading1 the row class is "H1Head" and the cells are "L1Indent",
      // "L1Left", "L1Center" and "L1Right".
      if (isBody) {
	TableHeaderCell rightCell = new TableHeaderCell();
	rightCell.CssClass = hnCss.IndentCss+"Right";
	rightCell.Text = "&nbsp;";
	Cells.Add(rightCell);
	return;
      }
      TableHeaderCell centerCell = new TableHeaderCell();
      centerCell.CssClass = hnCss.IndentCss+"Center";
      centerCell.Text = "&nbsp;";
      Cells.Add(centerCell);
      TableHeaderCell rightCell2 = new TableHeaderCell();
      rightCell2.CssClass = hnCss.IndentCss+"Right";
      rightCell2.Text = "&nbsp;";
      Cells.Add(rightCell2);
    }
  }
}
