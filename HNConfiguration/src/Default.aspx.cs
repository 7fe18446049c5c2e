using System;
using System.Configuration;
using System.Web;
using DalleMex.AdminManager;

namespace HNConfiguration
{
	public class _Default : DalleMex.AdminManager.WebControls.Page, System.Web.SessionState.IRequiresSessionState
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		protected void Page_Load(object sender, System.EventArgs e)
		{
      if (ManagerBase.GetCurrentSignedUserProfile() == UserProfile.User || 
          ManagerBase.GetCurrentSignedUserProfile() == UserProfile.Operator)
      { 
        String masterUrl = ConfigurationSettings.AppSettings["MasterUrl"];      
			  Response.Redirect(masterUrl + "?reason=No Administrative rights to access this option!");
      }

			Response.Redirect("Frames.htm");
		}

		override protected void OnInit(EventArgs e)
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

    protected new System.Web.Profile.DefaultProfile Profile
    {
      get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
    }

    protected new Global ApplicationInstance 
    {
      get { return (Global)this.Context.ApplicationInstance; }
    }
	}
}
