namespace DalleMex.Setup.Controls {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using DalleMex.Setup.PlugIn;
    using DalleMex.Setup.PlugIn.Utilities;

    /// <summary>
    /// The panel choosing the SQL Server that holds the DalleMex databases and the login setup uses on it.
    /// </summary>
    public class SqlPanel : SetupPanel {
        /// <summary>The unique id of this setup panel.</summary>
        public const String SetupPanelId = "SqlPanelId";

        private Label headerLabel;
        private ComboBox serverComboBox;
        private Button searchButton;
        private RadioButton integratedSecurityRadioButton;
        private RadioButton sqlLoginRadioButton;
        private TextBox userNameTextBox;
        private TextBox userPasswordTextBox;
        private Label errorLabel;

        public override string HelpUrl {
            get {
                return PlugInContext.HelpSql;
            }
        }

        /// <summary>
        /// Create the setup panel.
        /// </summary>
        public SqlPanel() {
            this.plugInId = SetupPanelId;
            this.headerLabel = new Label();
            this.headerLabel.AutoSize = true;
            this.headerLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.headerLabel.Location = new Point(35, 40);
            this.headerLabel.Text = Locales.GetText("sql_header", "Choose the SQL Server");
            this.serverComboBox = new ComboBox();
            this.serverComboBox.Location = new Point(220, 100);
            this.serverComboBox.Size = new Size(260, 21);
            this.searchButton = new Button();
            this.searchButton.Location = new Point(490, 99);
            this.searchButton.Size = new Size(85, 24);
            this.searchButton.Text = Locales.GetText("sql_search", "Search");
            this.searchButton.Click += new EventHandler(this.searchButton_Click);
            this.integratedSecurityRadioButton = new RadioButton();
            this.integratedSecurityRadioButton.AutoSize = true;
            this.integratedSecurityRadioButton.Location = new Point(35, 140);
            this.integratedSecurityRadioButton.Text = Locales.GetText("sql_IntegratedSecurity", "Windows authentication");
            this.sqlLoginRadioButton = new RadioButton();
            this.sqlLoginRadioButton.AutoSize = true;
            this.sqlLoginRadioButton.Location = new Point(35, 165);
            this.sqlLoginRadioButton.Text = Locales.GetText("sql_SqlLogin", "SQL Server authentication");
            this.sqlLoginRadioButton.CheckedChanged += new EventHandler(this.sqlLoginRadioButton_CheckedChanged);
            this.errorLabel = new Label();
            this.errorLabel.ForeColor = Color.Red;
            this.errorLabel.Location = new Point(35, 260);
            this.errorLabel.Size = new Size(540, 60);
            this.setupPanel.BackColor = Color.Transparent;
            this.setupPanel.Controls.Add(this.headerLabel);
            addLabel(Locales.GetText("sql_Server", "SQL Server"), 103);
            this.setupPanel.Controls.Add(this.serverComboBox);
            this.setupPanel.Controls.Add(this.searchButton);
            this.setupPanel.Controls.Add(this.integratedSecurityRadioButton);
            this.setupPanel.Controls.Add(this.sqlLoginRadioButton);
            this.userNameTextBox = addField(Locales.GetText("sql_UserName", "Login"), 195);
            this.userPasswordTextBox = addField(Locales.GetText("sql_UserPassword", "Password"), 223);
            this.userPasswordTextBox.UseSystemPasswordChar = true;
            this.setupPanel.Controls.Add(this.errorLabel);
            this.BackColor = Color.Transparent;
        }

        private void addLabel(string text, int y) {
            Label label = new Label();
            label.Location = new Point(35, y);
            label.AutoSize = true;
            label.Text = text;
            this.setupPanel.Controls.Add(label);
        }

        private TextBox addField(string text, int y) {
            addLabel(text, y + 3);
            TextBox textBox = new TextBox();
            textBox.Location = new Point(220, y);
            textBox.Size = new Size(260, 20);
            this.setupPanel.Controls.Add(textBox);
            return textBox;
        }

