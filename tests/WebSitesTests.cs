using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace DalleMex.Tests
{
    /// <summary>
    /// Starts both web sites with run-sites (nginx and fastcgi-mono-server4 on free ports, a folder of
    /// their own for the configuration and mapping files) and stops them after the tests.
    /// </summary>
    public class SitesFixture : IDisposable
    {
        public readonly string Root, Data, BaseUrl;
        readonly int port, fcgiPort;
        readonly string setpriv;

        public SitesFixture() : this(null) { }

        /// <summary>setpriv: the account the sites run as (setpriv's options), null for the one running the tests.</summary>
        protected SitesFixture(string setpriv)
        {
            this.setpriv = setpriv;
            Root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Root, "run-sites"))) Root = Path.GetDirectoryName(Root);
            Data = Path.Combine(Path.GetTempPath(), "dallemex-sites-" + Guid.NewGuid().ToString("N"));
            port = FreePort();
            fcgiPort = FreePort();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            RunSites("");
            var browser = new Browser(BaseUrl);
            for (int i = 0; i < 120 && browser.Status("HNConfiguration/Frames.htm") != HttpStatusCode.OK; i++)
                System.Threading.Thread.Sleep(500);
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int p = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return p;
        }

        void RunSites(string argument)
        {
            string command = "\"" + Path.Combine(Root, "run-sites") + "\" " + argument;
            var psi = setpriv == null || argument == "stop" ? new ProcessStartInfo("bash", command)
                : new ProcessStartInfo("setpriv", setpriv + " bash " + command);
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["PORT"] = port.ToString();
            psi.EnvironmentVariables["FCGI_PORT"] = fcgiPort.ToString();
            psi.EnvironmentVariables["DATA"] = Data;
            psi.EnvironmentVariables["BUILD"] = "0";
            using (var p = Process.Start(psi)) p.WaitForExit(300000);
        }

        public void Dispose()
        {
            RunSites("stop");
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }

    /// <summary>One session on the sites: its cookie, page requests, postbacks and remote scripting calls.</summary>
    public class Browser
    {
        readonly HttpClient client;

        public Browser(string baseUrl)
        {
            client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false })
                { BaseAddress = new Uri(baseUrl), Timeout = TimeSpan.FromMinutes(2) };
        }

        public HttpStatusCode Status(string path)
        {
            try { return client.GetAsync(path).Result.StatusCode; }
            catch (AggregateException) { return 0; }
        }

        public string Get(string path)
        {
            var response = client.GetAsync(path).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>What the page's method answers to the client's rsCall(method, args).</summary>
        public string Call(string page, string method, params string[] args)
        {
            string url = page + (page.Contains("?") ? "&" : "?") + "RS_METHOD=" + method;
            for (int i = 0; i < args.Length; i++) url += "&RS_P" + i + "=" + Uri.EscapeDataString(args[i]);
            return Get(url);
        }

        /// <summary>Loads the page, then posts it back as __doPostBack(target, argument) with the fields given.</summary>
        public string PostBack(string page, string target, string argument, params string[] fields)
        {
            string html = Get(page);
            var form = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("__VIEWSTATE", ""),
                new KeyValuePair<string, string>("__VIEWSTATE_KEY", Regex.Match(html, "VIEWSTATE_[0-9A-F]+_[0-9A-F]+_[0-9]+").Value),
                new KeyValuePair<string, string>("__EVENTTARGET", target),
                new KeyValuePair<string, string>("__EVENTARGUMENT", argument),
            };
            for (int i = 0; i + 1 < fields.Length; i += 2) form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            var response = client.PostAsync(page, new FormUrlEncodedContent(form)).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        public static string NodeId(string html, string form)
        {
            return Regex.Match(html, Regex.Escape(form) + @"\?nodeId=(\w+)").Groups[1].Value;
        }
    }

    /// <summary>The sites run by nobody, an account in neither AdminGroup nor PowerUsersGroup.</summary>
    public class NoGroupSitesFixture : SitesFixture
    {
        public NoGroupSitesFixture() : base("--reuid=nobody --regid=nogroup --clear-groups") { }
    }

    public class WebSitesTests : IClassFixture<SitesFixture>
    {
        readonly SitesFixture sites;

        public WebSitesTests(SitesFixture sites) { this.sites = sites; }

        string ConfigurationFile { get { return File.ReadAllText(Path.Combine(sites.Data, "DallemexConfiguration.xml")); } }

        [Fact]
        public void Configuration_AttributeEditedInFormLandsInFileOnSave()
        {
            var b = new Browser(sites.BaseUrl);
            Assert.Equal(HttpStatusCode.Found, b.Status("HNConfiguration/Default.aspx"));
            string nav = b.Get("HNConfiguration/Navigation.aspx");
            string dms = Browser.NodeId(nav, "DmsServer/DocumentManagementSystemForm.aspx");
            string form = "HNConfiguration/DmsServer/DocumentManagementSystemForm.aspx?nodeId=" + dms;
            Assert.Contains("ccUpdateText(&#39;" + dms + "_PubInfoDirectory&#39;)", b.Get(form));

            Assert.Equal("changed", b.Call(form, "RemoteUpdate", dms + "_PubInfoDirectory", "edited<dir>"));
            Assert.DoesNotContain("edited", ConfigurationFile);
            b.Call("HNConfiguration/Header.aspx", "RemoteSave");
            Assert.Contains("PubInfoDirectory=\"edited&lt;dir&gt;\"", ConfigurationFile);
        }

        [Fact]
        public void Configuration_NewKnowledgeTransformationEditedInItsForm()
        {
            var b = new Browser(sites.BaseUrl);
            string publishing = Browser.NodeId(b.Get("HNConfiguration/Navigation.aspx"), "PublishingServerForm.aspx");
            string nav = b.PostBack("HNConfiguration/Navigation.aspx", "pMenu", publishing + "::New KnowledgeTransformation");
            string kt = Browser.NodeId(nav, "PublishingServer/KnowledgeTransformationForm.aspx");
            string form = "HNConfiguration/PublishingServer/KnowledgeTransformationForm.aspx?nodeId=" + kt;
            Assert.Contains("ccUpdateText(&#39;" + kt + "_ConversionUrl&#39;)", b.Get(form));

            Assert.Equal("changed", b.Call(form, "RemoteUpdate", kt + "_WorkDirectory", "work"));
            b.Call("HNConfiguration/Header.aspx", "RemoteSave");
            var saved = new XmlDocument();
            saved.LoadXml(ConfigurationFile);
            // As the KT services read it.
            var read = new DalleMex.Common.Configuration.PublishingServer.HNKnowledgeTransformation(saved.SelectSingleNode("//Disabled_KnowledgeTransformation"));
            Assert.Equal("work", read.WorkDirectory);
        }

        [Fact]
        public void Configuration_NavigationAddsAndRemovesNode()
        {
            var b = new Browser(sites.BaseUrl);
            string transmission = Browser.NodeId(b.Get("HNConfiguration/Navigation.aspx"), "TransmissionForm.aspx");

            string nav = b.PostBack("HNConfiguration/Navigation.aspx", "tMenu", transmission + "::New Soap");
            string soap = Browser.NodeId(nav, "Transmission/SoapForm.aspx");
            Assert.NotEqual("", soap);
            b.Call("HNConfiguration/Header.aspx", "RemoteSave");
            Assert.Contains("Soap ", ConfigurationFile);
            // The menu of the new last child, disabled, offers Move Up, Copy and Remove (indexes 0, 2, 5).
            Assert.Contains("mShow(&#39;sMenu&#39;,&#39;" + soap + "&#39;,6,&#39;0;2;5;&#39;)", b.Get("HNConfiguration/Navigation.aspx"));

            nav = b.PostBack("HNConfiguration/Navigation.aspx", "sMenu", soap + "::Remove");
            Assert.DoesNotContain("SoapForm.aspx", nav);
            Assert.Contains("clearContents();", nav);
            b.Call("HNConfiguration/Header.aspx", "RemoteSave");
            Assert.DoesNotContain("Soap ", ConfigurationFile);
        }

        static string JsAction(string header)
        {
            return Regex.Match(header, "<input name=\"jsAction\" id=\"jsAction\" type=\"hidden\"(?: value=\"([^\"]*)\")?").Groups[1].Value;
        }

        [Fact]
        public void Configuration_SaveWithCheckErrorsShowsCheckInfo()
        {
            var b = new Browser(sites.BaseUrl);
            string header = b.PostBack("HNConfiguration/Header.aspx", "", "",
                "configurationIsModified", "true", "jsAction", "", "saveImageButton.x", "1", "saveImageButton.y", "1");
            Assert.Equal("preSaveWithError", JsAction(header));
            Assert.Matches("<tr class=\"(Error|Warning)\">", b.Get("HNConfiguration/CheckInfo.aspx"));

            // Unmodified, the save button does nothing.
            header = b.PostBack("HNConfiguration/Header.aspx", "", "",
                "configurationIsModified", "false", "jsAction", "", "saveImageButton.x", "1", "saveImageButton.y", "1");
            Assert.Equal("", JsAction(header));
        }

        [Fact]
        public void FieldMapping_SelectedFileEditedAndSavedAs()
        {
            var b = new Browser(sites.BaseUrl);
            Assert.Equal(HttpStatusCode.Found, b.Status("HNFieldMappingAdmin/Default.aspx"));
            string fsc = Path.Combine(sites.Data, "FieldMapping", "fsc", "FscFieldMapping.xml");
            string selected = b.PostBack("HNFieldMappingAdmin/FieldMappingFileSelectForm.aspx", "radioButtonList_1", "", "radioButtonList", fsc);
            Assert.Contains("fileSelected('" + fsc + "')", selected);
            Assert.Contains("Field Mappings", b.Get("HNFieldMappingAdmin/Navigation.aspx"));

            string form = b.Get("HNFieldMappingAdmin/FieldMappingFSCForm.aspx");
            string root = Regex.Match(form, "var rsElementId = '(\\w+)'").Groups[1].Value;
            string title = Regex.Match(form, "value=\"Sample publication\" name=\"(\\w+)\"").Groups[1].Value;
            Assert.Equal("changed", b.Call("HNFieldMappingAdmin/FieldMappingFSCForm.aspx", "RemoteUpdate", root, title, "Edited title"));

            string copy = Path.Combine(sites.Data, "copy.xml");
            Assert.Equal("You have to specify an absolute path.", b.Call("HNFieldMappingAdmin/FieldMappingFileSaveAs.aspx", "RemoteSaveAs", "copy.xml", "false", ""));
            Assert.Equal("saved", b.Call("HNFieldMappingAdmin/FieldMappingFileSaveAs.aspx", "RemoteSaveAs", copy, "false", ""));
            Assert.Equal("File already exists.", b.Call("HNFieldMappingAdmin/FieldMappingFileSaveAs.aspx", "RemoteSaveAs", copy, "false", ""));
            var saved = new XmlDocument();
            saved.Load(copy);
            Assert.Equal("Edited title", saved.SelectSingleNode("/Configuration/Publication/Pub_Title").InnerText);
            Assert.DoesNotContain("Edited", File.ReadAllText(fsc));
        }
    }

    public class WebSitesNoGroupTests : IClassFixture<NoGroupSitesFixture>
    {
        readonly SitesFixture sites;

        public WebSitesNoGroupTests(NoGroupSitesFixture sites) { this.sites = sites; }

        [Fact]
        public void Configuration_UserInNoGroupSaves()
        {
            var b = new Browser(sites.BaseUrl);
            string dms = Browser.NodeId(b.Get("HNConfiguration/Navigation.aspx"), "DmsServer/DocumentManagementSystemForm.aspx");
            b.Call("HNConfiguration/DmsServer/DocumentManagementSystemForm.aspx?nodeId=" + dms, "RemoteUpdate", dms + "_PubInfoDirectory", "nobody");
            Assert.Equal("", b.Call("HNConfiguration/Header.aspx", "RemoteSave"));
            Assert.Contains("PubInfoDirectory=\"nobody\"", File.ReadAllText(Path.Combine(sites.Data, "DallemexConfiguration.xml")));
        }
    }
}

