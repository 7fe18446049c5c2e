/*
 * Edits a pattern matcher made of a quoted pattern name and a sub-pattern, and sends it to the
 * page named by Session["Form"]. OnInit creates a fresh matcher and puts its values in the text
 * boxes. The Add button checks the input and writes any failure to the error label. Clear resets
 * both boxes to an empty pair of quotes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using DalleMex.Schema.Model;

namespace HNS
{
	public class PatternMatcherUserControl : System.Web.UI.UserControl
	{
		public TextBox HNS_SubPatternTB;
		public Label HNS_SubPatternLb;
		public TextBox HNS_PatternMatcherTextBox;
		public Label HNS_PatternNameLabel;
		public Button HNS_PatternMatcherAddButton;
		public Panel HNS_PatternMatcherPanel;

		private HNPatternMatcher PatternMatcher;
		private HNBreakerLevel BreakerLevels;
		public Button HNS_PatternMatcherClearButton;
		private HNS_BreakLevel BreakLevel;
        private HNSchema Schema;
        public RegularExpressionValidator RegularExpressionValidator1;
        public Label HNS_ErrorLabel;
        public ResourceManager resources;
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			// Rebuilt on each request. The text set below from its defaults runs before post data
			// is loaded, so on a postback the user's text replaces it.
			PatternMatcher = new HNPatternMatcher();
			BreakerLevels = new HNBreakerLevel();

			BreakLevel = new HNS_BreakLevel();

			HNS_PatternMatcherTextBox.Text = PatternMatcher.PatternName;
			HNS_SubPatternTB.Text = PatternMatcher.SubPattern;

		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.HNS_PatternMatcherAddButton.Click += new System.EventHandler(this.HNS_PatternMatcherAddButton_Click);
			this.HNS_PatternMatcherClearButton.Click += new System.EventHandler(this.HNS_PatternMatcherClearButton_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
            resources = new ResourceManager(typeof(PatternMatcherUserControl));
			  	
			HNS_PatternNameLabel.ToolTip = resources.GetString("PatternName");
			HNS_SubPatternLb.ToolTip = resources.GetString("SubPattern");
			HNS_PatternMatcherAddButton.ToolTip = resources.GetString("AddButton");
			HNS_PatternMatcherClearButton.ToolTip = resources.GetString("ClearButton");
			// Read from the session on every load; the Add handler uses it only for the glossary
			// and hyperlink cases.
			Schema = (HNSchema) Session["Schema"];
		}

		private void HNS_PatternMatcherAddButton_Click(object sender, System.EventArgs e)
		{
			string quotemark = "\"";
			// The error label is cleared first, so any message shown after this click comes from
			// this click.
			HNS_ErrorLabel.Text = "";
			bool error = false;
                        
			// Text of 2 characters or fewer, such as the "\"\"" written by Clear, counts as empty.
			// When both boxes are empty, the click does nothing.
			if (HNS_PatternMatcherTextBox.Text.Length > 2 ||
                 HNS_SubPatternTB.Text.Length > 2)
			{
				// A sub-pattern without a pattern is the one case that gets an error message.
				if (HNS_PatternMatcherTextBox.Text.Length <= 2 &&
                    HNS_SubPatternTB.Text.Length > 2)
				{  // No valid Pattern Matcher
					error = true;
					HNS_ErrorLabel.Text = "Invalid pattern matcher: The Pattern Matcher cannot be empty!";
				}

				// The pattern must be wrapped in quotes with no quote inside: "\"abc\"" is
				// accepted, "\"a\"b\"" is not. A pattern that fails this test is dropped without
				// an error message.
				if (!error && (HNS_PatternMatcherTextBox.Text.StartsWith(quotemark) && HNS_PatternMatcherTextBox.Text.EndsWith(quotemark)
					&& HNS_PatternMatcherTextBox.Text.Substring(1, HNS_PatternMatcherTextBox.Text.Length - 2).IndexOf(quotemark) == -1))
				{
					PatternMatcher.PatternName = HNS_PatternMatcherTextBox.Text;
					PatternMatcher.SubPattern = HNS_SubPatternTB.Text;

					// Session["Form"] must be set, or ToString throws. Glossary and hyperlink
					// pages also get the matcher written into the session schema.
					switch (Session["Form"].ToString())
					{
						case "HNS_BreakLevel":
							((HNS_BreakLevel) this.Page).UpdateMatcher(PatternMatcher);
							break;

						case "HNS_GlossaryTermsWebForm":
							((HNS.WebForms.HNS_GlossaryTermsWebForm) this.Page).GlossaryTerm.Matcher = PatternMatcher;
							Schema.hnGlossaryTerm.Matcher = PatternMatcher;
							((HNS.WebForms.HNS_GlossaryTermsWebForm) this.Page).UpdateIdentifyingMatcher();
							break;

						case "HNS_HLinkDetectionWebForm":
							((HNS.WebForms.HNS_HLinkDetectionWebForm) this.Page).HlinkDetection.Matcher = PatternMatcher;
							Schema.hnHyperlinkDetection.Matcher = PatternMatcher;
							((HNS.WebForms.HNS_HLinkDetectionWebForm) this.Page).UpdateIdentifyingMatcher();
							break;

						case "HNS_MDMappingsWebForm":
							((HNS.WebForms.HNS_MDMappingsWebForm) this.Page).UpdateMatcher(PatternMatcher);
							break;
				  }
				}
			}
			// The control is made visible only when there is an error to show; on success its
			// visibility is left unchanged.
			if (HNS_ErrorLabel.Text != "")
			{
				Visible = true;
			}
		}

		private void HNS_PatternMatcherClearButton_Click(object sender, System.EventArgs e)
		{
			HNS_PatternMatcherTextBox.Text = "\"\"";
			HNS_SubPatternTB.Text = "\"\"";
			Visible = true;
		}
	}
}
