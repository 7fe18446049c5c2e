/*
 * Drives the configuration tool's header bar: an edit/read mode toggle, reload and save buttons,
 * and a remotely invoked save. Page_Load skips everything for User and Operator profiles, then
 * lets AMS remote scripting handle the request, then works out from a posted hidden field whether
 * saving is allowed. One click handler, run after Page_Load, switches on the button ID, updates
 * session state and writes an action name into jsAction for client script.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using DalleMex.AdminManager;
using DalleMex.AdminManager.WebControls;
using HNConfiguration.Model;
using AMS.Web;
using HNConfiguration.Controls;

namespace HNConfiguration
{
	/// <summary>
	/// Summary description for Header.
	/// </summary>
	public class Header : DalleMex.AdminManager.WebControls.Page, IRequiresSessionState
	{
		protected HtmlInputHidden configurationIsModified;
		protected HtmlInputHidden jsAction;
		protected ImageButton editModeImageButton;
		protected ImageButton reloadImageButton;
		protected ImageButton saveImageButton;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		/// <summary>
		/// True only on a postback whose hidden field reports unsaved changes; Page_Load sets it
		/// before imageButton_Click reads it.
		/// </summary>
		bool saveEnabled = false;
		
		
		#region RemoteScripting
		[AMS.Web.RemoteMethod()]
		public string RemoteSave()
		{
			HNConfigAdmin configuration = (HNConfigAdmin)Session["AdminConfig"];
			// Saves the shared session configuration; the empty string is the remote call's return
			// value.
			configuration.Save();
			
			return "";
		}
		#endregion

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			if (ManagerBase.GetCurrentSignedUserProfile() == UserProfile.User || ManagerBase.GetCurrentSignedUserProfile() == UserProfile.Operator)
			{
				return;
			}

			// For a remote call, InvokeMethod has already handled the request, so normal page
			// processing is skipped.
			if(RemoteScripting.InvokeMethod(this) == true)
			{
				return;
			}
			
			//
			// Save Enable status
			//
			if(IsPostBack && configurationIsModified.Value == "true")
			{
				// The modified state comes from the value the client posts, not from the
				// configuration object.
				this.saveEnabled = true;
			}
			
			bool isEditMode = (bool)Session["IsEditMode"];
			if(isEditMode)
			{
				editModeImageButton.ImageUrl = "images/requestRead.png";
			}
			else
			{
				editModeImageButton.ImageUrl = "images/requestEdit.png";
			}
		}
		
		void imageButton_Click (object sender, ImageClickEventArgs e)
		{
			string btnId = ((ImageButton)sender).ID;
			switch(btnId)
			{
				//
				// Edit
				//
				case "editModeImageButton":
					bool isEditMode = (bool)Session["IsEditMode"];
					if(isEditMode)
					{
						Session["IsEditMode"] = false;
						editModeImageButton.ImageUrl = "images/requestEdit.png";
						editModeImageButton.ToolTip = "Switch to Edit Mode";
					}
					else
					{
						Session["IsEditMode"] = true;
						editModeImageButton.ImageUrl = "images/requestRead.png";
						editModeImageButton.ToolTip = "Switch to Read Mode";
					}
					jsAction.Value = "reloadContents";
					break;
				//
				// Reload
				//
				case "reloadImageButton":
					HNConfigAdmin configAdmin = new HNConfigAdmin();
					// A new instance replaces the session configuration, so unsaved changes held
					// by the old one are no longer reachable from the session.
					Session["AdminConfig"] = configAdmin;
					
					jsAction.Value = "reload";
					break;
					
				//
				// Save
				//
				case "saveImageButton":
					// Without a reported modification, a save click does nothing and jsAction
					// keeps its value.
					if(this.saveEnabled == false)
					{
						break;
					}
					
					configAdmin = (HNConfigAdmin)Session["AdminConfig"];
					string checkInfoXml = configAdmin.CheckInfoXml;
					XmlDocument xmlDoc = new XmlDocument();
					// With no resolver, parsing the check report cannot fetch external DTDs or
					// entities.
					xmlDoc.XmlResolver = null;
					xmlDoc.LoadXml(checkInfoXml);
					// Any Error or Warning entry anywhere in the report selects preSaveWithError;
					// for example, one Warning and no Errors still counts.
					if(xmlDoc.SelectNodes("//entry[@type='Error' or @type='Warning']").Count > 0)
					{
						jsAction.Value = "preSaveWithError";
					}
					else
					{
						jsAction.Value = "preSave";
					}
					
					break;
			}
		}
		
		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.editModeImageButton.Click += new ImageClickEventHandler(imageButton_Click);
			this.reloadImageButton.Click += new ImageClickEventHandler(imageButton_Click);
			this.saveImageButton.Click += new ImageClickEventHandler(imageButton_Click);
		}
		#endregion
	}
}
