/*
 * Renders a SharePoint publication topic page whose list, publication and topic come from the
 * listName, pid and tid query-string values. Page_Load finds the content, publication-info and
 * breadcrumb web parts on the master page's web part manager, calls BindData to build the topic
 * URL and read the publication and topic metadata, and then hands that URL to each web part.
 * BindData fills fields that OnPreRender reads later. The titles, category and topic type drive
 * the header cells, the prev/next visibility and the page-title placeholder, while the script
 * variables and stylesheet links BindData builds are only written to the header in OnPreRender. A
 * mode=fullscreen request is redirected to a separate full-screen page before any of this runs.
 */
using System;
using Microsoft.SharePoint.Administration;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages.Communication;
using DalleMex.WSS.WCMS.UI;
using System.Web;
using System.Runtime.CompilerServices;
using DalleMex.WSS.WCMS;
using DalleMex.WCMS.ListView;

namespace DalleMex.WSS.WCMS.Pages
{
    /// <summary>
    /// Page whose fields carry state from Page_Load and BindData into OnPreRender, so those steps
    /// depend on running in that order within one request.
    /// </summary>
    public class defaultPage : WebPartPage
    {
        /// <summary>
        /// Built from the request context in Page_Load and passed to Common.LoadCommonScriptVars.
        /// </summary>
        private  HNBaseWebPart tools;
        /// <summary>
        /// Replaced in Page_Load by the control named hnWpManager on the master page, so the
        /// instance created here is not used once that lookup has run.
        /// </summary>
        private SPWebPartManager wpManager =  new SPWebPartManager();
        public string pubListName = "";
        public string pubId = "";
        public string topicId = "";
        private string pubTitle = "";
        private string topicTitle = "";
        private string pubCategory = "";
        private string urlDms = "";
        /// <summary>
        /// Inline script block declaring the publication globals and rootUrl; built in BindData and
        /// added to the header in OnPreRender.
        /// </summary>
        private string scriptVars = "";
        private string jsVariables = "";
        /// <summary>
        /// Stylesheet link tags built in BindData and added to the header in OnPreRender, right
        /// after scriptVars.
        /// </summary>
        private string headerVariables = "";
        private XmlWebPart XmlWebPart1 = new XmlWebPart();
        private XmlWebPart XmlWebPart2 = new XmlWebPart();
        private System.Web.UI.HtmlControls.HtmlGenericControl divTitle = new System.Web.UI.HtmlControls.HtmlGenericControl();
        /// <summary>
        /// Absolute URL of the topic's topic.aspx, built in BindData and pushed to the content,
        /// publication-info and breadcrumb web parts.
        /// </summary>
        public string topicFileUrl = "";
        private string siteCollectionUrl = "";
        private string siteCollectionServerRelativeUrl = "";
        /// <summary>
        /// These four start as fresh instances and are swapped for the page's own web parts of the
        /// same exact type when Page_Load finds them; a type with no matching part keeps its fresh
        /// instance.
        /// </summary>
        private Content content = new Content();
        private HnListView listView = new HnListView();
        private PubInfo pubInfo = new PubInfo();
        private Common commons = new Common();
        private BCrumb bcrumb = new BCrumb();
        private System.Web.UI.HtmlControls.HtmlTableCell tdPubTitle = new System.Web.UI.HtmlControls.HtmlTableCell();
        private System.Web.UI.HtmlControls.HtmlTableCell tdTopicTitle = new System.Web.UI.HtmlControls.HtmlTableCell();
        private System.Web.UI.HtmlControls.HtmlTableCell tdPubCategory = new System.Web.UI.HtmlControls.HtmlTableCell();
        private System.Web.UI.HtmlControls.HtmlAnchor lnkFullScreen = new System.Web.UI.HtmlControls.HtmlAnchor();
        public string redirectUrl2 = "";
        public string redirectUrl = "";
        /// <summary>
        /// Read from the topic item's TOPIC_TYPE field; pdf, html and nativehtml hide the prev/next
        /// cell and make the page title use the publication title.
        /// </summary>
        public string topicType = "";
        public string transformedStyle = "";
        /// <summary>
        /// Starts as the absolute site URL and is cut down in BindData to its server-relative path
        /// for the rootUrl script variable.
        /// </summary>
        public string linkRootUrl = "";
        public string spSiteurl = "";
        public string pageTitleHtml = "";

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            tools = new HNBaseWebPart(Context);
            wpManager = (SPWebPartManager)Page.Master.FindControl("hnWpManager");
            // Without both tid and pid nothing is bound, so OnPreRender later writes empty script
            // and stylesheet blocks.
            if (Context.Request.QueryString["tid"] != null && Context.Request.QueryString["pid"] != null)
            {
                if (Context.Request.QueryString["mode"] != null)
                { 
                    if (Context.Request.QueryString["mode"] == "fullscreen")
                    {
                        SPSite site = SPContext.Current.Site;
                        spSiteurl = site.Url;
                        string redirectUrl =  spSiteurl+ "/" +  Context.Request.QueryString["listName"] + "/" + Context.Request.QueryString["pid"] + "/" + Context.Request.QueryString["tid"] + "/hnfullscreenDefault.aspx";
                        // Response.Redirect ends the request here by default, so the web part
                        // lookup and binding below only run for non-fullscreen requests. The
                        // target, for example site/Pubs/P1/T1/hnfullscreenDefault.aspx, sits
                        // beside the topic.aspx that lnkFullScreen points at.
                        Context.Response.Redirect(redirectUrl);
                    }
                }
                for (int i = 0; i < wpManager.Controls.Count; i++)
                {
                    // GetType equality matches only the exact class, not subclasses; if several
                    // parts share a type, the last one in the collection wins.
                    if (wpManager.Controls[i].GetType() == content.GetType())
                    {
                        content = (Content)wpManager.Controls[i];
                    }
                    if (wpManager.Controls[i].GetType() == pubInfo.GetType())
                    {
                        pubInfo = (PubInfo)wpManager.Controls[i];
                    }
                    if (wpManager.Controls[i].GetType() == bcrumb.GetType())
                    {
                        bcrumb = (BCrumb)wpManager.Controls[i];
                    }
                    if (wpManager.Controls[i].GetType() == listView.GetType())
                    {
                        listView = (HnListView)wpManager.Controls[i];
                    }
                }
                // LoadCommonScriptVars runs before BindData, but its output is added to the header
                // after BindData returns, so the topic's inline style block that BindData adds
                // comes first in the header.
                jsVariables = commons.LoadCommonScriptVars(tools);
                BindData();
                Page.Header.Controls.Add(new System.Web.UI.LiteralControl(jsVariables));
                Page.Header.Controls.Add(new System.Web.UI.LiteralControl("\r\n"));
                // Each part receives the URL built by BindData; the else branches write plain
                // diagnostic text into the response instead.
                if(content != null && topicFileUrl.Trim() != "")
                {
                    content.topicFileUrl = topicFileUrl;
                }
                else
                {
                    Context.Response.Write("content is null");        
                }
                if (pubInfo != null && topicFileUrl.Trim() != "")
                {
                    pubInfo.topicFileUrl = topicFileUrl;
                }
                else
                {
                     Context.Response.Write("pubInfo is null");
                }
                if (bcrumb != null && topicFileUrl.Trim() != "")
                {
                    bcrumb.topicFileUrl = topicFileUrl;
                }
                else
                {
                    Context.Response.Write("bcrumb is null");
                }
            }
        }

