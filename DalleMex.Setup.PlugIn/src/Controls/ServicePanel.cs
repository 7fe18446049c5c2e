using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleMex.Setup.PlugIn.Controls
{
	/// <summary>
	/// One row of the services panel: a service's name and the logon account it runs under.
	/// </summary>
	public class ServicePanel : UserControl
	{
		private Label serviceNameLabel;
		private TextBox userNameTextBox;
		private TextBox userPasswordTextBox;
		private string plugInId;
		private bool isValid = true;

		public ServicePanel()
		{
			this.serviceNameLabel = new Label();
			this.userNameTextBox = new TextBox();
			this.userPasswordTextBox = new TextBox();
			this.SuspendLayout();
			this.serviceNameLabel.Location = new Point(0, 4);
			this.serviceNameLabel.Size = new Size(220, 17);
			this.serviceNameLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			this.userNameTextBox.Location = new Point(225, 1);
			this.userNameTextBox.Size = new Size(180, 20);
			this.userPasswordTextBox.Location = new Point(410, 1);
			this.userPasswordTextBox.Size = new Size(180, 20);
			this.userPasswordTextBox.UseSystemPasswordChar = true;
			this.Controls.Add(this.serviceNameLabel);
			this.Controls.Add(this.userNameTextBox);
			this.Controls.Add(this.userPasswordTextBox);
			this.BackColor = Color.Transparent;
			this.Size = new Size(600, 25);
			this.Name = "ServicePanel";
			this.ResumeLayout(false);
		}

		public string ServiceName
		{
			get { return this.serviceNameLabel.Text; }
			set { this.serviceNameLabel.Text = value; }
		}

		public string UserName
		{
			get { return this.userNameTextBox.Text.Trim(); }
			set { this.userNameTextBox.Text = value ?? ""; }
		}

		public string UserPassword
		{
			get { return this.userPasswordTextBox.Text; }
			set { this.userPasswordTextBox.Text = value ?? ""; }
		}

		/// <summary>The id of the plug-in the service belongs to.</summary>
		public string PlugInId
		{
			get { return this.plugInId; }
			set { this.plugInId = value; }
		}

		public bool ReadOnly
		{
			get { return this.userNameTextBox.ReadOnly; }
			set
			{
				this.userNameTextBox.ReadOnly = value;
				this.userPasswordTextBox.ReadOnly = value;
			}
		}

		/// <summary>Whether the account entered passed its check; a row that did not is shown in red.</summary>
		public bool IsValid
		{
			get { return this.isValid; }
			set
			{
				this.isValid = value;
				this.serviceNameLabel.ForeColor = value ? SystemColors.ControlText : Color.Red;
			}
		}

		/// <summary>The service of the row (its Tag) with the account entered.</summary>
		public ServiceInfo Info
		{
			get
			{
				ServiceInfo info = (ServiceInfo)this.Tag;
				info.UserName = this.UserName;
				info.UserPassword = this.UserPassword;
				return info;
			}
		}

		/// <summary>Gives the row's two boxes the tab indexes from tabIndex on; returns the next free one.</summary>
		public int SetTabIndex(int tabIndex)
		{
			this.userNameTextBox.TabIndex = tabIndex++;
			this.userPasswordTextBox.TabIndex = tabIndex++;
			return tabIndex;
		}

		public void FocusUserName()
		{
			this.userNameTextBox.Focus();
		}

		public void FocusUserPassword()
		{
			this.userPasswordTextBox.Focus();
		}
	}
}
