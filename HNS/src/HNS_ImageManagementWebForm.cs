/*
 * Shows the image and thumbnail publishing settings with localized tooltips and keeps the
 * thumbnail checkbox in step with its width and height boxes. Page_Load fetches the tooltip texts
 * from the resource set tied to this class, records the form name in the session and reads the
 * shared HNSchema from it. The only event wired up is the thumbnail checkbox change. That handler
 * enables or clears the size boxes, then may override the checkbox's own state based on their
 * text.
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
using System.Resources;

namespace HNS
{
	public class HNS_ImageManagementWebForm : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Panel HNS_ImageManagementPanel;
		protected System.Web.UI.WebControls.Label HNS_ImageResolutionLabel;
		public  System.Web.UI.WebControls.TextBox HNS_ImageResolutionTextBox;
		protected System.Web.UI.WebControls.Label HNS_UseMetafileLabel;
    public  System.Web.UI.WebControls.CheckBox HNS_UseMetafileCheckBox;
		protected System.Web.UI.WebControls.Label HNS_ImagePaletteLabel;
    public  System.Web.UI.WebControls.DropDownList HNS_ImagePaletteDropDownList;
		protected System.Web.UI.WebControls.Label HNS_ImageDitheringLabel;
		protected System.Web.UI.WebControls.Label HNS_ImageBitsPerPixelLabel;
		protected System.Web.UI.WebControls.Label HNS_ImageMaximumWidthLabel;
    public  System.Web.UI.WebControls.DropDownList HNS_ImageDitheringDropDownList;
    public  System.Web.UI.WebControls.DropDownList HNS_ImageBitsPerPixelDropDownList;
		protected System.Web.UI.WebControls.Label HNS_ThumbNailWidthLabel;
		public  System.Web.UI.WebControls.TextBox HNS_ThumbNailWidthTextBox;
		protected System.Web.UI.WebControls.Label HNS_ThumbNailHeightLabel;
    public  System.Web.UI.WebControls.CheckBox HNS_ThumbNailsCheckBox;
		protected System.Web.UI.WebControls.Label HNS_Publish_ThumbNailsLabel;
		public  System.Web.UI.WebControls.TextBox HNS_ImageMaximumWidthTextBox;
		public  System.Web.UI.WebControls.TextBox HNS_ThumbNailHeightTextBox;
    protected System.Web.UI.WebControls.RegularExpressionValidator ImageMaxWidthValidator;
    protected System.Web.UI.WebControls.RegularExpressionValidator ImageResolutionValidator;
    protected System.Web.UI.WebControls.RegularExpressionValidator ThumbNailWidthValidator;
    protected System.Web.UI.WebControls.RegularExpressionValidator ThumbNailHeightValidator;
    public  ResourceManager resources;

    private HNSchema Schema;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here

      resources = new ResourceManager(typeof(HNS.HNS_ImageManagementWebForm));

      // Lookups go through the manager built from this class type; a key absent from that resource
      // set yields null, which leaves the tooltip blank.
      HNS_ImageMaximumWidthLabel.ToolTip = resources.GetString("ImageMaxWidth");
      HNS_UseMetafileLabel.ToolTip = resources.GetString("UseMetafile");
      HNS_ImageResolutionLabel.ToolTip = resources.GetString("ImageDpi");
      HNS_ImagePaletteLabel.ToolTip = resources.GetString("ImagePalette");
      HNS_ImageDitheringLabel.ToolTip = resources.GetString("ImageDithering");
      HNS_ImageBitsPerPixelLabel.ToolTip = resources.GetString("ImageBitsPerPixel");
      // The checkbox and its label are given the same tooltip text.
      HNS_ThumbNailsCheckBox.ToolTip = resources.GetString("Thumbnails");
      HNS_Publish_ThumbNailsLabel.ToolTip = resources.GetString("Thumbnails");
      HNS_ThumbNailWidthLabel.ToolTip = resources.GetString("ThumbnailsWidth");
      HNS_ThumbNailHeightLabel.ToolTip = resources.GetString("ThumbnailsHeight");

      Session["Form"] = "HNS_ImageManagementWebForm";
			// The schema is read fresh from the session on each request.
			Schema = (HNSchema)Session["Schema"];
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
			this.HNS_ThumbNailsCheckBox.CheckedChanged += new System.EventHandler(this.HNS_ThumbNailsCheckBox_CheckedChanged);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

    /// <summary>
    /// Fires when a postback reports that the checkbox state changed; the checks below run in
    /// order, and later ones can undo what earlier ones set.
    /// </summary>
    private void HNS_ThumbNailsCheckBox_CheckedChanged(object sender, System.EventArgs e)
    {
      // Unchecking disables both size boxes and empties them, so no earlier size is left behind.
      if (HNS_ThumbNailsCheckBox.Checked == false)
      {
        HNS_ThumbNailWidthTextBox.Enabled = false;
        HNS_ThumbNailHeightTextBox.Enabled = false;
        HNS_ThumbNailWidthTextBox.Text = "";
        HNS_ThumbNailHeightTextBox.Text = "";
      }
      // Checking only re-enables the boxes; any text left in them stays.
      if (HNS_ThumbNailsCheckBox.Checked == true)
      {
        HNS_ThumbNailWidthTextBox.Enabled = true;
        HNS_ThumbNailHeightTextBox.Enabled = true;
      }
      // Text in either box forces the checkbox back on; after an uncheck this does not fire,
      // because the boxes were just emptied.
      if (HNS_ThumbNailWidthTextBox.Text.Length > 0 || HNS_ThumbNailHeightTextBox.Text.Length > 0)
      {
         HNS_ThumbNailsCheckBox.Checked = true;
      }
      else if (HNS_ThumbNailWidthTextBox.Text.Length < 0 || HNS_ThumbNailHeightTextBox.Text.Length < 0)
      {
        HNS_ThumbNailsCheckBox.Checked = false;
      }

      // Both sizes at "0" turn thumbnails off even after the step above checked them: checking the
      // box with width "0" and height "0" ends unchecked, yet both boxes stay enabled from the
      // earlier step.
      if (HNS_ThumbNailWidthTextBox.Text == "0" && HNS_ThumbNailHeightTextBox.Text == "0")
      {
        HNS_ThumbNailsCheckBox.Checked = false;
      }

    }

	}
}
