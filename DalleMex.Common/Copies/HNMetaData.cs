/*
 * One metadata entry that XmlSerializer maps to an element with name, seqnum and type attributes,
 * with the value as its text content.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace DalleMex.Common
{
	public class HNMetaData
	{
		[XmlAttribute("name")]
		public String Name;

		[XmlAttribute("seqnum")]
		public short SeqNum;

		[XmlAttribute("type")]
		public String Type;

		[XmlText]
		public String Value;

		public HNMetaData()
		{
		}

		public HNMetaData(String mdName, short mdSeqNum, String mdType, String mdValue)
		{
			Name = mdName;
			SeqNum = mdSeqNum;
			Type = mdType;
			Value = mdValue;
		}
	}
}
