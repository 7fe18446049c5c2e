/*
 * Reads an EPUB navigation file (NCX) from an unzipped folder into a tree of nav points. It can
 * re-root and re-path that tree under a folder prefix, merge in the trees of other instances, and
 * write the result back as a new NCX file. The constructor parses the first *.ncx found, and
 * ApplyPrefix and AppendNcx then change the in-memory list. Save regenerates the whole file from
 * head, docTitle and the nav point tree, numbering playOrder in tree order. Merged instances share
 * the same nav point objects, so the order of ApplyPrefix and AppendNcx calls decides what the
 * merged tree holds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Reflection;
using log4net;

namespace DalleMex.Conversion.Hypertext.EPub
{
    /// <summary>
    /// Summary description for HNEPubNcx.
    /// </summary>
    public class HNEPubNcx
    {
        #region Constants
        
        /// <summary>
        /// Save writes this name at the root of the zip folder, whatever folder the loaded NCX came
        /// from.
        /// </summary>
        public const string EPubNcxFileName = "toc.ncx";
        
        #endregion

        #region Declarations
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        private string zipFolderPath;
        private string head;
        private string docTitle;
        private string epubRelativeUrl;
        /// <summary>
        /// Top-level nav points; after ApplyPrefix this holds a single root entry that wraps the
        /// original ones.
        /// </summary>
        private List<NavPoint> navPoints = new List<NavPoint>();

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the nav points.
        /// </summary>
        /// <value>The nav points.</value>
        public List<NavPoint> NavPoints
        {
            get { return this.navPoints; }
            set { this.navPoints = value; }
        }
        #endregion

        /// <summary>
        /// Requires an NCX file somewhere under zipFolderPath whose ncx element has head and
        /// docTitle/text children; if one is missing, the dereference below throws. Only the first
        /// path returned by the search is used.
        /// </summary>
        public HNEPubNcx(string zipFolderPath)
        {
            this.zipFolderPath = zipFolderPath;

            //Find the ncx file
            string[] ncxFiles = Directory.GetFiles(this.zipFolderPath, "*.ncx", SearchOption.AllDirectories);
            if (ncxFiles.Length == 0) throw new Exception("Navigation Center file couldn't be found.");

            string ncxFilePath = ncxFiles[0];

            //Get the relative url for content of opf file
            this.epubRelativeUrl = Path.GetDirectoryName(ncxFilePath).Substring(this.zipFolderPath.Length);
            // For zip folder C:\t\abc and file C:\t\abc\OEBPS\toc.ncx, the substring above gives
            // "\OEBPS", trimming gives "OEBPS", and an NCX at the folder root leaves an empty
            // string. Separators become '/' because the value is joined into href-style URLs.
            this.epubRelativeUrl = this.epubRelativeUrl.Trim(Path.DirectorySeparatorChar);
            this.epubRelativeUrl = this.epubRelativeUrl.Replace(Path.DirectorySeparatorChar, '/');

            //Load nav map nodes in ncx file
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, external references such as a DTD are not fetched while loading.
            xmlDocument.XmlResolver = null;
            // Keeps the original whitespace, so the head and title InnerXml copied below are
            // written back unchanged.
            xmlDocument.PreserveWhitespace = true;
            using (FileStream xmlFileStream = new FileStream(ncxFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                xmlDocument.Load(xmlFileStream);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);
            // NCX elements live in a default namespace, which XPath can only match through a
            // prefix; "_" is that prefix for the queries below.
            nsmgr.AddNamespace("_", "http://www.daisy.org/z3986/2005/ncx/");

            XmlNode headNode = xmlDocument.SelectSingleNode("/_:ncx/_:head", nsmgr);
            // Kept as raw inner markup, which Save writes back verbatim.
            this.head = headNode.InnerXml;

            XmlNode titleNode = xmlDocument.SelectSingleNode("/_:ncx/_:docTitle/_:text", nsmgr);
            this.docTitle = titleNode.InnerXml;

            //Get the nav points
            XmlNodeList navPointNodes = xmlDocument.SelectNodes("/_:ncx/_:navMap/_:navPoint", nsmgr);
            // Only direct navMap children are read here; each NavPoint constructor reads its own
            // nested navPoint children recursively.
            for (int i = 0, count = navPointNodes.Count; i < count; i++)
            {
                XmlNode navPointNode = navPointNodes[i];
                this.navPoints.Add(new NavPoint(navPointNode, nsmgr));
            }
        }
        /// <summary>
        /// Prefixes ids and URLs throughout the tree, then wraps every top-level nav point under
        /// one new root. That root's id is the prefix, its label is the document title and its URL
        /// is that of the first child. With prefix "doc002" and relative folder "OEBPS", id "np1"
        /// becomes "doc002-np1" and "ch1.html" becomes "doc002/OEBPS/ch1.html".
        /// </summary>
        public void ApplyPrefix(string prefix)
        {
            try
            {
                NavPoint rootNavPoint = new NavPoint(prefix, this.docTitle, "");

                //Assign the prefix an its index number
                for (int i = 0, count = this.navPoints.Count; i < count; i++)
                {
                    this.navPoints[i].ApplyPrefix(prefix, this.epubRelativeUrl);
                    rootNavPoint.ChildNavPoints.Add(this.navPoints[i]);
                }
                // With no nav points this indexing throws, and the empty catch swallows it,
                // leaving the list unchanged and without a root.
                rootNavPoint.Url = this.navPoints[0].Url;
                navPoints.Clear();
                this.navPoints.Add(rootNavPoint);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Adds the other instance's nav point objects themselves, not copies, after the existing
        /// ones; Save then numbers them after this instance's entries.
        /// </summary>
        public void AppendNcx(HNEPubNcx epubNcx)
        {
            try
            {
                //Append nav points content
                this.navPoints.AddRange(epubNcx.navPoints);
            }
            catch (Exception)
            {

            }
        }
        public void Save()
        {
            if (!Directory.Exists(this.zipFolderPath))
                Directory.CreateDirectory(this.zipFolderPath);

            // FileMode.Create replaces any existing toc.ncx at this path.
            using (StreamWriter xmlWriter = new StreamWriter(new FileStream(Path.Combine(this.zipFolderPath, EPubNcxFileName), FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete), Encoding.UTF8))
            {
                xmlWriter.WriteLine("<?xml version='1.0' encoding='UTF-8'?>");
                xmlWriter.WriteLine("<ncx xmlns='http://www.daisy.org/z3986/2005/ncx/' version='2005-1'>");
                // Head and title are inserted unescaped because they hold inner markup taken from
                // the loaded file.
                xmlWriter.WriteLine(" <head>{0}</head>", head);
                xmlWriter.WriteLine(" <docTitle><text>{0}</text></docTitle>", docTitle);
                xmlWriter.WriteLine(" <navMap>");
                // playOrder starts at 1 and is passed through every Write call, so numbering
                // continues across top-level entries and their children.
                int order = 1;
                for (int i = 0, count = this.navPoints.Count; i < count; i++)
                {
                    order = this.navPoints[i].Write(xmlWriter, order, "  ");
                }
                xmlWriter.WriteLine(" </navMap>");
                xmlWriter.WriteLine("</ncx>");
            }
        }

        #region NavPoint
        /// <summary>
        /// One NCX navPoint entry with its nested children; the public fields are edited in place
        /// by ApplyPrefix.
        /// </summary>
        public class NavPoint
        {
            #region Members
            public string Id;

            public string Text;

            public string Url;
            public List<NavPoint> ChildNavPoints;
            #endregion

            #region Constructor
            public NavPoint(string id, string text, string url)
            {
                this.Id = id;
                this.Text = text;
                this.Url = url;
                this.ChildNavPoints = new List<NavPoint>();
            }
            public NavPoint(XmlNode node, XmlNamespaceManager nsmgr)
            {
                this.Id = node.Attributes["id"].Value;
                this.Text = node.SelectSingleNode("_:navLabel/_:text", nsmgr).InnerXml;
                // Url holds the unescaped attribute value, so Write escapes it again; Text stays
                // raw inner markup and is written as is.
                this.Url = node.SelectSingleNode("_:content/@src", nsmgr).Value;
                this.ChildNavPoints = new List<NavPoint>();

                XmlNodeList navPointNodes = node.SelectNodes("_:navPoint", nsmgr);
                for (int i = 0, count = navPointNodes.Count; i < count; i++)
                {
                    this.ChildNavPoints.Add(new NavPoint(navPointNodes[i], nsmgr));
                }
            }
            #endregion

            #region Methods
            /// <summary>
            /// Applies the same prefix and relative folder to this entry and, recursively, to all
            /// its descendants.
            /// </summary>
            public void ApplyPrefix(string prefix, string epubRelativeUrl)
            {
                this.Id = string.Format("{0}-{1}", prefix, this.Id);
                if (string.IsNullOrEmpty(epubRelativeUrl))
                    this.Url = string.Format("{0}/{1}", prefix, this.Url);
                else
                    this.Url = string.Format("{0}/{1}/{2}", prefix, epubRelativeUrl, this.Url);

                for (int i = 0, count = this.ChildNavPoints.Count; i < count; i++)
                {
                    this.ChildNavPoints[i].ApplyPrefix(prefix, epubRelativeUrl);
                }
            }
            /// <summary>
            /// Writes this entry in pre-order, giving it the current index and its descendants the
            /// following ones, then returns the next free index. Called with 1 on an entry that has
            /// two leaf children, the entry gets 1, the children get 2 and 3, and 4 is returned.
            /// </summary>
            public int Write(StreamWriter writer, int index, string indent)
            {
                if (this.ChildNavPoints.Count > 0)
                {
                    writer.WriteLine("{0}<navPoint id='{1}' playOrder='{2}'><navLabel><text>{3}</text></navLabel><content src='{4}'/>", indent, this.Id, index++, this.Text, System.Security.SecurityElement.Escape(this.Url));
                    // Each nesting level adds one space of indent.
                    string childIndent = string.Concat(indent, " ");
                    for (int i = 0, count = this.ChildNavPoints.Count; i < count; i++)
                    {
                        index = this.ChildNavPoints[i].Write(writer, index, childIndent);
                    }
                    writer.WriteLine("{0}</navPoint>", indent);
                }
                else
                {
                    // A leaf entry is written on one line, closing tag included.
                    writer.WriteLine("{0}<navPoint id='{1}' playOrder='{2}'><navLabel><text>{3}</text></navLabel><content src='{4}'/></navPoint>", indent, this.Id, index++, this.Text, System.Security.SecurityElement.Escape(this.Url));
                }
                return index;
            }
            #endregion
        }
        #endregion
    }
}
