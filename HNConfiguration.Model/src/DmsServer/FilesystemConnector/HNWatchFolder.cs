/*
 * Defines the configuration element for one watched folder, with three free-text attributes that
 * start empty. The node constructor sets the enabled state from the tag prefix, fills the
 * attributes from the node, and keeps every child as either a comment or an unknown node. Clone
 * copies the enabled state and the attribute values, and copies the children only when deep. check
 * tests the base directory and the bookkeeping file against the file system and records an Error
 * for each problem; ExternalServerName is never checked.
 */
using System;
using System.IO;
using System.Xml;

namespace HNConfiguration.Model.DmsServer.FilesystemConnector {
	/// <summary>
	/// File-system connector setting for a folder being watched.
	/// </summary>
	public class HNWatchFolder : HNElement {
			
		public const string ElementName = "WatchFolder";
		/// <summary>
		/// Disabled entries use this tag, and the node constructor recognises them by the
		/// DisabledPrefix.
		/// </summary>
		public const string DisabledElementName = DisabledPrefix + ElementName;
		public const string ElementPath = "/DallemexConfiguration/DmsServer/FilesystemConnector/WatchFolder";

		public override string TagName {
			// makes the non-static ElementName of this instance's class (HNWatchFolder) available 
			get {return HNWatchFolder.ElementName;}
		}
		public override string XPath {
			// makes the non-static ElementPath of this instance's class (HNWatchFolder) available 
			get {return HNWatchFolder.ElementPath;}
		}

		#region ATTRIBUTES
		// ---------------------------------------------------------
		public string BaseDirectory {
			// ATTRIBUTE 'BaseDirectory'
			get {return attributes["BaseDirectory"].Value;}
			set {attributes["BaseDirectory"].Value = value;}
		}

		public string BookkeepingFile {
			// ATTRIBUTE 'BookkeepingFile'
			get {return attributes["BookkeepingFile"].Value;}
			set {attributes["BookkeepingFile"].Value = value;}
		}

		public string ExternalServerName {
			// ATTRIBUTE 'ExternalServerName'
			get {return attributes["ExternalServerName"].Value;}
			set {attributes["ExternalServerName"].Value = value;}
		}

		#endregion
		#region CONSTRUCTORS

		/// <summary>
		/// All three attributes default to an empty string, and the ".*" pattern accepts any text.
		/// </summary>
		public HNWatchFolder() : base() {
			attributes.Add(new HNAttribute("BaseDirectory", false, @".*", ""));
			attributes.Add(new HNAttribute("BookkeepingFile", false, @".*", ""));
			attributes.Add(new HNAttribute("ExternalServerName", false, @".*", ""));
		}

		/// <summary>
		/// this() runs first, so the attributes already exist when LoadAttributes fills them; a
		/// null node leaves the defaults in place.
		/// </summary>
		public HNWatchFolder(XmlNode cfgNode) : this() {
			if (cfgNode == null) return;
			
			isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);
			LoadAttributes(cfgNode);
				
			XmlNodeList childNodeList = cfgNode.ChildNodes;
			// Every child node is kept, so the element's content is preserved even when it is not
			// understood.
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
		public HNWatchFolder Clone() {return (HNWatchFolder) Clone(true);}
		public override HNNode Clone(bool deep) {
			HNWatchFolder clone = new HNWatchFolder();

			clone.isEnabled = this.isEnabled;
			
			// The new instance already registered default attributes, so they are cleared and
			// replaced with copies of this instance's values.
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

		/// <summary>
		/// Disabled watch folders are not checked; otherwise both a missing path and an empty path
		/// are Errors.
		/// </summary>
		protected override void check() {
			if (!isEnabled) return;
			
			string msg;
			if (BaseDirectory == "") {
				msg = "The BaseDirectory is not set.";
				checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Error, msg));
			}
			else if (!Directory.Exists(BaseDirectory)) {
				// Directory.Exists also returns false when the path names a file or cannot be
				// accessed.
				msg = string.Format("The BaseDirectory '{0}' does not exist.", BaseDirectory);
				checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Error, msg));
			}
			
			// The bookkeeping file is checked on its own, so one element can report two errors.
			if (BookkeepingFile == "") {
				msg = "The BookkeepingFile is not set.";
				checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Error, msg));
			}
			else if (!File.Exists(BookkeepingFile)) {
				// File.Exists returns false when the path names a directory, so that case is also
				// reported as missing.
				msg = string.Format("The BookkeepingFile '{0}' does not exist.", BookkeepingFile);
				checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Error, msg));
			}
		}
		
		#endregion
		#region ELEMENTS & ATTRIBUTES HANDLING
		#endregion
	}
}
