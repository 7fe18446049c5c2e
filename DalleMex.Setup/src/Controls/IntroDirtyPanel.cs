/*
 * Shows a page for a setup that has found installed components, with localized text and two radio
 * choices. When the page closes, ClosePanel writes the choice to the shared PlugInContext. If
 * remove-all was picked, it also makes sure InstallModeFolder names an existing directory, or
 * points it at a common subfolder of SetupFolder. ValidateSettings never blocks moving on.
 */
namespace DalleMex.Setup.Controls {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using DalleMex.Setup.PlugIn;

    /// <summary>
    /// This is the panel informing the user about already installed software and asking how to proceed.
    /// </summary>
    public class IntroDirtyPanel : SetupPanel {
        /// <summary>The unique id of this setup panel.</summary>
        public const String SetupPanelId = "IntroDirtyPanelId";

        private IContainer components = null;
        private PictureBox pictureBox;
        private Label headerLabel;
        private Label descriptionLabel;
        private RadioButton removeRadioButton;
        private RadioButton customizeRadioButton;
        private Panel panel;

        public override string HelpUrl {
            get {
                return PlugInContext.HelpIntroDirty;
            }
        }

        /// <summary>
        /// Create the setup panel.
        /// </summary>
        public IntroDirtyPanel() {
            // This must run first, because it creates the labels and radio buttons that the next
            // lines set; without it they would be null.
            InitializeComponent();
            this.plugInId = SetupPanelId;
            // The localized texts replace the English texts the designer code sets.
            this.headerLabel.Text = Locales.GetText("intro_dirty_header");
            this.descriptionLabel.Text = Locales.GetText("intro_dirty_description");
            this.removeRadioButton.Text = Locales.GetText("intro_dirty_remove_radio");
            this.customizeRadioButton.Text = Locales.GetText("intro_dirty_customize_radio");
            // Unlike the clean intro, the choices show at once, and no requirements check gates
            // this page.
            this.panel.Visible = true;
        }

        /// <summary>
        /// Nothing to do when called.
        /// </summary>
        public override void OpenPanel() {
        }

        /// <summary>
        /// Save the results in the static class.
        /// </summary>
        public override void ClosePanel() {
            // customizeRadioButton starts checked, so remove-all is requested only when the user
            // picked it. Storing false here also clears a value set on an earlier visit, and the
            // folder below is then left untouched.
            PlugInContext.IsRemoveAllRequested = this.removeRadioButton.Checked;
            if (!PlugInContext.IsRemoveAllRequested) {
                return;
            }
            // A folder that exists is kept as it is. Only a null, empty or missing folder falls
            // through to the replacement.
            bool useCommonFolder = String.IsNullOrEmpty(PlugInContext.InstallModeFolder) || !Directory.Exists(PlugInContext.InstallModeFolder);
            if (!useCommonFolder) {
                return;
            }

            // A null, empty or missing folder is replaced, e.g. a SetupFolder of C:\Setup gives
            // C:\Setup\PlugIns\_Common.
            if (useCommonFolder) {
                PlugInContext.InstallModeFolder = Path.Combine(PlugInContext.SetupFolder, @"PlugIns\_Common");
            }
        }

        /// <summary>
        /// Is it allowed to go to the next panel.
        /// </summary>
        public override bool ValidateSettings() {
            // Next is always allowed, since either option is valid.
            return true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            // The base class disposes its own resources whether or not disposing is true.
            base.Dispose(disposing);
        }

        /// <summary>
        /// The inherited setupPanel holds the header, the picture and the inner panel. Both radio
        /// buttons sit in the inner panel, so they form one group and only one can be checked. The
        /// layout calls are suspended around the changes and resumed at the end.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(IntroDirtyPanel));
            this.pictureBox = new PictureBox();
            this.headerLabel = new Label();
            this.descriptionLabel = new Label();
            this.removeRadioButton = new RadioButton();
            this.customizeRadioButton = new RadioButton();
            this.panel = new Panel();
            this.setupPanel.SuspendLayout();
            ((ISupportInitialize)this.pictureBox).BeginInit();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            //
            // setupPanel
            //
            this.setupPanel.BackColor = Color.Transparent;
            this.setupPanel.Controls.Add(this.headerLabel);
            this.setupPanel.Controls.Add(this.pictureBox);
            this.setupPanel.Controls.Add(this.panel);
            //
            // pictureBox
            //
            this.pictureBox.BackgroundImageLayout = ImageLayout.Stretch;
            this.pictureBox.Image = (Image)resources.GetObject("pictureBox.Image");
            this.pictureBox.Location = new Point(35, 27);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new Size(52, 52);
            this.pictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox.TabIndex = 8;
            this.pictureBox.TabStop = false;
            //
            // headerLabel
            //
            this.headerLabel.AutoSize = true;
            this.headerLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.headerLabel.Location = new Point(100, 45);
            this.headerLabel.Name = "headerLabel";
            this.headerLabel.Size = new Size(269, 20);
            this.headerLabel.TabIndex = 9;
            this.headerLabel.Text = "Choose the installation you want";
            //
            // descriptionLabel
            //
            this.descriptionLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.descriptionLabel.Location = new Point(29, 0);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(540, 107);
            this.descriptionLabel.TabIndex = 17;
            this.descriptionLabel.Text = "Setup has detected already installed DalleMex components.\r\n\r\nChoose how to proceed and then continue.";
            //
            // removeRadioButton
            //
            this.removeRadioButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.removeRadioButton.AutoSize = true;
            this.removeRadioButton.Location = new Point(32, 110);
            this.removeRadioButton.Name = "removeRadioButton";
            this.removeRadioButton.Size = new Size(139, 17);
            this.removeRadioButton.TabIndex = 18;
            this.removeRadioButton.Text = "Remove all components";
            this.removeRadioButton.UseVisualStyleBackColor = true;
            //
            // customizeRadioButton
            //
            this.customizeRadioButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.customizeRadioButton.AutoSize = true;
            this.customizeRadioButton.Checked = true;
            this.customizeRadioButton.Location = new Point(32, 133);
            this.customizeRadioButton.Name = "customizeRadioButton";
            this.customizeRadioButton.Size = new Size(143, 17);
            this.customizeRadioButton.TabIndex = 19;
            this.customizeRadioButton.TabStop = true;
            this.customizeRadioButton.Text = "Customize the installation";
            this.customizeRadioButton.UseVisualStyleBackColor = true;
            //
            // panel
            //
            this.panel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panel.Controls.Add(this.descriptionLabel);
            this.panel.Controls.Add(this.customizeRadioButton);
            this.panel.Controls.Add(this.removeRadioButton);
            this.panel.Location = new Point(3, 105);
            this.panel.Name = "panel";
            this.panel.Size = new Size(602, 285);
            this.panel.TabIndex = 20;
            //
            // IntroDirtyPanel
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Name = "IntroDirtyPanel";
            this.setupPanel.ResumeLayout(false);
            this.setupPanel.PerformLayout();
            ((ISupportInitialize)this.pictureBox).EndInit();
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
