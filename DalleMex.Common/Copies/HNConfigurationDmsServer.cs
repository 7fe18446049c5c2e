/*
 * Reads the DmsServer section of the shared configuration document into read-only settings
 * objects. The constructor that takes only a section first copies optional default event log name
 * and level attributes into static fields. It then builds the document management settings, the
 * filesystem connector settings, or both, depending on the requested section. Each settings object
 * reads its values by evaluating XPath expressions against the loaded document. The overload that
 * also takes a type selects the DocumentManagementSystem element whose Typ attribute equals the
 * enum member's name. Missing or malformed values surface as an ArgumentException naming the XPath
 * that was being read.
 */
using DalleMex.Common;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;

namespace DalleMex.Common {
    /// <summary>
    /// Settings for the document server, read from /DallemexConfiguration/DmsServer.
    /// </summary>
    public class HNConfigurationDmsServer : HNConfiguration {
        /// <summary>
        /// Static, so a value read by any instance's constructor replaces the default for the whole
        /// process, including the name fallback used by the event router and connector readers
        /// below.
        /// </summary>
        private static string _DefaultEventLogName = "LogDalleMex";
        public static string DefaultEventLogName {
            get {
                return _DefaultEventLogName;
            }
        }

        /// <summary>
        /// Starts at 1 and can be replaced from the section's DefaultEventLogLevel attribute.
        /// </summary>
        private static int _DefaultEventLogLevel = 1;
        public static int DefaultEventLogLevel {
            get {
                return _DefaultEventLogLevel;
            }
        }

        /// <summary>
        /// These stay null unless the constructor's section argument asks for them.
        /// </summary>
        public readonly HNConfigurationDmsServer.HNCDocumentManagementSystem DocumentManagementSystem;
        public readonly DalleMex.Common.HNConfigurationDmsServer.HNCEventRouter EventRouter;
        public readonly HNConfigurationDmsServer.HNFilesystemConnector FilesystemConnector;
        public readonly HNConfigurationDmsServer.HNCSoap Soap;

        public class HNCDocumentManagementSystem {
            public readonly string PubInfoDirectory;
            public readonly string FieldMappingFile;
            public readonly string InternalServerName;
            public readonly string ExternalServerName;

            public HNCDocumentManagementSystem(string xpathElement, XmlNode root) {
                string key = "";

                try {
                    key = "/@PubInfoDirectory";

                    // Every attribute is required; a missing one gives a null node, and the
                    // exception is reported under the attribute then held in key.
                    this.PubInfoDirectory = root.SelectSingleNode(xpathElement + key).Value;

                    key = "/@FieldMappingFile";

                    this.FieldMappingFile = root.SelectSingleNode(xpathElement + key).Value;

                    key = "/@InternalServerName";

                    this.InternalServerName = root.SelectSingleNode(xpathElement + key).Value;

                    key = "/@ExternalServerName";

                    this.ExternalServerName = root.SelectSingleNode(xpathElement + key).Value;
                } catch {
                    // The caught exception is not attached. The message and parameter name carry
                    // the full XPath of the attribute that failed.
                    throw new ArgumentException(string.Format("Invalid or missing configuration settings for '{0}{1}'.", xpathElement, key), xpathElement + key);
                }
            }
        }

        public class HNCEventRouter {
            public readonly string EventLogName;
            public readonly int EventLogLevel;
            public readonly int ServiceInterval;

            /// <summary>
            /// EventLogName and EventLogLevel are optional here, while ServiceInterval is required.
            /// </summary>
            public HNCEventRouter(string xpathElement, XmlNode root) {
                string key = "";

                try {
                    key = "/@EventLogName";

                    // A missing attribute makes SelectSingleNode return null so that .Value
                    // throws. The inner catch turns that into the current static default name
                    // instead of failing the whole read.
                    try {
                        this.EventLogName = root.SelectSingleNode(xpathElement + key).Value;
                    }
                    catch {
                        if (string.IsNullOrEmpty(this.EventLogName)) {
                            this.EventLogName = HNConfigurationDmsServer._DefaultEventLogName;
                        }
                    }

                    key = "/@EventLogLevel";

                    var level = root.SelectSingleNode(xpathElement + key);

                    // An absent level falls back to the literal 1. A present but non-integer value
                    // makes XmlConvert throw, and that is reported under this key.
                    this.EventLogLevel = (level != null) ? XmlConvert.ToInt32(level.Value) : 1;

                    key = "/@ServiceInterval";

                    // Convert.ToInt32 accepts plain integer text such as '30'. A missing attribute
                    // or non-numeric text ends in the ArgumentException below.
                    this.ServiceInterval = Convert.ToInt32(root.SelectSingleNode(xpathElement + key).Value);

                    // Also covers an attribute that exists but is empty, which the inner catch
                    // never sees because reading it does not throw.
                    if (string.IsNullOrEmpty(this.EventLogName)) {
                        this.EventLogName = HNConfigurationDmsServer._DefaultEventLogName;
                    }
                } catch {
                    throw new ArgumentException(string.Format("Invalid or missing configuration settings for '{0}{1}'.", xpathElement, key), xpathElement + key);
                }
            }
        }

