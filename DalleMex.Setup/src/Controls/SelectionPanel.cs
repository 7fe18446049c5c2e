namespace DalleMex.Setup.Controls {
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using DalleMex.Setup.PlugIn;
    using DalleMex.Setup.PlugIn.Controls;

    /// <summary>
    /// The panel choosing the components to install or remove, in the tree of the groups and entries of plugins.xml.
    /// </summary>
    public class SelectionPanel : SetupPanel {
        /// <summary>The unique id of this setup panel.</summary>
        public const String SetupPanelId = "SelectionPanelId";

        private Label headerLabel;
        private Label descriptionLabel;
        private SetupTreeControl setupTreeControl;
        private Label requiredSizeLabel;

        public override string HelpUrl {
            get {
                return PlugInContext.HelpSelection;
            }
        }

        /// <summary>
        /// Create the setup panel.
        /// </summary>
        public SelectionPanel() {
            this.plugInId = SetupPanelId;
            this.headerLabel = new Label();
            this.headerLabel.AutoSize = true;
            this.headerLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.headerLabel.Location = new Point(35, 40);
            this.headerLabel.Text = Locales.GetText("selection_header", "Select the components");
            this.descriptionLabel = new Label();
            this.descriptionLabel.Location = new Point(35, 75);
            this.descriptionLabel.Size = new Size(540, 30);
            this.descriptionLabel.Text = Locales.GetText("selection_description", "Click a component to install or remove it.");
            this.setupTreeControl = new SetupTreeControl();
            this.setupTreeControl.Location = new Point(35, 110);
            this.setupTreeControl.Size = new Size(540, 240);
            this.setupTreeControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.setupTreeControl.OnSelectionChanged += new EventHandler(this.selectionChanged);
            this.requiredSizeLabel = new Label();
            this.requiredSizeLabel.Location = new Point(35, 358);
            this.requiredSizeLabel.Size = new Size(540, 20);
            this.requiredSizeLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.setupPanel.BackColor = Color.Transparent;
            this.setupPanel.Controls.Add(this.headerLabel);
            this.setupPanel.Controls.Add(this.descriptionLabel);
            this.setupPanel.Controls.Add(this.setupTreeControl);
            this.setupPanel.Controls.Add(this.requiredSizeLabel);
            this.BackColor = Color.Transparent;
        }

        /// <summary>
        /// Builds the tree once: a root, the groups under it and each group's entries under the group.
        /// The tree works out each node's state when it draws it, so all of it is expanded.
        /// </summary>
        public override void OpenPanel() {
            if (this.setupTreeControl.Nodes.Count == 0) {
                TreeNode root = new TreeNode(Locales.GetText("selection_tree_root_title", "DalleMex"));
                TreeNode group = null;
                PlugInConfigurationCollection plugIns = PlugInContext.PlugIns;
                for (int i = 0; i < plugIns.Count; i++) {
                    TreeNode node = new TreeNode(plugIns[i].Title);
                    node.Tag = plugIns[i];
                    node.ToolTipText = plugIns[i].Description;
                    if (plugIns[i].IsGroup) {
                        group = node;
                        root.Nodes.Add(node);
                    } else if (group != null) {
                        group.Nodes.Add(node);
                    }
                }
                this.setupTreeControl.Nodes.Add(root);
            }
            this.setupTreeControl.ExpandAll();
            this.setupTreeControl.Refresh();
            selectionChanged(this, EventArgs.Empty);
        }

        private void selectionChanged(object sender, EventArgs e) {
            this.requiredSizeLabel.Text = string.Format(Locales.GetText("selection_requiredSize", "Required disk space: {0}"), PlugInContext.FormatSize(PlugInContext.PlugIns.RequiredSize));
        }
    }
}
