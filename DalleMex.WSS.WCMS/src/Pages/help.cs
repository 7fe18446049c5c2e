/*
 * Help page that turns the current site collection and the listName query value into one root URL,
 * then joins that root with fixed paths to set the HRef of each navigation anchor in the main
 * placeholder. Page_Load resolves the root through GetSPWeb and stores it in linkRootUrl.
 * OnPreRender reads linkRootUrl, so it depends on Page_Load having run first in the same request.
 * If anything in Page_Load fails after the web part manager lookup, linkRootUrl stays empty and
 * every link becomes root-relative. GetSPWeb opens the web for a URL and falls back to the current
 * site collection when the URL cannot be opened.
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
    /// <summary>
    /// Help page that points its navigation anchors at fixed paths under the web resolved from
    /// listName.
    /// </summary>
    public class help : WebPartPage
    {


        private SPWebPartManager wpManager = new SPWebPartManager();
        public string pubListName = "";
        /// <summary>
        /// The anchor fields start as new instances, but OnPreRender replaces each one with the
        /// FindControl result, which may be null.
        /// </summary>
        private HtmlAnchor lnkTitlePage = new HtmlAnchor();
        private HtmlAnchor lnkDatePage = new HtmlAnchor();
        private HtmlAnchor lnkStartPage = new HtmlAnchor();
        private HtmlAnchor lnkCategoryPage = new HtmlAnchor();
        private HtmlAnchor lnkChronologyPage = new HtmlAnchor();
        private HtmlAnchor lnkAuthorPage = new HtmlAnchor();
        private HtmlAnchor lnkDocLib = new HtmlAnchor();
        private HtmlAnchor lnkPublications = new HtmlAnchor();
        /// <summary>
        /// Holds the absolute URL of the current site collection, while the next field holds its
        /// server-relative path, which is empty for the root collection.
        /// </summary>
        public string siteCollectionUrl = "";
        public string siteCollectionServerRelativeUrl = "";
        /// <summary>
        /// Written only in Page_Load, from the opened web's Url, and read by every link in
        /// OnPreRender; it remains empty if GetSPWeb or anything before it throws.
        /// </summary>
        private string linkRootUrl = "";

        private HtmlAnchor lnkHelp = new HtmlAnchor();
        string headerVariables = "";

        private HNBaseWebPart tools;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {

            tools = new HNBaseWebPart(this.Context);
            // This lookup sits outside the try, so a page with no master page, or a control of
            // another type with this id, throws here instead of being swallowed.
            this.wpManager = (SPWebPartManager)this.Page.Master.FindControl("hnWpManager");

            // The empty catch below discards every exception from this block; the page still
            // renders, but with empty link roots.
            try
            {

                if (this.Page != null)
                {
                    // The title is set again in OnPreRender, so it holds even if other code
                    // changed it in between.
                    this.Page.Title = "DalleMex Help";

                }

                // An absent or empty listName leaves pubListName as "", which then takes the
                // no-slash branch and uses the site collection URL.
                if (this.Context.Request.QueryString["listName"] != null && this.Context.Request.QueryString["listName"] != "")
                {
                    pubListName = this.Context.Request.QueryString["listName"];
                }
                SPSite current = SPContext.Current.Site;
                // current is dereferenced here before the null check below, so a null site throws
                // and ends up in the swallowed catch.
                string url = current.Url;


                if (current != null)
                {

                    // This is overwritten on both branches below; only the branch taken decides
                    // the web URL.
                    string webUrl = current.Url + "/" + pubListName;


                    // For a site URL S, listName "sub/Pages" gives S/sub/Pages, while "Pages"
                    // gives S alone.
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

                        // A root collection reports "/", which trims to empty and is stored as "";
                        // a path such as "/sites/a" trims to a non-empty value and is kept as it
                        // is.
                        if (siteCollectionServerRelativeUrl.Trim('/') == "")
                        {
                            siteCollectionServerRelativeUrl = "";
                        }
                    }


                    // Only the Url of this web is used; it is disposed straight after.
                    SPWeb oWebsite = GetSPWeb(webUrl);
                    // When GetSPWeb falls back, this is the URL of the context site's web rather
                    // than the one named by listName.
                    linkRootUrl = oWebsite.Url;
                    SPSite oSite = oWebsite.Site;
                    oWebsite.Dispose();
                    // Compared by reference, so only an SPSite that GetSPWeb created is disposed;
                    // the context site stays open for the rest of the request.
                    if (oSite != SPContext.Current.Site)
                    {
                        oSite.Dispose();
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
            // The caller owns the returned web and must dispose it, and also its Site when that is
            // not the context site.
            SPSite site = null;
            try
            {
                // The SPSite constructor throws when the URL does not fall within a site
                // collection, which sends control to the fallback.
                site = new SPSite(url);
                return site.OpenWeb();

            }
            catch
            {
                // The fallback reuses the context site, which the caller must not dispose, as the
                // check in Page_Load makes sure.
                site = SPContext.Current.Site;
                // OpenWeb("") is passed an empty relative URL; the main help fallback behaves the
                // same as the parameterless call in PubInfo.
                return site.OpenWeb("");


            }

        }

        /// <summary>
        /// Runs after Page_Load, so linkRootUrl already holds its final value, or "" after a
        /// failure.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Every link below is optional: an anchor missing from the markup is simply skipped.
            ContentPlaceHolder theform = (ContentPlaceHolder)this.Page.Master.FindControl("PlaceHolderMain");
            // If PlaceHolderMain is missing, no link is set, but the page title below is still
            // applied.
            if (theform != null)
            {

                // The cast is direct, so a control with this id that is not an HtmlAnchor throws
                // InvalidCastException.
                this.lnkStartPage = (HtmlAnchor)theform.FindControl("lStartPage");
                if (this.lnkStartPage != null)
                {
                    // Each link checks for a trailing slash so that the joined URL has exactly one
                    // slash between the root and the path.
                    if (linkRootUrl.EndsWith("/") == true)
                    {
                        // With root R/, this gives R/intranet6/publications/pages/start.aspx, the
                        // same result as the else branch gives for R; with an empty root, the else
                        // branch gives /intranet6/publications/pages/start.aspx.
                        this.lnkStartPage.HRef = this.linkRootUrl + "intranet6/publications/pages/start.aspx";
                    }
                    else
                    {
                        this.lnkStartPage.HRef = this.linkRootUrl + "/intranet6/publications/pages/start.aspx";
                    }
                }

                // Unlike the other anchors, this one is held in a local variable, because no field
                // keeps it after this method.
                HtmlAnchor lnkAdminPage = (HtmlAnchor)theform.FindControl("lhnAdminPage");
                if (lnkAdminPage != null)
                {
                    if (linkRootUrl.EndsWith("/") == true)
                    {
                        // The admin link points into the _layouts path below intranet6, not into a
                        // publications page.
                        lnkAdminPage.HRef = this.linkRootUrl + "intranet6/_layouts/dallemex/HNAdminWebServices/pages/masterindex.aspx";
                    }
                    else
                    {
                        lnkAdminPage.HRef = this.linkRootUrl + "/intranet6/_layouts/dallemex/HNAdminWebServices/pages/masterindex.aspx";
                    }

                }

                this.lnkTitlePage = (HtmlAnchor)theform.FindControl("lTitlePage");
                if (this.lnkTitlePage != null)
                {
                    if (linkRootUrl.EndsWith("/") == true)
                    {
                        // toolpaneview=2 is passed unchanged on these index pages.
                        this.lnkTitlePage.HRef = this.linkRootUrl + "intranet6/publications/pages/title.aspx?toolpaneview=2";
                    }
                    else
                    {
                        this.lnkTitlePage.HRef = this.linkRootUrl + "/intranet6/publications/pages/title.aspx?toolpaneview=2";
                    }
                }

                this.lnkPublications = (HtmlAnchor)theform.FindControl("lPublications");
                if (this.lnkPublications != null)
                {
                    if (linkRootUrl.EndsWith("/") == true)
                    {
                        // This links to the Publications path itself rather than to a page inside
                        // it.
                        this.lnkPublications.HRef = this.linkRootUrl + "intranet6/Publications";
                    }
                    else
                    {
                        this.lnkPublications.HRef = this.linkRootUrl + "/intranet6/Publications";
                    }
                }
                this.lnkDocLib = (HtmlAnchor)theform.FindControl("lDocLib");
                if (this.lnkDocLib != null)
                {
                    if (linkRootUrl.EndsWith("/") == true)
                    {
                        // The document library link is a list path below DocumentLibraries, joined
                        // to the root in the same way.
                        this.lnkDocLib.HRef = this.linkRootUrl + "intranet6/DocumentLibraries/Lists/SampleDocuments";
                    }
                    else
                    {
                        this.lnkDocLib.HRef = this.linkRootUrl + "/intranet6/DocumentLibraries/Lists/SampleDocuments";
                    }
                }

                this.lnkAuthorPage = (HtmlAnchor)theform.FindControl("lAuthorPage");
                if (this.lnkAuthorPage != null)
                {
                    if (linkRootUrl.EndsWith("/") == true)
                    {
                        this.lnkAuthorPage.HRef = this.linkRootUrl + "intranet6/publications/pages/author.aspx?toolpaneview=2";
                    }
                    else
                    {
                        this.lnkAuthorPage.HRef = this.linkRootUrl + "/intranet6/publications/pages/author.aspx?toolpaneview=2";
                    }
                }

                this.lnkChronologyPage = (HtmlAnchor)theform.FindControl("lChronologyPage");
                if (this.lnkChronologyPage != null)
                {
                    if (linkRootUrl.EndsWith("/") == true)
                    {
                        this.lnkChronologyPage.HRef = this.linkRootUrl + "intranet6/publications/pages/chronology.aspx?toolpaneview=2";
                    }
                    else
                    {
                        this.lnkChronologyPage.HRef = this.linkRootUrl + "/intranet6/publications/pages/chronology.aspx?toolpaneview=2";
                    }
                }

                this.lnkCategoryPage = (HtmlAnchor)theform.FindControl("lCategoryPage");
                if (this.lnkCategoryPage != null)
                {
                    if (linkRootUrl.EndsWith("/") == true)
                    {
                        this.lnkCategoryPage.HRef = this.linkRootUrl + "intranet6/publications/pages/category.aspx?toolpaneview=2";
                    }
                    else
                    {
                        this.lnkCategoryPage.HRef = this.linkRootUrl + "/intranet6/publications/pages/category.aspx?toolpaneview=2";
                    }
                }

                // Title, author, chronology, category and date pages all follow the same pattern:
                // root, then intranet6/publications/pages/, then the page name.
                this.lnkDatePage = (HtmlAnchor)theform.FindControl("lDatePage");
                if (this.lnkDatePage != null)
                {
                    if (linkRootUrl.EndsWith("/") == true)
                    {
                        this.lnkDatePage.HRef = this.linkRootUrl + "intranet6/publications/pages/date.aspx?toolpaneview=2";
                    }
                    else
                    {
                        this.lnkDatePage.HRef = this.linkRootUrl + "/intranet6/publications/pages/date.aspx?toolpaneview=2";
                    }
                }
            }
            if (this.Page != null)
            {
                // Set after base.OnPreRender and after the links, so this title is the one the
                // page renders with.
                this.Page.Title = "DalleMex Help";

            }
        }

    }
}
