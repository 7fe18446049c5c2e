/*
 * Edits one metadata filtering entry, Schema.hnMetaDataFiltering, with an input name, an output
 * name, a type list and a publish-as-list checkbox. The HNSchema comes from the session on every
 * load and goes back into it on Unload. Controls are filled from the entry only while
 * Schema.DirtyFlag is set; the flag is then cleared so later postbacks keep what was typed. OK
 * writes the controls back and returns to the filtered values list page when an input name is
 * given. Cancel returns without writing, and a ReaderNames type forces publish-as-list on and
 * locks the checkbox.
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
	public class HNS_MDFilteredValuesWebForm : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label HNS_MetaDataFilteringInputNameLabel;
		protected System.Web.UI.WebControls.TextBox HNS_MetaDataFilteringInputNameTB;
		protected System.Web.UI.WebControls.Button HNS_MetaDataFilteringOkBut;
		protected System.Web.UI.WebControls.Label HNS_MetaDataFilteringTypeLb;
		protected System.Web.UI.WebControls.DropDownList HNS_MetaDataFilteringTypeDropDownList;
		protected System.Web.UI.WebControls.CheckBox HNS_MetaDataFilteringPublishValuesAsListCheckBox;
		protected System.Web.UI.WebControls.Label HNS_MetaDataFilteringOutputNameLabel;
		protected System.Web.UI.WebControls.TextBox HNS_MetaDataFilteringOutputNameTB;
		protected System.Web.UI.WebControls.Panel HNS_MetaDataFilteringPanel;
		protected System.Web.UI.WebControls.Button HNS_MetaDataFilteringCancelBut;
		private HNSchema Schema;
		protected System.Web.UI.WebControls.Label ErrorLabel;
		protected System.Web.UI.HtmlControls.HtmlTable HNS_MDFilteredValuesTable;
    public  ResourceManager resources;

		
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here

      resources = new ResourceManager(typeof(HNS.WebForms.HNS_MDFilteredValuesWebForm));

      HNS_MetaDataFilteringInputNameLabel.ToolTip = resources.GetString("InputName");
      HNS_MetaDataFilteringTypeLb.ToolTip = resources.GetString("Type");
      HNS_MetaDataFilteringOutputNameLabel.ToolTip = resources.GetString("OutputName");
      HNS_MetaDataFilteringPublishValuesAsListCheckBox.ToolTip = resources.GetString("PublishValuesCheck");
      HNS_MetaDataFilteringOkBut.ToolTip = resources.GetString("OkBut");
      HNS_MetaDataFilteringCancelBut.ToolTip = resources.GetString("CancelBut");


      Session["Form"] = "HNS_MDFilteredValuesWebForm";
			Schema = (HNSchema)Session["Schema"];
			// Hidden at the start of each request; only an OK click with an empty input name makes
			// it visible.
			this.FindControl("ErrorLabel").Visible = false;

			// Loading from the entry happens once per visit, because clearing DirtyFlag at the end
			// of this block stops postbacks from replacing user input with stored values.
			if (Schema.DirtyFlag == true)
			{
				HNS_MetaDataFilteringInputNameTB.Text = Schema.hnMetaDataFiltering.InputName;
				HNS_MetaDataFilteringTypeDropDownList.Items.Clear();
				// Five entries: an empty one first, then the four type names.
				string [] arrayListItems = {"","Text","Number","Date","ReaderNames"};

				for (int i= 0;i<arrayListItems.GetLength(0);i++)
				{
					HNS_MetaDataFilteringTypeDropDownList.Items.Add(new ListItem(arrayListItems[i]));
				}		

				// This selects the item whose text matches the stored type, keeping the empty
				// entry at position 0.
				HNS_MetaDataFilteringTypeDropDownList.SelectedIndex = HNS_MetaDataFilteringTypeDropDownList.Items.IndexOf(HNS_MetaDataFilteringTypeDropDownList.Items.FindByText(Schema.hnMetaDataFiltering.Type));
				// The output name is copied as is and may be empty.
				HNS_MetaDataFilteringOutputNameTB.Text = Schema.hnMetaDataFiltering.OutputName;
				HNS_MetaDataFilteringPublishValuesAsListCheckBox.Checked = Schema.hnMetaDataFiltering.PublishValuesCheck;
				Schema.DirtyFlag = false;
			}
			//hack to make combobox always have empty entry
			if(HNS_MetaDataFilteringTypeDropDownList.SelectedItem.Text == "")
			{
				// Runs when the selected entry is blank. After the rebuild the first, empty entry
				// is selected, and its text is then overwritten with the stored type, so a blank
				// stored type keeps it empty.
				HNS_MetaDataFilteringTypeDropDownList.Items.Clear();
				string [] arrayListItems = {"","Text","Number","Date","ReaderNames"};

				for (int i= 0;i<arrayListItems.GetLength(0);i++)
				{
					HNS_MetaDataFilteringTypeDropDownList.Items.Add(new ListItem(arrayListItems[i]));
				}		
				HNS_MetaDataFilteringTypeDropDownList.SelectedItem.Text = Schema.hnMetaDataFiltering.Type;
			}

			// Items were built from text only, so SelectedValue equals the visible type name.
			if(HNS_MetaDataFilteringTypeDropDownList.SelectedValue == "ReaderNames")
			{
				HNS_MetaDataFilteringPublishValuesAsListCheckBox.Checked = true;
				// Checked and locked for ReaderNames; for the other types only the lock is lifted
				// and the user's choice is kept.
				HNS_MetaDataFilteringPublishValuesAsListCheckBox.Enabled = false;
			}
			else
			{
				HNS_MetaDataFilteringPublishValuesAsListCheckBox.Enabled = true;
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
			this.HNS_MetaDataFilteringOkBut.Click += new System.EventHandler(this.HNS_MetaDataFilteringOkBut_Click);
			this.HNS_MetaDataFilteringCancelBut.Click += new System.EventHandler(this.HNS_MetaDataFilteringCancelBut_Click);
			this.HNS_MetaDataFilteringTypeDropDownList.SelectedIndexChanged += new System.EventHandler(this.HNS_MetaDataFilteringTypeDropDownList_SelectedIndexChanged);
			this.Unload += new System.EventHandler(this.HNS_MDFilteredValuesWebForm_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void HNS_MetaDataFilteringCancelBut_Click(object sender, System.EventArgs e)
		{
			// No control values are written, so the entry stays as loaded.
			this.Response.Redirect("./HNS_MetaDataFilteredValuesWebForm.aspx");
		}

		private void HNS_MetaDataFilteringOkBut_Click(object sender, System.EventArgs e)
		{
			// Only the input name is required; the output name and type may be left blank.
			if (HNS_MetaDataFilteringInputNameTB.Text.Length > 0)
			{
				this.FindControl("ErrorLabel").Visible = false;
				Schema.hnMetaDataFiltering.InputName = HNS_MetaDataFilteringInputNameTB.Text;
				// The type saved is the selected item's text, which can be the empty first entry.
				Schema.hnMetaDataFiltering.Type = HNS_MetaDataFilteringTypeDropDownList.SelectedItem.Text;
				Schema.hnMetaDataFiltering.OutputName = HNS_MetaDataFilteringOutputNameTB.Text;
				Schema.hnMetaDataFiltering.PublishValuesCheck = HNS_MetaDataFilteringPublishValuesAsListCheckBox.Checked;
				// With false the response is not ended, so Unload still saves the schema to the
				// session.
				this.Response.Redirect("./HNS_MetaDataFilteredValuesWebForm.aspx", false);
			}
			// An empty input name shows the message and stays on this page.
			if (HNS_MetaDataFilteringInputNameTB.Text == "")
			{
				this.FindControl("ErrorLabel").Visible = true;
				ErrorLabel.Text = "Please enter the inputname";
			}
		}

		private void HNS_MDFilteredValuesWebForm_Unload(object sender, System.EventArgs e)
		{
			// Saves this request's schema reference back to the session.
			Session["Schema"] = Schema;
		}

		private void HNS_MetaDataFilteringTypeDropDownList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Repeats the load-time ReaderNames rule when the type changes during a postback.
			if(HNS_MetaDataFilteringTypeDropDownList.SelectedValue == "ReaderNames")
			{
				HNS_MetaDataFilteringPublishValuesAsListCheckBox.Checked = true;
				HNS_MetaDataFilteringPublishValuesAsListCheckBox.Enabled = false;
			}
			else
			{
				HNS_MetaDataFilteringPublishValuesAsListCheckBox.Enabled = true;
			} 
		}

	}
}
