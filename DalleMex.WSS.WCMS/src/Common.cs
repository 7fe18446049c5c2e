/*
 * Injects a script block into the page header before rendering, setting two global JavaScript
 * variables: window.currentPubId from the "pid" query-string value and a fixed
 * window.currentNavigationMode of 'toc'. OnLoad and OnPreRender each create a new HNBaseWebPart
 * from the request context and store it in the shared field. Rendering is left to the base web
 * part.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Security.Permissions;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages.Communication;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DalleMex.WSS.WCMS.UI;
using System.Web;
using System.Web.UI.WebControls.WebParts;
using System.Runtime.CompilerServices;
using DalleMex.WCMS.ListView;
namespace DalleMex.WSS.WCMS
{
    public class Common: System.Web.UI.WebControls.WebParts.WebPart
    {
        private HNBaseWebPart tools;
        public string LoadCommonScriptVars(HNBaseWebPart tools)
        {
            string url = this.Context.Request.Url.ToString();
            string scriptVars = "\r\n  <script type=\"text/javascript\">";
            // JavaScriptStringEncode escapes quotes and backslashes, so a "pid" value cannot end
            // the single-quoted literal early.
            scriptVars = scriptVars + "window.currentPubId = '" + HttpUtility.JavaScriptStringEncode(this.Context.Request.QueryString["pid"]) + "';";
            scriptVars = scriptVars + "\r\n window.currentNavigationMode = 'toc';";
            scriptVars += "</script>";
            return scriptVars;
        }
        protected override void OnPreRender(EventArgs e)
        {
            tools = new HNBaseWebPart(Context);

            if (tools != null)
            {
                string jsVariables = LoadCommonScriptVars(tools);
                // This needs a server-side page head; if Page.Header is null, this line throws.
                Page.Header.Controls.Add(new System.Web.UI.LiteralControl(jsVariables));
                // Adds a line break after the script block in the header.
                Page.Header.Controls.Add(new System.Web.UI.LiteralControl("\r\n"));
            }
                      
            base.OnPreRender(e);          
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }


        protected override void OnLoad(EventArgs e)
        {
            tools = new HNBaseWebPart(Context);
            base.OnLoad(e);
        }

    }
}
