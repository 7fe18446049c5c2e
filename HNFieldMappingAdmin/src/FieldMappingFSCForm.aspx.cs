/*
 * ASP.NET page that edits the field-mapping document kept in session under "FieldMappingFile".
 * Page_Load builds a tree of collapsible sections: a Publication section with four fixed groups of
 * named child elements, creating any that are missing, and an Additional section that lists Single
 * and Multi mappings as editable rows. Value edits arrive through RemoteUpdate, a remote-scripting
 * call that writes into the session document and answers with a short status string. Menu clicks
 * on Additional rows go to onMenuItemClick, which adds, moves or removes elements, then reruns
 * prepareAdditional (reorder and regroup) before refreshing the affected panel. The page also
 * supplies a fixed caption and two navigation rows through its provider interfaces.
 */
namespace HNFieldMappingAdmin
{
    using System;
    using System.IO;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using AMS.Web;
    using DalleMex.AdminManager;
    using DalleMex.AdminManager.WebControls;
    using HNFieldMappingAdmin.Model;
    using HNFieldMappingAdmin.Controls;

    public partial class FieldMappingFSCForm : DalleMex.AdminManager.WebControls.Page, ICaptionProvider, INavigationProvider
    {
        /// <summary>
        /// Session document loaded by Page_Load; onMenuItemClick does nothing while it is null.
        /// </summary>
        private HNDocument hnDocument;
        /// <summary>
        /// Root element of the document; a null root sends the user back to the file page.
        /// </summary>
        private HNElement configurationElement;
        private HNElement publicationElement;
        /// <summary>
        /// Parent of every Single and Multi mapping; Page_Load creates it when the document has
        /// none.
        /// </summary>
        private HNElement additionalElement;
        /// <summary>
        /// Element held in Session["ClipBoard"], or null when nothing has been copied.
        /// </summary>
        private HNElement copiedElement;
        private string copiedElementParentXPath;
        private string copiedElementXPath;
        /// <summary>
        /// Maps each Multi Name to the ids of all Multi elements that carry it, in document order;
        /// rebuilt by prepareAdditional and read by refreshAdditionalMultis and the Move and Remove
        /// handlers, so it goes stale after any change until prepareAdditional runs again.
        /// </summary>
        private NameValueCollection additionalChildIds;
        /// <summary>
        /// Panels and headers are kept in fields so the refresh methods can rebuild them after a
        /// menu action in the same request.
        /// </summary>
        private HnPanelPanel additionalSinglePanelPanel;
        private HnPanelPanel additionalMultiPanelPanel;
        private HnTableRowHeader additionalSingleTableRowHeader;
        private HnTableRowHeader additionalMultiTableRowHeader;
        /// <summary>
        /// Four menus, each recreated on every load: one on the section headers, one per Single
        /// row, one per Multi group and one per Multi value row.
        /// </summary>
        private HnMenu additionalMenu;
        private HnMenu additionalSingleMenu;
        private HnMenu additionalMultiMenu;
        private HnMenu additionalMultiValueMenu;
        /// <summary>
        /// Copied from Session["IsEditMode"] and handed to every row and header the page builds.
        /// </summary>
        private bool isEditMode;

        /// <summary>
        /// Called from client script to store one edited value; it reads the document from session
        /// because Page_Load returns before setting the hnDocument field when a remote method is
        /// invoked.
        /// </summary>
        [AMS.Web.RemoteMethod()]
        public string RemoteUpdate(string elementId, string nodeId, string nodeValue)
        {
            HNDocument hnDocument = (HNDocument)Session["FieldMappingFile"];
            // Splits the client node id into the id of the owning element and an extension naming
            // the attribute; an empty extension means the element's own text.
            HnTools.IdParts idParts = HnTools.ExtractAttributeIds(nodeId);
            HNElement updatedElement = hnDocument.SearchById(idParts.BaseId);
            // The Name is captured before any write, so if this edit renames a Multi, the sibling
            // loop below still matches the siblings by their old name.
            string baseName = (updatedElement.Name == "Multi") ? updatedElement.Attributes["Name"].Value : "";
            
            // Element text branch: the edit replaces the element's inner text.
            if (idParts.Extension == "")
            { // this is an element
                updatedElement.InnerText = nodeValue;
                if (updatedElement.Name == "Multi")
                { // find siblings of the same name
                    HNElement[] mults = updatedElement.parentNode.GetAllChildrenByName("Multi");
    
                    for (int i=0, n=mults.Length; i<n; i++)
                    {
                        HNElement multElem = mults[i];
                        if (multElem.Attributes["Name"].Value == baseName && multElem.Attributes[idParts.Extension] != null)
                        {
                            multElem.Attributes[idParts.Extension].Value = nodeValue;
                        }
                    }
                }
            }
            else
            { // this is an attribute
                // Attribute branch: the edit replaces the attribute named by the extension.
                updatedElement.Attributes[idParts.Extension].Value = nodeValue;
                // Every Multi element that shares the group's Name gets the same value, so a group
                // stays consistent. Example: renaming group "a" to "b" sets the edited element,
                // then each sibling still named "a" is renamed to "b" too.
                if (updatedElement.Name == "Multi")
                { // find siblings of the same name
                    HNElement[] mults = updatedElement.parentNode.GetAllChildrenByName("Multi");
    
                    for (int i = 0, n = mults.Length; i < n; i++)
                    {
                        HNElement multElem = mults[i];
                        if (multElem.Attributes["Name"].Value == baseName)
                        {
                            multElem.Attributes[idParts.Extension].Value = nodeValue;
                        }
                    }
                }
            }

            // The response is "changed" or "unchanged", optionally followed by "<>"-separated
            // pairs of a client element id and the new text to show there.
            System.Text.StringBuilder responseString = new System.Text.StringBuilder();
            // IsModified is read after the write, so the first edit of a clean document already
            // returns "changed".
            responseString.Append((hnDocument.IsModified) ? "changed" : "unchanged");
			// Only header labels need live updating; for any other path just the status word is
			// returned.
			switch (updatedElement.XPath)
			{
				// For a Single, a new Name goes to the header's left label and new text to its
				// info area. Example: renaming a Single to "foo" answers "changed<>" + label id +
				// "<>foo".
				case "/Configuration/Additional/Single":
					switch (idParts.Extension)
					{
						case "Name":
						    responseString.Append("<>").Append(HnTools.GetTableRowHeaderLeftLabelId(updatedElement.Id)).Append("<>").Append(nodeValue);
							break;
						case "":
						    responseString.Append("<>").Append(HnTools.GetTableRowHeaderInfoId(updatedElement.Id)).Append("<>").Append(nodeValue);
							break;
						default:
							break;
					}
					break;
				// A Multi header shows only the Name, so only Name edits are echoed back.
				case "/Configuration/Additional/Multi":
					switch (idParts.Extension)
					{
						case "Name":
						    responseString.Append("<>").Append(HnTools.GetTableRowHeaderLeftLabelId(updatedElement.Id)).Append("<>").Append(nodeValue);
							break;
						default:
							break;
					}
					break;
				default:
					break;
			}
			return responseString.ToString();
        }

