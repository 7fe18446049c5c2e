/*
 * Reads one attachment node: its Name attribute, a URL made by appending that name to the parent
 * node's Url attribute, and the node's inner text decoded from Base64.
 */
namespace DalleMex.Conversion.Report
{
    using System;
    using System.Xml;

    public class HNReportItemAttachment
    {
        public string AttachmentName;
        public string AttachmentUrl;
        public byte[] AttachmentData;

        public HNReportItemAttachment(XmlNode attachmentNode)
        {
            AttachmentName = attachmentNode.Attributes["Name"].Value;
            // The parent here is the Attachments element, so its Url attribute is the prefix; if
            // that attribute is missing, this line throws.
            AttachmentUrl  = attachmentNode.ParentNode.Attributes["Url"].Value + AttachmentName;            
            AttachmentData = Convert.FromBase64String(attachmentNode.InnerXml);
        }
    }
}