        /// <summary>
        /// Reads the list, publication and topic ids from the query string, builds topicFileUrl,
        /// opens the web holding the list, and fills pubTitle, topicTitle, transformedStyle,
        /// urlDms, topicType and pubCategory from list data before composing scriptVars. Lookup
        /// failures are swallowed, so the fields a failed step would fill keep their empty defaults
        /// and the page still renders.
        /// </summary>
        private void BindData()
        {

            // Empty or absent values leave the fields as they are, which on a fresh page means
            // empty strings.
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


            SPSite site = SPContext.Current.Site;
            spSiteurl = site.Url;
            
            string folderName = pubListName;
            
            topicFileUrl =  spSiteurl+ "/" + pubListName + "/" + pubId + "/" + topicId + "/topic.aspx";
          
            if (site != null)
            {
                string sitePath =  site.Url + "/" + folderName;
                siteCollectionUrl = site.ServerRelativeUrl;
                                
                // A listName containing a slash points into a subweb, so that URL is opened; a
                // plain name uses the site collection's root URL.
                if (folderName.IndexOf("/") > -1)
                {
                    sitePath = site.Url + "/" + folderName;
                }
                else{
                    sitePath = site.Url;
                }

                try
                {
                    // GetSPWeb opens a new SPSite unless it fell back to the context site; the
                    // second using disposes web.Site only in the first case, because SPContext
                    // objects must not be disposed. A null resource in a using statement is simply
                    // skipped.
                    using (SPWeb web = GetSPWeb(sitePath))
                    using (SPSite ownedSite = !object.ReferenceEquals(web.Site, SPContext.Current.Site) ? web.Site : null)
                    {
                        if (siteCollectionUrl.Trim('/') == "")
                        {
                            siteCollectionUrl = "";
                        }

                        // These links are built before any list lookup, so they survive a failed
                        // lookup below.
                        headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + site.Url + "/" + "Intranet6/Style Library/HNWCMS/PrevNext.css\"/>";
                        headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + site.Url + "/" + "Intranet6/Style Library/HNWCMS/PublicationTOC.css\" />";
                        headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + site.Url + "/" + "Intranet6/Style Library/HNWCMS/BreadCrumb.css\" />";
                        headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + site.Url + "/" + "Intranet6/Style Library/HNWCMS/dtree/dTree.css\" />";
                        headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + site.Url + "/" + "Intranet6/Style Library/HNWCMS/portalStyle.css\" />";
                        headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + site.Url + "/" + "Intranet6/Style Library/HNWCMS/navigationStyle.css\" />";
                        headerVariables = headerVariables + "\n <link rel=\"stylesheet\" type=\"text/css\" href=\"" + site.Url + "/" + "Intranet6/Style Library/HNWCMS/HNContent.css\" />";
                                               
                        linkRootUrl = site.Url;
                        if (folderName.IndexOf("/") > -1 && web.Url != "/")
                        {
                            string webUrl = web.Url;
                            webUrl = webUrl.Replace(site.Url, "");
                            if (webUrl != "")
                            {
                                webUrl = webUrl.Trim('/');
                                folderName = pubListName.Replace(webUrl, "");
                                folderName = folderName.Trim('/');
                            }
                        }
                        

                        SPList o_list = null;
                        try
                        {
                            // The title indexer throws when no list has this title; the outer
                            // catch then skips both the publication and topic lookups.
                            o_list = web.Lists[folderName];

                            SPQuery oReportQuery = new SPQuery();
                            // Finds the publication folder whose leaf name equals pid; Escape
                            // turns XML-special characters into entities so the value cannot
                            // change the CAML structure.
                            oReportQuery.Query = "<Where><Eq><FieldRef Name='FileLeafRef'/><Value Type='File'>" + System.Security.SecurityElement.Escape(pubId) + "</Value></Eq></Where>";
                            SPListItemCollection oItems = o_list.GetItems(oReportQuery);

                            // This inner catch lets the topic lookup below still run when reading
                            // the publication item fails.
                            try
                            {
                                if (oItems != null && oItems.Count > 0)
                                {
                                    // Only the first match is used; a null PublicationFolderTitle
                                    // leaves pubTitle empty, and Page.Title is set either way.
                                    if (oItems[0]["PublicationFolderTitle"] != null)
                                    {
                                        pubTitle = oItems[0]["PublicationFolderTitle"].ToString();
                                    }
                                    Page.Title = pubTitle;
                                }
                                else
                                {
                                    Context.Response.Write(" items is null ");
                                }
                            }
                            catch (Exception)
                            {
                            }


                            // Reads topic metadata from the list item behind the topic.aspx file
                            // built above.
                            SPFile tFile = web.GetFile(topicFileUrl);
                            if (tFile != null)
                            {
                                SPItem item = tFile.Item;
                                if (item != null)
                                {
                                    if (item["DOC_HEADING"] != null)
                                    {
                                        topicTitle = item["DOC_HEADING"].ToString();
                                    }
                                    if (item["HNTransformedStyle"] != null)
                                    {
                                        transformedStyle = "<style type=\"text/css\">";
                                        // Escaping </ as <\/ keeps the stored text from closing
                                        // the style element early; the block goes straight into
                                        // the header, ahead of the common, script and stylesheet
                                        // blocks added later.
                                        transformedStyle += item["HNTransformedStyle"].ToString().Replace("</", "<\\/");
                                        transformedStyle += "</style>";
                                        Page.Header.Controls.Add(new System.Web.UI.LiteralControl(transformedStyle));
                                        Page.Header.Controls.Add(new System.Web.UI.LiteralControl("\r\n"));
                                    }
                                    if (item["URL_DMS"] != null)
                                    {
                                        urlDms = item["URL_DMS"].ToString();
                                    }
                                    if (item["TOPIC_TYPE"] != null)
                                    {
                                        topicType = item["TOPIC_TYPE"].ToString();
                                    }
                                    if (item["PUB_CATEGORY"] != null)
                                    {
                                        pubCategory = item["PUB_CATEGORY"].ToString();
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }

                // JavaScriptStringEncode escapes quotes and backslashes so each value stays inside
                // its single-quoted literal; DOC_UNID repeats pubId.
                scriptVars += "<script type=\"text/javascript\">";
                scriptVars = scriptVars + "\r\n var hnPubId ='" + HttpUtility.JavaScriptStringEncode(pubId) + "';";
                scriptVars = scriptVars + "\r\n var hnPubTitle ='" + HttpUtility.JavaScriptStringEncode(pubTitle) + "';";
                scriptVars = scriptVars + "\r\n var hnUrlDms = '" + HttpUtility.JavaScriptStringEncode(urlDms) + "';";
                scriptVars = scriptVars + "\r\n var DOC_UNID = '" + HttpUtility.JavaScriptStringEncode(pubId) + "';";

                try
                {
                    linkRootUrl = linkRootUrl.Replace("https://", "").Replace("http://", "");
                    int indexOfSlash = linkRootUrl.IndexOf("/");
                    int remStrLen = linkRootUrl.Length - indexOfSlash;
                    linkRootUrl = linkRootUrl.Substring(indexOfSlash, remStrLen);
                }
                catch
                {
                }
       
                 
                if (linkRootUrl.IndexOf("/") > -1)
                {
                    scriptVars = scriptVars + "var rootUrl ='" + linkRootUrl + "';";
                }
                else
                {
                    scriptVars += "var rootUrl ='';";
                }
                scriptVars += "</script>";
            }
        }
        /// <summary>
        /// Opens the web for an absolute URL through a new SPSite, whose OpenWeb returns the web
        /// that URL points into. Any failure falls back to a web opened from the context site. The
        /// caller owns the returned web and, when it is not the context site, its Site, and must
        /// dispose both.
        /// </summary>
        public static SPWeb GetSPWeb(string url)
        {
            SPSite currentSite = null;
            try
            {
                currentSite = new SPSite(url);
                return currentSite.OpenWeb();
            }
            catch
            {
                currentSite = SPContext.Current.Site;
                return currentSite.OpenWeb();
            }
        }

        /// <summary>
        /// Runs after Page_Load and reads the fields BindData filled to set the full-screen link,
        /// category cell, prev/next visibility and navigation menu selection in PlaceHolderMain. It
        /// then writes scriptVars and headerVariables to the header and puts the title into
        /// PlaceHolderPageTitle.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            var  PlaceHolderMain = (System.Web.UI.WebControls.ContentPlaceHolder)Page.Master.FindControl("PlaceHolderMain");
            try
            {
                    if (PlaceHolderMain != null)
                    {
                        lnkFullScreen = (System.Web.UI.HtmlControls.HtmlAnchor)PlaceHolderMain.FindControl("lnkFullScreen");

                        // The link goes back to topic.aspx with mode=fullscreen, which Page_Load
                        // turns into a redirect to hnfullscreenDefault.aspx.
                        if (Context.Request.QueryString["tid"] != null && Context.Request.QueryString["pid"] != null)
                        {
                            redirectUrl2 = spSiteurl + "/" + Context.Request.QueryString["listName"] + "/" + Context.Request.QueryString["pid"] + "/" + Context.Request.QueryString["tid"] + "/topic.aspx?mode=fullscreen";
                        }

                        if (lnkFullScreen != null)
                        {
                            lnkFullScreen.HRef = redirectUrl2;
                        }


                        tdPubCategory = (System.Web.UI.HtmlControls.HtmlTableCell)PlaceHolderMain.FindControl("tdPubCategory");
                        if (tdPubCategory != null)
                        {
                            // Both values come from list data and are written as markup, hence the
                            // encoding; the result reads like Category » Title » .
                            tdPubCategory.InnerHtml = HttpUtility.HtmlEncode(pubCategory) + " » " + HttpUtility.HtmlEncode(pubTitle) + " » ";
                        }

                            System.Web.UI.HtmlControls.HtmlTableCell tdPrevNext = (System.Web.UI.HtmlControls.HtmlTableCell)PlaceHolderMain.FindControl("tdPrevNext");
                            // Topics of these types are shown without the prev/next cell.
                            if (topicType.ToLower() == "pdf" || topicType.ToLower() == "html" || topicType.ToLower() == "nativehtml"  )
                            {
                                if (tdPrevNext != null)
                                {
                                   tdPrevNext.Visible = false;
                                }
                            }

                            // The view query value wins; without it the navctx cookie is used, and
                            // with neither the menu shows the date view.
                            string lastView = "date";
                            if (Context.Request.QueryString["view"] == null)
                            {
                                HttpCookie navCookie = new HttpCookie("navctx");
                                navCookie = Context.Request.Cookies["navctx"];
                                if (navCookie != null)
                                {
                                   lastView = navCookie.Value;
                                }
                            }
                            else
                            {
                                lastView = Context.Request.QueryString["view"];
                            }

                            System.Web.UI.WebControls.Menu navMenu = (System.Web.UI.WebControls.Menu)PlaceHolderMain.FindControl("NavigationMenuBottomLeft");

                            // Items 0 to 3 stand for author, category, date (also chronology) and
                            // title; any other value, after lowering its case, selects nothing.
                            if (navMenu != null)
                            {
                                if (lastView.ToLower() == "author")
                                {
                                    navMenu.Items[0].Selected = true;
                                }
                                else if (lastView.ToLower() == "category")
                                {
                                    navMenu.Items[1].Selected = true;
                                }
                                else if (lastView.ToLower() == "date" || lastView.ToLower() == "chronology" )
                                {
                                    navMenu.Items[2].Selected = true;
                                }
                                else if (lastView.ToLower() == "title")
                                {
                                    navMenu.Items[3].Selected = true;
                                }
                            }
                    }
             }
            catch (Exception)            
            {
             }
               // Written outside the try so they reach the header even if the control lookups
               // above fail; when tid or pid is missing, both strings are empty.
               Page.Header.Controls.Add(new System.Web.UI.LiteralControl(scriptVars));
               Page.Header.Controls.Add(new System.Web.UI.LiteralControl("\r\n"));
               Page.Header.Controls.Add(new System.Web.UI.LiteralControl(headerVariables));
               Page.Header.Controls.Add(new System.Web.UI.LiteralControl("\r\n"));

               try
               {
                   System.Web.UI.WebControls.ContentPlaceHolder phPlaceHolderPageTitle = (System.Web.UI.WebControls.ContentPlaceHolder)Page.Master.FindControl("PlaceHolderPageTitle");
                   if (phPlaceHolderPageTitle != null)
                   {
                       System.Web.UI.LiteralControl ltTempPageTitle = new System.Web.UI.LiteralControl();
                       System.Web.UI.HtmlControls.HtmlTitle ltPageTitle = new System.Web.UI.HtmlControls.HtmlTitle();

                       // For pdf, html and nativehtml topics the publication title is shown,
                       // otherwise the topic's DOC_HEADING; the text is HTML-encoded because a
                       // LiteralControl writes it unchanged.
                       if (topicType.ToLower() == "pdf" || topicType.ToLower() == "html" ||topicType.ToLower() == "nativehtml" )
                       {
                           ltTempPageTitle.Text = HttpUtility.HtmlEncode(pubTitle);
                           ltPageTitle.Text = pubTitle;
                       }
                       else
                       {
                           ltTempPageTitle.Text = HttpUtility.HtmlEncode(topicTitle);
                           ltPageTitle.Text = topicTitle;
                       }
                        
                       if (phPlaceHolderPageTitle != null)
                       {
                           phPlaceHolderPageTitle.Controls.Add(ltTempPageTitle);
                       }
                   }
               }
               catch
               {
               }

               base.OnPreRender(e);
        }
    
    }
}
