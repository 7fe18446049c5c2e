/*
 * An ASP.NET page that shows and edits the transformer list of a publishing-server configuration
 * kept in the session. Page_Load reads the configuration, edit mode and clipboard from the
 * session. It fills a publisher-name pick list, creates three shared context menus and builds one
 * section per transformer, each with its PublishUsing rows. Menu clicks and enabled checkboxes
 * first change the model, and only when the model accepts the change do they update the control
 * tree and rebuild the per-row menu item lists. RemoteUpdate is a remote-scripting entry point
 * that writes one attribute value from the browser. The handlers depend on the fields Page_Load
 * sets, which is why they return early when rootElement is null.
 */
namespace HNConfiguration.PublishingServer
{
    using HNConfiguration.Controls;
    using System;
    using System.Text;
    using System.Web;
    using DalleMex.AdminManager.WebControls;
    using HNConfiguration.Model;
    using HNConfiguration.Model.PublishingServer;
    using HNConfiguration.Model.PublishingServer.Transformers;
    using System.Collections.Specialized;
    using System.Collections.Generic;

    /// <summary>
    /// The fields live for one request only: Page_Load fills them from the session and query
    /// string, and the postback event handlers then read them.
    /// </summary>
    public class TransformersForm : Page
    {
        private HNConfigAdmin configuration;
        /// <summary>
        /// Set from the nodeId query parameter; when it is null, Page_Load stops before building
        /// anything and both event handlers do nothing.
        /// </summary>
        private HNTransformers rootElement;
        private bool isEditMode;
        /// <summary>
        /// Read from the session at load time; the paste cases never insert this object itself,
        /// only the result of its Clone().
        /// </summary>
        private Object copiedNode;
        private string copiedNodeXPath;
        /// <summary>
        /// True when the clipboard held a node with the exact Transformer XPath at load time, or
        /// after a Copy click in the current request.
        /// </summary>
        private bool enablePaste;
        /// <summary>
        /// One menu instance is shared by all transformer header rows; each row gets its own show
        /// reference that carries its id and the subset of items allowed for it.
        /// </summary>
        private HnMenu transformerMenu;
        private HnMenu publishUsingsMenu;
        private HnMenu publishUsingMenu;
        protected System.Web.UI.WebControls.PlaceHolder contentsPlaceHolder;
        protected SmartNavControl snControl;
        protected System.Web.UI.HtmlControls.HtmlGenericControl publisherNameSelect;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        /// <summary>
        /// Called through remote scripting, which Page_Load dispatches before it loads any fields,
        /// so this method reads the configuration from the session itself. nodeId carries both an
        /// element id and an attribute name, split apart by ExtractAttributeIds. Returns an empty
        /// string when the id does not resolve to an element. Otherwise it returns "changed" or
        /// "unchanged" from the configuration's modified flag, for example "changed" or
        /// "changed&lt;&gt;headerId&lt;&gt;NewName".
        /// </summary>
        [AMS.Web.RemoteMethod()]
        public string RemoteUpdate(string nodeId, string nodeValue)
        {
            configuration = (HNConfigAdmin) Session["AdminConfig"];

            HnTools.IdParts idParts = HnTools.ExtractAttributeIds(nodeId);
            HNNode hnNode = configuration.SearchNode(idParts.BaseId);
            if (!(hnNode is HNElement))
                return "";

            HNElement hnElement = (HNElement) hnNode;
            hnElement.Attributes[idParts.Extension].Value = nodeValue;

            StringBuilder returnString = new StringBuilder();
            returnString.Append(configuration.IsModified ? "changed" : "unchanged");

            // The header row shows the transformer's Name, so only a Name edit on a transformer
            // sends the header id and the new text back, letting the browser refresh the header.
            if (hnElement is HNTransformer && idParts.Extension == "Name")
            {
                returnString.Append("<>" + HnTools.GetTableRowHeaderInfoId(hnElement.Id));
                returnString.Append("<>" + hnElement.Attributes["Name"].Value);
            }

            return returnString.ToString();
        }

        //**************************************************************
        // Event handler called when the page is loaded.
        //--------------------------------------------------------------

