/*
 * Shows and edits the database entries under one Databases node of the admin configuration tree
 * kept in session, letting an editor change values, toggle, reorder, copy, paste, remove and
 * rename. Page_Load finds the node named by the "nodeId" query string, applies any attribute
 * rename posted back through the hidden fields, fills the database type picker in edit mode, and
 * builds two context menus plus one collapsible panel per database. Menu clicks reach
 * onMenuItemClick, which changes the model first and then patches the existing control tree,
 * refreshing header menus through updateDatabaseMenus. RemoteUpdate handles single value edits
 * sent by client script without a full postback. Session keys AdminConfig, IsEditMode and
 * ClipBoard are shared across requests.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using AMS.Web;
using DalleMex.AdminManager.WebControls;
using HNConfiguration.Controls;

namespace HNConfiguration.PublishingServer
{
    /// <summary>
    /// Page whose controls are rebuilt from the model on every request, so event handlers always
    /// find panels that match the current tree.
    /// </summary>
    public class DatabasesForm : DalleMex.AdminManager.WebControls.Page
    {
        protected SmartNavControl snControl;
        protected PlaceHolder contentsPlaceHolder;
        protected HtmlInputHidden caParentId;
        protected HtmlInputHidden caOldName;
        protected HtmlInputHidden caNewName;
        /// <summary>
        /// Semicolon-terminated list of attribute names the client must not accept as a new name,
        /// e.g. "Type;Name;".
        /// </summary>
        protected HtmlInputHidden caDisabledNames;
        protected HtmlGenericControl dbTypeSelect;
        protected HtmlForm Form1;

        private HNConfiguration.Model.HNConfigAdmin configuration;
        /// <summary>
        /// Null when the query string id matches no node; every handler then returns early.
        /// </summary>
        private HNConfiguration.Model.PublishingServer.HNDatabases rootElement;
        private bool isEditMode;
        private object copiedNode;
        private string copiedNodeXPath;
        /// <summary>
        /// True only when the clipboard holds a Database element, or after a Copy in this request;
        /// controls whether header menus offer the paste items.
        /// </summary>
        private bool enablePaste;
        private HnMenu databaseMenu;
        private HnMenu attributeMenu;

        // Remote Scripting
        //
        [AMS.Web.RemoteMethod()]
        public string RemoteUpdate(string nodeId, string nodeValue)
        {
            // The configuration is read here because Page_Load returns before setting the fields
            // when a remote call is being served.
            configuration = (HNConfiguration.Model.HNConfigAdmin)Session["AdminConfig"];
            // The client id carries the element id plus the attribute name as its extension.
            HNConfiguration.Controls.HnTools.IdParts idParts =
                HNConfiguration.Controls.HnTools.ExtractAttributeIds(nodeId);
            HNConfiguration.Model.HNNode node = configuration.SearchNode(idParts.BaseId);

            // Non-element nodes have no attributes, so an empty reply tells the client nothing
            // changed.
            if (node is HNConfiguration.Model.HNElement == false) return "";

            HNConfiguration.Model.HNElement element = (HNConfiguration.Model.HNElement)node;
            element.Attributes[idParts.Extension].Value = nodeValue;

            System.Text.StringBuilder info = new System.Text.StringBuilder();
            // The reply starts with the modified state of the whole configuration, not just this
            // value.
            info.Append(configuration.IsModified ? "changed" : "unchanged");
            // Name and Type appear in the panel header, so the reply adds the header id and the
            // new header text, joined by "<>", e.g. "changed<>hdrId<>Main [Oracle]".
            if (idParts.Extension == "Name" || idParts.Extension == "Type")
            {
                info.Append("<>").Append(
                    HNConfiguration.Controls.HnTools.GetTableRowHeaderInfoId(element.Id));
                info.Append("<>").Append(element.Attributes["Name"].Value).
                    Append(" [").Append(element.Attributes["Type"].Value).Append("]");
            }

            return info.ToString();
        }

        // Event Handlers
        //
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // A remote scripting request is fully handled by RemoteUpdate, and no page controls
            // are built for it.
            if (RemoteScripting.InvokeMethod(this)) return;

            string nodeId = Request.QueryString["nodeId"];
            configuration = (HNConfiguration.Model.HNConfigAdmin)Session["AdminConfig"];
            rootElement = (HNConfiguration.Model.PublishingServer.HNDatabases)configuration.GetNode(nodeId);
            if (rootElement == null) return;

            // Unboxing requires IsEditMode to be set in session; a missing value throws here.
            isEditMode = (bool)Session["IsEditMode"];
            copiedNode = Session["ClipBoard"];
            copiedNodeXPath = copiedNode == null ? "<none>" : ((HNConfiguration.Model.HNNode)copiedNode).XPath;
            // Only a copied Database element may be pasted on this page, so any other clipboard
            // content hides both paste items.
            enablePaste = copiedNodeXPath == "/DallemexConfiguration/PublishingServer/Databases/Database";

            // A rename started by the New Attribute or Rename menu is committed on the following
            // postback: the hidden fields carry the database id, the old name and the name typed
            // by the user.
            if (IsPostBack && caParentId.Value != "")
            {
                HNConfiguration.Model.PublishingServer.Databases.HNDatabase databaseNode =
                    (HNConfiguration.Model.PublishingServer.Databases.HNDatabase)rootElement.SearchNode(caParentId.Value);
                if (databaseNode != null && caOldName.Value != caNewName.Value)
                {
                    HNConfiguration.Model.HNAttribute attribute = databaseNode.Attributes[caOldName.Value];
                    if (attribute != null) attribute.Name = caNewName.Value;
                }
            }
            // The fields are cleared so a rename is applied only once; a menu handler running
            // later in this request can set them again.
            caParentId.Value = "";
            caOldName.Value = "";
            caNewName.Value = "";
            caDisabledNames.Value = "";

            // Populate database types select.
            if (isEditMode)
            {
                // Distinct types are collected from publisher DatabaseType values and database
                // Type values across every publishing server, in first-seen order.
                StringCollection dbTypes = new StringCollection(); 
                HNConfiguration.Model.HNPublishingServer[] pubSrvs = configuration.AllPublishingServerElements;
                foreach (HNConfiguration.Model.HNPublishingServer pubSrv in pubSrvs)
                {
                    HNConfiguration.Model.PublishingServer.HNPublishers[] hnPubs = pubSrv.AllPublishersElements;
                    foreach (HNConfiguration.Model.PublishingServer.HNPublishers hnPub in hnPubs)
                    {
                        HNConfiguration.Model.PublishingServer.Publishers.HNPublisher[] pubs = hnPub.AllPublisherElements;
                        foreach (HNConfiguration.Model.PublishingServer.Publishers.HNPublisher pub in pubs)
                        {
                            if (!dbTypes.Contains(pub.DatabaseType)) dbTypes.Add(pub.DatabaseType);
                        }
                    }
                    HNConfiguration.Model.PublishingServer.HNDatabases[] hnDbs = pubSrv.AllDatabasesElements;
                    foreach (HNConfiguration.Model.PublishingServer.HNDatabases hnDb in hnDbs)
                    {
                        HNConfiguration.Model.PublishingServer.Databases.HNDatabase[] dbs = hnDb.AllDatabaseElements;
                        foreach (HNConfiguration.Model.PublishingServer.Databases.HNDatabase db in dbs)
                        {
                            if (!dbTypes.Contains(db.Type)) dbTypes.Add(db.Type);
                        }
                    }
                }
                // Each type becomes a clickable div with ids starting at 1, e.g. i = 0 gives
                // "dbTypeSelectItem1" with class SelectItem and i = 1 gives "dbTypeSelectItem2"
                // with SelectItemAlt.
                for (int i = 0, n = dbTypes.Count; i < n; i++)
                {
                    string id = string.Format("dbTypeSelectItem{0}", i+1);
                    HtmlGenericControl div = new HtmlGenericControl("div");
                    div.ID = id;
                    div.Attributes["class"] = i % 2 == 0 ? "SelectItem" : "SelectItemAlt";
                    // The type text is JavaScript-encoded because it is placed inside a quoted
                    // script argument.
                    div.Attributes["onclick"] = string.Format("dbTypeSelectItemClick('{0}')", HttpUtility.JavaScriptStringEncode(dbTypes[i]));
                    div.Attributes["onmouseover"] = string.Format("dbTypeSelectItemMouseOver('{0}')", id);
                    div.Attributes["onmouseout"] = string.Format("dbTypeSelectItemMouseOut('{0}')", id);

                    HtmlGenericControl dbType = new HtmlGenericControl("nobr");
                    dbType.InnerText = dbTypes[i];
                    div.Controls.Add(dbType);

                    dbTypeSelect.Controls.Add(div);
                }
            }
 
            // Create menus and controls.
            databaseMenu = new HnMenu("dMenu", 
                new string[] { "New Attribute", "Move Up", "Move Down", "Copy", "Paste Before", "Paste After", "Remove" });
            // Both menus share one handler, which tells them apart by the menu item text and the
            // source id.
            databaseMenu.MenuItemClick += new HnMenuItemClickEventHandler(onMenuItemClick);
            contentsPlaceHolder.Controls.Add(databaseMenu);
            attributeMenu = new HnMenu("aMenu", new string[] { "Rename", "Remove" });
            attributeMenu.MenuItemClick += new HnMenuItemClickEventHandler(onMenuItemClick);
            contentsPlaceHolder.Controls.Add(attributeMenu);

            // The header menu depends on position: with three databases the first has no Move Up,
            // the last has no Move Down, and with only one there is no move and no Remove, so the
            // last database cannot be deleted.
            StringCollection menuCollection = new StringCollection();
            string menuHideRef = databaseMenu.GetMenuHideReference();
            HNConfiguration.Model.PublishingServer.Databases.HNDatabase[] dbElements = rootElement.AllDatabaseElements;
            for (int i = 0, n = dbElements.Length; i < n; i++)
            {
                menuCollection.Clear();
                menuCollection.Add("New Attribute");
                if (0 < i) menuCollection.Add("Move Up");
                if (i < n-1) menuCollection.Add("Move Down");
                menuCollection.Add("Copy");
                if (enablePaste) menuCollection.AddRange(new string[] { "Paste Before", "Paste After" });
                if (n > 1) menuCollection.Add("Remove");
                string menuShowRef = databaseMenu.GetMenuShowReference(dbElements[i].Id, menuCollection);
                // Panels are added after the two menus, so within the placeholder the database
                // panels follow each other in model order.
                contentsPlaceHolder.Controls.Add(createDatabasePanel(dbElements[i], menuShowRef, menuHideRef));
            }

            // Create JavaScripts.
            System.Text.StringBuilder script = new System.Text.StringBuilder();
            // The script defines postBackAttributeName, which posts the page back with an empty
            // argument so Page_Load can apply a pending rename.
            script.Append("<script language='javascript' type='text/javascript'>").Append(Environment.NewLine);
            script.Append("function postBackAttributeName() {").Append(Environment.NewLine);
            script.Append(" ").Append(GetPostBackClientEvent(this, "")).Append(";").Append(Environment.NewLine);
            script.Append("}").Append(Environment.NewLine);
            script.Append("</script>").Append(Environment.NewLine);
            RegisterClientScriptBlock("can", script.ToString());
        }

        /// <summary>
        /// Builds one database section: a header table with twistie, menu and enabled checkbox,
        /// followed by a pane holding an attribute table whose ID onMenuItemClick uses to add rows.
        /// </summary>
        private HnSectionPanel createDatabasePanel(
            HNConfiguration.Model.PublishingServer.Databases.HNDatabase hnDatabase, 
            string menuShowRef, string menuHideRef)
        {
            string sectionId = hnDatabase.Id;
            HnCss css = new HnCss(HnIndents.Db, HnStyles.None);
            HnSectionPanel panel = new HnSectionPanel(sectionId, css);

            HnTable panelTable = new HnTable(css);
            panelTable.Rows.Add(new HnTableGridCols(css, false));
            HnTableRowHeader rowHeader = new HnTableRowHeader(sectionId, css, "Database", isEditMode,
                string.Format("{0} [{1}]", hnDatabase.Name, hnDatabase.Type));
            rowHeader.CreateTwistie();
            rowHeader.CreateMenu(menuShowRef, menuHideRef);
            rowHeader.CreateEnabledCheck(hnDatabase.IsEnabled, new EventHandler(onEnabledCheckChanged));
            panelTable.Rows.Add(rowHeader);
            panelTable.Rows.Add(new HnTableGridCols(css, false));
            panel.Controls.Add(panelTable);

            css = new HnCss(HnIndents.DbPane, HnStyles.Padding);
            HnPanelPanel pane = new HnPanelPanel(sectionId, css);
            panelTable = new HnTable(sectionId, css);
            panelTable.ID = sectionId + "_Attributes";
            panelTable.Rows.Add(new HnTableGridCols(css, true));
            HnTableRowText rowText;

            StringCollection attributeExclusion = new StringCollection();
            // These five attributes are shown first in a fixed order and are skipped in the
            // generic loop, so they never get the Rename/Remove menu.
            attributeExclusion.AddRange(new string[] { "Type", "Name", "HttpUrlApproval", "HttpUrlProduction", "DefaultReader" });

            rowText = new HnTableRowText(hnDatabase, "Type", css, isEditMode);
            if (isEditMode)
            {
                // In edit mode the Type box opens the shared type picker on double click and
                // closes it on blur.
                rowText.ValueTextBox.Attributes["ondblclick"] = string.Format("dbTypeSelectShow('{0}');", rowText.BaseId);
                rowText.ValueTextBox.Attributes["onblur"] = string.Format("dbTypeSelectHide();");
                rowText.ValueTextBox.ToolTip = "Double click on the field to display/hide the selection list.";
            }
            panelTable.Rows.Add(rowText);
            panelTable.Rows.Add(new HnTableRowText(hnDatabase, "Name", css, isEditMode));
            panelTable.Rows.Add(new HnTableRowText(hnDatabase, "HttpUrlApproval", css, isEditMode));
            panelTable.Rows.Add(new HnTableRowText(hnDatabase, "HttpUrlProduction", css, isEditMode));
            panelTable.Rows.Add(new HnTableRowText(hnDatabase, "DefaultReader", css, isEditMode));

            HNConfiguration.Model.HNAttributeCollection attributes = hnDatabase.Attributes;
            // A separator divides the fixed rows from the others only when there are more than
            // five attributes in all.
            if (attributes.Count > 5) panelTable.Rows.Add(new HnTableRowSeparator(css));
            for (int i = 0, n = attributes.Count; i < n; i++)
            {
                string attributeName = attributes[i].Name;
                if (!attributeExclusion.Contains(attributeName))
                {
                    rowText = new HnTableRowText(hnDatabase, attributeName, css, isEditMode);
                    // Every other attribute gets the attribute menu, keyed by the row's base id so
                    // the handler can find the database and the attribute name.
                    rowText.CreateMenu(attributeMenu.GetMenuShowReference(rowText.BaseId, new string[] { "Rename", "Remove" }),
                        attributeMenu.GetMenuHideReference());
                    panelTable.Rows.Add(rowText);
                }
            }
            panelTable.Rows.Add(new HnTableGridCols(css, true));
            pane.Controls.Add(panelTable);
            panel.Controls.Add(pane);

            return panel;
        }

        /// <summary>
        /// Recomputes every database header menu after the order, count or paste state changed,
        /// using the same rules as Page_Load; panels whose header row is not found are skipped.
        /// </summary>
        private void updateDatabaseMenus()
        {
            StringCollection menuCollection = new StringCollection();
            string menuHideRef = databaseMenu.GetMenuHideReference();
            HnTableRow curRow;
            HNConfiguration.Model.PublishingServer.Databases.HNDatabase[] dbElements = rootElement.AllDatabaseElements;
            for (int i = 0, n = dbElements.Length; i < n; i++)
            {
                curRow = (HnTableRow)FindControl(HnTools.GetTableRowId(dbElements[i].Id));
                if (curRow != null)
                {
                    menuCollection.Clear();
                    menuCollection.Add("New Attribute");
                    if (0 < i) menuCollection.Add("Move Up");
                    if (i < n - 1) menuCollection.Add("Move Down");
                    menuCollection.Add("Copy");
                    if (enablePaste) menuCollection.AddRange(new string[] { "Paste Before", "Paste After" });
                    if (n > 1) menuCollection.Add("Remove");
                    string menuShowRef = databaseMenu.GetMenuShowReference(dbElements[i].Id, menuCollection);
                    // Panels created by a paste start with empty menu references and get their
                    // real ones here.
                    curRow.UpdateMenuReferences(menuShowRef, menuHideRef);
                }
            }
        }

        /// <summary>
        /// Applies an enabled checkbox change to the matching database element.
        /// </summary>
        private void onEnabledCheckChanged(object sender, EventArgs e)
        {
            if (rootElement == null) return;

            string chkControlId = ((CheckBox)sender).ID;
            bool chkControlChecked = ((CheckBox)sender).Checked;
            // Update node's enable in the configuration tree
            string nodeBaseId = HnTools.ExtractEnableCheckBoxBaseId(chkControlId);
            HNConfiguration.Model.HNElement node = (HNConfiguration.Model.HNElement)rootElement.SearchNode(nodeBaseId);
            node.IsEnabled = chkControlChecked;

            // Register configuration modified javascript.
            HnTools.RegisterConfigurationChangeScript(this, configuration.IsModified);
        }

        /// <summary>
        /// Each branch changes the model first and only then touches the controls, so a refused
        /// move, insert or remove leaves the page as it was.
        /// </summary>
        private void onMenuItemClick(object sender, HnMenuItemClickEventInfo info)
        {
            // Cannot update the configuration tree without a database loaded
            if (rootElement == null) return;

            HNConfiguration.Model.HNNode node;
            HNConfiguration.Model.PublishingServer.Databases.HNDatabase database;
            HnCss css;
            HnTableRow curRow;
            HtmlGenericControl div;
            TextBox tb;
            Control curControl;
            Control parentControl;
            StringBuilder builder;
            StringCollection attributeNames;
        
            // This local lookup hides the field of the same name.
            SmartNavControl snControl = (SmartNavControl)FindControl("snControl");

            // Database header menus send a bare element id (empty extension); attribute menus send
            // the element id plus the attribute name.
            HnTools.IdParts txtControlIds = HnTools.ExtractAttributeIds(info.SourceId);
            switch (info.MenuItem)
            {
                case "New Attribute":
                    database = (HNConfiguration.Model.PublishingServer.Databases.HNDatabase)rootElement.SearchNode(txtControlIds.BaseId);
                    css = new HnCss(HnIndents.DbPane, HnStyles.Padding);
                    attributeNames = new StringCollection();
                    // The names are captured before the new attribute is added, so the disabled
                    // list below excludes the new name.
                    attributeNames.AddRange(database.Attributes.AllAttributeNames);
                    int attrInt = 1;
                    string attrName = "newAttribute";
                    // Picks the first unused name, e.g. with "newAttribute" and "newAttribute_2"
                    // taken the loop tries "_2" then yields "newAttribute_3".
                    while (attributeNames.Contains(attrName))
                    {
                        attrName = string.Format("newAttribute_{0}", ++attrInt);
                    }
                    database.Attributes.Add(new HNConfiguration.Model.HNAttribute(attrName, false, ".*", ""));

                    HnTable attributesTable =
                        (HnTable)FindControl(database.Id + "_Attributes");

                    string rowId = HnTools.CreateAttributeId(database.Id, attrName);
                    curRow = new HnTableRowText(database, attrName, css, isEditMode);

                    // Attribute name text box requires special formatting and events.
                    div = new HtmlGenericControl("span");
                    div.Attributes["class"] = css.Css;
                    tb = new TextBox();
                    tb.ID = "NewAttributeName";
                    tb.CssClass = "TextRight";
                    tb.Text = attrName;
                    tb.AutoPostBack = false;
                    tb.Attributes["onchange"] = "changeAttributeName()";
                    tb.Attributes["onblur"] = GetPostBackClientEvent(this, "");
                    div.Controls.Add(tb);
                    curRow.LeftCell.Controls.Clear();
                    curRow.LeftCell.Controls.Add(div);

                    attributesTable.Rows.Add(curRow);

                    // This table and script registration is definately not cool, but it works for now.
                    // Cannot think of a better way to force the textbox's parent node ID, old name, and
                    // the disabled names.
                    caParentId.Value = database.Id;
                    caOldName.Value = attrName;
                    caNewName.Value = attrName;
                    builder = new System.Text.StringBuilder();
                    for (int i = 0, n = attributeNames.Count; i < n; i++)
                        builder.Append(attributeNames[i]).Append(";");
                    caDisabledNames.Value = builder.ToString();

                    // Keeps the section open and puts the cursor in the new name box after the
                    // response renders.
                    snControl.AppendExpandedSection(database.Id);
                    snControl.SetInitialFocus("NewAttributeName");

                    break;
                case "Move Up":
                    node = rootElement.SearchNode(txtControlIds.BaseId);
                    // The model refuses to move the first child up; the control is then moved one
                    // slot earlier among its siblings to match.
                    if (!rootElement.MoveChildUp(node.Id, true, true)) break;
                    curControl = FindControl(HnTools.GetSectionId(node.Id));
                    parentControl = curControl.Parent;
                    int controlIndex = parentControl.Controls.IndexOf(curControl);
                    parentControl.Controls.Remove(curControl);
                    parentControl.Controls.AddAt(controlIndex - 1, curControl);
                    updateDatabaseMenus();
                   break;
                case "Move Down":
                    node = rootElement.SearchNode(txtControlIds.BaseId);
                    // Mirrors Move Up: the panel is reinserted one slot later after the model
                    // accepts the move.
                    if (!rootElement.MoveChildDown(node.Id, true, true)) break;
                    curControl = FindControl(HnTools.GetSectionId(node.Id));
                    parentControl = curControl.Parent;
                    controlIndex = parentControl.Controls.IndexOf(curControl);
                    parentControl.Controls.Remove(curControl);
                    parentControl.Controls.AddAt(controlIndex + 1, curControl);
                    updateDatabaseMenus();
                    break;
                case "Copy":
                    // A deep clone goes to the session clipboard; the paste items appear at once
                    // because the menus are rebuilt with enablePaste set.
                    Session["ClipBoard"] = rootElement.SearchNode(txtControlIds.BaseId).Clone(true);
                    enablePaste = true;
                    updateDatabaseMenus();
                    break;
                case "Paste Before":
                    node = rootElement.SearchNode(txtControlIds.BaseId);
                    // The clipboard node is cloned again on every paste, so pasting twice inserts
                    // two separate elements.
                    database = ((HNConfiguration.Model.PublishingServer.Databases.HNDatabase)copiedNode).Clone();
                    if (!rootElement.InsertChild(rootElement.IndexOf(node), database)) break;
                    curControl = FindControl(HnTools.GetSectionId(node.Id));
                    parentControl = curControl.Parent;
                    // Inserting at the target's index places the new panel just before the target.
                    parentControl.Controls.AddAt(parentControl.Controls.IndexOf(curControl), createDatabasePanel(database, "", ""));
                    updateDatabaseMenus();
                    snControl.AppendExpandedSection(database.Id);
                    break;
                case "Paste After":
                    node = rootElement.SearchNode(txtControlIds.BaseId);
                    database = ((HNConfiguration.Model.PublishingServer.Databases.HNDatabase)copiedNode).Clone();
                    // When the target is the last child the copy is appended, otherwise it is
                    // inserted right after the target; the panel is placed the same way in the
                    // control tree.
                    if ((rootElement.IndexOf(node) == rootElement.AllChildren.Length - 1 ?
                        rootElement.AddChild(database) :
                        rootElement.InsertChild(rootElement.IndexOf(node) + 1, database)))
                    {
                        curControl = FindControl(HnTools.GetSectionId(node.Id));
                        parentControl = curControl.Parent;
                        if (parentControl.Controls.IndexOf(curControl) < parentControl.Controls.Count - 1)
                            parentControl.Controls.AddAt(parentControl.Controls.IndexOf(curControl) + 1, createDatabasePanel(database, "", ""));
                        else parentControl.Controls.Add(createDatabasePanel(database, "", ""));
                        updateDatabaseMenus();
                        snControl.AppendExpandedSection(database.Id);
                    }
                    break;
                case "Remove":
                    node = rootElement.SearchNode(txtControlIds.BaseId);
                    // An empty extension means the click came from a database header, so the whole
                    // section is removed; otherwise only the named attribute and its row are
                    // removed.
                    if (txtControlIds.Extension == "")
                    {
                        if (!rootElement.RemoveChild(node)) break;
                        curControl = FindControl(HnTools.GetSectionId(node.Id));
                        parentControl = curControl.Parent;
                        parentControl.Controls.Remove(curControl);
                        updateDatabaseMenus();
                        // The removed section is dropped from the expanded list so it is not
                        // restored later.
                        snControl.RemoveExpandedSection(node.Id);
                    }
                    else
                    {
                        database = (HNConfiguration.Model.PublishingServer.Databases.HNDatabase)node;
                        database.Attributes.Remove(txtControlIds.Extension);
                        curControl = FindControl(HnTools.GetTableRowId(info.SourceId));
                        curControl.Parent.Controls.Remove(curControl);
                    }
                    break;
                case "Rename":
                    database = (HNConfiguration.Model.PublishingServer.Databases.HNDatabase)rootElement.SearchNode(txtControlIds.BaseId);
                    css = new HnCss(HnIndents.DbPane, HnStyles.Padding);

                    attributeNames = new StringCollection();
                    attributeNames.AddRange(database.Attributes.AllAttributeNames);

                    // Rename edits only the name in place; the value row stays and the new name is
                    // committed by Page_Load on the next postback.
                    HNConfiguration.Model.HNAttribute attribute = database.Attributes[txtControlIds.Extension];
                    rowId = HnTools.CreateAttributeId(database.Id, attribute.Name);

                    curRow = (HnTableRow)FindControl(HnTools.GetTableRowId(rowId));

                    div = new HtmlGenericControl("span");
                    div.Attributes["class"] = css.Css;
                    tb = new TextBox();
                    tb.ID = "NewAttributeName";
                    tb.CssClass = "TextLeft";
                    tb.Text = attribute.Name;
                    tb.AutoPostBack = false;
                    tb.Attributes["onchange"] = "changeAttributeName()";
                    div.Controls.Add(tb);
                    curRow.LeftCell.Controls.Clear();
                    curRow.LeftCell.Controls.Add(div);

                    // This is NOT cool - see previous comment about caParentId, caOldName, and caDisabledNames.
                    caParentId.Value = database.Id;
                    caOldName.Value = attribute.Name;
                    caNewName.Value = attribute.Name;
                    builder = new System.Text.StringBuilder();
                    for (int i = 0, n = attributeNames.Count; i < n; i++)
                    {
                        // The current name is left out of the disabled list, so keeping the old
                        // name is accepted.
                        if (attributeNames[i] != attribute.Name)
                            builder.Append(attributeNames[i]).Append(";");
                    }
                    caDisabledNames.Value = builder.ToString();

                    break;
            }

            // Register configuration modified javascript.
            HnTools.RegisterConfigurationChangeScript(this, configuration.IsModified);
        }

        /// <summary>
        /// Designer initialization runs before the base class raises Init.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Holds no setup; Page_Load attaches the menu and checkbox handlers in code.
        /// </summary>
        private void InitializeComponent()
        {
        }
    }
}
