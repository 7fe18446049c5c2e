using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using DalleMex.Schema.Model;
using DalleMex.Conversion.Hypertext.Parser.Schema;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// One topic of a document: its place in the topic tree, the source part it was cut into
	/// (XmlFile) and the topic element that is written as "&lt;TopicID&gt;.xml" into the output
	/// directory. Parsers supply the content by overriding CreateContent.
	/// </summary>
	public class HnTopic
	{
		protected HnDocument document;
		public HnDocument Document
		{
			get { return this.document; }
			set { this.document = value; }
		}

		protected HnDocumentSettings documentSettings;
		public HnDocumentSettings DocumentSettings
		{
			get { return this.documentSettings; }
			set { this.documentSettings = value; }
		}

		protected HnTopicElement topicElement;
		public HnTopicElement TopicElement
		{
			get { return this.topicElement; }
			set { this.topicElement = value; }
		}

		/// <summary>
		/// Namespaces of AppXmlDocument; the parsers swap it while they read other parts.
		/// </summary>
		public XmlNamespaceManager xmlNamespaceManager;

		/// <summary>
		/// Internal links of the topic grouped by reference, resolved to topic ids when the topic
		/// is written.
		/// </summary>
		internal HnLinkElementHashedCollection allUnresolvedInternalLinkElements = new HnLinkElementHashedCollection();

		public string Heading = "";
		public string RevHeading = "";
		public string DocNr = "";
		public string TopicID = "";
		public string Type = "";
		public int Level = 0;
		public int TocLevel = 0;
		public int Sorter = 0;
		public HnTopic Parent = null;
		public ArrayList Subtopics = new ArrayList();
		public string XmlOutputPath = "";

		protected string xmlFile = "";
		/// <summary>
		/// The source part of the topic. A relative name is taken inside XmlOutputPath, so
		/// "docx_1.xml" with XmlOutputPath "temp" gives "temp/docx_1.xml"; a rooted path stays as it
		/// is, and "" means the topic has no part of its own.
		/// </summary>
		public string XmlFile
		{
			get { return (this.xmlFile == "" || string.IsNullOrEmpty(this.XmlOutputPath)) ? this.xmlFile : Path.Combine(this.XmlOutputPath, this.xmlFile); }
			set { this.xmlFile = value; }
		}

		protected XmlDocument appXmlDocument;
		public XmlDocument AppXmlDocument
		{
			get { return this.appXmlDocument; }
			set { this.appXmlDocument = value; }
		}

		public HnTopic(HnDocument document)
		{
			this.document = document;
			this.topicElement = new HnTopicElement(this);
		}

		public HnTopic(string topicID, HnDocument document) : this(document)
		{
			this.TopicID = topicID;
		}

		public bool isFrontMatter()
		{
			return this.Type == "FrontMatter";
		}

		public virtual void Load(XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager)
		{
			this.appXmlDocument = xmlDocument;
			this.xmlNamespaceManager = xmlNamespaceManager;
		}

		/// <summary>
		/// Builds the topic element from the source part and writes it: the content is parsed,
		/// the schema's detectors run over every paragraph and list item, bookmarks and internal
		/// links are collected, the links are resolved through the document, and the hnxml and
		/// search text files are written.
		/// </summary>
		public virtual void ToHnXml()
		{
			if (this.XmlFile != "" && File.Exists(this.XmlFile))
			{
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.Load(this.XmlFile);
				XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);
				foreach (XmlAttribute attribute in xmlDocument.DocumentElement.Attributes)
				{
					if (attribute.Prefix == "xmlns" && !nsmgr.HasNamespace(attribute.LocalName))
						nsmgr.AddNamespace(attribute.LocalName, attribute.Value);
				}
				this.Load(xmlDocument, nsmgr);
			}

			if (this.documentSettings == null)
				this.documentSettings = this.createDocumentSettings();
			// All topics of a document share the styles read once for its main topic.
			HnTopic mainTopic = this.document.MainTopic;
			if (mainTopic != null && mainTopic != this && mainTopic.topicElement != null)
				this.topicElement.Styles = mainTopic.topicElement.Styles;

			this.topicElement.Content = this.CreateContent();

			ArrayList detectors = new ArrayList();
			this.createDetectors(detectors);
			foreach (HnDetector detector in detectors)
				detector.BeginCheck();
			StringBuilder searchText = new StringBuilder();
			this.check(this.topicElement.Content, detectors, searchText);
			foreach (HnDetector detector in detectors)
				detector.EndCheck();

			this.document.UpdateReferences(new HnDocument.ResolveLink(this.document.GetReferenceTopicId), this);

			this.ToSimpleHnXml();

			string searchDirectory = this.documentSettings.SearchDataSubDirectory;
			if (!Directory.Exists(searchDirectory))
				Directory.CreateDirectory(searchDirectory);
			File.WriteAllText(Path.Combine(searchDirectory, string.Format("topic{0}_search.txt", this.documentSettings.Topic_SeqNum)), searchText.ToString(), Encoding.UTF8);
		}

		/// <summary>
		/// Writes the topic element as it stands to "&lt;TopicID&gt;.xml" in the output directory.
		/// </summary>
		public virtual void ToSimpleHnXml()
		{
			string outputDirectory = this.documentSettings.OutputDirectoryPath;
			if (!Directory.Exists(outputDirectory))
				Directory.CreateDirectory(outputDirectory);
			string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" + this.topicElement.ToHnXml("");
			File.WriteAllText(Path.Combine(outputDirectory, this.TopicID + ".xml"), xml, new UTF8Encoding(false));
		}

		/// <summary>
		/// Returns the parsed content of AppXmlDocument; a topic without a parser keeps the content
		/// it was given.
		/// </summary>
		protected virtual HnContentElement CreateContent()
		{
			return this.topicElement.Content;
		}

		private void createDetectors(ArrayList detectors)
		{
			HNSchema schema = this.document.Schema;
			if (schema == null)
				return;
			if (schema.MetaDataMappings != null && schema.MetaDataMappings.Count > 0)
				detectors.Add(new HnMetadataDetector(this, schema.MetaDataMappings));
			if (schema.ContentClassifications != null && schema.ContentClassifications.Count > 0)
				detectors.Add(new HnClassificationDetector(this, schema.ContentClassifications));
			if (schema.HyperlinkDetections != null && schema.HyperlinkDetections.Count > 0)
				detectors.Add(new HnHyperlinkDetector(this, schema.HyperlinkDetections));
			if (schema.GlossaryDefinitions != null && schema.GlossaryDefinitions.Count > 0)
				detectors.Add(new HnGlossaryDetector(this, schema.GlossaryDefinitions));
		}

		/// <summary>
		/// Walks the element tree: links each child to its parent, runs the detectors on
		/// paragraphs and list items before their children are visited (so links they add are
		/// found too), copies start bookmarks into the topic's bookmark list and gathers the
		/// internal links and the search text.
		/// </summary>
		private void check(IHnParentElement parent, ArrayList detectors, StringBuilder searchText)
		{
			foreach (HnNode child in parent.Children)
			{
				child.ParentNode = (HnNode)parent;
				if (child is HnParagraphElement)
				{
					foreach (HnDetector detector in detectors)
						detector.Check((HnParagraphElement)child);
					searchText.AppendLine(child.InnerText);
				}
				else if (child is HnListItemElement)
				{
					foreach (HnDetector detector in detectors)
						detector.Check((HnListItemElement)child);
					searchText.AppendLine(child.InnerText);
				}
				else if (child is HnLinkElement && ((HnLinkElement)child).Attributes.LinkType == "internal")
					this.allUnresolvedInternalLinkElements.Add((HnLinkElement)child);
				else if (child is HnBookmarkElement && ((HnBookmarkElement)child).Position == HnPositionTypes.Start)
					this.topicElement.Bookmarks.List.Add((HnBookmarkElement)child.Clone(true));

				if (child is IHnParentElement)
					this.check((IHnParentElement)child, detectors, searchText);
			}
		}

		private HnDocumentSettings createDocumentSettings()
		{
			HnDocumentSettings settings = new HnDocumentSettings();
			settings.Schema = this.document.Schema;
			settings.OutputDirectoryPath = this.document.OutputDirectory;
			settings.Topic_Unid = this.TopicID;
			settings.Topic_ParentUnid = this.Parent != null ? this.Parent.TopicID : "";
			settings.Topic_Type = this.Type;
			settings.Topic_Heading = this.Heading;
			settings.Rev_Heading = this.RevHeading;
			settings.Topic_Level = this.Level.ToString();
			settings.Topic_SeqNum = this.Sorter.ToString();
			settings.Topic_MultiNum = this.DocNr;
			settings.Topic_ChildSize = this.Subtopics.Count.ToString();
			// A topic cut at a heading starts with that heading paragraph.
			settings.Topic_ContentContainsHeading = this.Type == "Topic";
			for (HnTopic ancestor = this.Parent; ancestor != null; ancestor = ancestor.Parent)
			{
				HnAncestor hnAncestor = new HnAncestor();
				hnAncestor.Level = ancestor.Level;
				hnAncestor.UnId = ancestor.TopicID;
				hnAncestor.Heading = ancestor.Heading;
				settings.Ancestors.Insert(0, hnAncestor);
			}
			return settings;
		}
	}
}
