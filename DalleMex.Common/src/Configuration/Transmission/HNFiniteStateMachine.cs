using System;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Specialized;
namespace DalleMex.Common.Configuration.Transmission
{
	/// <summary>
	/// Represents the "DallemexConfiguration/Transmission/FiniteStateMachine" configuration XML element.
	/// </summary>	 
	public class HNFiniteStateMachine	
	{					
		#region Private Members
		private HNEventSink _EventSink;
		private String _EventLogName = "";
		private Int32 _EventLogLevel = -1;
		private Double _ServiceInterval;
		private String _QueueDirectory;
		private String _MasterIndexConnection;
		private Int32 _ResponseTimeout;
		private NameValueCollection replacementEntries;
		#endregion
		#region Constructors
		/// <summary>
		/// Constructs and initializes a new instance of this class from the "DallemexConfiguration/Transmission/FiniteStateMachine" configuration XML element.
		/// </summary>
		/// <param name="node">The "DallemexConfiguration/Transmission" configuration XML node</param>
		public HNFiniteStateMachine(XmlNode node)			
		{			
			String sectionName = "finite state machine";
			String lastReadConfigurationProperty = "";
			
			#region Read the configuration
			
			try
			{
				#region Attributes
				
				lastReadConfigurationProperty = "@EventLogName";
				if (node.Attributes["EventLogName"] != null)
				{
					_EventLogName = node.Attributes["EventLogName"].Value;
					
				}
				lastReadConfigurationProperty = "@EventLogLevel";
				if (node.Attributes["EventLogLevel"] != null)
				{
					_EventLogLevel = int.Parse(node.Attributes["EventLogLevel"].Value);
				}
				lastReadConfigurationProperty = "@ServiceInterval";
				_ServiceInterval = double.Parse(node.Attributes["ServiceInterval"].Value);
				lastReadConfigurationProperty = "@QueueDirectory";
				_QueueDirectory = node.Attributes["QueueDirectory"].Value;
				lastReadConfigurationProperty = "@MasterIndexConnection";
				_MasterIndexConnection = node.Attributes["MasterIndexConnection"].Value;
				
				if (node.Attributes["ResponseTimeout"] != null)
				{
					lastReadConfigurationProperty = "@ResponseTimeout";
					_ResponseTimeout = int.Parse(node.Attributes["ResponseTimeout"].Value);
				}
				
				#endregion
				
				#region EventSink
				
				sectionName = "finite state machine 'EventSink'";
				_EventSink = new HNEventSink();
				lastReadConfigurationProperty = "EventSink/@ClassName";
				if (node.SelectSingleNode("EventSink/@ClassName") != null)
				{
					_EventSink._ClassName = node.SelectSingleNode("EventSink/@ClassName").Value;
				}
				lastReadConfigurationProperty = "EventSink/@AssemblyFile";
				if (node.SelectSingleNode("EventSink/@AssemblyFile") != null)
				{
					_EventSink._AssemblyFile = node.SelectSingleNode("EventSink/@AssemblyFile").Value;
				}
				
				#endregion
				
				#region Replacements
				
				sectionName = "finite state machine 'Replacements'";
				replacementEntries = new NameValueCollection();
				try
				{
					XmlNodeList nodeList = node.SelectNodes("Replacements/Entry");
					for (Int32 i = 0, cnt = nodeList.Count; i < cnt; i++)
					{
						replacementEntries.Add(nodeList[i].Attributes["Find"].Value, nodeList[i].Attributes["Replace"].Value);
					}					
				}
				catch {}
				
				#endregion
			}
			catch
			{
				String path = "";
				XmlNode current;
				try
				{
					for (current = node; current != null; current = current.ParentNode)
						if (current.NodeType == XmlNodeType.Element) path = "/" + current.Name + path;
				}
				catch
				{
				}
				throw new ArgumentException(String.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", sectionName, lastReadConfigurationProperty, Environment.NewLine, path), path);
			}
			
			#endregion
		}		
		#endregion
		#region Public Properties
		/// <summary>
		/// Gets the Event Sink configuration
		/// </summary>		
		public HNEventSink EventSink
		{
			get { return _EventSink; }
		}
		/// <summary>
		/// Gets the name of the Windows Event Log that the Finite State Machine component is working with
		/// </summary>		
		public String EventLogName
		{
			get { return _EventLogName != "" ? _EventLogName : HNConfigurationTransmission.DefaultEventLogName; }
			set { _EventLogName = value; }
		}
		/// <summary>
		/// Gets the severity level that sets the verbosity of the Finite State Machine component's logging
		/// </summary>
		public Int32 EventLogLevel
		{
			get { return _EventLogLevel >= 0 ? _EventLogLevel : HNConfigurationTransmission.DefaultEventLogLevel; }
			set { _EventLogLevel = value; }
		}
		/// <summary>
		/// Gets the length of time, in seconds, that the Finite State Machine component waits befor it wakes up to look for work
		/// </summary>
		public Double ServiceInterval
		{
			get { return _ServiceInterval; }
			set { _ServiceInterval = value; }
		}
		/// <summary>
		/// Gets the directory for both the input and completed subdirectories of the Finite State Machine component's queue
		/// </summary>
		public String QueueDirectory
		{
			get { return _QueueDirectory; }
			set { _QueueDirectory = value; }
		}
		/// <summary>
		/// Gets the connection string the Finite State Machine component uses to connect to the the Master Index database
		/// </summary>
		public String MasterIndexConnection
		{
			get { return _MasterIndexConnection; }
			set { _MasterIndexConnection = value; }
		}
		/// <summary>
		/// Gets the number of seconds that the Finite State Machine component waits for a response from its call to OutboundPublishAsync through its web reference to the Publishing Server component
		/// </summary>
		public Int32 ResponseTimeout
		{
			get { return _ResponseTimeout; }
			set { _ResponseTimeout = value; }
		}
		/// <summary>
		/// Gets the set of name-value pairs that are used to replace tokens in the namespace, urlName, and parameter values on dock conversion metadata characteristics before transmission
		/// </summary>
		public NameValueCollection ReplacementEntries
		{
			get { return replacementEntries; }
			set { replacementEntries = value; }
		}		
		#endregion
		#region Internal Class
		/// <summary>
		/// Represents the "DallemexConfiguration/Transmission/FiniteStateMachine/EventSink" configuration XML element.
		/// </summary>
		public class HNEventSink
		{
			#region Private Members
			internal String _ClassName;
			internal String _AssemblyFile;
			#endregion
			#region Constructors
			/// <summary>
			/// Constructs and initializes the class
			/// </summary>
			public HNEventSink()
			{				
				_ClassName = "";
				_AssemblyFile = "";
			}			
			#endregion
			#region Public Properties
			/// <summary>
			/// Gets the class name of the Event Sink component
			/// </summary>
			public String ClassName
			{
				get { return _ClassName; }
			}
			/// <summary>
			/// Gets the assembly file name containing the Event Sink component
			/// </summary>
			public String AssemblyFile
			{
				get { return _AssemblyFile; }
			}
			#endregion
		}
		#endregion 
		#region Public Methods
		/// <summary>
		/// Gets the finite state machine configuration in XML format
		/// </summary>
		/// <param name="indent">The text to use to indent the returned XML statement</param>
		public String ToXml(string indent) 
		{
			StringBuilder xml = new StringBuilder();
			string lineBreak = Environment.NewLine;
			
			xml.Append(indent).Append("<FiniteStateMachine").Append(lineBreak);
			
			if (_EventLogName != "")
			{
				xml.Append(indent).Append(" EventLogName='").Append(HNWebTools.EncodeAttributeValue(_EventLogName)).Append("'").Append(lineBreak);
			}
			
			if (_EventLogLevel > -1)
			{
				xml.Append(indent).Append(" EventLogLevel='").Append(HNWebTools.EncodeAttributeValue(_EventLogLevel)).Append("'").Append(lineBreak);
			}
			
			xml.Append(indent).Append(" ServiceInterval='").Append(HNWebTools.EncodeAttributeValue(_ServiceInterval)).Append("'").Append(lineBreak);
			xml.Append(indent).Append(" QueueDirectory='").Append(HNWebTools.EncodeAttributeValue(_QueueDirectory)).Append("'").Append(lineBreak);
			xml.Append(indent).Append(" MasterIndexConnection='").Append(HNWebTools.EncodeAttributeValue(_MasterIndexConnection)).Append("'").Append(lineBreak);
			xml.Append(indent).Append(" ResponseTimeout='").Append(HNWebTools.EncodeAttributeValue(_ResponseTimeout)).Append("'").Append(lineBreak);
			xml.Append(indent).Append(">").Append(lineBreak);
			xml.Append(indent).Append("  <EventSink").Append(lineBreak);
			xml.Append(indent).Append("   ClassName='").Append(HNWebTools.EncodeAttributeValue(_EventSink.ClassName)).Append("'").Append(lineBreak);
			xml.Append(indent).Append("   AssemblyFile='").Append(HNWebTools.EncodeAttributeValue(_EventSink.AssemblyFile)).Append("'").Append(lineBreak);
			xml.Append(indent).Append("  />").Append(lineBreak);

			xml.Append(indent).Append("</FiniteStateMachine>").Append(lineBreak);

		    return xml.ToString();
		}
		#endregion
	}
}
