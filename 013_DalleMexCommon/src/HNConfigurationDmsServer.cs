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
        private static string _DefaultEventLogName = "LogDalleMex";
        public static string DefaultEventLogName {
            get {
                return _DefaultEventLogName;
            }
        }

        private static int _DefaultEventLogLevel = 1;
        public static int DefaultEventLogLevel {
            get {
                return _DefaultEventLogLevel;
            }
        }

        /// <summary>
        /// Only the sections picked by the constructor's HNConfigurationSection argument are set;
        /// the others stay null, and EventRouter and Soap are never set here.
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
                string Node = "";

                try {
                    Node = "/@PubInfoDirectory";

                    // Every attribute is required; a missing one gives a null node, and the
                    // exception is reported under the attribute then held in Node.
                    this.PubInfoDirectory = root.SelectSingleNode(xpathElement + Node).Value;

                    Node = "/@FieldMappingFile";

                    this.FieldMappingFile = root.SelectSingleNode(xpathElement + Node).Value;

                    Node = "/@InternalServerName";

                    this.InternalServerName = root.SelectSingleNode(xpathElement + Node).Value;

                    Node = "/@ExternalServerName";

                    this.ExternalServerName = root.SelectSingleNode(xpathElement + Node).Value;
                } catch {
                    throw new ArgumentException(string.Format("Invalid or missing configuration settings for '{0}{1}'.", xpathElement, Node), xpathElement + Node);
                }
            }
        }

        public class HNCEventRouter {
            public readonly string EventLogName;
            public readonly int EventLogLevel;
            public readonly int ServiceInterval;

            public HNCEventRouter(string xpathElement, XmlNode root) {
                string Node = "";

                try {
                    Node = "/@EventLogName";

                    // A missing EventLogName is not an error and falls back to the shared default
                    // name.
                    try {
                        this.EventLogName = root.SelectSingleNode(xpathElement + Node).Value;
                    }
                    catch {
                        if (string.IsNullOrEmpty(this.EventLogName)) {
                            this.EventLogName = HNConfigurationDmsServer._DefaultEventLogName;
                        }
                    }

                    Node = "/@EventLogLevel";

                    var XmlNode = root.SelectSingleNode(xpathElement + Node);

                    // A missing EventLogLevel gives 1, but a non-integer value throws.
                    this.EventLogLevel = (XmlNode != null) ? XmlConvert.ToInt32(XmlNode.Value) : 1;

                    Node = "/@ServiceInterval";

                    // ServiceInterval is required and must be an integer.
                    this.ServiceInterval = Convert.ToInt32(root.SelectSingleNode(xpathElement + Node).Value);

                    // Also catches an attribute that is present but empty.
                    if (string.IsNullOrEmpty(this.EventLogName)) {
                        this.EventLogName = HNConfigurationDmsServer._DefaultEventLogName;
                    }
                } catch {
                    throw new ArgumentException(string.Format("Invalid or missing configuration settings for '{0}{1}'.", xpathElement, Node), xpathElement + Node);
                }
            }
        }

        public class HNFilesystemConnector {
            public readonly string EventLogName;
            public readonly int EventLogLevel;
            public readonly int ServiceInterval;
            public readonly HNFilesystemConnector.WatchFolders WatchFolder;

            public HNFilesystemConnector(string xpathElement, XmlNode root) {
                string Node = "";

                try {
                    Node = "/@EventLogName";

                    try {
                        this.EventLogName = root.SelectSingleNode(xpathElement + Node).Value;
                    }
                    catch {
                        if (string.IsNullOrEmpty(this.EventLogName)) {
                            this.EventLogName = HNConfigurationDmsServer._DefaultEventLogName;
                        }
                    }

                    Node = "/@EventLogLevel";

                    var XmlNode = root.SelectSingleNode(xpathElement + Node);
                    
                    // Same default of 1 as in HNCEventRouter.
                    this.EventLogLevel = XmlNode == null ? 
                        1 : 
                        XmlConvert.ToInt32(XmlNode.Value);

                    Node = "/@ServiceInterval";

                    this.ServiceInterval = Convert.ToInt32(root.SelectSingleNode(xpathElement + Node).Value);

                    Node = "/WatchFolder";

                    // Zero WatchFolder elements are allowed and give an empty collection.
                    XmlNodeList XmlNodeList = root.SelectNodes(xpathElement + Node);

                    this.WatchFolder = new HNFilesystemConnector.WatchFolders(XmlNodeList);
                } catch {
                    throw new ArgumentException(string.Format("Invalid or missing configuration settings for '{0}{1}'.", xpathElement, Node), xpathElement + Node);
                }
            }

            public class WatchFolders : IEnumerable {
                private readonly HNFilesystemConnector.WatchFolders.Folder[] _data;

                public WatchFolders(XmlNodeList list) {
                    ArrayList arrayList = new ArrayList(8);

                    foreach (XmlNode XmlNode in list) {
                        arrayList.Add(new HNFilesystemConnector.WatchFolders.Folder(XmlNode));
                    }

                    this._data = (HNFilesystemConnector.WatchFolders.Folder[])arrayList.ToArray(typeof(HNFilesystemConnector.WatchFolders.Folder));
                }

                public HNFilesystemConnector.WatchFolders.Folder this[int index] {
                    get {
                        HNFilesystemConnector.WatchFolders.Folder result = null;

                        // Valid indices run from 0 to Count - 1; an empty collection throws for
                        // every index.
                        if (index < 0 || index > this._data.Length - 1) {
                            throw new ArgumentOutOfRangeException("index", index, "Watchfolder not found");
                        }

                        result = this._data[index];

                        return result;
                    }
                }

                public int Count {
                    get {
                        int num = this._data.Length;
                        
                        return num;
                    }
                }

                public IEnumerator GetEnumerator() {
                    IEnumerator result = this._data.GetEnumerator();
                    
                    return result;
                }

                public class Folder {
                    private readonly string _watchFolder;
                    private readonly string _bookkeepingFile;
                    private readonly string _fieldmappingFolder;
                    private readonly string _externalServerName;

                    public string WatchFolder {
                        get {
                            string watchFolder = this._watchFolder;

                            return watchFolder;
                        }
                    }

                    public string BookkeepingFile {
                        get {
                            string bookkeepingFile = this._bookkeepingFile;
                            
                            return bookkeepingFile;
                        }
                    }

                    public string FieldmappingFolder {
                        get {
                            string fieldmappingFolder = this._fieldmappingFolder;
                            
                            return fieldmappingFolder;
                        }
                    }

                    public string ExternalServerName {
                        get {
                            string externalServerName = this._externalServerName;
                            
                            return externalServerName;
                        }
                    }

                    public Folder(XmlNode data) {
                        string Node = "";

                        try {
                            // A node that is not an element gives null here and then a
                            // NullReferenceException, reported as an ArgumentException for
                            // BaseDirectory.
                            XmlElement XmlElement = data as XmlElement;

                            Node = "BaseDirectory";

                            // GetAttribute returns an empty string for a missing attribute, so
                            // BaseDirectory, BookkeepingFile and ExternalServerName are never
                            // null.
                            this._watchFolder = XmlElement.GetAttribute(Node);

                            Node = "BookkeepingFile";

                            this._bookkeepingFile = XmlElement.GetAttribute(Node);

                            Node = "FieldmappingDirectory";

                            // Without FieldmappingDirectory the watch folder itself is used, so a
                            // folder with BaseDirectory "D:\in" also takes its field mappings from
                            // "D:\in".
                            this._fieldmappingFolder = XmlElement.HasAttribute(Node) ?
                                XmlElement.GetAttribute(Node) :
                                this._watchFolder;

                            Node = "ExternalServerName";

                            this._externalServerName = XmlElement.GetAttribute(Node);
                        } catch (Exception innerException) {
                            throw new ArgumentException(string.Format("Invalid or missing configuration settings for attribute '{0}'.", Node), innerException);
                        }
                    }
                }
            }
        }

        public class HNCSoap {
            public readonly string QueueDirectory;
            public readonly int AttachmentChunkSize;
            public readonly StringCollection ServiceUrls = new StringCollection();
            
            public HNCSoap(string xpathElement, XmlNode root) {
                string Node = "";

                try {
                    Node = "/@QueueDirectory";

                    this.QueueDirectory = root.SelectSingleNode(xpathElement + Node).Value;

                    Node = "/@AttachmentChunkSize";

                    // AttachmentChunkSize is required; a missing or non-numeric value throws.
                    this.AttachmentChunkSize = Convert.ToInt32(root.SelectSingleNode(xpathElement + Node).Value);

                    Node = "/Service/@Url";

                    XmlNodeList XmlNodeList = root.SelectNodes(xpathElement + Node);

                    // Zero Service elements leave ServiceUrls empty without an error.
                    foreach (XmlNode ServiceNode in XmlNodeList) {
                        this.ServiceUrls.Add(ServiceNode.Value);
                    }
                } catch {
                    throw new ArgumentException(string.Format("Invalid or missing configuration settings for '{0}{1}'.", xpathElement, Node), xpathElement + Node);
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
                // Selects the DocumentManagementSystem element whose Typ attribute equals key; a
                // key containing a double quote would break the XPath.
                string result = string.Format("/DallemexConfiguration/DmsServer/DocumentManagementSystem[@Typ=\"{0}\"]", key);
                
                return result;
            }
        }

        public HNConfigurationDmsServer()
            : this(HNConfigurationSection.All) {

        }

        public HNConfigurationDmsServer(HNConfigurationSection Section) {
            // Null when the base constructor failed; the first lookup then throws and is reported
            // as an ArgumentException.
            XmlNode outer = this.ConfigurationXmlDocument;

            XmlNode XmlNode;

            string Name = "dms";

            string Node = "";

            try {
                Node = "@DefaultEventLogName";

                XmlNode = outer.SelectSingleNode("/DallemexConfiguration/DmsServer/@DefaultEventLogName");

                if (XmlNode != null) {
                    // Static, so this value is shared by every instance and by the default name
                    // used in HNCEventRouter and HNFilesystemConnector.
                    HNConfigurationDmsServer._DefaultEventLogName = XmlNode.Value;
                }

                Node = "@DefaultEventLogLevel";

                XmlNode = outer.SelectSingleNode("/DallemexConfiguration/DmsServer/@DefaultEventLogLevel");

                if (XmlNode != null) {
                    HNConfigurationDmsServer._DefaultEventLogLevel = System.Int32.Parse(XmlNode.Value);
                }
            } catch {
                string XPath = "/DallemexConfiguration/DmsServer";

                throw new ArgumentException(
                    string.Format(
                        "Invalid or missing configuration settings for {0}: " + Node + System.Environment.NewLine + "'" + XPath + "'.",
                        Name),
                    XPath);
            }

            try {
                // The EventRouter section reads nothing here; All and any other value fall to the
                // default case and load both sections.
                switch (Section) {
                    case HNConfigurationSection.DocumentManagementSystem:
                        this.DocumentManagementSystem = new HNConfigurationDmsServer.HNCDocumentManagementSystem("/DallemexConfiguration/DmsServer/DocumentManagementSystem", this.ConfigurationXmlDocument);
                        break;

                    case HNConfigurationSection.FilesystemConnector:
                        this.FilesystemConnector = new HNConfigurationDmsServer.HNFilesystemConnector("/DallemexConfiguration/DmsServer/FilesystemConnector", this.ConfigurationXmlDocument);
                        break;

                    case HNConfigurationSection.EventRouter:
                        break;

                    default:
                        this.DocumentManagementSystem = new HNConfigurationDmsServer.HNCDocumentManagementSystem("/DallemexConfiguration/DmsServer/DocumentManagementSystem", this.ConfigurationXmlDocument);
                        this.FilesystemConnector = new HNConfigurationDmsServer.HNFilesystemConnector("/DallemexConfiguration/DmsServer/FilesystemConnector", this.ConfigurationXmlDocument);
                        break;
                }
            } catch (Exception ex) {
                throw ex;
            }

                // The document is released once read, so it cannot be searched again after
                // construction.
                this.ConfigurationXmlDocument = null;
        }

        /// <summary>
        /// This constructor does not read the DmsServer default event log attributes; the Typ
        /// filter takes the name of the typ enum member.
        /// </summary>
        public HNConfigurationDmsServer(HNConfigurationSection Section, HNConfigurationTyp typ) {
            try {
                string searchDocumentManagementSystem;
                string searchFileSystemConnector;
                switch (Section) {
                    case HNConfigurationSection.DocumentManagementSystem:
                        searchDocumentManagementSystem = HNConfigurationDmsServer.NamesXML.Search_DocumentManagementSystem(System.Enum.GetName(typeof(DalleMex.Common.HNConfigurationTyp), typ));
                        this.DocumentManagementSystem = new HNConfigurationDmsServer.HNCDocumentManagementSystem(searchDocumentManagementSystem, this.ConfigurationXmlDocument);
                        break;

                    case HNConfigurationSection.FilesystemConnector:
                        this.FilesystemConnector = new HNConfigurationDmsServer.HNFilesystemConnector("/DallemexConfiguration/DmsServer/FilesystemConnector", this.ConfigurationXmlDocument);
                        break;

                    case HNConfigurationSection.EventRouter:
                        break;

                    default:
                        // In the default case the Typ filter applies only to
                        // DocumentManagementSystem; FilesystemConnector is read from the
                        // unfiltered path.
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
