/*
 * Shows the first setup page, which checks requirements before it shows the license terms.
 * OpenPanel starts RequirementsPanel.CheckRequirements on a worker thread while only the
 * requirements view is visible. On success, control is marshalled back to the UI thread, the
 * header changes, the host is notified, and the license view replaces the requirements view.
 * Toggling the accept checkbox raises an accepted or not-accepted event. ValidateSettings always
 * returns true, so any gating of the next step depends on how the host handles these events.
 */
namespace DalleMex.Setup.Controls {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using DalleMex.Setup.PlugIn;
    using DalleMex.Setup.PlugIn.Controls;

    /// <summary>
    /// This is the panel for the intro to setup.
    /// </summary>
    public class IntroCleanPanel : SetupPanel {
        /// <summary>The unique id of this setup panel.</summary>
        public const String SetupPanelId = "IntroCleanPanelId";

        private IContainer components = null;
        private TextBox termsOfAgreementTextBox;
        private CheckBox acceptCheckBox;
        private PictureBox pictureBox;
        private Label headerLabel;
        private Label descriptionLabel;
        private Panel panel;
        private RequirementsPanel requirementsPanel;

        /// <summary>
        /// Hosts subscribe to these events to learn the outcome of the requirements check and the
        /// state of the license checkbox.
        /// </summary>
        public event EventHandler OnRequirementsSuccess;
        public event EventHandler OnRequirementsFailure;
        public event EventHandler OnLicenseAccepted;
        public event EventHandler OnLicenseNotAccepted;

        public override string HelpUrl {
            get {
                return PlugInContext.HelpIntroClean;
            }
        }

