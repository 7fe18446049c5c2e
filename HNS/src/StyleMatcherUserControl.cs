/*
 * Builds a style matcher from a style name and subtraction text and delivers it to the host page
 * that Session["Form"] names. The break-level and metadata-mappings pages receive it through
 * UpdateMatcher. The glossary-terms and hyperlink-detection pages get it set on both their own
 * object and the session schema, then refresh through UpdateIdentifyingMatcher.
 */
using System;
using System.Resources;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using HNS;
using DalleMex.Schema.Model;

namespace HNS
{
	/// <summary>
	///		Summary description for StyleMatcherUserControl.
	/// </summary>
	
	public class StyleMatcherUserControl : System.Web.UI.UserControl
	{
		public  System.Web.UI.WebControls.Label HNS_StyleNameToMatchLb;
		public  System.Web.UI.WebControls.TextBox HNS_StyleNameTBox;
		public  System.Web.UI.WebControls.Label HNS_SubtractionMatcherLb;
		public  System.Web.UI.WebControls.TextBox HNS_SubtractionMatcherTB;
		public  System.Web.UI.WebControls.Button HNS_StyleMatcherAddButton;
		public  System.Web.UI.WebControls.Panel HNS_StyleMatcherPl;
		public HNStyleMatcher StyleMatcher;
		public  System.Web.UI.WebControls.Button HNS_StyleMatcherClearButton;
		public HNS_BreakLevel BreakLevel;
		public HNSchema Schema;
		public  System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
		public ResourceManager resources;

		
		private void Page_Load(object sender, System.EventArgs e)
		{
			resources = new ResourceManager(typeof(StyleMatcherUserControl));
			HNS_StyleNameToMatchLb.ToolTip = resources.GetString("StyleName");
			HNS_SubtractionMatcherLb.ToolTip = resources.GetString("SubStyle");
			
			HNS_StyleMatcherAddButton.ToolTip = resources.GetString("AddButton");
			HNS_StyleMatcherClearButton.ToolTip = resources.GetString("ClearButton");
			// The schema is read on each request, and this control never writes it back to session
			// itself.
			Schema = (HNSchema)Session["Schema"];

		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			// A fresh matcher seeds the boxes with its defaults; because posted form values are
			// applied after Init, a postback keeps what the user typed.
			StyleMatcher = new HNStyleMatcher();
			HNS_StyleNameTBox.Text = StyleMatcher.StyleName;
			HNS_SubtractionMatcherTB.Text = StyleMatcher.SubStyle;
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.HNS_StyleMatcherAddButton.Click += new System.EventHandler(this.HNS_StyleMatcherAddButton_Click);
			this.HNS_StyleMatcherClearButton.Click += new System.EventHandler(this.HNS_StyleMatcherClearButton_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void HNS_StyleMatcherAddButton_Click(object sender, System.EventArgs e)
		{
			// An empty style name makes Add do nothing.
			if ( HNS_StyleNameTBox.Text.Length >0 )
			{
				StyleMatcher.StyleName = HNS_StyleNameTBox.Text;
				StyleMatcher.SubStyle = HNS_SubtractionMatcherTB.Text;

				// Requires Session["Form"] to be set and to name the actual page type, since each
				// branch casts this.Page; a name that matches no branch drops the matcher.
				if ( Session["Form"].ToString() == "HNS_BreakLevel" )
					((HNS_BreakLevel)this.Page).UpdateMatcher(StyleMatcher);
				else if(Session["Form"].ToString() =="HNS_GlossaryTermsWebForm")
				{
					((WebForms.HNS_GlossaryTermsWebForm)this.Page).GlossaryTerm.Matcher = StyleMatcher;
					// The page's object and the schema now share this same matcher instance.
					Schema.hnGlossaryTerm.Matcher = StyleMatcher;
					((WebForms.HNS_GlossaryTermsWebForm)this.Page).UpdateIdentifyingMatcher();
				}
				else if(Session["Form"].ToString() == "HNS_HLinkDetectionWebForm")
				{
					((WebForms.HNS_HLinkDetectionWebForm)this.Page).HlinkDetection.Matcher = StyleMatcher;
					Schema.hnHyperlinkDetection.Matcher = StyleMatcher;
					((WebForms.HNS_HLinkDetectionWebForm)this.Page).UpdateIdentifyingMatcher();
				}
				else if(Session["Form"].ToString() == "HNS_MDMappingsWebForm")
					((WebForms.HNS_MDMappingsWebForm)this.Page).UpdateMatcher(StyleMatcher);
			}

		}

		private void HNS_StyleMatcherClearButton_Click(object sender, System.EventArgs e)
		{
			HNS_StyleNameTBox.Text = "";
			// Resets the box to a literal pair of quote characters; the StyleMatcher object itself
			// is not cleared.
			HNS_SubtractionMatcherTB.Text = "\"\"";
			this.Visible = true;
		}
		
				

	}
}
