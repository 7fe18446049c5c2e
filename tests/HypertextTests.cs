using System;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Xml;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;
using DalleMex.Conversion;
using DalleMex.Conversion.Hypertext;
using DalleMex.Conversion.Hypertext.DocXParser;
using DalleMex.Conversion.Hypertext.Parser.AttributeTypes;
using DalleMex.Schema.Model;
using Xunit;

namespace DalleMex.Tests
{
	/// <summary>
	/// The hypertext conversion: the DOCX parser (DalleMex.Conversion.Hypertext.DocXParser) on the hnxml object model
	/// (DalleMex.Conversion.Hypertext.Parser).
	/// </summary>
	public class HypertextTests
	{
		const string W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

		/// <summary>
		/// A minimal Word package: body paragraphs given as WordprocessingML, the styles
		/// "heading 1"/"heading 2", the default table style and, when asked, a numbering part with one decimal list.
		/// </summary>
		internal static string MakeDocx(string folder, string name, string body)
		{
			Directory.CreateDirectory(folder);
			string path = Path.Combine(folder, name);
			string rels = "<Relationships xmlns='http://schemas.openxmlformats.org/package/2006/relationships'>"
				+ "<Relationship Id='rId1' Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles' Target='styles.xml'/>"
				+ "<Relationship Id='rId2' Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/numbering' Target='numbering.xml'/></Relationships>";
			string heading = "<w:style w:type='paragraph' w:styleId='Heading{0}'><w:name w:val='heading {0}'/><w:basedOn w:val='Normal'/><w:rPr><w:b/><w:sz w:val='32'/></w:rPr></w:style>";
			string styles = "<w:styles xmlns:w='" + W + "'><w:docDefaults><w:rPrDefault><w:rPr><w:sz w:val='22'/></w:rPr></w:rPrDefault></w:docDefaults>"
				+ "<w:style w:type='paragraph' w:default='1' w:styleId='Normal'><w:name w:val='Normal'/></w:style>"
				+ "<w:style w:type='table' w:default='1' w:styleId='TableNormal'><w:name w:val='Normal Table'/></w:style>"
				+ string.Format(heading, 1) + string.Format(heading, 2) + "</w:styles>";
			string numbering = "<w:numbering xmlns:w='" + W + "'><w:abstractNum w:abstractNumId='0'><w:lvl w:ilvl='0'><w:start w:val='1'/>"
				+ "<w:numFmt w:val='decimal'/><w:lvlText w:val='%1.'/><w:pPr><w:ind w:left='720' w:hanging='360'/></w:pPr></w:lvl></w:abstractNum>"
				+ "<w:num w:numId='1'><w:abstractNumId w:val='0'/></w:num></w:numbering>";
			using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
			{
				Add(zip, "[Content_Types].xml", "<Types xmlns='http://schemas.openxmlformats.org/package/2006/content-types'>"
					+ "<Default Extension='rels' ContentType='application/vnd.openxmlformats-package.relationships+xml'/>"
					+ "<Default Extension='xml' ContentType='application/xml'/></Types>");
				Add(zip, "_rels/.rels", "<Relationships xmlns='http://schemas.openxmlformats.org/package/2006/relationships'>"
					+ "<Relationship Id='rId1' Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument' Target='word/document.xml'/></Relationships>");
				Add(zip, "word/document.xml", "<w:document xmlns:w='" + W + "' xmlns:r='http://schemas.openxmlformats.org/officeDocument/2006/relationships'><w:body>"
					+ body + "</w:body></w:document>");
				Add(zip, "word/_rels/document.xml.rels", rels);
				Add(zip, "word/styles.xml", styles);
				Add(zip, "word/numbering.xml", numbering);
			}
			return path;
		}

		static void Add(ZipArchive zip, string name, string text)
		{
			using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
				writer.Write(text);
		}

		internal static string P(string text, string style = null)
		{
			return "<w:p>" + (style == null ? "" : "<w:pPr><w:pStyle w:val='" + style + "'/></w:pPr>") + "<w:r><w:t>" + text + "</w:t></w:r></w:p>";
		}

		internal static HNSchema Schema(int levels)
		{
			StringBuilder toc = new StringBuilder();
			for (int i = 1; i <= levels; i++)
				toc.AppendFormat("<breaklevel><matcher type='style' name='heading {0}' matchersubtractors=''/></breaklevel>", i);
			return HNSchema.LoadFromXml("<schema><structuralmanipulation><tableofcontents><frontmatter frontmattertopictitle='Introduction'/>" + toc + "</tableofcontents></structuralmanipulation></schema>");
		}

