/*
 * Code-behind for a start page that points its help link at a web chosen by the listName query
 * value and adds the HNWCMS stylesheets to the page header. Page_Load does all the lookups: it
 * builds the stylesheet links into headerVariables and stores the help web's URL in helpLinkUrl.
 * OnPreRender, which runs later, writes those values into the lHelpPage anchor, the imgHnSpePack
 * image and the header. Any exception in Page_Load is swallowed, so OnPreRender works with
 * whatever values were set before the failure.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Xml.Xsl;
using System.Web.UI.HtmlControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages.Communication;
using Microsoft.SharePoint.Navigation;
using DalleMex.Wcms.ListView.Core;
using System.Web;

using DalleMex.WSS.WCMS.UI;
namespace DalleMex.WSS.WCMS.Pages
{
    public class start2 : WebPartPage
    {
        private SPWebPartManager wpManager = new SPWebPartManager();
        public string pubListName = "";
        public string helpLinkUrl = "";
        public string siteCollectionUrl = "";
        public string siteCollectionServerRelativeUrl = "";

        private HtmlAnchor lnkHelp = new HtmlAnchor();
        private HtmlImage imgHnSpePack = new HtmlImage();

        /// <summary>
        /// Collects link tags during Page_Load. They are written to the header only in OnPreRender.
        /// </summary>
        string headerVariables = "";

        private HNBaseWebPart tools;


        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {

            tools = new HNBaseWebPart(this.Context);
            this.wpManager = (SPWebPartManager)this.Page.Master.FindControl("hnWpManager");

            try
            {


                if (this.Context.Request.QueryString["listName"] != null && this.Context.Request.QueryString["listName"] != "")
                {
                    pubListName = this.Context.Request.QueryString["listName"];
                }
                SPSite current = SPContext.Current.Site;
                string url = current.Url;


                if (current != null)
                {

                    string webUrl = current.Url + "/" + pubListName;


                    // A listName containing a slash is taken as a path below the site collection;
                    // for example, sub/Pubs gives the site URL + /sub/Pubs. A plain list name
                    // resolves to the site collection's own URL.
                    if (pubListName.IndexOf("/") > -1)
                    {
                        webUrl = current.Url + "/" + pubListName;
                    }
                    else
                    {
                        webUrl = current.Url;

                    }

                    this.siteCollectionUrl = current.Url;
                    if (current != null)
                    {
                        siteCollectionServerRelativeUrl = current.ServerRelativeUrl;

                        // A root site collection has the server-relative URL /, which trims to
                        // nothing. Clearing it keeps the links below from starting with //, so
                        // they read /Style Library/HNWCMS/PrevNext.css instead.
                        if (siteCollectionServerRelativeUrl.Trim('/') == "")
                        {
                            siteCollectionServerRelativeUrl = "";
                        }

                        headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + siteCollectionServerRelativeUrl + "/Style Library/HNWCMS/PrevNext.css\"/>";
                        headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + siteCollectionServerRelativeUrl + "/Style Library/HNWCMS/PublicationTOC.css\" />";
                        headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + siteCollectionServerRelativeUrl + "/Style Library/HNWCMS/BreadCrumb.css\" />";
                        headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + siteCollectionServerRelativeUrl + "/Style Library/HNWCMS/dtree/dTree.css\" />";
                        headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + siteCollectionServerRelativeUrl + "/Style Library/HNWCMS/portalStyle.css\" />";
                        headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + siteCollectionServerRelativeUrl + "/Style Library/HNWCMS/navigationStyle.css\" />";
                        headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + siteCollectionServerRelativeUrl + "/Style Library/HNWCMS/HNContent.css\" />";

                    }


                    // Only the web's Url is kept for the help link; the web and its own site are released.
                    SPWeb oWebsite = GetSPWeb(webUrl);
                    // The site is captured before the web is disposed. It is either a new SPSite
                    // created by GetSPWeb or the context site. Only the former is disposed in
                    // finally, because the context site belongs to SharePoint.
                    SPSite oSite = oWebsite.Site;
                    try
                    {
                        helpLinkUrl = oWebsite.Url;
                    }
                    finally
                    {
                        oWebsite.Dispose();
                        if (oSite != SPContext.Current.Site)
                        {
                            oSite.Dispose();
                        }
                    }

                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// Gets the web info for the jumptTo 
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static SPWeb GetSPWeb(string url)
        {
            SPSite site = null;
            try
            {
                // The SPSite constructor finds the site collection that contains url, and
                // OpenWeb() opens the web that most closely matches that url. If either step
                // throws, the catch opens a web from the current context's site collection
                // instead. The caller disposes the returned web, and its Site unless that is the
                // context site.
                site = new SPSite(url);
                return site.OpenWeb();

            }
            catch
            {
                site = SPContext.Current.Site;
                return site.OpenWeb("");


            }

        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ContentPlaceHolder theform = (ContentPlaceHolder)this.Page.Master.FindControl("PlaceHolderMain");
            if (theform != null)
            {

                this.lnkHelp = (HtmlAnchor)theform.FindControl("lHelpPage");
                if (this.lnkHelp != null)
                {
                    // Puts exactly one slash between the web URL and the help page; for example, a
                    // web URL ending in /docs gives /docs/Pages/help.aspx.
                    if (helpLinkUrl.EndsWith("/") == true)
                    {
                        this.lnkHelp.HRef = this.helpLinkUrl + "Pages/help.aspx";
                    }
                    else
                    {
                        this.lnkHelp.HRef = this.helpLinkUrl + "/Pages/help.aspx";
                    }
                }

                // Unlike the server-relative stylesheet links, the image source uses the absolute
                // site collection URL set in Page_Load.
                this.imgHnSpePack = (HtmlImage)theform.FindControl("imgHnSpePack");
                if (this.imgHnSpePack != null)
                {
                    imgHnSpePack.Src = this.siteCollectionUrl + "/Style Library/HNWCMS/dtree/hnspepack.jpg";

                }
            }

            // If Page_Load failed before any links were built, this adds an empty literal followed
            // by a line break.
            this.Page.Header.Controls.Add(new LiteralControl(headerVariables));
            this.Page.Header.Controls.Add(new LiteralControl("\r\n"));
        }



    }
}
