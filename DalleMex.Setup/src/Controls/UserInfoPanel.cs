namespace DalleMex.Setup.Controls {
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using DalleMex.Setup.PlugIn;

    /// <summary>
    /// The panel asking for the company and the mail settings the services send their mails with.
    /// </summary>
    public class UserInfoPanel : SetupPanel {
        /// <summary>The unique id of this setup panel.</summary>
        public const String SetupPanelId = "UserInfoPanelId";

        private Label headerLabel;
        private TextBox companyNameTextBox;
        private TextBox smtpServerNameTextBox;
        private TextBox smtpEmailSendtoAddressTextBox;

        public override string HelpUrl {
            get {
                return PlugInContext.HelpUserInfo;
            }
        }

        /// <summary>
        /// Create the setup panel.
        /// </summary>
        public UserInfoPanel() {
            this.plugInId = SetupPanelId;
            this.headerLabel = new Label();
            this.headerLabel.AutoSize = true;
            this.headerLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.headerLabel.Location = new Point(35, 40);
            this.headerLabel.Text = Locales.GetText("userinfo_header", "Company and mail settings");
            this.setupPanel.BackColor = Color.Transparent;
            this.setupPanel.Controls.Add(this.headerLabel);
            this.companyNameTextBox = addField(Locales.GetText("userinfo_CompanyName", "Company"), 100);
            this.smtpServerNameTextBox = addField(Locales.GetText("userinfo_SmtpServerName", "SMTP server"), 130);
            this.smtpEmailSendtoAddressTextBox = addField(Locales.GetText("userinfo_SmtpEmailSendtoAddress", "Send mails to"), 160);
            this.BackColor = Color.Transparent;
        }

        private TextBox addField(string text, int y) {
            Label label = new Label();
            label.Location = new Point(35, y + 3);
            label.AutoSize = true;
            label.Text = text;
            TextBox textBox = new TextBox();
            textBox.Location = new Point(220, y);
            textBox.Size = new Size(350, 20);
            this.setupPanel.Controls.Add(label);
            this.setupPanel.Controls.Add(textBox);
            return textBox;
        }

        public override void OpenPanel() {
            this.companyNameTextBox.Text = PlugInContext.CompanyName;
            this.smtpServerNameTextBox.Text = PlugInContext.SmtpServerName;
            this.smtpEmailSendtoAddressTextBox.Text = PlugInContext.SmtpEmailSendtoAddress;
        }

        /// <summary>
        /// Save the results in the static class.
        /// </summary>
        public override void ClosePanel() {
            PlugInContext.CompanyName = this.companyNameTextBox.Text.Trim();
            PlugInContext.SmtpServerName = this.smtpServerNameTextBox.Text.Trim();
            PlugInContext.SmtpEmailSendtoAddress = this.smtpEmailSendtoAddressTextBox.Text.Trim();
        }
    }
}
