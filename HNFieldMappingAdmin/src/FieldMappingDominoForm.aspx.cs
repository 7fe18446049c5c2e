/*
 * Renders an admin page for editing the field-mapping document that Session holds under
 * "FieldMappingFile", and applies single-attribute edits sent back to it. On a normal request,
 * Page_Load takes the document's root element and makes sure it has a MainTopic, SubTopic,
 * AboutTopic, NativeHtmlTopic, PdfTopic and SourceTopic child, creating any that are missing. For
 * each topic it builds a header section and a hidden panel of editable rows. Those rows cover the
 * shared publication fields and then that topic's own fields, and addChildRows creates any missing
 * field element as well. Remote-scripting calls are sent to RemoteUpdate before any of this runs.
 * The class also supplies a fixed caption and two navigation rows through ICaptionProvider and
 * INavigationProvider, and turns navigation menu clicks into a refresh event.
 */
using System;
using HNFieldMappingAdmin.Controls;
using HNFieldMappingAdmin.Model;
using DalleMex.AdminManager.WebControls;
using System.Text;

namespace HNFieldMappingAdmin
{

	/// <summary>
	/// Page_Load and RemoteUpdate both cast Session["FieldMappingFile"] to HNDocument with no null
	/// check, so a missing document ends in a NullReferenceException. Page_Load also unboxes
	/// Session["IsEditMode"] as a bool, which throws if that key was never set.
	/// </summary>
	public class FieldMappingDominoForm : Page, ICaptionProvider, INavigationProvider
	{
		protected SmartNavControl snControl;
		protected System.Web.UI.WebControls.PlaceHolder contentsPlaceHolder;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
	
		/// <summary>
		/// Holds the root of the session document and is set on every Page_Load. The six topic
		/// elements are looked up under it and, when missing, created directly beneath it.
		/// </summary>
		private HNElement dominoElement;

		/// <summary>
		/// Copied from Session["IsEditMode"] on each load and passed into every header and text
		/// row, including those built in addChildRows, so that helper must only run after the flag
		/// has been read.
		/// </summary>
		private bool isEditMode;