        public class HNFilesystemConnector {
            public readonly string EventLogName;
            public readonly int EventLogLevel;
            public readonly int ServiceInterval;
            public readonly HNFilesystemConnector.WatchFolders WatchFolder;

            /// <summary>
            /// Reads the same logging and interval attributes as the event router, plus every
            /// WatchFolder child element of the connector.
            /// </summary>
            public HNFilesystemConnector(string xpathElement, XmlNode root) {
                string key = "";

                try {
                    key = "/@EventLogName";

                    try {
                        this.EventLogName = root.SelectSingleNode(xpathElement + key).Value;
                    }
                    catch {
                        if (string.IsNullOrEmpty(this.EventLogName)) {
                            this.EventLogName = HNConfigurationDmsServer._DefaultEventLogName;
                        }
                    }

                    key = "/@EventLogLevel";

                    var level = root.SelectSingleNode(xpathElement + key);
                    
                    this.EventLogLevel = level == null ? 
                        1 : 
                        XmlConvert.ToInt32(level.Value);

                    key = "/@ServiceInterval";

                    this.ServiceInterval = Convert.ToInt32(root.SelectSingleNode(xpathElement + key).Value);

                    key = "/WatchFolder";

                    // An empty node list is accepted and yields a collection with Count 0.
                    XmlNodeList nodes = root.SelectNodes(xpathElement + key);

                    this.WatchFolder = new HNFilesystemConnector.WatchFolders(nodes);
                } catch {
                    throw new ArgumentException(string.Format("Invalid or missing configuration settings for '{0}{1}'.", xpathElement, key), xpathElement + key);
                }
            }

            /// <summary>
            /// A fixed array of folder entries, built once from the matched nodes and offering
            /// indexing, Count and foreach.
            /// </summary>
            public class WatchFolders : IEnumerable {
                private readonly HNFilesystemConnector.WatchFolders.Folder[] _data;

                public WatchFolders(XmlNodeList list) {
                    ArrayList arrayList = new ArrayList(8);

                    // An exception from a Folder constructor escapes this loop and is wrapped
                    // again by the connector's catch under the key '/WatchFolder'.
                    foreach (XmlNode node in list) {
                        arrayList.Add(new HNFilesystemConnector.WatchFolders.Folder(node));
                    }

                    this._data = (HNFilesystemConnector.WatchFolders.Folder[])arrayList.ToArray(typeof(HNFilesystemConnector.WatchFolders.Folder));
                }

                public HNFilesystemConnector.WatchFolders.Folder this[int index] {
                    get {
                        HNFilesystemConnector.WatchFolders.Folder result = null;

                        // The explicit range check means that an index of 3 on three entries gives
                        // an ArgumentOutOfRangeException with this message instead of the array's
                        // own IndexOutOfRangeException.
                        if (index < 0 || index > this._data.Length - 1) {
                            throw new ArgumentOutOfRangeException("index", index, "Watchfolder not found");
                        }

                        result = this._data[index];

                        return result;
                    }
                }

                public int Count {
                    get {
                        return this._data.Length;
                    }
                }

                public IEnumerator GetEnumerator() {
                    return this._data.GetEnumerator();
                }

                public class Folder {
                    private readonly string _watchFolder;
                    private readonly string _bookkeepingFile;
                    private readonly string _fieldmappingFolder;
                    private readonly string _externalServerName;

                    public string WatchFolder {
                        get {
                            return this._watchFolder;
                        }
                    }

                    public string BookkeepingFile {
                        get {
                            return this._bookkeepingFile;
                        }
                    }

                    public string FieldmappingFolder {
                        get {
                            return this._fieldmappingFolder;
                        }
                    }

