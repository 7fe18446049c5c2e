/*
 * Builds and edits the publishing server's converter settings page. On each request it reads the
 * shared HNConfigAdmin model from session and renders one collapsible section per
 * SelectContentType, with nested Case and Output sections below it. Context menus and enable
 * checkboxes are wired to handlers that change the model and the control tree together. AJAX calls
 * to RemoteUpdate take a separate path that writes one attribute value and returns a delimited
 * status string. In a normal request Page_Load must run first, because it sets the root element,
 * edit mode and clipboard flags that the panel builders, menu updaters and event handlers read.
 * After each structural change the menus are rebuilt so that Move, Paste and Remove entries match
 * the new positions and the clipboard.
 */
namespace HNConfiguration.PublishingServer
{
    using AMS.Web;
    using HNConfiguration.Controls;
    using HNConfiguration.Model;
    using HNConfiguration.Model.PublishingServer;
    using HNConfiguration.Model.PublishingServer.Converters;
    using DalleMex.AdminManager.WebControls;
    using Microsoft.Win32;
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Data;
    using System.Web;
    using System.Web.Profile;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Admin page class. IRequiresSessionState gives it read-write session access, which it needs
    /// because the configuration model, edit mode and clipboard all live in session.
    /// </summary>
    public class ConvertersForm : DalleMex.AdminManager.WebControls.Page, IRequiresSessionState
    {
        /// <summary>
        /// Holds the ids of expanded sections across postbacks. The menu handlers append new or
        /// pasted sections here so they show open, and remove deleted ones.
        /// </summary>
        protected SmartNavControl snControl;
        /// <summary>
        /// Container that receives both menus, then the root table, then every select section, in
        /// that order.
        /// </summary>
        protected PlaceHolder contentsPlaceHolder;
        /// <summary>
        /// These hidden fields serve client script for case value editing, and Page_Load blanks all
        /// four on every request.
        /// </summary>
        protected HtmlInputHidden caParentId;
        protected HtmlInputHidden caOldName;
        protected HtmlInputHidden caNewName;
        protected HtmlInputHidden caDisabledNames;
        /// <summary>
        /// List filled in edit mode with the registered content types. It appears when a case Value
        /// box is double-clicked.
        /// </summary>
        protected HtmlGenericControl caseValueSelect;
        protected HtmlForm Form1;

        /// <summary>
        /// Session-held model shared by every request of this session, read from the AdminConfig
        /// key.
        /// </summary>
        private HNConfigAdmin configuration;
        /// <summary>
        /// Converters node named by the nodeId query string. When it is null the page build stops
        /// and both event handlers return early.
        /// </summary>
        private HNConverters rootElement;

        private bool isEditMode;
        /// <summary>
        /// Session clipboard node, or null. Its XPath decides which paste entries the menus offer.
        /// </summary>
        private object copiedNode;
        private string copiedNodeXPath;
        /// <summary>
        /// True only when the clipboard holds a SelectContentType (this flag) or a Case (the next
        /// one). Copy resets both.
        /// </summary>
        private bool enablePasteSelectContentType;
        private bool enablePasteCase;

        /// <summary>
        /// One menu control per kind serves every row. Each row passes its own id and option list
        /// through GetMenuShowReference.
        /// </summary>
        private HnMenu selectContentTypeMenu;
        private HnMenu caseMenu;

        /// <summary>
        /// Typed shortcut over Context.Profile; the cast throws if the profile is of another type.
        /// </summary>
        protected new DefaultProfile Profile
        {
            get { return (DefaultProfile)Context.Profile; }
        }

        /// <summary>
        /// Typed shortcut over the running application instance, cast the same way.
        /// </summary>
        protected new Global ApplicationInstance
        {
            get { return (Global)Context.ApplicationInstance; }
        }

        /// <summary>
        /// AJAX entry point
        /// </summary>
        /// <returns>The modification state, followed for a case by the &lt;&gt; separated row header ids and texts.</returns>
        [AMS.Web.RemoteMethod()]
        public string RemoteUpdate(string nodeId, string nodeValue)
        {
            // This path does not go through the rest of Page_Load, so it loads the model from
            // session itself.
            configuration = (HNConfigAdmin)Session["AdminConfig"];

            // The incoming id carries both the element id and an attribute name. BaseId finds the
            // node and Extension names the attribute to write.
            HnTools.IdParts parts = HnTools.ExtractAttributeIds(nodeId);
            HNNode hnNode = configuration.SearchNode(parts.BaseId);
            // Only elements carry attributes, so any other node gets an empty reply and nothing is
            // changed.
            if (!(hnNode is HNElement))
            {
                return "";
            }
            HNElement hnElement = (HNElement)hnNode;

            // Writes the new text. The modified flag read next already reflects this change.
            hnElement.Attributes[parts.Extension].Value = nodeValue;

            System.Text.StringBuilder output = new System.Text.StringBuilder();
            // The first token tells the client whether the whole configuration now differs from
            // its saved state.
            output.Append(configuration.IsModified ? "changed" : "unchanged");

            // Editing a case also changes its parent's summary line, so both header texts are sent
            // back for the client to redraw.
            if (hnElement is HNCase)
            {
                // The cast relies on each Case having a SelectContentType as its parent.
                HNSelectContentType hnSelectContentType = (HNSelectContentType)hnElement.ParentNode;
                HNCase[] allCases = hnSelectContentType.AllCaseElements;
                HNCase hnCase;
                HNCase selectedHnCase = null;

                // Segments are split by <>. For a parent with cases text/html (restricted to
                // htm;html) and image/png, editing the first gives:
                // changed<>parentInfoId<>text/html
                // [htm;<wbr>html]<br>image/png<br><>caseInfoId<>text/html [htm;<wbr>html].
                output.Append("<>").Append(HnTools.GetTableRowHeaderInfoId(hnSelectContentType.Id));
                output.Append("<>");
                int i = 0;
                int leni = allCases.Length;
                for (; i < leni; i++)
                {
                    hnCase = allCases[i];
                    // Matching by id finds the edited case's own entry. If none matches, the last
                    // two segments are left out.
                    if (hnCase.Id == hnElement.Id)
                    {
                        selectedHnCase = hnCase;
                    }
                    // Values are HTML-encoded because the reply is markup, joined with <br> tags.
                    output.Append(HttpUtility.HtmlEncode(hnCase.Value));
                    // An empty RestrictToExtension adds nothing. Otherwise the formatted list is
                    // bracketed after the value.
                    if (hnCase.RestrictToExtension != "")
                    {
                        output.Append(" [").Append(formatExtensions(hnCase.RestrictToExtension)).Append("]");
                    }
                    output.Append("<br>");
                }

                // The selected case segment has no trailing <br>, unlike the entries in the parent
                // list.
                if (selectedHnCase != null)
                {
                    output.Append("<>").Append(HnTools.GetTableRowHeaderInfoId(selectedHnCase.Id));
                    output.Append("<>");
                    output.Append(HttpUtility.HtmlEncode(selectedHnCase.Value));
                    if (selectedHnCase.RestrictToExtension != "")
                    {
                        output.Append(" [").Append(formatExtensions(selectedHnCase.RestrictToExtension)).Append("]");
                    }
                }
            }

            return output.ToString();
        }

