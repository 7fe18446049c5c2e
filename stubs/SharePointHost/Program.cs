// Example: does SharePoint's part (a host program that can't be had) on the SharePoint stand-in, and no
// more, for the SharePoint parts DalleMex.Custom.Web, DalleMex.SharePoint.Publishing.Fsm, DalleMex.SharePoint.SiteCreation,
// DalleMex.Wcms.ListView.Core, DalleMex.Wcms.Wss.CustomHTMLFields and DalleMex.WSS.WCMS, and prints what they leave behind.
// Usage: mono SharePointHost.exe [port]: with a port it uses the SQL Server stand-in listening there, else it
// starts one itself. HNMI is created from SqlCommands.HNMI.xml where it is missing; the setup folder is this
// program's folder, with the shipped dallemexconfig.xml pointed at the stand-in. The parts run in a web application
// on this folder, as a web server runs SharePoint's: DalleMex.WSS.WCMS's page files are in _catalogs/masterpage, the
// assemblies in bin.
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml;
using DalleMex.SharePoint.Publishing.Fsm;
using DalleMex.Wcms.Wss.CustomHTMLFields;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

namespace SharePointHost
{
	public class Program : MarshalByRefObject
	{
		static readonly string folder = AppDomain.CurrentDomain.BaseDirectory;
		static string connection;

