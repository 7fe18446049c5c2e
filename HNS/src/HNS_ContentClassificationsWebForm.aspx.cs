/*
 * Lists the session schema's content classifications and passes single entries to the CSS
 * classification form for editing. Add and Modify stage an entry in Schema.hnContentClassification
 * and set Schema.SelectedIndex to -1 for a new entry or to the list position it replaces, then
 * redirect. On every load UpdateClassifications commits a staged entry that has a matcher, redraws
 * the list and clears the stage. Remove deletes directly, and Schema is stored back in session on
 * unload.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using DalleMex.Schema.Model;
using System.Web.Profile;

namespace HNS
{
	public class HNS_ContentClassificationsWebForm : System.Web.UI.Page
	{
		public System.Web.UI.WebControls.ListBox HNS_ContentClassificationListBox;
		public System.Web.UI.WebControls.Button HNS_ContentClassificationAddButton;
		public System.Web.UI.WebControls.Button HNS_ContentClassificationModifyButton;
		public System.Web.UI.WebControls.Button HNS_ContentClassificationRemoveButton;
        /// <summary>
        /// True for Add and false otherwise. UpdateClassifications uses the session Schema.SelectedIndex to append or replace.
        /// </summary>
        public static bool insertNewItem;
		public ResourceManager resources;
        protected System.Web.UI.WebControls.Panel HNS_ContentClassificationsPanel;

        private HNSchema Schema;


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
			this.HNS_ContentClassificationAddButton.Click += new System.EventHandler(this.HNS_ContentClassificationAddButton_Click);
			this.HNS_ContentClassificationModifyButton.Click += new System.EventHandler(this.HNS_ContentClassificationModifyButton_Click);
			this.HNS_ContentClassificationRemoveButton.Click += new System.EventHandler(this.HNS_ContentClassificationRemoveButton_Click);
			this.Unload += new System.EventHandler(this.HNS_ContentClassificationsWebForm_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion


        private void Page_Load(object sender, System.EventArgs e)
        {
            resources = new ResourceManager(typeof(HNS_ContentClassificationsWebForm));

            HNS_ContentClassificationAddButton.ToolTip = resources.GetString("CssAdd");
            HNS_ContentClassificationRemoveButton.ToolTip = resources.GetString("CssRemove");
            HNS_ContentClassificationModifyButton.ToolTip = resources.GetString("CssModify");

            Session["Form"] = "HNS_ContentClassificationsWebForm";

            Schema = (HNSchema)Session["Schema"];

            // Runs on every load, including the return from the CSS classification form, which is
            // when a staged entry gets committed.
            UpdateClassifications();	
        }

		private void HNS_ContentClassificationsWebForm_Unload(object sender, System.EventArgs e)
		{
			Session["Schema"] = Schema;
		}

		private void HNS_ContentClassificationAddButton_Click(object sender, System.EventArgs e)
		{
			// Being a static field, this value is shared by all sessions in the application rather
			// than kept per user.
			insertNewItem = true;
			// DirtyFlag false stops the CSS form from prefilling, and SelectedIndex -1 tells
			// UpdateClassifications to append. Passing false to Redirect lets the page lifecycle
			// finish, so Unload still stores Schema.
			Schema.DirtyFlag = false;
            Schema.SelectedIndex = -1;
			Schema.hnContentClassification = new HNContentClassification();
			Response.Redirect("./HNS_CssClassificationsWebForm.aspx", false);
		}

		private void HNS_ContentClassificationModifyButton_Click(object sender, System.EventArgs e)
		{
			// Needs a non-empty collection and a selected row.
			if(Schema.ContentClassifications.Count >0 && HNS_ContentClassificationListBox.SelectedIndex != -1)
			{
				insertNewItem = false;
				// DirtyFlag true makes the CSS form prefill its boxes from the staged entry on its
				// first load.
				Schema.DirtyFlag = true;
				Schema.hnContentClassification = new HNContentClassification();
				Schema.hnContentClassification = (HNContentClassification)Schema.ContentClassifications[HNS_ContentClassificationListBox.SelectedIndex];
				// Records the position where UpdateClassifications writes the edited entry back.
				Schema.SelectedIndex = HNS_ContentClassificationListBox.SelectedIndex;
					Response.Redirect("./HNS_CssClassificationsWebForm.aspx", false);
            }
		}

        private void HNS_ContentClassificationRemoveButton_Click(object sender, System.EventArgs e)
        {
			if(HNS_ContentClassificationListBox.SelectedIndex == -1)
				return;

			insertNewItem = false;
			int index = HNS_ContentClassificationListBox.SelectedIndex;
            // After removal the list is redrawn; the selection ends on the last remaining row, or
            // stays -1 when the collection is empty.
            Schema.ContentClassifications.RemoveAt(HNS_ContentClassificationListBox.SelectedIndex);

			HNS_ContentClassificationListBox.Items.Clear();
			foreach(HNContentClassification contentClassification in Schema.ContentClassifications)
			{
				HNS_ContentClassificationListBox.Items.Add(contentClassification.ToString());
				HNS_ContentClassificationListBox.SelectedIndex++;
			}		
		}	
	
        public void UpdateClassifications()
        {
            Schema = (HNSchema)Session["Schema"];
			
            // Only a staged entry with a matcher is committed. The CSS form sets Matcher only on a
            // valid OK, so after a cancelled Add Matcher is still null and nothing is added.
            if(Schema.hnContentClassification != null && Schema.hnContentClassification.Matcher != null)
            {
                if(Schema.SelectedIndex == -1)
                {
                    Schema.ContentClassifications.Add(Schema.hnContentClassification);
                    insertNewItem = false;
                }
                else
                {
                    Schema.ContentClassifications[Schema.SelectedIndex] = Schema.hnContentClassification;	
                }
        
                Updateclass();

                // Clearing the stage stops the next load from adding or replacing the same entry
                // again.
                Schema.hnContentClassification = null;
            }				
        }

       /// <summary>
       /// Redraws the list from ContentClassifications in order, so list positions match collection
       /// indexes, and the last row ends selected.
       /// </summary>
       public void Updateclass() 
		{
            Schema = (HNSchema)Session["Schema"];

			HNS_ContentClassificationListBox.Items.Clear();
			foreach(HNContentClassification contentClassification in Schema.ContentClassifications)
			{
				HNS_ContentClassificationListBox.Items.Add(contentClassification.ToString());
				HNS_ContentClassificationListBox.SelectedIndex++;
			}
		}	
} // end Class 
} // end NameSpace
