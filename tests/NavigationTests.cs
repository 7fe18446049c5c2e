using System.Text.RegularExpressions;
using Xunit;

namespace DalleMex.Tests
{
    /// <summary>The central navigation example page (DalleMex.MasterIndex.Administration), served by run-sites.</summary>
    public class NavigationTests : IClassFixture<SitesFixture>
    {
        readonly SitesFixture sites;

        public NavigationTests(SitesFixture sites) { this.sites = sites; }

        [Fact]
        public void CentralNavigation_BlocksAndVersionFromManifest()
        {
            string page = new Browser(sites.BaseUrl).Get("_layouts/hn4fwebctrl_client/Default.aspx");
            // The xhtml description keeps its markup.
            Assert.Contains("<td>Administration of the <b>DalleMex</b> sites.</td>", page);
            // One cell a block, each holding its own links only.
            string[] cells = Regex.Split(page, "<h3 class=\"standardheader\">");
            Assert.Equal(3, cells.Length);
            Assert.StartsWith("Configuration</h3>", cells[1]);
            Assert.Contains("<img src=\"images/dot.gif\" width=\"4\" height=\"4\" alt=\"\" />&nbsp;</td><td class=\"descriptiontext\">"
                + "<a href=\"/HNFieldMappingAdmin/Default.aspx\" target=\"_self\" title=\"Edit the field mappings\">Field mapping</a>", cells[1]);
            Assert.DoesNotContain("/HNS/", cells[1]);
            Assert.StartsWith("Master index</h3>", cells[2]);
            Assert.Contains(">Schemas</a>", cells[2]);
            Assert.DoesNotContain("/HNConfiguration/", cells[2]);
            // The version control writes the manifest's version attribute.
            Assert.Contains("<span id=\"version\">1.0.0-pre</span>", page);
        }
    }
}
