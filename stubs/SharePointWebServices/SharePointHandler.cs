// Stand-in for SharePoint's web services and document URLs (SharePoint can't be had here): the calls that the
// SharePoint publishers' client (DalleMex.Publisher.SharePoint.Utilities) and the conversion engine's
// copy tasks make. Lists.asmx (GetList, GetListItems, GetListContentTypes, UpdateListItems, UpdateList),
// Webs.asmx (GetWebCollection), Copy.asmx (CopyIntoItems), the FrontPage RPC "put document" of author.dll, and
// HTTP GET, HEAD and PUT of documents. The site is kept in a folder on disk (the DataFolder app setting): webs and
// folders are directories, documents are files, and each library's directory holds _list.xml with its fields,
// content types and items (ID, path, field values). No authentication is asked for.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Security;
using System.Text;
using System.Web;
using System.Xml;

namespace SharePointStandIn
{
	public class SharePointHandler : IHttpHandler
	{
		const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";
		static readonly object sync = new object();

		public bool IsReusable
		{
			get { return true; }
		}

		public void ProcessRequest(HttpContext context)
		{
			string root = Path.GetFullPath(ConfigurationManager.AppSettings["DataFolder"]);
			string appPath = context.Request.ApplicationPath.TrimEnd('/');
			string path = context.Request.Path.Substring(appPath.Length).Trim('/');
			lock (sync)
			{
				int i = path.IndexOf("_vti_bin/", StringComparison.OrdinalIgnoreCase);
				if (i < 0)
					Document(context, root, appPath, Path.Combine(root, path));
				else if (path.EndsWith("author.dll", StringComparison.OrdinalIgnoreCase))
					PutDocument(context, root, appPath, Path.Combine(root, path.Substring(0, i)));
				else
					Soap(context, root, appPath, Path.Combine(root, path.Substring(0, i)));
			}
		}

		static void Document(HttpContext context, string root, string appPath, string file)
		{
			HttpResponse response = context.Response;
			switch (context.Request.HttpMethod)
			{
				case "GET":
				case "HEAD":
					if (!File.Exists(file)) { response.StatusCode = 404; return; }
					response.ContentType = "application/octet-stream";
					if (context.Request.HttpMethod == "GET") response.WriteFile(file);
					return;
				case "PUT":
					Library library = Library.Find(root, appPath, Path.GetDirectoryName(file));
					if (library == null || !Directory.Exists(Path.GetDirectoryName(file))) { response.StatusCode = 409; return; }
					bool exists = File.Exists(file);
					using (FileStream output = File.Create(file)) context.Request.InputStream.CopyTo(output);
					library.AddItem(library.Relative(file), false);
					library.Save();
					response.StatusCode = exists ? 200 : 201;
					return;
				default:
					response.StatusCode = 405;
					return;
			}
		}

		// FrontPage RPC "put document": the url-encoded command line, a newline, then the document.
		static void PutDocument(HttpContext context, string root, string appPath, string web)
		{
			MemoryStream body = new MemoryStream();
			context.Request.InputStream.CopyTo(body);
			byte[] bytes = body.ToArray();
			int newline = Array.IndexOf(bytes, (byte)'\n');
			string command = Encoding.UTF8.GetString(bytes, 0, newline);
			string raw = HttpUtility.UrlDecode(command.Substring(command.IndexOf("document_name=") + "document_name=".Length));
			StringBuilder name = new StringBuilder();
			for (int i = 0; i < raw.Length && raw[i] != ';' && raw[i] != ']'; i++)
				name.Append(raw[i] == '\\' ? raw[++i] : raw[i]);

			string file = Path.Combine(web, name.ToString());
			Library library = Library.Find(root, appPath, web) == null ? Library.Find(root, appPath, Path.GetDirectoryName(file)) : null;
			string message;
			if (library == null)
				message = "error=the document is not in a document library of this web";
			else if (File.Exists(file) && command.IndexOf("overwrite") < 0)
				message = "error=the document exists already";
			else
			{
				for (string dir = library.Relative(Path.GetDirectoryName(file)); dir != ""; dir = Parent(dir))
					library.AddItem(dir, true);
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				using (FileStream output = File.Create(file)) output.Write(bytes, newline + 1, bytes.Length - newline - 1);
				library.AddItem(library.Relative(file), false);
				library.Save();
				message = string.Format("message=successfully put document '{0}' as '{0}'", name);
			}
			context.Response.ContentType = "application/x-vermeer-rpc";
			context.Response.Write("<html><head><title>vermeer RPC packet</title></head>\n<body>\n<p>method=put document\n<p>" + message + "\n</body>\n</html>\n");
		}