		#region AMS.Web.RemoteScripting Methods
		/// <summary>
		/// Handles a remote-scripting call rather than a page build. nodeId names one attribute of
		/// one element: HnTools.ExtractAttributeIds splits it into BaseId, which is used to find
		/// the element anywhere in the session document, and Extension, which is used as the name
		/// of the attribute whose value is overwritten with nodeValue.
		/// </summary>
		[AMS.Web.RemoteMethod()]
		public string RemoteUpdate(string elementId, string nodeId, string nodeValue) 
		{
			HNDocument hnDocument = (HNDocument)Session["FieldMappingFile"];
			HnTools.IdParts ids = HnTools.ExtractAttributeIds(nodeId);
			HNElement element = hnDocument.SearchById(ids.BaseId);
			element.Attributes[ids.Extension].Value = nodeValue;

			StringBuilder sb = new StringBuilder();
			// The reply starts with the document's modified state after the write, so an edit that
			// leaves IsModified false still answers "unchanged".
			sb.Append(hnDocument.IsModified ? "changed" : "unchanged");
			// Only Name and Path edits extend the reply. For example, editing Name with elementId
			// "abc" on a modified document returns "changed<>abc", while editing any other
			// attribute returns just "changed".
			if (ids.Extension == "Name" || ids.Extension == "Path" ) 
			{
				sb.Append("<>").Append(elementId);
			}
			return sb.ToString();
		}
		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent is empty, so this override only keeps the usual order of running it
		/// before base.OnInit.
		/// </summary>
		override protected void OnInit(System.EventArgs e)
		{

			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{	
		}
		#endregion


		#region Page Events
		/// <summary>
		/// Builds the page from scratch on every request that is not a remote call: first a client
		/// script block, then six topic sections added to contentsPlaceHolder. Missing topic and
		/// field elements are added to the session document while the page is built, so simply
		/// viewing the page can add elements to that document.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// When InvokeMethod handled the request as a remote call and returned true, the page
			// stops here. RemoteUpdate then runs without building any of the controls below.
			if (AMS.Web.RemoteScripting.InvokeMethod(this))
				return;

			// The id query value is used only in the caption window's URL. The topics shown always
			// come from the document root, not from this id.
			string dominoFormId = Request.QueryString["id"];
			// access file from Session
			HNDocument hnDocument = (HNDocument)Session["FieldMappingFile"];
			dominoElement = hnDocument.RootElement;
			// if element wasn't found, go back to main FieldMappingFileForm
			if (dominoElement == null)
				Response.Redirect("FieldMappingFileForm.aspx", true);
			StringBuilder sb = new StringBuilder();
			sb.Append("<script language='javascript' type='text/javascript'>").Append(Environment.NewLine);
			// define current element Id for Client side use
			sb.Append("var rsElementId = '").Append(dominoElement.Id).Append("';").Append(Environment.NewLine);
			// UrlEncode returns null for a null input, which is why the null check follows. With
			// no id in the query string, the script opens "Caption.aspx?id=" with an empty value.
			string encodedFormId = System.Web.HttpUtility.UrlEncode(dominoFormId);
			if (encodedFormId != null)
				encodedFormId = encodedFormId.Replace("'", "%27");
			sb.Append("window.open('Caption.aspx?id=").Append(encodedFormId).Append("', 'contentsCaption');").Append(Environment.NewLine);
			sb.Append("</script>").Append(Environment.NewLine);
			// The block is registered under the key "uc". ASP.NET ignores a second client script
			// block registered with the same key on this page.
			Page.RegisterClientScriptBlock("uc", sb.ToString());

			// get editmode from session
			isEditMode = (bool)Session["IsEditMode"];
			SmartNavControl fieldsNavControl = (SmartNavControl) FindControl("snControl");

			// Only the first MainTopic child is used, and any further ones are neither shown nor
			// changed. When there is none, one is created and attached to the root, so the section
			// below always has an element to bind.
			HNElement[] mainTopicElements = dominoElement.GetAllChildrenByName("MainTopic");
			HNElement mainTopicElement = null;
			if (mainTopicElements.Length == 0) 
			{
				mainTopicElement = new HNElement("MainTopic", dominoElement);
				dominoElement.AddChild(mainTopicElement);
			}
			else 
			{
				mainTopicElement = mainTopicElements[0];
			}
			HnCss css = new HnCss(HnIndents.Indent1, HnStyles.Normal);

			HnSectionPanel hnMainTopicSectionSetup;
			HnPanelPanel hnMainTopicPanelSetup;
		
			// The topic element's id keys both the header section and the hidden panel, which ties
			// the two to the same element. Every later topic repeats this pattern.
			string formId = mainTopicElement.Id;
			css = new HnCss(HnIndents.Indent1, HnStyles.Normal);

			hnMainTopicSectionSetup = new HnSectionPanel(formId, css);

			HnTable mainTopicSectionHnTable = new HnTable(css);
			mainTopicSectionHnTable.Rows.Add(new HnTableGridCols(css, false));
			HnTableRowHeader hnRowHeader = new HnTableRowHeader(formId, css, "MainTopic Mappings", isEditMode, "");
			hnRowHeader.CreateTwistie();
			mainTopicSectionHnTable.Rows.Add(hnRowHeader);
			// mainTopic Attributes Panel: Formname
			mainTopicSectionHnTable.Rows.Add(new HnTableGridCols(css, false));
			hnMainTopicSectionSetup.Controls.Add(mainTopicSectionHnTable);

			// The field panel uses Indent2 with the Hidden flag, so its rows start hidden. Because
			// it is added to the section's Controls after the header table, it renders beneath the
			// header.
			css = new HnCss(HnIndents.Indent2, (HnStyles.Normal | HnStyles.Hidden));
			hnMainTopicPanelSetup = new HnPanelPanel(formId, css);

			HnTable mainTopicPanelHnTable = new HnTable(css);
			mainTopicPanelHnTable.Rows.Add(new HnTableGridCols(css, true));
			// The first editable row binds the topic's own Formname attribute. Separators then
			// divide it from the shared publication fields, and those from the topic-specific
			// fields.
			mainTopicPanelHnTable.Rows.Add(new HnTableRowText(mainTopicElement, "Formname", css, isEditMode));
			// mainTopicElements visual elements
			mainTopicPanelHnTable.Rows.Add(new HnTableRowSeparator(css));
			// Rows follow array order, and each field goes through addChildRows, which may create
			// the field element. For MainTopic this gives 1 Formname row, then 37 publication
			// rows, then 13 topic rows, so 51 text rows in all.
			for (int i = 0, len = generalPublicationFields.Length; i < len; i++) 
			{
				addChildRows(mainTopicElement, generalPublicationFields[i], mainTopicPanelHnTable);
			}
			mainTopicPanelHnTable.Rows.Add(new HnTableRowSeparator(css));
			for (int i = 0, len = mainTopicFields.Length; i < len; i++ ) 
			{
				addChildRows(mainTopicElement, mainTopicFields[i], mainTopicPanelHnTable);
			}
			mainTopicPanelHnTable.Rows.Add(new HnTableGridCols(css, true));
			hnMainTopicPanelSetup.Controls.Add(mainTopicPanelHnTable);
			hnMainTopicSectionSetup.Controls.Add(hnMainTopicPanelSetup);

			// Sections are appended in the order MainTopic, SubTopic, AboutTopic, NativeHtmlTopic,
			// PdfTopic, SourceTopic, and they render in that order.
			contentsPlaceHolder.Controls.Add(hnMainTopicSectionSetup);

			// SubTopic and the four topics after it repeat the MainTopic steps exactly. Only the
			// element name, the header text and the topic-specific field array differ.
			HNElement[] subTopicElements = dominoElement.GetAllChildrenByName("SubTopic");
			HNElement subTopicElement = null;
			if (subTopicElements.Length == 0) 
			{
				subTopicElement = new HNElement("SubTopic", dominoElement);
				dominoElement.AddChild(subTopicElement);
			}
			else 
			{
				subTopicElement = subTopicElements[0];
			}

			HnSectionPanel hnFormSubTopicSectionSetup;
			HnPanelPanel hnSubTopicPanelSetup;
		
			formId = subTopicElement.Id;
			css = new HnCss(HnIndents.Indent1, HnStyles.Normal);

			hnFormSubTopicSectionSetup = new HnSectionPanel(formId, css);

			HnTable formSubTopicSectionHnTable = new HnTable(css);
			formSubTopicSectionHnTable.Rows.Add(new HnTableGridCols(css, false));
			hnRowHeader = new HnTableRowHeader(formId,  css, "SubTopic Mappings", isEditMode, "");
			hnRowHeader.CreateTwistie();
			formSubTopicSectionHnTable.Rows.Add(hnRowHeader);
			// subTopic Attributes Panel: Formname
			formSubTopicSectionHnTable.Rows.Add(new HnTableGridCols(css, false));
			hnFormSubTopicSectionSetup.Controls.Add(formSubTopicSectionHnTable);

			css = new HnCss(HnIndents.Indent2, (HnStyles.Normal | HnStyles.Hidden));
			hnSubTopicPanelSetup = new HnPanelPanel(formId, css);

			HnTable formSubTopicPanelHnTable = new HnTable(css);
			formSubTopicPanelHnTable.Rows.Add(new HnTableGridCols(css, true));
			formSubTopicPanelHnTable.Rows.Add(new HnTableRowText(subTopicElement, "Formname", css, isEditMode));
			// subTopicElements visual elements
			formSubTopicPanelHnTable.Rows.Add(new HnTableRowSeparator(css));
			for (int i = 0, len = generalPublicationFields.Length; i < len; i++) 
			{
				addChildRows(subTopicElement, generalPublicationFields[i], formSubTopicPanelHnTable);
			}
			formSubTopicPanelHnTable.Rows.Add(new HnTableRowSeparator(css));
			for (int i = 0, len = subTopicFields.Length; i < len; i++ ) 
			{
				addChildRows(subTopicElement, subTopicFields[i], formSubTopicPanelHnTable);
			}
			formSubTopicPanelHnTable.Rows.Add(new HnTableGridCols(css, true));
			hnSubTopicPanelSetup.Controls.Add(formSubTopicPanelHnTable);
			hnFormSubTopicSectionSetup.Controls.Add(hnSubTopicPanelSetup);

			contentsPlaceHolder.Controls.Add(hnFormSubTopicSectionSetup);

			HNElement[] aboutTopicElements = dominoElement.GetAllChildrenByName("AboutTopic");
			HNElement aboutTopicElement = null;
			if (aboutTopicElements.Length == 0) 
			{
				aboutTopicElement = new HNElement("AboutTopic", dominoElement);
				dominoElement.AddChild(aboutTopicElement);
			}
			else 
			{
				aboutTopicElement = aboutTopicElements[0];
			}

			HnSectionPanel hnFormAboutTopicSectionSetup;
			HnPanelPanel hnAboutTopicPanelSetup;
		
			formId = aboutTopicElement.Id;
			css = new HnCss(HnIndents.Indent1, HnStyles.Normal);

			hnFormAboutTopicSectionSetup = new HnSectionPanel(formId, css);

			HnTable formAboutTopicSectionHnTable = new HnTable(css);
			formAboutTopicSectionHnTable.Rows.Add(new HnTableGridCols(css, false));
			hnRowHeader = new HnTableRowHeader(formId,  css, "AboutTopic Mappings", isEditMode, "");
			hnRowHeader.CreateTwistie();
			formAboutTopicSectionHnTable.Rows.Add(hnRowHeader);
			// aboutTopic Attributes Panel: Formname
			formAboutTopicSectionHnTable.Rows.Add(new HnTableGridCols(css, false));
			hnFormAboutTopicSectionSetup.Controls.Add(formAboutTopicSectionHnTable);

			css = new HnCss(HnIndents.Indent2, (HnStyles.Normal | HnStyles.Hidden));
			hnAboutTopicPanelSetup = new HnPanelPanel(formId, css);

			HnTable formAboutTopicPanelHnTable = new HnTable(css);
			formAboutTopicPanelHnTable.Rows.Add(new HnTableGridCols(css, true));
			formAboutTopicPanelHnTable.Rows.Add(new HnTableRowText(aboutTopicElement, "Formname", css, isEditMode));
			// aboutTopicElements visual elements
			formAboutTopicPanelHnTable.Rows.Add(new HnTableRowSeparator(css));

			for (int i = 0, len = generalPublicationFields.Length; i < len; i++) 
			{
				addChildRows(aboutTopicElement, generalPublicationFields[i], formAboutTopicPanelHnTable);
			}
			formAboutTopicPanelHnTable.Rows.Add(new HnTableRowSeparator(css));
			// AboutTopic's list has 11 names against MainTopic's 13, so its panel has two fewer
			// field rows.
			for (int i = 0, len = aboutTopicFields.Length; i < len; i++ ) 
			{
				addChildRows(aboutTopicElement, aboutTopicFields[i], formAboutTopicPanelHnTable);
			}
			formAboutTopicPanelHnTable.Rows.Add(new HnTableGridCols(css, true));
			hnAboutTopicPanelSetup.Controls.Add(formAboutTopicPanelHnTable);
			hnFormAboutTopicSectionSetup.Controls.Add(hnAboutTopicPanelSetup);

			contentsPlaceHolder.Controls.Add(hnFormAboutTopicSectionSetup);

			HNElement[] nativeHtmlTopicElements = dominoElement.GetAllChildrenByName("NativeHtmlTopic");
			HNElement nativeHtmlTopicElement = null;
			if (nativeHtmlTopicElements.Length == 0) 
			{
				nativeHtmlTopicElement = new HNElement("NativeHtmlTopic", dominoElement);
				dominoElement.AddChild(nativeHtmlTopicElement);
			}
			else 
			{
				nativeHtmlTopicElement = nativeHtmlTopicElements[0];
			}

			HnSectionPanel hnFormNativeHtmlTopicSectionSetup;
			HnPanelPanel hnNativeHtmlTopicPanelSetup;
		
			formId = nativeHtmlTopicElement.Id;
			css = new HnCss(HnIndents.Indent1, HnStyles.Normal);

			hnFormNativeHtmlTopicSectionSetup = new HnSectionPanel(formId, css);

			HnTable formNativeHtmlTopicSectionHnTable = new HnTable(css);
			formNativeHtmlTopicSectionHnTable.Rows.Add(new HnTableGridCols(css, false));
			hnRowHeader = new HnTableRowHeader(formId,  css, "NativeHtmlTopic Mappings", isEditMode, "");
			hnRowHeader.CreateTwistie();
			formNativeHtmlTopicSectionHnTable.Rows.Add(hnRowHeader);
			// nativeHtmlTopic Attributes Panel: Formname
			formNativeHtmlTopicSectionHnTable.Rows.Add(new HnTableGridCols(css, false));
			hnFormNativeHtmlTopicSectionSetup.Controls.Add(formNativeHtmlTopicSectionHnTable);

			css = new HnCss(HnIndents.Indent2, (HnStyles.Normal | HnStyles.Hidden));
			hnNativeHtmlTopicPanelSetup = new HnPanelPanel(formId, css);

			HnTable formNativeHtmlTopicPanelHnTable = new HnTable(css);
			formNativeHtmlTopicPanelHnTable.Rows.Add(new HnTableGridCols(css, true));
			formNativeHtmlTopicPanelHnTable.Rows.Add(new HnTableRowText(nativeHtmlTopicElement, "Formname", css, isEditMode));
			// nativeHtmlTopicElements visual elements
			formNativeHtmlTopicPanelHnTable.Rows.Add(new HnTableRowSeparator(css));

			for (int i = 0, len = generalPublicationFields.Length; i < len; i++) 
			{
				addChildRows(nativeHtmlTopicElement, generalPublicationFields[i], formNativeHtmlTopicPanelHnTable);
			}
			formNativeHtmlTopicPanelHnTable.Rows.Add(new HnTableRowSeparator(css));
			// After the shared publication fields, NativeHtmlTopic adds only MainHTMLFile and
			// Attachment.
			for (int i = 0, len = nativeHtmlTopicFields.Length; i < len; i++ ) 
			{
				addChildRows(nativeHtmlTopicElement, nativeHtmlTopicFields[i], formNativeHtmlTopicPanelHnTable);
			}
			formNativeHtmlTopicPanelHnTable.Rows.Add(new HnTableGridCols(css, true));
			hnNativeHtmlTopicPanelSetup.Controls.Add(formNativeHtmlTopicPanelHnTable);
			hnFormNativeHtmlTopicSectionSetup.Controls.Add(hnNativeHtmlTopicPanelSetup);

			contentsPlaceHolder.Controls.Add(hnFormNativeHtmlTopicSectionSetup);

			HNElement[] pdfTopicElements = dominoElement.GetAllChildrenByName("PdfTopic");
			HNElement pdfTopicElement = null;
			if (pdfTopicElements.Length == 0) 
			{
				pdfTopicElement = new HNElement("PdfTopic", dominoElement);
				dominoElement.AddChild(pdfTopicElement);
			}
			else 
			{
				pdfTopicElement = pdfTopicElements[0];
			}

			HnSectionPanel hnFormPdfTopicSectionSetup;
			HnPanelPanel hnPdfTopicPanelSetup;
		
			formId = pdfTopicElement.Id;
			css = new HnCss(HnIndents.Indent1, HnStyles.Normal);

			hnFormPdfTopicSectionSetup = new HnSectionPanel(formId, css);

			HnTable formPdfTopicSectionHnTable = new HnTable(css);
			formPdfTopicSectionHnTable.Rows.Add(new HnTableGridCols(css, false));
			hnRowHeader = new HnTableRowHeader(formId,  css, "PdfTopic Mappings", isEditMode, "");
			hnRowHeader.CreateTwistie();
			formPdfTopicSectionHnTable.Rows.Add(hnRowHeader);
			// pdfTopic Attributes Panel: Formname
			formPdfTopicSectionHnTable.Rows.Add(new HnTableGridCols(css, false));
			hnFormPdfTopicSectionSetup.Controls.Add(formPdfTopicSectionHnTable);

			css = new HnCss(HnIndents.Indent2, (HnStyles.Normal | HnStyles.Hidden));
			hnPdfTopicPanelSetup = new HnPanelPanel(formId, css);

			HnTable formPdfTopicPanelHnTable = new HnTable(css);
			formPdfTopicPanelHnTable.Rows.Add(new HnTableGridCols(css, true));
			formPdfTopicPanelHnTable.Rows.Add(new HnTableRowText(pdfTopicElement, "Formname", css, isEditMode));
			// pdfTopicElements visual elements
			formPdfTopicPanelHnTable.Rows.Add(new HnTableRowSeparator(css));
			for (int i = 0, len = generalPublicationFields.Length; i < len; i++) 
			{
				addChildRows(pdfTopicElement, generalPublicationFields[i], formPdfTopicPanelHnTable);
			}
			formPdfTopicPanelHnTable.Rows.Add(new HnTableRowSeparator(css));
			// PdfTopic and SourceTopic use identical three-name lists, so their panels match row
			// for row.
			for (int i = 0, len = pdfTopicFields.Length; i < len; i++ ) 
			{
				addChildRows(pdfTopicElement, pdfTopicFields[i], formPdfTopicPanelHnTable);
			}
			formPdfTopicPanelHnTable.Rows.Add(new HnTableGridCols(css, true));
			hnPdfTopicPanelSetup.Controls.Add(formPdfTopicPanelHnTable);
			hnFormPdfTopicSectionSetup.Controls.Add(hnPdfTopicPanelSetup);

			contentsPlaceHolder.Controls.Add(hnFormPdfTopicSectionSetup);

			HNElement[] sourceTopicElements = dominoElement.GetAllChildrenByName("SourceTopic");
			HNElement sourceTopicElement = null;
			if (sourceTopicElements.Length == 0) 
			{
				sourceTopicElement = new HNElement("SourceTopic", dominoElement);
				dominoElement.AddChild(sourceTopicElement);
			}
			else 
			{
				sourceTopicElement = sourceTopicElements[0];
			}

			HnSectionPanel hnFormSourceTopicSectionSetup;
			HnPanelPanel hnSourceTopicPanelSetup;
		
			formId = sourceTopicElement.Id;
			css = new HnCss(HnIndents.Indent1, HnStyles.Normal);

			hnFormSourceTopicSectionSetup = new HnSectionPanel(formId, css);

			HnTable formSourceTopicSectionHnTable = new HnTable(css);
			formSourceTopicSectionHnTable.Rows.Add(new HnTableGridCols(css, false));
			hnRowHeader = new HnTableRowHeader(formId,  css, "SourceTopic Mappings", isEditMode, "");
			hnRowHeader.CreateTwistie();
			formSourceTopicSectionHnTable.Rows.Add(hnRowHeader);
			// sourceTopic Attributes Panel: Formname
			formSourceTopicSectionHnTable.Rows.Add(new HnTableGridCols(css, false));
			hnFormSourceTopicSectionSetup.Controls.Add(formSourceTopicSectionHnTable);

			css = new HnCss(HnIndents.Indent2, (HnStyles.Normal | HnStyles.Hidden));
			hnSourceTopicPanelSetup = new HnPanelPanel(formId, css);

			HnTable formSourceTopicPanelHnTable = new HnTable(css);
			formSourceTopicPanelHnTable.Rows.Add(new HnTableGridCols(css, true));
			formSourceTopicPanelHnTable.Rows.Add(new HnTableRowText(sourceTopicElement, "Formname", css, isEditMode));
			// sourceTopicElements visual elements
			formSourceTopicPanelHnTable.Rows.Add(new HnTableRowSeparator(css));
			for (int i = 0, len = generalPublicationFields.Length; i < len; i++) 
			{
				addChildRows(sourceTopicElement, generalPublicationFields[i], formSourceTopicPanelHnTable);
			}
			formSourceTopicPanelHnTable.Rows.Add(new HnTableRowSeparator(css));
			for (int i = 0, len = sourceTopicFields.Length; i < len; i++ ) 
			{
				addChildRows(sourceTopicElement, sourceTopicFields[i], formSourceTopicPanelHnTable);
			}
			formSourceTopicPanelHnTable.Rows.Add(new HnTableGridCols(css, true));
			hnSourceTopicPanelSetup.Controls.Add(formSourceTopicPanelHnTable);
			hnFormSourceTopicSectionSetup.Controls.Add(hnSourceTopicPanelSetup);

			contentsPlaceHolder.Controls.Add(hnFormSourceTopicSectionSetup);
		}
		
