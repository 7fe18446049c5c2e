/*
 * Maintains the ordered list of break levels in the session schema's TableOfContents and shows it
 * in a list box. Add and Modify store a level and a target index on the schema, then redirect to
 * HNS_BreakLevel.aspx. When this page loads again, UpdateAddLevel inserts or replaces that level
 * if it has at least one matcher, then rebuilds the list. Move up, move down and remove change
 * TableOfContents directly and rebuild the list box, and Unload writes the schema back to session.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Resources;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DalleMex.Schema.Model;

namespace HNS
{
	public class HNS_TableOfContentsWebForm : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label HNS_TOCFrontMatterLabel;
		public System.Web.UI.WebControls.ListBox HNS_TableOfContentsListBox;
		public System.Web.UI.WebControls.Button HNS_TableOfContentsAddButton;
		public System.Web.UI.WebControls.Button HNS_TableOfContentsModifyButton;
		public System.Web.UI.WebControls.Button HNS_TableOfContentsRemoveButton;
		public System.Web.UI.WebControls.Button HNS_TableOfContentsMoveupButton;
		public System.Web.UI.WebControls.Button HNS_TableOfContentsMoveDownButton;
		protected System.Web.UI.WebControls.Panel HNS_TableOfContentsPanel;

        public System.Web.UI.WebControls.TextBox HNS_TableOfContentsTextBox;
        public System.Resources.ResourceManager resources;
		private HNSchema Schema;
		/// <summary>
		/// Static, so one value is shared by every request and session in the application.
		/// </summary>
		public static bool insertNewItem = false;

		private void Page_Load(object sender, System.EventArgs e)
		{
			Session["Form"] = "HNS_TableOfContentsWebForm";
			Schema = (HNSchema)Session["Schema"];
            resources = new ResourceManager(typeof(HNS_TableOfContentsWebForm));
            HNS_TOCFrontMatterLabel.ToolTip = resources.GetString("FrontMatter");
            HNS_TableOfContentsAddButton.ToolTip = resources.GetString("AddButton");
            HNS_TableOfContentsRemoveButton.ToolTip = resources.GetString("RemoveButton");
            HNS_TableOfContentsModifyButton.ToolTip = resources.GetString("ModifyButton");
            HNS_TableOfContentsMoveupButton.ToolTip = resources.GetString("MoveUp");
            HNS_TableOfContentsMoveDownButton.ToolTip = resources.GetString("MoveDown");
            // Runs on every load, postbacks included, so a level coming back from the break-level
            // page is committed before any button handler here runs.
            UpdateAddLevel();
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
			this.HNS_TableOfContentsAddButton.Click += new System.EventHandler(this.HNS_TableOfContentsAddButton_Click);
			this.HNS_TableOfContentsModifyButton.Click += new System.EventHandler(this.HNS_TableOfContentsModifyButton_Click);
			this.HNS_TableOfContentsMoveupButton.Click += new System.EventHandler(this.HNS_TableOfContentsMoveupButton_Click);
			this.HNS_TableOfContentsMoveDownButton.Click += new System.EventHandler(this.HNS_TableOfContentsMoveDownButton_Click);
			this.HNS_TableOfContentsRemoveButton.Click += new System.EventHandler(this.HNS_TableOfContentsRemoveButton_Click);
			this.Unload += new System.EventHandler(this.HNS_TableOfContentsWebForm_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void HNS_TableOfContentsAddButton_Click(object sender, System.EventArgs e)
		{
			insertNewItem = true;
			// -1 tells UpdateAddLevel to append the level; Modify instead stores a real index and
			// sets DirtyFlag to true rather than false.
			Schema.SelectedIndex = -1;
            Schema.DirtyFlag = false;
			Schema.hnBreakerLevel = new HNBreakerLevel();
			Response.Redirect("./HNS_BreakLevel.aspx", false);
		}

		public void UpdateAddLevel()
		{
			Schema = (HNSchema)Session["Schema"];
			// A level without matchers is not committed and stays in Schema.hnBreakerLevel.
			// Clearing the level to null after a commit means later loads find nothing to add, so
			// each level is committed once.
			if (Schema.hnBreakerLevel != null && Schema.hnBreakerLevel.Matchers.Count > 0) 
			{
				if (Schema.SelectedIndex == -1) 
				{
					Schema.TableOfContents.Add(Schema.hnBreakerLevel);
					insertNewItem = false;
				}
				else 
				{
					// The replacement is the same object Modify took from this slot, so an edited
					// level keeps its original position.
					Schema.TableOfContents[Schema.SelectedIndex] = Schema.hnBreakerLevel;
				}

				UpdateLevel();
				Schema.hnBreakerLevel = null;

			}
		}

		public void UpdateLevel() 
		{
			Schema = (HNSchema)Session["Schema"];
			HNS_TableOfContentsListBox.Items.Clear();
			// After Items.Clear nothing is selected (-1), and each increment selects the item just
			// added. With three levels, index 2 ends up selected.
			foreach (HNBreakerLevel hnTblLevelItem in Schema.TableOfContents) 
			{
				HNS_TableOfContentsListBox.Items.Add(hnTblLevelItem.ToString());
                HNS_TableOfContentsListBox.SelectedIndex++;
			}
		}

		private void HNS_TableOfContentsWebForm_Unload(object sender, System.EventArgs e)
		{
			Session["Schema"] = Schema;
		}

		private void HNS_TableOfContentsModifyButton_Click(object sender, System.EventArgs e)
		{
			if (Schema.TableOfContents.Count > 0 && HNS_TableOfContentsListBox.SelectedIndex >= 0) 
			{
				insertNewItem = false;
				Schema.hnBreakerLevel = new HNBreakerLevel();
				// The existing entry is taken by reference; the HNBreakerLevel created on the
				// previous line is discarded straight away.
				Schema.hnBreakerLevel = (HNBreakerLevel)Schema.TableOfContents[HNS_TableOfContentsListBox.SelectedIndex];
				// Storing the list index lets UpdateAddLevel write the edited level back into this
				// slot.
				Schema.SelectedIndex = HNS_TableOfContentsListBox.SelectedIndex;
                Schema.DirtyFlag = true;
                Response.Redirect("./HNS_BreakLevel.aspx", false);
			}
		}

		private void HNS_TableOfContentsMoveupButton_Click(object sender, System.EventArgs e)
		{
			// Index 0 cannot move up. With index 2 selected, entries 1 and 2 swap, the list is
			// rebuilt and index 1 is reselected so the moved level stays highlighted.
			if (HNS_TableOfContentsListBox.SelectedIndex > 0) 
			{
				int selIndex = HNS_TableOfContentsListBox.SelectedIndex;
				object anItem = Schema.TableOfContents[HNS_TableOfContentsListBox.SelectedIndex-1];
				Schema.TableOfContents[HNS_TableOfContentsListBox.SelectedIndex-1] = Schema.TableOfContents[HNS_TableOfContentsListBox.SelectedIndex];
				Schema.TableOfContents[HNS_TableOfContentsListBox.SelectedIndex] = anItem;
				HNS_TableOfContentsListBox.Items.Clear();
				foreach(HNBreakerLevel hnTblLevelItem in Schema.TableOfContents)
				{
					HNS_TableOfContentsListBox.Items.Add(hnTblLevelItem.ToString());
					HNS_TableOfContentsListBox.SelectedIndex++;
				}
				HNS_TableOfContentsListBox.SelectedIndex = selIndex-1;
			}
		}

		private void HNS_TableOfContentsMoveDownButton_Click(object sender, System.EventArgs e)
		{
			// The upper bound keeps SelectedIndex+1 inside the list; with four items, index 3 is
			// refused.
			if (HNS_TableOfContentsListBox.SelectedIndex >= 0 && HNS_TableOfContentsListBox.SelectedIndex < HNS_TableOfContentsListBox.Items.Count-1) 
			{
				int selIndex = HNS_TableOfContentsListBox.SelectedIndex;
				object anItem = Schema.TableOfContents[HNS_TableOfContentsListBox.SelectedIndex+1];
				Schema.TableOfContents[HNS_TableOfContentsListBox.SelectedIndex+1] = Schema.TableOfContents[HNS_TableOfContentsListBox.SelectedIndex];
				Schema.TableOfContents[HNS_TableOfContentsListBox.SelectedIndex] = anItem;
				HNS_TableOfContentsListBox.Items.Clear();
				foreach(HNBreakerLevel hnTblLevelItem in Schema.TableOfContents)
				{
					HNS_TableOfContentsListBox.Items.Add(hnTblLevelItem.ToString());
                    HNS_TableOfContentsListBox.SelectedIndex++;
				}
				HNS_TableOfContentsListBox.SelectedIndex = selIndex+1;
			}		
		}

		private void HNS_TableOfContentsRemoveButton_Click(object sender, System.EventArgs e)
		{
			if (HNS_TableOfContentsListBox.SelectedIndex < 0)
				return;

			insertNewItem = false;
			// After the removal, the rebuild leaves the last item selected rather than a neighbour
			// of the removed one.
			Schema.TableOfContents.RemoveAt(HNS_TableOfContentsListBox.SelectedIndex);
			HNS_TableOfContentsListBox.Items.Clear();
			foreach(HNBreakerLevel hnTblLevelItem in Schema.TableOfContents)
			{
				HNS_TableOfContentsListBox.Items.Add(hnTblLevelItem.ToString());
				HNS_TableOfContentsListBox.SelectedIndex++;
			}
		}
	}
}
