/*
 * Builds the setup page where the user enters Windows account credentials for the services of the
 * plug-ins being installed. The constructor creates one read-only ServicePanel per service of
 * every installable plug-in, pre-fills a shared "all services" row from cached input or defaults,
 * and keeps the panels in a list. OpenPanel then places only the panels of plug-ins chosen for
 * install that pass the visibility rule also used by HasContent. The checkbox switches between
 * editing the shared row and editing each service row. ValidateSettings checks the active
 * credentials with checkUser and writes them back to the service records and PlugInContext.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Specialized;
using System.Collections.Generic;

using DalleMex.Setup.PlugIn;
using DalleMex.Setup.PlugIn.Controls;
using Utilities = DalleMex.Setup.PlugIn.Utilities;

namespace DalleMex.Setup.Controls
{
	public class ServicesPanel : SetupPanel
	{
		/// <summary>
		/// Identifier assigned to plugInId so the hosting setup can refer to this page.
		/// </summary>
		public const string SetupPanelId							= "ServicesPanelId";

		private System.Windows.Forms.PictureBox pictureBox;
		private System.Windows.Forms.Label headerLabel;
		private System.Windows.Forms.Label descriptionLabel;
		private System.Windows.Forms.Panel tableHeadPanel;
		private System.Windows.Forms.Label serviceNameLabel;
		private DalleMex.Setup.PlugIn.Controls.ServicePanel allServicesServicePanel;
		private System.Windows.Forms.Label userPasswordLabel;
		private System.Windows.Forms.Label userNameLabel;
		private System.Windows.Forms.CheckBox enableAllServicesCheckBox;
		private System.Windows.Forms.Panel servicePanelContainer;
		private System.Windows.Forms.Label errorLabel;
		private System.Windows.Forms.Panel allServicesServicePanelContainer;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		/// Every service panel built in the constructor, visible or not; OpenPanel chooses which of
		/// them go into servicePanelContainer each time the page opens.
		/// </summary>
		private List<ServicePanel> servicePanels = null;
		
		public ServicesPanel()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			try
			{
				this.plugInId = ServicesPanel.SetupPanelId;

				this.headerLabel.Text			= Locales.GetText("services_header");
				this.descriptionLabel.Text		= Locales.GetText("services_description");
				this.serviceNameLabel.Text		= Locales.GetText("services_serviceName_label");
				this.userNameLabel.Text			= Locales.GetText("services_userName_label");
				this.userPasswordLabel.Text		= Locales.GetText("services_userPassword_label");
				this.enableAllServicesCheckBox.Text	= Locales.GetText("services_enableAllServices_label");

				// SetTabIndex assigns indexes starting at the given value and returns the next
				// free one, so the shared row, the checkbox and then each service row get tab
				// indexes in order starting at 1.
				int tabIdx						= 1;
				tabIdx							= this.allServicesServicePanel.SetTabIndex(tabIdx);
				this.allServicesServicePanel.ServiceName	= Locales.GetText("services_allServices_label");
				string value					=
					CachedUserInput.GetFieldValue("serviceInfo.UserName");
				// Cached input from an earlier entry takes precedence; an empty or null cached
				// value falls back to the default from PlugInContext.
				this.allServicesServicePanel.UserName = string.IsNullOrEmpty(value) ? PlugInContext.ServicesDefaultUserName : value;
				value							=
					CachedUserInput.GetSecuredFieldValue("serviceInfo.UserPassword");
				this.allServicesServicePanel.UserPassword = string.IsNullOrEmpty(value) ? PlugInContext.ServicesDefaultUserPassword : value;
				this.enableAllServicesCheckBox.TabIndex		= tabIdx++;

				this.servicePanels				= new List<ServicePanel>();
				PlugInConfigurationCollection plugIns	= PlugInContext.PlugIns.InstallablePlugIns;
				ServiceInfoCollection services;
				ServicePanel servicePanel;
				// Panels are built from InstallablePlugIns, not PlugInsToInstall, so any later
				// install selection can be shown by filtering this list without rebuilding it.
				for (int i = 0; i < plugIns.Count; i++)
				{
					services					= plugIns[i].Services;
					for (int j = 0; j < services.Count; j++)
					{
						servicePanel			= new ServicePanel();
						tabIdx					= servicePanel.SetTabIndex(tabIdx);
						servicePanel.ServiceName	= services[j].DisplayName;
						servicePanel.UserName	= services[j].UserName;
						servicePanel.UserPassword	= services[j].UserPassword;
						// The ServiceInfo is stored in Tag so that OpenPanel and ValidateSettings
						// can get back to the record behind each row.
						servicePanel.Tag		= services[j];
						servicePanel.PlugInId	= plugIns[i].Id;
						// Starts read-only to match the designer default of the checkbox being
						// checked, where the shared row supplies the credentials.
						servicePanel.ReadOnly	= true;
						this.servicePanels.Add(servicePanel);
					}
				}

				this.errorLabel.Visible			= false;

				ToolTip toolTip					= new ToolTip();
				toolTip.AutoPopDelay			= 5000;
				toolTip.InitialDelay			= 1000;
				toolTip.ReshowDelay				= 500;
				toolTip.ShowAlways				= true;
				toolTip.SetToolTip(this.enableAllServicesCheckBox, Locales.GetText("services_enableAllServices_tooltip"));

			}
			catch
			{
			}
		}

		public override string HelpUrl
		{
			get
			{
				// The help page depends on whether SQL Server integrated security is in use.
				return PlugInContext.SqlServer.UseIntegratedSecurity ? PlugInContext.HelpServicesIS : PlugInContext.HelpServices;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServicesPanel));
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.headerLabel = new System.Windows.Forms.Label();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.tableHeadPanel = new System.Windows.Forms.Panel();
			this.userPasswordLabel = new System.Windows.Forms.Label();
			this.userNameLabel = new System.Windows.Forms.Label();
			this.serviceNameLabel = new System.Windows.Forms.Label();
			this.enableAllServicesCheckBox = new System.Windows.Forms.CheckBox();
			this.errorLabel = new System.Windows.Forms.Label();
			this.servicePanelContainer = new System.Windows.Forms.Panel();
			this.allServicesServicePanelContainer = new System.Windows.Forms.Panel();
			this.allServicesServicePanel = new DalleMex.Setup.PlugIn.Controls.ServicePanel();
			this.setupPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			this.tableHeadPanel.SuspendLayout();
			this.allServicesServicePanelContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// setupPanel
			// 
			this.setupPanel.Controls.Add(this.allServicesServicePanelContainer);
			this.setupPanel.Controls.Add(this.servicePanelContainer);
			this.setupPanel.Controls.Add(this.errorLabel);
			this.setupPanel.Controls.Add(this.enableAllServicesCheckBox);
			this.setupPanel.Controls.Add(this.tableHeadPanel);
			this.setupPanel.Controls.Add(this.descriptionLabel);
			this.setupPanel.Controls.Add(this.headerLabel);
			this.setupPanel.Controls.Add(this.pictureBox);
			// 
			// pictureBox
			// 
			this.pictureBox.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox.Image")));
			this.pictureBox.Location = new System.Drawing.Point(35, 27);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(52, 52);
			this.pictureBox.TabIndex = 3;
			this.pictureBox.TabStop = false;
			// 
			// headerLabel
			// 
			this.headerLabel.AutoSize = true;
			this.headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.headerLabel.Location = new System.Drawing.Point(100, 45);
			this.headerLabel.Name = "headerLabel";
			this.headerLabel.Size = new System.Drawing.Size(302, 20);
			this.headerLabel.TabIndex = 4;
			this.headerLabel.Text = "Enter the Windows Services settings";
			// 
			// descriptionLabel
			// 
			this.descriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.descriptionLabel.Location = new System.Drawing.Point(32, 105);
			this.descriptionLabel.Name = "descriptionLabel";
			this.descriptionLabel.Size = new System.Drawing.Size(540, 25);
			this.descriptionLabel.TabIndex = 15;
			this.descriptionLabel.Text = "Specify the account settings for DalleMex SharePoint Edition Windows services";
			// 
			// tableHeadPanel
			// 
			this.tableHeadPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tableHeadPanel.Controls.Add(this.userPasswordLabel);
			this.tableHeadPanel.Controls.Add(this.userNameLabel);
			this.tableHeadPanel.Controls.Add(this.serviceNameLabel);
			this.tableHeadPanel.Location = new System.Drawing.Point(0, 133);
			this.tableHeadPanel.Name = "tableHeadPanel";
			this.tableHeadPanel.Size = new System.Drawing.Size(608, 20);
			this.tableHeadPanel.TabIndex = 17;
			// 
			// userPasswordLabel
			// 
			this.userPasswordLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.userPasswordLabel.AutoSize = true;
			this.userPasswordLabel.Location = new System.Drawing.Point(432, 3);
			this.userPasswordLabel.Name = "userPasswordLabel";
			this.userPasswordLabel.Size = new System.Drawing.Size(53, 13);
			this.userPasswordLabel.TabIndex = 2;
			this.userPasswordLabel.Text = "Password";
			// 
			// userNameLabel
			// 
			this.userNameLabel.AutoSize = true;
			this.userNameLabel.Location = new System.Drawing.Point(174, 3);
			this.userNameLabel.Name = "userNameLabel";
			this.userNameLabel.Size = new System.Drawing.Size(60, 13);
			this.userNameLabel.TabIndex = 1;
			this.userNameLabel.Text = "User Name";
			// 
			// serviceNameLabel
			// 
			this.serviceNameLabel.AutoSize = true;
			this.serviceNameLabel.Location = new System.Drawing.Point(32, 3);
			this.serviceNameLabel.Name = "serviceNameLabel";
			this.serviceNameLabel.Size = new System.Drawing.Size(74, 13);
			this.serviceNameLabel.TabIndex = 0;
			this.serviceNameLabel.Text = "Service Name";
			// 
			// enableAllServicesCheckBox
			// 
			this.enableAllServicesCheckBox.AutoSize = true;
			this.enableAllServicesCheckBox.Checked = true;
			this.enableAllServicesCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.enableAllServicesCheckBox.Location = new System.Drawing.Point(35, 189);
			this.enableAllServicesCheckBox.Name = "enableAllServicesCheckBox";
			this.enableAllServicesCheckBox.Size = new System.Drawing.Size(232, 17);
			this.enableAllServicesCheckBox.TabIndex = 18;
			this.enableAllServicesCheckBox.Text = "Use the same account logon for all services";
			this.enableAllServicesCheckBox.UseVisualStyleBackColor = true;
			this.enableAllServicesCheckBox.CheckedChanged += new System.EventHandler(this.enableAllServicesCheckBox_CheckedChanged);
			// 
			// errorLabel
			// 
			this.errorLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.errorLabel.ForeColor = System.Drawing.Color.Red;
			this.errorLabel.Location = new System.Drawing.Point(32, 364);
			this.errorLabel.Name = "errorLabel";
			this.errorLabel.Size = new System.Drawing.Size(540, 29);
			this.errorLabel.TabIndex = 19;
			this.errorLabel.Text = "errorLabel";
			// 
			// servicePanelContainer
			// 
			this.servicePanelContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.servicePanelContainer.Location = new System.Drawing.Point(0, 206);
			this.servicePanelContainer.Name = "servicePanelContainer";
			this.servicePanelContainer.Size = new System.Drawing.Size(608, 155);
			this.servicePanelContainer.TabIndex = 20;
			// 
			// allServicesServicePanelContainer
			// 
			this.allServicesServicePanelContainer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.allServicesServicePanelContainer.Controls.Add(this.allServicesServicePanel);
			this.allServicesServicePanelContainer.Location = new System.Drawing.Point(0, 155);
			this.allServicesServicePanelContainer.Name = "allServicesServicePanelContainer";
			this.allServicesServicePanelContainer.Size = new System.Drawing.Size(608, 28);
			this.allServicesServicePanelContainer.TabIndex = 21;
			// 
			// allServicesServicePanel
			// 
			this.allServicesServicePanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.allServicesServicePanel.BackColor = System.Drawing.Color.Azure;
			this.allServicesServicePanel.IsValid = true;
			this.allServicesServicePanel.Location = new System.Drawing.Point(3, 0);
			this.allServicesServicePanel.Margin = new System.Windows.Forms.Padding(0);
			this.allServicesServicePanel.Name = "allServicesServicePanel";
			this.allServicesServicePanel.PlugInId = "";
			this.allServicesServicePanel.ServiceName = "Service Name";
			this.allServicesServicePanel.Size = new System.Drawing.Size(600, 25);
			this.allServicesServicePanel.TabIndex = 16;
			this.allServicesServicePanel.UserName = "";
			this.allServicesServicePanel.UserPassword = "";
			// 
			// ServicesPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "ServicesPanel";
			this.setupPanel.ResumeLayout(false);
			this.setupPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			this.tableHeadPanel.ResumeLayout(false);
			this.tableHeadPanel.PerformLayout();
			this.allServicesServicePanelContainer.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region public bool HasContent()
		/// <summary>
		/// Returns true as soon as one service of a plug-in chosen for install would be shown; this
		/// must match the visibility rule in OpenPanel, or the page could be skipped while rows
		/// would exist, or shown with no rows.
		/// </summary>
		public override bool HasContent()
		{
			PlugInConfigurationCollection plugIns			=
				PlugInContext.PlugIns.PlugInsToInstall;
			ServiceInfoCollection services;
			for (int i = 0; i < plugIns.Count; i++)
			{
				services									= plugIns[i].Services;
				for (int j = 0; j < services.Count; j++)
				{
					if (services[j].ValidationModes.Contains(ServiceValidationModes.File))
						return true;
					if (services[j].ValidationModes.Contains(ServiceValidationModes.LocalPath))
						return true;
					// Disabled validation only needs credentials here when SQL Server uses
					// integrated security.
					if (services[j].ValidationModes.Contains(ServiceValidationModes.Disabled)
						&& PlugInContext.SqlServer.UseIntegratedSecurity)
						return true;
				}
			}
			return false;
		}
		#endregion

		#region public void OpenPanel()
		public override void OpenPanel()
		{
			try
			{
				// Focus failures are ignored so that the rows below are still laid out.
				this.allServicesServicePanel.FocusUserName();
			}
			catch
			{
			}

			StringCollection plugInIds						=
				new StringCollection();
			PlugInConfigurationCollection plugIns			=
				PlugInContext.PlugIns.PlugInsToInstall;
			for (int i = 0; i < plugIns.Count; i++)
			{
				plugInIds.Add(plugIns[i].Id);
			}
			int posY										= 0;
			// The container is cleared and refilled on each open, so changes to the plug-in
			// selection between visits are reflected.
			this.servicePanelContainer.Controls.Clear();
			ServiceInfo service								= null;
			for (int i = 0; i < this.servicePanels.Count; i++)
			{
				if (plugInIds.Contains(servicePanels[i].PlugInId))
				{
					bool visible							= false;
					service									=
						(ServiceInfo)servicePanels[i].Tag;
					// A row is visible if the service has File or LocalPath validation, or
					// Disabled validation while integrated security is on; the checks stop once
					// one matches.
					if (!visible
						&& service.ValidationModes.Contains(ServiceValidationModes.File))
						visible								= true;
					if (!visible
						&& service.ValidationModes.Contains(ServiceValidationModes.LocalPath))
						visible								= true;
					if (!visible
						&& service.ValidationModes.Contains(ServiceValidationModes.Disabled)
						&& PlugInContext.SqlServer.UseIntegratedSecurity)
						visible								= true;
					if (visible)
					{
						servicePanels[i].Left				= 3;
						servicePanels[i].Top				= posY;
						servicePanels[i].Anchor				=
							AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
						// Rows are stacked 26 pixels apart, so the third visible row gets Top 52.
						posY								+= 26;
						// Reapplied on each open so the rows agree with the checkbox's current
						// state.
						servicePanels[i].ReadOnly			= this.enableAllServicesCheckBox.Checked;
						this.servicePanelContainer.Controls.Add(servicePanels[i]);
					}
				}
			}
		}
		#endregion

		#region public void ClosePanel()
		public override void ClosePanel()
		{
			
		}
		#endregion

		#region public bool ValidateSettings()
        /// <summary>
        /// Clears any earlier error, then validates either the shared credentials or each visible
        /// row in turn, stopping at the first failure with a message and focus on the offending
        /// field.
        /// </summary>
        public override bool ValidateSettings()
        {
			this.errorLabel.Visible							= false;
			string userName, userPassword;
			ServicePanel	panel;
			ServiceInfo		service;
			if (this.enableAllServicesCheckBox.Checked)
			{
				userName									=
					this.allServicesServicePanel.UserName;
				userPassword								=
					this.allServicesServicePanel.UserPassword;
				if (string.IsNullOrEmpty(userName))
				{
					this.errorLabel.Text					=
						Locales.GetText("services_error_EmptyUserName");
					this.errorLabel.Visible					= true;
					this.allServicesServicePanel.FocusUserName();
					return false;
				}
				if (string.IsNullOrEmpty(userPassword))
				{
					this.errorLabel.Text					=
						Locales.GetText("services_error_EmptyUserPassword");
					this.errorLabel.Visible					= true;
					this.allServicesServicePanel.FocusUserPassword();
					return false;
				}
				if (!checkUser(userName, userPassword))
				{
					this.errorLabel.Text					=
						Locales.GetText("services_error_EmptyUserNamePassword");
					this.errorLabel.Visible					= true;
					this.allServicesServicePanel.FocusUserName();
					return false;
				}
                // Only panels currently in the container, that is the visible ones, receive the
                // shared credentials; hidden services keep their own values.
                for (int i = 0; i < this.servicePanelContainer.Controls.Count; i++)
                {
					if (!(this.servicePanelContainer.Controls[i] is ServicePanel))
						continue;
					panel									=
						(ServicePanel)this.servicePanelContainer.Controls[i];
					service									=
						(ServiceInfo)panel.Tag;
					service.UserName						= userName;
					service.UserPassword					= userPassword;
                }
				PlugInContext.ServicesSqlUserName			= userName;
				// The password kept in PlugInContext is encrypted, while the cached copy goes
				// through SetSecuredFieldValue.
				PlugInContext.ServicesSqlUserPassword		=
					Utilities.SecurityUtilities.Encrypt(userPassword);
				CachedUserInput.SetFieldValue("serviceInfo.UserName", userName);
				CachedUserInput.SetSecuredFieldValue("serviceInfo.UserPassword", userPassword);
			}
			else
			{
                for (int i = 0; i < this.servicePanelContainer.Controls.Count; i++)
                {
					if (!(this.servicePanelContainer.Controls[i] is ServicePanel))
						continue;
					panel									=
						(ServicePanel)this.servicePanelContainer.Controls[i];
					// Unlike the shared branch, which reads Tag, this branch reads the ServiceInfo
					// through the panel's Info.
					service									= panel.Info;
					userName								= service.UserName;
					userPassword							= service.UserPassword;
					if (string.IsNullOrEmpty(userName))
					{
						this.errorLabel.Text				=
							Locales.GetText("services_error_EmptyUserName");
						this.errorLabel.Visible				= true;
						panel.FocusUserName();
						return false;
					}
					if (string.IsNullOrEmpty(userPassword))
					{
						this.errorLabel.Text				=
							Locales.GetText("services_error_EmptyUserPassword");
						this.errorLabel.Visible				= true;
						panel.FocusUserPassword();
						return false;
					}
					if (!checkUser(userName, userPassword))
					{
						this.errorLabel.Text				=
							Locales.GetText("services_error_EmptyUserNamePassword");
						this.errorLabel.Visible				= true;
						panel.FocusUserName();
						return false;
					}
					// Only this named service supplies the account saved in PlugInContext when
					// each service has its own credentials.
					if (service.ServiceName == "HN_KTInputService")
					{
						PlugInContext.ServicesSqlUserName	= service.UserName;
						PlugInContext.ServicesSqlUserPassword	=
							Utilities.SecurityUtilities.Encrypt(service.UserPassword);
					}
                }
			}
			
			return true;
        }
		#endregion
		#region private bool checkUser(string userName, string userPassword)
		/// <summary>
		/// Splits a "HOST\name" user name at the first backslash into host "HOST" and user "name";
		/// without a backslash the host is empty. Any exception, including from CheckIdentity,
		/// makes the check return false.
		/// </summary>
		private bool checkUser(string userName, string userPassword)
		{
			try
			{
				string host										= "";
				int pos											= userName.IndexOf('\\');
				if (pos > -1)
				{
					host										= userName.Substring(0, pos);
					userName									= userName.Substring(pos + 1);
				}
				return	Utilities.SecurityUtilities.CheckIdentity(host, userName, userPassword);
			}
			catch
			{
			}
			return false;
		}
		#endregion

		#region private void enableAllServicesCheckBox_CheckedChanged(object sender, System.EventArgs e)
		/// <summary>
		/// When checked, the shared row is editable and every shown service row is read-only; when
		/// unchecked, the reverse. Only rows currently in the container are updated, and OpenPanel
		/// applies the same state to rows it adds later.
		/// </summary>
		private void enableAllServicesCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			this.allServicesServicePanel.ReadOnly			=
				!this.enableAllServicesCheckBox.Checked;
			ServicePanel	panel;
            for (int i = 0; i < this.servicePanelContainer.Controls.Count; i++)
            {
				if (!(this.servicePanelContainer.Controls[i] is ServicePanel))
					continue;
				panel										=
					(ServicePanel)this.servicePanelContainer.Controls[i];
				panel.ReadOnly								=
					this.enableAllServicesCheckBox.Checked;
            }
		}
		#endregion
	}
}
