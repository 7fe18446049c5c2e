/*
 * Builds a link element from a fixed set of named attributes and a list of inline child nodes, and
 * writes them out as Hn XML. The constructors fill the type, ref and bookmark attributes, and
 * Clone copies the attributes and, when deep, the children. ToHnXml first inserts a revId
 * attribute when the element carries a revision not already stated by its parent, then writes the
 * attributes and the children's XML. Children and RemoveChild let code that works through
 * IHnParentElement edit the contents.
 */
using System;
using System.Text;
using System.Xml;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

using log4net;

using DalleMex.Common;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// HnLinkElement.
	/// </summary>	
	
	public class HnLinkElement : HnElement, IHnParentElement
	{
		#region Publics (and constant)

		/// <summary>
		/// Element name.
		/// </summary>
	    public const string ElementName = "link";

	    public override string TagName { get { return ElementName; }}
		
		protected HnLinkElementAttributes attributes;
		
		protected HnInlineContents contents = new HnInlineContents();
		
		#region InnerText, Properties (public) and indexers
		
		public override string InnerText
		{
			// Concatenates the InnerText of every child in order; with no children the result is
			// an empty string.
			get
			{ 
				StringBuilder sb = new StringBuilder();
				HnNode childNode;

				for (int i=0, c=contents.Count; i<c; i++)
				{
					childNode = contents[i];
					sb.Append(childNode.InnerText);
				}
				return sb.ToString();
			}
		}
		
		/// <summary>
		/// Returns the HnMatcher separator constant whatever the children contain.
		/// </summary>
		internal override string InnerTextPatterned { get { return DalleMex.Conversion.Hypertext.Parser.Schema.HnMatcher.SequenceSeparator; } }
		
		public HnLinkElementAttributes Attributes { get { return attributes; } set { attributes = value; } }
		public HnInlineContents Contents {get { return contents; } set { contents = value; }}
		
		#endregion
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Type and ref are always assigned; bookmark is assigned only for a non-null, non-empty
		/// argument, so "" or null leave it at its default.
		/// </summary>
		public HnLinkElement(string linkType, string reference, string bookmark)
		{						
			attributes = new HnLinkElementAttributes();
			attributes.LinkType = linkType;
			attributes.Reference = reference;
			if (bookmark != null && bookmark.Length > 0)
				attributes.Bookmark = bookmark;
		}
		
		/// <summary>
		/// Ref and bookmark are set to empty strings rather than left unset.
		/// </summary>
		public HnLinkElement(string linkType)
		{						
			attributes = new HnLinkElementAttributes();
			attributes.LinkType = linkType;
			attributes.Reference = attributes.Bookmark = "";
		}

		// Clone constructor		

		internal HnLinkElement(HnLinkElement hnElement)
		{
			// Gives the clone its own attribute collection, filled from the source through CopyTo;
			// contents are handled by Clone, not here.
			attributes = new HnLinkElementAttributes();
			hnElement.attributes.CopyTo(attributes);
		}
		
		#endregion
		
		#region Clone and ToHnXml
		
		internal override HnNode Clone(bool deep)
		{
			HnLinkElement clone = new HnLinkElement(this);
			// The clone always starts with an empty contents list, so a shallow clone has no
			// children at all, and a deep clone gets a clone of each child.
			clone.contents = new HnInlineContents();
			if (deep)
			{
				for (int i=0, c=contents.Count; i<c; i++)
					clone.contents.Add(contents[i].Clone(deep));
			}
			
			return clone;
		}
		
		public override string ToHnXml(string indent)
		{
			if (Ignore)
				return "";
			
			// revId is added only when this element has a revision id, none is present yet, and
			// the element has no parent or a parent without a revision id. Inserting at index 0
			// puts it first in the output, and the presence check stops a repeated call from
			// adding it twice.
			if (revisionId != null && attributes["revId"] == null && (ParentNode == null || ParentNode.RevisionId == null))
				attributes.Insert(0, new HnAttribute("revId", revisionId, HnAttributeUsageTypes.Optional));

			StringBuilder sb = new StringBuilder();
			sb.Append("<").Append(FullQualifiedTagName);
			sb.Append(attributes.ToHnXml()).Append(">");
			sb.Append(contents.ToHnXml());
			sb.Append("</").Append(FullQualifiedTagName).Append(">");
			return sb.ToString();
		}

		#endregion

		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}

		#region IHnParentElement

		public HnNode[] Children
		{
			// The getter returns contents.AllNodes, and the setter clears the contents before
			// adding the given nodes, so the children are replaced, not appended to.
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
		
		#region HnLinkElementAttributes (inner class)
		// -------------------------- HnLinkElementAttributes -------------------
		
		public class HnLinkElementAttributes: HnAttributeCollection
		{
			#region Properties and indexers
			/// <summary>
			/// Each property reads or writes the Value of the attribute with the matching name; the
			/// constructor adds all ten, so these lookups always find an entry.
			/// </summary>
			public string LinkType { get { return this["type"].Value; } set{ this["type"].Value = value; }}
			public string Reference { get { return this["ref"].Value; } set{ this["ref"].Value = value; }}
			public string Target { get { return this["target"].Value; } set{ this["target"].Value = value; }}
			public string Handler { get { return this["handler"].Value; } set{ this["handler"].Value = value; }}
			public string Database { get { return this["db"].Value; } set{ this["db"].Value = value; }}
			public string Pubtitle { get { return this["pubtitle"].Value; } set{ this["pubtitle"].Value = value; }}
			public string Topictitle { get { return this["topictitle"].Value; } set{ this["topictitle"].Value = value; }}
			public string Param { get { return this["param"].Value; } set{ this["param"].Value = value; }}
			public string Bookmark { get { return this["bookmark"].Value; } set{ this["bookmark"].Value = value; }}
			public string ScreenTip { get { return this["screentip"].Value; } set{ this["screentip"].Value = value; }}
			
			#endregion
			
			#region Constructors

			/// <summary>
			/// Type and ref are marked required, and the other eight are optional.
			/// </summary>
			public HnLinkElementAttributes()
			{
				Add(new HnAttribute("type", HnAttributeUsageTypes.Required));
				Add(new HnAttribute("ref", HnAttributeUsageTypes.Required));
				Add(new HnAttribute("target", HnAttributeUsageTypes.Optional));
				Add(new HnAttribute("handler", HnAttributeUsageTypes.Optional));
				Add(new HnAttribute("db", HnAttributeUsageTypes.Optional));
				Add(new HnAttribute("pubtitle", HnAttributeUsageTypes.Optional));
				Add(new HnAttribute("topictitle", HnAttributeUsageTypes.Optional));
				Add(new HnAttribute("param", HnAttributeUsageTypes.Optional));
				Add(new HnAttribute("bookmark", HnAttributeUsageTypes.Optional));
				Add(new HnAttribute("screentip", HnAttributeUsageTypes.Optional));
			}

			#endregion
		}
		#endregion
	}
}
