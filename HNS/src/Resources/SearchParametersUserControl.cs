/*
 * Edits the target topic title and publication title in the schema's hyperlink-detection settings.
 * The schema is read from Session["Schema"] in Page_Load and written back in Unload, and the Add
 * click changes it in between.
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
	///		Summary description for SearchParametersUserControl.
	/// </summary>
	public class SearchParametersUserControl : System.Web.UI.UserControl
	{
		public  System.Web.UI.WebControls.Label HNS_SearchParametersTargetTopicTitleLb;
		public  System.Web.UI.WebControls.TextBox HNS_SearchParametersTargetTopicTitleTBox;
		public  System.Web.UI.WebControls.Button HNS_SearchParametersAddButton;
		public  System.Web.UI.WebControls.Label HNS_SearchParametersPublicationTitleLb;
		public  System.Web.UI.WebControls.TextBox HNS_SearchParametersPublicationTitleTB;
		public  System.Web.UI.WebControls.Button HNS_SearchParametersClearButton;
		public  System.Web.UI.WebControls.Panel HNS_SearchParametersPl;
		public  System.Web.UI.HtmlControls.HtmlTable HNS_SearchParametersTable;

		/// <summary>
		/// Valid only within one request; Page_Load fills it before any click handler runs.
		/// </summary>
		HNSchema Schema;
		public ResourceManager resources;

		private void Page_Load(object sender, System.EventArgs e)
		{
			resources = new ResourceManager(typeof(SearchParametersUserControl));
			HNS_SearchParametersTargetTopicTitleLb.ToolTip = resources.GetString("TargetTopicTitle");
			HNS_SearchParametersPublicationTitleLb.ToolTip = resources.GetString("PublicationTitle");
			HNS_SearchParametersAddButton.ToolTip = resources.GetString("OKButton");
			HNS_SearchParametersClearButton.ToolTip = resources.GetString("CancelBtn");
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
			this.HNS_SearchParametersAddButton.Click += new System.EventHandler(this.HNS_SearchParametersAddButton_Click);
			this.HNS_SearchParametersClearButton.Click += new System.EventHandler(this.HNS_SearchParametersClearButton_Click);
			this.Unload += new System.EventHandler(this.SearchParametersUserControl_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void HNS_SearchParametersAddButton_Click(object sender, System.EventArgs e)
		{
			// Writes whatever Session["Form"] holds, and empty boxes overwrite the stored titles
			// with empty text.
			Schema.hnHyperlinkDetection.TargetTopicTitle = HNS_SearchParametersTargetTopicTitleTBox.Text;
			Schema.hnHyperlinkDetection.PublicationTitle = HNS_SearchParametersPublicationTitleTB.Text;
		}

		private void HNS_SearchParametersClearButton_Click(object sender, System.EventArgs e)
		{
			// The target topic title is reset to the literal %T rather than emptied, while the
			// publication title is emptied; the schema is not touched until Add is clicked.
			HNS_SearchParametersTargetTopicTitleTBox.Text = "%T";
			HNS_SearchParametersPublicationTitleTB.Text = "";
			this.Visible = true;
		}

		private void SearchParametersUserControl_Unload(object sender, System.EventArgs e)
		{
			// Stores the schema back on every request, even when nothing was changed.
			Session["Schema"] = Schema;
		}
		
	}
}