        /// <summary>
        /// HTML-encodes each semicolon-separated extension and rejoins them with ;&lt;wbr&gt; so
        /// the browser may wrap long lists after a semicolon. For example, htm;html becomes
        /// htm;&lt;wbr&gt;html. Input with no semicolon comes back just encoded, and empty items
        /// between semicolons are kept.
        /// </summary>
        private static string formatExtensions(string extensions)
        {
            string[] items = extensions.Split(';');
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = HttpUtility.HtmlEncode(items[i]);
            }
            return string.Join(";<wbr>", items);
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Remote script calls such as RemoteUpdate are dispatched here. When this returns
            // true, the page tree is not built.
            if (RemoteScripting.InvokeMethod(this))
                return;

            // nodeId picks the Converters node to show. The cast expects that node type, and a
            // null result stops rendering.
            string nodeId = Request.QueryString["nodeId"];
            configuration = (HNConfigAdmin)Session["AdminConfig"];
            rootElement = (HNConverters)configuration.GetNode(nodeId);

            if (rootElement == null)
            {
                return;
            }

            // The session must hold IsEditMode as a boxed bool; unboxing a missing value throws.
            isEditMode = (bool)Session["IsEditMode"];
            copiedNode = Session["ClipBoard"];
            // The placeholder text for an empty clipboard matches neither path below, so both
            // paste flags stay false.
            copiedNodeXPath = copiedNode == null ? "<none>" : ((HNNode)copiedNode).XPath;
            // Paste is offered only on rows of the copied node's kind: a copied SelectContentType
            // beside select sections, and a copied Case beside cases.
            enablePasteSelectContentType = copiedNodeXPath ==
                "/DallemexConfiguration/PublishingServer/Converters/SelectContentType";
            enablePasteCase = copiedNodeXPath ==
                "/DallemexConfiguration/PublishingServer/Converters/SelectContentType/Case";

            // clear the hidden controls for the case values  
            caParentId.Value = "";
            caOldName.Value = "";
            caNewName.Value = "";
            caDisabledNames.Value = "";

