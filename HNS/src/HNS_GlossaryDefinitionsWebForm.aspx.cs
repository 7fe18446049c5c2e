/*
 * Lists the glossary terms of the session's HNSchema and starts the add, modify and remove actions
 * on them. Page_Load reads the schema from Session["Schema"], and the Unload handler writes the
 * field back. Add and Modify put a term in Schema.hnGlossaryTerm, set
 * Session["GlossaryInsertNewItem"] and SelectedIndex, then redirect to the term editor page. When
 * the editor redirects back, Page_Load runs UpdateGlossary, which either appends that term or
 * replaces the entry at SelectedIndex.
 */
using System;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DalleMex.Schema.Model;
namespace HNS {
	public class HNS_GlossaryDefinitionsWebForm : System.Web.UI.Page {
		public Panel HNS_GlossaryDefinitionsPanel;
		public ListBox HNS_GlossaryDefinitionListBox;
		public Button HNS_GlossaryDefinitionAddButton;
		public Button HNS_GlossaryDefinitionModifyButton;
		public Button HNS_GlossaryDefinitionRemoveButton;
		public ResourceManager resources;
		/// <summary>
		/// Reloaded from the session on each load and stored back on Unload, so changes made by the
		/// handlers carry over to the next request.
		/// </summary>
		HNSchema Schema;
		public static bool insertNewItem =false;
		private void Page_Load(object sender, System.EventArgs e){
			resources=new ResourceManager(typeof(HNS_GlossaryDefinitionsWebForm));
			HNS_GlossaryDefinitionAddButton.ToolTip=resources.GetString("GlossaryAdd");
			HNS_GlossaryDefinitionRemoveButton.ToolTip=resources.GetString("GlossaryRemove");
			HNS_GlossaryDefinitionModifyButton.ToolTip=resources.GetString("GlossaryModify");
			Session["Form"]="HNS_GlossaryDefinitionsWebForm";
			Schema=(HNSchema)Session["Schema"];
			UpdateGlossary();
		}

		override protected void OnInit(EventArgs e) {
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			HNS_GlossaryDefinitionAddButton.Click += new System.EventHandler(HNS_GlossaryDefinitionAddButton_Click);
			HNS_GlossaryDefinitionModifyButton.Click += new System.EventHandler(HNS_GlossaryDefinitionModifyButton_Click);
			HNS_GlossaryDefinitionRemoveButton.Click += new System.EventHandler(HNS_GlossaryDefinitionRemoveButton_Click);
			this.Unload += new System.EventHandler(this.HNS_GlossaryDefinitionsWebForm_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// DirtyFlag false keeps the editor from filling its fields from this blank term, and the
		/// session flag makes UpdateGlossary append rather than replace. Redirecting with false
		/// lets the page finish, so Unload still saves Schema.
		/// </summary>
		private void HNS_GlossaryDefinitionAddButton_Click(object sender, System.EventArgs e) {
			insertNewItem=true;
			Session["GlossaryInsertNewItem"]=true;
			Schema.SelectedIndex=-1;
			Schema.DirtyFlag=false;
			Schema.hnGlossaryTerm=new HNGlossaryTerm();
			Response.Redirect("./HNS_GlossaryTermsWebForm.aspx",false);
		}

		private void HNS_GlossaryDefinitionModifyButton_Click(object sender, System.EventArgs e) {
			if (Schema.GlossaryDefinitions.Count>0 && HNS_GlossaryDefinitionListBox.SelectedIndex != -1) {
				insertNewItem=false;
				Session["GlossaryInsertNewItem"]=false;
				// DirtyFlag true makes the editor fill its fields from hnGlossaryTerm once, and
				// SelectedIndex records which entry UpdateGlossary replaces on return.
				Schema.DirtyFlag=true;
				Schema.hnGlossaryTerm = new HNGlossaryTerm();
				Schema.hnGlossaryTerm=(HNGlossaryTerm)Schema.GlossaryDefinitions[HNS_GlossaryDefinitionListBox.SelectedIndex];
				Schema.SelectedIndex=HNS_GlossaryDefinitionListBox.SelectedIndex;
				this.Response.Redirect("./HNS_GlossaryTermsWebForm.aspx",false);
			}
		}

		private void HNS_GlossaryDefinitionRemoveButton_Click(object sender, System.EventArgs e) {
			// Remove selected item from the Glossary
			if (HNS_GlossaryDefinitionListBox.SelectedIndex == -1) 
				return;
			insertNewItem=false; 
			Session["GlossaryInsertNewItem"]=false;
			int index=HNS_GlossaryDefinitionListBox.SelectedIndex;
			Schema.GlossaryDefinitions.RemoveAt(HNS_GlossaryDefinitionListBox.SelectedIndex);
			// The list box is rebuilt so that its row positions keep matching GlossaryDefinitions
			// indexes, which Modify and Remove use directly.
			HNS_GlossaryDefinitionListBox.Items.Clear();
			foreach (HNGlossaryTerm glossaryTerm in Schema.GlossaryDefinitions) {
				HNS_GlossaryDefinitionListBox.Items.Add(glossaryTerm.ToString());
				HNS_GlossaryDefinitionListBox.SelectedIndex=HNS_GlossaryDefinitionListBox.SelectedIndex+1;
			}
		}

		/// <summary>
		/// Commits a returned term only when it has a non-empty name and a matcher; otherwise
		/// nothing changes and the list box is not rebuilt here. Clearing hnGlossaryTerm afterwards
		/// stops a later load from adding or replacing the same term again.
		/// </summary>
		public void UpdateGlossary() {
			Schema=(HNSchema)Session["Schema"];
			if (Schema.hnGlossaryTerm != null && Schema.hnGlossaryTerm.Name!="" && Schema.hnGlossaryTerm.Matcher!=null) {
				if (Session["GlossaryInsertNewItem"] is bool && (bool)Session["GlossaryInsertNewItem"]) {
					Schema.GlossaryDefinitions.Add(Schema.hnGlossaryTerm);
					Session["GlossaryInsertNewItem"]=false;
				}
				else {
					Schema.GlossaryDefinitions[Schema.SelectedIndex] = Schema.hnGlossaryTerm;
				}
				UpdateTerm();
				Schema.hnGlossaryTerm=null;
			}
		}
		
		/// <summary>
		/// Updates the terms in GlossaryDefinitions Listbox
		/// </summary>
		public void UpdateTerm() {
			Schema=(HNSchema)Session["Schema"];
			HNS_GlossaryDefinitionListBox.Items.Clear();
			foreach (HNGlossaryTerm glossaryTerm in Schema.GlossaryDefinitions){
				HNS_GlossaryDefinitionListBox.Items.Add(glossaryTerm.ToString());
				// After Clear the index is -1, so each step selects the row just added: with three
				// terms it goes 0, 1, 2, and the last row ends up selected.
				HNS_GlossaryDefinitionListBox.SelectedIndex=HNS_GlossaryDefinitionListBox.SelectedIndex+1;
			}
		}
		#region Webform Events

		private void HNS_GlossaryDefinitionsWebForm_Unload(object sender, System.EventArgs e) {
			Session["Schema"] = Schema;
		}

		#endregion
	}
}