    	/// <summary>
    	/// Builds every control on each request, so dynamically created menus exist again on
    	/// postback and their click events can be raised.
    	/// </summary>
    	protected void Page_Load(object sender, EventArgs e)
    	{
			// A remote-scripting request is served here and no page controls are built.
			if (RemoteScripting.InvokeMethod(this)) return;

            // the document is stored in session
            hnDocument = (HNDocument)Session["FieldMappingFile"];
            configurationElement = (hnDocument == null) ? null : hnDocument.RootElement;
            // Without a loaded document there is nothing to edit, so the user is redirected to the
            // file selection page.
            if (configurationElement == null)
            {
                Response.Redirect("FieldMappingFileForm.aspx", true);
                return;
            }

            // The clipboard content only decides which Paste entries appear in the row menus.
            copiedElement = (HNElement)Session["ClipBoard"];
            copiedElementParentXPath = (copiedElement == null) ? "<none>" : (copiedElement.ParentNode == null) ? 
                "<none>" : copiedElement.ParentNode.XPath;
            copiedElementXPath = (copiedElement == null) ? "<none>" : copiedElement.ParentNode.XPath;

            // Emits a client script that stores the root id in rsElementId and opens the caption
            // page for it in the "contentsCaption" frame.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("<script language='javascript' type='text/javascript'>").Append(Environment.NewLine);
            sb.Append("var rsElementId = '").Append(configurationElement.Id).Append("';").Append(Environment.NewLine);
            sb.Append("window.open('Caption.aspx?id=").Append(configurationElement.Id).Append("', 'contentsCaption');").Append(Environment.NewLine);
            sb.Append("</script>").Append(Environment.NewLine);
            Page.RegisterClientScriptBlock("uc", sb.ToString());

            // Unboxing cast: throws if the session has no "IsEditMode" value.
            isEditMode = (bool)Session["IsEditMode"];

            // The navigation control records which sections are expanded; new and moved items are
            // expanded through it.
            SmartNavControl snC = (SmartNavControl)FindControl("snControl");
            // Every menu reports clicks to onMenuItemClick, which switches on the item text, so
            // the item strings here must match the case labels there.
            HnMenu aMenu = additionalMenu = new HnMenu("aMenu", new string[] { "New Mapping" });
			aMenu.MenuItemClick += new HnMenuItemClickEventHandler(onMenuItemClick);
			contentsPlaceHolder.Controls.Add(aMenu);

			HnMenu asMenu = additionalSingleMenu = new HnMenu("asMenu", new string[] { "Move Up", "Move Down", "Remove" });
			asMenu.MenuItemClick += new HnMenuItemClickEventHandler(onMenuItemClick);
			contentsPlaceHolder.Controls.Add(asMenu);

			HnMenu amMenu = additionalMultiMenu = new HnMenu("amMenu", new string[] { "New Value", "Move Up", "Move Down", "Remove" });
			amMenu.MenuItemClick += new HnMenuItemClickEventHandler(onMenuItemClick);
			contentsPlaceHolder.Controls.Add(amMenu);

			HnMenu amvMenu = additionalMultiValueMenu = new HnMenu("amvMenu", new string[] { "Remove" });
			amvMenu.MenuItemClick += new HnMenuItemClickEventHandler(onMenuItemClick);
			contentsPlaceHolder.Controls.Add(amvMenu);
			
            ////////////////////////////////////////////
            // Publication
            HNElement[] publicationEs = configurationElement.GetAllChildrenByName("Publication");
            // If several Publication elements exist only the first is shown; a missing one is
            // created and appended to the root.
            if (publicationEs.Length == 0)
            {
                publicationElement = new HNElement("Publication", configurationElement);
                configurationElement.AddChild(publicationElement);
            }
            else
            {
                publicationElement = publicationEs[0];
            }
            string navElementId = publicationElement.Id;
            // Sections are expanded only on first load, so postbacks do not reopen sections the
            // user has closed.
            if (!IsPostBack)
            {
                snC.AppendExpandedSection(navElementId);
            }
            // A section is a header table with a twistie above a panel carrying the same id; the
            // twistie toggles that panel.
            HnCss pubCss = new HnCss(HnIndents.Level1, HnStyles.Default);
            HnSectionPanel rSec = new HnSectionPanel(navElementId, pubCss);
            HnTable rTable = new HnTable(pubCss);
            rTable.Rows.Add(new HnTableGridCols(pubCss, false));
            HnTableRowHeader rHeader = new HnTableRowHeader(navElementId, pubCss, "Publication", isEditMode, "");
            rHeader.CreateTwistie();
            rTable.Rows.Add(rHeader);
            rTable.Rows.Add(new HnTableGridCols(pubCss, false));
            rSec.Controls.Add(rTable);

            HnCss headCss = new HnCss(HnIndents.Level2, HnStyles.AttributeSection);
            HnPanelPanel hpp = new HnPanelPanel(navElementId, headCss);
            // Group ids such as "BaseMappings" are fixed strings rather than element ids, so these
            // groups exist only in the page, not in the document.
            string navElementIdC = "BaseMappings";
            HnCss childCss = new HnCss(HnIndents.Level2, HnStyles.Group);
            HnSectionPanel rSecC = new HnSectionPanel(navElementIdC, childCss);
            HnTable rTableC = new HnTable(childCss);
            rTableC.Rows.Add(new HnTableGridCols(childCss, false));
            HnTableRowHeader rHeaderC = new HnTableRowHeader(navElementIdC, childCss, "Base Mappings", isEditMode, "");
            rHeaderC.CreateTwistie();
            rTableC.Rows.Add(rHeaderC);
            rTableC.Rows.Add(new HnTableGridCols(childCss, false));
            rSecC.Controls.Add(rTableC);

            // The inner table holds one text row per Publication child; grid rows frame it at top
            // and bottom.
            HnCss mapCss = new HnCss(HnIndents.Level2, HnStyles.AttributeSection);
            HnPanelPanel mapHpp = new HnPanelPanel(navElementIdC, mapCss);
            HnTable mapRTable = new HnTable(navElementIdC, mapCss);
            mapRTable.Rows.Add(new HnTableGridCols(mapCss, true));

            // The order of these calls sets the row order on screen; each call also creates the
            // child if the document lacks it.
            addPublicationChildRows("Doc_Type", mapRTable);
            addPublicationChildRows("Pub_Category", mapRTable);
            addPublicationChildRows("Pub_Title", mapRTable);
            addPublicationChildRows("Document_Title", mapRTable);
            addPublicationChildRows("Language", mapRTable);
            addPublicationChildRows("Request_Priority", mapRTable);
            addPublicationChildRows("Request_Publication_Date", mapRTable);
            addPublicationChildRows("Request_Effective_Date", mapRTable);
            addPublicationChildRows("Request_Expiration_Date", mapRTable);
            addPublicationChildRows("Pub_Database_Prod", mapRTable);
            
            mapRTable.Rows.Add(new HnTableGridCols(mapCss, true));
            mapHpp.Controls.Add(mapRTable);
            rSecC.Controls.Add(mapHpp);
            hpp.Controls.Add(rSecC);

            // The conversion, custom and miscellaneous groups repeat the same section pattern with
            // their own child names.
            navElementIdC = "ConversionMappings";
            childCss = new HnCss(HnIndents.Level2, HnStyles.Group);
            rSecC = new HnSectionPanel(navElementIdC, childCss);
            rTableC = new HnTable(childCss);
            rTableC.Rows.Add(new HnTableGridCols(childCss, false));
            rHeaderC = new HnTableRowHeader(navElementIdC, childCss, "Conversion Mappings", isEditMode, "");
            rHeaderC.CreateTwistie();
            rTableC.Rows.Add(rHeaderC);
            rTableC.Rows.Add(new HnTableGridCols(childCss, false));
            rSecC.Controls.Add(rTableC);

			mapCss = new HnCss(HnIndents.Level2, HnStyles.AttributeSection);
			mapHpp = new HnPanelPanel(navElementIdC, mapCss);
			mapRTable = new HnTable(navElementIdC, mapCss);
			mapRTable.Rows.Add(new HnTableGridCols(mapCss, true));

			// Format and option children for each output kind, plus the XSLT name.
			addPublicationChildRows("Source_Format", mapRTable);
			addPublicationChildRows("Source_Options", mapRTable);
			addPublicationChildRows("HTML_Format", mapRTable);
			addPublicationChildRows("HTML_Options", mapRTable);
			addPublicationChildRows("PDF_Format", mapRTable);
			addPublicationChildRows("PDFA_Format", mapRTable);
			addPublicationChildRows("PDF_Options", mapRTable);
            addPublicationChildRows("Flash_Format", mapRTable);
            addPublicationChildRows("Flash_Options", mapRTable);
            addPublicationChildRows("Audio_Format", mapRTable);
            addPublicationChildRows("Audio_Options", mapRTable);
            addPublicationChildRows("Transformed_Format", mapRTable);
            addPublicationChildRows("Transformed_Options", mapRTable);
            addPublicationChildRows("XSLT_Name", mapRTable);

			mapRTable.Rows.Add(new HnTableGridCols(mapCss, true));
			mapHpp.Controls.Add(mapRTable);
			rSecC.Controls.Add(mapHpp);
			hpp.Controls.Add(rSecC);

            // Custom1 to Custom7 and Custom_Date are shown as plain text rows like the other
            // mappings.
            navElementIdC = "CustomMappings";
            childCss = new HnCss(HnIndents.Level2, HnStyles.Group);
            rSecC = new HnSectionPanel(navElementIdC, childCss);
            rTableC = new HnTable(childCss);
            rTableC.Rows.Add(new HnTableGridCols(childCss, false));
            rHeaderC = new HnTableRowHeader(navElementIdC, childCss, "Custom Mappings", isEditMode, "");
            rHeaderC.CreateTwistie();
            rTableC.Rows.Add(rHeaderC);
            rTableC.Rows.Add(new HnTableGridCols(childCss, false));
            rSecC.Controls.Add(rTableC);

			mapCss = new HnCss(HnIndents.Level2, HnStyles.AttributeSection);
			mapHpp = new HnPanelPanel(navElementIdC, mapCss);
			mapRTable = new HnTable(navElementIdC, mapCss);
			mapRTable.Rows.Add(new HnTableGridCols(mapCss, true));

			addPublicationChildRows("Custom1", mapRTable);
			addPublicationChildRows("Custom2", mapRTable);
			addPublicationChildRows("Custom3", mapRTable);
			addPublicationChildRows("Custom4", mapRTable);
			addPublicationChildRows("Custom5", mapRTable);
			addPublicationChildRows("Custom6", mapRTable);
			addPublicationChildRows("Custom7", mapRTable);
			addPublicationChildRows("Custom_Date", mapRTable);

			mapRTable.Rows.Add(new HnTableGridCols(mapCss, true));
			mapHpp.Controls.Add(mapRTable);
			rSecC.Controls.Add(mapHpp);
			hpp.Controls.Add(rSecC);

            // Schema, notification, reader, comment, search and taxonomy children.
            navElementIdC = "MiscMappings";
            childCss = new HnCss(HnIndents.Level2, HnStyles.Group);
            rSecC = new HnSectionPanel(navElementIdC, childCss);
            rTableC = new HnTable(childCss);
            rTableC.Rows.Add(new HnTableGridCols(childCss, false));
            rHeaderC = new HnTableRowHeader(navElementIdC, childCss, "Miscellaneous Mappings", isEditMode, "");
            rHeaderC.CreateTwistie();
            rTableC.Rows.Add(rHeaderC);
            rTableC.Rows.Add(new HnTableGridCols(childCss, false));
            rSecC.Controls.Add(rTableC);

			mapCss = new HnCss(HnIndents.Level2, HnStyles.AttributeSection);
			mapHpp = new HnPanelPanel(navElementIdC, mapCss);
			mapRTable = new HnTable(navElementIdC, mapCss);
			mapRTable.Rows.Add(new HnTableGridCols(mapCss, true));

			addPublicationChildRows("Schema_Name", mapRTable);
			addPublicationChildRows("Notification_Email_App", mapRTable);
			addPublicationChildRows("Notification_Email_Prod", mapRTable);
			addPublicationChildRows("Publication_Readers", mapRTable);
			addPublicationChildRows("Comment", mapRTable);
            addPublicationChildRows("Search_Data", mapRTable);
            addPublicationChildRows("Taxonomy_Data", mapRTable);

            mapRTable.Rows.Add(new HnTableGridCols(mapCss, true));
			mapHpp.Controls.Add(mapRTable);
			rSecC.Controls.Add(mapHpp);
			hpp.Controls.Add(rSecC);

            // The group panel is placed under the Publication section, which is then added to the
            // page.
            rSec.Controls.Add(hpp);
            contentsPlaceHolder.Controls.Add(rSec);

            ////////////////////////////////////////////
            // Additional
            HNElement[] additionalEs = configurationElement.GetAllChildrenByName("Additional");
            // Same find-or-create rule as for Publication: first Additional element wins.
            if (additionalEs.Length == 0)
            {
                additionalElement = new HNElement("Additional", configurationElement);
                configurationElement.AddChild(additionalElement);
            }
            else
            {
                additionalElement = additionalEs[0];
            }
            navElementId = additionalElement.Id;
            if (!IsPostBack)
            {
                snC.AppendExpandedSection(navElementId);
            }
            pubCss = new HnCss(HnIndents.Level1, HnStyles.Default);
            rSec = new HnSectionPanel(navElementId, pubCss);
            rTable = new HnTable(pubCss);
            rTable.Rows.Add(new HnTableGridCols(pubCss, false));
            rHeader = new HnTableRowHeader(navElementId, pubCss, "Additional", isEditMode, "");
            rHeader.CreateTwistie();
            rTable.Rows.Add(rHeader);
            rTable.Rows.Add(new HnTableGridCols(pubCss, false));
            rSec.Controls.Add(rTable);

            headCss = new HnCss(HnIndents.Level2, HnStyles.AttributeSection);
            hpp = new HnPanelPanel(navElementId, headCss);
            // Must run before both refresh methods: it fills additionalChildIds and gives Multi
            // elements a Type, which refreshAdditionalMultis reads without checking.
            prepareAdditional();

			// The Single and Multi groups are expanded on first load so existing mappings are
			// visible at once.
			string navElementIdSC = "SingleMappings";
			if (!IsPostBack)
			{
				snC.AppendExpandedSection(navElementIdSC);
			}
			HnCss childCssS = new HnCss(HnIndents.Level2, HnStyles.Group);
            HnSectionPanel rSecCS = new HnSectionPanel(navElementIdSC, childCssS);
			HnTable rTableCS = new HnTable(childCssS);
			rTableCS.Rows.Add(new HnTableGridCols(childCssS, false));
			additionalSingleTableRowHeader = new HnTableRowHeader(navElementIdSC, childCssS, "Single Mappings", isEditMode, "");
            // The New Mapping menu is given an empty item list for both headers.
            StringCollection allMenusBase = new StringCollection();
            allMenusBase.Clear();
            // The header id "SingleMappings" becomes the menu's source id; onMenuItemClick checks
            // for "MultiMappings" to decide whether to create a Multi or a Single.
            additionalSingleTableRowHeader.CreateMenu(additionalMenu.GetMenuShowReference(navElementIdSC, allMenusBase), additionalMenu.GetMenuHideReference());
			additionalSingleTableRowHeader.CreateTwistie();
			rTableCS.Rows.Add(additionalSingleTableRowHeader);
			rTableCS.Rows.Add(new HnTableGridCols(childCssS, false));
			rSecCS.Controls.Add(rTableCS);

			HnCss headCssS = new HnCss(HnIndents.Level2, HnStyles.AttributeSection);
			// The panel is stored before refreshAdditionalSingles fills it.
			additionalSinglePanelPanel = new HnPanelPanel(navElementIdSC, headCssS);
			refreshAdditionalSingles();
			rSecCS.Controls.Add(additionalSinglePanelPanel);
            
            hpp.Controls.Add(rSecCS);

			string navElementIdMC = "MultiMappings";
			if (!IsPostBack)
			{
				snC.AppendExpandedSection(navElementIdMC);
			}
			HnCss childCssM = new HnCss(HnIndents.Level2, HnStyles.Group);
            HnSectionPanel rSecCM = new HnSectionPanel(navElementIdMC, childCssM);
			HnTable rTableCM = new HnTable(childCssM);
			rTableCM.Rows.Add(new HnTableGridCols(childCssM, false));
			additionalMultiTableRowHeader = new HnTableRowHeader(navElementIdMC, childCssM, "Multi Mappings", isEditMode, "");
			additionalMultiTableRowHeader.CreateTwistie();
            allMenusBase.Clear();
            // Same New Mapping menu as the Single header; only the source id differs.
            additionalMultiTableRowHeader.CreateMenu(additionalMenu.GetMenuShowReference(navElementIdMC, allMenusBase), additionalMenu.GetMenuHideReference());
            rTableCM.Rows.Add(additionalMultiTableRowHeader);
			rTableCM.Rows.Add(new HnTableGridCols(childCssM, false));
			rSecCM.Controls.Add(rTableCM);
			
			HnCss headCssM = new HnCss(HnIndents.Level2, HnStyles.AttributeSection);
			// Filled by refreshAdditionalMultis, which also hides it when no Multi exists.
			additionalMultiPanelPanel = new HnPanelPanel(navElementIdMC, headCssM);
			refreshAdditionalMultis();
			rSecCM.Controls.Add(additionalMultiPanelPanel);
			hpp.Controls.Add(rSecCM);

            rSec.Controls.Add(hpp);
            contentsPlaceHolder.Controls.Add(rSec);
    	}