                    public string ExternalServerName {
                        get {
                            return this._externalServerName;
                        }
                    }

                    /// <summary>
                    /// data must be an element. Otherwise the cast yields null and the first
                    /// GetAttribute throws, which is reported for BaseDirectory.
                    /// </summary>
                    public Folder(XmlNode data) {
                        string key = "";

                        try {
                            XmlElement element = data as XmlElement;

                            key = "BaseDirectory";

                            // GetAttribute returns an empty string for a missing attribute, so
                            // BaseDirectory, BookkeepingFile and ExternalServerName do not fail
                            // when absent; they simply come back empty.
                            this._watchFolder = element.GetAttribute(key);

                            key = "BookkeepingFile";

                            this._bookkeepingFile = element.GetAttribute(key);

                            key = "FieldmappingDirectory";

                            // HasAttribute tells absent from empty. With no FieldmappingDirectory
                            // attribute the watch folder is reused, so BaseDirectory 'in' gives
                            // FieldmappingFolder 'in', while an empty attribute stays empty.
                            this._fieldmappingFolder = element.HasAttribute(key) ?
                                element.GetAttribute(key) :
                                this._watchFolder;

                            key = "ExternalServerName";

                            this._externalServerName = element.GetAttribute(key);
                        } catch (Exception innerException) {
                            // This reader keeps the caught exception as the inner exception.
                            throw new ArgumentException(string.Format("Invalid or missing configuration settings for attribute '{0}'.", key), innerException);
                        }
                    }
                }
            }
        }

        public class HNCSoap {
            public readonly string QueueDirectory;
            public readonly int AttachmentChunkSize;
            public readonly StringCollection ServiceUrls = new StringCollection();
            
            /// <summary>
            /// QueueDirectory and AttachmentChunkSize are required. Service entries are optional,
            /// and if there are none ServiceUrls stays empty.
            /// </summary>
            public HNCSoap(string xpathElement, XmlNode root) {
                string key = "";

                try {
                    key = "/@QueueDirectory";

                    this.QueueDirectory = root.SelectSingleNode(xpathElement + key).Value;

                    key = "/@AttachmentChunkSize";

                    this.AttachmentChunkSize = Convert.ToInt32(root.SelectSingleNode(xpathElement + key).Value);

                    // Selects the Url attribute of every Service child. Each attribute node's
                    // Value is the URL text, and the URLs are added in document order.
                    key = "/Service/@Url";

                    XmlNodeList nodes = root.SelectNodes(xpathElement + key);

                    foreach (XmlNode ServiceNode in nodes) {
                        this.ServiceUrls.Add(ServiceNode.Value);
                    }
                } catch {
                    throw new ArgumentException(string.Format("Invalid or missing configuration settings for '{0}{1}'.", xpathElement, key), xpathElement + key);
                }
            }
        }

        private struct NamesXML {
            private const string Node_Root = "DallemexConfiguration";
            private const string Path_Root = "/DallemexConfiguration";

            private const string Node_Section = "DmsServer";
            private const string Path_Section = "/DallemexConfiguration/DmsServer";

            private const string Node_DocumentManagementSystem = "DocumentManagementSystem";
            public const string Path_DocumentManagementSystem = "/DallemexConfiguration/DmsServer/DocumentManagementSystem";

            private const string Node_FileSystemConnector = "FilesystemConnector";
            public const string Path_FileSystemConnector = "/DallemexConfiguration/DmsServer/FilesystemConnector";

            public static string Search_DocumentManagementSystem(string key) {
                return string.Format("/DallemexConfiguration/DmsServer/DocumentManagementSystem[@Typ=\"{0}\"]", key);
            }
        }

        public HNConfigurationDmsServer()
            : this(HNConfigurationSection.All) {

        }

