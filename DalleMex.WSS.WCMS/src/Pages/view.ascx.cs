/*
 * Prepares the list view page. Page_Load builds stylesheet links under the site collection's
 * Intranet6 Style Library and finds the HnListView web part under the master page's "hnWpManager"
 * manager. OnPreRender then writes those links into the page header. The markup is held in
 * headerVariables between the two steps, so Page_Load must run before OnPreRender.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.HtmlControls;
using org.glaforge.i18n.io;

using de.pta.Service.HNWCMS;
using de.pta.Service.SiteUtl;
using Microsoft.SharePoint.Navigation;
using System.Security.Permissions;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Taxonomy;
using System.Xml.XPath;

using DalleMex.Wcms.ListView.Core;
using DalleMex.WSS.WCMS.UI;

namespace DalleMex.WSS.WCMS.Pages
{
    public partial class view : WebPartPage
    {
        /// <summary>
        /// A fresh instance that Page_Load replaces with the page's HnListView web part when one is
        /// found.
        /// </summary>
        private HnListView listView = new HnListView();
        private SPWebPartManager wpManager = new SPWebPartManager();
        public string pubListName = "";
        public string pubId = "";
        public string topicId = "";
        private string pubTitle = "";
        private string topicTitle = "";
        private string urlDms = "";
        private string scriptVars = "";
        private String headerVariables = "";
        public string topicFileUrl = "";
        private HNBaseWebPart tools;
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            tools = new HNBaseWebPart(Context);
            wpManager = (SPWebPartManager)Page.Master.FindControl("hnWpManager");
            SPSite webSite = SPContext.Current.Site;
            String siteUrl = "";
            siteUrl = webSite.ServerRelativeUrl;
            if (siteUrl.Trim(new char[] { '/' }) == "")
            {
                siteUrl = "";
            }
            headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + webSite.Url + "/Intranet6/Style Library/HNWCMS/PrevNext.css\"/>";
            headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + webSite.Url + "/Intranet6/Style Library/HNWCMS/PublicationTOC.css\" />";
            headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + webSite.Url + "/Intranet6/Style Library/HNWCMS/BreadCrumb.css\" />";
            headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + webSite.Url + "/Intranet6/Style Library/HNWCMS/dtree/dTree.css\" />";
            headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + webSite.Url + "/Intranet6/Style Library/HNWCMS/portalStyle.css\" />";
            headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + webSite.Url + "/Intranet6/Style Library/HNWCMS/navigationStyle.css\" />";
            headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + webSite.Url + "/Intranet6/Style Library/HNWCMS/HNContent.css\" />";
            for (int i = 0; i < wpManager.Controls.Count; i++)
            {
                // The match is on exact runtime type; the last matching control wins, and with no
                // match this field keeps its own unattached instance.
                if (wpManager.Controls[i].GetType() == listView.GetType())
                {
                    listView = (HnListView)wpManager.Controls[i];
                }
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The header links are added before base.OnPreRender runs.
            this.Page.Header.Controls.Add(new LiteralControl(headerVariables));
            this.Page.Header.Controls.Add(new LiteralControl("\r\n"));
            base.OnPreRender(e);
        }
    }
}
