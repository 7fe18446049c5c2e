/*
 * Models the Approval settings under the publishing server's Smtp section, with From and
 * DefinitionFile attributes that default to empty strings. It is read from XML like the other
 * elements, preserving comments and unknown child nodes, and it is cloned onto a fresh instance.
 * Its check validates only DefinitionFile, and only for an enabled element. Each call produces at
 * most one warning and never an error.
 */
using System;
using System.IO;
using System.Xml;

namespace HNConfiguration.Model.PublishingServer.Smtp {
	public class HNApproval : HNElement {
			
		public const string ElementName = "Approval";
		public const string ElementPath = "/DallemexConfiguration/PublishingServer/Smtp/Approval";

		public override string TagName {
			// makes the non-static ElementName of this instance's class (HNApproval) available 
			get {return HNApproval.ElementName;}
		}
		public override string XPath {
			// makes the non-static ElementPath of this instance's class (HNApproval) available 
			get {return HNApproval.ElementPath;}
		}

		#region ATTRIBUTES
		// ---------------------------------------------------------
		public string From {
			// ATTRIBUTE 'From'
			get {return attributes["From"].Value;}
			set {attributes["From"].Value = value;}
		}

		public string DefinitionFile {
			// ATTRIBUTE 'DefinitionFile'
			get {return attributes["DefinitionFile"].Value;}
			set {attributes["DefinitionFile"].Value = value;}
		}

		#endregion
		#region CONSTRUCTORS

		public HNApproval() : base() {
			attributes.Add(new HNAttribute("From", false, ".*", ""));
			attributes.Add(new HNAttribute("DefinitionFile", false, ".*", ""));
		}

		public HNApproval(XmlNode cfgNode) : this() {
			if (cfgNode == null) return;
			
			isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);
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
		public HNApproval Clone() {return (HNApproval) Clone(true);}
		public override HNNode Clone(bool deep) {
			HNApproval clone = new HNApproval();

			clone.isEnabled = this.isEnabled;
			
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
			// A disabled Approval produces no messages, whatever its file setting.
			if (!isEnabled) return;

			string msg;
			// An unset file and a missing file are distinct cases. The empty string is tested
			// first, so File.Exists only sees a non-empty path, and a relative path is resolved
			// against the process's current directory.
			if (DefinitionFile == "") {
				msg = string.Format("The DefinitionFile is not set. A publication warning may occur.", DefinitionFile);
				checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Warning, msg));
			}
			else if (!File.Exists(DefinitionFile)) {
				msg = string.Format("The DefinitionFile '{0}' does not exist. A publication warning may occur.", DefinitionFile);
				checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Warning, msg));
			}
		}

		#endregion
		#region ELEMENTS & ATTRIBUTES HANDLING
		#endregion
	}
}
