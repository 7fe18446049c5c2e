/*
 * Saves the session's field-mapping document under a new path, sets its Hidden and ReadOnly
 * attributes, and pre-fills the save-as form. Page_Load first lets RemoteScripting dispatch remote
 * calls. Otherwise it fills the path box and the two attribute boxes from the current file.
 * RemoteSaveAs returns "saved" on success or the exception's message on failure, so the caller
 * always gets a string.
 */
using System;
using System.IO;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using AMS.Web;
using HNFieldMappingAdmin.Controls;
using HNFieldMappingAdmin.Model;
using DalleMex.AdminManager;

namespace HNFieldMappingAdmin
{
	/// <summary>
	/// Summary description for SaveAs.
	/// </summary>
	public class FieldMappingFileSaveAsForm : DalleMex.AdminManager.WebControls.Page, IRequiresSessionState
	{    
    protected HtmlInputText saveAsFileName;
    protected HtmlInputCheckBox saveAsFAHidden;
		protected HtmlInputCheckBox saveAsFAReadOnly;
		protected HtmlForm Form1;
    [AMS.Web.RemoteMethod()]
    public string RemoteSaveAs(string filePath, string overrideExistingFile, string requiredFileAttributes)
    {
      HNDocument document = (HNDocument)Session["FieldMappingFile"];
      try
      {
        // Overwriting an existing file is allowed only when the argument is exactly "true".
        document.SaveAs(filePath, overrideExistingFile == "true");
        FileInfo fileInfo = new FileInfo(filePath);
        FileAttributes existingFileAttributes = fileInfo.Attributes;
        // The leading space makes any match index at least 1, so "> 0" means the token appears
        // anywhere in the string. For example, "Hidden;ReadOnly;" becomes " Hidden;ReadOnly;" and
        // Hidden is found at index 1.
        requiredFileAttributes = " " + requiredFileAttributes;
        if (requiredFileAttributes.IndexOf("Hidden;") > 0)
        {
          // Hidden is kept in existingFileAttributes so the ReadOnly step below does not clear it.
          existingFileAttributes = existingFileAttributes | FileAttributes.Hidden;
          fileInfo.Attributes = existingFileAttributes;
        }
				if (requiredFileAttributes.IndexOf("ReadOnly;") > 0)
				{
					fileInfo.Attributes = existingFileAttributes | FileAttributes.ReadOnly;
				}
				return "saved";
      }
      catch (Exception ex)
      {
        return ex.Message;
      }
    }

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// When InvokeMethod returns true, the request was handled as a remote call and the
			// form is left unfilled.
			if (RemoteScripting.InvokeMethod(this)) return;
      HNDocument document = (HNDocument)Session["FieldMappingFile"];
      if (document == null)
      {
				return;
      }
      saveAsFileName.Value = document.FilePath;

			FileInfo fileInfo = new FileInfo(document.FilePath);
			// Masking with & isolates one flag, whatever other attributes the file has.
			saveAsFAHidden.Checked = (fileInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
			saveAsFAReadOnly.Checked = (fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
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
		
    }

    protected DefaultProfile Profile
    { 
      get 
      {
        return (DefaultProfile)(Context.Profile);
      }
    }

    protected new Global ApplicationInstance
    { 
      get 
      {
        return (Global)(Context.ApplicationInstance);
      }
    }
    #endregion
	}
}
