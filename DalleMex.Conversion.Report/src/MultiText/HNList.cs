/*
 * Turns an HTML ul or ol node into WordprocessingML list paragraphs. Each li child becomes an
 * HNListItem tied to numId, and other children are ignored. ToNumeringXml emits the w:num entry
 * that links numId to an abstract numbering definition.
 */
namespace DalleMex.Conversion.Report.MultiText
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;

    public class HNList : HNAbstractElement
    {
        int abstractNumId;
        int numId;
        List<HNListItem> items;

        public HNList(XmlNode node, int abstractNumId, int numId)
            : base(node)
        {
            items = new List<HNListItem>();
            this.abstractNumId = abstractNumId;
            this.numId = numId;
            bool isFirstItem = true;

            // An ordered list uses the abstract definition after the one passed in. If 3 is
            // passed, an ol refers to 4 and a ul to 3.
            if(String.Equals(node.LocalName, "ol", StringComparison.CurrentCultureIgnoreCase))
            {
                this.abstractNumId++;
            }

            XmlNodeList childNodes = node.ChildNodes;
            if(childNodes != null)
            {
                for(int i = 0, count = childNodes.Count; i < count; i++)
                {
                    switch(childNodes[i].LocalName)
                    {
                        case "li":
                            // Every item gets the numId given to the constructor; only the first
                            // li is flagged as the first item.
                            items.Add(new HNListItem(childNodes[i], numId, isFirstItem));
                            isFirstItem = false;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Declared with new, so it hides the base member. A call made through an HNAbstractElement
        /// reference reaches the base version, not this one.
        /// </summary>
        new public string ToNumeringXml()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<w:num w:numId=\"{0}\"><w:abstractNumId w:val=\"{1}\" /></w:num>", numId, abstractNumId);
            return sb.ToString();
        }

        /// <summary>
        /// The list adds no wrapper of its own; its XML is just its items' paragraphs in order.
        /// </summary>
        public override string ToDocumentXml()
        {
            StringBuilder sb = new StringBuilder();
            for(int i = 0, count = items.Count; i < count; i++)
            {
                sb.Append(items[i].ToDocumentXml());
            }
            return sb.ToString();
        }
    }
}
