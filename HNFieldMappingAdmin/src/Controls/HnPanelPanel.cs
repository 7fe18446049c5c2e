/*
 * Builds a panel hidden by display:none, whose id is the given id, or a random hex value when it
 * is null or empty, followed by "Panel".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace HNFieldMappingAdmin.Controls {
  public class HnPanelPanel : Panel { 
    public HnPanelPanel(string id, HnCss hnCss) {
      ID = HnTools.GetPanelId((id == null || id == "" ? Guid.NewGuid().GetHashCode().ToString("x") : id));
      CssClass = HnTools.GetPanelCssClass(hnCss);
      Style["display"] = "none";
    }
  }
}
