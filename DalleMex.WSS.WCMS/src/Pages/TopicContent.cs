/*
 * Code-behind for a web part page that names itself after a publication. Page_Load first looks for
 * the Content web part among the controls of the master page's hnWpManager. It then adds the
 * shared script variables from Common to the page header. Finally BindData uses the listName and
 * pid query values to look up the publication's item and copies its PublicationFolderTitle into
 * the page title.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.IO;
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
    public class TopicContent : WebPartPage
    {
        private Common commons = new Common();
        private SPWebPartManager wpManager = new SPWebPartManager();
        public string pubListName = "";
        public string pubId = "";
        private string pubTitle = "";
        private HNBaseWebPart tools;
        /// <summary>
        /// Starts as a fresh instance only so that its runtime type can be compared with the
        /// manager's controls. Page_Load replaces it with the matching control if one is found.
        /// </summary>
        private Content content = new Content();

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {

            tools = new HNBaseWebPart(this.Context);
            this.wpManager = (SPWebPartManager)this.Page.Master.FindControl("hnWpManager");

            // Every control of the web part manager is checked. If several are Content instances,
            // the last one found is kept.
            for (int i = 0; i < this.wpManager.Controls.Count; i++)
            {
                if (this.wpManager.Controls[i].GetType() == this.content.GetType())
                {
                    content = (Content)this.wpManager.Controls[i];
                }
            }

            string commonVars = commons.LoadCommonScriptVars(tools);
            this.Page.Header.Controls.Add(new LiteralControl(commonVars));
            this.Page.Header.Controls.Add(new LiteralControl("\r\n"));
            BindData();
        }

        private void BindData()
        {


            if (this.Context.Request.QueryString["listName"] != null && this.Context.Request.QueryString["listName"] != "")
            {
                pubListName = this.Context.Request.QueryString["listName"];
            }

            if (this.Context.Request.QueryString["pid"] != null && this.Context.Request.QueryString["pid"] != "")
            {
                pubId = this.Context.Request.QueryString["pid"];
            }
            SPSite current = SPContext.Current.Site;
            if (current != null)
            {
                using (SPWeb oWebsite = current.OpenWeb())
                {

                    SPList publList = oWebsite.Lists[pubListName];
                    SPQuery query = new SPQuery();

                    // Matches items whose file name equals pid exactly. SecurityElement.Escape
                    // turns characters such as < and & into XML entities, so the value stays plain
                    // text inside the CAML Value element.
                    query.Query = "<Where><Eq><FieldRef Name='FileLeafRef'/><Value Type='File'>" + System.Security.SecurityElement.Escape(pubId) + "</Value></Eq></Where>";

                    SPListItemCollection listItems = publList.GetItems(query);
                    // Only the first matching item is used. If it has no PublicationFolderTitle,
                    // the title is still set, to pubTitle's initial empty value.
                    if (listItems != null && listItems.Count > 0)
                    {

                        if (listItems[0]["PublicationFolderTitle"] != null)
                        {
                            pubTitle = listItems[0]["PublicationFolderTitle"].ToString();
                        }
                        this.Page.Title = pubTitle;
                    }
                }
            }

        }
    }
}
