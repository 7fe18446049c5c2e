using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml;
using DalleMex.Common;
using DalleMex.SharePoint.Publishing.Fsm;
using DalleMex.SharePoint.Publishing.Fsm.MasterIndexDatabase;
using DalleMex.Wcms.ListView.Core;
using DalleMex.Wcms.Wss.CustomHTMLFields;
using DalleMex.WSS.WCMS;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Xunit;

namespace DalleMex.Tests
{
	/// <summary>
	/// The SharePoint parts (DalleMex.Custom.Web, DalleMex.SharePoint.Publishing.Fsm, DalleMex.SharePoint.SiteCreation,
	/// DalleMex.Wcms.ListView.Core, DalleMex.Wcms.Wss.CustomHTMLFields, DalleMex.WSS.WCMS) loaded by the SharePoint stand-in as SharePoint loads
	/// them: receivers registered on lists and features, web parts and field controls on pages. DalleMex.SharePoint.Publishing.Fsm writes to the
	/// master index on the SQL Server stand-in.
	/// </summary>
	[Collection("SQL Server stand-in")]
	public class SharePointTests : IClassFixture<SqlServerFixture>
	{
		readonly SqlServerFixture server;
		readonly string setup;

		public SharePointTests(SqlServerFixture server)
		{
			this.server = server;
			// The setup folder holds what the parts ship for it, with the master index of the SQL Server stand-in.
			setup = Path.Combine(Path.GetTempPath(), "spsetup-" + Guid.NewGuid().ToString("N"));
			foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEMPLATE"), "*", SearchOption.AllDirectories))
			{
				string target = Path.Combine(setup, file.Substring(AppDomain.CurrentDomain.BaseDirectory.Length).TrimStart('/'));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
			XmlDocument config = new XmlDocument();
			config.Load(Layouts("dallemexconfig.xml"));
			((XmlElement)config.SelectSingleNode("//FiniteStateMachine")).SetAttribute("MasterIndexConnection", server.ConnectionString("HNMI"));
			config.Save(Layouts("dallemexconfig.xml"));
			SPUtility.SetupPath = setup;
		}

		string Layouts(string name)
		{
			return Path.Combine(setup, "TEMPLATE", "LAYOUTS", "dallemex", name);
		}

		static SPWeb NewSite()
		{
			SPWebApplication application = SPWebService.ContentService.WebApplications.Add("http://sp" + Guid.NewGuid().ToString("N").Substring(0, 8));
			return application.Sites.Add("/", "Portal").OpenWeb();
		}

		static SPList AddList(SPWeb web, string title, SPListTemplateType template, bool withReceiver)
		{
			SPList list = web.Lists[web.Lists.Add(title, "", template)];
			if (withReceiver)
				foreach (SPEventReceiverType type in new[] { SPEventReceiverType.ItemAdded, SPEventReceiverType.ItemUpdated, SPEventReceiverType.ItemDeleting })
					list.EventReceivers.Add(type, typeof(HnEventReceiver).Assembly.FullName, typeof(HnEventReceiver).FullName);
			return list;
		}

		/// <summary>The values of the first column, joined by ','; null when there are no rows.</summary>
		string Sql(string sql, string pubId)
		{
			using (SqlConnection connection = server.Open("HNMI"))
			{
				SqlCommand command = new SqlCommand(sql, connection);
				command.Parameters.AddWithValue("@PUB_ID", pubId);
				string values = null;
				using (SqlDataReader reader = command.ExecuteReader())
					while (reader.Read()) values = (values == null ? "" : values + ",") + Convert.ToString(reader[0]);
				return values;
			}
		}

		static string PubId(SPListItem item)
		{
			return item.UniqueId.ToString("N").GetHashCode().ToString("x");
		}

		const string QueueActions = "select distinct q.PUB_ACTION from MI_QUEUE q join MI_MAIN m on m.DOC_ID = q.DOC_ID where m.PUB_ID = @PUB_ID";

		[Fact]
		public void ItemEventsBecomePublishAndDeleteRequests()
		{
			SPWeb web = NewSite();
			SPList docs = AddList(web, "Docs", SPListTemplateType.DocumentLibrary, true);
			SPListItem item = docs.RootFolder.Files.Add("Annual report.doc", Encoding.UTF8.GetBytes("report text")).Item;
			string pubId = PubId(item);

			Assert.Equal("Publish", Sql(QueueActions, pubId));
			Assert.Equal("Annual report", Sql("select PUB_TITLE from MI_MAIN where PUB_ID = @PUB_ID", pubId));
			Assert.Equal((1L << 32).ToString(), Sql("select VERSION from MI_MAIN where PUB_ID = @PUB_ID", pubId));
			Assert.Contains("<hn:metadata name=\"listtitle\"", Sql("select XML_SOURCE from MI_MAIN where PUB_ID = @PUB_ID", pubId));

			// Once the publication is out, deleting the document asks for it to be taken back.
			Sql("update MI_MAIN set STATUS_PROD = 'Published', EFFECTIVE_PROD = 1 where PUB_ID = @PUB_ID", pubId);
			item.Delete();
			Assert.Equal("Delete", Sql(QueueActions, pubId));
		}

		[Fact]
		public void ListsMappingAndDraftsDecideWhatIsPublished()
		{
			SPWeb web = NewSite();
			// Generic lists are not enabled in the shipped mapping.
			SPList tasks = AddList(web, "Tasks", SPListTemplateType.GenericList, true);
			SPListItem task = tasks.Items.Add();
			task["Title"] = "a task";
			task.Update();
			Assert.Null(Sql(QueueActions, PubId(task)));

			// A draft (0.1) is published only where the content class allows drafts; its version is packed as
			// major << 32 + minor << 16.
			SPList drafts = AddList(web, "Drafts", SPListTemplateType.DocumentLibrary, true);
			drafts.EnableVersioning = drafts.EnableMinorVersions = true;
			SPListItem draft = drafts.RootFolder.Files.Add("a.doc", new byte[] { 1 }).Item;
			Assert.Null(Sql(QueueActions, PubId(draft)));
			File.WriteAllText(Layouts("WssFieldMapping.xml"), "<Configuration><ContentClass Name='Drafts' PublishDrafts='true' /></Configuration>");
			draft.Update();
			Assert.Equal("Publish", Sql(QueueActions, PubId(draft)));
			Assert.Equal((2L << 16).ToString(), Sql("select VERSION from MI_MAIN where PUB_ID = @PUB_ID", PubId(draft)));

			// A List entry matches by definition id and name; one given but empty stands for any.
			string mapping = Path.Combine(setup, "lists.xml");
			File.WriteAllText(mapping, "<Configuration><Lists DefaultEnabled='true'><List DefinitionId='101' Name='Archive' Enabled='false' />"
				+ "<List Name='Notes' Enabled='false' /></Lists></Configuration>");
			Assert.False(HnContentClassMapping.IsListEnabled("101", "archive", mapping, null));
			Assert.True(HnContentClassMapping.IsListEnabled("100", "Archive", mapping, null));
			Assert.False(HnContentClassMapping.IsListEnabled("100", "Notes", mapping, null));
			Assert.True(HnContentClassMapping.IsListEnabled("101", "Docs", mapping, null));
			Assert.False(HnContentClassMapping.IsListEnabled("101", "Docs", Path.Combine(setup, "missing.xml"), null));
		}

		[Fact]
		public void FieldValuesAreReadInEveryMappingSyntax()
		{
			SPWeb web = NewSite();
			SPList countries = AddList(web, "Countries", SPListTemplateType.GenericList, false);
			countries.Fields.Add("Code", SPFieldType.Text, false);
			SPListItem country = countries.Items.Add();
			country["Code"] = "DE";
			country["Title"] = "Germany";
			country.Update();

			SPList docs = AddList(web, "Docs", SPListTemplateType.GenericList, false);
			docs.Fields.Add("Tags", SPFieldType.MultiChoice, false);
			docs.Fields.Add("Owners", SPFieldType.User, false);
			docs.Fields.Add("Country Code", SPFieldType.Text, false);
			SPListItem item = docs.Items.Add();
			item["Tags"] = ";#red;#green;#";
			item["Owners"] = "5;#Ann;#7;#Bob";
			item["Country Code"] = "DE";
			item.Update();

			HnFieldProxy proxy = new HnFieldProxy(item);
			Assert.Equal("red;green", proxy.GetFieldValue("Tags"));
			Assert.Equal("green", proxy.GetFieldValue("Tags[1]"));
			Assert.Equal("", proxy.GetFieldValue("Tags[5]"));
			Assert.Equal("True", proxy.GetFieldValue("Tags{gree}"));
			Assert.Equal("Ann;Bob", proxy.GetFieldValue("Owners"));
			Assert.Equal("7", proxy.GetFieldValue("Owners[2]"));
			Assert.Equal("DE", proxy.GetFieldValue("Country_x0020_Code"));
			Assert.Equal("Germany", proxy.GetFieldValue("Country Code=Code@/Lists/Countries(Title)"));
			Assert.Equal("", proxy.GetFieldValue("Country Code=Code@/Lists/Nowhere(Title)"));
			Assert.Null(proxy.GetFieldValue("Missing"));
		}

		[Fact]
		public void ExcludedMetadataDoesNotMakeAMainEntryNew()
		{
			Func<string, HNMainEntry> entry = value =>
			{
				HNDmsApi api = new HNDmsApi("Publish", "SharePoint", null, false);
				api.Pub_ID = "p";
				api.AddMetaData("hnfiletimelastmodified", value);
				api.CopyMetaData();
				return new HNMainEntry(api.SoapMessage);
			};
			HNMainEntry.ExcludedMetaDataNames = null;
			Assert.NotEqual(entry("1").GetHashCode(), entry("2").GetHashCode());
			HNMainEntry.ExcludedMetaDataNames = "x; hnfiletimelastmodified";
			Assert.Equal(entry("1").GetHashCode(), entry("2").GetHashCode());
			HNMainEntry.ExcludedMetaDataNames = null;
		}

		[Fact]
		public void SiteCreationFeatureBuildsAndRemovesThePortal()
		{
			SPWeb root = NewSite();
			SPFeatureDefinition feature = new SPFeatureDefinition
			{
				DisplayName = "HNSiteCreation",
				ReceiverAssembly = "DalleMex.SharePoint.SiteCreation",
				ReceiverClass = "DalleMex.SharePoint.SiteCreation.HNFeatureReceiver",
			};
			root.Site.Features.Add(feature);

			SPWeb intranet = root.Webs["Intranet6"];
			Assert.True(intranet.Exists);
			Assert.True(intranet.Webs["DocumentLibraries"].Exists);
			var top = intranet.Navigation.TopNavigationBar;
			Assert.Equal(2, top.Count);
			Assert.Equal("/Intranet6/Publications/pages/start.aspx", top[0].Url);
			Assert.Equal("Document Libraries", top[1].Title);
			Assert.Equal("/Intranet6/_layouts/dallemex/HNAdminWebServices/pages/masterindex.aspx", top[1].Children[0].Url);
			Assert.Equal("DalleMex Info", top[1].Children[1].Title);

			root.Site.Features.Remove(feature);
			Assert.False(root.Webs["Intranet6"].Exists);
			Assert.False(intranet.Exists);
		}

		[Fact]
		public void CustomWebFeatureDeletesTheFilesItPlaced()
		{
			SPWeb web = NewSite();
			SPList styles = AddList(web, "Style Library", SPListTemplateType.DocumentLibrary, false);
			SPFolder folder = styles.RootFolder.SubFolders.Add("HNWCMS");
			folder.Files.Add("StandardList.xsl", new byte[] { 1 });
			folder.Files.Add("own.css", new byte[] { 1 });
			SPFeatureDefinition feature = new SPFeatureDefinition
			{
				DisplayName = "WSSWCMS",
				ReceiverAssembly = "DalleMex.Custom.Web",
				ReceiverClass = "DalleMex.Custom.Web.WSSWCMSFeatureReceiver",
			};
			web.Features.Add(feature);
			web.Features.Remove(feature);
			Assert.False(web.GetFile("Style Library/HNWCMS/StandardList.xsl").Exists);
			Assert.True(web.GetFile("Style Library/HNWCMS/own.css").Exists);

			// Files already gone stop nothing: deactivation goes on.
			web.Features.Add(feature);
			web.Features.Remove(feature);
			Assert.Equal(0, web.Features.Count);
		}

		/// <summary>Runs a page holding the controls for a request of the URL, as the web server does.</summary>
		static string Render(string url, params Control[] controls)
		{
			AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
			AppDomain.CurrentDomain.SetData(".appVPath", "/");
			StringWriter output = new StringWriter();
			Uri uri = new Uri(url);
			HttpContext context = new HttpContext(new HttpRequest("", uri.GetLeftPart(UriPartial.Path), uri.Query.TrimStart('?')), new HttpResponse(output));
			HttpContext.Current = context;
			return Render(context, controls, output);
		}

		static string Render(HttpContext context, Control[] controls, StringWriter output)
		{
			HostPage page = new HostPage { Parts = controls };
			page.ProcessRequest(context);
			context.Response.Flush();
			return output.ToString();
		}

		class HostPage : Page
		{
			public Control[] Parts;

			protected override void FrameworkInitialize()
			{
				base.FrameworkInitialize();
				Controls.Add(new HtmlHead());
				HtmlForm form = new HtmlForm();
				Controls.Add(form);
				foreach (Control part in Parts) form.Controls.Add(part);
			}
		}

		[Fact]
		public void ListViewWebPartShowsTheListThroughItsStyleSheet()
		{
			SPWeb root = NewSite();
			SPWeb intranet = root.Webs.Add("Intranet6", "Intranet", "", 1033, "STS#0", false, false);
			SPList styles = AddList(intranet, "Style Library", SPListTemplateType.DocumentLibrary, false);
			styles.RootFolder.SubFolders.Add("HNWCMS").Files.Add("StandardList.xsl",
				File.ReadAllBytes(Path.Combine(setup, "TEMPLATE", "FEATURES", "WSSWCMS", "StandardList.xsl")));
			SPList pubs = AddList(root, "Pubs", SPListTemplateType.DocumentLibrary, false);
			pubs.Fields.Add("PUB_AUTHOR", SPFieldType.Text, false);
			foreach (string name in new[] { "Guide", "Manual" })
			{
				SPListItem item = pubs.RootFolder.Files.Add(name + ".pdf", new byte[] { 1 }).Item;
				item["PUB_AUTHOR"] = name == "Guide" ? "Ann & Bob" : "Eve";
				item.Update();
			}
			pubs.Views.Add("title", new StringCollection { "FileLeafRef", "PUB_AUTHOR" },
				"<Where><Neq><FieldRef Name='PUB_AUTHOR'/><Value Type='Text'>Eve</Value></Neq></Where>", 15, false, true);

			string html = Render(root.Url + "/Pubs/Forms/title.aspx?listName=Pubs&view=title", new HnListView());
			Assert.Contains("<li><a href=\"" + root.Url + "/Pubs/Guide.pdf\">Guide.pdf - Ann &amp; Bob</a></li>", html);
			Assert.DoesNotContain("Manual", html);

			html = Render(root.Url + "/Pubs/Forms/title.aspx?listName=Pubs&view=author", new HnListView());
			Assert.Contains("Details: Non-existing list or view specified.", html);
		}

		[Fact]
		public void ListViewModelTakesEachFieldTypeApart()
		{
			SPWeb web = NewSite();
			SPList countries = AddList(web, "Countries", SPListTemplateType.GenericList, false);
			SPList pubs = AddList(web, "Pubs", SPListTemplateType.GenericList, false);
			string country = pubs.Fields.Add("Country", SPFieldType.Lookup, false);
			((SPFieldLookup)pubs.Fields.GetFieldByInternalName(country)).LookupList = countries.ID.ToString("B");
			pubs.Fields.Add("Author", SPFieldType.User, false);
			pubs.Fields.Add("Link", SPFieldType.URL, false);
			pubs.Fields.Add("Year", SPFieldType.Calculated, false);
			foreach (string year in new[] { "2023", "2024", "2024" })
			{
				SPListItem item = pubs.Items.Add();
				item["Country"] = "3;#Germany";
				item["Author"] = "5;#Ann";
				item["Link"] = "http://example.org/a, Example";
				item["Year"] = "string;#" + year;
				item.Update();
			}
			SPView view = pubs.Views.Add("year", new StringCollection { "ID", "Country", "Author", "Link", "Year" },
				"<GroupBy><FieldRef Name='Year'/></GroupBy>", 30, true, false);

			HnListViewUtil model = HnSPListUtil.GenerateListViewObjectModel(view, "year");
			Assert.Equal(3, model.Rows.Count);
			Assert.Equal("year", model.GroupStyle);
			Assert.Equal(web.Url + "/Lists/Pubs/", model.RootUrl);
			HnLViewRow row = model.Rows[0];
			Assert.Equal("1", row.RowValues[0].Parts[0].Value);
			Assert.Equal(new[] { "Germany", "Lists/Countries/DispForm.aspx", "3" }, Parts(row.RowValues[1]));
			Assert.Equal(new[] { "Ann", "5" }, Parts(row.RowValues[2]));
			Assert.Equal(new[] { "http://example.org/a", "Example" }, Parts(row.RowValues[3]));
			Assert.Equal(new[] { "2023" }, Parts(row.RowValues[4]));
			Assert.Equal("2023", row.GroupBy);
			Assert.Equal(2, model.Groups.Count);
			Assert.Equal("2024", model.Groups[1].GroupBy);

			// Grouped by a field whose internal name differs from its title, which the items, like a number and a date, leave empty.
			pubs.Fields.Add("Pub Year", SPFieldType.Text, false);
			pubs.Fields.Add("Pages", SPFieldType.Number, false);
			pubs.Fields.Add("Due", SPFieldType.DateTime, false);
			model = HnSPListUtil.GenerateListViewObjectModel(pubs.Views.Add("pubyear", new StringCollection { "ID", "Pages", "Due" },
				"<GroupBy><FieldRef Name='Pub_x0020_Year'/></GroupBy>", 30, true, false));
			Assert.Equal(new[] { "" }, Parts(model.Rows[0].RowValues[1]));
			Assert.Equal(new[] { "" }, Parts(model.Rows[0].RowValues[2]));
			Assert.Equal("", model.Rows[0].GroupBy);
			Assert.Single(model.Groups);
		}

		static string[] Parts(HnLViewRowValue value)
		{
			string[] parts = new string[value.Parts.Count];
			for (int i = 0; i < parts.Length; i++) parts[i] = value.Parts[i].Value;
			return parts;
		}

		[Fact]
		public void TopicWebPartsShowTheTopicTheyAreGiven()
		{
			SPWeb web = NewSite();
			SPList pubs = AddList(web, "Pubs", SPListTemplateType.DocumentLibrary, false);
			foreach (string name in new[] { "PublicationFolderTitle", "PUB_ID", "PUB_START", "DOC_UNID", "PARENT_DOC_UNID", "DOC_LEVEL", "DOC_HEADING", "PUB_TITLE", "PUB_CATEGORY",
				"PUB_AUTHOR", "Comments", "LAST_MOD_BY", "DISPLAY_VERSION" })
				pubs.Fields.Add(name, SPFieldType.Text, false);
			SPFolder publication = pubs.RootFolder.SubFolders.Add("p1");
			publication.Item["PublicationFolderTitle"] = "Handbook";
			Func<string, string, string, string, SPListItem> topic = (id, parent, level, heading) =>
			{
				SPListItem item = publication.SubFolders.Add(id).Files.Add("topic.aspx", new byte[] { 1 }).Item;
				item["PUB_ID"] = "p1";
				item["DOC_UNID"] = id;
				item["PARENT_DOC_UNID"] = parent;
				item["DOC_LEVEL"] = level;
				item["DOC_HEADING"] = heading;
				item["PUB_TITLE"] = "Handbook <2024>";
				item["PUB_CATEGORY"] = "Guides";
				item["PUB_START"] = parent == "" ? "True" : "False";
				return item;
			};
			topic("t1", "", "1", "Start");
			topic("t2", "t1", "2", "Details");

			string html = Render(web.Url + "/Pubs/p1/t2/topic.aspx?tid=t2&pid=p1&listName=Pubs", new PubInfo(), new BCrumb());
			Assert.Contains("<td>Details</td>", html);
			Assert.Contains("<td>Handbook &lt;2024&gt;</td>", html);
			Assert.Contains("Guides » <a href=\"" + web.Url + "/Pubs/p1/t1/topic.aspx\">Handbook</a>", html);
			Assert.Contains("Handbook</a>» <a href=\"" + web.Url + "/Pubs/p1/t1/topic.aspx\">Start</a> » Details</div>", html);

			// Without a topic in the request the parts write nothing.
			html = Render(web.Url + "/Pubs/p1/t2/topic.aspx?listName=Pubs", new PubInfo(), new BCrumb());
			Assert.DoesNotContain("hnPubInfo", html);
			Assert.DoesNotContain("hnBreadCrumb", html);
		}

		/// <summary>A publication p1 in the library Pubs with the topic t1 (type topic) and its child t2 (a PDF).</summary>
		static SPWeb Publication()
		{
			SPWeb web = NewSite();
			SPList pubs = AddList(web, "Pubs", SPListTemplateType.DocumentLibrary, false);
			foreach (string name in new[] { "PublicationFolderTitle", "PUB_ID", "DOC_UNID", "PARENT_DOC_UNID", "DOC_LEVEL", "DOC_HEADING", "PUB_TITLE", "PUB_CATEGORY",
				"PUB_AUTHOR", "Comments", "LAST_MOD_BY", "DISPLAY_VERSION", "TOPIC_TYPE", "TRANSFORMED", "ATTACHMENT_NAME", "HNTransformedStyle", "URL_DMS" })
				pubs.Fields.Add(name, SPFieldType.Text, false);
			SPFolder publication = pubs.RootFolder.SubFolders.Add("p1");
			publication.Item["PublicationFolderTitle"] = "Handbook";
			foreach (string[] topic in new[] { new[] { "t1", "", "1", "Start", "topic", "<p>Welcome</p>", "" }, new[] { "t2", "t1", "2", "Details", "pdf", "", "Details.pdf" } })
			{
				SPListItem item = publication.SubFolders.Add(topic[0]).Files.Add("topic.aspx", new byte[] { 1 }).Item;
				item["PUB_ID"] = "p1";
				item["DOC_UNID"] = topic[0];
				item["PARENT_DOC_UNID"] = topic[1];
				item["DOC_LEVEL"] = topic[2];
				item["DOC_HEADING"] = topic[3];
				item["PUB_TITLE"] = "Handbook";
				item["PUB_CATEGORY"] = "Guides";
				item["TOPIC_TYPE"] = topic[4];
				item["TRANSFORMED"] = topic[5];
				item["ATTACHMENT_NAME"] = topic[6];
				item.Update();
			}
			return web;
		}

		[Fact]
		public void ContentWebPartShowsATopicsHtmlOrItsAttachment()
		{
			SPWeb web = Publication();
			string html = Render(web.Url + "/Pubs/p1/t1/topic.aspx?tid=t1&pid=p1&listName=Pubs", new Content());
			Assert.Contains("<div class=\"hnTopicContent\"><p>Welcome</p></div>", html);
			Assert.DoesNotContain("<iframe", html);
			Assert.DoesNotContain("<object", html);

			html = Render(web.Url + "/Pubs/p1/t2/topic.aspx?tid=t2&pid=p1&listName=Pubs", new Content());
			Assert.Contains("<iframe src=\"" + web.Url + "/Pubs/p1/t2/Details.pdf\"", html);
			Assert.Contains("var ATTACHMENT_NAME ='Details.pdf';", html);
			Assert.DoesNotContain("hnTopicContent", html);

			SPListItem flash = web.GetFile("Pubs/p1/t2/topic.aspx").Item;
			flash["TOPIC_TYPE"] = "flash";
			flash.Update();
			html = Render(web.Url + "/Pubs/p1/t2/topic.aspx?tid=t2&pid=p1&listName=Pubs", new Content());
			Assert.Contains("<object type=\"application/x-shockwave-flash\" data=\"" + web.Url + "/Pubs/p1/t2/Details.pdf\"", html);
			Assert.DoesNotContain("<iframe", html);
		}

		[Fact]
		public void PortalPagesFillTheControlsOfTheirMasterPage()
		{
			// The test folder is the web application: its _catalogs/masterpage holds DalleMex.WSS.WCMS's page files, its bin the parts.
			Portal portal = (Portal)ApplicationHost.CreateApplicationHost(typeof(Portal), "/", AppDomain.CurrentDomain.BaseDirectory);
			string[] pages = portal.Run(PortalPages);

			// The topic page of a PDF topic: the publication's title, no previous/next cell, the view's menu item chosen,
			// and the web parts of the master page's web part manager given the topic.
			Assert.Contains("<h1>Handbook</h1>", pages[0]);
			Assert.Contains("<td id=\"ctl00_PlaceHolderMain_tdPubCategory\">Guides » Handbook » </td>", pages[0]);
			Assert.Contains("id=\"ctl00_PlaceHolderMain_lnkFullScreen\" href=\"" + pages[4] + "/Pubs/p1/t2/topic.aspx?mode=fullscreen\"", pages[0]);
			Assert.DoesNotContain("tdPrevNext", pages[0]);
			Assert.Contains("<a class=\"level1 selected\" href=\"../../Intranet6/Publications/Pages/author.aspx\">Author</a>", pages[0]);
			Assert.Contains("» <a href=\"" + pages[4] + "/Pubs/p1/t1/topic.aspx\">Start</a> » Details</div>", pages[0]);
			Assert.Contains("<iframe src=\"" + pages[4] + "/Pubs/p1/t2/Details.pdf\"", pages[0]);
			Assert.Contains("<div id=\"divTreeNavigation\"></div>", pages[0]);

			// Full screen: the topic page sends the reader to hnfullscreenDefault.aspx, which hides the contents cell.
			Assert.Contains(pages[4] + "/Pubs/p1/t2/hnfullscreenDefault.aspx", pages[1]);
			Assert.Contains("<td id=\"ctl00_PlaceHolderMain_tdPubTitle\"><h4>Handbook</h4></td>", pages[2]);
			Assert.Contains("<td id=\"ctl00_PlaceHolderMain_block4\" style=\"display:none;\"></td>", pages[2]);
			// The site collection is the root of its host: the script's root path is empty, as on the topic page.
			Assert.Contains("var rootUrl ='';", pages[2]);

			Assert.Contains("\tDalleMex Help\n</title>", pages[3]);
			Assert.Contains("id=\"ctl00_PlaceHolderMain_lStartPage\" href=\"" + pages[4] + "/intranet6/publications/pages/start.aspx\"", pages[3]);
		}

		/// <summary>In the web application: the pages for the topic t2 of Publication(), and the site's URL.</summary>
		static string[] PortalPages()
		{
			SPWeb web = Publication();
			string pages = web.Url + "/_catalogs/masterpage/", query = "?tid=t2&pid=p1&listName=Pubs";
			Func<string, string> get = SharePointHost.Program.Get;
			return new[] { get(pages + "defaultPage.aspx" + query + "&view=author"), get(pages + "defaultPage.aspx" + query + "&mode=fullscreen"),
				get(pages + "hnfullscreenDefault.aspx" + query), get(pages + "help.aspx" + query), web.Url };
		}

		/// <summary>A web application on the test folder, in an application domain of its own, as a web server runs one.</summary>
		public class Portal : MarshalByRefObject
		{
			public string[] Run(Func<string[]> requests)
			{
				return requests();
			}
		}

		[Fact]
		public void HtmlFieldIsEditedInTheEditorOnNewAndEditFormsAndShownOnDisplayForms()
		{
			SPWeb web = NewSite();
			SPList pages = AddList(web, "Pages", SPListTemplateType.GenericList, false);
			pages.Fields.Add(new HNCustomHtmlField(pages.Fields, "HNCustomHtmlField", "Body"));
			SPListItem item = pages.Items.Add();
			item["Body"] = "<p>Hello</p>";
			item.Update();

			Func<SPControlMode, BaseFieldControl> control = mode =>
			{
				BaseFieldControl fieldControl = pages.Fields["Body"].FieldRenderingControl;
				fieldControl.ControlMode = mode;
				return fieldControl;
			};
			Func<SPControlMode, BaseFieldControl, string> render = (mode, fieldControl) =>
			{
				AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
				AppDomain.CurrentDomain.SetData(".appVPath", "/");
				StringWriter output = new StringWriter();
				HttpContext context = new HttpContext(new HttpRequest("", web.Url + "/Lists/Pages/EditForm.aspx", ""), new HttpResponse(output));
				HttpContext.Current = context;
				SPContext.GetContext(context, mode == SPControlMode.New ? 0 : item.ID, pages.ID, web);
				return Render(context, new Control[] { fieldControl }, output);
			};

			BaseFieldControl edit = control(SPControlMode.Edit);
			Assert.Contains("&lt;p&gt;Hello&lt;/p&gt;</textarea>", render(SPControlMode.Edit, edit));
			edit.Value = "<p>Bye</p>";
			edit.UpdateFieldValueInItem();
			Assert.Equal("<p>Bye</p>", item["Body"]);

			Assert.Contains("></textarea>", render(SPControlMode.New, control(SPControlMode.New)));
			string display = render(SPControlMode.Display, control(SPControlMode.Display));
			Assert.DoesNotContain("textarea", display);
			Assert.Contains("&lt;p&gt;Bye&lt;/p&gt;", display);
		}
	}
}