		/// <summary>
		/// Finds the first child of topicElement named childName, or creates one with an empty
		/// Fieldname attribute when none exists. It then appends one text row bound to that child's
		/// Fieldname attribute, labelled with the child's name and styled with the table's Css.
		/// Only newly created children get the attribute added, and an existing child is bound as
		/// found. A name listed twice, as Custom5 is in generalPublicationFields, yields two rows
		/// on the same element, because the second call finds the child the first call created.
		/// </summary>
		private void addChildRows(HNElement topicElement, string childName, HnTable hnTable) 
		{
			HNElement[] fieldMapElements = topicElement.GetAllChildrenByName(childName);
			HNElement fieldMapElement = null;
			if (fieldMapElements.Length == 0) 
			{
				fieldMapElement = new HNElement(childName, topicElement);
				// The empty value gives the new row an attribute to bind to and edit.
				fieldMapElement.Attributes.Add(new HNAttribute("Fieldname", false, ""));
				topicElement.AddChild(fieldMapElement);
			}
			else 
			{
				fieldMapElement = fieldMapElements[0];
			}
			hnTable.Rows.Add(new HnTableRowText(fieldMapElement, "Fieldname", hnTable.Css, fieldMapElement.Name, isEditMode));
		}
		#endregion

		
		#region ICaptionProvider Members

