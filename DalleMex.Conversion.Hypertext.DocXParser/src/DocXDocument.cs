/*
 * Turns a Word OpenXML package into a set of topic XML files, or into one main topic when no
 * table-of-contents rules are configured. Load unpacks the package next to the source file. It
 * reads the core, custom and extended properties, the main document part, its relationships and
 * font charsets, and builds Template, a copy of the document whose body is emptied to serve as a
 * content buffer. CreateTransformed then feeds every body child through splitByParStyles into that
 * buffer. Each paragraph that starts a topic, by a TOC style match or a size limit, first flushes
 * the buffer to the previous topic through saveTopic. Topics form a tree in TopicCollection,
 * driven by the shared parentTopic and oversizedBaseTopic state. Ids and bookmarks are then
 * gathered from the saved files before HnXml is produced, so Load must precede any splitting.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.Text;
using System.Xml.XPath;
using System.Diagnostics;

using DalleMex.Conversion.Hypertext.Parser;
using DalleMex.Common;
using DalleMex.Common.Utilities;

namespace DalleMex.Conversion.Hypertext.DocXParser {
  /// <summary>
  /// Word-specific document that holds the parse state of one source file; the body buffer, the
  /// parent chain and the size counters below are all mutated while paragraphs are scanned in
  /// order.
  /// </summary>
  public class DocXDocument : HnDocument {

    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Static, so these values are shared by every instance in the process rather than reset per
    /// document.
    /// </summary>
    internal static int LastMatchedLevel = 0;
    /// <summary>
    /// Set to true by CreateTransformed when the schema has no table-of-contents entries.
    /// </summary>
    internal static bool IsUnstructured = false;

    internal XmlDocument document;
    internal XmlNamespaceManager documentNsmgr;
    internal XmlDocument documentRels;
    internal XmlNamespaceManager documentRelsNsmgr;
    internal string documentFolderPath;
    internal DocXSettings docXSettings = new DocXSettings();
    internal string application = string.Empty;
    internal Hashtable ListIndices = new Hashtable();
    internal StringCollection ListStartedNumIds = new StringCollection();
    internal StringDictionary ListAbstractNumIds = new StringDictionary();

    /// <summary>
    /// Most recently created topic that later headings attach under and that the buffered body is
    /// flushed into; it stays null until the first TOC match.
    /// </summary>
    private DocXTopic parentTopic;
    /// <summary>
    /// Built in CreateTransformed from the schema TOC and the document styles; checkForTopics needs
    /// it, so it must exist before splitByParStyles runs.
    /// </summary>
    private DocXTocDetector tocDetectors;

    private StringCollection footnoteIds = new StringCollection();
    /// <summary>
    /// Returns a 1-based number in first-seen order, so repeated ids keep their number: ids "5",
    /// "2", "5" yield 1, 2, 1.
    /// </summary>
    internal int FootnoteIndex(string id) {
      int fnIndex = 0;
      if (footnoteIds.Contains(id)) {
        fnIndex = footnoteIds.IndexOf(id);
      }
      else {
        fnIndex = footnoteIds.Count;
        footnoteIds.Add(id);
      }
      return fnIndex + 1;
    }

    /// <summary>
    /// Paragraphs and characters counted since the last size-based split; topicIsOversized reads
    /// and resets them.
    /// </summary>
    private int paraCount;
    private int charCount;
    /// <summary>
    /// Topic whose parent and level are copied by topics created from size splits; each TOC match
    /// replaces it.
    /// </summary>
    private DocXTopic oversizedBaseTopic;
    /// <summary>
    /// Position of the current size-split topic within its run; reset to 1 on every TOC match and
    /// incremented for each size split.
    /// </summary>
    private int oversizedTopicCount;

    /// <summary>
    /// Counts topic files written by saveTopic.
    /// </summary>
    public int CompletionTopicCount;
    public int CompletionParsedTopicIndex;

    public DocXTopic MainTopic {
      get { return (DocXTopic)base.MainTopic; }
      set { base.MainTopic = value; }
    }

    /// <summary>
    /// Body element of Template, looked up on every access, so it needs Template to be loaded; it
    /// accumulates the markup of the topic being built.
    /// </summary>
    private XmlNode Content {
      get { return Template.SelectSingleNode("/w:document/w:body", documentNsmgr); }
    }

    /// <summary>
    /// Markup alone is not content: a body holding only bookmarks or section properties counts as
    /// empty, because it has no paragraph or table descendant.
    /// </summary>
    internal bool isEmptyContent() {
      XmlNode nd = null;
      if (Content.InnerXml.Length > 0) {
        nd = Content.SelectSingleNode(".//w:p", documentNsmgr);
        if (nd == null) {
          nd = Content.SelectSingleNode(".//w:tbl", documentNsmgr);
        }
        if (nd == null) {
          return true; 
        }
        else {
          return false;
        }
      }
      else {
        return true;
      }
    }

    public DocXDocument() {
      log.Debug(">DocXDocument()");
      Properties = new HnDocPropertyCollection();
      PubInfoList = new System.Collections.Generic.List<HNPubInfo>();
      BookMarks = new NameValueCollection();
      log.Debug("<DocXDocument");
    }

    /// <summary>
    /// The output directory defaults to the folder of the source file; Load creates it if needed.
    /// </summary>
    public DocXDocument(string filePath) {
      log.Debug(">DocXDocument");
      try {
        Properties = new HnDocPropertyCollection();
        PubInfoList = new System.Collections.Generic.List<HNPubInfo>();
        BookMarks = new NameValueCollection();
        OutputDirectory = Path.GetDirectoryName(filePath);
        DocPath = filePath;
        SrcFile = filePath;
      }
      catch (IOException ex) {
        throw ex;
      }
      catch (System.Xml.Xsl.XsltException xex) {
        throw xex;
      }
      catch (Exception e) {
        throw new HnXmlParserException("Cannot create DocXDocument.", e);
      }
      log.Debug("<DocXDocument");
    }

#region Parsing document ---------------------------------------------------------

    public override void CreateTransformed(bool createGlobalHnxml) {
      log.Debug(">CreateTransformed");
      try {
        // Any extension that does not begin with ".doc" (".doc", ".docx" and ".docm" all do) is
        // treated as an image and becomes a single image topic.
        if (!Path.GetExtension(SrcFile).ToLower().StartsWith(".doc")) {
          createImageTopic(SrcFile);
          return;
        }
        // The About topic is created before the source is loaded, so it takes the first id from
        // GetNewTopicID.
        if (Schema.PublicationHeader != null && !String.IsNullOrEmpty(Schema.PublicationHeader.AboutDocumentTitle)) {
          createAboutTopic(); 
        }

        Load(SrcFile);

        // Examine the styles of all paragraph nodes and group the paragraph nodes into 
        // topic collection content.
        TopicCollection = new ArrayList();
        // Topic splitting runs only when the schema lists TOC entries; otherwise the whole
        // document becomes the main topic.
        if (Schema.TableOfContents != null && Schema.TableOfContents.Count > 0) {
          // check break pagara level
          oversizedBaseTopic = null;
          oversizedTopicCount = 1; 
          log.Debug("Apply break levels.");
          tocDetectors = new DocXTocDetector(Schema.TableOfContents, 
              MainTopic.TopicElement.Styles,
              this.docXSettings,
              MainTopic.xmlNamespaceManager);
          // The first pass splits only on TOC style matches; paragraphs are copied into the buffer
          // and topics are flushed along the way.
          splitByParStyles(document.SelectSingleNode("//w:body", documentNsmgr).ChildNodes, false);
          // When no heading matched, the partly filled buffer is discarded and the body is scanned
          // again, this time splitting by paragraph and character limits.
          if (TopicCollection.Count == 0) {
            Content.RemoveAll();
            splitByParStyles(document.SelectSingleNode("//w:body", documentNsmgr).ChildNodes, true);
          }
          // Whatever follows the last break is still buffered. It goes to the current parent
          // topic, else to the last top-level topic, else to a new front-matter topic.
          if(Content.InnerXml.Length > 0) {
            if (parentTopic != null) {
              saveTopic(parentTopic);
            }
            else if(TopicCollection.Count > 0) {
              saveTopic((DocXTopic)TopicCollection[TopicCollection.Count - 1]);
            } else {
              saveTopic(getFrontMatterTopic());
            }
          }
          
          // The DOMs are dropped after splitting; the global-topic branch below reloads them with
          // Load when it needs them.
          Template = null;
          document = null;

          // Sear for bookmarks
          log.Debug("Assign old topic ids based on the pubinfo.");
          AssignOldIds(TopicCollection);
          log.Debug("Collect bookmarks for all topics.");
          GatherBookmarks(TopicCollection);
          // When there's no pubProps in the source file, the first documenty is converted into the hnxml
          if (createGlobalHnxml && TopicCollection.Count == 1) {
            HnTopic firstTopic = (HnTopic)TopicCollection[0];
            if (firstTopic.isFrontMatter()) {
              createGlobalHnxml = false;
            }
          }
          createTopicHnXml(TopicCollection);
        }
        else {
          // Create global topic if there's no table of contents breaks. 
          createGlobalHnxml = true;
          IsUnstructured = true; 
        }

        // create global topic when topics in the TopicCollection 
        if (createGlobalHnxml) {
          // Only the TOC branch clears document; in the other branch the load done above is
          // reused.
          if (document == null) {
            Load(SrcFile);
          }
          log.Debug("Assign topic id based on pubinfo.");
          AssignOldIds(MainTopic);
          log.Debug("Collect bookmarks.");
          GatherBookmarks(MainTopic);
          string firstTopicTitle = "";
          if (Schema.FrontMatter.FrontMatterTopicTitle != null && Schema.FrontMatter.FrontMatterTopicTitle != "") {
            firstTopicTitle = Schema.FrontMatter.FrontMatterTopicTitle;
          }
          else {
            firstTopicTitle = "Untitled";
          }
          MainTopic.Heading = firstTopicTitle;
          MainTopic.RevHeading = firstTopicTitle;
          MainTopic.DocumentSettings.Topic_Heading = firstTopicTitle;
          MainTopic.DocumentSettings.Rev_Heading = firstTopicTitle;
          log.Debug("Create main topic hnxml.");
          MainTopic.ToHnXml();
        }

      }
      catch (Exception ex) {
        // Parser exceptions pass through unchanged. Any other exception is logged with the
        // messages of its whole inner-exception chain, one per line, and then wrapped.
        if(ex is HnXmlParserException) {
          log.Error(ex.Message);
          throw;
        } else {
          log.ErrorFormat("Document cannot be processed [{0}]", ex.Message);
          StringBuilder sbErrMsg = new StringBuilder();
          for(Exception ex1 = ex; ex1 != null; ex1 = ex1.InnerException) {
            if(sbErrMsg.Length > 0) {
              sbErrMsg.AppendLine();
            }
            sbErrMsg.Append(ex1.Message);
          }
          log.Error(sbErrMsg.ToString());
          log.Error(ex.StackTrace);
          throw new HnXmlParserException("Failed to parse document", ex);
        }
      }
      log.Debug("<CreateTransformed");
    }

    public override void Load(String fileName) {
      log.Debug(">Load");
      try {
        // Resets the ten autonumber field counters so that a repeated Load numbers fields from
        // zero again.
        for (int i = 0; i < 10; i++) {
          docXSettings.AutonumFieldIndices[i] = 0;
        }

        // Unpack document
        log.Debug("Unpack DocX document.");
        // The package is extracted into a folder named after the source file without its
        // extension, next to the source, e.g. report.docx into a sibling folder "report".
        string extractPath = Path.Combine(
            Path.GetDirectoryName(this.SrcFile),
            Path.GetFileNameWithoutExtension(this.SrcFile));
        if (!Directory.Exists(extractPath))
          Directory.CreateDirectory(extractPath);
        ZipUtilities.Unzip(SrcFile, extractPath, true);

        // Create output diretory
        log.Debug("Create output diretory.");
        if (!Directory.Exists(OutputDirectory)) {
          Directory.CreateDirectory(OutputDirectory);
        }
        if(TempDirectory == null || TempDirectory == "") {
          TempDirectory = OutputDirectory;
        }
        // Prepare main topic
        log.Debug("Create main topic.");
        // Levels of -1 place the main topic above the level-1 topics created during splitting.
        MainTopic = new DocXTopic(this);
        MainTopic.Type = "Main";
        MainTopic.Heading = "Untitled";
        MainTopic.RevHeading = MainTopic.Heading;
        MainTopic.TopicID = GetNewTopicID();
        MainTopic.Level = -1;
        MainTopic.TocLevel = -1;
        MainTopic.Sorter = 0;
        HnDocumentSettings docSettings = new HnDocumentSettings();
        docSettings.Schema = Schema;
        docSettings.OutputDirectoryPath = OutputDirectory;
        docSettings.Topic_Unid = MainTopic.TopicID;
        docSettings.Topic_ParentUnid = "";
        docSettings.Topic_Type = MainTopic.Type;
        docSettings.Topic_Level = MainTopic.Level.ToString();
        docSettings.Topic_Heading = MainTopic.Heading;
        docSettings.Rev_Heading = MainTopic.RevHeading;
        docSettings.Topic_SeqNum = MainTopic.Sorter.ToString();
        docSettings.Topic_MultiNum = MainTopic.DocNr;
        docSettings.Topic_ChildSize = "0";
        MainTopic.DocumentSettings = docSettings;

        log.Debug("Load package relationships.");
        // Package-level relationships (_rels/.rels at the package root). If that file is missing,
        // an empty XmlDocument comes back and every lookup below returns null.
        XmlDocument packageRels = GetRelsXmlDocument(extractPath, "");
        XmlNamespaceManager packageRelsNsmgr = new XmlNamespaceManager(packageRels.NameTable);
        packageRelsNsmgr.AddNamespace("_", "http://schemas.openxmlformats.org/package/2006/relationships");

        log.Debug("Collect core properties.");
        // Core, custom and extended properties are optional: each is read only if its relationship
        // exists, and all of them go into the same property list.
        XmlNode xnProps = packageRels.SelectSingleNode(
            "//_:Relationship[@Type='http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties']/@Target",
            packageRelsNsmgr);
        if (xnProps != null) {
          collectProperties(resolvePackagePath(extractPath, extractPath, xnProps.Value), MainTopic);
        }

        log.Debug("Collect custom properties.");
        xnProps = packageRels.SelectSingleNode(
            "//_:Relationship[@Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties']/@Target",
            packageRelsNsmgr);
        if (xnProps != null) {
          collectCustomProperties(resolvePackagePath(extractPath, extractPath, xnProps.Value), MainTopic);
        }

        log.Debug("Collect app properties.");
        xnProps = packageRels.SelectSingleNode(
            "//_:Relationship[@Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties']/@Target",
            packageRelsNsmgr);
        if (xnProps != null) {
          collectProperties(resolvePackagePath(extractPath, extractPath, xnProps.Value), MainTopic);
        }

        // Load document
        log.Debug("Load document.");
        // Without an officeDocument relationship xnProps is null here; the resulting exception is
        // rethrown below as HnXmlParserException.
        xnProps = packageRels.SelectSingleNode(
            "//_:Relationship[@Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument']/@Target",
            packageRelsNsmgr);
        string documentPath = resolvePackagePath(extractPath, extractPath, xnProps.Value);
        document = new XmlDocument();
        document.Load(documentPath);
        // Add missing namespaces
        documentNsmgr = new XmlNamespaceManager(document.NameTable);
        XmlAttributeCollection nsNodes = document.DocumentElement.Attributes;
        foreach (XmlAttribute n in nsNodes) {
          if (n.Prefix == "xmlns" && !documentNsmgr.HasNamespace(n.LocalName)) {
            documentNsmgr.AddNamespace(n.LocalName, n.Value);
          }
        }

        if (!documentNsmgr.HasNamespace("wx")) {
          documentNsmgr.AddNamespace("wx", "http://schemas.openxmlformats.org/wordprocessingml/2006/wx");
        }
        if (!documentNsmgr.HasNamespace("aml")) {
          documentNsmgr.AddNamespace("aml", "http://schemas.openxmlformats.org/wordprocessingml/2006/aml");
        }

        // MainTopic gets the full document before Template is built, because the styles created
        // below read from it.
        MainTopic.Load(document, documentNsmgr);

        // Prepare packaging
        log.Debug("Load document relationships.");
        documentFolderPath = Path.GetDirectoryName(documentPath);
        // Relationships of the main part itself, e.g. word/_rels/document.xml.rels; later code
        // resolves images and links through documentRels.
        documentRels = GetRelsXmlDocument(documentFolderPath, Path.GetFileName(documentPath));
        documentRelsNsmgr = new XmlNamespaceManager(documentRels.NameTable);
        documentRelsNsmgr.AddNamespace("_", "http://schemas.openxmlformats.org/package/2006/relationships");

        log.Debug("Collect font charsets.");
        xnProps = documentRels.SelectSingleNode(
            "//_:Relationship[@Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/fontTable']/@Target",
            documentRelsNsmgr);
        // Font charsets are best effort. Any failure, such as a font without a charset element,
        // stops reading fonts silently, and the fonts read up to that point stay recorded.
        if (xnProps != null) {
          try {
            XmlDocument fontsDoc = new XmlDocument();
            fontsDoc.Load(resolvePackagePath(extractPath, documentFolderPath, xnProps.Value));
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(fontsDoc.NameTable);
            XmlAttributeCollection fontNsNodes = fontsDoc.DocumentElement.Attributes;
            foreach (XmlAttribute n in fontNsNodes) {
              if (n.Prefix == "xmlns") {
                string nsPrefix = n.LocalName;
                string nsValue = n.Value;
                if (!nsmgr.HasNamespace(nsPrefix)) {
                  nsmgr.AddNamespace(nsPrefix, nsValue);
                }
              }
            }
            XmlNodeList fontList = fontsDoc.SelectNodes("/w:fonts/w:font", nsmgr);
            XmlNode nd;
            string fontName, fontCharset;
            for (int i = 0, n = fontList.Count; i < n; i++) {
              nd = fontList[i];
              fontName = nd.Attributes["w:name"].Value;
              fontCharset = nd.SelectSingleNode("w:charset/@w:val", nsmgr).Value;
              docXSettings.FontCharsets.Add(fontName, fontCharset);
            }
          }
          catch { }
        }

        // styles
        log.Debug("Load document styles.");
        MainTopic.TopicElement.Styles = new DocXStyles(MainTopic);

        // Prepare template
        log.Debug("Load template.");
        // Template is a full copy of the document used as the shell for every saved topic; OLE
        // data nodes are removed so no topic file carries them.
        Template = new XmlDocument();
        Template.LoadXml(document.OuterXml);
        Template.PreserveWhitespace = true;
        // remove ole data node
        xnProps = Template.SelectSingleNode("//w:docOleData", documentNsmgr);
        if (xnProps != null) {
          xnProps.ParentNode.RemoveChild(xnProps);
        }
        // remove ole data node2
        xnProps = Template.SelectSingleNode("//w:docSuppData", documentNsmgr);
        if (xnProps != null) {
          xnProps.ParentNode.RemoveChild(xnProps);
        }
        // Emptying the body leaves Template as a header and namespace shell; splitByParStyles
        // refills the body one topic at a time.
        xnProps = Template.SelectSingleNode("//w:body", documentNsmgr);
        xnProps.RemoveAll();
      }
      catch (Exception exc) {
        throw new HnXmlParserException("Can not load document.", exc);
      }
      log.Debug("<Load");
    }

    /// <summary>
    /// Combines the relationship target with its base folder, converts '/' to the platform
    /// separator and normalizes the path. The result must lie under packageRoot: with root C:\x\pkg
    /// and base C:\x\pkg\word, "../docProps/core.xml" gives C:\x\pkg\docProps\core.xml and passes,
    /// while "../../a.xml" gives C:\x\a.xml and throws. The trailing separator keeps C:\x\pkg2 from
    /// matching the root C:\x\pkg.
    /// </summary>
    private static string resolvePackagePath(string packageRoot, string baseFolder, string target) {
      string root = Path.GetFullPath(packageRoot).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
          + Path.DirectorySeparatorChar;
      string fullPath = Path.GetFullPath(Path.Combine(baseFolder, target.Replace('/', Path.DirectorySeparatorChar)));
      if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase)) {
        throw new IOException("Relationship target lies outside the document package.");
      }
      return fullPath;
    }
#endregion

    /// <summary>
    /// Recurses depth-first. An empty-titled front-matter topic is skipped together with its
    /// subtopics when more than one topic exists, and only topics whose file was actually saved
    /// produce HnXml.
    /// </summary>
    private void createTopicHnXml(ArrayList Topics) {
      log.Debug(">createTopicHnXml");
      DocXTopic topic = null;
      for (int i = 0, n = Topics.Count; i < n; i++) {
        topic = (DocXTopic)Topics[i];
        if(Topics.Count > 1 && topic.isFrontMatter() && Schema.FrontMatter.FrontMatterTopicTitle == "") {
          // ignore the empty front matter topic
        } else {
          if (File.Exists(topic.XmlFile)) {
            topic.ToHnXml();
          }
          if (topic.Subtopics != null && topic.Subtopics.Count > 0) {
            createTopicHnXml(topic.Subtopics);
          }
        }
      }
      log.Debug("<createTopicHnXml");
    }

    /// <summary>
    /// Produces a content-less level-1 topic with sequence number 0 from the schema's About title,
    /// so it sorts before the document's own topics.
    /// </summary>
    private void createAboutTopic() {
      log.Debug(">CreateAboutTopic");
      HnTopic topic = new HnTopic(GetNewTopicID(), this);
      topic.Type = "About";
      topic.Sorter = 0;
      topic.Level = 1;
      topic.DocNr = "0";
      topic.TocLevel = 1;
      topic.Heading = Schema.PublicationHeader.AboutDocumentTitle.Trim();
      topic.RevHeading = Schema.PublicationHeader.AboutDocumentTitle.Trim();
      this.AssignOldIds(topic);
      topic.DocumentSettings = new HnDocumentSettings();
      topic.DocumentSettings.OutputDirectoryPath = OutputDirectory;
      topic.DocumentSettings.Topic_Unid = topic.TopicID;
      topic.DocumentSettings.Topic_ParentUnid = "";
      topic.DocumentSettings.Topic_Type = "About";
      topic.DocumentSettings.Topic_Heading = topic.Heading;
      topic.DocumentSettings.Rev_Heading = topic.RevHeading;
      topic.DocumentSettings.Topic_Level = "1";
      topic.DocumentSettings.Topic_SeqNum = "0";
      topic.DocumentSettings.Topic_MultiNum = topic.DocNr;
      topic.DocumentSettings.Topic_ChildSize = "0";
      topic.TopicElement = new HnTopicElement(topic);
      topic.ToSimpleHnXml();
      log.Debug("<CreateAboutTopic");
    }

    /// <summary>
    /// The file name without extension becomes the heading, and the file is attached as the only
    /// image of one level-1 topic.
    /// </summary>
    private void createImageTopic(string file) {
      log.Debug(">createImageTopic");
      MainTopic = new DocXTopic(GetNewTopicID(), this);
      MainTopic.Type = "Topic";
      MainTopic.Sorter = 1;
      MainTopic.Level = 1;
      MainTopic.DocNr = "1";
      MainTopic.TocLevel = 1;
      MainTopic.Heading = Path.GetFileNameWithoutExtension(file);
      MainTopic.RevHeading = MainTopic.Heading;
      this.AssignOldIds(MainTopic);
      HnDocumentSettings docSettings = new HnDocumentSettings();
      docSettings.OutputDirectoryPath = OutputDirectory;
      docSettings.Schema = Schema;
      docSettings.Topic_Unid = MainTopic.TopicID;
      docSettings.Topic_ParentUnid = "";
      docSettings.Topic_Type = MainTopic.Type;
      docSettings.Topic_Heading = MainTopic.Heading;
      docSettings.Rev_Heading = MainTopic.RevHeading;
      docSettings.Topic_Level = MainTopic.Level.ToString();
      docSettings.Topic_SeqNum = MainTopic.Sorter.ToString();
      docSettings.Topic_MultiNum = MainTopic.DocNr;
      docSettings.Topic_ChildSize = "0";
      MainTopic.DocumentSettings = docSettings;
      MainTopic.TopicElement = new HnTopicElement(MainTopic);
      HnImageElement image = new HnImageElement();
      image.Attributes.Name = Path.GetFileName(file);
      image.CreateImageFromFile(file, MainTopic.DocumentSettings);
      MainTopic.TopicElement.Content.Contents.Add(image);
      MainTopic.ToSimpleHnXml();
      log.Debug("<createImageTopic");
    }

    /// <summary>
    /// Container elements are flattened: their children are processed in place and the container
    /// itself is not copied. checkForTopics runs before a paragraph is appended, so a break flushes
    /// the text before the heading and the heading paragraph opens the new buffer.
    /// </summary>
    private void splitByParStyles(XmlNodeList ndListContent, bool checkOversized) {
      foreach (XmlNode nd in ndListContent) {
        if (nd.Name == "wx:sect" || nd.Name == "wx:sub-section" || nd.Name == "wx:pBdrGroup"
            || nd.Name == "w:customXml" || nd.Name == "w:sdt" || nd.Name == "w:sdtContent") {
          splitByParStyles(nd.ChildNodes, checkOversized); 
        }
        else {
          // The node comes from document but the buffer belongs to Template, so it must be
          // imported into that owner document before it can be appended.
          XmlNode importNode = Content.OwnerDocument.ImportNode(nd, true);
          if (nd.Name == "w:p") {
            checkForTopics(nd, checkOversized);
          }
          Content.AppendChild(importNode);
        }
      }
    }

    private void checkForTopics(XmlNode ndParagraph, bool checkOversized) {
      if (ndParagraph == null) {
        return;
      }
      // Paragraphs without any run text can never start a topic and are copied as plain content.
      if (ndParagraph.SelectSingleNode(".//w:r/w:t", documentNsmgr) != null) {
        TocMatcher tocMatcher = tocDetectors.CheckForTopics(ndParagraph);
        bool isTocMatched = (tocMatcher != null && tocMatcher.Level != -1 && tocMatcher.Matcher != null);
        // topicIsOversized also advances the size counters, so it is called for every paragraph
        // with text on the second pass even when a TOC style also matches.
        bool isOversized = checkOversized ? topicIsOversized(ndParagraph) : false;
        if (isOversized || isTocMatched) {
          // Hidden runs and runs inside section properties are ignored; a paragraph whose only
          // text is hidden starts no topic.
          XmlNodeList textNodes = ndParagraph.SelectNodes(".//w:r[not(ancestor::w:sectPr) and not(descendant::w:vanish)]/w:t", documentNsmgr);
          if (textNodes.Count <= 0) {
            return;
          }
          DocXTopic newTopic = new DocXTopic(GetNewTopicID(), this);
          newTopic.Document = this;
          // A TOC level of -1 means no style matched; a size split then keeps the level returned
          // by the detector.
          newTopic.TocLevel = tocMatcher != null ? tocMatcher.Level : (parentTopic != null) ? parentTopic.TocLevel : 1;
          newTopic.Type = "Topic";
          newTopic.Heading = "";
          newTopic.RevHeading = "";
          string headingTitle = "";
          // Look for title text
          XmlNodeList headingRunNodes = ndParagraph.SelectNodes(".//w:r[not(ancestor::w:sectPr) and not(descendant::w:vanish)]", documentNsmgr);
          foreach (XmlNode ndRun in headingRunNodes) {
            if (ndRun.HasChildNodes) {
              foreach (XmlNode ndRunContent in ndRun.ChildNodes) {
                if (ndRunContent.Name == "w:tab" && headingTitle != "") {
                  headingTitle += " ";
                }
                else if (ndRunContent.Name == "w:t") {
                  headingTitle += ndRunContent.InnerText;
                }
                if (headingTitle.Length >= 256) {
                  break;
                }
              }
            }
            if (headingTitle.Length >= 256) {
              break;
            }
          }
          headingTitle = headingTitle.Trim();
          // A title that is blank after trimming creates no topic, and the paragraph becomes
          // ordinary content of the current topic.
          if (headingTitle == "") {
            newTopic = null;
            return;
          }
          if (isTocMatched) {
            if (tocMatcher.Matcher.SubtractionPattern != "") {
              newTopic.TocMatcherSubtractionPattern = tocMatcher.Matcher.SubtractionPattern;
            }
            oversizedBaseTopic = newTopic;
            oversizedTopicCount = 1;
          }
          else {
            // Size split: the heading is the paragraph's own text, cut to
            // oversizedTopicHeadingCharSize.
            oversizedTopicCount++;
            if (headingTitle.Length > oversizedTopicHeadingCharSize) {
              headingTitle = headingTitle.Substring(0, oversizedTopicHeadingCharSize); 
            }
            // With no base topic yet, the buffered content becomes a front-matter topic. Its title
            // is the text of the first paragraph in the source that has visible text.
            if (oversizedBaseTopic == null) {
              // attempt to get heading title based on preceeding paragraph styles
              oversizedBaseTopic = getFrontMatterTopic();
              StringBuilder sbTitle = new StringBuilder();
              int paraIndex = 1;
              // For index n this path matches every w:p that is the nth w:p among its siblings,
              // and the first match in document order is taken; the loop stops when no paragraph
              // exists for an index or some text was found.
              XmlNode ndPara = ndParagraph.SelectSingleNode(string.Format("/w:document/w:body//w:p[{0}]", paraIndex++), documentNsmgr);
              while (ndPara != null && sbTitle.Length == 0) {
                XmlNodeList runNodes = ndPara.SelectNodes(".//w:r[not(ancestor::w:sectPr) and not(descendant::w:vanish)]", documentNsmgr);
                foreach (XmlNode ndRun in runNodes) {
                  if (ndRun.HasChildNodes) {
                    foreach (XmlNode ndRunContent in ndRun.ChildNodes) {
                      if (ndRunContent.Name == "w:tab" && sbTitle.Length > 0) {
                        sbTitle.Append(" ");
                      }
                      else if (ndRunContent.Name == "w:t") {
                        sbTitle.Append(ndRunContent.InnerText);
                      }
                      if (sbTitle.Length >= oversizedTopicHeadingCharSize) {
                        break;
                      }
                    }
                  }
                  if (sbTitle.Length >= oversizedTopicHeadingCharSize) {
                    break;
                  }
                }
                ndPara = ndParagraph.SelectSingleNode(string.Format("/w:document/w:body//w:p[{0}]", paraIndex++), documentNsmgr);
              }
              string frontMatterTitle = sbTitle.ToString().Trim();
              if (frontMatterTitle.Length > 0) {
                oversizedBaseTopic.Heading = frontMatterTitle;
                oversizedBaseTopic.RevHeading = frontMatterTitle;
              }
            }
            oversizedBaseTopic.IsOversized = true;
            newTopic.OversizedBaseTopic = oversizedBaseTopic;
            newTopic.OversizedTopicIndex = oversizedTopicCount;
            newTopic.IsOversized = true;
          }

          newTopic.Heading = headingTitle;
          newTopic.RevHeading = headingTitle;
          // Flushes the buffer to the topic it belongs to: the current parent, else the base topic
          // for an early size split, else the last top-level topic, else a new front-matter topic.
          if (Content.InnerXml.Length > 0) {
            // save previous document
            DocXTopic preTopic = parentTopic;
            if(preTopic == null && TopicCollection.Count == 0 && !isTocMatched) {
              preTopic = oversizedBaseTopic;
            }
            if (preTopic == null && TopicCollection.Count > 0) {
              preTopic = (DocXTopic)TopicCollection[TopicCollection.Count - 1];
            }
            if(preTopic == null) {
              preTopic = getFrontMatterTopic();
            }
            if(preTopic != null) {
              saveTopic(preTopic);
            }
          }

          // add newTopic to TopicCollection
          newTopic.Sorter = TopicSorter++;
          // Heading match: the topic is placed in the tree by its TOC level, using parentTopic as
          // the starting point.
          if (isTocMatched) {
            // push parent queue to adopt the new topic when its level is less than the parent topic
            // find in the parentTopic's ancestors for this new topic's parent as well as re-level the parent queue
            if (parentTopic != null && tocMatcher.Level > 1) {
              // Climbs until an ancestor has a lower level or the root is reached. With a chain at
              // levels 1, 2, 3 and a new level-2 heading, it climbs from 3 to 2 to 1, and since 2
              // > 1 the heading becomes the next child of the level-1 topic, e.g. DocNr "1.2".
              while (tocMatcher.Level <= parentTopic.TocLevel && parentTopic.Parent != null) {
                parentTopic = (DocXTopic)parentTopic.Parent;
              }
              // If even the topmost ancestor is not at a lower level, the new heading becomes a
              // new top-level topic.
              if (tocMatcher.Level > parentTopic.TocLevel) {
                newTopic.Parent = parentTopic;
                newTopic.Level = parentTopic.Level + 1;
                parentTopic.Subtopics.Add(newTopic);
                newTopic.DocNr = parentTopic.DocNr + "." + parentTopic.Subtopics.Count.ToString();
              }
              else {
                newTopic.Level = 1;
                TopicCollection.Add(newTopic);
                newTopic.DocNr = TopicCollection.Count.ToString();
              }
            }
            else {
              // Level-1 headings, and every heading seen before any parent exists, are top-level;
              // the third such topic gets DocNr "3".
              newTopic.Level = 1;
              TopicCollection.Add(newTopic);
              newTopic.DocNr = TopicCollection.Count.ToString();
            }
            oversizedBaseTopic = newTopic;
          }
          else {
            // oversized paragraphs
            newTopic.Parent = oversizedBaseTopic.Parent;
            newTopic.Level = oversizedBaseTopic.Level;
            if(newTopic.Parent == null) {
              TopicCollection.Add(newTopic);
              newTopic.DocNr = TopicCollection.Count.ToString();
            } else {
              newTopic.Parent.Subtopics.Add(newTopic);
              newTopic.DocNr = newTopic.Parent.DocNr + "." + newTopic.Parent.Subtopics.Count.ToString();
            }
          }

          // Size-split topics take over as parent only after a TOC match has set one; before that,
          // later content is flushed to the last top-level topic.
          if (isTocMatched || parentTopic != null) {
            parentTopic = newTopic;
          }
        }
      }
    }

    /// <summary>
    /// Writes Template, with the buffer as its body, to topic.XmlFile and then clears the buffer.
    /// Bookmark starts at the end of the body belong to the heading that follows, so they are
    /// removed first and put back into the cleared buffer, keeping their original order.
    /// </summary>
    private bool saveTopic(DocXTopic topic) {
      bool saved = false;
      StringBuilder sbIns = new StringBuilder();
      XmlNode nodeContainer = Template.SelectSingleNode("/w:document/w:body", documentNsmgr);
      XmlNode ndChild = null;
      if (nodeContainer != null && nodeContainer.ChildNodes.Count > 0) {
        ndChild = nodeContainer.LastChild;
      }
      while (ndChild != null && ndChild.Name == "w:bookmarkStart") {
        sbIns.Insert(0, ndChild.OuterXml);
        nodeContainer.RemoveChild(ndChild);
        if (nodeContainer != null && nodeContainer.ChildNodes.Count > 0) {
          ndChild = nodeContainer.LastChild;
        }
        else {
          ndChild = null;
        }
      }
      if (topic != null) {
        topic.XmlOutputPath = TempDirectory;
        topic.XmlFile = "docx_" + topic.TopicID + ".xml";
        if (!isEmptyContent()) {
          if (log.IsDebugEnabled) {
            log.DebugFormat("Saving topic {0} '{1}' [{2}] ...", topic.DocNr, topic.Heading, topic.TopicID);
          }
          // nodeContainer and Content select the same body element of Template.
          nodeContainer.InnerXml = Content.InnerXml;
          if (!Directory.Exists(topic.XmlOutputPath)) {
            Directory.CreateDirectory(topic.XmlOutputPath);
          }
          Template.PreserveWhitespace = true;
          Template.Save(topic.XmlFile);
          this.CompletionTopicCount++;
          saved = true;
          log.Debug("Topic saved.");
        }
      }
      // The buffer is cleared whether or not a file was written, including when topic is null.
      Content.RemoveAll();
      if (sbIns.Length > 0) {
        Content.InnerXml = sbIns.ToString();
      }
      return saved;
    }

    /// <summary>
    /// Returns null when the buffer contains no "&lt;w:p " or "&lt;w:tbl " text. This check is on
    /// the serialized markup, so an element written without attributes does not count. Otherwise a
    /// level-1 topic is created, appended to TopicCollection and named from the schema front-matter
    /// title or "Untitled". A suffix is added when topics already exist, e.g. "Untitled_3" when two
    /// exist.
    /// </summary>
    private DocXTopic getFrontMatterTopic() {
      string content = Content.InnerXml;
      if (content.IndexOf("<w:p ") < 0 && content.IndexOf("<w:tbl ") < 0) {
        return null;
      }
      DocXTopic topic = new DocXTopic(GetNewTopicID(), this);
      topic.Document = this;
      topic.Sorter = TopicCollection.Count + 1;
      topic.DocNr = topic.Sorter.ToString();
      topic.Level = 1;
      topic.TocLevel = 1;
      topic.Type = "FrontMatter";
      string frontMatterTitle;
      if (Schema.FrontMatter.FrontMatterTopicTitle != null && Schema.FrontMatter.FrontMatterTopicTitle != "") {
        frontMatterTitle = Schema.FrontMatter.FrontMatterTopicTitle;
      }
      else {
        frontMatterTitle = "Untitled";
      }
      if (TopicCollection.Count > 0) {
        frontMatterTitle = string.Format("{0}_{1}", frontMatterTitle, TopicCollection.Count + 1);
      }
      topic.Heading = frontMatterTitle;
      topic.RevHeading = frontMatterTitle;
      TopicCollection.Add(topic);
      return topic;
    }

    /// <summary>
    /// Two independent limits apply. Once paraMaxSize paragraphs have been counted, the next
    /// paragraph with non-blank text starts a new topic. Otherwise the paragraph's text length plus
    /// its tab count is added to the count: with charMaxSize 1000, charCount 900 and a
    /// 150-character paragraph, 1050 &gt; 1000 breaks and charCount restarts at 150.
    /// </summary>
    private bool topicIsOversized(XmlNode paraNode) {
      if (!checkParas && !checkChars) {
        return false;
      }
      bool isOversized = false;
      try {
        if (checkParas && paraCount >= paraMaxSize) {
          XmlNodeList nodeList = paraNode.SelectNodes(".//w:r[not(ancestor::w:sectPr) and not(descendant::w:vanish)]/w:t", documentNsmgr);
          foreach (XmlNode nd in nodeList) {
            if (nd.InnerText.Trim().Length > 0) {
              isOversized = true;
              break;
            }
          }
        }
        int nodeCount = 0;
        if (!isOversized && checkChars) {
          XmlNodeList nodeList = paraNode.SelectNodes(".//w:r[not(ancestor::w:sectPr) and not(descendant::w:vanish)]/w:t", documentNsmgr);
          for (int i = 0, n = nodeList.Count; i < n; i++) {
            nodeCount += nodeList[i].InnerText.Length;
          }
          nodeCount += paraNode.SelectNodes(".//w:r[not(ancestor::w:sectPr) and not(descendant::w:vanish)]/w:tab", documentNsmgr).Count;
          // The first paragraph after a reset can never break on characters, because charCount is
          // 0 then, however long that paragraph is.
          isOversized = (charCount > 0 && charCount + nodeCount > charMaxSize);
        }

        // A break by paragraph count leaves nodeCount at 0, so the character count restarts at
        // zero, not at this paragraph's length.
        if (isOversized) {
          paraCount = 1;
          charCount = nodeCount;
        }
        else {
          paraCount++;
          charCount += nodeCount;
        }
      }
      catch {
        isOversized = false;
      }
      return isOversized;
    }

    /// <summary>
    /// Builds a 32-hex-digit id: 16 digits from a random GUID, then 8 digits for a day number
    /// derived from the current UTC ticks, then 8 for hundredths of a second since midnight. At
    /// most 8,639,999 hundredths fit in a day, which is 6 hex digits, so zero padding fills the
    /// field. Any exception falls back to a plain 32-digit GUID.
    /// </summary>
    public string GetNewTopicID() {
      string guid = "";
      try {
        // Get current datetime info
        DateTime dtNow = System.DateTime.Now.ToUniversalTime();
        // Generated 16-chars guid substring as the first 16 chars of the new topic id
        String firstHalf = Guid.NewGuid().ToString("n").Substring(0, 16);
        // Form the last 8-char hex as the second part of the new topic id, 
        //   which is the formatted day number and minisecond number within a day
        long daysPassed = 2415019 + (dtNow.Ticks - 599266080000000000) / TimeSpan.TicksPerDay + 2;
        String secondHalfHead = daysPassed.ToString("x");
        while (secondHalfHead.Length < 8) {
          secondHalfHead = "0" + secondHalfHead; //  make sure the id length is 8
        }
        long minsecPassed = dtNow.Millisecond / 10;
        minsecPassed += dtNow.Second * 100;
        minsecPassed += dtNow.Minute * 100 * 60;
        minsecPassed += dtNow.Hour * 100 * 60 * 60;
        String secondHalfTail = minsecPassed.ToString("x");
        while (secondHalfTail.Length < 8) {
          secondHalfTail = "0" + secondHalfTail; //  make sure the id length is 8
        }
        guid = firstHalf + secondHalfHead + secondHalfTail;
      }
      catch {
        guid = Guid.NewGuid().ToString("n");
      }
      return guid;
    }

    /// <summary>
    /// The relationship part sits in a _rels folder beside the part, e.g. word/document.xml maps to
    /// word/_rels/document.xml.rels; a missing file yields an empty document.
    /// </summary>
    public static XmlDocument GetRelsXmlDocument(string filePath) {
      XmlDocument xmlDocument = new XmlDocument();
      string relsPath = Path.Combine(
            Path.Combine(Path.GetDirectoryName(filePath), "_rels"),
            Path.GetFileName(filePath) + ".rels");
      if (File.Exists(relsPath))
        xmlDocument.Load(relsPath);
      return xmlDocument;
    }

    public static XmlDocument GetRelsXmlDocument(string folderPath, string fileName) {
      XmlDocument xmlDocument = new XmlDocument();
      string relsPath = Path.Combine(Path.Combine(folderPath, "_rels"), fileName + ".rels");
      if (File.Exists(relsPath))
        xmlDocument.Load(relsPath);
      return xmlDocument;
    }

    /// <summary>
    /// Returns an empty string when the relationship or its TargetMode attribute is absent, or when
    /// the lookup throws.
    /// </summary>
    public static string GetRelsTargetModeById(string id, XmlDocument relsXmlDocument) {
      try {
        XmlNamespaceManager nsmgr = new XmlNamespaceManager(relsXmlDocument.NameTable);
        nsmgr.AddNamespace("_", "http://schemas.openxmlformats.org/package/2006/relationships");
        XmlNode nodeTargetMode = relsXmlDocument.SelectSingleNode(
            string.Format("/_:Relationships/_:Relationship[@Id='{0}']/@TargetMode", id),
            nsmgr);
        if (nodeTargetMode != null)
          return nodeTargetMode.Value;
      }
      catch { }
      return "";
    }

    /// <summary>
    /// Same lookup for the Target attribute. The target is returned as written, relative to the
    /// part that owns the relationships.
    /// </summary>
    public static string GetRelsTargetPathById(string id, XmlDocument relsXmlDocument) {
      string targetPath = "";
      try {
        XmlNamespaceManager nsmgr = new XmlNamespaceManager(relsXmlDocument.NameTable);
        nsmgr.AddNamespace("_", "http://schemas.openxmlformats.org/package/2006/relationships");
        XmlNode nodeTarget = relsXmlDocument.SelectSingleNode(
            string.Format("/_:Relationships/_:Relationship[@Id='{0}']/@Target", id),
            nsmgr);
        if (nodeTarget != null)
          targetPath = nodeTarget.Value;
      }
      catch { }
      return targetPath;
    }

    #region "Collect properties"

    /// <summary>
    /// Each child of the root becomes a property named by its local name. Its type comes from
    /// xsi:type and defaults to "string", and its value is the element text. Used for both core and
    /// extended properties.
    /// </summary>
    private void collectProperties(string filePath, DocXTopic topic) {
      XmlDocument coreProps = new XmlDocument();
      coreProps.Load(filePath);
      XmlNamespaceManager nsmgr = new XmlNamespaceManager(coreProps.NameTable);
      XmlAttributeCollection nsNodes = coreProps.DocumentElement.Attributes;
      foreach (XmlAttribute n in nsNodes) {
        if (n.Prefix == "xmlns") {
          string nsPrefix = n.LocalName;
          string nsValue = n.Value;
          if (!nsmgr.HasNamespace(nsPrefix)) {
            nsmgr.AddNamespace(nsPrefix, nsValue);
          }
        }
      }
      XmlNodeList ndList = coreProps.DocumentElement.ChildNodes;
      for (int i = 0, n = ndList.Count; i < n; i++) {
        XmlNode nd = ndList[i];
        HnDocProperty prop = new HnDocProperty();
        prop.Name = nd.LocalName;
        prop.Type = DocXTools.AttributeValue(nd.Attributes["xsi:type"], "string");
        prop.Value = nd.InnerText;
        topic.Document.Properties.Add(prop);
      }
    }

    /// <summary>
    /// Only element children count. The name comes from the "name" attribute and the value is the
    /// text of the typed child element.
    /// </summary>
    private void collectCustomProperties(string filePath, DocXTopic topic) {
      XmlDocument customProps = new XmlDocument();
      customProps.Load(filePath);
      XmlNamespaceManager nsmgr = new XmlNamespaceManager(customProps.NameTable);
      XmlAttributeCollection nsNodes = customProps.DocumentElement.Attributes;
      foreach (XmlAttribute n in nsNodes) {
        if (n.Prefix == "xmlns") {
          string nsPrefix = n.LocalName;
          string nsValue = n.Value;
          if (!nsmgr.HasNamespace(nsPrefix)) {
            nsmgr.AddNamespace(nsPrefix, nsValue);
          }
        }
      }
      XmlNodeList ndList = customProps.DocumentElement.ChildNodes;
      for (int i = 0, n = ndList.Count; i < n; i++) {
        XmlNode nd = ndList[i];
        if (nd is XmlElement) {
          HnDocProperty prop = new HnDocProperty();
          prop.Name = DocXTools.AttributeValue(nd.Attributes["name"], "");
          prop.Value = nd.InnerText;
          topic.Document.Properties.Add(prop);
        }
      }
    }

    #endregion

    /// <summary>
    /// Loads each saved topic file and maps every non-empty bookmark name to the topic id.
    /// Subtopics are visited only when their parent has a saved file. NameValueCollection.Add keeps
    /// duplicate names, so a repeated bookmark maps to comma-joined ids.
    /// </summary>
    public override void GatherBookmarks(ArrayList Topics) {
      XmlDocument xoTopicPart = new XmlDocument();
      foreach (DocXTopic topic in Topics) {
        if (File.Exists(topic.XmlFile)) {
          xoTopicPart.Load(topic.XmlFile);

          if (xoTopicPart != null) {
            XmlNode root = xoTopicPart.SelectSingleNode("/w:document/w:body", documentNsmgr);
            if (root != null) {
              XmlNodeList bmStartList = root.SelectNodes("//w:bookmarkStart", documentNsmgr);
              foreach (XmlNode nd in bmStartList) {
                string bmName = nd.Attributes["w:name"].Value;
                if (bmName != null && bmName != "") {
                  this.BookMarks.Add(bmName, topic.TopicID);
                }
              }
            }
          }
          if (topic.Subtopics != null && topic.Subtopics.Count > 0) {
            this.GatherBookmarks(topic.Subtopics);
          }
        }
      }
    }

    /// <summary>
    /// Single-topic variant that reads the main topic's in-memory document instead of saved files.
    /// </summary>
    public override void GatherBookmarks(HnTopic topic) {
      XmlNode root = topic.AppXmlDocument.SelectSingleNode("/w:document/w:body", documentNsmgr);
      if (root != null) {
        XmlNodeList bmStartList = root.SelectNodes("//w:bookmarkStart", documentNsmgr);
        foreach (XmlNode nd in bmStartList) {
          string bmName = nd.Attributes["w:name"].Value;
          if (bmName != null && bmName != "") {
            this.BookMarks.Add(bmName, topic.TopicID);
          }
        }
      }
    }

    /// <summary>
    /// Looks up by topic title when no bookmark lookup is asked for or when no bookmarks were
    /// collected. Otherwise it returns the ids stored for the bookmark, or null if the name is
    /// unknown.
    /// </summary>
    public override string GetReferenceTopicId(string reference, bool bookmark) {
      if (!bookmark || this.BookMarks == null || this.BookMarks.Count <= 0) {
        return this.GetTopicIdWithTitle(reference, this.TopicCollection);
      }
      return this.BookMarks[reference];
    }

  }
}
