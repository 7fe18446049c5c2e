/*
 * Turns one list item node into one Word paragraph. The paragraph uses the DalleMexWebList style
 * and numbering level 0 of numId. Each child node becomes an HNRun that starts with no parent
 * formatting.
 */
namespace DalleMex.Conversion.Report.MultiText
{
    using DalleMex.Common.Transformation;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;

    public class HNListItem : HNAbstractElement
    {
        bool isFirstItem;
        List<HNRun> runs;
        int numId = 1;

        public HNListItem(XmlNode node, int numId, bool isFirstItem) : base(node)
        {
            this.numId = numId;
            this.isFirstItem = isFirstItem;
            runs = new List<HNRun>();
            XmlNodeList childNodes = node.ChildNodes;
            if(childNodes != null)
            {
                for(int i = 0, count = childNodes.Count; i < count; i++)
                {
                    // Passing null means runs inside a list item start from default formatting.
                    runs.Add(new HNRun(childNodes[i], null));
                }
            }
        }

        public override string ToDocumentXml()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<w:p>");
            sb.Append("<w:pPr>");
            sb.Append("<w:pStyle w:val=\"DalleMexWebList\" />");
            sb.Append("<w:numPr>");
            // Every item sits at level 0 of numbering instance numId.
            sb.AppendFormat("<w:ilvl w:val=\"0\" /><w:numId w:val=\"{0}\" />", numId);
            sb.Append("</w:numPr>");
            sb.Append("</w:pPr>");

            for(int i = 0, count = runs.Count; i < count; i++)
            {
                sb.Append(runs[i].ToDocumentXml());
            }
            sb.Append("</w:p>");
            return sb.ToString();
        }
    }
}