		/// <summary>
		/// Adds one text row per Publication child named childName, labelled with that name and
		/// showing the element text; duplicates each get their own row.
		/// </summary>
		private void addPublicationChildRows(string childName, HnTable hnTable)
		{
			HNElement[] publicationEEs = publicationElement.GetAllChildrenByName(childName);

			// A missing child is created empty under Publication so every field can be edited even
			// in a new document.
			if (publicationEEs.Length == 0)
			{
				HNElement newElement = new HNElement(childName, publicationElement);
				publicationElement.AddChild(newElement);
				publicationEEs = new HNElement[] { newElement };
			}

			foreach (HNElement element in publicationEEs)
			{
				hnTable.Rows.Add(new HnTableRowText(element, "", hnTable.Css, element.Name, isEditMode));
			}
		}

        /// <summary>
        /// Allowed values for the Type attribute; the order sets the radio list order, and "string"
        /// is the fallback for missing or unknown types.
        /// </summary>
        private string[] additionalTypes = new string[] { "string", "datetime", "boolean", "int16", "int32", "int64", "double"};
		/// <summary>
		/// Normalises the children of Additional: all Singles first in their existing order, then
		/// Multis grouped by Name. Example: [a1, s, b2, a3] (a and b are Multi names) becomes [s,
		/// a1, a3, b2].
		/// </summary>
		private void prepareAdditional()
		{
			// reorder to move all "Single" elements to the beginning.
			HNElementCollection cs = additionalElement.Children;
			// Shared insertion index: Singles take positions 0 onward, then each Multi group
			// continues from where the Singles stopped.
			int position = 0;
			HNElement[] eles = cs.GetAllElementsByName("Single");
			for (int i=0, n=eles.Length; i<n; i++)
			{
				// Each Single goes right after the previous one, keeping their relative order.
				cs.MoveTo(eles[i].Id, position++);
			}

			// get child element ids of all "Multi" elements; ordered by "Name"
			// reorder to move Multi* elements consecutively.
			eles = cs.GetAllElementsByName("Multi");
			// Keys keep first-seen order and each key's ids keep add order; keys compare
			// case-insensitively, so Names "a" and "A" form one group.
			additionalChildIds = new NameValueCollection();
            for (int i = 0, n = eles.Length; i < n; i++)
            {
                additionalChildIds.Add(eles[i].Attributes["Name"].Value, eles[i].Id);
            }

			HNElement child;
			foreach (string key in additionalChildIds.AllKeys)
			{
				string[] ids = additionalChildIds.GetValues(key);

				// The first element of a group defines its Type; it defaults to "string" if
				// absent.
				child = additionalElement.SearchById(ids[0]);
				if (child.Attributes["Type"] == null)
				{
					child.Attributes.Add(new HNAttribute("Type", false, "string"));
				}
				string type = child.Attributes["Type"].Value;

				additionalElement.MoveChildTo(child, position++);

				// Later group members without a Type inherit the first member's Type, then follow
				// it directly.
				for (int i=1, n=ids.Length; i<n; i++)
				{
					child = additionalElement.SearchById(ids[i]);
					if (child.Attributes["Type"] == null)
					{
						child.Attributes.Add(new HNAttribute("Type", false, type));
					}
					additionalElement.MoveChildTo(child, position++);
				}
			}
		}

