/*
 * Builds the navigation table for the field-mapping document kept in session, and applies tree
 * edits chosen from its row menus. Page_Load reads the document and the clipboard element from
 * session. It then picks a navigation provider from the document's FileType and calls
 * refreshTable, where the provider fills the table rows and returns the menus. onMenuItemClick
 * handles the built-in items Move Up, Move Down, Copy, Paste Before, Paste After and Remove by
 * editing the element tree, and forwards any other item to the provider. The provider can also
 * request a rebuild through its refresh event. The clipboard survives between requests in
 * Session["ClipBoard"].
 */
#pragma warning disable 1591

namespace HNFieldMappingAdmin {
    
    
    /// <summary>
    /// Navigation class.
    /// </summary>
    public class Navigation : DalleMex.AdminManager.WebControls.Page, System.Web.SessionState.IRequiresSessionState {
        
        /// <summary>
        /// snControl control.
        /// </summary>
        protected global::HNFieldMappingAdmin.Controls.SmartNavControl snControl;
        
        /// <summary>
        /// contentsPlaceHolder control.
        /// </summary>
        protected global::System.Web.UI.WebControls.PlaceHolder contentsPlaceHolder;
        
        /// <summary>
        /// menusPlaceHolder control.
        /// </summary>
        protected global::System.Web.UI.WebControls.PlaceHolder menusPlaceHolder;
        
        /// <summary>
        /// Form1 control.
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;
        
        /// <summary>
        /// Session document; when null the page renders an empty table and ignores menu clicks.
        /// </summary>
        private HNFieldMappingAdmin.Model.HNDocument hnDocument;
        
        /// <summary>
        /// Clipboard element, loaded from and saved to Session["ClipBoard"]; null until something
        /// has been copied.
        /// </summary>
        private HNFieldMappingAdmin.Model.HNElement copiedElement;
        
        private string copiedElementParentXPath;
        
        /// <summary>
        /// Chosen per request from FileType; null for unknown types, which leaves the table empty.
        /// </summary>
        private INavigationProvider navigationProvider;
        
        private System.Web.UI.WebControls.Table table;
        
