/*
 * Web control that embeds one external administration application in an iframe. It picks the
 * address from the ExternalUrls node of the DalleMex/Administration configuration according to the
 * ApplicationToWrap setting, or writes a notice when no address applies.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using DalleMex.Administration.Web.Configuration;

namespace DalleMex.Administration.Web.Controls
{
    [ToolboxData("<{0}:IframeApplicationWrapper runat=server></{0}:IframeApplicationWrapper>")]
    public class IframeApplicationWrapper : WebControl
    {
        public IframeApplicationWrapper()
        {
        }
        /// <summary>
        /// Set to None explicitly because None is the last member, so the enum's default value
        /// would otherwise be VirtualTaxonomyDesigner.
        /// </summary>
        private ApplicationToWrap _a2w = ApplicationToWrap.None;

        public ApplicationToWrap ApplicationToWrap
        {
            get { return _a2w; }
            set { _a2w = value; }
        }
        protected override void RenderContents(HtmlTextWriter writer)
        {
            string _sUrl = "";
            Sections se = (Sections)ConfigurationManager.GetSection("DalleMex/Administration");
            // Each application maps to a URL element by id (VTD, MCF or MFMF) whose uri attribute
            // is the address; None matches no case and leaves the address empty.
            switch (ApplicationToWrap)
            {
                case ApplicationToWrap.VirtualTaxonomyDesigner:
                    _sUrl = se.ExternalUrls.SelectSingleNode("URL[@id='VTD']").Attributes["uri"].Value;
                    break;
                case ApplicationToWrap.MasterConfigurationFile:
                    _sUrl = se.ExternalUrls.SelectSingleNode("URL[@id='MCF']").Attributes["uri"].Value;
                    break;
                case ApplicationToWrap.FieldMappingFile:
                    _sUrl = se.ExternalUrls.SelectSingleNode("URL[@id='MFMF']").Attributes["uri"].Value;
                    break;
            }
            // An empty uri attribute also ends up here, showing the notice instead of an empty
            // frame.
            if(_sUrl.Length>0)
                writer.Write(String.Format("<iframe src='{0}' class='IframeContainer'></iframe>",_sUrl));
            else
                writer.Write("No Application URL Defined for this instance.");
            base.RenderContents(writer);
        }
    }

    public enum ApplicationToWrap
    {
        VirtualTaxonomyDesigner,
        MasterConfigurationFile,
        FieldMappingFile,
        None
    }
}
