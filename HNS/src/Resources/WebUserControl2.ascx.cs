/*
 * Provides a schema-file toolbar that the schema editing forms share: it lists the schema names
 * stored in the MI_SCHEMA table, loads a chosen record's XML into the session's HNSchema, and
 * inserts, updates or deletes records. Page_Load fetches the HNSchema from Session["Schema"]
 * before any handler runs, and every handler works on that object. Insert and Update first call
 * Populate_Schema to copy the hosting form's fields into the schema, then check for the name with
 * FIND_SAME_SCHEMA and write inside one ReadCommitted transaction. Choosing a name parses the
 * stored XML, whose root is HNS or lsm, into the schema and redirects to the schema information
 * form. After each database change, Update_Open_File refills the dropdown.
 */
namespace HNS.Resources {
	using System;
	using System.Configuration;
	using System.Data;
	using System.Data.SqlClient;
	using System.IO;
	using System.Resources;
	using System.Web.UI.WebControls;
	using System.Xml;
	using DalleMex.Schema.Model;

	public class WebUserControl2 : System.Web.UI.UserControl {
		public System.Web.UI.WebControls.Button HNS_InsertButton;
		public System.Web.UI.WebControls.Button HNS_UpdateButton;
		public System.Web.UI.WebControls.Button HNS_DeleteButton;
		protected System.Web.UI.WebControls.Label HNS_OpenLabel;
		protected System.Web.UI.WebControls.Label HNS_NameLabel;
		public System.Web.UI.WebControls.TextBox HNS_FileNameTextBox;
		protected System.Web.UI.WebControls.Label HNS_ErrorLabel;
		public System.Web.UI.WebControls.DropDownList HNS_MainDropDownList;

		#region MODULE VARIABLES
		/// <summary>
		/// Session-held schema that all handlers read and fill; it is reassigned from Session on
		/// every load, and Populate_Schema stores it back.
		/// </summary>
		HNSchema Schema;
		/// <summary>
		/// Shared by INSERT_MI_SCHEMA and UPDATE_MI_SCHEMA, each of which replaces it with a new
		/// command on every call; the other methods use local commands instead.
		/// </summary>
		private SqlCommand command;
		public ResourceManager resources;
		#endregion

