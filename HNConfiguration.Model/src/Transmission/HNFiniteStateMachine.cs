using System;
using System.IO;
using System.Xml;
using System.Collections;
using HNConfiguration.Model;
using HNConfiguration.Model.Transmission.FiniteStateMachine;

namespace HNConfiguration.Model.Transmission
{
    /// <summary>
    /// 'DallemexConfiguration/Transmission/FiniteStateMachine' element.
    /// </summary>
    public class HNFiniteStateMachine : HNElement
    {
        #region constants

        public const string ResponsibleServiceNames = "HN_FSMService";

        /// <summary>
        /// Element name.
        /// </summary>
        public const string ElementName = "FiniteStateMachine";

        /// <summary>
        /// Element path.
        /// </summary>
        public const string ElementPath = "/DallemexConfiguration/Transmission/FiniteStateMachine";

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
		/// Gets or sets the 'EventLogName' attribute.
		/// </summary>
		public string EventLogName
		{
			get { return attributes["EventLogName"].Value; }
			set { attributes["EventLogName"].Value = value; }
		}

		/// <summary>
		/// Gets or sets the 'ServiceInterval' attribute.
		/// </summary>
		public string ServiceInterval
		{
			get { return attributes["ServiceInterval"].Value; }
			set { attributes["ServiceInterval"].Value = value; }
		}

		/// <summary>
		/// Gets or sets the 'QueueDirectory' attribute.
		/// </summary>
		public string QueueDirectory
		{
			get { return attributes["QueueDirectory"].Value; }
			set { attributes["QueueDirectory"].Value = value; }
		}

		/// <summary>
		/// Gets or sets the 'MasterIndexConnection' attribute.
		/// </summary>
		public string MasterIndexConnection
		{
			get { return attributes["MasterIndexConnection"].Value; }
			set { attributes["MasterIndexConnection"].Value = value; }
		}

		/// <summary>
		/// Gets or sets the 'ResponseTimeout' attribute.
		/// </summary>
		public string ResponseTimeout
		{
			get { return attributes["ResponseTimeout"].Value; }
			set { attributes["ResponseTimeout"].Value = value; }
		}

		#endregion // Attribute properties

		#region Additional read only properties

		#endregion // Additional read only properties

		#region Construction

		/// <summary>
		/// Constructor for creating new elements.
		/// </summary>
		public HNFiniteStateMachine()
		{
			attributes.Add(new HNAttribute("EventLogName", true, ".*", ""));
			attributes.Add(new HNAttribute("EventLogLevel", true, "[0-9]*", ""));
			// Must be a positive integer without leading zero, for example "5000"; an empty value
			// does not match.
			attributes.Add(new HNAttribute("ServiceInterval", false, "[1-9][0-9]*", "5000"));
			attributes.Add(new HNAttribute("QueueDirectory", false, ".*", ""));
			attributes.Add(new HNAttribute("MasterIndexConnection", false, ".*", ""));
			// The optional group allows an empty value, meaning the attribute is unset.
			attributes.Add(new HNAttribute("ResponseTimeout", true, "([1-9][0-9]*)?", ""));
		}

		/// <summary>
		/// Constructor used when opening a configuration file.
		/// </summary>
		public HNFiniteStateMachine(XmlNode cfgNode) : this()
		{
            if (cfgNode == null) return;

			// A "Disabled_FiniteStateMachine" tag loads as this element with isEnabled false.
			isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);
			LoadAttributes(cfgNode);

			XmlNodeList childNodes = cfgNode.ChildNodes;
			for (int i = 0, count = childNodes.Count; i < count; ++i)
			{
				string localName = childNodes[i].LocalName;
				switch (localName)
				{
					case HNComment.UntrimmedName: AddChild(new HNComment(childNodes[i])); break;
					case HNEventSink.ElementName: AddChild(new HNEventSink(childNodes[i])); break;
					case HNEventSink.DisabledPrefix + HNEventSink.ElementName: AddChild(new HNEventSink(childNodes[i])); break;
					default: AddChild(new HNUnknownNode(childNodes[i])); break;
				}
			}
        }

        /// <summary>
        /// Clones an element.
        /// </summary>
        public HNFiniteStateMachine Clone()
        {
            return (HNFiniteStateMachine)Clone(true);
        }

        /// <summary>
        /// Clones an element.
        /// </summary>
        public override HNNode Clone(bool deep)
		{
			HNFiniteStateMachine hn = new HNFiniteStateMachine();

			hn.isEnabled = isEnabled;
			// The default attributes from the constructor are dropped so the copied values and
			// order replace them.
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
			// Disabled sections produce no check messages.
			if (!isEnabled) return;
			string message;

			if (QueueDirectory == "")
			{
				message = "The QueueDirectory is not set.";
				checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Error, message));
			}
			else if (!Directory.Exists(QueueDirectory))
			{
				// A missing directory is only informational because it is created when needed; an
				// empty setting is an error.
				message = string.Format("The QueueDirectory '{0}' does not exist. The directory will be created automatically.", QueueDirectory);
				checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Info, message));
			}
		}
		#endregion // Check
		#endregion // Specialized methods

		#region child node API

		#region HNEventSink methods

		/// <summary>
		/// Gets an array of '/DallemexConfiguration/Transmission/FiniteStateMachine/EventSink' elements.
		/// </summary>
		public HNEventSink[] AllEventSinkElements
		{
			get
			{
				ArrayList al = new ArrayList();
				for (int i = 0, count = children.Count; i < count; ++i)
				{
					if (children[i] is HNEventSink)
					{
						al.Add(children[i]);
					}
				}
				return (HNEventSink[])al.ToArray(typeof(HNEventSink));
			}
		}

		/// <summary>
		/// Adds an '/DallemexConfiguration/Transmission/FiniteStateMachine/EventSink' element directly before the given index in the list of children.
		/// </summary>
		public void Insert(int index, HNEventSink hnElement)
		{
			InsertChild(index, hnElement);
		}

		/// <summary>
		/// Adds an '/DallemexConfiguration/Transmission/FiniteStateMachine/EventSink' element to the end of the list of children.
		/// </summary>
		public void Add(HNEventSink hnElement)
		{
			AddChild(hnElement);
		}

		/// <summary>
		/// Removes a '/DallemexConfiguration/Transmission/FiniteStateMachine/EventSink' element, preserving the order of the remaining elements.
		/// </summary>
		public void Remove(HNEventSink hnElement)
		{
			RemoveChild(hnElement);
		}

		#endregion // HNEventSink methods
		#endregion // child node API

    }
}