		/// <summary>
		/// Rebuilds the Single rows from the document; each Single gets a header showing Name and
		/// text, and a panel with Name, Type and Value rows.
		/// </summary>
		private void refreshAdditionalSingles()
		{
			// Cleared first because this runs again after menu actions within the same request.
			additionalSinglePanelPanel.Controls.Clear();

			HNElement[] children = additionalElement.GetAllChildrenByName("Single");
			// With no Singles the twistie and panel are hidden and nothing more is built.
			additionalSingleTableRowHeader.DisplayTwistie = (children.Length > 0);
            additionalSinglePanelPanel.Visible = (children.Length > 0);
			if (children.Length == 0) return;

			HNElement child;
			int index;
			HnCss childCssS = new HnCss(HnIndents.Level3, HnStyles.Group2);
			HnCss childCssSS = new HnCss(HnIndents.Level3, HnStyles.Single);

			// types gives the index of a Type value; typesList is the radio list built from the
			// same array.
			StringCollection types = new StringCollection();
			ListItem[] typesList = new ListItem[additionalTypes.Length];
			for (int i = 0, l = additionalTypes.Length; i < l; i++)
			{
				types.Add(additionalTypes[i]);
				typesList[i] = new ListItem(additionalTypes[i]);
			}
			int typeStrIndex = types.IndexOf("string");

            // Decides, together with the row position, which items go into each row's menu item
            // list.
            bool pasteOk = (copiedElementXPath == "/Configuration/Additional/Single");

			// Reused for every row and cleared before each use.
			StringCollection allMenus = new StringCollection();

			for (int i=0, m=children.Length; i<m; i++)
			{
				child = children[i];
				// A missing Type is added as "string" so the radio list always has a selection.
				if (child.Attributes["Type"] == null) 
				{
					child.Attributes.Add(new HNAttribute("Type", false, "string"));
				}
				index = types.IndexOf(child.Attributes["Type"].Value);
				// An unknown Type is rewritten to "string" in the document. Example: Type "float"
				// gets index 0 and the attribute becomes "string".
				if (index < 0) 
				{ 
					index = typeStrIndex; 
					child.Attributes["Type"].Value = "string";
				}

				// Section and panel share the element id, so the twistie toggles that element's
				// detail panel.
				HnSectionPanel hsp = new HnSectionPanel(child.Id, childCssS);
				HnTable hsTableS = new HnTable(childCssS);
				hsTableS.Rows.Add(new HnTableGridCols(childCssS, true));
				HnTableRowHeader hsRowHeader = new HnTableRowHeader(child.Id, childCssS, child.Attributes["Name"].Value, isEditMode, child.InnerText);
				hsRowHeader.CreateTwistie();
				allMenus.Clear();
				// The first row gets "Move Up" in its list and the last row "Move Down"; a single
				// row gets both.
				if (i == 0) allMenus.Add("Move Up");
				if (i == m - 1) allMenus.Add("Move Down");
				// "Paste Before" and "Paste After" are added to the list whenever the clipboard
				// does not hold the Single path.
				if (!pasteOk) { allMenus.AddRange(new string[] { "Paste Before", "Paste After" }); }
                hsRowHeader.CreateMenu(additionalSingleMenu.GetMenuShowReference(hsRowHeader.BaseId, allMenus), additionalSingleMenu.GetMenuHideReference());
				hsTableS.Rows.Add(hsRowHeader);
				hsTableS.Rows.Add(new HnTableGridCols(childCssS, true));
				hsp.Controls.Add(hsTableS);
				HnPanelPanel hppS = new HnPanelPanel(child.Id, childCssSS);
				HnTable hpTableS = new HnTable(childCssSS);
				hpTableS.Rows.Add(new HnTableGridCols(childCssSS, true));
				// Name is edited as an attribute, Type through the radio list, and Value through
				// the element text (empty attribute name).
				hpTableS.Rows.Add(new HnTableRowText(child, "Name", childCssSS, isEditMode));
				hpTableS.Rows.Add(new HnTableRowRadioList(child, "Type", childCssSS, isEditMode, typesList, index));
				hpTableS.Rows.Add(new HnTableRowText(child, "", childCssSS, "Value", isEditMode));
				hpTableS.Rows.Add(new HnTableGridCols(childCssSS, true));
				hppS.Controls.Add(hpTableS);
				hsp.Controls.Add(hppS);
				additionalSinglePanelPanel.Controls.Add(hsp);
			}
		}

