/*
 * Reads a transformer element into a name, a class name, an optional assembly file and an ordered
 * array of publishers. Each publisher is looked up by name in an HNPublisherCollection, which must
 * therefore be built before any transformer. Failures are reported in the same way as in
 * HNPublisher: the context is tracked in sValuePath and re-thrown as an ArgumentException with the
 * element path.
 */
using System;
using System.Xml;

namespace DalleMex.Common.Configuration.PublishingServer
{
	/// <summary>
	/// Defines a transformer configuration section for DalleMexFramework.
	/// </summary>
	public class HNTransformer
	{
		#region Properties
        private string _Name;
        public string Name{
            get{
                return _Name;
            }
        }

        private string _ClassName;
        public string ClassName{
            get{
                return _ClassName;
            }
        }

        private string _AssemblyFile;
        public string AssemblyFile{
            get{
                return _AssemblyFile;
            }
        }

        private HNPublisher[] _PublishUsing;
        public HNPublisher[] PublishUsing {
            get {
                return _PublishUsing;
            }
        }
		#endregion

		#region Constructors
		/// <summary>
		/// Leaves an empty assembly path and a single default HNPublisher.
		/// </summary>
		public HNTransformer()
		{
			_Name = "*";
			_ClassName = "*";
			_AssemblyFile = "";
			_PublishUsing = new HNPublisher[]{new HNPublisher()};
		}
        /// <summary>
        /// The publishers collection is only read here.
        /// </summary>
        public HNTransformer(XmlNode node, ref HNPublisherCollection publishers)
        {
            string sSectionPath = "";
            string sValuePath = "";
            string sNodePath = "";

            try{
                sSectionPath = "transformer";
                sValuePath = "@Name";
                _Name = node.Attributes["Name"].Value;
                sValuePath = "@ClassName";
                _ClassName = node.Attributes["ClassName"].Value;
                sValuePath = "@AssemblyFile";
                // AssemblyFile is optional and becomes "" when absent; Name and ClassName are
                // required.
                _AssemblyFile = (node.Attributes["AssemblyFile"] == null) ? "" : node.Attributes["AssemblyFile"].Value;
                
                sValuePath = "PublishUsing";
                // The array follows document order; a transformer with no PublishUsing children
                // gets an empty array, not null.
                XmlNodeList handlerNodes = node.SelectNodes("PublishUsing");
                _PublishUsing = new HNPublisher[handlerNodes.Count];
                for (int i = 0; i < handlerNodes.Count; i++){
                    sValuePath = "PublishUsing/@PublisherName";
                    _PublishUsing[i] = publishers[handlerNodes[i].Attributes["PublisherName"].Value];
                    // A null result from the publishers lookup is treated as an unknown publisher
                    // name.
                    if (_PublishUsing[i] == null){
                        // This sentence becomes the value part of the final message. The Exception
                        // thrown next is caught below, and only the ArgumentException built from
                        // these strings reaches the caller.
                        sValuePath = string.Format("No publisher settings found for 'Publisher[@Name='{0}']'.", handlerNodes[i].Attributes["PublisherName"].Value);
                        throw new Exception("Invalid or missing configuration settings.");
                    }
                }
            }
            catch{
                try{
                    for(XmlNode i = node; i != null; i = i.ParentNode) {
                        if(i.NodeType == XmlNodeType.Element)
                            sNodePath = "/" + i.Name + sNodePath;
                    }
                }
                catch{}
                throw new ArgumentException(string.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", sSectionPath, sValuePath, Environment.NewLine, sNodePath), sNodePath);
            }
        }
		#endregion
	}
}
