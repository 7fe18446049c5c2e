/*
 * Renders the body of a topic page from fields stored on the topic's list item. When tid and pid
 * are in the query string, Render loads the content template and calls BindData. BindData reads
 * TRANSFORMED, TOPIC_TYPE and ATTACHMENT_NAME from the topic.aspx item and inserts the stored
 * HTML. It keeps one of three content areas according to the topic type, and it passes the
 * attachment URL both into the template and to client script as JavaScript variables. The template
 * helper is created in OnPreRender, which runs before Render.
 */
using System;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using DalleMex.WSS.WCMS.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages.Communication;
using System.IO;
using System.Text;

namespace DalleMex.WSS.WCMS {
    /// <summary>
    /// This class encapsulates the contents of the WCMS topic page.
    /// </summary>
    [Guid("6D241536-4247-4df4-AB00-376CA6E3EA9C")]
	public class Content : System.Web.UI.WebControls.WebParts.WebPart {
        /// <summary>
        /// Template helper assigned in OnPreRender and used by Render and BindData.
        /// </summary>
        private HNBaseWebPart tools;
        private StringBuilder ctrlHtml = new StringBuilder();
        private string pubId = "";
        private string topicId = "";
        private string pubTitle = "";
        private string docTitle = "";
        private string listName = "";
        private string DOC_UNID = "";
        private string ATTACHMENT_NAME = "";
        private string tranformedHtml = "";
        private string scriptVars = "";
        private string TOPIC_TYPE = "";
        public string topicFileUrl = "";
        private string transformedStyle = "";



        protected override void OnPreRender(EventArgs e) {

            tools = new HNBaseWebPart(this.Context);

            this.Page.Header.Controls.Add(new LiteralControl(scriptVars));
            this.Page.Header.Controls.Add(new LiteralControl("\r\n"));
            base.OnPreRender(e);
        }

        /// <summary>
        /// Opens a web from the URL, or from the current site if that fails; the caller disposes
        /// the web and any site other than the context site.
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

        protected override void OnLoad(EventArgs e) {
            

            base.OnLoad(e);
        }

        /// <summary>
        /// Fills the content template from the current topic's list item; query values that are
        /// missing or empty stay as empty strings.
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
            SPSite thisSite = SPContext.Current.Site;
            string thisSiteUrl = thisSite.Url;
            string filePath = "";
            transformedStyle = "<style type='text/css'>";


            if (thisSite != null) {
                // A listName with '/' includes a sub-web path, so that URL is opened; otherwise
                // the site's top web is used.
                string webUrl = thisSite.Url + "/" + listName;
                if (listName.IndexOf("/") > -1) {
                    webUrl = thisSite.Url + "/" + listName;
                }
                else {
                    webUrl = thisSite.Url;
                }
                try {
                    SPWeb rootWeb = GetSPWeb(webUrl);
                    try {
                        // The topic item sits at site/list/publication/topic/topic.aspx; fields
                        // that are absent leave their defaults of an empty string.
                        SPFile thisFile = rootWeb.GetFile(thisSite.Url + "/" + listName + "/" + pubId + "/" + topicId + "/topic.aspx");
                        SPListItem thisSPUDLiteItem = thisFile.Item;

                        if (thisSPUDLiteItem["TRANSFORMED"] != null) {
                            tranformedHtml = thisSPUDLiteItem["TRANSFORMED"].ToString();
                        }
                        if (thisSPUDLiteItem["TOPIC_TYPE"] != null) {
                            TOPIC_TYPE = thisSPUDLiteItem["TOPIC_TYPE"].ToString();
                        }
                        if (thisSPUDLiteItem["ATTACHMENT_NAME"] != null) {
                            ATTACHMENT_NAME = thisSPUDLiteItem["ATTACHMENT_NAME"].ToString();
                        }

                        filePath = thisSite.Url + "/" + listName + "/" + pubId + "/" + DOC_UNID + "/" + ATTACHMENT_NAME;
                    }
                    finally {
                        if (rootWeb != null) {
                            SPSite rootWebSite = rootWeb.Site;
                            rootWeb.Dispose();
                            // The request's own site is not disposed; only a site that GetSPWeb
                            // opened separately is.
                            if (rootWebSite != null && rootWebSite != SPContext.Current.Site) {
                                rootWebSite.Dispose();
                            }
                        }
                    }

                }
                catch (Exception ex) {
                    // Failures are reported in the response, and rendering goes on with whatever
                    // values were read.
                    this.Context.Response.Write("exception in the content webpart : " + ex.Message);
                }
            }

            transformedStyle += "test";
            transformedStyle += "</style>";
            scriptVars += "<script type=\"text/javascript\">";
            // Each value is ECMAScript-encoded, so quotes or line breaks in it cannot end the
            // string literal.
            scriptVars += "\r\n var DOC_UNID ='" + SPHttpUtility.EcmaScriptStringLiteralEncode(DOC_UNID) + "';";
            scriptVars += "\r\n var PUB_ID ='" + SPHttpUtility.EcmaScriptStringLiteralEncode(pubId) + "';";
            scriptVars += "\r\n var blobUrl = '" + SPHttpUtility.EcmaScriptStringLiteralEncode(filePath) + "';";
            scriptVars += "\r\n var ATTACHMENT_NAME ='" + SPHttpUtility.EcmaScriptStringLiteralEncode(ATTACHMENT_NAME) + "';";

            scriptVars += "</script>";

            // The stored TRANSFORMED HTML is inserted as markup, without encoding.
            tools.ReplacePlaceholder(ctrlHtml, "{divContent_innerHTML}", tranformedHtml);

            // Exactly one area survives. "flash" keeps FlashContent, "topic" keeps
            // divTopicContent, and any other value, including empty, keeps OtherContent. The
            // comparison ignores case.
            if (TOPIC_TYPE.ToLower() == "flash") {
                //flash topic, hide the other content placeholders
                tools.HidePlaceholder(ctrlHtml, "OtherContent");
                tools.HidePlaceholder(ctrlHtml, "divTopicContent");
            }
            else if (TOPIC_TYPE.ToLower() != "topic") {
                tools.HidePlaceholder(ctrlHtml, "FlashContent");
                tools.HidePlaceholder(ctrlHtml, "divTopicContent");
            }
            else {
                tools.HidePlaceholder(ctrlHtml, "FlashContent");
                tools.HidePlaceholder(ctrlHtml, "OtherContent");
            }

            // The template receives the same attachment URL that the script exposes as blobUrl.
            tools.ReplacePlaceholder(ctrlHtml, "{blobUrl_val}", filePath);

           

            // Emits the script block under the key "vars", which ASP.NET registers once per page
            // type.
            Page.ClientScript.RegisterStartupScript(Page.GetType(), "vars", scriptVars);

        }

        /// <summary>
        /// Render this Web Part to the output parameter specified.
        /// </summary>
        /// <param name="writer"> The HTML writer to write out to </param>
        protected override void Render(HtmlTextWriter writer) {
            if (this.Context.Request.QueryString["tid"] != null && this.Context.Request.QueryString["pid"] != null) {
                ctrlHtml = LoadCtrlHtml();
                BindData();
                ctrlHtml = tools.RemoveUnusedPlaceholders(ctrlHtml);
                ctrlHtml = tools.SetGlobalPaths(ctrlHtml);

                writer.Write(ctrlHtml.ToString());

            }
            
        }
        public StringBuilder LoadCtrlHtml() {
            ctrlHtml = tools.LoadControlHtml("Content.Content.htm");
            return ctrlHtml;
        }
    }
}
