/*
 * Models the MasterIndex element of the publishing server section, with three free-text
 * attributes. Connection and HttpUrl default to empty strings, and RequestsToProcessView defaults
 * to a view name. The XmlNode constructor first installs those defaults, then sets the enabled
 * state from the tag prefix, overwrites attributes from the node, and keeps comments and any other
 * child nodes in order. Clone copies attributes, and optionally children, onto a fresh instance;
 * check adds no check infos.
 */
using System;
using System.Xml;

namespace HNConfiguration.Model.PublishingServer {
	public class HNMasterIndex : HNElement {
			
		public const string ElementName = "MasterIndex";
		public const string ElementPath = "/DallemexConfiguration/PublishingServer/MasterIndex";

		public override string TagName {
			// makes the non-static ElementName of this instance's class (HNMasterIndex) available 
			get {return HNMasterIndex.ElementName;}
		}
		public override string XPath {
			// makes the non-static ElementPath of this instance's class (HNMasterIndex) available 
			get {return HNMasterIndex.ElementPath;}
		}

		#region ATTRIBUTES
		// ---------------------------------------------------------
		public string Connection {
			// ATTRIBUTE 'Connection'
			get {return attributes["Connection"].Value;}
			set {attributes["Connection"].Value = value;}
		}

		public string RequestsToProcessView {
			// ATTRIBUTE 'RequestsToProcessView'
			get {return attributes["RequestsToProcessView"].Value;}
			set {attributes["RequestsToProcessView"].Value = value;}
		}

		public string HttpUrl {
			// ATTRIBUTE 'HttpUrl'
			get {return attributes["HttpUrl"].Value;}
			set {attributes["HttpUrl"].Value = value;}
		}

		#endregion
		#region CONSTRUCTORS

		public HNMasterIndex() : base() {
			attributes.Add(new HNAttribute("Connection", false, ".*", ""));
			attributes.Add(new HNAttribute("RequestsToProcessView", false, ".*", "MI_REQUEST_TO_PROCESS_VIEW"));
			attributes.Add(new HNAttribute("HttpUrl", false, ".*", ""));
		}

		public HNMasterIndex(XmlNode cfgNode) : this() {
			if (cfgNode == null) return;
			
			isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);
			// The typed properties index attributes by name, so each one must be registered by the
			// parameterless constructor, which runs before this line.
			LoadAttributes(cfgNode);
				
			XmlNodeList childNodeList = cfgNode.ChildNodes;
			for (int i=0; i<childNodeList.Count; i++) {
				string nodeTagName = childNodeList[i].LocalName;
				if (nodeTagName == "#comment") {
					AddChild(new HNComment(childNodeList[i]));
				}
				else {
					AddChild(new HNUnknownNode(childNodeList[i]));
				}
			}
		}
		#endregion
		#region STANDARD METHODS
		public HNMasterIndex Clone() {return (HNMasterIndex) Clone(true);}
		public override HNNode Clone(bool deep) {
			HNMasterIndex clone = new HNMasterIndex();

			clone.isEnabled = this.isEnabled;
			
			// Clear drops the defaults the new instance registered, so the clone's attributes are
			// exactly copies of this element's, in the same order.
			clone.attributes.Clear();
			for (int i=0, n=attributes.Count; i<n; i++) {
				clone.attributes.Add(attributes[i].Clone());
			}
			
			if (deep) {
				for (int i=0, n=children.Count; i<n; i++) {
					clone.AddChild(children[i].Clone(deep));
				}
			}
			
			return clone;
		}
		
		protected override void check() {
		}
		
		#endregion
		#region ELEMENTS & ATTRIBUTES HANDLING
		#endregion
	}
}
