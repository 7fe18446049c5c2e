/*
 * Shows and edits one ContentClass element of the field mapping document kept in
 * Session["FieldMappingFile"], and supplies the caption and navigation pieces for that document.
 * Page_Load reads the element id from the query string, sends any element that is not a
 * ContentClass back to the file form, and then builds four collapsible sections whose rows are
 * added by addChildRows. RemoteUpdate is the remote-scripting entry point: it writes one attribute
 * value straight into the session document. AddNavigationTableRows and createTableRow build the
 * navigation rows and their menus, and onNonDefaultNavigationMenuItemClick adds new ContentClass
 * elements. Shared state lives in the session under "FieldMappingFile", "IsEditMode" and
 * "ClipBoard".
 */
namespace HNFieldMappingAdmin
{
	using System;
	using System.Collections.Specialized;
	using System.Diagnostics;
	using System.IO;
	using System.Text;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using DalleMex.AdminManager.WebControls;
	using HNFieldMappingAdmin.Controls;
	using HNFieldMappingAdmin.Model;
	using AMS.Web;
	
	/// <summary>
	/// DalleMex FieldMappingSPSForm class
	/// </summary>
	public class FieldMappingSPSForm : DalleMex.AdminManager.WebControls.Page,ICaptionProvider,INavigationProvider
    {
        /// <summary>
        /// Controls declared for the markup; Page_Load works with its own local snControl, looked
        /// up by FindControl, not with this field.
        /// </summary>
        protected HNFieldMappingAdmin.Controls.SmartNavControl  snControl;
		protected System.Web.UI.WebControls.PlaceHolder         contentsPlaceHolder;
		protected HtmlForm                                      Form1;

        // Private fields
        private HNFieldMappingAdmin.Model.HNElement baseElement;
        /// <summary>
        /// Read from Session["IsEditMode"] in Page_Load and passed to every row and header.
        /// addChildRows also reads it, so it must be set before the first addChildRows call.
        /// </summary>
        private bool isEditMode;
        
        /// <summary>
        /// RemoteUpdate method
        /// </summary>
        /// <param name="elementId">Supplies the element Id</param>
        /// <param name="nodeId">Supplies the node Id</param>
        /// <param name="nodeValue">Supplies the node value</param>
        /// <returns>Returns return value for the client side callback call</returns>
        [AMS.Web.RemoteMethod()]
        public string RemoteUpdate(string elementId, string nodeId, string nodeValue)
        {
            // The session must already hold the document; a remote call arriving without it fails
            // at the SearchById call below.
            HNDocument hnDocument = (HNDocument)Session["FieldMappingFile"];

            // Update the element with the supplied values
            HnTools.IdParts idParts = HnTools.ExtractAttributeIds(nodeId);
            // The node id carries both the element and the attribute: BaseId finds the element in
            // the session document and Extension is the attribute key.
            HNElement hnElement = hnDocument.SearchById(idParts.BaseId);
            // The attribute named by Extension must already exist on the element; no attribute is
            // created here.
            hnElement.Attributes[idParts.Extension].Value = nodeValue;

            // Prepare client side return value as "modified<>id"
            StringBuilder sbReturn = new StringBuilder();
            // IsModified is read after the write, so the first part of the reply reflects this
            // edit together with all earlier ones.
            sbReturn.Append(hnDocument.IsModified ? "changed" : "unchanged");
            // Name and Path are the attributes shown by GetCaptionText and createTableRow, so for
            // them the element id is appended after "<>", giving for example "changed<>" followed
            // by elementId; other attributes return only the status word.
            if ((idParts.Extension == "Name") || (idParts.Extension == "Path"))
            {
                sbReturn.Append("<>").Append(elementId);
            }

            // Return the client side return value
            return sbReturn.ToString();
        }

        /// <summary>
        /// Builds the whole editing form on every request, postbacks included, because the controls
        /// are created dynamically and are not restored from view state.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Required to support remote scripting - must be called first
            if (RemoteScripting.InvokeMethod(this)) 
	        {
                return;
	        }

            string          id;
            HNDocument      hnDocument;
            SmartNavControl snControl;
            
            // Get the relevant element id
            id = Request.QueryString["id"];
            
