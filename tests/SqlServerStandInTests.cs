using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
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
			using (SqlConnection connection = server.Open("HNMI"))
			{
				SqlCommand command = new SqlCommand("SELECT DOC_TYPE, EFFECTIVE_VERSION_MANAGEMENT FROM MI_DTPROFILES WHERE DOC_TYPE = @DOC_TYPE OR DOC_TYPE='default'", connection);
				command.Parameters.AddWithValue("@DOC_TYPE", "manual");
				using (SqlDataReader reader = command.ExecuteReader())
				{
					Assert.True(reader.Read());
					Assert.Equal("default", reader.GetString(0));
					Assert.True(reader.GetBoolean(1));
					Assert.False(reader.Read());
				}
			}
		}

		[Fact]
		public void QueueEntryIsPagedAsXmlAndDeletedByItsKey()
		{
			using (SqlConnection connection = server.Open("HNMI"))
			{
				InsertMain(connection, "DOCQ1", "PUBQ");
				SqlTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
				SqlCommand insert = new SqlCommand("insert into MI_QUEUE  (DOC_ID, PRIORITY, PUB_DATE, PUB_ACTION, AUDIENCE, EFFECTIVE, STATUS) values  (@DOC_ID, @PRIORITY, @PUB_DATE, @PUB_ACTION, @AUDIENCE, @EFFECTIVE, @STATUS)", connection, transaction);
				insert.Parameters.Add("@DOC_ID", SqlDbType.VarChar).Value = "DOCQ1";
				insert.Parameters.Add("@PRIORITY", SqlDbType.Bit).Value = true;
				insert.Parameters.Add("@PUB_DATE", SqlDbType.DateTime).Value = DateTime.Now.AddMinutes(-5);
				insert.Parameters.Add("@PUB_ACTION", SqlDbType.VarChar).Value = "Publish";
				insert.Parameters.Add("@AUDIENCE", SqlDbType.VarChar).Value = "Approval";
				insert.Parameters.Add("@EFFECTIVE", SqlDbType.Bit).Value = true;
				insert.Parameters.Add("@STATUS", SqlDbType.VarChar).Value = "Pending";
				Assert.Equal(1, insert.ExecuteNonQuery());
				transaction.Commit();

				// QueueManager.GetQueueView's paging statement and its total count.
				string where = " where ([STATUS]='Pending' or [STATUS]='In Progress') and [PUB_DATE]<=getdate() and DOC_ID = 'DOCQ1'";
				SqlCommand page = new SqlCommand("SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY PRIORITY DESC, PUB_DATE) AS Row, KeyID ,DOC_ID,PUB_TITLE ,VERSION ,CONVERT(VARCHAR, PUB_DATE, 20) AS DISPLAY_PUB_DATE, KT_SERVER   FROM(SELECT *  FROM MI_QUEUE_VIEW  " + where + ") QV) a WHERE Row BETWEEN 1 AND 10 for xml raw, elements;SELECT @TotalCount = COUNT(*) FROM MI_QUEUE_VIEW " + where, connection);
				SqlParameter total = page.Parameters.Add("@TotalCount", SqlDbType.Int);
				total.Direction = ParameterDirection.Output;
				StringBuilder xml = new StringBuilder("<NewDataSet>");
				using (SqlDataReader reader = page.ExecuteReader())
					while (reader.Read())
						xml.Append(reader.GetString(0));
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xml.Append("</NewDataSet>").ToString());
				Assert.Equal(1, total.Value);
				Assert.Equal("Title of DOCQ1", doc.SelectSingleNode("//row/PUB_TITLE").InnerText);
				Assert.Equal("3", doc.SelectSingleNode("//row/VERSION").InnerText);
				Assert.Equal(19, doc.SelectSingleNode("//row/DISPLAY_PUB_DATE").InnerText.Length);
				Assert.Null(doc.SelectSingleNode("//row/KT_SERVER"));

				// QueueManager.DeleteQueueEntry(key) finds the entry by the key the view built.
				SqlCommand delete = new SqlCommand("DELETE FROM MI_QUEUE  WHERE (DOC_ID + '$$'+ Convert( VARCHAR,PUB_DATE,121) + '$$'+ PUB_ACTION + '$$' + AUDIENCE + '$$' + Convert(char,EFFECTIVE)) = @KEY AND STATUS !='In Progress'", connection);
				delete.Parameters.AddWithValue("@KEY", doc.SelectSingleNode("//row/KeyID").InnerText);
				Assert.Equal(1, delete.ExecuteNonQuery());
			}
		}

		[Fact]
		public void MainEntryStatusIsReadAndMarkedDeleted()
		{
			using (SqlConnection connection = server.Open("HNMI"))
			{
				InsertMain(connection, "DOCM1", "PUBM");
				SqlCommand mark = new SqlCommand("UPDATE MI_MAIN SET STATUS_PROD='Deleted' WHERE DOC_ID = @DOC_ID", connection);
				mark.Parameters.AddWithValue("@DOC_ID", "docm1");
				Assert.Equal(1, mark.ExecuteNonQuery());
				SqlCommand status = new SqlCommand("SELECT EFFECTIVE_APP, EFFECTIVE_PROD, STATUS_APP, STATUS_PROD FROM MI_MAIN WHERE DOC_ID = @DOC_ID", connection);
				status.Parameters.AddWithValue("@DOC_ID", "DOCM1");
				using (SqlDataReader reader = status.ExecuteReader())
				{
					Assert.True(reader.Read());
					Assert.True(reader.GetBoolean(0));
					Assert.False(reader.GetBoolean(1));
					Assert.Equal("Published", reader.GetString(2));
					Assert.Equal("Deleted", reader.GetString(3));
				}
				SqlCommand count = new SqlCommand("select count(distinct m.[PUB_ID]) from [MI_MAIN] as m where (isnull(m.[STATUS_APP],'')='Published' or isnull(m.[STATUS_PROD],'')='Published') and m.[PUB_ID]='PUBM'", connection);
				Assert.Equal(1, (int)count.ExecuteScalar());
			}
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

				// HNBlob.ToSqlPointer: updatetext appends half-packet chunks at growing offsets.
				command.Parameters.Clear();
				command.CommandText = "updatetext HDS_TOPIC.ATTACHMENT @pointer @offset 0 @data";
				command.Parameters.Add("@pointer", SqlDbType.Binary, 16).Value = pointer.Value;
				SqlParameter offset = command.Parameters.Add("@offset", SqlDbType.Int);
				SqlParameter chunk = command.Parameters.Add("@data", SqlDbType.Image);
				int size = connection.PacketSize / 2;
				for (int at = 0; at < data.Length; at += size)
				{
					offset.Value = at;
					byte[] piece = new byte[Math.Min(size, data.Length - at)];
					Array.Copy(data, at, piece, 0, piece.Length);
					chunk.Value = piece;
					command.ExecuteNonQuery();
				}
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
