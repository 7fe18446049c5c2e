namespace DalleMex.Setup.Controls {
    using System;
    using System.Collections.Specialized;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using DalleMex.Setup.PlugIn;

    /// <summary>
    /// The panel choosing the install mode: one of the folders under PlugIns holding a plugins.xml
    /// (folders starting with '_', such as _Common, hold shared files and are no mode).
    /// </summary>
    public class ModePanel : UserControl {
        private Label headerLabel;
        private StringCollection allInstallModes;

        public StringCollection AllInstallModes {
            get { return allInstallModes; }
        }

        /// <summary>The folder name of the mode chosen.</summary>
        public string SelectedInstallMode {
            get {
                foreach (Control control in this.Controls) {
                    RadioButton radioButton = control as RadioButton;
                    if (radioButton != null && radioButton.Checked) return (string)radioButton.Tag;
                }
                return allInstallModes.Count > 0 ? allInstallModes[0] : null;
            }
        }

        public ModePanel() {
            this.allInstallModes = new StringCollection();
            if (Directory.Exists(PlugInContext.PlugInsFolder)) {
                string[] folders = Directory.GetDirectories(PlugInContext.PlugInsFolder);
                Array.Sort(folders);
                foreach (string folder in folders) {
                    string name = Path.GetFileName(folder);
                    if (!name.StartsWith("_") && File.Exists(Path.Combine(folder, "plugins.xml"))) this.allInstallModes.Add(name);
                }
            }
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.Transparent;
            this.headerLabel = new Label();
            this.headerLabel.AutoSize = true;
            this.headerLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.headerLabel.Location = new Point(35, 40);
            this.headerLabel.Text = Locales.GetText("mode_header", "Choose the kind of installation");
            this.Controls.Add(this.headerLabel);
            for (int i = 0; i < this.allInstallModes.Count; i++) {
                RadioButton radioButton = new RadioButton();
                radioButton.AutoSize = true;
                radioButton.Location = new Point(40, 90 + i * 26);
                radioButton.Tag = this.allInstallModes[i];
                radioButton.Text = Locales.GetText("mode_title_" + this.allInstallModes[i], this.allInstallModes[i]);
                radioButton.Checked = i == 0;
                this.Controls.Add(radioButton);
            }
        }
    }
}
