using System;
using System.Xml;
using System.Collections;
using HNConfiguration.Model;
using HNConfiguration.Model.DmsServer;

namespace HNConfiguration.Model
{
    /// <summary>
    /// 'DallemexConfiguration/DmsServer' element.
    /// </summary>
    public class HNDmsServer : HNElement
    {
        #region constants

        public const string ResponsibleServiceNames = "HN FSC";

        /// <summary>
        /// Element name.
        /// </summary>
        public const string ElementName = "DmsServer";

        /// <summary>
        /// Element path.
        /// </summary>
        public const string ElementPath = "/DallemexConfiguration/DmsServer";

        #endregion // constants

        #region Read only properties

        /// <summary>
        /// Gets the TagName (underlying XML tag name for the element).
        /// </summary>
        public override string TagName
        {
            get { return ElementName; }
        }

        /// <summary>
        /// Gets the unique element path to this element.
        /// </summary>
        public override string XPath
		{
			get { return ElementPath; }
		}

		#endregion // Read only properties

		#region Attribute properties

		/// <summary>
		/// Gets or sets the 'DefaultEventLogName' attribute.
		/// </summary>
		public string DefaultEventLogName
		{
			get { return attributes["DefaultEventLogName"].Value; }
			set { attributes["DefaultEventLogName"].Value = value; }
		}

		/// <summary>
		/// Gets or sets the 'DefaultEventLogLevel' attribute.
		/// </summary>
		public string DefaultEventLogLevel
		{
			get { return attributes["DefaultEventLogLevel"].Value; }
			set { attributes["DefaultEventLogLevel"].Value = value; }
		}

		#endregion // Attribute properties

		#region Additional read only properties

		#endregion // Additional read only properties

		#region Construction

		/// <summary>
		/// Constructor for creating new elements.
		/// </summary>
		public HNDmsServer()
		{
			attributes.Add(new HNAttribute("DefaultEventLogName", true, ".*", "LogDalleMex"));
			attributes.Add(new HNAttribute("DefaultEventLogLevel", true, "[0-9]*", ""));
		}

		/// <summary>
		/// Constructor used when opening a configuration file.
		/// </summary>
		public HNDmsServer(XmlNode cfgNode) : this()
		{
            if (cfgNode == null) return;

			isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);
			LoadAttributes(cfgNode);

			XmlNodeList childNodes = cfgNode.ChildNodes;
			for (int i = 0, count = childNodes.Count; i < count; ++i)
			{
				string localName = childNodes[i].LocalName;
				switch (localName)
				{
					case HNComment.UntrimmedName: AddChild(new HNComment(childNodes[i])); break;
					case HNDocumentManagementSystem.ElementName: AddChild(new HNDocumentManagementSystem(childNodes[i])); break;
					case HNDocumentManagementSystem.DisabledPrefix + HNDocumentManagementSystem.ElementName: AddChild(new HNDocumentManagementSystem(childNodes[i])); break;
					case HNFilesystemConnector.ElementName: AddChild(new HNFilesystemConnector(childNodes[i])); break;
					case HNFilesystemConnector.DisabledPrefix + HNFilesystemConnector.ElementName: AddChild(new HNFilesystemConnector(childNodes[i])); break;
					default: AddChild(new HNUnknownNode(childNodes[i])); break;
				}
			}
        }

        /// <summary>
        /// Clones an element.
        /// </summary>
        public HNDmsServer Clone()
        {
            return (HNDmsServer)Clone(true);
        }

        /// <summary>
        /// Clones an element.
        /// </summary>
        public override HNNode Clone(bool deep)
		{
			HNDmsServer hn = new HNDmsServer();

			hn.isEnabled = isEnabled;
			hn.attributes.Clear();
			for (int i = 0, count = attributes.Count; i < count; ++i) hn.attributes.Add(attributes[i].Clone());
			if (deep)
			{
				for (int i = 0, count = children.Count; i < count; ++i) hn.AddChild(children[i].Clone(deep));
			}

			return hn;
		}
		#endregion // Construction
		#region Helper methods
		#endregion // Helper methods

