/*
 * Holds the state of one hypertext conversion: input and output paths, schema, publication info,
 * size limits for paragraphs and characters, and the main topic tree that Load builds from a
 * source XML file. After loading, AssignOldIds maps topics onto previously published IDs by
 * matching heading and document number, and renames their XML files to match. GetTopicIdWithTitle
 * searches the topic tree by heading. UpdateReferences rewrites a topic's unresolved internal
 * links through a resolver the caller supplies. Several virtual members have empty or default
 * bodies here.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Specialized;
using DalleMex.Common;
using DalleMex.Schema.Model;
using log4net;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnDocument
	{
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		internal XmlDocument xmlDocument;
		internal XmlNamespaceManager xmlNamespaceManager;

        #region input properties
        private string srcFile;
        public string SrcFile
        {
            get { return this.srcFile; }
            set { this.srcFile = value; }
        }

		private string outputDirectory;
		/// <summary>
		/// Die Ausgabe-Pfad, in dem die html Dateien abgelegt werden.
		/// </summary>
		public string OutputDirectory 
		{
			get { return this.outputDirectory; }
			set { this.outputDirectory = value; }
		}

		private string tmpDirectory;
		/// <summary>
		/// Der Pfad, wo auf dem Quell-System temporaere Dateien abgelegt werden sollen.
		/// </summary>
		public string TempDirectory
		{
			get { return this.tmpDirectory;	}
			set { this.tmpDirectory = value; }
		}

		public static string HnNamespacePrefix = "";
		public static string HnNamespaceUri = "";
		internal static string ElementPrefix = "";

		private int topicSorter = 2;
		public int TopicSorter
		{
			get { return this.topicSorter; }
			set { this.topicSorter = value; }
		}

		private ArrayList topicCollection;
		public virtual ArrayList TopicCollection
        {
			get { return this.topicCollection; }
			set { this.topicCollection = value; }
		}

		private System.Collections.Generic.List<HNPubInfo> pubInfoList;
		public virtual System.Collections.Generic.List<HNPubInfo> PubInfoList
        {
			get { return this.pubInfoList; }
			set { this.pubInfoList = value; }
		}

        private StringCollection publicationReaders = new StringCollection();
        public StringCollection PublicationReaders
        {
            get { return this.publicationReaders; }
            set { this.publicationReaders = value; }
        }

		private HNSchema schema = null;
		public virtual HNSchema Schema
		{
			get {return this.schema;}
			set {this.schema = value;}
		}
        #endregion
        #region output properties
        public virtual void Close()
		{
		}

		private string docPath;

		public virtual string DocPath 
		{
			get {return this.docPath;}
			set {this.docPath = value;}
		}

		private XmlDocument template;
		public virtual XmlDocument Template
		{
			get {return this.template;}
			set {this.template = value;}
		}

		private NameValueCollection bookmarks;
		public virtual NameValueCollection BookMarks
		{
			get {return this.bookmarks;}
			set {this.bookmarks = value;}
		}
        #endregion

		private HnDocPropertyCollection properties;
		public HnDocPropertyCollection Properties
		{
			get {return this.properties;}
			set {this.properties = value;}
		}

		private HnTopic mainTopic;
		public virtual HnTopic MainTopic
		{
			get {return this.mainTopic;}
			set {this.mainTopic = value;}
		}

		/// <summary>
		/// Hilfs-Variablen
		/// </summary>
		protected bool checkParas = false;
		protected int paraMaxSize = 0;
		public int ParaMaxSize
		{
			get {return this.paraMaxSize;}
			// Any positive limit turns paragraph checking on. Zero or a negative value turns it
			// off but is still stored.
			set {this.checkParas = (value > 0); this.paraMaxSize = value;}
		}
		protected bool checkChars = false;
		protected int charMaxSize = 0;
		public int CharMaxSize
		{
			get {return this.charMaxSize;}
			// Follows the same rule as ParaMaxSize: checkChars is on only while the limit is
			// positive.
			set {this.checkChars = (value > 0); this.charMaxSize = value;}
		}
		protected int oversizedTopicHeadingCharSize = 16;
		public int OversizedTopicHeadingCharSize
		{
			get {return this.oversizedTopicHeadingCharSize;}
			set {this.oversizedTopicHeadingCharSize = value;}
		}


		public HnDocument()
		{
		}

		#region loading source hypertext xml document
		/// <summary>
		/// Die Default-Implementierung liest das Word-Xml-Format ein.
		/// </summary>
		/// <param name="fileName"></param>
		public virtual void Load(string fileName)
		{
			try
			{
				this.xmlDocument = new XmlDocument();
				this.xmlDocument.Load(fileName);

				this.xmlNamespaceManager = new XmlNamespaceManager(this.xmlDocument.NameTable);
				
				XmlAttributeCollection attributes = this.xmlDocument.DocumentElement.Attributes;
				string prefix;
				string uri;
				// Every xmlns:prefix declaration on the root element is registered, so the
				// namespace manager knows the prefixes the document declares. A prefix the manager
				// already holds is skipped. A default namespace declaration has no xmlns prefix
				// and is not added.
				foreach (XmlAttribute attribute in attributes)
				{
					if (attribute.Prefix == "xmlns")
					{
						prefix = attribute.LocalName;
						uri = attribute.Value;
						if (!this.xmlNamespaceManager.HasNamespace(prefix))
							this.xmlNamespaceManager.AddNamespace(prefix, uri);
					}
				}

				// The main topic is created only after the namespaces are registered, and its
				// topic element loads from the root element.
				this.MainTopic = new HnTopic(this);
				this.MainTopic.TopicElement.Load(this.xmlDocument.DocumentElement, this);
			}
			catch (Exception ex)
			{
				// Any failure while reading the file or loading the topic is rethrown as
				// HnXmlParserException with the file name, and the original exception becomes the
				// inner exception.
				throw new HnXmlParserException(string.Format("Can not read file {0}", fileName), ex);
			}

		}
		#endregion

		public virtual void CreateTransformed(bool createSourceHnxml)
		{
		}

		/// <summary>
		/// Walks the topic tree depth first. Each topic takes the DocUnid of the first PubInfoList
		/// entry whose DocHeading equals its RevHeading and whose DocNumber equals its DocNr.
		/// Subtopics are visited whether or not their parent matched. PubInfoList must be set
		/// before this is called.
		/// </summary>
		public void AssignOldIds(ArrayList Topics)
		{
			foreach (HnTopic t in Topics)
			{
                foreach (HNPubInfo pi in this.PubInfoList)
				{
                    if (t.RevHeading == pi.DocHeading && t.DocNr == pi.DocNumber)
					{
						t.TopicID = pi.DocUnid;

						if (t.XmlFile != "" && File.Exists(t.XmlFile))
						{
							string oldPath = t.XmlFile;
							// The file gets the name <TopicID>_wml.xml in the same folder. For
							// example, out/t5.xml with DocUnid "A1" becomes out/A1_wml.xml.
							string newPath = Path.Combine(Path.GetDirectoryName(oldPath), t.TopicID+"_wml.xml");
							// If the file already has that name (full paths compared ignoring
							// case), nothing is moved, but the ID has already been assigned.
							if (string.Equals(Path.GetFullPath(oldPath), Path.GetFullPath(newPath), StringComparison.OrdinalIgnoreCase))
								break;
							
							// An existing file at the target path is deleted first, because
							// File.Move with two arguments throws when the destination exists.
							if (File.Exists(newPath))
								File.Delete(newPath);

							File.Move(oldPath, newPath);
							File.Delete(oldPath);
							// The topic now points at the renamed file.
							t.XmlFile = newPath;
						}
						break;
					}
				}

				if ((t.Subtopics != null) && t.Subtopics.Count > 0)
				{
					AssignOldIds(t.Subtopics);
				}
			}
		}

		/// <summary>
		/// Uses the same matching and renaming as the list overload, but for this one topic only.
		/// Its subtopics are not visited.
		/// </summary>
		public void AssignOldIds(HnTopic topic)
		{
            foreach (HNPubInfo pi in this.PubInfoList)
			{
                if (topic.RevHeading == pi.DocHeading && topic.DocNr == pi.DocNumber)
				{
					topic.TopicID = pi.DocUnid;

					if (topic.XmlFile != "" && File.Exists(topic.XmlFile))
					{
						string oldPath = topic.XmlFile;
						string newPath = Path.Combine(Path.GetDirectoryName(oldPath), topic.TopicID+"_wml.xml");
						if (string.Equals(Path.GetFullPath(oldPath), Path.GetFullPath(newPath), StringComparison.OrdinalIgnoreCase))
							break;
							
						if (File.Exists(newPath))
							File.Delete(newPath);

						File.Move(oldPath, newPath);
						File.Delete(oldPath);
						topic.XmlFile = newPath;
					}
					break;
				}
			}
		}

		public virtual void GatherBookmarks(ArrayList Topics)
		{
		}

		public virtual void GatherBookmarks(HnTopic Topic)
		{
		}

		public virtual string GetReferenceTopicId(string reference, bool bookmark)
		{
			return "";
		}

		/// <summary>
		/// Searches depth first, checking each topic's heading before its subtopics, and returns
		/// the TopicID of the first match. An empty string means no topic matched, or Topics was
		/// null or empty.
		/// </summary>
		public string GetTopicIdWithTitle(string title, ArrayList Topics)
		{
			if (Topics != null && Topics.Count > 0)
			{
				foreach (HnTopic t in Topics)
				{
					// Headings are compared by string hash code. A topic with a null or empty
					// heading never matches.
					if (t.Heading != null && t.Heading != "" && t.Heading.GetHashCode() == title.GetHashCode())
						return t.TopicID;
					else
					{
						if (t.Subtopics != null && t.Subtopics.Count > 0)
						{
							string id = this.GetTopicIdWithTitle(title, t.Subtopics);

							// An empty ID from a subtree does not end the search, so later
							// siblings are still checked.
							if (!string.IsNullOrEmpty(id))
								return id;
						}
					}
				}
			}
			return "";
		}

        /// <summary>
        /// A resolver receives either a bookmark reference (bookmark true) or a topic title
        /// (bookmark false). An empty result leaves the link unchanged in UpdateReferences.
        /// </summary>
        public delegate string ResolveLink(string reference, bool bookmark);

		#region resolve internal link references
		public void UpdateReferences(ResolveLink resolveLink, HnTopic topic)
		{
			string resolvedReference = "";
			// Each entry groups the unresolved links of the topic under the reference they share.
			foreach (DictionaryEntry link in topic.allUnresolvedInternalLinkElements)
			{
				string reference = (string)link.Key;
				HnLinkElementCollection linkElements = topic.allUnresolvedInternalLinkElements[reference];
					
				// A non-empty key is resolved once as a bookmark, and that result is applied to
				// every link in its group.
				if (reference != "")
					resolvedReference = resolveLink(reference, true);

				// update reference for each link that targets the same (==same title) topic
				foreach (HnLinkElement link2Topic in linkElements.AllLinks)
				{
					// Links grouped under the empty key have no reference, so each one is resolved
					// by its own topic title.
					if (reference == "")
						resolvedReference = resolveLink(link2Topic.Attributes.Topictitle, false);
					
					// On success the link gets the resolved reference and its title is cleared. On
					// an empty result it keeps both its title and its reference.
					if (resolvedReference != "")
					{
						link2Topic.Attributes.Reference = resolvedReference;
						link2Topic.Attributes.Topictitle = "";
					}
				}
			}
		}
		#endregion
	}
}
