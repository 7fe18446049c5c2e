/*
 * Serves as a shared navigation strip for a set of schema-editing pages: each link button saves
 * the current page's inputs into an HNSchema held in session state and then redirects to another
 * page. On the first load it reads that same session schema back into whichever hosting page
 * Session["Form"] names, by casting Page to that page's type and filling its text boxes, check
 * boxes, radio buttons and list boxes. Page_Load must run before any click handler, because it is
 * where the Schema field is taken from session. AddAndRedirect then writes that object back under
 * the same key before redirecting.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;

using DalleMex.Schema.Model;

namespace HNS.Resources
{
	/// <summary>
	/// User control placed on each editor page. The hosting page's type is inferred from
	/// Session["Form"], not from the control itself, so the session value and the actual page must
	/// agree or the casts below throw InvalidCastException.
	/// </summary>
	public class WebUserControl1 : System.Web.UI.UserControl
	{
		/// <summary>
		/// Navigation links declared in the markup. Each Click handler wired in InitializeComponent
		/// passes a fixed .aspx path to AddAndRedirect.
		/// </summary>
		public System.Web.UI.WebControls.LinkButton HNS_SchemaInformationLinkbutton;
		public System.Web.UI.WebControls.LinkButton HNS_PublicationHeaderLinkButton;
		public System.Web.UI.WebControls.LinkButton TableOFContentsLinkButton;
		public System.Web.UI.WebControls.LinkButton HNS_ImageManagementLinkButton;
		public System.Web.UI.WebControls.LinkButton HNS_GlossaryDefinitionsLinkButton;
		public System.Web.UI.WebControls.LinkButton HNS_ContentClassificationsLinkButton;
		public System.Web.UI.WebControls.LinkButton HNS_HyperlinkDetectionLinkButton;
		public System.Web.UI.WebControls.LinkButton HNS_DefaultValuesLinkButton;
		public System.Web.UI.WebControls.LinkButton HNS_FilteredValuesLinkButton;
		public System.Web.UI.WebControls.LinkButton HNS_MappedValuesLinkButton;
		public System.Web.UI.WebControls.LinkButton HNS_PDFCreationLinkButton;
		public System.Web.UI.WebControls.LinkButton HNS_XSLTLinkButton;
		/// <summary>
		/// Request-scoped reference to the session schema, assigned in Page_Load and then read and
		/// written back by AddAndRedirect. It is null until Page_Load has run on the current
		/// request.
		/// </summary>
		private HNSchema Schema;
		/// <summary>
		/// Looks up resources by this type's full name in its assembly. GetString returns null for
		/// a key that is not found.
		/// </summary>
		public ResourceManager resources;

		/// <summary>
		/// Runs on every request through the Load event wired in InitializeComponent. It resets the
		/// tooltips, takes Schema from session, and on the first request copies schema values into
		/// the hosting page's controls.
		/// </summary>
		public void Page_Load(object sender, System.EventArgs e)
		{		
			// Tooltips are assigned on every request, postback or not, because this runs before
			// the IsPostBack check.
			resources = new ResourceManager(typeof(WebUserControl1));
			HNS_SchemaInformationLinkbutton.ToolTip = resources.GetString("SchemaInformation");
			HNS_PublicationHeaderLinkButton.ToolTip = resources.GetString("PublicationHeader");
			TableOFContentsLinkButton.ToolTip = resources.GetString("TableOfContents");
			HNS_ImageManagementLinkButton.ToolTip = resources.GetString("ImageManagement");
			HNS_GlossaryDefinitionsLinkButton.ToolTip = resources.GetString("GlossaryDefinitions");
			HNS_ContentClassificationsLinkButton.ToolTip = resources.GetString("ContentClassifications");
			HNS_HyperlinkDetectionLinkButton.ToolTip = resources.GetString("HyperlinkDetection");
			HNS_DefaultValuesLinkButton.ToolTip = resources.GetString("MetaDataDefaults");
			HNS_FilteredValuesLinkButton.ToolTip = resources.GetString("MetaDataFiltering");
			HNS_MappedValuesLinkButton.ToolTip = resources.GetString("MetaDataMappings");
			HNS_PDFCreationLinkButton.ToolTip = resources.GetString("PDFCreation");
			HNS_XSLTLinkButton.ToolTip = resources.GetString("XSLT");

			// Taking the schema here, before the postback test, makes it available to the click
			// handlers, which ASP.NET raises after Load. If the session holds no schema, Schema is
			// null and each case below that reads it throws NullReferenceException.
			Schema = (HNSchema)Session["Schema"];
			// Fields are filled only on the first request. On postback the controls keep the
			// values the user posted, and AddAndRedirect reads those.
			if(!IsPostBack)
			{		
				//populate DropDownLists based on the form that is loading

				HNS_SchemaInformationWebForm schemaInformationForm;
				HNS_PublicationHeaderWebForm publicationHeaderForm;
				HNS_TableOfContentsWebForm tableOfContentsForm;
				HNS_ImageManagementWebForm imageManagementForm;
				HNS_GlossaryDefinitionsWebForm glossaryDefinitionsForm;
				HNS_ContentClassificationsWebForm contentClassificationsForm;
				HNS_HyperlinkDetectionWebForm hyperlinkDetectionForm;
				HNS_MetaDataDefaultValuesWebForm metaDataDefaultValuesForm;
				HNS_MetaDataFilteredValuesWebForm metaDataFilteredValuesForm;
				HNS_MetaDataMappedValuesWebForm metaDataMappedValuesForm;
				HNS_PDFCreationWebForm pdfCreationForm;

				// Session["Form"] must already hold the hosting page's name; if the key is absent,
				// ToString on null throws. A name that matches no case leaves the page untouched.
				string formName = Session["Form"].ToString();

                switch (formName)
                {
                    case "HNS_SchemaInformationWebForm":
                        schemaInformationForm = (HNS_SchemaInformationWebForm)Page;
                        // This is the one case that guards against a null value. The other cases
                        // copy schema strings straight into the controls.
                        if (Schema.SchemaDescription.SchemaDescription != null)
                        {
                            schemaInformationForm.HNS_SchemaDescriptionTB.Text = Schema.SchemaDescription.SchemaDescription;
                        }
                        break;
                    case "HNS_PublicationHeaderWebForm":
                        publicationHeaderForm = (HNS_PublicationHeaderWebForm)Page;
                        publicationHeaderForm.HNS_AboutDocumentTitleTextBox.Text = Schema.PublicationHeader.AboutDocumentTitle;
                        break;
                    case "HNS_TableOfContentsWebForm":
                        tableOfContentsForm = (HNS_TableOfContentsWebForm)Page;
                        tableOfContentsForm.HNS_TableOfContentsTextBox.Text = Schema.FrontMatter.FrontMatterTopicTitle;
                        // The list is rebuilt from scratch so items are not duplicated. After
                        // Clear nothing is selected (SelectedIndex -1), and each increment after
                        // an Add moves the selection to the item just added. With three levels the
                        // index goes 0, 1, 2 and the last level ends up selected; an empty
                        // collection leaves no selection.
                        tableOfContentsForm.HNS_TableOfContentsListBox.Items.Clear();
                        foreach (HNBreakerLevel level in Schema.TableOfContents)
                        {
                            tableOfContentsForm.HNS_TableOfContentsListBox.Items.Add(level.ToString());
                            tableOfContentsForm.HNS_TableOfContentsListBox.SelectedIndex++;
                        }
                        tableOfContentsForm.HNS_TableOfContentsTextBox.Text = Schema.FrontMatter.FrontMatterTopicTitle;
                        break;
                    case "HNS_ImageManagementWebForm":
                        imageManagementForm = (HNS_ImageManagementWebForm)Page;
                        // Width and resolution are held as strings and copied without parsing or
                        // range checks.
                        imageManagementForm.HNS_ImageMaximumWidthTextBox.Text = Schema.ImageManagement.ImageMaximumWidth;
                        imageManagementForm.HNS_ImageResolutionTextBox.Text = Schema.ImageManagement.ImageResolution;

                        // An empty stored resolution is replaced by 72 in both the schema object
                        // and the text box, so this default lands in the schema even before the
                        // user saves. The palette, dithering and bit-depth defaults below only
                        // change the selection and reach the schema through AddAndRedirect.
                        if (imageManagementForm.HNS_ImageResolutionTextBox.Text == "")
                        {
                            imageManagementForm.HNS_ImageResolutionTextBox.Text = "";
                            Schema.ImageManagement.ImageResolution = "72";
                            imageManagementForm.HNS_ImageResolutionTextBox.Text = Schema.ImageManagement.ImageResolution;
                        }

                        // FindByText matches an item's text exactly and returns null when nothing
                        // matches. The stored palette, dithering and bit-depth strings must
                        // therefore equal one of the list's item texts. An empty string selects
                        // the fixed default item instead.
                        if (Schema.ImageManagement.ImagePalette != "")
                        {
                            imageManagementForm.HNS_ImagePaletteDropDownList.Items.FindByText(Schema.ImageManagement.ImagePalette).Selected = true;
                        }
                        else
                        {
                            imageManagementForm.HNS_ImagePaletteDropDownList.Items.FindByText("Optimized").Selected = true;
                        }
                        if (Schema.ImageManagement.ImageDithering != "")
                        {
                            imageManagementForm.HNS_ImageDitheringDropDownList.Items.FindByText(Schema.ImageManagement.ImageDithering).Selected = true;
                        }
                        else
                        {
                            imageManagementForm.HNS_ImageDitheringDropDownList.Items.FindByText("Ordered").Selected = true;
                        }
                        if (Schema.ImageManagement.ImageBitsPerPixel != "")
                        {
                            imageManagementForm.HNS_ImageBitsPerPixelDropDownList.Items.FindByText(Schema.ImageManagement.ImageBitsPerPixel).Selected = true;
                        }
                        else
                        {
                            imageManagementForm.HNS_ImageBitsPerPixelDropDownList.Items.FindByText("24").Selected = true;
                        }

                        imageManagementForm.HNS_ThumbNailsCheckBox.Checked = Schema.ImageManagement.ImageThumbNailsCheck;
                        imageManagementForm.HNS_ThumbNailWidthTextBox.Text = Schema.ImageManagement.ImageThumbNailWidth;
                        imageManagementForm.HNS_ThumbNailHeightTextBox.Text = Schema.ImageManagement.ImageThumbNailHeight;
                        imageManagementForm.HNS_UseMetafileCheckBox.Checked = Schema.ImageManagement.UseMetafileCheck;
                        break;
                    // This case and the next five share one pattern: clear the list box, add each
                    // entry's ToString text, and leave the last entry selected. Only that text is
                    // shown; nothing else about the entries is put on the page.
                    case "HNS_GlossaryDefinitionsWebForm":
                        glossaryDefinitionsForm = (HNS_GlossaryDefinitionsWebForm)Page;
                        glossaryDefinitionsForm.HNS_GlossaryDefinitionListBox.Items.Clear();
                        foreach (HNGlossaryTerm term in Schema.GlossaryDefinitions)
                        {
                            glossaryDefinitionsForm.HNS_GlossaryDefinitionListBox.Items.Add(term.ToString());
                            glossaryDefinitionsForm.HNS_GlossaryDefinitionListBox.SelectedIndex++;
                        }
                        break;
                    case "HNS_ContentClassificationsWebForm":
                        contentClassificationsForm = (HNS_ContentClassificationsWebForm)Page;
                        contentClassificationsForm.HNS_ContentClassificationListBox.Items.Clear();
                        foreach (HNContentClassification contentClass in Schema.ContentClassifications)
                        {
                            contentClassificationsForm.HNS_ContentClassificationListBox.Items.Add(contentClass.ToString());
                            contentClassificationsForm.HNS_ContentClassificationListBox.SelectedIndex++;
                        }
                        break;
                    case "HNS_HyperlinkDetectionWebForm":
                        hyperlinkDetectionForm = (HNS_HyperlinkDetectionWebForm)Page;
                        hyperlinkDetectionForm.HNS_HyperlinkDetectionListBox.Items.Clear();
                        foreach (HNHyperlinkDetection link in Schema.HyperlinkDetections)
                        {
                            hyperlinkDetectionForm.HNS_HyperlinkDetectionListBox.Items.Add(link.ToString());
                            hyperlinkDetectionForm.HNS_HyperlinkDetectionListBox.SelectedIndex++;
                        }
                        break;
                    case "HNS_MetaDataDefaultValuesWebForm":
                        metaDataDefaultValuesForm = (HNS_MetaDataDefaultValuesWebForm)Page;
                        metaDataDefaultValuesForm.HNS_MetaDataDefaultListBox.Items.Clear();
                        foreach (HNMetaDataDefault meta in Schema.MetaDataDefaults)
                        {
                            metaDataDefaultValuesForm.HNS_MetaDataDefaultListBox.Items.Add(meta.ToString());
                            metaDataDefaultValuesForm.HNS_MetaDataDefaultListBox.SelectedIndex++;
                        }
                        break;
                    case "HNS_MetaDataFilteredValuesWebForm":
                        metaDataFilteredValuesForm = (HNS_MetaDataFilteredValuesWebForm)Page;
                        metaDataFilteredValuesForm.HNS_MetaDataFilteringListBox.Items.Clear();
                        foreach (HNMetaDataFiltering meta in Schema.MetaDataFilterings)
                        {
                            metaDataFilteredValuesForm.HNS_MetaDataFilteringListBox.Items.Add(meta.ToString());
                            metaDataFilteredValuesForm.HNS_MetaDataFilteringListBox.SelectedIndex++;
                        }
                        break;
                    case "HNS_MetaDataMappedValuesWebForm":
                        metaDataMappedValuesForm = (HNS_MetaDataMappedValuesWebForm)Page;
                        metaDataMappedValuesForm.HNS_MetaDataMappingListBox.Items.Clear();
                        foreach (HNMetaDataMapping meta in Schema.MetaDataMappings)
                        {
                            metaDataMappedValuesForm.HNS_MetaDataMappingListBox.Items.Add(meta.ToString());
                            metaDataMappedValuesForm.HNS_MetaDataMappingListBox.SelectedIndex++;
                        }
                        break;
                    case "HNS_PDFCreationWebForm":
                        pdfCreationForm = (HNS_PDFCreationWebForm)Page;

                        // Radio states are copied from the schema first, and the two checks below
                        // then supply defaults. If neither watermarking option is set, Disable is
                        // chosen; if none of the three usage options is set, All pages is chosen.
                        // A schema whose five flags are all false therefore shows Disable plus All
                        // pages.
                        pdfCreationForm.HNS_PDFCreationWatermarkingDiableRadio.Checked = Schema.PdfCreation.DisabledRadio;
                        pdfCreationForm.HNS_PDFCreationWatermarkingEnableRadio.Checked = Schema.PdfCreation.EnabledRadio;
                        pdfCreationForm.HNS_PDFCreationWatermarkingUsageAllPagesRadio.Checked = Schema.PdfCreation.AllPagesRadio;
                        pdfCreationForm.HNS_PDFCreationWatermarkingUsageAllPagesExceptFirstPage.Checked = Schema.PdfCreation.AllPagesExceptFirstPageRadio;
                        pdfCreationForm.HNS_PDFCreationWatermarkingUsageFirstPageOnlyRadio.Checked = Schema.PdfCreation.FirstPageOnlyRadio;
                        if (!pdfCreationForm.HNS_PDFCreationWatermarkingDiableRadio.Checked && !pdfCreationForm.HNS_PDFCreationWatermarkingEnableRadio.Checked)
                        {
                            pdfCreationForm.HNS_PDFCreationWatermarkingDiableRadio.Checked = true;
                        }
                        if (!pdfCreationForm.HNS_PDFCreationWatermarkingUsageAllPagesRadio.Checked && !pdfCreationForm.HNS_PDFCreationWatermarkingUsageAllPagesExceptFirstPage.Checked && !pdfCreationForm.HNS_PDFCreationWatermarkingUsageFirstPageOnlyRadio.Checked)
                        {
                            pdfCreationForm.HNS_PDFCreationWatermarkingUsageAllPagesRadio.Checked = true;
                        }
                        break;
                }
			}
		}

		#region Web Form Designer generated code

		/// <summary>
		/// InitializeComponent runs before base.OnInit, so the Click and Load handlers are attached
		/// before the control's Init and Load events are raised.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.HNS_SchemaInformationLinkbutton.Click += new System.EventHandler(this.HNS_SchemaInformationLinkbutton_Click);
			this.HNS_PublicationHeaderLinkButton.Click += new System.EventHandler(this.HNS_PublicationHeaderLinkButton_Click);
			this.TableOFContentsLinkButton.Click += new System.EventHandler(this.TableOFContentsLinkButton_Click);
			this.HNS_ImageManagementLinkButton.Click += new System.EventHandler(this.HNS_ImageManagementLinkButton_Click);
			this.HNS_GlossaryDefinitionsLinkButton.Click += new System.EventHandler(this.HNS_GlossaryDefinitionsLinkButton_Click);
			this.HNS_ContentClassificationsLinkButton.Click += new System.EventHandler(this.HNS_ContentClassificationsLinkButton_Click);
			this.HNS_HyperlinkDetectionLinkButton.Click += new System.EventHandler(this.HNS_HyperlinkDetectionLinkButton_Click);
			this.HNS_DefaultValuesLinkButton.Click += new System.EventHandler(this.HNS_DefaultValuesLinkButton_Click);
			this.HNS_FilteredValuesLinkButton.Click += new System.EventHandler(this.HNS_FilteredValuesLinkButton_Click);
			this.HNS_MappedValuesLinkButton.Click += new System.EventHandler(this.HNS_MappedValuesLinkButton_Click);
			this.HNS_PDFCreationLinkButton.Click += new System.EventHandler(this.HNS_PDFCreationLinkButton_Click);
			this.HNS_XSLTLinkButton.Click += new System.EventHandler(this.HNS_XSLTLinkButton_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// Each handler passes its target page to AddAndRedirect, so following any of these links
		/// stores the current page's inputs before leaving it.
		/// </summary>
		private void HNS_SchemaInformationLinkbutton_Click(object sender, System.EventArgs e)
		{						
			AddAndRedirect ("./HNS_SchemaInformationWebForm.aspx");
		}

		private void HNS_PublicationHeaderLinkButton_Click(object sender, System.EventArgs e)
		{						
			AddAndRedirect ("./HNS_PublicationHeaderWebForm.aspx");
		}

		private void TableOFContentsLinkButton_Click(object sender, System.EventArgs e)
		{						
			AddAndRedirect ("./HNS_TableOfContentsWebForm.aspx");
		}

		private void HNS_ImageManagementLinkButton_Click(object sender, System.EventArgs e)
		{						
			AddAndRedirect ("./HNS_ImageManagementWebForm.aspx");	
		}
		private void HNS_GlossaryDefinitionsLinkButton_Click(object sender, System.EventArgs e)
		{						
			AddAndRedirect ("./HNS_GlossaryDefinitionsWebForm.aspx");
		}
		private void HNS_ContentClassificationsLinkButton_Click(object sender, System.EventArgs e)
		{						
			AddAndRedirect ("./HNS_ContentClassificationsWebForm.aspx");
		}
		private void HNS_HyperlinkDetectionLinkButton_Click(object sender, System.EventArgs e)
		{						
			AddAndRedirect ("./HNS_HyperlinkDetectionWebForm.aspx");
		}
		private void HNS_DefaultValuesLinkButton_Click(object sender, System.EventArgs e)
		{						
			AddAndRedirect ("./HNS_MetaDataDefaultValuesWebForm.aspx");
		}

		private void HNS_FilteredValuesLinkButton_Click(object sender, System.EventArgs e)
		{						
			AddAndRedirect ("./HNS_MetaDataFilteredValuesWebForm.aspx");
		}

		private void HNS_MappedValuesLinkButton_Click(object sender, System.EventArgs e)
		{						
			AddAndRedirect ("./HNS_MetaDataMappedValuesWebForm.aspx");
		}

		private void HNS_PDFCreationLinkButton_Click(object sender, System.EventArgs e)
		{						
			AddAndRedirect ("./HNS_PDFCreationWebForm.aspx");
		}

		private void HNS_XSLTLinkButton_Click(object sender, System.EventArgs e)
		{						
			// The XSLT page has a save case in AddAndRedirect but no fill case in Page_Load.
			AddAndRedirect ("./HNS_XSLTWebForm.aspx");
		}
		/// <summary>
		/// Copies the hosting page's inputs into Schema, stores the schema back in session and
		/// redirects. It relies on Page_Load having set Schema earlier in the same request. For the
		/// list-based pages it writes nothing into Schema and only rebuilds their list boxes from
		/// it before leaving.
		/// </summary>
		private void AddAndRedirect(string RedirectUrl)
		{
			//Save the information to the global Schema Object before redirecting 
			
			HNS_SchemaInformationWebForm schemaInformationForm;
			HNS_PublicationHeaderWebForm publicationHeaderForm;
			HNS_TableOfContentsWebForm tableOfContentsForm;
			HNS_ImageManagementWebForm imageManagementForm;
			HNS_GlossaryDefinitionsWebForm glossaryDefinitionsForm;
			HNS_ContentClassificationsWebForm contentClassificationsForm;
			HNS_HyperlinkDetectionWebForm hyperlinkDetectionForm;
			HNS_MetaDataDefaultValuesWebForm metaDataDefaultValuesForm;
			HNS_MetaDataFilteredValuesWebForm metaDataFilteredValuesForm;
			HNS_MetaDataMappedValuesWebForm metaDataMappedValuesForm;
			HNS_PDFCreationWebForm pdfCreationForm;
			HNS_XSLTWebForm xsltForm;
			// The same precondition as in Page_Load applies: Session["Form"] must name the hosting
			// page. An unknown name skips saving, but the session write and redirect still happen.
			string formName = Session["Form"].ToString();

            switch (formName)
            {
                case "HNS_SchemaInformationWebForm":
                    schemaInformationForm = (HNS_SchemaInformationWebForm)Page;
                    // Control text is copied as is, so an empty text box stores an empty string.
                    // Page_Load, by contrast, skips a null description.
                    Schema.SchemaDescription.SchemaDescription = schemaInformationForm.HNS_SchemaDescriptionTB.Text;
                    break;
                case "HNS_PublicationHeaderWebForm":
                    publicationHeaderForm = (HNS_PublicationHeaderWebForm)Page;
                    Schema.PublicationHeader.AboutDocumentTitle = publicationHeaderForm.HNS_AboutDocumentTitleTextBox.Text;
                    break;
                case "HNS_TableOfContentsWebForm":
                    tableOfContentsForm = (HNS_TableOfContentsWebForm)Page;
                    // The title is saved, and then the list box is rebuilt from the schema's
                    // levels. The list box content itself is not read back into the schema.
                    Schema.FrontMatter.FrontMatterTopicTitle = tableOfContentsForm.HNS_TableOfContentsTextBox.Text;

                    tableOfContentsForm.HNS_TableOfContentsListBox.Items.Clear();
                    foreach (HNBreakerLevel level in Schema.TableOfContents)
                    {
                        tableOfContentsForm.HNS_TableOfContentsListBox.Items.Add(level.ToString());
                        tableOfContentsForm.HNS_TableOfContentsListBox.SelectedIndex++;
                    }
                    Schema.FrontMatter.FrontMatterTopicTitle = tableOfContentsForm.HNS_TableOfContentsTextBox.Text;
                    break;
                case "HNS_ImageManagementWebForm":
                    imageManagementForm = (HNS_ImageManagementWebForm)Page;
                    Schema.ImageManagement.ImageMaximumWidth = imageManagementForm.HNS_ImageMaximumWidthTextBox.Text;
                    Schema.ImageManagement.ImageResolution = imageManagementForm.HNS_ImageResolutionTextBox.Text;
                    // SelectedItem is read directly. A DropDownList that has items reports its
                    // first item when none is marked, so SelectedItem is null only for an empty
                    // list.
                    Schema.ImageManagement.ImagePalette = imageManagementForm.HNS_ImagePaletteDropDownList.SelectedItem.Text;
                    Schema.ImageManagement.ImageDithering = imageManagementForm.HNS_ImageDitheringDropDownList.SelectedItem.Text;
                    Schema.ImageManagement.ImageBitsPerPixel = imageManagementForm.HNS_ImageBitsPerPixelDropDownList.SelectedItem.Text;
                    Schema.ImageManagement.ImageThumbNailsCheck = imageManagementForm.HNS_ThumbNailsCheckBox.Checked;
                    Schema.ImageManagement.ImageThumbNailWidth = imageManagementForm.HNS_ThumbNailWidthTextBox.Text;
                    Schema.ImageManagement.ImageThumbNailHeight = imageManagementForm.HNS_ThumbNailHeightTextBox.Text;
                    Schema.ImageManagement.UseMetafileCheck = imageManagementForm.HNS_UseMetafileCheckBox.Checked;
                    break;
                case "HNS_GlossaryDefinitionsWebForm":
                    glossaryDefinitionsForm = (HNS_GlossaryDefinitionsWebForm)Page;
                    glossaryDefinitionsForm.HNS_GlossaryDefinitionListBox.Items.Clear();
                    foreach (HNGlossaryTerm term in Schema.GlossaryDefinitions)
                    {
                        glossaryDefinitionsForm.HNS_GlossaryDefinitionListBox.Items.Add(term.ToString());
                        glossaryDefinitionsForm.HNS_GlossaryDefinitionListBox.SelectedIndex++;
                    }
                    break;
                case "HNS_ContentClassificationsWebForm":
                    contentClassificationsForm = (HNS_ContentClassificationsWebForm)Page;
                    contentClassificationsForm.HNS_ContentClassificationListBox.Items.Clear();
                    foreach (HNContentClassification contentClass in Schema.ContentClassifications)
                    {
                        contentClassificationsForm.HNS_ContentClassificationListBox.Items.Add(contentClass.ToString());
                        contentClassificationsForm.HNS_ContentClassificationListBox.SelectedIndex++;
                    }
                    break;
                case "HNS_HyperlinkDetectionWebForm":
                    hyperlinkDetectionForm = (HNS_HyperlinkDetectionWebForm)Page;
                    hyperlinkDetectionForm.HNS_HyperlinkDetectionListBox.Items.Clear();
                    foreach (HNHyperlinkDetection link in Schema.HyperlinkDetections)
                    {
                        hyperlinkDetectionForm.HNS_HyperlinkDetectionListBox.Items.Add(link.ToString());
                        hyperlinkDetectionForm.HNS_HyperlinkDetectionListBox.SelectedIndex++;
                    }
                    break;
                case "HNS_MetaDataDefaultValuesWebForm":
                    metaDataDefaultValuesForm = (HNS_MetaDataDefaultValuesWebForm)Page;
                    metaDataDefaultValuesForm.HNS_MetaDataDefaultListBox.Items.Clear();
                    foreach (HNMetaDataDefault meta in Schema.MetaDataDefaults)
                    {
                        metaDataDefaultValuesForm.HNS_MetaDataDefaultListBox.Items.Add(meta.ToString());
                        metaDataDefaultValuesForm.HNS_MetaDataDefaultListBox.SelectedIndex++;
                    }
                    break;
                case "HNS_MetaDataFilteredValuesWebForm":
                    metaDataFilteredValuesForm = (HNS_MetaDataFilteredValuesWebForm)Page;
                    metaDataFilteredValuesForm.HNS_MetaDataFilteringListBox.Items.Clear();
                    foreach (HNMetaDataFiltering meta in Schema.MetaDataFilterings)
                    {
                        metaDataFilteredValuesForm.HNS_MetaDataFilteringListBox.Items.Add(meta.ToString());
                        metaDataFilteredValuesForm.HNS_MetaDataFilteringListBox.SelectedIndex++;
                    }
                    break;
                case "HNS_MetaDataMappedValuesWebForm":
                    metaDataMappedValuesForm = (HNS_MetaDataMappedValuesWebForm)Page;
                    metaDataMappedValuesForm.HNS_MetaDataMappingListBox.Items.Clear();
                    foreach (HNMetaDataMapping meta in Schema.MetaDataMappings)
                    {
                        metaDataMappedValuesForm.HNS_MetaDataMappingListBox.Items.Add(meta.ToString());
                        metaDataMappedValuesForm.HNS_MetaDataMappingListBox.SelectedIndex++;
                    }
                    break;
                case "HNS_PDFCreationWebForm":
                    pdfCreationForm = (HNS_PDFCreationWebForm)Page;

                    // Validate some things before allowing changes
                    if (pdfCreationForm.HNS_PDFCreationWatermarkingEnableRadio.Checked && (pdfCreationForm.HNS_PDFCreationPostScriptPrinterDropDownList.SelectedItem.Text.Length < 1))
                    {
                        // Returning here skips both the session write and the redirect. With
                        // watermarking enabled and a printer item whose text is empty, the user
                        // stays on the PDF page and none of its values are saved.
                        return;
                    }

                    // The drop-down texts and all five radio flags are copied only after that
                    // check. The flags go into the same schema fields that Page_Load reads them
                    // back from.
                    Schema.PdfCreation.JobOptions = pdfCreationForm.HNS_PDFCreationJobOptionsDropDownList.SelectedItem.Text;
                    Schema.PdfCreation.Portrait = pdfCreationForm.HNS_PDFCreationWatermarkingTemplatePortraitDropDownList.SelectedItem.Text;
                    Schema.PdfCreation.Landscape = pdfCreationForm.HNS_WatermarkingTemplateLandscapeDropDownList.SelectedItem.Text;
                    Schema.PdfCreation.PostScriptPrinter = pdfCreationForm.HNS_PDFCreationPostScriptPrinterDropDownList.SelectedItem.Text;
                    Schema.PdfCreation.DisabledRadio = pdfCreationForm.HNS_PDFCreationWatermarkingDiableRadio.Checked;
                    Schema.PdfCreation.EnabledRadio = pdfCreationForm.HNS_PDFCreationWatermarkingEnableRadio.Checked;
                    Schema.PdfCreation.AllPagesRadio = pdfCreationForm.HNS_PDFCreationWatermarkingUsageAllPagesRadio.Checked;
                    Schema.PdfCreation.AllPagesExceptFirstPageRadio = pdfCreationForm.HNS_PDFCreationWatermarkingUsageAllPagesExceptFirstPage.Checked;
                    Schema.PdfCreation.FirstPageOnlyRadio = pdfCreationForm.HNS_PDFCreationWatermarkingUsageFirstPageOnlyRadio.Checked;
                    break;
                case "HNS_XSLTWebForm":
                    xsltForm = (HNS_XSLTWebForm)Page;
                    // The file name stored is the selected item's display text, not its value.
                    Schema.Xslt.Filename = xsltForm.HNS_XSLTDropDownList.SelectedItem.Text;
                    break;
            }

			// The reference is written back under the same key that Page_Load reads, so the next
			// page loads the updated object.
			Session["Schema"] = Schema;
			// Called with one argument, Response.Redirect ends the current response by throwing
			// ThreadAbortException, so nothing after it runs in this request.
			Response.Redirect(RedirectUrl);
		}
	}
}
