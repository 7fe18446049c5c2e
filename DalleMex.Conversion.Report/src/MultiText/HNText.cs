namespace DalleMex.Conversion.Report.MultiText
{
    using System.Security;
    using System.Xml;

    /// <summary>An HTML text node as a w:t element, its spaces kept.</summary>
    public class HNText : HNAbstractElement
    {
        public HNText(XmlNode node) : base(node)
        {
        }

        public override string ToDocumentXml()
        {
            return string.Format("<w:t xml:space=\"preserve\">{0}</w:t>", SecurityElement.Escape(node.Value));
        }
    }
}