        protected void Page_Load(Object sender, EventArgs e)
        {
            // A remote call is fully handled here, so no controls are built and no session state
            // is read for it.
            if (AMS.Web.RemoteScripting.InvokeMethod(this))
                return;

            string transformersId = Request.QueryString["nodeId"];

            //
            // get content variables from session
            //--------------------------------------------------------------

            configuration = (HNConfigAdmin) Session["AdminConfig"];
            // When the id does not resolve, the page renders with no panels.
            rootElement = (HNTransformers) configuration.GetNode(transformersId);
            if (rootElement == null)
                return;

            // The session must already hold IsEditMode as a bool, because unboxing a missing value
            // throws.
            isEditMode = (bool) Session["IsEditMode"];
            copiedNode = Session["ClipBoard"];
            copiedNodeXPath = (copiedNode == null) ? "<none>" : ((HNNode) copiedNode).XPath;
            // An exact match is required, so a copied node of any other kind, such as a
            // PublishUsing, leaves paste disabled.
            enablePaste = copiedNodeXPath == "/DallemexConfiguration/PublishingServer/Transformers/Transformer";

            //
            // fill publiser's name select list
            //--------------------------------------------------------------

            if (isEditMode)
            {
                // Names are collected across every publishing server and publishers group; the
                // Contains check keeps each name once, in the order it is first seen.
                StringCollection publisherNames = new StringCollection();

                HNPublishingServer[] publishingServers = configuration.AllPublishingServerElements;
                foreach (HNPublishingServer server in publishingServers)
                {
                    HNPublishers[] publisherss = server.AllPublishersElements;
                    foreach (HNPublishers publishers in publisherss)
                    {
                        HNConfiguration.Model.PublishingServer.Publishers.HNPublisher[] publishes = publishers.AllPublisherElements;
                        foreach (HNConfiguration.Model.PublishingServer.Publishers.HNPublisher publish in publishes)
                        {
                            if (!publisherNames.Contains(publish.Name))
                                publisherNames.Add(publish.Name);
                        }
                    }
                }

                // One clickable div per name, with ids numbered from 1. The class alternates by
                // index, so item 1 gets SelectItem, item 2 SelectItemAlt, item 3 SelectItem again.
                int count = publisherNames.Count;
                for (int i = 0; i < count; i++)
                {
                    String divId = "publisherNameSelectItem" + (i + 1);
                    System.Web.UI.HtmlControls.HtmlGenericControl div = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
                    div.ID = divId;
                    div.Attributes["class"] = (i % 2 == 0) ? "SelectItem" : "SelectItemAlt";
                    // The name is JavaScript-encoded because it is embedded inside a single-quoted
                    // script argument.
                    div.Attributes["onclick"] = "publisherNameSelectItemClick('" + HttpUtility.JavaScriptStringEncode(publisherNames[i]) + "')";
                    div.Attributes["onmouseover"] = "publisherNameSelectItemMouseOver('" + divId + "')";
                    div.Attributes["onmouseout"] = "publisherNameSelectItemMouseOut('" + divId + "')";

                    System.Web.UI.HtmlControls.HtmlGenericControl nobr = new System.Web.UI.HtmlControls.HtmlGenericControl("nobr");
                    // InnerText writes the name as text, not as markup.
                    nobr.InnerText = publisherNames[i];
                    div.Controls.Add(nobr);

                    publisherNameSelect.Controls.Add(div);
                }
            }

            //
            // create menus
            //--------------------------------------------------------------

            transformerMenu = new HnMenu("tMenu", new string[]{"Move Up", "Move Down", "Copy", "Paste Before", "Paste After", "Remove",});
            transformerMenu.MenuItemClick += new HnMenuItemClickEventHandler(onMenuItemClick);
            // The three menus are the first three children of contentsPlaceHolder, and the
            // transformer panels follow them.
            contentsPlaceHolder.Controls.Add(transformerMenu);

            publishUsingsMenu = new HnMenu("pusMenu", new string[]{"New PublisherName"});
            publishUsingsMenu.MenuItemClick += new HnMenuItemClickEventHandler(onMenuItemClick);
            contentsPlaceHolder.Controls.Add(publishUsingsMenu);

            publishUsingMenu = new HnMenu("puMenu", new string[]{"Remove",});
            publishUsingMenu.MenuItemClick += new HnMenuItemClickEventHandler(onMenuItemClick);
            contentsPlaceHolder.Controls.Add(publishUsingMenu);

            //
            // draw transformer panels
            //--------------------------------------------------------------

            StringCollection menuItems = new StringCollection();
            // The hide reference is the same for every row; only the show reference differs.
            string hideMenuRef = transformerMenu.GetMenuHideReference();
            HNTransformer[] hnTransformers = rootElement.AllTransformerElements;
            // Item rules by position: with three transformers, row 0 gets Move Down, Copy and
            // Remove, row 1 gets Move Up, Move Down, Copy and Remove, and row 2 gets Move Up, Copy
            // and Remove. A lone transformer gets only Copy plus the paste items, so the last
            // transformer cannot be removed from this menu.
            for (int i = 0, n = hnTransformers.Length; i < n; i++)
            {
                menuItems.Clear();
                if (0 < i)
                    menuItems.Add("Move Up");
                if (i < n - 1)
                    menuItems.Add("Move Down");
                menuItems.Add("Copy");
                if (enablePaste)
                    menuItems.AddRange(new String[] {"Paste Before", "Paste After"});
                if (n > 1)
                    menuItems.Add("Remove");
                // The transformer id passed here comes back as info.SourceId when an item is
                // clicked.
                string showMenuRef = transformerMenu.GetMenuShowReference(hnTransformers[i].Id, menuItems);

                contentsPlaceHolder.Controls.Add(createTransformerPanel(hnTransformers[i], showMenuRef, hideMenuRef));
            }
        }

