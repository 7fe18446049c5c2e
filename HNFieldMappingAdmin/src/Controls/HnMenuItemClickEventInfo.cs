/*
 * Event arguments for a menu item click, carrying the source control's id and the clicked item,
 * both read-only after construction.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace HNFieldMappingAdmin.Controls {
  public class HnMenuItemClickEventInfo : EventArgs {
    public readonly string SourceId;
    public readonly string MenuItem;

    public HnMenuItemClickEventInfo(string sourceId, string menuItem) {
      SourceId = sourceId;
      MenuItem = menuItem;
    }
  }
}