		/// <summary>
		/// Returns the same caption for every element, including null, because the argument is
		/// never read.
		/// </summary>
		public string GetCaptionText(HNElement hnElement)
		{
			return "Field Mappings";
		}

		/// <summary>
		/// Returns false for every element, whatever is passed in.
		/// </summary>
		public bool DisplayCaptionEnableCheck(HNElement hnElement)
		{
			return false;
		}

		// no CaptionMenu here , but overriden Methods are required
		public HnMenu CreateCaptionMenu(HNElement hnElement)
		{
			return null;
		}

		// no CaptionMenu here , but overriden Methods are required
		public HnMenuItemClickEventHandler OnCaptionMenuItemClick
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Raised only from onNonDefaultNavigationMenuItemClick below. Nothing in this class
		/// subscribes to it.
		/// </summary>
		public event System.EventHandler RequiresRefreshEventHandler;

		#endregion

		#region INavigationProvider Members

		/// <summary>
		/// Appends two rows to table: a level-1 "File Information" link to
		/// FieldMappingFileForm.aspx, and a level-2 "Field Mappings" link to this page. Both links
		/// open in the frame named contents. Each row holds one cell containing a one-row inner
		/// table, with a 1% icon cell showing a no-menu image and a 99% label cell holding the
		/// link. Neither row gets a menu, so an empty HnMenu array is returned rather than null.
		/// </summary>
		public HnMenu[] AddNavigationTableRows(System.Web.UI.WebControls.Table table, HNDocument hnDocument)
		{
			// Display File Information Link
			String id = hnDocument.FilePath.GetHashCode().ToString("x");
			System.Web.UI.WebControls.TableRow row = new System.Web.UI.WebControls.TableRow();
			row.ID = HnTools.GetTableRowId(id);
			System.Web.UI.WebControls.TableCell cell = new System.Web.UI.WebControls.TableCell();
			cell.CssClass = "NavL1";

			System.Web.UI.WebControls.Table innerTable;
			System.Web.UI.WebControls.TableRow innerRow;
			System.Web.UI.WebControls.TableCell innerCell;

			innerTable = new System.Web.UI.WebControls.Table();
			innerTable.CellSpacing = 0;
			innerTable.CellPadding = 0;
			innerTable.Width = System.Web.UI.WebControls.Unit.Percentage(100);
			innerRow = new System.Web.UI.WebControls.TableRow();
			innerRow.CssClass = "NavL1";

			innerCell = new System.Web.UI.WebControls.TableCell();
			innerCell.CssClass = "NavL1Menu";
			innerCell.Width = System.Web.UI.WebControls.Unit.Percentage(1);
			innerCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;

			System.Web.UI.HtmlControls.HtmlGenericControl span = new System.Web.UI.HtmlControls.HtmlGenericControl("span");
			span.Attributes["class"] = "Nav1NoMenu";
			System.Web.UI.HtmlControls.HtmlImage img = new System.Web.UI.HtmlControls.HtmlImage();
			img.Src = "images/L1NoMenuIcon.png";
			img.Border = 0;
			span.Controls.Add(img);
			
			innerCell.Controls.Add(span);
			innerRow.Cells.Add(innerCell);
			innerCell = new System.Web.UI.WebControls.TableCell();
			innerCell.CssClass = "NavL1Label";
			innerCell.Width = System.Web.UI.WebControls.Unit.Percentage(99);

			span = new System.Web.UI.HtmlControls.HtmlGenericControl("span");
			System.Web.UI.HtmlControls.HtmlAnchor anchor;
			span.Attributes["class"] = "Nav1Link";
			anchor = new System.Web.UI.HtmlControls.HtmlAnchor();
			anchor.Attributes["class"] = "NavL1E";
			anchor.HRef = "FieldMappingFileForm.aspx";
			anchor.Target = "contents";
			anchor.Controls.Add(new System.Web.UI.LiteralControl("File Information"));
			span.Controls.Add(anchor);
			innerCell.Controls.Add(span);
			innerRow.Cells.Add(innerCell);

			innerTable.Rows.Add(innerRow);
			cell.Controls.Add(innerTable);

			row.Cells.Add(cell);
			table.Rows.Add(row);

			// The second row is keyed by the root element's id, the same id Page_Load writes into
			// rsElementId.
			id = hnDocument.RootElement.Id;
			row = new System.Web.UI.WebControls.TableRow();
			row.ID = HnTools.GetTableRowId(id);
			cell = new System.Web.UI.WebControls.TableCell();
			cell.CssClass = "NavL2";

			innerTable = new System.Web.UI.WebControls.Table();
			innerTable.CellSpacing = 0;
			innerTable.CellPadding = 0;
			innerTable.Width = System.Web.UI.WebControls.Unit.Percentage(100);
			innerRow = new System.Web.UI.WebControls.TableRow();
			innerRow.CssClass = "NavL2";

			innerCell = new System.Web.UI.WebControls.TableCell();
			innerCell.CssClass = "NavL2Menu";
			innerCell.Width = System.Web.UI.WebControls.Unit.Percentage(1);
			innerCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
			
			span = new System.Web.UI.HtmlControls.HtmlGenericControl("span");
			span.Attributes["class"] = "Nav2NoMenu";
			img = new System.Web.UI.HtmlControls.HtmlImage();
			img.Src = "images/L2NoMenuIcon.png";
			img.Border = 0;
			span.Controls.Add(img);
			
			innerCell.Controls.Add(span);
			innerRow.Cells.Add(innerCell);
			innerCell = new System.Web.UI.WebControls.TableCell();
			innerCell.CssClass = "NavL2Label";
			innerCell.Width = System.Web.UI.WebControls.Unit.Percentage(99);

			span = new System.Web.UI.HtmlControls.HtmlGenericControl("span");
			anchor = new System.Web.UI.HtmlControls.HtmlAnchor();
			span.Attributes["class"] = "Nav2Link";
			anchor.Attributes["class"] = "NavL2E";
			// This link carries no id query string, so the page it loads gets a null id and opens
			// the caption with an empty one.
			anchor.HRef = "FieldMappingDominoForm.aspx";
			anchor.Target = "contents";
			anchor.Controls.Add(new System.Web.UI.LiteralControl("Field Mappings"));
			span.Controls.Add(anchor);
			innerCell.Controls.Add(span);
			innerRow.Cells.Add(innerCell);

			innerTable.Rows.Add(innerRow);
			cell.Controls.Add(innerTable);

			row.Cells.Add(cell);
			table.Rows.Add(row);

			return (new HnMenu[0]);
		}