		/// <summary>
		/// Rebuilds one section per Multi group, using the group's first element id as the section
		/// id, with Name and Type rows followed by one numbered value row per group member.
		/// </summary>
		private void refreshAdditionalMultis()
		{
			additionalMultiPanelPanel.Controls.Clear();

			// Groups come from additionalChildIds, so this must run after prepareAdditional.
			bool multisPresent = (additionalChildIds.Count > 0);
			additionalMultiTableRowHeader.DisplayTwistie = multisPresent;
            additionalMultiPanelPanel.Visible = multisPresent;
			if (!multisPresent) return;

			HNElement child;
			int index;
			HnCss childCssM = new HnCss(HnIndents.Level3, HnStyles.Group2);
			HnCss childCssMM = new HnCss(HnIndents.Level3, HnStyles.Single);

			StringCollection types = new StringCollection();
			ListItem[] typesList = new ListItem[additionalTypes.Length];
			for (int i = 0, l = additionalTypes.Length; i < l; i++)
			{
				types.Add(additionalTypes[i]);
				typesList[i] = new ListItem(additionalTypes[i]);
			}

			// Same item list rule as for Singles: first group gets "Move Up", last group "Move
			// Down", and Paste entries unless the clipboard holds the Multi path.
			StringCollection allMenus = new StringCollection();
            bool pasteOk = (copiedElementXPath == "/Configuration/Additional/Multi");

            string name;
			string[] ids;
			// Keys come in first-seen order, which matches the document order after
			// prepareAdditional.
			foreach (string key in additionalChildIds.AllKeys)
			{
				name = key;
				ids = additionalChildIds.GetValues(key);

				// Name and Type rows are bound to the first member; RemoteUpdate copies their
				// edits to the other members.
				child = additionalElement.SearchById(ids[0]);
                string type = child.Attributes["Type"].Value;
				// Position of the Type in additionalTypes, used as the radio list selection.
				index = types.IndexOf(type);

				HnSectionPanel hsp = new HnSectionPanel(child.Id, childCssM);
				HnTable hsTableM = new HnTable(childCssM);
				hsTableM.Rows.Add(new HnTableGridCols(childCssM, true));
				HnTableRowHeader hsRowHeader = new HnTableRowHeader(child.Id, childCssM, name, isEditMode, "");
				hsRowHeader.CreateTwistie();
				allMenus.Clear();
				// Keys are compared with the first and last key to mark the ends of the list.
				if (key == additionalChildIds.AllKeys[0]) allMenus.Add("Move Up");
				if (key == additionalChildIds.AllKeys[additionalChildIds.Count - 1]) allMenus.Add("Move Down");
				if (!pasteOk) { allMenus.AddRange(new string[] { "Paste Before", "Paste After" }); }
                hsRowHeader.CreateMenu(additionalMultiMenu.GetMenuShowReference(hsRowHeader.BaseId, allMenus), additionalMultiMenu.GetMenuHideReference());
				hsTableM.Rows.Add(hsRowHeader);
				hsTableM.Rows.Add(new HnTableGridCols(childCssM, true));
				hsp.Controls.Add(hsTableM);

				HnPanelPanel hppM = new HnPanelPanel(child.Id, childCssMM);
				HnTable hpTableM = new HnTable(childCssMM);
				hpTableM.Rows.Add(new HnTableGridCols(childCssMM, true));
				hpTableM.Rows.Add(new HnTableRowText(child, "Name", childCssMM, isEditMode));
				hpTableM.Rows.Add(new HnTableRowRadioList(child, "Type", childCssMM, isEditMode, typesList, index));
				hpTableM.Rows.Add(new HnTableRowSeparator(childCssMM));
				// The first member's text is the first value; later members give "2. Value", "3.
				// Value" and so on.
				HnTableRowText hRText = new HnTableRowText(child, "", childCssMM, "1. Value", isEditMode);
				allMenus.Clear();
				// The first value row gets "Remove" in its list only when the group has a single
				// member.
				if (ids.Length == 1) allMenus.Add("Remove");
                hRText.CreateMenu(additionalMultiValueMenu.GetMenuShowReference(hRText.BaseId, allMenus), additionalMultiValueMenu.GetMenuHideReference());
				hpTableM.Rows.Add(hRText);
				// Cleared once here, so every later value row gets an empty list.
				allMenus.Clear();
				for (int i=1, n=ids.Length; i<n; i++)
				{
					child = additionalElement.SearchById(ids[i]);
					hRText = new HnTableRowText(child, "", childCssMM, string.Format("{0}. Value", i + 1), isEditMode);
                    hRText.CreateMenu(additionalMultiValueMenu.GetMenuShowReference(hRText.BaseId, allMenus), additionalMultiValueMenu.GetMenuHideReference());
					hpTableM.Rows.Add(hRText);
				}
				hpTableM.Rows.Add(new HnTableGridCols(childCssMM, true));
				hppM.Controls.Add(hpTableM);
				hsp.Controls.Add(hppM);			
				additionalMultiPanelPanel.Controls.Add(hsp);
			}
		}

