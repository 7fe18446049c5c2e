/*
 * Renders the navigation list from the DalleMex/Administration configuration section on every
 * render, so configuration edits show without code changes.
 */
using System;
using System.Configuration;
using System.Xml;
using System.Web.UI;
using System.Web.UI.WebControls;
using DalleMex.Administration.Web.Configuration;

namespace DalleMex.Administration.Web.Controls
{
	[ToolboxData("<{0}:Navigation runat=server></{0}:Navigation>")]
	public class Navigation : WebControl
	{
		public Navigation()
		{
		}

		protected override void RenderContents(HtmlTextWriter output)
		{
			output.Write("<div id='navigation'><ul>");
			
			Sections nav = (Sections)ConfigurationManager.GetSection("DalleMex/Administration");
			foreach(XmlNode node in nav.Navigation.ChildNodes)
			{
				// Comment nodes are skipped, so every other child must carry url and name
				// attributes.
				if(node.NodeType != XmlNodeType.Comment)
				{
					// An entry is selected when its url occurs anywhere in the requested absolute
					// URI. For example, 'queue' matches both '/queue.aspx' and '/queuelog.aspx',
					// so more than one link can be marked selected.
					if(this.Page.Request.Url.AbsoluteUri.IndexOf(node.Attributes["url"].Value) > -1)
					{
						output.Write(String.Format("<li><a class='selected' href='{0}'>{1}</a></li>", node.Attributes["url"].Value, node.Attributes["name"].Value));
					} else {
						output.Write(String.Format("<li><a class='example' href='{0}'>{1}</a></li>", node.Attributes["url"].Value, node.Attributes["name"].Value));
					}
				}
			}

			output.Write("</ul></div>");

			base.RenderContents(output);
		}
	}
}
