using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DalleMex.Setup.PlugIn.Controls
{
    /// <summary>
    /// TreeView customized for Dallemex install/deinstall panel
    /// </summary>
    public class SetupTreeControl : TreeView
    {
        // used to notify the owner of the control that nodes has been modified
        public event EventHandler OnSelectionChanged;


        #region public properties
        // overriden property to always draw every node manually
        // will be set to ownertext, anyway. only included for completness
        [Description("The DrawMode will be always OwnerDrawText.")]
        [Browsable(false)]
        public new TreeViewDrawMode DrawMode
        {
            // Always reports OwnerDrawText, whatever was assigned.
            get
            {
                return TreeViewDrawMode.OwnerDrawText;
            }
            // The assigned value is ignored, so the control cannot leave owner drawing.
            set
            {
                base.DrawMode = TreeViewDrawMode.OwnerDrawText;
            }
        }

        // the background color of selected entries
        [Description("The background color of selected entries.")]
        [Browsable(true)]
        public Color SelectedBackgroundColor
        {
            // Color.Empty falls back to the control's BackColor.
            get
            {
                if (this.selectedBackgroundColor.Equals(Color.Empty))
                    return this.BackColor;
                return this.selectedBackgroundColor;
            }
            set
            {
                // Assigning the current value skips the repaint.
                if (this.selectedBackgroundColor.Equals(value))
                    return;
                this.selectedBackgroundColor = value;
                this.Invalidate();
            }
        }

        // the color of selected entries
        [Browsable(true)]
        [Description("The color of selected entries.")]
        public Color SelectedColor
        {
            get
            {
                // Color.Empty falls back to black.
                if (this.selectedColor.Equals(Color.Empty))
                    return Color.Black;
                return this.selectedColor;
            }
            set
            {
                if (this.selectedColor.Equals(value))
                    return;
                this.selectedColor = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Non-empty defaults, so the getter fallbacks apply only after Color.Empty is assigned
        /// explicitly.
        /// </summary>
        private Color selectedBackgroundColor = Color.LightSteelBlue;
        private Color selectedColor = Color.Black;
        #endregion


        #region private and internal fields
        /// <summary>
        /// Indices into iconList. They must match the load order in the constructor. Root and group
        /// states share slots 0 to 2.
        /// </summary>
        private class icons
        {
            /// <summary>
            /// Not a valid iconList index; indexing with it would throw.
            /// </summary>
            public static int none = -1;        // this icon indicates that no image shall be drawn
            // root icons
            public static int rootInstallAll = 0;
            public static int rootInstallPart = 1;
            public static int rootRemoveAll = 2;
            // group icons
            public static int groupInstallAll = 0;
            public static int groupInstallPart = 1;
            public static int groupRemoveAll = 2;
            public static int groupRemoveAllFixed = 3;
            // object icons
            public static int entryInstall = 4;
            public static int entryInstallRequired = 5;
            public static int entryRemove = 6;
            public static int entryRemoveFixed = 7;
        }


        // stores our graphics objects to draw the 'macro' nodes and the 'micro' nodes
        private Image[] iconList;

        // storage for the text of context menu item
        // to install all items
        private string nodeContextMenuTextInstallAll;

        // to remove all items
        private string nodeContextMenuTextRemoveAll;
        #endregion private and internal fields


        public SetupTreeControl()
        {
            // Eight slots, one per index 0 to 7 used by the icons class.
            this.iconList = new Image[8];		// initialize our icon array

            // load the icon resources into our array. the must be placed in the resources
            // of the project which uses this project to work!
            // the indices are implicitly defined by their order!!
            try
            {
                // Slot order defines the icon indices. If a load throws, the later slots stay
                // null, and nodes in those states draw text without an icon. The menu texts are
                // also left null.
                this.iconList[SetupTreeControl.icons.groupInstallAll] = PlugInContext.EmbeddedImageResource("icon-group-installall.png");
                this.iconList[SetupTreeControl.icons.groupInstallPart] = PlugInContext.EmbeddedImageResource("icon-group-installpart.png");
                this.iconList[SetupTreeControl.icons.groupRemoveAll] = PlugInContext.EmbeddedImageResource("icon-group-removeall.png");
                this.iconList[SetupTreeControl.icons.groupRemoveAllFixed] = PlugInContext.EmbeddedImageResource("icon-group-removeallfixed.png");
                this.iconList[SetupTreeControl.icons.entryInstall] = PlugInContext.EmbeddedImageResource("icon-entry-install.png");
                this.iconList[SetupTreeControl.icons.entryInstallRequired] = PlugInContext.EmbeddedImageResource("icon-entry-installrequired.png");
                this.iconList[SetupTreeControl.icons.entryRemove] = PlugInContext.EmbeddedImageResource("icon-entry-remove.png");
                this.iconList[SetupTreeControl.icons.entryRemoveFixed] = PlugInContext.EmbeddedImageResource("icon-entry-removefixed.png");

                // get the context menu contents
                this.nodeContextMenuTextInstallAll = Locales.GetText("selection_tree_contextmenu_installall", "Install All");
                this.nodeContextMenuTextRemoveAll = Locales.GetText("selection_tree_contextmenu_removeall", "Remove All");
            }
            catch
            {
                // we shall never get here
            }

            // make sure we're in the right draw mode
            this.DrawMode = TreeViewDrawMode.OwnerDrawText;

            // attach our event handlers
            this.DrawNode += new DrawTreeNodeEventHandler(this.setupTreeControlDrawNode);
            // Hooked after the draw mode is set, so every node paints through
            // setupTreeControlDrawNode.
            this.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.setupTreeControlNodeMouseClick);
        }


        /// <summary>
        /// The icon images belong to this control and are disposed with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.iconList != null))
            {
                for (int i = 0; i < this.iconList.Length; i++)
                {
                    if (this.iconList[i] != null)
                    {
                        this.iconList[i].Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }

        #region private events
        /// <summary>
        /// Draws the nodes explicit to indicate the install status.
        /// A method necessary because we only want to draw our own style tree
        /// view nodes.
        /// </summary>
        private void setupTreeControlDrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            #region objects determining the state of the node to draw
            // Painting also decides setup state. A state of None is derived here and stored on the
            // node's configuration, so click handlers reset a group to None and call Refresh to
            // have it recomputed.
            TreeNode node = e.Node;		    // the node drawn; needed repeatedly
            Image image = null;				// the icon to draw or none at all, depends on the state of the node
            bool isEntryIcon = false;       // set when an entry's state has just been determined

            // is the node a root (root icons are independent of status)
            if (node.Parent == null)
            {
                // The root always shows the same icon, whatever the selection.
                image = this.iconList[SetupTreeControl.icons.rootInstallAll];
            }
            // is it a PlugInConfiguration object
            else if (node.Tag != null)
            {
                PlugInConfiguration configuration = (PlugInConfiguration)node.Tag;

                // if remove all has been requested, every group and entry is fixed to removal
                if (PlugInContext.IsRemoveAllRequested)
                {
                    // While remove-all is requested, every paint forces groups and entries to the
                    // fixed removal states. Earlier per-entry choices are overwritten.
                    configuration.SetupState = configuration.IsGroup ? SetupStates.GroupRemoveAllFixed : SetupStates.EntryRemoveFixed;
                }
                // nothing requested yet - retrieve propest icons
                else
                {
                    // Only an undetermined state is derived. Any state already set by a click or
                    // menu is kept.
                    if (configuration.SetupState == SetupStates.None)
                    {
                        // it is a group, depends on the states of the nodes
                        if (configuration.IsGroup)
                        {
                            bool hasNodeInstallAll = false;
                            bool hasNodeRemoveAll = false;

                            // for each child node
                            for (int j = 0, o = node.Nodes.Count; j < o; j++)
                            {
                                // retrieve the child node
                                TreeNode child = node.Nodes[j];
                                // retrieve it's PlugInConfiguration
                                PlugInConfiguration childConfig = (PlugInConfiguration)child.Tag;

                                // An installed child counts toward installing, whatever its own
                                // state.
                                if (childConfig.IsInstalled)
                                {
                                    hasNodeInstallAll = true;
                                    continue;
                                }
                                switch (childConfig.SetupState)
                                {
                                    case SetupStates.EntryInstall:
                                    case SetupStates.EntryInstallRequired:
                                        hasNodeInstallAll = true;
                                        break;
                                    case SetupStates.EntryRemove:
                                        hasNodeRemoveAll = true;
                                        break;
                                    case SetupStates.None:
                                        if (childConfig.IsRequired || childConfig.IsDefaultChecked)
                                        {
                                            hasNodeInstallAll = true;
                                        }
                                        else
                                        {
                                            hasNodeRemoveAll = true;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }

                            // Children that are all install, or no children at all, give
                            // GroupInstallAll. All remove gives GroupRemoveAll. A mix gives
                            // GroupInstallPart.
                            if ((hasNodeInstallAll == true) && (hasNodeRemoveAll != false))
                            {
                                configuration.SetupState = SetupStates.GroupInstallPart;
                            }
                            else if (hasNodeRemoveAll)
                            {
                                configuration.SetupState = SetupStates.GroupRemoveAll;
                            }
                            else
                            {
                                configuration.SetupState = SetupStates.GroupInstallAll;
                            }
                        }
                        // if it's leave, retrieve the icon
                        else
                        {
                            isEntryIcon = true;
                            // Required wins over default-checked. An entry with neither flag
                            // starts as EntryRemove.
                            configuration.SetupState = configuration.IsRequired ? SetupStates.EntryInstallRequired : (configuration.IsDefaultChecked ? SetupStates.EntryInstall : SetupStates.EntryRemove);
                        }
                    }
                }

                // States not listed, such as None, leave image null, so only the text is drawn.
                switch (configuration.SetupState)
                {
                    case SetupStates.EntryInstall:
                        image = this.iconList[SetupTreeControl.icons.entryInstall];
                        break;
                    case SetupStates.EntryInstallRequired:
                        image = this.iconList[SetupTreeControl.icons.entryInstallRequired];
                        break;
                    case SetupStates.EntryRemove:
                        image = this.iconList[SetupTreeControl.icons.entryRemove];
                        break;
                    case SetupStates.EntryRemoveFixed:
                        image = this.iconList[SetupTreeControl.icons.entryRemoveFixed];
                        break;
                    case SetupStates.GroupInstallAll:
                        image = this.iconList[SetupTreeControl.icons.groupInstallAll];
                        break;
                    case SetupStates.GroupInstallPart:
                        image = this.iconList[SetupTreeControl.icons.groupInstallPart];
                        break;
                    case SetupStates.GroupRemoveAll:
                        image = this.iconList[SetupTreeControl.icons.groupRemoveAll];
                        break;
                    case SetupStates.GroupRemoveAllFixed:
                        image = this.iconList[SetupTreeControl.icons.groupRemoveAllFixed];
                        break;
                }
            }
        #endregion objects determining the state of the node to draw

            #region physically drawing the node
            // the objects we'll have to release
            Brush brBackground = null;
            Brush brNodeBackground = null;
            Brush brNodeText = null;

            try
            {
                Graphics gr = e.Graphics;					// set our associated context
                int x = node.Bounds.X;						// set initial x position
                int y = node.Bounds.Y;						// set initial y position
                // Spans from the node's left edge to the control's right edge, so the whole row is
                // cleared.
                int w = this.Width - node.Bounds.Left;	    // set initial width
                int h = node.Bounds.Height;					// set initial height
                // One pixel taller at the top and bottom than the node bounds.
                Rectangle rctp = new Rectangle(x, y - 1, w, h + 2);

                // fill background to prevent ugly effects
                brBackground = new SolidBrush(this.BackColor);
                gr.FillRectangle(brBackground, rctp);

                // draw the symbol if there is one
                if (image != null)
                {
                    int ix = x;
                    // Entry icons are shifted 4 pixels down to line up with the text.
                    int iy = isEntryIcon ? y + 4 : y;// only leaves are smaller than the text
                    int iw = image.Width;
                    int ih = image.Height;
                    rctp = new Rectangle(ix, iy, iw, ih);
                    gr.DrawImage(image, rctp);
                    // Text starts 2 pixels after the icon. For example, a 16-pixel icon at x = 20
                    // puts the text at 38.
                    x = x + iw + 2;
                    w = w - iw - 2;
                }

                // the text
                Font nodeFont = node.NodeFont;
                if (nodeFont == null)
                    nodeFont = this.Font;

                if (e.Node.IsSelected)
                {
                    // The highlight covers only the measured text width, not the rest of the row.
                    int textLen = (int)gr.MeasureString(node.Text, nodeFont).Width;
                    // the selected entry is less high than the graphics indicating the state, we have to reduce it
                    rctp = new Rectangle(x, y, textLen, h + 2);
                    brNodeBackground = new SolidBrush(this.selectedBackgroundColor);
                    gr.FillRectangle(brNodeBackground, rctp);
                    rctp = new Rectangle(x, y + 2, w, h - 2);
                    brNodeText = new SolidBrush(this.selectedColor);
                    gr.DrawString(node.Text, nodeFont, brNodeText, rctp);
                }
                else
                {
                    rctp = new Rectangle(x, y + 2, w, h - 2);
                    gr.DrawString(node.Text, nodeFont, Brushes.Black, rctp);
                }
            }
            catch
            {
                // Any drawing error leaves this row partly drawn. The finally block still releases
                // the brushes.
                ; // don't really care, don't draw any TreeView item
            }
            finally
            {
                // release our objects
                if (brBackground != null)
                    brBackground.Dispose();
                if (brNodeBackground != null)
                    brNodeBackground.Dispose();
                if (brNodeText != null)
                    brNodeText.Dispose();
            }
            #endregion physically drawing the node
        }


        /// <summary>
        /// Gets the mouse events and executes what the user wants.
        /// </summary>
        private void setupTreeControlNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {

            // Only left clicks act. Other buttons fall through to the default tree behaviour.
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            TreeNode clickedNode = e.Node;			// handle the clicked node
            int x = e.X;							// lokal values of the mouse click position
            // A click counts only within 30 pixels of the node's start. For example, a node at X =
            // 40 accepts clicks from 40 to 70.
            int nodeStartX = clickedNode.Bounds.X;	// the x position where the current node starts

            // only react to clicks on the icon area of the node
            if ((x < nodeStartX) || (nodeStartX + 30 < x))
            {
                return;
            }
            // OK, the node has no parent - it is the root. We now have to create a new context menu installAll/uninstallAll all nodes
            if (clickedNode.Parent == null)
            {
                // Created once per node and reused. The menu's Tag points back to the node so the
                // click handlers can find it.
                if (clickedNode.ContextMenuStrip == null)
                {
                    clickedNode.ContextMenuStrip = new ContextMenuStrip();
                    clickedNode.ContextMenuStrip.Items.Add(this.nodeContextMenuTextInstallAll);
                    clickedNode.ContextMenuStrip.Items.Add(this.nodeContextMenuTextRemoveAll);
                    clickedNode.ContextMenuStrip.Items[0].Click += new EventHandler(this.rootInstallAll_Click);
                    clickedNode.ContextMenuStrip.Items[1].Click += new EventHandler(this.rootRemoveAll_Click);
                    clickedNode.ContextMenuStrip.Tag = clickedNode;
                }

                // this is a new behavior: The root items will be disabled if all entries are installed
                if (PlugInContext.IsRemoveAllRequested)
                {
                    // While remove-all is requested, only "Install All" is offered, as a way back.
                    clickedNode.ContextMenuStrip.Items[0].Enabled = true;
                    clickedNode.ContextMenuStrip.Items[1].Enabled = false;
                }
                else
                {
                    // Each item is enabled only when there is something for it to act on.
                    clickedNode.ContextMenuStrip.Items[0].Enabled = PlugInContext.PlugIns.HasInstallablePlugIns;
                    clickedNode.ContextMenuStrip.Items[1].Enabled = PlugInContext.PlugIns.HasInstalledPlugIns;
                }

                // Shown at the click position, in the tree's coordinates.
                clickedNode.ContextMenuStrip.Show(clickedNode.TreeView, e.X, e.Y);
                return;
            }
            // OK, this is not a non 'root' node, so it may be a leave or a node. We will have to differ between both
            // this is necessary for we need different icons and behaviour for the context menu.

            // we have to check if the node holds any data
            if (clickedNode.Tag == null)
            {
                // Non-root nodes without a configuration do nothing on click.
                return;
            }
            PlugInConfiguration selectedItem = (PlugInConfiguration)clickedNode.Tag;
            // ok, from here is a node or a leave involved
            if (selectedItem.IsGroup)
            {	// process a node
                // create a context menu if necessary
                if (clickedNode.ContextMenuStrip == null)
                {
                    // Same two-item layout as the root menu, but wired to the group handlers.
                    clickedNode.ContextMenuStrip = new ContextMenuStrip();
                    clickedNode.ContextMenuStrip.Items.Add(this.nodeContextMenuTextInstallAll);
                    clickedNode.ContextMenuStrip.Items.Add(this.nodeContextMenuTextRemoveAll);
                    clickedNode.ContextMenuStrip.Items[0].Click += new EventHandler(this.groupInstallAll_Click);
                    clickedNode.ContextMenuStrip.Items[1].Click += new EventHandler(this.groupRemoveAll_Click);
                    clickedNode.ContextMenuStrip.Tag = clickedNode;
                }

                // The group items will be disabled if remove all has been requested
                if (PlugInContext.IsRemoveAllRequested)
                {
                    // Group choices are locked while remove-all is requested.
                    clickedNode.ContextMenuStrip.Items[0].Enabled = false;
                    clickedNode.ContextMenuStrip.Items[1].Enabled = false;
                }
                else
                {
                    // toggle the context menu items
                    clickedNode.ContextMenuStrip.Items[0].Enabled = selectedItem.SetupState != SetupStates.GroupInstallAll;
                    // A group already in the state a menu item would produce gets that item
                    // disabled.
                    clickedNode.ContextMenuStrip.Items[1].Enabled = selectedItem.SetupState != SetupStates.GroupRemoveAll;
                    if (clickedNode.ContextMenuStrip.Items[1].Enabled)
                    {
                        // then disable the 'remove all' if there are any non-removing entries
                        clickedNode.ContextMenuStrip.Items[1].Enabled = false;
                        // "Remove All" stays enabled only if at least one child is EntryInstall.
                        // Required entries never enable it.
                        for (int i = 0, j = clickedNode.Nodes.Count; i < j; i++)
                        {
                            PlugInConfiguration pic = (PlugInConfiguration)clickedNode.Nodes[i].Tag;
                            if (pic.SetupState == SetupStates.EntryInstall)
                            {
                                clickedNode.ContextMenuStrip.Items[1].Enabled = true;
                                break;
                            }
                        }
                    }
                }
                clickedNode.ContextMenuStrip.Show(clickedNode.TreeView, e.X, e.Y);
                return;
            }

            // the if remove all have been requested, entries cannot be modified
            if (PlugInContext.IsRemoveAllRequested)
            {
                // Entries are locked while remove-all is requested.
                return;
            }

            // the clicked node is a leave - toggle the install/uninstall state according to the current state
            PlugInConfiguration groupConfig;
            switch (selectedItem.SetupState)
            {
                // the current state is 'Install'...
                case SetupStates.EntryInstall:
                    // set it to 'Uninstall'
                    selectedItem.SetupState = SetupStates.EntryRemove;
                    // The parent group goes back to None so the Refresh below derives its icon
                    // again from the children.
                    groupConfig = (PlugInConfiguration)clickedNode.Parent.Tag;
                    groupConfig.SetupState = SetupStates.None;
                    // notify the delegate if it exists
                    if (this.OnSelectionChanged != null)
                        this.OnSelectionChanged(this, EventArgs.Empty);
                    this.Refresh();
                    break;
                // the current state is 'Uninstall'...
                case SetupStates.EntryRemove:
                    // set it to 'Install'
                    selectedItem.SetupState = SetupStates.EntryInstall;
                    groupConfig = (PlugInConfiguration)clickedNode.Parent.Tag;
                    groupConfig.SetupState = SetupStates.None;
                    // notify the delegate if it exists
                    if (this.OnSelectionChanged != null)
                        this.OnSelectionChanged(this, EventArgs.Empty);
                    this.Refresh();
                    break;
                // the state is 'Install' and may not be canceled
                case SetupStates.EntryInstallRequired:
                    // Required entries cannot be deselected. Fixed or undetermined entries also
                    // ignore the click.
                    break;
            }
        }
        #endregion


        #region private event handlers for the context menus
        /// <summary>
        /// Relies on the menu's Tag holding the root node. Expects groups directly under the root
        /// and entries under the groups.
        /// </summary>
        private void rootInstallAll_Click(object sender, EventArgs e)
        {
            if (!(sender is ToolStripMenuItem))
            {
                return;
            }
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            if (menuItem.Owner.Tag == null)
            {
                return; // shouldn't happen
            }
            TreeNode n = (TreeNode)menuItem.Owner.Tag;
            bool hasChanged = false;
            // for all plug-in groups
            for (int i = 0, j = n.Nodes.Count; i < j; i++)
            {
                TreeNode groupNode = n.Nodes[i];
                // for all plug in entries
                for (int a = 0, b = groupNode.Nodes.Count; a < b; a++)
                {
                    TreeNode entryNode = groupNode.Nodes[a];
                    PlugInConfiguration config = (PlugInConfiguration)entryNode.Tag;
                    // Required entries are reassigned EntryInstallRequired, not EntryInstall, so
                    // they stay locked.
                    if (config.SetupState != SetupStates.EntryInstall)
                    {
                        config.SetupState = config.IsRequired ? SetupStates.EntryInstallRequired : SetupStates.EntryInstall;
                        hasChanged = true;
                    }
                }
                PlugInConfiguration groupConfig = (PlugInConfiguration)groupNode.Tag;
                groupConfig.SetupState = SetupStates.GroupInstallAll;
            }

            // Used for an undo function while the new grafic is drawn.
            PlugInContext.IsRemoveAllRequested = false;

            //Call events after all plug-ins were set
            if (hasChanged && this.OnSelectionChanged != null)
                this.OnSelectionChanged(this, EventArgs.Empty);
            this.Refresh();
        }

        private void rootRemoveAll_Click(object sender, EventArgs e)
        {
            if (!(sender is ToolStripMenuItem))
            {
                return;
            }
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            if (menuItem.Owner.Tag == null)
            {
                return; // shouldn't happen
            }
            TreeNode n = (TreeNode)menuItem.Owner.Tag;
            bool hasChanged = false;
            // for all plug-in groups
            for (int i = 0, j = n.Nodes.Count; i < j; i++)
            {
                TreeNode groupNode = n.Nodes[i];
                // for all plug in entries
                for (int a = 0, b = groupNode.Nodes.Count; a < b; a++)
                {
                    TreeNode entryNode = groupNode.Nodes[a];
                    PlugInConfiguration config = (PlugInConfiguration)entryNode.Tag;
                    if (config.SetupState != SetupStates.EntryRemove)
                    {
                        config.SetupState = SetupStates.EntryRemove;
                        hasChanged = true;
                    }
                }
                PlugInConfiguration groupConfig = (PlugInConfiguration)groupNode.Tag;
                groupConfig.SetupState = SetupStates.GroupRemoveAll;  // uncheck entry
            }

            // Used for an undo function while the new grafic is drawn.
            PlugInContext.IsRemoveAllRequested = true;

            //Call events after all plug-ins were set
            if (hasChanged && this.OnSelectionChanged != null)
                this.OnSelectionChanged(this, EventArgs.Empty);
            this.Refresh();
        }

        private void groupInstallAll_Click(object sender, EventArgs e)
        {
            if (!(sender is ToolStripMenuItem))
            {
                return;
            }
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            if (menuItem.Owner.Tag == null)
            {
                return; // shouldn't happen
            }
            TreeNode node = (TreeNode)menuItem.Owner.Tag;
            bool hasChanged = false;
            // for each child
            for (int i = 0, j = node.Nodes.Count; i < j; i++)
            {
                TreeNode entryNode = node.Nodes[i];
                PlugInConfiguration config = (PlugInConfiguration)entryNode.Tag;
                // Required entries keep their state.
                if (config.SetupState != SetupStates.EntryInstallRequired)
                {
                    config.SetupState = SetupStates.EntryInstall;
                    hasChanged = true;
                }
            }

            PlugInConfiguration groupConfig = (PlugInConfiguration)node.Tag;
            groupConfig.SetupState = SetupStates.GroupInstallAll;

            //Call events after all plug-ins were set
            if (hasChanged && this.OnSelectionChanged != null)
                this.OnSelectionChanged(this, EventArgs.Empty);
            this.Refresh();
        }

        private void groupRemoveAll_Click(object sender, EventArgs e)
        {
            if (!(sender is ToolStripMenuItem))
            {
                return;
            }
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            if (menuItem.Owner.Tag == null)
            {
                return; // shouldn't happen
            }
            TreeNode node = (TreeNode)menuItem.Owner.Tag;
            bool isRequired = false;
            bool hasChanged = false;
            for (int i = 0, j = node.Nodes.Count; i < j; i++)
            {
                TreeNode entryNode = node.Nodes[i];
                PlugInConfiguration config = (PlugInConfiguration)entryNode.Tag;
                // Required entries stay installed; every other entry is set to removal.
                if (config.SetupState != SetupStates.EntryInstallRequired)
                {
                    config.SetupState = SetupStates.EntryRemove;
                    hasChanged = true;
                }
                else
                {
                    isRequired = true;
                }
            }

            PlugInConfiguration groupConfig = (PlugInConfiguration)node.Tag;
            groupConfig.SetupState = isRequired ? SetupStates.GroupInstallPart : SetupStates.GroupRemoveAll;    // check group

            //Call events after all plug-ins were set
            if (hasChanged && this.OnSelectionChanged != null)
                this.OnSelectionChanged(this, EventArgs.Empty);
            this.Refresh();
        }
        #endregion
    }
}