		static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "hypertext-" + Guid.NewGuid().ToString("n"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>
		/// Parses the package the way HNCreateHnxmlTask does and returns the written topics,
		/// ordered by their sequence number.
		/// </summary>
		static XmlElement[] Parse(string docx, HNSchema schema, string output, int paraMaxSize)
		{
			DocXDocument document = new DocXDocument(docx);
			document.Schema = schema;
			document.OutputDirectory = output;
			document.TempDirectory = Path.Combine(Path.GetDirectoryName(output), "temp");
			document.ParaMaxSize = paraMaxSize;
			document.CreateTransformed(false);
			document.Close();

			string[] files = Directory.GetFiles(output, "*.xml");
			XmlElement[] topics = new XmlElement[files.Length];
			for (int i = 0; i < files.Length; i++)
			{
				XmlDocument xml = new XmlDocument();
				xml.Load(files[i]);
				topics[i] = xml.DocumentElement;
				Assert.Equal(Path.GetFileNameWithoutExtension(files[i]), topics[i].GetAttribute("unid"));
			}
			Array.Sort(topics, (a, b) => int.Parse(a.GetAttribute("seqNum")).CompareTo(int.Parse(b.GetAttribute("seqNum"))));
			return topics;
		}

		[Fact]
		public void DocxIsSplitIntoHnxmlTopicsAtItsHeadings()
		{
			string folder = NewFolder();
			string docx = MakeDocx(folder, "manual.docx",
				P("First", "Heading1")
				+ "<w:p><w:bookmarkStart w:id='0' w:name='target'/><w:r><w:t>Text one</w:t></w:r><w:bookmarkEnd w:id='0'/></w:p>"
				+ P("Second", "Heading1")
				+ "<w:p><w:hyperlink w:anchor='target'><w:r><w:t>see first</w:t></w:r></w:hyperlink></w:p>");

			XmlElement[] topics = Parse(docx, Schema(1), Path.Combine(folder, "hnxml"), 0);

			Assert.Equal(2, topics.Length);
			Assert.Equal("First", topics[0].GetAttribute("heading"));
			Assert.Equal("Second", topics[1].GetAttribute("heading"));
			Assert.Equal("1", topics[0].GetAttribute("multiNum"));
			Assert.Equal("2", topics[1].GetAttribute("multiNum"));
			Assert.Equal("", topics[1].GetAttribute("parentUnid"));
			Assert.Equal("Text one", topics[0].SelectSingleNode("content/para[2]").InnerText);
			// the bookmark is listed on its topic, and the link to it points at that topic
			Assert.NotNull(topics[0].SelectSingleNode("bookmarks/bookmark[@name='target']"));
			XmlElement link = (XmlElement)topics[1].SelectSingleNode("content//link");
			Assert.Equal("internal", link.GetAttribute("type"));
			Assert.Equal(topics[0].GetAttribute("unid"), link.GetAttribute("ref"));
			Assert.Equal("target", link.GetAttribute("bookmark"));
			Assert.True(File.Exists(Path.Combine(folder, "hnxml", "search", "topic2_search.txt")));
		}

		[Fact]
		public void ReaderNamesAreWrittenAsWellFormedXml()
		{
			var readers = new DalleMex.Conversion.Hypertext.Parser.HnReadersElement();
			readers.ReaderList.Add("R&D <team>");
			XmlDocument xml = new XmlDocument();
			xml.LoadXml(readers.ToHnXml(""));
			Assert.Equal("R&D <team>", xml.DocumentElement.InnerText);
		}

		[Fact]
		public void LowerHeadingsBecomeSubtopicsAndEverythingBeforeTheFirstHeadingIsFrontMatter()
		{
			string folder = NewFolder();
			string docx = MakeDocx(folder, "levels.docx",
				P("Preface") + P("One", "Heading1") + P("One text") + P("One A", "Heading2") + P("A text") + P("Two", "Heading1") + P("Two text"));

			XmlElement[] topics = Parse(docx, Schema(2), Path.Combine(folder, "hnxml"), 0);

			Assert.Equal(4, topics.Length);
			Assert.Equal("FrontMatter", topics[0].GetAttribute("type"));
			Assert.Equal("Introduction", topics[0].GetAttribute("heading"));
			Assert.Equal("One A", topics[2].GetAttribute("heading"));
			Assert.Equal("2.1", topics[2].GetAttribute("multiNum"));
			Assert.Equal("2", topics[2].GetAttribute("level"));
			Assert.Equal(topics[1].GetAttribute("unid"), topics[2].GetAttribute("parentUnid"));
			Assert.Equal("1", topics[1].GetAttribute("childSize"));
			Assert.Equal("3", topics[3].GetAttribute("multiNum"));
			Assert.Equal("Two text", topics[3].SelectSingleNode("content/para[2]").InnerText);
		}

		[Fact]
		public void WithoutMatchingHeadingsTheParagraphLimitSplitsTheText()
		{
			string folder = NewFolder();
			string docx = MakeDocx(folder, "long.docx", P("Alpha") + P("Beta") + P("Gamma") + P("Delta") + P("Epsilon"));

			XmlElement[] topics = Parse(docx, Schema(1), Path.Combine(folder, "hnxml"), 2);

			// the front matter holds the first two paragraphs, each later pair opens a topic named after its first paragraph
			Assert.Equal(3, topics.Length);
			Assert.Equal("Alpha", topics[0].GetAttribute("heading"));
			Assert.Equal(2, topics[0].SelectNodes("content/para").Count);
			Assert.Equal("Gamma", topics[1].GetAttribute("heading"));
			Assert.Equal("Epsilon", topics[2].GetAttribute("heading"));
		}

		[Fact]
		public void ListsAndTablesBecomeListAndTableElements()
		{
			string folder = NewFolder();
			string item = "<w:p><w:pPr><w:numPr><w:ilvl w:val='0'/><w:numId w:val='1'/></w:numPr></w:pPr><w:r><w:t>{0}</w:t></w:r></w:p>";
			string cell = "<w:tc><w:tcPr><w:tcW w:w='2000' w:type='dxa'/></w:tcPr>{0}</w:tc>";
			string docx = MakeDocx(folder, "blocks.docx",
				P("Blocks", "Heading1") + string.Format(item, "first") + string.Format(item, "second")
				+ "<w:tbl><w:tblPr><w:tblW w:w='4000' w:type='dxa'/></w:tblPr><w:tblGrid><w:gridCol w:w='2000'/><w:gridCol w:w='2000'/></w:tblGrid>"
				+ "<w:tr>" + string.Format(cell, P("a")) + string.Format(cell, P("b")) + "</w:tr></w:tbl>");

			XmlElement topic = Parse(docx, Schema(1), Path.Combine(folder, "hnxml"), 0)[0];

			XmlNodeList items = topic.SelectNodes("content/list/item");
			Assert.Equal(2, items.Count);
			Assert.Equal("2.", ((XmlElement)items[1].SelectSingleNode("bullet")).GetAttribute("text"));
			Assert.Equal("second", items[1].InnerText);
			Assert.Equal(2, topic.SelectNodes("content/table/columns/column").Count);
			Assert.Equal("100pt", ((XmlElement)topic.SelectSingleNode("content/table/columns/column")).GetAttribute("width"));
			Assert.Equal("b", topic.SelectSingleNode("content/table/row/cell[2]/para").InnerText);
		}

		[Fact]
		public void WhereTableCellsMeetTheStrongerBorderIsKept()
		{
			// DocXTable.combineBorders: hidden wins, a missing border loses, then the wider, then the stronger style.
			Assert.Equal("solid 1.5pt #000000", new HnBorder("dotted 1.5pt #ff0000").Combine(new HnBorder("solid 1.5pt #000000")).ToString());
			Assert.Equal("dotted 2pt", new HnBorder("dotted 2pt").Combine(new HnBorder("double 1pt")).ToString());
			Assert.Equal("hidden", new HnBorder("solid 3pt").Combine(new HnBorder("hidden")).ToString());
			Assert.Equal("solid 0.5pt", new HnBorder("").Combine(new HnBorder("solid 0.5pt")).ToString());
		}
	}

