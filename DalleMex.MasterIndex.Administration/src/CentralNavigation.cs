/*
 * Renders an administration navigation panel as HTML by filling three text templates embedded in
 * the assembly with values from an XML manifest. The manifest path comes from XmlManifestUrl, is
 * mapped to a server file and loaded once per control instance on first use. Render fills the
 * description, then one cell per block with that block's link rows, then writes the table before
 * the base rendering.
 */
using System;
using System.Text;
using System.Web;
using System.Xml;
using System.Web.UI;

namespace DalleMex.MasterIndex.Administration
{
    [ToolboxData("<{0}:CentralNavigation runat=server></{0}:CentralNavigation>")]
    public class CentralNavigation : System.Web.UI.WebControls.WebControl
    {
        private string _xmlManifestUrl = "";
        /// <summary>
        /// Cached manifest; once loaded, later changes to XmlManifestUrl do not reload it for this
        /// instance.
        /// </summary>
        XmlDocument _xmlManifest;

        public string XmlManifestUrl
        {
            get { return _xmlManifestUrl; }
            set { _xmlManifestUrl = value; }
        }

        private XmlDocument XmlManifest
        {
            get
            {
                if (_xmlManifest == null)
                {
                    _xmlManifest = new XmlDocument();
                    // A null resolver keeps the loader from fetching external DTDs or entities
                    // named in the manifest.
                    _xmlManifest.XmlResolver = null;
                    _xmlManifest.Load(this.Context.Server.MapPath(XmlManifestUrl));
                }
                return _xmlManifest;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The getter returns a document or throws, so this branch runs whenever loading
            // succeeds.
            if (XmlManifest != null)
            {
                string mastertable = GetStringFromResource("OuterTableTemplate.txt");
                string cells = GetStringFromResource("CellContentTemplate.txt");
                string links = GetStringFromResource("RowLinksTemplate.txt");
                // Each lookup assumes the node exists, and the css lookups below also assume a
                // value attribute; a missing one throws NullReferenceException.
                string blankurl = XmlManifest.SelectSingleNode("configuration/navigation/resources/images/blank").InnerText;
                string dotimgurl = XmlManifest.SelectSingleNode("configuration/navigation/resources/images/dot").InnerText;
                string linksectionheader = XmlManifest.SelectSingleNode("configuration/navigation/resources/css/class[@id='linksectionheader']").Attributes["value"].Value;
                string standardheader = XmlManifest.SelectSingleNode("configuration/navigation/resources/css/class[@id='standardheader']").Attributes["value"].Value;
                string descriptiontext = XmlManifest.SelectSingleNode("configuration/navigation/resources/css/class[@id='descriptiontext']").Attributes["value"].Value;
                string propertysheet = XmlManifest.SelectSingleNode("configuration/navigation/resources/css/class[@id='propertysheet']").Attributes["value"].Value;
                string description = "";
                XmlNode descriptionNode = XmlManifest.SelectSingleNode("configuration/description");
                // The xhtml attribute must parse as a boolean, otherwise FormatException; true
                // keeps inner markup, false keeps only text.
                if (bool.Parse(descriptionNode.Attributes["xhtml"].Value))
                {
                    description = descriptionNode.InnerXml;
                }
                else
                {
                    description = descriptionNode.InnerText;
                }
                mastertable = mastertable.Replace("[DesciptionPlaceHolder]", description);
                XmlNodeList blocks = XmlManifest.SelectNodes("configuration/navigation/blocks/block");
                string cellstringreplace = "";
                foreach (XmlNode block in blocks)
                {
                    // Each block appends one filled cell plus CRLF, leaving its
                    // [TRLinksPlaceHolder] for the link rows built next.
                    cellstringreplace += cells.Replace("[linksectionheaderPlaceHolder]", linksectionheader).Replace("[standardheaderPlaceHolder]", standardheader).Replace("[BlockTitlePlaceHolder]", block.Attributes["title"].Value).Replace("[descriptiontextPlaceHolder]", descriptiontext).Replace("[propertysheetPlaceHolder]", propertysheet).Replace("[BlankImgPlaceHolder]", blankurl) + "\r\n";
                    XmlNodeList Linknodes = block.SelectNodes("link");
                    string TRlinksreplace = "";
                    foreach (XmlNode lnk in Linknodes)
                    {
                        // Every link needs url, target, alt and text attributes.
                        TRlinksreplace += links.Replace("[descriptiontextPlaceHolder]", descriptiontext).Replace("[DotImgPlaceHolder]", dotimgurl).Replace("[LinkUrlPlaceHolder]", lnk.Attributes["url"].Value).Replace("[TargetPlaceHolder]", lnk.Attributes["target"].Value).Replace("[TitlePlaceHolder]", lnk.Attributes["alt"].Value).Replace("[LinkTextPlaceHolder]", lnk.Attributes["text"].Value) + "\r\n";
                    }
                    // Earlier cells already had their placeholder replaced, so only the newest
                    // cell receives these rows: after block A its placeholder holds A's links, and
                    // block B's cell then gets B's links.
                    cellstringreplace = cellstringreplace.Replace("[TRLinksPlaceHolder]", TRlinksreplace);
                }
                mastertable = mastertable.Replace("[CellsContentPlaceHolder]", cellstringreplace);
                writer.Write(mastertable);
            }
            // The base rendering still writes the control's own tag after the table.
            base.Render(writer);
        }

        public string GetStringFromResource(string resname)
        {
            string[] resources = this.GetType().Assembly.GetManifestResourceNames();
            string resourcepath = "";
            foreach (string s in resources)
            {
                // The first resource name containing resname wins, so a short file name matches a
                // namespace-qualified resource name.
                if (s.IndexOf(resname) > -1)
                {
                    resourcepath = s;
                    break;
                }
            }
            if (resourcepath.Length > 0)
            {
                System.IO.Stream stream = this.GetType().Assembly.GetManifestResourceStream(resourcepath);
                int length = (int)stream.Length;
                byte[] bytes = new byte[length];
                // The whole stream is read in one call and decoded as UTF-8.
                stream.Read(bytes, 0, length);
                stream.Close();
                return System.Text.Encoding.UTF8.GetString(bytes);
            }
            else
            {
                // This text is returned instead of a template, so it holds no placeholders and
                // later replacements leave it unchanged.
                return "Resource Not Found!";
            }
        }
    }
}