		#region PAGE LOAD
		private void Page_Load(object sender, System.EventArgs e) {
			// Reads localized strings for this control's type from its resources; the tooltips are
			// set on every request, postback or not.
			resources = new ResourceManager(typeof(WebUserControl2));
			this.HNS_InsertButton.ToolTip = resources.GetString("InsertBut");
			this.HNS_UpdateButton.ToolTip = resources.GetString("UpdateBut");
			this.HNS_DeleteButton.ToolTip = resources.GetString("DeleteBut");
			this.HNS_OpenLabel.ToolTip = resources.GetString("Open");
			this.HNS_NameLabel.ToolTip = resources.GetString("Name");
			// Load runs before postback event handlers, so Schema is set here before any button,
			// text or dropdown handler uses it.
			Schema = (HNSchema)Session["Schema"];
			// Only the first request seeds the text box from the schema's open file and fills the
			// dropdown; on postbacks both are left as posted back.
			if (!IsPostBack) {
				if (Schema.openFile != null && Schema.openFile != "") {
					// The switch is on a constant, so it always takes the FileName case and copies
					// a non-empty openFile into the text box.
					switch ("FileName") {
						case "FileName":
							HNS_FileNameTextBox.Text = Schema.openFile;
							break;
					}
				}
				Update_Open_File();
			}
		}
		#endregion
		#region WEB FORM DESIGNER GENERATED CODE
		/// <summary>
		/// InitializeComponent must run before base.OnInit so that Page_Load and the event handlers
		/// are attached before the Load and postback events fire.
		/// </summary>
		override protected void OnInit(EventArgs e) {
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
		private void InitializeComponent() {
			this.HNS_FileNameTextBox.TextChanged += new System.EventHandler(this.HNS_FileNameTextBox_TextChanged);
			this.HNS_InsertButton.Click += new System.EventHandler(this.HNS_InsertButton_Click);
			this.HNS_UpdateButton.Click += new System.EventHandler(this.HNS_UpdateButton_Click);
			this.HNS_DeleteButton.Click += new System.EventHandler(this.HNS_DeleteButton_Click);
			this.HNS_MainDropDownList.SelectedIndexChanged += new System.EventHandler(this.HNS_MainDropDownList_SelectedIndexChanged);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
		#region USER CONTROL EVENTS
		/// <summary>
		/// ASP.NET raises this on a postback when the posted text differs, before the button Click
		/// handlers, so the schema's open file follows the text box.
		/// </summary>
		private void HNS_FileNameTextBox_TextChanged(object sender, System.EventArgs e) {
			Schema.openFile = HNS_FileNameTextBox.Text;
		}
		
		private void HNS_InsertButton_Click(object sender, System.EventArgs e) {
			// Cleared first so a message from an earlier request does not stay visible after a
			// success.
			HNS_ErrorLabel.Text = "";
			if (HNS_FileNameTextBox.Text == "") {
				HNS_ErrorLabel.Text = "Please specify a schema name";
				return;
			}

			// The connection and transaction are opened before the try block, so a failure to open
			// propagates out of the handler and the finally block is not reached.
			string conString = ConfigurationSettings.AppSettings["ConString"];
			SqlConnection sqlConnection = new SqlConnection(conString); 
			sqlConnection.Open();
			SqlTransaction transaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted); 
			
			try {
				// Copies the hosting form's current fields into Schema before it is serialized, so
				// edits on that page are part of the stored XML.
				Populate_Schema();

				// The record key is the file name without folders or extension: "C:\x\report.xml"
				// becomes "report".
				string SCHEMA_NAME = System.IO.Path.GetFileNameWithoutExtension(HNS_FileNameTextBox.Text);
				string SCHEMA_DATA = Schema.ToXmlString();
				// If either the XML or the key is empty, nothing is written and no message is
				// shown; the finally block then rolls the transaction back.
				if (SCHEMA_DATA != "" && SCHEMA_NAME != "") {
					// The existence check runs on the same connection and transaction as the
					// insert that follows it.
					string sameSchemaRes = FIND_SAME_SCHEMA(SCHEMA_NAME, sqlConnection, transaction);
					// "Insert" means no row has this name and "Update" means one does; any other
					// string is an exception message from the check.
					if (sameSchemaRes == "Insert"){
						string insertReturn = INSERT_MI_SCHEMA(SCHEMA_NAME, SCHEMA_DATA, sqlConnection, transaction);
						if (insertReturn == "inserted"){
							// Commit happens only on the exact "inserted" marker; any other return
							// is an error message, shown after rollback.
							transaction.Commit();
							sqlConnection.Close();
						} else {
							transaction.Rollback();
							sqlConnection.Close();
							HNS_ErrorLabel.Text = insertReturn;
						}
					} else if (sameSchemaRes == "Update") {
						HNS_ErrorLabel.Text = "ERROR: A record already exists with the same primary key use the update button";
					} else {
						HNS_ErrorLabel.Text = sameSchemaRes;
					}
				}
			} catch (Exception ex) {
				HNS_ErrorLabel.Text = "Unknown Error: " + ex.Message;
				transaction.Rollback();
				sqlConnection.Close();
			} finally	{
				// After Commit or Rollback the transaction's Connection is null, so this rollback
				// runs only when neither happened, for example when the key was empty or the name
				// already existed.
				if (transaction.Connection != null) {
					transaction.Rollback();
				}
				if (sqlConnection != null) 
					if(sqlConnection.State == ConnectionState.Open) {
					sqlConnection.Close();
				}
				// Refilled in every outcome so the dropdown lists the table's current names.
				Update_Open_File();
			}
		}
		
		/// <summary>
		/// Mirrors the insert handler: it writes only when FIND_SAME_SCHEMA reports that the name
		/// exists, and treats "updated" as the only success marker.
		/// </summary>
		private void HNS_UpdateButton_Click(object sender, System.EventArgs e) {
			if (HNS_FileNameTextBox.Text == "") {
				HNS_ErrorLabel.Text = "Please specify a schema name to update";
				return;
			} else if (HNS_FileNameTextBox.Text != "") {
				HNS_ErrorLabel.Text = "";
			}

			string conString = ConfigurationSettings.AppSettings["ConString"];
			SqlConnection sqlConnection = new SqlConnection(conString); 
			sqlConnection.Open();
			SqlTransaction transaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted); 
			
			try	{
				Populate_Schema();

				// Same key rule as insert: folders and extension are removed, so "report.xml"
				// updates the row named "report".
				string SCHEMA_NAME = System.IO.Path.GetFileNameWithoutExtension(HNS_FileNameTextBox.Text);
				string SCHEMA_DATA = Schema.ToXmlString();
				if (SCHEMA_DATA != "" && SCHEMA_NAME != "") {
					string sameSchemaRes = FIND_SAME_SCHEMA(SCHEMA_NAME, sqlConnection, transaction);
					if (sameSchemaRes == "Update"){
						string updateReturn = UPDATE_MI_SCHEMA(SCHEMA_NAME, SCHEMA_DATA, sqlConnection, transaction);
						if (updateReturn == "updated"){
							transaction.Commit();
							sqlConnection.Close();
						} else {
							transaction.Rollback();
							sqlConnection.Close();
							HNS_ErrorLabel.Text = updateReturn;
						}
					} else if (sameSchemaRes == "Insert") {
						HNS_ErrorLabel.Text = "ERROR: A record with the same primary key didn't exists use the insert button";
					} else {
						HNS_ErrorLabel.Text = sameSchemaRes;
					}
				}
			} catch (Exception ex) {
				HNS_ErrorLabel.Text = "Unknown Error: " + ex.Message;
				transaction.Rollback();
				sqlConnection.Close();
			} finally {
				// Same rule as in the insert handler: this rollback runs only if no commit or
				// rollback happened earlier.
				if (transaction.Connection != null) {
					transaction.Rollback();
				}
				if (sqlConnection != null) 
					if(sqlConnection.State == ConnectionState.Open) {
					sqlConnection.Close();
				}
				Update_Open_File();
			}
		}
		
