using System;
using System.Xml;
using System.Xml.Serialization; 

namespace DalleMex.Common.Configuration.PublishingServer
{
	/// <summary>
	/// The master-index object identifies a distributed data source that accepts meta-data registration
	/// for a particular distributed topic store.
	/// </summary>
	public class HNMasterIndex
	{
		#region Accessors

		/// <summary>
		/// Gets or sets the Connection of the HNMasterIndex
		/// </summary>
		public string Connection
		{
			get { return _Connection; }
			set { _Connection = value;}
		}

		/// <summary>
		/// Gets or sets the RequestsToProcessView of the HNMasterIndex
		/// </summary>
		public string RequestsToProcessView
		{
			get { return _RequestsToProcessView; }
			set { _RequestsToProcessView = value;}
		}
		/// <summary>
		/// Gets or sets the http url of the HNMasterIndex
		/// </summary>
		public string HttpUrl
		{
			get { return _HttpUrl; }
			set { _HttpUrl = value;}
		}
		#endregion

		#region Fields

		/// <summary>
		/// _Connection - database connection string.
		/// </summary>
		private string _Connection = "";
		private string _RequestsToProcessView = "MI_REQUEST_TO_PROCESS_VIEW";
		/// <summary>
		/// The HTTP url of the master index
		/// </summary>
		private string _HttpUrl = "";
		#endregion

		/// <summary>
		/// Constructs the class using the specified node
		/// </summary>
		/// <param name="node">The xml node to construct the object from</param>
		public HNMasterIndex(XmlNode node)
		{
			string sectionName = "master index";
			// attributeName tracks the attribute being read, so the exception below names the one
			// that failed.
			string attributeName = "";

			try
			{
				attributeName = "@Connection";
				// Connection is required, and a missing attribute throws here and is reported.
				// RequestsToProcessView and HttpUrl are optional and keep their field defaults
				// when absent.
				_Connection = node.Attributes["Connection"].Value;
				attributeName = "@RequestsToProcessView";
				if (node.Attributes["RequestsToProcessView"] != null)
				{
					_RequestsToProcessView = node.Attributes["RequestsToProcessView"].Value;
				}
				attributeName = "@HttpUrl";
				if (node.Attributes["HttpUrl"] != null)
				{
					_HttpUrl = node.Attributes["HttpUrl"].Value;
				}
			}
			catch
			{
				// Builds the element path from this node up to the root, for example "/a/b" for
				// element b under a, so the message shows where the setting sits.
				string nodePath = "";
				// Building the path must not hide the configuration error, so any failure here
				// only leaves the path partial.
				try
				{
					XmlNode xmlNode = node;
					while (xmlNode != null)
					{
						if (xmlNode.NodeType == XmlNodeType.Element)
						{
							nodePath = "/" + xmlNode.Name + nodePath;
						}
						xmlNode = xmlNode.ParentNode;
					}
				}
				catch { }
				throw new ArgumentException(string.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", sectionName, attributeName,
					Environment.NewLine, nodePath), nodePath);
			}
		}
	}
}