            // Get the hn document
            hnDocument = (HNDocument)Session["FieldMappingFile"];

            // Select the appropriate element
            baseElement = hnDocument.SearchById(id);
            // Redirecting with endResponse true stops this request, so nothing below runs for
            // elements other than ContentClass.
            if (baseElement.Name != "ContentClass")
                Response.Redirect("FieldMappingFileForm.aspx", true);
            
            // Generate the inline caption client side startup script to maintain server side state settings
            StringBuilder sb = new StringBuilder();
            sb.Append("<script language='javascript' type='text/javascript'>").Append(Environment.NewLine);
            // Exposes the element id to client script as the global rsElementId.
            sb.Append("var rsElementId = '").Append(baseElement.Id).Append("';").Append(Environment.NewLine);
            // UrlEncode leaves apostrophes as they are, and the value sits inside a single-quoted
            // script string, so each ' is replaced with %27 to keep the string intact.
            sb.Append("window.open('Caption.aspx?id=").Append(Server.UrlEncode(id).Replace("'", "%27")).Append("', 'contentsCaption');").Append(Environment.NewLine);
            sb.Append("</script>").Append(Environment.NewLine);
            // Registered under the key "uc"; a second registration with the same key in one
            // request is not emitted again.
            Page.RegisterClientScriptBlock("uc", sb.ToString());
            
            // Get edit mode flag
            isEditMode = (bool)Session["IsEditMode"];

            // Find the navigator control
            snControl = (SmartNavControl)FindControl("snControl");

            // The top section has an empty key. The later sections use "BaseMappings",
            // "ConversionMappings", "CustomMappings" and "MiscMappings", and each key ties a
            // section panel, its header and its pane together.
            string   subKey = "";
            // Create the base IndentStyle and HnSectionPanel
            HnCss indentStyle = new HnCss(HnIndents.Level1, HnStyles.Section1);
            HnSectionPanel sectionPanel = new HnSectionPanel(subKey, indentStyle);
            // Create the base DOCUMENT TABLE and populate with base nodes
            HnTable hnTable = new HnTable(indentStyle);
            // Grid-column rows bracket the content rows of every table. The flag is true for the
            // top table and for the panes, and false for the header tables.
            hnTable.Rows.Add(new HnTableGridCols(indentStyle, true));
            hnTable.Rows.Add(new HnTableRowText(baseElement, "Name", indentStyle, isEditMode));
            hnTable.Rows.Add(new HnTableRowText(baseElement, "Path", indentStyle, isEditMode));
            // The only check box row on the form, for the PublishDrafts attribute, shown with the
            // labels passed here.
            hnTable.Rows.Add(new HnTableRowCheck(baseElement, "PublishDrafts", indentStyle, "Publish", isEditMode, "Drafts", "Drafts", ""));
            hnTable.Rows.Add(new HnTableGridCols(indentStyle, true));
            // Add HnTable to HnSectionPanel
            sectionPanel.Controls.Add(hnTable);
            // Add HnSectionPanel to the parent container
            contentsPlaceHolder.Controls.Add(sectionPanel);

            // Each remaining section follows the same pattern: a Level1 table holding a header row
            // with a twistie, then a Level2 HnPanelPanel whose table holds the child rows.
            indentStyle = new HnCss(HnIndents.Level1, HnStyles.None);
            subKey = "BaseMappings";
            // Create the base HnSectionPanel
            sectionPanel = new HnSectionPanel(subKey, indentStyle);
            // Create the base HnTable
            hnTable = new HnTable(indentStyle);
            hnTable.Rows.Add(new HnTableGridCols(indentStyle, false));
            // Create base row 
            HnTableRowHeader hnTableRowHeader = new HnTableRowHeader(subKey, indentStyle, "Base Mappings", isEditMode, "");
            // Adds the expand and collapse control to the header. The header and the pane below
            // share subKey, which links them.
            hnTableRowHeader.CreateTwistie();
            // Add base row
            hnTable.Rows.Add(hnTableRowHeader);
            // Continue the base rows
            hnTable.Rows.Add(new HnTableGridCols(indentStyle, false));
            // Add HnTable to HnSectionPanel
            sectionPanel.Controls.Add(hnTable);
            // Create the subordinate rows indent style 
            indentStyle = new HnCss(HnIndents.Level2, HnStyles.Panel1);
            // Create the pane HnPanelPanel
            HnPanelPanel hnPanelPanel = new HnPanelPanel(subKey, indentStyle);
            // All four panes create their table under this same literal name.
            hnTable = new HnTable("BaseMappingsPane", indentStyle);
            hnTable.Rows.Add(new HnTableGridCols(indentStyle, true));
            // Add the subordinate rows
            addChildRows("Doc_Type", hnTable);
            // Rows appear in the order of these calls. A name with several matching children adds
            // one row for each child, and a missing name gets a default child.
            addChildRows("Pub_Category", hnTable);
            addChildRows("Pub_Title", hnTable);
            addChildRows("Document_Title", hnTable);
            addChildRows("Language", hnTable);
            addChildRows("Request_Priority", hnTable);
            addChildRows("Request_Publication_Date", hnTable);
            addChildRows("Request_Effective_Date", hnTable);
            addChildRows("Request_Expiration_Date", hnTable);
            addChildRows("Pub_Database_Prod", hnTable);