		private void HNS_DeleteButton_Click(object sender, System.EventArgs e) {
			if (HNS_FileNameTextBox.Text == "") {
				HNS_ErrorLabel.Text = "Please specify a schema name to delete";
			} else if (HNS_FileNameTextBox.Text != "") {
				HNS_ErrorLabel.Text = "";
			}

			try {
				// The name is used exactly as typed, with no folder or extension removed.
				string SCHEMA_NAME = HNS_FileNameTextBox.Text;
				string conString = ConfigurationSettings.AppSettings["ConString"];
				SqlConnection sqlConnection = new SqlConnection(conString); 
				sqlConnection.Open();
				// No transaction is used; the single DELETE takes effect on its own, and zero
				// matching rows is not reported as an error.
				string sqlQuery = "DELETE FROM MI_SCHEMA WHERE SCHEMA_NAME = @SCHEMA_NAME";
				SqlCommand command = new SqlCommand(sqlQuery, sqlConnection);
				command.Parameters.Add("@SCHEMA_NAME", System.Data.SqlDbType.VarChar).Value = SCHEMA_NAME;
				// Execute the command
				command.ExecuteNonQuery(); 
				sqlConnection.Close();
			} catch	(Exception ex) {
				HNS_ErrorLabel.Text = ex.Message;
			} finally {
				// Whether or not the delete succeeded, the text box and the open file are cleared
				// and the list is refreshed.
				HNS_FileNameTextBox.Text = "";
				Schema.openFile = "";
				Update_Open_File();
			}
		}
		
