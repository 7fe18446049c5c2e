/*
 * Edits a formatting matcher (font name, size, alignment, indentation, text effects and a
 * sub-format string) and hands it to whichever page hosts the control. A new HNFormatMatcher is
 * built in OnInit on every request, and on the first visit Page_Load copies its values into the
 * controls. On later postbacks the change handlers keep each checkbox in step with its input and
 * keep Normal apart from Bold, Italic and Underline. The Add button copies the controls back into
 * the matcher and sends it to the page named by Session["Form"]. Clear resets the controls to
 * fixed defaults.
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
	/// <summary>
	/// Code-behind for a user control whose fields are bound to the controls of the same IDs in its
	/// markup, so renaming a field means renaming the markup ID too.
	/// </summary>
	public class FormattingMatcherUserControl : System.Web.UI.UserControl
	{
		public Button			HNS_FormattingMatcherAddButton;
		public TextBox			HNS_FormattingMatcherSubMatcherTB;
		public Label			HNS_FormattingMatcherSubMatcherLb;
		public CheckBox			HNS_FormattingMatcherFontCheckBox;
		public TextBox			HNS_FormattingMatcherFontTextBox;
		public ListBox			HNS_FormattingMatcherFontListBox;
		public CheckBox			HNS_FormattingMatcherFontSizeCheckBox;
		public DropDownList		HNS_FormattingMatcherFontSizeDropDownList;
		public CheckBox			HNS_FormattingMatcherIndentationCheckBox;
		public CheckBox         HNS_FormattingMatcherAlignmentCheckBox;
		public DropDownList		HNS_FormattingMatcherAlignmentDropDownList;
		public CheckBox			HNS_FormattingMatcherEffectsCheckBox;
		public CheckBox			HNS_FormattingMatcherNormalCheckBox;
		public CheckBox			HNS_FormattingMatcherBoldCheckBox;
		public CheckBox			HNS_FormattingMatcherItalicCheckBox;
		public CheckBox			HNS_FormattingMatcherUnderlineCheckBox;
		public TextBox			HNS_FormattingMatcherIndentationTextBox;

		/// <summary>
		/// Recreated in OnInit on every request, so it holds nothing between postbacks; the Add
		/// handler fills it from the controls before sending it on.
		/// </summary>
		private HNFormatMatcher FormatMatcher;
		public Button HNS_FormattingMatcherClearButton;
        public RegularExpressionValidator Validator2;
        public Panel HNS_FontNamesPanel;
        public Panel Panel2;
        public Panel Panel4; 
        public Panel HNS_FontPanel;
        public Label HNS_ErrorLable;
        /// <summary>
        /// Read from Session["Schema"] in Page_Load; only the glossary and hyperlink cases of the
        /// Add handler use it.
        /// </summary>
        private HNSchema Schema;
        public Label HNS_ErrorHNS_ErrorLable;
        public RegularExpressionValidator RegularExpressionValidator1;
        public ResourceManager resources;
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			// Runs before Page_Load, which reads this object when IsPostBack is false.
			FormatMatcher = new HNFormatMatcher();
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.HNS_FormattingMatcherFontCheckBox.CheckedChanged += new System.EventHandler(this.HNS_FormattingMatcherFontCheckBox_CheckedChanged);
			this.HNS_FormattingMatcherFontTextBox.TextChanged += new System.EventHandler(this.HNS_FormattingMatcherFontTextBox_TextChanged);
			this.HNS_FormattingMatcherFontListBox.SelectedIndexChanged += new System.EventHandler(this.HNS_FormattingMatcherFontListBox_SelectedIndexChanged);
			this.HNS_FormattingMatcherFontSizeCheckBox.CheckedChanged += new System.EventHandler(this.HNS_FormattingMatcherFontSizeCheckBox_CheckedChanged);
			this.HNS_FormattingMatcherFontSizeDropDownList.SelectedIndexChanged += new System.EventHandler(this.HNS_FormattingMatcherFontSizeDropDownList_SelectedIndexChanged);
			this.HNS_FormattingMatcherIndentationCheckBox.CheckedChanged += new System.EventHandler(this.HNS_FormattingMatcherIndentationCheckBox_CheckedChanged);
			this.HNS_FormattingMatcherAlignmentCheckBox.CheckedChanged += new System.EventHandler(this.HNS_FormattingMatcherAlignmentCheckBox_CheckedChanged);
			this.HNS_FormattingMatcherAlignmentDropDownList.SelectedIndexChanged += new System.EventHandler(this.HNS_FormattingMatcherAlignmentDropDownList_SelectedIndexChanged);
			this.HNS_FormattingMatcherEffectsCheckBox.CheckedChanged += new System.EventHandler(this.HNS_FormattingMatcherEffectsCheckBox_CheckedChanged);
			this.HNS_FormattingMatcherNormalCheckBox.CheckedChanged += new System.EventHandler(this.HNS_FormattingMatcherNormalCheckBox_CheckedChanged);
			this.HNS_FormattingMatcherBoldCheckBox.CheckedChanged += new System.EventHandler(this.HNS_FormattingMatcherBoldCheckBox_CheckedChanged);
			this.HNS_FormattingMatcherItalicCheckBox.CheckedChanged += new System.EventHandler(this.HNS_FormattingMatcherItalicCheckBox_CheckedChanged);
			this.HNS_FormattingMatcherUnderlineCheckBox.CheckedChanged += new System.EventHandler(this.HNS_FormattingMatcherUnderlineCheckBox_CheckedChanged);
			this.HNS_FormattingMatcherAddButton.Click += new System.EventHandler(this.HNS_FormattingMatcherAddButton_Click);
			this.HNS_FormattingMatcherClearButton.Click += new System.EventHandler(this.HNS_FormattingMatcherClearButton_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			// ResourceManager looks up a resource set named after this type's full name in its
			// assembly; GetString returns null for a missing key, which leaves that tooltip empty.
			resources = new ResourceManager(typeof(FormattingMatcherUserControl));
			  	
			HNS_FormattingMatcherFontCheckBox.ToolTip = resources.GetString("FontCheck");
			HNS_FormattingMatcherSubMatcherLb.ToolTip = resources.GetString("SubFormat");
			HNS_FormattingMatcherFontSizeCheckBox.ToolTip = resources.GetString("FontsizeCheck");
			HNS_FormattingMatcherIndentationCheckBox.ToolTip = resources.GetString("FontindentationCheck");
			HNS_FormattingMatcherAlignmentCheckBox.ToolTip = resources.GetString("FontalignmentCheck");
			HNS_FormattingMatcherEffectsCheckBox.ToolTip = resources.GetString("EffectsCheck");
			HNS_FormattingMatcherNormalCheckBox.ToolTip = resources.GetString("NormalCheck");
			HNS_FormattingMatcherBoldCheckBox.ToolTip = resources.GetString("BoldCheck");
			HNS_FormattingMatcherItalicCheckBox.ToolTip = resources.GetString("ItalicCheck");
			HNS_FormattingMatcherUnderlineCheckBox.ToolTip = resources.GetString("UnderlineCheck");
			HNS_FormattingMatcherAddButton.ToolTip = resources.GetString("OkButton");
			HNS_FormattingMatcherClearButton.ToolTip = resources.GetString("CancelBtn");
			// A null session entry gives a null Schema here, and no exception is raised until the
			// Add handler dereferences it.
			Schema = (HNSchema) Session["Schema"];

			// Load only the first time the page is visited (i.e. not on post backs).
			if (!IsPostBack)
			{
				// On a postback these values would overwrite what the user posted, so they are
				// applied only on the first visit; view state carries them after that.
				HNS_FormattingMatcherFontCheckBox.Checked				= FormatMatcher.FontCheck;
				HNS_FormattingMatcherFontTextBox.Text					= FormatMatcher.FontName;
				HNS_FormattingMatcherFontSizeCheckBox.Checked			= FormatMatcher.FontSizeCheck;
				if (FormatMatcher.FontSize != "")
				{
					// FindByText returns null when no item has this text, so the stored size must
					// match an item text exactly or the Selected assignment throws.
					HNS_FormattingMatcherFontSizeDropDownList.Items.FindByText(FormatMatcher.FontSize).Selected = true;
				}
				else
				{
					HNS_FormattingMatcherFontSizeDropDownList.Items.FindByText("9").Selected = true;
				}

				HNS_FormattingMatcherAlignmentCheckBox.Checked			= FormatMatcher.FontAlignmentCheck;
				if (FormatMatcher.FontAlignment != "")
				{
					HNS_FormattingMatcherAlignmentDropDownList.Items.FindByText(FormatMatcher.FontAlignment).Selected = true;
				}
				else
				{
					HNS_FormattingMatcherAlignmentDropDownList.Items.FindByText("Left").Selected = true;
				}

				HNS_FormattingMatcherEffectsCheckBox.Checked			= FormatMatcher.EffectsCheck;
				HNS_FormattingMatcherNormalCheckBox.Checked				= FormatMatcher.NormalCheck;
				HNS_FormattingMatcherBoldCheckBox.Checked				= FormatMatcher.BoldCheck;
				HNS_FormattingMatcherItalicCheckBox.Checked				= FormatMatcher.ItalicCheck;
				HNS_FormattingMatcherUnderlineCheckBox.Checked			= FormatMatcher.UnderlineCheck;
				HNS_FormattingMatcherIndentationCheckBox.Checked		= FormatMatcher.FontIndentationCheck;
				HNS_FormattingMatcherIndentationTextBox.Text			= FormatMatcher.FontIndentation;
				HNS_FormattingMatcherSubMatcherTB.Text					= FormatMatcher.SubFormat;
			}

		}
		
		/// <summary>
		/// Picking a font from the list copies its text into the font box and turns on the font
		/// checkbox. Each handler ends by setting Visible to true, so the control is rendered in
		/// the response to that postback.
		/// </summary>
		private void HNS_FormattingMatcherFontListBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string fontName = HNS_FormattingMatcherFontListBox.SelectedItem.Text;

			HNS_FormattingMatcherFontCheckBox.Checked = true;
			HNS_FormattingMatcherFontTextBox.Text = fontName;
			Visible = true;
		}

		/// <summary>
		/// Typing a font name turns on the font checkbox; clearing the box does not turn it off.
		/// </summary>
		private void HNS_FormattingMatcherFontTextBox_TextChanged(object sender, System.EventArgs e)
		{
			if (HNS_FormattingMatcherFontTextBox.Text.Length > 0)
			{
				HNS_FormattingMatcherFontCheckBox.Checked = true;
			}
			Visible = true;
		}

		/// <summary>
		/// A selected item with empty text turns the size checkbox off, and any other item turns it
		/// on. The alignment handler below follows the same rule.
		/// </summary>
		private void HNS_FormattingMatcherFontSizeDropDownList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (HNS_FormattingMatcherFontSizeDropDownList.SelectedItem.Text != "")
			{
				HNS_FormattingMatcherFontSizeCheckBox.Checked = true;
			}
			else
			{
				HNS_FormattingMatcherFontSizeCheckBox.Checked = false;
			}
			Visible = true;
		}

		private void HNS_FormattingMatcherAlignmentDropDownList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (HNS_FormattingMatcherAlignmentDropDownList.SelectedItem.Text != "")
			{
				HNS_FormattingMatcherAlignmentCheckBox.Checked = true;
			}
			else
			{
				HNS_FormattingMatcherAlignmentCheckBox.Checked = false;
			}
			Visible = true;
		}

		/// <summary>
		/// Unchecking the font box clears the font name. Setting Checked in code does not raise
		/// CheckedChanged in this request, so these handlers never trigger one another.
		/// </summary>
		private void HNS_FormattingMatcherFontCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (HNS_FormattingMatcherFontCheckBox.Checked == false)
			{
				HNS_FormattingMatcherFontTextBox.Text = "";
			}
			else if (HNS_FormattingMatcherFontTextBox.Text == "")
			{
				HNS_FormattingMatcherFontCheckBox.Checked = true;
			}
			Visible = true;
		}

		/// <summary>
		/// Unchecking removes the size selection; checking it again restores the default "9" item.
		/// </summary>
		private void HNS_FormattingMatcherFontSizeCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (HNS_FormattingMatcherFontSizeCheckBox.Checked == false)
			{
				HNS_FormattingMatcherFontSizeDropDownList.SelectedIndex = -1;
			}
			else
			{
				// ClearSelection comes first because a DropDownList with more than one selected
				// item throws when it renders.
				HNS_FormattingMatcherFontSizeDropDownList.ClearSelection();
				HNS_FormattingMatcherFontSizeDropDownList.Items.FindByText("9").Selected = true;
			}
			Visible = true;
		}

		private void HNS_FormattingMatcherAlignmentCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (HNS_FormattingMatcherAlignmentCheckBox.Checked == false)
			{
				HNS_FormattingMatcherAlignmentDropDownList.SelectedIndex = -1;
			}
			else
			{
				HNS_FormattingMatcherAlignmentDropDownList.ClearSelection();
				HNS_FormattingMatcherAlignmentDropDownList.Items.FindByText("Left").Selected = true;
			}
			Visible = true;
		}

		/// <summary>
		/// Unchecking indentation clears the value. Checking it leaves the text box as it is.
		/// </summary>
		private void HNS_FormattingMatcherIndentationCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (HNS_FormattingMatcherIndentationCheckBox.Checked == false)
			{
				HNS_FormattingMatcherIndentationTextBox.Text = "";
			}
			Visible = true;
		}

		/// <summary>
		/// Turning Effects off sets Normal and clears the three styles. Turning it on only clears
		/// Normal, so no style is chosen until the user picks one.
		/// </summary>
		private void HNS_FormattingMatcherEffectsCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (HNS_FormattingMatcherEffectsCheckBox.Checked == false)
			{
				HNS_FormattingMatcherNormalCheckBox.Checked = true;
				HNS_FormattingMatcherBoldCheckBox.Checked = false;
				HNS_FormattingMatcherItalicCheckBox.Checked = false;
				HNS_FormattingMatcherUnderlineCheckBox.Checked = false;
			}

			if (HNS_FormattingMatcherEffectsCheckBox.Checked == true)
			{
				HNS_FormattingMatcherNormalCheckBox.Checked = false;
			}
			Visible = true;
		}

		/// <summary>
		/// Checking Normal clears Effects and every style. When Normal is unchecked while any style
		/// is still set, Effects is forced on and Normal stays off.
		/// </summary>
		private void HNS_FormattingMatcherNormalCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (HNS_FormattingMatcherNormalCheckBox.Checked == true)
			{
				HNS_FormattingMatcherEffectsCheckBox.Checked = false; 
				HNS_FormattingMatcherBoldCheckBox.Checked = false;
				HNS_FormattingMatcherItalicCheckBox.Checked = false;
				HNS_FormattingMatcherUnderlineCheckBox.Checked = false;
			}

			// When several boxes change in one postback, each handler runs on the state left by
			// the previous ones, and this shared check repeats in the Bold, Italic and Underline
			// handlers.
			if (HNS_FormattingMatcherBoldCheckBox.Checked == true ||
				HNS_FormattingMatcherItalicCheckBox.Checked == true ||
				HNS_FormattingMatcherUnderlineCheckBox.Checked == true)
			{
				HNS_FormattingMatcherNormalCheckBox.Checked = false;
				HNS_FormattingMatcherEffectsCheckBox.Checked = true;
			}
			Visible = true;
		}

		/// <summary>
		/// Checking a style turns Effects on and Normal off. Unchecking the last style leaves
		/// Effects on, and only the Effects box turns it off.
		/// </summary>
		private void HNS_FormattingMatcherBoldCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (HNS_FormattingMatcherBoldCheckBox.Checked == true)
			{
				HNS_FormattingMatcherEffectsCheckBox.Checked = true;
				HNS_FormattingMatcherNormalCheckBox.Checked = false;
			}

			if (HNS_FormattingMatcherBoldCheckBox.Checked == true ||
				HNS_FormattingMatcherItalicCheckBox.Checked == true ||
				HNS_FormattingMatcherUnderlineCheckBox.Checked == true)
			{
				HNS_FormattingMatcherNormalCheckBox.Checked = false;
				HNS_FormattingMatcherEffectsCheckBox.Checked = true;
			}
			Visible = true;
		}

		private void HNS_FormattingMatcherItalicCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (HNS_FormattingMatcherItalicCheckBox.Checked == true)
			{
				HNS_FormattingMatcherEffectsCheckBox.Checked = true;
				HNS_FormattingMatcherNormalCheckBox.Checked = false;
			}

			if (HNS_FormattingMatcherBoldCheckBox.Checked == true ||
				HNS_FormattingMatcherItalicCheckBox.Checked == true ||
				HNS_FormattingMatcherUnderlineCheckBox.Checked == true)
			{
				HNS_FormattingMatcherNormalCheckBox.Checked = false;
				HNS_FormattingMatcherEffectsCheckBox.Checked = true;
			}
			Visible = true;
		}

		private void HNS_FormattingMatcherUnderlineCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (HNS_FormattingMatcherUnderlineCheckBox.Checked == true)
			{
				HNS_FormattingMatcherEffectsCheckBox.Checked = true;
				HNS_FormattingMatcherNormalCheckBox.Checked = false;
			}

			if (HNS_FormattingMatcherBoldCheckBox.Checked == true ||
				HNS_FormattingMatcherItalicCheckBox.Checked == true ||
				HNS_FormattingMatcherUnderlineCheckBox.Checked == true)
			{
				HNS_FormattingMatcherNormalCheckBox.Checked = false;
				HNS_FormattingMatcherEffectsCheckBox.Checked = true;
			}
			Visible = true;
		}

		private void HNS_FormattingMatcherAddButton_Click(object sender, System.EventArgs e)
		{
            // Any text in the error label stops the save: the control stays shown and no matcher
            // fields are changed.
            if (HNS_ErrorLable.Text != "") 
            { 
                Visible = true; 
                return;
            }
			FormatMatcher.FontName				= HNS_FormattingMatcherFontTextBox.Text;
			FormatMatcher.FontSize				= HNS_FormattingMatcherFontSizeDropDownList.SelectedItem.Text;
			FormatMatcher.FontAlignment			= HNS_FormattingMatcherAlignmentDropDownList.SelectedItem.Text;
			FormatMatcher.SubFormat				= HNS_FormattingMatcherSubMatcherTB.Text;
			FormatMatcher.FontCheck				= HNS_FormattingMatcherFontCheckBox.Checked;
			FormatMatcher.FontSizeCheck			= HNS_FormattingMatcherFontSizeCheckBox.Checked;
			FormatMatcher.FontIndentation		= HNS_FormattingMatcherIndentationTextBox.Text;
			// The indentation flag comes from whether the text box has text, not from the
			// indentation checkbox, so "0" counts as set even when that box is unchecked.
			if (HNS_FormattingMatcherIndentationTextBox.Text != "")
			{
				FormatMatcher.FontIndentationCheck	= true;
			}
			else
			{
				FormatMatcher.FontIndentationCheck	= false;
			}

			FormatMatcher.FontAlignmentCheck	= HNS_FormattingMatcherAlignmentCheckBox.Checked;
			FormatMatcher.EffectsCheck			= HNS_FormattingMatcherEffectsCheckBox.Checked;
			FormatMatcher.NormalCheck			= HNS_FormattingMatcherNormalCheckBox.Checked;
			FormatMatcher.BoldCheck				= HNS_FormattingMatcherBoldCheckBox.Checked;
			FormatMatcher.ItalicCheck			= HNS_FormattingMatcherItalicCheckBox.Checked;
			FormatMatcher.UnderlineCheck		= HNS_FormattingMatcherUnderlineCheckBox.Checked;
                      
			// Any non-empty value or any set flag is enough to send the matcher. The sub-format
			// must be longer than 2, so the "\"\"" written by Clear counts as empty. After Clear,
			// the size "9" alone makes this true.
			if (FormatMatcher.FontName.Length > 0 ||
				FormatMatcher.FontAlignment.Length > 0 ||
				FormatMatcher.FontIndentation.Length > 0 ||
				FormatMatcher.FontSize.Length > 0 ||
				FormatMatcher.FontCheck == true ||
				FormatMatcher.FontSizeCheck == true ||
				FormatMatcher.FontIndentationCheck == true ||
				FormatMatcher.FontAlignmentCheck == true ||
				FormatMatcher.NormalCheck == true 	 ||
				FormatMatcher.BoldCheck == true ||
				FormatMatcher.ItalicCheck == true ||
				FormatMatcher.UnderlineCheck == true ||
				FormatMatcher.EffectsCheck == true ||
				FormatMatcher.SubFormat.Length > 2)
			{
				// Session["Form"] must name the host page, because ToString on a null entry
				// throws. An unknown name matches no case, so nothing is sent.
				switch (Session["Form"].ToString())
				{
					case "HNS_BreakLevel":
						((HNS_BreakLevel) this.Page).UpdateMatcher(FormatMatcher);
						break;

					// For glossary terms and hyperlink detection, the matcher is set both on the
					// page's object and on the session schema before the page refreshes its
					// display.
					case "HNS_GlossaryTermsWebForm":
						((HNS.WebForms.HNS_GlossaryTermsWebForm) this.Page).GlossaryTerm.Matcher = FormatMatcher;
						Schema.hnGlossaryTerm.Matcher = FormatMatcher;
						((HNS.WebForms.HNS_GlossaryTermsWebForm) this.Page).UpdateIdentifyingMatcher();
						break;

					case "HNS_HLinkDetectionWebForm":
						((HNS.WebForms.HNS_HLinkDetectionWebForm) this.Page).HlinkDetection.Matcher = FormatMatcher;
						Schema.hnHyperlinkDetection.Matcher = FormatMatcher;
						((HNS.WebForms.HNS_HLinkDetectionWebForm) this.Page).UpdateIdentifyingMatcher();
						break;

					case "HNS_MDMappingsWebForm":
						((HNS.WebForms.HNS_MDMappingsWebForm) this.Page).UpdateMatcher(FormatMatcher);
						break;
				}
			}
		}

		/// <summary>
		/// Resets to the defaults: no font, size "9", alignment "Left", Normal with no effects,
		/// indentation "0" with its box checked, an empty quoted sub-format and no error text.
		/// Nothing is sent until Add is pressed.
		/// </summary>
		private void HNS_FormattingMatcherClearButton_Click(object sender, System.EventArgs e)
		{
			HNS_FormattingMatcherFontCheckBox.Checked				= false;
			HNS_FormattingMatcherFontTextBox.Text					= "";
			HNS_FormattingMatcherFontSizeCheckBox.Checked			= true;
			HNS_FormattingMatcherFontSizeDropDownList.ClearSelection();
			HNS_FormattingMatcherFontSizeDropDownList.Items.FindByText("9").Selected = true;

			HNS_FormattingMatcherAlignmentCheckBox.Checked			= true;
			HNS_FormattingMatcherAlignmentDropDownList.ClearSelection();
			HNS_FormattingMatcherAlignmentDropDownList.Items.FindByText("Left").Selected = true;

			HNS_FormattingMatcherEffectsCheckBox.Checked			= false;
			HNS_FormattingMatcherNormalCheckBox.Checked				= true;
			HNS_FormattingMatcherBoldCheckBox.Checked				= false;
			HNS_FormattingMatcherItalicCheckBox.Checked				= false;
			HNS_FormattingMatcherUnderlineCheckBox.Checked			= false;
			HNS_FormattingMatcherIndentationCheckBox.Checked		= true;
			HNS_FormattingMatcherIndentationTextBox.Text			= "0";
			// The two quote marks are only 2 characters long, so the length test in the Add
			// handler treats this as an empty sub-format.
			HNS_FormattingMatcherSubMatcherTB.Text					= "\"\"";
            HNS_ErrorLable.Text = "";

       
			Visible = true;
		}
	}
}
