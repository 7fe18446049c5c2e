using System;
using System.IO;
using System.Xml;
using DalleMex.Common;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;
using DalleMex.Common.Utilities;
using DalleMex.Schema.Model;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace DalleMex.Tests
{
	/// <summary>
	/// DalleMex.Common and DalleMex.Schema.Model.
	/// </summary>
	public class CommonTests : IDisposable
	{
		readonly string root = Path.Combine(Path.GetTempPath(), "common-" + Guid.NewGuid().ToString("N"));

		string NewFolder(string name)
		{
			string folder = Path.Combine(root, name);
			Directory.CreateDirectory(folder);
			return folder;
		}

		public void Dispose()
		{
			if (Directory.Exists(root)) Directory.Delete(root, true);
		}

		// The configuration classes read the file named by AppSetting HNConfigurationFile, so each run
		// gets its own application domain with a configuration file that sets it.
		string[] RunWithConfigurationFile(string configurationFile, CrossAppDomainDelegate job)
		{
			string appConfig = Path.Combine(NewFolder("appconfig"), "app.config");
			File.WriteAllText(appConfig, "<configuration><appSettings><add key=\"HNConfigurationFile\" value=\"" + configurationFile + "\" /></appSettings></configuration>");
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = appConfig;
			AppDomain domain = AppDomain.CreateDomain("DalleMexConfiguration", null, setup);
			try
			{
				domain.DoCallBack(job);
				return (string[])domain.GetData("result");
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		static readonly string ConfigurationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data/Common/DallemexConfiguration.xml");

		static void ReadSections()
		{
			HNConfigurationPublishingServer server = new HNConfigurationPublishingServer();
			HNConfigurationConversions conversions = new HNConfigurationConversions();
			CfgConversion word = conversions.Conversions["Word"];
			CfgTask pdf = word.Tasks[0];
			AppDomain.CurrentDomain.SetData("result", new string[] {
				server.KnowledgeTransformation.OutputDirectory, server.KnowledgeTransformation.WaitForAllFormats.ToString(),
				server.MasterIndex.Connection, server.Smtp.PublicationError.To, server.Transformers[0].OnError,
				HNConfigurationPublishingServer.DefaultEventLogLevel.ToString(),
				conversions.WorkFolder, conversions.ConversionService.Interval.ToString(),
				conversions.ConversionService.ThreadSettings[HNRequestPriority.High].Size.ToString(),
				conversions.ConversionService.ThreadSettings[HNRequestPriority.Low].Size.ToString(),
				word.Extensions, pdf.OnError, pdf.Properties["tempFolder"], pdf.Properties["outputFile"], pdf.ClassName, pdf.AssemblyFile });
		}

		[Fact]
		public void PublishingServerAndConversionsReadTheirSectionsOfTheConfigurationFile()
		{
			string[] r = RunWithConfigurationFile(ConfigurationFile, ReadSections);
			Assert.Equal(new string[] {
				"output", "False", "Data Source=localhost;Initial Catalog=MI", "admin@example.org", "continue", "2",
				"queue", "1000", "2", "1",
				".doc,.docx", "stop", "tmp", "out.pdf", "DalleMex.Conversion.Pdf.HNPdfTask", "DalleMex.Conversion.Pdf.dll" }, r);
		}

		static void ReadBrokenSections()
		{
			string[] r = new string[2];
			try { new HNConfigurationPublishingServer(); } catch (ArgumentException e) { r[0] = e.Message; }
			try { new HNConfigurationConversions(); } catch (ArgumentException e) { r[1] = e.Message; }
			AppDomain.CurrentDomain.SetData("result", r);
		}

		[Fact]
		public void AMissingRequiredSettingIsReportedByName()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(ConfigurationFile);
			doc.SelectSingleNode("//KnowledgeTransformation").Attributes.RemoveNamedItem("ServiceInterval");
			doc.SelectSingleNode("//Conversions").Attributes.RemoveNamedItem("WorkDirectory");
			string file = Path.Combine(NewFolder("broken"), "DallemexConfiguration.xml");
			doc.Save(file);

			string[] r = RunWithConfigurationFile(file, ReadBrokenSections);
			Assert.Contains("knowledge transformation: @ServiceInterval", r[0]);
			Assert.Contains("conversions: @WorkDirectory", r[1]);
		}

		const string SchemaXml =
			"<HNS><description schemadescription=\"Manuals &amp; guides\" />" +
			"<structuralmanipulation><tableofcontents><frontmatter frontmattertopictitle=\"Preface\" />" +
			"<breaklevel><matcher type=\"style\" name=\"Heading 1\" /></breaklevel>" +
			"<breaklevel><matcher type=\"style\" name=\"Heading 2\" matchersubtractors=\"Appendix\" /></breaklevel>" +
			"</tableofcontents></structuralmanipulation>" +
			"<metadatamanagement><metadatamapping fieldname=\"Author\" fieldtype=\"string\" collectmultiplevalues=\"true\">" +
			"<matcher type=\"style\" name=\"Author\" /></metadatamapping></metadatamanagement></HNS>";

		[Fact]
		public void HNSchemaReadsAndWritesASchema()
		{
			HNSchema schema = HNSchema.LoadFromXml(SchemaXml);
			string written = schema.ToXmlString();
			HNSchema reloaded = HNSchema.LoadFromXml(written);

			Assert.Equal("Manuals & guides", reloaded.SchemaDescription.SchemaDescription);
			Assert.Equal("Preface", reloaded.FrontMatter.FrontMatterTopicTitle);
			Assert.Equal(2, reloaded.TableOfContents.Count);
			HNStyleMatcher level2 = (HNStyleMatcher)((HNBreakerLevel)reloaded.TableOfContents[1]).Matchers[0];
			Assert.Equal("Heading 2", level2.StyleName);
			Assert.Equal("Appendix", level2.SubStyle);
			HNMetaDataMapping author = (HNMetaDataMapping)reloaded.MetaDataMappings[0];
			Assert.Equal("Author", author.FieldName);
			Assert.True(author.CollectMultipleValues);
			Assert.Equal(written, reloaded.ToXmlString());
		}

		[Fact]
		public void HNQueueAddsHandsOutAndChangesARequestInAQueueFolder()
		{
			string folder = NewFolder("queue");
			using (HNQueue queue = new HNQueue(folder))
			{
				queue.AddRequest("low1", null, HNRequestPriority.Low);
				queue.AddRequest("high1", "Compound", HNRequestPriority.High);

				Assert.Equal("high1", queue.GetNextRequest());
				queue.ChangeRequestStatus("high1", "completed");
				HNQueue.RequestInfo info = queue.GetRequestStatus("high1");
				Assert.Equal("completed", info.Status);
				Assert.Equal("Compound", info.RequestType);
				Assert.Equal("Default", queue.GetRequestStatus("low1").RequestType);
			}
			// A second queue on the same folder sees the same file.
			HNQueue again = new HNQueue(folder);
			Assert.Equal("low1", again.GetNextRequest());
			Assert.Equal("inprogress", again.GetRequestStatus("low1").Status);
			Assert.Null(again.GetNextRequest());
		}

		[Fact]
		public void HNQueueServesHighThenMediumThenLowLeavesMultiToItsOwnCallAndRefusesADuplicate()
		{
			HNQueue queue = new HNQueue(NewFolder("lanes"));
			queue.AddRequest("multi", null, HNRequestPriority.Multi);
			queue.AddRequest("low", null, HNRequestPriority.Low);
			queue.AddRequest("medium", null, HNRequestPriority.Medium);
			queue.AddRequest("high", null, HNRequestPriority.High);

			Exception duplicate = Assert.ThrowsAny<Exception>(() => queue.AddRequest("low", null, HNRequestPriority.Low));
			Assert.Contains("Request already exists.", duplicate.Message);

			Assert.Equal("high", queue.GetNextRequest());
			Assert.Equal("medium", queue.GetNextRequest());
			Assert.Equal("low", queue.GetNextRequest());
			Assert.Null(queue.GetNextRequest());
			Assert.Equal("multi", queue.GetNextRequest(HNRequestPriority.Multi));
		}

		[Fact]
		public void ZipUtilitiesZipsAndUnzipsAFolderAndOverwritesOnlyWhenAsked()
		{
			string source = NewFolder("source");
			File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
			Directory.CreateDirectory(Path.Combine(source, "sub"));
			File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "beta");
			string zip = Path.Combine(NewFolder("zip"), "out.zip");
			ZipUtilities.Zip(source, zip, true);

			string target = NewFolder("target");
			File.WriteAllText(Path.Combine(target, "a.txt"), "kept");
			ZipUtilities.Unzip(zip, target, false);
			Assert.Equal("kept", File.ReadAllText(Path.Combine(target, "a.txt")));
			Assert.Equal("beta", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));

			ZipUtilities.Unzip(File.ReadAllBytes(zip), target, true);
			Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "a.txt")));
		}

		[Fact]
		public void ZipEPubStoresTheMimetypeUncompressed()
		{
			string book = NewFolder("book");
			File.WriteAllText(Path.Combine(book, "mimetype"), "application/epub+zip");
			File.WriteAllText(Path.Combine(book, "content.html"), "<html><body>text text text text</body></html>");
			string epub = Path.Combine(NewFolder("epub"), "book.epub");
			ZipUtilities.ZipEPub(book, epub);

			using (ZipFile zip = new ZipFile(epub))
			{
				Assert.Equal(CompressionMethod.Stored, zip.GetEntry("mimetype").CompressionMethod);
				Assert.Equal(CompressionMethod.Deflated, zip.GetEntry("content.html").CompressionMethod);
			}
		}

		[Fact]
		public void HNRequestSerializesAndDeserializes()
		{
			HNRequest request = new HNRequest();
			request.RequestType = "CompoundPdf";
			request.FilePath = "/in/manual.docx";
			request.Document.DocId = new HNString("doc-1");
			request.Document.Effective = new HNBoolean(true);
			request.Formats.Add(HNFormat.SourceFormat);
			request.Formats.Add(new HNFormat("pdf", "PDF", "pdf", 2, false, HNRevisionModes.Rejected, HNTopicTypes.Binary, "{request.FileNameWithoutExtension} (pdf)", ""));
			request.Readers.Add("alice");
			request.Readers.Add("bob");
			request.GlobalMetaData.Add("author", "Ann");
			request.GlobalMetaData.Add("title", "R&D <guide>");
			request.Schema = HNSchema.LoadFromXml(SchemaXml);
			string folder = NewFolder("request");
			request.Serialize(folder);

			HNRequest loaded = HNRequest.Deserialize(folder);
			Assert.False(loaded.IsNew);
			Assert.Equal(request.Token, loaded.Token);
			Assert.Equal("CompoundPdf", loaded.RequestType);
			Assert.Equal("manual", loaded.FileNameWithoutExtension);
			Assert.Equal("doc-1", loaded.Document.DocId.Value);
			Assert.True(loaded.Document.Effective.Value);
			Assert.True(loaded.Document.EffectiveAP.IsNull);
			Assert.Equal(2, loaded.Formats.Count);
			Assert.Equal("source", loaded.Formats[0].Name);
			Assert.False(loaded.Formats["pdf"].IsEnabled);
			Assert.Equal(HNRevisionModes.Reject, loaded.Formats["pdf"].RevisionMode);
			Assert.Equal(new[] { "alice", "bob" }, new[] { loaded.Readers[0], loaded.Readers[1] });
			Assert.Equal("Ann", loaded.GlobalMetaData["author"]);
			Assert.Equal("R&D <guide>", loaded.GlobalMetaData["title"]);
			Assert.Equal(request.Schema.ToXmlString(), loaded.Schema.ToXmlString());
		}

		[Fact]
		public void ADateFormatNotFollowedByTheBraceDoesNotHang()
		{
			string result = null;
			System.Threading.Thread worker = new System.Threading.Thread(() => result = new HNRequest().ToString("{date 'yyyy' }"));
			worker.IsBackground = true;
			worker.Start();
			Assert.True(worker.Join(5000));
			Assert.DoesNotContain("{date", result);
		}

		[Fact]
		public void ARequestFormatReplacesTheDefaultFormatOfTheSameNameInPlace()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(
				"<Requests><Default><Document />" +
				"<Formats><Format name='pdf' displayName='PDF' isEnabled='true' revisionMode='Accept' topicType='Binary' topicHeadingFormat='' xslt='' ticks='0' />" +
				"<Format name='source' displayName='Source' isEnabled='true' revisionMode='Accept' topicType='Binary' topicHeadingFormat='' xslt='' ticks='0' /></Formats></Default>" +
				"<Request><Document /><Formats><Format name='pdf' displayName='PDF' isEnabled='false' revisionMode='Show' topicType='Binary' topicHeadingFormat='' xslt='' ticks='0' /></Formats></Request></Requests>");

			HNRequest request = HNRequest.DeserializeFromXml(doc.SelectSingleNode("/Requests/Request"), doc.SelectSingleNode("/Requests/Default"));
			Assert.Equal(2, request.Formats.Count);
			Assert.Equal("pdf", request.Formats[0].Name);
			Assert.False(request.Formats[0].IsEnabled);
			Assert.Equal(HNRevisionModes.Show, request.Formats[0].RevisionMode);
			Assert.True(request.Formats["source"].IsEnabled);
		}

		[Fact]
		public void EachRevisionModeSurvivesAFormatsWriteAndLoad()
		{
			Assert.Equal(HNRevisionModes.Accept, new HNFormat().RevisionMode);

			foreach (HNRevisionModes mode in new[] { HNRevisionModes.Accept, HNRevisionModes.Reject, HNRevisionModes.Show })
			{
				HNFormat format = new HNFormat("pdf", "PDF", "pdf", 1, true, mode, HNTopicTypes.Native, "", "");
				System.Text.StringBuilder xml = new System.Text.StringBuilder();
				using (XmlTextWriter writer = new HNXmlTextWriter(xml))
				{
					format.WriteXml(writer);
				}
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xml.ToString());
				HNFormat loaded = HNFormat.LoadFromXml(doc.DocumentElement);
				Assert.Equal(mode, loaded.RevisionMode);
				Assert.Equal(HNTopicTypes.Native, loaded.TopicType);
			}
		}
	}
}
