namespace DalleMex.Conversion.Report.MultiText
{
    using System.Xml;

    /// <summary>Base of the WordML pieces that an HTML note is turned into.</summary>
    public abstract class HNAbstractElement
    {
        protected XmlNode node;

        public HNAbstractElement(XmlNode node)
        {
            this.node = node;
        }

        public virtual string ToDocumentXml()
        {
            return "";
        }

        /// <summary>The w:num entries this element needs in numbering.xml; none by default.</summary>
        public string ToNumeringXml()
        {
            return "";
        }
    }
}