        /// <summary>
        /// Builds a section holding a header row (twistie, menu and enabled checkbox) and a content
        /// panel with Name, ClassName and AssemblyFile rows plus the PublishUsing panel. The paste
        /// cases call it with empty menu references and then call updateTransformerMenus to fill
        /// the menus in.
        /// </summary>
        private HnSectionPanel createTransformerPanel(HNTransformer hnTransformer, string menuShowRef, string menuHideRef)
        {
            string baseId = hnTransformer.Id;

            //
            // transformer header section
            //--------------------------------------------------------------

            HnCss hc1 = new HnCss(HnIndents.Indent1, HnStyles.Normal);
            HnSectionPanel sectionPanel = new HnSectionPanel(baseId, hc1);

            HnTable table = new HnTable(hc1);
            table.Rows.Add(new HnTableGridCols(hc1, false));
            {
                HnTableRowHeader row = new HnTableRowHeader(baseId, hc1, "Transformer", isEditMode, hnTransformer.Name);
                row.CreateTwistie();
                row.CreateMenu(menuShowRef, menuHideRef);
                // The checkbox id encodes the transformer id, which onEnabledCheckChanged recovers
                // with ExtractEnableCheckBoxBaseId.
                row.CreateEnabledCheck(hnTransformer.IsEnabled, new EventHandler(onEnabledCheckChanged));
                table.Rows.Add(row);
            }
            table.Rows.Add(new HnTableGridCols(hc1, false));
            sectionPanel.Controls.Add(table);

            //
            // transformer content panel
            //--------------------------------------------------------------

            HnCss hc2 = new HnCss(HnIndents.Indent2, HnStyles.End);
            HnPanelPanel contentPanel = new HnPanelPanel(baseId, hc2);

            table = new HnTable(hc2);
            table.Rows.Add(new HnTableGridCols(hc2, true));
            table.Rows.Add(new HnTableRowText(hnTransformer, "Name", hc2, isEditMode));
            table.Rows.Add(new HnTableRowText(hnTransformer, "ClassName", hc2, isEditMode));
            table.Rows.Add(new HnTableRowText(hnTransformer, "AssemblyFile", hc2, isEditMode));
            table.Rows.Add(new HnTableGridCols(hc2, true));
            contentPanel.Controls.Add(table);
            // The panel is added only when at least one PublishUsing exists, because
            // createPublishUsingsPanel reads the first element to build its id. A transformer with
            // none therefore shows no "New PublisherName" header.
            if (hnTransformer.AllPublishUsingElements.Length > 0)
                contentPanel.Controls.Add(createPublishUsingsPanel(hnTransformer.AllPublishUsingElements));
            sectionPanel.Controls.Add(contentPanel);

            return sectionPanel;
        }