		/// <summary>
		/// Performs the menu action on the Additional subtree, then reruns prepareAdditional and
		/// the matching refresh so the ids and rows reflect the new order.
		/// </summary>
		private void onMenuItemClick(object sender, HnMenuItemClickEventInfo info)
		{
			// Nothing to change when no document was loaded in Page_Load.
			if (hnDocument == null) return;
			HNElement newElement, parentElement, movedElement;
			StringCollection currNames;
			string newName;

			SmartNavControl snC = (SmartNavControl)FindControl("snControl");

			// SourceId carries the id of the clicked row or header; BaseId selects the element.
			HnTools.IdParts idParts = HnTools.ExtractAttributeIds(info.SourceId);
			HNElement targetHNElement;

			switch (info.MenuItem)
			{
				// Creates a Single or Multi with a free name and Type "string", depending on which
				// header raised the menu.
				case "New Mapping":
					if (additionalElement == null) break;
					newElement = new HNElement((idParts.BaseId == "MultiMappings") ? "Multi" : "Single", additionalElement);
					currNames = new StringCollection();
					// The name counter starts at 2. Example: with "newMapping" and "newMapping2"
					// taken, the loop settles on "newMapping3".
					newName = "newMapping";
                    int n = 2;
					switch (newElement.Name)
					{
						case "Single":
							foreach (HNElement ele in additionalElement.GetAllChildrenByName("Single"))
 							{
								currNames.Add(ele.Attributes["Name"].Value);
							}
							while (currNames.Contains(newName))
                            {
                                newName = string.Format("newMapping{0}", n++);
                            }
							newElement.Attributes.Add(new HNAttribute("Name", false, newName));
							newElement.Attributes.Add(new HNAttribute("Type", false, "string"));
							// Regrouped, redrawn and expanded so the new mapping is visible at
							// once.
							if (additionalElement.AddChild(newElement))
							{
								prepareAdditional();
								refreshAdditionalSingles();
								snC.AppendExpandedSection("SingleMappings");
								snC.AppendExpandedSection(newElement.Id);
                            }
							break;
						case "Multi":
							// Multi names come from the group keys, so a Multi only avoids names
							// of other Multi groups.
							currNames.AddRange(additionalChildIds.AllKeys);
							while (currNames.Contains(newName))
                            {
                                newName = string.Format("newMapping{0}", n++);
                            }
							newElement.Attributes.Add(new HNAttribute("Name", false, newName));
							newElement.Attributes.Add(new HNAttribute("Type", false, "string"));
							if (additionalElement.AddChild(newElement))
							{
								prepareAdditional();
								refreshAdditionalMultis();
								snC.AppendExpandedSection("MultiMappings");
								snC.AppendExpandedSection(newElement.Id);
                            }
							break;
						default:
							break;
					}
					break;
				// Adds another value to a Multi group by cloning the clicked group's first element
				// into Additional; prepareAdditional then places it with the elements sharing its
				// Name.
				case "New Value":
					parentElement = additionalElement.SearchById(idParts.BaseId);
					if (parentElement == null) break;
					newElement = parentElement.Clone(false);
					if (additionalElement.AddChild(newElement))
					{
						prepareAdditional();
						refreshAdditionalMultis();
						// BaseId is the group section id, so the group stays expanded.
						snC.AppendExpandedSection(idParts.BaseId);
                    }
					break;
				// Singles move one step among siblings; a Multi group moves before the preceding
				// group.
				case "Move Up":
					movedElement = configurationElement.SearchById(idParts.BaseId);
					if (additionalElement == null) break;
					switch (movedElement.Name)
					{
						case "Single":
							if (additionalElement.MoveChildUp(movedElement, false))
							{
								prepareAdditional();
								refreshAdditionalSingles();
							}
							break;
						// The clicked element is moved to the index of the previous group's first
						// element; prepareAdditional then sees this Name first and pulls the whole
						// group in front. Example: groups a,b and b clicked gives b,a.
						case "Multi":
							try
							{
								StringCollection allNames = new StringCollection();
				            	allNames.AddRange(additionalChildIds.AllKeys);
								// For the first group the index is -1, the indexer throws, and the
								// catch leaves the document unchanged.
								string friendName = allNames[allNames.IndexOf(movedElement.Attributes["Name"].Value) - 1];
								HNElement friendElement = additionalElement.SearchById(additionalChildIds.GetValues(friendName)[0]);
								if (additionalElement.MoveChildTo(movedElement, additionalElement.IndexOf(friendElement)))
								{
									prepareAdditional();
									refreshAdditionalMultis();
								}
							}
							catch {}
							// A successful move already regrouped and redrew inside the try.
							break;
					}
					break;
				// Mirror of Move Up: the next group's first element is moved to the clicked
				// element's index, so the next group ends up in front.
				case "Move Down":
					targetHNElement = hnDocument.SearchById(idParts.BaseId);
					parentElement = targetHNElement.ParentNode;
					if (parentElement == null) break;
					switch (targetHNElement.Name)
					{
						case "Single":
							if (parentElement.MoveChildDown(targetHNElement, false))
							{
								prepareAdditional();
								refreshAdditionalSingles();
							}
							break;
						case "Multi":
							try
							{
								StringCollection allNames = new StringCollection();
				            	allNames.AddRange(additionalChildIds.AllKeys);
								// For the last group the index passes the end, throws, and nothing
								// is moved.
								string friendName = allNames[allNames.IndexOf(targetHNElement.Attributes["Name"].Value) + 1];
								HNElement friendElement = additionalElement.SearchById(additionalChildIds.GetValues(friendName)[0]);
								if (additionalElement.MoveChildTo(friendElement, additionalElement.IndexOf(targetHNElement)))
								{
									prepareAdditional();
									refreshAdditionalMultis();
								}
							}
							catch {}
							break;
					}
					break;
				// Removes a Single, a single Multi element, or a whole Multi group.
				case "Remove":
					targetHNElement = hnDocument.SearchById(idParts.BaseId);
					if (additionalElement == null) break;
					switch (targetHNElement.Name)
					{
						case "Single":
							if (additionalElement.RemoveChild(targetHNElement))
							{
								prepareAdditional();
								refreshAdditionalSingles();
							}
							break;
						case "Multi":
							// A source id ending in "_" removes only that one element; any other
							// source removes every element of the group.
							if (info.SourceId.EndsWith("_"))
							{
								additionalElement.RemoveChild(targetHNElement);
							}
							else
							{
                                // Whole-group removal also drops the group's section from the
                                // expanded set.
                                snC.RemoveExpandedSection(targetHNElement.Id);
 								string[] ids = additionalChildIds.GetValues(targetHNElement.Attributes["Name"].Value);
								for (int i=0, len=ids.Length; i<len; i++)
								{
									targetHNElement = additionalElement.SearchById(ids[i]);
									if (targetHNElement != null)
									{
										additionalElement.RemoveChild(targetHNElement);
									}
								}
							}
							// Runs for either Multi case, so the grouping and rows are rebuilt
							// after removal.
							prepareAdditional();
							refreshAdditionalMultis();
							break;
					}
					break;
				default:
					break;
			}
			// Registers a client script carrying the document's modified state after every menu
			// action.
			HnTools.RegisterConfigurationChangeScript(this, hnDocument.IsModified);
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Calls the empty InitializeComponent before the base initialisation.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
		}
		#endregion