		/// <summary>
		/// Loads the chosen record into Schema and moves to the schema information form; when the
		/// lookup finds nothing or a section loader throws, it shows a message and stays on the
		/// page.
		/// </summary>
		private void HNS_MainDropDownList_SelectedIndexChanged(object sender, System.EventArgs e) {
			// Once a schema has been loaded before, ClearSettings runs first, since the loaders
			// below append to the schema's collections.
			if (Schema.previousFile != null) {
				Schema.ClearSettings();
			}
			string tempFileName = HNS_MainDropDownList.SelectedItem.Text;
			string pattern = ".";
			// For "abc.xml", LastIndexOf gives 3 and Remove(0, 4) leaves "xml"; with no dot the
			// index is -1 and Remove(0, 0) keeps the whole text.
			int index = tempFileName.LastIndexOf(pattern);		//get the last index of "."
			string extension = tempFileName.Remove(0, index+1);	//remove everthing from index to the beginning
			string checkString = extension.ToLower();
			if(checkString == "xml") {
				Schema.openFile = HNS_MainDropDownList.SelectedItem.Text;
			} else {
				Schema.openFile = HNS_MainDropDownList.SelectedItem.Text;
			}
			// Recorded so that the next selection calls ClearSettings before loading.
			Schema.previousFile = HNS_MainDropDownList.SelectedItem.Text;
			string fileName = Schema.openFile;
			string conString = ConfigurationSettings.AppSettings["ConString"];
			SqlConnection sqlConnection = new SqlConnection(conString); 
			// Top 1 reads at most one row even if a name occurs more than once.
			string sqlQuery = "SELECT Top 1 SCHEMA_DATA FROM MI_SCHEMA WHERE SCHEMA_NAME = @SCHEMA_NAME";
			string sqlResponse = "";
			SqlCommand command = new SqlCommand(sqlQuery, sqlConnection);
			command.Parameters.Add("@SCHEMA_NAME", System.Data.SqlDbType.VarChar).Value = fileName;
			sqlConnection.Open();
			SqlDataReader sqlReader = command.ExecuteReader();
			if (sqlReader.Read()) {
				if (sqlReader.IsDBNull(0)) {
					HNS_ErrorLabel.Text = "Error no SCHEMA_DATA";
				} else {
					sqlResponse = sqlReader.GetString(0);
				}
			} else {
				HNS_ErrorLabel.Text = "Error SCHEMA_NAME not found or connection failes";
			}
			sqlReader.Close();
			sqlConnection.Close();
			// An empty result returns without parsing: a missing row or NULL data shows the
			// message set above, while a row whose data is an empty string returns with no
			// message.
			if (sqlResponse == "") {
				return;
			}
			XmlDocument doc = new XmlDocument();
			// With no resolver, no external resources are fetched while the stored XML is loaded.
			doc.XmlResolver = null;
			doc.LoadXml(sqlResponse);
			// Only the HNS and lsm root names are handled; any other root is ignored, with no
			// message and no redirect.
			if(doc.DocumentElement.LocalName == "HNS") {
				try {
					// GetElementsByTagName matches descendants at any depth in document order, and
					// Item(0) takes the first match, or null when there is none.
					XmlElement HNS = (XmlElement)doc.GetElementsByTagName("HNS").Item(0);
					{
						// The first description element is passed to its loader; when there is
						// none, Item(0) gives null and that null is passed on.
						XmlNodeList HNSList = HNS.GetElementsByTagName("description");
						if (HNSList != null) {
							XmlElement SchemaDescription = (XmlElement)HNSList.Item(0);
							Schema.SchemaDescription = HNSchemaDescription.LoadFromXml(SchemaDescription);
						}
					}
					{
						// This section and the topic and publication sections are read only when
						// their element exists; inside each, the first matching child is handed to
						// its loader.
						XmlNodeList HNSList = HNS.GetElementsByTagName("structuralmanipulation");
						if (HNSList != null && HNSList.Count > 0) {
							XmlElement structuralmanipulation = (XmlElement)HNSList.Item(0);
							HNSList = structuralmanipulation.GetElementsByTagName("publicationheader");
							if (HNSList != null) {
								XmlElement publicationheader = (XmlElement)HNSList.Item(0);
								Schema.PublicationHeader = HNPublicationHeader.LoadFromXml(publicationheader);
							}
							XmlElement breakerlevel = (XmlElement)HNSList.Item(0);
							if (HNSList != null) {
								// Every breaklevel under structuralmanipulation, at any depth, is
								// appended to TableOfContents in document order.
								HNSList = structuralmanipulation.GetElementsByTagName("breaklevel");
								foreach (XmlElement tempTOC in HNSList) {
									Schema.TableOfContents.Add(HNBreakerLevel.LoadFromXml(tempTOC)); 
								}
							}
							HNSList = structuralmanipulation.GetElementsByTagName("frontmatter");
							if (HNSList != null && HNSList.Count > 0) {
								XmlElement frontmatter = (XmlElement)HNSList.Item(0);
								Schema.FrontMatter = HNFrontMatter.LoadFromXml(frontmatter);
							}
						}
					}
					{
						XmlNodeList HNSList = HNS.GetElementsByTagName("topicmanipulation");
						if (HNSList != null && HNSList.Count > 0) {
							XmlElement topicmanipulation = (XmlElement)HNSList.Item(0);
							HNSList = topicmanipulation.GetElementsByTagName("imagemanagement");
							if (HNSList != null) {
								XmlElement imagemanagement = (XmlElement)HNSList.Item(0);
								Schema.ImageManagement = HNImageManagement.LoadFromXml(imagemanagement);
							}
							// glossarydefinition and hyperlink elements are searched from the root
							// element, not from topicmanipulation, so matches anywhere in the
							// document are loaded.
							HNSList = HNS.GetElementsByTagName("glossarydefinition");
							if (HNSList != null) {
								XmlElement glossarydefinitions = (XmlElement)HNSList.Item(0);
								foreach (XmlElement tempGD in HNSList) {
									Schema.GlossaryDefinitions.Add(HNGlossaryTerm.LoadFromXml(tempGD));
								}
							}
							HNSList = HNS.GetElementsByTagName("contentclassifications");
							if (HNSList != null && HNSList.Count > 0) {
								XmlElement contentclassifications = (XmlElement)HNSList.Item(0);
								// Classification, patterntoexclude and formattoexclude elements
								// all go into ContentClassifications through the same loader: all
								// classifications first, then the patterns, then the formats.
								HNSList = contentclassifications.GetElementsByTagName("classification");
								foreach (XmlElement tempCC in HNSList) {
									Schema.ContentClassifications.Add(HNContentClassification.LoadFromXml(tempCC));
								}
								HNSList = contentclassifications.GetElementsByTagName("patterntoexclude");
								foreach (XmlElement tempCC in HNSList) {
									Schema.ContentClassifications.Add(HNContentClassification.LoadFromXml(tempCC));
								}
								HNSList = contentclassifications.GetElementsByTagName("formattoexclude");
								foreach (XmlElement tempCC in HNSList) {
									Schema.ContentClassifications.Add(HNContentClassification.LoadFromXml(tempCC));
								}
							}
							HNSList = HNS.GetElementsByTagName("hyperlink");
							if (HNSList != null) {
								XmlElement hyperlinks = (XmlElement)HNSList.Item(0);
								foreach (XmlElement tempHL in HNSList) {
									Schema.HyperlinkDetections.Add(HNHyperlinkDetection.LoadFromXml(tempHL));
								}
							}
						}
					}
					{
						XmlNodeList HNSList = HNS.GetElementsByTagName("metadatamanagement");
						// This section is skipped when the metadatamanagement element is missing;
						// when it is present, its defaults, mappings and filterings are appended
						// in that order.
						XmlElement metadatamanagement = (XmlElement)HNSList.Item(0);
						if (metadatamanagement != null) {
							HNSList = metadatamanagement.GetElementsByTagName("metadatadefault");
							foreach (XmlElement tempMDD in HNSList) {
								Schema.MetaDataDefaults.Add(HNMetaDataDefault.LoadFromXml(tempMDD)); 
							}
							if (HNSList != null) {
								HNSList = metadatamanagement.GetElementsByTagName("metadatamapping");
								foreach (XmlElement tempMDM in HNSList) {
									Schema.MetaDataMappings.Add(HNMetaDataMapping.LoadFromXml(tempMDM)); 
								}
								if (HNSList != null) {
									HNSList = metadatamanagement.GetElementsByTagName("metadatafiltering");
								}
								foreach (XmlElement tempMDF in HNSList) {
									Schema.MetaDataFilterings.Add(HNMetaDataFiltering.LoadFromXml(tempMDF));
								}
							}
						}
					}
					{
						XmlNodeList HNSList = HNS.GetElementsByTagName("publicationmanipulation");
						if (HNSList != null && HNSList.Count > 0) {
							XmlElement publicationmanipulation = (XmlElement)HNSList.Item(0);
							// The first pdfcreation and the first xslt element under
							// publicationmanipulation set PdfCreation and Xslt.
							HNSList = publicationmanipulation.GetElementsByTagName("pdfcreation");
							if (HNSList != null) {
								XmlElement pdfcreation = (XmlElement)HNSList.Item(0);
								Schema.PdfCreation = HNPdfCreation.LoadFromXml(pdfcreation);
							}
							HNSList = publicationmanipulation.GetElementsByTagName("xslt");
							if (HNSList != null) {
								XmlElement xslt = (XmlElement)HNSList.Item(0);
								Schema.Xslt = HNXslt.LoadFromXml(xslt);
							}
						}
					}
					// false lets the request finish normally instead of aborting the thread.
					Response.Redirect("./HNS_SchemaInformationWebForm.aspx", false);
				} catch (Exception ex) {
					// A loader exception can leave the schema partly filled, so the settings are
					// cleared and the user stays here with the message.
					HNS_ErrorLabel.Text = ex.Message;
					Schema.ClearSettings();
				}
			} else if (doc.DocumentElement.LocalName == "lsm") {
				try {
					XmlElement lsm = (XmlElement)doc.GetElementsByTagName("lsm").Item(0);
					{
						XmlNodeList lsmList = lsm.GetElementsByTagName("structuralmanipulation");
						if (lsmList != null && lsmList.Count > 0) {
							XmlElement structuralmanipulation = (XmlElement)lsmList.Item(0);
							lsmList = structuralmanipulation.GetElementsByTagName("publicationheader");
							if (lsmList != null) {
								XmlElement publicationheader = (XmlElement)lsmList.Item(0);
								Schema.PublicationHeader = HNPublicationHeader.LoadFromXml(publicationheader);
							}
							XmlElement breakerlevel = (XmlElement)lsmList.Item(0);
							if (lsmList != null) {
								lsmList = structuralmanipulation.GetElementsByTagName("breaklevel");
								foreach (XmlElement tempTOC in lsmList) {
									Schema.TableOfContents.Add(HNBreakerLevel.LoadFromXml(tempTOC)); 
								}
							}
							lsmList = structuralmanipulation.GetElementsByTagName("frontmatter");
							if (lsmList != null && lsmList.Count > 0) {
								XmlElement frontmatter = (XmlElement)lsmList.Item(0);
								Schema.FrontMatter = HNFrontMatter.LoadFromXml(frontmatter);
							}
						}
					}
					{
						XmlNodeList lsmList = lsm.GetElementsByTagName("topicmanipulation");
						if (lsmList != null && lsmList.Count > 0) {
							XmlElement topicmanipulation = (XmlElement)lsmList.Item(0);
							lsmList = topicmanipulation.GetElementsByTagName("imagemanagement");
							if (lsmList != null) {
								XmlElement imagemanagement = (XmlElement)lsmList.Item(0);
								Schema.ImageManagement = HNImageManagement.LoadFromXml(imagemanagement);
							}
							lsmList = lsm.GetElementsByTagName("glossarydefinition");
							if (lsmList != null) {
								XmlElement glossarydefinitions = (XmlElement)lsmList.Item(0);
								foreach (XmlElement tempGD in lsmList) {
									Schema.GlossaryDefinitions.Add(HNGlossaryTerm.LoadFromXml(tempGD));
								}
							}
							lsmList = lsm.GetElementsByTagName("contentclassifications");
							if (lsmList != null && lsmList.Count > 0) {
								XmlElement contentclassifications = (XmlElement)lsmList.Item(0);
								lsmList = contentclassifications.GetElementsByTagName("classification");
								foreach (XmlElement tempCC in lsmList) {
									Schema.ContentClassifications.Add(HNContentClassification.LoadFromXml(tempCC));
								}
								lsmList = contentclassifications.GetElementsByTagName("patterntoexclude");
								foreach (XmlElement tempCC in lsmList) {
									Schema.ContentClassifications.Add(HNContentClassification.LoadFromXml(tempCC));
								}
								lsmList = contentclassifications.GetElementsByTagName("formattoexclude");
								foreach (XmlElement tempCC in lsmList) {
									Schema.ContentClassifications.Add(HNContentClassification.LoadFromXml(tempCC));
								}
							}
							lsmList = lsm.GetElementsByTagName("hyperlink");
							if (lsmList != null) {
								XmlElement hyperlinks = (XmlElement)lsmList.Item(0);
								foreach (XmlElement tempHL in lsmList) {
									Schema.HyperlinkDetections.Add(HNHyperlinkDetection.LoadFromXml(tempHL));
								}
							}
						}
					}
					{
						XmlNodeList lsmList = lsm.GetElementsByTagName("metadatamanagement");
						XmlElement metadatamanagement = (XmlElement)lsmList.Item(0);
						if (metadatamanagement != null) {
							lsmList = metadatamanagement.GetElementsByTagName("metadatadefault");
							foreach (XmlElement tempMDD in lsmList) {
								Schema.MetaDataDefaults.Add(HNMetaDataDefault.LoadFromXml(tempMDD)); 
							}
							if (lsmList != null) {
								lsmList = metadatamanagement.GetElementsByTagName("metadatamapping");
								foreach (XmlElement tempMDM in lsmList) {
									Schema.MetaDataMappings.Add(HNMetaDataMapping.LoadFromXml(tempMDM)); 
								}
								if (lsmList != null) {
									lsmList = metadatamanagement.GetElementsByTagName("metadatafiltering");
								}
								foreach (XmlElement tempMDF in lsmList) {
									Schema.MetaDataFilterings.Add(HNMetaDataFiltering.LoadFromXml(tempMDF));
								}
							}
						}
					}
					{
						XmlNodeList lsmList = lsm.GetElementsByTagName("publicationmanipulation");
						if (lsmList != null && lsmList.Count > 0) {
							XmlElement publicationmanipulation = (XmlElement)lsmList.Item(0);
							lsmList = publicationmanipulation.GetElementsByTagName("pdfcreation");
							if (lsmList != null) {
								XmlElement pdfcreation = (XmlElement)lsmList.Item(0);
								Schema.PdfCreation = HNPdfCreation.LoadFromXml(pdfcreation);
							}
							lsmList = publicationmanipulation.GetElementsByTagName("xslt");
							if (lsmList != null) {
								XmlElement xslt = (XmlElement)lsmList.Item(0);
								Schema.Xslt = HNXslt.LoadFromXml(xslt);
							}
						}
					}
					// Reached only when every lsm section loaded without an exception; false lets
					// the request finish normally.
					Response.Redirect("./HNS_SchemaInformationWebForm.aspx", false);
				} catch (Exception ex) {
					HNS_ErrorLabel.Text = ex.Message;
					Schema.ClearSettings();
				}
			}
		}
		#endregion //USER CONTROL EVENTS