            hnTable.Rows.Add(new HnTableGridCols(indentStyle, true));
            // Add HnTable to HnPanelPanel
            hnPanelPanel.Controls.Add(hnTable);
            // Add HnPanelPanel to HnSectionPanel
            sectionPanel.Controls.Add(hnPanelPanel);
            // Add HnSectionPanel to the parent container
            contentsPlaceHolder.Controls.Add(sectionPanel);

            /***** ConversionMappings *****/
            indentStyle = new HnCss(HnIndents.Level1, HnStyles.None);
            // Same layout as the base mappings section, filled with the format and option
            // children.
            subKey = "ConversionMappings";
            // Create the base HnSectionPanel
            sectionPanel = new HnSectionPanel(subKey, indentStyle);
            // Create the base HnTable
            hnTable = new HnTable(indentStyle);
            hnTable.Rows.Add(new HnTableGridCols(indentStyle, false));
            // Create base row 
            hnTableRowHeader = new HnTableRowHeader(subKey, indentStyle, "Conversion Mappings", isEditMode, "");
            hnTableRowHeader.CreateTwistie();
            // Add base row
            hnTable.Rows.Add(hnTableRowHeader);
            // Continue the base rows
            hnTable.Rows.Add(new HnTableGridCols(indentStyle, false));
            // Add HnTable to HnSectionPanel
            sectionPanel.Controls.Add(hnTable);
            // Create the subordinate rows indent style 
            indentStyle = new HnCss(HnIndents.Level2, HnStyles.Panel1);
            // Create the pane HnPanelPanel
            hnPanelPanel = new HnPanelPanel(subKey, indentStyle);
            hnTable = new HnTable("BaseMappingsPane", indentStyle);
            hnTable.Rows.Add(new HnTableGridCols(indentStyle, true));
            // Add the subordinate rows
            addChildRows("Source_Format", hnTable);
            addChildRows("Source_Options", hnTable);
            addChildRows("HTML_Format", hnTable);
            addChildRows("HTML_Options", hnTable);
            addChildRows("PDF_Format", hnTable);
            addChildRows("PDFA_Format", hnTable);
            addChildRows("PDF_Options", hnTable);
            addChildRows("FLASH_Format", hnTable);
            addChildRows("FLASH_Options", hnTable);
            addChildRows("AUDIO_Format", hnTable);
            addChildRows("AUDIO_Options", hnTable);
            addChildRows("Transformed_Format", hnTable);
            addChildRows("Transformed_Options", hnTable);
            addChildRows("XSLT_Name", hnTable);
            hnTable.Rows.Add(new HnTableGridCols(indentStyle, true));
            // Add HnTable to HnPanelPanel
            hnPanelPanel.Controls.Add(hnTable);
            // Add HnPanelPanel to HnSectionPanel
            sectionPanel.Controls.Add(hnPanelPanel);
            // Add HnSectionPanel to the parent container
            contentsPlaceHolder.Controls.Add(sectionPanel);

