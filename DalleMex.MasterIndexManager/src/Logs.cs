/*
 * Collects log entries and renders them as XML: each Log builds a small <LogEntry> document
 * holding one <Log> element whose attributes are its fields, and Logs copies every entry's <Log>
 * element into one <Logs> document. Both documents are built on first access to Xml and cached, so
 * entries added or fields changed afterwards do not show in the XML.
 */
using System;
using System.Collections;
using System.Xml;

namespace DalleMex.MasterIndexManager
{	
	public class Logs : ArrayList
	{
		private XmlDocument _xml = null;

		public Logs() : base()
		{}

		/// <summary>
		/// Hides ArrayList's indexer with a read-only typed one; an item that is not a Log throws
		/// InvalidCastException here or in the Xml loop.
		/// </summary>
		new public Log this [ int index ]
		{
			get
			{
				return (Log)base[index];
			}
		}
		
		public XmlDocument Xml
		{
			get
			{
				if(_xml == null)
				{
					_xml = new XmlDocument();
					_xml.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><Logs></Logs>");	
					foreach(Log l in this)
					{
						XmlNode result = _xml.ImportNode(l.Xml.DocumentElement.FirstChild,true);
						_xml.DocumentElement.AppendChild(result);
					}
				}
				return _xml;
			}
		}
	}

	public class Log
	{
		private XmlDocument _xml = null;

		public string  PublicationDate = "";
		public string PublicationAction = "";
		public string  Audience = "";
		public string  Effective = "";
		public string  Date = "";
		public int Type = -1;
		public string Info = "";
		public int Number = -1;

		public XmlDocument Xml
		{
			get
			{
				if(_xml == null)
				{
					_xml = new XmlDocument();
					string docStr="<?xml version=\"1.0\" encoding=\"utf-8\" ?><LogEntry/>";
					_xml.LoadXml(docStr);

					XmlElement logDoc = _xml.CreateElement("Log");
					logDoc.SetAttribute("PublicationDate",PublicationDate);
					logDoc.SetAttribute("PublicationAction",PublicationAction);
					logDoc.SetAttribute("Audience",Audience);
					logDoc.SetAttribute("Effective",Effective);
					logDoc.SetAttribute("Date",Date);
					logDoc.SetAttribute("Type",Type.ToString());
					logDoc.SetAttribute("Info",Info);
					logDoc.SetAttribute("Number",Number.ToString());
                    
					_xml.DocumentElement.AppendChild(logDoc);	
				}
				return _xml;
			}
		}

	}
}
