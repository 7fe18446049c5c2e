/*
 * A navigation web part: OnLoad creates the helper, OnPreRender loads an HTML template into the
 * shared ctrlHtml builder and hides one of two placeholders by the mode query value, and Render
 * writes the result only when the tid and pid query values are both present.
 */
using System;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages.Communication;
using System.Text;
using DalleMex.WSS.WCMS.UI;
using System.Data.SqlClient;

namespace DalleMex.WSS.WCMS {
    /// <summary>
    /// This class encapsulates the left navigation tree that displays all of the topics within a webpart.
    /// </summary>
    [Guid("6FBAEAAC-5C65-4a65-8B3F-1F7A30C52370")]
	public class Navigation : System.Web.UI.WebControls.WebParts.WebPart {
        private HNBaseWebPart tools;
        private StringBuilder ctrlHtml = new StringBuilder();
        public string topicFileUrl = "";
      
        protected override void OnPreRender(EventArgs e) {
            base.OnPreRender(e);
            
            // BindData passes ctrlHtml to the helper, so the template must be loaded first.
            LoadCtrlHtml();
            BindData();
        }

        private void BindData() {
            
            // With mode=fullscreen the tree placeholder is hidden; any other or missing mode hides
            // the full-screen one instead.
            if (Context.Request.QueryString["mode"] != null && Context.Request.QueryString["mode"] == "fullscreen") {
                tools.HidePlaceholder(ctrlHtml, "divTreeNavigation");
            }
            else
            {
                tools.HidePlaceholder(ctrlHtml, "fullScreenNavigation");
            }


            SPSite thisSite = SPContext.Current.Site;
            {
                using (SPWeb thisWeb = thisSite.OpenWeb("/subsite/")) {
                    SPSiteDataQuery objSiteData = new SPSiteDataQuery();
                }
            }
        }

        protected override void OnLoad(EventArgs e) {
            
            // Created here because OnLoad runs before OnPreRender, where tools is first used.
            tools = new HNBaseWebPart(this.Context);
            
            base.OnLoad(e);
        }


        protected override void Render(HtmlTextWriter writer) {
            // If either tid or pid is missing, nothing is written, even though the template was
            // still loaded.
            if (this.Context.Request.QueryString["tid"] != null && this.Context.Request.QueryString["pid"] != null) {

                writer.Write(ctrlHtml.ToString());

            }

        }
        public StringBuilder LoadCtrlHtml() {
            ctrlHtml = tools.LoadControlHtml("Navigation.Navigation.htm");
            return ctrlHtml;
        }
    }
}