            // The content type list is built only in edit mode, where case values can be typed.
            if (isEditMode)
            {
                // add the registered content types to the case value selection list
                SortedList contentTypes = new SortedList();
                // Each subkey of HKEY_CLASSES_ROOT that has a non-empty Content Type value
                // contributes that value once. The SortedList keeps the values sorted by key, so
                // the list shows in order without duplicates.
                RegistryKey RK1 = Registry.ClassesRoot;
                string[] subKeyNames = RK1.GetSubKeyNames();
                for (var j = 0; j < subKeyNames.Length; j++)
                {
                    // A subkey that cannot be opened, or whose value is not a string, is passed
                    // over by the empty catch, so one bad key does not stop the scan.
                    try
                    {
                        RegistryKey RK2 = RK1.OpenSubKey(subKeyNames[j]);
                        if (RK2 != null)
                        {
                            string contentType = (string) RK2.GetValue("Content Type");
                            if ((contentType != null) && (contentType != "") &&
                                (!contentTypes.Contains(contentType)))
                            {
                                contentTypes.Add(contentType, contentType);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                
                // Item ids count from 1 and rows alternate between the SelectItem and
                // SelectItemAlt classes. For example, index 0 becomes caseValueSelectItem1 with
                // SelectItem, and index 1 becomes caseValueSelectItem2 with SelectItemAlt. A click
                // passes the content type text to caseValueSelectItemClick.
                for (var i = 0; i < contentTypes.Count; i++)
                {
                    string itemId = string.Format("caseValueSelectItem{0}", i + 1);
                    HtmlGenericControl item = new HtmlGenericControl("div");
                    item.ID = itemId;
                    item.Attributes["class"] = (i % 2 == 0) ? "SelectItem" : "SelectItemAlt";
                    item.Attributes["onclick"] = string.Format("caseValueSelectItemClick('{0}')", contentTypes.GetByIndex(i).ToString());
                    item.Attributes["onmouseover"] = string.Format("caseValueSelectItemMouseOver('{0}')", itemId);
                    item.Attributes["onmouseout"] = string.Format("caseValueSelectItemMouseOut('{0}')", itemId);
                    HtmlGenericControl nobrElm = new HtmlGenericControl("nobr");
                    nobrElm.InnerText = contentTypes.GetByIndex(i).ToString();
                    item.Controls.Add(nobrElm);
                    caseValueSelect.Controls.Add(item);
                }
            }

            // add the select content type menu and its event handler
            selectContentTypeMenu = new HnMenu("sctMenu", new string[]
            {
                "New Case",
                "New Source-Format", "New Native-Format", "New Pdf-Format", "New Flash-Format", "New Audio-Format", "New Transformed-Format",
                "Move Up", "Move Down", 
                "Copy", "Paste Before", "Paste After",                
                "Remove"
            });
            // Both menus route to one handler, which tells items apart by their text. The labels
            // here must therefore match the switch cases in onMenuItemClick.
            selectContentTypeMenu.MenuItemClick += new HnMenuItemClickEventHandler(this.onMenuItemClick);
            contentsPlaceHolder.Controls.Add(selectContentTypeMenu);

            // add the case menu and its event handler
            caseMenu = new HnMenu("caMenu", new string[]
            {
                "Move Up", "Move Down", 
                "Copy", "Paste Before", "Paste After",                
                "Remove"
            });
            caseMenu.MenuItemClick += new HnMenuItemClickEventHandler(this.onMenuItemClick);
            contentsPlaceHolder.Controls.Add(caseMenu);

            // add a table root
            HnCss css = new HnCss(HnIndents.Indent1, HnStyles.WhiteAndBackPanel);
            // A separator row heads the list of select sections.
            HnTable hnTable = new HnTable(css);
            hnTable.Rows.Add(new HnTableRowSeparator(css));
            contentsPlaceHolder.Controls.Add(hnTable);

            // fill the content root with select content type configuration panels
            StringCollection menuOptions = new StringCollection();
            // One hide reference serves all select rows.
            string menuHideReference = selectContentTypeMenu.GetMenuHideReference();
            HNSelectContentType[] hnSelectContentTypes = rootElement.AllSelectContentTypeElements;
            for (int i = 0, leni = hnSelectContentTypes.Length; i < leni; i++)
            {
                // The option list is rebuilt for each row, since each select has its own position
                // and its own outputs.
                menuOptions.Clear();
                menuOptions.Add("New Case");

                HNOutput[] hnOutputs = hnSelectContentTypes[i].AllOutputElements;
                menuOptions.AddRange(new string[] {
                    "New Source-Format",
                    "New Native-Format",
                    "New Pdf-Format",
                    "New Flash-Format",
                    "New Audio-Format",
                    "New Transformed-Format",
                });
                // Each existing output removes its New X-Format entry, so every format can be
                // added only once per select. With Source and Pdf outputs, only Native, Flash,
                // Audio and Transformed remain.
                for (int j = 0; j < hnOutputs.Length; j++)
                {
                    menuOptions.Remove(string.Format("New {0}-Format", hnOutputs[j].Format));
                }

                // Move Up is left off the first row and Move Down off the last. With three
                // selects, index 0 gets Move Down only, index 1 gets both, and index 2 gets Move
                // Up only.
                if (i > 0)
                {
                    menuOptions.Add("Move Up");
                }

                if (i < leni - 1)
                {
                    menuOptions.Add("Move Down");
                }

                menuOptions.Add("Copy");

                if (enablePasteSelectContentType)
                {
                    menuOptions.AddRange(new string[] { "Paste Before", "Paste After" });
                }

                // Remove needs at least two selects, so the menu never offers deleting the last
                // one.
                if (leni > 1)
                {
                    menuOptions.Add("Remove");
                }

                // The show reference ties this option list to the row's id, and the panel builder
                // attaches it to the section header.
                string menuShowReference = selectContentTypeMenu.GetMenuShowReference(hnSelectContentTypes[i].Id, menuOptions);
                contentsPlaceHolder.Controls.Add(this.createSelectContentTypePanel(hnSelectContentTypes[i], menuShowReference, menuHideReference));
            }

            // add some javascript
            System.Text.StringBuilder clientScript = new System.Text.StringBuilder();
            // Registers postBackAttributeName, a client function that posts this page back with an
            // empty argument. The key can keeps the block from being emitted twice.
            clientScript.Append("<script language='javascript' type='text/javascript'>").Append(Environment.NewLine);
            clientScript.Append("function postBackAttributeName() {").Append(Environment.NewLine);
            clientScript.Append(" ").Append(GetPostBackClientEvent(this, "")).Append(";").Append(Environment.NewLine);
            clientScript.Append("}").Append(Environment.NewLine);
            clientScript.Append("</script>").Append(Environment.NewLine);
            RegisterClientScriptBlock("can", clientScript.ToString());
        }

        /// <summary>
        /// Builds one select section. The header row's text lists every case value with its
        /// extensions. The collapsible body below it holds one case section per case, followed by
        /// one output section per output. The menu arguments go onto the header, while each case
        /// menu is computed here from its position and enablePasteCase. Menu handlers pass empty
        /// references and call the update methods afterwards to fill them in.
        /// </summary>
        private HnSectionPanel createSelectContentTypePanel(HNSelectContentType hnSelectContentType, string menuShowRef, string menuHideRef)
        {
            string hnSelectContentTypeId = hnSelectContentType.Id;

            HNCase[] hnCases = hnSelectContentType.AllCaseElements;

            // create the select panel
            HnCss css = new HnCss(HnIndents.Indent1, HnStyles.WhiteBack);
            HnSectionPanel sectionPanel = new HnSectionPanel(hnSelectContentTypeId, css);
            HnTable hnTable = new HnTable(css);
            hnTable.Rows.Add(new HnTableGridCols(css, false));
            System.Text.StringBuilder rowText = new System.Text.StringBuilder();
            HNCase hnCase;
            int i = 0;
            int leni = hnCases.Length;
            // Summary text, for example: cases text/plain and image/gif restricted to gif give
            // text/plain<br>image/gif [gif]<br>.
            for (; i < leni; i++)
            {
                hnCase = hnCases[i];
                rowText.Append(HttpUtility.HtmlEncode(hnCase.Value));
                if (hnCase.RestrictToExtension != "")
                {
                    rowText.Append(" [").Append(formatExtensions(hnCase.RestrictToExtension)).Append("]");
                }
                rowText.Append("<br>");
            }
            HnTableRowHeader hnTableRow = new HnTableRowHeader(hnSelectContentTypeId, css, "Select", isEditMode, rowText.ToString());
            // The header gets a twistie for collapsing, the context menu, and an enable checkbox
            // handled by onEnabledCheckChanged.
            hnTableRow.CreateTwistie();
            hnTableRow.CreateMenu(menuShowRef, menuHideRef);
            hnTableRow.CreateEnabledCheck(hnSelectContentType.IsEnabled, new EventHandler(this.onEnabledCheckChanged));
            hnTable.Rows.Add(hnTableRow);
            hnTable.Rows.Add(new HnTableGridCols(css, false));
            sectionPanel.Controls.Add(hnTable);

            css = new HnCss(HnIndents.Indent1, HnStyles.WhiteAndBackPanel);
            HnPanelPanel hnPanel = new HnPanelPanel(hnSelectContentTypeId, css);

            // create the cases panel
            StringCollection menuOptions = new StringCollection();
            // menuHideRef is reused for the case menu from here on; the select's own references
            // were already used above.
            menuHideRef = this.caseMenu.GetMenuHideReference();
            int j = 0;
            int lenj = hnCases.Length;
            // Applies the same position, paste and count rules as the select rows, within this
            // select's cases.
            for (; j < lenj; j++)
            {
                menuOptions.Clear();
                if (j > 0)
                {
                    menuOptions.Add("Move Up");
                }
                if (j < lenj - 1)
                {
                    menuOptions.Add("Move Down");
                }
                menuOptions.Add("Copy");
                if (enablePasteCase)
                {
                    menuOptions.AddRange(new string[] { "Paste Before", "Paste After" });
                }
                if (lenj > 1)
                {
                    menuOptions.Add("Remove");
                }
                menuShowRef = caseMenu.GetMenuShowReference(hnCases[j].Id, menuOptions);
                hnPanel.Controls.Add(this.createCasePanel(hnCases[j], menuShowRef, menuHideRef));
            }

            // create the outputs panel
            HNOutput[] hnOutputs = hnSelectContentType.AllOutputElements;
            // Output sections follow all case sections in the body.
            for (var k = 0; k < hnOutputs.Length; k++)
            {
                hnPanel.Controls.Add(this.createOutputPanel(hnOutputs[k]));
            }

            // add panels to the select panel
            sectionPanel.Controls.Add(hnPanel);

            return sectionPanel;
        }

        /// <summary>
        /// Builds a case section. The header shows the encoded value, with the extension list on a
        /// second line. The body has editable Value and Restrict To rows bound to the case's
        /// attributes.
        /// </summary>
        private HnSectionPanel createCasePanel(HNCase hnCase, string menuShowRef, string menuHideRef)
        {
            string hnCaseId = hnCase.Id;

            // create a case panel
            HnCss css = new HnCss(HnIndents.Indent2, HnStyles.WhiteAndWhiteFormPanel);
            HnSectionPanel sectionPanel = new HnSectionPanel(hnCaseId, css);
            HnTable hnTable = new HnTable(css);
            hnTable.Rows.Add(new HnTableGridCols(css, false));
            System.Text.StringBuilder caseString = new System.Text.StringBuilder();
            caseString.Append(HttpUtility.HtmlEncode(hnCase.Value));
            if (hnCase.RestrictToExtension != "")
            {
                // Here the extension list goes on its own line after <br>, whereas the select
                // summary and RemoteUpdate put it after a space.
                caseString.Append("<br>[").Append(formatExtensions(hnCase.RestrictToExtension)).Append("]");
            }
            HnTableRowHeader hnTableRow = new HnTableRowHeader(hnCaseId, css, "Case", isEditMode, caseString.ToString());
            hnTableRow.CreateTwistie();
            hnTableRow.CreateMenu(menuShowRef, menuHideRef);
            hnTableRow.CreateEnabledCheck(hnCase.IsEnabled, new EventHandler(this.onEnabledCheckChanged));
            hnTable.Rows.Add(hnTableRow);
            hnTable.Rows.Add(new HnTableGridCols(css, false));
            sectionPanel.Controls.Add(hnTable);

            // create the case element panel
            css = new HnCss(HnIndents.Indent2, HnStyles.WhiteBackPanel);
            HnPanelPanel hnPanel = new HnPanelPanel(hnCaseId, css);
            hnTable = new HnTable(css);
            hnTable.Rows.Add(new HnTableGridCols(css, true));

            HnTableRowText textRow = new HnTableRowText(hnCase, "Value", css, isEditMode);
            // In edit mode, double-clicking the Value box shows the content type list built in
            // Page_Load for that field, and leaving the box hides it.
            if (isEditMode)
            {
                textRow.ValueTextBox.Attributes["ondblclick"] = string.Format("caseValueSelectShow('{0}');", textRow.BaseId);
                textRow.ValueTextBox.Attributes["onblur"] = string.Format("caseValueSelectHide();");
                textRow.ValueTextBox.ToolTip = "Double click on the field to display/hide the selection list.";
            }
            hnTable.Rows.Add(textRow);
            // The second row edits RestrictToExtension under the caption Restrict To.
            hnTable.Rows.Add(new HnTableRowText(hnCase, "RestrictToExtension", css, "Restrict To", isEditMode));

            hnTable.Rows.Add(new HnTableGridCols(css, true));
            hnPanel.Controls.Add(hnTable);
            sectionPanel.Controls.Add(hnPanel);

            return sectionPanel;
        }

        /// <summary>
        /// Builds an output section. The header names the format, such as Pdf-Format, and shows the
        /// encoded path of the first conversion step. The body edits only that step's Path, and the
        /// header gets no menu, so outputs offer just the twistie and the enable checkbox.
        /// </summary>
        private HnSectionPanel createOutputPanel(HNOutput hnOutput)
        {
            string hnOuputId = hnOutput.Id;

            // create an output panel
            HnCss css = new HnCss(HnIndents.Indent2, HnStyles.WhiteAndWhiteFormPanel);
            HnSectionPanel sectionPanel = new HnSectionPanel(hnOuputId, css);
            HnTable hnTable = new HnTable(css);
            hnTable.Rows.Add(new HnTableGridCols(css, false));
            // An output without steps gets an empty one added to the model here, so index 0 below
            // always exists.
            if (hnOutput.AllConversionStepElements.Length == 0)
            {
                hnOutput.Add(new HNConversionStep());
            }
            HNConversionStep hnConversionStep = hnOutput.AllConversionStepElements[0];
            HnTableRowHeader hnTableRow = new HnTableRowHeader(hnOuputId, css,
                string.Format("{0}-Format", hnOutput.Format), this.isEditMode, HttpUtility.HtmlEncode(hnConversionStep.Path));
            hnTableRow.CreateTwistie();
            hnTableRow.CreateEnabledCheck(hnOutput.IsEnabled, new EventHandler(this.onEnabledCheckChanged));
            hnTable.Rows.Add(hnTableRow);
            hnTable.Rows.Add(new HnTableGridCols(css, false));
            sectionPanel.Controls.Add(hnTable);

            // create the output element panel
            css = new HnCss(HnIndents.Indent2, HnStyles.WhiteBackPanel);
            HnPanelPanel hnPanel = new HnPanelPanel(hnOuputId, css);
            hnTable = new HnTable(css);
            hnTable.Rows.Add(new HnTableGridCols(css, true));
            hnTable.Rows.Add(new HnTableRowText(hnConversionStep, "Path", css, "Path", isEditMode));
            hnPanel.Controls.Add(hnTable);
            sectionPanel.Controls.Add(hnPanel);

            return sectionPanel;
        }

        /// <summary>
        /// Recomputes every select row's menu after a change. The new references are pushed into
        /// rows already in the tree, which are found by their generated row ids; rows not found are
        /// skipped. With updateChildren set, the case menus of every select are refreshed too,
        /// which Copy needs because it changes the paste entries at both levels.
        /// </summary>
        private void updateSelectContentTypeMenus(bool updateChildren)
        {
            StringCollection menuOptions = new StringCollection();
            string menuHideRef = selectContentTypeMenu.GetMenuHideReference();
            HnTableRow hnTableRow;
            HNSelectContentType[] hnSelectContentTypes = rootElement.AllSelectContentTypeElements;
            for (int i = 0, leni = hnSelectContentTypes.Length; i < leni; i++)
            {
                hnTableRow = (HnTableRow)this.FindControl(HnTools.GetTableRowId(hnSelectContentTypes[i].Id));
                if (hnTableRow != null)
                {
                    menuOptions.Clear();
                    menuOptions.Add("New Case");
                    HNOutput[] hnOutputs = hnSelectContentTypes[i].AllOutputElements;
                    menuOptions.Add("New Source-Format");
                    menuOptions.Add("New Native-Format");
                    menuOptions.Add("New Pdf-Format");
                    menuOptions.Add("New Flash-Format");
                    menuOptions.Add("New Audio-Format");
                    menuOptions.Add("New Transformed-Format");
                    for (var j = 0; j < hnOutputs.Length; j++)
                    {
                        // Same removal as Page_Load's format loop, written out per format. A
                        // format outside these six removes nothing.
                        switch (hnOutputs[j].Format)
                        {
                            case "Source":
                                menuOptions.Remove("New Source-Format");
                                break;
                            case "Native":
                                menuOptions.Remove("New Native-Format");
                                break;
                            case "Pdf":
                                menuOptions.Remove("New Pdf-Format");
                                break;
                            case "Flash":
                                menuOptions.Remove("New Flash-Format");
                                break;
                            case "Audio":
                                menuOptions.Remove("New Audio-Format");
                                break;
                            case "Transformed":
                                menuOptions.Remove("New Transformed-Format");
                                break;
                        }
                    }

                    if (i > 0)
                    {
                        menuOptions.Add("Move Up");
                    }
                    if (i < leni - 1)
                    {
                        menuOptions.Add("Move Down");
                    }
                    
                    menuOptions.Add("Copy");
                    
                    if (enablePasteSelectContentType)
                    {
                        menuOptions.AddRange(new string[] { "Paste Before", "Paste After" });
                    }
                    if (leni > 1)
                    {
                        menuOptions.Add("Remove");
                    }
                    
                    string menuShowRef = selectContentTypeMenu.GetMenuShowReference(hnSelectContentTypes[i].Id, menuOptions);
                    hnTableRow.UpdateMenuReferences(menuShowRef, menuHideRef);
                }

                // Runs even when the select's own row was not found.
                if (updateChildren)
                {
                    this.updateCaseMenus(hnSelectContentTypes[i]);
                }
            }
        }

        /// <summary>
        /// Refreshes the menus of one select's cases after they were added, moved, pasted or
        /// removed. It uses the same position, clipboard and count rules as the initial build.
        /// </summary>
        private void updateCaseMenus(HNSelectContentType hnSelectContentType)
        {
            StringCollection menuOptions = new StringCollection();
            string menuHideRef = caseMenu.GetMenuHideReference();
            HnTableRow hnTableRow;
            HNCase[] caseElements = hnSelectContentType.AllCaseElements;
            for (int i = 0, leni = caseElements.Length; i < leni; i++)
            {
                hnTableRow = (HnTableRow)this.FindControl(HnTools.GetTableRowId(caseElements[i].Id));
                if (hnTableRow != null)
                {
                    menuOptions.Clear();
                    menuOptions.Add("New Case");
                    if (i > 0)
                    {
                        menuOptions.Add("Move Up");
                    }
                    if (i < leni - 1)
                    {
                        menuOptions.Add("Move Down");
                    }
                    menuOptions.Add("Copy");
                    if (enablePasteCase)
                    {
                        menuOptions.AddRange(new string[] { "Paste Before", "Paste After" });
                    }
                    if (leni > 1)
                    {
                        menuOptions.Add("Remove");
                    }
                    string menuShowRef = caseMenu.GetMenuShowReference(caseElements[i].Id, menuOptions);
                    hnTableRow.UpdateMenuReferences(menuShowRef, menuHideRef);
                }
            }
        }

        /// <summary>
        /// Handles every enable checkbox. The checkbox id holds the node id plus a suffix; the base
        /// id locates the element under the root, and the element's IsEnabled takes the checked
        /// state. It then registers the script that tells the client whether the configuration is
        /// modified.
        /// </summary>
        private void onEnabledCheckChanged(object sender, EventArgs e)
        {
            // Null when Page_Load found no Converters node; on postback, control events run after
            // Page_Load.
            if (rootElement == null)
            {
                return;
            }

            string hnNodeIdWithExt = ((CheckBox)sender).ID;
            bool isEnabled = ((CheckBox)sender).Checked;
            string hnNodeId = HnTools.ExtractEnableCheckBoxBaseId(hnNodeIdWithExt);
            HNElement hnNode = (HNElement)rootElement.SearchNode(hnNodeId);
            hnNode.IsEnabled = isEnabled;

            HnTools.RegisterConfigurationChangeScript(this, configuration.IsModified);
        }

        /// <summary>
        /// Applies one menu command to the model first. Only when the model call succeeds does it
        /// mirror the change in the control tree, refresh the affected menus and update the
        /// expanded sections; a failed model call leaves the page unchanged. The modified-state
        /// script is registered afterwards, whatever the command.
        /// </summary>
        private void onMenuItemClick(object sender, HnMenuItemClickEventInfo info)
        {
            if (rootElement == null)
            {
                return;
            }

            // Looked up by id into a local that shares the field's name.
            SmartNavControl snControl = (SmartNavControl)FindControl("snControl");
            // SourceId is the row id the menu was shown for. Extension is empty for section rows
            // and names an attribute for attribute rows.
            HnTools.IdParts parts = HnTools.ExtractAttributeIds(info.SourceId);
            string menuItem = info.MenuItem;

            switch (menuItem)
            {
                case "New Case":
                    {
                        HNSelectContentType hnSelectContentType = (HNSelectContentType)rootElement.SearchNode(parts.BaseId);
                        HNCase newCase = new HNCase();
                        // The case goes in at index AllChildren.Length - 1 and its panel at
                        // Controls.Count - 1, so each lands just before the last existing child
                        // and control. The panel starts with empty menu references, which
                        // updateCaseMenus fills right after.
                        if (hnSelectContentType.InsertChild(hnSelectContentType.AllChildren.Length - 1, newCase))
                        {
                            Control panel = this.FindControl(HnTools.GetPanelId(hnSelectContentType.Id));
                            panel.Controls.AddAt(panel.Controls.Count - 1, this.createCasePanel(newCase, "", ""));
                            updateCaseMenus(hnSelectContentType);
                            // Both the parent and the new section are marked expanded so the new
                            // case shows open.
                            snControl.AppendExpandedSection(hnSelectContentType.Id);
                            snControl.AppendExpandedSection(newCase.Id);
                        }
                    }
                    break;
                case "New Source-Format":
                    {
                        HNSelectContentType hnSelectContentType = (HNSelectContentType)rootElement.SearchNode(parts.BaseId);
                        HNOutput newOutput = new HNOutput();
                        // Each New X-Format command builds an output with that format and one
                        // empty conversion step, then adds it as the select's last child.
                        newOutput.Format = "Source";
                        newOutput.AddChild(new HNConversionStep());
                        if (hnSelectContentType.AddChild(newOutput))
                        {
                            Control panel = this.FindControl(HnTools.GetPanelId(hnSelectContentType.Id));
                            panel.Controls.AddAt(panel.Controls.Count - 1, this.createOutputPanel(newOutput));
                            // A new output removes its New X-Format entry from the select's menu,
                            // hence the select menu refresh.
                            updateSelectContentTypeMenus(false);
                            snControl.AppendExpandedSection(hnSelectContentType.Id);
                            snControl.AppendExpandedSection(newOutput.Id);
                        }
                    }
                    break;
                case "New Native-Format":
                    {
                        HNSelectContentType hnSelectContentType = (HNSelectContentType)rootElement.SearchNode(parts.BaseId);
                        HNOutput newOutput = new HNOutput();
                        newOutput.Format = "Native";
                        newOutput.AddChild(new HNConversionStep());
                        if (hnSelectContentType.AddChild(newOutput))
                        {
                            Control panel = this.FindControl(HnTools.GetPanelId(hnSelectContentType.Id));
                            panel.Controls.AddAt(panel.Controls.Count - 1, this.createOutputPanel(newOutput));
                            updateSelectContentTypeMenus(false);
                            snControl.AppendExpandedSection(hnSelectContentType.Id);
                            snControl.AppendExpandedSection(newOutput.Id);
                        }
                    }
                    break;
                case "New Pdf-Format":
                    {
                        HNSelectContentType hnSelectContentType = (HNSelectContentType)rootElement.SearchNode(parts.BaseId);
                        HNOutput newOutput = new HNOutput();
                        newOutput.Format = "Pdf";
                        newOutput.AddChild(new HNConversionStep());
                        if (hnSelectContentType.AddChild(newOutput))
                        {
                            Control panel = this.FindControl(HnTools.GetPanelId(hnSelectContentType.Id));
                            panel.Controls.AddAt(panel.Controls.Count - 1, this.createOutputPanel(newOutput));
                            updateSelectContentTypeMenus(false);
                            snControl.AppendExpandedSection(hnSelectContentType.Id);
                            snControl.AppendExpandedSection(newOutput.Id);
                        }
                    }
                    break;
                case "New Flash-Format":
                    {
                        HNSelectContentType hnSelectContentType = (HNSelectContentType)rootElement.SearchNode(parts.BaseId);
                        HNOutput newOutput = new HNOutput();
                        newOutput.Format = "Flash";
                        newOutput.AddChild(new HNConversionStep());
                        if (hnSelectContentType.AddChild(newOutput))
                        {
                            Control panel = this.FindControl(HnTools.GetPanelId(hnSelectContentType.Id));
                            panel.Controls.Add(this.createOutputPanel(newOutput));
                            this.updateSelectContentTypeMenus(false);
                            snControl.AppendExpandedSection(hnSelectContentType.Id);
                            snControl.AppendExpandedSection(newOutput.Id);
                        }
                    }
                    break;
                case "New Audio-Format":
                    {
                        HNSelectContentType hnSelectContentType = (HNSelectContentType)rootElement.SearchNode(parts.BaseId);
                        HNOutput newOutput = new HNOutput();
                        newOutput.Format = "Audio";
                        newOutput.AddChild(new HNConversionStep());
                        if (hnSelectContentType.AddChild(newOutput))
                        {
                            Control panel = this.FindControl(HnTools.GetPanelId(hnSelectContentType.Id));
                            panel.Controls.AddAt(panel.Controls.Count - 1, this.createOutputPanel(newOutput));
                            this.updateSelectContentTypeMenus(false);
                            snControl.AppendExpandedSection(hnSelectContentType.Id);
                            snControl.AppendExpandedSection(newOutput.Id);
                        }
                    }
                    break;
                case "New Transformed-Format":
                    {
                        HNSelectContentType hnSelectContentType = (HNSelectContentType)rootElement.SearchNode(parts.BaseId);
                        HNOutput newOutput = new HNOutput();
                        newOutput.Format = "Transformed";
                        newOutput.AddChild(new HNConversionStep());
                        if (hnSelectContentType.AddChild(newOutput))
                        {
                            Control panel = this.FindControl(HnTools.GetPanelId(hnSelectContentType.Id));
                            panel.Controls.AddAt(panel.Controls.Count - 1, this.createOutputPanel(newOutput));
                            this.updateSelectContentTypeMenus(false);
                            snControl.AppendExpandedSection(hnSelectContentType.Id);
                            snControl.AppendExpandedSection(newOutput.Id);
                        }
                    }
                    break;
                case "Move Up":
                    {
                        HNNode hnNode = rootElement.SearchNode(parts.BaseId);
                        HNElement parentElement = hnNode.ParentNode;
                        // The model moves first. The section control is then taken out and
                        // reinserted one index earlier, which keeps the control order equal to the
                        // model order. With controls A, B, C, moving B removes it (leaving A, C)
                        // and adds it at index 0, giving B, A, C.
                        if (parentElement.MoveChildUp(hnNode.Id, true, true))
                        {
                            Control section = this.FindControl(HnTools.GetSectionId(hnNode.Id));
                            Control panel = section.Parent;
                            int sectionIndex = panel.Controls.IndexOf(section);
                            panel.Controls.Remove(section);
                            panel.Controls.AddAt(sectionIndex - 1, section);
                            // A moved case refreshes only its sibling cases; anything else
                            // refreshes the select rows.
                            if (hnNode is HNCase)
                            {
                                this.updateCaseMenus((HNSelectContentType)parentElement);
                            }
                            else
                            {
                                this.updateSelectContentTypeMenus(false);
                            }
                        }
                    }
                    break;
                case "Move Down":
                    {
                        HNNode hnNode = rootElement.SearchNode(parts.BaseId);
                        HNElement parentElement = hnNode.ParentNode;
                        if (parentElement.MoveChildDown(hnNode.Id, true, true))
                        {
                            Control section = this.FindControl(HnTools.GetSectionId(hnNode.Id));
                            Control panel = section.Parent;
                            int sectionIndex = panel.Controls.IndexOf(section);
                            panel.Controls.Remove(section);
                            // The index is read before removal, so adding at sectionIndex + 1
                            // moves the section one place later. With controls A, B, C, B's index
                            // is 1; after removal A, C, adding at 2 gives A, C, B.
                            panel.Controls.AddAt(sectionIndex + 1, section);
                            if (hnNode is HNCase)
                            {
                                this.updateCaseMenus((HNSelectContentType)parentElement);
                            }
                            else
                            {
                                this.updateSelectContentTypeMenus(false);
                            }
                        }
                    }
                    break;
                case "Copy":
                    {
                        HNNode hnNode = rootElement.SearchNode(parts.BaseId);
                        // A deep clone goes into session, so later edits to the original do not
                        // change what gets pasted.
                        Session["ClipBoard"] = hnNode.Clone(true);

                        // Both flags are reset, then set from the copied node's path, so copying
                        // any other kind of node clears both paste options.
                        enablePasteSelectContentType = false;
                        enablePasteCase = false;
                        switch (hnNode.XPath)
                        {
                            case "/DallemexConfiguration/PublishingServer/Converters/SelectContentType":
                                enablePasteSelectContentType = true;
                                break;
                            case "/DallemexConfiguration/PublishingServer/Converters/SelectContentType/Case":
                                enablePasteCase = true;
                                break;
                        }

                        // Passing true also refreshes every case menu, since paste entries may
                        // appear or vanish at both levels.
                        this.updateSelectContentTypeMenus(true);
                    }
                    break;
                case "Paste Before":
                    {
                        HNNode hnNode = rootElement.SearchNode(parts.BaseId);
                        // Cloned again for each paste, so the session copy is never attached to
                        // the tree and can be pasted repeatedly.
                        HNNode clipBoard = ((HNNode)copiedNode).Clone(true);
                        HNElement parentNode = hnNode.ParentNode;
                        // Inserting at the target's own index puts the copy directly before it,
                        // and the panel goes at the target section's control index for the same
                        // effect.
                        if (parentNode.InsertChild(parentNode.IndexOf(hnNode), clipBoard))
                        {
                            Control section = this.FindControl(HnTools.GetSectionId(hnNode.Id));
                            Control panel = section.Parent;
                            switch (clipBoard.XPath)
                            {
                                case "/DallemexConfiguration/PublishingServer/Converters/SelectContentType":
                                    panel.Controls.AddAt(panel.Controls.IndexOf(section),
                                        this.createSelectContentTypePanel((HNSelectContentType)clipBoard, "", ""));
                                    this.updateSelectContentTypeMenus(false);
                                    break;
                                case "/DallemexConfiguration/PublishingServer/Converters/SelectContentType/Case":
                                    panel.Controls.AddAt(panel.Controls.IndexOf(section),
                                        this.createCasePanel((HNCase)clipBoard, "", ""));
                                    this.updateCaseMenus((HNSelectContentType)parentNode);
                                    break;
                            }
                            (snControl).AppendExpandedSection(clipBoard.Id);
                        }
                    }
                    break;
                case "Paste After":
                    {
                        HNNode hnNode = rootElement.SearchNode(parts.BaseId);
                        HNNode clipBoard = ((HNNode)copiedNode).Clone(true);
                        HNElement parentNode = hnNode.ParentNode;
                        bool isFinished;
                        // When the target is the last child the copy is appended; otherwise it is
                        // inserted at the target index + 1. With three children, a target at index
                        // 2 appends, and a target at index 0 inserts at 1.
                        if (parentNode.IndexOf(hnNode) == parentNode.AllChildren.Length - 1)
                        {
                            isFinished = parentNode.AddChild(clipBoard);
                        }
                        else
                        {
                            isFinished = parentNode.InsertChild(parentNode.IndexOf(hnNode) + 1, clipBoard);
                        }
                        if (isFinished)
                        {
                            Control section = this.FindControl(HnTools.GetSectionId(hnNode.Id));
                            Control panel = section.Parent;
                            switch (clipBoard.XPath)
                            {
                                case "/DallemexConfiguration/PublishingServer/Converters/SelectContentType":
                                    // A select section that is last in its container gets the new
                                    // panel appended instead of inserted past the end.
                                    if (panel.Controls.IndexOf(section) < panel.Controls.Count - 1)
                                    {
                                        panel.Controls.AddAt(panel.Controls.IndexOf(section) + 1,
                                            this.createSelectContentTypePanel((HNSelectContentType)clipBoard, "", ""));
                                    }
                                    else
                                    {
                                        panel.Controls.Add(
                                            this.createSelectContentTypePanel((HNSelectContentType)clipBoard, "", ""));
                                    }
                                    this.updateSelectContentTypeMenus(false);
                                    break;
                                case "/DallemexConfiguration/PublishingServer/Converters/SelectContentType/Case":
                                    panel.Controls.AddAt(panel.Controls.IndexOf(section) + 1,
                                        this.createCasePanel((HNCase)clipBoard, "", ""));
                                    this.updateCaseMenus((HNSelectContentType)parentNode);
                                    break;
                            }
                            ((SmartNavControl) this.FindControl("snControl")).AppendExpandedSection(clipBoard.Id);
                        }
                    }
                    break;
                case "Remove":
                    {
                        HNNode hnNode = rootElement.SearchNode(parts.BaseId);
                        // An empty Extension means a whole section row. Otherwise the menu came
                        // from an attribute row, and only that attribute and its table row are
                        // removed.
                        if (parts.Extension == "")
                        {
                            HNElement parentNode = hnNode.ParentNode;
                            if (parentNode.RemoveChild(hnNode))
                            {
                                Control section = this.FindControl(HnTools.GetSectionId(hnNode.Id));
                                Control panel = section.Parent;
                                // After a successful model removal, the section control is dropped
                                // and the menus of its siblings are refreshed. The id is also
                                // taken off the expanded list.
                                panel.Controls.Remove(section);
                                switch (hnNode.XPath)
                                {
                                    case "/DallemexConfiguration/PublishingServer/Converters/SelectContentType":
                                        this.updateSelectContentTypeMenus(false);
                                        break;
                                    case "/DallemexConfiguration/PublishingServer/Converters/SelectContentType/Case":
                                        this.updateCaseMenus((HNSelectContentType)parentNode);
                                        break;
                                }
                                ((SmartNavControl)this.FindControl("snControl")).RemoveExpandedSection(hnNode.Id);
                            }
                        }
                        else
                        {
                            HNElement hnElement = (HNElement)hnNode;
                            hnElement.Attributes.Remove(parts.Extension);
                            Control tableRow = this.FindControl(HnTools.GetTableRowId(info.SourceId));
                            Control panel = tableRow.Parent;
                            panel.Controls.Remove(tableRow);
                        }
                    }
                    break;
            }

            // Runs after every command, including ones whose model call failed, so the client's
            // modified indicator stays current.
            HnTools.RegisterConfigurationChangeScript(this, configuration.IsModified);
        }

        /// <summary>
        /// Web Forms init: the designer setup runs before the base class raises Init.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }
    }
}
