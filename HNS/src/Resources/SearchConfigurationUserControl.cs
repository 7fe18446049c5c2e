/*
 * Edits the search settings of the schema kept in Session["Schema"]: the database to search, the
 * link resolution page and extra parameters. Page_Load sets tooltips and fetches the schema, and
 * the Add click copies the three boxes into the glossary-term or hyperlink-detection part that
 * Session["Form"] selects. Unload writes the schema back. Because Load runs before click handlers
 * and Unload runs after them, the same object is fetched, changed and stored within one request.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using DalleMex.Schema.Model;

namespace HNS.Resources
{
	/// <summary>
	///		Summary description for SearchConfigurationUserControl.
	/// </summary>
	public class SearchConfigurationUserControl : System.Web.UI.UserControl		
	{
		public System.Web.UI.WebControls.Label HNS_SearchConfigurationDBToSearchLb;
		public System.Web.UI.WebControls.TextBox HNS_SearchConfigurationDBToSearchTBox;
		public System.Web.UI.WebControls.Button HNS_SearchConfigurationAddButton;
		public System.Web.UI.WebControls.Label HNS_SearchConfigurationLinkResolutionAspxLb;
		public System.Web.UI.WebControls.TextBox HNS_SearchConfigurationLinkResolutionAspxTB;
		public System.Web.UI.WebControls.Panel HNS_SearchConfigurationPl;
		public System.Web.UI.HtmlControls.HtmlTable HNS_SearchConfigurationTable;
		public System.Web.UI.WebControls.Label HNS_SearchConfigurationAdditionalParametersLb;
		public System.Web.UI.WebControls.TextBox HNS_SearchConfigurationAdditionalParametersTb;
		public System.Web.UI.WebControls.Button HNS_SearchConfigurationClearButton;


		/// <summary>
		/// Holds the session schema only for the current request; it is reloaded in Page_Load and
		/// stored again in Unload.
		/// </summary>
		HNSchema Schema;
		public ResourceManager resources;

		private void Page_Load(object sender, System.EventArgs e)
		{
			resources = new ResourceManager(typeof(SearchConfigurationUserControl));
			HNS_SearchConfigurationDBToSearchLb.ToolTip = resources.GetString("DatabaseSearch");
			HNS_SearchConfigurationLinkResolutionAspxLb.ToolTip = resources.GetString("LinkResolution");
			HNS_SearchConfigurationAdditionalParametersLb.ToolTip = resources.GetString("Parameters");
			HNS_SearchConfigurationAddButton.ToolTip = resources.GetString("OKButton");
			HNS_SearchConfigurationClearButton.ToolTip = resources.GetString("CancelBtn");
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
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.HNS_SearchConfigurationAddButton.Click += new System.EventHandler(this.HNS_SearchConfigurationAddButton_Click);
			this.HNS_SearchConfigurationClearButton.Click += new System.EventHandler(this.HNS_SearchConfigurationClearButton_Click);
			this.Unload += new System.EventHandler(this.SearchConfigurationUserControl_Unload);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void HNS_SearchConfigurationAddButton_Click(object sender, System.EventArgs e)
		{
			// Session["Form"] must be set; any form name other than these two leaves the schema
			// untouched.
			if(Session["Form"].ToString() == "HNS_GlossaryTermsWebForm")
			{
				// The glossary term keeps the same three inputs under LinkHandler and
				// LinkParameters, where hyperlink detection uses LinkResolutionASPX and
				// AdditionalParameters.
				Schema.hnGlossaryTerm.DatabaseToSearch = HNS_SearchConfigurationDBToSearchTBox.Text;
				Schema.hnGlossaryTerm.LinkHandler = HNS_SearchConfigurationLinkResolutionAspxTB.Text;
				Schema.hnGlossaryTerm.LinkParameters = HNS_SearchConfigurationAdditionalParametersTb.Text;
			}
			else if(Session["Form"].ToString() =="HNS_HLinkDetectionWebForm")
			{
				Schema.hnHyperlinkDetection.DatabaseToSearch = HNS_SearchConfigurationDBToSearchTBox.Text;
				Schema.hnHyperlinkDetection.LinkResolutionASPX = HNS_SearchConfigurationLinkResolutionAspxTB.Text;
				Schema.hnHyperlinkDetection.AdditionalParameters = HNS_SearchConfigurationAdditionalParametersTb.Text;
			}
		}

		/// <summary>
		/// Clears only the boxes; values already copied into the schema stay as they are.
		/// </summary>
		private void HNS_SearchConfigurationClearButton_Click(object sender, System.EventArgs e)
		{												
			HNS_SearchConfigurationLinkResolutionAspxTB.Text = "";
			HNS_SearchConfigurationDBToSearchTBox.Text = "";
			HNS_SearchConfigurationAdditionalParametersTb.Text = "";
			this.Visible = true;
		}

		private void SearchConfigurationUserControl_Unload(object sender, System.EventArgs e)
		{
			// Writes the reference back on every request, even when Add was not clicked; if the
			// session held no schema, null is stored.
			Session["Schema"] = Schema;

		}
	}
}