		#region DATABASE RELATED
		/// <summary>
		/// Returns "Update" when a row with this name exists, "Insert" when none does, or the
		/// exception message when the query fails; callers branch on these exact strings.
		/// </summary>
		public string FIND_SAME_SCHEMA(string SCHEMA_NAME, SqlConnection sqlConnection, SqlTransaction sqlTransaction) {
			string returnString = "";
			SqlDataReader sqlReader = null;
			try {
				string sqlQuery = "SELECT Top 1 SCHEMA_NAME FROM MI_SCHEMA WHERE SCHEMA_NAME = @SCHEMA_NAME";
				SqlCommand command = new SqlCommand(sqlQuery, sqlConnection);
				command.Parameters.Add("@SCHEMA_NAME", System.Data.SqlDbType.VarChar).Value = SCHEMA_NAME;
				// SqlClient throws if a command runs on a connection with a pending local
				// transaction without being enrolled in it, so the caller's transaction is
				// attached here.
				command.Transaction = sqlTransaction;
				sqlReader = command.ExecuteReader();
				if (sqlReader.Read()) {
					returnString = "Update";
				} else {
					returnString = "Insert";
				}
				sqlReader.Close();
			} catch (Exception ex){
				// The reader is closed before the message is returned, so the connection can still
				// be used to roll back.
				returnString = ex.Message;
				if (sqlReader != null) {
					sqlReader.Close();
				}
			}
			return returnString;
		}

