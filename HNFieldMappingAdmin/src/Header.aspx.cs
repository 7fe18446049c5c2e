/*
 * Drives the header toolbar for the field-mapping editor, keeping its state in session. Save,
 * save-as and reload buttons are shown only while a document is stored under "FieldMappingFile".
 * The edit-mode button flips the boolean "IsEditMode". Most clicks do no work on the server; they
 * write a keyword into the hidden jsAction field for client script to act on. RemoteSave lets
 * client script save the session document through RemoteScripting.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DalleMex.AdminManager.WebControls;
using AMS.Web;

using HNFieldMappingAdmin.Model;

namespace HNFieldMappingAdmin
{
	public class Header : DalleMex.AdminManager.WebControls.Page, IRequiresSessionState
	{
		/// <summary>
		/// Set by the client to "true" when the loaded configuration has unsaved changes; read on
		/// postback into saveEnabled.
		/// </summary>
		protected HtmlInputHidden configurationIsModified;
		protected HtmlInputHidden jsAction;

		protected System.Web.UI.WebControls.ImageButton editModeImageButton;
		protected System.Web.UI.WebControls.ImageButton selectImagebutton;
		protected System.Web.UI.WebControls.ImageButton reloadImageButton;
		protected System.Web.UI.WebControls.ImageButton saveImageButton;
		protected System.Web.UI.WebControls.ImageButton saveAsImageButton;

		protected HtmlForm Form1;

		private bool saveEnabled;

		protected System.Web.Profile.DefaultProfile Profile
		{
			get{ return (System.Web.Profile.DefaultProfile) Context.Profile; }
		}
		protected Global ApplicationInstance
		{
			get{ return (Global) Context.ApplicationInstance; }
		}




		////////////////////////// RemoteStuff /////////////////////////
		[AMS.Web.RemoteMethod()]
		public string RemoteSave(string fileName)
		{
			HNDocument hnDocument = (HNDocument) Session["FieldMappingFile"];
			if( hnDocument == null ) return "";

			// Saves only when no name is given or the name equals the loaded document's own path;
			// any other name is ignored. The method always returns an empty string.
			if( ( fileName == null || fileName == "" ) || ( fileName == hnDocument.FilePath ) )
			{
				hnDocument.Save();
			}

			return "";
		}
		////////////////////////////////////////////////////////////

		////////////////////////// page events /////////////////////
		protected override void OnInit(EventArgs e)
		{
			this.InitializeComponent();
			base.OnInit(e);
		}

		protected void Page_Load(object sender, EventArgs e)
		{		
			// AJAX
			if (RemoteScripting.InvokeMethod(this)) return;

			bool isFileLoaded = ( Session["FieldMappingFile"] != null );
			saveAsImageButton.Visible = isFileLoaded;
			saveImageButton.Visible = isFileLoaded;
			reloadImageButton.Visible = isFileLoaded;

			// Click handlers run after Page_Load in the ASP.NET lifecycle, so saveEnabled is
			// already set when imageButton_Click reads it.
			if( IsPostBack )
			{
				saveEnabled = ( configurationIsModified.Value == "true" );
			}

			// handle edit mode stuff
			bool isEditMode = (bool) Session["IsEditMode"];
			if( isEditMode )
			{
				editModeImageButton.ImageUrl = "images/requestRead.png";
				editModeImageButton.ToolTip = "Toggles to 'ReadOnly' mode.";
			}
			else
			{
				editModeImageButton.ImageUrl = "images/requestEdit.png";
				editModeImageButton.ToolTip = "Toggles to 'Edit' mode.";
			}
		}
		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.editModeImageButton.Click +=new ImageClickEventHandler(imageButton_Click);
			this.selectImagebutton.Click +=new ImageClickEventHandler(imageButton_Click);
			this.reloadImageButton.Click +=new ImageClickEventHandler(imageButton_Click);
			this.saveImageButton.Click +=new ImageClickEventHandler(imageButton_Click);
			this.saveAsImageButton.Click +=new ImageClickEventHandler(imageButton_Click);
		}
		#endregion
		////////////////////////////////////////////////////////////

		////////////////////////// private methods /////////////////////
		private void imageButton_Click(object sender, ImageClickEventArgs e)
		{
			// The buttons are told apart by control ID, so renaming a button's ID requires
			// changing the matching case label.
			string btnId = ( (System.Web.UI.WebControls.ImageButton) sender ).ID;
			switch( btnId )
			{
				case "editModeImageButton":
					bool isEditMode = (bool) Session["IsEditMode"];

					// toggle isEditMode
					if( isEditMode )
					{
						Session["IsEditMode"] = false;
						editModeImageButton.ImageUrl = "images/requestEdit.png";
					}
					else
					{
						Session["IsEditMode"] = true;
						editModeImageButton.ImageUrl = "images/requestRead.png";
					}

					jsAction.Value = "reloadContents";
					break;
				case "selectImagebutton":
					// The keyword depends on whether the client reported unsaved changes.
					jsAction.Value = ( saveEnabled ) ? "preSelectFile" : "selectFile";
					break;
				case "reloadImageButton":
					reloadFieldMappingFile();
					break;
				case "saveImageButton":
					jsAction.Value = ( saveEnabled ) ? "preSave" : "preSaveAnyway";
					break;
				case "saveAsImageButton":
					jsAction.Value = "preSaveAs";
					break;
			}
		}		
		private void reloadFieldMappingFile()
		{
			HNDocument hnDocument = (HNDocument) Session["FieldMappingFile"];
			if( hnDocument == null ) return;

			// A fresh document is read from the same path and type, replacing the session copy and
			// discarding any in-memory edits.
			Session["FieldMappingFile"] = new HNDocument( hnDocument.FilePath, hnDocument.FileType );
			jsAction.Value = "reloadContents";
		}
		////////////////////////////////////////////////////////////
	}
}
