/*
 * Builds an EPUB 2 package from a folder of hnxml topic files. It checks the input and XSLT
 * folders, picks the first configured format to name the output, and sets up a working folder with
 * META-INF and OPS. Every topic is read twice: first to collect a unid-to-file map, then to be
 * transformed with content.xsl and css.xsl once that map is prepended. Images from the res
 * subfolder are copied alongside the topics. The topic records, sorted by seqNum, then drive the
 * OPF manifest and spine and the NCX navigation tree, and the folder is zipped into the output
 * file. Any failure is wrapped with the step and file name, the working folder is removed, and the
 * exception is rethrown.
 */
using System;
using System.Xml;
using System.IO;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;
using DalleMex.Common.Utilities;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;

namespace DalleMex.Conversion.Hypertext
{
    /// <summary>
    /// Conversion task that overrides process from HNTask to turn the hnxml topics of a request
    /// into a single EPUB file.
    /// </summary>
    public class HNCreateEPubTask : HNTask
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public HNCreateEPubTask(CfgTask cfgTask) : base(cfgTask) { }

        /// <summary>
        /// Reads inputFolder, xsltFolder and outputFile from properties. inputFolder and outputFile
        /// fall back to defaults under the request folder, but xsltFolder has none, so a missing
        /// value fails the Directory.Exists check below and the task stops there.
        /// </summary>
        protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties)
        {
            string inputFolder = properties["inputFolder"];
            string xsltFolder = properties["xsltFolder"];
            string outputFile = properties["outputFile"];
            string tempFolder = null;

            try
            {
                if (String.IsNullOrEmpty(inputFolder)) inputFolder = Path.Combine(request.FolderPath, "hnxml");
                // Tokens are expanded by request.ToString below. {format} is replaced there too,
                // once the format is known.
                if (String.IsNullOrEmpty(outputFile)) outputFile = Path.Combine("{request.FolderPath}", "{format}", "{request.FileNameWithoutExtension}");

                if (!Directory.Exists(inputFolder)) throw new Exception(String.Format("Input folder '{0}' does not exist", inputFolder));
                if (!Directory.Exists(xsltFolder)) throw new Exception(String.Format("Xslt folder '{0}' does not exist", xsltFolder));

                // Only the first entry of a comma separated Formats list is used; for example
                // "epub,pdf" becomes "epub". A leading comma leaves an empty string, which the
                // next check rejects.
                string format = configuration.Formats;
                if(format.IndexOf(',') > -1) format = format.Substring(0, format.IndexOf(','));

                if (String.IsNullOrEmpty(format)) throw new Exception("Invalid format");

                // A null lookup result means the request does not ask for this format, which ends
                // the task.
                HNFormat outputFormat = request.Formats[format];
                if (outputFormat == null) throw new Exception("Request contains no corresponding format");

                // Request tokens are expanded first and {format} last; with the default, the path
                // becomes the request folder, then the format name, then the file name without
                // extension.
                outputFile = request.ToString(outputFile).Replace("{format}", outputFormat.Name);

                // Only *.xml files directly in the input folder count as topics; subfolders such
                // as res are not searched here.
                string[] files = Directory.GetFiles(inputFolder, "*.xml");
                if (files == null || files.Length == 0) throw new Exception(String.Format("Input folder '{0}' contains no hnxml files", inputFolder));

                // The working folder "zip" sits beside the output file. It is removed when a
                // step fails and after the EPUB has been zipped.
                tempFolder = Path.Combine(Path.GetDirectoryName(outputFile), "zip");
                string metaFolder = Path.Combine(tempFolder, "META-INF");
                if (!Directory.Exists(metaFolder)) Directory.CreateDirectory(metaFolder);
                string opsFolder = Path.Combine(tempFolder, "OPS");
                if (!Directory.Exists(opsFolder)) Directory.CreateDirectory(opsFolder);
                string docId = request.Document.DocId.Value;

                List<HNEPubTopicContent> topics = new List<HNEPubTopicContent>();
                StringCollection images = new StringCollection();

                // reference tracks the file currently being read or written, so each step's catch
                // block can report it. It is reset for every topic.
                string reference = null;
                try
                {
                    log.Debug("Creating OPS content.");

                    // Both stylesheets are compiled once and reused for every topic.
                    XslCompiledTransform contentTransform = new XslCompiledTransform();
                    contentTransform.Load(Path.Combine(xsltFolder, "content.xsl"));
                    XslCompiledTransform cssTransform = new XslCompiledTransform();
                    cssTransform.Load(Path.Combine(xsltFolder, "css.xsl"));

                    XmlDocument topicsDocument = new XmlDocument();

                    // idFormat is a run of zeros as long as the digit count of the file count; for
                    // example 120 files give "000". It is handed to each HNEPubTopicContent as
                    // sorterFormat.
                    string idFormat = "";
                    for (int i = 0, j = files.Length.ToString().Length; i < j; i++) idFormat += "0";
                    string cssFolder = Path.Combine(opsFolder, "css");
                    if (!Directory.Exists(cssFolder)) Directory.CreateDirectory(cssFolder);

                    // Preparing the reference map for all topics to provide references to all topics related to each other
                    StringBuilder topicReferencesXmlBuilder = new StringBuilder();
                    // First pass maps every topic's unid to its output file
                    // "topic-<multiNum>.xml". Each root element must carry unid and multiNum, or
                    // Attributes[...] returns null and the step fails. The finished map is
                    // prepended to every topic below, so each transform sees all topics, not just
                    // its own.
                    topicReferencesXmlBuilder.AppendLine("<references>");
                    for (int fileIndex = 0; fileIndex < files.Length; fileIndex++)
                    {
                        reference = null;
                        // Files are opened read-only with ReadWrite and Delete sharing, so other
                        // handles on the same file do not block the read.
                        using (FileStream readerStream = new FileStream(files[fileIndex], FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        {
                            // The same XmlDocument is reused; Load replaces its previous content.
                            topicsDocument.Load(readerStream);
                            topicReferencesXmlBuilder.AppendFormat(" <topic id='{0}' ref='topic-{1}.xml' />",
                                                                topicsDocument.DocumentElement.Attributes["unid"].Value,
                                                                topicsDocument.DocumentElement.Attributes["multiNum"].Value).AppendLine();
                        }
                    }
                    topicReferencesXmlBuilder.AppendLine("</references>");

                    // Creating the real topic documents now , adding ref to the file with all of them 
                    for (int fileIndex = 0; fileIndex < files.Length; fileIndex++)
                    {
                        log.DebugFormat("Converting '{0}'", files[fileIndex]);

                        HNEPubTopicContent epubTopic = null;
                        reference = null;
                        using (FileStream readerStream = new FileStream(files[fileIndex], FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        {
                            topicsDocument.Load(readerStream);
                            // Prepending the references map as the first children of the root lets
                            // content.xsl resolve links to any other topic. The root's attributes
                            // are untouched, so the constructor below can still read them.
                            topicsDocument.DocumentElement.InnerXml = topicReferencesXmlBuilder.ToString() + topicsDocument.DocumentElement.InnerXml;
                            epubTopic = new HNEPubTopicContent(topicsDocument.DocumentElement, idFormat);
                            // reference always holds the name being written, so the wrapping
                            // messages of the OPS and OPF steps name the file that failed.
                            reference = epubTopic.Reference;
                            // The XHTML goes to OPS/topic-<multiNum>.xml, which is the name the
                            // references map already gave this topic.
                            using (FileStream writerStream = new FileStream(Path.Combine(opsFolder, reference), FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                                contentTransform.Transform(topicsDocument, null, writerStream);
                            reference = epubTopic.CssReference;
                            // A failing CSS transform is not fatal. It is logged, and the topic
                            // keeps no CssReference, so the manifest gets no css item for it.
                            try
                            {
                                using (FileStream writerStream = new FileStream(Path.Combine(opsFolder, reference), FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                                    cssTransform.Transform(topicsDocument, null, writerStream);
                            }
                            catch (Exception exm)
                            {
                                log.DebugFormat("CSS '{0}' cannot be created [{1}]", epubTopic.CssReference, exm.Message);
                                epubTopic.CssReference = null; // There are no css created for this one so there will be no reference
                            }
                        }
                        topics.Add(epubTopic);
                    }
                    string opsImagesFolder = Path.Combine(opsFolder, "images");
                    string imagesFolder = Path.Combine(inputFolder, "res");

                    // Images are optional; with no res folder, no images folder is created and the
                    // manifest lists no images.
                    if (Directory.Exists(imagesFolder))
                    {
                        // files is reused for the image list, because the topic paths are not
                        // needed after the loops above.
                        files = Directory.GetFiles(imagesFolder);
                        // creting the images folder if there is none only if there is any actual images in the source dir.
                        if (!Directory.Exists(opsImagesFolder)) Directory.CreateDirectory(opsImagesFolder);

                        for (int fileIndex = 0; fileIndex < files.Length; fileIndex++)
                        {
                            reference = Path.GetFileName(files[fileIndex]);
                            // Each image is recorded by its OPS-relative path, which the manifest
                            // uses as href; for example res/logo.png becomes images/logo.png. Copy
                            // with overwrite replaces an image left by an earlier run.
                            images.Add(String.Format("images/{0}", reference));
                            File.Copy(files[fileIndex], Path.Combine(opsImagesFolder, reference), true);
                        }
                    }
                }
                catch (Exception ex) { throw new Exception(String.Format("OPS content couldn't be created [{0}][{1}]", reference, ex.Message)); }
                // Sort uses CompareTo, so topics are ordered by seqNum. The manifest, spine and
                // NCX all use this order, so reading order follows seqNum rather than file order.
                topics.Sort();

                try
                {
                    log.Debug("Creating OPS files.");

                    // The mimetype file holds exactly application/epub+zip in ASCII. Write, not
                    // WriteLine, keeps a trailing newline out of it.
                    reference = "mimetype";
                    using (StreamWriter writer = new StreamWriter(new FileStream(Path.Combine(tempFolder, reference), FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete), Encoding.ASCII))
                        writer.Write("application/epub+zip");

                    reference = "container.xml";
                    using (StreamWriter writer = new StreamWriter(new FileStream(Path.Combine(metaFolder, reference), FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete), Encoding.UTF8))
                    {
                        writer.WriteLine("<?xml version='1.0'?>");
                        writer.WriteLine("<container version='1.0' xmlns='urn:oasis:names:tc:opendocument:xmlns:container'>");
                        writer.WriteLine(" <rootfiles>");
                        // full-path must match where epub.opf is written below.
                        writer.WriteLine("  <rootfile full-path='OPS/epub.opf' media-type='application/oebps-package+xml'/>");
                        writer.WriteLine(" </rootfiles>");
                        writer.WriteLine("</container>");
                    }

                    reference = "epub.opf";
                    using (StreamWriter writer = new StreamWriter(new FileStream(Path.Combine(opsFolder, reference), FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete), Encoding.UTF8))
                    {
                        writer.WriteLine("<?xml version='1.0'?>");
                        writer.WriteLine("<package xmlns='http://www.idpf.org/2007/opf' unique-identifier='epubId' version='2.0'>");
                        writer.WriteLine(" <metadata xmlns:opf='http://www.idpf.org/2007/opf' xmlns:dc='http://purl.org/dc/elements/1.1/'>");
                        // Title and creator are request values placed in element text, so they
                        // pass through xmlEncode.
                        writer.WriteLine("  <dc:title>{0}</dc:title>", xmlEncode(request.Document.PubTitle.Value));
                        writer.WriteLine("  <dc:creator opf:role='aut'>{0}</dc:creator>", xmlEncode(request.Document.LastModBy.Value));
                        writer.WriteLine("  <dc:language>en</dc:language>");
                        // The publication date is the local date at build time, in yyyy-MM-dd
                        // form.
                        writer.WriteLine("  <dc:date opf:event='epub-publication'>{0}</dc:date>", DateTime.Now.ToString("yyyy-MM-dd"));
                        writer.WriteLine("  <dc:rights>Public Domain</dc:rights>");
                        writer.WriteLine("  <dc:publisher>Example Publisher publisher.example</dc:publisher>");
                        // This id must match unique-identifier='epubId' on the package element.
                        // dtb:uid in epub.ncx carries the same docId.
                        writer.WriteLine("  <dc:identifier id='epubId'>{0}</dc:identifier>", docId);
                        writer.WriteLine(" </metadata>");
                        writer.WriteLine(" <manifest>");
                        writer.WriteLine("  <item id='ncx' href='epub.ncx' media-type='application/x-dtbncx+xml'/>");
                        // Each topic adds an XHTML item with id topic-<multiNum>, plus an item
                        // with that id followed by css only when its stylesheet was created.
                        foreach (HNEPubTopicContent topic in topics)
                        {
                            writer.WriteLine("  <item id='{0}' href='{1}' media-type='application/xhtml+xml'/>", topic.Id, topic.Reference);
                            if (!String.IsNullOrEmpty(topic.CssReference))
                                writer.WriteLine("  <item id='{0}css' href='{1}' media-type='text/css'/>", topic.Id, topic.CssReference);
                        }

                        // Image item ids are file names without extension. For example,
                        // images/logo.png gives id logo; its extension png goes through
                        // imageMediaType and yields media-type image/png.
                        for (int i = 0, j = images.Count; i < j; i++)
                            writer.WriteLine("  <item id='{0}' href='{1}' media-type='image/{2}'/>",
                                Path.GetFileNameWithoutExtension(images[i]),
                                images[i],
                                imageMediaType(Path.GetExtension(images[i]).Substring(1)));

                        writer.WriteLine(" </manifest>");
                        // toc='ncx' refers to the manifest item id written above.
                        writer.WriteLine(" <spine toc='ncx'>");
                        // The spine lists every topic in seqNum order as linear content.
                        foreach (HNEPubTopicContent topic in topics)
                            writer.WriteLine("  <itemref idref='{0}' linear='yes'/>", topic.Id, topic.Reference);

                        writer.WriteLine(" </spine>");
                        writer.WriteLine("</package>");
                    }

                    reference = "epub.ncx";
                    using (StreamWriter writer = new StreamWriter(new FileStream(Path.Combine(opsFolder, reference), FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete), Encoding.UTF8))
                    {
                        writer.WriteLine("<?xml version='1.0' encoding='UTF-8'?>");
                        writer.WriteLine("<ncx xmlns='http://www.daisy.org/z3986/2005/ncx/' version='2005-1'>");
                        writer.WriteLine(" <head>");
                        writer.WriteLine("  <meta name='dtb:uid' content='{0}'/>", docId);
                        writer.WriteLine("  <meta name='dtb:depth' content='1'/>");
                        writer.WriteLine("  <meta name='dtb:totalPageCount' content='0'/>");
                        writer.WriteLine("  <meta name='dtb:maxPageNumber' content='0'/>");
                        writer.WriteLine(" </head>");
                        writer.WriteLine(" <docTitle><text>{0}</text></docTitle>", xmlEncode(request.Document.PubTitle.Value));
                        writer.WriteLine(" <navMap>");
                        // An empty parentUnid starts the tree at the topics whose parentUnid
                        // attribute is empty.
                        appendTopics(writer, topics, "", "  ");
                        writer.WriteLine(" </navMap>");
                        writer.WriteLine("</ncx>");
                    }
                }
                catch (Exception ex) { throw new Exception(String.Format("OPF files couldn't be created [{0}][{1}]", reference, ex.Message)); }

                try 
                {
                    log.Debug("Creating EPUB container.");
                    // ZipEPub packs the working folder into outputFile.
                    ZipUtilities.ZipEPub(tempFolder, outputFile);
                }
                catch (Exception ex) { throw new Exception(String.Format("EPUB container couldn't be created [{0}]", ex.Message)); }

                // A cleanup failure after a successful zip only goes to debug output and does not
                // fail the task.
                try { if (Directory.Exists(tempFolder)) Directory.Delete(tempFolder, true); }
                catch (Exception exm) { System.Diagnostics.Debug.WriteLine("Unable to clean up temp epub working folder: " + exm.Message); }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Failed to create epub from '{0}' [{1}].", inputFolder, ex.Message);

                // tempFolder is still null if the failure happened before the output path was
                // resolved, hence the null check.
                try { if (!String.IsNullOrEmpty(tempFolder) && Directory.Exists(tempFolder)) Directory.Delete(tempFolder, true); }
                catch (Exception exm) { System.Diagnostics.Debug.WriteLine("Unable to clean up temp epub working folder: " + exm.Message); }
                // throw; rethrows the caught exception unchanged, so the caller sees the wrapped
                // step message.
                throw;
            }
        }

        /// <summary>
        /// Writes one navPoint for each topic whose ParentUnid equals parentUnid, in list order.
        /// When the topic's childSize was non-zero, it recurses with that topic's Unid and one more
        /// space of indent, nesting the children inside it. playOrder is the topic's seqNum, and
        /// the label is the heading already encoded by the constructor. Each call scans the whole
        /// list, and topics whose parent unid matches no written topic are left out of the navMap.
        /// </summary>
        private void appendTopics(StreamWriter writer, List<HNEPubTopicContent> topics, string parentUnid, string indent)
        {
            foreach(HNEPubTopicContent topic in topics)
                if (topic.ParentUnid == parentUnid)
                {
                    if (topic.HasCildren)
                    {
                        writer.WriteLine("{0}<navPoint id='{1}' playOrder='{2}'><navLabel><text>{3}</text></navLabel><content src='{4}'/>", indent, topic.Id, topic.Sorter, topic.Title, topic.Reference);
                        appendTopics(writer, topics, topic.Unid, indent + " ");
                        writer.WriteLine("{0}</navPoint>", indent);
                    }
                    else writer.WriteLine("{0}<navPoint id='{1}' playOrder='{2}'><navLabel><text>{3}</text></navLabel><content src='{4}'/></navPoint>", indent, topic.Id, topic.Sorter, topic.Title, topic.Reference);
                }
        }

        /// <summary>
        /// Escapes the five XML special characters, ampersand first so the entities added
        /// afterwards are not escaped again. Null or empty input gives an empty string. For
        /// example, A&lt;B &amp; 'C' becomes A&amp;lt;B &amp;amp; &amp;apos;C&amp;apos;.
        /// </summary>
        private static string xmlEncode(string text)
        {
            if (String.IsNullOrEmpty(text)) return "";
            return text.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// Takes an extension without its dot and returns the image media subtype. jpg and jpeg in
        /// any case give jpeg, and svg gives svg+xml. Anything else is returned unchanged in its
        /// original case, so PNG stays PNG.
        /// </summary>
        private static string imageMediaType(string extension)
        {
            string lower = extension.ToLowerInvariant();
            if (lower == "jpg" || lower == "jpeg") return "jpeg";
            if (lower == "svg") return "svg+xml";
            return extension;
        }

        /// <summary>
        /// Per-topic record built from the root attributes of an hnxml file and used for the OPF
        /// manifest, the spine and the NCX. Instances sort by Sorter.
        /// </summary>
        public class HNEPubTopicContent : IComparable
        {
            public HNEPubTopicContent() { }
            /// <summary>
            /// Every attribute read here must exist on the root, and seqNum must parse as an int,
            /// or construction throws and the OPS step fails. Id, Reference and CssReference all
            /// derive from multiNum; for example, multiNum 7 gives topic-7, topic-7.xml and
            /// css/topic-7.css. HasCildren is true for any childSize other than the exact text 0.
            /// </summary>
            public HNEPubTopicContent(XmlNode topicNode, string sorterFormat)
            {
                Sorter = int.Parse(topicNode.Attributes["seqNum"].Value);
                ParentUnid = topicNode.Attributes["parentUnid"].Value;
                Unid = topicNode.Attributes["unid"].Value;
                HasCildren = topicNode.Attributes["childSize"].Value != "0";
                Id = String.Format("topic-{0}", topicNode.Attributes["multiNum"].Value);
                Reference = String.Format("{0}.xml", Id);
                CssReference = String.Format("css/{0}.css", Id);
                Title = HNCreateEPubTask.xmlEncode(topicNode.Attributes["heading"].Value);
            }

            /// <summary>
            /// Compares by Sorter only, so topics with equal seqNum have no fixed order under
            /// List.Sort. Any other argument, including null, throws ArgumentException.
            /// </summary>
            public int CompareTo(Object topicObject)
            {
                if (topicObject is HNEPubTopicContent)
                {
                    HNEPubTopicContent objTopic = (HNEPubTopicContent)topicObject;
                    return Sorter.CompareTo(objTopic.Sorter);
                }
                else throw new ArgumentException("object is not a HNEPubTopicContent");
            }

            public int Sorter;
            public string ParentUnid;
            public string Unid;
            public bool HasCildren;
            public string Id;
            public string Reference;
            public string CssReference;
            public string Title;
        }
    }
}
