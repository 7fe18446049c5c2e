/*
 * Holds the event router settings read from the attributes of one XML element, and writes them
 * back as a single EventRouter element. An unset log name or level falls back to the transmission
 * defaults when read through the properties. ToXml writes only values that were set explicitly, so
 * those defaults are not copied into the output. A bad or missing required attribute makes the
 * constructor throw an ArgumentException that names the attribute and the element's path.
 */
using System;
using System.Xml;
using System.Text;
using System.Security;
using System.Security.Permissions;

namespace DalleMex.Common.Configuration.Transmission
{
	public class HNEventRouter
	{
		private String _EventLogName = "";
		public String EventLogName
		{
			// An empty name means unset, so the transmission-wide default is returned instead.
			get
			{	if (_EventLogName != "")
					return _EventLogName;
				else
					return HNConfigurationTransmission.DefaultEventLogName;
			}
			set { _EventLogName = value; }
		}

		private int _EventLogLevel = -1;
		public int EventLogLevel
		{
			// Any negative level means unset and -1 is the initial value, so a configured level of
			// 0 is kept and returned.
			get
			{	if (_EventLogLevel >= 0)
					return _EventLogLevel;
				else
					return HNConfigurationTransmission.DefaultEventLogLevel;
			}
			set { _EventLogLevel = value; }
		}

		private double _ServiceInterval = 5000;
		public double ServiceInterval
		{
			get { return _ServiceInterval; }
			set { _ServiceInterval = value; }
		}

		private String _QueueDirectory = "";
		public String QueueDirectory
		{
			get { return _QueueDirectory; }
			set { _QueueDirectory = value; }
		}

		public HNEventRouter(XmlNode node)
		{
			string objectName = "event router";
			string xpath = "";
			try
			{	// EventLogName attribute - optional
				xpath = "@EventLogName";
				if (node.Attributes["EventLogName"] != null)
					_EventLogName = node.Attributes["EventLogName"].Value;

				// EventLogLevel attribute - optional
				xpath = "@EventLogLevel";
				// int.Parse throws on a non-numeric value, which the catch turns into an error
				// naming @EventLogLevel.
				if (node.Attributes["EventLogLevel"] != null)
					_EventLogLevel = int.Parse(node.Attributes["EventLogLevel"].Value);

				// ServiceInterval attribute - required
				xpath = "@ServiceInterval";
				_ServiceInterval = double.Parse(node.Attributes["ServiceInterval"].Value);

				// QueueDirectory attribute - required
				xpath = "@QueueDirectory";
				_QueueDirectory = node.Attributes["QueueDirectory"].Value;

			}
			catch
			{	// error encountered - xpath identifies the error
				// and the node identifies the context

				// build location string string
				string location = "";
				try
				{	// walk document tree backwards from
					// innermost context - node may be null
					XmlNode n;
					// Walks up from the node, prepending each element name, so a node three
					// elements deep yields /A/B/C. A null node leaves location empty.
					for (n = node; n != null; n = n.ParentNode)
					{	// build absolute path
						// from element names
						if (n.NodeType == XmlNodeType.Element)
						{	location = "/" + n.Name + location;
						}
					}
				}
				catch
				{
				}

				// throw exception with error context
				throw new ArgumentException(
				String.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", 
						objectName, xpath, Environment.NewLine, location),
						location);
			}
		}

		public String ToXml(String indent)
		{	StringBuilder sb = new StringBuilder();
			String nl = Environment.NewLine;

			sb.Append(indent).Append("<EventRouter").Append(nl);
			if (_EventLogName != "")
				sb.Append(indent).Append(" EventLogName='").Append(HNWebTools.EncodeAttributeValue(_EventLogName)).Append("'").Append(nl);
			// Only a level of 0 or more came from configuration, so the -1 marker stays out of the
			// output.
			if (_EventLogLevel > -1)
				sb.Append(indent).Append(" EventLogLevel='").Append(HNWebTools.EncodeAttributeValue((object)_EventLogLevel)).Append("'").Append(nl);
			sb.Append(indent).Append(" ServiceInterval='").Append(HNWebTools.EncodeAttributeValue((object)_ServiceInterval)).Append("'").Append(nl); 
			sb.Append(indent).Append(" QueueDirectory='").Append(HNWebTools.EncodeAttributeValue(_QueueDirectory)).Append("'").Append(nl); 
			sb.Append(indent).Append("/>").Append(nl);
				
			return sb.ToString();
		}
	}
}
