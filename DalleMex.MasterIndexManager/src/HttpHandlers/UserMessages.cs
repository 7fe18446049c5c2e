/*
 * Renders a message page: the "msg" query value picks an error or a plain template through
 * Tools.GetStringFromResource, is HTML-encoded into the template's placeholder, and is written
 * before the response is ended; an empty template writes nothing.
 */
using System;
using System.Web;
using DalleMex.MasterIndexManager;

namespace DalleMex.MasterIndexManager.HttpHandlers
{
	public class UserMessages : System.Web.IHttpHandler
	{
		#region Http context, Request/Response
		private System.Web.HttpRequest Request;
		private System.Web.HttpResponse Response;
		#endregion

		public void ProcessRequest(System.Web.HttpContext context)
		{
			string strResult="";
			#region Set Response/Request
			this.Request=context.Request;
			this.Response=context.Response;
			#endregion

			//Get MessageType
			string msg=Request.QueryString["msg"];

			// Case-sensitive substring test, so "ERROR: No ID transmitted!!" selects html_err.txt
			// while "error ..." gets html_msg.txt.
			if(msg.IndexOf("ERROR") > -1)
				strResult=Tools.GetStringFromResource(this,"html_err.txt");
			else
				strResult=Tools.GetStringFromResource(this,"html_msg.txt");
			
			if(strResult.Length > 0) 
			{
				strResult=strResult.Replace("[MessagePlaceHolder]",HttpUtility.HtmlEncode(msg));
			
				Response.Write(strResult); 
				Response.End();
			}
		}

		public bool IsReusable
		{
			get{ return true; }
		}
	}
}
