/*
 * Edits the session schema's list of metadata filterings, together with a detail page at
 * HNS_MDFilteredValuesWebForm.aspx that edits one item at a time. Add stages a blank
 * HNMetaDataFiltering with SelectedIndex set to -1; Modify stages the selected element with its
 * index. When this page loads again, UpdateFilterings appends the staged item if SelectedIndex is
 * -1 or replaces the entry at that index, then refills the list box. The Unload handler stores
 * Schema back in the session at the end of each request.
 */
namespace HNS
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using DalleMex.Schema.Model;
	using System.Resources;
	
	
	public class HNS_MetaDataFilteredValuesWebForm : System.Web.UI.Page
	{
		public System.Web.UI.WebControls.ListBox HNS_MetaDataFilteredListBox;
		public System.Web.UI.WebControls.Button HNS_MetaDataFilteredAddButton;
		public System.Web.UI.WebControls.Button HNS_MetaDataFilteredModifyButton;
		public System.Web.UI.WebControls.Button HNS_MetaDataFilteredRemoveButton;
		public System.Web.UI.WebControls.ListBox HNS_MetaDataFilteringListBox;
		public System.Web.UI.WebControls.Button HNS_MetaDataFilteringAddButton;
		public System.Web.UI.WebControls.Button HNS_MetaDataFilteringModifyButton;
		public System.Web.UI.WebControls.Button HNS_MetaDataFilteringRemoveButton;
		public System.Web.UI.WebControls.Panel HNS_MetaDataFilteredValuesPanel;

//		Private Variables

		private HNSchema Schema;
		public ResourceManager resources;
		/// <summary>
		/// Static, so it keeps its value across the redirect and the return. The merge decides
		/// whether to append or replace from the session schema's SelectedIndex.
		/// </summary>
		private static bool insertNewItem;

//		Form Event Handlers ---------------

		private void Page_Load(object sender, System.EventArgs e)
		{
			this.resources = new ResourceManager(typeof(HNS_MetaDataFilteredValuesWebForm));
			HNS_MetaDataFilteringAddButton.ToolTip = resources.GetString("MetaDataFilteringAdd");
			HNS_MetaDataFilteringRemoveButton.ToolTip = resources.GetString("MetaDataFilteringRemove");
			HNS_MetaDataFilteringModifyButton.ToolTip = resources.GetString("MetaDataFilteringModify");
			Session["Form"] = "HNS_MetaDataFilteredValuesWebForm";
			Schema = (HNSchema) Session["Schema"];
			// Page_Load runs before the click handlers, so any staged filtering is merged before a
			// button on this postback acts on the list.
			UpdateFilterings();
		}
		#region Web Form Designer generated code

		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		override protected void OnInit(EventArgs e) 
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		private void InitializeComponent()
		{ 
			this.HNS_MetaDataFilteringAddButton.Click += new System.EventHandler(this.HNS_MetaDataFilteringAddButton_Click);
			this.HNS_MetaDataFilteringModifyButton.Click += new System.EventHandler(this.HNS_MetaDataFilteringModifyButton_Click);
			this.HNS_MetaDataFilteringRemoveButton.Click += new System.EventHandler(this.HNS_MetaDataFilteringRemoveButton_Click);
			this.Unload += new System.EventHandler(this.HNS_MetaDataFilteredValuesWebForm_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private 
		void HNS_MetaDataFilteringAddButton_Click(object sender, System.EventArgs e)
		{
			// A static field is shared by every instance of the page in the application, not kept
			// per session.
			insertNewItem = true;
			Schema.DirtyFlag = false;
			// -1 is what later makes the merge append instead of replace.
			Schema.SelectedIndex = -1;
			Schema.hnMetaDataFiltering = new HNMetaDataFiltering();
			// This overload ends the response at once, unlike the Modify handler, which passes
			// false.
			Response.Redirect("./HNS_MDFilteredValuesWebForm.aspx");
		}
		
		private 
		void HNS_MetaDataFilteringModifyButton_Click(object sender, System.EventArgs e)
		{
			if (Schema.MetaDataFilterings.Count > 0 && HNS_MetaDataFilteringListBox.SelectedIndex != -1)
			{
				insertNewItem = false;
				Schema.DirtyFlag = true;
				Schema.hnMetaDataFiltering = new HNMetaDataFiltering();
				// The staged item is the list's own element, and the next line records its index
				// for the merge to replace.
				Schema.hnMetaDataFiltering = (HNMetaDataFiltering) Schema.MetaDataFilterings[HNS_MetaDataFilteringListBox.SelectedIndex];		
				Schema.SelectedIndex = HNS_MetaDataFilteringListBox.SelectedIndex;
				// Passing false lets the page finish its lifecycle, so the Unload handler still
				// stores Schema in the session.
				Response.Redirect("./HNS_MDFilteredValuesWebForm.aspx", false);
			}
		}
		
		private 
		void HNS_MetaDataFilteringRemoveButton_Click(object sender, System.EventArgs e)
		{
			if (HNS_MetaDataFilteringListBox.SelectedIndex == -1)
			{
				return;
			}

			insertNewItem = false;

			// The list box index is used directly as the collection index, which holds because the
			// list box is filled from the collection in the same order.
			Schema.MetaDataFilterings.RemoveAt(HNS_MetaDataFilteringListBox.SelectedIndex);
			HNS_MetaDataFilteringListBox.Items.Clear();
			foreach(HNMetaDataFiltering metaDataFiltering in Schema.MetaDataFilterings)
			{
				HNS_MetaDataFilteringListBox.Items.Add(metaDataFiltering.ToString());
				// After Clear the selection is -1 and each added item raises it by one, so the
				// last item ends up selected; with 2 items it goes 0 then 1.
				HNS_MetaDataFilteringListBox.SelectedIndex = HNS_MetaDataFilteringListBox.SelectedIndex + 1;
			}
		}

		private
		void HNS_MetaDataFilteredValuesWebForm_Unload(object sender, System.EventArgs e)
		{
			Session["Schema"] = Schema;
		
		}

		public
		void UpdateFilterings()
		{
			Schema = (HNSchema) Session["Schema"];
			// A staged item is merged only once its InputName is non-null.
			if (Schema.hnMetaDataFiltering != null && Schema.hnMetaDataFiltering.InputName != null)
			{
				// SelectedIndex, not the insertNewItem field, chooses append or replace: -1 from
				// the Add handler appends, an index from the Modify handler overwrites that entry.
				if (Schema.SelectedIndex == -1)
				{
					Schema.MetaDataFilterings.Add(Schema.hnMetaDataFiltering);
					insertNewItem = false;
				}
				else
				{
					Schema.MetaDataFilterings[Schema.SelectedIndex] = Schema.hnMetaDataFiltering;
				}
				UpdateFilter();
				// Clearing the staged item stops the next page load from merging it again.
				Schema.hnMetaDataFiltering = null;		
			}
		
		}


		public 
		void UpdateFilter()
		{
			// Rereads the schema from the session, so the list box always mirrors the session
			// copy.
			Schema = (HNSchema) Session["Schema"];
			HNS_MetaDataFilteringListBox.Items.Clear();
			foreach(HNMetaDataFiltering metaDataFiltering in Schema.MetaDataFilterings)
			{
				HNS_MetaDataFilteringListBox.Items.Add(metaDataFiltering.ToString());
				HNS_MetaDataFilteringListBox.SelectedIndex = HNS_MetaDataFilteringListBox.SelectedIndex + 1;
			}
		}
		
	}
}
