using System;
using System.Xml;

namespace DalleMex.Common.Configuration.PublishingServer
{
	/// <summary>
	/// Represents the "DallemexConfiguration/PublishingServer/Instrumentation" configuration XML element.
	/// </summary>
	public class HNInstrumentation
	{
		#region Private Members
		private Boolean isTracingEnabled;
		private String file = "";
		#endregion
		#region Constructors
		/// <summary>
		/// Constructs and initializes a new instance of this class from the "DallemexConfiguration/PublishingServer/Instrumentation" configuration XML element.
		/// </summary>
		/// <param name="node">The "DallemexConfiguration/PublishingServer/Instrumentation" configuration XML node.</param>
		public HNInstrumentation(XmlNode node)
		{			
			string sectionName = "instrumentation";
			string lastReadConfigurationProperty = "";

			#region Read the configuration
			try
			{
				#region Attributes
				lastReadConfigurationProperty = "@File";
				if (node.Attributes["File"] != null)
				{
					file = node.Attributes["File"].Value;

				}
				lastReadConfigurationProperty = "@Trace";
				if (node.Attributes["Trace"] != null)
				{
					isTracingEnabled = node.Attributes["Trace"].Value.ToLower() == "true";
				}
				#endregion
			}
			catch
			{
				string path = "";
				XmlNode current = null;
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
		/// Gets the flag indicating whether tracing is turned on or not.
		/// </summary>
		public Boolean IsTracingEnabled
		{
			get { return isTracingEnabled; }
			set { isTracingEnabled = value; }
		}
		/// <summary>
		/// Gets the path and desired name of the XML file to write the event log entries to, replacing any instance of <c>%e</c> with the configured Windows Event Log name.
		/// </summary>
		public String File
		{
			
			get { return file; }
			set { file = value; }
		}
		#endregion
	}
}