		static void Soap(HttpContext context, string root, string appPath, string web)
		{
			XmlDocument request = new XmlDocument();
			request.Load(context.Request.InputStream);
			XmlElement method = (XmlElement)request.SelectSingleNode("//*[local-name()='Body']/*");
			string result, results = "";
			try
			{
				if (!Directory.Exists(web) || Library.Find(root, appPath, web) != null) throw new Exception("There is no web at this address.");
				if (method.LocalName == "GetWebCollection")
				{
					result = "<Webs>";
					foreach (string dir in Directory.GetDirectories(web))
						if (Library.Find(root, appPath, dir) == null)
							result += string.Format("<Web Title=\"{0}\" Url=\"{1}\" />", Escape(Path.GetFileName(dir)), Escape(context.Request.Url.GetLeftPart(UriPartial.Authority) + appPath + "/" + new Uri(root + "/").MakeRelativeUri(new Uri(dir))));
					result += "</Webs>";
				}
				else if (method.LocalName == "CopyIntoItems")
				{
					result = "0";
					results = "<Results>" + CopyIntoItems(method, root, appPath) + "</Results>";
				}
				else
				{
					Library library = Library.Open(Path.Combine(web, Param(method, "listName")), appPath, root);
					if (library == null) throw new Exception("List does not exist.");
					result = library.Call(method);
				}
			}
			catch (Exception exc)
			{
				context.Response.StatusCode = 500;
				result = null;
				Envelope(context, "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + Escape(exc.Message) + "</faultstring></soap:Fault>");
			}
			if (result != null)
				Envelope(context, string.Format("<{0}Response xmlns=\"{1}\"><{0}Result>{2}</{0}Result>{3}</{0}Response>", method.LocalName, Ns, result, results));
		}

		// Copy.asmx CopyIntoItems: the document (Stream) stored at each destination URL that lies in a folder of a
		// library of this site, with the given fields and _CopySource; one CopyResult per destination.
		static string CopyIntoItems(XmlElement method, string root, string appPath)
		{
			byte[] content = Convert.FromBase64String(Param(method, "Stream"));
			StringBuilder results = new StringBuilder();
			foreach (XmlNode destination in method.SelectNodes("*[local-name()='DestinationUrls']/*"))
			{
				string path = Uri.UnescapeDataString(new Uri(destination.InnerText).AbsolutePath);
				string file = path.StartsWith(appPath + "/") ? Path.Combine(root, path.Substring(appPath.Length + 1)) : null;
				Library library = file == null ? null : Library.Find(root, appPath, Path.GetDirectoryName(file));
				if (library == null || !Directory.Exists(Path.GetDirectoryName(file)))
				{
					results.AppendFormat("<CopyResult ErrorCode=\"DestinationInvalid\" ErrorMessage=\"The destination is not a folder of a document library.\" DestinationUrl=\"{0}\" />", Escape(destination.InnerText));
					continue;
				}
				File.WriteAllBytes(file, content);
				XmlElement item = library.AddItem(library.Relative(file), false);
				Library.SetField(item, "_CopySource", Param(method, "SourceUrl"));
				foreach (XmlElement field in method.SelectNodes("*[local-name()='Fields']/*"))
					Library.SetField(item, field.GetAttribute("InternalName"), field.GetAttribute("Value"));
				library.Save();
				results.AppendFormat("<CopyResult ErrorCode=\"Success\" DestinationUrl=\"{0}\" />", Escape(destination.InnerText));
			}
			return results.ToString();
		}

		static void Envelope(HttpContext context, string body)
		{
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
		}

		internal static string Param(XmlElement method, string name)
		{
			XmlNode node = method.SelectSingleNode("*[local-name()='" + name + "']");
			return node == null ? "" : node.InnerText;
		}

		internal static string Escape(string text)
		{
			return SecurityElement.Escape(text);
		}

		internal static string Parent(string path)
		{
			return path.LastIndexOf('/') < 0 ? "" : path.Substring(0, path.LastIndexOf('/'));
		}
	}
}
