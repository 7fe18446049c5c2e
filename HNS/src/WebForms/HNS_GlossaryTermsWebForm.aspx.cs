/*
 * Edits the one glossary term that the definitions list page placed in the session's HNSchema as
 * hnGlossaryTerm. When DirtyFlag is set, Page_Load fills the form from that term once. Ok checks
 * the inputs, writes the name, type, definition or search fields and the frame into the term, and
 * then redirects back so the list page can commit it. A term is static, with a definition text, or
 * dynamic, with publication, title subtractors and search settings; the check box switches which
 * of these inputs are enabled. The matcher buttons show the style, format or pattern user control,
 * and Unload saves Schema back to the session.
 */
using System;
using System.Resources;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using HNS.Resources;
using DalleMex.Schema.Model;
namespace HNS.WebForms {
	public class HNS_GlossaryTermsWebForm : System.Web.UI.Page {
		#region Controls	
		protected System.Web.UI.WebControls.Label HNS_GlossaryTermLb;
		protected System.Web.UI.WebControls.Panel HNS_GlossaryTermPanel;
		protected System.Web.UI.WebControls.Label HNS_GlossaryTermsTermLabel;
		protected System.Web.UI.WebControls.Button HNS_GlossaryTermOkBut;
		protected System.Web.UI.WebControls.Button HNS_GlossaryTermCancelBut;
		protected System.Web.UI.WebControls.TextBox HNS_GlossaryTermIdentifyingMatcherTB;
		protected System.Web.UI.WebControls.Button HNS_GlossaryTermModifyBut;
		protected System.Web.UI.WebControls.Button HNS_GlossaryTermRemoveBut;
		protected System.Web.UI.WebControls.Button HNS_GlossaryTermAddStyleBut;
		protected System.Web.UI.WebControls.Button HNS_GlossaryTermAddFormatBut;
		protected System.Web.UI.WebControls.Button HNS_GlossaryTermAddPatternBut;
		protected System.Web.UI.WebControls.Label HNS_GlossaryTermMatcherLabel;
		protected System.Web.UI.WebControls.TextBox HNS_GlossaryTermTB;
		/// <summary>
		/// Reloaded from Session["Schema"] on each load and stored back in the Unload handler.
		/// </summary>
		HNSchema Schema;
		public static bool insertNewItem=false;
 		protected System.Web.UI.WebControls.Label ErrorLabel;
 		/// <summary>
 		/// Recreated in OnInit on every request, so its Matcher is non-null only if it is assigned
 		/// during the current request.
 		/// </summary>
 		public HNGlossaryTerm GlossaryTerm;
		protected System.Web.UI.WebControls.CheckBox HNS_GlossaryDefinitionType;
		protected System.Web.UI.WebControls.Button HNS_GlossaryConfigurationButton;
		protected System.Web.UI.HtmlControls.HtmlTextArea HNS_GlossaryDefintionText;
		protected System.Web.UI.WebControls.Label HNS_GlossaryTitleSubtractorsLabel;
		protected System.Web.UI.WebControls.TextBox HNS_GlossaryTitleSubtractorsTB;
		protected System.Web.UI.WebControls.Label HNS_GlossaryPublicationTitleLabel;
		protected System.Web.UI.WebControls.TextBox HNS_GlossaryPublicationTitleTB;
		protected System.Web.UI.WebControls.Label HNS_FrameLabel;
		protected System.Web.UI.WebControls.TextBox HNS_FrameTB;
		protected System.Web.UI.WebControls.Panel HNS_IdentiyingMatcherPanel;
		protected System.Web.UI.WebControls.Panel HNS_GlossaryLinkSettingsPanel1;
		protected System.Web.UI.WebControls.Panel HNS_GlossaryLinkSettingsPanel2;
		protected System.Web.UI.WebControls.Label DummyLabel;
		#endregion
		public ResourceManager resources;
		private void Page_Load(object sender, System.EventArgs e){
			resources=new ResourceManager(typeof(HNS_GlossaryTermsWebForm));
			HNS_GlossaryTermsTermLabel.ToolTip=resources.GetString("Term");
			HNS_GlossaryDefinitionType.ToolTip=resources.GetString("Definition");
			HNS_GlossaryTermOkBut.ToolTip=resources.GetString("GlossaryTermOk");
			HNS_GlossaryTermCancelBut.ToolTip=resources.GetString("GlossaryTermCancel");
			HNS_GlossaryTermModifyBut.ToolTip=resources.GetString("GlossaryTermModify");
			HNS_GlossaryTermRemoveBut.ToolTip=resources.GetString("GlossaryTermRemove");
			HNS_GlossaryTermAddStyleBut.ToolTip=resources.GetString("GlossaryTermAddStyle");
			HNS_GlossaryTermAddFormatBut.ToolTip=resources.GetString("GlossaryTermAddFormat");
			HNS_GlossaryTermAddPatternBut.ToolTip=resources.GetString("GlossaryTermAddPattern");
			Session["Form"]="HNS_GlossaryTermsWebForm";
			Schema=(HNSchema)Session["Schema"];
			((FormattingMatcherUserControl)FindControl("FormattingMatcherUserControl1")).Visible=false;
			((PatternMatcherUserControl)FindControl("PatternMatcherUserControl1")).Visible=false;
			((StyleMatcherUserControl)FindControl("StyleMatcherUserControl1")).Visible=false;
			((SearchConfigurationUserControl)FindControl("SearchConfigurationUserControl1")).Visible=false;
			// Together with the four hides above, this runs on every load. Load runs before click
			// handlers, so each handler starts with everything hidden and shows only the panel it
			// needs.
			FindControl("ErrorLabel").Visible=false;
			// Only the list page's Modify handler sets DirtyFlag, so the fields are filled from an
			// existing term just once. Clearing the flag at the end stops later postbacks from
			// overwriting what the user typed. Matcher must be non-null here, because ToString is
			// called on it.
			if (Schema.DirtyFlag) {
				HNS_GlossaryTermTB.Text = Schema.hnGlossaryTerm.Name;
				HNS_GlossaryTermIdentifyingMatcherTB.Text = Schema.hnGlossaryTerm.Matcher.ToString();
				HNS_GlossaryDefintionText.Value = Schema.hnGlossaryTerm.Definition;
				// A non-empty definition marks a static term, so the same enable and disable state
				// is set here as HNS_GlossaryDefinitionType_CheckedChanged sets for a checked box.
				if (HNS_GlossaryDefintionText.Value!="") {
					HNS_GlossaryDefintionText.Disabled=false;
					HNS_GlossaryDefinitionType.Checked=true;
					HNS_GlossaryPublicationTitleTB.Enabled=false;
					HNS_GlossaryTitleSubtractorsTB.Enabled=false;
					HNS_GlossaryConfigurationButton.Enabled=false;
					HNS_FrameTB.Text=Schema.hnGlossaryTerm.Frame;
				}
				else {
					HNS_GlossaryDefinitionType.Checked=false;
					HNS_GlossaryDefintionText.Disabled=true;
					HNS_GlossaryConfigurationButton.Enabled=true;
					HNS_GlossaryPublicationTitleTB.Enabled=true;
					HNS_GlossaryPublicationTitleTB.Text=Schema.hnGlossaryTerm.Publication;
					HNS_GlossaryTitleSubtractorsTB.Enabled=true;
					HNS_GlossaryTitleSubtractorsTB.Text=Schema.hnGlossaryTerm.TitleSubtractors;
					HNS_FrameTB.Text=Schema.hnGlossaryTerm.Frame;
					// The control is filled while it is still hidden; the Configuration button
					// only makes it visible and does not load these values itself.
					SearchConfigurationUserControl searchConfiguration;
					searchConfiguration=(SearchConfigurationUserControl)FindControl("SearchConfigurationUserControl1");
					searchConfiguration.HNS_SearchConfigurationDBToSearchTBox.Text=Schema.hnGlossaryTerm.DatabaseToSearch;
					searchConfiguration.HNS_SearchConfigurationLinkResolutionAspxTB.Text=Schema.hnGlossaryTerm.LinkHandler;
					searchConfiguration.HNS_SearchConfigurationAdditionalParametersTb.Text=Schema.hnGlossaryTerm.LinkParameters;
				}
				Schema.DirtyFlag=false;
			}
		}

