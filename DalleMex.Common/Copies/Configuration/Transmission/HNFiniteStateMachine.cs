using System;
using System.Xml;
using System.Text;

namespace DalleMex.Common.Configuration.Transmission {

	/// <summary>
	/// Used to parse a transmission settings node and save properties as local fields.
	/// Implements ToXml function to recreate the object in the form of XML text.
	/// Does very little validation; if this is needed, a configuration application that uses 
	/// the configuration section class can be used.
	/// </summary>
	public class HNFiniteStateMachine {

		#region Subclasses

		/// <summary>
		/// Both members default to empty strings when the EventSink element or its attributes are
		/// missing.
		/// </summary>
		public class HNEventSink {
			internal string _ClassName;
			public string ClassName {
				get {
					return _ClassName;
				}
			}

			internal string _AssemblyFile;
			public string AssemblyFile {
				get {
					return _AssemblyFile;
				}
			}
			
			public HNEventSink() {
				_ClassName = "";
				_AssemblyFile = "";
			}
		}

		#endregion

		#region Properties
		private HNEventSink _EventSink;
		public HNEventSink EventSink {
			get {
				return _EventSink;
			}
		}

		private string _EventLogName = "";
		public string EventLogName {
			get {
				// An empty name falls back to the transmission-wide default at read time, so ToXml
				// still writes only what was configured.
				return (_EventLogName == "") ? HNConfigurationTransmission.DefaultEventLogName : _EventLogName;
			}
			set {
				_EventLogName = value;
			}
		}

		/// <summary>
		/// Any negative value means inherit; the getter returns the transmission-wide default in
		/// that case.
		/// </summary>
		private int _EventLogLevel = -1;		// -1 means inherit, otherwise level is in effect
		public int EventLogLevel {
			get {
				return (_EventLogLevel >= 0) ? _EventLogLevel : HNConfigurationTransmission.DefaultEventLogLevel;
			}
			set {
				_EventLogLevel = value;
			}
		}
		private double _ServiceInterval; 
		public double ServiceInterval {
			get {
				return _ServiceInterval;
			}
			set {
				_ServiceInterval = value;
			}
		}

		private string _QueueDirectory; 
		public string QueueDirectory {
			get {
				return _QueueDirectory;
			}
			set {
				_QueueDirectory = value;
			}
		}

		private string _MasterIndexConnection; 
		public string MasterIndexConnection {
			get {
				return _MasterIndexConnection;
			}
			set {
				_MasterIndexConnection = value;
			}
		}

		// This value is optional
		private int _ResponseTimeout;
		public int ResponseTimeout {
			get {
				return _ResponseTimeout;
			}
			set {
				_ResponseTimeout = value;
			}
		}

		#endregion

		#region Constructors
		public HNFiniteStateMachine(XmlNode node) {
			// node is the <FiniteStateMachine EventLogName="" ... /> XML node

			string section = "finite state machine";	// Current section being parsed - useful for error message diagnostics
			string current = "";						// Current property being parsed - useful for error message diagnostics

			try {
				current = "@EventLogName";
				if (node.Attributes["EventLogName"] != null) {
					_EventLogName = node.Attributes["EventLogName"].Value;
				} // Otherwise defaults to system-level log name

				current = "@EventLogLevel";
				if (node.Attributes["EventLogLevel"] != null) {
					// Non-numeric text throws and is reported through the catch with this
					// attribute name.
					_EventLogLevel = int.Parse(node.Attributes["EventLogLevel"].Value);
				} // Otherwise defaults to system-level log level			
		
				current = "@ServiceInterval";
				// ServiceInterval, QueueDirectory and MasterIndexConnection are required; a
				// missing one throws on .Value and is reported by name.
				_ServiceInterval = double.Parse(node.Attributes["ServiceInterval"].Value);

				current = "@QueueDirectory";
				_QueueDirectory = node.Attributes["QueueDirectory"].Value;

				current = "@MasterIndexConnection";
				_MasterIndexConnection = node.Attributes["MasterIndexConnection"].Value;

				// ResponseTimeout is optional
				if (node.Attributes["ResponseTimeout"] != null) {
					// current is only updated when the attribute exists, because an absent
					// optional value must not be reported.
					current = "@ResponseTimeout";
					_ResponseTimeout = int.Parse(node.Attributes["ResponseTimeout"].Value);
				}
				
				// FiniteStateMachine.EventSink node
				section = "finite state machine 'EventSink'";
				_EventSink = new HNEventSink();
				current = "EventSink/@ClassName";	
				if (node.SelectSingleNode("EventSink/@ClassName") != null){
					_EventSink._ClassName = node.SelectSingleNode("EventSink/@ClassName").Value;
				}
				current = "EventSink/@AssemblyFile";	
				if (node.SelectSingleNode("EventSink/@AssemblyFile") != null){
					_EventSink._AssemblyFile = node.SelectSingleNode("EventSink/@AssemblyFile").Value;
				}
					
			} catch {
				// Parse the node to get the XPath for the problem
				string xpath = "";
				XmlNode curr;
				try {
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

		public string ToXml(string indent) {
			// Convert the configuration to an exportable XML snippet
			StringBuilder sb = new StringBuilder();	// The XML dump for the setting
			string nl = Environment.NewLine;

			sb.Append(indent).Append("<FiniteStateMachine").Append(nl);
			// Inherited log name and level are omitted so that reloading the output keeps
			// inheriting the defaults.
			if (_EventLogName != ""){
				sb.Append(indent).Append(" EventLogName='").Append(HNWebTools.EncodeAttributeValue(_EventLogName)).Append("'").Append(nl);
			}
			if (_EventLogLevel > -1){
				sb.Append(indent).Append(" EventLogLevel='").Append(HNWebTools.EncodeAttributeValue(_EventLogLevel)).Append("'").Append(nl);
			}
			sb.Append(indent).Append(" ServiceInterval='").Append(HNWebTools.EncodeAttributeValue(_ServiceInterval)).Append("'").Append(nl);
			sb.Append(indent).Append(" QueueDirectory='").Append(HNWebTools.EncodeAttributeValue(_QueueDirectory)).Append("'").Append(nl);
			sb.Append(indent).Append(" MasterIndexConnection='").Append(HNWebTools.EncodeAttributeValue(_MasterIndexConnection)).Append("'").Append(nl);
			// Always written, so an absent optional timeout is exported as 0.
			sb.Append(indent).Append(" ResponseTimeout='").Append(HNWebTools.EncodeAttributeValue(_ResponseTimeout)).Append("'").Append(nl);
			sb.Append(indent).Append(">").Append(nl);
			sb.Append(indent).Append("  <EventSink").Append(nl);
			sb.Append(indent).Append("   ClassName='").Append(HNWebTools.EncodeAttributeValue(_EventSink.ClassName)).Append("'").Append(nl);
			sb.Append(indent).Append("   AssemblyFile='").Append(HNWebTools.EncodeAttributeValue(_EventSink.AssemblyFile)).Append("'").Append(nl);
			sb.Append(indent).Append("  />").Append(nl);
			sb.Append(indent).Append("</FiniteStateMachine>").Append(nl);		// EventSink is the only child node		


			return sb.ToString();
		}

		#endregion

	}
}
