using System;
using System.Xml;
using DalleMex.Common.Configuration;


namespace DalleMex.Common.Configuration.Transmission
{
	/// <summary>
	/// Settings of the event router, read from attributes of its configuration node.
	/// </summary>
	public class HNEventRouter
	{
		///<summary>The name of the log you want to write the events from the routing service to.	  </summary>
		private string _EventLogName = "";
		/// <summary>
		/// An empty name means unset and falls back to the shared transmission default.
		/// </summary>
		public string EventLogName { get { return _EventLogName == "" ? HNConfigurationTransmission.DefaultEventLogName : _EventLogName; } set { _EventLogName = value; } }

		///<summary>The log-level for entire node	 
		/// Level	Description	
		///
		///0- Trace	
		///(Trace off when Trace=false) 	Information which is only useful during development of the application. 
		///
		///1- Information	(default)	Information which may be useful for diagnostic purposes, when necessary. 
		///
		///2- Error	Provides information about exceptions and errors, which can aid the diagnostic process.
		///3- Critical	Information of extremely high significance, such as the loss of a back-end server.	  
		/// </summary>
		private int _EventLogLevel = -1;
		/// <summary>
		/// Any negative value means unset and falls back to the shared default level.
		/// </summary>
		public int EventLogLevel { get { return _EventLogLevel >= 0 ? _EventLogLevel : HNConfigurationTransmission.DefaultEventLogLevel; } set { _EventLogLevel = value; } }

		///<summary>The interval between checks for files to be sent.	  </summary>
		private double _ServiceInterval = 5000;
		public double ServiceInterval { get { return _ServiceInterval; } set { _ServiceInterval = value; } }

		///<summary>The directory that holds the trusted zone file- and lib-folders.	  </summary>
		private string _QueueDirectory = "";
		public string QueueDirectory { get { return _QueueDirectory; } set { _QueueDirectory = value; } }

		public HNEventRouter(XmlNode node)
		{
			#region Read and store RoutingServiceConfiguration properties

			// Read required properties from config. XML
			string scope		= "event router";
			string identifier	= "";
			try 
			{
				// EventLogName and EventLogLevel are optional. ServiceInterval and QueueDirectory
				// are required, and a missing one fails on the null attribute and ends in the
				// catch.
				identifier = "@EventLogName";if( node.Attributes["EventLogName"] != null ) { _EventLogName = node.Attributes["EventLogName"].Value; }
				identifier = "@EventLogLevel";if( node.Attributes["EventLogLevel"] != null ) { _EventLogLevel = Int32.Parse(node.Attributes["EventLogLevel"].Value); }
				identifier = "@ServiceInterval";_ServiceInterval = double.Parse(node.Attributes["ServiceInterval"].Value);
				identifier = "@QueueDirectory";_QueueDirectory = node.Attributes["QueueDirectory"].Value;
			}
			catch 
			{
				string path = "";
				try
				{
					// Builds the element path from the root, for example "/A/B/EventRouter", so
					// the error message shows where the node sits.
					for( XmlNode xmlNode = node; xmlNode != null; xmlNode = xmlNode.ParentNode )
					{
						if( xmlNode.NodeType == XmlNodeType.Element )
							path = "/" + xmlNode.Name + path;
					}
				}
				catch { }
				throw new ArgumentException( string.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.",scope,identifier,System.Environment.NewLine,path), path );
			}			
			#endregion
		}

		public string ToXml(string indent)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			string nl = System.Environment.NewLine;

			sb.Append(indent).Append("<EventRouter").Append(nl);

			// Only values that were set explicitly are written back, so defaults are not fixed
			// into the output.
			if( _EventLogName != "" )
				sb.Append(indent).Append(" EventLogName='").Append(HNWebTools.EncodeAttributeValue(_EventLogName)).Append("'").Append(nl);
			if( _EventLogLevel > -1 )
				sb.Append(indent).Append(" EventLogLevel='").Append(HNWebTools.EncodeAttributeValue(_EventLogLevel)).Append("'").Append(nl);
			
			sb.Append(indent).Append(" ServiceInterval='").Append(HNWebTools.EncodeAttributeValue(_ServiceInterval)).Append("'").Append(nl);
			sb.Append(indent).Append(" QueueDirectory='").Append(HNWebTools.EncodeAttributeValue(_QueueDirectory)).Append("'").Append(nl);

			sb.Append(indent).Append("/>").Append(nl);
			
			return sb.ToString();
		}

	}
}
