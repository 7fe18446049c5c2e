namespace DalleMex.Setup.PlugIn.Controls {
	partial class ProgressComponentPanel {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressComponentPanel));
			this.statusPictureBox = new System.Windows.Forms.PictureBox();
			this.componentNameLabel = new System.Windows.Forms.Label();
			this.statusImageList = new System.Windows.Forms.ImageList(this.components);
			((System.ComponentModel.ISupportInitialize)(this.statusPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// statusPictureBox
			// 
			this.statusPictureBox.Location = new System.Drawing.Point(3, 3);
			this.statusPictureBox.Name = "statusPictureBox";
			this.statusPictureBox.Size = new System.Drawing.Size(12, 12);
			this.statusPictureBox.TabIndex = 0;
			this.statusPictureBox.TabStop = false;
			// 
			// componentNameLabel
			// 
			this.componentNameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.componentNameLabel.Location = new System.Drawing.Point(21, 3);
			this.componentNameLabel.Name = "componentNameLabel";
			this.componentNameLabel.Size = new System.Drawing.Size(276, 13);
			this.componentNameLabel.TabIndex = 1;
			this.componentNameLabel.Text = "Component Name";
			this.componentNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// statusImageList
			// 
			this.statusImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("statusImageList.ImageStream")));
			this.statusImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.statusImageList.Images.SetKeyName(0, "progress-status-inprogress.gif");
			this.statusImageList.Images.SetKeyName(1, "progress-status-toinstall.gif");
			this.statusImageList.Images.SetKeyName(2, "progress-status-installed-warn.gif");
			this.statusImageList.Images.SetKeyName(3, "progress-status-installed.gif");
			this.statusImageList.Images.SetKeyName(4, "progress-status-toremove.gif");
			this.statusImageList.Images.SetKeyName(5, "progress-status-removed-warn.gif");
			this.statusImageList.Images.SetKeyName(6, "progress-status-removed.gif");
			this.statusImageList.Images.SetKeyName(7, "progress-status-rolledback.gif");
			// 
			// ProgressComponentPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Azure;
			this.Controls.Add(this.componentNameLabel);
			this.Controls.Add(this.statusPictureBox);
			this.Name = "ProgressComponentPanel";
			this.Size = new System.Drawing.Size(300, 20);
			((System.ComponentModel.ISupportInitialize)(this.statusPictureBox)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.PictureBox statusPictureBox;
		private System.Windows.Forms.Label componentNameLabel;
		private System.Windows.Forms.ImageList statusImageList;
	}
}
