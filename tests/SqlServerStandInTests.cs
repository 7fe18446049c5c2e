using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Security.Principal;
using System.Threading;
using System.Xml;
using DalleMex.Common;
using DalleMex.MasterIndexManager;
using DalleMex.Taxonomy.Data;
using Xunit;

namespace DalleMex.Tests
{
	/// <summary>Starts the SQL Server stand-in on a free loopback port with a temp data folder, and creates
	/// HNMI from 041's SqlCommands.HNMI.xml and HNHDS from 045's HNHDS.sql.</summary>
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
			CreateHnmi();
			// 034 reads its connection string from the ConString app setting. Mono's ConfigurationManager
			// keeps the application's configuration in its config system; the setting is added there.
			object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Assert.NotNull(ConfigurationManager.AppSettings);
			Configuration config = (Configuration)system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
			config.AppSettings.Settings.Remove("ConString");
			config.AppSettings.Settings.Add("ConString", ConnectionString("HNMI"));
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

		// The commands of SqlCommands.HNMI.xml, run as 041's PlugInSetup.Install runs them.
		void CreateHnmi()
		{
			XmlDocument commands = new XmlDocument();
			commands.Load(Data("SqlCommands.HNMI.xml"));
			using (SqlConnection connection = Open("master"))
			{
				SqlCommand command = connection.CreateCommand();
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
						command.CommandText = String.Format("INSERT INTO [MI_DTPROFILES] ({0}) VALUES ({1})", columns.Substring(1), values.Substring(1));
					}
					command.ExecuteNonQuery();
				}
			}
		}

		public void Dispose()
		{
			SqlConnection.ClearAllPools();
			process.Kill();
			process.WaitForExit();
			Directory.Delete(dataFolder, true);
		}
	}

	public class SqlServerStandInTests : IClassFixture<SqlServerFixture>
	{
		readonly SqlServerFixture server;

		public SqlServerStandInTests(SqlServerFixture server)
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
		public void SetupCommandsCreateHnmiWithTheDefaultProfile()
		{
			using (SqlConnection connection = server.Open("master"))
			{
				SqlCommand command = new SqlCommand("SELECT COUNT(*) FROM sys.databases WHERE name = @DatabaseName", connection);
				command.Parameters.AddWithValue("@DatabaseName", "HNMI");
				Assert.True(Convert.ToBoolean(command.ExecuteScalar()));
			}
			// ProfileManager.GetProfiles reads the profiles FOR XML AUTO.
			XmlDocument profiles = ProfileManager.GetProfiles(new[] { "default" });
			Assert.True(profiles != null, ProfileManager.LastExecutionMessage);
			Assert.Equal("1", profiles.SelectSingleNode("/HNMI_PROFILE/MI_DTPROFILES[@DOC_TYPE='default']/@EFFECTIVE_VERSION_MANAGEMENT").Value);
		}

		[Fact]
		public void QueueEntryIsInsertedPagedAndDeletedByItsKey()
		{
			Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
			using (SqlConnection connection = server.Open("HNMI"))
				InsertMain(connection, "DOCQ1", "PUBQ");
			Assert.True(QueueManager.InsertQueueEntry("DOCQ1", true, DateTime.Now.AddMinutes(-5), "Publish", "Approval", true), QueueManager.LastExecutionMessage);

			XmlDocument page = QueueManager.GetQueueView(RequestQueueType.PendingCurrent, RequestQueueActionType.All, new SearchDefinition(), "", 1, 10);
			Assert.Equal("1", page.DocumentElement.GetAttribute("TotalItemsInView"));
			Assert.Equal("Title of DOCQ1", page.SelectSingleNode("//row/PUB_TITLE").InnerText);
			Assert.Equal("3", page.SelectSingleNode("//row/VERSION").InnerText);

			string key = page.SelectSingleNode("//row/KeyID").InnerText;
			Assert.True(QueueManager.DeleteQueueEntry(key, "DOCQ1"), QueueManager.LastExecutionMessage);
			Assert.Equal("0", QueueManager.GetQueueView(RequestQueueType.AllRequests, RequestQueueActionType.All, new SearchDefinition(), "", 1, 10).DocumentElement.GetAttribute("TotalItemsInView"));
		}

		[Fact]
		public void MainEntryStatusIsReadAndPaged()
		{
			using (SqlConnection connection = server.Open("HNMI"))
				InsertMain(connection, "DOCM1", "PUBM");
			Hashtable status = MainManager.GetCurrentStatus("DOCM1");
			Assert.True(status != null, MainManager.LastExecutionMessage);
			Assert.Equal("True", status["EFFECTIVE_APP"]);
			Assert.Equal("Published", status["STATUS_APP"]);

			XmlDocument page = MainManager.GetMasterIndexView(new SearchDefinition("[PUB_ID]='PUBM'"), "", MasterIndexView.MI_MAIN_VIEW, 1, 10);
			Assert.Equal("1", page.DocumentElement.GetAttribute("TotalItemsInView"));
			Assert.Equal("DOCM1", page.SelectSingleNode("//row/DOC_ID").InnerText);
		}

		[Fact]
		public void ForXmlAutoWithXmlDataLoadsIntoADataSet()
		{
			using (SqlConnection connection = server.Open("HNMI"))
			{
				// SqlExecutor.Execute appends FOR XML AUTO, XMLDATA and reads the result as XML.
				SqlCommand command = new SqlCommand("SELECT DOC_TYPE, EFFECTIVE_VERSION_MANAGEMENT FROM MI_DTPROFILES FOR XML AUTO, XMLDATA", connection);
				DataSet ds = new DataSet();
				ds.ReadXml(command.ExecuteXmlReader(), XmlReadMode.Fragment);
				Assert.Equal("default", ds.Tables["MI_DTPROFILES"].Rows[0]["DOC_TYPE"]);
			}
		}

		[Fact]
		public void BlobWrittenThroughTextPointerReadsBackWhole()
		{
			byte[] data = new byte[10000];
			new Random(3).NextBytes(data);
			using (SqlConnection connection = server.Open("HNHDS"))
			{
				SqlTransaction transaction = connection.BeginTransaction();
				SqlCommand command = new SqlCommand("insert into HDS_TOPIC (PUB_UNID, DOC_UNID, DOC_HEADING, CONTENT, ATTACHMENT) values (@pubUnid, @docUnid, N'Heading', 1, 0x); select @attachmentPointer = textptr(ATTACHMENT) from HDS_TOPIC where [DOC_UNID] = @docUnid", connection, transaction);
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
		public void RolledBackTransactionLeavesNoRow()
		{
			using (SqlConnection connection = server.Open("HNMI"))
			{
				SqlTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
				SqlCommand insert = new SqlCommand("INSERT INTO MI_SCHEMA (SCHEMA_NAME, SCHEMA_DATA) VALUES(@schemaName,@schemaXml) ", connection, transaction);
				insert.Parameters.AddWithValue("@schemaName", "rolled-back");
				insert.Parameters.Add("@schemaXml", SqlDbType.NText).Value = "<schema/>";
				insert.ExecuteNonQuery();
				transaction.Rollback();
				SqlCommand read = new SqlCommand("SELECT Top 1 SCHEMA_DATA FROM MI_SCHEMA WHERE SCHEMA_NAME = @SchemaName ", connection);
				read.Parameters.AddWithValue("@SchemaName", "rolled-back");
				Assert.Null(read.ExecuteScalar());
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
		public void CrossDatabaseJoinReachesTheNamedDatabase()
		{
			using (SqlConnection hds = server.Open("HNHDS"))
			{
				new SqlCommand("insert into HDS_PUBLICATION (PUB_UNID, PUB_TITLE) values ('PX', N'Cross'); insert into HN_IM_JOIN (MENUITEM_ID, MENU_ID, PUB_UNID) values ('E1', 'S1', 'PX'); insert into HNIM_Element (ID, StructureId, IsLeaf, SortOrder) values ('E1', 'S1', 1, 0)", hds).ExecuteNonQuery();
			}
			using (SqlConnection connection = server.Open("HNMI"))
			{
				// VtdStructure's check against the publication database, run from another database.
				SqlCommand command = new SqlCommand("select el.[ID], p.[PUB_TITLE] from [HNHDS].dbo.[HNIM_Element] as el inner join [HNHDS].dbo.[HN_IM_JOIN] as imj on el.[ID] = imj.[MENUITEM_ID] and el.[StructureId] = imj.[MENU_ID] inner join [HNHDS].dbo.[HDS_PUBLICATION] as p on imj.[PUB_UNID]=p.[PUB_UNID] where el.[IsLeaf] = 1 and el.[StructureId] = @structureId order by el.[ParentElementId], el.[SortOrder]", connection);
				command.Parameters.Add("@structureId", SqlDbType.NVarChar).Value = "S1";
				using (SqlDataReader reader = command.ExecuteReader())
				{
					Assert.True(reader.Read());
					Assert.Equal("Cross", reader.GetString(1));
				}
			}
		}

		[Fact]
		public void SqliteErrorComesBackAsSqlException()
		{
			using (SqlConnection connection = server.Open("HNMI"))
			{
				SqlException error = Assert.Throws<SqlException>(() => new SqlCommand("INSERT INTO MI_SCHEMA (SCHEMA_NAME) VALUES ('dup'); INSERT INTO MI_SCHEMA (SCHEMA_NAME) VALUES ('DUP')", connection).ExecuteNonQuery());
				Assert.Contains("UNIQUE", error.Message);
				Assert.Throws<SqlException>(() => server.Open("NOSUCHDB"));
			}
		}
	}
}
