using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using DalleMex.Common;
using DalleMex.Common.Transformation;
using DalleMex.Transformation;
using Xunit;

namespace DalleMex.Tests
{
	/// <summary>
	/// Knowledge transformation (DalleMex.Transformation) as the KT input and output services run it: their timer
	/// work is called directly (the licence check in OnStart stays in force), against the SQL Server stand-in
	/// and, for the shipped publishers, the SharePoint stand-in that run-sites serves.
	/// </summary>
	public class TransformationTests : IClassFixture<SqlServerFixture>, IClassFixture<SitesFixture>, IDisposable
	{
		readonly SqlServerFixture server;
		readonly SitesFixture sites;
		readonly string dir = Path.Combine(Path.GetTempPath(), "kt-" + Guid.NewGuid().ToString("N"));
		static readonly DateTime QueueDate = new DateTime(2020, 1, 2, 3, 4, 5);

		public TransformationTests(SqlServerFixture server, SitesFixture sites)
		{
			this.server = server;
			this.sites = sites;
			Directory.CreateDirectory(Path.Combine(dir, "mail"));
			Sql("delete from MI_QUEUE; delete from MI_MAIN; delete from MI_PUB_INFO; delete from MI_PUBLISHED_INFO; delete from MI_ACTIVE_KT_SERVER; delete from MI_SCHEMA");
			Sql("insert into MI_SCHEMA (SCHEMA_NAME, SCHEMA_DATA) values ('default', '<HNS/>')");
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		object Sql(string sql, params object[] values)
		{
			using (SqlConnection connection = server.Open("HNMI"))
			{
				SqlCommand command = new SqlCommand(sql, connection);
				for (int i = 0; i < values.Length; i++)
					command.Parameters.AddWithValue("@p" + i, values[i]);
				return command.ExecuteScalar();
			}
		}

		// A document in the master index with a queued request for it, as the DMS side leaves them.
		void Queue(string docId, string pubAction, string status, int retryFailed, string ktServer, string audience = "Approval")
		{
			if (Sql("select count(*) from MI_MAIN where DOC_ID=@p0", docId).ToString() == "0")
			{
				using (SqlConnection connection = server.Open("HNMI"))
				{
					SqlCommand command = new SqlCommand("insert into MI_MAIN (DOC_ID, PUB_ID, PUB_TITLE, DOC_TYPE, VERSION, SOURCE_FILENAME, PUB_DATABASE_PROD, SCHEMA_NAME, PDF_FORMAT, XML_SOURCE, SOURCE) values (@DOC_ID, @PUB_ID, 'Manual', 'default', 0, 'manual.pdf', 'Publications', 'default', 1, @XML_SOURCE, @SOURCE)", connection);
					command.Parameters.Add("@DOC_ID", SqlDbType.VarChar).Value = docId;
					command.Parameters.Add("@PUB_ID", SqlDbType.VarChar).Value = "PUB" + docId;
					command.Parameters.Add("@XML_SOURCE", SqlDbType.NText).Value = "<soapmessage xmlns:hn='http://www.lorriria.com/dallemex'><hn:metadatalist /><hn:publication_readers>all</hn:publication_readers></soapmessage>";
					command.Parameters.Add("@SOURCE", SqlDbType.Image).Value = new byte[] { 37, 80, 68, 70 };
					command.ExecuteNonQuery();
				}
			}
			Sql("insert into MI_QUEUE (DOC_ID, PRIORITY, PUB_DATE, PUB_ACTION, AUDIENCE, EFFECTIVE, STATUS, KT_SERVER, RETRY_FAILED) values (@p0, 0, @p1, @p2, @p6, 1, @p3, @p4, @p5)",
				docId, QueueDate, pubAction, status, (object)ktServer ?? DBNull.Value, retryFailed, audience);
		}

		string Status(string docId, string pubAction)
		{
			return (string)Sql("select STATUS from MI_QUEUE where DOC_ID=@p0 and PUB_ACTION=@p1", docId, pubAction);
		}

		static string Publisher(string name, string className, int retryLimit)
		{
			return string.Format("<Publisher Name='{0}' DatabaseType='Test' ClassName='DalleMex.Tests.{1}' AssemblyFile='DalleMex.Tests.dll' RetryLimit='{2}' RetryDelay='0'><ConstructionRules DefaultLinkHandler='link.aspx'>" +
				"<NativeResource Rule='r' /><NativeStartfile Rule='s' /><TransformedResource Rule='t' /><TransformedLinkInternal Rule='i' /><TransformedLinkExternal DefaultRule='e' />" +
				"<TransformedPopup Url='p.js' /><TransformedPng Url='png.js' /></ConstructionRules></Publisher>", name, className, retryLimit);
		}

		// Writes the services' configuration (a DallemexConfiguration file and the app.config naming it and
		// the mail pickup folder) and runs the timer work of HN_KTInputService or HN_KTOutputService in an
		// application domain set up with it. Returns the publisher calls made. With shipped, the configuration
		// is the services' shipped one on this test's folders and the SQL Server and SharePoint stand-ins.
		string Run(string service, string onError = "break", bool failingPublisher = false, int retryLimit = 1, int concurrentRequestsLimit = 4, bool shipped = false)
		{
			string publishers = Publisher("Ok", "RecordingPublisher", retryLimit) + (failingPublisher ? Publisher("Bad", "FailingPublisher", retryLimit) : "");
			string configuration = Path.Combine(dir, "DallemexConfiguration.xml");
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			if (shipped)
				File.WriteAllText(configuration, File.ReadAllText(Path.Combine(sites.Root, "DalleMex.KnowledgeTransformation.InputService", "DallemexConfiguration.xml")).Replace("/tmp/dallemex/kt", dir)
					.Replace("Data Source=127.0.0.1,14330;Initial Catalog=HNMI;User ID=sa;Password=x", server.ConnectionString("HNMI")).Replace("http://127.0.0.1:8080/", sites.BaseUrl)
					.Replace("\"mail/", "\"" + Path.Combine(bin, "mail/")).Replace("\"breadCrumb.xsl\"", "\"" + Path.Combine(bin, "breadCrumb.xsl") + "\""));
			else File.WriteAllText(configuration, string.Format(
				"<DallemexConfiguration><PublishingServer><KnowledgeTransformation ServiceInterval='60000' Timeout='60000' WorkDirectory='{0}/work' OutputDirectory='{0}/output' ConversionUrl='{0}/queue' RetryFailedLimit='3' ConcurrentRequestsLimit='{1}' />" +
				"<MasterIndex Connection='{2}' /><Smtp Server='localhost'><PublicationError From='kt@localhost' To='admin@localhost' DefinitionFile='{3}' /></Smtp>" +
				"<Publishers>{4}</Publishers><Transformers><Transformer Name='*' ClassName='*' OnError='{5}'><PublishUsing PublisherName='Ok' />{6}</Transformer></Transformers>" +
				"<Databases><Database Type='Test' Name='Publications' /></Databases></PublishingServer></DallemexConfiguration>",
				dir, concurrentRequestsLimit, server.ConnectionString("HNMI"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data/Transformation/PublicationError.xml"),
				publishers, onError, failingPublisher ? "<PublishUsing PublisherName='Bad' />" : ""));
			string appConfig = Path.Combine(dir, "app.config");
			File.WriteAllText(appConfig, "<configuration><appSettings><add key='HNConfigurationFile' value='" + configuration + "' /></appSettings>" +
				"<system.net><mailSettings><smtp deliveryMethod='SpecifiedPickupDirectory'><specifiedPickupDirectory pickupDirectoryLocation='" + Path.Combine(dir, "mail") + "' /></smtp></mailSettings></system.net></configuration>");
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = appConfig;
			AppDomain domain = AppDomain.CreateDomain(service, null, setup);
			try
			{
				domain.SetData("service", service);
				domain.DoCallBack(RunTimerWork);
				return (string)domain.GetData("calls") ?? "";
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		// What OnStart sets up behind its licence check, then one pass of the service's timer.
		static void RunTimerWork()
		{
			string service = (string)AppDomain.CurrentDomain.GetData("service");
			Type type = Assembly.Load(service).GetType(service == "HN_KTInputService"
				? "DalleMex.KnowledgeTransformation.InputService.HNKTInputService" : "DalleMex.KnowledgeTransformation.OutputService.HNKTOutputService");
			object instance = Activator.CreateInstance(type, true);
			HNConfigurationPublishingServer configuration = new HNConfigurationPublishingServer();
			Dictionary<string, HNTransformer> transformers = new Dictionary<string, HNTransformer>();
			transformers.Add("*", HNTransformer.LoadType(configuration.Transformers[0], configuration));
			Dictionary<string, object> fields = new Dictionary<string, object>();
			fields["configuration"] = configuration;
			fields["transformers"] = transformers;
			fields["workFolder"] = configuration.KnowledgeTransformation.WorkDirectory;
			fields["outputFolder"] = configuration.KnowledgeTransformation.OutputDirectory;
			fields["masterIndexConnectionString"] = configuration.MasterIndex.Connection;
			fields["requestsToProcessView"] = configuration.MasterIndex.RequestsToProcessView;
			fields["retryFailedLimit"] = configuration.KnowledgeTransformation.RetryFailedLimit;
			fields["concurrentRequestsLimit"] = configuration.KnowledgeTransformation.ConcurrentRequestsLimit;
			fields["conversionQueueFileSystem"] = new HNQueue(configuration.KnowledgeTransformation.ConversionUrl);
			fields["outputQueue"] = new HNQueue(configuration.KnowledgeTransformation.OutputDirectory);
			foreach (KeyValuePair<string, object> field in fields)
			{
				FieldInfo info = type.GetField(field.Key, BindingFlags.Instance | BindingFlags.NonPublic);
				if (info != null) info.SetValue(instance, field.Value);
			}
			type.GetMethod("timer_Elapsed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(instance, new object[] { null, null });
			((System.Timers.Timer)type.GetField("timer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(instance)).Stop();
		}

		// What the KT conversion service leaves for a request it has worked: its formats in the request folder,
		// their states in hnQueueInfo.xml and the request's status in the conversion queue.
		void Convert(string token, string status)
		{
			string folder = Path.Combine(dir, "queue", token);
			Directory.CreateDirectory(Path.Combine(folder, "pdf"));
			File.WriteAllText(Path.Combine(folder, "pdf", "manual.pdf"), "%PDF-1.4");
			File.WriteAllText(Path.Combine(folder, "hnQueueInfo.xml"), "<queueInfo><formats><format name='pdf' status='" + status + "' ticks='10' /></formats></queueInfo>");
			new HNQueue(Path.Combine(dir, "queue")).ChangeRequestStatus(token, status);
		}

		[Fact]
		public void InputServiceHandsAQueuedRequestToTheConversionAndOutputQueues()
		{
			Queue("DOC1", "Publish", "Pending", 0, null);
			Run("HN_KTInputService");

			Assert.Equal("In Progress", Status("DOC1", "Publish"));
			Assert.True(File.Exists(Path.Combine(dir, "queue", "DOC1_A1", "manual.pdf")));
			Assert.Equal("pending", new HNQueue(Path.Combine(dir, "queue")).GetRequestStatus("DOC1_A1").Status);
			Assert.True(File.Exists(Path.Combine(dir, "output", "DOC1_A1", "hnRequest.xml")));
			Assert.Equal("pending", new HNQueue(Path.Combine(dir, "output")).GetRequestStatus("DOC1_A1").Status);
		}

		[Fact]
		public void InputServiceQueuesARushRequestAtHighPriority()
		{
			Queue("DOC12", "Publish", "Pending", 0, null);
			Sql("update MI_QUEUE set PRIORITY=1 where DOC_ID='DOC12'");
			Run("HN_KTInputService");

			Assert.Equal("High", new HNQueue(Path.Combine(dir, "queue")).GetRequestPriority("DOC12_A1").ToString());
		}

		[Fact]
		public void OutputServicePublishesAConvertedRequestInTheMasterIndex()
		{
			Queue("DOC2", "Publish", "Pending", 0, null);
			Run("HN_KTInputService");
			Convert("DOC2_A1", "completed");
			string calls = Run("HN_KTOutputService");

			Assert.Equal("RecordingPublisher.Publish;RecordingPublisher.Finish(True);", calls);
			Assert.Equal("Completed", Status("DOC2", "Publish"));
			Assert.Equal("Published", Sql("select STATUS_APP from MI_MAIN where DOC_ID='DOC2'"));
			Assert.Equal("PDF", Sql("select TOPIC_TYPE from MI_PUB_INFO where DOC_ID='DOC2' and AUDIENCE='Approval'"));
			Assert.Equal("delete", new HNQueue(Path.Combine(dir, "output")).GetRequestStatus("DOC2_A1").Status);
		}

		[Fact]
		public void FailedConversionEndsInPublicationErrorAndAMail()
		{
			Queue("DOC3", "Publish", "Pending", 0, null);
			Run("HN_KTInputService");
			Convert("DOC3_A1", "failed");
			Run("HN_KTOutputService");

			Assert.Equal("Publication Error", Status("DOC3", "Publish"));
			string[] mails = Directory.GetFiles(Path.Combine(dir, "mail"));
			Assert.Single(mails);
			Assert.Contains("To: admin@localhost", File.ReadAllText(mails[0]));
		}

		[Fact]
		public void DeleteRequestRemovesThePublication()
		{
			// Published through the shipped SharePoint publishers, with the audience's mail after it.
			Queue("DOC4", "Publish", "Pending", 0, null, "Production");
			Sql("update MI_MAIN set FOLDER_PATH='http://dms.example/Docs/manual.pdf' where DOC_ID='DOC4'");
			Run("HN_KTInputService", shipped: true);
			Convert("DOC4_P1", "completed");
			Run("HN_KTOutputService", shipped: true);
			string folder = Path.Combine(sites.Data, "SharePoint", "Publications", "PUBDOC4");
			Assert.Equal("Completed", Status("DOC4", "Publish"));
			Assert.True(Directory.Exists(folder));
			string[] mails = Directory.GetFiles(Path.Combine(dir, "mail"));
			Assert.Single(mails);
			Assert.Contains("A publication has been published", File.ReadAllText(mails[0]));

			// The output service's next pass clears the published request from its queue.
			Run("HN_KTOutputService", shipped: true);
			Queue("DOC4", "Delete", "Pending", 0, null, "Production");
			Run("HN_KTInputService", shipped: true);
			Run("HN_KTOutputService", shipped: true);

			Assert.Equal("Completed", Status("DOC4", "Delete"));
			Assert.False(Directory.Exists(folder));
			Assert.Equal(false, Sql("select EFFECTIVE_PROD from MI_MAIN where DOC_ID='DOC4'"));
			Assert.Equal(0, System.Convert.ToInt32(Sql("select count(*) from MI_PUB_INFO where DOC_ID='DOC4'")));
		}

		[Fact]
		public void DocumentGoesThroughInputConversionAndOutputToPublished()
		{
			Queue("DOC13", "Publish", "Pending", 0, null);
			Sql("update MI_MAIN set SOURCE=@p0 where DOC_ID='DOC13'", File.ReadAllBytes(ConversionServiceFixture.MakePdf(Path.Combine(dir, "manual.pdf"), 2)));
			Run("HN_KTInputService");
			// the KT conversion service, started on the conversion queue, converts the request
			string status = null;
			using (ConversionServiceFixture conversion = new ConversionServiceFixture(Path.Combine(dir, "queue")))
				for (int i = 0; i < 600 && status != "completed" && status != "failed"; i++, System.Threading.Thread.Sleep(100))
					status = conversion.Queue.GetRequestStatus("DOC13_A1").Status;
			Assert.Equal("completed", status);
			Assert.Equal("RecordingPublisher.Publish;RecordingPublisher.Finish(True);", Run("HN_KTOutputService"));

			Assert.Equal("Completed", Status("DOC13", "Publish"));
			Assert.Equal("Published", Sql("select STATUS_APP from MI_MAIN where DOC_ID='DOC13'"));
			Assert.Equal(1, System.Convert.ToInt32(Sql("select count(*) from MI_PUBLISHED_INFO where DOC_ID='DOC13' and AUDIENCE='Approval'")));
		}

		[Fact]
		public void InputServiceKeepsToTheRetryAndConcurrencyLimits()
		{
			// A request that has failed as often as RetryFailedLimit allows is set to error, not run.
			Queue("DOC5", "Publish", "Pending", 3, null);
			// With as many requests in progress as ConcurrentRequestsLimit allows, nothing more is taken.
			Queue("DOC6", "Publish", "In Progress", 1, null);
			Queue("DOC7", "Publish", "Pending", 0, null);
			Run("HN_KTInputService", concurrentRequestsLimit: 2);
			Assert.Equal("Publication Error", Status("DOC5", "Publish"));
			Assert.Equal("Pending", Status("DOC7", "Publish"));
			Run("HN_KTInputService", concurrentRequestsLimit: 2);
			Assert.Equal("In Progress", Status("DOC7", "Publish"));
			Queue("DOC8", "Publish", "Pending", 0, null);
			Run("HN_KTInputService", concurrentRequestsLimit: 2);
			Assert.Equal("Pending", Status("DOC8", "Publish"));
			Assert.False(Directory.Exists(Path.Combine(dir, "queue", "DOC8_A1")));
		}

		[Theory]
		[InlineData("break", "Publication Error")]
		[InlineData("continue", "Completed with warnings")]
		public void OnErrorOfAFailingPublisherBreaksOrContinues(string onError, string status)
		{
			Queue("DOC9", "Publish", "Pending", 0, null);
			Run("HN_KTInputService");
			Convert("DOC9_A1", "completed");
			Run("HN_KTOutputService", onError, true);

			Assert.Equal(status, Status("DOC9", "Publish"));
		}

		[Fact]
		public void OnErrorRetryTriesAFailingPublisherAgainUpToItsRetryLimit()
		{
			Queue("DOC10", "Publish", "Pending", 0, null);
			Run("HN_KTInputService");
			Convert("DOC10_A1", "completed");
			Assert.Contains("FailingPublisher.Publish", Run("HN_KTOutputService", "retry", true, 2));
			Assert.Equal("Retry", Status("DOC10", "Publish"));

			// The next pass puts the request back to pending, the one after runs the due try.
			Run("HN_KTOutputService", "retry", true, 2);
			Assert.Equal("FailingPublisher.Publish;FailingPublisher.Finish(True);", Run("HN_KTOutputService", "retry", true, 2));
			Assert.Equal("Completed with warnings", Status("DOC10", "Publish"));
		}

		[Fact]
		public void OutputServiceLeavesARequestAssignedToAnotherMachine()
		{
			Queue("DOC11", "Publish", "Pending", 0, null);
			Run("HN_KTInputService");
			Sql("update MI_QUEUE set KT_SERVER='other-machine' where DOC_ID='DOC11'");
			Convert("DOC11_A1", "completed");
			Assert.Equal("", Run("HN_KTOutputService"));

			Assert.Equal("In Progress", Status("DOC11", "Publish"));
			Assert.False(Directory.Exists(Path.Combine(dir, "output", "DOC11_A1")));
			Assert.Null(new HNQueue(Path.Combine(dir, "output")).GetRequestStatus("DOC11_A1"));
		}

		[Fact]
		public void OutputQueueInfoWithNoPublisherTriesHasNoPendingPublishers()
		{
			HNOutputQueueInfo queueInfo = new HNOutputQueueInfo(dir);
			queueInfo.AddPublisher("Ok", "Publications");
			Assert.False(queueInfo.HasPendingPublishers);
		}

		[Fact]
		public void NativeTopicKeepsTheEncodingOfAUnicodeStartFile()
		{
			string startFile = Path.Combine(dir, "native", "index.htm");
			Directory.CreateDirectory(Path.GetDirectoryName(startFile));
			File.WriteAllText(startFile, "<html>Gr\u00f6\u00dfe \u4e2d</html>", System.Text.Encoding.Unicode);
			HNTopicNative topic = new HNTopicNative("T1", startFile, "", "index.htm", false, "Index", new HNFormat("native", "Native", ""));
			topic.ApplyConstructionRules(new HNConstructionRules(), false);

			Assert.Equal("<html>Gr\u00f6\u00dfe \u4e2d</html>", System.Text.Encoding.Unicode.GetString(topic.Attachment.Value));
		}
	}

	/// <summary>A publisher that records each call in its application domain's data.</summary>
	public class RecordingPublisher : HNPublisher
	{
		public RecordingPublisher(HNPublication publication) : base(publication) { }

		protected void Record(string call)
		{
			AppDomain.CurrentDomain.SetData("calls", (string)AppDomain.CurrentDomain.GetData("calls") + GetType().Name + "." + call + ";");
		}

		public override void Publish() { Record("Publish"); }
		public override void PublishTopics() { Record("PublishTopics"); }
		public override void PublishMeta() { Record("PublishMeta"); }
		public override void Delete() { Record("Delete"); }
		public override void DeleteTopics(StringCollection formats) { Record("DeleteTopics"); }
		public override void Finish(bool confirm) { Record("Finish(" + confirm + ")"); }
	}

	/// <summary>A publisher whose publishing fails.</summary>
	public class FailingPublisher : RecordingPublisher
	{
		public FailingPublisher(HNPublication publication) : base(publication) { }

		public override void Publish() { Record("Publish"); throw new Exception("publishing failed"); }
	}
}
