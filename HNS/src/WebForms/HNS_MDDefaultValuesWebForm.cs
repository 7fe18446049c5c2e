/*
 * Edits one metadata default value entry, held in the session schema as Schema.hnMetaDataDefault,
 * through a name box, a type list, a value box and a publish-as-list checkbox. On load, the
 * controls are filled from that entry only when Schema.DirtyFlag is set, and the flag is then
 * cleared so postbacks keep the user's input. OK copies the controls back into the entry and
 * returns to the list page. Cancel returns without copying, and Unload writes the schema back to
 * the session. Choosing the ReaderNames type forces publish-as-list on and locks the checkbox,
 * both on load and when the type changes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DalleMex.Schema.Model;
using System.Resources;

namespace HNS.WebForms
{
	public class HNS_MDDefaultValuesWebForm : System.Web.UI.Page
	{
    protected System.Web.UI.WebControls.Panel HNS_MetaDataDefaultsPanel;
    protected System.Web.UI.WebControls.Label HNS_MetaDataDefaultsNameLabel;
    protected System.Web.UI.WebControls.TextBox HNS_MetaDataDefaultsNameTB;
    public  System.Web.UI.WebControls.Button HNS_MetaDataDefaultsOkBut;
    protected System.Web.UI.WebControls.Label HNS_MetaDataDefaultsTypeLb;
    public  System.Web.UI.WebControls.Button HNS_MetaDataDefaultsCancelBut;
    protected System.Web.UI.WebControls.DropDownList HNS_MetaDataDefaultsTypeDropDownList;
    protected System.Web.UI.WebControls.CheckBox HNS_MetaDataDefaultsPublishValuesAsListCheckBox;
    protected System.Web.UI.WebControls.Label HNS_MetaDataDefaultsValueLabel;
    protected System.Web.UI.WebControls.TextBox HNS_MetaDataDefaultsValueTB;
    protected System.Web.UI.WebControls.Label ErrorLabel;
		private HNSchema Schema;
		/// <summary>
		/// Static, so one value is shared by every request and session in the application rather
		/// than held per page instance.
		/// </summary>
		public static bool insertNewItem;
		protected System.Web.UI.WebControls.Label HNS_DefaultValuesLb;
    public  ResourceManager resources;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here

      resources = new ResourceManager(typeof(HNS.WebForms.HNS_MDDefaultValuesWebForm));

      HNS_MetaDataDefaultsNameLabel.ToolTip = resources.GetString("Name");
      HNS_MetaDataDefaultsTypeLb.ToolTip = resources.GetString("Type");
      HNS_MetaDataDefaultsValueLabel.ToolTip = resources.GetString("Value");
      HNS_MetaDataDefaultsPublishValuesAsListCheckBox.ToolTip = resources.GetString("PublishValuesCheck");
      HNS_MetaDataDefaultsOkBut.ToolTip = resources.GetString("OkBut");
      HNS_MetaDataDefaultsCancelBut.ToolTip = resources.GetString("CancelBut");


      Session["Form"] ="HNS_MDDefaultValuesWebForm";
			Schema = (HNSchema)Session["Schema"];
			// The error label starts hidden on each request, and only the OK handler shows it.
			this.FindControl("ErrorLabel").Visible = false;
			// A set DirtyFlag means the entry has not yet been loaded into the controls; clearing
			// it below stops later postbacks from overwriting what the user typed.
			if (Schema.DirtyFlag == true)
			{
				HNS_MetaDataDefaultsNameTB.Text = Schema.hnMetaDataDefault.Name;
				HNS_MetaDataDefaultsTypeDropDownList.Items.Clear();
				// The type list is rebuilt with an empty first entry followed by the four type
				// names.
				string [] arrayListItems = {"","Text","Number","Date","ReaderNames"};
				for (int i= 0;i<arrayListItems.GetLength(0);i++)
				{
					HNS_MetaDataDefaultsTypeDropDownList.Items.Add(new ListItem(arrayListItems[i]));
				}
				// This selects the item whose text matches the stored type, keeping the empty
				// entry at position 0.
				HNS_MetaDataDefaultsTypeDropDownList.SelectedIndex = HNS_MetaDataDefaultsTypeDropDownList.Items.IndexOf(HNS_MetaDataDefaultsTypeDropDownList.Items.FindByText(Schema.hnMetaDataDefault.Type));
				HNS_MetaDataDefaultsValueTB.Text = Schema.hnMetaDataDefault.Value;
				HNS_MetaDataDefaultsPublishValuesAsListCheckBox.Checked = Schema.hnMetaDataDefault.PublishValuesCheck;
				Schema.DirtyFlag = false;
			}
			//hack to make combobox always have empty entry
			if (HNS_MetaDataDefaultsTypeDropDownList.SelectedItem.Text == "")
			{
				// Reached whenever the selected entry is blank. After the rebuild the list selects
				// its first, empty entry, and the next statement replaces that entry's text with
				// the stored type; a blank stored type leaves it empty.
				HNS_MetaDataDefaultsTypeDropDownList.Items.Clear();
				string [] arrayListItems = {"","Text","Number","Date","ReaderNames"};
				for (int i= 0;i<arrayListItems.GetLength(0);i++)
				{
					HNS_MetaDataDefaultsTypeDropDownList.Items.Add(new ListItem(arrayListItems[i]));
				}
				HNS_MetaDataDefaultsTypeDropDownList.SelectedItem.Text = Schema.hnMetaDataDefault.Type;
			}

			// A ListItem built from text alone uses that text as its value, so SelectedValue
			// matches the type name.
			if(HNS_MetaDataDefaultsTypeDropDownList.SelectedValue == "ReaderNames")
			{
				HNS_MetaDataDefaultsPublishValuesAsListCheckBox.Checked = true;
				// ReaderNames always publishes as a list, so the checkbox is checked and locked;
				// other types re-enable it without changing its state.
				HNS_MetaDataDefaultsPublishValuesAsListCheckBox.Enabled = false;
			}
			else
			{
				HNS_MetaDataDefaultsPublishValuesAsListCheckBox.Enabled = true;
			} 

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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.HNS_MetaDataDefaultsOkBut.Click += new System.EventHandler(this.HNS_MetaDataDefaultsOkBut_Click);
			this.HNS_MetaDataDefaultsCancelBut.Click += new System.EventHandler(this.HNS_MetaDataDefaultsCancelBut_Click);
			this.HNS_MetaDataDefaultsTypeDropDownList.SelectedIndexChanged += new System.EventHandler(this.HNS_MetaDataDefaultsTypeDropDownList_SelectedIndexChanged);
			this.Unload += new System.EventHandler(this.HNS_MDDefaultValuesWebForm_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void HNS_MDDefaultValuesWebForm_Unload(object sender, System.EventArgs e)
		{
			// Runs at the end of each request that reaches Unload, saving the page's schema
			// reference to the session.
			Session["Schema"] = Schema;
		}

		private void HNS_MetaDataDefaultsOkBut_Click(object sender, System.EventArgs e)
		{
			// A non-empty name is the only check before the entry is updated.
			if (HNS_MetaDataDefaultsNameTB.Text.Length > 0)
			{
				this.FindControl("ErrorLabel").Visible = false;
				Schema.hnMetaDataDefault.Name = HNS_MetaDataDefaultsNameTB.Text;
				// Type is stored as the visible text of the selected entry, which may be the empty
				// first entry.
				Schema.hnMetaDataDefault.Type = HNS_MetaDataDefaultsTypeDropDownList.SelectedItem.Text;
				Schema.hnMetaDataDefault.Value = HNS_MetaDataDefaultsValueTB.Text;
				Schema.hnMetaDataDefault.PublishValuesCheck = HNS_MetaDataDefaultsPublishValuesAsListCheckBox.Checked;
				// Passing false lets the page finish, so Unload still stores the schema before the
				// browser follows the redirect.
				this.Response.Redirect("./HNS_MetaDataDefaultValuesWebForm.aspx", false);
			}
			// An empty name shows the message and keeps the user on this page with the entry
			// unchanged.
			if (HNS_MetaDataDefaultsNameTB.Text == "")
			{
				this.FindControl("ErrorLabel").Visible = true;
				ErrorLabel.Text = "Please enter the name";
			}
		}

		private void HNS_MetaDataDefaultsCancelBut_Click(object sender, System.EventArgs e)
		{
			// None of the control values are copied, so the entry stays as it was.
			this.Response.Redirect("./HNS_MetaDataDefaultValuesWebForm.aspx");
		}

		private void HNS_MetaDataDefaultsTypeDropDownList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Same rule as on load, applied when the user picks a type during a postback.
			if(HNS_MetaDataDefaultsTypeDropDownList.SelectedValue == "ReaderNames")
			{
				HNS_MetaDataDefaultsPublishValuesAsListCheckBox.Checked = true;
				HNS_MetaDataDefaultsPublishValuesAsListCheckBox.Enabled = false;
			}
			else
			{
				HNS_MetaDataDefaultsPublishValuesAsListCheckBox.Enabled = true;
			} 
		}
	}
}
