/*
 * Writes the version attribute of the navigation manifest's root element as the control's content,
 * loading the manifest from a fixed server path on every render with external entity resolution
 * turned off.
 */
using System.Web;
using System.Xml;
using System.Web.UI;

namespace DalleMex.MasterIndex.Administration
{
    [ToolboxData("<{0}:HyperNovaPreReleaseVersioning runat=server></{0}:HyperNovaPreReleaseVersioning>")]
    public class HyperNovaPreReleaseVersioning : System.Web.UI.WebControls.WebControl
    {
        protected override void RenderContents(HtmlTextWriter output)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(this.Context.Server.MapPath("/_layouts/hn4fwebctrl_client/conf/CentralNavigationManifest.xml"));
            output.Write(doc.DocumentElement.Attributes["version"].Value);
        }
    }
}
