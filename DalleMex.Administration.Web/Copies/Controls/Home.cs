/*
 * Renders the administration home page as a two-column table. The left cell holds welcome HTML and
 * the right cell holds a heading with a bulleted link list. Both are read from the
 * DalleMex/Administration configuration section on every render and put into the template's
 * placeholders by string replacement. The result is written to the output in one call.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Data.SqlClient;
using DalleMex.Administration.Web.Configuration;

namespace DalleMex.Administration.Web.Controls
{
    [ToolboxData("<{0}:Home runat=server></{0}:Home>")]
    public class Home : WebControl
    {
        public Home()
        {
        }
        protected override void RenderContents(HtmlTextWriter output)
        {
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
            Sections se = (Sections)ConfigurationManager.GetSection("DalleMex/Administration");
            
            // The welcome text is the InnerText of Welcome's first child and is inserted without
            // encoding, so any markup stored there renders as HTML.
            XmlNode welcome = se.Home.SelectSingleNode("Welcome").FirstChild;
            content = content.Replace("[HtmlPlaceHolder]", welcome.InnerText);
            XmlNode links = se.Home.SelectSingleNode("Links");
            string strLinks = "<h3>" + links.Attributes["caption"].Value + "</h3><ul>";
            foreach (XmlNode n in links.ChildNodes)
            {
                 // Comment nodes are skipped because they carry no attributes, and the url and
                 // name lookups below would fail on them.
                 if(n.NodeType != XmlNodeType.Comment)
                    strLinks += string.Format("<li><a href='{0}'>{1}</a></li>", n.Attributes["url"].Value, n.Attributes["name"].Value);
            }
            content = content.Replace("[LinksPlaceHolder]", strLinks + "</ul>");
            output.Write(content);
            // Runs after the custom markup, so any child controls render below the table.
            base.RenderContents(output);
        }
    }
}
