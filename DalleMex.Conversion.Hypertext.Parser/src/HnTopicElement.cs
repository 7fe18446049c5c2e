/*
 * Builds the XML for one topic from the settings of its owning HnTopic and from its child
 * elements. ToHnXml first rebuilds the attribute set and the ancestor list from
 * hnTopic.DocumentSettings. It then writes the start tag with its attributes and any registered
 * namespace declarations, followed by ancestors, bookmarks, indices, readers, metadata, revision
 * info, styles and content. Along the way it marks the first paragraph or list in the content and,
 * while the styles are written, rewrites list-style bullet image paths to carry the topic sequence
 * number. Children exposes only ancestors, bookmarks, styles and content as one flat array, and
 * the nested attributes class holds the topic's eleven attributes.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Xml;
using log4net;
using DalleMex.Common;

namespace DalleMex.Conversion.Hypertext.Parser
{
    /// <summary>
    /// Represents an topic element in the HnDocument.
    /// </summary>
    public class HnTopicElement : HnElement, IHnParentElement
    {
        public const string ElementName = "topic";

        public override string TagName
        {
            get { return ElementName; }
        }

        /// <summary>
        /// Extra namespace declarations keyed by prefix; AddNamespace fills it and ToHnXml writes
        /// it into the start tag.
        /// </summary>
        private NameValueCollection namespaces = new NameValueCollection();

        /// <summary>
        /// Stays null until it is assigned through the property or rebuilt by ToHnXml. Load and
        /// isEmptyContent both dereference it, so one of those must happen first.
        /// </summary>
        private HnTopicElementAttributes attributes;

        public HnTopicElementAttributes Attributes
        {
            get { return attributes; }
            set { attributes = value; }
        }

        private HnIndicesElement indices = new HnIndicesElement();

        public HnIndicesElement Indices
        {
            get { return indices; }
            set { indices = value; }
        }

        private HnMetaDataElement metaData = new HnMetaDataElement();

        public HnMetaDataElement MetaData
        {
            get { return metaData; }
            set { metaData = value; }
        }

        private HnReadersElement readers = new HnReadersElement();

        public HnReadersElement Readers
        {
            get { return readers; }
            set { readers = value; }
        }

        private HnAncestorsElement ancestors = new HnAncestorsElement();

        public HnAncestorsElement Ancestors
        {
            get { return ancestors; }
            set { ancestors = value; }
        }

        private HnBookmarksElement bookmarks = new HnBookmarksElement();

        internal HnBookmarksElement Bookmarks
        {
            get { return bookmarks; }
            set { bookmarks = value; }
        }

        private HnRevInfosElement revInfos = new HnRevInfosElement();

        public HnRevInfosElement RevInfos
        {
            get { return revInfos; }
            set { revInfos = value; }
        }

        private HnStylesElement styles = new HnStylesElement();

        public HnStylesElement Styles
        {
            get { return styles; }
            set { styles = value; }
        }

        private HnContentElement content = new HnContentElement();

        public HnContentElement Content
        {
            get { return content; }
            set { content = value; }
        }

        /// <summary>
        /// Owning topic; its DocumentSettings and Type drive ToHnXml.
        /// </summary>
        private HnTopic hnTopic;

        public HnTopicElement(HnTopic hnTopic)
            : base()
        {
            this.hnTopic = hnTopic;
        }
        public void AddNamespace(string namespacePrefix, string namespaceUrl)
        {
            // The first URL registered for a prefix wins. A later call with the same prefix is
            // ignored, because the indexer returns null only for a prefix not yet present.
            if (namespaces[namespacePrefix] == null) namespaces.Add(namespacePrefix, namespaceUrl);
        }
        /// <summary>
        /// Decides whether the content holds anything beyond a repeat of the revision heading.
        /// Tables and images always count as content, and block types other than paragraphs, lists,
        /// tables and images are skipped. A paragraph counts as content when its text is empty but
        /// it is not flagged IsEmpty, or when its text's hash code differs from RevHeading's.
        /// Example: with RevHeading "Intro", a single paragraph "Intro" returns true; adding a
        /// paragraph "Details" makes it return false.
        /// </summary>
        internal bool isEmptyContent()
        {
            HnBlockContents contents = content.Contents;
            String text = string.Empty;
            for (int i = 0, count = contents.Count; i < count; i++)
            {
                if (contents[i] is HnTableElement) return false;
                if (contents[i] is HnImageElement) return false;
                if (contents[i] is HnParagraphElement)
                {
                    HnParagraphElement p = (HnParagraphElement)contents[i];
                    text = p.InnerText;
                    if (text == "" && !p.IsEmpty) return false;
                    if (text != "" && text.GetHashCode() != attributes.RevHeading.GetHashCode()) return false;
                }
                if (contents[i] is HnListElement)
                {
                    // List items are compared after trimming both sides, unlike paragraphs, so an
                    // item " Intro " matches a rev heading of "Intro".
                    HnNode[] nodes= ((HnListElement)contents[i]).Children;
                    for (int j = 0; j < nodes.Length; j++)
                    {
                        if (nodes[j] is HnListItemElement)
                        {
                            HnListItemElement p = (HnListItemElement)nodes[j];
                            text = p.InnerText;
                            if (text == "" && !p.IsEmpty) return false;
                            if (text != "" && text.Trim().GetHashCode() != attributes.RevHeading.Trim().GetHashCode()) return false;
                        }
                    }
                    if (text != "" && text.Trim().GetHashCode() != attributes.RevHeading.Trim().GetHashCode()) return false;
                }
            }
            return true;
        }

        public override string ToHnXml(string indent)
        {
            // Without settings there is nothing to describe the topic, so nothing is written and
            // attributes and ancestors are left untouched.
            if (hnTopic.DocumentSettings == null) return "";

            // A missing or empty universal id is rejected before any state is changed.
            if (hnTopic.DocumentSettings.Topic_Unid == null)
                throw new ArgumentNullException("hnDocument.DocumentSettings.Topic_Unid", "Universal id is null.");

            if (hnTopic.DocumentSettings.Topic_Unid == "")
                throw new ArgumentException("Universal id is empty.", "hnDocument.DocumentSettings.Topic_Unid");
            // The attribute set is rebuilt from the settings on every call, replacing anything
            // assigned through Attributes or read by Load. contentContainsHeading is written as
            // "1" or "0".
            attributes = new HnTopicElementAttributes(hnTopic.DocumentSettings.Topic_Unid);
            attributes["parentUnid"].Value = hnTopic.DocumentSettings.Topic_ParentUnid;
            attributes["type"].Value = hnTopic.DocumentSettings.Topic_Type;
            attributes["heading"].Value = hnTopic.DocumentSettings.Topic_Heading;
            attributes["revheading"].Value = hnTopic.DocumentSettings.Rev_Heading;
            attributes["level"].Value = hnTopic.DocumentSettings.Topic_Level;
            attributes["seqNum"].Value = hnTopic.DocumentSettings.Topic_SeqNum;
            attributes["multiNum"].Value = hnTopic.DocumentSettings.Topic_MultiNum;
            attributes["childSize"].Value = hnTopic.DocumentSettings.Topic_ChildSize;
            attributes["contentContainsHeading"].Value = hnTopic.DocumentSettings.Topic_ContentContainsHeading ? "1" : "0";

            // Ancestors are also rebuilt from the settings on every call; each entry must be an
            // HnAncestor or the cast throws.
            ancestors = new HnAncestorsElement();
            int i = 0;
            for (; i < hnTopic.DocumentSettings.Ancestors.Count; i++)
            {
                HnAncestor ancestor = (HnAncestor)hnTopic.DocumentSettings.Ancestors[i];
                ancestors.List.Add(new HnAncestorElement(ancestor));
            }

            // Ignore is checked only after attributes and ancestors have been rebuilt, so an
            // ignored topic still has that state updated but writes nothing.
            if (this.Ignore) return "";

            string myIndent = indent + " ";
            StringBuilder ret = new StringBuilder();
            ret.Append(indent).Append("<").Append(FullQualifiedTagName);

            // The hypertext namespace is declared on the topic tag only when element names carry a
            // prefix.
            if (HnDocument.ElementPrefix != "")
                ret.Append(" xmlns:").Append(HnDocument.HnNamespacePrefix).Append("='").Append(HnDocument.HnNamespaceUri).Append("'");

            // isEmpty is set here, not with the other attributes, because it needs the current
            // content. Only topics of type Topic or FrontMatter can be marked empty, and
            // isEmptyContent reads RevHeading from the attributes just built.
            attributes["isEmpty"].Value = ((hnTopic.Type == "Topic" || hnTopic.Type == "FrontMatter") && isEmptyContent()) ? "1" : "0";
            ret.Append(attributes.ToHnXml());

            i = 0;
            // Each extra namespace goes on its own line inside the start tag, before the closing
            // '>'.
            int j = namespaces.Count;
            for (; i < j; i++)
            {
                ret.Append(indent).Append(string.Format(" xmlns:{0}='{1}'", namespaces.GetKey(i), namespaces.Get(i))).Append(Environment.NewLine);
            }
            ret.Append(">").Append(Environment.NewLine);

            // Child order in the output is fixed: ancestors, bookmarks, indices, readers,
            // metadata, revision info, styles, content.
            ret.Append(ancestors.ToHnXml(myIndent));
            ret.Append(bookmarks.ToHnXml(myIndent));
            ret.Append(indices.ToHnXml(myIndent));
            ret.Append(Readers.ToHnXml(myIndent));
            ret.Append(metaData.ToHnXml(myIndent));
            ret.Append(revInfos.ToHnXml(myIndent));

            //find the first paragraph or list
            HnBlockContents blockContents = content.Contents;
            // Only the first paragraph or list gets isFirst="1". Setting i to j ends the loop once
            // one is found, and any tables or images before it are passed over.
            i = 0;
            j = blockContents.Count;
            for (; i < j; i++)
            {
                if (blockContents[i] is HnParagraphElement || blockContents[i] is HnListElement)
                {
                    switch (blockContents[i].TagName)
                    {
                        case HnParagraphElement.ElementName:
                            HnParagraphElement p = (HnParagraphElement)blockContents[i];
                            p.Attributes.Add(new HnAttribute("isFirst", "1"));
                            i = j;//first only
                            break;
                        case HnListElement.ElementName:
                            HnListElement l = (HnListElement)blockContents[i];
                            l.Attributes.Add(new HnAttribute("isFirst", "1"));
                            i = j;//first only

                            break;
                    }
                }
            }

            #region replace the image path applies for style part
            // Bullet image paths stored with the prefix topic0_ are switched to this topic's
            // prefix only while the styles are written. Example: with SeqNum 5,
            // "topic0_bullet.png" is written as "topic5_bullet.png". List styles that are null,
            // ignored, have no attributes or have an empty source are skipped.
            i = 0;
            j = styles.ListStyles.Count;
            HnListStyleElement listStyle;
            string text = string.Empty, prefix = string.Empty;
            for (; i < j; i++)
            {
                listStyle = styles.ListStyles[i];
                if (listStyle != null && !listStyle.Ignore && listStyle.Attributes != null)
                {
                    if (listStyle.Attributes.BulletImageSource != null && listStyle.Attributes.BulletImageSource != "")
                    {
                        text = listStyle.Attributes.BulletImageSource;
                        prefix = string.Format("topic{0}_", hnTopic.DocumentSettings.Topic_SeqNum);
                        listStyle.Attributes.BulletImageSource = text.Replace("topic0_", prefix);
                    }
                }
            }
            #endregion

            ret.Append(styles.ToHnXml(myIndent));

            #region replace the image path applies for content part
            // Undoes the rewrite right after the styles are written, so the stored path returns to
            // topic0_. A later call with a different sequence number then starts from the neutral
            // form again.
            i = 0;
            j = styles.ListStyles.Count;
            for (; i < j; i++)
            {
                listStyle = styles.ListStyles[i];
                if (listStyle != null && !listStyle.Ignore && listStyle.Attributes != null)
                {
                    if (listStyle.Attributes.BulletImageSource != null && listStyle.Attributes.BulletImageSource != "")
                    {
                        text = listStyle.Attributes.BulletImageSource;
                        prefix = string.Format("topic{0}_", hnTopic.DocumentSettings.Topic_SeqNum);
                        listStyle.Attributes.BulletImageSource = text.Replace(prefix, "topic0_");
                    }
                }
            }
            #endregion

            ret.Append(content.ToHnXml(myIndent));

            ret.Append(indent).Append("</").Append(FullQualifiedTagName).Append(">").Append(Environment.NewLine);
            return ret.ToString();
        }

        /// <summary>
        /// Copies attributes from the XML node into the existing attribute set, which must already
        /// be assigned; child elements are not read here.
        /// </summary>
        internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
        {
            attributes.Load(xmlNode.Attributes);
        }

        #region IHnParentNode Members

        /// <summary>
        /// Only ancestors, bookmarks, styles and content contribute; indices, readers, metadata and
        /// revision info are left out. Sizes are summed first, then each part is copied in at a
        /// running offset in that order.
        /// </summary>
        public HnNode[] Children
        {
            get
            {
                HnNode[] ancestorChildren = ancestors.Children;
                HnNode[] bookChildren = bookmarks.Children;
                HnNode[] styleChildren = styles.Children;
                HnNode[] contentChildren = content.Children;

                int i =
                    ancestorChildren.Length +
                    bookChildren.Length +
                    styleChildren.Length +
                    contentChildren.Length;

                HnNode[] ret = new HnNode[i];

                i = 0;

                ancestorChildren.CopyTo(ret, i);
                i += ancestorChildren.Length;

                bookChildren.CopyTo(ret, i);
                i += bookChildren.Length;

                styleChildren.CopyTo(ret, i);
                i += styleChildren.Length;

                contentChildren.CopyTo(ret, i);
                i += contentChildren.Length;

                return ret;
            }
            set
            {
            }
        }

        public void RemoveChild(HnNode childNode)
        {
        }

        #endregion

        #region HnTopicElementAttributes
        /// <summary>
        /// Eleven named topic attributes, all registered as Required; the typed getters read them
        /// by name.
        /// </summary>
        public class HnTopicElementAttributes : HnAttributeCollection
        {
            public string Unid
            {
                get { return this["unid"].Value; }
            }

            public string ParentUnid
            {
                get { return this["parentUnid"].Value; }
            }

            public string Type
            {
                get { return this["type"].Value; }
            }

            public string Heading
            {
                get { return this["heading"].Value; }
            }

            public string RevHeading
            {
                get { return this["revheading"].Value; }
            }

            public string Level
            {
                get { return this["level"].Value; }
            }

            public string SeqNum
            {
                get { return this["seqNum"].Value; }
            }
            public string MultiNum
            {
                get { return this["multiNum"].Value; }
            }

            public string ChildSize
            {
                get { return this["childSize"].Value; }
            }

            public string IsEmpty
            {
                get { return this["isEmpty"].Value; }
            }

            public string ContentContainsHeading
            {
                get { return this["contentContainsHeading"].Value; }
            }



            /// <summary>
            /// HnTopicElementAttributes constructor.
            /// </summary>
            /// <param name="unid"></param>
            public HnTopicElementAttributes(string unid)
            {
                // Only unid gets a value at construction; ToHnXml or Load fills in the rest.
                this.Add(new HnAttribute("unid", unid, Hypertext.Parser.SimpleTypes.HnAttributeUsageTypes.Required));
                this.Add(new HnAttribute("parentUnid", Hypertext.Parser.SimpleTypes.HnAttributeUsageTypes.Required));
                this.Add(new HnAttribute("type", Hypertext.Parser.SimpleTypes.HnAttributeUsageTypes.Required));
                this.Add(new HnAttribute("heading", Hypertext.Parser.SimpleTypes.HnAttributeUsageTypes.Required));
                this.Add(new HnAttribute("revheading", Hypertext.Parser.SimpleTypes.HnAttributeUsageTypes.Required));
                this.Add(new HnAttribute("level", Hypertext.Parser.SimpleTypes.HnAttributeUsageTypes.Required));
                this.Add(new HnAttribute("seqNum", Hypertext.Parser.SimpleTypes.HnAttributeUsageTypes.Required));
                this.Add(new HnAttribute("multiNum", Hypertext.Parser.SimpleTypes.HnAttributeUsageTypes.Required));
                this.Add(new HnAttribute("childSize", Hypertext.Parser.SimpleTypes.HnAttributeUsageTypes.Required));
                this.Add(new HnAttribute("isEmpty", Hypertext.Parser.SimpleTypes.HnAttributeUsageTypes.Required));
                this.Add(new HnAttribute("contentContainsHeading", Hypertext.Parser.SimpleTypes.HnAttributeUsageTypes.Required));
            }

            public override void Load(XmlAttributeCollection attributes)
            {
                // Each attribute present on the XML node overwrites the stored value. An absent
                // one keeps its current value, and attributes with other names are not read.
                if (attributes["unid"] != null) this["unid"].Value = attributes["unid"].Value;
                if (attributes["parentUnid"] != null) this["parentUnid"].Value = attributes["parentUnid"].Value;
                if (attributes["type"] != null) this["type"].Value = attributes["type"].Value;
                if (attributes["heading"] != null) this["heading"].Value = attributes["heading"].Value;
                if (attributes["revheading"] != null) this["revheading"].Value = attributes["revheading"].Value;
                if (attributes["level"] != null) this["level"].Value = attributes["level"].Value;
                if (attributes["seqNum"] != null) this["seqNum"].Value = attributes["seqNum"].Value;
                if (attributes["multiNum"] != null) this["multiNum"].Value = attributes["multiNum"].Value;
                if (attributes["childSize"] != null) this["childSize"].Value = attributes["childSize"].Value;
                if (attributes["isEmpty"] != null) this["isEmpty"].Value = attributes["isEmpty"].Value;
                if (attributes["contentContainsHeading"] != null) this["contentContainsHeading"].Value = attributes["contentContainsHeading"].Value;
            }
        }
        #endregion
    }
}
