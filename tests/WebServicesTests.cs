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
	/// Starts the SQL Server stand-in (with HNMI) and the administration web services site (HNAdminSOA) behind
	/// nginx and fastcgi-mono-server4 on free ports. The site runs from a copy whose ConString names the
	/// stand-in's port; the host runs in a data folder holding a copy of the site's App_Data, as run-sites does.
	/// </summary>
	public sealed class WebServicesFixture : IDisposable
	{
		public readonly SqlServerFixture Sql = new SqlServerFixture();
		public readonly string Data = Path.Combine(Path.GetTempPath(), "ws-" + Guid.NewGuid().ToString("N"));
		readonly Process host;
		readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };
		public readonly string BaseUrl;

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

		public WebServicesFixture()
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(root, "018_DalleMexAdministrationWeb"))) root = Path.GetDirectoryName(root);
			string admin = Path.Combine(root, "018_DalleMexAdministrationWeb", "HNAdminSOA");
			string site = Path.Combine(Data, "sites", "HNAdminSOA");
			Copy(admin, site);
			Copy(Path.Combine(admin, "App_Data"), Path.Combine(Data, "HNAdminSOA"));
			Directory.CreateDirectory(Path.Combine(Data, "HNAdminSOA", "tmp"));
			Directory.CreateDirectory(Path.Combine(Data, "tmp"));
			string config = Path.Combine(site, "web.config");
			File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1,1433", "127.0.0.1," + Sql.Port));

			int port = FreePort(), fcgi = FreePort();
			BaseUrl = "http://127.0.0.1:" + port + "/";
			File.WriteAllText(Path.Combine(Data, "nginx.conf"), String.Format(@"worker_processes 1; pid {0}/nginx.pid; error_log {0}/nginx-error.log;
events {{ }}
http {{ access_log off; client_body_temp_path {0}/tmp; fastcgi_temp_path {0}/tmp;
  server {{ listen 127.0.0.1:{1};
    location / {{ root {0}/sites; include /etc/nginx/fastcgi_params; fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name;
      fastcgi_param PATH_INFO """"; fastcgi_pass 127.0.0.1:{2}; }} }} }}", Data, port, fcgi));
			host = Process.Start(new ProcessStartInfo("fastcgi-mono-server4", String.Format("/applications=/HNAdminSOA:{0} /socket=tcp:127.0.0.1:{1}", site, fcgi))
				{ UseShellExecute = false, WorkingDirectory = Data, RedirectStandardOutput = true });
			Process.Start("nginx", "-c " + Data + "/nginx.conf").WaitForExit();
			for (int i = 0; i < 120; i++)
			{
				try { if (client.GetAsync(BaseUrl + "HNAdminSOA/Service1.asmx/HelloWorld").Result.IsSuccessStatusCode) break; }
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
			try { Process.Start("kill", File.ReadAllText(Path.Combine(Data, "nginx.pid")).Trim()).WaitForExit(); } catch (IOException) { }
			host.Kill();
			host.WaitForExit();
			Sql.Dispose();
			try { Directory.Delete(Data, true); } catch (IOException) { }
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
				SqlCommand command = new SqlCommand("insert into MI_MAIN (DOC_ID, PUB_ID, PUB_TITLE, DOC_TYPE, VERSION, EFFECTIVE_APP, STATUS_APP, REQUEST_PUBLICATION_DATE, SOURCE, SOURCE_FILENAME, ADDITIONAL_FILE, PS) values (@DOC_ID, @PUB_ID, @PUB_TITLE, 'manual', 1, 1, @STATUS, @DATE, @SOURCE, 'source.txt', 0x, 0x)", connection);
				command.Parameters.AddWithValue("@DOC_ID", docId);
				command.Parameters.AddWithValue("@PUB_ID", pubId);
				command.Parameters.AddWithValue("@PUB_TITLE", "Title of " + docId);
				command.Parameters.AddWithValue("@STATUS", status);
				command.Parameters.Add("@DATE", SqlDbType.DateTime).Value = DateTime.Now;
				command.Parameters.Add("@SOURCE", SqlDbType.Image).Value = Encoding.ASCII.GetBytes("source of " + docId);
				command.ExecuteNonQuery();
			}
		}

		[Fact]
		public void QueueEntryIsInsertedListedMarkedAndDeleted()
		{
			InsertMain("DOCQ", "PUBQ", "Published");
			string date = DateTime.Now.AddMinutes(-5).ToString("s");
			Assert.Equal("true", site.Get("HNAdminSOA/QueueManagerService.asmx/InsertQueueEntry?docID=DOCQ&priority=true&pubDate=" + date + "&pubAction=Publish&audience=Approval&effective=true").DocumentElement.InnerText);
			XmlDocument view = site.Get("HNAdminSOA/QueueManagerService.asmx/GetQueueView?requestType=PendingCurrent&requestActionType=All&sortColumn=&currPage=1&pageSize=10");
			Assert.Equal("1", view.DocumentElement.GetAttribute("TotalItemsInView"));
			Assert.Equal("pending", site.Get("HNAdminSOA/MI_Main/StatusChecker.asmx/GetStatus?docID=DOCQ").DocumentElement.InnerText.ToLower());
		}
	}
}
