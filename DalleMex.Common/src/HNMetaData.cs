using System;
using System.Xml;

namespace DalleMex.Common
{
	/// <summary>
    /// Represents meta-data (structured key-value pairs) associated with a particular topic.
	/// This object is derived from a SQL resultset that contains field values for
    /// columns that implement a particular key and value: Name (varchar), SeqNum (integer), Type
    /// (varchar), Value (varchar).
	/// </summary>
	public class HNMetaData
	{
		/// <summary>
        /// The name to associate with a particular value
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("name")]
		public string Name;

		/// <summary>
		/// Variables with the same name are ordered in accordance with this number
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("seqnum")]
		public Int16 SeqNum;

		/// <summary>
		/// Index and Document metadata are usually interned into the same location, but specify a type 
		/// identifying their scope.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("type")]
		public string Type;

		/// <summary>
		/// (Internal) A single value associated with the meta-data name/value
		/// </summary>
		[System.Xml.Serialization.XmlText()]
		public string Value;

		/// <summary>
		/// Create an empty Meta-data instance; values may be populated through its public fields.
		/// </summary>
		public HNMetaData()
		{
		}

		/// <summary>
		/// Create a meta-data instance containing specific key-value pair along with support fields
		/// </summary>
		public HNMetaData(string mdName, Int16 mdSeqNum, string mdType, string mdValue)
		{
			this.Name = mdName;
			this.SeqNum = mdSeqNum;
			this.Type = mdType;
			this.Value = mdValue;
		}

		public void WriteXml(XmlTextWriter writer) 
		{
			// Writes the "seqNum" attribute that LoadFromXml reads. The XmlSerializer attributes
			// above use "seqnum" instead, so the two forms cannot read each other.
			writer.WriteStartElement("TopicInfo");
			writer.WriteAttributeString("name", this.Name);
			writer.WriteAttributeString("seqNum", this.SeqNum.ToString());
			writer.WriteAttributeString("type", this.Type);
			writer.WriteString(this.Value);
			writer.WriteEndElement();
		}

		/// <summary>
		/// The name, seqNum and type attributes must all be present, or .Value throws
		/// NullReferenceException.
		/// </summary>
		public static HNMetaData LoadFromXml(XmlNode metaDataNode) 
		{
			HNMetaData metaData = new HNMetaData();
			metaData.Name = metaDataNode.Attributes["name"].Value;
			// seqNum must fit in Int16, from -32768 to 32767, or Int16.Parse throws
			// OverflowException.
			metaData.SeqNum = Int16.Parse(metaDataNode.Attributes["seqNum"].Value);
			metaData.Type = metaDataNode.Attributes["type"].Value;
			// Value is taken as InnerText, so escaped characters are read back as the original
			// text.
			metaData.Value =  metaDataNode.InnerText;
			return metaData;
		}
	}
}
