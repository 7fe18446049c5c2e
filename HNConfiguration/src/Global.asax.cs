using System;
using System.ComponentModel;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.SessionState;

using HNConfiguration.Model;

namespace HNConfiguration
{
	/// <summary>
	/// Summary description for Global.
	/// </summary>
	public class Global : System.Web.HttpApplication
	{
		private System.ComponentModel.IContainer components;

    public Global()
    {
      InitializeComponent();
    }	
		
		protected void Application_Start(Object sender, EventArgs e)
		{

		}

    protected void Session_Start(Object sender, EventArgs e)
    {
      // Takes one lock shared by all sessions, so only one session runs this setup at a time,
      // including the service lookup.
      lock(typeof(Global))
        {
          // Defaults new sessions to edit mode, but keeps a value that is already set.
          if (Session["IsEditMode"] == null)
          {
            Session.Add("IsEditMode", true);
          }

          if (Session["ClipBoard"] == null)
          {
            // Adds the key with a null value, so the session holds the key from the start.
            Session.Add("ClipBoard", null);
          }

          // A new admin object is built even if the session already has one, in which case it is
          // thrown away.
          HNConfigAdmin adminConfig = new HNConfigAdmin();

          if (Session["InstalledServiceNames"] == null)
          {
            // Queries every server. The result goes into a static HNConfigAdmin member shared by
            // all sessions, not into this session, so this check finds null again in each new
            // session and the lookup runs each time.
            Controls.HnServices hnServices = new Controls.HnServices(Controls.HnServices.Servers.All);
            HNConfigAdmin.InstalledServiceNames = hnServices.InstalledServiceNames;
          }

          if(Session["AdminConfig"] == null)
          {
            Session.Add("AdminConfig", adminConfig);
          }
      }
    }

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{
			// Where the host authenticated nobody (no Windows authentication, as under nginx and
			// fastcgi-mono-server4), the request runs as the account that runs the site; the groups of
			// the caller or of that account decide the AdminGroup and PowerUsersGroup checks of the pages.
			if (Context.User == null || !Context.User.Identity.IsAuthenticated)
				Context.User = new WindowsPrincipal(WindowsIdentity.GetCurrent());
			Thread.CurrentPrincipal = Context.User;
		}

		protected void Application_Error(Object sender, EventArgs e)
		{

		}

		protected void Session_End(Object sender, EventArgs e)
		{

		}

		protected void Application_End(Object sender, EventArgs e)
		{

		}
			
		#region Web Form Designer generated code
		
    private void InitializeComponent()
		{    
      components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
