/*
 * Reads the optional File and Trace attributes of an instrumentation XML element, keeping the
 * empty-string and false defaults when either attribute is absent, and turns any failure while
 * reading into an ArgumentException.
 */
using System;

namespace DalleMex.Common.Configuration.PublishingServer
{
	public class HNInstrumentation
	{
		string file = "";
		bool isTracingEnabled = false;

        public string File { get { return this.file; } set { this.file = value; } }
        public bool IsTracingEnabled { get { return this.isTracingEnabled; } set { this.isTracingEnabled = value; } }

		public HNInstrumentation( System.Xml.XmlNode node )
		{
			string configName = "instrumentation";
			string attrName = "";
			
			try
			{
				attrName = "@File";
				if ( node.Attributes["File"]!=null )
					this.file = node.Attributes["File"].Value;

				attrName = "@Trace";
				if ( node.Attributes["Trace"]!=null )
					this.isTracingEnabled = ( node.Attributes["Trace"].Value.ToLower()=="true" );
			}
			catch
			{
				string xpath = "";
				try
				{
					// Walks up to the root and prepends each element name, so an element nested as
					// <config><server><instrumentation> yields "/config/server/instrumentation";
					// non-element nodes such as the document node are skipped.
					for ( System.Xml.XmlNode nd = node; nd != null; nd = nd.ParentNode )
						if ( nd.NodeType==System.Xml.XmlNodeType.Element )
							xpath = "/" + nd.Name + xpath;
				}
				catch {}
				string message = string.Format( "Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", configName, attrName, System.Environment.NewLine, xpath );
				throw new ArgumentException( message, xpath );
			}
		}
	}
}
