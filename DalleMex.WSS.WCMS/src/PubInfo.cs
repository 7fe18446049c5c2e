/*
 * Web part that renders a publication-info panel for one topic from an embedded HTML template.
 * OnPreRender creates the HNBaseWebPart helper that Render and BindData rely on, so they work only
 * after it has run. Render acts only when both tid and pid are in the query string. It loads the
 * template, and BindData finds the topic.aspx file, reads its publication fields and puts them
 * into the {...} placeholders. Leftover BEGIN/END markers are then stripped and ~/ paths are
 * expanded to the WebFilesUrl setting before the HTML is written.
 */
using System.Runtime.InteropServices;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using System.Web;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Navigation;
using DalleMex.WSS.WCMS.UI;

namespace DalleMex.WSS.WCMS
{
    [Guid("183B4BA1-2E77-435a-8E6A-422DA349B188")]
    public class PubInfo : System.Web.UI.WebControls.WebParts.WebPart
    {
        private HNBaseWebPart tools;
        private StringBuilder ctrlHtml = new StringBuilder();
        private String scriptVars = "";

        /// <summary>
        /// When blank, BindData builds this path from the listName, pid and tid query values. A
        /// non-blank value set from outside is used as is, and those query values are not read for
        /// the path.
        /// </summary>
        public string topicFileUrl = "";
        private string topicId = "";
        private string DOC_UNID = "";
        private string listName = "";
        private string pubId = "";
        private string siteCollectionUrl = "";

