/*
 * Models an inline char element that wraps a run of inline nodes and carries its own character
 * attributes plus a second set of combined style attributes. Text and XML output are both built by
 * walking the inline contents and joining what each child returns. Cloning goes through an
 * internal copy constructor, and Clone then replaces the contents that constructor shares.
 */
using System;
using System.Text;
using System.Xml;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Summary description for HnCharacterElement.
	/// </summary>
	public class HnCharacterElement : HnElement, IHnParentElement
	{
		public const string ElementName = "char";

		/// <summary>
		/// Adds an optional class attribute in front of the inherited character attributes,
		/// inserting it at position 0 after the base constructor has registered them.
		/// </summary>
		public class HnCharacterElementAttributes : HnCharacterAttributeCollection
		{
			public string Class
			{
				get
				{
					return this["class"].Value;
				}
				set
				{
					this["class"].Value = value;
				}
			}

			public HnCharacterElementAttributes()
			{
				this.Insert(0, new HnAttribute("class", SimpleTypes.HnAttributeUsageTypes.Optional));
			}

		}

		public override string TagName
		{
			get { return ElementName; }
		}

		public override string InnerText
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				int count = this.contents.Count;

				for (int i = 0; i < count; i++)
				{
					HnNode node = this.contents[i];
					sb.Append(node.InnerText);
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// This set is copied on clone alongside attributes, but ToHnXml writes only attributes, so
		/// nothing stored here reaches the XML.
		/// </summary>
		protected HnCharacterElementAttributes combinedStyleAttributes;

		public HnCharacterElementAttributes CombinedStyleAttributes
		{
			get { return this.combinedStyleAttributes; }
			set { this.combinedStyleAttributes = value; }
		}

		protected HnCharacterElementAttributes attributes;

		public HnCharacterElementAttributes Attributes
		{
			get { return this.attributes; }
			set { this.attributes = value; }
		}

		protected HnInlineContents contents;

		public HnInlineContents Contents
		{
			get { return this.contents; }
			set { this.contents = value; }
		}

		public HnCharacterElement()
		{
			this.attributes = new HnCharacterElementAttributes();
			this.combinedStyleAttributes = new HnCharacterElementAttributes();
			this.contents = new HnInlineContents();
		}

		/// <summary>
		/// Attribute values are copied into the fresh collections made by this(), while contents is
		/// assigned by reference and stays shared with the source element.
		/// </summary>
		internal HnCharacterElement(HnCharacterElement hnElement) : this()
		{
			hnElement.attributes.CopyTo(this.attributes);
			hnElement.combinedStyleAttributes.CopyTo(this.combinedStyleAttributes);
			this.contents = hnElement.contents;
		}

		#region oveeride my siblings
		internal override HnNode Clone(bool deep)
		{
			HnCharacterElement e = new HnCharacterElement(this);
			// Replaces the contents shared by the copy constructor, so a shallow clone has no
			// children and a deep one gets each child cloned in order.
			e.contents = new HnInlineContents();
			if (deep)
			{
				for (int i = 0, l = this.contents.Count; i < l; i++)
					e.contents.Add(this.contents[i].Clone(deep));
			}
			return e;
		}

		public override string ToHnXml(string indent)
		{
			if (this.Ignore) return "";

			// Writes revId only when this element has a revision, no revId entry exists yet and no
			// parent with a revision id surrounds it. The insert changes the attribute set
			// permanently, and the null check keeps repeated calls from adding it twice.
			if (this.revisionId != null && this.attributes["revId"] == null && (this.ParentNode == null || this.ParentNode.RevisionId == null))
				this.attributes.Insert(0, new HnAttribute("revId", this.revisionId, SimpleTypes.HnAttributeUsageTypes.Optional));
			String children = this.contents.ToHnXml();
			StringBuilder sb = new StringBuilder();
			sb.Append("<").Append(this.FullQualifiedTagName);
			sb.Append(this.attributes.ToHnXml()).Append(">");
			sb.Append(children);
			sb.Append("</").Append(this.FullQualifiedTagName).Append(">");
			return sb.ToString();
		}

		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}
		#endregion

		#region IHnParentElement Members

		public HnNode[] Children
		{
			get
			{
				return this.contents.AllNodes;
			}
			set
			{
				this.contents.Clear();
				this.contents.AddRange(value);
			}
		}

		public void RemoveChild(HnNode childNode)
		{
			this.contents.Remove(childNode);
		}

		#endregion
	}
}
