/*
 * Builds one report item from an XML node. It reads an optional Url attribute, fields keyed by
 * name from Fields/Field children, and attachments from Attachments/Attachment children in
 * document order.
 */
namespace DalleMex.Conversion.Report
{
    using System.Collections.Generic;
    using System.Xml;

    public class HNReportItem
    {
        public string Url;
        public Dictionary<string, HNReportItemField> Fields;
        public List<HNReportItemAttachment> Attachments;

        public HNReportItem(XmlNode itemNode)
        { 
            // A missing Url attribute leaves Url null.
            if(itemNode.Attributes["Url"] != null)
            {
                Url = itemNode.Attributes["Url"].Value;
            }

            Fields = new Dictionary<string, HNReportItemField>();
            // The path is relative to the item node; with no Fields element the dictionary stays
            // empty.
            XmlNodeList fieldNodes = itemNode.SelectNodes("Fields/Field");
            HNReportItemField reportItemField;
            for(int i = 0, count = fieldNodes.Count; i < count; i++)
            {
                reportItemField = new HNReportItemField(fieldNodes[i]);
                // Dictionary.Add throws on a repeated field name, so two Field nodes with the same
                // name make the whole item fail to load.
                Fields.Add(reportItemField.FieldName, reportItemField);
            }

            Attachments = new List<HNReportItemAttachment>();
            XmlNodeList attachmentNodes = itemNode.SelectNodes("Attachments/Attachment");
            for(int i = 0, count = attachmentNodes.Count; i < count; i++)
            {
                Attachments.Add(new HNReportItemAttachment(attachmentNodes[i]));
            }
        }
    }
}
