/*
 * Shows a fixed notice that an earlier installation must be removed before setup can continue. The
 * designer layout supplies default English text, and the constructor then replaces the label text
 * with localized strings. OpenPanel and ClosePanel do nothing, so the panel keeps no state between
 * showings.
 */
namespace DalleMex.Setup.Controls {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using DalleMex.Setup.PlugIn;

    /// <summary>
    /// This is the panel that tells the user that the previous version needs to be removed first.
    /// </summary>
    public class FinishPreviousVersionPanel : SetupPanel {
        /// <summary>The unique id of this setup panel.</summary>
        public const String SetupPanelId = "FinishPreviousVersionPanelId";

        private PictureBox pictureBox;
        private Label trademarkLabel;
        private Label descriptionLabel;
        private IContainer components = null;

        /// <summary>
        /// Create the setup panel.
        /// </summary>
        public FinishPreviousVersionPanel() {
            this.InitializeComponent();
            // If a localized string cannot be loaded, the exception is swallowed and the labels
            // keep the designer text set in InitializeComponent.
            try {
                this.plugInId = SetupPanelId;
                this.trademarkLabel.Text = Locales.GetText("finish_trademark");
                this.descriptionLabel.Text = Locales.GetText("finish_previousVersion_description");
            } catch {
            }
        }

        /// <summary>
        /// Nothing to do when called.
        /// </summary>
        public override void OpenPanel() {
        }

        /// <summary>
        /// Nothing to do when called.
        /// </summary>
        public override void ClosePanel() {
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
        /// The controls are placed on the inherited setupPanel rather than on this control
        /// directly.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FinishPreviousVersionPanel));
            this.pictureBox = new PictureBox();
            this.trademarkLabel = new Label();
            this.descriptionLabel = new Label();
            this.setupPanel.SuspendLayout();
            ((ISupportInitialize)this.pictureBox).BeginInit();
            this.SuspendLayout();
            //
            // setupPanel
            //
            this.setupPanel.BackColor = Color.Transparent;
            this.setupPanel.Controls.Add(this.trademarkLabel);
            this.setupPanel.Controls.Add(this.pictureBox);
            this.setupPanel.Controls.Add(this.descriptionLabel);
            //
            // pictureBox
            //
            this.pictureBox.BackColor = Color.Transparent;
            this.pictureBox.Image = (Image)resources.GetObject("pictureBox.Image");
            this.pictureBox.Location = new Point(35, 27);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new Size(199, 49);
            this.pictureBox.TabIndex = 13;
            this.pictureBox.TabStop = false;
            //
            // trademarkLabel
            //
            this.trademarkLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.trademarkLabel.Font = new Font("Tahoma", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.trademarkLabel.Location = new Point(240, 27);
            this.trademarkLabel.Name = "trademarkLabel";
            this.trademarkLabel.Size = new Size(328, 49);
            this.trademarkLabel.TabIndex = 14;
            this.trademarkLabel.Text = resources.GetString("trademarkLabel.Text");
            this.trademarkLabel.TextAlign = ContentAlignment.MiddleLeft;
            //
            // descriptionLabel
            //
            this.descriptionLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.descriptionLabel.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.descriptionLabel.ForeColor = Color.Red;
            this.descriptionLabel.Location = new Point(32, 105);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(540, 194);
            this.descriptionLabel.TabIndex = 18;
            this.descriptionLabel.Text = "DalleMex Setup has detected a previously installed version.\r\nPlease remove this version first!";
            //
            // FinishPreviousVersionPanel
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Name = "FinishPreviousVersionPanel";
            this.setupPanel.ResumeLayout(false);
            ((ISupportInitialize)this.pictureBox).EndInit();
            this.ResumeLayout(false);
        }
    }
}
