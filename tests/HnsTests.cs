using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Xunit;

namespace DalleMex.Tests
{
	/// <summary>
	/// The HNS site behind nginx and fastcgi-mono-server4 on free ports, with a SQL Server stand-in of
	/// its own holding HNMI (made by the database plug-in's setup commands): the site folder is copied with its ConString
	/// pointed at that stand-in, and runs in a folder that holds it as HNS/ beside its App_Data folders, as
	/// run-sites lays them out.
	/// </summary>
	public sealed class HnsSiteFixture : IDisposable
	{
		public readonly string BaseUrl;
		readonly string folder = Path.Combine(Path.GetTempPath(), "hns-" + Guid.NewGuid().ToString("N"));
		readonly Process sql, fastCgi;

		public HnsSiteFixture()
		{
			int sqlPort = FreePort(), port = FreePort(), fcgiPort = FreePort();
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServerStandIn.exe");
			sql = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + sqlPort + " \"" + folder + "/sql\"") { UseShellExecute = false, RedirectStandardOutput = true });
			sql.StandardOutput.ReadLine();
			string conString = "Data Source=127.0.0.1," + sqlPort + ";Initial Catalog=master;User ID=sa;Password=x";
			XmlDocument commands = new XmlDocument();
			commands.Load(SqlServerFixture.Data("SqlCommands.HNMI.xml"));
			using (SqlConnection connection = new SqlConnection(conString))
			{
				connection.Open();
				foreach (XmlNode command in commands.SelectNodes("//command[not(@type='HNMI_PROFILE')]"))
					new SqlCommand(command.InnerText, connection).ExecuteNonQuery();
			}

			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(root, "HNS"))) root = Path.GetDirectoryName(root);
			string site = Path.Combine(folder, "HNS");
			Copy(Path.Combine(root, "HNS", "HNS"), site);
			Copy(Path.Combine(site, "App_Data"), site);
			string config = Path.Combine(site, "web.config");
			File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), @"Data Source=[^""]*", conString.Replace("master", "HNMI")));
			BaseUrl = "http://127.0.0.1:" + port + "/HNS/";
			File.WriteAllText(Path.Combine(folder, "nginx.conf"), "pid " + folder + "/nginx.pid; error_log " + folder + "/nginx.log;\n" +
				"events { } http { access_log off; client_body_temp_path " + folder + "; fastcgi_temp_path " + folder + ";\n" +
				"server { listen 127.0.0.1:" + port + "; location / { root " + folder + "; include /etc/nginx/fastcgi_params;\n" +
				"fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name; fastcgi_param PATH_INFO \"\"; fastcgi_pass 127.0.0.1:" + fcgiPort + "; } } }");
			fastCgi = Process.Start(new ProcessStartInfo("fastcgi-mono-server4", "/applications=/HNS:" + site + " /socket=tcp:127.0.0.1:" + fcgiPort)
				{ UseShellExecute = false, WorkingDirectory = folder, RedirectStandardOutput = true });
			Process.Start("nginx", "-c " + folder + "/nginx.conf").WaitForExit();
			using (HttpClient client = new HttpClient())
				for (int i = 0; i < 120 && !Answers(client, BaseUrl + "HNS_ViewSRC.aspx"); i++) Thread.Sleep(500);
		}

		static bool Answers(HttpClient client, string url)
		{
			try { return client.GetAsync(url).Result.StatusCode == HttpStatusCode.OK; }
			catch (AggregateException) { return false; }
		}

		static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
			foreach (string dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
		}

		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose()
		{
			Process.Start("nginx", "-c " + folder + "/nginx.conf -s stop").WaitForExit();
			fastCgi.Kill();
			SqlConnection.ClearAllPools();
			sql.Kill();
			sql.WaitForExit();
			try { Directory.Delete(folder, true); } catch (IOException) { }
		}
	}

	/// <summary>One session on the site: it posts each page back with the values it shows, as a browser does.</summary>
	public class HnsBrowser
	{
		readonly HttpClient client;
		public string Url, Html;

		public HnsBrowser(string baseUrl)
		{
			client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(baseUrl), Timeout = TimeSpan.FromMinutes(3) };
		}

		public string Get(string page)
		{
			return Read(client.GetAsync(page).Result);
		}

		/// <summary>Posts the page shown with these fields changed (name, value pairs), clicking button, or as
		/// __doPostBack(target) when the name starts with "!".</summary>
		public string Post(string button, params string[] changes)
		{
			Dictionary<string, string> form = Fields();
			for (int i = 0; i + 1 < changes.Length; i += 2)
				if (changes[i + 1] == null) form.Remove(changes[i]); else form[changes[i]] = changes[i + 1];
			if (button.StartsWith("!")) form["__EVENTTARGET"] = button.Substring(1); else form[button] = "x";
			return Read(client.PostAsync(Url, new FormUrlEncodedContent(form)).Result);
		}

		public string PostFile(string button, string field, string fileName, string content)
		{
			MultipartFormDataContent form = new MultipartFormDataContent();
			foreach (KeyValuePair<string, string> pair in Fields()) form.Add(new StringContent(pair.Value), pair.Key);
			form.Add(new StringContent("x"), button);
			form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(content)), field, fileName);
			return Read(client.PostAsync(Url, form).Result);
		}

		public string Value(string name)
		{
			string value;
			return Fields().TryGetValue(name, out value) ? value : null;
		}

		public string[] Items(string list)
		{
			Match select = Regex.Match(Html, "<select[^>]*name=\"" + Regex.Escape(list) + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
			List<string> items = new List<string>();
			foreach (Match option in Regex.Matches(select.Groups[1].Value, "<option[^>]*>([^<]*)")) items.Add(WebUtility.HtmlDecode(option.Groups[1].Value));
			return items.ToArray();
		}

		public string Text(string id)
		{
			return WebUtility.HtmlDecode(Regex.Match(Html, "id=\"" + Regex.Escape(id) + "\"[^>]*>([^<]*)<").Groups[1].Value);
		}

		string Read(HttpResponseMessage response)
		{
			Html = response.Content.ReadAsStringAsync().Result;
			Assert.True(response.StatusCode == HttpStatusCode.OK, Html);
			Url = response.RequestMessage.RequestUri.ToString();
			return Html;
		}

		Dictionary<string, string> Fields()
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (Match input in Regex.Matches(Html, "<input([^>]*)>"))
			{
				string a = input.Groups[1].Value, type = Attribute(a, "type") ?? "text", name = Attribute(a, "name");
				if (name == null || type == "submit" || type == "file" || a.Contains("disabled=")) continue;
				if ((type == "checkbox" || type == "radio") && !a.Contains("checked=")) continue;
				form[name] = Attribute(a, "value") ?? (type == "checkbox" || type == "radio" ? "on" : "");
			}
			foreach (Match select in Regex.Matches(Html, "<select([^>]*)>(.*?)</select>", RegexOptions.Singleline))
			{
				Match chosen = Regex.Match(select.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
				if (!chosen.Success && !select.Groups[1].Value.Contains("size=")) chosen = Regex.Match(select.Groups[2].Value, "<option value=\"([^\"]*)\"");
				if (chosen.Success) form[Attribute(select.Groups[1].Value, "name")] = WebUtility.HtmlDecode(chosen.Groups[1].Value);
			}
			foreach (Match area in Regex.Matches(Html, "<textarea([^>]*)>(.*?)</textarea>", RegexOptions.Singleline))
				if (!area.Groups[1].Value.Contains("disabled=")) form[Attribute(area.Groups[1].Value, "name")] = WebUtility.HtmlDecode(area.Groups[2].Value.TrimStart('\r', '\n'));
			return form;
		}

		static string Attribute(string attributes, string name)
		{
			Match m = Regex.Match(attributes, "\\b" + name + "=\"([^\"]*)\"");
			return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
		}
	}

	public class HnsTests : IClassFixture<HnsSiteFixture>
	{
		const string Store = "WebUserControl21$", Nav = "!WebUserControl11$";
		readonly HnsSiteFixture site;

		public HnsTests(HnsSiteFixture site)
		{
			this.site = site;
		}

		/// <summary>A new session on the site; the first page compiles the site, which takes a while.</summary>
		HnsBrowser Open(string page)
		{
			HnsBrowser browser = new HnsBrowser(site.BaseUrl);
			browser.Get(page);
			return browser;
		}

		/// <summary>Stores the session's schema under name and returns the XML that HNS_ViewSRC shows for it.</summary>
		static string Insert(HnsBrowser browser, string name)
		{
			browser.Post(Store + "HNS_InsertButton", Store + "HNS_FileNameTextBox", name);
			Assert.Equal("", browser.Text("WebUserControl21_HNS_ErrorLabel"));
			return browser.Get("HNS_ViewSRC.aspx?SN=" + name);
		}

		[Fact]
		public void SectionPagesKeepTheirFieldsInTheSessionSchema()
		{
			HnsBrowser b = Open("HNS_SchemaInformationWebForm.aspx");
			b.Post(Nav + "HNS_PublicationHeaderLinkButton", "HNS_SchemaDescriptionTB", "Manuals");
			b.Post(Nav + "TableOFContentsLinkButton", "HNS_AboutDocumentTitleTextBox", "About");
			Assert.EndsWith("/HNS_TableOfContentsWebForm.aspx", b.Url);
			b.Post(Nav + "HNS_ImageManagementLinkButton", "HNS_TableOfContentsTextBox", "Front");
			// The first visit selects the defaults the code looks up by text.
			Assert.Equal("72", b.Value("HNS_ImageResolutionTextBox"));
			Assert.Equal("Optimized", b.Value("HNS_ImagePaletteDropDownList"));
			b.Post(Nav + "HNS_PDFCreationLinkButton", "HNS_ImageMaximumWidthTextBox", "600", "HNS_ImageBitsPerPixelDropDownList", "8");
			Assert.Equal(new[] { "", "Standard.joboptions" }, b.Items("HNS_PDFCreationJobOptionsDropDownList"));
			b.Post(Nav + "HNS_XSLTLinkButton", "HNS_PDFCreationJobOptionsDropDownList", "Standard.joboptions",
				"HNS_WatermarkingTemplateLandscapeDropDownList", "Watermark.doc");
			b.Post(Nav + "HNS_ImageManagementLinkButton", "HNS_XSLTDropDownList", "Default.xsl");
			Assert.Equal("600", b.Value("HNS_ImageMaximumWidthTextBox"));

			string xml = Insert(b, "Sections");
			Assert.Contains("schemadescription=\"Manuals\"", xml);
			Assert.Contains("<publicationheader title=\"About\"", xml);
			Assert.Contains("frontmattertopictitle=\"Front\"", xml);
			Assert.Contains("width=\"600\" resolution=\"72\" bitsperpixel=\"8\"", xml);
			Assert.Contains("joboptions=\"Standard.joboptions\" portrait=\"\" landscape=\"Watermark.doc\"", xml);
			Assert.Contains("<xslt filename=\"Default.xsl\"", xml);
		}

		[Fact]
		public void BreakLevelGetsItsMatchersAndTheLevelsMove()
		{
			HnsBrowser b = Open("HNS_TableOfContentsWebForm.aspx");
			for (int level = 1; level <= 2; level++)
			{
				b.Post("HNS_TableOfContentsAddButton");
				Assert.EndsWith("/HNS_BreakLevel.aspx", b.Url);
				b.Post("HNS_BreakLevelAddStyleBut");
				b.Post("StyleMatcherUserControl1$HNS_StyleMatcherAddButton", "StyleMatcherUserControl1$HNS_StyleNameTBox", "Heading " + level);
				b.Post("HNS_BreakLevelAddPatternBut");
				// A pattern must be one quoted text with no quote inside: this one is not taken.
				b.Post("PatternMatcherUserControl1$HNS_PatternMatcherAddButton", "PatternMatcherUserControl1$HNS_PatternMatcherTextBox", "\"a\"b\"");
				Assert.Equal(new[] { "Style[Heading " + level + "]" }, b.Items("HNS_AddLevelLbox"));
				b.Post("HNS_BreakLevelAddPatternBut");
				b.Post("PatternMatcherUserControl1$HNS_PatternMatcherAddButton", "PatternMatcherUserControl1$HNS_PatternMatcherTextBox", "\"Chapter\"");
				b.Post("HNS_BreakLevelAddFormatBut");
				b.Post("FormattingMatcherUserControl1$HNS_FormattingMatcherAddButton", "FormattingMatcherUserControl1$HNS_FormattingMatcherBoldCheckBox", "on",
					"FormattingMatcherUserControl1$HNS_FormattingMatcherFontTextBox", "Arial");
				Assert.Equal(new[] { "Style[Heading " + level + "]", "Pattern[\"Chapter\"]", "Format[Arial+9+0+Left+Bold+]" }, b.Items("HNS_AddLevelLbox"));
				b.Post("HNS_BreakLevelOkBut");
			}
			Assert.Equal(2, b.Items("HNS_TableOfContentsListBox").Length);
			b.Post("HNS_TableOfContentsMoveupButton");
			Assert.StartsWith("Style[Heading 2]", b.Items("HNS_TableOfContentsListBox")[0]);

			string xml = Insert(b, "Levels");
			Assert.Matches("<breaklevel>\\s*<matcher type=\"style\" name=\"Heading 2\"", xml);
			Assert.Contains("<matcher type=\"pattern\" name=\"&quot;Chapter&quot;\"", xml);
			Assert.Contains("fontname=\"Arial\"", xml);
		}

		[Fact]
		public void ListSectionsTakeWhatTheirDetailPagesMake()
		{
			HnsBrowser b = Open("HNS_GlossaryDefinitionsWebForm.aspx");
			b.Post("HNS_GlossaryDefinitionAddButton");
			b.Post("HNS_GlossaryTermOkBut");
			Assert.Equal("Please enter the Term", b.Text("ErrorLabel").Split('<')[0]);
			b.Post("HNS_GlossaryTermAddStyleBut", "HNS_GlossaryTermTB", "API");
			b.Post("StyleMatcherUserControl1$HNS_StyleMatcherAddButton", "StyleMatcherUserControl1$HNS_StyleNameTBox", "Term");
			b.Post("!HNS_GlossaryDefinitionType", "HNS_GlossaryDefinitionType", "on");
			b.Post("HNS_GlossaryTermOkBut", "HNS_GlossaryDefintionText", "Application programming interface");
			Assert.Equal(new[] { "API" }, b.Items("HNS_GlossaryDefinitionListBox"));

			b.Post(Nav + "HNS_ContentClassificationsLinkButton");
			b.Post("HNS_ContentClassificationAddButton");
			b.Post("HNS_ContentClassificationOkBut", "HNS_ContentClassificationIdentifyingMatcherTB", "Note", "HNS_CssClassificationTB", "note");

			b.Post(Nav + "HNS_HyperlinkDetectionLinkButton");
			b.Post("HNS_HyperlinkDetectionAddButton");
			b.Post("HNS_HyperlinkDetectionAddPatternBut");
			b.Post("PatternMatcherUserControl1$HNS_PatternMatcherAddButton", "PatternMatcherUserControl1$HNS_PatternMatcherTextBox", "\"see \"");
			b.Post("HNS_HyperlinkDetectionOkBut", "HNS_HyperlinkDetectionNameTB", "See also", "HNS_SubtractionMatchersProducingTargetTopicTitleTB", "see");
			Assert.Contains("Missing the quotes", b.Text("ErrorLabel"));
			b.Post("HNS_HyperlinkDetectionOkBut", "HNS_SubtractionMatchersProducingTargetTopicTitleTB", "\"see \"",
				"HNS_SearchForTargetInDropDownList", "All Other Publications");

			b.Post(Nav + "HNS_DefaultValuesLinkButton");
			b.Post("HNS_MetaDataDefaultAddButton");
			b.Post("HNS_MetaDataDefaultsOkBut", "HNS_MetaDataDefaultsNameTB", "Author", "HNS_MetaDataDefaultsTypeDropDownList", "Text", "HNS_MetaDataDefaultsValueTB", "Docs");

			b.Post(Nav + "HNS_FilteredValuesLinkButton");
			b.Post("HNS_MetaDataFilteringAddButton");
			b.Post("HNS_MetaDataFilteringOkBut", "HNS_MetaDataFilteringInputNameTB", "Dept", "HNS_MetaDataFilteringOutputNameTB", "Department");

			b.Post(Nav + "HNS_MappedValuesLinkButton");
			b.Post("HNS_MetaDataMappingAddButton");
			b.Post("HNS_MetadataMappingOkBut", "HNS_MetadataMappingNameTB", "Title");
			Assert.Equal("You must enter a matcher", b.Text("ErrorLabel"));
			b.Post("HNS_MetadataMappingsAddPropertyMatcherBut");
			b.Post("PropertyMatcherUserControl1$HNS_PropertyMatcherAddButton", "PropertyMatcherUserControl1$HNS_BuiltProperties", "PublicationSubject");
			b.Post("HNS_MetadataMappingaAddFieldMatcherBut");
			b.Post("FieldMatcherUserControl1$HNS_FieldMatcherAddButton", "FieldMatcherUserControl1$HNS_FieldNameTBox", "DocTitle");
			b.Post("HNS_MetadataMappingOkBut");
			Assert.Equal(new[] { "Title" }, b.Items("HNS_MetaDataMappingListBox"));

			string xml = Insert(b, "Lists");
			Assert.Matches("<glossarydefinition[^>]*name=\"API\"", xml);
			Assert.Contains("Application programming interface", xml);
			Assert.Contains("<classification cssclassification=\"note\">", xml);
			Assert.Matches("<hyperlink name=\"See also\"[^>]*searchfortargettopics=\"All Other Publications\"", xml);
			Assert.Contains("<metadatadefault name=\"Author\" type=\"Text\" value=\"Docs\"", xml);
			Assert.Contains("<metadatafiltering inputname=\"Dept\" type=\"\" outputname=\"Department\"", xml);
			Assert.Contains("<matcher type=\"property\" name=\"PublicationSubject\"", xml);
			Assert.Contains("<matcher type=\"field\" name=\"DocTitle\"", xml);
		}

		[Fact]
		public void AddInOneSessionIsNotTurnedIntoAModifyByAnother()
		{
			HnsBrowser a = Open("HNS_ContentClassificationsWebForm.aspx"), b = Open("HNS_ContentClassificationsWebForm.aspx");
			b.Post("HNS_ContentClassificationAddButton");
			b.Post("HNS_ContentClassificationOkBut", "HNS_ContentClassificationIdentifyingMatcherTB", "Note", "HNS_CssClassificationTB", "note");
			a.Post("HNS_ContentClassificationAddButton");
			b.Post("HNS_ContentClassificationModifyButton");
			a.Post("HNS_ContentClassificationOkBut", "HNS_ContentClassificationIdentifyingMatcherTB", "Tip", "HNS_CssClassificationTB", "tip");
			Assert.Equal(new[] { "Style[Tip] : tip" }, a.Items("HNS_ContentClassificationListBox"));
		}

		[Fact]
		public void FilterAndMappingOpenWithTheirStoredTypeSelected()
		{
			HnsBrowser b = Open("HNS_MetaDataFilteredValuesWebForm.aspx");
			b.Post("HNS_MetaDataFilteringAddButton");
			b.Post("HNS_MetaDataFilteringOkBut", "HNS_MetaDataFilteringInputNameTB", "Dept", "HNS_MetaDataFilteringTypeDropDownList", "Text");
			b.Post("HNS_MetaDataFilteringModifyButton");
			Assert.Equal(new[] { "", "Text", "Number", "Date", "ReaderNames" }, b.Items("HNS_MetaDataFilteringTypeDropDownList"));
			Assert.Equal("Text", b.Value("HNS_MetaDataFilteringTypeDropDownList"));

			b.Get("HNS_MetaDataMappedValuesWebForm.aspx");
			b.Post("HNS_MetaDataMappingAddButton");
			b.Post("HNS_MetadataMappingsAddPropertyMatcherBut");
			b.Post("PropertyMatcherUserControl1$HNS_PropertyMatcherAddButton", "PropertyMatcherUserControl1$HNS_BuiltProperties", "PublicationSubject");
			b.Post("HNS_MetadataMappingOkBut", "HNS_MetadataMappingNameTB", "Title", "HNS_MetadataMappingTypeDropDownList", "Date");
			b.Post("HNS_MetaDataMappingModifyButton");
			Assert.Equal(new[] { "", "Text", "Number", "Date", "ReaderNames" }, b.Items("HNS_MetadataMappingTypeDropDownList"));
			Assert.Equal("Date", b.Value("HNS_MetadataMappingTypeDropDownList"));
		}

		[Fact]
		public void MoveDownWithNoLevelSelectedLeavesTheLevels()
		{
			HnsBrowser b = Open("HNS_TableOfContentsWebForm.aspx");
			b.Post("HNS_TableOfContentsAddButton");
			b.Post("HNS_BreakLevelAddStyleBut");
			b.Post("StyleMatcherUserControl1$HNS_StyleMatcherAddButton", "StyleMatcherUserControl1$HNS_StyleNameTBox", "Heading 1");
			b.Post("HNS_BreakLevelOkBut");
			b.Post("HNS_TableOfContentsMoveDownButton", "HNS_TableOfContentsListBox", null);
			Assert.Equal(new[] { "Style[Heading 1]," }, b.Items("HNS_TableOfContentsListBox"));
		}

		[Fact]
		public void SchemaIsInsertedOpenedUpdatedAndDeletedInMiSchema()
		{
			HnsBrowser b = Open("HNS_PublicationHeaderWebForm.aspx");
			// Stored under the name without its folder and extension.
			b.Post(Store + "HNS_InsertButton", "HNS_AboutDocumentTitleTextBox", "First", Store + "HNS_FileNameTextBox", "docs/Store.xml");
			Assert.Contains("<publicationheader title=\"First\"", b.Get("HNS_ViewSRC.aspx?SN=Store"));
			b.Get("HNS_PublicationHeaderWebForm.aspx");
			b.Post(Store + "HNS_InsertButton", Store + "HNS_FileNameTextBox", "Store");
			Assert.StartsWith("ERROR: A record already exists", b.Text("WebUserControl21_HNS_ErrorLabel"));

			HnsBrowser other = Open("HNS_XSLTWebForm.aspx");
			other.Post("!" + Store + "HNS_MainDropDownList", Store + "HNS_MainDropDownList", "Store");
			Assert.EndsWith("/HNS_SchemaInformationWebForm.aspx", other.Url);
			Assert.Contains("href=\"HNS_ViewSRC.aspx?SN=Store\"", other.Html);
			other.Post(Nav + "HNS_PublicationHeaderLinkButton");
			Assert.Equal("First", other.Value("HNS_AboutDocumentTitleTextBox"));
			other.Post(Store + "HNS_UpdateButton", "HNS_AboutDocumentTitleTextBox", "Second");
			Assert.Contains("<publicationheader title=\"Second\"", other.Get("HNS_ViewSRC.aspx?SN=Store"));

			other.Get("HNS_PublicationHeaderWebForm.aspx");
			other.Post(Store + "HNS_DeleteButton", Store + "HNS_FileNameTextBox", "Store");
			Assert.DoesNotContain("Store", other.Items(Store + "HNS_MainDropDownList"));
			other.Post(Store + "HNS_UpdateButton", Store + "HNS_FileNameTextBox", "Store");
			Assert.StartsWith("ERROR: A record with the same primary key didn't exists", other.Text("WebUserControl21_HNS_ErrorLabel"));
			Assert.StartsWith("No Informations available", other.Get("HNS_ViewSRC.aspx?SN=Store"));
		}

		[Fact]
		public void ImportReadsASchemaFileIntoEachSection()
		{
			HnsBrowser b = Open("HNS_SchemaInformationWebForm.aspx");
			b.PostFile("HNS_SchemaInformationImportBtn", "File1", "Notes.txt", "x");
			Assert.Equal("Please import files with the Extension '.xml'", b.Text("HNS_SchemaErrorLabel"));
			b.PostFile("HNS_SchemaInformationImportBtn", "File1", "Imported.xml", ImportedSchema);
			Assert.Equal("Imported schema", b.Value("HNS_SchemaDescriptionTB"));
			// A file that is not taken keeps what the schema holds.
			b.PostFile("HNS_SchemaInformationImportBtn", "File1", "Notes.txt", "x");
			b.PostFile("HNS_SchemaInformationImportBtn", "File1", "Other.xml", "<other/>");
			b.Post(Nav + "TableOFContentsLinkButton");
			Assert.Equal(new[] { "Style[Heading 1]," }, b.Items("HNS_TableOfContentsListBox"));
			b.Post(Nav + "HNS_ImageManagementLinkButton");
			Assert.Equal("Web", b.Value("HNS_ImagePaletteDropDownList"));
			b.Post(Nav + "HNS_DefaultValuesLinkButton");
			Assert.Equal(new[] { "Author" }, b.Items("HNS_MetaDataDefaultListBox"));
			b.Post(Nav + "HNS_XSLTLinkButton");
			Assert.Equal("Default.xsl", b.Value("HNS_XSLTDropDownList"));
			// Sections that a file leaves out are skipped, and the ones after them still load.
			b.Get("HNS_SchemaInformationWebForm.aspx");
			b.PostFile("HNS_SchemaInformationImportBtn", "File1", "Partial.xml", ImportedSchema.Replace("topicmanipulation", "other").Replace("metadatamanagement", "more"));
			b.Post(Nav + "HNS_XSLTLinkButton");
			Assert.Equal("Default.xsl", b.Value("HNS_XSLTDropDownList"));
		}

		[Fact]
		public void LegacySchemaImportsAfterAFileOfAnotherKind()
		{
			HnsBrowser b = Open("HNS_SchemaInformationWebForm.aspx");
			b.PostFile("HNS_SchemaInformationImportBtn", "File1", "Notes.txt", "x");
			b.Get("HNS_SchemaInformationWebForm.aspx");
			// An <lsm> schema has no description; the page shows again after the import.
			b.PostFile("HNS_SchemaInformationImportBtn", "File1", "Legacy.xml", ImportedSchema.Replace("HNS>", "lsm>"));
			b.Post(Nav + "TableOFContentsLinkButton");
			Assert.Equal(new[] { "Style[Heading 1]," }, b.Items("HNS_TableOfContentsListBox"));
		}

		[Fact]
		public void ImportThatFailsSaysWhyAndKeepsNoPartOfTheFile()
		{
			HnsBrowser b = Open("HNS_SchemaInformationWebForm.aspx");
			b.PostFile("HNS_SchemaInformationImportBtn", "File1", "Broken.xml", "<HNS>");
			Assert.NotEqual("", b.Text("HNS_SchemaErrorLabel"));
			// A matcher with no type stops the reading after the publication header.
			b.PostFile("HNS_SchemaInformationImportBtn", "File1", "Partial.xml", ImportedSchema.Replace("type=\"style\" ", ""));
			Assert.NotEqual("", b.Text("HNS_SchemaErrorLabel"));
			b.Post(Nav + "TableOFContentsLinkButton");
			Assert.Empty(b.Items("HNS_TableOfContentsListBox"));
		}

		const string ImportedSchema = @"<?xml version='1.0'?>
<HNS>
 <description schemadescription=""Imported schema"" />
 <structuralmanipulation>
  <publicationheader title=""About"" />
  <tableofcontents>
   <frontmatter frontmattertopictitle=""Front"" />
   <breaklevel><matcher type=""style"" name=""Heading 1"" matchersubtractors="""" /></breaklevel>
  </tableofcontents>
 </structuralmanipulation>
 <topicmanipulation>
  <imagemanagement width=""600"" resolution=""96"" bitsperpixel=""8"" imagepalette=""Web"" dithering=""None"" publishchecked=""false"" usemetafile=""true"" />
  <contentclassifications />
 </topicmanipulation>
 <metadatamanagement>
  <metadatadefault name=""Author"" type=""Text"" value=""Docs"" publishvaluescheck=""false"" />
 </metadatamanagement>
 <publicationmanipulation>
  <pdfcreation />
  <xslt filename=""Default.xsl"" />
 </publicationmanipulation>
</HNS>";
	}
}