        public HNConfigurationDmsServer(HNConfigurationSection Section) {
            // The base constructor has already run, so this is the parsed document or null. If it
            // is null, the first SelectSingleNode throws and is reported as the ArgumentException
            // below.
            XmlNode root = this.ConfigurationXmlDocument;

            XmlNode searchResult;

            string Name = "dms";

            string key = "";

            try {
                key = "@DefaultEventLogName";

                searchResult = root.SelectSingleNode("/DallemexConfiguration/DmsServer/@DefaultEventLogName");

                // Both defaults are optional. When present, they overwrite the static fields
                // before the section readers run, so the connector falls back to this name.
                if (searchResult != null) {
                    HNConfigurationDmsServer._DefaultEventLogName = searchResult.Value;
                }

                key = "@DefaultEventLogLevel";

                searchResult = root.SelectSingleNode("/DallemexConfiguration/DmsServer/@DefaultEventLogLevel");

                if (searchResult != null) {
                    // Int32.Parse rejects text such as '2a', which becomes an ArgumentException
                    // naming @DefaultEventLogLevel.
                    HNConfigurationDmsServer._DefaultEventLogLevel = System.Int32.Parse(searchResult.Value);
                }
            } catch {
                string XPath = "/DallemexConfiguration/DmsServer";

                throw new ArgumentException(
                    string.Format(
                        "Invalid or missing configuration settings for {0}: " + key + System.Environment.NewLine + "'" + XPath + "'.",
                        Name),
                    XPath);
            }

            try {
                // Any section value not listed as a case, such as the HNConfigurationSection.All
                // passed by the parameterless constructor, takes the default branch and builds
                // both settings objects.
                switch (Section) {
                    case HNConfigurationSection.DocumentManagementSystem:
                        this.DocumentManagementSystem = new HNConfigurationDmsServer.HNCDocumentManagementSystem("/DallemexConfiguration/DmsServer/DocumentManagementSystem", this.ConfigurationXmlDocument);
                        break;

                    case HNConfigurationSection.FilesystemConnector:
                        this.FilesystemConnector = new HNConfigurationDmsServer.HNFilesystemConnector("/DallemexConfiguration/DmsServer/FilesystemConnector", this.ConfigurationXmlDocument);
                        break;

                    // Asking only for the event router leaves every settings field null.
                    case HNConfigurationSection.EventRouter:
                        break;

                    default:
                        this.DocumentManagementSystem = new HNConfigurationDmsServer.HNCDocumentManagementSystem("/DallemexConfiguration/DmsServer/DocumentManagementSystem", this.ConfigurationXmlDocument);
                        this.FilesystemConnector = new HNConfigurationDmsServer.HNFilesystemConnector("/DallemexConfiguration/DmsServer/FilesystemConnector", this.ConfigurationXmlDocument);
                        break;
                }
            } catch (Exception ex) {
                // Rethrows the section reader's ArgumentException with its type and message
                // unchanged.
                throw ex;
            }

                // Drops the document once the settings objects hold the values they need.
                this.ConfigurationXmlDocument = null;
        }

        /// <summary>
        /// This overload reads no defaults, so the connector's fallback name is whatever the static
        /// field holds at that moment.
        /// </summary>
        public HNConfigurationDmsServer(HNConfigurationSection Section, HNConfigurationTyp typ) {
            try {
                string searchDocumentManagementSystem;
                string searchFileSystemConnector;
                switch (Section) {
                    case HNConfigurationSection.DocumentManagementSystem:
                        // Enum.GetName turns typ into its member name, which must match the Typ
                        // attribute exactly, case included.
                        searchDocumentManagementSystem = HNConfigurationDmsServer.NamesXML.Search_DocumentManagementSystem(System.Enum.GetName(typeof(DalleMex.Common.HNConfigurationTyp), typ));
                        this.DocumentManagementSystem = new HNConfigurationDmsServer.HNCDocumentManagementSystem(searchDocumentManagementSystem, this.ConfigurationXmlDocument);
                        break;

                    case HNConfigurationSection.FilesystemConnector:
                        this.FilesystemConnector = new HNConfigurationDmsServer.HNFilesystemConnector("/DallemexConfiguration/DmsServer/FilesystemConnector", this.ConfigurationXmlDocument);
                        break;

                    case HNConfigurationSection.EventRouter:
                        break;

                    default:
                        searchFileSystemConnector = HNConfigurationDmsServer.NamesXML.Search_DocumentManagementSystem(System.Enum.GetName(typeof(DalleMex.Common.HNConfigurationTyp), typ));
                        this.DocumentManagementSystem = new HNConfigurationDmsServer.HNCDocumentManagementSystem(searchFileSystemConnector, this.ConfigurationXmlDocument);
                        this.FilesystemConnector = new HNConfigurationDmsServer.HNFilesystemConnector("/DallemexConfiguration/DmsServer/FilesystemConnector", this.ConfigurationXmlDocument);
                        break;
                }
            } catch (Exception ex) {
                throw ex;
            }
            this.ConfigurationXmlDocument = null;
        }
    }
}