            /***** CustomMappings *****/
            indentStyle = new HnCss(HnIndents.Level1, HnStyles.None);
            // Same layout, filled with the Custom1 to Custom7 and Custom_Date children.
            subKey = "CustomMappings";
            // Create the base HnSectionPanel
            sectionPanel = new HnSectionPanel(subKey, indentStyle);
            // Create the base HnTable
            hnTable = new HnTable(indentStyle);
            hnTable.Rows.Add(new HnTableGridCols(indentStyle, false));
            // Create base row 
            hnTableRowHeader = new HnTableRowHeader(subKey, indentStyle, "Custom Mappings", isEditMode, "");
            hnTableRowHeader.CreateTwistie();
            // Add base row
            hnTable.Rows.Add(hnTableRowHeader);
            // Continue the base rows
            hnTable.Rows.Add(new HnTableGridCols(indentStyle, false));
            // Add HnTable to HnSectionPanel
            sectionPanel.Controls.Add(hnTable);
            // Create the subordinate rows indent style 
            indentStyle = new HnCss(HnIndents.Level2, HnStyles.Panel1);
            // Create the pane HnPanelPanel
            hnPanelPanel = new HnPanelPanel(subKey, indentStyle);
            hnTable = new HnTable("BaseMappingsPane", indentStyle);
            hnTable.Rows.Add(new HnTableGridCols(indentStyle, true));
            // Add the subordinate rows
            addChildRows("Custom1", hnTable);
            addChildRows("Custom2", hnTable);
            addChildRows("Custom3", hnTable);
            addChildRows("Custom4", hnTable);
            addChildRows("Custom5", hnTable);
            addChildRows("Custom6", hnTable);
            addChildRows("Custom7", hnTable);
            addChildRows("Custom_Date", hnTable);
            hnTable.Rows.Add(new HnTableGridCols(indentStyle, true));
            // Add HnTable to HnPanelPanel
            hnPanelPanel.Controls.Add(hnTable);
            // Add HnPanelPanel to HnSectionPanel
            sectionPanel.Controls.Add(hnPanelPanel);
            // Add HnSectionPanel to the parent container
            contentsPlaceHolder.Controls.Add(sectionPanel);

            /***** Miscellaneous *****/
            indentStyle = new HnCss(HnIndents.Level1, HnStyles.None);
            // Same layout, filled with the schema, notification, reader, comment and search
            // children.
            subKey = "MiscMappings";
            // Create the base HnSectionPanel
            sectionPanel = new HnSectionPanel(subKey, indentStyle);
            // Create the base HnTable
            hnTable = new HnTable(indentStyle);
            hnTable.Rows.Add(new HnTableGridCols(indentStyle, false));
            // Create base row 
            hnTableRowHeader = new HnTableRowHeader(subKey, indentStyle, "Miscellaneous Mappings", isEditMode, "");
            hnTableRowHeader.CreateTwistie();
            // Add base row
            hnTable.Rows.Add(hnTableRowHeader);
            // Continue the base rows
            hnTable.Rows.Add(new HnTableGridCols(indentStyle, false));
            // Add HnTable to HnSectionPanel
            sectionPanel.Controls.Add(hnTable);
            // Create the subordinate rows indent style 
            indentStyle = new HnCss(HnIndents.Level2, HnStyles.Panel1);
            // Create the pane HnPanelPanel
            hnPanelPanel = new HnPanelPanel(subKey, indentStyle);
            hnTable = new HnTable("BaseMappingsPane", indentStyle);
            hnTable.Rows.Add(new HnTableGridCols(indentStyle, true));
            // Add the subordinate rows
            addChildRows("Schema_Name", hnTable);
            addChildRows("Notification_Email_App", hnTable);
            addChildRows("Notification_Email_Prod", hnTable);
            addChildRows("Publication_Readers", hnTable);
            addChildRows("Comment", hnTable);
            addChildRows("Search_Data", hnTable);
            addChildRows("Taxonomy_Data", hnTable);
            hnTable.Rows.Add(new HnTableGridCols(indentStyle, true));
            // Add HnTable to HnPanelPanel
            hnPanelPanel.Controls.Add(hnTable);
            // Add HnPanelPanel to HnSectionPanel
            sectionPanel.Controls.Add(hnPanelPanel);
            // Add HnSectionPanel to the parent container
            contentsPlaceHolder.Controls.Add(sectionPanel);
        }

