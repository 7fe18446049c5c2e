using System;
using System.Web.Profile;
using System.Web.SessionState;
using DalleMex.AdminManager;

namespace HNFieldMappingAdmin
{
	/// <summary>
	/// Summary description for _Default.
	/// </summary>
	public class _Default : DalleMex.AdminManager.WebControls.Page, IRequiresSessionState
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

    protected void Page_Load(object sender, System.EventArgs e)
		{
      if (ManagerBase.GetCurrentSignedUserProfile() == UserProfile.User || ManagerBase.GetCurrentSignedUserProfile() == UserProfile.Manager)
      {
        string masterUrl = System.Configuration.ConfigurationSettings.AppSettings["MasterUrl"];
        Response.Redirect(masterUrl + "?reason=No Administrative rights to access this option!");
      }
      Response.Redirect("Frames.htm");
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