		static void Main(string[] args)
		{
			Process server = null;
			string data = Path.Combine(Path.GetTempPath(), "sharepointhost-sql-" + Guid.NewGuid().ToString("N"));
			string port = args.Length > 0 ? args[0] : null;
			if (port == null)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
				probe.Stop();
				server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "SqlServerStandIn.exe") + "\" " + port + " \"" + data + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
				Console.WriteLine(server.StandardOutput.ReadLine());
			}
			try
			{
				connection = "Data Source=127.0.0.1," + port + ";Initial Catalog={0};User ID=sa;Password=standin";
				if (Sql("master", "SELECT name FROM sys.databases WHERE name = 'HNMI'") == "")
					CreateHnmi(string.Format(connection, "master"), Path.Combine(folder, "PlugIns", "SqlCommands.HNMI.xml"));
				((Program)ApplicationHost.CreateApplicationHost(typeof(Program), "/", folder)).Run(connection);
			}
			finally
			{
				SqlConnection.ClearAllPools();
				if (server != null)
				{
					server.Kill();
					server.WaitForExit();
					Directory.Delete(data, true);
				}
			}
		}

		public void Run(string connectionString)
		{
			connection = connectionString;
			// The setup folder holds what DalleMex.SharePoint.Publishing.Fsm and DalleMex.Custom.Web ship for it;
			// DalleMex.SharePoint.Publishing.Fsm writes to the master index named there.
			string config = Path.Combine(folder, "TEMPLATE", "LAYOUTS", "dallemex", "dallemexconfig.xml");
			XmlDocument document = new XmlDocument();
			document.Load(config);
			((XmlElement)document.SelectSingleNode("//FiniteStateMachine")).SetAttribute("MasterIndexConnection", string.Format(connection, "HNMI"));
			document.Save(config);
			SPUtility.SetupPath = folder;

			SPWeb root = SPWebService.ContentService.WebApplications.Add("http://portal").Sites.Add("/", "Portal").OpenWeb();

			Console.WriteLine("== DalleMex.SharePoint.SiteCreation: site creation feature activated");
			SPFeatureDefinition siteCreation = new SPFeatureDefinition { DisplayName = "HNSiteCreation",
				ReceiverAssembly = "DalleMex.SharePoint.SiteCreation", ReceiverClass = "DalleMex.SharePoint.SiteCreation.HNFeatureReceiver" };
			root.Site.Features.Add(siteCreation);
			PrintWebs(root, "");
			SPWeb intranet = root.Webs["Intranet6"];

			Console.WriteLine("== DalleMex.Custom.Web: custom web feature activated on " + intranet.Url);
			// Activating places the feature's module files (Elements.xml) in the web, as SharePoint does.
			SPList styles = intranet.Lists[intranet.Lists.Add("Style Library", "", SPListTemplateType.DocumentLibrary)];
			styles.RootFolder.SubFolders.Add("HNWCMS").Files.Add("StandardList.xsl", File.ReadAllBytes(Path.Combine(folder, "TEMPLATE", "FEATURES", "WSSWCMS", "StandardList.xsl")));
			SPFeatureDefinition customWeb = new SPFeatureDefinition { DisplayName = "WSSWCMS",
				ReceiverAssembly = "DalleMex.Custom.Web", ReceiverClass = "DalleMex.Custom.Web.WSSWCMSFeatureReceiver" };
			intranet.Features.Add(customWeb);
			Console.WriteLine("Style Library/HNWCMS/StandardList.xsl exists: " + intranet.GetFile("Style Library/HNWCMS/StandardList.xsl").Exists);

			Console.WriteLine("== DalleMex.SharePoint.Publishing.Fsm: a document added, updated and deleted in a library with its receiver");
			SPList docs = root.Lists[root.Lists.Add("Docs", "", SPListTemplateType.DocumentLibrary)];
			foreach (SPEventReceiverType type in new[] { SPEventReceiverType.ItemAdded, SPEventReceiverType.ItemUpdated, SPEventReceiverType.ItemDeleting })
				docs.EventReceivers.Add(type, typeof(HnEventReceiver).Assembly.FullName, typeof(HnEventReceiver).FullName);
			SPListItem document1 = docs.RootFolder.Files.Add("Annual report.doc", Encoding.UTF8.GetBytes("report text")).Item;
			// DalleMex.SharePoint.Publishing.Fsm names the publication after the item's unique id.
			string pubId = document1.UniqueId.ToString("N").GetHashCode().ToString("x");
			PrintMasterIndex("added", pubId);
			document1["Title"] = "Annual report 2024";
			document1.Update();
			PrintMasterIndex("updated", pubId);
			// Once the publication is out, deleting the document asks for it to be taken back.
			Sql("HNMI", "UPDATE MI_MAIN SET STATUS_PROD = 'Published', EFFECTIVE_PROD = 1 WHERE PUB_ID = @PUB_ID", pubId);
			document1.Delete();
			PrintMasterIndex("published, then deleted", pubId);

			Console.WriteLine("== DalleMex.WSS.WCMS: the publication portal's pages for a publication's topics, with its web parts and DalleMex.Wcms.ListView.Core's list view");
			SPList pubs = root.Lists[root.Lists.Add("Pubs", "", SPListTemplateType.DocumentLibrary)];
			foreach (string name in new[] { "PublicationFolderTitle", "PUB_ID", "PUB_START", "DOC_UNID", "PARENT_DOC_UNID", "DOC_LEVEL", "DOC_HEADING", "PUB_TITLE",
				"PUB_CATEGORY", "PUB_AUTHOR", "Comments", "LAST_MOD_BY", "DISPLAY_VERSION", "TOPIC_TYPE", "TRANSFORMED", "ATTACHMENT_NAME", "HNTransformedStyle", "URL_DMS" })
				pubs.Fields.Add(name, SPFieldType.Text, false);
			SPFolder publication = pubs.RootFolder.SubFolders.Add("p1");
			publication.Item["PublicationFolderTitle"] = "Handbook";
			// A topic of the type topic shows its transformed HTML; the PDF topic shows its attachment.
			string[][] topics = { new[] { "t1", "", "1", "Start", "topic", "<p>Welcome to the handbook.</p>", "" },
				new[] { "t2", "t1", "2", "Details", "pdf", "", "Details.pdf" } };
			foreach (string[] topic in topics)
			{
				SPListItem item = publication.SubFolders.Add(topic[0]).Files.Add("topic.aspx", new byte[] { 1 }).Item;
				item["PUB_ID"] = "p1";
				item["DOC_UNID"] = topic[0];
				item["PARENT_DOC_UNID"] = topic[1];
				item["DOC_LEVEL"] = topic[2];
				item["DOC_HEADING"] = topic[3];
				item["PUB_TITLE"] = "Handbook";
				item["PUB_CATEGORY"] = "Guides";
				item["PUB_AUTHOR"] = "Ann";
				item["PUB_START"] = topic[1] == "" ? "True" : "False";
				item["TOPIC_TYPE"] = topic[4];
				item["TRANSFORMED"] = topic[5];
				item["ATTACHMENT_NAME"] = topic[6];
				item.Update();
			}
			SPListItem guide = pubs.RootFolder.Files.Add("Guide.pdf", new byte[] { 1 }).Item;
			guide["PUB_AUTHOR"] = "Ann & Bob";
			guide.Update();
			pubs.Views.Add("title", new StringCollection { "FileLeafRef", "PUB_AUTHOR" }, "", 15, false, true);
			foreach (string layout in new[] { "defaultPage", "hnfullscreenDefault", "start", "start2", "help", "view", "TopicContent", "TopicStructured" })
				foreach (string topic in layout == "defaultPage" || layout == "hnfullscreenDefault" ? new[] { "t1", "t2" } : new[] { "t1" })
				{
					string url = root.Url + "/_catalogs/masterpage/" + layout + ".aspx?tid=" + topic + "&pid=p1&listName=Pubs&view=title";
					Console.WriteLine("-- " + url);
					Console.WriteLine(Get(url));
				}

			Console.WriteLine("== DalleMex.Wcms.Wss.CustomHTMLFields: the HTML field's control on an edit form");
			SPList pages = root.Lists[root.Lists.Add("Pages", "", SPListTemplateType.GenericList)];
			pages.Fields.Add(new HNCustomHtmlField(pages.Fields, "HNCustomHtmlField", "Body"));
			SPListItem page = pages.Items.Add();
			page["Body"] = "<p>Hello</p>";
			page.Update();
			BaseFieldControl control = pages.Fields["Body"].FieldRenderingControl;
			control.ControlMode = SPControlMode.Edit;
			Console.WriteLine(Render(root.Url + "/Lists/Pages/EditForm.aspx", page, control));
			Console.WriteLine("== DalleMex.Wcms.Wss.CustomHTMLFields: the HTML field's control on a display form");
			control = pages.Fields["Body"].FieldRenderingControl;
			control.ControlMode = SPControlMode.Display;
			Console.WriteLine(Render(root.Url + "/Lists/Pages/DispForm.aspx", page, control));

			Console.WriteLine("== DalleMex.Custom.Web and DalleMex.SharePoint.SiteCreation deactivated");
			intranet.Features.Remove(customWeb);
			Console.WriteLine("Style Library/HNWCMS/StandardList.xsl exists: " + intranet.GetFile("Style Library/HNWCMS/StandardList.xsl").Exists);
			root.Site.Features.Remove(siteCreation);
			PrintWebs(root, "");
		}

		static void PrintWebs(SPWeb web, string indent)
		{
			Console.WriteLine(indent + web.Url);
			foreach (SPNavigationNode node in web.Navigation.TopNavigationBar)
			{
				Console.WriteLine(indent + "  [top bar] " + node.Title + " -> " + node.Url);
				foreach (SPNavigationNode child in node.Children)
					Console.WriteLine(indent + "    [menu] " + child.Title + " -> " + child.Url);
			}
			foreach (SPWeb child in web.Webs)
				PrintWebs(child, indent + "  ");
		}

		static void PrintMasterIndex(string step, string pubId)
		{
			Console.WriteLine("-- " + step + ": MI_MAIN (DOC_ID, PUB_ID, PUB_TITLE, VERSION, STATUS_PROD)");
			Console.Write(Sql("HNMI", "SELECT DOC_ID, PUB_ID, PUB_TITLE, VERSION, STATUS_PROD FROM MI_MAIN WHERE PUB_ID = @PUB_ID", pubId));
			Console.WriteLine("-- MI_QUEUE (DOC_ID, PUB_ACTION, AUDIENCE, EFFECTIVE)");
			Console.Write(Sql("HNMI", "SELECT q.DOC_ID, q.PUB_ACTION, q.AUDIENCE, q.EFFECTIVE FROM MI_QUEUE q JOIN MI_MAIN m ON m.DOC_ID = q.DOC_ID WHERE m.PUB_ID = @PUB_ID", pubId));
		}

		/// <summary>Runs the statement with @PUB_ID; its rows, one a line, columns joined by " | ".</summary>
		static string Sql(string database, string sql, string pubId = null)
		{
			using (SqlConnection sqlConnection = new SqlConnection(string.Format(connection, database)))
			{
				sqlConnection.Open();
				StringBuilder rows = new StringBuilder();
				SqlCommand command = new SqlCommand(sql, sqlConnection);
				command.Parameters.AddWithValue("@PUB_ID", (object)pubId ?? DBNull.Value);
				using (SqlDataReader reader = command.ExecuteReader())
					while (reader.Read())
					{
						for (int i = 0; i < reader.FieldCount; i++)
							rows.Append(i == 0 ? "" : " | ").Append(reader[i]);
						rows.AppendLine();
					}
				return rows.ToString();
			}
		}

		// The commands of SqlCommands.HNMI.xml, run as the database plug-in's PlugInSetup.Install runs them (the tests' SQL
		// Server fixture too).
		public static void CreateHnmi(string masterConnection, string commandsFile)
		{
			XmlDocument commands = new XmlDocument();
			commands.Load(commandsFile);
			using (SqlConnection sqlConnection = new SqlConnection(masterConnection))
			{
				sqlConnection.Open();
				SqlCommand command = sqlConnection.CreateCommand();
				foreach (XmlNode node in commands.SelectNodes("//command"))
				{
					command.Parameters.Clear();
					command.CommandText = node.InnerText;
					if (node.Attributes["type"] != null && node.Attributes["type"].Value == "HNMI_PROFILE")
					{
						XmlDocument profile = new XmlDocument();
						profile.LoadXml(node.InnerText.Trim());
						string columns = "", values = "";
						int index = 0;
						foreach (XmlAttribute attribute in profile.DocumentElement.FirstChild.Attributes)
						{
							columns += ", " + attribute.Name;
							values += ", @p" + index;
							command.Parameters.AddWithValue("@p" + index++, attribute.Value);
						}
						command.CommandText = string.Format("INSERT INTO [MI_DTPROFILES] ({0}) VALUES ({1})", columns.Substring(1), values.Substring(1));
					}
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>Serves the request of the URL through ASP.NET, as the web server does; the response's HTML (in the web
		/// application's domain, also for the tests' portal).</summary>
		public static string Get(string url)
		{
			StringWriter output = new StringWriter();
			HttpRuntime.ProcessRequest(new Request(new Uri(url), output));
			return output.ToString();
		}

		/// <summary>A request of a URL of the site for the file at its path in this web application.</summary>
		class Request : SimpleWorkerRequest
		{
			readonly Uri url;

			public Request(Uri url, TextWriter output) : base("", url.Query.TrimStart('?'), output) { this.url = url; }

			public override string GetUriPath() { return url.AbsolutePath; }
			public override string GetFilePath() { return url.AbsolutePath; }
			public override string GetPathInfo() { return ""; }
			public override string GetFilePathTranslated() { return Path.Combine(folder, Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/')); }
			public override string GetServerName() { return url.Host; }
			public override int GetLocalPort() { return url.Port; }
			public override string GetKnownRequestHeader(int index) { return index == HeaderHost ? url.Authority : base.GetKnownRequestHeader(index); }
		}

		/// <summary>Runs a page holding the controls for a request of the URL, as the web server does; with an item,
		/// the item is the context of the request, as on a list form.</summary>
		static string Render(string url, SPListItem item, params Control[] controls)
		{
			AppDomain.CurrentDomain.SetData(".appPath", folder);
			AppDomain.CurrentDomain.SetData(".appVPath", "/");
			StringWriter output = new StringWriter();
			Uri uri = new Uri(url);
			HttpContext context = new HttpContext(new HttpRequest("", uri.GetLeftPart(UriPartial.Path), uri.Query.TrimStart('?')), new HttpResponse(output));
			HttpContext.Current = context;
			if (item != null)
				SPContext.GetContext(context, item.ID, item.ParentList.ID, item.ParentList.ParentWeb);
			new HostPage { Parts = controls }.ProcessRequest(context);
			context.Response.Flush();
			return output.ToString();
		}

		class HostPage : Page
		{
			public Control[] Parts;

			protected override void FrameworkInitialize()
			{
				base.FrameworkInitialize();
				Controls.Add(new HtmlHead());
				HtmlForm form = new HtmlForm();
				Controls.Add(form);
				foreach (Control part in Parts) form.Controls.Add(part);
			}
		}
	}
}
