/*
 * Holds one publisher's settings, either as built-in defaults or read from a publisher XML
 * element, together with a nested rule set of URL templates that contain %@...% placeholders. The
 * XML constructor reads each attribute and ConstructionRules child in a fixed order and updates
 * sValuePath before each read. A missing node or attribute therefore fails inside the try block
 * and is re-thrown as an ArgumentException that names the publisher, the value being read and the
 * element path. External link rules and broken-link settings are both keyed by a Link element's
 * Type, and for each Type the first value stored is kept.
 */
using System;
using System.Xml;
using System.Web;

namespace DalleMex.Common.Configuration.PublishingServer
{
	public class HNPublisher
	{
        #region Properties
        private string _Name;
        public string Name {
            get {
                return _Name;
            }
            set {
                _Name = value;
            }
        }

        private string _DatabaseType;
        public string DatabaseType{
            get{
                return _DatabaseType;
            }
            set{
                _DatabaseType = value;
            }
        }

        private string _ClassName;
        public string ClassName{
            get{
                return _ClassName;
            }
            set{
                _ClassName = value;
            }
        }

        private string _AssemblyFile;
        public string AssemblyFile{
            get{
                return _AssemblyFile;
            }
            set{
                _AssemblyFile = value;
            }
        }

        private HNConstructionRuleSet _ConstructionRule;
        public HNConstructionRuleSet ConstructionRule {
            get {
                return _ConstructionRule;
            }
            set {
                _ConstructionRule = value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// These defaults are also what HNTransformer's parameterless constructor uses as its only
        /// PublishUsing entry.
        /// </summary>
        public HNPublisher()
		{
            _Name = "*";
            _DatabaseType = "MsSql";
            _ClassName = "DalleMex.KnowledgeTransformation.Publisher.HNPublisherMsSql";
            _AssemblyFile = ".\\Publisher\\MsSql\\HNPublisherMsSql.dll";
            _ConstructionRule = new HNConstructionRuleSet();
		}
        /// <summary>
        /// The node must be a publisher element with Name, DatabaseType, ClassName and AssemblyFile
        /// attributes and with every ConstructionRules child read below; only Link elements and
        /// their Connection and SearchCondition attributes are optional.
        /// </summary>
        public HNPublisher(XmlNode node)
        {
            // These two strings are only error context for the catch block, so each one is set
            // before the read it describes.
            string sSectionPath = "publisher";
            string sValuePath = "";
            // Every rule field below is overwritten from the XML, so only the "*" external rule
            // and the empty BrokenLinkSettings from these defaults can still matter.
            _ConstructionRule = new HNConstructionRuleSet();

            string sHandlerType;
            string sHandlerRule;

            try{
                sValuePath = "@Name";
                _Name = node.Attributes["Name"].Value;
                // Once Name is known, later errors name the publisher, for example "publisher
                // 'Main'" instead of just "publisher".
                sSectionPath = "publisher '" + Name + "'";
                sValuePath = "@DatabaseType";
                _DatabaseType = node.Attributes["DatabaseType"].Value;
                sValuePath = "@ClassName";
                _ClassName = node.Attributes["ClassName"].Value;
                sValuePath = "@AssemblyFile";
                _AssemblyFile = node.Attributes["AssemblyFile"].Value;

                sValuePath = "@DefaultLinkHandler";
                // SelectSingleNode returns null when the attribute is absent, and reading .Value
                // on it throws NullReferenceException, which the bare catch turns into the
                // ArgumentException.
                _ConstructionRule.DefaultLinkHandler = node.SelectSingleNode("ConstructionRules/@DefaultLinkHandler").Value;
                sValuePath = "ConstructionRules/NativeResource/@Rule";
                _ConstructionRule.NativeResource = node.SelectSingleNode("ConstructionRules/NativeResource/@Rule").Value;
                sValuePath = "ConstructionRules/NativeStartfile/@Rule";
                _ConstructionRule.NativeStartfile = node.SelectSingleNode("ConstructionRules/NativeStartfile/@Rule").Value;
                sValuePath = "ConstructionRules/TransformedResource/@Rule";
                _ConstructionRule.TransformedResource = node.SelectSingleNode("ConstructionRules/TransformedResource/@Rule").Value;
                sValuePath = "ConstructionRules/TransformedLinkInternal/@Rule";
                _ConstructionRule.TransformedLinkInternal = node.SelectSingleNode("ConstructionRules/TransformedLinkInternal/@Rule").Value;
                sValuePath = "ConstructionRules/TransformedLinkExternal/@DefaultRule";
                // The indexer setter replaces the "*" default without condition, unlike Add, which
                // would refuse the existing key.
                _ConstructionRule.TransformedLinkExternal["*"] = node.SelectSingleNode("ConstructionRules/TransformedLinkExternal/@DefaultRule").Value;

                sValuePath = "ConstructionRules/TransformedLinkExternal/Link";
                XmlNodeList nDatabaseLinks = node.SelectNodes("ConstructionRules/TransformedLinkExternal/Link");
                string sConnection = "", sSearchCondition = "";
                // Zero Link elements leave only the "*" rule and an empty broken-link collection.
                foreach(XmlNode nLink in nDatabaseLinks){
                    sValuePath = "ConstructionRules/TransformedLinkExternal/Link/@Type";
                    sHandlerType = nLink.Attributes["Type"].Value;
                    sValuePath = "ConstructionRules/TransformedLinkExternal/Link/@Rule";
                    sHandlerRule = nLink.Attributes["Rule"].Value;
                    // Add's false result is ignored, so a repeated Type, or a Type of "*" (already
                    // set by DefaultRule), drops that Link's rule. For example, two Links with
                    // Type "db" keep only the first rule.
                    _ConstructionRule.TransformedLinkExternal.Add(sHandlerType, sHandlerRule);

                    sValuePath = "ConstructionRules/TransformedLinkExternal/Link/@Connection";
                    // A missing optional attribute is stored as "", so a configured Type never
                    // yields a null Connection or SearchCondition.
                    sConnection = (nLink.Attributes["Connection"] != null) ? nLink.Attributes["Connection"].Value : "";
                    sValuePath = "ConstructionRules/TransformedLinkExternal/Link/@SearchCondition";
                    sSearchCondition = (nLink.Attributes["SearchCondition"] != null) ? nLink.Attributes["SearchCondition"].Value : "";
                    // This Add is separate from the rule Add above, so a Link with Type "*" is
                    // dropped from the rules but, as the first "*" entry, is still kept here.
                    _ConstructionRule.BrokenLinkSettings.Add(sHandlerType, sConnection, sSearchCondition);
                }
                sValuePath = "ConstructionRules/TransformedPopup/@Url";
                _ConstructionRule.TransformedPopupUrl = node.SelectSingleNode("ConstructionRules/TransformedPopup/@Url").Value;
                sValuePath = "ConstructionRules/TransformedPng/@Url";
                _ConstructionRule.TransformedPngUrl = node.SelectSingleNode("ConstructionRules/TransformedPng/@Url").Value;
            } catch {
                string sNodePath = "";
                try {
                    // Walks up ParentNode and prepends each element name, giving a path such as
                    // "/Root/Publisher". The document node is not an element, so it adds nothing.
                    for(XmlNode i = node; i != null; i = i.ParentNode) {
                        if(i.NodeType == XmlNodeType.Element)
                            sNodePath = "/" + i.Name + sNodePath;
                    }
                }
                catch {}
                // The element path is used both in the message and as the parameter name. The
                // message ends up as "...for publisher 'Main': @DatabaseType", a line break, and
                // then the quoted path.
                throw new ArgumentException(string.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", sSectionPath, sValuePath, Environment.NewLine, sNodePath), sNodePath);
            }
        }
        #endregion

        #region HNConstructionRuleSet
        /// <summary>
        /// Keeps the templates as plain strings. The %@...% placeholders are not filled in anywhere
        /// in this class.
        /// </summary>
        public class HNConstructionRuleSet{
            #region Properties
            private string _DefaultLinkHandler;
            public string DefaultLinkHandler {
                get {
                    return _DefaultLinkHandler;
                }
                set {
                    _DefaultLinkHandler = value;
                }
            }

            private string _NativeResource;
            public string NativeResource {
                get {
                    return _NativeResource;
                }
                set {
                    _NativeResource = value;
                }
            }

            private string _NativeStartfile;
            public string NativeStartfile {
                get {
                    return _NativeStartfile;
                }
                set {
                    _NativeStartfile = value;
                }
            }
            private string _TransformedResource;
            public string TransformedResource {
                get {
                    return _TransformedResource;
                }
                set {
                    _TransformedResource = value;
                }
            }

            private string _TransformedLinkInternal;
            public string TransformedLinkInternal {
                get {
                    return _TransformedLinkInternal;
                }
                set {
                    _TransformedLinkInternal = value;
                }
            }

            private HNConstructionRuleCollection _TransformedLinkExternal;
            public HNConstructionRuleCollection TransformedLinkExternal {
                get {
                    return _TransformedLinkExternal;
                }
                set {
                    _TransformedLinkExternal = value;
                }
            }

            private string _TransformedPopupUrl;
            public string TransformedPopupUrl {
                get {
                    return _TransformedPopupUrl;
                }
                set {
                    _TransformedPopupUrl = value;
                }
            }

            private string _TransformedPngUrl;
            public string TransformedPngUrl {
                get {
                    return _TransformedPngUrl;
                }
                set {
                    _TransformedPngUrl = value;
                }
            }

            private HNBrokenLinkSettingCollection _BrokenLinkSettings;
            public HNBrokenLinkSettingCollection BrokenLinkSettings {
                get {
                    return _BrokenLinkSettings;
                }
                set {
                    _BrokenLinkSettings = value;
                }
            }

            #endregion

            #region Constructors
            public HNConstructionRuleSet(){
                DefaultLinkHandler = "link.aspx";
                NativeResource = "./src.aspx?ID=%@topicid%&AN=%@attachmentname%";
                NativeStartfile = "./Autostart.aspx?ID=%@topicid%";
                TransformedResource = "../src.aspx?ID=%@topicid%&AN=%@attachmentname%";
                TransformedLinkInternal = "../%@linkhandler%?DOC_UNID=%@topicid%&%@param%";
                TransformedLinkExternal = new HNConstructionRuleCollection();
                // "*" is the fallback entry that HNConstructionRuleCollection's getter returns for
                // any Type that has no rule of its own.
                TransformedLinkExternal["*"] = "../%@linkhandler%?DB=%@param1%&PT=%@param2%&DH=%@param3%&%@param4%";
                TransformedPopupUrl = "../GlobalResources/popup.js";
                TransformedPngUrl = "../GlobalResources/pngfix.js";

                _BrokenLinkSettings = new HNBrokenLinkSettingCollection();
            }
            #endregion

            public class HNBrokenLinkSettingCollection{
                /// <summary>
                /// Because this is a struct, the indexer hands back a copy. To change a stored
                /// setting, assign a whole new struct through the setter.
                /// </summary>
                public struct HNBrokenLinkSetting{
                    public string Connection;
                    public string SearchCondition;
                }

                /// <summary>
                /// The keys are Type strings and the values are boxed HNBrokenLinkSetting structs.
                /// Hashtable compares these keys with case sensitivity, unlike the rule
                /// collection's keys.
                /// </summary>
                private System.Collections.Hashtable brokenLinkSettingCollection = new System.Collections.Hashtable();

                public HNBrokenLinkSettingCollection(){
                }

                public HNBrokenLinkSetting this[string type]
                {
                    get
                    {
                        // An unknown Type returns a default struct whose two fields are both null.
                        // Unlike the rule collection, there is no "*" fallback here.
                        return brokenLinkSettingCollection.ContainsKey(type) ? (HNBrokenLinkSetting) brokenLinkSettingCollection[type] : new HNBrokenLinkSetting();
                    }
                    set
                    {
                        brokenLinkSettingCollection[type] = value;
                    }
                }

                /// <summary>
                /// Returns false and leaves the existing entry unchanged when the Type is already
                /// present; use the indexer setter to replace it.
                /// </summary>
                public bool Add(string type, string connection, string searchCondition)
                {
                    if (brokenLinkSettingCollection.ContainsKey(type))
                        return false;

                    HNBrokenLinkSetting brokenLinkSetting = new HNBrokenLinkSetting();
                    brokenLinkSetting.Connection = connection;
                    brokenLinkSetting.SearchCondition = searchCondition;
                    brokenLinkSettingCollection.Add(type, brokenLinkSetting);

                    return true;
                }
            }

            public class HNConstructionRuleCollection{
                /// <summary>
                /// StringDictionary stores keys in lowercase, so "DB" and "db" are the same Type.
                /// </summary>
                private System.Collections.Specialized.StringDictionary constructionRules = new System.Collections.Specialized.StringDictionary();

                public HNConstructionRuleCollection(){
                }

                public string this[string type]
                {
                    get
                    {
                        // Lookup falls back in this order: the exact Type, then "*", then "". For
                        // example, with only "*"=X stored, looking up "db" gives X; with no "*"
                        // entry it gives "".
                        return constructionRules.ContainsKey(type) ? constructionRules[type] : constructionRules.ContainsKey("*") ? constructionRules["*"] : "";
                    }
                    set
                    {
                        constructionRules[type] = value;
                    }
                }

                /// <summary>
                /// Returns false for a key that already exists, with no case distinction, so the
                /// first rule stored for a Type wins.
                /// </summary>
                public bool Add(string type, string rule)
                {
                    if (constructionRules.ContainsKey(type))
                        return false;

                    constructionRules.Add(type, rule);
                    return true;
                }
            }
        }
        #endregion
    }
}
