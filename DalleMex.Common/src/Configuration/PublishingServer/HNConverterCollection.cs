/*
 * Holds converter selections read from an XML element, plus watermark and PostScript distiller
 * plug-in settings. The constructor builds one HNConverter per SelectContentType child, in
 * document order. The two-key indexer scans them in that same order and returns the first whose
 * content-type cases accept both a content type and a file extension. The watermark and distiller
 * objects always exist, and keep empty class and assembly names when their elements are absent.
 * Reading failures in those two nested classes become ArgumentExceptions naming the attribute and
 * the element path.
 */
using System;
using System.Xml;
using System.Collections.Specialized;


namespace DalleMex.Common.Configuration.PublishingServer
{
    public class HNConverterCollection
    {
        private HNConverter[] converters;
        private HNWatermark _Watermark;
        private HNPostscriptDistiller _PostscriptDistiller;

        public HNWatermark Watermark { get { return _Watermark; } }
        public HNPostscriptDistiller PostscriptDistiller { get { return _PostscriptDistiller; } }

        public HNConverterCollection(XmlNode node)
        {
            // SelectSingleNode returns null when the element is absent, and both constructors then
            // return at once with their defaults, so these properties are never null.
            _Watermark = new HNWatermark(node.SelectSingleNode("Watermark"));
            _PostscriptDistiller = new HNPostscriptDistiller(node.SelectSingleNode("PostscriptDistiller"));
            XmlNodeList nodes = node.SelectNodes("SelectContentType");
            converters = new HNConverter[nodes.Count];
            for (int i = 0; i < nodes.Count; i++)
            {
                converters[i] = new HNConverter(nodes[i]);
            }
        }

        /// <summary>
        /// Returns the first converter, in configuration order, that has a case whose Value equals
        /// contentType exactly or is "*" and that also accepts the extension; returns null when
        /// none does.
        /// </summary>
        public HNConverter this[string contentType, string extension]
        {
            get
            {
                HNConverter converter = null;
                // A null extension becomes "", which every content-type match accepts. Other
                // extensions are lower-cased, while RestrictToExtension is compared as written.
                extension = (extension == null ? "" : extension.ToLower());
                for (int i = 0; i < converters.Length; i++)
                {
                    converter = converters[i];
                    HNConverter.HNSelectContentTypeCase[] hnSelectContentTypeCases = converter.ContentTypes;
                    for (int j = 0; j < hnSelectContentTypeCases.Length; j++)
                    {
                        // A case that matches the content type but rejects the extension does not
                        // stop the scan; later cases and converters are still tried.
                        if (hnSelectContentTypeCases[j].Value == contentType || hnSelectContentTypeCases[j].Value == "*")
                        {
                            if (extension == "")
                            {
                                // Setting both indexes to their lengths ends both loops with
                                // converter still holding the match.
                                i = converters.Length;
                                j = hnSelectContentTypeCases.Length;
                            }
                            else if (hnSelectContentTypeCases[j].RestrictToExtension == "")
                            {
                                i = converters.Length;
                                j = hnSelectContentTypeCases.Length;
                            }
                            else if (hnSelectContentTypeCases[j].RestrictToExtension.IndexOf(extension + ";") > -1)
                            {
                                i = converters.Length;
                                j = hnSelectContentTypeCases.Length;
                            }
                        }
                    }
                    // i equals Length only after a match. Otherwise the candidate is cleared
                    // before the next converter; after a match, the loop's i++ pushes i past
                    // Length and the outer loop exits.
                    if (i < converters.Length) converter = null;
                }
                // When the scan ends without a match, this is null.
                return converter;
            }
        }

        /// <summary>
        /// Names a watermark plug-in class and its assembly; both attributes are required when the
        /// Watermark element exists.
        /// </summary>
        public class HNWatermark
        {
            private string _ClassName = "";
            public string ClassName { get { return _ClassName; } set { _ClassName = value; } }
            private string _AssemblyFile = "";
            public string AssemblyFile { get { return _AssemblyFile; } set { _AssemblyFile = value; } }

            public HNWatermark(XmlNode node)
            {
                if (node == null) return;
                string sectionName = "watermark";
                string currentAttribute = "";
                try
                {
                    currentAttribute = "@ClassName";
                    _ClassName = node.Attributes["ClassName"].Value;
                    currentAttribute = "@AssemblyFile";
                    _AssemblyFile = node.Attributes["AssemblyFile"].Value;
                }
                catch
                {
                    string path = "";
                    try
                    {
                        for (XmlNode currentNode = node; currentNode != null; currentNode = currentNode.ParentNode)
                        {
                            if (currentNode.NodeType == XmlNodeType.Element)
                            {
                                path = "/" + currentNode.Name + path;
                            }
                        }
                    }
                    catch { }
                    throw new ArgumentException(string.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", sectionName, currentAttribute, Environment.NewLine, path), path);
                }
            }
        }

        /// <summary>
        /// Names a PostScript distiller plug-in and copies every attribute other than ClassName and
        /// AssemblyFile into Parameters. When the element is absent, Parameters stays null.
        /// </summary>
        public class HNPostscriptDistiller
        {
            private string _ClassName = "";
            public string ClassName { get { return _ClassName; } set { _ClassName = value; } }
            private string _AssemblyFile = "";
            public string AssemblyFile { get { return _AssemblyFile; } set { _AssemblyFile = value; } }
            private NameValueCollection _Parameters;
            public NameValueCollection Parameters { get { return _Parameters; } set { _Parameters = value; } }

            public HNPostscriptDistiller(XmlNode node)
            {
                if (node == null) return;
                string sectionName = "Postscript distiller";
                string currentAttribute = "";
                try
                {
                    currentAttribute = "@ClassName";
                    _ClassName = node.Attributes["ClassName"].Value;
                    currentAttribute = "@AssemblyFile";
                    _AssemblyFile = node.Attributes["AssemblyFile"].Value;
                    // Assigned through the property, which sets the same _Parameters field that is
                    // filled below.
                    Parameters = new NameValueCollection();
                    for (int i = 0, iCount = node.Attributes.Count; i < iCount; i++)
                    {
                        XmlAttribute attribute = node.Attributes[i];
                        if (attribute.Name != "ClassName" && attribute.Name != "AssemblyFile")
                        {
                            // Keys are the attribute names as written, including any namespace
                            // prefix.
                            _Parameters.Add(attribute.Name, attribute.Value);
                        }
                    }
                }
                catch
                {
                    string path = "";
                    try
                    {
                        // Builds the element path from the root down, skipping non-element nodes;
                        // failures here are swallowed so the exception below is always thrown.
                        for (XmlNode currentNode = node; currentNode != null; currentNode = currentNode.ParentNode)
                        {
                            if (currentNode.NodeType == XmlNodeType.Element)
                            {
                                path = "/" + currentNode.Name + path;
                            }
                        }
                    }
                    catch { }
                    throw new ArgumentException(string.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", sectionName, currentAttribute, Environment.NewLine, path), path);
                }
            }
        }
    }
}
