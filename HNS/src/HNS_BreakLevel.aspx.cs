/*
 * Edits the list of matchers for one break level in the session schema, held in
 * Schema.hnBreakerLevel.Matchers. Each request reads Schema from session in Page_Load and writes
 * it back in Unload, so handler edits reach the next request and the table-of-contents form. The
 * list box shows Matchers in the same order, so a list index is also a Matchers index. The Add
 * buttons and Modify reveal one of three matcher user controls and set insertNewItem;
 * UpdateMatcher later appends or replaces by that flag and calls UpdateLevel to redraw the list.
 * OK returns to the table of contents, and Cancel drops the level first.
 */
namespace HNS
{
    using System;
    using System.Resources;
    using System.Web.SessionState;
    using DalleMex.Schema.Model;

    using System.Collections;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Web.Profile;

	    public class HNS_BreakLevel : System.Web.UI.Page
	    {
			public System.Web.UI.WebControls.Label HNS_MatchersOnThisLevelLb;
			public System.Web.UI.WebControls.ListBox HNS_AddLevelLbox;
			public System.Web.UI.WebControls.Button HNS_BreakLevelOkBut;
			public ResourceManager resources;
			public System.Web.UI.WebControls.Button HNS_BreakLevelCancelBut;
			public System.Web.UI.WebControls.Button HNS_BreakLevelModifyBut;
			public System.Web.UI.WebControls.Button HNS_BreakLevelRemoveBut;
			public System.Web.UI.WebControls.Button HNS_BreakLevelAddStyleBut;
			public System.Web.UI.WebControls.Button HNS_BreakLevelAddFormatBut;
			public System.Web.UI.WebControls.Button HNS_BreakLevelAddPatternBut;

	        public System.Web.UI.WebControls.Panel HNS_BreakLevelPanel;
	        public System.Web.UI.WebControls.Panel Panel1;
	        /// <summary>
	        /// Loaded from session in Page_Load; several handlers re-read it from session before
	        /// use instead of relying on that earlier value.
	        /// </summary>
	        public HNSchema Schema;


	        /// <summary>
	        /// True after an Add button and false after Modify. UpdateMatcher reads it to append or
	        /// to replace the selected entry. It is kept in the user's session, so it outlives the
	        /// page instance and a value set on one request is still there on the next.
	        /// </summary>
	        public static bool insertNewItem
	        {
	            get
	            {
	                object value = HttpContext.Current.Session["HNS_BreakLevelInsertNewItem"];
	                return value != null && (bool)value;
	            }
	            set { HttpContext.Current.Session["HNS_BreakLevelInsertNewItem"] = value; }
	        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Tooltips are looked up by key in this page type's resources; a key with no entry
            // yields null, and that control gets no tooltip.
            resources = new ResourceManager(typeof(HNS_BreakLevel));

            HNS_MatchersOnThisLevelLb.ToolTip = resources.GetString("MatchersOnThisLevel");
            HNS_BreakLevelOkBut.ToolTip = resources.GetString("BreakLevelOk"); 
            HNS_BreakLevelRemoveBut.ToolTip = resources.GetString("BreakLevelRemove"); 
            HNS_BreakLevelModifyBut.ToolTip = resources.GetString("BeakLevelModify");
            HNS_BreakLevelCancelBut.ToolTip = resources.GetString("BreakLevelCancel");
            HNS_BreakLevelAddStyleBut.ToolTip = resources.GetString("BreakLevelAddStyle"); ;
            HNS_BreakLevelAddFormatBut.ToolTip = resources.GetString("BreakLevelAddFormat");
            HNS_BreakLevelAddPatternBut.ToolTip = resources.GetString("BreakLevelAddPattern");

            Session["Form"] = "HNS_BreakLevel";

            // Schema must already be in session under "Schema"; with no entry the cast gives null
            // and the DirtyFlag read below throws.
            Schema = (HNSchema)Session["Schema"];


            // All three editors start hidden on every request. Postback click handlers run after
            // Load, so the one an Add or Modify handler shows is the only one visible in that
            // response.
            this.FindControl("FormattingMatcherUserControl1").Visible = false;
            this.FindControl("PatternMatcherUserControl1").Visible = false;
            this.FindControl("StyleMatcherUserControl1").Visible = false;

            
            // When DirtyFlag is set, the list is rebuilt from Matchers once and the flag is
            // cleared, so later postbacks do not rebuild it here again.
            if(Schema.DirtyFlag)
            {
                UpdateLevel();
                Schema.DirtyFlag = false;
            }
            
        
        }

