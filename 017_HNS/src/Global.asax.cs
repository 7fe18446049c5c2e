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
		/// Windows authentication, which Mono's host lacks: each request runs as a WindowsPrincipal of
		/// the account the site runs under, as under IIS, since the master index managers cast the
		/// thread principal to one.
		/// </summary>
		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{
			Context.User = new WindowsPrincipal(WindowsIdentity.GetCurrent());
		}

		protected void Session_Start(Object sender, EventArgs e)
		{
			Session["Schema"] = new HNSchema();
		}
	}
}
