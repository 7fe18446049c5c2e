/*
 * Edits one metadata mapping, the hnMetaDataMapping of the HNSchema kept in session under
 * "Schema", through a form with a name, a type, option checkboxes, a constant value and a list of
 * matchers. On each request Page_Load reads the schema from session and hides the five matcher
 * editor controls and the error label. Only when the schema's DirtyFlag is set does it fill the
 * form and matcher list from the mapping and clear the flag; on later postbacks the controls keep
 * the user's edits. The Add and Modify buttons open one matcher editor and set the session flag
 * insertNewItem, which UpdateMatcher reads to either append a matcher or replace one; Remove
 * deletes a matcher by its list position. OK copies the form into the mapping and Cancel clears
 * the mapping, both then redirecting to HNS_MetaDataMappedValuesWebForm.aspx, and Unload writes
 * Schema back to session.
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
using HNS.Resources;

namespace HNS.WebForms
{
	/// <summary>
	/// Load runs before the postback's click and change events, so Page_Load hides every matcher
	/// editor first and the button handler that runs afterwards can show exactly one of them.
	/// </summary>
	public class HNS_MDMappingsWebForm : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label HNS_AddMatcherLb;
		protected System.Web.UI.WebControls.Panel HNS_BreakLevelPanel;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label HNS_MDMappingLb;
		public System.Web.UI.WebControls.Button HNS_MetadataMappingOkBut;
		protected System.Web.UI.WebControls.Panel HNS_MetadataMappingP1;
		protected System.Web.UI.WebControls.TextBox HNS_MetadataMappingNameTB;
		protected System.Web.UI.WebControls.Label HNS_MetadataMappingTypeLb;
		protected System.Web.UI.WebControls.CheckBox HNS_MetadataMappingCollectMultipleValuesCheckBox;
		protected System.Web.UI.WebControls.DropDownList HNS_MetadataMappingTypeDropDownList;
		public System.Web.UI.WebControls.Button HNS_MetadataMappingCancelBut;
		/// <summary>
		/// The items are rebuilt from Schema.hnMetaDataMapping.Matchers in order, so a list
		/// position is also the index of that matcher in Matchers; Modify, Remove and UpdateMatcher
		/// rely on this match.
		/// </summary>
		protected System.Web.UI.WebControls.ListBox HNS_MetadataMappingsListbox;
		protected System.Web.UI.WebControls.CheckBox HNS_MetadataMappingsInheritValuewhenNotMappedCheckBox;
		protected System.Web.UI.WebControls.CheckBox HNS_MetadataMappingsDataisinNestNonEmptyParagraphCheckBox;
		public System.Web.UI.WebControls.Button HNS_MetadataMappingsAddPatternBut;
		public System.Web.UI.WebControls.Button HNS_MetadataMappingsAddFormatBut;
		public System.Web.UI.WebControls.Button HNS_MetadataMappingsAddStyleBut;
		public System.Web.UI.WebControls.Button HNS_MetadataMappingsModifyBut;
		protected System.Web.UI.WebControls.CheckBox HNS_MetadataMappingsPublishConstantValueCheckBox;
		public System.Web.UI.WebControls.Button HNS_MetadataMappingsRemoveBut;
		protected System.Web.UI.WebControls.TextBox HNS_MetadataMappingsPublishConstantValueTB;
		protected System.Web.UI.WebControls.Panel HNS_MetadataMappingsPl2;
		public System.Web.UI.WebControls.Button HNS_MetadataMappingaAddFieldMatcherBut;
		public System.Web.UI.WebControls.Button HNS_MetadataMappingsAddPropertyMatcherBut;
		protected System.Web.UI.WebControls.Label HNS_MetadataMappingMatchersForThisFieldLb;
		/// <summary>
		/// This is a per-request reference to the object stored in Session["Schema"]. Several
		/// handlers reload it from session, and the Unload handler stores it back.
		/// </summary>
		private HNSchema Schema;
		protected System.Web.UI.WebControls.Label ErrorLabel;
		/// <summary>
		/// The value is held in the current session, so each session keeps its own. The Add
		/// buttons set it to true and Modify sets it to false. UpdateMatcher
		/// reads it to decide between appending and replacing.
		/// </summary>
		public static bool insertNewItem
		{
			get
			{
				// A session that has never set the key reads as false, so until an Add button is
				// clicked UpdateMatcher treats a call as a replacement.
				object value = HttpContext.Current.Session["insertNewItem"];
				return value != null && (bool)value;
			}
			set { HttpContext.Current.Session["insertNewItem"] = value; }
		}
		/// <summary>
		/// This is created anew on every Page_Load from the resources attached to this page type,
		/// and it supplies the control tooltips below.
		/// </summary>
		public System.Resources.ResourceManager resources;
		
		protected System.Web.UI.WebControls.CheckBox HNS_MetadataMappingPublishValuesAsListCheckBox;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			resources = new System.Resources.ResourceManager(typeof(HNS_MDMappingsWebForm));  
			Label1.ToolTip = resources.GetString("Name");
			HNS_MetadataMappingTypeLb.ToolTip = resources.GetString("Type");
			HNS_MetadataMappingCollectMultipleValuesCheckBox.ToolTip = resources.GetString("CollectMultipleValues");
			HNS_MetadataMappingPublishValuesAsListCheckBox.ToolTip = resources.GetString("PublishValuesAsList");
			HNS_MetadataMappingMatchersForThisFieldLb.ToolTip = resources.GetString("MatchersForThisField");
			HNS_MetadataMappingsInheritValuewhenNotMappedCheckBox.ToolTip = resources.GetString("InheritValueWhenNotMapped");
			HNS_MetadataMappingsDataisinNestNonEmptyParagraphCheckBox.ToolTip = resources.GetString("DataIsInNextNonEmptyParagraph");
			HNS_MetadataMappingsPublishConstantValueCheckBox.ToolTip = resources.GetString("PublishConstantValue");
			HNS_MetadataMappingOkBut.ToolTip = resources.GetString("OkBut");
			HNS_MetadataMappingCancelBut.ToolTip = resources.GetString("CancelBut");
			HNS_MetadataMappingsModifyBut.ToolTip = resources.GetString("ModifyBut");
			HNS_MetadataMappingsRemoveBut.ToolTip = resources.GetString("RemoveBut");
			HNS_MetadataMappingsAddPropertyMatcherBut.ToolTip = resources.GetString("PropertyMatcherBut");
			HNS_MetadataMappingaAddFieldMatcherBut.ToolTip = resources.GetString("FieldMatcherBut");
			HNS_MetadataMappingsAddStyleBut.ToolTip = resources.GetString("StyleBut");
			HNS_MetadataMappingsAddFormatBut.ToolTip = resources.GetString("FormatBut");
			HNS_MetadataMappingsAddPatternBut.ToolTip = resources.GetString("PatternBut");
			Session["Form"] = "HNS_MDMappingsWebForm";

			// Every later step assumes the schema is already in session; nothing here creates one.
			Schema = (HNSchema) Session["Schema"];

			((FormattingMatcherUserControl)this.FindControl("FormattingMatcherUserControl1")).Visible = false;
			((PatternMatcherUserControl)this.FindControl("PatternMatcherUserControl1")).Visible = false;
			((StyleMatcherUserControl)this.FindControl("StyleMatcherUserControl1")).Visible = false;
			((FieldMatcherUserControl)this.FindControl("FieldMatcherUserControl1")).Visible = false;
			((PropertyMatcherUserControl)this.FindControl("PropertyMatcherUserControl1")).Visible = false;
			((Label)this.FindControl("ErrorLabel")).Visible  = false;

			// This is the only place the form fields are filled from the stored mapping. Clearing
			// DirtyFlag below stops later postbacks from overwriting what the user has typed
			// since.
			if (Schema.DirtyFlag) 
			{
				HNS_MetadataMappingNameTB.Text = Schema.hnMetaDataMapping.FieldName;
				HNS_MetadataMappingTypeDropDownList.Items.Clear();
				// The list starts with an empty entry. A stored Type that is not one of these five
				// texts makes FindByText return null and IndexOf return -1, which clears the
				// selection so the blank first entry is shown.
				string[] Types = {"","Text","Number","Date","ReaderNames"};
				for (int i=0; i<Types.GetLength(0); i++)
				{
					HNS_MetadataMappingTypeDropDownList.Items.Add(new ListItem(Types[i]));
				}
				// For example, Type "Number" selects index 2. An empty Type selects the blank
				// entry, which the block below then handles.
				HNS_MetadataMappingTypeDropDownList.SelectedIndex = HNS_MetadataMappingTypeDropDownList.Items.IndexOf(HNS_MetadataMappingTypeDropDownList.Items.FindByText(Schema.hnMetaDataMapping.Type));
				HNS_MetadataMappingCollectMultipleValuesCheckBox.Checked = Schema.hnMetaDataMapping.CollectMultipleValues;
				HNS_MetadataMappingPublishValuesAsListCheckBox.Checked = Schema.hnMetaDataMapping.PublishValuesAsList;
				HNS_MetadataMappingsInheritValuewhenNotMappedCheckBox.Checked = Schema.hnMetaDataMapping.InheritValueWhenNotMapped;
				HNS_MetadataMappingsDataisinNestNonEmptyParagraphCheckBox.Checked = Schema.hnMetaDataMapping.DataIsInNextNonEmptyParagraph;
				HNS_MetadataMappingsPublishConstantValueCheckBox.Checked = Schema.hnMetaDataMapping.PublishConstantValuecheckBox;
				HNS_MetadataMappingsPublishConstantValueTB.Text = Schema.hnMetaDataMapping.PublishConstantValue;
				
				// Cleared before UpdateMetadata so that the listbox fill and the rest of this
				// request see the mapping as loaded.
				Schema.DirtyFlag = false;
				UpdateMetadata();
			}
            // This runs when the shown entry is the blank one, including after the fallback above.
            // It rebuilds the list and writes the mapping's Type into the text of the selected
            // entry, which is the first one; for Type "Date" the first entry is relabelled "Date".
            if (HNS_MetadataMappingTypeDropDownList.SelectedItem.Text ==  "") 
            {
                HNS_MetadataMappingTypeDropDownList.Items.Clear();
                string[] Types = { "", "Text", "Number", "Date", "ReaderNames" };
                for (int i = 0; i < Types.GetLength(0); i++)
                {
                    HNS_MetadataMappingTypeDropDownList.Items.Add(new ListItem(Types[i]));
                }
                HNS_MetadataMappingTypeDropDownList.SelectedItem.Text = Schema.hnMetaDataMapping.Type;
            }
			// The ReaderNames rule is applied on every load, not only on a type change, so the
			// three checkboxes stay forced and locked whatever the stored mapping holds.
			// ReaderNames forces collect-multiple off, and forces publish-as-list and
			// inherit-when-not-mapped on.
			if (HNS_MetadataMappingTypeDropDownList.SelectedValue == "ReaderNames") 
			{
                
				HNS_MetadataMappingCollectMultipleValuesCheckBox.Checked= false;
				HNS_MetadataMappingCollectMultipleValuesCheckBox.Enabled = false;
				HNS_MetadataMappingPublishValuesAsListCheckBox.Checked= true;
				HNS_MetadataMappingPublishValuesAsListCheckBox.Enabled = false;
				HNS_MetadataMappingsInheritValuewhenNotMappedCheckBox.Checked= true;
				HNS_MetadataMappingsInheritValuewhenNotMappedCheckBox.Enabled = false;
				
			} 
			else 
			{
				// Other types only unlock the three checkboxes; their ticks stay as they were,
				// including the values forced while ReaderNames was selected.
				HNS_MetadataMappingCollectMultipleValuesCheckBox.Enabled = true;
				HNS_MetadataMappingPublishValuesAsListCheckBox.Enabled = true;
				HNS_MetadataMappingsInheritValuewhenNotMappedCheckBox.Enabled = true;
			}
			}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit so that the click, change, Load and Unload
		/// handlers are attached before the page raises those events.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// This raises the page's Init event after the handlers are wired.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.HNS_MetadataMappingOkBut.Click += new System.EventHandler(this.HNS_MetadataMappingOkBut_Click);
			this.HNS_MetadataMappingCancelBut.Click += new System.EventHandler(this.HNS_MetadataMappingCancelBut_Click);
			this.HNS_MetadataMappingTypeDropDownList.SelectedIndexChanged += new System.EventHandler(this.HNS_MetadataMappingTypeDropDownList_SelectedIndexChanged);
			this.HNS_MetadataMappingsAddStyleBut.Click += new System.EventHandler(this.HNS_MetadataMappingsAddStyleBut_Click);
			this.HNS_MetadataMappingsAddFormatBut.Click += new System.EventHandler(this.HNS_MetadataMappingsAddFormatBut_Click);
			this.HNS_MetadataMappingsAddPatternBut.Click += new System.EventHandler(this.HNS_MetadataMappingsAddPatternBut_Click);
			this.HNS_MetadataMappingaAddFieldMatcherBut.Click += new System.EventHandler(this.HNS_MetadataMappingaAddFieldMatcherBut_Click);
			this.HNS_MetadataMappingsAddPropertyMatcherBut.Click += new System.EventHandler(this.HNS_MetadataMappingsAddPropertyMatcherBut_Click);
			this.HNS_MetadataMappingsModifyBut.Click += new System.EventHandler(this.HNS_MetadataMappingsModifyBut_Click);
			this.HNS_MetadataMappingsRemoveBut.Click += new System.EventHandler(this.HNS_MetadataMappingsRemoveBut_Click);
			this.Unload += new System.EventHandler(this.HNS_MDMappingsWebForm_Unload);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// Saving needs a non-empty name and at least one matcher. The listbox count is used as the
		/// matcher count because the listbox mirrors Matchers.
		/// </summary>
		private void HNS_MetadataMappingOkBut_Click(object sender, System.EventArgs e)
		{
			if (HNS_MetadataMappingNameTB.Text.Length>0 && HNS_MetadataMappingsListbox.Items.Count>0) 
			{
				// The two branches write the same fields, so the value of insertNewItem does not
				// change what is saved here.
				if (insertNewItem == true) 
				{
					// Each form value is copied onto the mapping object held in the session
					// schema, and only then does the page move on to the mapped-values form.
					Schema.hnMetaDataMapping.FieldName = HNS_MetadataMappingNameTB.Text;
					Schema.hnMetaDataMapping.Type = HNS_MetadataMappingTypeDropDownList.SelectedItem.Text;
					Schema.hnMetaDataMapping.CollectMultipleValues = HNS_MetadataMappingCollectMultipleValuesCheckBox.Checked;
					Schema.hnMetaDataMapping.PublishValuesAsList = HNS_MetadataMappingPublishValuesAsListCheckBox.Checked;
					Schema.hnMetaDataMapping.InheritValueWhenNotMapped = HNS_MetadataMappingsInheritValuewhenNotMappedCheckBox.Checked;
					Schema.hnMetaDataMapping.DataIsInNextNonEmptyParagraph = HNS_MetadataMappingsDataisinNestNonEmptyParagraphCheckBox.Checked;
					Schema.hnMetaDataMapping.PublishConstantValuecheckBox = HNS_MetadataMappingsPublishConstantValueCheckBox.Checked;
					Schema.hnMetaDataMapping.PublishConstantValue = HNS_MetadataMappingsPublishConstantValueTB.Text;
					// Response.Redirect with one argument ends the response, so the error checks
					// below are reached only when the save condition failed.
					Response.Redirect("./HNS_MetaDataMappedValuesWebForm.aspx");	
				}
				else 
				{
                    
					Schema.hnMetaDataMapping.FieldName = HNS_MetadataMappingNameTB.Text;
					Schema.hnMetaDataMapping.Type = HNS_MetadataMappingTypeDropDownList.SelectedItem.Text;
					Schema.hnMetaDataMapping.CollectMultipleValues = HNS_MetadataMappingCollectMultipleValuesCheckBox.Checked;
					Schema.hnMetaDataMapping.PublishValuesAsList = HNS_MetadataMappingPublishValuesAsListCheckBox.Checked;
					Schema.hnMetaDataMapping.InheritValueWhenNotMapped = HNS_MetadataMappingsInheritValuewhenNotMappedCheckBox.Checked;
					Schema.hnMetaDataMapping.DataIsInNextNonEmptyParagraph = HNS_MetadataMappingsDataisinNestNonEmptyParagraphCheckBox.Checked;
					Schema.hnMetaDataMapping.PublishConstantValuecheckBox = HNS_MetadataMappingsPublishConstantValueCheckBox.Checked;
					Schema.hnMetaDataMapping.PublishConstantValue = HNS_MetadataMappingsPublishConstantValueTB.Text;
					Response.Redirect("./HNS_MetaDataMappedValuesWebForm.aspx");	
				}
			}
            // Both checks write the same label. When the name is empty and there are no matchers,
            // the name message set second is the one shown.
            if (HNS_MetadataMappingsListbox.Items.Count < 1)
            {

                ((Label)this.FindControl("ErrorLabel")).Visible = true;
                ErrorLabel.Text = "You must enter a matcher";
            }
            if (HNS_MetadataMappingNameTB.Text == "") 			
            {

                ((Label)this.FindControl("ErrorLabel")).Visible = true;
                ErrorLabel.Text = "Please enter the name";
            }
		}

		private void HNS_MetadataMappingCancelBut_Click(object sender, System.EventArgs e)
		{

			// The mapping is cleared on the shared schema object, so pages that read the same
			// session schema afterwards see no mapping in progress.
			Schema.hnMetaDataMapping = null;
			Response.Redirect("./HNS_MetaDataMappedValuesWebForm.aspx");	
		}

		/// <summary>
		/// insertNewItem is set to false even when nothing is selected, so a later UpdateMatcher
		/// call replaces a matcher rather than appending one.
		/// </summary>
		private void HNS_MetadataMappingsModifyBut_Click(object sender, System.EventArgs e)
		{
			insertNewItem = false;
			if (HNS_MetadataMappingsListbox.SelectedIndex != -1) 
			{
				Schema = (HNSchema) Session["Schema"];
				int index = HNS_MetadataMappingsListbox.SelectedIndex;
				// The selected list position is used directly as the Matchers index; the switch on
				// MatcherType picks which editor control to fill and show. An unknown type reaches
				// default and shows no editor.
				switch (((HNMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).MatcherType) 
				{
					case "StyleMatcher" :
					{
						StyleMatcherUserControl StyleMatcher = (StyleMatcherUserControl)this.FindControl("StyleMatcherUserControl1");
						// The caption reads "Modify" so the editor shows that it edits an existing
						// matcher.
						StyleMatcher.HNS_StyleMatcherAddButton.Text = "Modify";
						StyleMatcher.HNS_StyleNameTBox.Text = ((HNStyleMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).StyleName;
						StyleMatcher.HNS_SubtractionMatcherTB.Text = ((HNStyleMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).SubStyle;
						((StyleMatcherUserControl)this.FindControl("StyleMatcherUserControl1")).Visible = true;
						break;
					}
					case "FormatMatcher" :
					{
						FormattingMatcherUserControl FormatMatcher = (FormattingMatcherUserControl)this.FindControl("FormattingMatcherUserControl1");
						FormatMatcher.HNS_FormattingMatcherAddButton.Text = "Modify";
						FormatMatcher.HNS_FormattingMatcherFontCheckBox.Checked = ((HNFormatMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).FontCheck;
						FormatMatcher.HNS_FormattingMatcherFontTextBox.Text = ((HNFormatMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).FontName;
						FormatMatcher.HNS_FormattingMatcherFontSizeCheckBox.Checked = ((HNFormatMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).FontSizeCheck;
						// The selection is cleared first so that a matcher with an empty FontSize
						// leaves no size selected, rather than keeping one left from an earlier
						// edit.
						FormatMatcher.HNS_FormattingMatcherFontSizeDropDownList.ClearSelection();
						if (((HNFormatMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).FontSize != "")
							FormatMatcher.HNS_FormattingMatcherFontSizeDropDownList.Items.FindByText(((HNFormatMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).FontSize).Selected = true;
						FormatMatcher.HNS_FormattingMatcherAlignmentCheckBox.Checked = ((HNFormatMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).FontAlignmentCheck;
						// This follows the same pattern as font size: clear the selection, then
						// select the stored alignment by its text only when it is non-empty.
						FormatMatcher.HNS_FormattingMatcherAlignmentDropDownList.ClearSelection();
						if (((HNFormatMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).FontAlignment != "")
							FormatMatcher.HNS_FormattingMatcherAlignmentDropDownList.Items.FindByText(((HNFormatMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).FontAlignment).Selected = true;
						FormatMatcher.HNS_FormattingMatcherEffectsCheckBox.Checked = ((HNFormatMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).EffectsCheck;
						FormatMatcher.HNS_FormattingMatcherNormalCheckBox.Checked  = ((HNFormatMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).NormalCheck;
						FormatMatcher.HNS_FormattingMatcherBoldCheckBox.Checked = ((HNFormatMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).BoldCheck;
						FormatMatcher.HNS_FormattingMatcherItalicCheckBox.Checked = ((HNFormatMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).ItalicCheck;
						FormatMatcher.HNS_FormattingMatcherUnderlineCheckBox.Checked = ((HNFormatMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).UnderlineCheck;
						FormatMatcher.HNS_FormattingMatcherIndentationCheckBox.Checked = ((HNFormatMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).FontIndentationCheck;
						FormatMatcher.HNS_FormattingMatcherIndentationTextBox.Text = ((HNFormatMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).FontIndentation;
						FormatMatcher.HNS_FormattingMatcherSubMatcherTB.Text = ((HNFormatMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).SubFormat;
						((FormattingMatcherUserControl)this.FindControl("FormattingMatcherUserControl1")).Visible = true;
						break;
					}
					case "PatternMatcher" :
					{
						PatternMatcherUserControl PatternMatcher = (PatternMatcherUserControl)this.FindControl("PatternMatcherUserControl1");
						PatternMatcher.HNS_PatternMatcherAddButton.Text = "Modify";
						PatternMatcher.HNS_PatternMatcherTextBox.Text = ((HNPatternMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).PatternName;
						PatternMatcher.HNS_SubPatternTB.Text = ((HNPatternMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).SubPattern;
						((PatternMatcherUserControl)this.FindControl("PatternMatcherUserControl1")).Visible = true;
						break;
					}
					case "FieldMatcher" :
					{
							FieldMatcherUserControl FieldMatcher = (FieldMatcherUserControl)this.FindControl("FieldMatcherUserControl1");
							FieldMatcher.HNS_FieldMatcherAddButton.Text = "Modify";
							FieldMatcher.HNS_FieldNameTBox.Text = ((HNFieldMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).FieldName;
							FieldMatcher.HNS_SubtractionMatcherTB.Text = ((HNFieldMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]).SubField;
							((FieldMatcherUserControl)this.FindControl("FieldMatcherUserControl1")).Visible = true;
							break;
					}
					case "PropertyMatcher" :
					{
							PropertyMatcherUserControl PropertyMatcher = (PropertyMatcherUserControl)this.FindControl("PropertyMatcherUserControl1");
							PropertyMatcher.HNS_PropertyMatcherAddButton.Text = "Modify";
							// The cast yields null for a null list entry, which the check below
							// skips; the editor is still shown.
							HNPropertyMatcher matcher = ((HNPropertyMatcher)Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex]);
							if (matcher != null) 
							{
								// These four names are chosen from the HNS_BuiltProperties list.
								// The free-text name and subtraction boxes are disabled for them
								// and are not filled.
								if (matcher.PropertyName == "PublicationSubject"
									|| matcher.PropertyName == "PublicationAuthor"
									|| matcher.PropertyName == "PublicationKeywords"
									|| matcher.PropertyName == "PublicationComments") 
								{
									PropertyMatcher.HNS_BuiltProperties.SelectedValue = matcher.PropertyName;
									PropertyMatcher.HNS_PropertyNameTBox.Enabled = false;
									PropertyMatcher.HNS_SubtractionMatcherTB.Enabled = false;
								} 
								else 
								{
									// Any other property name is shown in the free-text boxes
									// together with its SubProperty.
									PropertyMatcher.HNS_PropertyNameTBox.Text = matcher.PropertyName;
									PropertyMatcher.HNS_SubtractionMatcherTB.Text = matcher.SubProperty;
								}
							}
							((PropertyMatcherUserControl)this.FindControl("PropertyMatcherUserControl1")).Visible = true;
							break;
						}
					default:
					{
						break;
					}
				}
			}
						
			
		}

		private void HNS_MetadataMappingsRemoveBut_Click(object sender, System.EventArgs e)
		{
			// Nothing changes unless a list entry is selected.
			Schema = (HNSchema) Session["Schema"];
			if (HNS_MetadataMappingsListbox.SelectedIndex != -1) 
			{
				int Index = HNS_MetadataMappingsListbox.SelectedIndex;
				// Because list positions match Matchers indexes, removing at the selected position
				// deletes the matcher the user picked. The list is then rebuilt so the positions
				// match again.
				Schema.hnMetaDataMapping.Matchers.RemoveAt(Index);
				
				Schema = (HNSchema) Session["Schema"];
				HNS_MetadataMappingsListbox.Items.Clear();
				
				foreach (HNMatcher matcher in Schema.hnMetaDataMapping.Matchers) 
				{
					HNS_MetadataMappingsListbox.Items.Add(matcher.ToString());
					// After Clear the selection is -1, and each add moves it up by one. With three
					// matchers it goes from -1 to 0, 1 and 2, which leaves the last item selected.
					HNS_MetadataMappingsListbox.SelectedIndex++;
				}
			}
		}

		/// <summary>
		/// Each Add handler hides the four other editors and shows its own, so only one matcher
		/// editor is visible at a time.
		/// </summary>
		private void HNS_MetadataMappingsAddStyleBut_Click(object sender, System.EventArgs e)
		{
			((FormattingMatcherUserControl)this.FindControl("FormattingMatcherUserControl1")).Visible = false;
			((PatternMatcherUserControl)this.FindControl("PatternMatcherUserControl1")).Visible = false;
			((FieldMatcherUserControl)this.FindControl("FieldMatcherUserControl1")).Visible = false;
			((PropertyMatcherUserControl)this.FindControl("PropertyMatcherUserControl1")).Visible = false;
			((StyleMatcherUserControl)this.FindControl("StyleMatcherUserControl1")).Visible = true;
			StyleMatcherUserControl StyleMatcher = (StyleMatcherUserControl)this.FindControl("StyleMatcherUserControl1");
			// This marks the next UpdateMatcher call as an append instead of a replacement at the
			// selected position.
			insertNewItem = true;
			StyleMatcher.HNS_StyleMatcherAddButton.Text = "Add";
			StyleMatcher.HNS_StyleNameTBox.Text = "";
			// The subtraction field is preset to a pair of double-quote characters, not left
			// empty.
			StyleMatcher.HNS_SubtractionMatcherTB.Text = "\"\"";
		}

		private void HNS_MetadataMappingsAddFormatBut_Click(object sender, System.EventArgs e)
		{
			((PatternMatcherUserControl)this.FindControl("PatternMatcherUserControl1")).Visible = false;
			((StyleMatcherUserControl)this.FindControl("StyleMatcherUserControl1")).Visible = false;
			((FieldMatcherUserControl)this.FindControl("FieldMatcherUserControl1")).Visible = false;
			((PropertyMatcherUserControl)this.FindControl("PropertyMatcherUserControl1")).Visible = false;
			((FormattingMatcherUserControl)this.FindControl("FormattingMatcherUserControl1")).Visible = true;
			// Only the caption and the insert flag are set here; unlike the other Add handlers, no
			// field of the formatting editor is preset.
			FormattingMatcherUserControl FormatMatcher = (FormattingMatcherUserControl)this.FindControl("FormattingMatcherUserControl1");
			insertNewItem = true;
			FormatMatcher.HNS_FormattingMatcherAddButton.Text = "Add";
		}

		private void HNS_MetadataMappingsAddPatternBut_Click(object sender, System.EventArgs e)
		{
			((FormattingMatcherUserControl)this.FindControl("FormattingMatcherUserControl1")).Visible = false;
			((StyleMatcherUserControl)this.FindControl("StyleMatcherUserControl1")).Visible = false;
			((FieldMatcherUserControl)this.FindControl("FieldMatcherUserControl1")).Visible = false;
			((PropertyMatcherUserControl)this.FindControl("PropertyMatcherUserControl1")).Visible = false;
			((PatternMatcherUserControl)this.FindControl("PatternMatcherUserControl1")).Visible = true;
			PatternMatcherUserControl PatternMatcher = (PatternMatcherUserControl)this.FindControl("PatternMatcherUserControl1");
			insertNewItem = true;
			PatternMatcher.HNS_PatternMatcherAddButton.Text = "Add";
			// Both pattern fields are preset to a pair of double-quote characters.
			PatternMatcher.HNS_PatternMatcherTextBox.Text = "\"\"";
			PatternMatcher.HNS_SubPatternTB.Text = "\"\"";
		}

		private void HNS_MetadataMappingaAddFieldMatcherBut_Click(object sender, System.EventArgs e)
		{
			((FormattingMatcherUserControl)this.FindControl("FormattingMatcherUserControl1")).Visible = false;
			((StyleMatcherUserControl)this.FindControl("StyleMatcherUserControl1")).Visible = false;
			((PropertyMatcherUserControl)this.FindControl("PropertyMatcherUserControl1")).Visible = false;
			((PatternMatcherUserControl)this.FindControl("PatternMatcherUserControl1")).Visible = false;
			((FieldMatcherUserControl)this.FindControl("FieldMatcherUserControl1")).Visible = true;
			FieldMatcherUserControl FieldMatcher = (FieldMatcherUserControl)this.FindControl("FieldMatcherUserControl1");
			insertNewItem = true;
			FieldMatcher.HNS_FieldMatcherAddButton.Text = "Add";
			// The field name starts empty and the subtraction field starts as a pair of
			// double-quote characters, as in the style and property editors.
			FieldMatcher.HNS_FieldNameTBox.Text = "";
			FieldMatcher.HNS_SubtractionMatcherTB.Text = "\"\"";
		}

		private void HNS_MetadataMappingsAddPropertyMatcherBut_Click(object sender, System.EventArgs e)
		{
			((FormattingMatcherUserControl)this.FindControl("FormattingMatcherUserControl1")).Visible = false;
			((StyleMatcherUserControl)this.FindControl("StyleMatcherUserControl1")).Visible = false;
			((FieldMatcherUserControl)this.FindControl("FieldMatcherUserControl1")).Visible = false;
			((PatternMatcherUserControl)this.FindControl("PatternMatcherUserControl1")).Visible = false;
			((PropertyMatcherUserControl)this.FindControl("PropertyMatcherUserControl1")).Visible = true;
			PropertyMatcherUserControl PropertyMatcher = (PropertyMatcherUserControl)this.FindControl("PropertyMatcherUserControl1");
			insertNewItem = true;
			PropertyMatcher.HNS_PropertyMatcherAddButton.Text = "Add";
			// The name box is cleared, but its Enabled state is left as it is.
			PropertyMatcher.HNS_PropertyNameTBox.Text = "";
			PropertyMatcher.HNS_SubtractionMatcherTB.Text = "\"\"";
		}

		/// <summary>
		/// This stores the page's current Schema reference back under the same session key that
		/// Page_Load read it from.
		/// </summary>
		private void HNS_MDMappingsWebForm_Unload(object sender, System.EventArgs e)
		{
			Session["Schema"] = Schema;
		}

		/// <summary>
		/// The call appends Matcher when insertNewItem is true. Otherwise it overwrites the matcher
		/// at the listbox's current selection, so that selection must still be the entry Modify
		/// loaded. The list is then refreshed from the schema.
		/// </summary>
		public void UpdateMatcher(HNMatcher Matcher) 
		{
			Schema = (HNSchema) Session["Schema"];
			if (insertNewItem == true) 
			{
				Schema.hnMetaDataMapping.Matchers.Add(Matcher);
			} 
			else 
			{
				Schema.hnMetaDataMapping.Matchers[HNS_MetadataMappingsListbox.SelectedIndex] = Matcher;
			}
			// The refresh leaves the last matcher selected, so a further replacement without a new
			// Modify would overwrite the last entry.
			UpdateMetadata();

		}

		/// <summary>
		/// The listbox is rebuilt from the session schema's Matchers using each matcher's ToString
		/// text, keeping position i equal to Matchers index i. It ends with the last item selected,
		/// or with nothing selected when there are no matchers.
		/// </summary>
		public void UpdateMetadata() 
		{
			Schema = (HNSchema) Session["Schema"];
			HNS_MetadataMappingsListbox.Items.Clear();
			foreach (HNMatcher matcher in Schema.hnMetaDataMapping.Matchers) 
			{
				HNS_MetadataMappingsListbox.Items.Add(matcher.ToString());
				HNS_MetadataMappingsListbox.SelectedIndex++;
			}
		}

		/// <summary>
		/// This applies the same ReaderNames rule as Page_Load as soon as the type selection
		/// changes.
		/// </summary>
		private void HNS_MetadataMappingTypeDropDownList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (HNS_MetadataMappingTypeDropDownList.SelectedValue == "ReaderNames") 
			{
				HNS_MetadataMappingCollectMultipleValuesCheckBox.Checked= false;
				HNS_MetadataMappingCollectMultipleValuesCheckBox.Enabled = false;
				HNS_MetadataMappingPublishValuesAsListCheckBox.Checked= true;
				HNS_MetadataMappingPublishValuesAsListCheckBox.Enabled = false;
				HNS_MetadataMappingsInheritValuewhenNotMappedCheckBox.Checked= true;
				HNS_MetadataMappingsInheritValuewhenNotMappedCheckBox.Enabled = false;
				
			} 
			else 
			{
				HNS_MetadataMappingCollectMultipleValuesCheckBox.Enabled = true;
				HNS_MetadataMappingPublishValuesAsListCheckBox.Enabled = true;
				HNS_MetadataMappingsInheritValuewhenNotMappedCheckBox.Enabled = true;
			}		
		}		
	}
}
