namespace DalleMex.Setup.Controls {
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using DalleMex.Setup.PlugIn;

    /// <summary>
    /// The panel choosing the folder DalleMex is installed to.
    /// </summary>
    public class LocationPanel : SetupPanel {
        /// <summary>The unique id of this setup panel.</summary>
        public const String SetupPanelId = "LocationPanelId";

        private Label headerLabel;
        private Label descriptionLabel;
        private TextBox folderTextBox;
        private Button browseButton;
        private Label spaceLabel;
        private Label errorLabel;

        public override string HelpUrl {
            get {
                return PlugInContext.HelpLocation;
            }
        }

        /// <summary>
        /// Create the setup panel.
        /// </summary>
        public LocationPanel() {
            this.plugInId = SetupPanelId;
            this.headerLabel = new Label();
            this.headerLabel.AutoSize = true;
            this.headerLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.headerLabel.Location = new Point(35, 40);
            this.headerLabel.Text = Locales.GetText("location_header", "Choose the install folder");
            this.descriptionLabel = new Label();
            this.descriptionLabel.Location = new Point(35, 80);
            this.descriptionLabel.Size = new Size(540, 30);
            this.descriptionLabel.Text = Locales.GetText("location_description", "DalleMex is installed to the folder below.");
            this.folderTextBox = new TextBox();
            this.folderTextBox.Location = new Point(35, 120);
            this.folderTextBox.Size = new Size(450, 20);
            this.browseButton = new Button();
            this.browseButton.Location = new Point(495, 118);
            this.browseButton.Size = new Size(80, 24);
            this.browseButton.Text = Locales.GetText("location_browse", "Browse...");
            this.browseButton.Click += new EventHandler(this.browseButton_Click);
            this.spaceLabel = new Label();
            this.spaceLabel.Location = new Point(35, 155);
            this.spaceLabel.Size = new Size(540, 40);
            this.errorLabel = new Label();
            this.errorLabel.ForeColor = Color.Red;
            this.errorLabel.Location = new Point(35, 200);
            this.errorLabel.Size = new Size(540, 30);
            this.setupPanel.BackColor = Color.Transparent;
            this.setupPanel.Controls.Add(this.headerLabel);
            this.setupPanel.Controls.Add(this.descriptionLabel);
            this.setupPanel.Controls.Add(this.folderTextBox);
            this.setupPanel.Controls.Add(this.browseButton);
            this.setupPanel.Controls.Add(this.spaceLabel);
            this.setupPanel.Controls.Add(this.errorLabel);
            this.BackColor = Color.Transparent;
        }

        public override void OpenPanel() {
            this.folderTextBox.Text = PlugInContext.DallemexFolder;
            this.errorLabel.Text = "";
            string available = "";
            try {
                available = PlugInContext.FormatSize(PlugInContext.AvailableFreeSpace);
            } catch {
            }
            this.spaceLabel.Text = string.Format(Locales.GetText("location_space", "Required disk space: {0}\r\nAvailable disk space: {1}"), PlugInContext.FormatSize(PlugInContext.PlugIns.RequiredSize), available);
        }

        /// <summary>
        /// Save the results in the static class.
        /// </summary>
        public override void ClosePanel() {
            PlugInContext.DallemexFolder = this.folderTextBox.Text.Trim();
        }

        /// <summary>
        /// The folder must be a full path on a drive with room for the components selected.
        /// </summary>
        public override bool ValidateSettings() {
            string folder = this.folderTextBox.Text.Trim();
            if (folder.Length == 0 || !Path.IsPathRooted(folder)) {
                this.errorLabel.Text = Locales.GetText("location_error_Folder", "Enter the full path of a folder.");
                return false;
            }
            string saved = PlugInContext.DallemexFolder;
            PlugInContext.DallemexFolder = folder;
            try {
                if (PlugInContext.AvailableFreeSpace < PlugInContext.PlugIns.RequiredSize) {
                    this.errorLabel.Text = Locales.GetText("location_error_Space", "There is not enough disk space for the components selected.");
                    return false;
                }
            } catch {
                // A folder whose drive cannot be measured is not held against the user.
            } finally {
                PlugInContext.DallemexFolder = saved;
            }
            return true;
        }

        private void browseButton_Click(object sender, EventArgs e) {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog()) {
                dialog.SelectedPath = this.folderTextBox.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK) this.folderTextBox.Text = dialog.SelectedPath;
            }
        }
    }
}
