using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using DalleMex.Common;
using DalleMex.Common.Transformation;
using DalleMex.Taxonomy.Data;
using DalleMex.Transformation;
using Xunit;

namespace DalleMex.Tests
{
	/// <summary>
	/// The SharePoint publishers (DalleMex.Publisher) as the KT output stage loads them from the services' shipped
	/// configuration, against the SharePoint stand-in that run-sites serves (the taxonomy of the SharepointWS
	/// publisher in HNHDS on the SQL Server stand-in).
	/// </summary>
	public class PublisherTests : IClassFixture<SitesFixture>, IClassFixture<SqlServerFixture>, IDisposable
	{
		readonly SitesFixture sites;
		readonly SqlServerFixture sql;
		readonly string dir = Path.Combine(Path.GetTempPath(), "pub-" + Guid.NewGuid().ToString("N"));
		readonly string site;

		public PublisherTests(SitesFixture sites, SqlServerFixture sql)
		{
			this.sites = sites;
			this.sql = sql;
			site = Path.Combine(sites.Data, "SharePoint");
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		static string Unid(int i)
		{
			return i.ToString("X8") + "0000000000000000000000000000000".Substring(0, 24);
		}

		// A converted request as the output queue holds it: hypertext topics (the first with an index entry), the
		// PDF and the source, the publication's metadata and the DMS list fields (metadatalist of the XML source).
		string Request(string pubId, int[] topics, string metaDataList = "", params HNMetaData[] metaData)
		{
			string folder = Path.Combine(dir, pubId + "_" + Guid.NewGuid().ToString("N").Substring(0, 6));
			foreach (string format in new[] { "hnxml", "prehnxml", "hypertext", "pdf", "source" })
				Directory.CreateDirectory(Path.Combine(folder, format));
			for (int i = 0; i < topics.Length; i++)
			{
				File.WriteAllText(Path.Combine(folder, "hnxml", Unid(topics[i]) + ".xml"), string.Format(
					"<topic seqNum='{0}' type='topic' heading='Topic {1}' revheading='' level='1' multiNum='{0}' parentUnid='' childSize='0' isEmpty='0'>{2}</topic>",
					i + 1, topics[i], i == 0 ? "<index value='Safety' />" : ""));
				File.WriteAllText(Path.Combine(folder, "hypertext", Unid(topics[i]) + ".htm"), "<style type=\"text/css\">p{}</style><div class=\"hn_content\"><p>Topic " + topics[i] + "</p></div>");
			}
			File.WriteAllText(Path.Combine(folder, "pdf", "Manual.pdf"), "%PDF-1.4");
			File.WriteAllText(Path.Combine(folder, "source", "Manual.docx"), "source");

			HNRequest request = new HNRequest(pubId);
			request.FilePath = Path.Combine(folder, "Manual.docx");
			request.Document.DocId = "DOC" + pubId;
			request.Document.PubId = pubId;
			request.Document.PubTitle = "Manual " + pubId;
			request.Document.DocumentTitle = "Manual";
			request.Document.Audience = "Production";
			request.Document.PubAction = "Publish";
			request.Document.PubDatabaseProd = "Publications";
			request.Document.FolderPath = "http://dms.example/Docs/Manual.docx";
			request.Document.ReferenceDms = "http://dms.example/Docs/Manual.docx";
			request.Document.XmlSource = "<soapmessage xmlns:hn='http://www.lorriria.com/dallemex'><hn:metadatalist>" + metaDataList + "</hn:metadatalist></soapmessage>";
			request.PublicationMetaData.AddRange(metaData);
			request.Formats.Add(HNFormat.HypertextFormat);
			request.Formats.Add(HNFormat.PdfFormat);
			request.Formats.Add(HNFormat.SourceFormat);
			request.Serialize(folder);
			return folder;
		}

		// Runs the named publisher of the shipped configuration (pointed at the stand-in; edit changes it further)
		// on the request as the output stage does, in an application domain set up with that configuration.
		void Run(string folder, string publisher, bool delete = false, Func<string, string> edit = null)
		{
			string configuration = File.ReadAllText(Path.Combine(sites.Root, "DalleMex.KnowledgeTransformation.InputService", "DallemexConfiguration.xml"))
				.Replace("http://127.0.0.1:8080/", sites.BaseUrl).Replace("\"breadCrumb.xsl\"", "\"" + Path.Combine(sites.Root, "DalleMex.Publisher", "breadCrumb.xsl") + "\"");
			File.WriteAllText(Path.Combine(dir, "DallemexConfiguration.xml"), edit == null ? configuration : edit(configuration));
			File.WriteAllText(Path.Combine(dir, "app.config"), "<configuration><appSettings><add key='HNConfigurationFile' value='" + Path.Combine(dir, "DallemexConfiguration.xml") + "' /></appSettings></configuration>");
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = Path.Combine(dir, "app.config");
			AppDomain domain = AppDomain.CreateDomain("publisher", null, setup);
			try
			{
				domain.SetData("folder", folder);
				domain.SetData("publisher", publisher);
				domain.SetData("delete", delete);
				domain.DoCallBack(RunPublisher);
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		static void RunPublisher()
		{
			AppDomain domain = AppDomain.CurrentDomain;
			HNConfigurationPublishingServer configuration = new HNConfigurationPublishingServer();
			HNAssembler assembler = new HNAssembler(HNRequest.Deserialize((string)domain.GetData("folder")), configuration);
			assembler.Assemble();
			foreach (DalleMex.Common.Configuration.PublishingServer.HNPublisher cfgPublisher in configuration.Transformers[0].PublishUsing)
			{
				if (cfgPublisher.Name != (string)domain.GetData("publisher")) continue;
				assembler.Publication.ApplySettings(cfgPublisher, true);
				HNPublisher publisher = HNPublisher.LoadType(assembler.Publication, cfgPublisher);
				try
				{
					if ((bool)domain.GetData("delete")) publisher.Delete(); else publisher.Publish();
				}
				catch (Exception exc)
				{
					throw new Exception(exc.ToString());
				}
			}
		}

		// The stand-in's record of a library item: its field values by name (null if there is no such item).
		Dictionary<string, string> Item(string library, string fileRef)
		{
			XmlDocument list = new XmlDocument();
			list.Load(Path.Combine(site, library, "_list.xml"));
			XmlElement item = (XmlElement)list.SelectSingleNode("/List/Items/Item[@FileRef='" + fileRef + "']");
			if (item == null) return null;
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (XmlElement field in item.SelectNodes("Field"))
				fields[field.GetAttribute("Name")] = field.InnerText;
			return fields;
		}

		void AddColumns(string library, string columns)
		{
			string file = Path.Combine(site, library, "_list.xml");
			File.WriteAllText(file, File.ReadAllText(file).Replace("</Fields>", columns + "</Fields>"));
		}

		[Fact]
		public void PublicationLandsInTheLibraryAndRepublishingReplacesItsTopics()
		{
			Run(Request("PUB1", new[] { 1, 2 }), "SharepointWS");

			string pub = Path.Combine(site, "Publications", "PUB1");
			Assert.Equal("Manual PUB1", Item("Publications", "PUB1")["PublicationFolderTitle"]);
			Assert.Equal("0x012000A1B2C3D4E5F60718293A4B5C6D7E8F90", Item("Publications", "PUB1")["ContentTypeId"]);
			Dictionary<string, string> page = Item("Publications", "PUB1/" + Unid(1) + "/topic.aspx");
			Assert.Equal("Topic 1", page["Title"]);
			Assert.Equal("<div class=\"hn_content\"><p>Topic 1</p></div>", page["TRANSFORMED"]);
			Assert.Equal("True", page["PUB_START"]);
			Assert.Equal("False", Item("Publications", "PUB1/" + Unid(2) + "/topic.aspx")["PUB_START"]);
			// the contact is the configured account, user 2 of the site
			Assert.Contains("<mso:PublishingContact msdt:dt=\"string\">2</mso:PublishingContact>", File.ReadAllText(Path.Combine(pub, Unid(1), "topic.aspx")));
			XmlDocument toc = new XmlDocument();
			toc.Load(Path.Combine(pub, Unid(2), "pubTOC.xml"));
			Assert.Equal(Unid(2), toc.DocumentElement.GetAttribute("selectedTopicId"));
			// the two topics, the PDF and the source
			Assert.Equal(4, toc.SelectNodes("/TopicCollection/Topic").Count);
			Assert.Equal(Unid(1), ((XmlElement)toc.SelectSingleNode("//IndexEntry[@value='safety']/Topic")).GetAttribute("topicId"));

			// the PDF: its own topic folder with a page, the file under the document title and the TOC
			string pdfFolder = Path.GetFileName(Path.GetDirectoryName(Directory.GetFiles(pub, "Manual.pdf", SearchOption.AllDirectories)[0]));
			Assert.Equal("PDF", Item("Publications", "PUB1/" + pdfFolder + "/Manual.pdf")["TOPIC_TYPE"]);
			Assert.True(File.Exists(Path.Combine(pub, pdfFolder, "topic.aspx")));
			Assert.True(File.Exists(Path.Combine(pub, pdfFolder, "pubTOC.xml")));
			Assert.Contains("<xsl:variable name=\"selectedPubId\">PUB1</xsl:variable>", File.ReadAllText(Path.Combine(pub, "breadCrumb.xsl")));
			XmlDocument index = new XmlDocument();
			index.Load(Path.Combine(site, "Publications", "indexDB.xml"));
			Assert.Equal("/SharePoint/Publications/PUB1/" + Unid(1) + "/topic.aspx", ((XmlElement)index.SelectSingleNode("/index/indexentry[@value='Safety']/topic")).GetAttribute("pub_url"));

			Run(Request("PUB1", new[] { 1, 3 }), "SharepointWS");
			Assert.False(Directory.Exists(Path.Combine(pub, Unid(2))));
			Assert.Null(Item("Publications", "PUB1/" + Unid(2) + "/topic.aspx"));
			Assert.True(File.Exists(Path.Combine(pub, Unid(3), "topic.aspx")));
		}

		[Fact]
		public void DeleteRemovesThePublicationFolder()
		{
			string request = Request("PUB2", new[] { 1 });
			Run(request, "SharepointWS");
			Assert.True(Directory.Exists(Path.Combine(site, "Publications", "PUB2")));

			Run(request, "SharepointWS", true);
			Assert.False(Directory.Exists(Path.Combine(site, "Publications", "PUB2")));
			Assert.Null(Item("Publications", "PUB2"));
			Assert.Null(Item("Publications", "PUB2/" + Unid(1) + "/topic.aspx"));
		}

		[Fact]
		public void AnIndexFileThatCannotBeReadFailsThePublishAndIsKept()
		{
			string index = Path.Combine(site, "Publications", "indexDB.xml");
			string stored = File.ReadAllText(index);
			File.WriteAllText(index, "<index><indexentry value='Safety'>");
			try
			{
				Assert.ThrowsAny<Exception>(() => Run(Request("PUB11", new[] { 1 }), "SharepointWS"));
				Assert.Equal("<index><indexentry value='Safety'>", File.ReadAllText(index));
			}
			finally
			{
				File.WriteAllText(index, stored);
			}
		}

		// The request of Request, linked to the taxonomy's menu levels (the DMS's menu data, "structure:level;...").
		string Linked(string pubId, string menuData)
		{
			string folder = Request(pubId, new[] { 1 });
			HNRequest request = HNRequest.Deserialize(folder);
			request.Document.VtmData = menuData;
			request.Serialize(folder);
			return folder;
		}

		// The publication links under a menu level of the library's taxonomyDB.xml: pub_id, pubUrl and title.
		List<string> Links(string level)
		{
			XmlDocument taxonomy = new XmlDocument();
			taxonomy.Load(Path.Combine(site, "Publications", "taxonomyDB.xml"));
			List<string> links = new List<string>();
			foreach (XmlElement link in taxonomy.SelectNodes("//Element[@id='" + level + "']/Publications/Publication"))
				links.Add(link.GetAttribute("pub_id") + " " + link.GetAttribute("pubUrl") + " " + link.InnerText);
			return links;
		}

		[Fact]
		public void TaxonomyLinksFollowThePublicationsMenuDataOnPublishAndDelete()
		{
			// a structure with two menu levels in HNHDS
			VtdDatabase vtd = new VtdDatabase(sql.ConnectionString("HNHDS"));
			vtd.Load();
			VtdStructure structure = new VtdStructure("en");
			structure.Id = "S7";
			vtd.Structures.Add(structure);
			VtdElement pumps = new VtdElement("en"), valves = new VtdElement("en");
			pumps.Id = "E7";
			valves.Id = "E8";
			structure.Elements.Add(pumps);
			structure.Elements.Add(valves);
			vtd.Save();
			// VtdEnabled turned on as the README tells, against this stand-in's HNHDS
			Func<string, string> vtdOn = c => c.Replace("VtdEnabled=\"false\"", "VtdEnabled=\"true\"").Replace("127.0.0.1,14330", "127.0.0.1," + sql.Port);

			string pub7 = Linked("PUB7", "S7:E7");
			Run(pub7, "SharepointWS", false, vtdOn);
			Run(Linked("PUB8", "S7:E7;S7:E8;"), "SharepointWS", false, vtdOn);
			string url = "/SharePoint/Publications/{0}/" + Unid(1) + "/topic.aspx";
			Assert.Equal(new[] { "PUB7 " + string.Format(url, "PUB7") + " Manual PUB7", "PUB8 " + string.Format(url, "PUB8") + " Manual PUB8" }, Links("E7"));
			Assert.Equal(new[] { "PUB8 " + string.Format(url, "PUB8") + " Manual PUB8" }, Links("E8"));

			// deleting PUB7 drops its link and keeps PUB8's
			Run(pub7, "SharepointWS", true, vtdOn);
			Assert.Equal(new[] { "PUB8 " + string.Format(url, "PUB8") + " Manual PUB8" }, Links("E7"));
			Assert.Equal(new[] { "PUB8 " + string.Format(url, "PUB8") + " Manual PUB8" }, Links("E8"));
		}

		const string ListFields = "<hn:metadata name='_hnlistfields' seqnum='1' type='Text'>&lt;Fields&gt;" +
			"&lt;Field Name=\"Department\" DisplayName=\"Department\" Type=\"Text\" /&gt;&lt;Field Name=\"Rating\" DisplayName=\"Rating\" Type=\"RatingType\" /&gt;" +
			"&lt;Field Name=\"Region\" DisplayName=\"Region\" Type=\"RegionType\" /&gt;&lt;Field Name=\"Code\" DisplayName=\"Code\" Type=\"CodeType\" Required=\"TRUE\" /&gt;" +
			"&lt;Field Name=\"Author\" DisplayName=\"Author\" Type=\"User\" /&gt;&lt;/Fields&gt;</hn:metadata>";

		static string Meta(string name, string value)
		{
			return "<hn:metadata name='" + name + "' seqnum='1' type='Text'>" + value + "</hn:metadata>";
		}

		[Fact]
		public void ShadowPublisherUploadsSourceAndPdfWithTheirFields()
		{
			Run(Request("PUB3", new int[0], ListFields + Meta("department", "Sales") + Meta("_uiversionstring", "2.1")), "SharepointShadow");

			foreach (string file in new[] { "Manual_.pdf", "Manual_.docx" })
			{
				Assert.True(File.Exists(Path.Combine(site, "Shadow", file)));
				Dictionary<string, string> fields = Item("Shadow", file);
				Assert.Equal("Manual PUB3", fields["Title"]);
				Assert.Equal("True", fields["Published"]);
				Assert.Equal("Sales", fields["Department"]);
				Assert.Equal("2.1", fields["_UIVersionString"]);
			}
			Assert.Equal("%PDF-1.4", File.ReadAllText(Path.Combine(site, "Shadow", "Manual_.pdf")));
		}

		[Fact]
		public void ShadowFieldsAreTypedByTheListAndExcludedOrUnknownOnesLeftOut()
		{
			// Rating's type is a configured custom field type (sent as text); Region's type is unknown and left out,
			// Code's too but it is required; author is one of the excluded fields.
			Run(Request("PUB4", new int[0], ListFields + Meta("rating", "5") + Meta("region", "North") + Meta("code", "X1") + Meta("author", "someone")),
				"SharepointShadow", false, c => c.Replace("ShadowFolderPath=\"Shadow\"", "ShadowFolderPath=\"Shadow\" CustomFields=\"RatingType\""));

			Dictionary<string, string> fields = Item("Shadow", "Manual_.pdf");
			Assert.Equal("5", fields["Rating"]);
			Assert.False(fields.ContainsKey("Region"));
			Assert.Equal("X1", fields["Code"]);
			Assert.False(fields.ContainsKey("Author"));
		}

		[Fact]
		public void AnIndexTermWithAnApostropheOrAmpersandKeepsTheTocWellFormed()
		{
			string folder = Request("PUB10", new[] { 1 });
			string hnxml = Path.Combine(folder, "hnxml", Unid(1) + ".xml");
			File.WriteAllText(hnxml, File.ReadAllText(hnxml).Replace("value='Safety'", "value=\"O'Ring &amp; Seal\""));
			Run(folder, "SharepointWS");

			XmlDocument toc = new XmlDocument();
			toc.Load(Path.Combine(site, "Publications", "PUB10", Unid(1), "pubTOC.xml"));
			Assert.Equal(Unid(1), ((XmlElement)toc.SelectSingleNode("//IndexEntry[@value=\"o'ring & seal\"]/Topic")).GetAttribute("topicId"));
		}

		[Fact]
		public void FieldValuesFollowTheColumnTypeAndDatesTheConfiguredCultureAndPattern()
		{
			AddColumns("Publications", "<Field Name='REVIEW_DATE' Type='DateTime' /><Field Name='CHECK_DATE' Type='DateTime' /><Field Name='KEYWORDS' Type='Lookup' /><Field Name='PAGES' Type='Float' />");
			Run(Request("PUB5", new[] { 1 }, "", new HNMetaData("REVIEW_DATE", 1, "Text", "31.12.2020 10:20:30"), new HNMetaData("CHECK_DATE", 1, "Text", "someday"),
				new HNMetaData("KEYWORDS", 1, "Text", "1;#Pumps;#2;#Valves"), new HNMetaData("PAGES", 1, "Text", "12.5")), "SharepointWS");

			Dictionary<string, string> page = Item("Publications", "PUB5/" + Unid(1) + "/topic.aspx");
			Assert.Equal("2020-12-31T10:20:30Z", page["REVIEW_DATE"]);
			// a date read in neither way is written as the latest date
			Assert.Equal("9999-12-31T23:59:59Z", page["CHECK_DATE"]);
			Assert.Equal("Pumps,Valves", page["KEYWORDS"]);
			Assert.Equal("12.5", page["PAGES"]);
		}

		[Fact]
		public void AnUnknownPageContactAccountFallsBackToUserOne()
		{
			Run(Request("PUB6", new[] { 1 }), "SharepointWS", false, c => c.Replace("PageContactAccount=\"DALLEMEX\\publisher\" PageContentType", "PageContactAccount=\"nobody\" PageContentType"));

			Assert.Contains("<mso:PublishingContact msdt:dt=\"string\">1</mso:PublishingContact>", File.ReadAllText(Path.Combine(site, "Publications", "PUB6", Unid(1), "topic.aspx")));
		}
	}
}
