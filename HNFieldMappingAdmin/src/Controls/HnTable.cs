/*
 * Builds a full-width table with zero cell spacing and padding, classed by the combined HnCss
 * string and optionally given a "table"-prefixed id.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace HNFieldMappingAdmin.Controls {
  public class HnTable : Table {
    public readonly HnCss Css;

    public HnTable(string id, HnCss hnCss) : this(hnCss) {
      ID = HnTools.GetTableId(id);
    }

    public HnTable(HnCss hnCss) {
      Css = hnCss;
      CssClass = hnCss.Css;
      CellSpacing = 0;
      CellPadding = 0;
      Width = new Unit("100%");
    }
  }
}
