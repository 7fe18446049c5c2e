/*
 * Reads a publishing-server converter configuration from an XML element and picks the converter
 * for a given content type and file extension. The constructor reads optional Watermark and
 * PostscriptDistiller children into nested holders, then builds one HNConverter per
 * SelectContentType child in document order. The indexer scans those converters in that order and
 * returns the first match, so the order of the XML elements decides precedence. The holders throw
 * ArgumentException naming the element path when a required attribute is missing.
 */
using System;
using System.Xml;
using System.Collections.Specialized;

namespace DalleMex.Common.Configuration.PublishingServer
{
	public class HNConverterCollection
	{
		/// <summary>
		/// Filled once by the constructor in document order, which the indexer relies on for
		/// precedence.
		/// </summary>
		private HNConverter[] converters;

		#region Properties
		private HNWatermark _Watermark;
		public HNWatermark Watermark {
			get {
				return _Watermark;
			}
		}
		private HNPostscriptDistiller _PostscriptDistiller;
		public HNPostscriptDistiller PostscriptDistiller {
			get {
				return _PostscriptDistiller;
			}
		}
		#endregion

		#region Constructors
		public HNConverterCollection(XmlNode node){
			// SelectSingleNode yields null for a missing child, and the holder constructors then
			// return early, so these properties are never null but may carry empty settings.
			_Watermark = new HNWatermark(node.SelectSingleNode("Watermark"));
			_PostscriptDistiller = new HNPostscriptDistiller(node.SelectSingleNode("PostscriptDistiller"));
			XmlNodeList nodeList = node.SelectNodes("SelectContentType");
			converters = new HNConverter[nodeList.Count];
			for (int i = 0; i < nodeList.Count; i++){
				converters[i] = new HNConverter(nodeList[i]);
			}
		}
		#endregion

        /// <summary>
        /// Keeps the watermark component's class and assembly file, both left as empty strings when
        /// no Watermark element exists.
        /// </summary>
        public class HNWatermark{
            private string _ClassName = "";
            private string _AssemblyFile = "";

            public HNWatermark(XmlNode node){
                if (node == null)
                    return;
                string eot = "watermark";
                string errorValue = "";
                try{
                    // errorValue records the attribute being read so the message names the missing
                    // one: an absent attribute makes the indexer return null, .Value throws, and
                    // control lands in the catch.
                    errorValue = "@ClassName";
                    _ClassName = node.Attributes["ClassName"].Value;
                    errorValue = "@AssemblyFile";
                    _AssemblyFile = node.Attributes["AssemblyFile"].Value;
                }
                catch{
                    string nodePath = "";
                    try{
                        // Walks up through ParentNode, prepending each element name, so a
                        // Watermark under Converters under Root gives
                        // '/Root/Converters/Watermark'; non-element ancestors such as the document
                        // node are skipped.
                        for(XmlNode ti = node; ti != null; ti = ti.ParentNode) {
                            if(ti.NodeType == XmlNodeType.Element)
                                nodePath = "/" + ti.Name + nodePath;
                        }
                    }
                    catch{}
                    throw new ArgumentException(string.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", eot, errorValue, Environment.NewLine, nodePath), nodePath);
                }
            }

            public string ClassName{
                get{
                    return _ClassName;
                }
                set{
                    _ClassName = value;
                }
            }

            public string AssemblyFile{
                get{
                    return _AssemblyFile;
                }
                set{
                    _AssemblyFile = value;
                }
            }
        }

        /// <summary>
        /// Like HNWatermark, but keeps every other attribute as a named parameter; Parameters stays
        /// null when no PostscriptDistiller element exists.
        /// </summary>
        public class HNPostscriptDistiller{
            private string _ClassName = "";
            private string _AssemblyFile = "";
            private NameValueCollection _Parameters;

            public HNPostscriptDistiller(XmlNode node){
                if (node == null)
                    return;
                string eot = "Postscript distiller";
                string errorValue = "";

                try{
                    errorValue = "@ClassName";
                    _ClassName = node.Attributes["ClassName"].Value;
                    errorValue = "@AssemblyFile";
                    _AssemblyFile = node.Attributes["AssemblyFile"].Value;
                    Parameters = new NameValueCollection();
                    for (int i = 0; i < node.Attributes.Count; i++){
                        XmlAttribute xmlAttribute = node.Attributes[i];
                        // ClassName and AssemblyFile have their own properties; any other
                        // attribute, e.g. Resolution='300', becomes Parameters["Resolution"] =
                        // "300".
                        if ((xmlAttribute.Name != "ClassName") && (xmlAttribute.Name != "AssemblyFile")){
                            _Parameters.Add(xmlAttribute.Name, xmlAttribute.Value);
                        }
                    }
                }
                catch{
                    string nodePath = "";
                    try{
                        for(XmlNode ti = node; ti != null; ti = ti.ParentNode) {
                            if(ti.NodeType == XmlNodeType.Element)
                                nodePath = "/" + ti.Name + nodePath;
                        }
                    }
                    catch{}
                    throw new ArgumentException(string.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", eot, errorValue, Environment.NewLine, nodePath), nodePath);
                }
            }
            public string ClassName{
                get{
                    return _ClassName;
                }
                set{
                    _ClassName = value;
                }
            }

            public string AssemblyFile{
                get{
                    return _AssemblyFile;
                }
                set{
                    _AssemblyFile = value;
                }
            }

            public NameValueCollection Parameters{
                get{
                    return _Parameters;
                }
                set{
                    _Parameters = value;
                }
            }
        }

		/// <summary>
		/// Returns the first converter having a case whose Value equals contentType exactly or is
		/// '*', and which either has no extension restriction or lists the extension; returns null
		/// when nothing matches.
		/// </summary>
		public HNConverter this[string contentType, string extension]
		{
			get
			{
				HNConverter selectedConverter = null;
				// A null or empty extension matches any case regardless of its restriction;
				// otherwise the extension is lowercased, while RestrictToExtension is searched as
				// stored.
				extension = (extension == null) ? "" : extension.ToLower();
				for (int k = 0; k < converters.Length; k++){
					HNConverter candidate = converters[k];
					HNConverter.HNSelectContentTypeCase[] hnSelectContentTypes = candidate.ContentTypes;
					for(int i = 0; i < hnSelectContentTypes.Length; i++){
						if((hnSelectContentTypes[i].Value == contentType) || (hnSelectContentTypes[i].Value == "*")){
							if (extension == "" || hnSelectContentTypes[i].RestrictToExtension == ""){
								selectedConverter = candidate;
								// Pushing both counters to their limits ends both loops, so the
								// first match in converter order, then case order, wins.
								i = hnSelectContentTypes.Length;
								k = converters.Length;
							}
							else if (hnSelectContentTypes[i].RestrictToExtension.IndexOf(extension + ";") > -1){
								selectedConverter = candidate;
								i = hnSelectContentTypes.Length;
								k = converters.Length;
							}
						}
					}
				}
				return selectedConverter;
			}
		}
	}
}
