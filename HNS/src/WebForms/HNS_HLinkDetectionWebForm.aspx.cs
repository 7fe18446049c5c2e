/*
 * Edits the hyperlink detection entry of a schema kept in session state. Page_Load fills the text
 * boxes, the drop-down and two search user controls from Schema.hnHyperlinkDetection, then clears
 * the schema's DirtyFlag so later postbacks keep what the user typed. Five user controls share one
 * editing area: every load hides them all, and each button handler then shows the one it needs.
 * The identifying matcher appears as its ToString text, and the three Add buttons are enabled
 * while that box is empty, so a new matcher can be started only when none is shown. OK checks the
 * name, the matcher and the quoting, copies the fields into the schema and redirects, and Unload
 * writes the Schema field back to session.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using DalleMex.Schema.Model;
using System.Reflection;
using System.Resources;
using HNS.Resources;

namespace HNS.WebForms
{
	/// <summary>
	/// Web form for editing the hyperlink detection settings of the schema.
	/// </summary>
	public class HNS_HLinkDetectionWebForm : System.Web.UI.Page
	{
		/// <summary>
		/// Controls declared in the page markup, bound to these fields by their IDs; the handlers
		/// below read and write them directly.
		/// </summary>
		protected System.Web.UI.WebControls.Label HNS_HlinkDetectionLb;
		protected System.Web.UI.WebControls.Label HNS_HyperlinkDetectionLabel;
		protected System.Web.UI.WebControls.TextBox HNS_HyperlinkDetectionNameTB;
		public System.Web.UI.WebControls.Button HNS_HyperlinkDetectionOkBut;
		public System.Web.UI.WebControls.Button HNS_HyperlinkDetectionCancelBut;
		protected System.Web.UI.WebControls.Panel HNS_HLinkDetectionPanel;
		protected System.Web.UI.WebControls.Label HNS_HyperlinkDetectionMatcherLabel;
		protected System.Web.UI.WebControls.TextBox HNS_HyperlinkDetectionIdentifyingMatcherTB;
		public System.Web.UI.WebControls.Button HNS_HyperlinkDetectionModifyBut;
		public System.Web.UI.WebControls.Button HNS_HyperlinkDetectionRemoveBut;
		public System.Web.UI.WebControls.Button HNS_HyperlinkDetectionAddStyleBut;
		public System.Web.UI.WebControls.Button HNS_HyperlinkDetectionAddFormatBut;
		public System.Web.UI.WebControls.Button HNS_HyperlinkDetectionAddPatternBut;
		protected System.Web.UI.WebControls.Panel HNS_HyperlinkDetectionPanel;
		protected System.Web.UI.HtmlControls.HtmlGenericControl P1;
		protected System.Web.UI.WebControls.Panel HNS_SubtractionMatcherDetectionPanel;
		protected System.Web.UI.WebControls.Label HNS_SubtractionMatchersProducingTargetTopicTitleLabel;
		protected System.Web.UI.WebControls.TextBox HNS_SubtractionMatchersProducingTargetTopicTitleTB;
		protected System.Web.UI.WebControls.TextBox HNS_SubtractionMatchersProducingPublicationTitleTB;
		protected System.Web.UI.WebControls.Label HNS_SubtractionMatchersProducingPublicationTitleLabel;
		protected System.Web.UI.WebControls.Panel HNS_CrossreferenceTargetSearchingPanel;
		protected System.Web.UI.WebControls.Label HNS_CrossreferenceTargetSearchingLabel;
		protected System.Web.UI.WebControls.Label HNS_SearchForTargetInLabel;
		public System.Web.UI.WebControls.Button HNS_SearchConfigurationButton;
		public System.Web.UI.WebControls.DropDownList HNS_SearchForTargetInDropDownList;
		public System.Web.UI.WebControls.Button HNS_SearchParametersButton;
		protected System.Web.UI.WebControls.Panel HNS_FramePanel;
		protected System.Web.UI.WebControls.TextBox HNS_FrameTB;
		protected System.Web.UI.WebControls.Label HNS_FrameLabel;
		protected System.Web.UI.WebControls.Label ErrorLabel;
		protected System.Web.UI.HtmlControls.HtmlTable HNS_HLinkDetectionTable;

		#region "FORM INITIALIZATION"

		//Non-Generated code
		private DalleMex.Schema.Model.HNSchema Schema;

		/// <summary>
		/// Static, so its value is held by the class rather than by one page instance and carries
		/// over from the Add or Modify click to the later OK postback. Add handlers set it to true
		/// and Modify sets it to false.
		/// </summary>
		public static bool insertNewItem = false;
		/// <summary>
		/// Replaced by a new, empty object in every OnInit, so it holds a matcher only if something
		/// assigns one during the current request; UpdateIdentifyingMatcher reads it.
		/// </summary>
		public HNHyperlinkDetection HlinkDetection;
		public ResourceManager resources;

		#region "Form Code"
		/// <summary>
		/// Page_Load - Sets the tool tips and fills the form from the schema
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Looks up localized strings by this page type; each tooltip below reads a key from
			// it.
			resources = new ResourceManager(typeof(HNS_HLinkDetectionWebForm));
			HNS_HyperlinkDetectionLabel.ToolTip = resources.GetString("Name");
			HNS_HyperlinkDetectionOkBut.ToolTip = resources.GetString("OkBut");
			HNS_HyperlinkDetectionCancelBut.ToolTip = resources.GetString("CancelBut");
			HNS_HyperlinkDetectionModifyBut.ToolTip = resources.GetString("ModifyBut");
			HNS_HyperlinkDetectionRemoveBut.ToolTip = resources.GetString("RemoveBut");
			HNS_HyperlinkDetectionAddStyleBut.ToolTip = resources.GetString("StyleBut");
			HNS_HyperlinkDetectionAddFormatBut.ToolTip = resources.GetString("FormatBut");
			HNS_HyperlinkDetectionAddPatternBut.ToolTip = resources.GetString("PatternBut");
			HNS_SubtractionMatchersProducingTargetTopicTitleLabel.ToolTip = resources.GetString("SubtractionMatchersProducingTargetTopicTitle");
			HNS_SubtractionMatchersProducingPublicationTitleLabel.ToolTip = resources.GetString("SubtractionMatchersProducingPublicationTitle");
			HNS_SearchConfigurationButton.ToolTip = resources.GetString("SearchConfigurationButton");
			HNS_SearchParametersButton.ToolTip = resources.GetString("SearchParametersButton");
			HNS_SearchForTargetInLabel.ToolTip = resources.GetString("SearchForTargetIn");
			HNS_FrameLabel.ToolTip = resources.GetString("Frame");

			// Records under "Form" in session which editing page is currently active.
			Session["Form"] = "HNS_HLinkDetectionWebForm";
			// The schema must already be in session under "Schema" before this page loads; without
			// it the DirtyFlag check just below fails.
			Schema = (DalleMex.Schema.Model.HNSchema)Session["Schema"];

			// Every request starts with all five panels and the error label hidden; click handlers
			// run after Page_Load and re-show only the panel they need, so at most one editor is
			// visible after a click.
			this.FindControl("FormattingMatcherUserControl1").Visible = false;
			this.FindControl("PatternMatcherUserControl1").Visible = false;
			this.FindControl("StyleMatcherUserControl1").Visible = false;
			this.FindControl("SearchConfigurationUserControl1").Visible = false;
			this.FindControl("SearchParametersUserControl1").Visible = false;
			// Hiding the label on every load means an error message from one OK click does not
			// stay on the page after the next postback.
			this.FindControl("ErrorLabel").Visible = false;

			// DirtyFlag gates the one-time fill from the schema; on later postbacks the controls
			// keep their posted values and this block is skipped.
			if (Schema.DirtyFlag)
			{
				HNS_SubtractionMatchersProducingTargetTopicTitleTB.Text = Schema.hnHyperlinkDetection.SubtractionMatchersProducingTargetTopicTitle;
				HNS_SubtractionMatchersProducingPublicationTitleTB.Text = Schema.hnHyperlinkDetection.SubtractionMatchersProducingPublicationTitle;
				HNS_HyperlinkDetectionNameTB.Text = Schema.hnHyperlinkDetection.Name;

				// The list is rebuilt with exactly two items, so index 0 is always "The Same
				// Publication" and index 1 is "All Other Publications".
				HNS_SearchForTargetInDropDownList.Items.Clear();
				string[] searchTargets = new string[] { "The Same Publication", "All Other Publications" };
				foreach (string searchTarget in searchTargets)
				{
					HNS_SearchForTargetInDropDownList.Items.Add(new ListItem(searchTarget));
				}

				// Both capitalizations of each stored value are accepted; any other stored text
				// leaves the default selection, index 0.
				if (Schema.hnHyperlinkDetection.SearchForTargetTopics != null && Schema.hnHyperlinkDetection.SearchForTargetTopics != String.Empty)
				{
					if (Schema.hnHyperlinkDetection.SearchForTargetTopics == "The Same Publication" || Schema.hnHyperlinkDetection.SearchForTargetTopics == "The same publication")
					{
						HNS_SearchForTargetInDropDownList.SelectedIndex = 0;
					}
					else if (Schema.hnHyperlinkDetection.SearchForTargetTopics == "All Other Publications" || Schema.hnHyperlinkDetection.SearchForTargetTopics == "All other publications")
					{
						HNS_SearchForTargetInDropDownList.SelectedIndex = 1;
					}
				}

				HNS_FrameTB.Text = Schema.hnHyperlinkDetection.Frame;
				// A null Matcher leaves the box empty.
				HNS_HyperlinkDetectionIdentifyingMatcherTB.Text = Schema.hnHyperlinkDetection.Matcher == null ? "" : Schema.hnHyperlinkDetection.Matcher.ToString();
				// The Add buttons are disabled here; the empty-box check after this block enables
				// them again when no matcher text was filled in.
				HNS_HyperlinkDetectionAddStyleBut.Enabled = false;
				HNS_HyperlinkDetectionAddFormatBut.Enabled = false;
				HNS_HyperlinkDetectionAddPatternBut.Enabled = false;

				// The search user controls are hidden at this point, but their text boxes are
				// still filled now, so opening them later shows the stored values.
				SearchConfigurationUserControl searchConfiguration = (SearchConfigurationUserControl)this.FindControl("SearchConfigurationUserControl1");
				searchConfiguration.HNS_SearchConfigurationDBToSearchTBox.Text = Schema.hnHyperlinkDetection.DatabaseToSearch;
				searchConfiguration.HNS_SearchConfigurationLinkResolutionAspxTB.Text = Schema.hnHyperlinkDetection.LinkResolutionASPX;
				searchConfiguration.HNS_SearchConfigurationAdditionalParametersTb.Text = Schema.hnHyperlinkDetection.AdditionalParameters;

				SearchParametersUserControl searchParameters = (SearchParametersUserControl)this.FindControl("SearchParametersUserControl1");
				searchParameters.HNS_SearchParametersTargetTopicTitleTBox.Text = Schema.hnHyperlinkDetection.TargetTopicTitle;
				searchParameters.HNS_SearchParametersPublicationTitleTB.Text = Schema.hnHyperlinkDetection.PublicationTitle;

				// Clearing the flag means this page does not reload from the schema until some
				// other code sets DirtyFlag again.
				Schema.DirtyFlag = false;
			}

			// Runs on every load, so the Add buttons become usable whenever the matcher box is
			// empty, for example after Remove.
			if (HNS_HyperlinkDetectionIdentifyingMatcherTB.Text == "")
			{
				HNS_HyperlinkDetectionAddStyleBut.Enabled = true;
				HNS_HyperlinkDetectionAddFormatBut.Enabled = true;
				HNS_HyperlinkDetectionAddPatternBut.Enabled = true;
			}
		}

		/// <summary>
		/// OnInit - Method that is used to initialize the global variables of the form
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			HlinkDetection = new HNHyperlinkDetection();
		}
		#endregion

		#region "User Interface"
		/// <summary>
		/// InitializeComponent - UI initialization code
		/// </summary>
		private void InitializeComponent()
		{    
			this.HNS_HyperlinkDetectionOkBut.Click += new System.EventHandler(this.HNS_HyperlinkDetectionOkBut_Click);
			this.HNS_HyperlinkDetectionCancelBut.Click += new System.EventHandler(this.HNS_HyperlinkDetectionCancelBut_Click);
			this.HNS_HyperlinkDetectionModifyBut.Click += new System.EventHandler(this.HNS_HyperlinkDetectionModifyBut_Click);
			this.HNS_HyperlinkDetectionRemoveBut.Click += new System.EventHandler(this.HNS_HyperlinkDetectionRemoveBut_Click);
			this.HNS_HyperlinkDetectionAddStyleBut.Click += new System.EventHandler(this.HNS_HyperlinkDetectionAddStyleBut_Click);
			this.HNS_HyperlinkDetectionAddFormatBut.Click += new System.EventHandler(this.HNS_HyperlinkDetectionAddFormatBut_Click);
			this.HNS_HyperlinkDetectionAddPatternBut.Click += new System.EventHandler(this.HNS_HyperlinkDetectionAddPatternBut_Click);
			this.HNS_SearchConfigurationButton.Click += new System.EventHandler(this.HNS_SearchConfigurationButton_Click);
			this.HNS_SearchForTargetInDropDownList.SelectedIndexChanged += new System.EventHandler(this.HNS_SearchForTargetInDropDownList_SelectedIndexChanged);
			this.HNS_SearchParametersButton.Click += new System.EventHandler(this.HNS_SearchParametersButton_Click);
			this.Unload += new System.EventHandler(this.HNS_HLinkDetectionWebForm_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		#region UnGenerated Methods
		/// <summary>
		/// HNS_HyperlinkDetectionAddStyleBut_Click - Event handler for
		///										   when Add Button is clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HNS_HyperlinkDetectionAddStyleBut_Click(object sender, System.EventArgs e)
		{
			// Hide the other four editors first so that only the style matcher editor is shown.
			this.FindControl("PatternMatcherUserControl1").Visible = false;
			this.FindControl("FormattingMatcherUserControl1").Visible = false;
			this.FindControl("SearchConfigurationUserControl1").Visible = false;
			this.FindControl("SearchParametersUserControl1").Visible = false;

			this.FindControl("StyleMatcherUserControl1").Visible = true;
			// Marks the later OK as an insert of a new matcher.
			insertNewItem = true;

			StyleMatcherUserControl styleMatcher = (StyleMatcherUserControl)this.FindControl("StyleMatcherUserControl1");
			// The same button reads "Modify" when the editor is opened from the Modify handler.
			styleMatcher.HNS_StyleMatcherAddButton.Text = "Add";
			styleMatcher.HNS_StyleNameTBox.Text = "";
			// Starts the subtraction matcher as an empty pair of quotes, the two-character form
			// the other editors also use for "no value".
			styleMatcher.HNS_SubtractionMatcherTB.Text = "\"\"";
			if (styleMatcher.HNS_SubtractionMatcherTB.Text == "")
			{
				styleMatcher.HNS_SubtractionMatcherTB.Text = "\"\"";
			}
			// The style name box was cleared a few lines above, so this block only runs if that
			// reset is changed.
			if (styleMatcher.HNS_StyleNameTBox.Text.Length > 0)
			{
				if (Schema.hnHyperlinkDetection.Matcher == null)
				{
					HNS_HyperlinkDetectionAddStyleBut.Enabled = true;
					HNS_HyperlinkDetectionAddFormatBut.Enabled = true;
					HNS_HyperlinkDetectionAddPatternBut.Enabled = true;					
				}
				else
				{
					HNS_HyperlinkDetectionIdentifyingMatcherTB.Text = Schema.hnHyperlinkDetection.Matcher.ToString();
					HNS_HyperlinkDetectionAddStyleBut.Enabled = false;
					HNS_HyperlinkDetectionAddFormatBut.Enabled = false;
					HNS_HyperlinkDetectionAddPatternBut.Enabled = false;
				}
			}
		}


		/// <summary>
		/// HNS_HyperlinkDetectionAddFormatBut_Click - Event handler for
		///										   when Add Button is clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HNS_HyperlinkDetectionAddFormatBut_Click(object sender, System.EventArgs e)
		{  
			this.FindControl("PatternMatcherUserControl1").Visible = false;
			this.FindControl("StyleMatcherUserControl1").Visible = false;
			this.FindControl("SearchConfigurationUserControl1").Visible = false;
			this.FindControl("SearchParametersUserControl1").Visible = false;

			// Shows only the formatting editor; unlike the style and pattern handlers, the
			// editor's fields keep their current values rather than being reset.
			this.FindControl("FormattingMatcherUserControl1").Visible = true;
			insertNewItem = true;
            
			FormattingMatcherUserControl formattingMatcher = (FormattingMatcherUserControl)this.FindControl("FormattingMatcherUserControl1");
			formattingMatcher.HNS_FormattingMatcherAddButton.Text = "Add";

			// True if any field of the formatting editor holds a value; a sub-matcher counts only
			// when longer than 2 characters, so the empty quotes "\"\"" (length 2) do not count
			// but "\"b\"" (length 3) does.
			if(formattingMatcher.HNS_FormattingMatcherFontTextBox.Text.Length > 0 || formattingMatcher.HNS_FormattingMatcherAlignmentDropDownList.SelectedIndex >= 0 ||  formattingMatcher.HNS_FormattingMatcherIndentationTextBox.Text.Length > 0 || formattingMatcher.HNS_FormattingMatcherFontSizeCheckBox.Text.Length > 0|| formattingMatcher.HNS_FormattingMatcherFontCheckBox.Checked == true || formattingMatcher.HNS_FormattingMatcherFontSizeCheckBox.Checked == true || formattingMatcher.HNS_FormattingMatcherIndentationCheckBox.Checked == true || formattingMatcher.HNS_FormattingMatcherAlignmentCheckBox.Checked == true || formattingMatcher.HNS_FormattingMatcherNormalCheckBox.Checked == true || formattingMatcher.HNS_FormattingMatcherBoldCheckBox.Checked == true || formattingMatcher.HNS_FormattingMatcherItalicCheckBox.Checked == true || formattingMatcher.HNS_FormattingMatcherUnderlineCheckBox.Checked == true || formattingMatcher.HNS_FormattingMatcherEffectsCheckBox.Checked == true || formattingMatcher.HNS_FormattingMatcherSubMatcherTB.Text.Length > 2)
			{             	
				// With no matcher stored yet, the Add buttons stay enabled and the handler ends
				// here.
				if(Schema.hnHyperlinkDetection.Matcher == null)
				{			
					HNS_HyperlinkDetectionAddStyleBut.Enabled = true;
					HNS_HyperlinkDetectionAddFormatBut.Enabled = true;
					HNS_HyperlinkDetectionAddPatternBut.Enabled = true;
					return;
				}
				else
				{
					// Otherwise the stored matcher is shown and the Add buttons are disabled.
					HNS_HyperlinkDetectionIdentifyingMatcherTB.Text = Schema.hnHyperlinkDetection.Matcher.ToString();
					HNS_HyperlinkDetectionAddStyleBut.Enabled = false;
					HNS_HyperlinkDetectionAddFormatBut.Enabled = false;
					HNS_HyperlinkDetectionAddPatternBut.Enabled = false;
				}
			}	
		}


		/// <summary>
		/// HNS_HyperlinkDetectionAddPatternBut_Click - Event handler for
		///										   when Add Button is clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HNS_HyperlinkDetectionAddPatternBut_Click(object sender, System.EventArgs e)
		{
			this.FindControl("FormattingMatcherUserControl1").Visible = false;
			this.FindControl("StyleMatcherUserControl1").Visible = false;
			this.FindControl("SearchConfigurationUserControl1").Visible = false;
			this.FindControl("SearchParametersUserControl1").Visible = false;
           
			// Shows only the pattern editor and marks the later OK as an insert.
			this.FindControl("PatternMatcherUserControl1").Visible = true;
			insertNewItem = true;

			PatternMatcherUserControl patternMatcher = (PatternMatcherUserControl)this.FindControl("PatternMatcherUserControl1");
			patternMatcher.HNS_PatternMatcherAddButton.Text = "Add";
			// Both pattern boxes start as the empty quotes "\"\"" rather than blank text.
			patternMatcher.HNS_PatternMatcherTextBox.Text = "\"\"";
			patternMatcher.HNS_SubPatternTB.Text = "\"\"";
			if (patternMatcher.HNS_PatternMatcherTextBox.Text == "")
			{
				patternMatcher.HNS_PatternMatcherTextBox.Text = "\"\"";
			}
			if (patternMatcher.HNS_SubPatternTB.Text == "")
			{
				patternMatcher.HNS_SubPatternTB.Text = "\"\"";
			}
		}


		/// <summary>
		/// HNS_HyperlinkDetectionModifyBut_Click - Event handler for
		///										   when Modify Button is clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HNS_HyperlinkDetectionModifyBut_Click(object sender, System.EventArgs e)
		{
			// Clears the insert flag before the empty-box check, so even a Modify click with no
			// matcher resets it.
			insertNewItem = false;
			// An empty box means no matcher is shown, so there is nothing to edit.
			if (HNS_HyperlinkDetectionIdentifyingMatcherTB.Text.Length < 1)
			{
				return;
			}
            
			// Re-reads the schema from session so the matcher's current values are the ones
			// loaded.
			Schema = (DalleMex.Schema.Model.HNSchema)Session["Schema"];

			// MatcherType selects which editor opens and which concrete matcher type the stored
			// Matcher is cast to; a type with none of the three names opens no editor.
			switch (Schema.hnHyperlinkDetection.Matcher.MatcherType)
			{
				case "StyleMatcher":
					StyleMatcherUserControl styleMatcher = (StyleMatcherUserControl)this.FindControl("StyleMatcherUserControl1");
					styleMatcher.HNS_StyleMatcherAddButton.Text = "Modify";
					// Loads the stored style name and sub-style into the style editor.
					styleMatcher.HNS_StyleNameTBox.Text = ((HNStyleMatcher)Schema.hnHyperlinkDetection.Matcher).StyleName;
					styleMatcher.HNS_SubtractionMatcherTB.Text = ((HNStyleMatcher)Schema.hnHyperlinkDetection.Matcher).SubStyle;
					this.FindControl("StyleMatcherUserControl1").Visible = true;
					break;
				case "FormatMatcher":
					FormattingMatcherUserControl formattingMatcher = (FormattingMatcherUserControl)this.FindControl("FormattingMatcherUserControl1");
					formattingMatcher.HNS_FormattingMatcherAddButton.Text = "Modify";
					formattingMatcher.HNS_FormattingMatcherFontCheckBox.Checked = ((HNFormatMatcher)Schema.hnHyperlinkDetection.Matcher).FontCheck;
					formattingMatcher.HNS_FormattingMatcherFontTextBox.Text = ((HNFormatMatcher)Schema.hnHyperlinkDetection.Matcher).FontName;
					formattingMatcher.HNS_FormattingMatcherFontSizeCheckBox.Checked = ((HNFormatMatcher)Schema.hnHyperlinkDetection.Matcher).FontSizeCheck;
					// Clear first so that only the stored size ends up selected; an empty stored
					// size leaves nothing selected.
					formattingMatcher.HNS_FormattingMatcherFontSizeDropDownList.ClearSelection();
					
					if(((HNFormatMatcher)Schema.hnHyperlinkDetection.Matcher).FontSize != String.Empty)
					{
						// The stored FontSize must match the text of an item in the list, because
						// FindByText is expected to return an item here.
						formattingMatcher.HNS_FormattingMatcherFontSizeDropDownList.Items.FindByText(((HNFormatMatcher)Schema.hnHyperlinkDetection.Matcher).FontSize).Selected = true;
					}
					formattingMatcher.HNS_FormattingMatcherAlignmentCheckBox.Checked = ((HNFormatMatcher)Schema.hnHyperlinkDetection.Matcher).FontAlignmentCheck;
					formattingMatcher.HNS_FormattingMatcherAlignmentDropDownList.ClearSelection();
					
					// Same rule for alignment: empty leaves no selection, otherwise the stored
					// text must match an existing item.
					if(((HNFormatMatcher)Schema.hnHyperlinkDetection.Matcher).FontAlignment != String.Empty)
					{
						formattingMatcher.HNS_FormattingMatcherAlignmentDropDownList.Items.FindByText(((HNFormatMatcher)Schema.hnHyperlinkDetection.Matcher).FontAlignment).Selected = true;
					}
					formattingMatcher.HNS_FormattingMatcherEffectsCheckBox.Checked = ((HNFormatMatcher)Schema.hnHyperlinkDetection.Matcher).EffectsCheck;
					formattingMatcher.HNS_FormattingMatcherNormalCheckBox.Checked = ((HNFormatMatcher)Schema.hnHyperlinkDetection.Matcher).NormalCheck;
					formattingMatcher.HNS_FormattingMatcherBoldCheckBox.Checked = ((HNFormatMatcher)Schema.hnHyperlinkDetection.Matcher).BoldCheck;
					formattingMatcher.HNS_FormattingMatcherItalicCheckBox.Checked = ((HNFormatMatcher)Schema.hnHyperlinkDetection.Matcher).ItalicCheck;
					formattingMatcher.HNS_FormattingMatcherUnderlineCheckBox.Checked = ((HNFormatMatcher)Schema.hnHyperlinkDetection.Matcher).UnderlineCheck;
					formattingMatcher.HNS_FormattingMatcherIndentationCheckBox.Checked = ((HNFormatMatcher)Schema.hnHyperlinkDetection.Matcher).FontIndentationCheck;
					formattingMatcher.HNS_FormattingMatcherIndentationTextBox.Text = ((HNFormatMatcher)Schema.hnHyperlinkDetection.Matcher).FontIndentation;
					// The sub-format text is copied as stored, quotes included.
					formattingMatcher.HNS_FormattingMatcherSubMatcherTB.Text = ((HNFormatMatcher)Schema.hnHyperlinkDetection.Matcher).SubFormat;
					this.FindControl("FormattingMatcherUserControl1").Visible = true;
					break;
				case "PatternMatcher":
					PatternMatcherUserControl patternMatcher = (PatternMatcherUserControl)this.FindControl("PatternMatcherUserControl1");
					patternMatcher.HNS_PatternMatcherAddButton.Text = "Modify";
					// Loads the stored pattern and sub-pattern into the pattern editor.
					patternMatcher.HNS_PatternMatcherTextBox.Text = ((HNPatternMatcher)Schema.hnHyperlinkDetection.Matcher).PatternName;
					patternMatcher.HNS_SubPatternTB.Text = ((HNPatternMatcher)Schema.hnHyperlinkDetection.Matcher).SubPattern;
					this.FindControl("PatternMatcherUserControl1").Visible = true;
					break;
			}
            
			// After the editor opens, the matcher box is refreshed from the schema and the Add
			// buttons are disabled while a matcher exists.
			if(Schema.hnHyperlinkDetection.Matcher == null)
			{
				HNS_HyperlinkDetectionAddStyleBut.Enabled = true;
				HNS_HyperlinkDetectionAddFormatBut.Enabled = true;
				HNS_HyperlinkDetectionAddPatternBut.Enabled = true;
			}
			else
			{
				HNS_HyperlinkDetectionIdentifyingMatcherTB.Text = Schema.hnHyperlinkDetection.Matcher.ToString();
				HNS_HyperlinkDetectionAddStyleBut.Enabled = false;
				HNS_HyperlinkDetectionAddFormatBut.Enabled = false;
				HNS_HyperlinkDetectionAddPatternBut.Enabled = false;
			}

			// Re-applies the stored search target to the drop-down, using the same two accepted
			// capitalizations as Page_Load.
			if (Schema.hnHyperlinkDetection.SearchForTargetTopics != null && Schema.hnHyperlinkDetection.SearchForTargetTopics != String.Empty)
			{
				if (Schema.hnHyperlinkDetection.SearchForTargetTopics == "The Same Publication" || Schema.hnHyperlinkDetection.SearchForTargetTopics == "The same publication")
				{                                       
					HNS_SearchForTargetInDropDownList.SelectedIndex = 0;                        
				}
				else if(Schema.hnHyperlinkDetection.SearchForTargetTopics == "All Other Publications" || Schema.hnHyperlinkDetection.SearchForTargetTopics == "All other publications")
				{
					HNS_SearchForTargetInDropDownList.SelectedIndex = 1;
				}
			}
		}


		/// <summary>
		/// HNS_HyperlinkDetectionRemoveBut_Click - Event handler for
		///										    when Remove Button is clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HNS_HyperlinkDetectionRemoveBut_Click(object sender, System.EventArgs e)
		{   
			// Works on the schema object held in session, so the change below applies to that
			// object directly.
			Schema = (DalleMex.Schema.Model.HNSchema)Session["Schema"];

			// Nothing to remove when no matcher text is shown.
			if(HNS_HyperlinkDetectionIdentifyingMatcherTB.Text == "")
			{
				return;
			}

			if(HNS_HyperlinkDetectionIdentifyingMatcherTB.Text.Length > 0)
			{						
				Schema.hnHyperlinkDetection.Matcher.ToString().Replace("Schema.hnHyperlinkDetection.Matcher.ToString()","");
				// Clearing the matcher and the box, then enabling all three Add buttons, lets the
				// user start a new matcher of any kind.
				Schema.hnHyperlinkDetection.Matcher = null;
				HNS_HyperlinkDetectionIdentifyingMatcherTB.Text = "";
				HNS_HyperlinkDetectionAddStyleBut.Enabled = true;
				HNS_HyperlinkDetectionAddFormatBut.Enabled = true;
				HNS_HyperlinkDetectionAddPatternBut.Enabled = true;
			}
		}


		/// <summary>
		/// HNS_HyperlinkDetectionOkBut_Click - Event handler for
		///										when Ok Button is clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HNS_HyperlinkDetectionOkBut_Click(object sender, System.EventArgs e)
		{
			// The name and the identifying matcher are both required; each missing one shows its
			// own message and stops before any field is saved.
			if (HNS_HyperlinkDetectionNameTB.Text == "")
			{
				this.FindControl("ErrorLabel").Visible = true;
				ErrorLabel.Text = "Please enter the Name"; 
				return;
			}

			if (HNS_HyperlinkDetectionIdentifyingMatcherTB.Text == "")
			{
				this.FindControl("ErrorLabel").Visible = true;
				ErrorLabel.Text = "Please add an Identifying Matcher"; 
				return;
			}

			if (HNS_HyperlinkDetectionNameTB.Text.Length > 0 && HNS_HyperlinkDetectionIdentifyingMatcherTB.Text.Length > 0)
			{
				// Each subtraction matcher box may be empty, but when filled it must both start
				// and end with a double quote, for example "\"Title\"" passes and "Title" is
				// rejected.
				string quotemark = "\"";

				if(HNS_SubtractionMatchersProducingTargetTopicTitleTB.Text.Length > 0)
				{
					if(!HNS_SubtractionMatchersProducingTargetTopicTitleTB.Text.StartsWith(quotemark) || !HNS_SubtractionMatchersProducingTargetTopicTitleTB.Text.EndsWith(quotemark))
					{
						this.FindControl("ErrorLabel").Visible = true;
						ErrorLabel.Text = "The 'Subtraction Matchers Producing Target Topic Title' you entered is invalid, Missing the quotes ( " + '\u0022' + " ).";
						return;
					}                 
				}

				if(HNS_SubtractionMatchersProducingPublicationTitleTB.Text.Length > 0)
				{
					if(!HNS_SubtractionMatchersProducingPublicationTitleTB.Text.StartsWith(quotemark) || !HNS_SubtractionMatchersProducingPublicationTitleTB.Text.EndsWith(quotemark))
					{
						this.FindControl("ErrorLabel").Visible = true;
						ErrorLabel.Text = "The 'Subtraction Matchers Producing Publication Title' you entered is invalid, Missing the quotes ( " + '\u0022' + " ).";
						return;
					}
				}

				// Insert and modify write the same five fields; neither branch touches the
				// matcher, which is kept on the schema object itself.
				if(insertNewItem == true)
				{                     
					Schema.hnHyperlinkDetection.Name = HNS_HyperlinkDetectionNameTB.Text;
					Schema.hnHyperlinkDetection.SubtractionMatchersProducingTargetTopicTitle = HNS_SubtractionMatchersProducingTargetTopicTitleTB.Text;
					Schema.hnHyperlinkDetection.SubtractionMatchersProducingPublicationTitle = HNS_SubtractionMatchersProducingPublicationTitleTB.Text;
					// The selected item's text is stored, so a value saved here is always one of
					// the two list texts that Page_Load matches.
					Schema.hnHyperlinkDetection.SearchForTargetTopics = HNS_SearchForTargetInDropDownList.SelectedItem.Text ;
					Schema.hnHyperlinkDetection.Frame = HNS_FrameTB.Text;
					// On success control leaves this page for the hyperlink detection page.
					Response.Redirect("./HNS_HyperlinkDetectionWebForm.aspx");
				}
				else
				{              
					Schema.hnHyperlinkDetection.Name = HNS_HyperlinkDetectionNameTB.Text;
					Schema.hnHyperlinkDetection.SubtractionMatchersProducingTargetTopicTitle = HNS_SubtractionMatchersProducingTargetTopicTitleTB.Text;
					Schema.hnHyperlinkDetection.SubtractionMatchersProducingPublicationTitle = HNS_SubtractionMatchersProducingPublicationTitleTB.Text;
					Schema.hnHyperlinkDetection.SearchForTargetTopics = HNS_SearchForTargetInDropDownList.SelectedItem.Text ;
					Schema.hnHyperlinkDetection.Frame = HNS_FrameTB.Text;
					Response.Redirect("./HNS_HyperlinkDetectionWebForm.aspx");
				}
			}            
		}


		/// <summary>
		/// HNS_HyperlinkDetectionCancelBut_Click - Event handler for
		///										   when Cancel Button is clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HNS_HyperlinkDetectionCancelBut_Click(object sender, System.EventArgs e)
		{
			// Leaves without copying the text boxes into the schema; changes already made on the
			// schema object, such as Remove clearing the matcher, stay in place.
			Response.Redirect("./HNS_HyperlinkDetectionWebForm.aspx");
		}

		/// <summary>
		/// HNS_SearchConfigurationButton_Click - Event handler for
		///									   when Search Configuration Button is clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HNS_SearchConfigurationButton_Click(object sender, System.EventArgs e)
		{
			this.FindControl("FormattingMatcherUserControl1").Visible = false;
			this.FindControl("PatternMatcherUserControl1").Visible = false;
			this.FindControl("StyleMatcherUserControl1").Visible = false;
			this.FindControl("SearchParametersUserControl1").Visible = false;
			// Shows only the search configuration editor.
			this.FindControl("SearchConfigurationUserControl1").Visible = true;
			SearchConfigurationUserControl searchConfiguration = (SearchConfigurationUserControl)this.FindControl("SearchConfigurationUserControl1");
            
			// The database box is editable only when the target is something other than "The Same
			// Publication", i.e. "All Other Publications".
			if (this.HNS_SearchForTargetInDropDownList.SelectedItem.Text == "The Same Publication")
			{
				searchConfiguration.HNS_SearchConfigurationDBToSearchTBox.Enabled = false;
			}
			else
			{
				searchConfiguration.HNS_SearchConfigurationDBToSearchTBox.Enabled = true;
			}            
		}

		/// <summary>
		/// HNS_SearchParametersButton_Click - Event handler for
		///									   when Search Parameters Button is clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HNS_SearchParametersButton_Click(object sender, System.EventArgs e)
		{
			this.FindControl("FormattingMatcherUserControl1").Visible = false;
			this.FindControl("PatternMatcherUserControl1").Visible = false;
			this.FindControl("StyleMatcherUserControl1").Visible = false;
			this.FindControl("SearchConfigurationUserControl1").Visible = false;
			// Shows only the search parameters editor, then fills default placeholders based on
			// the subtraction matchers.
			this.FindControl("SearchParametersUserControl1").Visible = true;
			SearchParametersUserControl searchParameters = (SearchParametersUserControl)this.FindControl("SearchParametersUserControl1");
			string quotemark = "\"";
            
			// When both title boxes are empty, the target topic title defaults to "%T".
			if (searchParameters.HNS_SearchParametersTargetTopicTitleTBox.Text == "" && searchParameters.HNS_SearchParametersPublicationTitleTB.Text == "")
			{
				searchParameters.HNS_SearchParametersTargetTopicTitleTBox.Text = "%T";
			}
            
			// Runs after the "%T" default: if the topic title subtraction is exactly the empty
			// quotes and the publication title subtraction is quoted with content, e.g. "\"X\"" of
			// length 3, the topic title is cleared again.
			if (HNS_SubtractionMatchersProducingTargetTopicTitleTB.Text  == "\"\"" && HNS_SubtractionMatchersProducingPublicationTitleTB.Text.StartsWith(quotemark) && HNS_SubtractionMatchersProducingPublicationTitleTB.Text.EndsWith(quotemark) && HNS_SubtractionMatchersProducingPublicationTitleTB.Text.Length > 2)
			{
				searchParameters.HNS_SearchParametersTargetTopicTitleTBox.Text = "";
			}
            
			// A quoted, non-empty publication title subtraction (longer than the two quote marks)
			// sets the publication title to "%P".
			if (HNS_SubtractionMatchersProducingPublicationTitleTB.Text != "\"\"" && HNS_SubtractionMatchersProducingPublicationTitleTB.Text.StartsWith(quotemark) && HNS_SubtractionMatchersProducingPublicationTitleTB.Text.EndsWith(quotemark) && HNS_SubtractionMatchersProducingPublicationTitleTB.Text.Length > 2)
			{
				searchParameters.HNS_SearchParametersPublicationTitleTB.Text = "%P";
			}
		}

		/// <summary>
		/// HNS_SearchForTargetInDropDownList_SelectedIndexChanged - Event handler for
		///																 when the search target selection changes
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HNS_SearchForTargetInDropDownList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Each branch compares the selected text exactly, including its capitalization, and
			// enables both search buttons on a match.
			if(HNS_SearchForTargetInDropDownList.SelectedItem.Text == "All other publications")
			{          
				HNS_SearchConfigurationButton.Enabled = true;
				HNS_SearchParametersButton.Enabled = true;
			}        

			if(HNS_SearchForTargetInDropDownList.SelectedItem.Text == "The Same Publication")
			{                                      
				HNS_SearchConfigurationButton.Enabled = true;
				HNS_SearchParametersButton.Enabled = true;
			}                                        
		}


		#endregion

		#region "Utilities"
		/// <summary>
		/// HNS_HLinkDetectionWebForm_Unload - stores the schema in the session
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">EventArgs</param>
		private void HNS_HLinkDetectionWebForm_Unload(object sender, System.EventArgs e)
		{     
			// Runs at the end of each request and stores the Schema field, including changes made
			// by the handlers, back in session.
			Session["Schema"] = Schema;      
		}
		#endregion
		#endregion

		#region "DynamicUpdate"

		public string matched = null;

		/// <summary>
		/// Re-reads the schema from session, and if HlinkDetection has a matcher, shows its text in
		/// the box and records its type name on the schema as IdentifyingMatcher.
		/// </summary>
		public void UpdateIdentifyingMatcher()
		{
			Schema = (DalleMex.Schema.Model.HNSchema)Session["Schema"];

			// With no matcher on HlinkDetection, neither the box nor the schema is changed.
			if (HlinkDetection.Matcher != null)
			{
				HNS_HyperlinkDetectionIdentifyingMatcherTB.Text = "";
				HNS_HyperlinkDetectionIdentifyingMatcherTB.Text = HlinkDetection.Matcher.ToString();
				Schema.IdentifyingMatcher = HlinkDetection.Matcher.MatcherType;
			}
		}
		#endregion

	}
}
