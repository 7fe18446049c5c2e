using HNConfiguration.Model;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace HNConfiguration.Controls
{
	/// <summary>
	/// HnTable represents an HTML table html element.
	/// </summary>
	public class HnTable : Table
	{
		/// <summary>
		/// Constructor that takes an id and an HnCss object.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="hnCss"></param>
		public HnTable(string id, HnCss hnCss) : this(hnCss) {
			// The table id is derived through HnTools and is not the raw id passed in.
			ID = HnTools.GetTableId(id);
		}

		/// <summary>
		/// Constructor that only takes an HnCss object.
		/// </summary>
		/// <param name="hnCss"></param>
		public HnTable(HnCss hnCss) {
			CssClass = hnCss.Css;
			// Spacing, padding and full width are fixed here; the only styling that varies is the
			// CSS class taken from hnCss.
			CellSpacing = 0;
			CellPadding = 0;
			Width = new Unit("100%");
		}
	}
}
