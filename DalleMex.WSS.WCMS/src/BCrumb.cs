/*
 * Renders a breadcrumb for a topic page: the publication category, a link to the publication's
 * start topic, the chain of ancestor topics, and the current topic's heading. Render only acts
 * when the query string carries tid and pid. It loads an HTML template, lets BindData fill its
 * placeholders from SharePoint list data, then strips leftover placeholders and applies global
 * paths. BindData opens the web that holds the list, reads the publication folder and the topic's
 * item fields, walks PARENT_DOC_UNID links upward, and looks up the topic flagged as the
 * publication start. The template helper is created in OnPreRender, so Render depends on that
 * event having run first.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages.Communication;
using DalleMex.WSS.WCMS;
using System.IO;
using DalleMex.WSS.WCMS.UI;

namespace DalleMex.WSS.WCMS {
    /// <summary>
    /// This class encapsulates the virtual breadcrumb that can be used to display the topic hierarchy to the user.
    /// </summary>
    [Guid("324A405D-BA91-481e-80DB-18CB72BCDA8F")]
	public class BCrumb : System.Web.UI.WebControls.WebParts.WebPart {
        /// <summary>
        /// Template helper that loads, fills and cleans the HTML; it is null until OnPreRender
        /// assigns it.
        /// </summary>
        private HNBaseWebPart tools;
        /// <summary>
        /// Template being filled; LoadCtrlHtml replaces it at the start of each Render, and
        /// BindData then edits it in place.
        /// </summary>
        private StringBuilder ctrlHtml = new StringBuilder();
        private string pubId = "";
        private string topicId = "";
        private string pubTitle = "";
        private string listName = "";
        private string DOC_UNID = "";
        private string scriptVars = "";
        public string topicFileUrl = "";
        private string topicTitle = "";
        private string parentTopicTitle = "";
        private string parentDocUnid = "";
        /// <summary>
        /// Depth of the current topic, taken from DOC_LEVEL; it stays 0 when the field is missing
        /// or empty, which skips the ancestor walk and empties the parent-topics slot.
        /// </summary>
        private int currTopicDocLevel;
        private string topicTitleInnerHtml = "";
        private string topicTitleHref = "";
        private string firstTopicId = "";
        private string lPubTitleInnerHtml = "";
        private string lPubTitleHref = "";
        private string tdPubCategoryInnerHtml = "";
        private string pubCategory = "";
        private string relativeWebUrl = "";
        /// <summary>
        /// Suffix appended to every generated topic link.
        /// </summary>
        private string urlParams = "";
        /// <summary>
        /// Ancestor links in nearest-first order, each ending in '~'; BindData builds them and then
        /// reverses them when it assembles the HTML.
        /// </summary>
        private string parentBCrumbs = "";
        
        /// <summary>
        /// Assigns the helper here because Render, which runs later in the page lifecycle, needs
        /// it.
        /// </summary>
        protected override void OnPreRender(EventArgs e) {
            tools = new HNBaseWebPart(this.Context);
            this.Page.Header.Controls.Add(new LiteralControl(scriptVars));
            this.Page.Header.Controls.Add(new LiteralControl("\r\n"));
            base.OnPreRender(e);
        }
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
        }

        /// <summary>
        /// Reads tid, pid and listName from the query string; a missing or empty value leaves the
        /// field as an empty string, so the URLs built below then contain empty segments.
        /// </summary>
        private void BindData() {
            if (this.Context.Request.QueryString["tid"] != null && this.Context.Request.QueryString["tid"] != "") {
                topicId = this.Context.Request.QueryString["tid"];
                DOC_UNID = topicId;
            }
            if (this.Context.Request.QueryString["pid"] != null && this.Context.Request.QueryString["pid"] != "") {
                pubId = this.Context.Request.QueryString["pid"];
            }

            if (this.Context.Request.QueryString["listName"] != null && this.Context.Request.QueryString["listName"] != "") {
                listName = Context.Request.QueryString["listName"];
            }
            SPSite currSite = SPContext.Current.Site;
            string currSiteUrl = currSite.Url;
            topicFileUrl = currSiteUrl + "/" + listName + "/" + pubId + "/" + topicId + "/topic.aspx";
            string listUrl = currSite.Url + "/" + listName;
            if (currSite != null) {
                //in some language sites the list lives in a sub web, in others directly in the site, so we need to handle it
                //if web does not exists, opening the sub web throws exception, so better to handle it like the below segment
                string webUrl = currSite.Url + "/" + listName;
                // A listName containing '/' holds a sub-web path followed by the list, so that URL
                // is opened; otherwise the list lives directly in the site's top web.
                if (listName.IndexOf("/") > -1) {
                    webUrl = currSite.Url + "/" + listName;
                }
                else {
                    webUrl = currSite.Url;
                }
                try {
                    // GetSPWeb falls back to the current site's web if the URL cannot be opened;
                    // the finally block below disposes whatever it returns.
                    SPWeb rootWeb = GetSPWeb(webUrl);
                    try {
                        SPList lstUDLite = null;
                        try {
                            if (listName.IndexOf("/") > -1 && rootWeb.Url != "/") {
                                relativeWebUrl = rootWeb.Url;
                                relativeWebUrl = relativeWebUrl.Replace(currSite.Url, "");//Replacing to get the relative path
                                if (relativeWebUrl != "") {
                                    relativeWebUrl = relativeWebUrl.Trim('/');
                                    //Replacing to get the relative path
                                    listName = listName.Replace(relativeWebUrl, "");
                                    listName = listName.Trim('/');
                                }
                            }

                            string rootSiteRelativeUrl = rootWeb.ServerRelativeUrl;
                            // A root web's ServerRelativeUrl is "/", so it is handled separately
                            // to avoid a doubled slash in the list path.
                            if (rootSiteRelativeUrl.Trim('/') != "") {
                                lstUDLite = rootWeb.GetList(rootWeb.ServerRelativeUrl + "/" + listName);
                            } 
                            else {
                                lstUDLite = rootWeb.GetList("/" + listName);
                            }

                            SPQuery spQuery = new SPQuery();
                            // Finds the publication folder by its leaf name; pubId is XML-escaped
                            // because it is spliced into CAML.
                            spQuery.Query = "<Where><Eq><FieldRef Name='FileLeafRef'/><Value Type='File'>" + System.Security.SecurityElement.Escape(pubId) + "</Value></Eq></Where>";
                            SPListItemCollection collPub = lstUDLite.GetItems(spQuery);
                            // Failures here are ignored; pubTitle then stays empty and the page
                            // title is not set.
                            try {

                                if (collPub != null && collPub.Count > 0) {
                                    if (collPub[0]["PublicationFolderTitle"] != null) {
                                        pubTitle = collPub[0]["PublicationFolderTitle"].ToString();
                                    }
                                    
                                    Page.Title = pubTitle;
                                }
                            }
                            catch (Exception) {
                            }
                            SPFile currSPUDFile = rootWeb.GetFile(topicFileUrl);
                            if (currSPUDFile != null) {
                                SPListItem currSPUDLiteItem = currSPUDFile.Item;

                                if (currSPUDLiteItem != null && currSPUDLiteItem["PUB_CATEGORY"] != null) {
                                    pubCategory = currSPUDLiteItem["PUB_CATEGORY"].ToString();
                                }
                                if (currSPUDLiteItem != null && currSPUDLiteItem["DOC_HEADING"] != null) {
                                    topicTitle = currSPUDLiteItem["DOC_HEADING"].ToString();
                                }
                                if (currSPUDLiteItem != null && currSPUDLiteItem["PARENT_DOC_UNID"] != null) {
                                    parentDocUnid = currSPUDLiteItem["PARENT_DOC_UNID"].ToString();
                                }
                                if (currSPUDLiteItem != null && currSPUDLiteItem["DOC_LEVEL"] != null && currSPUDLiteItem["DOC_LEVEL"].ToString() != "") {
                                    currTopicDocLevel = Convert.ToInt32(currSPUDLiteItem["DOC_LEVEL"].ToString());
                                }
                                
                                // Takes DOC_LEVEL minus 1 steps up the tree. Each step loads the
                                // parent topic's item, records its heading, and moves
                                // parentDocUnid on to that parent's own parent. Once parentDocUnid
                                // is empty, the remaining steps do nothing. Example: DOC_LEVEL 3
                                // gives two steps, adding the parent and then the grandparent.
                                if (currTopicDocLevel > 0) {
                                    for (int i = 0; i < (currTopicDocLevel - 1); i++) {
                                        if (parentDocUnid != null && parentDocUnid.Trim() != "") {
                                            string parentTopicFileUrl = "";

                                            SPFile parentFile = rootWeb.GetFile(listUrl + "/" + pubId + "/" + parentDocUnid + "/topic.aspx");
                                            SPListItem parentSPUDLiteItem = parentFile.Item;
                                            if (parentSPUDLiteItem != null && parentSPUDLiteItem["DOC_HEADING"] != null) {
                                                parentTopicTitle = parentSPUDLiteItem["DOC_HEADING"].ToString();
                                            }
                                            if (parentSPUDLiteItem != null && parentSPUDLiteItem["PARENT_DOC_UNID"] != null) {
                                                parentDocUnid = parentSPUDLiteItem["PARENT_DOC_UNID"].ToString();
                                            }

                                            string parentTopicDocUnid = "";
                                            if (parentSPUDLiteItem != null && parentSPUDLiteItem["DOC_UNID"] != null) {
                                                parentTopicDocUnid = parentSPUDLiteItem["DOC_UNID"].ToString();
                                            }
                                            // When the request path names the full-screen page,
                                            // links target hnfullscreenDefault.aspx instead of
                                            // topic.aspx.
                                            if (this.Context.Request.Url.AbsolutePath.ToLower().IndexOf("hnfullscreendefault.aspx") > -1
                                                || this.Context.Request.Url.AbsolutePath.ToLower().IndexOf("mode=fullscreen") > -1) {
                                                parentTopicFileUrl = listUrl + "/" + pubId + "/" + parentTopicDocUnid + "/hnfullscreenDefault.aspx" + urlParams;
                                            }else{
                                                parentTopicFileUrl = listUrl + "/" + pubId + "/" + parentTopicDocUnid + "/topic.aspx" + urlParams;
                                            }
                                            // The '~' marks the end of each entry so that the list
                                            // can be split and reversed later.
                                            parentBCrumbs += " » " + "<a href=\"" + parentTopicFileUrl + "\">" + parentTopicTitle + "</a>~";
                                        }
                                    }
                                    if (parentBCrumbs != "" && parentBCrumbs.Length > 1) {
                                        // Drops the leading space of the first entry's separator.
                                        parentBCrumbs = parentBCrumbs.Substring(1);
                                    }
                                }
                            }
                            try {
                                string topicQueryUrl = "";
                                //This is for relative path of Lists
                                rootSiteRelativeUrl = rootWeb.ServerRelativeUrl;
                                if (rootSiteRelativeUrl.Trim('/') != "") {
                                    topicQueryUrl = rootWeb.ServerRelativeUrl + "/" + listName + "/" + pubId;
                                }
                                else {
                                    topicQueryUrl = "/" + listName + "/" + pubId;
                                }

                                // The publication folder limits the start-topic search to this
                                // publication.
                                SPFolder pubRootFolder = lstUDLite.RootFolder.SubFolders[topicQueryUrl];

                                // 	Finding the First Topic
                                SPQuery firstTopicQuery = new SPQuery();
                                // Recursive scope lets the query match items in the topic
                                // subfolders below the publication folder.
                                firstTopicQuery.ViewAttributes = "Scope=\"Recursive\"";
                                // Selects items whose PUB_ID equals pubId and whose PUB_START is
                                // the text True; the first match counts as the start topic.
                                firstTopicQuery.Query = "<Where><And>" +
                                                        "<Eq><FieldRef Name='PUB_ID'/><Value Type='Text'>" + System.Security.SecurityElement.Escape(pubId) + "</Value></Eq>"+
                                                        "<Eq><FieldRef Name=\"PUB_START\"/><Value Type=\"Text\">True</Value></Eq>"+
                                                        "</And></Where>";
                                firstTopicQuery.Folder = pubRootFolder;
                                SPListItemCollection firstTopicSpItemCol = lstUDLite.GetItems(firstTopicQuery);

                                if (firstTopicSpItemCol != null && firstTopicSpItemCol.Count > 0) {
                                    try {
                                        if (firstTopicSpItemCol[0] != null && firstTopicSpItemCol[0]["DOC_UNID"] != null) {
                                            firstTopicId = firstTopicSpItemCol[0]["DOC_UNID"].ToString();
                                        }
                                    } catch (Exception) {
                                    }
                                }
                            }
                            catch (Exception) {
                            }
                        }
                        catch (Exception ex) {
                            // Any failure after the list lookup is reported in the response, and
                            // the fields set so far are kept.
                            Context.Response.Write("Exception in BreadCrumb : " + ex.Message);
                        }
                    }
                    finally {
                        // Capture the web's Site before disposing the web, so that a site opened
                        // by GetSPWeb is released as well.
                        if (rootWeb != null) {
                            SPSite rootWebSite = rootWeb.Site;
                            rootWeb.Dispose();
                            // The context site belongs to the request and is not disposed here;
                            // only a site opened by GetSPWeb is.
                            if (rootWebSite != null && rootWebSite != SPContext.Current.Site) {
                                rootWebSite.Dispose();
                            }
                        }
                    }

                }
                catch {
                }

                //Constructing the html for virtual breadcrumb
                if (pubCategory.Trim() != "") {
                    // The category and its separator come before the publication title in the same
                    // cell.
                    tdPubCategoryInnerHtml = pubCategory + " » ";
                }

                // With a start topic, the publication title becomes a link to it. Without one, the
                // link is hidden and the category cell shows the plain title in place of the
                // category.
                if (firstTopicId.Trim() != "") {
                    if (this.Context.Request.Url.AbsolutePath.ToLower().IndexOf("hnfullscreendefault.aspx") > -1
                        || this.Context.Request.Url.AbsolutePath.ToLower().IndexOf("mode=fullscreen") > -1) {
                        lPubTitleHref = listUrl + "/" + pubId + "/" + firstTopicId + "/hnfullscreenDefault.aspx" + urlParams;
                    }
                    else {
                        lPubTitleHref = listUrl + "/" + pubId + "/" + firstTopicId + "/topic.aspx" + urlParams;
                    }

                    tools.ReplacePlaceholder(ctrlHtml, "{lnkPubTitle_Href}", lPubTitleHref);
                    tools.ReplacePlaceholder(ctrlHtml, "{lnkPubTitle_innerHtml}", pubTitle);
                }
                else{
                    tools.HidePlaceholder(ctrlHtml, "lnkPubTitle");
                    tdPubCategoryInnerHtml = pubTitle;
                }

                string parentTopicsHtml = "";
                if (currTopicDocLevel > 0) {
                    if (parentBCrumbs != "") {
                        // Entries were collected nearest-first, so splitting on '~' and joining
                        // them backwards puts the farthest ancestor first. Example with anchors
                        // omitted: " » P~ » G~" becomes "» P~ » G~" after Substring(1), splits
                        // into "» P", " » G" and "", and joins as " » G» P".
                        string[] strArr = parentBCrumbs.Split('~');
                        int length = strArr.Length - 1;

                        for (int i = length; i >= 0; i--) {
                            parentTopicsHtml += strArr[i];
                        }
                    }
                    if (parentTopicsHtml != "") {
                        tools.ReplacePlaceholder(ctrlHtml, "{lnkParentTopics_innerHTML}", parentTopicsHtml);
                    }
                    else {
                        tools.ReplacePlaceholder(ctrlHtml, "{lnkParentTopics_innerHTML}", "");
                    }
                }
                else {
                    tools.ReplacePlaceholder(ctrlHtml, "{lnkParentTopics_innerHTML}", "");
                }

                // An empty value leaves the placeholder unreplaced here; Render then calls
                // RemoveUnusedPlaceholders.
                if (tdPubCategoryInnerHtml != "") {
                    tools.ReplacePlaceholder(ctrlHtml, "{tdPubCategory_innerHTML}", tdPubCategoryInnerHtml);
                }

                if (topicTitle.Trim() != "") {
                    topicTitleInnerHtml = topicTitle;
                    if (this.Context.Request.Url.AbsolutePath.ToLower().IndexOf("hnfullscreendefault.aspx") > -1
                        || this.Context.Request.Url.AbsolutePath.ToLower().IndexOf("mode=fullscreen") > -1) {
                            topicTitleHref = topicFileUrl.Replace("topic.aspx", "hnfullscreenDefault.aspx");
                            topicTitleHref += urlParams;
                    }
                    // Only the heading text goes into the slot, prefixed by the separator.
                    tools.ReplacePlaceholder(ctrlHtml, "{lnkTopicTitle_innerHtml}", " » " + topicTitleInnerHtml);
                }
                else {
                    tools.ReplacePlaceholder(ctrlHtml, "{lnkTopicTitle_innerHtml}", "");
                }
           }
        }

        /// <summary>
        /// Opens a web through a new SPSite built on the URL. If that throws, it disposes any site
        /// it created and opens a web from the request's current site instead. The caller owns the
        /// returned web and must dispose it, and its Site too when that is not the context site.
        /// </summary>
        public static SPWeb GetSPWeb(String url) {
            SPSite thisSite = null;
            try {
                thisSite = new SPSite(url);
                return thisSite.OpenWeb();
            }
            catch (Exception ex) {
                if (thisSite != null) {
                    thisSite.Dispose();
                }
                thisSite = SPContext.Current.Site;
                return thisSite.OpenWeb();
            }
        }

        /// <summary>
        /// Render this Web Part to the output parameter specified.
        /// </summary>
        /// <param name="writer"> The HTML writer to write out to </param>
        protected override void Render(HtmlTextWriter writer) {
            // Does nothing unless both tid and pid are present. The order matters: load the
            // template, fill it, clear unfilled placeholders, then apply global paths.
            if (this.Context.Request.QueryString["tid"] != null && this.Context.Request.QueryString["pid"] != null) {
                ctrlHtml = LoadCtrlHtml();
                BindData();
                ctrlHtml = tools.RemoveUnusedPlaceholders(ctrlHtml);
                ctrlHtml = tools.SetGlobalPaths(ctrlHtml);

                writer.Write(ctrlHtml.ToString());

            }

        }
        public StringBuilder LoadCtrlHtml() {
            // Reassigns ctrlHtml to the template returned for BreadCrumb.BCrumb.htm and returns
            // it; Render assigns the result again.
            ctrlHtml = tools.LoadControlHtml("BreadCrumb.BCrumb.htm");
            return ctrlHtml;
        }
    }
}
