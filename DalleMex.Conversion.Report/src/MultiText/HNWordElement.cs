namespace DalleMex.Conversion.Report.MultiText
{
    /// <summary>A fixed piece of WordML, such as &lt;w:br/&gt;.</summary>
    public class HNWordElement : HNAbstractElement
    {
        string documentXml;

        public HNWordElement(string documentXml) : base(null)
        {
            this.documentXml = documentXml;
        }

        public override string ToDocumentXml()
        {
            return documentXml;
        }
    }
}
