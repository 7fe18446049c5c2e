/*
 * Renders the navigation tree for the configuration held in session state, and applies the tree's
 * context-menu commands both to that model and to the rendered rows. Page_Load reads the
 * configuration and the clipboard node from the session and creates four menus. It then builds a
 * root table and one level-one table that holds a row for each DMS server, transmission and
 * publishing server element, each followed by a row carrying a nested table of that element's
 * children. createTableRow builds every node row and gives its controls predictable IDs, which
 * onMenuItemClick later finds with FindControl to insert, move or remove rows without rebuilding
 * the tree. After a change that alters sibling positions or the clipboard, updateSubElementMenus
 * recomputes each sibling's menu, and every handled click ends by sending the configuration's
 * modified flag to the browser in a startup script.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using HNConfiguration.Controls;
using HNConfiguration.Model;
using HNConfiguration.Model.DmsServer;
using HNConfiguration.Model.Transmission;
using HNConfiguration.Model.PublishingServer;

using DalleMex.AdminManager;

namespace HNConfiguration {
	/// <summary>
	/// Implementing IRequiresSessionState gives the page read-write session access, which it needs
	/// for the configuration object and for the clipboard node it keeps between requests.
	/// </summary>
	public class Navigation : DalleMex.AdminManager.WebControls.Page, IRequiresSessionState {
       /// <summary>
       /// Only the length is used: this many leading characters are cut from a child's XPath to
       /// build its form page. For example, "/DallemexConfiguration/Transmission/Soap" becomes
       /// "Transmission/Soap", and adding "Form.aspx" gives "Transmission/SoapForm.aspx". Any XPath
       /// shorter than this prefix makes Substring throw.
       /// </summary>
       int formIgnoredXPathPrefixLength = "/DallemexConfiguration/".Length;

        /// <summary>
        /// The menu entries for DMS server rows. Each string must match a case label in
        /// onMenuItemClick, because an entry with no matching case only refreshes the header.
        /// </summary>
        string[] dmsServerMenuEntries = {
            "New DocumentManagementSystem",
            "New FilesystemConnector"
        };

        /// <summary>
        /// The entries shown for transmission rows. Each string is also a case label in
        /// onMenuItemClick, and that case decides which child type is created.
        /// </summary>
        string[] transmissionMenuEntries = {
            "New EventRouter",
            "New Soap",
            "New FiniteStateMachine"
        };

        /// <summary>
        /// The entries for publishing server rows. These are nine entries, each handled by its own
        /// "New ..." case that adds a disabled child of the matching type.
        /// </summary>
        string[] publishingServerMenuEntries = {
            "New Instrumentation",
            "New BrokenLink",
            "New KnowledgeTransformation",
            "New MasterIndex",
            "New Smtp",
            "New Converters",
            "New Publishers",
            "New Transformers",
            "New Databases"
        };

        /// <summary>
        /// The full set of child-row commands. Page_Load and updateSubElementMenus offer each child
        /// only the subset that fits its position and the clipboard, while rows created by the "New
        /// ..." commands get all six until the next page load rebuilds them.
        /// </summary>
        string[] subMenuEntries = {
            "Move Up",
            "Move Down",
            "Copy",
            "Paste Before",
            "Paste After",
            "Remove"
        };

		protected System.Web.UI.HtmlControls.HtmlForm Form1;
        protected HNConfiguration.Controls.SmartNavControl snControl;
        /// <summary>
        /// Receives the four menus first, then the root table, and last the level-one table once
        /// all three sections are filled.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder contentsPlaceHolder;
        /// <summary>
        /// Read from Session["AdminConfig"] on each load. It stays null when Page_Load returns
        /// early, and onMenuItemClick checks for that before doing anything.
        /// </summary>
        private HNConfigAdmin configuration = null;
        /// <summary>
        /// The clipboard node, kept in Session["ClipBoard"] across requests. Copy sets it, and the
        /// paste commands insert fresh clones of it. Its XPath decides which rows are offered the
        /// Paste entries.
        /// </summary>
        private object copiedNode = null;
        /// <summary>
        /// Like the other three menus, it is created anew on every Page_Load and wired to the
        /// single onMenuItemClick handler. The clicked entry's text, not the menu, selects the
        /// action.
        /// </summary>
        private HnMenu dmsServerMenu;
        private HnMenu transmissionMenu;
        private HnMenu publishingServerMenu;

        /// <summary>
        /// Shared by every child row in all sections. Each row passes its own id and entry subset
        /// when it builds the reference that shows this menu.
        /// </summary>
        private HnMenu subMenu;

        #region page loading and smart nav control functions

        /// <summary>
        /// Rebuilds the whole tree on every request. The click handler locates rows and the hidden
        /// placeholder rows with FindControl, so they must already be in the control tree before it
        /// runs.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e) {
            // For these two signed-in profiles the page stays empty and configuration stays null,
            // so onMenuItemClick returns at once.
            if((UserProfile.Main == ManagerBase.GetCurrentSignedUserProfile()) || (UserProfile.Configuration == ManagerBase.GetCurrentSignedUserProfile())) return;

            // The session must already hold the configuration here, because the section code below
            // reads its element arrays without a null check.
            this.configuration = (HNConfigAdmin)Session["AdminConfig"];
            this.copiedNode = Session["ClipBoard"];

            // With nothing copied, this placeholder makes the StartsWith tests against element
            // paths beginning with '/' fail. No Paste entries are offered, and the Substring in
            // those tests is never reached.
            string clipboard = "<none>";
            if(null != copiedNode) {
                clipboard = ((HNNode)copiedNode).XPath;
            }

            // create the menus
            this.dmsServerMenu = new HnMenu("dMenu", "Nav", dmsServerMenuEntries);
            // Each menu gets its own ID but shares the "Nav" style and the same click handler.
            this.dmsServerMenu.MenuItemClick += new HnMenuItemClickEventHandler(onMenuItemClick);
            this.contentsPlaceHolder.Controls.Add(dmsServerMenu);

            this.transmissionMenu = new HnMenu("tMenu", "Nav", transmissionMenuEntries);
            this.transmissionMenu.MenuItemClick += new HnMenuItemClickEventHandler(onMenuItemClick);
            this.contentsPlaceHolder.Controls.Add(transmissionMenu);

            this.publishingServerMenu = new HnMenu("pMenu", "Nav", publishingServerMenuEntries);
            this.publishingServerMenu.MenuItemClick += new HnMenuItemClickEventHandler(onMenuItemClick);
            this.contentsPlaceHolder.Controls.Add(publishingServerMenu);

            this.subMenu = new HnMenu("sMenu", "Nav", subMenuEntries);
            // The Remove entry runs the client-side navRemoveItem function instead of the menu's
            // default link. The other entries keep the default behaviour.
            this.subMenu.MenuItemsHrefOverride.Add("Remove", "javascript:navRemoveItem()");
            this.subMenu.MenuItemClick += new HnMenuItemClickEventHandler(onMenuItemClick);
            this.contentsPlaceHolder.Controls.Add(subMenu);

            // build the smart nav control
            Panel snPanel = new Panel();
            snPanel.CssClass = "Nav";

            Table myTable;
            TableRow myRow, childrenRow;
            TableCell myCell;
            HtmlGenericControl myNoBr;
            HtmlAnchor myAnchor;

            HNNode[] subElements;
            HNNode subElement;

            string id, xpath, refOpenMenu, refCloseMenu;
            bool hasChildren = false;

            StringCollection subMenuEntryList = new StringCollection();
            string aFormName, subMenuRef;

            bool isClipboardItemParent = false;
            bool isRemovable = true;


            // -------DALLEMEX CONFIGURATION ROOT Element------
            myTable = new Table();
            // The level-zero table holds a single row linking to the root form in the "contents"
            // frame. It is added to the placeholder immediately, so it renders above the section
            // table.
            myTable.CssClass = "NavL0";
            myTable.CellSpacing = 0;
            myTable.CellPadding = 0;
            myTable.Width = new Unit("100%");

            // ROOT element row
            myRow = new TableRow();
            myRow.ID = HnTools.GetSectionId("HNC");
            myRow.CssClass = "NavL0";

            myCell = new TableCell();
            myCell.CssClass = "NavL0";

            myNoBr = new HtmlGenericControl("nobr");

            myAnchor = new HtmlAnchor();
            myAnchor.Attributes["class"] = "NavL0";
            myAnchor.HRef = "DalleMexConfigurationForm.aspx";
            myAnchor.Target = "contents";
            // The root passes an empty id to navOpenCaption, unlike node rows, which pass their
            // own id.
            myAnchor.Attributes["onclick"] = string.Format("navOpenCaption('{0}', '')",
                "DalleMex Configuration");
            myAnchor.InnerText = "DalleMex Configuration";
            myNoBr.Controls.Add(myAnchor);

            myCell.Controls.Add(myNoBr);
            myRow.Cells.Add(myCell);

            myTable.Rows.Add(myRow);
            contentsPlaceHolder.Controls.Add(myTable);


            // -------DMSSERVER------
            myTable = new Table();
            // This one table collects the rows of all three sections. The transmission and
            // publishing server loops add to the same variable, and it is placed in the page only
            // after the last loop.
            myTable.CssClass = "NavL1";
            myTable.CellSpacing = 0;
            myTable.CellPadding = 0;
            myTable.Width = new Unit("100%");

            // Each section below follows the same steps: ensure at least one element, then add a
            // node row and a children row for each element.
            HNDmsServer[] dmsServerElements = configuration.AllDmsServerElements;

            // When the model has no DMS server, a disabled empty one is added and the array is
            // read again, so the section always shows at least one row. This changes the session
            // configuration even on a plain page view.
            if(0 == dmsServerElements.Length) {
                HNDmsServer newDmsServer = new HNDmsServer();
                newDmsServer.IsEnabled = false;

                configuration.Add(newDmsServer);

                dmsServerElements = configuration.AllDmsServerElements;
            }

            // Each element adds two rows to the level-one table: its own node row and a children
            // row whose single cell holds the nested child table.
            for(int i = 0, imax = dmsServerElements.Length; i < imax; i++) {

                HNDmsServer dmsServerElement = dmsServerElements[i];

                id = dmsServerElement.Id;

                // set the onclick HREFs for the menu buttons
                refCloseMenu = dmsServerMenu.GetMenuHideReference();
                // The show reference pairs the element's id with the full entry list, so every
                // "New ..." command is offered on each DMS server row.
                refOpenMenu = dmsServerMenu.GetMenuShowReference(id, dmsServerMenuEntries);

                // Passing true to createTableRow below gives the node row a twistie icon whether
                // or not HasValidChildren is true. This flag only decides whether child rows are
                // built.
                hasChildren = dmsServerElement.HasValidChildren;

                // set the core settings
                myTable.Rows.Add(createTableRow(dmsServerElement, "NavL1", "DmsServerForm.aspx", true, refOpenMenu, refCloseMenu));

                // find the children (if any)
                childrenRow = new TableRow();
                // The children row's ID comes from GetPanelId, so it differs from the section ID
                // that createTableRow puts on the node row.
                childrenRow.ID = HnTools.GetPanelId(id);
                childrenRow.CssClass = "Nav1Children";

                myCell = new TableCell();
                myCell.CssClass = "NavL1Children";

                Table myChildTable = new Table();
                myChildTable.CssClass = "NavL2";
                myChildTable.CellSpacing = 0;
                myChildTable.CellPadding = 0;
                myChildTable.Width = new Unit("100%");

                // When HasValidChildren is false, the child table holds only the hidden
                // placeholder row added after this block.
                if(hasChildren) {
                    xpath = dmsServerElement.XPath;

                    // Worked example: with xpath "/DallemexConfiguration/Transmission" and
                    // clipboard "/DallemexConfiguration/Transmission/Soap", the text after the
                    // path and its slash is "Soap". It has no '/', so the children are offered
                    // paste. A clipboard one level deeper, such as ".../Transmission/Soap/X",
                    // gives "Soap/X" and fails.
                    isClipboardItemParent = (clipboard.StartsWith(xpath) && -1 == clipboard.Substring(xpath.Length+1).IndexOf("/"));

                    subElements = dmsServerElement.AllChildren;

                    // j indexes AllChildren, so the Move Up/Down choice counts every child,
                    // including any the StartsWith filter skips. With three children, the first
                    // gets only Move Down, the middle gets both, and the last gets only Move Up.
                    for(int j = 0, jmax = subElements.Length; j < jmax; j++) {
                        subElement = subElements[j];

                        // Only children whose XPath begins with the parent's path get a row.
                        if(subElement.XPath.StartsWith(xpath)) {

                            // The one list is cleared and refilled for each child, so each child's
                            // menu reference is built from that child's own entries.
                            subMenuEntryList.Clear();

                            if(0 < j) {
                                subMenuEntryList.Add("Move Up");
                            }

                            if(j < (jmax-1)) {
                                subMenuEntryList.Add("Move Down");
                            }

                            subMenuEntryList.Add("Copy");

                            // The flag is computed once per parent, so either all children of this
                            // element offer Paste Before and Paste After, or none do.
                            if(isClipboardItemParent) {
                                subMenuEntryList.AddRange(new string[]{"Paste Before", "Paste After"});
                            }

                            // A disabled child always offers Remove. For an enabled child, the
                            // parent's AllowRemoveChildren decides, given the child's XPath.
                            if(!subElement.IsEnabled) {
                                isRemovable = true;
                            } else {
                                isRemovable = dmsServerElement.AllowRemoveChildren(subElement.XPath);
                            }

                            // When this is false the menu has no Remove entry, so the client-side
                            // navRemoveItem override on that entry is never reachable for this
                            // row.
                            if(isRemovable) {
                                subMenuEntryList.Add("Remove");
                            }

                            // hook up the submenucontrol
                            subMenuRef = subMenu.GetMenuShowReference(subElement.Id, subMenuEntryList);

                            // set the target form
                            aFormName = subElement.XPath.Substring(formIgnoredXPathPrefixLength) + "Form.aspx";

                            // add to table
                            myChildTable.Rows.Add(createTableRow(subElement,
                                "NavL2", aFormName, false, subMenuRef, refCloseMenu));
                        }
                    }
                }

                // The hidden marker row goes last in each child table. The "New ..." handlers find
                // it by this fixed ID and insert new rows just before it, so new children appear
                // at the end. Visible=false keeps it from being rendered.
                myRow = new TableRow();
                myRow.ID = "NewChildOf_DmsServer";
                myRow.Visible = false;
                myChildTable.Rows.Add(myRow);

                myCell.Controls.Add(myChildTable);
                childrenRow.Cells.Add(myCell);
                myTable.Rows.Add(childrenRow);

            }


            // -------TRANSMISSION------
            HNTransmission[] transmissionElements = configuration.AllTransmissionElements;

            // Same construction as the DMS server section, with the transmission menu, form and
            // placeholder row. A disabled transmission element is added when none exists, and the
            // rows go into the same level-one table.
            if(0 == transmissionElements.Length) {
                HNTransmission newTransmission = new HNTransmission();
                newTransmission.IsEnabled = false;

                configuration.Add(newTransmission);

                transmissionElements = configuration.AllTransmissionElements;
            }

            for(int i = 0, imax = transmissionElements.Length; i < imax; i++) {
                HNTransmission transmissionElement = transmissionElements[i];

                id = transmissionElement.Id;

                // set the onclick HREFs for the menu buttons
                refCloseMenu = transmissionMenu.GetMenuHideReference();
                refOpenMenu = transmissionMenu.GetMenuShowReference(id, transmissionMenuEntries);

                hasChildren = transmissionElement.HasValidChildren;

                // set the core settings
                myTable.Rows.Add(createTableRow(transmissionElement, "NavL1", "TransmissionForm.aspx", true, refOpenMenu, refCloseMenu));

                // find the children (if any)
                childrenRow = new TableRow();
                childrenRow.ID = HnTools.GetPanelId(id);
                childrenRow.CssClass = "nav1Children";

                myCell = new TableCell();
                myCell.CssClass = "NavL1Children";

                Table myChildTable = new Table();
                myChildTable.CssClass = "NavL2";
                myChildTable.CellSpacing = 0;
                myChildTable.CellPadding = 0;
                myChildTable.Width = new Unit("100%");

                if(hasChildren) {
                    xpath = transmissionElement.XPath;

                    // Same parent-level paste test as in the DMS server section, applied to the
                    // transmission element's path.
                    isClipboardItemParent = (clipboard.StartsWith(xpath) && -1 == clipboard.Substring(xpath.Length+1).IndexOf("/"));

                    subElements = transmissionElement.AllChildren;

                    for(int j = 0, jmax = subElements.Length; j < jmax; j++) {
                        subElement = subElements[j];

                        if(subElement.XPath.StartsWith(xpath)) {

                            subMenuEntryList.Clear();

                            if(0 < j) {
                                subMenuEntryList.Add("Move Up");
                            }

                            if(j < (jmax-1)) {
                                subMenuEntryList.Add("Move Down");
                            }

                            subMenuEntryList.Add("Copy");

                            if(isClipboardItemParent) {
                                subMenuEntryList.AddRange(new string[]{"Paste Before", "Paste After"});
                            }

                            if(!subElement.IsEnabled) {
                                isRemovable = true;
                            } else {
                                isRemovable = transmissionElement.AllowRemoveChildren(subElement.XPath);
                            }

                            if(isRemovable) {
                                subMenuEntryList.Add("Remove");
                            }

                            // hook up the submenucontrol
                            subMenuRef = subMenu.GetMenuShowReference(subElement.Id, subMenuEntryList);

                            // set the target form
                            aFormName = subElement.XPath.Substring(formIgnoredXPathPrefixLength) + "Form.aspx";

                            // add to table
                            myChildTable.Rows.Add(createTableRow(subElement,
                                "NavL2", aFormName, false, subMenuRef, refCloseMenu));
                        }
                    }
                }

                myRow = new TableRow();
                // Placeholder row that the New EventRouter, New Soap and New FiniteStateMachine
                // handlers look up to insert their rows.
                myRow.ID = "NewChildOf_Transmission";
                myRow.Visible = false;
                myChildTable.Rows.Add(myRow);

                myCell.Controls.Add(myChildTable);
                childrenRow.Cells.Add(myCell);
                myTable.Rows.Add(childrenRow);

            }


            // -------PUBLISHINGSERVER------
            HNPublishingServer[] publishingServerElements = configuration.AllPublishingServerElements;

            // Same construction again for publishing server elements, using the publishing server
            // menu, its form and its placeholder row.
            if(0 == publishingServerElements.Length) {
                HNPublishingServer newPublishingServer = new HNPublishingServer();
                newPublishingServer.IsEnabled = false;

                configuration.Add(newPublishingServer);

                publishingServerElements = configuration.AllPublishingServerElements;
            }

            for(int i = 0, imax = publishingServerElements.Length; i < imax; i++) {
                HNPublishingServer publishingServerElement = publishingServerElements[i];

                id = publishingServerElement.Id;

                // set the onclick HREFs for the menu buttons
                refCloseMenu = publishingServerMenu.GetMenuHideReference();
                refOpenMenu = publishingServerMenu.GetMenuShowReference(id, publishingServerMenuEntries);

                hasChildren = publishingServerElement.HasValidChildren;

                // set the core settings
                myTable.Rows.Add(createTableRow(publishingServerElement, "NavL1", "PublishingServerForm.aspx", true, refOpenMenu, refCloseMenu));

                // find the children (if any)
                childrenRow = new TableRow();
                childrenRow.ID = HnTools.GetPanelId(id);
                childrenRow.CssClass = "nav1Children";

                myCell = new TableCell();
                myCell.CssClass = "NavL1Children";

                Table myChildTable = new Table();
                myChildTable.CssClass = "NavL2";
                myChildTable.CellSpacing = 0;
                myChildTable.CellPadding = 0;
                myChildTable.Width = new Unit("100%");


                if(hasChildren) {
                    xpath = publishingServerElement.XPath;

                    isClipboardItemParent = (clipboard.StartsWith(xpath) && -1 == clipboard.Substring(xpath.Length+1).IndexOf("/"));

                    subElements = publishingServerElement.AllChildren;

                    for(int j = 0, jmax = subElements.Length; j < jmax; j++) {
                        subElement = subElements[j];

                        if(subElement.XPath.StartsWith(xpath)) {

                            subMenuEntryList.Clear();

                            if(0 < j) {
                                subMenuEntryList.Add("Move Up");
                            }

                            if(j < (jmax-1)) {
                                subMenuEntryList.Add("Move Down");
                            }

                            subMenuEntryList.Add("Copy");

                            if(isClipboardItemParent) {
                                subMenuEntryList.AddRange(new string[]{"Paste Before", "Paste After"});
                            }

                            if(!subElement.IsEnabled) {
                                isRemovable = true;
                            } else {
                                isRemovable = publishingServerElement.AllowRemoveChildren(subElement.XPath);
                            }

                            if(isRemovable) {
                                subMenuEntryList.Add("Remove");
                            }

                            // hook up the submenucontrol
                            subMenuRef = subMenu.GetMenuShowReference(subElement.Id, subMenuEntryList);

                            // set the target form
                            aFormName = subElement.XPath.Substring(formIgnoredXPathPrefixLength) + "Form.aspx";

                            // add to table
                            myChildTable.Rows.Add(createTableRow(subElement,
                                "NavL2", aFormName, false, subMenuRef, refCloseMenu));
                        }
                    }
                }

                myRow = new TableRow();
                // Placeholder row that all nine publishing server "New ..." handlers look up by
                // this ID.
                myRow.ID = "NewChildOf_PublishingServer";
                myRow.Visible = false;
                myChildTable.Rows.Add(myRow);

                myCell.Controls.Add(myChildTable);
                childrenRow.Cells.Add(myCell);
                myTable.Rows.Add(childrenRow);

            }

            // The level-one table now holds every section's rows and is added after the root
            // table.
            contentsPlaceHolder.Controls.Add(myTable);
        }

        /// <summary>
        /// Builds one node row: an optional twistie, a menu button and a link to the node's form.
        /// The IDs it sets are what onMenuItemClick and updateSubElementMenus later look up.
        /// openForm is relative, and hasChildren only controls the twistie.
        /// </summary>
        private TableRow createTableRow(HNNode hnNode, string css, string openForm, bool hasChildren, string menuShowRef, string menuHideRef) {
            string id = hnNode.Id;
            string xpath = hnNode.XPath;
            // The caption is the last path segment. For example,
            // "/DallemexConfiguration/PublishingServer/Smtp" gives "Smtp". A path without '/'
            // gives the whole string, because LastIndexOf returns -1.
            string caption = xpath.Substring(xpath.LastIndexOf('/')+1);

            // set the row
            TableRow myRow = new TableRow();
            // The section ID is the key that the move, paste and remove commands pass to
            // FindControl to locate this row.
            myRow.ID = HnTools.GetSectionId(id);
            myRow.CssClass = css;

            // add the cell
            TableCell myCell = new TableCell();
            myCell.CssClass = css;

            HtmlGenericControl myNoBr = new HtmlGenericControl("nobr");

            // Only level-one rows pass true here. Clicking the twistie calls snECIconClick with
            // the node's id.
            if(hasChildren) {
                HtmlImage ecIcon = new HtmlImage();
                ecIcon.ID = id + "Twistie";
                ecIcon.Attributes["class"] = "Twistie";
                ecIcon.Border = 0;
                ecIcon.Attributes["onclick"] = string.Format("snECIconClick('{0}')", id);
                // TrimEnd avoids a double slash. An application path of "/" gives
                // "/images/TMinus.png", and "/app" gives "/app/images/TMinus.png".
                ecIcon.Src = string.Format("{0}/images/TMinus.png", Request.ApplicationPath.TrimEnd('/'));
                myNoBr.Controls.Add(ecIcon);
            }

            HtmlImage menuIcon;
            HtmlAnchor nodeAnchor;

            // The button ID, id + "MenuButton", is how updateSubElementMenus finds the button
            // later to replace its onclick. onclick shows the menu and onblur hides it.
            HtmlButton menuButton = new HtmlButton();
            menuButton.ID = id + "MenuButton";
            menuButton.Attributes["class"] = "Menu";
            menuButton.Attributes["onclick"] = menuShowRef;
            menuButton.Attributes["onblur"] = menuHideRef;

            menuIcon = new HtmlImage();
            menuIcon.Border = 0;
            // The icon file follows the row's style, so "NavL1" rows use "NavL1MenuIcon.png" and
            // "NavL2" rows use "NavL2MenuIcon.png".
            menuIcon.Src = string.Format("{0}/images/{1}MenuIcon.png", Request.ApplicationPath.TrimEnd('/'), css);
            menuButton.Controls.Add(menuIcon);

            myNoBr.Controls.Add(menuButton);

            nodeAnchor = new HtmlAnchor();
            // The link style adds "E" for enabled or "D" for disabled nodes. For example, an
            // enabled level-two node gets "NavL2E".
            nodeAnchor.Attributes["class"] = css + (hnNode.IsEnabled ? "E" : "D");
            // The form receives the node through the nodeId query parameter, such as
            // "Transmission/SoapForm.aspx?nodeId=" followed by the id, and opens in the "contents"
            // frame.
            nodeAnchor.HRef = string.Format("{0}?nodeId={1}", openForm, id);
            nodeAnchor.Target = "contents";
            // The onclick returns navOpenCaption's result. In a browser, a false return cancels
            // following the link.
            nodeAnchor.Attributes["onclick"] = string.Format(
                "return navOpenCaption('{0}', '{1}');", caption, id);
            nodeAnchor.InnerText = caption;
            myNoBr.Controls.Add(nodeAnchor);

            myCell.Controls.Add(myNoBr);
            myRow.Cells.Add(myCell);

            return myRow;
        }

        /// <summary>
        /// Recomputes the menu of every child of one parent after a command changes positions or
        /// the clipboard. It follows the same entry rules as Page_Load but replaces only the
        /// onclick attribute of buttons already in the control tree.
        /// </summary>
        private void updateSubElementMenus(HNElement hnParentElement) {
            StringCollection subMenuEntryList = new StringCollection();
            // Unlike Page_Load, no XPath filter is applied here, so positions and menus cover
            // every entry of AllChildren.
            HNNode[] subElements = hnParentElement.AllChildren;

            HNNode subElement;
            HtmlButton subElementMenuButton;

            string parentXPath = hnParentElement.XPath;
            string clipboard = "<none>";
            if(null != copiedNode) {
                clipboard = ((HNNode)copiedNode).XPath;
            }

            // Same test as in Page_Load: offer paste only when the clipboard path lies directly
            // under this parent's path.
            bool clipboardItemIsParent = (clipboard.StartsWith(parentXPath) && -1 == clipboard.Substring(parentXPath.Length+1).IndexOf("/"));
            bool isRemovable = true;

            // i is the position among all children. The first child gets no Move Up and the last
            // gets no Move Down, so a child that just moved to an end loses that entry.
            for(int i = 0, imax = subElements.Length; i < imax; i++) {
                subElement = subElements[i];

                // Children that have no rendered button in this request return null and are
                // skipped.
                subElementMenuButton = (HtmlButton)FindControl(subElement.Id + "MenuButton");

                if(null != subElementMenuButton) {
                    subMenuEntryList.Clear();

                    if(0 < i) {
                        subMenuEntryList.Add("Move Up");
                    }

                    if(i < (imax-1)) {
                        subMenuEntryList.Add("Move Down");
                    }

                    subMenuEntryList.Add("Copy");

                    if(clipboardItemIsParent) {
                        subMenuEntryList.AddRange(new string[]{"Paste Before", "Paste After"});
                    }

                    if(!subElement.IsEnabled) {
                        isRemovable = true;
                    } else {
                        isRemovable = hnParentElement.AllowRemoveChildren(subElement.XPath);
                    }

                    if(isRemovable) {
                        subMenuEntryList.Add("Remove");
                    }

                    // Only onclick is replaced. onblur keeps whatever was set when the row was
                    // built, which is empty for pasted rows.
                    subElementMenuButton.Attributes["onclick"] = subMenu.GetMenuShowReference(subElement.Id, subMenuEntryList);
                }
            }
        }

        #region Web Form Designer generated code

        /// <summary>
        /// InitializeComponent runs before base.OnInit, so anything it wired would be in place for
        /// the base initialization.
        /// </summary>
        override protected void OnInit(EventArgs e) {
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
        private void InitializeComponent() {    
        }
        #endregion

        #endregion

        /// <summary>
        /// Applies a clicked menu entry. info.MenuItem is the entry text and info.SourceId is the
        /// id of the node whose menu was opened. The model is changed first, and the matching rows
        /// are then inserted, moved or removed in place.
        /// </summary>
        private void onMenuItemClick(object sender, HnMenuItemClickEventInfo info) {
            // configuration is null when Page_Load left early. Then nothing happens, not even the
            // header script.
            if(null == configuration) return;

            HNDmsServer dmsServerElement;
            HNTransmission transmissionElement;
            HNPublishingServer publishingServerElement;

            HNElement hnParentElement;
            HNNode hnNode, hnNewNode;

            Control ctrl;
            Table parentTable;
            TableRow myRow;
            string menuHideRef, menuShowRef, aFormName;

            int ri;

            // Only the entry texts listed in the four menu arrays are handled. Any other text
            // skips straight to the header update.
            switch(info.MenuItem) {
                // Each "New ..." case adds a disabled node of one type under the element named by
                // SourceId, then inserts its row before that section's hidden placeholder row. The
                // casts require SourceId to name an element of the matching section type.
                case "New DocumentManagementSystem":
                    // create a new DocumentManager element
                    HNDocumentManagementSystem newDms = new HNDocumentManagementSystem();
                    newDms.IsEnabled = false;

                    // add it to the node
                    dmsServerElement = (HNDmsServer)configuration.SearchNode(info.SourceId);
                    dmsServerElement.Add(newDms);

                    // insert a new menuitem to this item
                    myRow = (TableRow)FindControl("NewChildOf_DmsServer");
                    // The placeholder's parent is the child table, so the new row joins the same
                    // table as its siblings.
                    parentTable = (Table)myRow.Parent;

                    menuHideRef = subMenu.GetMenuHideReference();
                    // A new row gets all six child commands at once, not a position-based subset,
                    // until the next page load recomputes its menu.
                    menuShowRef = subMenu.GetMenuShowReference((newDms).Id, subMenuEntries);
                    // Form paths here are fixed strings in the form
                    // "Section/ElementNameForm.aspx", the same layout Page_Load builds from a
                    // child's XPath.
                    aFormName = "DmsServer/DocumentManagementSystemForm.aspx";

                    // Inserting at the placeholder's index puts the new row just before it. With
                    // two children, the placeholder sits at index 2. The new row goes to 2 and the
                    // placeholder moves to 3.
                    parentTable.Rows.AddAt(parentTable.Rows.GetRowIndex(myRow),
                        createTableRow(newDms, "NavL2", aFormName, false, menuShowRef, menuHideRef));

                    break;
                case "New FilesystemConnector":
                    // create a new FilesystemConnector element
                    HNFilesystemConnector newFsc = new HNFilesystemConnector();
                    newFsc.IsEnabled = false;

                    // add it to the node
                    dmsServerElement = (HNDmsServer)configuration.SearchNode(info.SourceId);
                    dmsServerElement.Add(newFsc);

                    // insert a new menuitem to this item
                    myRow = (TableRow)FindControl("NewChildOf_DmsServer");
                    parentTable = (Table)myRow.Parent;

                    menuHideRef = subMenu.GetMenuHideReference();
                    menuShowRef = subMenu.GetMenuShowReference((newFsc).Id, subMenuEntries);
                    aFormName = "DmsServer/FilesystemConnectorForm.aspx";

                    parentTable.Rows.AddAt(parentTable.Rows.GetRowIndex(myRow),
                        createTableRow(newFsc, "NavL2", aFormName, false, menuShowRef, menuHideRef));

                    break;
                // The transmission cases differ from the DMS ones only in node type, parent cast,
                // placeholder ID and form path.
                case "New EventRouter":
                    // create a new EventRouter element
                    HNEventRouter newEr = new HNEventRouter();
                    newEr.IsEnabled = false;

                    // add it to the node
                    transmissionElement = (HNTransmission)configuration.SearchNode(info.SourceId);
                    transmissionElement.Add(newEr);

                    // insert a new menuitem to this item
                    myRow = (TableRow)FindControl("NewChildOf_Transmission");
                    parentTable = (Table)myRow.Parent;

                    menuHideRef = subMenu.GetMenuHideReference();
                    menuShowRef = subMenu.GetMenuShowReference((newEr).Id, subMenuEntries);
                    aFormName = "Transmission/EventRouterForm.aspx";

                    parentTable.Rows.AddAt(parentTable.Rows.GetRowIndex(myRow),
                        createTableRow(newEr, "NavL2", aFormName, false, menuShowRef, menuHideRef));

                    break;
                case "New Soap":
                    // create a new Soap element
                    HNSoap newSoap = new HNSoap();
                    newSoap.IsEnabled = false;

                    // add it to the node
                    transmissionElement = (HNTransmission)configuration.SearchNode(info.SourceId);
                    transmissionElement.Add(newSoap);

                    // insert a new menuitem to this item
                    myRow = (TableRow)FindControl("NewChildOf_Transmission");
                    parentTable = (Table)myRow.Parent;

                    menuHideRef = subMenu.GetMenuHideReference();
                    menuShowRef = subMenu.GetMenuShowReference((newSoap).Id, subMenuEntries);
                    aFormName = "Transmission/SoapForm.aspx";

                    parentTable.Rows.AddAt(parentTable.Rows.GetRowIndex(myRow),
                        createTableRow(newSoap, "NavL2", aFormName, false, menuShowRef, menuHideRef));
 
                    break;
                case "New FiniteStateMachine":
                    // create a new FiniteStateMachine element
                    HNFiniteStateMachine newFsm = new HNFiniteStateMachine();
                    newFsm.IsEnabled = false;

                    // add it to the node
                    transmissionElement = (HNTransmission)configuration.SearchNode(info.SourceId);
                    transmissionElement.Add(newFsm);

                    // insert a new menuitem to this item
                    myRow = (TableRow)FindControl("NewChildOf_Transmission");
                    parentTable = (Table)myRow.Parent;

                    menuHideRef = subMenu.GetMenuHideReference();
                    menuShowRef = subMenu.GetMenuShowReference((newFsm).Id, subMenuEntries);
                    aFormName = "Transmission/FiniteStateMachineForm.aspx";

                    parentTable.Rows.AddAt(parentTable.Rows.GetRowIndex(myRow),
                        createTableRow(newFsm, "NavL2", aFormName, false, menuShowRef, menuHideRef));
 
                    break;
                // The publishing server cases follow the same pattern, with nine node types
                // sharing the publishing server placeholder row.
                case "New Instrumentation":
                    // create a new Instrumentation element
                    HNInstrumentation newIs = new HNInstrumentation();
                    newIs.IsEnabled = false;

                    // add it to the node
                    publishingServerElement = (HNPublishingServer)configuration.SearchNode(info.SourceId);
                    publishingServerElement.Add(newIs);

                    // insert a new menuitem to this item
                    myRow = (TableRow)FindControl("NewChildOf_PublishingServer");
                    parentTable = (Table)myRow.Parent;

                    menuHideRef = subMenu.GetMenuHideReference();
                    menuShowRef = subMenu.GetMenuShowReference((newIs).Id, subMenuEntries);
                    aFormName = "PublishingServer/InstrumentationForm.aspx";

                    parentTable.Rows.AddAt(parentTable.Rows.GetRowIndex(myRow),
                        createTableRow(newIs, "NavL2", aFormName, false, menuShowRef, menuHideRef));

                    break;
                case "New BrokenLink":
                    // create a new BrokenLink element
                    HNBrokenLink newBl = new HNBrokenLink();
                    newBl.IsEnabled = false;

                    // add it to the node
                    publishingServerElement = (HNPublishingServer)configuration.SearchNode(info.SourceId);
                    publishingServerElement.Add(newBl);

                    // insert a new menuitem to this item
                    myRow = (TableRow)FindControl("NewChildOf_PublishingServer");
                    parentTable = (Table)myRow.Parent;

                    menuHideRef = subMenu.GetMenuHideReference();
                    menuShowRef = subMenu.GetMenuShowReference((newBl).Id, subMenuEntries);
                    aFormName = "PublishingServer/BrokenLinkForm.aspx";

                    parentTable.Rows.AddAt(parentTable.Rows.GetRowIndex(myRow),
                        createTableRow(newBl, "NavL2", aFormName, false, menuShowRef, menuHideRef));
 
                    break;
                case "New KnowledgeTransformation":
                    // create a new KnowledgeTransformation element
                    HNKnowledgeTransformation newKt = new HNKnowledgeTransformation();
                    newKt.IsEnabled = false;

                    // add it to the node
                    publishingServerElement = (HNPublishingServer)configuration.SearchNode(info.SourceId);
                    publishingServerElement.Add(newKt);

                    // insert a new menuitem to this item
                    myRow = (TableRow)FindControl("NewChildOf_PublishingServer");
                    parentTable = (Table)myRow.Parent;

                    menuHideRef = subMenu.GetMenuHideReference();
                    menuShowRef = subMenu.GetMenuShowReference((newKt).Id, subMenuEntries);
                    aFormName = "PublishingServer/KnowledgeTransformationForm.aspx";

                    parentTable.Rows.AddAt(parentTable.Rows.GetRowIndex(myRow),
                        createTableRow(newKt, "NavL2", aFormName, false, menuShowRef, menuHideRef));
 
                    break;
                case "New MasterIndex":
                    // create a new MasterIndex element
                    HNMasterIndex newMi = new HNMasterIndex();
                    newMi.IsEnabled = false;

                    // add it to the node
                    publishingServerElement = (HNPublishingServer)configuration.SearchNode(info.SourceId);
                    publishingServerElement.Add(newMi);

                    // insert a new menuitem to this item
                    myRow = (TableRow)FindControl("NewChildOf_PublishingServer");
                    parentTable = (Table)myRow.Parent;

                    menuHideRef = subMenu.GetMenuHideReference();
                    menuShowRef = subMenu.GetMenuShowReference((newMi).Id, subMenuEntries);
                    aFormName = "PublishingServer/MasterIndexForm.aspx";

                    parentTable.Rows.AddAt(parentTable.Rows.GetRowIndex(myRow),
                        createTableRow(newMi, "NavL2", aFormName, false, menuShowRef, menuHideRef));

                    break;
                case "New Smtp":
                    // create a new Smtp element
                    HNSmtp newSmtp = new HNSmtp();
                    newSmtp.IsEnabled = false;

                    // add it to the node
                    publishingServerElement = (HNPublishingServer)configuration.SearchNode(info.SourceId);
                    publishingServerElement.Add(newSmtp);

                    // insert a new menuitem to this item
                    myRow = (TableRow)FindControl("NewChildOf_PublishingServer");
                    parentTable = (Table)myRow.Parent;

                    menuHideRef = subMenu.GetMenuHideReference();
                    menuShowRef = subMenu.GetMenuShowReference((newSmtp).Id, subMenuEntries);
                    aFormName = "PublishingServer/SmtpForm.aspx";

                    parentTable.Rows.AddAt(parentTable.Rows.GetRowIndex(myRow),
                        createTableRow(newSmtp, "NavL2", aFormName, false, menuShowRef, menuHideRef));
 
                    break;
                case "New Converters":
                    // create a new Converters element
                    HNConverters newCon = new HNConverters();
                    newCon.IsEnabled = false;

                    // add it to the node
                    publishingServerElement = (HNPublishingServer)configuration.SearchNode(info.SourceId);
                    publishingServerElement.Add(newCon);

                    // insert a new menuitem to this item
                    myRow = (TableRow)FindControl("NewChildOf_PublishingServer");
                    parentTable = (Table)myRow.Parent;

                    menuHideRef = subMenu.GetMenuHideReference();
                    menuShowRef = subMenu.GetMenuShowReference((newCon).Id, subMenuEntries);
                    aFormName = "PublishingServer/ConvertersForm.aspx";

                    parentTable.Rows.AddAt(parentTable.Rows.GetRowIndex(myRow),
                        createTableRow(newCon, "NavL2", aFormName, false, menuShowRef, menuHideRef));
 
                    break;
                case "New Publishers":
                    // create a new Publishers element
                    HNPublishers newPub = new HNPublishers();
                    newPub.IsEnabled = false;

                    // add it to the node
                    publishingServerElement = (HNPublishingServer)configuration.SearchNode(info.SourceId);
                    publishingServerElement.Add(newPub);

                    // insert a new menuitem to this item
                    myRow = (TableRow)FindControl("NewChildOf_PublishingServer");
                    parentTable = (Table)myRow.Parent;

                    menuHideRef = subMenu.GetMenuHideReference();
                    menuShowRef = subMenu.GetMenuShowReference((newPub).Id, subMenuEntries);
                    aFormName = "PublishingServer/PublishersForm.aspx";

                    parentTable.Rows.AddAt(parentTable.Rows.GetRowIndex(myRow),
                        createTableRow(newPub, "NavL2", aFormName, false, menuShowRef, menuHideRef));
 
                    break;
                case "New Transformers":
                    // create a new Transformers element
                    HNTransformers newTrans = new HNTransformers();
                    newTrans.IsEnabled = false;

                    // add it to the node
                    publishingServerElement = (HNPublishingServer)configuration.SearchNode(info.SourceId);
                    publishingServerElement.Add(newTrans);

                    // insert a new menuitem to this item
                    myRow = (TableRow)FindControl("NewChildOf_PublishingServer");
                    parentTable = (Table)myRow.Parent;

                    menuHideRef = subMenu.GetMenuHideReference();
                    menuShowRef = subMenu.GetMenuShowReference((newTrans).Id, subMenuEntries);
                    aFormName = "PublishingServer/TransformersForm.aspx";

                    parentTable.Rows.AddAt(parentTable.Rows.GetRowIndex(myRow),
                        createTableRow(newTrans, "NavL2", aFormName, false, menuShowRef, menuHideRef));
 
                    break;
                case "New Databases":
                    // create a new Databases element
                    HNDatabases newDb = new HNDatabases();
                    newDb.IsEnabled = false;

                    // add it to the node
                    publishingServerElement = (HNPublishingServer)configuration.SearchNode(info.SourceId);
                    publishingServerElement.Add(newDb);

                    // insert a new menuitem to this item
                    myRow = (TableRow)FindControl("NewChildOf_PublishingServer");
                    parentTable = (Table)myRow.Parent;

                    menuHideRef = subMenu.GetMenuHideReference();
                    menuShowRef = subMenu.GetMenuShowReference((newDb).Id, subMenuEntries);
                    aFormName = "PublishingServer/DatabasesForm.aspx";

                    parentTable.Rows.AddAt(parentTable.Rows.GetRowIndex(myRow),
                        createTableRow(newDb, "NavL2", aFormName, false, menuShowRef, menuHideRef));
 
                    break;
                case "Move Up":
                    // move the element
                    hnNode = configuration.SearchNode(info.SourceId);
                    // The parent comes from the node itself, so SourceId must name a child node,
                    // not a top-level element.
                    hnParentElement = hnNode.ParentNode;

                    // The model moves first. When MoveChildUp returns false, break leaves the rows
                    // as they are, but the header script after the switch still runs.
                    if(!hnParentElement.MoveChildUp(hnNode.Id, true, false)) break;

                    // The row is found by the section ID that createTableRow gave it, and its
                    // parent is the child table.
                    ctrl = FindControl(HnTools.GetSectionId(hnNode.Id));
                    parentTable = (Table)ctrl.Parent;

                    // The table's rows are its child controls. For a row at index 3, the guard
                    // passes, the row is removed and reinserted at index 2, above its former
                    // neighbour.
                    ri = parentTable.Controls.IndexOf(ctrl);
                    if(0 < ri) {
                        parentTable.Controls.Remove(ctrl);
                        parentTable.Controls.AddAt(ri - 1, ctrl);
                    }

                    // Moving changes which siblings sit first and last, so their Move Up and Move
                    // Down entries are recomputed.
                    updateSubElementMenus(hnParentElement);

                    break;
                case "Move Down":
                    // move the element
                    hnNode = configuration.SearchNode(info.SourceId);
                    hnParentElement = hnNode.ParentNode;

                    // Same as Move Up: the model moves first, and a false result leaves the rows
                    // untouched.
                    if(!hnParentElement.MoveChildDown(hnNode.Id, true, false)) break;

                    ctrl = FindControl(HnTools.GetSectionId(hnNode.Id));
                    parentTable = (Table)ctrl.Parent;

                    ri = parentTable.Controls.IndexOf(ctrl);
                    // The guard stops the row from passing the last control. For a row at index 1
                    // among three controls, it is reinserted at index 2.
                    if(ri < (parentTable.Controls.Count - 1)) {
                        parentTable.Controls.Remove(ctrl);
                        parentTable.Controls.AddAt(ri + 1, ctrl);
                    }

                    updateSubElementMenus(hnParentElement);

                    break;
                case "Copy":
                    hnNode = configuration.SearchNode(info.SourceId);
                    // A clone is stored rather than the node found in the model. The session copy
                    // persists across requests and is read again by Page_Load.
                    copiedNode = hnNode.Clone(true);
                    Session["ClipBoard"] = copiedNode;

                    // The siblings' Paste entries depend on the new clipboard path, so their menus
                    // are recomputed.
                    updateSubElementMenus(hnNode.ParentNode);

                    break;
                case "Paste Before":
                    hnNode = configuration.SearchNode(info.SourceId);
                    // Each paste inserts a fresh clone of the clipboard node, not the stored node
                    // itself.
                    hnNewNode = ((HNNode)copiedNode).Clone(true);
                    hnParentElement = hnNode.ParentNode;
                    // Inserting at the target's current index places the new node in front of it
                    // in the model.
                    hnParentElement.InsertChild(hnParentElement.IndexOf(hnNode), hnNewNode);

                    // The target's row is the anchor in the rendered table. The new row goes at
                    // the target row's index, which puts it before that row.
                    myRow = (TableRow)FindControl(HnTools.GetSectionId(hnNode.Id));
                    parentTable = (Table)myRow.Parent;

                    // The form path is derived after insertion, from the new node's XPath, as
                    // Page_Load does.
                    aFormName = hnNewNode.XPath.Substring(formIgnoredXPathPrefixLength) + "Form.aspx";

                    // The row starts with empty menu references. updateSubElementMenus below then
                    // fills in its onclick, since the new row's button is now in the control tree.
                    parentTable.Controls.AddAt(parentTable.Controls.IndexOf(myRow),
                        createTableRow(hnNewNode, "NavL2", aFormName, false, "", ""));

                    updateSubElementMenus(hnParentElement);

                    break;
                case "Paste After":
                    hnNode = configuration.SearchNode(info.SourceId);
                    hnNewNode = ((HNNode)copiedNode).Clone(true);
                    // Paste After appends with AddChild when the target is the last child and
                    // inserts at index + 1 otherwise. With three children, a target at index 2
                    // appends, and a target at index 0 inserts at 1.
                    hnParentElement = hnNode.ParentNode;

                    // if node is last child, then just add hnNewNode
                    if(hnParentElement.IndexOf(hnNode) == hnParentElement.AllChildren.Length-1) {
                        hnParentElement.AddChild(hnNewNode);
                    } else {
                        hnParentElement.InsertChild(hnParentElement.IndexOf(hnNode)+1, hnNewNode);
                    }

                    myRow = (TableRow)FindControl(HnTools.GetSectionId(hnNode.Id));
                    parentTable = (Table)myRow.Parent;

                    aFormName = hnNewNode.XPath.Substring(formIgnoredXPathPrefixLength) + "Form.aspx";

                    // The new row goes at the target row's index + 1, directly after it, matching
                    // the model order.
                    parentTable.Controls.AddAt(parentTable.Controls.IndexOf(myRow)+1,
                        createTableRow(hnNewNode, "NavL2", aFormName, false, "", ""));

                    updateSubElementMenus(hnParentElement);

                    break;
                // Remove deletes the node from the model, then its row from the table. A startup
                // script then clears the contents frame, which may still show the removed node's
                // form.
                case "Remove":
                    hnNode = configuration.SearchNode(info.SourceId);
                    hnParentElement = hnNode.ParentNode;
                    hnParentElement.RemoveChild(hnNode);

                    // hnNode is still usable after RemoveChild, and its id still gives the section
                    // ID of the row to drop.
                    myRow = (TableRow)FindControl(HnTools.GetSectionId(hnNode.Id));
                    parentTable = (Table)myRow.Parent;

                    parentTable.Controls.Remove(myRow);

                    // remove all content
                    StringBuilder sbJs = new StringBuilder();
                    // The removal script only calls clearContents(). It is registered under the
                    // key "cc", separate from the header script.
                    sbJs.Append("<script language='javascript'"
                        + " type='text/javascript'>")
                        .Append(Environment.NewLine);
                    sbJs.Append("clearContents();")
                        .Append(Environment.NewLine);
                    sbJs.Append("</script>")
                        .Append(Environment.NewLine);

                    RegisterStartupScript("cc", sbJs.ToString());

                    break;
            }

            // Every handled click, including a move the model rejected, ends by telling the page
            // header whether the configuration has unsaved changes.
            StringBuilder js = new StringBuilder();
            js.Append("<script language='javascript'"
                    + " type='text/javascript'>")
                    .Append(Environment.NewLine);
            // bool.ToString gives "True" or "False". Lowercasing turns it into a JavaScript
            // literal, so IsModified true yields "updateHeader(true);".
            js.Append("updateHeader(")
                    .Append(configuration.IsModified.ToString().ToLower())
                    .Append(");")
                    .Append(Environment.NewLine);
            js.Append("</script>")
                    .Append(Environment.NewLine);

            // The key "uh" is registered once per request, so each postback emits a single header
            // update.
            RegisterStartupScript("uh", js.ToString());
       }
	}
}