        /// <summary>
        /// The base id is the parent transformer's id plus "_PublishUsings", so a transformer with
        /// id "T1" gives "T1_PublishUsings". That id is the menu's source id, from which the "New
        /// PublisherName" handler finds both the transformer and this panel's row table.
        /// </summary>
        private HnSectionPanel createPublishUsingsPanel(HNPublishUsing[] hnPublishUsings)
        {
            string baseId = hnPublishUsings[0].ParentNode.Id + "_PublishUsings";
            string showMenuRef;
            string hideMenuRef;

            //
            // publish usings header section
            //--------------------------------------------------------------

            HnCss hc1 = new HnCss(HnIndents.Indent2, HnStyles.Start);
            HnSectionPanel sectionPanel = new HnSectionPanel(baseId, hc1);

            HnTable table = new HnTable(hc1);
            table.Rows.Add(new HnTableGridCols(hc1, false));
            {
                HnTableRowHeader row = new HnTableRowHeader(baseId, hc1, "PublishUsing", isEditMode, "");
                showMenuRef = publishUsingsMenu.GetMenuShowReference(baseId, new string[] {"New PublisherName"});
                hideMenuRef = publishUsingsMenu.GetMenuHideReference();
                row.CreateMenu(showMenuRef, hideMenuRef);
                table.Rows.Add(row);
            }
            table.Rows.Add(new HnTableGridCols(hc1, false));
            sectionPanel.Controls.Add(table);

            //
            // publish usings content panel
            //--------------------------------------------------------------

            HnCss hc2 = new HnCss(HnIndents.Indent3, HnStyles.Start | HnStyles.End);
            // Unlike the header table, this table gets the base id, so the "New PublisherName"
            // handler can find it with GetTableId(info.SourceId) and append a row.
            table = new HnTable(baseId, hc2);

            table.Rows.Add(new HnTableGridCols(hc2, true));
            hideMenuRef = publishUsingMenu.GetMenuHideReference();
            for (int i = 0, n = hnPublishUsings.Length; i < n; i++)
            {
                HnTableRowText row = new HnTableRowText(hnPublishUsings[i], "PublisherName", hc2, isEditMode);

                // In edit mode, a double click opens the shared publisher-name list for this
                // textbox and losing focus hides it.
                if (isEditMode)
                {
                    row.ValueTextBox.Attributes["ondblclick"] = "publisherNameSelectShow('" + row.BaseId + "');";
                    row.ValueTextBox.Attributes["onblur"] = "publisherNameSelectHide();";
                    row.ValueTextBox.ToolTip = "Double click on the field to display/hide the selection list.";

                    // Remove is offered only while more than one row exists, so the menu never
                    // removes the last PublishUsing. updatePublishUsingMenus keeps the same rule
                    // after adds and removes.
                    if (n > 1)
                    {
                        showMenuRef = publishUsingMenu.GetMenuShowReference(row.BaseId, new string[] {"Remove"});
                        row.CreateMenu(showMenuRef, hideMenuRef);
                    }
                }
                table.Rows.Add(row);
            }
            table.Rows.Add(new HnTableGridCols(hc2, true));
            sectionPanel.Controls.Add(table);

            return sectionPanel;
        }

        /// <summary>
        /// Reapplies Page_Load's item rules to every transformer header row after a move, copy,
        /// paste or remove, finding each row by the id derived from the transformer id. It reads
        /// the current model order, so it must run after the model change. Rows that are not found
        /// are skipped.
        /// </summary>
        private void updateTransformerMenus()
        {
            StringCollection menuItems = new StringCollection(); ;
            string hideMenuRef = transformerMenu.GetMenuHideReference();
            HnTableRow row;
            HNTransformer[] hnTransformers = rootElement.AllTransformerElements;
            for (int i = 0, n = hnTransformers.Length; i < n; i++)
            {
                row = (HnTableRow) FindControl(HnTools.GetTableRowId(hnTransformers[i].Id));
                if (row == null)
                    continue;

                menuItems.Clear();
                if (0 < i)
                    menuItems.Add("Move Up");
                if (i < n - 1)
                    menuItems.Add("Move Down");
                menuItems.Add("Copy");
                if (enablePaste)
                    menuItems.AddRange(new String[] {"Paste Before", "Paste After"});
                if (n > 1)
                    menuItems.Add("Remove");
                string showMenuRef = transformerMenu.GetMenuShowReference(hnTransformers[i].Id, menuItems);
                row.UpdateMenuReferences(showMenuRef, hideMenuRef);
            }
        }