        /// <summary>
        /// Wrapper for Context.Profile because it returns type ProfileBase and we want it to return improved type DefaultProfile.
        /// </summary>
        /// <returns>
        /// The <see cref="Profile"/>.
        /// </returns>
        protected new System.Web.Profile.DefaultProfile Profile {
            get {
                return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }
        
        /// <summary>
        /// Wrapper for Context.ApplicationInstance because it returns type HttpApplication and we want it to return improved type global_asax.
        /// </summary>
        /// <returns>
        /// The <see cref="ApplicationInstance"/>.
        /// </returns>
        protected new Global ApplicationInstance {
            get {
                return ((Global)(this.Context.ApplicationInstance));
            }
        }
        
        protected void Page_Load(object sender, System.EventArgs e) {
            if (AMS.Web.RemoteScripting.InvokeMethod(this)) {
                return;
            }
            this.hnDocument = ((HNFieldMappingAdmin.Model.HNDocument)(this.Session["FieldMappingFile"]));
            this.copiedElement = ((HNFieldMappingAdmin.Model.HNElement)(this.Session["ClipBoard"]));
            this.copiedElementParentXPath = (copiedElement == null ? "<none>" : (copiedElement.ParentNode == null ? "<none>" : copiedElement.ParentNode.XPath));
            System.Web.UI.WebControls.Panel outerPanel = new System.Web.UI.WebControls.Panel();
            outerPanel.CssClass = "Nav";
            this.table = new System.Web.UI.WebControls.Table();
            table.CssClass = "Nav";
            table.CellSpacing = 0;
            table.CellPadding = 0;
            table.Width = new System.Web.UI.WebControls.Unit("100%");
            // The table is added before the document check, so an empty table still renders when
            // no file is loaded.
            this.contentsPlaceHolder.Controls.Add(this.table);
            if ((this.hnDocument == null)) {
                return;
            }
            string fileType;
            fileType = hnDocument.FileType;
            // Each known file type subscribes to the provider's refresh event, so the provider can
            // ask this page to rebuild the table after its own changes.
            if ((fileType == "DMS")) {
                this.navigationProvider = new FieldMappingSPSForm();
                navigationProvider.RequiresRefreshEventHandler += new System.EventHandler(this.onNavigationRequiresRefresh);
            }
            else if ((fileType == "FSC")) {
                this.navigationProvider = new FieldMappingFSCForm();
                navigationProvider.RequiresRefreshEventHandler += new System.EventHandler(this.onNavigationRequiresRefresh);
            }
            else if ((fileType == "Domino")) {
                this.navigationProvider = new FieldMappingDominoForm();
                navigationProvider.RequiresRefreshEventHandler += new System.EventHandler(this.onNavigationRequiresRefresh);
            }
            else {
                this.navigationProvider = null;
            }
            this.refreshTable();
        }
        
        /// <summary>
        /// Clears rows and menus before rebuilding, so calling it again after an edit does not
        /// duplicate them. Every menu the provider returns gets this page's click handler and is
        /// placed in the menus placeholder.
        /// </summary>
        private void refreshTable() {
            this.table.Rows.Clear();
            this.menusPlaceHolder.Controls.Clear();
            if ((this.navigationProvider == null)) {
                return;
            }
            HNFieldMappingAdmin.Controls.HnMenu[] menus = navigationProvider.AddNavigationTableRows(this.table, this.hnDocument);
            int menuIndex = 0;
            int menuCount = menus.Length;
            for (; (menuIndex < menuCount); menuIndex = (menuIndex + 1)) {
                menus[menuIndex].MenuItemClick += new HNFieldMappingAdmin.Controls.HnMenuItemClickEventHandler(this.onMenuItemClick);
                this.menusPlaceHolder.Controls.Add(menus[menuIndex]);
            }
        }
        
        /// <summary>
        /// Rebuilds the table when the provider reports that its contents are stale.
        /// </summary>
        private void onNavigationRequiresRefresh(object sender, System.EventArgs e) {
            refreshTable();
        }
        
        private void onMenuItemClick(object sender, HNFieldMappingAdmin.Controls.HnMenuItemClickEventInfo info) {
            if ((hnDocument == null)) {
                return;
            }
            HNFieldMappingAdmin.Controls.SmartNavControl snC = ((HNFieldMappingAdmin.Controls.SmartNavControl)(this.FindControl("snControl")));
            // The menu's SourceId is split into id parts; only BaseId is used to locate the
            // element the menu belongs to.
            HNFieldMappingAdmin.Controls.HnTools.IdParts parts = HNFieldMappingAdmin.Controls.HnTools.ExtractAttributeIds(info.SourceId);
            string menuItem;
            menuItem = info.MenuItem;
            // Moves are skipped for an element without a parent, and the table is rebuilt only
            // when the move reports that it happened.
            if ((menuItem == "Move Up")) {
                HNFieldMappingAdmin.Model.HNElement node = hnDocument.SearchById(parts.BaseId);
                HNFieldMappingAdmin.Model.HNElement parent = node.ParentNode;
                if ((parent == null)) {
                    return;
                }
                if (parent.MoveChildUp(node, false)) {
                    this.refreshTable();
                }
            }
            else if ((menuItem == "Move Down")) {
                HNFieldMappingAdmin.Model.HNElement node = hnDocument.SearchById(parts.BaseId);
                HNFieldMappingAdmin.Model.HNElement parent = node.ParentNode;
                if ((parent == null)) {
                    return;
                }
                if (parent.MoveChildDown(node, false)) {
                    this.refreshTable();
                }
            }
            else if ((menuItem == "Copy")) {
                HNFieldMappingAdmin.Model.HNElement node = hnDocument.SearchById(parts.BaseId);
                // A deep clone keeps later edits to the original out of the clipboard; storing it
                // in session lets a paste on a later request use it.
                this.copiedElement = node.Clone(true);
                this.copiedElementParentXPath = ((this.copiedElement.ParentNode == null) ? "<none>" : this.copiedElement.ParentNode.XPath);
                this.Session["ClipBoard"] = this.copiedElement;
                this.refreshTable();
            }
            else if ((menuItem == "Paste Before")) {
                HNFieldMappingAdmin.Model.HNElement node = hnDocument.SearchById(parts.BaseId);
                HNFieldMappingAdmin.Model.HNElement target = node.ParentNode;
                if ((target == null)) {
                    return;
                }
                if ((this.copiedElement == null)) {
                    return;
                }
                // Cloning again on every paste gives each insertion its own element, so one copy
                // can be pasted many times. Inserting at the node's own index places the copy
                // directly before it.
                HNFieldMappingAdmin.Model.HNElement copy = this.copiedElement.Clone(true);
                if (target.InsertChild(target.IndexOf(node), copy)) {
                    this.refreshTable();
                }
            }
            else if ((menuItem == "Paste After")) {
                HNFieldMappingAdmin.Model.HNElement node = hnDocument.SearchById(parts.BaseId);
                HNFieldMappingAdmin.Model.HNElement target = node.ParentNode;
                if ((target == null)) {
                    return;
                }
                if ((this.copiedElement == null)) {
                    return;
                }
                HNFieldMappingAdmin.Model.HNElement copy = this.copiedElement.Clone(true);
                // If the node is the last child, for example index 2 of 3 children, the copy is
                // appended with AddChild. Otherwise it is inserted at the next index, so a node at
                // index 0 puts the copy at index 1.
                bool allowed = ((target.IndexOf(node) == (target.AllChildren.Length - 1)) ? target.AddChild(copy) : target.InsertChild((target.IndexOf(node) + 1), copy));
                if (allowed) {
                    this.refreshTable();
                }
            }
            else if ((menuItem == "Remove")) {
                HNFieldMappingAdmin.Model.HNElement node = hnDocument.SearchById(parts.BaseId);
                HNFieldMappingAdmin.Model.HNElement target = node.ParentNode;
                if ((target == null)) {
                    return;
                }
                // The table is rebuilt only when the parent reports that the child was removed.
                if (target.RemoveChild(node)) {
                    this.refreshTable();
                }
            }
            else {
                // Item names other than the built-in ones go to the provider's handler, if it has
                // set one.
                if (((this.navigationProvider != null) 
                            && (this.navigationProvider.OnNonDefaultNavigationMenuItemClick != null))) {
                    this.navigationProvider.OnNonDefaultNavigationMenuItemClick(sender, info);
                }
            }
            // Runs after every branch that did not return early, including moves or pastes that
            // were refused. It registers client script carrying the document's current IsModified
            // state.
            HNFieldMappingAdmin.Controls.HnTools.RegisterConfigurationChangeScript(this, this.hnDocument.IsModified);
        }
        
        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Init"/> event to initialize the page.
        /// </summary>
        /// <param name="e">
        /// An <see cref="T:System.EventArgs"/> that contains event data.
        /// </param>
        protected override void OnInit(System.EventArgs e) {
            // InitializeComponent runs before base.OnInit so anything it wires up exists before
            // the Init event fires.
            this.InitializeComponent();
            base.OnInit(e);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
        }
    }
}
#pragma warning restore 1591
