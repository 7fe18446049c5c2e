/*
 * Models a table style for writing Dallemex XML: it holds a nested attribute collection and a
 * collection of cell styles, and Load leaves the element unchanged. The attribute collection fixes
 * type to "table" and stores the style id given at construction. ToHnXml renders the cell styles
 * first and uses that text to choose between a self-closing tag and an opening and closing pair.
 */
namespace DalleMex.Conversion.Hypertext.Parser
{
	using System;
	using System.Text;
    using System.Xml;
	using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

	/// <summary>
	/// This class represents a DalleMex HnTableStyleElement element
	/// </summary>
	public class HnTableStyleElement : HnStyleElement
	{
        // Inner class Attribute Collection
        #region HnTableStyleElementAttributeCollection		
		/// <summary>
		/// A collection of a DalleMex HnTableStyleElement element's defined attributes.
		/// Contains all attributes and their UsageTypes
		/// </summary>
        public class HnTableStyleElementAttributes : HnTableAttributeCollection
        {
            /// <summary>
            /// Each property reaches its attribute by the same key string registered in the
            /// constructor below, such as "Name" with a capital N, so the two must be changed
            /// together.
            /// </summary>
            public string StyleId 
            { 
                get{ return (this["styleId"].Value);}
                set { this["styleId"].Value = value; }
            }

            public string Name 
            { 
                get{ return (this["Name"].Value);}
                set { this["Name"].Value = value; }
            }

            public string DisplayName 
            { 
                get{ return (this["displayName"].Value);}
                set { this["displayName"].Value = value; }
            }


            public HnTableStyleElementAttributes(string styleId)
            {
                // Type is fixed to "table" and styleId is filled from the argument, while Name and
                // displayName are optional and start without a value.
                HnAttribute[] attributes = 
                {
								 new HnAttribute("type", "table", HnAttributeUsageTypes.Required)
                    ,new HnAttribute("styleId", styleId, HnAttributeUsageTypes.Required)
                    ,new HnAttribute("Name", HnAttributeUsageTypes.Optional)
                    ,new HnAttribute("displayName", HnAttributeUsageTypes.Optional)
                };
                // Inserting at position 0 puts these four ahead of any attributes the collection
                // already holds from its base.
                this.Insert(0, attributes);
            }
        }
        #endregion

		// Class fields
		protected HnTableStyleElementAttributes attributes;

		// Class properties
		public HnTableStyleElementAttributes Attributes { get{return attributes;} set{attributes = value;} }
		public override HnStyleTypes StyleType { get{ return HnStyleTypes.Table;}}
		public HnTableCellStyleElementCollection CellStyles { get{return cellStyles;} set{cellStyles = value;}}
		protected HnTableCellStyleElementCollection cellStyles = new HnTableCellStyleElementCollection();

		// Class constructor
		public HnTableStyleElement(string styleId): base(styleId)
		{
            this.attributes = new HnTableStyleElementAttributes(styleId);
		}

		
		internal override HnNode Clone(bool deep)
		{
		    return null;
        }
		
        /// <summary>
        /// Converts the actual element node to Dallemex XML representation
        /// </summary>
        /// <param name="indent">Contains initial indentation for readable HnXml</param>
        /// <returns>A string containing the HnXml of the element</returns>
        public override string ToHnXml(string indent)
        {
            if (this.Ignore) return "";
            // Cell styles are rendered first, one space deeper, because their text decides the tag
            // form below.
            string sCellStyles = cellStyles.ToHnXml(indent + " ");
            StringBuilder buffer = new StringBuilder();
            buffer.Append(indent).Append("<").Append(this.FullQualifiedTagName);
            buffer.Append(this.attributes.ToHnXml());
            // With no cell style output the element closes itself, e.g. indent "" gives the tag
            // name, the attributes and " />" then a newline; otherwise the cell styles sit between
            // an opening and a closing tag at the original indent.
            if (sCellStyles == "")
            {
                buffer.Append(" />").Append(Environment.NewLine);
            }
            else
            {
                buffer.Append(">").Append(Environment.NewLine);
                buffer.Append(sCellStyles);
                buffer.Append(indent).Append("</").Append(this.FullQualifiedTagName).Append(">").Append(Environment.NewLine);
            }
            return buffer.ToString();
        }		
		
        /// <summary>
        /// Load does nothing
        /// </summary>
        internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
        {
        }		
	}

}
