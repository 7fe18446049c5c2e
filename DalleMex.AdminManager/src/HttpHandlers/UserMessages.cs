#region Using Directives

using System;
using System.Web;

#endregion

namespace DalleMex.AdminManager.HttpHandlers
{
	/// <summary>
	/// Shows a message or error page built from an embedded HTML template.
	/// </summary>
	public class UserMessages : IHttpHandler
	{
		private HttpRequest Request = null;
		private HttpResponse Response = null;

		/// <summary>
		/// Implement this method to add some functionality to the processing of the http request.
		/// </summary>
		/// <param name="context">context name</param>
		public void ProcessRequest(HttpContext context)
		{
			string strHtml = "";
			Request = context.Request;
			Response = context.Response;
			string Message = Request.QueryString["msg"];
			if (Message == null) Message = "";

			// Any message containing "ERROR" (case-sensitive) gets the error template; everything
			// else, including an empty message, gets the normal one.
			if (Message.IndexOf("ERROR") > -1) strHtml = Tools.GetStringFromResource(this, "html_err.txt");
			else strHtml = Tools.GetStringFromResource(this, "html_msg.txt");

			// An empty template writes nothing, so the response ends with no body.
			if (strHtml.Length > 0)
			{
				// The message is HTML-encoded before going into the template, so query-string
				// markup shows as text.
				strHtml = strHtml.Replace("[MessagePlaceHolder]", HttpUtility.HtmlEncode(Message));
				Response.Write(strHtml);
				Response.End();
			}

		}

		/// <summary>
		/// IsReusable indicates whether this handler could be reused for serving other requests.
		/// </summary>
		public bool IsReusable
		{
			get
			{
				return (false);
			}
		}
	}
}
