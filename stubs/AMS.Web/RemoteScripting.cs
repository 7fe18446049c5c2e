// Stand-in for AMS.Web remote scripting (the outside library can't be had here), written from its
// callers: a page's Page_Load calls RemoteScripting.InvokeMethod(this); a client call made with the
// script function rsCall(method, arg...) reaches the page as RS_METHOD and RS_P0..n in the query,
// runs the page's public method of that name that carries [RemoteMethod] and answers with its result
// as plain text.
using System;
using System.Reflection;
using System.Text;
using System.Web.UI;

namespace AMS.Web
{
	/// <summary>Marks a page method that the client calls through remote scripting.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class RemoteMethodAttribute : Attribute
	{
	}

	public class RemoteScripting
	{
		const string ClientScript =
			"function rsCall(method) {\n" +
			" var q = 'RS_METHOD=' + encodeURIComponent(method);\n" +
			" for (var i = 1; i < arguments.length; i++) q += '&RS_P' + (i - 1) + '=' + encodeURIComponent(arguments[i] == null ? '' : arguments[i]);\n" +
			" var u = location.pathname + location.search + (location.search == '' ? '?' : '&') + q + '&RS_T=' + new Date().getTime();\n" +
			" var x = new XMLHttpRequest(); x.open('GET', u, false); x.send(null);\n" +
			" return x.status == 200 ? x.responseText : null;\n" +
			"}\n";

		/// <summary>
		/// Answers a remote call and returns true; otherwise registers the client function rsCall and
		/// returns false, so the page builds as usual.
		/// </summary>
		public static bool InvokeMethod(Page page)
		{
			string method = page.Request.QueryString["RS_METHOD"];
			if (method == null)
			{
				page.ClientScript.RegisterClientScriptBlock(typeof(RemoteScripting), "rsCall", ClientScript, true);
				return false;
			}

			MethodInfo mi = page.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance);
			if (mi == null || !mi.IsDefined(typeof(RemoteMethodAttribute), true))
			{
				throw new MissingMethodException(page.GetType().FullName, method);
			}
			ParameterInfo[] parameters = mi.GetParameters();
			object[] args = new object[parameters.Length];
			for (int i = 0; i < args.Length; i++)
			{
				args[i] = page.Request.QueryString["RS_P" + i];
			}
			object result = mi.Invoke(page, args);

			page.Response.Clear();
			page.Response.ContentType = "text/plain";
			page.Response.ContentEncoding = Encoding.UTF8;
			page.Response.Write(result == null ? "" : result.ToString());
			page.Visible = false;
			page.Response.End();
			return true;
		}
	}
}