		/// <summary>
		/// Adds one row with the given name and XML inside the caller's transaction and returns
		/// "inserted", or the exception message; commit and rollback are left to the caller.
		/// </summary>
		public string INSERT_MI_SCHEMA(string SCHEMA_NAME, string SCHEMA_DATA, SqlConnection sqlConnection, SqlTransaction sqlTransaction) {
			try {
				command = new SqlCommand();
				command.CommandText = "insert into MI_SCHEMA  (SCHEMA_NAME, SCHEMA_DATA) values (@SCHEMA_NAME, @SCHEMA_DATA)";
				command.Parameters.Clear();	
				command.Parameters.Add("@SCHEMA_NAME", System.Data.SqlDbType.VarChar);
				// The name is sent as VarChar and the serialized schema as NText, which holds long
				// Unicode text.
				command.Parameters.Add("@SCHEMA_DATA", System.Data.SqlDbType.NText); 
				command.Parameters[ "@SCHEMA_NAME"].Value = SCHEMA_NAME;
				command.Parameters[ "@SCHEMA_DATA"].Value = SCHEMA_DATA;
				command.Connection	 = sqlConnection; 
				command.Transaction	 = sqlTransaction;
				// Allows the statement up to 240 seconds before it times out.
				command.CommandTimeout = 240;
				command.ExecuteNonQuery();
				return "inserted";
			} catch (Exception e){
				return e.Message;
			}
		}

