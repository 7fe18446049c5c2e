/*
 * Prepares the start page. Page_Load sets the title to "Welcome", opens the web holding the
 * publication list named by the listName query value, keeps that web's URL for the help link, and
 * collects stylesheet links under the site collection. OnPreRender points the lHelpPage anchor at
 * that web's Pages/help.aspx, sets the imgHnSpePack image source, and writes the links into the
 * page header. Any failure in Page_Load is swallowed, leaving the fields at whatever values they
 * had reached.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Client.WebParts;
using Microsoft.SharePoint.Client.Utilities;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Administration;
using de.pta.Service.SiteUtl;
using System.Xml.XPath;
using System.Web.UI.HtmlControls;

using de.pta.Service.HNWCMS;

using org.glaforge.i18n.io;

using DalleMex.Wcms.ListView.Core;
using DalleMex.WSS.WCMS.UI;

namespace DalleMex.WSS.WCMS.Pages
{
    public partial class start : WebPartPage
    {
        /// <summary>
        /// Only a placeholder; Page_Load replaces it with the master page's "hnWpManager" control.
        /// </summary>
        private SPWebPartManager wpManager = new SPWebPartManager();
        public string pubListName = "";
        public string helpLinkUrl = "";
        public string siteCollectionUrl = "";
        public string siteCollectionServerRelativeUrl = "";
        HtmlAnchor lnkHelp = new HtmlAnchor();
        private HNBaseWebPart tools;
        private String headerVariables = "";
        System.Web.UI.HtmlControls.HtmlImage imgHnSpePack = new System.Web.UI.HtmlControls.HtmlImage();
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            tools = new HNBaseWebPart(Context);
            wpManager = (SPWebPartManager)Page.Master.FindControl("hnWpManager");
            if (this.Page != null)
            {
                this.Page.Title = "Welcome";
            }                        

            try
            {
                // listName is optional; without it pubListName stays "" and siteUrl below falls
                // back to the site collection URL.
                if (Context.Request.QueryString["listName"] != null &&  Context.Request.QueryString["listName"] != "")
                {
                    pubListName = Context.Request.QueryString["listName"];
                }

               
                
                SPSite webSite = SPContext.Current.Site;
                string url = webSite.Url;
                if (webSite != null)
                {
                   
                    string siteUrl = webSite.Url + "/" + pubListName;
                    if (pubListName.IndexOf("/") > -1)
                    {
                        siteUrl = webSite.Url + "/" + pubListName;
                    }
                    else
                    {
                        siteUrl = webSite.Url;
                    }

                    siteCollectionUrl = webSite.Url;

                    if (webSite != null)
                    {
                        // The root site collection's "/" trims to empty and is stored as ""; other
                        // server-relative paths are kept.
                        siteCollectionServerRelativeUrl = webSite.ServerRelativeUrl;
                        if (siteCollectionServerRelativeUrl.Trim(new char[] { '/' }) == "")
                        {
                            siteCollectionServerRelativeUrl = "";
                        }

                        headerVariables += "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + siteCollectionUrl + "/Intranet6/Style Library/HNWCMS/PrevNext.css\"/>";
                        headerVariables += "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + siteCollectionUrl + "/Intranet6/Style Library/HNWCMS/PublicationTOC.css\" />";
                        headerVariables += "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + siteCollectionUrl + "/Intranet6/Style Library/HNWCMS/BreadCrumb.css\" />";
                        headerVariables += "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + siteCollectionUrl + "/Intranet6/Style Library/HNWCMS/dtree/dTree.css\" />";
                        headerVariables += "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + siteCollectionUrl + "/Intranet6/Style Library/HNWCMS/portalStyle.css\" />";
                        headerVariables += "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + siteCollectionUrl + "/Intranet6/Style Library/HNWCMS/navigationStyle.css\" />";
                        headerVariables += "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + siteCollectionUrl + "/Intranet6/Style Library/HNWCMS/HNContent.css\" />";
                    }
                    // The using block disposes the web. Its SPSite, created by GetSPWeb, is
                    // disposed separately unless it is the context site, which must stay open.
                    using (SPWeb web = GetSPWeb(siteUrl))
                    {
                        helpLinkUrl = web.Url;
                        if (web.Site != SPContext.Current.Site)
                        {
                            web.Site.Dispose();
                        }
                    }
                }
            }                  
            catch
            {
            }
        }

        /// <summary>
        /// Opens the web at url through a new SPSite; if that throws, it opens a web from the
        /// current context site instead. The caller disposes the web and, in the first path, its
        /// SPSite.
        /// </summary>
        public static SPWeb GetSPWeb(String url)
        {
            SPSite oSite = null;
            try
            {
                oSite = new SPSite(url);
                return oSite.OpenWeb();
            }
            catch
            {
                oSite = SPContext.Current.Site;
                return oSite.OpenWeb("");  
            }           
        }
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ContentPlaceHolder cp = (ContentPlaceHolder)Page.Master.FindControl("PlaceHolderMain");

            if (cp != null)
            {
                lnkHelp = (System.Web.UI.HtmlControls.HtmlAnchor)cp.FindControl("lHelpPage");
                if (lnkHelp != null)
                {

                    // Avoids a double slash. If Page_Load failed before setting helpLinkUrl, it is
                    // "" and the href becomes "/Pages/help.aspx".
                    if (helpLinkUrl.EndsWith("/"))
                    {
                        lnkHelp.HRef = helpLinkUrl + "Pages/help.aspx";
                    }
                    else
                    {
                        lnkHelp.HRef = helpLinkUrl + "/Pages/help.aspx";
                    }
                }

                imgHnSpePack = (System.Web.UI.HtmlControls.HtmlImage)cp.FindControl("imgHnSpePack");
                if (imgHnSpePack != null)
                {
                    // If Page_Load failed before setting siteCollectionUrl, this becomes a
                    // root-relative path.
                    imgHnSpePack.Src = siteCollectionUrl + "/Intranet6/Style Library/HNWCMS/dtree/hnspepack.jpg";
                }
            }

            // Written even when empty, which happens when Page_Load failed before building the
            // links.
            this.Page.Header.Controls.Add(new LiteralControl(headerVariables));
            this.Page.Header.Controls.Add(new LiteralControl("\r\n"));
        }
    }
}
