/*
 * Edits the session schema's list of metadata defaults, together with a detail page that edits one
 * item at a time. Add and Modify stage an item in Schema.hnMetaDataDefault, record in
 * Session["HNS_MetaDataDefaultInsertNewItem"] whether it is new, and redirect to
 * HNS_MDDefaultValuesWebForm.aspx. When this page loads again, UpdateDefaults merges the staged
 * item back into Schema.MetaDataDefaults and refills the list box. The Unload handler stores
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
	
	
	public class HNS_MetaDataDefaultValuesWebForm : System.Web.UI.Page
	{
		public System.Web.UI.WebControls.ListBox HNS_MetaDataDefaultsListBox;
		public System.Web.UI.WebControls.Button HNS_MetaDataDefaultsAddButton;
		public System.Web.UI.WebControls.Button HNS_MetaDataDefaultsModifyButton;
		public System.Web.UI.WebControls.Button HNS_MetaDataDefaultsRemoveButton;
		public System.Web.UI.WebControls.ListBox HNS_MetaDataDefaultListBox;
		public System.Web.UI.WebControls.Button HNS_MetaDataDefaultAddButton;
		public System.Web.UI.WebControls.Button HNS_MetaDataDefaultModifyButton;
		public System.Web.UI.WebControls.Button HNS_MetaDataDefaultRemoveButton;
		public System.Web.UI.WebControls.Panel HNS_MetaDataDefaultValuesPanel;

//		Private Variables

		private HNSchema Schema;
		public ResourceManager resources;
		/// <summary>
		/// The value is kept in the session, so it is still set when the detail page returns
		/// here. True makes the next merge append; false makes it replace.
		/// </summary>
		private static bool insertNewItem;

//		Form Event Handlers ---------------

		private void Page_Load(object sender, System.EventArgs e)
		{
			this.resources = new ResourceManager(typeof(HNS_MetaDataDefaultValuesWebForm));
			HNS_MetaDataDefaultAddButton.ToolTip = resources.GetString("MetaDataDefaultAdd");
			HNS_MetaDataDefaultRemoveButton.ToolTip = resources.GetString("MetaDataDefaultRemove");
			HNS_MetaDataDefaultModifyButton.ToolTip = resources.GetString("MetaDataDefaultModify");
			Session["Form"] = "HNS_MetaDataDefaultValuesWebForm";
			Schema = (HNSchema) Session["Schema"];
			// Page_Load runs before the button click handlers, so a staged item is merged and the
			// list refilled before any Add, Modify or Remove of this postback reads the list box.
			UpdateDefaults();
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
			this.HNS_MetaDataDefaultAddButton.Click += new System.EventHandler(this.HNS_MetaDataDefaultAddButton_Click);
			this.HNS_MetaDataDefaultModifyButton.Click += new System.EventHandler(this.HNS_MetaDataDefaultModifyButton_Click);
			this.HNS_MetaDataDefaultRemoveButton.Click += new System.EventHandler(this.HNS_MetaDataDefaultRemoveButton_Click);
			this.Unload += new System.EventHandler(this.HNS_MetaDataDefaultValuesWebForm_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private 
		void HNS_MetaDataDefaultValuesWebForm_Unload(object sender, System.EventArgs e)
		{
			Session["Schema"] = Schema;
			
		}

		private 
		void HNS_MetaDataDefaultAddButton_Click(object sender, System.EventArgs e)
		{
			Session["HNS_MetaDataDefaultInsertNewItem"] = true;
			// A SelectedIndex of -1 and a blank item mark a new entry; the merge ignores the item
			// until its Name is non-null.
			Schema.DirtyFlag = false;
			Schema.SelectedIndex = -1;
			Schema.hnMetaDataDefault = new HNMetaDataDefault();
			// This overload ends the response at once, unlike the Modify handler, which passes
			// false.
			Response.Redirect("./HNS_MDDefaultValuesWebForm.aspx");
		}
		
		private 
		void HNS_MetaDataDefaultModifyButton_Click(object sender, System.EventArgs e)
		{
			if (Schema.MetaDataDefaults.Count > 0 && HNS_MetaDataDefaultListBox.SelectedIndex != -1)
			{
				Session["HNS_MetaDataDefaultInsertNewItem"] = false;
				Schema.DirtyFlag = true;
				Schema.hnMetaDataDefault = new HNMetaDataDefault();
				// The staged item is the list's own element, and SelectedIndex records its slot,
				// so the merge writes the result back at the same position.
				Schema.hnMetaDataDefault = (HNMetaDataDefault) Schema.MetaDataDefaults[HNS_MetaDataDefaultListBox.SelectedIndex];		
				Schema.SelectedIndex = HNS_MetaDataDefaultListBox.SelectedIndex;
				// Passing false lets the page finish its lifecycle, so the Unload handler still
				// stores Schema in the session.
				Response.Redirect("./HNS_MDDefaultValuesWebForm.aspx", false);
			}
		}
		
		private 
		void HNS_MetaDataDefaultRemoveButton_Click(object sender, System.EventArgs e)
		{
			if (HNS_MetaDataDefaultListBox.SelectedIndex == -1)
			{
				return;
			}

			// Clearing the flag means a later merge takes the replace branch rather than
			// appending.
			Session["HNS_MetaDataDefaultInsertNewItem"] = false;

			Schema.MetaDataDefaults.RemoveAt(HNS_MetaDataDefaultListBox.SelectedIndex);
			HNS_MetaDataDefaultListBox.Items.Clear();
			foreach(HNMetaDataDefault metaDataDefault in Schema.MetaDataDefaults)
			{
				HNS_MetaDataDefaultListBox.Items.Add(metaDataDefault.ToString());
				// After Clear the selection is -1, and each added item moves it up by one, so the
				// last item ends up selected; with 3 items it goes 0, 1, 2, and with none it stays
				// -1.
				HNS_MetaDataDefaultListBox.SelectedIndex = HNS_MetaDataDefaultListBox.SelectedIndex + 1;
			}
		}


		public
		void UpdateDefaults()
		{
			Schema = (HNSchema) Session["Schema"];
			// An item is merged only if one is staged and its Name has been set; otherwise the
			// list box is not rebuilt here.
			if (Schema.hnMetaDataDefault != null && Schema.hnMetaDataDefault.Name != null)
			{
				// A missing session flag counts as false, so the item replaces an existing entry.
				if (Session["HNS_MetaDataDefaultInsertNewItem"] != null && (bool) Session["HNS_MetaDataDefaultInsertNewItem"])
				{
					Schema.MetaDataDefaults.Add(Schema.hnMetaDataDefault);
					// Resetting the flag stops a second append if the same item is merged again.
					Session["HNS_MetaDataDefaultInsertNewItem"] = false;
				}
				else
				{
					// This branch needs Schema.SelectedIndex to be a valid index into
					// MetaDataDefaults, as the Modify handler leaves it.
					Schema.MetaDataDefaults[Schema.SelectedIndex] = Schema.hnMetaDataDefault;
				}
				UpdateDefault();
				// Clearing the staged item stops the next page load from merging it a second time.
				Schema.hnMetaDataDefault = null;		
			}
		
		}


		public 
		void UpdateDefault()
		{
			Schema = (HNSchema) Session["Schema"];
			HNS_MetaDataDefaultListBox.Items.Clear();
			foreach(HNMetaDataDefault metaDataDefault in Schema.MetaDataDefaults)
			{
				HNS_MetaDataDefaultListBox.Items.Add(metaDataDefault.ToString());
				HNS_MetaDataDefaultListBox.SelectedIndex = HNS_MetaDataDefaultListBox.SelectedIndex + 1;
			}
		}
		
	}
}
