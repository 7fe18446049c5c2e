/*
 * Code-behind for a web part page that adds no behaviour of its own. OnLoad and OnPreRender only
 * pass through to WebPartPage, and Page_Load does nothing, so everything the page shows comes from
 * its markup and its web parts.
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
    public class TopicStructured : WebPartPage
    {

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

    }
}
