namespace HNS
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	/// Settings page for the document title of the publication.
	/// </summary>
	public class HNS_PublicationHeaderWebForm : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Panel HNS_PublicationHeaderPanel;
        protected System.Web.UI.WebControls.Label HNS_PublicationHeaderDocTitleLabel;
		public System.Web.UI.WebControls.TextBox HNS_AboutDocumentTitleTextBox;
        public System.Resources.ResourceManager resources;
        public DalleMex.Schema.Model.HNSchema Schema;

        private void Page_Load(object sender, System.EventArgs e)
		{
			// Runs on every request, postbacks included, so Session["Form"] names this page and
			// Schema is reloaded from the session each time.
			Session["Form"] = "HNS_PublicationHeaderWebForm";
			Schema = (DalleMex.Schema.Model.HNSchema)Session["Schema"];
            resources = new System.Resources.ResourceManager(typeof(HNS_PublicationHeaderWebForm));

            HNS_PublicationHeaderDocTitleLabel.ToolTip = resources.GetString("PublicationHeaderLabel");

		}

		#region Web Form Designer generated code
		override protected void OnInit(System.EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
