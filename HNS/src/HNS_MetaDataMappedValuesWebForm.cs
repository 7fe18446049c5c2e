/*
 * Edits the session schema's list of metadata mappings, together with a detail page at
 * HNS_MDMappingsWebForm.aspx that edits one mapping at a time. Add and Modify stage a mapping in
 * Schema.hnMetaDataMapping and record whether it is new in both the static insertNewItem field and
 * Session["HNS_MetaDataMappingInsertNewItem"]. When this page loads again, UpdateMetaData reads
 * the session flag to append the mapping or replace the entry at Schema.SelectedIndex, then
 * refills the list box. The Unload handler stores Schema back in the session at the end of each
 * request.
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
	
	
	public class HNS_MetaDataMappedValuesWebForm : System.Web.UI.Page
	{
		public System.Web.UI.WebControls.ListBox HNS_MetaDataMappingsListBox;
		public System.Web.UI.WebControls.Button HNS_MetaDataMappingsAddButton;
		public System.Web.UI.WebControls.Button HNS_MetaDataMappingsModifyButton;
		public System.Web.UI.WebControls.Button HNS_MetaDataMappingsRemoveButton;
		public System.Web.UI.WebControls.ListBox HNS_MetaDataMappingListBox;
		public System.Web.UI.WebControls.Button HNS_MetaDataMappingAddButton;
		public System.Web.UI.WebControls.Button HNS_MetaDataMappingModifyButton;
		public System.Web.UI.WebControls.Button HNS_MetaDataMappingRemoveButton;
		public System.Web.UI.WebControls.Panel HNS_MetaDataMappedValuesPanel;

//		Private Variables

		private HNSchema Schema;
		public ResourceManager resources;
		/// <summary>
		/// Static and shared by all sessions; the merge reads the per-session value kept in
		/// Session["HNS_MetaDataMappingInsertNewItem"]. True appends on merge; false replaces at Schema.SelectedIndex.
		/// </summary>
		public static bool insertNewItem;

//		Form Event Handlers ---------------

		private void Page_Load(object sender, System.EventArgs e)
		{
			this.resources = new ResourceManager(typeof(HNS_MetaDataMappedValuesWebForm));
			HNS_MetaDataMappingAddButton.ToolTip = resources.GetString("MetaDataMappingAdd");
			HNS_MetaDataMappingRemoveButton.ToolTip = resources.GetString("MetaDataMappingRemove");
			HNS_MetaDataMappingModifyButton.ToolTip = resources.GetString("MetaDataMappingModify");
			Session["Form"] = "HNS_MetaDataMappedValuesWebForm";
			Schema = (HNSchema) Session["Schema"];
			// Page_Load runs before the click handlers, so a staged mapping is merged and the list
			// refilled before any button on this postback acts on it.
			UpdateMetaData();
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
			this.HNS_MetaDataMappingAddButton.Click += new System.EventHandler(this.HNS_MetaDataMappingAddButton_Click);
			this.HNS_MetaDataMappingModifyButton.Click += new System.EventHandler(this.HNS_MetaDataMappingModifyButton_Click);
			this.HNS_MetaDataMappingRemoveButton.Click += new System.EventHandler(this.HNS_MetaDataMappingRemoveButton_Click);
			this.Unload += new System.EventHandler(this.HNS_MetaDataMappedValuesWebForm_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private 
		void HNS_MetaDataMappingAddButton_Click(object sender, System.EventArgs e)
		{
			insertNewItem = true;
			Session["HNS_MetaDataMappingInsertNewItem"] = true;
			Schema.DirtyFlag = false;
			// A SelectedIndex of -1 and a blank mapping mark a new entry; the merge ignores it
			// until it has a non-empty FieldName and at least one matcher.
			Schema.SelectedIndex = -1;
			Schema.hnMetaDataMapping = new HNMetaDataMapping();
			// Passing false lets the page finish its lifecycle, so the Unload handler still stores
			// Schema in the session.
			Response.Redirect("./HNS_MDMappingsWebForm.aspx", false);
		}
		
		private 
		void HNS_MetaDataMappingModifyButton_Click(object sender, System.EventArgs e)
		{
			if (Schema.MetaDataMappings.Count > 0 && HNS_MetaDataMappingListBox.SelectedIndex != -1)
			{
				insertNewItem = false;
				Session["HNS_MetaDataMappingInsertNewItem"] = false;
				Schema.DirtyFlag = true;
				Schema.hnMetaDataMapping = new HNMetaDataMapping();
				// The staged mapping is the list's own element, and SelectedIndex records its slot
				// for the replace branch of the merge.
				Schema.hnMetaDataMapping = (HNMetaDataMapping) Schema.MetaDataMappings[HNS_MetaDataMappingListBox.SelectedIndex];
				Schema.SelectedIndex = HNS_MetaDataMappingListBox.SelectedIndex;
				Response.Redirect("./HNS_MDMappingsWebForm.aspx", false);
			}
		}
		private 
		void HNS_MetaDataMappingRemoveButton_Click(object sender, System.EventArgs e)
		{
			if (HNS_MetaDataMappingListBox.SelectedIndex == -1)
			{
				return;
			}

			insertNewItem = false;
			// Setting the session flag to false makes any later merge replace rather than append.
			Session["HNS_MetaDataMappingInsertNewItem"] = false;

			// The list box index is used directly as the collection index, which holds because the
			// list box is filled from the collection in the same order.
			Schema.MetaDataMappings.RemoveAt(HNS_MetaDataMappingListBox.SelectedIndex);
			HNS_MetaDataMappingListBox.Items.Clear();
			foreach(HNMetaDataMapping metaDataMapping in Schema.MetaDataMappings)
			{
				HNS_MetaDataMappingListBox.Items.Add(metaDataMapping.ToString());
				// After Clear the selection is -1 and each added item raises it by one, so the
				// last mapping ends up selected, or none if the list is empty.
				HNS_MetaDataMappingListBox.SelectedIndex = HNS_MetaDataMappingListBox.SelectedIndex + 1;
			}
		}


		private
		void HNS_MetaDataMappedValuesWebForm_Unload(object sender, System.EventArgs e)
		{
			Session["Schema"] = Schema;
			
		}

		public
		void UpdateMetaData()
		{
			Schema = (HNSchema) Session["Schema"];
			// Both a non-empty FieldName and at least one matcher are required; a mapping without
			// matchers stays staged and is not merged.
			if ( (Schema.hnMetaDataMapping != null) && (Schema.hnMetaDataMapping.FieldName != "") && 
				(Schema.hnMetaDataMapping.Matchers.Count > 0) )
			{
				// The is-bool test makes a missing or non-bool session value count as false, which
				// selects the replace branch.
				if (Session["HNS_MetaDataMappingInsertNewItem"] is bool && (bool) Session["HNS_MetaDataMappingInsertNewItem"])
				{
					Schema.MetaDataMappings.Add(Schema.hnMetaDataMapping);
					insertNewItem = false;
					// Both flags are reset so a second merge of the same mapping cannot append it
					// twice.
					Session["HNS_MetaDataMappingInsertNewItem"] = false;
				}
				else
				{
					// This branch needs Schema.SelectedIndex to be a valid index into
					// MetaDataMappings, as the Modify handler leaves it.
					Schema.MetaDataMappings[Schema.SelectedIndex] = Schema.hnMetaDataMapping;
				}
				UpdateData();
				// Clearing the staged mapping stops the next page load from merging it again.
				Schema.hnMetaDataMapping = null;		
			}
		
		}


		public 
		void UpdateData()
		{
			// Rereads the schema from the session, so the list box always mirrors the session
			// copy.
			Schema = (HNSchema) Session["Schema"];
			HNS_MetaDataMappingListBox.Items.Clear();
			foreach(HNMetaDataMapping metaDataMapping in Schema.MetaDataMappings)
			{
				HNS_MetaDataMappingListBox.Items.Add(metaDataMapping.ToString());
				HNS_MetaDataMappingListBox.SelectedIndex = HNS_MetaDataMappingListBox.SelectedIndex + 1;
			}
		}
		
	}
}