	/// <summary>
	/// The hypertext tasks (DalleMex.Conversion.Hypertext) as the KT conversion service runs them from its shipped configuration.
	/// </summary>
	public class HypertextConversionTests : IClassFixture<ConversionServiceFixture>
	{
		readonly ConversionServiceFixture service;
		public HypertextConversionTests(ConversionServiceFixture service) { this.service = service; }

		static readonly string Body = HypertextTests.P("First", "Heading1") + HypertextTests.P("Text one") + HypertextTests.P("Second", "Heading1") + HypertextTests.P("Text two");

		/// <summary>Queues a request for fileName (written by write), waits until it completes and returns its folder.</summary>
		string Run(string requestType, string fileName, Action<string> write, HNSchema schema, params HNFormat[] formats)
		{
			string token = "_h_" + Guid.NewGuid().ToString("n");
			string folder = Path.Combine(service.QueueFolder, token);
			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, fileName);
			write(file);
			HNRequest request = new HNRequest(token);
			request.RequestType = requestType;
			request.Priority = HNRequestPriority.High;
			request.FilePath = file;
			foreach (HNFormat format in formats) request.Formats.Add(format);
			if (schema != null) request.Schema = schema;
			request.Serialize(folder);
			service.Queue.AddRequest(token, requestType, HNRequestPriority.High);
			string status = null;
			for (int i = 0; i < 1200 && status != "completed" && status != "failed"; i++)
			{
				Thread.Sleep(100);
				status = service.Queue.GetRequestStatus(token).Status;
			}
			Assert.Equal("completed", status);
			return folder;
		}

