/*
 * Renders a web control that embeds an external application in an iframe, taking its address from
 * the "DalleMex/Administration" configuration section. The ApplicationToWrap property picks which
 * URL entry to use. RenderContents reads the section, finds the matching URL node by id, and
 * writes either an iframe or a fallback message.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Configuration;

namespace DalleMex.Administration.Web.Controls {
    [ToolboxData("<{0}:IframeApplicationWrapper runat=server></{0}:IframeApplicationWrapper>")]
    public class IframeApplicationWrapper: WebControl {

        /// <summary>
        /// Defaults to None, which matches no case in RenderContents, so an unset control renders
        /// the fallback message.
        /// </summary>
        private ApplicationToWrap _a2w = ApplicationToWrap.None;

        public ApplicationToWrap ApplicationToWrap {
            set {
                _a2w = value;
            }
            get {
                return _a2w;
            }
        }

        protected override void RenderContents(HtmlTextWriter writer) {
            string targetUri = "";

            // The cast assumes the "DalleMex/Administration" section is registered with Handler,
            // which returns a Sections object; otherwise sections is null or the cast throws.
            Configuration.Sections sections =
                (Configuration.Sections)ConfigurationManager.GetSection("DalleMex/Administration");

            switch(ApplicationToWrap) {
                case ApplicationToWrap.VirtualTaxonomyDesigner: {
                    // Expects a URL element with this id and a uri attribute under ExternalUrls;
                    // if either is missing, SelectSingleNode or Attributes yields null and this
                    // line throws.
                    targetUri = sections.ExternalUrls.SelectSingleNode("URL[@id='VTD']").Attributes["uri"].Value;
                    break;
                }
                case ApplicationToWrap.MasterConfigurationFile: {
                    targetUri = sections.ExternalUrls.SelectSingleNode("URL[@id='MCF']").Attributes["uri"].Value;
                    break;
                }
                case ApplicationToWrap.FieldMappingFile: {
                    targetUri = sections.ExternalUrls.SelectSingleNode("URL[@id='MFMF']").Attributes["uri"].Value;
                    break;
                }
            }
            // targetUri stays empty when no case matched, so the message is shown instead of an
            // iframe with no source.
            if (targetUri.Length > 0) {
                writer.Write(string.Format("<iframe src='{0}' class='IframeContainer'></iframe>", targetUri));
            }
            else {
                writer.Write("No Application URL Defined for this instance.");
            }

            // Child controls render after the iframe or the message.
            base.RenderContents(writer);
        }
    }
}
