/*
 * Reads a master index XML element into three settings: Connection is required, while
 * RequestsToProcessView and HttpUrl are optional and keep their field defaults when absent. A
 * failure while reading becomes an ArgumentException whose message names the attribute being read
 * and the element's path.
 */
using System;

namespace DalleMex.Common.Configuration.PublishingServer
{
	public class HNMasterIndex
	{
        string _Connection = "";
        string _RequestsToProcessView = "MI_REQUEST_TO_PROCESS_VIEW";
		string _HttpUrl = "";

        public string Connection { get { return this._Connection; } set { this._Connection = value; } }
        public string RequestsToProcessView { get { return this._RequestsToProcessView; } set { this._RequestsToProcessView = value; } }
        public string HttpUrl { get { return this._HttpUrl; } set { this._HttpUrl = value; } }

        public HNMasterIndex( System.Xml.XmlNode node )
        {
			string configName = "master index";
			string attrName = "";
			
			try
			{
				attrName = "@Connection";
				// There is no null check here, so a missing Connection attribute throws inside the
				// try and is reported as an error for @Connection.
				this._Connection = node.Attributes["Connection"].Value;

				attrName = "@RequestsToProcessView";
				if ( node.Attributes["RequestsToProcessView"]!=null )
					this._RequestsToProcessView = node.Attributes["RequestsToProcessView"].Value;

                attrName = "@HttpUrl";
                if (node.Attributes["HttpUrl"] != null)
                    this._HttpUrl = node.Attributes["HttpUrl"].Value;
			}
			catch
			{
				string xpath = "";
				try
				{
					for ( System.Xml.XmlNode nd = node; nd != null; nd = nd.ParentNode )
						if ( nd.NodeType==System.Xml.XmlNodeType.Element )
							xpath = "/" + nd.Name + xpath;
				}
				catch {}
				string message = string.Format( "Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", configName, attrName, System.Environment.NewLine, xpath );
				// The element path also becomes the exception's parameter name.
				throw new ArgumentException( message, xpath );
			}
        }
	}
}
