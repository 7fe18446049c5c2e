/*
 * Shows a SharePoint list view as HTML produced by an XSLT stylesheet. RenderContents picks the
 * view name from the view query value, or failing that from the navctx cookie. It builds the view
 * URL from the listName query value when one is present and resolves the view. It then turns the
 * view into an object model, serializes it to XML and transforms it with a stylesheet from the
 * site's Style Library, passing in page, site, language, item style and item limit. Errors at each
 * stage are written into the page output instead of being thrown.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Xsl;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using DalleMex.Wcms.ListView.Core;
using Microsoft.SharePoint.Utilities;

namespace DalleMex.WSS.WCMS {
	/// <summary>
	/// HnListView (WebPart), displays List View on a page as bulleted text
	/// </summary>
    [Guid("64F60F59-A585-4e2a-8BAD-6C01E6782BB6")]
	public class HnListView : Microsoft.SharePoint.WebPartPages.WebPart {

        #region global variables
		private string itemStyle = string.Empty;
		private string webUrl = string.Empty;
		private string listName = string.Empty;
		private string filterType1 = string.Empty;
		private string filterValue1 = string.Empty;
		private string filterField1 = string.Empty;
        private int itemLimit;
		private string listUrl = string.Empty;
        public string viewUrl = "";
        private string topicId = "";
        private string DOC_UNID = "";
        private string pubId = "";
        #endregion

		[DefaultValue(15), Browsable(true), WebDisplayName("Item limit to limit the amount of data that is returned to users."), Personalizable(PersonalizationScope.Shared), Category("HnListView Parameters"), WebBrowsable(true)]
		public int ItemLimit {
			// Negative values are stored as -1; zero and positive values are kept as given.
			set {
				if (value >= 0)
					itemLimit = value;
				else
					itemLimit = -1;
			}
			get {
				return itemLimit;
			}
		}
		[Personalizable(PersonalizationScope.Shared), Category("HnListView Parameters"), DefaultValue(""), WebDisplayName("Item Style"), Browsable(true), WebBrowsable(true)]
		public string ItemStyle {
			set {
				itemStyle = value;
			}
			get {
				return itemStyle;
			}
		}
		[Category("HnListView Parameters"), Personalizable(PersonalizationScope.Shared), WebDisplayName("The Url of the List view to display."), Browsable(true), DefaultValue(""), WebBrowsable(true)]
		public string ListUrl {
			set {
                
				listUrl = value;
			}
			get {
				return listUrl;
			}
		}

        /// <summary>
		/// Overridden method that creates HnList View
		/// </summary>
		/// <param name="output"></param>
		protected override void RenderContents(HtmlTextWriter output) {
			SPSite thisSite = SPContext.Current.Site;
			string thisSiteUrl = thisSite.Url;
			
			string view = "";
            SPView cuView;

            try {
                string viewParam = "";
                // A view given in the query string wins; "date" is stored as "chronology".
                if (Context.Request.QueryString["view"] != null && !string.IsNullOrEmpty(Context.Request.QueryString["view"].ToLower()))
                {
                    view = Context.Request.QueryString["view"];
                    if (view.ToLower() == "date") {
                        view = "chronology";
                    }
                    // Remembers the chosen view in the navctx cookie so that later requests
                    // without a view value reuse it.
                    HttpCookie navctxCookie = new HttpCookie("navctx");
                    navctxCookie.Value = view;
                    Context.Response.Cookies.Add(navctxCookie);
                }
                // With no view in the query string, the value saved in the navctx cookie is used
                // if there is one.
                if (view.Trim() == "") {
                    HttpCookie ck = new HttpCookie("navctx");
                    ck = Context.Request.Cookies["navctx"];

                    if (ck != null) {
                        view = ck.Value;
                    }
                }
                if (Context.Request.QueryString["listName"] != null && Context.Request.QueryString["listName"] != "") {
                    viewParam = Context.Request.QueryString["listName"];
                    listName = viewParam;
                    // A listName in the query string overrides the configured ListUrl. Example:
                    // listName Docs and view chronology give site/Docs/Forms/chronology.aspx.
                    viewUrl = thisSite.Url + "/" + listName + "/Forms/" + view + ".aspx";
                    ListUrl = viewUrl;
                }
                cuView = HnSPListUtil.GetViewByUrl(ListUrl, Context);


                // A null view ends rendering with an error line instead of continuing.
                if (cuView == null)
                    throw new System.ArgumentException("Non-existing list or view specified.", "List Url");
            }
            catch (Exception ex) {
                output.WriteLine("Details: " + ex.Message);
                return;
            }

			try {
                // The view and its name are turned into an object model and serialized to XML,
                // which becomes the input of the transform.
                HnListViewUtil objectModel = HnSPListUtil.GenerateListViewObjectModel(cuView, view);
				XmlDocument objectModelXml = HnXmlUtil.SerializeObjectModel(objectModel, typeof(HnListViewUtil));

				XmlDocument xsltDocument = new XmlDocument();
                SPWeb currentWeb = SPControl.GetContextWeb(Context);
                
                try {
				    // The stylesheet comes from a fixed path under the current site's Style
				    // Library.
				    string xsltDocumentUrl = thisSiteUrl + "/Intranet6/Style Library/HNWCMS/StandardList.xsl";
				    if ( xsltDocumentUrl.Length > 0)
					    xsltDocument.LoadXml(HnFileUtil.LoadDocument(xsltDocumentUrl, Context));
				    else {
					    System.IO.Stream s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType(), "StandardList.xsl");
					    xsltDocument.Load(s);
				    }
                }
                catch (Exception xslEx) {
                    output.WriteLine("Cannot read the specified Xslt-file.<br/>");
                    output.WriteLine("Details: " + xslEx.Message);
                    return;
                }
                
				XsltArgumentList transformationArguments = new XsltArgumentList();
                // The values passed here are available to the stylesheet as top-level parameters
                // with an empty namespace.
                transformationArguments.AddParam("currentPage", "", Page.Request.Url.AbsoluteUri);
				transformationArguments.AddParam("currentSiteUrl", "", currentWeb.Url + "/");
				transformationArguments.AddParam("lcid", "", currentWeb.Language.ToString());
				transformationArguments.AddParam("WebUrl", "", currentWeb.Url);
				transformationArguments.AddParam("ItemStyle", "", itemStyle);
                transformationArguments.AddParam("ItemLimit", "", (itemLimit).ToString());

				// The transform runs with this assembly's evidence; its output string is written
				// to the page as-is.
				string resultDocument = HnXmlUtil.TransformXml(objectModelXml, xsltDocument, transformationArguments, this.GetType().Assembly.Evidence);

				output.Write(resultDocument);
                
			}
			catch (Exception ex) {
				output.WriteLine("Error occurred: " + ex.Message + "<br/>");
				output.WriteLine("Details: " + ex.ToString() + "<br/>" + ex.StackTrace);
			}
			// Runs after the transform output, or after an error message from the last catch.
			base.RenderContents(output);
		}
	}
}