		override protected void OnInit(EventArgs e) {
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			base.OnInit(e);
			// Runs after base.OnInit and gives each request a new, empty term.
			GlossaryTerm = new HNGlossaryTerm();
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			HNS_GlossaryTermOkBut.Click += new System.EventHandler(HNS_GlossaryTermOkBut_Click);
			HNS_GlossaryTermCancelBut.Click += new System.EventHandler(HNS_GlossaryTermCancelBut_Click);
			HNS_GlossaryTermModifyBut.Click += new System.EventHandler(HNS_GlossaryTermModifyBut_Click);
			HNS_GlossaryTermRemoveBut.Click += new System.EventHandler(HNS_GlossaryTermRemoveBut_Click);
			HNS_GlossaryTermAddStyleBut.Click += new System.EventHandler(HNS_GlossaryTermAddStyleBut_Click);
			HNS_GlossaryTermAddFormatBut.Click += new System.EventHandler(HNS_GlossaryTermAddFormatBut_Click);
			HNS_GlossaryTermAddPatternBut.Click += new System.EventHandler(HNS_GlossaryTermAddPatternBut_Click);
			HNS_GlossaryDefinitionType.CheckedChanged += new System.EventHandler(HNS_GlossaryDefinitionType_CheckedChanged);
			HNS_GlossaryConfigurationButton.Click += new System.EventHandler(HNS_GlossaryConfigurationButton_Click);
			this.Unload += new System.EventHandler(this.HNS_GlossaryTermsWebForm_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// The term and the matcher text box must both be non-empty, and a checked definition box
		/// also needs a definition that is not only whitespace. On success the inputs are copied
		/// into Schema.hnGlossaryTerm and the browser returns to the list page. The matcher itself
		/// is not written here; only its text box is checked.
		/// </summary>
		private void HNS_GlossaryTermOkBut_Click(object sender, System.EventArgs e) {
			ErrorLabel.Text="";
			ErrorLabel.Visible=false;
			if (HNS_GlossaryTermTB.Text.Length>0 && HNS_GlossaryTermIdentifyingMatcherTB.Text.Length>0) {
				if  (HNS_GlossaryDefinitionType.Checked && HNS_GlossaryDefintionText.Value.Trim().Length==0) {
					ErrorLabel.Visible=true;
					ErrorLabel.Text+=((ErrorLabel.Text=="")?"Please add a Definition":"<BR>Please add a Definition");
					return;
				}
				Schema.hnGlossaryTerm.Name=HNS_GlossaryTermTB.Text;
				// A checked box with a blank definition has already returned, so this branch runs
				// exactly when the box is checked.
				if (HNS_GlossaryDefinitionType.Checked && HNS_GlossaryDefintionText.Value.Length>0) {
					Schema.hnGlossaryTerm.Definition=HNS_GlossaryDefintionText.Value;
					Schema.hnGlossaryTerm.Type="static";
				}
				else {
					// The definition is emptied because Page_Load treats a term with an empty
					// Definition as dynamic on the next edit.
					Schema.hnGlossaryTerm.Definition="";
					Schema.hnGlossaryTerm.Type="dynamic";
					Schema.hnGlossaryTerm.TitleSubtractors=HNS_GlossaryTitleSubtractorsTB.Text;
					Schema.hnGlossaryTerm.Publication=HNS_GlossaryPublicationTitleTB.Text;
				}
				Schema.hnGlossaryTerm.Frame=HNS_FrameTB.Text;
				Response.Redirect("./HNS_GlossaryDefinitionsWebForm.aspx");
			}
			else {
				// ErrorLabel.Text was emptied at the top, so the messages are joined with <BR>
				// only when both are missing; an empty term and matcher give "Please enter the
				// Term<BR>Please define a Matcher".
				ErrorLabel.Visible=true;
				if (HNS_GlossaryTermTB.Text=="")  {
					ErrorLabel.Text="Please enter the Term";
				}
				if (HNS_GlossaryTermIdentifyingMatcherTB.Text=="") {
					ErrorLabel.Text+=((ErrorLabel.Text=="")?"Please define a Matcher":"<BR>Please define a Matcher");
				}
			}
		}

		/// <summary>
		/// Schema.hnGlossaryTerm is left as it is, and the list page's UpdateGlossary still decides
		/// whether to commit it. For an edited existing term, that replaces the entry at
		/// SelectedIndex with the same term.
		/// </summary>
		private void HNS_GlossaryTermCancelBut_Click(object sender, System.EventArgs e) {
			Response.Redirect("./HNS_GlossaryDefinitionsWebForm.aspx");
		}

		/// <summary>
		/// Loads the current matcher into the user control for its MatcherType and relabels that
		/// control's button to Modify; a type not listed here shows no control. The text box is
		/// then refreshed from the matcher.
		/// </summary>
		private void HNS_GlossaryTermModifyBut_Click(object sender, System.EventArgs e) {
			insertNewItem=false;
			if (HNS_GlossaryTermIdentifyingMatcherTB.Text.Length < 1) return;
			Schema=(HNSchema)Session["Schema"];
			switch (Schema.hnGlossaryTerm.Matcher.MatcherType) {
				case "StyleMatcher":
					StyleMatcherUserControl styleMatcher;
					styleMatcher=(StyleMatcherUserControl)FindControl("StyleMatcherUserControl1");
					styleMatcher.HNS_StyleMatcherAddButton.Text="Modify";
					styleMatcher.HNS_StyleNameTBox.Text=((HNStyleMatcher)Schema.hnGlossaryTerm.Matcher).StyleName;
					styleMatcher.HNS_SubtractionMatcherTB.Text=((HNStyleMatcher)Schema.hnGlossaryTerm.Matcher).SubStyle;
					FindControl("StyleMatcherUserControl1").Visible=true;
					break;
				case "FormatMatcher":
					FormattingMatcherUserControl formattingMatcher;
					formattingMatcher=(FormattingMatcherUserControl)FindControl("FormattingMatcherUserControl1");
					formattingMatcher.HNS_FormattingMatcherAddButton.Text="Modify";
					formattingMatcher.HNS_FormattingMatcherFontCheckBox.Checked= ((HNFormatMatcher)Schema.hnGlossaryTerm.Matcher).FontCheck;
					formattingMatcher.HNS_FormattingMatcherFontTextBox.Text=((HNFormatMatcher)Schema.hnGlossaryTerm.Matcher).FontName;
					formattingMatcher.HNS_FormattingMatcherFontSizeCheckBox.Checked= ((HNFormatMatcher)Schema.hnGlossaryTerm.Matcher).FontSizeCheck;
					// The selection is cleared first so that only one item is selected, as a
					// DropDownList requires; an empty FontSize leaves nothing selected.
					formattingMatcher.HNS_FormattingMatcherFontSizeDropDownList.ClearSelection();
					if (((HNFormatMatcher)Schema.hnGlossaryTerm.Matcher).FontSize!="") formattingMatcher.HNS_FormattingMatcherFontSizeDropDownList.Items.FindByText(((HNFormatMatcher)Schema.hnGlossaryTerm.Matcher).FontSize).Selected=true;
					formattingMatcher.HNS_FormattingMatcherAlignmentCheckBox.Checked= ((HNFormatMatcher)Schema.hnGlossaryTerm.Matcher).FontAlignmentCheck;
					formattingMatcher.HNS_FormattingMatcherAlignmentDropDownList.ClearSelection();
					if (((HNFormatMatcher)Schema.hnGlossaryTerm.Matcher).FontAlignment!="") formattingMatcher.HNS_FormattingMatcherAlignmentDropDownList.Items.FindByText(((HNFormatMatcher)Schema.hnGlossaryTerm.Matcher).FontAlignment).Selected=true;
					formattingMatcher.HNS_FormattingMatcherEffectsCheckBox.Checked= ((HNFormatMatcher)Schema.hnGlossaryTerm.Matcher).EffectsCheck;
					formattingMatcher.HNS_FormattingMatcherNormalCheckBox.Checked= ((HNFormatMatcher)Schema.hnGlossaryTerm.Matcher).NormalCheck;
					formattingMatcher.HNS_FormattingMatcherBoldCheckBox.Checked= ((HNFormatMatcher)Schema.hnGlossaryTerm.Matcher).BoldCheck;
					formattingMatcher.HNS_FormattingMatcherItalicCheckBox.Checked= ((HNFormatMatcher)Schema.hnGlossaryTerm.Matcher).ItalicCheck;
					formattingMatcher.HNS_FormattingMatcherUnderlineCheckBox.Checked= ((HNFormatMatcher)Schema.hnGlossaryTerm.Matcher).UnderlineCheck;
					formattingMatcher.HNS_FormattingMatcherIndentationCheckBox.Checked= ((HNFormatMatcher)Schema.hnGlossaryTerm.Matcher).FontIndentationCheck;
					formattingMatcher.HNS_FormattingMatcherIndentationTextBox.Text=((HNFormatMatcher)Schema.hnGlossaryTerm.Matcher).FontIndentation;
					formattingMatcher.HNS_FormattingMatcherSubMatcherTB.Text=((HNFormatMatcher)Schema.hnGlossaryTerm.Matcher).SubFormat;
					FindControl("FormattingMatcherUserControl1").Visible=true;
					break;
				case "PatternMatcher":
					PatternMatcherUserControl patternMatcher;
					patternMatcher=(PatternMatcherUserControl)FindControl("PatternMatcherUserControl1");
					patternMatcher.HNS_PatternMatcherAddButton.Text="Modify";
					patternMatcher.HNS_PatternMatcherTextBox.Text=((HNPatternMatcher)Schema.hnGlossaryTerm.Matcher).PatternName;
					patternMatcher.HNS_SubPatternTB.Text=((HNPatternMatcher)Schema.hnGlossaryTerm.Matcher).SubPattern;
					FindControl("PatternMatcherUserControl1").Visible=true;
					break;
			}
			HNS_GlossaryTermIdentifyingMatcherTB.Text=Schema.hnGlossaryTerm.Matcher.ToString();
		}

		/// <summary>
		/// Clears only the displayed matcher text and leaves the term's Matcher untouched. Ok and
		/// this page's Modify button both stop while the text box is empty.
		/// </summary>
		private void HNS_GlossaryTermRemoveBut_Click(object sender, System.EventArgs e) {
			Schema=(HNSchema)Session["Schema"];
			if (HNS_GlossaryTermIdentifyingMatcherTB.Text=="") return;
			HNS_GlossaryTermIdentifyingMatcherTB.Text="";
		}

		/// <summary>
		/// Shows only the style control, in Add mode, with an empty style name; its subtraction
		/// field starts as two double-quote characters.
		/// </summary>
		private void HNS_GlossaryTermAddStyleBut_Click(object sender, System.EventArgs e) {
			((FormattingMatcherUserControl)FindControl("FormattingMatcherUserControl1")).Visible=false;
			((PatternMatcherUserControl)FindControl("PatternMatcherUserControl1")).Visible=false;
			((StyleMatcherUserControl)FindControl("StyleMatcherUserControl1")).Visible=true;
			insertNewItem=true;
			StyleMatcherUserControl styleMatcher;
			styleMatcher=(StyleMatcherUserControl)FindControl("StyleMatcherUserControl1");
			styleMatcher.HNS_StyleMatcherAddButton.Text="Add";
			styleMatcher.HNS_StyleNameTBox.Text="";
			styleMatcher.HNS_SubtractionMatcherTB.Text="\"\"";
		}

		/// <summary>
		/// Unlike the style and pattern variants, this one leaves the format control's fields as
		/// they are and changes only its button label.
		/// </summary>
		private void HNS_GlossaryTermAddFormatBut_Click(object sender, System.EventArgs e) {
			insertNewItem=true;
			((PatternMatcherUserControl)FindControl("PatternMatcherUserControl1")).Visible=false;
			((StyleMatcherUserControl)FindControl("StyleMatcherUserControl1")).Visible=false;
			((FormattingMatcherUserControl)FindControl("FormattingMatcherUserControl1")).Visible=true;
			FormattingMatcherUserControl formattingMatcher;
			formattingMatcher=(FormattingMatcherUserControl)FindControl("FormattingMatcherUserControl1");
			formattingMatcher.HNS_FormattingMatcherAddButton.Text="Add";
		}

		/// <summary>
		/// The pattern and sub-pattern fields both start as two double-quote characters.
		/// </summary>
		private void HNS_GlossaryTermAddPatternBut_Click(object sender, System.EventArgs e) {
			insertNewItem=true;
			((FormattingMatcherUserControl)FindControl("FormattingMatcherUserControl1")).Visible=false;
			((StyleMatcherUserControl)FindControl("StyleMatcherUserControl1")).Visible=false;
			((PatternMatcherUserControl)FindControl("PatternMatcherUserControl1")).Visible=true;
			PatternMatcherUserControl patternMatcher;
			patternMatcher=(PatternMatcherUserControl)FindControl("PatternMatcherUserControl1");
			patternMatcher.HNS_PatternMatcherAddButton.Text="Add";
			patternMatcher.HNS_PatternMatcherTextBox.Text="\"\"";
			patternMatcher.HNS_SubPatternTB.Text="\"\"";
		}
		#region Webform Events

		private void HNS_GlossaryTermsWebForm_Unload(object sender, System.EventArgs e) {
			Session["Schema"] = Schema;
		}

		#endregion
		/// <summary>
		/// Reads the matcher of GlossaryTerm, not of Schema.hnGlossaryTerm, and records its type in
		/// Schema.IdentifyingMatcher. Nothing happens when that matcher is null.
		/// </summary>
		public void UpdateIdentifyingMatcher() {
			Schema=(HNSchema)Session["Schema"];
			if (GlossaryTerm.Matcher != null) {
				HNS_GlossaryTermIdentifyingMatcherTB.Text="";
				HNS_GlossaryTermIdentifyingMatcherTB.Text = GlossaryTerm.Matcher.ToString();
				Schema.IdentifyingMatcher=GlossaryTerm.Matcher.MatcherType;
			}
		}
		
		/// <summary>
		/// Replaces any visible matcher control with the search configuration control and enables
		/// its database field.
		/// </summary>
		private void HNS_GlossaryConfigurationButton_Click(object sender, System.EventArgs e) {
			((FormattingMatcherUserControl)FindControl("FormattingMatcherUserControl1")).Visible=false;
			((PatternMatcherUserControl)FindControl("PatternMatcherUserControl1")).Visible=false;
			((StyleMatcherUserControl)FindControl("StyleMatcherUserControl1")).Visible=false;
			((SearchConfigurationUserControl)FindControl("SearchConfigurationUserControl1")).Visible=true;
			SearchConfigurationUserControl searchConfiguration;
			searchConfiguration=(SearchConfigurationUserControl)FindControl("SearchConfigurationUserControl1");
			searchConfiguration.HNS_SearchConfigurationDBToSearchTBox.Enabled=true;
		}

		/// <summary>
		/// Fires on postback after Page_Load. It only switches which inputs are enabled and keeps
		/// their contents, so the static or dynamic choice reaches the term only when Ok runs.
		/// </summary>
		private void HNS_GlossaryDefinitionType_CheckedChanged(object sender, System.EventArgs e) {
			if (HNS_GlossaryDefinitionType.Checked) {
				HNS_GlossaryDefintionText.Disabled=false;
				HNS_GlossaryConfigurationButton.Enabled=false;
				HNS_GlossaryPublicationTitleTB.Enabled=false;
				HNS_GlossaryTitleSubtractorsTB.Enabled=false;
			}
			else {
				HNS_GlossaryDefintionText.Disabled=true;
				HNS_GlossaryConfigurationButton.Enabled=true;
				HNS_GlossaryPublicationTitleTB.Enabled=true;
				HNS_GlossaryTitleSubtractorsTB.Enabled=true;
			}
		}
	}
}