		/// <summary>
		/// Replaces the XML of the row with this name inside the caller's transaction; it returns
		/// "updated" even when no row matches, and the caller has already checked that one exists.
		/// </summary>
		public string UPDATE_MI_SCHEMA(string SCHEMA_NAME, string SCHEMA_DATA, SqlConnection sqlConnection, SqlTransaction sqlTransaction) {
			try {
				command = new SqlCommand();
				command.CommandText = "UPDATE MI_SCHEMA SET SCHEMA_DATA = @SCHEMA_DATA WHERE SCHEMA_NAME = @SCHEMA_NAME";
				command.Parameters.Clear();	
				command.Parameters.Add("@SCHEMA_NAME", System.Data.SqlDbType.VarChar);
				command.Parameters.Add("@SCHEMA_DATA", System.Data.SqlDbType.NText); 
				command.Parameters[ "@SCHEMA_NAME"].Value = SCHEMA_NAME;
				command.Parameters[ "@SCHEMA_DATA"].Value = SCHEMA_DATA;
				command.Connection = sqlConnection; 
				command.Transaction = sqlTransaction;
				command.CommandTimeout = 240;
				command.ExecuteNonQuery();
				return "updated";
			} catch (Exception e){
				return e.Message;
			}
		}
		#endregion //DATABASE RELATED

		#region OTHER METHODS 
		/// <summary>
		/// Refills the dropdown from every row of MI_SCHEMA on a separate connection with no
		/// transaction; since there is no ORDER BY, the names come in whatever order the server
		/// returns them.
		/// </summary>
		public void Update_Open_File() {
			string conString = ConfigurationSettings.AppSettings["ConString"];
			SqlConnection sqlConnection = new SqlConnection(conString); 
			sqlConnection.Open();
			string sqlQuery = "SELECT SCHEMA_NAME FROM MI_SCHEMA";
			SqlCommand command = new SqlCommand(sqlQuery, sqlConnection);
			SqlDataReader sqlReader = command.ExecuteReader();
			HNS_MainDropDownList.Items.Clear();
			// The blank first entry means no schema is selected by default, so choosing any name
			// changes the index and raises SelectedIndexChanged.
			HNS_MainDropDownList.Items.Add("");
			while (sqlReader.Read()) {
				HNS_MainDropDownList.Items.Add(sqlReader.GetString(0));
			}
			sqlReader.Close();
			sqlConnection.Close();
		}
		
