namespace DalleMex.Conversion.Report
{
    using System.Xml;

    /// <summary>One field of a report item: &lt;Field Name Type&gt;value&lt;/Field&gt;. Type "Note" holds HTML.</summary>
    public class HNReportItemField
    {
        public string FieldName;
        public string FieldValue;
        public string FieldType;

        public HNReportItemField(XmlNode fieldNode)
        {
            FieldName = fieldNode.Attributes["Name"].Value;
            FieldType = fieldNode.Attributes["Type"] != null ? fieldNode.Attributes["Type"].Value : "";
            FieldValue = fieldNode.InnerText;
        }
    }
}
