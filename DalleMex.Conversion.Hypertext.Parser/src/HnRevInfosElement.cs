namespace DalleMex.Conversion.Hypertext.Parser
{
    using System;
    using System.Xml;

    /// <summary>
    /// This class represents an Dallemex revInfos element
    /// </summary>
    public class HnRevInfosElement : HnElement, IHnParentElement
    {
        public const string ElementName = "revInfos";

        public override string TagName { get { return HnRevInfosElement.ElementName;} }

        /// <summary>
        /// Collection of HnRevInfoElement elements
        /// </summary>
        public HnRevInfoElementCollection List { get { return this.revInfoList;} set { this.revInfoList = value;} }

        protected HnRevInfoElementCollection revInfoList = new HnRevInfoElementCollection();

        public HnRevInfosElement() {}
        internal HnRevInfosElement(HnRevInfosElement hnElement) 
        {
            // This constructor shares the source's list instead of copying it. Clone replaces that
            // list right after, so the clone never shares the source's list.
            this.revInfoList = hnElement.revInfoList;
        }

        internal override HnNode Clone(bool deep)
        {
            HnRevInfosElement clone = new HnRevInfosElement(this);
            // Without a deep copy the clone keeps an empty list. With a deep copy each child is
            // cloned in index order. Clones with an id already present are dropped by Add.
            clone.revInfoList = new HnRevInfoElementCollection();
            if (deep)
            {
                for (int i=0, j=this.revInfoList.Count; i<j; i++) clone.revInfoList.Add((HnRevInfoElement)this.revInfoList[i].Clone(deep));
            }             
            return clone;
        }

        /// <summary>
        /// Converts the actual element node to Dallemex XML representation
        /// </summary>
        /// <param name="indent">Contains initial indentation for readable HnXml</param>
        /// <returns>A string containing the HnXml of the element</returns>
        public override string ToHnXml(string indent)
        {
            if (this.Ignore) return "";
            // An empty list writes nothing, so no empty revInfos element is produced.
            if (this.revInfoList.Count < 1) return "";
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            buffer.Append(indent).Append("<").Append(this.FullQualifiedTagName).Append(">").Append(Environment.NewLine);
            buffer.Append(this.revInfoList.ToHnXml(indent + " "));
            buffer.Append(indent).Append("</").Append(this.FullQualifiedTagName).Append(">").Append(Environment.NewLine);
            return buffer.ToString();
        }

        
        /// <summary>
        /// Load does nothing
        /// </summary>
        internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
        {
        }

        // IHnParentElement implementation

        /// <summary>
		/// Returns an array containing all child node elements
		/// </summary>
		public HnNode[] Children
		{
			get { return this.revInfoList.AllRevInfos; }
			set 
			{
			    // The list is cleared before the cast. A null array throws before anything is
			    // added, and an item of another type throws part way, leaving only the items
			    // before it.
			    this.revInfoList.Clear();
			    for (int i=0, j=value.Length; i<j; i++) this.revInfoList.Add((HnRevInfoElement)value[i]);
			}
		}
		
		public void RemoveChild(HnNode childNode)
		{
		    // Nodes of any other type are ignored without an error.
		    if (childNode is HnRevInfoElement) this.revInfoList.Remove((HnRevInfoElement)childNode);
		}
    }
}
