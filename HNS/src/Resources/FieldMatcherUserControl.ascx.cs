/*
 * Edits a field matcher made of a field name and a subtraction value, and hands it to the metadata
 * mappings page. OnInit creates a fresh HNFieldMatcher on every request, and Page_Load sets
 * tooltips and reads the schema from the session.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using DalleMex.Schema.Model;
using HNS.WebForms;

namespace HNS.Resources
{
	public class FieldMatcherUserControl : System.Web.UI.UserControl
	{
		public Label HNS_SubtractionMatcherLb;
		public TextBox HNS_SubtractionMatcherTB;
		public Label HNS_FieldNameToMatchLb;
		public TextBox HNS_FieldNameTBox;
		public Button HNS_FieldMatcherAddButton;
		public Button HNS_FieldMatcherClearButton;
		public Panel HNS_FieldMatcherPl;
        public Label HNS_ErrorLable;
		private DalleMex.Schema.Model.HNMetaDataMapping MetaDataMappings;

		private HNFieldMatcher FieldMatcher;
		private HNSchema Schema;
        public RegularExpressionValidator RegularExpressionValidator1;
        public ResourceManager resources;
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			MetaDataMappings = new HNMetaDataMapping();

			FieldMatcher = new HNFieldMatcher();
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.HNS_FieldMatcherAddButton.Click += new System.EventHandler(this.HNS_FieldMatcherAddButton_Click);
			this.HNS_FieldMatcherClearButton.Click += new System.EventHandler(this.HNS_FieldMatcherClearButton_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			resources = new ResourceManager(typeof(FieldMatcherUserControl));
			  	
			HNS_FieldNameToMatchLb.ToolTip = resources.GetString("FieldName");
			HNS_SubtractionMatcherLb.ToolTip = resources.GetString("SubField");
			HNS_FieldMatcherAddButton.ToolTip = resources.GetString("AddButton");
			HNS_FieldMatcherClearButton.ToolTip = resources.GetString("ClearButton");
			Schema = (HNSchema) Session["Schema"];
		}

		private void HNS_FieldMatcherAddButton_Click(object sender, System.EventArgs e)
		{
			// An empty field name makes Add do nothing. Any non-empty name is accepted, with no
			// check on quotes.
			if (HNS_FieldNameTBox.Text.Length > 0)
			{
				FieldMatcher.FieldName = HNS_FieldNameTBox.Text;
				FieldMatcher.SubField = HNS_SubtractionMatcherTB.Text;

				// Only the metadata mappings page is handled; for any other Session["Form"] value
				// the matcher is not sent.
				switch (Session["Form"].ToString())
				{
					case "HNS_MDMappingsWebForm":
						((HNS.WebForms.HNS_MDMappingsWebForm)this.Page).UpdateMatcher(FieldMatcher);
						break;
				}
			}
		}

		private void HNS_FieldMatcherClearButton_Click(object sender, System.EventArgs e)
		{
			HNS_FieldNameTBox.Text = "";
			// The subtraction box is reset to an empty pair of quotes rather than emptied, as the
			// other matcher controls do.
			HNS_SubtractionMatcherTB.Text = "\"\"";
            HNS_ErrorLable.Text = "";
			Visible = true;

		}
	}
}
