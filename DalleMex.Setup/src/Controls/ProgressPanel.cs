namespace DalleMex.Setup.Controls {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;
    using DalleMex.Setup.PlugIn;
    using DalleMex.Setup.PlugIn.Controls;

    /// <summary>
    /// The panel listing the components to install or remove; Process runs their plug-ins.
    /// </summary>
    public class ProgressPanel : SetupPanel {
        /// <summary>The unique id of this setup panel.</summary>
        public const String SetupPanelId = "ProgressPanelId";

        /// <summary>Raised (on the worker thread) when every plug-in has run.</summary>
        public event EventHandler OnProgressFinish;

        private IContainer components = null;
        private Label headerLabel;
        private Label descriptionLabel;
        private Panel componentPanelContainer;
        private PlugInConfigurationCollection configurations;
        private ProgressComponentPanel[] componentPanels;

        public override string HelpUrl {
            get {
                return PlugInContext.HelpProgress;
            }
        }

        /// <summary>
        /// Create the setup panel.
        /// </summary>
        public ProgressPanel() {
            InitializeComponent();
            this.plugInId = SetupPanelId;
            this.headerLabel.Text = Locales.GetText("progress_header", "Ready to proceed");
            this.descriptionLabel.Text = Locales.GetText("progress_description", "Setup changes the components below. Click Continue to start, or Change to go back to the selection.");
        }

        /// <summary>
        /// Lists what the selection asks for: the removals first, then the installs.
        /// </summary>
        public override void OpenPanel() {
            this.configurations = PlugInContext.PlugIns.PlugInsToInstallOrRemove;
            this.componentPanelContainer.Controls.Clear();
            this.componentPanels = new ProgressComponentPanel[this.configurations.Count];
            for (int i = 0; i < this.configurations.Count; i++) {
                ProgressComponentPanel componentPanel = new ProgressComponentPanel();
                componentPanel.ComponentName = this.configurations[i].Title;
                componentPanel.ComponentStatus = isRemoval(this.configurations[i]) ? ProgressComponentPanel.ComponentStatusList.ToRemove : ProgressComponentPanel.ComponentStatusList.ToInstall;
                componentPanel.Location = new Point(3, i * 22);
                componentPanel.Width = this.componentPanelContainer.Width - 6;
                componentPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                this.componentPanels[i] = componentPanel;
                this.componentPanelContainer.Controls.Add(componentPanel);
            }
        }

        /// <summary>
        /// Runs the plug-ins on a worker thread so that the wizard and its console stay responsive.
        /// </summary>
        public void Process() {
            if (this.configurations == null) OpenPanel();
            Thread thread = new Thread(this.process);
            thread.Start();
        }

        private void process() {
            Run(this.configurations, delegate(int index, ProgressComponentPanel.ComponentStatusList status) {
                this.componentPanels[index].ComponentStatus = status;
            });
            if (this.OnProgressFinish != null) {
                this.OnProgressFinish(this, EventArgs.Empty);
            }
        }

        private static bool isRemoval(PlugInConfiguration configuration) {
            return PlugInContext.IsRemoveAllRequested || configuration.IsInstalled;
        }

        /// <summary>
        /// Runs each plug-in of the list in its order: Uninstall where it is installed (or all is removed), else
        /// Install; then PostInstall of every plug-in installed. Each configuration's state tells the finish panel
        /// what was asked (RemoveAllRequested, RemoveRequested, InstallRequested) and Installed what was done.
        /// status hears of each step by the plug-in's index in the list. True when every plug-in succeeded.
        /// </summary>
        public static bool Run(PlugInConfigurationCollection configurations, Action<int, ProgressComponentPanel.ComponentStatusList> status) {
            bool success = true;
            bool[] installed = new bool[configurations.Count];
            for (int i = 0; i < configurations.Count; i++) {
                PlugInConfiguration configuration = configurations[i];
                status(i, ProgressComponentPanel.ComponentStatusList.InProgress);
                PlugInLogger.AddLine();
                if (isRemoval(configuration)) {
                    configuration.SetupState = PlugInContext.IsRemoveAllRequested ? SetupStates.RemoveAllRequested : SetupStates.RemoveRequested;
                    bool removed = runPlugIn(configuration, false);
                    status(i, removed ? ProgressComponentPanel.ComponentStatusList.Removed : ProgressComponentPanel.ComponentStatusList.RemovedWithWarning);
                    success &= removed;
                } else {
                    configuration.SetupState = SetupStates.InstallRequested;
                    installed[i] = runPlugIn(configuration, true);
                    if (installed[i]) configuration.SetupState = SetupStates.Installed;
                    status(i, installed[i] ? ProgressComponentPanel.ComponentStatusList.Installed : ProgressComponentPanel.ComponentStatusList.InstalledWithWarning);
                    success &= installed[i];
                }
            }
            for (int i = 0; i < configurations.Count; i++) {
                if (!installed[i]) continue;
                try {
                    configurations[i].PlugIn.PostInstall();
                } catch (Exception exc) {
                    PlugInLogger.AddDebug(exc.Message);
                    success = false;
                }
            }
            return success;
        }

        // A plug-in that throws counts as failed: the others still run.
        private static bool runPlugIn(PlugInConfiguration configuration, bool install) {
            try {
                if (configuration.PlugIn == null) return false;
                return install ? configuration.PlugIn.Install() : configuration.PlugIn.Uninstall();
            } catch (Exception exc) {
                PlugInLogger.AddDebug(exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.headerLabel = new Label();
            this.descriptionLabel = new Label();
            this.componentPanelContainer = new Panel();
            this.setupPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // headerLabel
            //
            this.headerLabel.AutoSize = true;
            this.headerLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.headerLabel.Location = new Point(35, 40);
            this.headerLabel.Name = "headerLabel";
            //
            // descriptionLabel
            //
            this.descriptionLabel.Location = new Point(35, 80);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(540, 40);
            //
            // componentPanelContainer
            //
            this.componentPanelContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.componentPanelContainer.AutoScroll = true;
            this.componentPanelContainer.Location = new Point(35, 130);
            this.componentPanelContainer.Name = "componentPanelContainer";
            this.componentPanelContainer.Size = new Size(540, 250);
            this.setupPanel.BackColor = Color.Transparent;
            this.setupPanel.Controls.Add(this.headerLabel);
            this.setupPanel.Controls.Add(this.descriptionLabel);
            this.setupPanel.Controls.Add(this.componentPanelContainer);
            //
            // ProgressPanel
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Name = "ProgressPanel";
            this.setupPanel.ResumeLayout(false);
            this.setupPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