		#region Specialized methods
		#region Check
		/// <summary>
		/// Checks the current node without recursing.
		/// </summary>
		protected override void check()
		{
			if (!isEnabled) return;
			string message;

			int dmsCnt = 0, fscCnt = 0;
			for (int i = 0, count = children.Count; i < count; ++i)
			{
				// Children are counted by XPath, skipping disabled connectors; comments and
				// unknown nodes fall to default.
				switch (children[i].XPath)
				{
					case HNDocumentManagementSystem.ElementPath: dmsCnt++; break;
					case HNFilesystemConnector.ElementPath: if (children[i].IsEnabled) fscCnt++; break;
					default: break;
				}
			}

			// The per-service check runs only when the filesystem connector service name occurs in
			// InstalledServiceNames.
			if (HNConfigAdmin.InstalledServiceNames.IndexOf(HNDmsServer.ResponsibleServiceNames) > -1)
			{
				if (fscCnt == 0)
				{
					message = "The FilesystemConnector service is installed but there is no FilesystemConnector setting. The service will not run.";
					checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Error, message));
				}
				else if (fscCnt > 1)
				{
					message = "Multiple FilesystemConnector settings are enabled. The 1st one will be used.";
					checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Warning, message));
				}
			}

			// Runs regardless of installed services, so with the service installed and two or more
			// connectors two warnings are added.
			if (fscCnt > 1)
			{
				message = "Multiple FilesystemConnectors are enabled. The 1st one will be used.";
				checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Warning, message));
			}
		}
		#endregion // Check

		#region Consistency check

		/// <summary>
		/// Determines whether it's allowed to remove a child matching the given XPath.
		/// </summary>
		public override bool AllowRemoveChildren(string childElementPath)
		{
			// A disabled section imposes no removal limits.
			if (!isEnabled) return true;

			switch (childElementPath)
			{
				case HNFilesystemConnector.ElementPath:
					// Without the service installed any connector may be removed.
					if (HNConfigAdmin.InstalledServiceNames.IndexOf(HNDmsServer.ResponsibleServiceNames) < 0) return true;
					HNFilesystemConnector[] hnFCarr = AllFilesystemConnectorElements;
					int enabledCount = 0;
					for (int i = 0, count = hnFCarr.Length; i < count; ++i)
					{
						if (hnFCarr[i].IsEnabled) enabledCount++;
					}
					// Removal is refused when exactly one enabled connector remains, even if the
					// child to remove is disabled; with zero or several enabled it is allowed.
					if (enabledCount == 1) { return false; }
					break;
			}

			return true;
		}
		#endregion // Consistency check
		#endregion // Specialized methods

		#region child node API

		#region HNDocumentManagementSystem methods

		/// <summary>
		/// Gets an array of '/DallemexConfiguration/DmsServer/DocumentManagementSystem' elements.
		/// </summary>
		public HNDocumentManagementSystem[] AllDocumentManagementSystemElements
		{
			get
			{
				ArrayList al = new ArrayList();
				for (int i = 0, count = children.Count; i < count; ++i)
				{
					if (children[i] is HNDocumentManagementSystem)
					{
						al.Add(children[i]);
					}
				}
				return (HNDocumentManagementSystem[])al.ToArray(typeof(HNDocumentManagementSystem));
			}
		}

		/// <summary>
		/// Adds an '/DallemexConfiguration/DmsServer/DocumentManagementSystem' element directly before the given index in the list of children.
		/// </summary>
		public void Insert(int index, HNDocumentManagementSystem hnElement)
		{
			InsertChild(index, hnElement);
		}

		/// <summary>
		/// Adds an '/DallemexConfiguration/DmsServer/DocumentManagementSystem' element to the end of the list of children.
		/// </summary>
		public void Add(HNDocumentManagementSystem hnElement)
		{
			AddChild(hnElement);
		}

		/// <summary>
		/// Removes a '/DallemexConfiguration/DmsServer/DocumentManagementSystem' element, preserving the order of the remaining elements.
		/// </summary>
		public void Remove(HNDocumentManagementSystem hnElement)
		{
			RemoveChild(hnElement);
		}

		#endregion // HNDocumentManagementSystem methods
		#region HNFilesystemConnector methods

		/// <summary>
		/// Gets an array of '/DallemexConfiguration/DmsServer/FilesystemConnector' elements.
		/// </summary>
		public HNFilesystemConnector[] AllFilesystemConnectorElements
		{
			get
			{
				ArrayList al = new ArrayList();
				for (int i = 0, count = children.Count; i < count; ++i)
				{
					if (children[i] is HNFilesystemConnector)
					{
						al.Add(children[i]);
					}
				}
				return (HNFilesystemConnector[])al.ToArray(typeof(HNFilesystemConnector));
			}
		}

		/// <summary>
		/// Adds an '/DallemexConfiguration/DmsServer/FilesystemConnector' element directly before the given index in the list of children.
		/// </summary>
		public void Insert(int index, HNFilesystemConnector hnElement)
		{
			InsertChild(index, hnElement);
		}

		/// <summary>
		/// Adds an '/DallemexConfiguration/DmsServer/FilesystemConnector' element to the end of the list of children.
		/// </summary>
		public void Add(HNFilesystemConnector hnElement)
		{
			AddChild(hnElement);
		}

		/// <summary>
		/// Removes a '/DallemexConfiguration/DmsServer/FilesystemConnector' element, preserving the order of the remaining elements.
		/// </summary>
		public void Remove(HNFilesystemConnector hnElement)
		{
			RemoveChild(hnElement);
		}

		#endregion // HNFilesystemConnector methods
		#endregion // child node API
	}
}
