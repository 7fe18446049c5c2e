/*
 * Shows one setup component's name beside a small status icon. Setting ComponentStatus maps the
 * enum to an index into the designer's image list, stores it, then refreshes the picture box,
 * marshalling to the UI thread when called from another thread. The getter maps the stored index
 * back to the enum, and an index of -1 hides the icon.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DalleMex.Setup.PlugIn.Controls {
	public partial class ProgressComponentPanel : UserControl {
		public enum ComponentStatusList {
			None,
			InProgress,
			ToInstall,
			InstalledWithWarning,
			Installed,
			ToRemove,
			RemovedWithWarning,
			Removed,
			RolledBack
		}

		/// <summary>
		/// Holds -1 for no status (icon hidden, getter returns None); 0 to 7 follow the image
		/// list's key order.
		/// </summary>
		private int imageIndex = -1;

		public ProgressComponentPanel() {
			InitializeComponent();
		}

		private void updateStatusPictureBox() {
			// Invoke re-runs this method on the control's creating thread, so the else branch only
			// ever touches the picture box there.
			if(this.statusPictureBox.InvokeRequired) {
				this.statusPictureBox.Invoke(new MethodInvoker(this.updateStatusPictureBox));
			}
			else {
				if(imageIndex < 0) {
					this.statusPictureBox.Visible = false;
				}
				else {
					this.statusPictureBox.Image = this.statusImageList.Images[imageIndex];
					this.statusPictureBox.Visible = true;
				}
			}
		}

		public ComponentStatusList ComponentStatus {
			get {
				switch(imageIndex) {
					case 0:
						return ComponentStatusList.InProgress;
					case 1:
						return ComponentStatusList.ToInstall;
					case 2:
						return ComponentStatusList.InstalledWithWarning;
					case 3:
						return ComponentStatusList.Installed;
					case 4:
						return ComponentStatusList.ToRemove;
					case 5:
						return ComponentStatusList.RemovedWithWarning;
					case 6:
						return ComponentStatusList.Removed;
					case 7:
						return ComponentStatusList.RolledBack;
					default:
						return ComponentStatusList.None;
				}
			}
			// For example, Installed stores 3, which is the image keyed
			// "progress-status-installed.gif"; None or any undefined value stores -1.
			set {
				switch(value) {
					case ComponentStatusList.InProgress:
						imageIndex = 0;
						break;
					case ComponentStatusList.ToInstall:
						imageIndex = 1;
						break;
					case ComponentStatusList.InstalledWithWarning:
						imageIndex = 2;
						break;
					case ComponentStatusList.Installed:
						imageIndex = 3;
						break;
					case ComponentStatusList.ToRemove:
						imageIndex = 4;
						break;
					case ComponentStatusList.RemovedWithWarning:
						imageIndex = 5;
						break;
					case ComponentStatusList.Removed:
						imageIndex = 6;
						break;
					case ComponentStatusList.RolledBack:
						imageIndex = 7;
						break;
					default:
						imageIndex = -1;
						break;
				}
				this.updateStatusPictureBox();
			}
		}

		public string ComponentName {
			get { return this.componentNameLabel.Text; }
			set { this.componentNameLabel.Text = value; }
		}
	}
}
