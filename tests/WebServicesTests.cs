using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Xunit;

namespace DalleMex.Tests
{
	/// <summary>
	/// nginx and fastcgi-mono-server4 on free ports, serving copies of web sites from a data folder that the host
	/// runs in, as run-sites does: each site is copied with its web.config edited, its App_Data (if any) copied
	/// beside, under the site's name.
	/// </summary>
	public sealed class SiteHost : IDisposable
	{
		public readonly string Data = Path.Combine(Path.GetTempPath(), "ws-" + Guid.NewGuid().ToString("N"));
		public readonly string BaseUrl;
		readonly Process host;
		readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };

		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static void Copy(string from, string to)
		{
			foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
				Directory.CreateDirectory(dir.Replace(from, to));
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
				File.Copy(file, file.Replace(from, to));
		}

		/// <summary>sites: the site folders under the repository root; edit: changes each web.config (given the base URL).</summary>
		public SiteHost(string[] sites, Func<string, string, string> edit)
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(root, "DalleMex.Administration.Web"))) root = Path.GetDirectoryName(root);
			int port = FreePort(), fcgi = FreePort();
			BaseUrl = "http://127.0.0.1:" + port + "/";
			string applications = "";
			foreach (string folder in sites)
			{
				string name = Path.GetFileName(folder), site = Path.Combine(Data, "sites", name);
				Copy(Path.Combine(root, folder), site);
				if (Directory.Exists(Path.Combine(site, "App_Data"))) Copy(Path.Combine(site, "App_Data"), Path.Combine(Data, name));
				Directory.CreateDirectory(Path.Combine(Data, name, "tmp"));
				string config = Path.Combine(site, "web.config");
				File.WriteAllText(config, edit(File.ReadAllText(config), BaseUrl));
				applications += (applications.Length > 0 ? "," : "") + "/" + name + ":" + site;
			}
			Directory.CreateDirectory(Path.Combine(Data, "tmp"));
			File.WriteAllText(Path.Combine(Data, "nginx.conf"), String.Format(@"worker_processes 1; pid {0}/nginx.pid; error_log {0}/nginx-error.log;
events {{ }}
http {{ access_log off; client_body_temp_path {0}/tmp; fastcgi_temp_path {0}/tmp;
  server {{ listen 127.0.0.1:{1};
    location / {{ root {0}/sites; include /etc/nginx/fastcgi_params; fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name;
      fastcgi_param PATH_INFO """"; fastcgi_pass 127.0.0.1:{2}; }} }} }}", Data, port, fcgi));
			host = Process.Start(new ProcessStartInfo("fastcgi-mono-server4", String.Format("/applications={0} /socket=tcp:127.0.0.1:{1}", applications, fcgi))
				{ UseShellExecute = false, WorkingDirectory = Data, RedirectStandardOutput = true });
			Process.Start("nginx", "-c " + Data + "/nginx.conf").WaitForExit();
			for (int i = 0; i < 120; i++)
			{
				try { if (client.GetAsync(BaseUrl + applications.Substring(1, applications.IndexOf(':') - 1) + "/").Result.StatusCode != HttpStatusCode.BadGateway) break; }
				catch (AggregateException) { }
				System.Threading.Thread.Sleep(500);
			}
		}

		/// <summary>An HTTP GET call of a web method, its XML answer.</summary>
		public XmlDocument Get(string path)
		{
			HttpResponseMessage response = client.GetAsync(BaseUrl + path).Result;
			string text = response.Content.ReadAsStringAsync().Result;
			Assert.True(response.IsSuccessStatusCode, text);
			XmlDocument document = new XmlDocument();
			document.LoadXml(text);
			return document;
		}

		public string Text(string path)
		{
			return client.GetStringAsync(BaseUrl + path).Result;
		}

		public string Post(string path, HttpContent content)
		{
			return client.PostAsync(BaseUrl + path, content).Result.Content.ReadAsStringAsync().Result;
		}

		public void Dispose()
		{
			Process.Start("nginx", "-c " + Data + "/nginx.conf -s stop").WaitForExit();
			host.Kill();
			host.WaitForExit();
			try { Directory.Delete(Data, true); } catch (IOException) { }
		}
	}

	/// <summary>The SQL Server stand-in (with HNMI) and the administration site pointed at it.</summary>
	public sealed class WebServicesFixture : IDisposable
	{
		public readonly SqlServerFixture Sql = new SqlServerFixture();
		public readonly SiteHost Host;

		public WebServicesFixture()
		{
			Host = new SiteHost(new[] { "DalleMex.Administration.Web/HNAdminSOA" }, (config, url) => config.Replace("127.0.0.1,14330", "127.0.0.1," + Sql.Port));
		}

		public XmlDocument Get(string path) { return Host.Get(path); }
		public string Text(string path) { return Host.Text(path); }
		public string Post(string path, HttpContent content) { return Host.Post(path, content); }

		public void Dispose()
		{
			Host.Dispose();
			Sql.Dispose();
		}
	}

	public class WebServicesTests : IClassFixture<WebServicesFixture>
	{
		readonly WebServicesFixture site;

		public WebServicesTests(WebServicesFixture site)
		{
			this.site = site;
		}

		void InsertMain(string docId, string pubId, string status)
		{
			using (SqlConnection connection = site.Sql.Open("HNMI"))
			{
				SqlCommand command = new SqlCommand("insert into MI_MAIN (DOC_ID, PUB_ID, PUB_TITLE, DOC_TYPE, VERSION, EFFECTIVE_APP, STATUS_APP, REQUEST_PUBLICATION_DATE, SOURCE, SOURCE_FILENAME, ADDITIONAL_FILE, PS, REFERENCE_DMS) values (@DOC_ID, @PUB_ID, @PUB_TITLE, 'manual', 1, 1, @STATUS, @DATE, @SOURCE, 'source.txt', 0x, 0x, @REFERENCE)", connection);
				command.Parameters.AddWithValue("@DOC_ID", docId);
				command.Parameters.AddWithValue("@PUB_ID", pubId);
				command.Parameters.AddWithValue("@PUB_TITLE", "Title of " + docId);
				command.Parameters.AddWithValue("@STATUS", status);
				command.Parameters.Add("@DATE", SqlDbType.DateTime).Value = DateTime.Now;
				command.Parameters.Add("@SOURCE", SqlDbType.Image).Value = Encoding.ASCII.GetBytes("source of " + docId);
				command.Parameters.AddWithValue("@REFERENCE", "/Sites/" + docId + ".docx");
				command.ExecuteNonQuery();
			}
		}

		const string Admin = "HNAdminSOA/";

		[Fact]
		public void QueueEntryIsInsertedListedMarkedAndDeleted()
		{
			InsertMain("DOCQ", "PUBQ", "Published");
			string date = DateTime.Now.AddMinutes(-5).ToString("s");
			Assert.Equal("true", site.Get(Admin + "QueueManagerService.asmx/InsertQueueEntry?docID=DOCQ&priority=true&pubDate=" + date + "&pubAction=Publish&audience=Approval&effective=true").DocumentElement.InnerText);
			XmlDocument view = site.Get(Admin + "QueueManagerService.asmx/GetQueueView?requestType=PendingCurrent&requestActionType=All&sortColumn=&currPage=1&pageSize=10");
			Assert.Equal("1", view.DocumentElement.GetAttribute("TotalItemsInView"));
			Assert.Null(view.SelectSingleNode("//TOTAL_COUNT"));
			Assert.Equal("Title of DOCQ", view.SelectSingleNode("//PUB_TITLE").InnerText);
			string key = view.SelectSingleNode("//KeyID").InnerText;
			Assert.Equal("pending", site.Get(Admin + "MI_Main/StatusChecker.asmx/GetStatus?docID=DOCQ").DocumentElement.InnerText.ToLower());
			Assert.Equal("pending", site.Get(Admin + "MI_Main/StatusChecker.asmx/GetQueueInfoByReferenceDmsAndDateTime?referenceDms=/sites/docq.docx&datetime=" + date.Replace('T', ' ')).DocumentElement.InnerText.ToLower());
			Assert.Equal("", site.Get(Admin + "QueueManagerService.asmx/MarkQueueEntryAs?keys=" + Uri.EscapeDataString(key) + "&markEntryAs=Cancel").DocumentElement.InnerText);
			Assert.Equal("Cancel", site.Get(Admin + "QueueManagerService.asmx/GetQueueView?requestType=AllRequests&requestActionType=All&sortColumn=&currPage=1&pageSize=10").SelectSingleNode("//STATUS").InnerText);
			Assert.Equal("Logs", site.Get(Admin + "QueueManagerService.asmx/GetLogInfo?docID=DOCQ").DocumentElement.Name);
			Assert.Equal("ERROR", site.Get(Admin + "QueueManagerService.asmx/GetLogInfo?docID=").DocumentElement.Name);
			// Only a pending entry is deleted.
			Assert.Equal("true", site.Get(Admin + "QueueManagerService.asmx/DeleteQueueEntry?docID=DOCQ").DocumentElement.InnerText);
			Assert.Equal("1", site.Get(Admin + "QueueManagerService.asmx/GetQueueView?requestType=AllRequests&requestActionType=All&sortColumn=&currPage=1&pageSize=10").DocumentElement.GetAttribute("TotalItemsInView"));
			site.Get(Admin + "QueueManagerService.asmx/MarkQueueEntryAs?keys=" + Uri.EscapeDataString(key) + "&markEntryAs=Pending");
			site.Get(Admin + "QueueManagerService.asmx/DeleteQueueEntry?docID=DOCQ");
			Assert.Equal("0", site.Get(Admin + "QueueManagerService.asmx/GetQueueView?requestType=AllRequests&requestActionType=All&sortColumn=&currPage=1&pageSize=10").DocumentElement.GetAttribute("TotalItemsInView"));
		}

		[Fact]
		public void ContentIndexIsPagedOnTheServerAndInSql()
		{
			for (int i = 1; i <= 3; i++) InsertMain("DOCC" + i, "PUBC", "Published");
			string query = "searchDefinition=" + Uri.EscapeDataString("[PUB_ID]='PUBC'") + "&sortField=DOC_ID&currPage=2&pageSize=2&targetView=";
			// MI_MAIN_DETAILS_VIEW is paged here, from the whole result; the other views by the database.
			XmlDocument details = site.Get(Admin + "ContentIndexService.asmx/GetMasterIndexView?" + query + "MI_MAIN_DETAILS_VIEW");
			Assert.Equal("3", details.DocumentElement.GetAttribute("TotalItemsInView"));
			Assert.Equal("DOCC3", details.SelectSingleNode("/NewDataSet/MI_MAIN/DOC_ID").InnerText);
			Assert.Equal(3, site.Get(Admin + "ContentIndexService.asmx/GetMasterIndexView?" + query.Replace("currPage=2", "currPage=1").Replace("pageSize=2", "pageSize=3") + "MI_MAIN_DETAILS_VIEW").SelectNodes("/NewDataSet/MI_MAIN").Count);
			XmlDocument main = site.Get(Admin + "ContentIndexService.asmx/GetMasterIndexView?" + query + "MI_MAIN_VIEW");
			Assert.Equal("3", main.DocumentElement.GetAttribute("TotalItemsInView"));
			Assert.Equal("DOCC3", main.SelectSingleNode("//row/DOC_ID").InnerText);
			XmlDocument status = site.Get(Admin + "ContentIndexService.asmx/GetCurrentStatus?docID=DOCC1");
			Assert.Equal("Published", status.SelectSingleNode("//STATUS_APP").InnerText);
			Assert.Equal("True", status.SelectSingleNode("//EFFECTIVE_APP").InnerText);
			Assert.Equal("true", site.Get(Admin + "ContentIndexService.asmx/MarkDocumentAsDeleted?docID=DOCC2").DocumentElement.InnerText);
			Assert.Equal("source of DOCC1", site.Text(Admin + "SourceDisplay.ashx?DOC_ID=DOCC1&BLOB=SOURCE&FILENAME=SOURCE_FILENAME"));
		}

		[Fact]
		public void SchemasAreStoredUploadedAndListed()
		{
			Assert.Equal("true", site.Get(Admin + "SchemaService.asmx/InsertSchema?schemaName=first&schemaXml=" + Uri.EscapeDataString("<HNS>a%2Bb</HNS>")).DocumentElement.InnerText);
			Assert.Equal("a+b", site.Get(Admin + "SchemaService.asmx/GetSchema?schemaName=first").DocumentElement.InnerText);
			Assert.Equal("true", site.Get(Admin + "SchemaService.asmx/UpdateSchema?schemaName=first&schemaXml=" + Uri.EscapeDataString("<HNS>c</HNS>")).DocumentElement.InnerText);
			MultipartFormDataContent form = new MultipartFormDataContent();
			form.Add(new StringContent("uploaded"), "schemaName");
			form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("<HNS>Owner's manual</HNS>")), "file", "schema.xml");
			Assert.Contains("The schema was uploaded.", site.Post(Admin + "SchemaService.asmx/CopySchema", form));
			XmlDocument schemas = site.Get(Admin + "SchemaService.asmx/GetAvailableSchemas");
			Assert.NotNull(schemas.SelectSingleNode("//MI_SCHEMAS[SCHEMA_NAME='uploaded']"));
			Assert.Equal("Owner's manual", site.Get(Admin + "SchemaService.asmx/GetSchema?schemaName=uploaded").DocumentElement.InnerText);
			Assert.Equal("c", site.Get(Admin + "SchemaService.asmx/GetSchema?schemaName=first").DocumentElement.InnerText);
			Assert.Equal("true", site.Get(Admin + "SchemaService.asmx/DeleteSchema?schemaName=first").DocumentElement.InnerText);
			Assert.Equal("publication.xsl", site.Get(Admin + "SchemaService.asmx/GetRegisteredXslt").DocumentElement.InnerText);
			Assert.Equal("Standard.joboptions", site.Get(Admin + "SchemaService.asmx/GetPdfJoboptions").DocumentElement.InnerText);
			Assert.Equal("Draft.doc", site.Get(Admin + "SchemaService.asmx/GetWatermarkingTemplates").DocumentElement.InnerText);
		}

		[Fact]
		public void ProfilesAreReadExportedAndUpdated()
		{
			XmlDocument view = site.Get(Admin + "DocumentTypeProfileService.asmx/GetProfilesView?currPage=1&pageSize=10");
			Assert.NotNull(view.SelectSingleNode("/NewDataSet/MI_DTPROFILES[DOC_TYPE='default']"));
			XmlDocument profile = site.Get(Admin + "DocumentTypeProfileService.asmx/GetProfile?profileName=default");
			XmlElement row = (XmlElement)profile.SelectSingleNode("/HNMI_PROFILE/MI_DTPROFILES");
			Assert.Equal("1", row.GetAttribute("EFFECTIVE_VERSION_MANAGEMENT"));
			row.SetAttribute("DOC_TYPE", "manual");
			Assert.Equal("<b>manual</b> - Inserted.<br>", site.Get(Admin + "DocumentTypeProfileService.asmx/InsertProfile?profile=" + Uri.EscapeDataString(profile.OuterXml)).DocumentElement.InnerText);
			// Called by SOAP, as a web reference does: the request path is the .asmx file's own.
			StringContent soap = new StringContent("<soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'><soap:Body><ExportProfiles xmlns='http://www.lorriria.com/'><profileNames>default,manual</profileNames></ExportProfiles></soap:Body></soap:Envelope>", Encoding.UTF8, "text/xml");
			soap.Headers.Add("SOAPAction", "\"http://www.lorriria.com/ExportProfiles\"");
			XmlDocument exported = new XmlDocument();
			exported.LoadXml(site.Post(Admin + "DocumentTypeProfileService.asmx", soap));
			string url = exported.DocumentElement.InnerText;
			Assert.Equal(2, site.Get(url.Substring(url.IndexOf("/HNAdminSOA/") + 1)).SelectNodes("//MI_DTPROFILES").Count);
			site.Get(Admin + "DocumentTypeProfileService.asmx/DeleteProfile?profileNames=manual");
			Assert.Null(site.Get(Admin + "DocumentTypeProfileService.asmx/GetProfilesView?currPage=1&pageSize=10").SelectSingleNode("//MI_DTPROFILES[DOC_TYPE='manual']"));
		}

		[Fact]
		public void SqlExecutorRunsOnlyASelect()
		{
			XmlDocument result = site.Get(Admin + "SqlExecutor.asmx/Execute?tSql=" + Uri.EscapeDataString("SELECT DOC_TYPE FROM MI_DTPROFILES"));
			Assert.Equal("default", result.SelectSingleNode("/SqlExecutorResults/MI_DTPROFILES/@DOC_TYPE").InnerText);
			foreach (string sql in new[] { "DELETE FROM MI_DTPROFILES", "SELECT 1; DROP TABLE MI_DTPROFILES", "select 1 update" })
				Assert.Equal("T-SQL not valid!", site.Get(Admin + "SqlExecutor.asmx/Execute?tSql=" + Uri.EscapeDataString(sql)).DocumentElement.InnerText);
		}

		[Fact]
		public void PagesShowTheConfiguredNavigationHomeAndWrappedSites()
		{
			string home = site.Text(Admin + "Default.aspx");
			Assert.Contains("<li><a class='selected' href='Default.aspx'>Home</a></li>", home);
			Assert.Contains("<a href='/HNConfiguration/Default.aspx'>HNConfiguration</a>", home);
			Assert.Contains("<iframe src='/HNFieldMappingAdmin/Default.aspx'", site.Text(Admin + "FieldMapping.aspx"));
			Assert.Equal("Hello World", site.Get(Admin + "WebService.asmx/HelloWorld").DocumentElement.InnerText);
			Assert.Equal("LicenseInfo", site.Get(Admin + "LicenseService.asmx/GetLicenseInfo").DocumentElement.Name);
		}
	}
}
