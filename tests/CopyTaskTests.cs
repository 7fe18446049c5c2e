using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Xml;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;
using DalleMex.Conversion;
using Xunit;

namespace DalleMex.Tests
{
	/// <summary>
	/// The copy tasks (DalleMex.Conversion, DalleMex.Conversion.Custom), each run by the conversion engine from the README's Copy conversion (pointed at the
	/// sites and the SQL Server stand-in here) on a request of type Copy asking for the task's format.
	/// </summary>
	public class CopyTaskTests : IClassFixture<ConversionSiteFixture>, IClassFixture<SqlServerFixture>
	{
		readonly ConversionSiteFixture site;
		readonly SqlServerFixture sql;
		readonly string library;

		public CopyTaskTests(ConversionSiteFixture site, SqlServerFixture sql)
		{
			this.site = site;
			this.sql = sql;
			library = Path.Combine(site.Host.Data, "SharePoint");
		}

		HNConversion Conversion()
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "README.md"))) root = Path.GetDirectoryName(root);
			string readme = File.ReadAllText(Path.Combine(root, "README.md"));
			int start = readme.IndexOf("<Conversion Name=\"Copy\"");
			XmlDocument cfg = new XmlDocument();
			cfg.LoadXml(readme.Substring(start, readme.IndexOf("</Conversion>", start) + "</Conversion>".Length - start)
				.Replace("http://127.0.0.1:8080/", site.Host.BaseUrl).Replace("127.0.0.1,14330", "127.0.0.1," + sql.Port));
			// as the service does from Conversions/@TypesDefaultDirectory
			HNConversion.TypesDefaultDirectory = AppDomain.CurrentDomain.BaseDirectory;
			return HNConversion.LoadType(new CfgConversion(cfg.DocumentElement, new NameValueCollection()), null);
		}

		/// <summary>Converts a request for fileName (written by write) with the given formats; returns its folder.</summary>
		string Run(string formats, string fileName, Action<string> write, HNProcessStatus expected = HNProcessStatus.Success, Action<HNRequest> edit = null)
		{
			string folder = Path.Combine(site.Service.QueueFolder, "copy_" + Guid.NewGuid().ToString("n"));
			Directory.CreateDirectory(folder);
			HNRequest request = new HNRequest(Path.GetFileName(folder));
			request.RequestType = "Copy";
			request.FilePath = Path.Combine(folder, fileName);
			write(request.FilePath);
			foreach (string format in formats.Split(',')) request.Formats.Add(new HNFormat(format, format, ""));
			if (edit != null) edit(request);
			request.Serialize(folder);
			HNConversionThreadStartInfo info = new HNConversionThreadStartInfo(folder);
			info.ConversionProcessWaitHandle = new AutoResetEvent(false);
			Conversion().Convert(info);
			Assert.Equal(expected, info.ProcessStatus);
			return folder;
		}

		// the stand-in's record of a library item, null if there is none
		XmlElement Item(string list, string fileRef)
		{
			XmlDocument document = new XmlDocument();
			document.Load(Path.Combine(library, list, "_list.xml"));
			return (XmlElement)document.SelectSingleNode("/List/Items/Item[@FileRef='" + fileRef + "']");
		}

		[Fact]
		public void CopyFile_PutsTheFileIntoTheLibrary()
		{
			Run("file", "put.txt", f => File.WriteAllText(f, "put document"));
			Assert.Equal("put document", File.ReadAllText(Path.Combine(library, "Publications", "put.txt")));
			Assert.NotNull(Item("Publications", "put.txt"));
		}

		[Fact]
		public void CopyFileWebService_CopiesIntoTheLibraryWithItsFields()
		{
			string input = Path.Combine(Run("library", "copied.txt", f => File.WriteAllText(f, "copied")), "copied.txt");
			Assert.Equal("copied", File.ReadAllText(Path.Combine(library, "Publications", "copied.txt")));
			XmlElement item = Item("Publications", "copied.txt");
			Assert.Equal("copied", item.SelectSingleNode("Field[@Name='Title']").InnerText);
			Assert.Equal(input, item.SelectSingleNode("Field[@Name='_CopySource']").InnerText);
		}

		// converted by the KT conversion service behind the conversion web services (the Pdf conversion's pdftk task)
		[Fact]
		public void CopyRequestWebService_FetchesTheConversionFromTheWebService()
		{
			string folder = Run("remote,pdf", "remote.pdf", f => ConversionServiceFixture.MakePdf(f, 2));
			using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(folder, Path.GetFileName(folder) + ".zip")))
				Assert.NotNull(zip.GetEntry("remote.pdftk.pdf"));
		}

		[Fact]
		public void CopyDatabase_WritesTheFileAsTopicAttachmentOfThePublication()
		{
			using (SqlConnection connection = sql.Open("HNHDS"))
			{
				SqlCommand insert = new SqlCommand("insert into HDS_PUBLICATION (PUB_UNID, DOC_ID, EFFECTIVE, AUDIENCE, PUBLICATION_DATE) values (@unid, @docId, @effective, @audience, @date)", connection);
				insert.Parameters.AddWithValue("@docId", "DOC7");
				insert.Parameters.AddWithValue("@effective", true);
				insert.Parameters.AddWithValue("@audience", "Production");
				insert.Parameters.AddWithValue("@unid", "PUB7-old");
				insert.Parameters.AddWithValue("@date", DateTime.Now.AddDays(-1));
				insert.ExecuteNonQuery();
				insert.Parameters["@unid"].Value = "PUB7";
				insert.Parameters["@date"].Value = DateTime.Now;
				insert.ExecuteNonQuery();
			}
			Run("database", "manual.txt", f => File.WriteAllText(f, "attachment"), HNProcessStatus.Success, r =>
			{
				r.Document.DocId = "DOC7";
				r.Document.Effective = true;
				r.Document.Audience = "Production";
			});
			using (SqlConnection connection = sql.Open("HNHDS"))
			using (SqlDataReader reader = new SqlCommand("select PUB_UNID, ATTACHMENT from HDS_TOPIC where ATTACHMENT_NAME = @name", connection) { Parameters = { new SqlParameter("@name", "manual.txt") } }.ExecuteReader())
			{
				Assert.True(reader.Read());
				Assert.Equal("PUB7", reader.GetString(0));
				Assert.Equal("attachment", System.Text.Encoding.UTF8.GetString((byte[])reader[1]));
				Assert.False(reader.Read());
			}
		}

		[Fact]
		public void CommandLine_RunsTheProgramOnTheFile()
		{
			string folder = Run("command", "note.txt", f => File.WriteAllText(f, "note"));
			Assert.Equal("note", File.ReadAllText(Path.Combine(folder, "copy_note.txt")));
		}

		[Fact]
		public void FileUpload_PutsTheFileAtTheUrlAndLeavesAnExistingOne()
		{
			Run("upload", "up.txt", f => File.WriteAllText(f, "first"));
			Assert.Equal("first", File.ReadAllText(Path.Combine(library, "Shadow", "up.txt")));
			Assert.NotNull(Item("Shadow", "up.txt"));

			Run("upload", "up.txt", f => File.WriteAllText(f, "second"), HNProcessStatus.Failed);
			Assert.Equal("first", File.ReadAllText(Path.Combine(library, "Shadow", "up.txt")));
		}
	}
}
