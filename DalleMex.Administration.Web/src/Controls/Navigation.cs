/*
 * Writes the navigation menu as a list, with one link per non-comment child of the configured
 * Navigation element. The entry for the current page gets class 'selected' and every other entry
 * gets 'example'.
 */
using System;
using System.Configuration;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DalleMex.Administration.Web.Configuration;

namespace DalleMex.Administration.Web.Controls {
	[ToolboxData("<{0}:Navigation runat=server></{0}:Navigation>")]
	public class Navigation : WebControl {
		public Navigation() {}

		protected override void RenderContents(HtmlTextWriter output) {
			output.Write("<div id='navigation'><ul>");

			Sections s = (Sections)ConfigurationManager.GetSection("DalleMex/Administration");
			foreach (XmlNode n in s.Navigation.ChildNodes) {
				if (n.NodeType != XmlNodeType.Comment) {
					// This is a substring test: for example, url "Users.aspx" matches
					// "/Admin/Users.aspx?id=3". An entry whose url is contained in another's can
					// be selected alongside it.
					if (this.Page.Request.Url.AbsoluteUri.IndexOf(n.Attributes["url"].Value) > -1) {
						output.Write(string.Format("<li><a class='selected' href='{0}'>{1}</a></li>",
							n.Attributes["url"].Value,
							n.Attributes["name"].Value
						));
					}
					else {
						output.Write(string.Format("<li><a class='example' href='{0}'>{1}</a></li>",
							n.Attributes["url"].Value,
							n.Attributes["name"].Value
						));
					}
				}
			}
			output.Write("</ul></div>");

			base.RenderContents(output);
		}
	}
}
