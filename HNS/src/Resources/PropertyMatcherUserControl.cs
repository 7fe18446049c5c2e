/*
 * Lets the user build a property matcher and pass it to the host page. The property name comes
 * from either a dropdown of built properties or a typed name, and the subtraction text from its
 * own box. OnInit makes a fresh HNPropertyMatcher on each request, and Page_Load sets tooltips and
 * reads the schema from session. The Add click fills the matcher, and choosing a dropdown entry
 * locks or unlocks the text boxes.
 */
using System;
using System.Resources;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using HNS.Resources;
using DalleMex.Schema.Model;
namespace HNS.Resources
{
	/// <summary>
	///		Summary description for PropertyMatcherUserControl.
	/// </summary>
	public class PropertyMatcherUserControl : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Label HNS_SubtractionMatcherLb;
		public System.Web.UI.WebControls.TextBox HNS_SubtractionMatcherTB;
		public System.Web.UI.WebControls.TextBox HNS_PropertyNameTBox;
		public System.Web.UI.WebControls.Button HNS_PropertyMatcherAddButton;
		public System.Web.UI.WebControls.Button HNS_PropertyMatcherClearButton;
		protected System.Web.UI.WebControls.Panel HNS_PropertyMatcherPl;
		protected System.Web.UI.HtmlControls.HtmlTable HNS_PropertyMatcherTable;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
		public System.Web.UI.WebControls.DropDownList HNS_BuiltProperties;
		protected System.Web.UI.WebControls.Label HNS_PropertyNameToMatchDD;
		protected System.Web.UI.WebControls.Label HNS_PropertyNameToMatchLb;
		public ResourceManager resources;
		private  HNPropertyMatcher PropertyMatcher;
		private  HNMetaDataMapping MetaDataMappings;
		protected System.Web.UI.WebControls.Label HNS_OR;
		private  HNSchema Schema;


		private void Page_Load(object sender, System.EventArgs e)
		{
			resources = new ResourceManager(typeof(PropertyMatcherUserControl));
			HNS_PropertyNameToMatchLb.ToolTip = resources.GetString("PropertyName");
			HNS_SubtractionMatcherLb.ToolTip = resources.GetString("SubProperty");
			HNS_PropertyMatcherAddButton.ToolTip = resources.GetString("AddButton");
			HNS_PropertyMatcherClearButton.ToolTip = resources.GetString("ClearButton");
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
			PropertyMatcher = new HNPropertyMatcher();
			MetaDataMappings = new HNMetaDataMapping();
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.HNS_BuiltProperties.SelectedIndexChanged += new System.EventHandler(this.HNS_BuiltProperties_SelectedIndexChanged);
			this.HNS_PropertyMatcherAddButton.Click += new System.EventHandler(this.HNS_PropertyMatcherAddButton_Click);
			this.HNS_PropertyMatcherClearButton.Click += new System.EventHandler(this.HNS_PropertyMatcherClearButton_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void HNS_PropertyMatcherAddButton_Click(object sender, System.EventArgs e)
		{
			// Index 0 counts as no choice, so Add needs either a real list entry or a non-empty
			// typed name; if both are given, the list entry wins.
			if ( ( HNS_BuiltProperties.SelectedIndex > 0 ) || ( HNS_PropertyNameTBox.Text.Length >0 ) )
			{
					if (HNS_BuiltProperties.SelectedIndex > 0)
				{
					PropertyMatcher.PropertyName = HNS_BuiltProperties.SelectedValue;
				}
				else
				{
					PropertyMatcher.PropertyName = HNS_PropertyNameTBox.Text;
				}
				// The subtraction text always comes from its box, even after a list pick has
				// disabled the box and set it to two quote characters.
				PropertyMatcher.SubProperty = HNS_SubtractionMatcherTB.Text;
				// Requires Session["Form"] to hold the host form's name. Only the metadata
				// mappings form receives the matcher, and the cast needs the page to really be
				// that type.
				if ( Session["Form"].ToString() == "HNS_MDMappingsWebForm" )
					((WebForms.HNS_MDMappingsWebForm)this.Page).UpdateMatcher(PropertyMatcher);
			}
		}

		private void HNS_PropertyMatcherClearButton_Click(object sender, System.EventArgs e)
		{
			HNS_PropertyNameTBox.Text = "";
			// Reset to a literal pair of quote characters, not to empty text, which matches what
			// the dropdown handler writes.
			HNS_SubtractionMatcherTB.Text = "\"\"";
			HNS_BuiltProperties.ClearSelection();
			this.Visible = true;
		}
		private void HNS_BuiltProperties_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Picking a real entry disables typing so the two name sources are not mixed, and
			// going back to index 0 re-enables the boxes; both branches blank the name and reset
			// the subtraction text.
			if (HNS_BuiltProperties.SelectedIndex > 0)
			{
				HNS_PropertyNameTBox.Text = "";
				HNS_SubtractionMatcherTB.Text = "\"\"";
				HNS_PropertyNameTBox.Enabled = false;
				HNS_SubtractionMatcherTB.Enabled = false;
			}
			else
			{
				HNS_PropertyNameTBox.Enabled = true;
				HNS_SubtractionMatcherTB.Enabled = true;
				HNS_PropertyNameTBox.Text = "";
				HNS_SubtractionMatcherTB.Text = "\"\"";
			}
			this.Visible = true;
		}
		
	}
}