namespace DalleMex.Tests
{
    public class WebSitesRulesTests
    {
        [Fact]
        public void FieldMapping_DisabledElementsKeepThePrefix()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<Configuration><Additional><__Single Name=\"a\" /><Single Name=\"b\" /></Additional></Configuration>");
            var document = new HNFieldMappingAdmin.Model.HNDocument(file, "FSC");
            var singles = document.RootElement.GetAllChildrenByName("Additional")[0].GetAllChildrenByName("Single");
            Assert.Equal(2, singles.Length);
            Assert.False(singles[0].IsEnabled);
            singles[0].IsEnabled = true;
            singles[1].IsEnabled = false;
            Assert.True(document.IsModified);
            document.Save();
            string saved = File.ReadAllText(file);
            File.Delete(file);
            Assert.Contains("<Single Name=\"a\" />", saved);
            Assert.Contains("<__Single Name=\"b\" />", saved);
        }

        [Fact]
        public void FieldMapping_CopyKeepsTextAndFirstChildMoves()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<Configuration><Publication><Pub_Title>Sample publication</Pub_Title><Pub_Author>me</Pub_Author></Publication></Configuration>");
            var document = new HNFieldMappingAdmin.Model.HNDocument(file, "FSC");
            File.Delete(file);
            var publication = document.RootElement.GetAllChildrenByName("Publication")[0];
            var title = publication.GetAllChildrenByName("Pub_Title")[0];
            Assert.Equal("Sample publication", title.Clone(true).InnerText);
            Assert.True(publication.MoveChildTo(title, 1));
            Assert.Same(title, publication.AllChildren[1]);
        }

        [Fact]
        public void FieldMapping_AttributeValueEscapesEachCharacterOnce()
        {
            Assert.Equal("a&lt;b&gt; &amp; &apos;c&quot;", HNFieldMappingAdmin.Model.HNWebTools.EncodeAttributeValue("a<b> & 'c\""));
        }
    }
}