		/// <summary>
		/// Supplies the private handler below as the delegate for navigation menu clicks.
		/// </summary>
		public HnMenuItemClickEventHandler OnNonDefaultNavigationMenuItemClick
		{
			get
			{
				return onNonDefaultNavigationMenuItemClick;
			}
		}

		/// <summary>
		/// Ignores which item was clicked and only forwards a refresh to any
		/// RequiresRefreshEventHandler subscribers. The null check skips raising the event when
		/// there are none.
		/// </summary>
		private void onNonDefaultNavigationMenuItemClick(object sender, HnMenuItemClickEventInfo info)
		{
			if (RequiresRefreshEventHandler != null)
				RequiresRefreshEventHandler(this, System.EventArgs.Empty);
		}

		#endregion

		/// <summary>
		/// Publication field names that are rendered, in this order, in all six topic panels after
		/// the Formname row. The array has 37 entries but 36 distinct names, because Custom5
		/// appears twice.
		/// </summary>
		private string[] generalPublicationFields = {
			"Pub_Unid",
			"Pub_Id",
			"Doc_Id",
			"Folder_Id",
			"Effective",
			"Audience",
			"Pub_Category",
			"Pub_Title",
			"Document_Title",
			"Display_Version",
			"Folder_Path",
			"Language",
			"Comment",
			"Last_Mod_Date",
			"Last_Mod_By",
			"Last_Approval_Date",
			"Last_Approver",
			"Url_MasterIndex",
			"Url_Dms",
			"Publication_Date",
			"Effective_Date",
			"Expiration_Date",
			"Doc_Type",
			"Notification_Email_App",
			"Notification_Email_Prod",
			"THPS_Format",
			"Custom1",
			"Custom2",
			"Custom3",
			"Custom4",
			"Custom5",
			"Custom5",
			"Custom6",
			"Custom7",
			"Custom_Date",
			"Reader",
			"Approver",
		};
		private string[] generalTopicFields = {
			"Doc_Heading",
			"Doc_Sorter_Heading",
			"Doc_Number",
			"Document_PreviousId",
			"Document_NextId",
		};
		/// <summary>
		/// Thirteen field names for the MainTopic panel, rendered after the publication fields.
		/// </summary>
		private string[] mainTopicFields = {
			"Doc_Children",
			"Doc_Level",
			"Content",
			"Index",
			"TransformMode",
			"AppHnxml_Content",
			"Hnxml_Content",
			"Transformed_Content",
			"Attachment",
			"FirstTransformedTopicId",
			"LastTransformedTopicId",
			"BookmarkName",
			"BookmarkValue",
		};
		/// <summary>
		/// Holds the same 13 names, in the same order, as mainTopicFields.
		/// </summary>
		private string[] subTopicFields = {
			"Doc_Children",
			"Doc_Level",
			"Content",
			"Index",
			"TransformMode",
			"AppHnxml_Content",
			"Hnxml_Content",
			"Transformed_Content",
			"Attachment",
			"FirstTransformedTopicId",
			"LastTransformedTopicId",
			"BookmarkName",
			"BookmarkValue",
		};
		/// <summary>
		/// Matches mainTopicFields except that TransformMode and AppHnxml_Content are left out.
		/// </summary>
		private string[] aboutTopicFields = {
			"Doc_Children",
			"Doc_Level",
			"Content",
			"Index",
			"Hnxml_Content",
			"Transformed_Content",
			"Attachment",
			"FirstTransformedTopicId",
			"LastTransformedTopicId",
			"BookmarkName",
			"BookmarkValue",
		};
		/// <summary>
		/// NativeHtmlTopic's two fields, shown after the publication fields.
		/// </summary>
		private string[] nativeHtmlTopicFields = {
			"MainHTMLFile", 
			"Attachment",
		};
		/// <summary>
		/// PdfTopic's three attachment fields. SourceTopic uses the same three names in the same
		/// order.
		/// </summary>
		private string[] pdfTopicFields = {
			"Attachment", 
			"Attachment_Name", 
			"Attachment_Size",
		};
		private string[] sourceTopicFields = {
			"Attachment", 
			"Attachment_Name", 
			"Attachment_Size",
		};
	

	}

}
