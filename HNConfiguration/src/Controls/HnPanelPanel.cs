/*
 * Hidden panel whose ID is the given id, or a random hex hash if empty, plus "Panel", with an
 * indent-based CSS class.
 */
using System.Web.UI.WebControls;

namespace HNConfiguration.Controls {

    public class HnPanelPanel : Panel {

        public HnPanelPanel(string id, HnCss hnCss) {
            this.ID = HnTools.GetPanelId(
                (id == null || id == "") ? System.Guid.NewGuid().GetHashCode().ToString("x") : id);
            this.CssClass = HnTools.GetPanelCssClass(hnCss);
            this.Style["display"] = "none";
        }
    }
}
