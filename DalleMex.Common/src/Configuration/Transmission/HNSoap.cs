using System;
using System.Collections.Specialized;
using System.Text;
using System.Xml;

namespace DalleMex.Common.Configuration.Transmission {
	public class HNSoap {
		#region Properties
		private int _AttachmentChunkSize;
		public int AttachmentChunkSize {
			get {
				return _AttachmentChunkSize;
			}
			set {
				_AttachmentChunkSize = value;
			}
		}
		private StringCollection _ServiceUrls = new StringCollection();
		public StringCollection ServiceUrls {
			get {
				return _ServiceUrls;
			}
			set {
				_ServiceUrls = value;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Any missing or malformed setting is reported as one ArgumentException naming the
		/// section, the property being read and the node's element path.
		/// </summary>
		public HNSoap(XmlNode node) {
			// node is the <Soap AttachmentChunkSize="" ... > XML node

			string section = "soap";	// Current section being parsed - useful for error message diagnostics
			string current = "";		// Current property being parsed - useful for error message diagnostics

			try {
				current = "@AttachmentChunkSize";
				// AttachmentChunkSize is required; a missing attribute throws on .Value and lands
				// in the catch below.
				_AttachmentChunkSize = int.Parse(node.Attributes["AttachmentChunkSize"].Value);
				current = "Service/@Url";
				// Zero Service elements is allowed and leaves ServiceUrls empty.
				XmlNodeList serviceNodes = node.SelectNodes("Service/@Url");
				for (int i=0; i<serviceNodes.Count; i++){
					_ServiceUrls.Add( serviceNodes[i].Value );
				}
					
			} catch {
				// Parse the node to get the XPath for the problem
				string xpath = "";
				XmlNode curr;
				try {
					// Walks up to the document root, prepending only element names, e.g.
					// "/Configuration/Transmission/Soap".
					for (curr=node; curr!=null; curr=curr.ParentNode) {
						if (curr.NodeType == XmlNodeType.Element){
							xpath = "/" + curr.Name + xpath;
						}
					}
				} catch {}
				// Throw an appropriate exception, which hopefully leads to its location within the
				// configuration file.
				throw new ArgumentException(string.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", 
					section, current, Environment.NewLine, xpath), xpath);
			}
		}

		#endregion

		#region Methods.XML

		public string ToXml(string indent) 
		{
			// Convert the configuration to an exportable XML snippet
			StringBuilder sb = new StringBuilder();	// The XML dump for the setting
			string nl = Environment.NewLine;

			// Dump the root node
			sb.Append(indent).Append("<Soap").Append(nl);
			sb.Append(indent).Append(" AttachmentChunkSize='").Append(HNWebTools.EncodeAttributeValue(AttachmentChunkSize)).Append("'").Append(nl);
			sb.Append(indent).Append(" >").Append(nl);
			for (int i=0; i<_ServiceUrls.Count; i++){
				sb.Append(indent).Append(" <Service").Append(nl);
				sb.Append(indent).Append("  Url='").Append(HNWebTools.EncodeAttributeValue(_ServiceUrls[i])).Append("'").Append(nl);
				sb.Append(indent).Append(" />").Append(nl);
			}
			sb.Append(indent).Append("</Soap>").Append(nl);		

			return sb.ToString();
		}

		#endregion
	}
}
