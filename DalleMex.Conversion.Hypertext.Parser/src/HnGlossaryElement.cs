using System.Text;
using System.Xml;

using DalleMex.Common;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Summary description for HnGlossaryElement.
	/// </summary>
	
	public class HnGlossaryElement : HnElement, IHnParentElement
	{
		#region Publics and constant
		
		/// <summary>
		/// Element name.
		/// </summary>
	    public const string ElementName = "glossary";
	    
		public override string TagName { get { return ElementName; }}
		protected string definition; // attribute
        protected HnInlineContents term = new HnInlineContents();
		#region InnerText, Properties (public) and indexers

		public override string InnerText { get { return term.InnerText; } }

		public string Definition { get { return definition; } set { definition = value; } }
        public HnInlineContents Term { get { return term; } set { term = value; } }

		#endregion
		#endregion

		#region Constructors
		
		public HnGlossaryElement()
		{
		}

		internal HnGlossaryElement(HnGlossaryElement hnGlossaryElement)
		{
			// The clone shares the source's term collection; Clone gives a deep clone its own
			// copies of the term children.
			term = hnGlossaryElement.term;
			definition = hnGlossaryElement.definition;
		}

		#endregion
		
		#region Clone and ToHnXml
		
		internal override HnNode Clone(bool deep)
		{
			HnGlossaryElement clone = new HnGlossaryElement(this);
			if (deep)
			{
				clone.term = new HnInlineContents();
				for (int i=0, c=term.Count; i<c; i++)
					clone.term.Add(term[i].Clone(deep));
			}
			return clone;
		}
		
		/// <summary>
		/// The indent is ignored and no newline is added, so the glossary is written inline.
		/// </summary>
		public override string ToHnXml(string indent)
		{
			if (Ignore)
				return "";
			
			StringBuilder sb = new StringBuilder();
			sb.Append("<").Append(FullQualifiedTagName).Append(">");
				sb.Append("<term>").Append(term.ToHnXml()).Append("</term>");
				// The definition goes through HnTools.decode and is placed right after the term
				// element, not inside an attribute, despite the field comment.
				sb.Append(HnTools.decode(definition));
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
			get { return term.AllNodes; }
			// Setting Children replaces the term's contents.
			set
			{
				term.Clear();
				term.AddRange(value);
			}
		}

		public void RemoveChild(HnNode childNode)
		{
			term.Remove(childNode);
		}

		#endregion
	}
}