        #region Implement the ICaptionProvider interface
        /// <summary>
        /// The caption is the same for any element; no enable check, caption menu or caption click
        /// handler is offered.
        /// </summary>
        public string GetCaptionText(HNElement hnElement)
        {
        	return "Field Mappings";
        }
        public bool DisplayCaptionEnableCheck(HNElement hnElement)
        {
            return false;
        }
        public HnMenu CreateCaptionMenu(HNElement hnElement)
        {
            return null;
        }
        public HnMenuItemClickEventHandler OnCaptionMenuItemClick
        {
            get { return null; }
        }
        /// <summary>
        /// Raised by onNonDefaultNavigationMenuItemClick when a navigation menu asks for a refresh.
        /// </summary>
        public event EventHandler RequiresRefreshEventHandler;
        #endregion

        #region Implement the INavigationProvider interface
        /// <summary>
        /// Adds two navigation rows: a level-1 link to the file information page and a level-2 link
        /// to this page, both opened in the "contents" frame; no navigation menus are returned.
        /// </summary>
        public HnMenu[] AddNavigationTableRows(Table table, HNDocument hnDocument)
        {
            string id;
            TableRow aRow;
            TableCell aCell;
            Table aTable;
            HtmlGenericControl span;
            HtmlImage img;
            HtmlAnchor anchor;

            // The file row has no element of its own, so its row id is built from the hex hash of
            // the file path.
            id = hnDocument.FilePath.GetHashCode().ToString("x");
            aRow = new TableRow();
            aRow.ID = HnTools.GetTableRowId(id);

            aCell = new TableCell();
            aCell.CssClass = "NavL1";
            aTable = new Table();
            aTable.CellSpacing = 0;
            aTable.CellPadding = 0;
            aTable.Width = new Unit("100%");

            TableRow bRow = new TableRow();
            bRow.CssClass = "NavL1";
            TableCell bCell = new TableCell();
            bCell.CssClass = "NavL1Menu";
            bCell.Width = new Unit("1%");
            bCell.VerticalAlign = VerticalAlign.Top;
            span = new HtmlGenericControl("span");
            span.Attributes["class"] = "Nav1NoMenu";
            img = new HtmlImage();
            img.Src = "images/L1NoMenuIcon.png";
            img.Border = 0;                    
            span.Controls.Add(img);
            bCell.Controls.Add(span);
            bRow.Cells.Add(bCell);

            bCell = new TableCell();
            bCell.CssClass = "NavL1Label";
            bCell.Width = new Unit("99%");
            span = new HtmlGenericControl("span");
            anchor = new HtmlAnchor();
            span.Attributes["class"] = "Nav1Link";
            anchor.Attributes["class"] = "NavL1E";
            anchor.HRef = "FieldMappingFileForm.aspx";
            anchor.Target = "contents";
            anchor.Controls.Add(new LiteralControl("File Information"));
            span.Controls.Add(anchor);
            bCell.Controls.Add(span);
            bRow.Cells.Add(bCell);

            aTable.Rows.Add(bRow);

            aCell.Controls.Add(aTable);
            aRow.Cells.Add(aCell);

            table.Rows.Add(aRow);

            // The second row takes the root element's id, tying the Field Mappings link to the
            // configuration element.
            id = hnDocument.RootElement.Id;
            aRow = new TableRow();
            aRow.ID = HnTools.GetTableRowId(id);

            aCell = new TableCell();
            aCell.CssClass = "NavL2";
            aTable = new Table();
            aTable.CellSpacing = 0;
            aTable.CellPadding = 0;
            aTable.Width = new Unit("100%");

            bRow = new TableRow();
            bRow.CssClass = "NavL2";
            bCell = new TableCell();
            bCell.CssClass = "NavL2Menu";
            bCell.Width = new Unit("1%");
            bCell.VerticalAlign = VerticalAlign.Top;
            span = new HtmlGenericControl("span");
            span.Attributes["class"] = "Nav2NoMenu";
            img = new HtmlImage();
            img.Src = "images/L2NoMenuIcon.png";
            img.Border = 0;
            span.Controls.Add(img);
            bCell.Controls.Add(span);
            bRow.Cells.Add(bCell);

            bCell = new TableCell();
            bCell.CssClass = "NavL2Label";
            bCell.Width = new Unit("99%");
            span = new HtmlGenericControl("span");
            anchor = new HtmlAnchor();
            span.Attributes["class"] = "Nav2Link";
            anchor.Attributes["class"] = "NavL2E";
            anchor.HRef = "FieldMappingFSCForm.aspx";
            anchor.Target = "contents";
            anchor.Controls.Add(new LiteralControl("Field Mappings"));
            span.Controls.Add(anchor);
            bCell.Controls.Add(span);
            bRow.Cells.Add(bCell);

            aTable.Rows.Add(bRow);

            aCell.Controls.Add(aTable);
            aRow.Cells.Add(aCell);

            table.Rows.Add(aRow);

            // Empty array: neither row has a menu, matching the no-menu icons.
            return new HnMenu[] {};
        }
        /// <summary>
        /// A new delegate is returned on each read; it only forwards to the refresh event.
        /// </summary>
        public HnMenuItemClickEventHandler OnNonDefaultNavigationMenuItemClick
        {
            get { return new HnMenuItemClickEventHandler(onNonDefaultNavigationMenuItemClick); }
        }
        /// <summary>
        /// Does nothing when no handler is attached to RequiresRefreshEventHandler.
        /// </summary>
        private void onNonDefaultNavigationMenuItemClick(object sender, HnMenuItemClickEventInfo info)
        {
            if (RequiresRefreshEventHandler != null)
            {
                RequiresRefreshEventHandler(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
