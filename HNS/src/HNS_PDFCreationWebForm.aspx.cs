/*
 * Runs the PDF creation settings page, which fills drop-downs for the job options file, the
 * PostScript printer and the portrait and landscape watermark templates, and preselects the values
 * held in the session schema object. Every request, Page_Load sets tooltips from resources,
 * records the form name in session and reloads the schema. The defaults and list filling happen
 * only on the first request, not on postbacks. The radio handlers keep the enable/disable pair and
 * the three usage options exclusive on the server. The enable and printer handlers warn in
 * HNS_ErrorLl when watermarking is on but the blank printer entry is selected.
 */
namespace HNS
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
	using System.IO;
	using System.Configuration;
    using System.Drawing.Printing;

	public class HNS_PDFCreationWebForm : System.Web.UI.Page
	{
		/// <summary>
		/// Set from Session["Schema"] on each load. Its PdfCreation strings pick which list items
		/// start selected, and an empty string means no preselection.
		/// </summary>
		private DalleMex.Schema.Model.HNSchema Schema;

        public System.Resources.ResourceManager resources;

		protected System.Web.UI.WebControls.Label HNS_PDFCreationJobOptionsLabel;
		public System.Web.UI.WebControls.DropDownList HNS_PDFCreationJobOptionsDropDownList;
		protected System.Web.UI.WebControls.Label HNS_PDFCreationPostScriptPrinterLabel;
		public System.Web.UI.WebControls.DropDownList HNS_PDFCreationPostScriptPrinterDropDownList;
		protected System.Web.UI.WebControls.Label HNS_PDFCreationWatermarkingLabel;
		public System.Web.UI.WebControls.RadioButton HNS_PDFCreationWatermarkingDiableRadio;
		public System.Web.UI.WebControls.RadioButton HNS_PDFCreationWatermarkingEnableRadio;
		protected System.Web.UI.WebControls.Label HNS_PDFCreationWatermarkingUsageLabel;
		public System.Web.UI.WebControls.RadioButton HNS_PDFCreationWatermarkingUsageAllPagesRadio;
		public System.Web.UI.WebControls.RadioButton HNS_PDFCreationWatermarkingUsageAllPagesExceptFirstPage;
		public System.Web.UI.WebControls.RadioButton HNS_PDFCreationWatermarkingUsageFirstPageOnlyRadio;
		protected System.Web.UI.WebControls.Label HNS_PDFCreationWatermarkingTemplatePortraitLabel;
		public System.Web.UI.WebControls.DropDownList HNS_PDFCreationWatermarkingTemplatePortraitDropDownList;
		protected System.Web.UI.WebControls.Label HNS_PDFCreationWatermarkingTemplateLandscapeLabel;
		public System.Web.UI.WebControls.DropDownList HNS_WatermarkingTemplateLandscapeDropDownList;
		
		/// <summary>
		/// Warning label that the watermark and printer handlers fill with "Select a printer" or
		/// clear.
		/// </summary>
		protected System.Web.UI.WebControls.Label HNS_ErrorLl;
		/// <summary>
		/// Collects error text from the list-filling steps, one entry per failure, separated by
		/// &lt;BR&gt; after the first.
		/// </summary>
		protected System.Web.UI.WebControls.Label Message;
		protected System.Web.UI.WebControls.Panel HNS_PDFCreationPanel;
		
		private void Page_Load(object sender, System.EventArgs e)
		{
            // A new ResourceManager is built on each request, keyed on this page type, to look up
            // the tooltip strings.
            resources = new System.Resources.ResourceManager(typeof(HNS_PDFCreationWebForm));

            HNS_PDFCreationJobOptionsLabel.ToolTip = resources.GetString("JobOptions");
            HNS_PDFCreationPostScriptPrinterLabel.ToolTip = resources.GetString("PostScriptPrinter");

            HNS_PDFCreationWatermarkingEnableRadio.ToolTip = resources.GetString("WatermarkingEnable");
            HNS_PDFCreationWatermarkingDiableRadio.ToolTip = resources.GetString("WatermarkingDisable");

            HNS_PDFCreationWatermarkingUsageAllPagesRadio.ToolTip = resources.GetString("WatermarkingAllPages");
            HNS_PDFCreationWatermarkingUsageAllPagesExceptFirstPage.ToolTip = resources.GetString("WatermarkingAllPagesExceptFirstPage");
            HNS_PDFCreationWatermarkingUsageFirstPageOnlyRadio.ToolTip = resources.GetString("WatermarkingFirstPageOnly");

            HNS_PDFCreationWatermarkingTemplatePortraitLabel.ToolTip = resources.GetString("Portrait");
            HNS_PDFCreationWatermarkingTemplateLandscapeLabel.ToolTip = resources.GetString("Landscape");

            // Written on every request, postbacks included, so the session always names this page
            // while it is shown.
            Session["Form"] = "HNS_PDFCreationWebForm";

			Schema = (DalleMex.Schema.Model.HNSchema)Session["Schema"];
			if(!IsPostBack)
			{
				// On the first request, disabled is the default when neither watermark radio is
				// already checked.
				if(!HNS_PDFCreationWatermarkingDiableRadio.Checked && !HNS_PDFCreationWatermarkingEnableRadio.Checked )
				{
					HNS_PDFCreationWatermarkingDiableRadio.Checked = true;
				}

				// Likewise, "all pages" becomes the default usage when none of the three usage
				// radios is checked.
				if(!HNS_PDFCreationWatermarkingUsageAllPagesRadio.Checked && !HNS_PDFCreationWatermarkingUsageAllPagesExceptFirstPage.Checked && !HNS_PDFCreationWatermarkingUsageFirstPageOnlyRadio.Checked )
				{
					HNS_PDFCreationWatermarkingUsageAllPagesRadio.Checked = true;
                }

                //find Printer
                try
                {
                   
                    // The empty first entry stands for no printer. Its text length of 0 is what
                    // the handlers test to decide that no printer is chosen.
                    HNS_PDFCreationPostScriptPrinterDropDownList.Items.Add("");

                    foreach (String printer in PrinterSettings.InstalledPrinters)
                    {
                        HNS_PDFCreationPostScriptPrinterDropDownList.Items.Add(printer);
                    }


                    // Clearing first means the FindByText call below can select at most one item.
                    HNS_PDFCreationPostScriptPrinterDropDownList.ClearSelection();
                        
                    // If no printer is stored, nothing is selected and the blank first entry is
                    // shown.
                    if(Schema.PdfCreation.PostScriptPrinter != "")
                    {
                        try
                        {
                            // FindByText gives null when the stored printer is no longer
                            // installed. The resulting exception is swallowed here, so the list
                            // stays without a selection instead of failing the whole printer step.
                            HNS_PDFCreationPostScriptPrinterDropDownList.Items.FindByText(Schema.PdfCreation.PostScriptPrinter).Selected = true ;
                        }
                        catch{ }
                    }
                }
                catch(Exception x)
                {
                    // Messages are appended: the first goes in as "ERROR: Find Printer: …", and
                    // any later one gets a leading <BR>, so two failures show as two lines.
                    Message.Text += Message.Text == "" ? "ERROR: Find Printer: " + x.Message : "<BR>ERROR: Find Printer: " + x.Message;
                }
					
				// Each of these three fillers adds its own blank entry and reports its own errors,
				// so one failing folder does not stop the other lists.
				FIND_JobOptions();
				FIND_Landscape();
				FIND_Portrait();
			}
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Handlers are wired in InitializeComponent before base.OnInit, so Page_Load is attached
		/// before the Load event fires.
		/// </summary>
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
            this.HNS_PDFCreationWatermarkingDiableRadio.CheckedChanged += new System.EventHandler(this.HNS_PDFCreationWatermarkingDiableRadio_CheckedChanged);
            this.HNS_PDFCreationWatermarkingEnableRadio.CheckedChanged += new System.EventHandler(this.HNS_PDFCreationWatermarkingEnableRadio_CheckedChanged_1);
            this.HNS_PDFCreationWatermarkingUsageAllPagesRadio.CheckedChanged += new System.EventHandler(this.HNS_PDFCreationWatermarkingUsageAllPagesRadio_CheckedChanged_1);
            this.HNS_PDFCreationWatermarkingUsageAllPagesExceptFirstPage.CheckedChanged += new System.EventHandler(this.HNS_PDFCreationWatermarkingUsageAllPagesExceptFirstPage_CheckedChanged_1);
            this.HNS_PDFCreationWatermarkingUsageFirstPageOnlyRadio.CheckedChanged += new System.EventHandler(this.HNS_PDFCreationWatermarkingUsageFirstPageOnlyRadio_CheckedChanged_1);
            this.HNS_PDFCreationPostScriptPrinterDropDownList.SelectedIndexChanged += new System.EventHandler(this.HNS_PDFCreationPostScriptPrinterDropDownList_SelectedIndexChanged);
            this.Load += new System.EventHandler(this.Page_Load);

		}

		#endregion

		/// <summary>
		/// Runs on postback when the disable radio changed. Unchecking enable here keeps the pair
		/// exclusive, and the printer warning is cleared because it only applies while watermarking
		/// is on.
		/// </summary>
		private void HNS_PDFCreationWatermarkingDiableRadio_CheckedChanged(object sender, System.EventArgs e)
		{
			if(HNS_PDFCreationWatermarkingDiableRadio.Checked)
			{
				HNS_PDFCreationWatermarkingEnableRadio.Checked = false;
                
                if (HNS_PDFCreationWatermarkingEnableRadio.Checked == false)
                {
                    HNS_ErrorLl.Enabled = false;
                    HNS_ErrorLl.Text = "";
                }
			}
		}

		/// <summary>
		/// When watermarking is switched on, the printer choice is checked at once: the blank entry
		/// (length 0) shows the warning, and a name longer than one character clears it.
		/// </summary>
		private void HNS_PDFCreationWatermarkingEnableRadio_CheckedChanged_1(object sender, System.EventArgs e)
		{
			if(HNS_PDFCreationWatermarkingEnableRadio.Checked)
			{
				HNS_PDFCreationWatermarkingDiableRadio.Checked = false;

                if (HNS_PDFCreationWatermarkingEnableRadio.Checked && HNS_PDFCreationPostScriptPrinterDropDownList.SelectedItem.Text.Length < 1)
                {
                    HNS_ErrorLl.Enabled = true;
                    HNS_ErrorLl.Text = "Select a printer";
                }

                if (HNS_PDFCreationWatermarkingEnableRadio.Checked && HNS_PDFCreationPostScriptPrinterDropDownList.SelectedItem.Text.Length > 1)
                {
                    HNS_ErrorLl.Enabled = false;
                    HNS_ErrorLl.Text = "";
                }
			}
		}

		/// <summary>
		/// The three usage handlers share one rule: whichever radio is now checked unchecks the
		/// other two, so the server state always holds one usage choice.
		/// </summary>
		private void HNS_PDFCreationWatermarkingUsageAllPagesRadio_CheckedChanged_1(object sender, System.EventArgs e)
		{
			if(HNS_PDFCreationWatermarkingUsageAllPagesRadio.Checked)
			{
				HNS_PDFCreationWatermarkingUsageAllPagesExceptFirstPage.Checked = false;
				HNS_PDFCreationWatermarkingUsageFirstPageOnlyRadio.Checked = false;
			}
		}

		private void HNS_PDFCreationWatermarkingUsageAllPagesExceptFirstPage_CheckedChanged_1(object sender, System.EventArgs e)
		{
			if(HNS_PDFCreationWatermarkingUsageAllPagesExceptFirstPage.Checked)
			{
				HNS_PDFCreationWatermarkingUsageAllPagesRadio.Checked = false;
				HNS_PDFCreationWatermarkingUsageFirstPageOnlyRadio.Checked = false;
			}
		}

		private void HNS_PDFCreationWatermarkingUsageFirstPageOnlyRadio_CheckedChanged_1(object sender, System.EventArgs e)
		{
			if(HNS_PDFCreationWatermarkingUsageFirstPageOnlyRadio.Checked)
			{
				HNS_PDFCreationWatermarkingUsageAllPagesRadio.Checked = false;
				HNS_PDFCreationWatermarkingUsageAllPagesExceptFirstPage.Checked = false;
			}
		}

		/// <summary>
		/// Repeats the enable handler's printer check when the printer selection changes. While
		/// watermarking is disabled, the label is left as it is.
		/// </summary>
		private void HNS_PDFCreationPostScriptPrinterDropDownList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            if (HNS_PDFCreationWatermarkingEnableRadio.Checked && HNS_PDFCreationPostScriptPrinterDropDownList.SelectedItem.Text.Length < 1)
            {
                HNS_ErrorLl.Enabled = true;
                HNS_ErrorLl.Text = "Select a printer";
            }

            if (HNS_PDFCreationWatermarkingEnableRadio.Checked && HNS_PDFCreationPostScriptPrinterDropDownList.SelectedItem.Text.Length > 1)
            {
                HNS_ErrorLl.Enabled = false;
                HNS_ErrorLl.Text = "";
            }
		}

		/// <summary>
		/// Lists the *.joboptions files from the folder named by the JobOptions app setting and
		/// preselects the schema's stored file name.
		/// </summary>
		public void FIND_JobOptions()
		{
			// Added before the try, so the list always has its blank entry even if reading the
			// folder fails.
			HNS_PDFCreationJobOptionsDropDownList.Items.Add("");

			try
			{
				//jobOptions
				string jobOptions = ConfigurationSettings.AppSettings["JobOptions"];
				// A missing or unset setting makes Directory.Exists return false, which takes the
				// else branch with a plain message instead of an exception.
				if(System.IO.Directory.Exists(jobOptions))
				{
					string[] files = System.IO.Directory.GetFiles(jobOptions, "*.joboptions");
					foreach(string file in files)
					{
						// Only the file name is listed, without its folder, so the text can match
						// the name stored in Schema.PdfCreation.JobOptions.
						HNS_PDFCreationJobOptionsDropDownList.Items.Add(System.IO.Path.GetFileName(file));
					}
					
					HNS_PDFCreationJobOptionsDropDownList.ClearSelection();
					if(Schema.PdfCreation.JobOptions != "")
					{
						try
						{
							// A stored name that is no longer in the folder makes FindByText
							// return null. The empty catch absorbs this and leaves no selection.
							HNS_PDFCreationJobOptionsDropDownList.Items.FindByText(Schema.PdfCreation.JobOptions).Selected = true ;
						}
						catch{ }
					}
				}
				else
				{
					Message.Text += Message.Text == "" ? "ERROR: Find Job Options-Directory": "<BR>ERROR: Find Job Options-Directory";
				}
			}
			catch(Exception x)
			{
				// Other failures, such as an unreadable folder or a missing schema, end up here
				// and are appended in the same <BR>-separated form.
				Message.Text += Message.Text == "" ? "ERROR: Find Job Options: " + x.Message : "<BR>ERROR: Find Job Options: " + x.Message;
			}
		}


		/// <summary>
		/// Same pattern as FIND_JobOptions, but lists *.doc files from the folder in the Landscape
		/// setting and matches Schema.PdfCreation.Landscape.
		/// </summary>
		public void FIND_Landscape()
		{
			HNS_WatermarkingTemplateLandscapeDropDownList.Items.Add("");
			
			try
			{
				//Landscape
				string template = ConfigurationSettings.AppSettings["Landscape"];
				if(System.IO.Directory.Exists(template))
				{
					string[] files = System.IO.Directory.GetFiles(template, "*.doc");
					foreach(string file in files)
					{
						HNS_WatermarkingTemplateLandscapeDropDownList.Items.Add(System.IO.Path.GetFileName(file));
					}
				
					HNS_WatermarkingTemplateLandscapeDropDownList.ClearSelection();
					if(Schema.PdfCreation.Landscape != "")
					{
						try
						{
							HNS_WatermarkingTemplateLandscapeDropDownList.Items.FindByText(Schema.PdfCreation.Landscape).Selected = true ;
						}
						catch{ }
					}
				}
				else
				{
					// Reports a missing Landscape folder without raising an exception. The blank
					// entry added above is then the list's only item.
					Message.Text += Message.Text == "" ? "ERROR: Find Landscape-Directory": "<BR>ERROR: Find Landscape-Directory";
				}
			}
			catch(Exception x)
			{
				Message.Text += Message.Text == "" ? "ERROR: Find Landscape: " + x.Message : "<BR>ERROR: Find Landscape: " + x.Message;
			}
		}

		/// <summary>
		/// Same pattern again for the Portrait setting: it lists *.doc files and preselects
		/// Schema.PdfCreation.Portrait.
		/// </summary>
		public void FIND_Portrait()
		{
			HNS_PDFCreationWatermarkingTemplatePortraitDropDownList.Items.Add("");
			
			try
			{
				//Potrait
				string template = ConfigurationSettings.AppSettings["Portrait"];
				if(System.IO.Directory.Exists(template))
				{
					string[] files = System.IO.Directory.GetFiles(template, "*.doc");
					foreach(string file in files)
					{
						HNS_PDFCreationWatermarkingTemplatePortraitDropDownList.Items.Add(System.IO.Path.GetFileName(file));
					}
				
					HNS_PDFCreationWatermarkingTemplatePortraitDropDownList.ClearSelection();
					if(Schema.PdfCreation.Portrait != "")
					{
						try
						{
							// As in the other fillers, an unmatched stored name leaves the list
							// without a selection instead of reporting an error.
							HNS_PDFCreationWatermarkingTemplatePortraitDropDownList.Items.FindByText(Schema.PdfCreation.Portrait).Selected = true ;
						}
						catch{ }
					}
				}
				else
				{
					Message.Text += Message.Text == "" ? "ERROR: Find Portrait-Directory": "<BR>ERROR: Find Portrait-Directory";
				}
			}
			catch(Exception x)
			{
				Message.Text += Message.Text == "" ? "ERROR: Find Portrait: " + x.Message : "<BR>ERROR: Find Portrait: " + x.Message;
			}
		}
	}
}