		/// <summary>
		/// Adds one text row to hnTable for every child of baseElement named childName, each row
		/// editing that child's DmsFieldname attribute. It relies on baseElement and isEditMode
		/// having been set in Page_Load.
		/// </summary>
		private void addChildRows(string childName, HnTable hnTable)
		{
            // Add named child rows of the arg element
            HNElement[] children = baseElement.GetAllChildrenByName(childName);
            // Just in case - make sure there is at least one by creating a default
            if (children.Length == 0)
            {
                // The default child gets an empty DmsFieldname and is added to baseElement itself,
                // so just viewing the page can add elements to the session document.
                HNElement element = new HNElement(childName, baseElement);
                element.Attributes.Add(new HNAttribute("DmsFieldname", false, ""));
                baseElement.AddChild(element);
                children = new HNElement[] { element };
            }
   			for (int i = 0, count = children.Length; i < count; i++)
			{
                HNElement element = children[i];
                // hnTable.Css is used so that each row takes the pane's Level2 indent style, and
                // the child's element name serves as the row label.
                hnTable.Rows.Add(new HnTableRowText(element, "DmsFieldname", hnTable.Css, element.Name, isEditMode));
			}
		}

		#region Web Form Designer generated code

		/// <summary>
		/// InitializeComponent must run before base.OnInit.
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
		}
		#endregion

        #region ICaptionProvider Members

        /// <summary>
        /// Example: a ContentClass with Name "A" and Path "B" gives "ContentClass 'A' in 'B'"; an
        /// empty or missing attribute drops its part. Configuration gives "Configuration", and any
        /// other element name gives a non-breaking space so the caption is never empty.
        /// </summary>
        public string GetCaptionText(HNElement hnElement)
        {
            string caption = "&nbsp;";
            switch (hnElement.Name)
            { 
                case "Configuration" :
                    caption = "Configuration";
                    break;
                case "ContentClass" :
                    string  name = (hnElement.Attributes["Name"] != null ? 
                                    hnElement.Attributes["Name"].Value : "");
                    string  path = (hnElement.Attributes["Path"] != null ? 
                                    hnElement.Attributes["Path"].Value : "");
                    StringBuilder   sb = new StringBuilder();
                    sb.Append("ContentClass");
                    if (name != "")
                        sb.Append(" '").Append(name).Append("'");
                    if (path != "")
                        sb.Append(" in '").Append(path).Append("'");
                    caption = sb.ToString();
                    break;
            }
            return caption;
        }
        
        /// <summary>
        /// Only ContentClass elements get an enable check box in the caption.
        /// </summary>
        public bool DisplayCaptionEnableCheck(HNElement hnElement)
        {
            return hnElement.Name == "ContentClass";
        }

        /// <summary>
        /// The caption has no menu, so its click handler below is null as well.
        /// </summary>
        public HnMenu CreateCaptionMenu(HNElement hnElement)
        {
            return null;
        }

        public HnMenuItemClickEventHandler OnCaptionMenuItemClick
        {
            get { return null; }
        }

        /// <summary>
        /// Raised by onNonDefaultNavigationMenuItemClick after a new ContentClass has been added,
        /// when a listener is attached.
        /// </summary>
        public event System.EventHandler RequiresRefreshEventHandler;

        #endregion

        #region INavigationProvider Members

        /// <summary>
        /// Adds a "File Information" row and then one row per ContentClass child of the root. It
        /// returns the two menus so they can be rendered: menu for the file row and lMenu for the
        /// ContentClass rows.
        /// </summary>
        public HnMenu[] AddNavigationTableRows(Table table, HNDocument hnDocument)
        {
            string              hnId;
			TableRow            r;
            TableCell           c;
            Table               t;
            TableRow            tr;
            TableCell           tc;
            HtmlGenericControl  span;
            HtmlButton          button;
            HtmlImage           img;
            HtmlAnchor          a;
            HnMenu              menu = new HnMenu("cMenu", new string[] {"New ContentClass"});
            HnMenu              lMenu = new HnMenu("ccMenu", new string[] {"Move Up", "Move Down", "Copy", "Paste Before", "Paste After", "Remove"});
            
            HNElement   hnNode = (HNElement)Session["ClipBoard"];
            // Pasting is offered only when the clipboard holds an element whose XPath is exactly
            // /Configuration/ContentClass; an empty clipboard counts as not pasteable.
            bool    isPasteable = (hnNode == null || hnNode.XPath != "/Configuration/ContentClass" ? false : true);
            
            // Add L1 nav Sections
            hnId = hnDocument.FilePath.GetHashCode().ToString("x");
            // hnId is the file path's hash code in lowercase hex (a hash of 255 gives "ff"), and
            // it names both this row and its menu button.
            r = new TableRow();
            r.ID = HnTools.GetTableRowId(hnId);
            c = new TableCell(); c.CssClass = "NavL1"; 
            t = new Table(); t.CellSpacing = 0; t.CellPadding = 0; t.Width = Unit.Percentage(100);
            tr = new TableRow(); tr.CssClass = "NavL1";
            tc = new TableCell(); tc.CssClass = "NavL1Menu"; tc.Width = Unit.Percentage(1); tc.VerticalAlign = VerticalAlign.Top;
            span = new HtmlGenericControl("span"); span.Attributes["class"] = "Nav1Menu";
            button = new HtmlButton(); button.ID = hnId + "MenuButton"; button.Attributes["class"] = "Menu"; 
            // No item names are passed to the file-level menu.
            button.Attributes["onclick"] = menu.GetMenuShowReference(hnId, new string[0]); button.Attributes["onblur"] = menu.GetMenuHideReference();
            img = new HtmlImage(); img.Src = "images/L1MenuIcon.png"; img.Border = 0;
            button.Controls.Add(img); 
            span.Controls.Add(button); 
            tc.Controls.Add(span); tr.Cells.Add(tc); 
            tc = new TableCell(); tc.CssClass = "NavL1Label"; tc.Width = Unit.Percentage(99); 
            span = new HtmlGenericControl("span"); a = new HtmlAnchor(); 
            span.Attributes["class"] = "Nav1Link"; 
            // Opens the file information form in the "contents" frame.
            a.Attributes["class"] = "NavL1E"; a.HRef = "FieldMappingFileForm.aspx"; a.Target = "contents";
            a.Controls.Add(new LiteralControl("File Information"));
            span.Controls.Add(a); tc.Controls.Add(span); tr.Cells.Add(tc);
            t.Rows.Add(tr); c.Controls.Add(t); r.Cells.Add(c);    
            table.Rows.Add(r);

            // ContentClass rows are added in document order after the file row.
            HNElement[]     hnElements = hnDocument.RootElement.GetAllChildrenByName("ContentClass");
            StringCollection itemNames = new StringCollection();
            string          hideReference = lMenu.GetMenuHideReference();
            string          showReference;
            for (int i = 0, count = hnElements.Length; i < count; i++)
            {
                // The list is reused across iterations, so it is cleared for each row.
                itemNames.Clear();
                // itemNames names the items that do not apply to this row. For example, with count
                // 3 and i 1 it holds only the two paste items, and only when nothing pasteable is
                // on the clipboard; with count 1 it holds Move Up, Move Down and Remove as well.
                if (i == 0) itemNames.Add("Move Up");
                if (i == (count-1)) itemNames.Add("Move Down");
                if (!isPasteable) itemNames.AddRange(new string[] {"Paste Before", "Paste After"});
                if (count == 1) itemNames.Add("Remove");
                showReference = lMenu.GetMenuShowReference(hnElements[i].Id, itemNames);
                table.Rows.Add(createTableRow(hnElements[i], showReference, hideReference));
            }

            return new HnMenu[] {menu, lMenu};
        }

        /// <summary>
        /// Wraps onNonDefaultNavigationMenuItemClick as the handler for navigation menu clicks.
        /// </summary>
        public HnMenuItemClickEventHandler OnNonDefaultNavigationMenuItemClick
        {
            get { return new HnMenuItemClickEventHandler(onNonDefaultNavigationMenuItemClick); }
        }
        
        #endregion

        /// <summary>
        /// Builds one navigation row for a ContentClass. The row id comes from the element id, the
        /// button opens the menu through menuShowRef, and the link reloads this page for that
        /// element.
        /// </summary>
        private TableRow createTableRow(HNElement hnElement, string menuShowRef, string menuHideRef)
        {
			TableRow            r = new TableRow();
            TableCell           lc;
            Table               t;
            TableRow            tr;
            TableCell           tc;
            HtmlGenericControl  span;
            HtmlButton          button;
            HtmlImage           img;
            HtmlAnchor          a;
            
            r.ID = HnTools.GetTableRowId(hnElement.Id);
            lc = new TableCell(); lc.CssClass = "NavL2"; 
            t = new Table(); t.CellSpacing = 0; t.CellPadding = 0; t.Width = Unit.Percentage(100);
            tr = new TableRow(); tr.CssClass = "NavL2";
            tc = new TableCell(); tc.CssClass = "NavL2Menu"; tc.Width = Unit.Percentage(1); tc.VerticalAlign = VerticalAlign.Top;
            span = new HtmlGenericControl("span"); span.Attributes["class"] = "NavL2Menu";
            button = new HtmlButton(); button.ID = hnElement.Id + "MenuButton"; button.Attributes["class"] = "Menu";
            button.Attributes["onclick"] = menuShowRef; button.Attributes["onblur"] = menuHideRef;
            img = new HtmlImage(); img.Src = "images/L2MenuIcon.png"; img.Border = 0;
            button.Controls.Add(img); 
            span.Controls.Add(button); 
            tc.Controls.Add(span); tr.Cells.Add(tc); 
            tc = new TableCell(); tc.CssClass = "NavL2Label"; tc.Width = Unit.Percentage(99); 
            span = new HtmlGenericControl("span"); a = new HtmlAnchor(); 
            span.Attributes["class"] = "NavL2Link"; 
            // The link class ends in "E" for enabled elements and "D" for disabled ones.
            a.Attributes["class"] = "NavL2" + (hnElement.IsEnabled ? "E" : "D"); 
            // The id in this link is what Page_Load later reads from the query string.
            a.HRef = String.Format("FieldMappingSPSForm.aspx?id={0}", hnElement.Id); a.Target = "contents";
            // Create the link text
            string  path = (hnElement.Attributes["Path"] != null ? Server.HtmlEncode(hnElement.Attributes["Path"].Value).Replace(":", ":<wbr>") : "");
            string  name = (hnElement.Attributes["Name"] != null ? Server.HtmlEncode(hnElement.Attributes["Name"].Value) : "");
            StringBuilder   sb = new StringBuilder();
            // The link shows the path before the name, the reverse of the order GetCaptionText
            // uses.
            sb.Append("<span class='spsNavCC'>ContentClass</span>");
            if (path != "")
                sb.Append("<span class='spsNavCCP'>'").Append(path).Append("'</span>");
            if (name != "")
                sb.Append("<span class='spsNavCCN'>'").Append(name).Append("'</span>");
            a.Controls.Add(new LiteralControl(sb.ToString()));
            // Add the anchor
            span.Controls.Add(a); tc.Controls.Add(span); tr.Cells.Add(tc);
            t.Rows.Add(tr); lc.Controls.Add(t); r.Cells.Add(lc);

            return r;
        }

        /// <summary>
        /// Handles clicks on the navigation menus. Nothing happens when the session holds no
        /// document.
        /// </summary>
        private void onNonDefaultNavigationMenuItemClick(object sender, HnMenuItemClickEventInfo info)
        {
            HNDocument hnDocument = (HNDocument)Session["FieldMappingFile"];
            if (hnDocument == null) 
                return;

            // Get the id information from the source
            HnTools.ExtractAttributeIds(info.SourceId);
            
            // Process the menu selection
            switch (info.MenuItem)
            {
                // Only "New ContentClass" is acted on; all other menu items fall through without
                // any effect.
                case "New ContentClass"	:
                    HNElement   hnElement = new HNElement("ContentClass", hnDocument.RootElement);
                    // The refresh is raised only when AddChild reports success and a listener is
                    // attached.
                    if (hnDocument.RootElement.AddChild(hnElement) && RequiresRefreshEventHandler != null) 
                        RequiresRefreshEventHandler(this, new EventArgs());
                    break;
            }
        }
	    
   }
}
