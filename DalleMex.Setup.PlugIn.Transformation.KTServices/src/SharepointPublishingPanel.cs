namespace DalleMex.Setup.PlugIn.Transformation.KTServices {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using DalleMex.Setup.PlugIn;

    /// <summary>
    /// The panel asking for the SharePoint site the KT services publish to and the account they use there.
    /// </summary>
    public class SharepointPublishingPanel : SetupPanel {
        /// <summary>The unique id of this setup panel.</summary>
        public const String SetupPanelId = "SharepointPublishingPanelId";

        private IContainer components = null;
        private Label headerLabel;
        private Label descriptionLabel;
        private TextBox siteUrlTextBox;
        private TextBox webUrlTextBox;
        private TextBox listUrlTextBox;
        private TextBox usernameTextBox;
        private TextBox passwordTextBox;
        private TextBox domainTextBox;

        public string Username { get { return this.usernameTextBox.Text.Trim(); } }
        public string Password { get { return this.passwordTextBox.Text; } }
        public string Domain { get { return this.domainTextBox.Text.Trim(); } }
        public string SiteUrl { get { return this.siteUrlTextBox.Text.Trim(); } }
        public string SiteRelativeWebUrl { get { return this.webUrlTextBox.Text.Trim(); } }
        public string WebRelativeListUrl { get { return this.listUrlTextBox.Text.Trim(); } }

        /// <summary>
        /// Create the setup panel.
        /// </summary>
        public SharepointPublishingPanel() {
            InitializeComponent();
            this.headerLabel.Text = Locales.GetText("sharepointpublishing_header");
            this.descriptionLabel.Text = Locales.GetText("sharepointpublishing_description");
        }

        /// <summary>
        /// Shows what was entered before: in this run, else in the last run of setup.
        /// </summary>
        public override void OpenPanel() {
            this.siteUrlTextBox.Text = valueOf(PlugInContext.SharePointWsDBSiteUrl, "sharepointPublishing.SiteUrl");
            this.webUrlTextBox.Text = valueOf(PlugInContext.SharePointWsDBWebUrl, "sharepointPublishing.WebUrl");
            this.listUrlTextBox.Text = valueOf(PlugInContext.SharePointWsDBFolderPath, "sharepointPublishing.FolderPath");
            this.usernameTextBox.Text = valueOf(PlugInContext.SharePointWsDBuser, "sharepointPublishing.Username");
            this.domainTextBox.Text = valueOf(PlugInContext.SharePointWsDBuserDomain, "sharepointPublishing.Domain");
            this.passwordTextBox.Text = PlugInContext.SharePointWsDBuserPassword;
        }

        private static string valueOf(string contextValue, string cachedField) {
            if (!String.IsNullOrEmpty(contextValue)) return contextValue;
            return CachedUserInput.GetFieldValue(cachedField) ?? "";
        }

        /// <summary>
        /// Save the results in the static class and the cached user input (the password in the static class only).
        /// </summary>
        public override void ClosePanel() {
            PlugInContext.SharePointWsDBSiteUrl = this.SiteUrl;
            PlugInContext.SharePointWsDBWebUrl = this.SiteRelativeWebUrl;
            PlugInContext.SharePointWsDBFolderPath = this.WebRelativeListUrl;
            PlugInContext.SharePointWsDBuser = this.Username;
            PlugInContext.SharePointWsDBuserDomain = this.Domain;
            PlugInContext.SharePointWsDBuserPassword = this.Password;
            CachedUserInput.SetFieldValue("sharepointPublishing.SiteUrl", this.SiteUrl);
            CachedUserInput.SetFieldValue("sharepointPublishing.WebUrl", this.SiteRelativeWebUrl);
            CachedUserInput.SetFieldValue("sharepointPublishing.FolderPath", this.WebRelativeListUrl);
            CachedUserInput.SetFieldValue("sharepointPublishing.Username", this.Username);
            CachedUserInput.SetFieldValue("sharepointPublishing.Domain", this.Domain);
        }

        /// <summary>
        /// The site URL must be an absolute http(s) URL; the rest may stay empty.
        /// </summary>
        public override bool ValidateSettings() {
            Uri uri;
            if (Uri.TryCreate(this.SiteUrl, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)) {
                return true;
            }
            MessageBox.Show(Locales.GetText("sharepointpublishing_error_SiteUrl"), Locales.GetText("windowtitle", "DalleMex Setup"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            this.siteUrlTextBox.Focus();
            return false;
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
            this.siteUrlTextBox = new TextBox();
            this.webUrlTextBox = new TextBox();
            this.listUrlTextBox = new TextBox();
            this.usernameTextBox = new TextBox();
            this.passwordTextBox = new TextBox();
            this.domainTextBox = new TextBox();
            this.setupPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // headerLabel
            //
            this.headerLabel.AutoSize = true;
            this.headerLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.headerLabel.Location = new Point(35, 40);
            this.headerLabel.Text = "SharePoint publishing";
            //
            // descriptionLabel
            //
            this.descriptionLabel.Location = new Point(35, 80);
            this.descriptionLabel.Size = new Size(540, 50);
            this.descriptionLabel.Text = "Enter the SharePoint site the publications go to and the account used to publish them.";
            this.setupPanel.BackColor = Color.Transparent;
            this.setupPanel.Controls.Add(this.headerLabel);
            this.setupPanel.Controls.Add(this.descriptionLabel);
            addField(Locales.GetText("sharepointpublishing_SiteUrl", "Site URL"), this.siteUrlTextBox, 140);
            addField(Locales.GetText("sharepointpublishing_WebUrl", "Web (relative to the site)"), this.webUrlTextBox, 168);
            addField(Locales.GetText("sharepointpublishing_ListUrl", "Library (relative to the web)"), this.listUrlTextBox, 196);
            addField(Locales.GetText("sharepointpublishing_Username", "User name"), this.usernameTextBox, 236);
            addField(Locales.GetText("sharepointpublishing_Password", "Password"), this.passwordTextBox, 264);
            addField(Locales.GetText("sharepointpublishing_Domain", "Domain"), this.domainTextBox, 292);
            this.passwordTextBox.UseSystemPasswordChar = true;
            //
            // SharepointPublishingPanel
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Name = "SharepointPublishingPanel";
            this.setupPanel.ResumeLayout(false);
            this.setupPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        private void addField(string text, TextBox textBox, int y) {
            Label label = new Label();
            label.Location = new Point(35, y + 3);
            label.AutoSize = true;
            label.Text = text;
            textBox.Location = new Point(220, y);
            textBox.Size = new Size(350, 20);
            textBox.TabIndex = this.setupPanel.Controls.Count;
            this.setupPanel.Controls.Add(label);
            this.setupPanel.Controls.Add(textBox);
        }
    }
}