        /// <summary>
        /// Lists the servers found; one can be typed in where plugins.xml allows it.
        /// </summary>
        public override void OpenPanel() {
            this.errorLabel.Text = "";
            this.serverComboBox.DropDownStyle = PlugInContext.AllowManuallyEnteredSqlServer ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            fillServers();
            SqlServerUtilities.SqlServer sqlServer = PlugInContext.SqlServers != null && PlugInContext.SqlServers.Count > 0 ? PlugInContext.SqlServer : null;
            string cached = CachedUserInput.GetFieldValue("sql.InstanceName");
            if (!string.IsNullOrEmpty(cached)) this.serverComboBox.Text = cached;
            else if (sqlServer != null) this.serverComboBox.Text = sqlServer.InstanceName;
            bool integrated = sqlServer != null && sqlServer.UseIntegratedSecurity;
            this.integratedSecurityRadioButton.Checked = integrated;
            this.sqlLoginRadioButton.Checked = !integrated;
            this.userNameTextBox.Text = CachedUserInput.GetFieldValue("sql.UserName") ?? (sqlServer == null ? "" : sqlServer.UserName);
            this.userPasswordTextBox.Text = CachedUserInput.GetSecuredFieldValue("sql.UserPassword") ?? (sqlServer == null ? "" : sqlServer.UserPassword);
            sqlLoginRadioButton_CheckedChanged(this, EventArgs.Empty);
        }

        private void fillServers() {
            this.serverComboBox.Items.Clear();
            List<SqlServerUtilities.SqlServer> sqlServers = PlugInContext.SqlServers;
            if (sqlServers == null) return;
            foreach (SqlServerUtilities.SqlServer sqlServer in sqlServers) this.serverComboBox.Items.Add(sqlServer.InstanceName);
        }

        /// <summary>
        /// The server is taken when setup can log on to its master database.
        /// </summary>
        public override bool ValidateSettings() {
            string instanceName = this.serverComboBox.Text.Trim();
            if (instanceName.Length == 0) {
                this.errorLabel.Text = Locales.GetText("sql_error_NoServer", "Choose a SQL Server.");
                return false;
            }
            SqlServerUtilities.SqlServer sqlServer = null;
            if (PlugInContext.SqlServers != null) {
                foreach (SqlServerUtilities.SqlServer listed in PlugInContext.SqlServers) {
                    if (string.Equals(listed.InstanceName, instanceName, StringComparison.OrdinalIgnoreCase)) sqlServer = listed;
                }
            }
            if (sqlServer == null) {
                // A server typed in: for "HOST\INSTANCE" the server is HOST.
                int slash = instanceName.IndexOf('\\');
                sqlServer = new SqlServerUtilities.SqlServer(slash > 0 ? instanceName.Substring(0, slash) : instanceName, instanceName, "");
            }
            sqlServer.UseIntegratedSecurity = this.integratedSecurityRadioButton.Checked;
            sqlServer.UserName = this.userNameTextBox.Text.Trim();
            sqlServer.UserPassword = this.userPasswordTextBox.Text;
            Cursor = Cursors.WaitCursor;
            bool connected = sqlServer.TestConnection();
            Cursor = Cursors.Default;
            if (!connected) {
                this.errorLabel.Text = Locales.GetText("sql_error_Connection", "Setup cannot log on to this SQL Server. Check the server and the login.");
                return false;
            }
            PlugInContext.SqlServer = sqlServer;
            CachedUserInput.SetFieldValue("sql.InstanceName", sqlServer.InstanceName);
            CachedUserInput.SetFieldValue("sql.UserName", sqlServer.UserName);
            CachedUserInput.SetSecuredFieldValue("sql.UserPassword", sqlServer.UserPassword);
            return true;
        }

        private void searchButton_Click(object sender, EventArgs e) {
            string text = this.serverComboBox.Text;
            Cursor = Cursors.WaitCursor;
            PlugInContext.AppendNetworkSqlServers();
            fillServers();
            Cursor = Cursors.Default;
            this.serverComboBox.Text = text;
        }

        private void sqlLoginRadioButton_CheckedChanged(object sender, EventArgs e) {
            this.userNameTextBox.Enabled = this.sqlLoginRadioButton.Checked;
            this.userPasswordTextBox.Enabled = this.sqlLoginRadioButton.Checked;
        }
    }
}
