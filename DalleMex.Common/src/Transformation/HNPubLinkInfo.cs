/*
 * Carries one publishing link record for a document and round-trips it through a TopicInfo XML
 * element, one attribute per field. WriteXml emits every field and LoadFromXml reads them back by
 * the same attribute names, so a renamed or added field must be changed in both methods.
 */
using System;
using System.Xml;
using System.Data.SqlClient;

namespace DalleMex.Common.Transformation
{
    public class HNPubLinkInfo
    {
        /// <summary>
        /// Only DocUnid starts as an empty string; the other string fields start null.
        /// </summary>
        public string DocUnid = "";
        public string Publisher;
        public int SeqNum;
        public string LinkType;
        public string LinkConfigtype;
        public string LinkHandler;
        public string Param1;
        public string Param2;
        public string Param3;
        public string Param4;
        public string Href;

        public HNPubLinkInfo()
        {
        }

        /// <summary>
        /// Assigns each argument to the same-named field with no checks, so nulls are kept.
        /// </summary>
        public HNPubLinkInfo(
            string docUnid,
            string publisher,
            int seqNum,
            string linkType,
            string linkConfigtype,
            string linkHandler,
            string param1,
            string param2,
            string param3,
            string param4,
            string href)
        {
            this.DocUnid = docUnid;
            this.Publisher = publisher;
            this.SeqNum = seqNum;
            this.LinkType = linkType;
            this.LinkConfigtype = linkConfigtype;
            this.LinkHandler = linkHandler;
            this.Param1 = param1;
            this.Param2 = param2;
            this.Param3 = param3;
            this.Param4 = param4;
            this.Href = href;
        }

        public void WriteXml(XmlTextWriter writer)
        {
            // HNMetaData.WriteXml also writes TopicInfo elements, so a reader mixing both kinds
            // has to tell them apart by their attributes; LoadFromXml does not check the element
            // name.
            writer.WriteStartElement("TopicInfo");
            writer.WriteAttributeString("docUnid", this.DocUnid);
            writer.WriteAttributeString("publisher", this.Publisher);
            writer.WriteAttributeString("seqNum", this.SeqNum.ToString());
            writer.WriteAttributeString("linkType", this.LinkType);
            writer.WriteAttributeString("linkConfigtype", this.LinkConfigtype);
            writer.WriteAttributeString("linkHandler", this.LinkHandler);
            writer.WriteAttributeString("param1", this.Param1);
            writer.WriteAttributeString("param2", this.Param2);
            writer.WriteAttributeString("param3", this.Param3);
            writer.WriteAttributeString("param4", this.Param4);
            writer.WriteAttributeString("href", this.Href);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Every attribute must be present on the node, because each lookup reads Value directly;
        /// no attribute is optional here.
        /// </summary>
        public static HNPubLinkInfo LoadFromXml(XmlNode pubLinkInfoNode)
        {
            HNPubLinkInfo pubLinkInfo = new HNPubLinkInfo();
            pubLinkInfo.DocUnid = pubLinkInfoNode.Attributes["docUnid"].Value;
            pubLinkInfo.Publisher = pubLinkInfoNode.Attributes["publisher"].Value;
            // SeqNum is written with ToString and parsed with Int32.Parse, both using the current
            // culture, so 42 round-trips as "42"; non-numeric text throws a FormatException.
            pubLinkInfo.SeqNum = Int32.Parse(pubLinkInfoNode.Attributes["seqNum"].Value);
            pubLinkInfo.LinkType = pubLinkInfoNode.Attributes["linkType"].Value;
            pubLinkInfo.LinkConfigtype = pubLinkInfoNode.Attributes["linkConfigtype"].Value;
            pubLinkInfo.LinkHandler = pubLinkInfoNode.Attributes["linkHandler"].Value;
            pubLinkInfo.Param1 = pubLinkInfoNode.Attributes["param1"].Value;
            pubLinkInfo.Param2 = pubLinkInfoNode.Attributes["param2"].Value;
            pubLinkInfo.Param3 = pubLinkInfoNode.Attributes["param3"].Value;
            pubLinkInfo.Param4 = pubLinkInfoNode.Attributes["param4"].Value;
            pubLinkInfo.Href = pubLinkInfoNode.Attributes["href"].Value;

            return pubLinkInfo;
        }
    }
}
