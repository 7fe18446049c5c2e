/*
 * Builds a paragraph element from inline child nodes, its own attributes, and a second attribute
 * set of combined style values that is copied on clone but not written here. Before writing,
 * ToHnXml lifts a revision id shared by all children onto the paragraph, adds a revId attribute
 * when the parent has none, and sets isEmpty from the serialized children. The two ToHnXml
 * overloads run the same steps; the indented one adds a leading indent and a trailing newline.
 */
using System;
using System.Text;
using System.Xml;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

using DalleMex.Common;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// HnParagraphElement.
	/// </summary>	
	
	public class HnParagraphElement : HnElement, IHnParentElement
    {
        #region Publics (and constant)
        /// <summary>
        /// Element name.
        /// </summary>
        public const string ElementName = "para";

        public override string TagName { get { return ElementName; } }

        protected HnParagraphElementAttributes combinedStyleAttributes;
        protected HnParagraphElementAttributes attributes;
        protected HnInlineContents contents = new HnInlineContents();

        #region InnerText, Properties (public) and indexers

        public override string InnerText
        {
            get { return contents.InnerText; }
        }

        internal bool IsEmpty
        {
            // True only when there are no child nodes. This differs from the isEmpty attribute,
            // which depends on whether the children's XML is empty, so a child that writes nothing
            // still counts here.
            get { if (contents.Count == 0) return true; else return false; }
        }

        public HnParagraphElementAttributes CombinedStyleAttributes { get { return combinedStyleAttributes; } set { combinedStyleAttributes = value; } }
        public HnParagraphElementAttributes Attributes { get { return attributes; } set { attributes = value; } }
        public HnInlineContents Contents { get { return contents; } set { contents = value; } }

        #endregion
        #endregion

        #region Constructors

        public HnParagraphElement()
        {
            combinedStyleAttributes = new HnParagraphElementAttributes();
            attributes = new HnParagraphElementAttributes();
            contents = new HnInlineContents();
        }

        /// <summary>
        /// Copies both attribute sets into new collections; contents is shared with the source
        /// until Clone replaces it.
        /// </summary>
        internal HnParagraphElement(HnParagraphElement hnElement)
        {
            combinedStyleAttributes = new HnParagraphElementAttributes();
            hnElement.combinedStyleAttributes.CopyTo(combinedStyleAttributes);
            attributes = new HnParagraphElementAttributes();
            hnElement.attributes.CopyTo(attributes);
            contents = hnElement.contents;
        }

        #endregion

        #region Clone and ToHnXml

        internal override HnNode Clone(bool deep)
        {
            HnParagraphElement clone = new HnParagraphElement(this);
            // Replaces the shared contents, so a shallow clone has no children, and a deep clone
            // gets a clone of each child.
            clone.contents = new HnInlineContents();
            if (deep)
            {
                for (int i=0, c=contents.Count; i<c; i++)
                    clone.contents.Add(contents[i].Clone(deep));
            }

            return clone;
        }

        /// <summary>
        /// Runs only while the paragraph has no revision id of its own and at least one child. It
        /// takes the first child's RevisionId and keeps it only if every other child has the same
        /// one. For example, children "a","a" give "a", while "a","b" or a null first id leave the
        /// paragraph at null. Once set, it is never recomputed.
        /// </summary>
        internal void UpdateRevisionId()
        {
            if (revisionId == null && contents.Count > 0)
            {
                string newRevId = contents[0].RevisionId;
                if (newRevId != null)
                {
                    for (int i=1, c=contents.Count; i<c; i++)
                    {
                        if (contents[i].RevisionId != newRevId)
                        {
                            newRevId = null;
                            // Setting i to the count ends the loop at the first mismatch.
                            i = c; // early loop exit
                        }
                    }
                    if (newRevId != null)
                    {
                        revisionId = newRevId;
                    }
                }
            }
        }

        public override string ToHnXml()
        {
            if (Ignore)
                return "";

            UpdateRevisionId();
            // Must follow UpdateRevisionId so that a revision id taken from the children can be
            // written. Index 0 puts revId first, and the presence check prevents a duplicate on
            // later calls.
            if (revisionId != null && attributes["revId"] == null && (ParentNode == null || ParentNode.RevisionId == null))
                attributes.Insert(0, new HnAttribute("revId", revisionId, HnAttributeUsageTypes.Optional));

            string xml = contents.ToHnXml();
            // Set to "1" when the children produce no XML and cleared to null otherwise,
            // recomputed on every call.
            attributes["isEmpty"].Value = (xml == "" ? "1" : null);
            
            StringBuilder sb = new StringBuilder();
            sb.Append("<").Append(FullQualifiedTagName);
            sb.Append(attributes.ToHnXml()).Append(">");
            sb.Append(xml);
            sb.Append("</").Append(FullQualifiedTagName).Append(">");
            return sb.ToString();
        }

        /// <summary>
        /// Same steps as the overload without an indent, with the indent before the tag and a
        /// newline after it.
        /// </summary>
        public override string ToHnXml(string indent)
        {
            if (Ignore)
                return "";

            UpdateRevisionId();
            if (revisionId != null && attributes["revId"] == null && (ParentNode == null || ParentNode.RevisionId == null))
                attributes.Insert(0, new HnAttribute("revId", revisionId, HnAttributeUsageTypes.Optional));

            string xml = contents.ToHnXml();
            attributes["isEmpty"].Value = (xml == "" ? "1" : null);

            StringBuilder sb = new StringBuilder();
            sb.Append(indent).Append("<").Append(FullQualifiedTagName);
            sb.Append(attributes.ToHnXml()).Append(">");
            sb.Append(xml);
            sb.Append("</").Append(FullQualifiedTagName).Append(">").Append(Environment.NewLine);
            return sb.ToString();
        }

        #endregion

        internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
        {
        }

        #region IHnParentElement

        public HnNode[] Children
        {
            // The setter clears the contents before adding the given nodes, replacing the
            // children.
            get { return contents.AllNodes; }
            set
            {
                contents.Clear();
                contents.AddRange(value);
            }
        }

        public void RemoveChild(HnNode childNode)
        {
            contents.Remove(childNode);
        }

        #endregion

        /// <summary>
        /// Places class and isEmpty at the front, ahead of the attributes added by the base
        /// paragraph collection.
        /// </summary>
        public class HnParagraphElementAttributes : HnParagraphAttributeCollection
        {
            public string Class { get { return this["class"].Value; } set { this["class"].Value = value; } }
            
            public HnParagraphElementAttributes()
			{
				Insert(0,
					   new HnAttribute("class", HnAttributeUsageTypes.Optional),
					   new HnAttribute("isEmpty", HnAttributeUsageTypes.Optional));
            }
		}
	}
}
