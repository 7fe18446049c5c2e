namespace DalleMex.Conversion.Hypertext.Parser
{
    using System;
    using System.Text;
    using System.Xml;
    using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

	/// <summary>
	/// This class defines the attributes of an Dallemex Comment.
	/// It takes an Id, position (inline, block, left, right), and an index number.
	/// Only used for creation of a Document, not for parsing purposes
	/// </summary>
	public class HnCommentElement : HnElement
	{
        // Inner class Attribute Collection
        #region HnAttributeCollection
        /// <summary>
        /// A collection of all attributes of an Dallemex Comment.
        /// Contains all attributes and their UsageTypes
        /// </summary>
        public class HnCommentElementAttributes : HnAttributeCollection
        {
            public string Id
            {
                get{ return (this["id"].Value); }
                set { this["id"].Value = value; }
            }

            public string Position
            {
                get{ return (this["pos"].Value); }
                set { this["pos"].Value = value; }
            }

            public string Index
            {
                get { return (this["index"].Value); }
                set { this["index"].Value = value; }
            }

            /// <summary>
            /// This constructor leaves every value empty and is used only by the copy constructor,
            /// which fills them in.
            /// </summary>
            internal HnCommentElementAttributes(): base()
            {
                this.Add(new HnAttribute("id", HnAttributeUsageTypes.Required));
                this.Add(new HnAttribute("pos", HnAttributeUsageTypes.Required));
                this.Add(new HnAttribute("index", HnAttributeUsageTypes.Optional));
            }

            public HnCommentElementAttributes(string id, string pos)
            {
                this.Add(new HnAttribute("id", id, HnAttributeUsageTypes.Required));
                this.Add(new HnAttribute("pos", pos, HnAttributeUsageTypes.Required));
                this.Add(new HnAttribute("index", HnAttributeUsageTypes.Optional));
            }
        }
        #endregion

		// Class constant
		public const string ElementName = "comment";

		// Class fields
		protected HnCommentElementAttributes attributes;

		// Class properties
		public override string TagName { get{ return HnCommentElement.ElementName;} }
		public HnCommentElementAttributes Attributes { get{return attributes;} set{attributes = value;} }

		public HnCommentElement(string id, HnPositionTypes position, int index)
		{
		    // The position is written as its enum member name in lower case. The index is written
		    // in decimal, so 3 becomes "3".
		    this.attributes = new HnCommentElementAttributes(id, position.ToString().ToLower());
		    this.attributes.Index = index.ToString();
		}

        internal HnCommentElement(HnCommentElement hnElement)
        {
            // Starts from a fresh attribute collection and then copies the source's attributes
            // into it, so the copy and the source do not share one collection.
            this.attributes = new HnCommentElementAttributes();
            hnElement.attributes.CopyTo(attributes);
        }

        internal override HnNode Clone(bool deep)
        {
            // The deep flag has no effect because a comment has no children to copy.
            return new HnCommentElement(this);
        }


        /// <summary>
        /// Converts the actual element node to Dallemex XML representation
        /// </summary>
        /// <param name="indent">Contains initial indentation for readable HnXml</param>
        /// <returns>A string containing the HnXml of the element</returns>
        public override string ToHnXml(string indent)
        {
            // An ignored comment writes nothing at all.
            if (this.Ignore) return "";
            StringBuilder buffer = new StringBuilder();
            buffer.Append(indent).Append("<").Append(this.FullQualifiedTagName);
            // Always written as a self-closing element. Unlike the table style element, no newline
            // follows it.
            buffer.Append(this.attributes.ToHnXml()).Append(" />");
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
