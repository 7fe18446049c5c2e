/*
 * Renders the two-column home panel from the "DalleMex/Administration" configuration section. The
 * left column gets the Welcome element's content and the right column gets a captioned list of
 * links from the Links element. Both are swapped into the template's placeholders by string
 * replacement before the result is written.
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
	[ToolboxData("<{0}:Home runat=server></{0}:Home>")]
	public class Home : WebControl {
		public Home() {}

		protected override void RenderContents(HtmlTextWriter output) {
            string content = @"<div style='padding:30px'>
<table width='100%'>
    <tr>
        <td width='48%' valign='top'>
            [HtmlPlaceHolder] 
        </td>
        <td width='4%'>
        </td>
        <td width='48%' valign='top'>
            [LinksPlaceHolder] 
        </td>
    </tr>
</table>
</div>
";
            Sections s = (Sections)ConfigurationManager.GetSection("DalleMex/Administration");
            
            // The first child's InnerText is inserted as-is, so markup held in a CDATA section
            // reaches the page as HTML.
            XmlNode welcome = s.Home.SelectSingleNode("Welcome").FirstChild;
            content = content.Replace("[HtmlPlaceHolder]", welcome.InnerText);

            XmlNode link = s.Home.SelectSingleNode("Links");
            string links = string.Format("<h3>{0}</h3><ul>", link.Attributes["caption"].Value);
            foreach (XmlNode l in link.ChildNodes) {
                if (l.NodeType != XmlNodeType.Comment) {
                    links += string.Format("<li><a href='{0}'>{1}</a></li>",
                        l.Attributes["url"].Value,
                        l.Attributes["name"].Value
                    );
                }
            }
            // The closing tag is added here, so when Links has no entries the caption still shows
            // above an empty list.
            content = content.Replace("[LinksPlaceHolder]", links + "</ul>");

			output.Write(content);

			base.RenderContents(output);
		}
	}
}
