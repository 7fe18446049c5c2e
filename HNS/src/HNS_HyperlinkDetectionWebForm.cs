/*
 * Lists the schema's hyperlink detection entries and sends the user to a separate editor page to
 * add or change one. The shared HNSchema lives in the session: each load reads it, each unload
 * writes it back, and the editor page works on Schema.hnHyperlinkDetection as the pending item.
 * Add and Modify set that pending item, Schema.SelectedIndex and a session insert flag before
 * redirecting. On the next load, UpdateHyperlinks reads the flag and either appends the pending
 * item or writes it over the entry at SelectedIndex, then rebuilds the list box.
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

namespace HNS
{
	public class HNS_HyperlinkDetectionWebForm : System.Web.UI.Page
	{
		public System.Web.UI.WebControls.Button HNS_HyperlinkDetectionRemoveButton;
		public System.Web.UI.WebControls.Button HNS_HyperlinkDetectionAddButton;
		public System.Web.UI.WebControls.Button HNS_HyperlinkDetectionModifyButton;
		public System.Web.UI.WebControls.ListBox HNS_HyperlinkDetectionListBox;
		public System.Web.UI.WebControls.Panel HNS_HyperlinkDetectionPanel;
		private HNSchema Schema; 
		/// <summary>
		/// Read from the session on each load. The Add click stores it in the session, and the load after
		/// returning from the editor reads it to choose between appending and replacing.
		/// </summary>
		private bool insertNewItem;
    public ResourceManager resources;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here

      resources = new ResourceManager(typeof(HNS.HNS_HyperlinkDetectionWebForm));

      HNS_HyperlinkDetectionAddButton.ToolTip = resources.GetString("HyperlinkDetectionAdd");
      HNS_HyperlinkDetectionRemoveButton.ToolTip = resources.GetString("HyperlinkDetectionRemove");
      HNS_HyperlinkDetectionModifyButton.ToolTip = resources.GetString("HyperlinkDetectionModify");

      // Each page in this set writes its own name here, so this session key holds the most
      // recently loaded form.
      Session["Form"] = "HNS_HyperlinkDetectionWebForm";
			Schema = (HNSchema)Session["Schema"];

			// Runs on every load, postbacks included, so a pending item from the editor is merged
			// before any button click handler runs.
			UpdateHyperlinks();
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
			this.HNS_HyperlinkDetectionAddButton.Click += new System.EventHandler(this.HNS_HyperlinkDetectionAddButton_Click);
			this.HNS_HyperlinkDetectionModifyButton.Click += new System.EventHandler(this.HNS_HyperlinkDetectionModifyButton_Click);
			this.HNS_HyperlinkDetectionRemoveButton.Click += new System.EventHandler(this.HNS_HyperlinkDetectionRemoveButton_Click);
			this.ID = "HNS_HyperlinkDetectionWebForm";
			this.Unload += new System.EventHandler(this.HNS_HyperlinkDetectionWebForm_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion



		private void HNS_HyperlinkDetectionAddButton_Click(object sender, System.EventArgs e)
		{
			// The flag travels through the session because this page instance is gone after the
			// redirect; UpdateHyperlinks reads it on the return trip and appends rather than
			// replaces.
			Session["HNS_HyperlinkDetectionInsertNewItem"] = true;
			// DirtyFlag false and SelectedIndex -1 mark a new, blank item with no position in the
			// list yet.
			Schema.DirtyFlag = false;
			Schema.SelectedIndex = -1;
			Schema.hnHyperlinkDetection = new HNHyperlinkDetection();
			// Redirect without the endResponse argument ends the current response at this call.
			this.Response.Redirect("./HNS_HLinkDetectionWebForm.aspx");

		}

		private void HNS_HyperlinkDetectionModifyButton_Click(object sender, System.EventArgs e)
		{
			// With no selection there is nothing to edit, so the click is ignored.
			if(this.HNS_HyperlinkDetectionListBox.SelectedIndex == -1)
			{
				return;
			}
			else if(Schema.HyperlinkDetections.Count > 0)
			{
				// False tells UpdateHyperlinks to write the edited item back at
				// Schema.SelectedIndex instead of appending it.
				Session["HNS_HyperlinkDetectionInsertNewItem"] = false;
				Schema.DirtyFlag = true;
				Schema.hnHyperlinkDetection = new HNHyperlinkDetection();
				// The pending item is the collection entry at the list box index, which relies on
				// the rows being in collection order, as UpdateLinks and the remove handler build
				// them.
				Schema.hnHyperlinkDetection = (HNHyperlinkDetection) Schema.HyperlinkDetections[HNS_HyperlinkDetectionListBox.SelectedIndex];
				Schema.SelectedIndex = HNS_HyperlinkDetectionListBox.SelectedIndex;
				// Passing false lets the page finish its lifecycle, so Unload still writes Schema
				// back to the session.
				this.Response.Redirect("./HNS_HLinkDetectionWebForm.aspx", false);
			}
		}

		private void HNS_HyperlinkDetectionRemoveButton_Click(object sender, System.EventArgs e)
		{
			
			if(this.HNS_HyperlinkDetectionListBox.SelectedIndex == -1)
			{
				return;
			}
			else
			{
				Session["HNS_HyperlinkDetectionInsertNewItem"] = false;
				int selectedIndex = this.HNS_HyperlinkDetectionListBox.SelectedIndex;
				// The entry is removed from the collection first, then the list box is rebuilt so
				// that row and collection indexes line up again.
				Schema.HyperlinkDetections.RemoveAt(this.HNS_HyperlinkDetectionListBox.SelectedIndex);
				HNS_HyperlinkDetectionListBox.Items.Clear();
				foreach(HNHyperlinkDetection hn in Schema.HyperlinkDetections)
				{
					HNS_HyperlinkDetectionListBox.Items.Add(hn.ToString());
					// After Clear the selection is -1, so each pass moves it down one row; with
					// three entries it ends on index 2, the last row, and an empty collection
					// leaves nothing selected.
					HNS_HyperlinkDetectionListBox.SelectedIndex = this.HNS_HyperlinkDetectionListBox.SelectedIndex +1;
				}
			}
		
		}


		private void HNS_HyperlinkDetectionWebForm_Unload(object sender, System.EventArgs e)
		{
			// Stores the page's Schema reference back into the session at the end of each request
			// that reaches Unload.
			Session["Schema"] = Schema;
		}
		public void UpdateHyperlinks()
		{
			// The schema is read again from the session rather than taken from the field.
			Schema = (HNSchema)Session["Schema"];
			// A missing or non-bool session value counts as false, so an unset flag leads to
			// replacing rather than appending.
			insertNewItem = Session["HNS_HyperlinkDetectionInsertNewItem"] is bool && (bool)Session["HNS_HyperlinkDetectionInsertNewItem"];
			// Only a pending item with a non-empty Name and a Matcher is applied; otherwise
			// nothing changes and the list box keeps its current rows.
			if(Schema.hnHyperlinkDetection != null && Schema.hnHyperlinkDetection.Name != "" && Schema.hnHyperlinkDetection.Matcher != null)
			{
				if(insertNewItem == true)
				{
					Schema.HyperlinkDetections.Add(Schema.hnHyperlinkDetection);
					insertNewItem = false;
					// Clearing the field and the session copy of the flag keeps a later load from
					// appending the same item twice.
					Session["HNS_HyperlinkDetectionInsertNewItem"] = false;
				}
				else
				{
					// Overwrites the slot chosen by the Modify handler, so SelectedIndex must
					// still be a valid index into the collection here.
					Schema.HyperlinkDetections[Schema.SelectedIndex] = Schema.hnHyperlinkDetection; 
				}
    
				UpdateLinks();
				// Dropping the pending item means the next load finds nothing to apply.
				Schema.hnHyperlinkDetection = null;
			}
		}

		

		public void UpdateLinks()
		{
			Schema = (HNSchema)Session["Schema"];
			HNS_HyperlinkDetectionListBox.Items.Clear();
			foreach(HNHyperlinkDetection hn in Schema.HyperlinkDetections)
			{
				HNS_HyperlinkDetectionListBox.Items.Add(hn.ToString());
				// Same rule as in the remove handler: the last row ends up selected.
				HNS_HyperlinkDetectionListBox.SelectedIndex = this.HNS_HyperlinkDetectionListBox.SelectedIndex +1;
			}
		}
	}
}
