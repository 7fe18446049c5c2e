/*
 * Reads the DmsServer part of the shared XML configuration into read-only objects, one per
 * section. The main constructor first copies the optional DefaultEventLogName and
 * DefaultEventLogLevel attributes into static fields. It then builds the nested section classes,
 * each of which takes an XPath prefix plus the document root and selects its own attributes
 * beneath that prefix. The event-log fallbacks in the section classes read that same static name,
 * so the defaults have to be loaded before any section is built. Each reader turns a failure into
 * an ArgumentException that names the path and key it was reading.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Specialized;

namespace DalleMex.Common
{
	/// <summary>
	/// Configuration settings for the HNDmsServer.exe.
	/// </summary>
	public class HNConfigurationDmsServer : HNConfiguration 
	{
		#region Public properties
		/// <summary>The default event log name.</summary>
		public static string DefaultEventLogName { get { return _DefaultEventLogName; } }
		/// <summary>The default event log level.</summary>
		public static int DefaultEventLogLevel { get { return _DefaultEventLogLevel; } }
		#endregion

		#region Public config structures

		/// <summary>
		/// DocumentManagementSystem
		/// </summary>
		public readonly HNCDocumentManagementSystem DocumentManagementSystem = null;
		public class HNCDocumentManagementSystem
		{
			public readonly string PubInfoDirectory;
			public readonly string FieldMappingFile;
			public readonly string InternalServerName;
			public readonly string ExternalServerName;

			public HNCDocumentManagementSystem(string xpathElement, XmlNode root)
			{
				string key = "";
				try {
					key = "/@PubInfoDirectory";
					PubInfoDirectory = root.SelectSingleNode(xpathElement + key).Value;

					key = "/@FieldMappingFile";
					FieldMappingFile = root.SelectSingleNode(xpathElement + key).Value;

					key = "/@InternalServerName";
					InternalServerName = root.SelectSingleNode(xpathElement + key).Value;

					key = "/@ExternalServerName";
					ExternalServerName = root.SelectSingleNode(xpathElement + key).Value;
					return;
				}
				catch {
					throw new ArgumentException( String.Format(
						"Invalid or missing configuration settings for '{0}{1}'.",
						xpathElement, key),xpathElement + key ); }
			}
		}
		
		/// <summary> EventRouter </summary>
		public readonly HNCEventRouter EventRouter = null;
		/// <summary>
		/// Holds the event-log name, level and service interval read below one element; only
		/// ServiceInterval is required.
		/// </summary>
		public class HNCEventRouter
		{
			public readonly string EventLogName;
			public readonly int EventLogLevel;
			public readonly int ServiceInterval;

			public HNCEventRouter(string xpathElement, XmlNode root)
			{
				string key = "";
				try{
					key = "/@EventLogName";
					// A missing EventLogName attribute throws inside this inner try, and its catch
					// falls back to the shared default name instead of failing the whole section.
					try {
						EventLogName = root.SelectSingleNode(xpathElement + key).Value;
					} catch { /* Optional setting. */
						if (String.IsNullOrEmpty(EventLogName)) {
							EventLogName = _DefaultEventLogName;
						}
					}

					key = "/@EventLogLevel";
					// An absent attribute gives level 1. Text that XmlConvert cannot read as an
					// integer throws and reaches the outer catch with key still '/@EventLogLevel'.
					XmlNode level = root.SelectSingleNode(xpathElement + key);
					/// Optional setting.
					EventLogLevel = (level != null ? XmlConvert.ToInt32(level.Value) : 1);

					// ServiceInterval must be present and numeric; an empty attribute value also
					// fails the conversion.
					key = "/@ServiceInterval";
					/// Required setting.
					ServiceInterval = Convert.ToInt32(root.SelectSingleNode(xpathElement + key).Value);

					// Covers an attribute that exists but is empty, which the inner catch never
					// sees because no exception occurs.
					if (String.IsNullOrEmpty(EventLogName)) {
						EventLogName = _DefaultEventLogName;
					}

				} catch { 
					throw new ArgumentException( String.Format(
						"Invalid or missing configuration settings for '{0}{1}'.",
						xpathElement, key ), xpathElement + key ); }
			}
		}
		
		/// <summary> Soap </summary>
		public readonly HNCSoap Soap = null;
		/// <summary>
		/// QueueDirectory and AttachmentChunkSize are required. Service URLs are collected from
		/// every matching Service child in document order.
		/// </summary>
		public class HNCSoap
		{
			public readonly string QueueDirectory;
			public readonly int AttachmentChunkSize;
			public readonly StringCollection ServiceUrls = new StringCollection();

			public HNCSoap(string xpathElement, XmlNode root)
			{
				string key = "";
				try{
					key = "/@QueueDirectory";
					QueueDirectory = root.SelectSingleNode(xpathElement + key).Value;

					key = "/@AttachmentChunkSize";
					/// Required setting.
					AttachmentChunkSize = Convert.ToInt32(root.SelectSingleNode(xpathElement + key).Value);

					key = "/Service/@Url";
					// SelectNodes returns an empty list when no Service element exists, which
					// leaves ServiceUrls empty without an error.
					XmlNodeList services = root.SelectNodes(xpathElement + key);
					foreach (XmlNode service in services) {
						ServiceUrls.Add( service.Value );
					}
				} catch { 
					throw new ArgumentException( String.Format(
						"Invalid or missing configuration settings for '{0}{1}'.",
						xpathElement, key ), xpathElement + key ); }
			}
		}
		
		/// <summary> FilesystemConnector </summary>
		public readonly HNFilesystemConnector FilesystemConnector = null;
		/// <summary>
		/// Reads the same event-log and interval settings as HNCEventRouter, with the same
		/// fallbacks, plus the list of watch folders.
		/// </summary>
		public class HNFilesystemConnector
		{
			public readonly string EventLogName;
			public readonly int EventLogLevel;
			public readonly int ServiceInterval;
			public readonly WatchFolders WatchFolder;
			
			public HNFilesystemConnector(string xpathElement, XmlNode root)
			{
				string key = "";
				try
				{
					key = "/@EventLogName";
					try {
						EventLogName = root.SelectSingleNode(xpathElement + key).Value;;
					} catch { /* Optional setting. */
						if (String.IsNullOrEmpty(EventLogName)) {
							EventLogName = _DefaultEventLogName;
						}
					}

					key = "/@EventLogLevel"; 
					XmlNode level = root.SelectSingleNode(xpathElement + key);
					/// Optional setting.
					EventLogLevel = (level != null ? XmlConvert.ToInt32(level.Value) : 1);

					key = "/@ServiceInterval";
					/// Required setting.
					ServiceInterval = Convert.ToInt32(root.SelectSingleNode(xpathElement + key).Value);

					// Every WatchFolder child becomes one Folder, and with no match the collection
					// is empty with Count 0. A Folder failure surfaces here and is reported with
					// key '/WatchFolder'.
					key = "/WatchFolder";
					/// Required element.
					WatchFolder = new WatchFolders(root.SelectNodes(xpathElement + key));

				} catch { 
					throw new ArgumentException( String.Format(
						"Invalid or missing configuration settings for '{0}{1}'.",
						xpathElement, key ), xpathElement + key ); }
			}

			#region HNCWatchFolders 
			/// <summary>
			/// A fixed array of Folder entries built once from the node list; enumeration yields
			/// the Folder objects in document order.
			/// </summary>
			public class WatchFolders : System.Collections.IEnumerable
			{
				#region Structures

				readonly Folder[] _data;

				public WatchFolders(XmlNodeList list)
				{
					ArrayList buffer = new ArrayList(8);
					foreach (XmlNode node in list) {
						buffer.Add( new Folder(node) );
					}
					// The ArrayList only buffers the unknown count. ToArray with typeof(Folder)
					// produces the typed array that the indexer returns.
					_data = (Folder[])buffer.ToArray( typeof(Folder));
				}

				public Folder this[int index]
				{
					get {
						Folder retVal = null;
						// Valid indexes run from 0 to Count - 1. With two folders, index 2 or -1
						// throws ArgumentOutOfRangeException.
						if (index < 0 || index > _data.Length - 1) {
							throw new ArgumentOutOfRangeException( "index", index, "Watchfolder not found" );
						} else {
							retVal = _data[index];
						}

						return retVal;
					}
				}

				public int Count
				{
					get {
						return _data.Length;
					}
				}

				public System.Collections.IEnumerator GetEnumerator()
				{
					return _data.GetEnumerator();
				}

				/// <summary> Folder is one particular watch-folder.</summary>
				public class Folder
				{
					readonly string _watchFolder;
					readonly string _bookkeepingFile;
					readonly string _fieldmappingFolder;
					readonly string _externalServerName;
					
					/// <summary>
					/// XmlElement.GetAttribute gives an empty string for a missing attribute, so a
					/// missing value does not fail. Only a node that is not an element fails,
					/// because element is then null, and it is reported with key 'BaseDirectory'.
					/// </summary>
					public Folder(XmlNode data)
					{
						string key = "";
						try
						{
							XmlElement element = data as XmlElement;
							key = "BaseDirectory";
							_watchFolder = element.GetAttribute(key);

							key = "BookkeepingFile";
							_bookkeepingFile = element.GetAttribute(key);
							key = "FieldmappingDirectory";

							// When FieldmappingDirectory is absent, the folder's BaseDirectory is
							// used instead. For example, BaseDirectory 'in' with no
							// FieldmappingDirectory gives FieldmappingFolder 'in'. An attribute
							// that is present but empty stays empty.
							_fieldmappingFolder = (element.HasAttribute(key) ? element.GetAttribute(key) : _watchFolder);

							key = "ExternalServerName";
							_externalServerName = element.GetAttribute(key);
						}
						catch (Exception exception)
						{ 
							throw new ArgumentException( String.Format("Invalid or missing configuration settings for attribute '{0}'.", key), exception); 
						}
					}

					public string WatchFolder { get { return _watchFolder; } }
					public string BookkeepingFile { get { return _bookkeepingFile; } }
					public string FieldmappingFolder { get { return _fieldmappingFolder; } }
					public string ExternalServerName { get { return _externalServerName; } }
				}
				#endregion
			}
			#endregion
		}
		#endregion

		#region Constructor

        public HNConfigurationDmsServer() : this(HNConfigurationSection.All) {
		}
        /// <summary>
        /// The static defaults are replaced only when their attributes exist. int.Parse rejects a
        /// non-numeric DefaultEventLogLevel, and the catch then reports the searchKey being read.
        /// </summary>
        public HNConfigurationDmsServer(HNConfigurationSection Section) {
			/// Get configuration file (c.f. HNConfiguration.GetConfigurationXmlNode.)
			XmlNode mRoot = ConfigurationXmlDocument;
			XmlNode searchResult;
			string rootName = "dms";
			string searchKey = "";
			
			try {
				searchKey = "@DefaultEventLogName";
				searchResult = mRoot.SelectSingleNode("/DallemexConfiguration/DmsServer/@DefaultEventLogName");
				if (searchResult != null) {
					_DefaultEventLogName = searchResult.Value;
				}

				searchKey = "@DefaultEventLogLevel";
				searchResult = mRoot.SelectSingleNode("/DallemexConfiguration/DmsServer/@DefaultEventLogLevel");
				if (searchResult != null) {
					_DefaultEventLogLevel = int.Parse(searchResult.Value);
				}

			}
			catch { 
				string nodePath = "/DallemexConfiguration/DmsServer";
				throw new ArgumentException(String.Format(
					"Invalid or missing configuration settings for {0}: {1}{2}'{3}'.",
					rootName, searchKey, System.Environment.NewLine, nodePath),
					nodePath);
			}

            try {
                // EventRouter builds no section. DocumentManagementSystem or FilesystemConnector
                // builds only that one. Any other value, such as All from the parameterless
                // overload, builds both; unbuilt fields stay null.
                switch (Section) {
                    case HNConfigurationSection.EventRouter:
                        break;
                    case HNConfigurationSection.DocumentManagementSystem:
                        DocumentManagementSystem = new HNCDocumentManagementSystem(NamesXML.Path_DocumentManagementSystem, ConfigurationXmlDocument);
                        break;
                    case HNConfigurationSection.FilesystemConnector:
                        FilesystemConnector = new HNFilesystemConnector(NamesXML.Path_FileSystemConnector, ConfigurationXmlDocument);
                        break;
                    default:
                        DocumentManagementSystem = new HNCDocumentManagementSystem(NamesXML.Path_DocumentManagementSystem, ConfigurationXmlDocument);
                        FilesystemConnector = new HNFilesystemConnector(NamesXML.Path_FileSystemConnector, ConfigurationXmlDocument);
                        break;
                } // switch
            }
            catch (Exception e) {
                throw e;
            }

            // Runs only after every requested section has read from the inherited
            // ConfigurationXmlDocument, so any new section must be built above this line.
            ConfigurationXmlDocument = null;

            } //HNConfigurationDmsServer

        /// <summary>
        /// Unlike the other overload, this one does not read DefaultEventLogName or
        /// DefaultEventLogLevel, so the static defaults keep their initial values or those set by
        /// an earlier instance. It chooses the DocumentManagementSystem element by its Typ
        /// attribute.
        /// </summary>
        public HNConfigurationDmsServer(HNConfigurationSection Section, HNConfigurationTyp typ) {
            try {
                string searchPath;
                switch (Section) {
                    case HNConfigurationSection.EventRouter:
                        break;
                    case HNConfigurationSection.DocumentManagementSystem:
                        // Enum.GetName turns typ into its member name, so a member X gives
                        // '/DallemexConfiguration/DmsServer/DocumentManagementSystem[@Typ="X"]'.
                        // If several elements match, SelectSingleNode takes the first in document
                        // order.
                        searchPath = NamesXML.Search_DocumentManagementSystem(Enum.GetName(typeof(HNConfigurationTyp), typ));
                        DocumentManagementSystem = new HNCDocumentManagementSystem(searchPath, ConfigurationXmlDocument);
                        break;
                    case HNConfigurationSection.FilesystemConnector:
                        FilesystemConnector = new HNFilesystemConnector(NamesXML.Path_FileSystemConnector, ConfigurationXmlDocument);
                        break;
                    default:
                        searchPath = NamesXML.Search_DocumentManagementSystem(Enum.GetName(typeof(HNConfigurationTyp), typ));
                        DocumentManagementSystem = new HNCDocumentManagementSystem(searchPath, ConfigurationXmlDocument);
                        FilesystemConnector = new HNFilesystemConnector(NamesXML.Path_FileSystemConnector, ConfigurationXmlDocument);
                        break;
                } // switch
            } catch (Exception e) {
                throw e;
            }
            ConfigurationXmlDocument = null;

        } //HNConfigurationDmsServer
        
		#endregion

        /// <summary>
        /// Builds absolute XPath strings from constants; for example, Path_FileSystemConnector
        /// becomes '/DallemexConfiguration/DmsServer/FilesystemConnector'.
        /// </summary>
        private struct NamesXML {

            private const string Root_Root = "DallemexConfiguration";
            private const string Path_Root = "/" + Root_Root;
            // - Level 1
            private const string Node_Section = "DmsServer";
            private const string Path_Section = Path_Root + "/" + Node_Section;
            // - - Level 2
            private const string Node_DocumentManagementSystem = "DocumentManagementSystem";
            public const string Path_DocumentManagementSystem = Path_Section + "/" + Node_DocumentManagementSystem;
            private const string Node_FileSystemConnector = "FilesystemConnector";
            public const string Path_FileSystemConnector = Path_Section + "/" + Node_FileSystemConnector;

            public static string Search_DocumentManagementSystem(string key) {
                return string.Format("{0}[@Typ=\"{1}\"]", Path_DocumentManagementSystem, key);
            }
        }
        /// <summary>
        /// Shared by all instances and read by the section constructors' EventLogName fallback.
        /// Each run of the single-argument constructor may replace them.
        /// </summary>
        private static string _DefaultEventLogName = "LogDalleMex";
        private static int _DefaultEventLogLevel = 1;
    }
}
