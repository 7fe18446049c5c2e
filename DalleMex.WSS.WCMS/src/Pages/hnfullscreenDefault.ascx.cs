/*
 * Renders a full-screen view of one topic from a publication stored in a SharePoint list, driven
 * by the listName, pid and tid query-string values. Page_Load finds the Content and PubInfo web
 * parts under the master page's web part manager, injects common script variables, and calls
 * BindData. BindData resolves the list, reads the publication and topic items, and builds the
 * topic file URL, which Page_Load then hands to both web parts. BindData also collects stylesheet
 * links in headerVariables and JavaScript variables in scriptVars. OnPreRender appends the TOC
 * cell's client ID to scriptVars, writes both strings into the page header, and fills the title
 * cell and the page title placeholder, so it relies on Page_Load having run first.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.HtmlControls;
using org.glaforge.i18n.io;

using de.pta.Service.HNWCMS;
using de.pta.Service.SiteUtl;
using System.Xml.XPath;
using DalleMex.WSS.WCMS.UI;

using DalleMex.Wcms.ListView.Core;
using DalleMex.Wcms.ListView;

namespace DalleMex.WSS.WCMS.Pages
{
    public partial class hnfullscreenDefault : WebPartPage
    {
        /// <summary>
        /// Only a placeholder; Page_Load replaces it with the master page's "hnWpManager" control.
        /// </summary>
        private SPWebPartManager wpManager = new SPWebPartManager();
        public string pubListName = "";
        public string pubId = "";
        public string topicId = "";
        private string pubTitle = "";
        private string pubCategory = "";
        private string topicTitle = "";
        private string urlDms = "";
        /// <summary>
        /// JavaScript variable declarations: BindData builds them and OnPreRender extends them
        /// before writing them to the header.
        /// </summary>
        private string scriptVars = "";
        HtmlTableCell tdTOC = new HtmlTableCell();
        public string topicFileUrl = "";
        public string topicType = "";
        /// <summary>
        /// A fresh instance that Page_Load swaps for the matching web part on the page; if the page
        /// has none, this unattached instance stays in place.
        /// </summary>
        Content content = new Content();

        private string siteCollectionUrl = "";
        PubInfo pubInfo = new PubInfo();
        Common commons = new Common();

        HtmlTableCell tdPubTitle = new HtmlTableCell();
        HtmlTableCell tdTopicTitle = new HtmlTableCell();
        HtmlTableCell tdPubCategory = new HtmlTableCell();
        /// <summary>
        /// Stylesheet link tags built in BindData and written to the page header in OnPreRender.
        /// </summary>
        private String headerVariables = "";
        private HNBaseWebPart tools;
        private string linkRootUrl = "";
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            tools = new HNBaseWebPart(Context);
            wpManager = (SPWebPartManager)Page.Master.FindControl("hnWpManager");
            // Both tid and pid must be present; otherwise no web part lookup, common scripts or
            // BindData run, and topicFileUrl stays empty.
            if(this.Context.Request.QueryString["tid"] != null && this.Context.Request.QueryString["pid"] != null)
            {
                for (int i = 0; i < wpManager.Controls.Count; i++)
                {
                    // The match is on exact runtime type, so subclasses are not picked up; if
                    // several controls match, the last one wins.
                    if (wpManager.Controls[i].GetType() == content.GetType())
                    {
                        content = (Content)wpManager.Controls[i];
                    }

                    if (wpManager.Controls[i].GetType() == pubInfo.GetType())
                    {
                        pubInfo = (PubInfo)wpManager.Controls[i];
                    }
                }

                String allData = commons.LoadCommonScriptVars(tools);
                // Added before BindData runs, so these common variables precede any topic style
                // block that BindData inserts into the header.
                this.Page.Header.Controls.Add(new LiteralControl(allData));
                this.Page.Header.Controls.Add(new LiteralControl("\r\n"));


                // BindData has to come first because it fills topicFileUrl, which is empty until
                // then.
                BindData();
                if (content != null && topicFileUrl.Trim() != "")
                {
                    content.topicFileUrl = topicFileUrl;
                }

                if (pubInfo != null && topicFileUrl.Trim() != "")
                {
                    pubInfo.topicFileUrl = topicFileUrl;
                }
            }

         
        }

        private void BindData()
        {
            // Each query-string value is taken only when present and non-empty; otherwise the
            // field keeps its empty default.
            if (Context.Request.QueryString["listName"] != null && Context.Request.QueryString["listName"] != "")
            {
                pubListName = Context.Request.QueryString["listName"];
            }

            if (Context.Request.QueryString["pid"] != null && Context.Request.QueryString["pid"] != "")
            {
                pubId = Context.Request.QueryString["pid"];
            }

            if (Context.Request.QueryString["tid"] != null && Context.Request.QueryString["tid"] != "")
            {
                topicId = Context.Request.QueryString["tid"];
            }

            SPSite webSite = SPContext.Current.Site;
            String url = webSite.Url;
            string listName = pubListName;
            topicFileUrl = webSite.Url + "/" + pubListName + "/" + pubId + "/" + topicId + "/topic.aspx";
            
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

                if (webSite != null)
                {
                    // A root site collection has server-relative URL "/", which trims to empty and
                    // is stored as ""; a value such as "/sites/a" is kept unchanged.
                    siteCollectionUrl = webSite.ServerRelativeUrl;
                    if (siteCollectionUrl.Trim(new char[] { '/' }) == "")
                    {
                        siteCollectionUrl = "";
                    }

                    // Each stylesheet is addressed under the site collection's Intranet6/Style
                    // Library/HNWCMS path.
                    headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + webSite.Url + "/Intranet6/Style Library/HNWCMS/PrevNext.css\"/>";
                    headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + webSite.Url + "/Intranet6/Style Library/HNWCMS/PublicationTOC.css\" />";
                    headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + webSite.Url + "/Intranet6/Style Library/HNWCMS/BreadCrumb.css\" />";
                    headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + webSite.Url + "/Intranet6/Style Library/HNWCMS/dtree/dTree.css\" />";
                    headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + webSite.Url + "/Intranet6/Style Library/HNWCMS/portalStyle.css\" />";
                    headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + webSite.Url + "/Intranet6/Style Library/HNWCMS/navigationStyle.css\" />";
                    headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + webSite.Url + "/Intranet6/Style Library/HNWCMS/HNContent.css\" />";
                    linkRootUrl = webSite.Url;
                }
                // GetSPWeb may open a new SPSite; the finally block below disposes the web and,
                // when it differs from the context site, that SPSite as well.
                SPWeb web = GetSPWeb(siteUrl);
                try
                {
                    if (listName.IndexOf("/") > -1 && web.Url != "/")
                    {
                        string strWebUrl = web.Url;
                        strWebUrl = strWebUrl.Replace(webSite.Url, "");
                        if (strWebUrl != "")
                        {
                            strWebUrl = strWebUrl.Trim(new char[] { '/' });
                            listName = pubListName.Replace(strWebUrl, "");
                            listName = listName.Trim(new char[] { '/' });
                        }
                    }

                    // The string indexer throws when no list has this title; the exception leaves
                    // BindData after the finally block has disposed the web.
                    SPList pubList = web.Lists[listName];
                    SPQuery query = new SPQuery();
                    // The CAML query matches the item whose file or folder name equals pid; Escape
                    // turns XML special characters into entities so pubId stays text inside the
                    // Value element.
                    query.Query = "<Where><Eq><FieldRef Name='FileLeafRef'/><Value Type='File'>" + System.Security.SecurityElement.Escape(pubId) + "</Value></Eq></Where>";
                    SPListItemCollection pubListCollection = pubList.GetItems(query);
                    
                    // Only the first match is used; with no match, pubTitle stays empty and the
                    // page title is not set here.
                    if (pubListCollection != null && pubListCollection.Count > 0)
                    {
                        if (pubListCollection[0]["PublicationFolderTitle"] != null)
                        {
                            pubTitle = pubListCollection[0]["PublicationFolderTitle"].ToString();
                        }

                        
                        this.Page.Title = pubTitle;
                    }

                    // Topic metadata comes from the list item behind topic.aspx; any field that is
                    // null leaves its default value.
                    SPFile topicFile = web.GetFile(topicFileUrl);                    
                    if (topicFile != null)
                    {
                        SPListItem topicItem = topicFile.Item;
                        if (topicItem != null)
                        {
                            if (topicItem["DOC_HEADING"] != null)
                            {
                                topicTitle = topicItem["DOC_HEADING"].ToString();
                            }

                            /* Read the custom given CSS by the user */
                            if (topicItem["HNTransformedStyle"] != null)
                            {
                                String hnStyleText = "<style type=\"text/css\">";
                                // Replacing "</" with "<\/" keeps the stored CSS from containing a
                                // closing tag that would end the style element early.
                                hnStyleText += topicItem["HNTransformedStyle"].ToString().Replace("</", "<\\/");
                                hnStyleText += "</style>";
                                this.Page.Header.Controls.Add(new LiteralControl(hnStyleText));
                                this.Page.Header.Controls.Add(new LiteralControl("\r\n"));
                            }
                            
                            if (topicItem["URL_DMS"] != null)
                            {
                                urlDms = topicItem["URL_DMS"].ToString();
                            }

                            if (topicItem["TOPIC_TYPE"] != null)
                            {
                                topicType = topicItem["TOPIC_TYPE"].ToString();
                            }

                            if (topicItem["PUB_CATEGORY"] != null)
                            {
                                pubCategory = topicItem["PUB_CATEGORY"].ToString();
                            }
                        }
                    }
                }
                finally
                {
                    if (web != null)
                    {
                        // web.Site is read before web.Dispose. The owning site is disposed only
                        // when it is not the context site, which must stay open for the rest of
                        // the request.
                        SPSite webOwnerSite = web.Site;
                        web.Dispose();
                        if (webOwnerSite != null && webOwnerSite != webSite) { webOwnerSite.Dispose(); }
                    }

                }
                scriptVars = scriptVars + "<script type=\"text/javascript\">";
                // Values are ECMAScript-encoded so they fit inside single-quoted JavaScript
                // strings.
                scriptVars = scriptVars + "\r\n var hnPubId ='" + SPHttpUtility.EcmaScriptStringLiteralEncode(pubId) + "';";
                scriptVars = scriptVars + "\r\n var hnPubTitle ='" + SPHttpUtility.EcmaScriptStringLiteralEncode(pubTitle) + "';";
                scriptVars = scriptVars + "\r\n var hnUrlDms = '" + SPHttpUtility.EcmaScriptStringLiteralEncode(urlDms) + "';";                
                scriptVars = scriptVars + "\r\n var DOC_UNID = '" + SPHttpUtility.EcmaScriptStringLiteralEncode(topicId) + "';";
                try
                {
                    linkRootUrl = linkRootUrl.Replace("http://", "").Replace("https://", "");
                    int indexOfSlash = linkRootUrl.IndexOf("/");
                    if (indexOfSlash < 0) { indexOfSlash = linkRootUrl.Length; }
                    int remStrLen = linkRootUrl.Length - indexOfSlash;
                    linkRootUrl = linkRootUrl.Substring(indexOfSlash, remStrLen);
                }
                catch { }
                scriptVars = scriptVars + "var rootUrl ='" + linkRootUrl + "';";
                scriptVars = scriptVars + "</script>";
            }
        }

        /// <summary>
        /// Opens the web at url through a new SPSite; if construction or opening throws, it opens a
        /// web from the current context site instead. The caller must dispose the returned web and,
        /// in the first path, its new SPSite.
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
            // Runs after Page_Load, so pubTitle, topicType and scriptVars already hold BindData's
            // results.
            base.OnPreRender(e);
            ContentPlaceHolder cp = (ContentPlaceHolder)Page.Master.FindControl("PlaceHolderMain");
            if (cp != null)
            {
                tdPubTitle = (HtmlTableCell)cp.FindControl("tdPubTitle");
                if (tdPubTitle != null)
                {
                    tdPubTitle.InnerHtml = "<h4>" + SPHttpUtility.HtmlEncode(pubTitle) + "</h4>";
                }

                tdTOC = (HtmlTableCell)cp.FindControl("block4");
                // PDF, HTML and native HTML topics hide the TOC cell block4; ToLower makes the
                // type comparison case-insensitive.
                if (topicType.ToLower() == "pdf" || topicType.ToLower() == "html" || topicType.ToLower() == "nativehtml")
                {
                    if (tdTOC != null)
                    {
                        tdTOC.Style["display"] = "none";
                    }
                }
                scriptVars = scriptVars + "<script type=\"text/javascript\">";
                // Exposes the TOC cell's rendered client ID to client script as block4Id.
                scriptVars = scriptVars + "var block4Id ='" + tdTOC.ClientID + "';";
                scriptVars = scriptVars + "</script>";
            }

            // Script variables are written before the stylesheet links.
            this.Page.Header.Controls.Add(new LiteralControl(scriptVars));
            this.Page.Header.Controls.Add(new LiteralControl("\r\n"));
            this.Page.Header.Controls.Add(new LiteralControl(headerVariables));
            this.Page.Header.Controls.Add(new LiteralControl("\r\n"));
            try
            {
                ContentPlaceHolder phPlaceHolderPageTitle = (ContentPlaceHolder)Page.Master.FindControl("PlaceHolderPageTitle");
                if (phPlaceHolderPageTitle != null)
                {
                    LiteralControl title_tag = new LiteralControl();
                    HtmlTitle browser_title = new HtmlTitle();
                    // These three topic types use the publication title; all other types use the
                    // topic's DOC_HEADING.
                    if (topicType.ToLower() == "pdf" || topicType.ToLower() == "html" || topicType.ToLower() == "nativehtml")
                    {
                        title_tag.Text = SPHttpUtility.HtmlEncode(pubTitle);
                        browser_title.Text = pubTitle;
                    }
                    else
                    {
                        title_tag.Text = SPHttpUtility.HtmlEncode(topicTitle);
                        browser_title.Text = topicTitle;
                    }
                    if (phPlaceHolderPageTitle != null)
                    {
                        // Only the HTML-encoded literal goes into the placeholder; any exception
                        // in this block is swallowed, and then no title is added.
                        phPlaceHolderPageTitle.Controls.Add(title_tag);
                    }
                }
            }
            catch { }
            base.OnPreRender(e);
        }
        
    }
}