        private void HNS_BreakLevel_Unload(object sender, System.EventArgs e)
        {
            // Stores the Schema reference used in this request, including one a handler re-read,
            // back in session so the next request and the other forms see the edited matchers.
            Session["Schema"] = Schema;
        }

        #region Web Form Designer generated code
        override protected void OnInit(System.EventArgs e)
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
			this.HNS_BreakLevelOkBut.Click += new System.EventHandler(this.HNS_BreakLevelOkBut_Click);
			this.HNS_BreakLevelCancelBut.Click += new System.EventHandler(this.HNS_BreakLevelCancelBut_Click);
			this.HNS_BreakLevelModifyBut.Click += new System.EventHandler(this.HNS_BreakLevelModifyBut_Click);
			this.HNS_BreakLevelRemoveBut.Click += new System.EventHandler(this.HNS_BreakLevelRemoveBut_Click);
			this.HNS_BreakLevelAddStyleBut.Click += new System.EventHandler(this.HNS_BreakLevelAddStyleBut_Click);
			this.HNS_BreakLevelAddFormatBut.Click += new System.EventHandler(this.HNS_BreakLevelAddFormatBut_Click);
			this.HNS_BreakLevelAddPatternBut.Click += new System.EventHandler(this.HNS_BreakLevelAddPatternBut_Click);
			this.Unload += new System.EventHandler(this.HNS_BreakLevel_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

		/// <summary>
		/// Shows only the style editor, blanks the style name, sets the subtraction box to two
		/// double-quote characters and captions its button Add. insertNewItem true makes the
		/// following UpdateMatcher append.
		/// </summary>
		private void HNS_BreakLevelAddStyleBut_Click(object sender, System.EventArgs e)
		{
            this.FindControl("FormattingMatcherUserControl1").Visible = false;
            this.FindControl("PatternMatcherUserControl1").Visible = false;
			this.FindControl("StyleMatcherUserControl1").Visible = true;	
			insertNewItem = true;
            StyleMatcherUserControl control = (StyleMatcherUserControl)this.FindControl("StyleMatcherUserControl1");				

            control.HNS_StyleMatcherAddButton.Text = "Add";
            control.HNS_StyleNameTBox.Text ="";
			control.HNS_SubtractionMatcherTB.Text = "\"\"";
			insertNewItem = true;

		}

		/// <summary>
		/// Shows only the formatting editor and captions its button Add; unlike the other Add
		/// handlers, it does not reset any of that editor's fields.
		/// </summary>
		private void HNS_BreakLevelAddFormatBut_Click(object sender, System.EventArgs e)
		{
			insertNewItem = true;
			this.FindControl("PatternMatcherUserControl1").Visible = false;
			this.FindControl("StyleMatcherUserControl1").Visible = false;
			this.FindControl("FormattingMatcherUserControl1").Visible = true;	
            FormattingMatcherUserControl control = (FormattingMatcherUserControl)this.FindControl("FormattingMatcherUserControl1");	
            control.HNS_FormattingMatcherAddButton.Text = "Add";		
		}

        /// <summary>
        /// Shows only the pattern editor, captions its button Add, and sets both the pattern and
        /// sub-pattern boxes to two double-quote characters.
        /// </summary>
        private void HNS_BreakLevelAddPatternBut_Click(object sender, System.EventArgs e)
        {
            insertNewItem = true;
            this.FindControl("FormattingMatcherUserControl1").Visible = false;
            this.FindControl("StyleMatcherUserControl1").Visible = false;
            this.FindControl("PatternMatcherUserControl1").Visible = true;
            PatternMatcherUserControl control = (PatternMatcherUserControl)this.FindControl("PatternMatcherUserControl1");
            control.HNS_PatternMatcherAddButton.Text = "Add"; 
            control.HNS_PatternMatcherTextBox.Text ="\"\"";
            control.HNS_SubPatternTB.Text = "\"\"";
        }

        /// <summary>
        /// Leaves Schema as it is; matcher edits were made directly on the session schema's level.
        /// </summary>
        private void HNS_BreakLevelOkBut_Click(object sender, System.EventArgs e)
        {
            Response.Redirect("./HNS_TableOfContentsWebForm.aspx");
        }

        private void HNS_BreakLevelCancelBut_Click(object sender, System.EventArgs e)
        {
            // Setting hnBreakerLevel to null discards the whole level, not only the changes made
            // since this page opened.
            Schema.hnBreakerLevel = null;
            Response.Redirect("./HNS_TableOfContentsWebForm.aspx");
        }

		/// <summary>
		/// Loads the selected matcher into the editor for its MatcherType and captions that
		/// editor's button Modify. insertNewItem false makes the next UpdateMatcher overwrite the
		/// entry at the list box selection rather than append.
		/// </summary>
		private void HNS_BreakLevelModifyBut_Click(object sender, System.EventArgs e)
		{
			insertNewItem = false;

			// -1 means nothing is selected, so no editor is shown.
			if(HNS_AddLevelLbox.SelectedIndex == -1)
				return;
			Schema = (HNSchema)Session["Schema"];


			int index = HNS_AddLevelLbox.SelectedIndex;

			HNMatcher match;

			// The list index works as a Matchers index because UpdateLevel and the remove handler
			// both fill the list in Matchers order.
			match = (HNMatcher)Schema.hnBreakerLevel.Matchers[index];
			
			// MatcherType is compared as a plain string; any value other than these three leaves
			// every editor hidden, as Page_Load set them.
			switch(match.MatcherType)
			{
				case "StyleMatcher":
                    StyleMatcherUserControl control = (StyleMatcherUserControl)this.FindControl("StyleMatcherUserControl1");				

                    control.HNS_StyleMatcherAddButton.Text = "Modify";
                    control.HNS_StyleNameTBox.Text = ((HNStyleMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).StyleName;
                    control.HNS_SubtractionMatcherTB.Text = ((HNStyleMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).SubStyle;
					this.FindControl("StyleMatcherUserControl1").Visible = true;
					break;
				case "FormatMatcher":
                    FormattingMatcherUserControl formattingControl = (FormattingMatcherUserControl)this.FindControl("FormattingMatcherUserControl1");	

					formattingControl.HNS_FormattingMatcherAddButton.Text = "Modify";

					formattingControl.HNS_FormattingMatcherFontCheckBox.Checked = ((HNFormatMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).FontCheck;
					formattingControl.HNS_FormattingMatcherFontTextBox.Text = ((HNFormatMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).FontName;				
					formattingControl.HNS_FormattingMatcherFontSizeCheckBox.Checked = ((HNFormatMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).FontSizeCheck;

					// Clearing first keeps the previous choice from staying selected. An empty
					// FontSize leaves nothing selected; a non-empty value must equal an item's
					// text exactly, since FindByText returns null when no item matches.
					formattingControl.HNS_FormattingMatcherFontSizeDropDownList.ClearSelection();
					if(((HNFormatMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).FontSize != "")
					{
						formattingControl.HNS_FormattingMatcherFontSizeDropDownList.Items.FindByText(((HNFormatMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).FontSize).Selected = true;
					}

					formattingControl.HNS_FormattingMatcherAlignmentCheckBox.Checked = ((HNFormatMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).FontAlignmentCheck;											

					// Same rule for alignment: an empty value means no selection, otherwise the
					// stored text must match an item's text.
					formattingControl.HNS_FormattingMatcherAlignmentDropDownList.ClearSelection();
					if(((HNFormatMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).FontAlignment != "")
					{
						formattingControl.HNS_FormattingMatcherAlignmentDropDownList.Items.FindByText(((HNFormatMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).FontAlignment).Selected = true;
					}
				

					formattingControl.HNS_FormattingMatcherEffectsCheckBox.Checked = ((HNFormatMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).EffectsCheck;
					formattingControl.HNS_FormattingMatcherNormalCheckBox.Checked = ((HNFormatMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).NormalCheck;
					formattingControl.HNS_FormattingMatcherBoldCheckBox.Checked = ((HNFormatMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).BoldCheck;
					formattingControl.HNS_FormattingMatcherItalicCheckBox.Checked = ((HNFormatMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).ItalicCheck;
					formattingControl.HNS_FormattingMatcherUnderlineCheckBox.Checked = ((HNFormatMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).UnderlineCheck;
					
					formattingControl.HNS_FormattingMatcherIndentationCheckBox.Checked = ((HNFormatMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).FontIndentationCheck;
					formattingControl.HNS_FormattingMatcherIndentationTextBox.Text = ((HNFormatMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).FontIndentation;
					formattingControl.HNS_FormattingMatcherSubMatcherTB.Text = ((HNFormatMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).SubFormat;							

                    this.FindControl("FormattingMatcherUserControl1").Visible = true;
					break;
				case "PatternMatcher":
                    PatternMatcherUserControl patternControl = (PatternMatcherUserControl)this.FindControl("PatternMatcherUserControl1");
					patternControl.HNS_PatternMatcherAddButton.Text = "Modify";
					patternControl.HNS_PatternMatcherTextBox.Text = ((HNPatternMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).PatternName;
					patternControl.HNS_SubPatternTB.Text = ((HNPatternMatcher)Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex]).SubPattern;		
                    this.FindControl("PatternMatcherUserControl1").Visible = true;
					break;
			}			
		}
		/// <summary>
		/// Deletes the selected matcher from the session schema's level and redraws the list.
		/// </summary>
		private void HNS_BreakLevelRemoveBut_Click(object sender, System.EventArgs e)
		{
			Schema = (HNSchema)Session["Schema"];

			if(HNS_AddLevelLbox.SelectedIndex == -1)
				return;

			int index = HNS_AddLevelLbox.SelectedIndex;
			// The index is valid for Matchers because the list was built in Matchers order.
			Schema.hnBreakerLevel.Matchers.RemoveAt(index);

			// After Clear the selection is -1; each Add followed by the increment moves it to the
			// new last item. With 3 matchers it ends at 2, and with none it stays -1.
			HNS_AddLevelLbox.Items.Clear();
			foreach(HNMatcher match in Schema.hnBreakerLevel.Matchers)
			{
				HNS_AddLevelLbox.Items.Add(match.ToString());
				HNS_AddLevelLbox.SelectedIndex++;
			}		
		}


        /// <summary>
        /// Commits an edited matcher. It appends when insertNewItem is true; otherwise it
        /// overwrites the entry at the list box's current selection, which must be in range. It
        /// then redraws the list.
        /// </summary>
        public void UpdateMatcher(HNMatcher Matcher)
        {
            // Re-read so the change lands in the object stored in session.
            Schema = (HNSchema)Session["Schema"];

            if (insertNewItem)
            {
                Schema.hnBreakerLevel.Matchers.Add(Matcher);
            }
            else
                Schema.hnBreakerLevel.Matchers[HNS_AddLevelLbox.SelectedIndex] = Matcher;
        
            UpdateLevel();
        }

		/// <summary>
		/// Rebuilds the list box from Matchers using each matcher's ToString and leaves the last
		/// entry selected, following the same selection trace as the remove handler.
		/// </summary>
		public void UpdateLevel()
		{	
			Schema = (HNSchema)Session["Schema"];

			HNS_AddLevelLbox.Items.Clear();
			foreach(HNMatcher match in Schema.hnBreakerLevel.Matchers)
			{
				HNS_AddLevelLbox.Items.Add(match.ToString());
				HNS_AddLevelLbox.SelectedIndex++;
			}
		}

	}
}
