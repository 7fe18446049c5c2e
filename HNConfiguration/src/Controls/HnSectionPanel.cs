using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace HNConfiguration.Controls
{
	/// <summary>
	/// Panel element for HN Administration web application.
	/// </summary>
	public class HnSectionPanel : Panel
	{
		public HnSectionPanel(string id, HnCss hnCss)
		{
			// Without an id, a random hex value from a new GUID's hash code is used. Such IDs
			// differ from one request to the next, so they cannot be relied on across postbacks.
			this.ID = HnTools.GetSectionId((id == null || id == "") ? Guid.NewGuid().GetHashCode().ToString("x") : id);
			this.CssClass = HnTools.GetSectionCssClass(hnCss);
		}
	}
}