        protected override void OnPreRender(EventArgs e)
        {

            // The helper is created here because OnPreRender runs before Render, and both Render
            // and BindData call it.
            tools = new HNBaseWebPart(this.Context);
            this.Page.Header.Controls.Add(new LiteralControl(scriptVars));
            this.Page.Header.Controls.Add(new LiteralControl("\r\n"));


            base.OnPreRender(e);

        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        private void BindData()
        {
            SPSite current = SPContext.Current.Site;
            string url = current.Url;
            if (this.Context.Request.QueryString["listName"] != null && this.Context.Request.QueryString["listName"] != "")
            {
                listName = this.Context.Request.QueryString["listName"];
            }

            if (topicFileUrl.Trim() == "")
            {
                if (this.Context.Request.QueryString["tid"] != null && this.Context.Request.QueryString["tid"] != "")
                {
                    topicId = this.Context.Request.QueryString["tid"];
                    DOC_UNID = topicId;

                }
                if (this.Context.Request.QueryString["pid"] != null && this.Context.Request.QueryString["pid"] != "")
                {
                    pubId = this.Context.Request.QueryString["pid"];
                }
                // For example, listName Pubs, pid P1 and tid T7 give the site URL +
                // /Pubs/P1/T7/topic.aspx. A missing value leaves an empty path segment.
                this.topicFileUrl = current.Url + "/" + listName + "/"
                        + pubId + "/" + topicId + "/topic.aspx";
            }

            var pubTitle = "";
            var pubAuthor = "";
            var comments = "";
            var lastModBy = "";
            var modified = "";
            var category = "";
            var topicHeading = "";
            var displayVersion = "";


            if (current != null)
            {
                var webUrl = current.Url + "/" + listName;


                // A listName containing a slash selects the web at that path under the site
                // collection; otherwise the site collection's own URL is used.
                if (listName.IndexOf("/") > -1)
                {
                    webUrl = current.Url + "/" + listName;
                }
                else
                {
                    webUrl = current.Url;

                }

                if (current != null)
                {
                    siteCollectionUrl = current.ServerRelativeUrl;

                    // A root site collection's / becomes empty, so
                    // {siteCollectionServerRelativeUrl}/... paths in the template don't begin with
                    // //.
                    if (siteCollectionUrl.Trim('/') == "")
                    {
                        siteCollectionUrl = "";
                    }
                }

                try
                {

                    using (SPWeb oWebsite = GetSPWeb(webUrl))
                    using (oWebsite.Site != current ? oWebsite.Site : null)
                    {

                        var docFile = oWebsite.GetFile(topicFileUrl);
                        // A field whose value is null leaves its variable empty. If anything
                        // throws, such as a file that can't be opened, the catch lets the template
                        // still be filled with whatever values were read before that.
                        var docItem = docFile.Item;

                        if (docItem["PUB_TITLE"] != null)
                        {
                            pubTitle = docItem["PUB_TITLE"].ToString();
                        }

                        if (docItem["PUB_AUTHOR"] != null)
                        {
                            pubAuthor = docItem["PUB_AUTHOR"].ToString();
                        }

                        if (docItem["Comments"] != null)
                        {
                            comments = docItem["Comments"].ToString();
                        }

                        if (docItem["LAST_MOD_BY"] != null)
                        {
                            lastModBy = docItem["LAST_MOD_BY"].ToString();
                        }

                        if (docItem["Modified"] != null)
                        {
                            modified = docItem["Modified"].ToString();
                        }

                        if (docItem["PUB_CATEGORY"] != null)
                        {
                            category = docItem["PUB_CATEGORY"].ToString();
                        }

                        if (docItem["DOC_HEADING"] != null)
                        {
                            topicHeading = docItem["DOC_HEADING"].ToString();
                        }
                        if (docItem["DISPLAY_VERSION"] != null)
                        {
                            displayVersion = docItem["DISPLAY_VERSION"].ToString();
                        }
                    }

                }
                catch
                {

                }
            }



            // The field values are HTML-encoded before substitution, so characters such as < and &
            // in item text show literally in the page. The server-relative URL is inserted as is.
            this.tools.ReplacePlaceholder(ctrlHtml, "{siteCollectionServerRelativeUrl}", this.siteCollectionUrl);
            this.tools.ReplacePlaceholder(ctrlHtml, "{PUB_TITLE_Val}", HttpUtility.HtmlEncode(pubTitle));
            this.tools.ReplacePlaceholder(ctrlHtml, "{PUB_AUTHOR_Val}", HttpUtility.HtmlEncode(pubAuthor));
            this.tools.ReplacePlaceholder(ctrlHtml, "{Comments_Val}", HttpUtility.HtmlEncode(comments));
            this.tools.ReplacePlaceholder(ctrlHtml, "{LAST_MOD_BY_Val}", HttpUtility.HtmlEncode(lastModBy));
            this.tools.ReplacePlaceholder(ctrlHtml, "{Modified_Val}", HttpUtility.HtmlEncode(modified));
            this.tools.ReplacePlaceholder(ctrlHtml, "{PUB_CATEGORY_Val}", HttpUtility.HtmlEncode(category));
            this.tools.ReplacePlaceholder(ctrlHtml, "{DOC_HEADING_Val}", HttpUtility.HtmlEncode(topicHeading));
            this.tools.ReplacePlaceholder(ctrlHtml, "{DISPLAY_VERSION_Val}", HttpUtility.HtmlEncode(displayVersion));




        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Both keys must be present, though either may be empty. Otherwise nothing is written.
            if (this.Context.Request.QueryString["tid"] != null && this.Context.Request.QueryString["pid"] != null)
            {
                // The template is reloaded on every render, so the placeholders are always
                // replaced in a fresh copy.
                this.ctrlHtml = LoadCtrlHtml();
                BindData();
                //Remove unused placeholders 
                this.ctrlHtml = this.tools.RemoveUnusedPlaceholders(ctrlHtml);

                //REPLACE PATHS 
                this.ctrlHtml = this.tools.SetGlobalPaths(ctrlHtml);
                writer.Write(this.ctrlHtml.ToString());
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
                // If the SPSite is built but OpenWeb throws, the catch disposes it before falling
                // back to the current context's site collection. If the constructor itself throws,
                // site is still null and nothing is disposed.
                site = new SPSite(url);
                return site.OpenWeb();

            }
            catch
            {
                if (site != null)
                {
                    site.Dispose();
                }
                site = SPContext.Current.Site;
                return site.OpenWeb();
            }

        }

        public StringBuilder LoadCtrlHtml()
        {
            // The template is stored in ctrlHtml as well as returned, so BindData's in-place
            // replacements act on the same builder that Render writes.
            this.ctrlHtml = this.tools.LoadControlHtml("PubInfo.PubInfo.htm");
            return this.ctrlHtml;
        }

    }
}