        /// <summary>
        /// Refreshes the Remove menu on each PublishUsing row of one transformer. With two or more
        /// rows, every row gets Remove; with one, its menu is taken away. For example, removing one
        /// of two rows leaves the survivor without a menu, and adding a second row gives both rows
        /// Remove.
        /// </summary>
        private void updatePublishUsingMenus(HNTransformer hnTransformer)
        {
            string showMenuRef;
            string hideMenuRef = publishUsingMenu.GetMenuHideReference();
            HnTableRow row;
            HNPublishUsing[] hnPublishUsings = hnTransformer.AllPublishUsingElements;
            string attribBaseId;
            int i = 0, n = hnPublishUsings.Length;
            for (; i < n; i++)
            {
                // The row id is built from the PublishUsing id plus the attribute name, matching
                // the row.BaseId that createPublishUsingsPanel used for the menu source id.
                attribBaseId = HnTools.CreateAttributeId(hnPublishUsings[i].Id, "PublisherName");
                row = (HnTableRow) FindControl(HnTools.GetTableRowId(attribBaseId));
                if (row == null)
                    continue;

                if (n > 1)
                {
                    showMenuRef = publishUsingMenu.GetMenuShowReference(attribBaseId, new string[] { "Remove" });
                    row.UpdateMenuReferences(showMenuRef, hideMenuRef);
                }
                else
                    row.RemoveMenu();
            }
        }

        //**************************************************************
        // Event handlers for user initiated events
        //--------------------------------------------------------------

        private void onEnabledCheckChanged(object sender, EventArgs e)
        {
            // Handles postback changes to a transformer's enabled checkbox; it needs the fields
            // that Page_Load sets.
            if (rootElement == null)
                return;

            System.Web.UI.WebControls.CheckBox checkBox = (System.Web.UI.WebControls.CheckBox) sender;
            string checkId = checkBox.ID;
            bool isEnabled = checkBox.Checked;

            string nodeId = HnTools.ExtractEnableCheckBoxBaseId(checkId);
            HNElement hnElement = (HNElement) rootElement.SearchNode(nodeId);
            hnElement.IsEnabled = isEnabled;

            // Sends the configuration's modified flag to the browser after the model change.
            HnTools.RegisterConfigurationChangeScript(this, configuration.IsModified);
        }

