/*
 * Lets an administrator replace the session's schema settings by uploading an XML file, and offers
 * a link to the stored XML source of the schema that is open. Page_Load turns away viewer and
 * importer profiles, takes the schema from session state and builds the link from its openFile.
 * The import button's handler parses the upload and picks one of two root-element layouts. It then
 * clears the schema and refills it section by section through each model type's LoadFromXml. The
 * Unload handler writes the schema back to session, and the import handler's non-ending redirect
 * lets that happen before the page reloads.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;

using DalleMex.MasterIndexManager;
using DalleMex.Schema.Model;

namespace HNS
{
	public class HNS_SchemaInformationWebForm : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Panel HNS_SchemaInformationPanel;
        /// <summary>
        /// Per-request reference to the schema held in Session["Schema"]. It is read in Page_Load,
        /// changed by the import handler and stored back in Unload, so it is only usable once
        /// Page_Load has run.
        /// </summary>
        public DalleMex.Schema.Model.HNSchema Schema;
        public System.Web.UI.WebControls.TextBox HNS_SchemaDescriptionTB;
        protected System.Web.UI.HtmlControls.HtmlInputFile File1;
        protected System.Web.UI.WebControls.Button HNS_SchemaInformationImportBtn;
        public static bool insertNewItem = false;
		protected System.Web.UI.WebControls.Label HNS_SchemaErrorLabel;
        protected System.Web.UI.WebControls.HyperLink HL_XML_SOURCE;
        protected System.Web.UI.WebControls.Label HNS_SchemaDescriptionLabel;
        /// <summary>
        /// Holds the posted file's client-side name for the current request only, because each
        /// request gets a new page instance that starts with an empty string.
        /// </summary>
        private string fileName = "";
		
		
		/// <summary>
		/// Runs on every request, postbacks included, and before the button's Click handler, so
		/// Schema is loaded by the time an import starts.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			//make sure that only authorized users get access to this admin-section
			if (ManagerBase.GetCurrentSignedUserProfile() == MasterIndexUserProfile.Viewer
				|| ManagerBase.GetCurrentSignedUserProfile() == MasterIndexUserProfile.Importer) 
			{
				// Response.Redirect with a single argument ends the response, so for these two
				// profiles nothing below runs and the schema is not read.
				string masterPage = ConfigurationSettings.AppSettings["MasterUrl"];
				Response.Redirect(masterPage + "?reason=No Administrative rights to access this option!");
			}

			// Records the active form in the shared "Form" session key; the table-of-contents and
			// XSLT forms write their own names to the same key.
			Session["Form"] = "HNS_SchemaInformationWebForm";
            // The cast expects a schema to have been placed in session already; if none is stored,
            // Schema is null and the openFile check below throws.
            Schema = (HNSchema)Session["Schema"];

            // The link only appears once openFile holds a name, which the import handler sets. For
            // example, after importing "book.xml" the reloaded page links to
            // HNS_ViewSRC.aspx?SN=book.
            if (Schema.openFile != null && Schema.openFile != "")
            {
                HL_XML_SOURCE.Text = "View XML Source";
                HL_XML_SOURCE.NavigateUrl = "HNS_ViewSRC.aspx?SN=" + Schema.openFile;
            }
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent attaches the Load, Unload and Click handlers here, during Init, so
		/// they are in place when the page raises those events later in its life cycle.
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.HNS_SchemaInformationImportBtn.Click += new System.EventHandler(this.HNS_SchemaInformationImportBtn_Click);
			this.Unload += new System.EventHandler(this.HNS_SchemaInformationWebForm_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void HNS_SchemaInformationWebForm_Unload(object sender, System.EventArgs e)
		{
			// Saving at Unload keeps this request's changes, including those of an import that
			// ends in a redirect, because Redirect(url, false) lets the page finish its life
			// cycle.
			Session["Schema"] = Schema;
		}

		/// <summary>
		/// Validates the upload and loads it as XML, then refills the schema from one of two root
		/// layouts, "HNS" or "lsm". Any error message goes to HNS_SchemaErrorLabel.
		/// </summary>
		private void HNS_SchemaInformationImportBtn_Click(object sender, System.EventArgs e)
		{
			// File1.Value is the path the browser sent; when it is empty, only a prompt is shown
			// in the error label.
			if (File1.Value == null || File1.Value == "") 
			{
				HNS_SchemaErrorLabel.Text = "Select a file to import";
			}

			if (File1.PostedFile.FileName != null && File1.PostedFile.FileName != "") 
			{
                // GetFileNameWithoutExtension strips any client directory and the extension, so
                // "C:\docs\book.xml" becomes "book". That name goes into the view-source link and
                // is what HNS_ViewSRC matches against SCHEMA_NAME. It is set before the extension
                // and content checks below.
                Schema.openFile = Path.GetFileNameWithoutExtension(File1.PostedFile.FileName);
				fileName = File1.PostedFile.FileName;
				string fileext = Path.GetExtension(fileName);

				// Clears any earlier prompt so only messages from the checks below remain visible.
				HNS_SchemaErrorLabel.Text = "";

                // The comparison is exact and case-sensitive. "book.XML" yields ".XML" and is
                // rejected, and so is a file without an extension, for which GetExtension returns
                // an empty string.
                if (fileext != ".xml")
                {
                    HNS_SchemaErrorLabel.Text = "Please import files with the Extension '.xml'";
                }
                else
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the parser does not fetch external DTDs or entities
                    // referenced by the uploaded document.
                    doc.XmlResolver = null;
                    try
                    {
                        // Malformed XML raises XmlException. Its message is shown and the handler
                        // returns before ClearSettings, so the schema's current settings stay as
                        // they were.
                        doc.Load(File1.PostedFile.InputStream);
                    }
                    catch (XmlException ex)
                    {
                        HNS_SchemaErrorLabel.Text = ex.Message;
                        return;
                    }

                    // The root element's local name selects the layout. Any other root name
                    // matches neither branch, and the label stays empty since it was cleared
                    // above.
                    if (doc.DocumentElement.LocalName == "HNS")
                    {
                        try
                        {
                            // ClearSettings runs before any section is read and again in the catch
                            // below, so a failure partway through ends with the same reset a fresh
                            // import starts from.
                            Schema.ClearSettings();
                            Schema.SchemaDescription.SchemaImport = File1.PostedFile.FileName;
                            // Because the root is named HNS, the first HNS element in document
                            // order is the root itself.
                            XmlElement hns = (XmlElement)doc.GetElementsByTagName("HNS").Item(0);

                            // GetElementsByTagName searches all descendants, not only direct
                            // children, and returns an empty list rather than null. Item(0) on an
                            // empty list returns null, and that null is what LoadFromXml then
                            // receives.
                            XmlNodeList nodes = hns.GetElementsByTagName("description");
                            if (nodes != null)
                            {
                                XmlElement description = (XmlElement)nodes.Item(0);
                                Schema.SchemaDescription = HNSchemaDescription.LoadFromXml(description);
                            }

                            XmlElement structuralManipulation;
                            nodes = hns.GetElementsByTagName("structuralmanipulation");
                            // When this section is missing, the table of contents, publication
                            // header and front matter keep whatever ClearSettings left.
                            if (nodes != null && nodes.Count > 0)
                            {
                                structuralManipulation = (XmlElement)nodes.Item(0);

                                nodes = structuralManipulation.GetElementsByTagName("publicationheader");
                                if (nodes != null)
                                {
                                    XmlElement publicationHeader = (XmlElement)nodes.Item(0);
                                    Schema.PublicationHeader = HNPublicationHeader.LoadFromXml(publicationHeader);
                                }

                                nodes = structuralManipulation.GetElementsByTagName("breaklevel");
                                // Every breaklevel under the section, however deeply nested, is
                                // appended to TableOfContents in document order, so the file's
                                // order becomes the order the table-of-contents form lists.
                                for (int i = 0; i < nodes.Count; i++)
                                {
                                    XmlElement breakLevel = (XmlElement)nodes.Item(i);
                                    Schema.TableOfContents.Add(HNBreakerLevel.LoadFromXml(breakLevel));
                                }

                                nodes = structuralManipulation.GetElementsByTagName("frontmatter");
                                if (nodes != null && nodes.Count > 0)
                                {
                                    XmlElement frontMatter = (XmlElement)nodes.Item(0);
                                    Schema.FrontMatter = HNFrontMatter.LoadFromXml(frontMatter);
                                }
                            }

                            nodes = hns.GetElementsByTagName("topicmanipulation");
                            if (nodes != null && nodes.Count > 0)
                            {
                                XmlElement topicManipulation = (XmlElement)nodes.Item(0);
                                XmlElement imageManagement;
                                nodes = topicManipulation.GetElementsByTagName("imagemanagement");
                                if (nodes != null)
                                {
                                    imageManagement = (XmlElement)nodes.Item(0);
                                    Schema.ImageManagement = HNImageManagement.LoadFromXml(imageManagement);
                                }

                                // This search starts at the HNS root, so glossary terms anywhere
                                // in the file are added, but only when a topicmanipulation section
                                // exists.
                                nodes = hns.GetElementsByTagName("glossarydefinition");
                                if (nodes != null)
                                {
                                    foreach (XmlElement term in nodes)
                                    {
                                        Schema.GlossaryDefinitions.Add(HNGlossaryTerm.LoadFromXml(term));
                                    }
                                }
                                nodes = hns.GetElementsByTagName("contentclassifications");
                                if (nodes != null && nodes.Count > 0)
                                {
                                    XmlElement contentClassifications = (XmlElement)nodes.Item(0);

                                    // Classifications, patterns to exclude and formats to exclude
                                    // all go into ContentClassifications through the same loader,
                                    // grouped by kind. With two classifications and one pattern,
                                    // indices 0 and 1 hold the classifications and index 2 the
                                    // pattern.
                                    nodes = contentClassifications.GetElementsByTagName("classification");
                                    foreach (XmlElement classification in nodes)
                                    {
                                        Schema.ContentClassifications.Add(HNContentClassification.LoadFromXml(classification));
                                    }

                                    nodes = contentClassifications.GetElementsByTagName("patterntoexclude");
                                    foreach (XmlElement patternToExclude in nodes)
                                    {
                                        Schema.ContentClassifications.Add(HNContentClassification.LoadFromXml(patternToExclude));
                                    }

                                    nodes = contentClassifications.GetElementsByTagName("formattoexclude");
                                    foreach (XmlElement formatToExclude in nodes)
                                    {
                                        Schema.ContentClassifications.Add(HNContentClassification.LoadFromXml(formatToExclude));
                                    }
                                }

                                // Like the glossary terms, hyperlink elements are gathered from
                                // the whole document, but only inside this topicmanipulation
                                // branch.
                                nodes = hns.GetElementsByTagName("hyperlink");
                                if (nodes != null)
                                {
                                    foreach (XmlElement hyperlink in nodes)
                                    {
                                        Schema.HyperlinkDetections.Add(HNHyperlinkDetection.LoadFromXml(hyperlink));
                                    }
                                }
                            }

                            nodes = hns.GetElementsByTagName("metadatamanagement");
                            // Item(0) is null when the section is absent, and this null check is
                            // what skips the whole metadata block.
                            XmlElement metadataManagement = (XmlElement)nodes.Item(0);
                            if (metadataManagement != null)
                            {
                                // An empty node list makes each of these loops do nothing, so a
                                // missing defaults, mappings or filterings element leaves that
                                // collection as ClearSettings left it.
                                nodes = metadataManagement.GetElementsByTagName("metadatadefault");
                                foreach (XmlElement defaults in nodes)
                                {
                                    Schema.MetaDataDefaults.Add(HNMetaDataDefault.LoadFromXml(defaults));
                                }

                                if (nodes != null)
                                {
                                    nodes = metadataManagement.GetElementsByTagName("metadatamapping");
                                    foreach (XmlElement mapping in nodes)
                                    {
                                        Schema.MetaDataMappings.Add(HNMetaDataMapping.LoadFromXml(mapping));
                                    }

                                    if (nodes != null)
                                    {
                                        nodes = metadataManagement.GetElementsByTagName("metadatafiltering");
                                        foreach (XmlElement filter in nodes)
                                        {
                                            Schema.MetaDataFilterings.Add(HNMetaDataFiltering.LoadFromXml(filter));
                                        }
                                    }
                                }
                            }

                            nodes = hns.GetElementsByTagName("publicationmanipulation");
                            if (nodes != null && nodes.Count > 0)
                            {
                                XmlElement publicationManipulation = (XmlElement)nodes.Item(0);

                                // Only the first pdfcreation and the first xslt element are used;
                                // any further ones are ignored.
                                nodes = publicationManipulation.GetElementsByTagName("pdfcreation");
                                if (nodes != null)
                                {
                                    XmlElement pdfCreation = (XmlElement)nodes.Item(0);
                                    Schema.PdfCreation = HNPdfCreation.LoadFromXml(pdfCreation);
                                }

                                nodes = publicationManipulation.GetElementsByTagName("xslt");
                                if (nodes != null)
                                {
                                    XmlElement xslt = (XmlElement)nodes.Item(0);
                                    Schema.Xslt = HNXslt.LoadFromXml(xslt);
                                }
                            }
                            // Passing false keeps the response running, so Unload stores the
                            // refilled schema in session. The browser then requests the page
                            // afresh, and Page_Load builds the view-source link.
                            Response.Redirect("./HNS_SchemaInformationWebForm.aspx", false);
                        }
                        catch (Exception ex)
                        {
                            // An exception from any loader resets the schema and shows its
                            // message. No redirect follows, so the error stays visible on the
                            // returned page.
                            Schema.ClearSettings();
                            HNS_SchemaErrorLabel.Text = ex.Message;
                        }
                    }
                    else if (doc.DocumentElement.LocalName == "lsm")
                    {
                        try
                        {
                            Schema.ClearSettings();
                            Schema.SchemaDescription.SchemaImport = File1.PostedFile.FileName;
                            // As in the HNS branch, the first lsm element is the root itself;
                            // reusing the name hns keeps the section code parallel to that branch.
                            XmlElement hns = (XmlElement)doc.GetElementsByTagName("lsm").Item(0);

                            XmlNodeList nodes;
                            XmlElement structuralManipulation;
                            nodes = hns.GetElementsByTagName("structuralmanipulation");
                            if (nodes != null && nodes.Count > 0)
                            {
                                structuralManipulation = (XmlElement)nodes.Item(0);

                                nodes = structuralManipulation.GetElementsByTagName("publicationheader");
                                if (nodes != null)
                                {
                                    XmlElement publicationHeader = (XmlElement)nodes.Item(0);
                                    Schema.PublicationHeader = HNPublicationHeader.LoadFromXml(publicationHeader);
                                }

                                nodes = structuralManipulation.GetElementsByTagName("breaklevel");
                                if (nodes != null)
                                {
                                    foreach (XmlElement breakLevel in nodes)
                                    {
                                        Schema.TableOfContents.Add(HNBreakerLevel.LoadFromXml(breakLevel));
                                    }
                                }

                                nodes = structuralManipulation.GetElementsByTagName("frontmatter");
                                if (nodes != null && nodes.Count > 0)
                                {
                                    XmlElement frontMatter = (XmlElement)nodes.Item(0);
                                    Schema.FrontMatter = HNFrontMatter.LoadFromXml(frontMatter);
                                }
                            }

                            nodes = hns.GetElementsByTagName("topicmanipulation");
                            if (nodes != null && nodes.Count > 0)
                            {
                                XmlElement topicManipulation = (XmlElement)nodes.Item(0);
                                XmlElement imageManagement;
                                nodes = topicManipulation.GetElementsByTagName("imagemanagement");
                                if (nodes != null)
                                {
                                    imageManagement = (XmlElement)nodes.Item(0);
                                    Schema.ImageManagement = HNImageManagement.LoadFromXml(imageManagement);
                                }

                                nodes = hns.GetElementsByTagName("glossarydefinition");
                                if (nodes != null)
                                {
                                    foreach (XmlElement term in nodes)
                                    {
                                        Schema.GlossaryDefinitions.Add(HNGlossaryTerm.LoadFromXml(term));
                                    }
                                }

                                nodes = hns.GetElementsByTagName("contentclassifications");
                                if (nodes != null && nodes.Count > 0)
                                {
                                    XmlElement contentClassifications = (XmlElement)nodes.Item(0);

                                    nodes = contentClassifications.GetElementsByTagName("classification");
                                    if (nodes != null)
                                    {
                                        foreach (XmlElement classification in nodes)
                                        {
                                            Schema.ContentClassifications.Add(HNContentClassification.LoadFromXml(classification));
                                        }
                                    }

                                    nodes = contentClassifications.GetElementsByTagName("patterntoexclude");
                                    foreach (XmlElement patternToExclude in nodes)
                                    {
                                        Schema.ContentClassifications.Add(HNContentClassification.LoadFromXml(patternToExclude));
                                    }

                                    nodes = contentClassifications.GetElementsByTagName("formattoexclude");
                                    foreach (XmlElement formatToExclude in nodes)
                                    {
                                        Schema.ContentClassifications.Add(HNContentClassification.LoadFromXml(formatToExclude));
                                    }
                                }

                                nodes = hns.GetElementsByTagName("hyperlink");
                                if (nodes != null)
                                {
                                    foreach (XmlElement hyperlink in nodes)
                                    {
                                        Schema.HyperlinkDetections.Add(HNHyperlinkDetection.LoadFromXml(hyperlink));
                                    }
                                }
                            }

                            nodes = hns.GetElementsByTagName("metadatamanagement");
                            XmlElement metadataManagement = (XmlElement)nodes.Item(0);
                            if (metadataManagement != null)
                            {
                                nodes = metadataManagement.GetElementsByTagName("metadatadefault");
                                foreach (XmlElement defaults in nodes)
                                {
                                    Schema.MetaDataDefaults.Add(HNMetaDataDefault.LoadFromXml(defaults));
                                }

                                if (nodes != null)
                                {
                                    nodes = metadataManagement.GetElementsByTagName("metadatamapping");
                                    foreach (XmlElement mapping in nodes)
                                    {
                                        Schema.MetaDataMappings.Add(HNMetaDataMapping.LoadFromXml(mapping));
                                    }

                                    if (nodes != null)
                                    {
                                        nodes = metadataManagement.GetElementsByTagName("metadatafiltering");
                                        foreach (XmlElement filter in nodes)
                                        {
                                            Schema.MetaDataFilterings.Add(HNMetaDataFiltering.LoadFromXml(filter));
                                        }
                                    }
                                }
                            }

                            nodes = hns.GetElementsByTagName("publicationmanipulation");
                            if (nodes != null && nodes.Count > 0)
                            {
                                XmlElement publicationManipulation = (XmlElement)nodes.Item(0);

                                nodes = publicationManipulation.GetElementsByTagName("pdfcreation");
                                if (nodes != null)
                                {
                                    XmlElement pdfCreation = (XmlElement)nodes.Item(0);
                                    Schema.PdfCreation = HNPdfCreation.LoadFromXml(pdfCreation);
                                }

                                nodes = publicationManipulation.GetElementsByTagName("xslt");
                                if (nodes != null)
                                {
                                    XmlElement xslt = (XmlElement)nodes.Item(0);
                                    Schema.Xslt = HNXslt.LoadFromXml(xslt);
                                }
                            }
                            // As in the HNS branch, the non-ending redirect lets Unload save the
                            // schema before the reload.
                            Response.Redirect("./HNS_SchemaInformationWebForm.aspx", false);
                        }
                        catch (Exception ex)
                        {
                            Schema.ClearSettings();
                            HNS_SchemaErrorLabel.Text = ex.Message;
                        }
                    }
                }
            }
		}
	}
}
