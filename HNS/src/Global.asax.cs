using System;
using System.Security.Principal;
using System.Web;

using DalleMex.Schema.Model;

namespace HNS
{
	/// <summary>
	/// The HNS application: every session starts with a new, empty schema in Session["Schema"],
	/// which each page and user control reads.
	/// </summary>
	public class Global : System.Web.HttpApplication
	{
		/// <summary>
		/// Where the host authenticated nobody (Mono's host has no Windows authentication), the request
		/// runs as a WindowsPrincipal of the account the site runs under, since the master index managers
		/// cast the thread principal to one.
		/// </summary>
		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{
			if (Context.User == null || !Context.User.Identity.IsAuthenticated)
				Context.User = new WindowsPrincipal(WindowsIdentity.GetCurrent());
		}

		protected void Session_Start(Object sender, EventArgs e)
		{
			Session["Schema"] = new HNSchema();
		}
	}
}
