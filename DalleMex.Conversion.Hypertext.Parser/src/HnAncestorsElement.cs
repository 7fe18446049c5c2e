/*
 * Holds the ancestor elements embedded in a topic and writes them back as one wrapper tag, with a
 * child entry for each ancestor. The public constructor creates an empty list. Clone always gives
 * the copy a fresh collection, so a clone never shares the source's list. Children and RemoveChild
 * expose the same list through the parent-element interface.
 */
using System;
using System.Text;
using System.Xml;

using DalleMex.Conversion.Hypertext.Parser;


namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Das eingebettete ancestors-Element
	/// </summary>
	public class HnAncestorsElement : HnElement, IHnParentElement
	{
		public const string ElementName = "ancestors";

		public override string TagName
		{
			get
			{
				return ElementName;
			}																 
		}

		protected HnAncestorElementCollection ancestorList;
		public HnAncestorElementCollection List
		{
			get
			{
				return ancestorList;
			}
			set 
			{
				ancestorList = value;
			}
		}
	
		public HnAncestorsElement() : base()
		{
			ancestorList = new HnAncestorElementCollection();
		}

		internal HnAncestorsElement(HnAncestorsElement hnElement)
		{
			// Keine Kopie ueberfluessig, da vom State HnAncestorsBuildState bereits angelegt
			ancestorList = hnElement.ancestorList;
		}

		/// <summary>
		/// A shallow clone ends up with an empty list, because the list taken over by the copy
		/// constructor is replaced before the deep branch runs. Only deep clones carry the
		/// ancestors over, each one cloned in turn.
		/// </summary>
		internal override HnNode Clone(bool deep)
		{
			HnAncestorsElement hnElement = new HnAncestorsElement(this);

			hnElement.ancestorList = new HnAncestorElementCollection();

			if (deep)
				for (int i = 0, ic = ancestorList.Count; i < ic ; i++)
					hnElement.ancestorList.Add(ancestorList[i].Clone(deep));

			return hnElement;
		}
	
		/// <summary>
		/// Die Dallemexxml-Tags
		/// </summary>
		public override string ToHnXml(string indent)
		{
			if (this.Ignore)
				return "";

			StringBuilder sb = new StringBuilder();
			// An empty list produces no output at all, not even an empty wrapper tag. The children
			// are indented one space deeper than the wrapper.
			if (ancestorList.Count > 0)
			{
				sb.Append(indent).Append("<").Append(this.FullQualifiedTagName).Append(">").Append(Environment.NewLine);
				sb.Append(ancestorList.ToHnXml(indent + " "));
				sb.Append(indent).Append("</").Append(this.FullQualifiedTagName).Append(">").Append(Environment.NewLine);
			}

			return sb.ToString();
		}

		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}

		#region IHnParentElement

		public HnNode[] Children
		{
			get
			{
				return ancestorList.AllElements;
			}
			set
			{
				// Replaces the whole list: the existing ancestors are dropped before the new array
				// is added.
				ancestorList.Clear();
				ancestorList.AddRange(value);
			}
		}

		public void RemoveChild(HnNode childNode)
		{
			// Nodes of any other type are ignored, since the list holds only ancestor elements.
			if (childNode is HnAncestorElement)
				ancestorList.Remove((HnAncestorElement) childNode);
		}
		#endregion
	}
}
