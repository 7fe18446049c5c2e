using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml;
using DalleMex.Common;
using DalleMex.MasterIndexManager;
using DalleMex.Taxonomy.Data;
using Xunit;

namespace DalleMex.Tests
{
	/// <summary>Starts the SQL Server stand-in on a free loopback port with a temp data folder, and creates
	/// HNMI from the database plug-in's SqlCommands.HNMI.xml and HNHDS from DalleMex.Taxonomy.Data's HNHDS.sql.</summary>
	public sealed class SqlServerFixture : IDisposable
	{
		readonly Process process;
		readonly string dataFolder;
		public readonly int Port;

		public SqlServerFixture()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			dataFolder = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServerStandIn.exe");
			process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Port + " \"" + dataFolder + "\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
			});
			process.StandardOutput.ReadLine();
			SharePointHost.Program.CreateHnmi(ConnectionString("master"), Data("SqlCommands.HNMI.xml"));
			// DalleMex.MasterIndexManager reads its connection string from the ConString app setting. Mono's ConfigurationManager
			// keeps the application's configuration in its config system; the setting is added there.
			Assert.NotNull(ConfigurationManager.AppSettings);
			object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			FieldInfo cfg = system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance);
			if (cfg != null)
			{
				Configuration config = (Configuration)cfg.GetValue(system);
				config.AppSettings.Settings.Remove("ConString");
				config.AppSettings.Settings.Add("ConString", ConnectionString("HNMI"));
			}
			else // a test that ran System.Web first made the web configuration the application's: its settings take it
				ConfigurationManager.AppSettings.Set("ConString", ConnectionString("HNMI"));
			using (SqlConnection connection = Open("master"))
				foreach (string batch in File.ReadAllText(Data("HNHDS.sql")).Split(new[] { "\nGO" }, StringSplitOptions.RemoveEmptyEntries))
					if (batch.Trim().Length > 0)
						new SqlCommand(batch, connection).ExecuteNonQuery();
		}

		public static string Data(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlugIns", name);
		}

		public string ConnectionString(string database)
		{
			return "Data Source=127.0.0.1," + Port + ";Initial Catalog=" + database + ";User ID=sa;Password=standin";
		}

		public SqlConnection Open(string database)
		{
			SqlConnection connection = new SqlConnection(ConnectionString(database));
			connection.Open();
			return connection;
		}

		public void Dispose()
		{
			SqlConnection.ClearAllPools();
			process.Kill();
			process.WaitForExit();
			Directory.Delete(dataFolder, true);
		}
	}

	/// <summary>DalleMex.Common's blobs, the taxonomy database and the master index's link manager on the SQL Server stand-in.</summary>
	// Runs apart from the other classes that start a SQL Server stand-in: the fixture points the ConString setting at its own.
	[Collection("SQL Server stand-in")]
	public class DataLayerTests : IClassFixture<SqlServerFixture>
	{
		readonly SqlServerFixture server;

		public DataLayerTests(SqlServerFixture server)
		{
			this.server = server;
		}

		static void InsertMain(SqlConnection connection, string docId, string pubId)
		{
			SqlCommand command = new SqlCommand("insert into MI_MAIN (DOC_ID, PUB_ID, PUB_TITLE, DOC_TYPE, VERSION, EFFECTIVE_APP, EFFECTIVE_PROD, STATUS_APP, STATUS_PROD, REQUEST_PUBLICATION_DATE, SOURCE, ADDITIONAL_FILE, PS) values (@DOC_ID, @PUB_ID, @PUB_TITLE, @DOC_TYPE, @VERSION, @EFFECTIVE_APP, @EFFECTIVE_PROD, @STATUS_APP, @STATUS_PROD, @REQUEST_PUBLICATION_DATE, 0x, 0x, 0x)", connection);
			command.Parameters.Add("@DOC_ID", SqlDbType.VarChar).Value = docId;
			command.Parameters.Add("@PUB_ID", SqlDbType.VarChar).Value = pubId;
			command.Parameters.Add("@PUB_TITLE", SqlDbType.NVarChar).Value = "Title of " + docId;
			command.Parameters.Add("@DOC_TYPE", SqlDbType.NVarChar).Value = "manual";
			command.Parameters.Add("@VERSION", SqlDbType.BigInt).Value = 3L;
			command.Parameters.Add("@EFFECTIVE_APP", SqlDbType.Bit).Value = true;
			command.Parameters.Add("@EFFECTIVE_PROD", SqlDbType.Bit).Value = false;
			command.Parameters.Add("@STATUS_APP", SqlDbType.VarChar).Value = "Published";
			command.Parameters.Add("@STATUS_PROD", SqlDbType.VarChar).Value = DBNull.Value;
			command.Parameters.Add("@REQUEST_PUBLICATION_DATE", SqlDbType.DateTime).Value = DateTime.Now;
			command.ExecuteNonQuery();
		}

		[Fact]
		public void BlobWrittenThroughTextPointerReadsBackWhole()
		{
			byte[] data = new byte[10000];
			new Random(3).NextBytes(data);
			using (SqlConnection connection = server.Open("HNHDS"))
			{
				SqlTransaction transaction = connection.BeginTransaction();
				SqlCommand command = new SqlCommand("insert into HDS_TOPIC (PUB_UNID, DOC_UNID, DOC_HEADING, CONTENT, ATTACHMENT) values (@pubUnid, @docUnid, N'Heading', 1, 0x0102030405060708090A); select @attachmentPointer = textptr(ATTACHMENT) from HDS_TOPIC where [DOC_UNID] = @docUnid", connection, transaction);
				command.Parameters.AddWithValue("@pubUnid", "P1");
				command.Parameters.AddWithValue("@docUnid", "T1");
				SqlParameter pointer = command.Parameters.Add("@attachmentPointer", SqlDbType.Binary, 16);
				pointer.Direction = ParameterDirection.Output;
				command.ExecuteNonQuery();

				new HNBlob(data).ToSqlPointer("HDS_TOPIC.ATTACHMENT", (byte[])pointer.Value, command);
				transaction.Commit();
				SqlCommand read = new SqlCommand("select ATTACHMENT from HDS_TOPIC where DOC_UNID='T1'", connection);
				Assert.Equal(data, (byte[])read.ExecuteScalar());
			}
		}

		[Fact]
		public void TaxonomyElementSavedIsLoadedBack()
		{
			VtdDatabase database = new VtdDatabase(server.ConnectionString("HNHDS"));
			database.Load();
			VtdStructure structure = new VtdStructure("en");
			structure.Attributes["en"].Title = "Products";
			database.Structures.Add(structure);
			database.Save();
			database.Load();
			VtdElement element = new VtdElement("en");
			element.Attributes["en"].Title = "Manuals";
			database.Structures[structure.Id].Elements.Add(element);
			database.Save();

			VtdDatabase loaded = new VtdDatabase(server.ConnectionString("HNHDS"));
			loaded.Load();
			Assert.Equal("Products", loaded.Structures[structure.Id].Attributes["en"].Title);
			Assert.Equal("Manuals", loaded.Structures[structure.Id].Elements[element.Id].Attributes["en"].Title);
		}

		[Fact]
		public void TaxonomyElementsGetIdsOfTheirOwn()
		{
			// A large taxonomy: ids made from a 32-bit hash repeat long before 300000 elements.
			VtdStructure structure = new VtdStructure("en");
			for (int i = 0; i < 300000; i++)
				structure.Elements.Add(new VtdElement("en"));
			Assert.Equal(300000, new System.Collections.Generic.HashSet<string>(structure.Elements.AllIds).Count);
		}

		[Fact]
		public void LinksOfAPublishedTopicAreListedWithTheirTargets()
		{
			// Two published documents, as the output service leaves them: DOCL1's topic U1 links to DOCL2's topic U2
			// (internal, checked), to DOCL2 by its database and title (external) and to the web (outside).
			using (SqlConnection connection = server.Open("HNMI"))
			{
				InsertMain(connection, "DOCL1", "PUBL1");
				InsertMain(connection, "DOCL2", "PUBL2");
				new SqlCommand("update MI_MAIN set PUB_DATABASE_PROD='Publications', DISPLAY_VERSION='1.0', REFERENCE_DMS='dms' where DOC_ID like 'DOCL%';" +
					"insert into MI_PUB_INFO (DOC_ID, EFFECTIVE, AUDIENCE, DOC_UNID, DOC_HEADING, DOC_SORTER_HEADING) values ('DOCL1', 1, 'Approval', 'U1', 'Intro', 1);" +
					"insert into MI_PUB_INFO (DOC_ID, EFFECTIVE, AUDIENCE, DOC_UNID, DOC_HEADING, DOC_SORTER_HEADING) values ('DOCL2', 1, 'Approval', 'U2', 'Setup', 1);" +
					"insert into MI_PUBLISHED_INFO (DOC_ID, EFFECTIVE, AUDIENCE) values ('DOCL2', 1, 'Approval');" +
					"insert into MI_PUB_LINK_INFO (DOC_UNID, PUBLISHER, SEQNUM, LINK_TYPE, PARAM1, HREF, HIT_RATE) values ('U1', 'P', 1, 'internal', 'U2', 'link.aspx?DOC_UNID=U2', 1);" +
					"insert into MI_PUB_LINK_INFO (DOC_UNID, PUBLISHER, SEQNUM, LINK_TYPE, PARAM1, PARAM2, PARAM3, HREF) values ('U1', 'P', 2, 'external', 'Publications', 'Title of DOCL2', '', 'link.aspx?DB=Publications');" +
					"insert into MI_PUB_LINK_INFO (DOC_UNID, PUBLISHER, SEQNUM, LINK_TYPE, HREF) values ('U1', 'P', 3, 'outside', 'http://example.org/')", connection).ExecuteNonQuery();
			}

			DataView links = LinkManager.GetLinksInTopicView(LinkType.All, LinkResult.All, "", "DOCL1", false, "Approval", 1, new SearchDefinition());
			Assert.True(links.Count == 3, LinkManager.LastExecutionMessage);
			links = LinkManager.GetLinksInTopicView(LinkType.All, LinkResult.NotChecked, "", "DOCL1", false, "", -1, new SearchDefinition());
			Assert.Equal(2, links.Count);
			links = LinkManager.GetLinksInTopicView(LinkType.External, LinkResult.All, "", "", true, "", -1, new SearchDefinition());
			Assert.Equal("Title of DOCL2", links[0]["PARAM2"]);

			LinkManager.TopicLinkDetailTargetInfo target = LinkManager.GetTopicLinkDetailTargetInfo("U1", "P", 1, "internal", "OK");
			Assert.Contains("Link to a Topic: Document Heading = Setup", target.ContentInfo);
			target = LinkManager.GetTopicLinkDetailTargetInfo("U1", "P", 2, "external", "Not Checked");
			Assert.Equal("Not Checked", target.InformationFor);
			target = LinkManager.GetTopicLinkDetailTargetInfo("U1", "P", 2, "external", "OK");
			Assert.Contains("Link to a Publication", target.ContentInfo);

			// DOCL2 is linked to twice, and listed once.
			DataView publications = LinkManager.GetLinksToPublicationView(LinkAudience.Approval, "", "DOCL2", "", false, "", 1, new SearchDefinition());
			Assert.True(publications.Count == 1, LinkManager.LastExecutionMessage);
			Assert.Equal(2, LinkManager.GetPublicationLinkDetailInfo("DOCL2", "Approval", "1").Count);
			string sources = LinkManager.GetPublicationLinkDetailTargetInfo("DOCL2", "Approval", "1");
			Assert.True(sources.Contains("Link(s) from: Document ID = DOCL1") && sources.Contains("Link Nr. = 2"), LinkManager.LastExecutionMessage + sources);
			Assert.DoesNotContain("Link Nr. = 3", sources);
		}
	}
}
