/*
 * Holds a topic's five style collections (character, paragraph, list, table and table-cell styles)
 * and writes them as one element with those collections inside it. ToHnXml writes the collections
 * in the order character, paragraph, list, table, table cell. Children flattens them in that same
 * order, so the flat array matches the written order. RemoveChild sends a node to the collection
 * that matches its runtime type.
 */
using System;
using System.Xml;
using System.Text;

namespace DalleMex.Conversion.Hypertext.Parser
{
    /// <summary>
    /// Represents the style element in the HnDocument.
    /// </summary>
    public class HnStylesElement : HnElement, IHnParentElement
    {
        /// <summary>
        /// Returned by TagName as this node's local element name.
        /// </summary>
        public const string ElementName = "styles";

        public override string TagName
        {
            get { return ElementName; }
        }

        public HnStylesElement() : base() { }

        /// <summary>
        /// Each collection starts empty and can be replaced through its setter. Clear, ToHnXml,
        /// Children and RemoveChild all read the field when they run, so a replacement collection
        /// is used from then on.
        /// </summary>
        protected HnCharacterStyleElementCollection characterStyles = new HnCharacterStyleElementCollection();
        public HnCharacterStyleElementCollection CharacterStyles
        {
            get { return characterStyles; }
            set { characterStyles = value; }
        }

        protected HnParagraphStyleElementCollection paragraphStyles = new HnParagraphStyleElementCollection();

        public HnParagraphStyleElementCollection ParagraphStyles
        {
            get { return paragraphStyles; }
            set { paragraphStyles = value; }
        }

        protected HnListStyleElementCollection listStyles = new HnListStyleElementCollection();

        public HnListStyleElementCollection ListStyles
        {
            get { return listStyles; }
            set { listStyles = value; }
        }

        protected HnTableStyleElementCollection tableStyles = new HnTableStyleElementCollection();

        public HnTableStyleElementCollection TableStyles
        {
            get { return tableStyles; }
            set { tableStyles = value; }
        }

        protected HnTableCellStyleElementCollection tableCellStyles = new HnTableCellStyleElementCollection();

        public HnTableCellStyleElementCollection TableCellStyles
        {
            get { return tableCellStyles; }
            set { tableCellStyles = value; }
        }

        internal override HnNode Clone(bool deep)
        {
            return null;
        }

        /// <summary>
        /// Empties all five collections but keeps the element itself. Unless Ignore is set, ToHnXml
        /// still writes an empty open and close tag pair afterwards.
        /// </summary>
        public void Clear()
        {
            this.characterStyles.Clear();
            this.paragraphStyles.Clear();
            this.listStyles.Clear();
            this.tableCellStyles.Clear();
            this.tableStyles.Clear();
        }

        public override string ToHnXml(string indent)
        {
            // An ignored element writes nothing, not even an empty tag pair.
            if (this.Ignore) return "";

            // Children are indented one space deeper than this element: an indent of two spaces
            // gives three spaces for each collection.
            string myIndent = indent + " ";
            StringBuilder ret = new StringBuilder();
            ret.Append(indent).Append("<").Append(FullQualifiedTagName).Append(">").Append(Environment.NewLine);
            ret.Append(characterStyles.ToHnXml(myIndent));
            ret.Append(paragraphStyles.ToHnXml(myIndent));
            ret.Append(listStyles.ToHnXml(myIndent));
            ret.Append(tableStyles.ToHnXml(myIndent));
            ret.Append(tableCellStyles.ToHnXml(myIndent));        
            ret.Append(indent).Append("</").Append(FullQualifiedTagName).Append(">").Append(Environment.NewLine);
            return ret.ToString();
        }

        internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
        {
        }

        #region IHnParentNode Members

        public HnNode[] Children
        {
            get
            {
                // Sums the sizes first, then copies each part in at a running offset. Example: 2
                // character styles, 3 paragraph styles and no others give an array of 5, with the
                // paragraph styles at indexes 2 to 4.
                HnNode[] chSty = characterStyles.AllStyles;
                HnNode[] paStyle = paragraphStyles.AllStyles;
                HnNode[] liStyle = listStyles.AllStyles;
                HnNode[] taStyle = tableStyles.AllStyles;
                HnNode[] tcStyle = tableCellStyles.AllStyles;

                int i = chSty.Length +
                        paStyle.Length +
                        liStyle.Length +
                        taStyle.Length +
                        tcStyle.Length;

                HnNode[] ret = new HnNode[i];

                i = 0;
                chSty.CopyTo(ret, i);
                i += chSty.Length;

                paStyle.CopyTo(ret, i);
                i += paStyle.Length;

                liStyle.CopyTo(ret, i);
                i += liStyle.Length;

                taStyle.CopyTo(ret, i);
                i += taStyle.Length;

                tcStyle.CopyTo(ret, i);
                return ret;
            }
            set
            {
            }
        }

        public void RemoveChild(HnNode childNode)
        {
            // The runtime type picks the collection; a node of any other type matches no branch
            // and is ignored.
            if (childNode is HnCharacterStyleElement) characterStyles.Remove((HnCharacterStyleElement)childNode);
            else if (childNode is HnParagraphStyleElement) paragraphStyles.Remove((HnParagraphStyleElement)childNode);
            else if (childNode is HnListStyleElement) listStyles.Remove((HnListStyleElement)childNode);
            else if (childNode is HnTableStyleElement) tableStyles.Remove((HnTableStyleElement)childNode);
            else if (childNode is HnTableCellStyleElement) tableCellStyles.Remove((HnTableCellStyleElement)childNode);
        }

        #endregion
    }
}