        /// <summary>
        /// Dispatches on the clicked item's text, which must match the strings given to the menus.
        /// Each case changes the model first and touches controls and menus only when the model
        /// call reports success. The modified flag is sent to the browser after every click, even
        /// when nothing changed.
        /// </summary>
        private void onMenuItemClick(Object sender, HnMenuItemClickEventInfo info)
        {
            if (rootElement == null)
                return;

            HNNode currentNode;
            HNElement parentElement;
            HNTransformer transformer;
            HNPublishUsing publishUsing;
            System.Web.UI.Control control;
            System.Web.UI.Control parent;
            int indexOf;
            bool addedNode;
            // The smart-nav control keeps track of expanded sections, so a new or changed
            // transformer section is recorded as expanded for the next render.
            SmartNavControl smartNavControl = (SmartNavControl) FindControl("snControl");

            HnTools.IdParts idParts = HnTools.ExtractAttributeIds(info.SourceId);
            switch (info.MenuItem)
            {
                // Here the source id is the PublishUsings header id, whose base part is the
                // transformer's id.
                case "New PublisherName":
                    transformer = (HNTransformer) rootElement.SearchNode(idParts.BaseId);
                    publishUsing = new HNPublishUsing();
                    if (transformer.AddChild(publishUsing))
                    {
                        HnTable baseTable = (HnTable) FindControl(HnTools.GetTableId(info.SourceId));
                        string attribBaseId = HnTools.CreateAttributeId(publishUsing.Id, "PublisherName");
                        HnCss css = new HnCss(HnIndents.Indent3, HnStyles.Start | HnStyles.End);
                        baseTable.Rows.Add(new HnTableRowText(publishUsing, "PublisherName", css, isEditMode));
                        updatePublishUsingMenus(transformer);
                        // Keeps the parent transformer section expanded so the new row stays
                        // visible.
                        smartNavControl.AppendExpandedSection(transformer.Id);
                    }
                    break;

                // Move Up is offered only for rows after the first, so the control one slot
                // earlier is the previous transformer panel and not one of the three menus. For
                // example, a panel at index 4 is removed and reinserted at index 3.
                case "Move Up":
                    currentNode = rootElement.SearchNode(idParts.BaseId);
                    parentElement = currentNode.ParentNode;
                    if (parentElement.MoveChildUp(currentNode.Id, true, true))
                    {
                        control = FindControl(HnTools.GetSectionId(currentNode.Id));
                        parent = control.Parent;
                        indexOf = parent.Controls.IndexOf(control);
                        parent.Controls.Remove(control);
                        parent.Controls.AddAt(indexOf - 1, control);
                        updateTransformerMenus();
                    }
                    break;

                // After Remove, the panel that followed shifts down into indexOf, so inserting at
                // indexOf + 1 puts the moved panel after it. For example, from index 4 it ends up
                // at index 5.
                case "Move Down":
                    currentNode = rootElement.SearchNode(idParts.BaseId);
                    parentElement = currentNode.ParentNode;
                    if (parentElement.MoveChildDown(currentNode.Id, true, true))
                    {
                        control = FindControl(HnTools.GetSectionId(currentNode.Id));
                        parent = control.Parent;
                        indexOf = parent.Controls.IndexOf(control);
                        parent.Controls.Remove(control);
                        parent.Controls.AddAt(indexOf + 1, control);
                        updateTransformerMenus();
                    }
                    break;

                case "Copy":
                    // The clipboard is stored in the session for later requests. copiedNode still
                    // holds the clipboard as read at load time, while enablePaste is set here so
                    // the rebuilt menus offer paste at once.
                    Session["ClipBoard"] = rootElement.SearchNode(idParts.BaseId).Clone(true);
                    enablePaste = true;
                    updateTransformerMenus();
                    break;

                // Inserting at the current node's index pushes it one place later, so the pasted
                // transformer comes before it. The new panel is placed at the current panel's
                // position to match.
                case "Paste Before":
                    currentNode = rootElement.SearchNode(idParts.BaseId);
                    transformer = ((HNTransformer) copiedNode).Clone();
                    if (rootElement.InsertChild(rootElement.IndexOf(currentNode), transformer))
                    {
                        control = FindControl(HnTools.GetSectionId(currentNode.Id));
                        parent = control.Parent;
                        parent.Controls.AddAt(parent.Controls.IndexOf(control), createTransformerPanel(transformer, "", ""));
                        updateTransformerMenus();
                        smartNavControl.AppendExpandedSection(transformer.Id);
                    }
                    break;

                case "Paste After":
                    currentNode = rootElement.SearchNode(idParts.BaseId);
                    transformer = ((HNTransformer) copiedNode).Clone();
                    // When the current node is the last child, the clone is appended; otherwise it
                    // is inserted at the next index.
                    if (rootElement.IndexOf(currentNode) == rootElement.AllChildren.Length - 1)
                        addedNode = rootElement.AddChild(transformer);
                    else
                        addedNode = rootElement.InsertChild(rootElement.IndexOf(currentNode) + 1, transformer);
                    if (addedNode)
                    {
                        control = FindControl(HnTools.GetSectionId(currentNode.Id));
                        parent = control.Parent;
                        // The control tree follows the same rule: insert after the current panel,
                        // or append when that panel is the last control.
                        if (parent.Controls.IndexOf(control) < parent.Controls.Count - 1)
                            parent.Controls.AddAt(parent.Controls.IndexOf(control) + 1, createTransformerPanel(transformer, "", ""));
                        else
                            parent.Controls.Add(createTransformerPanel(transformer, "", ""));
                        updateTransformerMenus();
                        smartNavControl.AppendExpandedSection(transformer.Id);
                    }
                    break;

                // Handles both menus. A PublishUsing row's source id is its attribute id, so its
                // row is found with GetTableRowId, while a transformer's whole section is found by
                // the node id.
                case "Remove":
                    currentNode = rootElement.SearchNode(idParts.BaseId);
                    if (currentNode is HNPublishUsing)
                    {
                        transformer = (HNTransformer) currentNode.ParentNode;
                        if (transformer.RemoveChild(currentNode))
                        {
                            control = FindControl(HnTools.GetTableRowId(info.SourceId));
                            parent = control.Parent;
                            parent.Controls.Remove(control);
                            updatePublishUsingMenus(transformer);
                            smartNavControl.RemoveExpandedSection(currentNode.Id);
                        }
                    }
                    else if (currentNode is HNTransformer)
                    {
                        if (rootElement.RemoveChild(currentNode))
                        {
                            control = FindControl(HnTools.GetSectionId(currentNode.Id));
                            parent = control.Parent;
                            parent.Controls.Remove(control);
                            updateTransformerMenus();
                            smartNavControl.RemoveExpandedSection(currentNode.Id);
                        }
                    }
                    break;
            }

            HnTools.RegisterConfigurationChangeScript(this, configuration.IsModified);
        }

        #region Web Form Designer generated code

        /// <summary>
        /// InitializeComponent runs before base.OnInit, so anything it wires up is in place before
        /// the page's Init event fires.
        /// </summary>
        protected override void OnInit(EventArgs e)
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
        }
        #endregion
    }
}