        /// <summary>
        /// Create the setup panel.
        /// </summary>
        public IntroCleanPanel() {
            InitializeComponent();
            this.plugInId = SetupPanelId;
            this.headerLabel.Text = Locales.GetText("intro_clean_verify_header");
            this.descriptionLabel.Text = Locales.GetText("intro_clean_description");
            this.acceptCheckBox.Text = Locales.GetText("intro_clean_accept_check");
            // The file is opened with shared read, write and delete access, so a handle held
            // elsewhere does not block the read. Encoding.Default is used unless a byte order mark
            // is detected. On any failure the text box stays empty.
            try {
                using (StreamReader streamReader = new StreamReader(new FileStream(Path.Combine(PlugInContext.SetupFolder, "agreement.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete), Encoding.Default, true)) {
                    this.termsOfAgreementTextBox.Text = streamReader.ReadToEnd();
                }
            } catch {
            }
            // Starting state: the license view is hidden, the checkbox is clear and the
            // requirements view is shown. The swap happens only after the requirements check
            // succeeds.
            this.panel.Visible = false;
            this.acceptCheckBox.Checked = false;
            this.requirementsPanel.Visible = true;
            this.requirementsPanel.OnRequirementsFailure += new EventHandler(this.requirementsFailure);
            this.requirementsPanel.OnRequirementsSuccess += new EventHandler(this.requirementsSuccess);
        }

        /// <summary>
        /// Check for requirements.
        /// </summary>
        public override void OpenPanel() {
            // The check runs off the UI thread so the window stays responsive. Its result events
            // therefore arrive on this worker thread.
            Thread thread = new Thread(requirementsPanel.CheckRequirements);
            thread.Start();
        }

        /// <summary>
        /// Nothing to do when called.
        /// </summary>
        public override void ClosePanel() {
        }

        /// <summary>
        /// Is it allowed to go to the next panel.
        /// </summary>
        public override bool ValidateSettings() {
            return true;
        }

        private void requirementsSuccess(object sender, EventArgs e) {
            this.invokeRequirementsSuccess();
        }

        /// <summary>
        /// When called from the worker thread, this method re-enters itself on the UI thread
        /// through Invoke and returns. The header update and the OnRequirementsSuccess handlers
        /// then run on the UI thread.
        /// </summary>
        private void invokeRequirementsSuccess() {
            if (base.InvokeRequired) {
                base.Invoke(new MethodInvoker(this.invokeRequirementsSuccess));
                return;
            }
            this.headerLabel.Text = Locales.GetText("intro_clean_header");
            if (this.OnRequirementsSuccess != null) {
                this.OnRequirementsSuccess(this, EventArgs.Empty);
            }
            this.updateAfterSuccessfulRequirements();
        }

        /// <summary>
        /// The failure event is forwarded directly, so its handlers run on the thread that
        /// RequirementsPanel raised it from.
        /// </summary>
        private void requirementsFailure(object sender, EventArgs e) {
            if (this.OnRequirementsFailure != null) {
                this.OnRequirementsFailure(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// When reached from invokeRequirementsSuccess, this already runs on the UI thread, so the
        /// Invoke branch is skipped there.
        /// </summary>
        private void updateAfterSuccessfulRequirements() {
            if (base.InvokeRequired) {
                base.Invoke(new MethodInvoker(this.updateAfterSuccessfulRequirements));
                return;
            }
            this.panel.Visible = true;
            this.requirementsPanel.Visible = false;
        }

        /// <summary>
        /// Each change of the check state raises exactly one of the two license events. Checking
        /// raises accepted and unchecking raises not accepted.
        /// </summary>
        private void acceptCheckBox_CheckedChanged(object sender, EventArgs e) {
            if (this.acceptCheckBox.Checked) {
                if (this.OnLicenseAccepted != null) {
                    this.OnLicenseAccepted(this, EventArgs.Empty);
                }
            } else if (this.OnLicenseNotAccepted != null) {
                this.OnLicenseNotAccepted(this, EventArgs.Empty);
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

        /// <summary>
        /// The license group in panel and requirementsPanel both start at y = 105 and overlap. Only
        /// their Visible flags decide which one the user sees.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(IntroCleanPanel));
            this.termsOfAgreementTextBox = new TextBox();
            this.acceptCheckBox = new CheckBox();
            this.pictureBox = new PictureBox();
            this.headerLabel = new Label();
            this.descriptionLabel = new Label();
            this.requirementsPanel = new RequirementsPanel();
            this.panel = new Panel();
            this.setupPanel.SuspendLayout();
            ((ISupportInitialize)this.pictureBox).BeginInit();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            //
            // setupPanel
            //
            this.setupPanel.BackColor = Color.Transparent;
            this.setupPanel.Controls.Add(this.panel);
            this.setupPanel.Controls.Add(this.requirementsPanel);
            this.setupPanel.Controls.Add(this.pictureBox);
            this.setupPanel.Controls.Add(this.headerLabel);
            //
            // termsOfAgreementTextBox
            //
            this.termsOfAgreementTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.termsOfAgreementTextBox.BackColor = Color.White;
            this.termsOfAgreementTextBox.BorderStyle = BorderStyle.FixedSingle;
            this.termsOfAgreementTextBox.Location = new Point(32, 37);
            this.termsOfAgreementTextBox.Multiline = true;
            this.termsOfAgreementTextBox.Name = "termsOfAgreementTextBox";
            this.termsOfAgreementTextBox.ReadOnly = true;
            this.termsOfAgreementTextBox.ScrollBars = ScrollBars.Both;
            this.termsOfAgreementTextBox.Size = new Size(537, 225);
            this.termsOfAgreementTextBox.TabIndex = 5;
            //
            // acceptCheckBox
            //
            this.acceptCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.acceptCheckBox.AutoSize = true;
            this.acceptCheckBox.BackColor = Color.Transparent;
            this.acceptCheckBox.Location = new Point(32, 268);
            this.acceptCheckBox.Name = "acceptCheckBox";
            this.acceptCheckBox.Size = new Size(176, 17);
            this.acceptCheckBox.TabIndex = 6;
            this.acceptCheckBox.Text = "I accept the terms of aggrement";
            this.acceptCheckBox.UseVisualStyleBackColor = false;
            this.acceptCheckBox.CheckedChanged += new EventHandler(this.acceptCheckBox_CheckedChanged);
            //
            // pictureBox
            //
            this.pictureBox.BackgroundImageLayout = ImageLayout.Stretch;
            this.pictureBox.Image = (Image)resources.GetObject("pictureBox.Image");
            this.pictureBox.Location = new Point(35, 27);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new Size(52, 52);
            this.pictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox.TabIndex = 7;
            this.pictureBox.TabStop = false;
            //
            // headerLabel
            //
            this.headerLabel.AutoSize = true;
            this.headerLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.headerLabel.Location = new Point(100, 45);
            this.headerLabel.Name = "headerLabel";
            this.headerLabel.Size = new Size(289, 20);
            this.headerLabel.TabIndex = 2;
            this.headerLabel.Text = "Read the DalleMex License Terms";
            //
            // descriptionLabel
            //
            this.descriptionLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.descriptionLabel.Location = new Point(29, 2);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(540, 32);
            this.descriptionLabel.TabIndex = 16;
            this.descriptionLabel.Text = "To continue you must accept the terms of agreement. If you do not want to accept the DalleMex License Terms, close the window to cancel the installation.";
            //
            // requirementsPanel
            //
            this.requirementsPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.requirementsPanel.BackColor = Color.Transparent;
            this.requirementsPanel.Location = new Point(35, 105);
            this.requirementsPanel.Margin = new Padding(0);
            this.requirementsPanel.Name = "requirementsPanel";
            this.requirementsPanel.Size = new Size(537, 285);
            this.requirementsPanel.TabIndex = 17;
            //
            // panel
            //
            this.panel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panel.Controls.Add(this.descriptionLabel);
            this.panel.Controls.Add(this.termsOfAgreementTextBox);
            this.panel.Controls.Add(this.acceptCheckBox);
            this.panel.Location = new Point(3, 105);
            this.panel.Name = "panel";
            this.panel.Size = new Size(602, 288);
            this.panel.TabIndex = 18;
            //
            // IntroCleanPanel
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Name = "IntroCleanPanel";
            this.setupPanel.ResumeLayout(false);
            this.setupPanel.PerformLayout();
            ((ISupportInitialize)this.pictureBox).EndInit();
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
