using System.Xml;
using System.Web;
using System.Resources;

using log4net;

using ICSharpCode.SharpZipLib.Zip;

using DalleMex.Schema.Model;


namespace DalleMex.Common
{
    ///// <summary>
    ///// Publication Info used in the DalleMexSearch
    ///// </summary>
    public class HNPubInfo
    {
        ///// <summary>
        ///// the Lotus Notes UNID
        ///// </summary>
        public string DocUnid = "";
        ///// <summary>
        ///// the heading of a topic
        ///// </summary>
        public string DocHeading = "";
        ///// <summary>
        ///// TopicType
        ///// </summary>
        public string TopicType = "Source";
        ///// <summary>
        ///// the heading of the Format
        ///// </summary>
        public string FormatName = "Source";
        ///// <summary>
        ///// Heading of hte SorterHeading (for example) 10 mhz
        ///// </summary>
        public int DocSorterHeading = int.MaxValue;
        ///// <summary>
        ///// the topic number
        ///// </summary>
        public string DocNumber = "";


        ///// <summary>
        ///// Constructor
        ///// </summary>
        public HNPubInfo()
        {
        }

        ///// <summary>
        ///// Constructor with parameters
        ///// </summary>
        ///// <param name="docUnid">DocUnid</param>
        ///// <param name="docHeading">DocHeading</param>
        ///// <param name="topicType">TopicType</param>
        ///// <param name="formatName">FormatName</param>
        ///// <param name="docSorterHeading">DocSorterHeading</param>
        ///// <param name="docNumber">DocNumber</param>
        public HNPubInfo(string docUnid, string docHeading, string topicType, string formatName, int docSorterHeading, string docNumber)
        {
            DocUnid = docUnid;
            DocHeading = docHeading;
            TopicType = topicType;
            FormatName = formatName;
            DocSorterHeading = docSorterHeading;
            DocNumber = docNumber;
        }

        ///// <summary>
        ///// Write Xml to a textwriter
        ///// </summary>
        ///// <param name="writer">the XmlTextWriter</param>
        public void WriteXml(XmlTextWriter writer)
        {
            // The attribute names here must match those read in LoadFromXml, or a written PubInfo
            // can no longer be loaded.
            writer.WriteStartElement("PubInfo");
            writer.WriteAttributeString("docUnid", DocUnid);
            writer.WriteAttributeString("docHeading", DocHeading);
            writer.WriteAttributeString("topicType", TopicType);
            writer.WriteAttributeString("formatName", FormatName);
            // Written as decimal text. int.MaxValue is the default when no sorter heading was
            // given.
            writer.WriteAttributeString("docSorterHeading", DocSorterHeading.ToString());
            writer.WriteAttributeString("docNumber", DocNumber);

            writer.WriteEndElement();    
        }

        ///// <summary>
        ///// Load the pubinfo from an XmlNode ("PubInfo")
        ///// </summary>
        ///// <param name="pubInfoNode">the pubinfo node</param>
        ///// <returns>the pub info instance</returns>
        public static HNPubInfo LoadFromXml(XmlNode pubInfoNode)
        {
            HNPubInfo pubInfo = new HNPubInfo();
            pubInfo.DocUnid =       pubInfoNode.Attributes["docUnid"].Value;
            pubInfo.DocHeading =    pubInfoNode.Attributes["docHeading"].Value;
            pubInfo.TopicType =     pubInfoNode.Attributes["topicType"].Value;
            pubInfo.FormatName =    pubInfoNode.Attributes["formatName"].Value;
            pubInfo.DocSorterHeading = int.Parse(pubInfoNode.Attributes["docSorterHeading"].Value);
            pubInfo.DocNumber =     pubInfoNode.Attributes["docNumber"].Value;

            return (pubInfo);
        }
    }
}
