/*
 * Edits one staged content classification, Schema.hnContentClassification, through its CSS class
 * name and the style name used as its identifying matcher. When DirtyFlag is set on arrival, the
 * boxes are filled once from the staged entry. OK requires both boxes to be non-empty, writes a
 * new style matcher and the class name into the staged entry, and returns to the classifications
 * list, which commits it. Cancel returns without changing the entry.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Profile;

using DalleMex.Schema.Model;



namespace HNS.WebForms
{
	public class HNS_CssClassificationsWebForm : System.Web.UI.Page
	{
		public System.Web.UI.WebControls.Panel HNS_ContentClassificationPanel;
		public System.Web.UI.WebControls.Label HNS_ClassificationLb;

		public System.Web.UI.WebControls.Label HNS_ContentClassificationMatcherLabel;
		public System.Web.UI.WebControls.TextBox HNS_ContentClassificationIdentifyingMatcherTB;
        public System.Web.UI.WebControls.Panel HNS_CssClassificationPanel;
        public System.Web.UI.WebControls.Label HNS_CssClassificationLabel;
        public System.Web.UI.WebControls.TextBox HNS_CssClassificationTB;
		private HNSchema Schema;
        public HNContentClassification ContentClassifications;
		public System.Web.UI.WebControls.Button HNS_ContentClassificationOkBut;
		public System.Web.UI.WebControls.Button HNS_ContentClassificationCancelBut;
        public System.Web.UI.WebControls.Label ErrorLabel;




        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
			ContentClassifications = new HNContentClassification();
        }
		
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.HNS_ContentClassificationOkBut.Click += new System.EventHandler(this.HNS_ContentClassificationOkBut_Click);
			this.HNS_ContentClassificationCancelBut.Click += new System.EventHandler(this.HNS_ContentClassificationCancelBut_Click);
			this.Unload += new System.EventHandler(this.HNS_CssClassificationsWebForm_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion


        private void Page_Load(object sender, System.EventArgs e)
        {
			//Evry content class must have a CssClassification string and
			//an identifying matcher.

			Session["Form"] = "HNS_CssClassificationsWebForm";	

            Schema = (HNSchema)Session["Schema"];

            // Hidden at the start of each request; only a failed OK later in the same request
            // shows it.
            this.FindControl("ErrorLabel").Visible = false;

			// Prefill happens once. Clearing DirtyFlag stops later postbacks, such as a failed OK,
			// from overwriting the posted text with the stored values.
			if(Schema.DirtyFlag)
			{
				HNS_CssClassificationTB.Text = Schema.hnContentClassification.CssClassification;
				// The cast requires the staged matcher to be an HNStyleMatcher, the only kind OK
				// creates on this form.
				HNS_ContentClassificationIdentifyingMatcherTB.Text = ((HNStyleMatcher)Schema.hnContentClassification.Matcher).StyleName;
				Schema.DirtyFlag = false;
			}
        }

        private void HNS_CssClassificationsWebForm_Unload(object sender, System.EventArgs e)
        {
            // Stores the Schema reference back in session so the classifications list sees the
            // staged entry.
            Session["Schema"] = Schema;
        }

        private void HNS_ContentClassificationOkBut_Click(object sender, System.EventArgs e)
        {
            // Only the length is checked, so text made of spaces passes.
            if (HNS_CssClassificationTB.Text.Length > 0 && HNS_ContentClassificationIdentifyingMatcherTB.Text.Length > 0)
            {
                this.FindControl("ErrorLabel").Visible = false;
                HNStyleMatcher Matcher = new HNStyleMatcher();
                Matcher.StyleName = HNS_ContentClassificationIdentifyingMatcherTB.Text;
                // A new matcher replaces any earlier one; the non-null Matcher is what lets the
                // list form commit the entry.
                Schema.hnContentClassification.Matcher = Matcher;
                Schema.hnContentClassification.CssClassification = HNS_CssClassificationTB.Text;
                Response.Redirect("./HNS_ContentClassificationsWebForm.aspx");
            }
            else
            {
                // Both checks run. With both boxes empty, the second message overwrites the first,
                // so the label reads "You must enter the Style Name".
                if (HNS_CssClassificationTB.Text == "")
                {
                    this.FindControl("ErrorLabel").Visible = true;
                    ErrorLabel.Text = "Enter the CssClassification class name";
                }
                if (HNS_ContentClassificationIdentifyingMatcherTB.Text == "")
                {
                    this.FindControl("ErrorLabel").Visible = true;
                    ErrorLabel.Text = "You must enter the Style Name";
                }
            }

        }

        /// <summary>
        /// Leaves without setting Matcher. After Add it is still null, so the list form adds
        /// nothing; after Modify it keeps its earlier matcher, so the entry is written back at
        /// Schema.SelectedIndex.
        /// </summary>
        private void HNS_ContentClassificationCancelBut_Click(object sender, System.EventArgs e)
        {
            Response.Redirect("./HNS_ContentClassificationsWebForm.aspx");
        }
}
}