		/// <summary>
		/// Copies the hosting page's inputs into Schema, or for list pages rebuilds the page's list
		/// box from the schema's collection, and then saves Schema back to the session.
		/// </summary>
		public void Populate_Schema() {
			// Session["Form"] names the hosting page, and this.Page is cast to that form's type;
			// when no case matches, nothing is copied, but the schema is still saved.
			switch (Session["Form"].ToString()) {
				case "HNS_SchemaInformationWebForm":
					HNS_SchemaInformationWebForm schemaInformationForm = (HNS_SchemaInformationWebForm)this.Page;
					Schema.SchemaDescription.SchemaDescription = schemaInformationForm.HNS_SchemaDescriptionTB.Text;
					break;
				case "HNS_PublicationHeaderWebForm":
					HNS_PublicationHeaderWebForm publicationHeaderForm = (HNS_PublicationHeaderWebForm)this.Page;
					Schema.PublicationHeader.AboutDocumentTitle = publicationHeaderForm.HNS_AboutDocumentTitleTextBox.Text;
					break;
				case "HNS_TableOfContentsWebForm":
					HNS_TableOfContentsWebForm tableOfContentsForm = (HNS_TableOfContentsWebForm)this.Page;
					Schema.FrontMatter.FrontMatterTopicTitle = tableOfContentsForm.HNS_TableOfContentsTextBox.Text;
					// The list box is rebuilt from TableOfContents so it shows the schema's
					// breaker levels, one line per level, using each level's ToString.
					tableOfContentsForm.HNS_TableOfContentsListBox.Items.Clear();
					foreach(HNBreakerLevel level in Schema.TableOfContents) {
						tableOfContentsForm.HNS_TableOfContentsListBox.Items.Add(level.ToString());
						// On the cleared list SelectedIndex starts at -1 and rises by one per
						// added item, so with three levels it ends at 2, the last one; the list
						// pages below use the same pattern.
						tableOfContentsForm.HNS_TableOfContentsListBox.SelectedIndex += 1;
					}
					Schema.FrontMatter.FrontMatterTopicTitle = tableOfContentsForm.HNS_TableOfContentsTextBox.Text;
					break;
				case "HNS_ImageManagementWebForm":
					HNS_ImageManagementWebForm imageManagementForm = (HNS_ImageManagementWebForm)this.Page;
					Schema.ImageManagement.ImageMaximumWidth = imageManagementForm.HNS_ImageMaximumWidthTextBox.Text;
					Schema.ImageManagement.ImageResolution = imageManagementForm.HNS_ImageResolutionTextBox.Text;
					// Dropdown values are taken from the text of the selected item, so each of
					// these dropdowns needs a selected item when this runs.
					Schema.ImageManagement.ImagePalette = imageManagementForm.HNS_ImagePaletteDropDownList.SelectedItem.Text;
					Schema.ImageManagement.ImageDithering = imageManagementForm.HNS_ImageDitheringDropDownList.SelectedItem.Text;
					Schema.ImageManagement.ImageBitsPerPixel = imageManagementForm.HNS_ImageBitsPerPixelDropDownList.SelectedItem.Text;
					Schema.ImageManagement.ImageThumbNailsCheck = imageManagementForm.HNS_ThumbNailsCheckBox.Checked;
					Schema.ImageManagement.ImageThumbNailWidth = imageManagementForm.HNS_ThumbNailWidthTextBox.Text;
					Schema.ImageManagement.ImageThumbNailHeight = imageManagementForm.HNS_ThumbNailHeightTextBox.Text;
					Schema.ImageManagement.ImageThumbNailHeight = imageManagementForm.HNS_ThumbNailHeightTextBox.Text;					
					Schema.ImageManagement.UseMetafileCheck = imageManagementForm.HNS_UseMetafileCheckBox.Checked;
					
					break;
				case "HNS_GlossaryDefinitionsWebForm":
					HNS_GlossaryDefinitionsWebForm glossaryDefinitionsForm = (HNS_GlossaryDefinitionsWebForm)this.Page;
					glossaryDefinitionsForm.HNS_GlossaryDefinitionListBox.Items.Clear();
					foreach(HNGlossaryTerm term in Schema.GlossaryDefinitions) {
						glossaryDefinitionsForm.HNS_GlossaryDefinitionListBox.Items.Add(term.ToString());
						glossaryDefinitionsForm.HNS_GlossaryDefinitionListBox.SelectedIndex += 1;
					}
					break;
				case "HNS_ContentClassificationsWebForm":
					HNS_ContentClassificationsWebForm contentClassificationsForm = (HNS_ContentClassificationsWebForm)this.Page;
					contentClassificationsForm.HNS_ContentClassificationListBox.Items.Clear();
					foreach(HNContentClassification contentClass in Schema.ContentClassifications) {
						contentClassificationsForm.HNS_ContentClassificationListBox.Items.Add(contentClass.ToString());
						contentClassificationsForm.HNS_ContentClassificationListBox.SelectedIndex += 1;
					}
					break;
				case "HNS_HyperlinkDetectionWebForm":
					HNS_HyperlinkDetectionWebForm hyperlinkDetectionForm = (HNS_HyperlinkDetectionWebForm)this.Page;
					hyperlinkDetectionForm.HNS_HyperlinkDetectionListBox.Items.Clear();
					foreach(HNHyperlinkDetection link in Schema.HyperlinkDetections) {
						hyperlinkDetectionForm.HNS_HyperlinkDetectionListBox.Items.Add(link.ToString());
						hyperlinkDetectionForm.HNS_HyperlinkDetectionListBox.SelectedIndex += 1;
					}
					break;
				case "HNS_MetaDataDefaultValuesWebForm":
					HNS_MetaDataDefaultValuesWebForm metaDataDefaultValuesForm = (HNS_MetaDataDefaultValuesWebForm)this.Page;
					metaDataDefaultValuesForm.HNS_MetaDataDefaultListBox.Items.Clear();
					foreach(HNMetaDataDefault meta in Schema.MetaDataDefaults) {
						metaDataDefaultValuesForm.HNS_MetaDataDefaultListBox.Items.Add(meta.ToString());
						metaDataDefaultValuesForm.HNS_MetaDataDefaultListBox.SelectedIndex += 1;
					}
					break;
				case "HNS_MetaDataFilteredValuesWebForm":
					HNS_MetaDataFilteredValuesWebForm metaDataFilteredValuesForm = (HNS_MetaDataFilteredValuesWebForm)this.Page;
					metaDataFilteredValuesForm.HNS_MetaDataFilteringListBox.Items.Clear();
					foreach(HNMetaDataFiltering meta in Schema.MetaDataFilterings) {
						metaDataFilteredValuesForm.HNS_MetaDataFilteringListBox.Items.Add(meta.ToString());
						metaDataFilteredValuesForm.HNS_MetaDataFilteringListBox.SelectedIndex += 1;
					}
					break;
				case "HNS_MetaDataMappedValuesWebForm":
					HNS_MetaDataMappedValuesWebForm metaDataMappedValuesForm = (HNS_MetaDataMappedValuesWebForm)this.Page;
					metaDataMappedValuesForm.HNS_MetaDataMappingListBox.Items.Clear();
					foreach(HNMetaDataMapping meta in Schema.MetaDataMappings) {
						metaDataMappedValuesForm.HNS_MetaDataMappingListBox.Items.Add(meta.ToString());
						metaDataMappedValuesForm.HNS_MetaDataMappingListBox.SelectedIndex += 1;
					}
					break;
				case "HNS_PDFCreationWebForm":
					HNS_PDFCreationWebForm pdfCreationForm = (HNS_PDFCreationWebForm)this.Page;
					// The PDF settings copy each dropdown's selected text and each radio button's
					// checked state one for one.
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
					HNS_XSLTWebForm xsltForm = (HNS_XSLTWebForm)this.Page;
					// The XSLT file name is the text of the selected dropdown item.
					Schema.Xslt.Filename = xsltForm.HNS_XSLTDropDownList.SelectedItem.Text;
					break;
			}
			// Written back so that later requests, including the redirect target, read the updated
			// schema from the session.
			Session["Schema"] = Schema;
		}
		#endregion	//OTHER METHODS

	}
}