		static string Entry(string epub, string name)
		{
			using (ZipArchive zip = ZipFile.OpenRead(epub))
			using (StreamReader reader = new StreamReader(zip.GetEntry(name).Open()))
				return reader.ReadToEnd();
		}

		[Fact]
		public void DocxBecomesHnxmlTopicsTheirPagesAndAnEpub()
		{
			string folder = Run("Default", "manual.docx", f => HypertextTests.MakeDocx(Path.GetDirectoryName(f), Path.GetFileName(f), Body),
				HypertextTests.Schema(1), HNFormat.HypertextFormat, HNFormat.EPubFormat);

			Assert.Equal(2, Directory.GetFiles(Path.Combine(folder, "hnxml"), "*.xml").Length);
			string[] pages = Directory.GetFiles(Path.Combine(folder, "hypertext"), "*.htm");
			Assert.Equal(2, pages.Length);
			Assert.Contains("<p class=\"Normal\">Text", File.ReadAllText(pages[0]));
			string epub = Path.Combine(folder, "epub", "manual.epub");
			Assert.Equal("application/epub+zip", Entry(epub, "mimetype"));
			string opf = Entry(epub, "OPS/epub.opf");
			Assert.Contains("href='topic-1.xml'", opf);
			Assert.Contains("href='topic-2.xml'", opf);
			Assert.Contains("Text two", Entry(epub, "OPS/topic-2.xml"));
		}

		/// <summary>
		/// The shipped CompoundEPub conversion, loaded by type name as the service loads it, with its
		/// sub-request queue pointed at the running service, which converts the Word inputs.
		/// </summary>
		[Fact]
		public void TwoInputsBecomeOneCompoundEpub()
		{
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			XmlDocument config = new XmlDocument();
			config.Load(Path.Combine(bin, "data", "Conversion", "DallemexConfiguration.xml"));
			XmlElement conversionNode = (XmlElement)config.SelectSingleNode("//Conversion[@Name='CompoundEPub']");
			((XmlElement)conversionNode.SelectSingleNode(".//Property[@Name='epubQueueFolder']")).SetAttribute("Value", service.QueueFolder);
			HNConversion.TypesDefaultDirectory = bin;
			HNConversion conversion = HNConversion.LoadType(new CfgConversion(conversionNode, new NameValueCollection()), service.Queue);

			string folder = Path.Combine(Path.GetTempPath(), "compound-" + Guid.NewGuid().ToString("n"));
			string a = HypertextTests.MakeDocx(folder, "a.docx", Body);
			string b = HypertextTests.MakeDocx(folder, "b.docx", HypertextTests.P("Other", "Heading1") + HypertextTests.P("Text three"));
			HNCompoundEPubXml xml = new HNCompoundEPubXml();
			xml.InputFiles.Add(a);
			xml.InputFiles.Add(b);
			xml.OutputFile = Path.Combine(folder, "book.epub");
			xml.Serialize(Path.Combine(folder, "compound.xml"));
			HNRequest request = new HNRequest("compound");
			request.RequestType = "CompoundEPub";
			request.FilePath = Path.Combine(folder, "compound.xml");
			request.Formats.Add(HNFormat.EPubFormat);
			request.Serialize(folder);

			HNConversionThreadStartInfo info = new HNConversionThreadStartInfo(folder);
			info.ConversionProcessWaitHandle = new AutoResetEvent(false);
			conversion.Convert(info);

			Assert.Equal(HNProcessStatus.Success, info.ProcessStatus);
			string output = Path.Combine(folder, "book.epub");
			string opf = Entry(output, "content.opf");
			Assert.Contains("doc001/", opf);
			Assert.Contains("doc002/", opf);
			Assert.Contains("Text three", Entry(output, "doc002/OPS/topic-1.xml"));
		}
	}
}
