/*
 * A Panel for a page section; HnTools supplies its ID and CSS class, and a missing id becomes a
 * hex hash of a new Guid.
 */
using System;
using System.Web.UI.WebControls;

namespace HNFieldMappingAdmin.Controls
{
    public class HnSectionPanel : Panel
    {
        public HnSectionPanel(string id, HnCss hnCss)
            : base()
        {
            ID = HnTools.GetSectionId(id == null || id == "" ? Guid.NewGuid().GetHashCode().ToString("x") : id);
            CssClass = HnTools.GetSectionCssClass(hnCss);
        }
    }
}
