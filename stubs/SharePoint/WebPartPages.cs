// Plain stand-in for the SharePoint object model (see SPSite.cs): web part pages and web parts.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebPartPages
{
    public class WebPartPage : Page
    {
    }

    /// <summary>
    /// Holds the web parts of a page. Mono's System.Web has no WebPartManager, so here it is a plain control;
    /// the parts' pages only look their web parts up in its Controls.
    /// </summary>
    public class SPWebPartManager : Control
    {
    }

    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        /// <summary>Mono's WebPart leaves Direction unimplemented, and rendering a part reads it.</summary>
        public override ContentDirection Direction
        {
            get { return ContentDirection.NotSet; }
            set { }
        }
    }

    public class XmlWebPart : WebPart
    {
    }
}
