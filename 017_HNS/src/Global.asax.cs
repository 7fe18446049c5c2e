using System;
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
		protected void Session_Start(Object sender, EventArgs e)
		{
			Session["Schema"] = new HNSchema();
		}
	}
}
