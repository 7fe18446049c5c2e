using System.IO;
using System.Xml;
using System.Xml.Schema;
using DalleMex.MasterIndexManager;
using DalleMex.Taxonomy.Data;
using Xunit;

namespace DalleMex.Tests
{
    /// <summary>
    /// The rules of the master index (DalleMex.MasterIndexManager) and taxonomy (DalleMex.Taxonomy.Data) libraries that need no SQL Server.
    /// </summary>
    public class MasterIndexTests
    {
        static string Data(string name)
        {
            return Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data", "MasterIndex", name);
        }

        [Fact]
        public void SearchDefinitionBuildsTheWhereText()
        {
            SearchDefinition sd = new SearchDefinition();
            sd.Add(new SearchItem("PUB_TITLE", "LIKE", "O'Neil*", "VARCHAR", "AND"));
            sd.Add(new SearchItem("DOC_TYPE", "In", "a;b'c", "VARCHAR", "OR"));
            Assert.Equal("( ( PUB_TITLE LIKE 'O''Neil%' ) AND DOC_TYPE IN ('a','b''c')  )", sd.ToString());

            sd = new SearchDefinition();
            sd.Add(new SearchItem("PUB_DATE", ">=", "2024-01-02 03:04:05", "DATETIME", "AND"));
            sd.Add(new SearchItem("EFFECTIVE", "=", "--------", "VARCHAR", "AND"));
            sd.Add(new SearchItem("LAST_MOD", "In", "2024-01-01;2024-02-01", "datetime", ""));
            Assert.Equal("( ( CONVERT(VARCHAR,PUB_DATE,120) >= CONVERT(VARCHAR,CONVERT(DATETIME,'2024-01-02 03:04:05',120),120) )"
                + " AND ( EFFECTIVE IS NULL ) AND CONVERT(VARCHAR,LAST_MOD,120) IN (( CONVERT(VARCHAR,CONVERT(DATETIME,'2024-01-01',120),120) ),"
                + "( CONVERT(VARCHAR,CONVERT(DATETIME,'2024-02-01',120),120) ))   )", sd.ToString());

            // criteria handed in as text are used as they stand, whatever items are added
            sd = new SearchDefinition("DOC_ID = 'x'");
            sd.Add(new SearchItem("PUB_ID", "=", "1", "VARCHAR", "AND"));
            Assert.Equal("DOC_ID = 'x'", sd.ToString());
            Assert.Equal("", new SearchDefinition().ToString());
        }

        [Fact]
        public void ProfilesFileIsRead()
        {
            MIProfiles profiles = new MIProfiles(Data("profiles.xml"));
            Assert.Equal(2, profiles.Count);
            Assert.Equal("default", profiles[0].DOC_TYPE);
            Assert.True(profiles[0].PDF_FORMAT);
            Assert.False(profiles[0].HTML_FORMAT);
            Assert.Equal(2, profiles[0].EFFECTIVE_VERSION_MANAGEMENT);
            Assert.Equal(-1, profiles[0].EFFECTIVE_VERSION_RETENTION);
            Assert.Equal("manual", profiles[1].SCHEMA_NAME);
        }

        [Fact]
        public void ResourceTextIsFoundByPartOfItsName()
        {
            string xsd = Tools.GetStringFromResource(new MIProfiles(), "profiles.xsd");
            Assert.StartsWith("<?xml", xsd);
            Assert.EndsWith("</xs:schema>\n", xsd);
            Assert.Equal("Resource Not Found!", Tools.GetStringFromResource(new MIProfiles(), "html_none.txt"));
        }

        [Fact]
        public void TaxonomyTreeIsLinkedAndItsSnapshotTracksChanges()
        {
            VtdDatabase db = new VtdDatabase();
            VtdStructure s = new VtdStructure("1033");
            s.Id = "s1";
            db.Structures.Add(s);
            VtdElement a = new VtdElement("1033"), b = new VtdElement("1033"), c = new VtdElement("1033");
            a.Id = "a"; b.Id = "b"; c.Id = "c";
            a.Attributes["1033"].Title = "A"; c.Attributes["1033"].Title = "C";
            s.Elements.Add(a);
            s.Elements.Add(b);
            a.Elements.Add(c);

            Assert.Equal("A > C", db.GetElementById("c").GetBreadcrump("1033", " > "));
            db.setDatabaseXml();
            Assert.False(db.IsDirty);
            XmlDocument snapshot = new XmlDocument();
            snapshot.LoadXml(db.DatabaseXml);
            XmlElement xa = (XmlElement)snapshot.SelectSingleNode("//Structure[@id='s1']/Elements/Element[@id='a']");
            Assert.Equal("b", xa.GetAttribute("nextelementid"));
            Assert.Equal("s1", xa.GetAttribute("structureid"));
            XmlElement xb = (XmlElement)snapshot.SelectSingleNode("//Structure/Elements/Element[@id='b']");
            Assert.Equal("a", xb.GetAttribute("previouselementid"));
            Assert.Equal("1", xb.GetAttribute("sortorder"));
            XmlElement xc = (XmlElement)xa.SelectSingleNode("Elements/Element[@id='c']");
            Assert.Equal("a", xc.GetAttribute("parentelementid"));
            Assert.Equal("s1", xc.GetAttribute("structureid"));

            c.Attributes["1033"].Title = "C2";
            Assert.True(db.IsDirty);
        }
    }
}
