/*
 * Groups index entries into an indices element, writes them out between its own tags and exposes
 * them as the children of a parent element. The list is typed to index elements, so children set
 * from outside are cast as they are added.
 */
using System;
using System.Text;
using System.Xml;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Remembers indices as defined within the content
	/// </summary>
	public class HnIndicesElement : HnElement, IHnParentElement
	{
		public const string ElementName = "indices";

		public override string TagName
		{
			get { return ElementName; }
		}

		protected HnIndexElementCollection indexList = new HnIndexElementCollection();

		public HnIndexElementCollection List
		{
			get { return this.indexList; }
			set { this.indexList = value; }
		}

		#region the interface stuff
		internal override HnNode Clone(bool deep)
		{
			return null;
		}

		public override string ToHnXml(string indent)
		{
			if (this.Ignore) return "";

			if (this.indexList.Count == 0) return ""; //do not inlude the element

			// The inner list is written one space deeper than this element, and both tags sit on
			// their own lines.
			string childIndent = indent + " ";
			StringBuilder sb = new StringBuilder();

			sb.Append(indent).Append("<").Append(this.FullQualifiedTagName).Append(">").Append(Environment.NewLine);
			sb.Append(this.indexList.ToHnXml(childIndent));
			sb.Append(indent).Append("</").Append(this.FullQualifiedTagName).Append(">").Append(Environment.NewLine);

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
				return this.indexList.AllElements;
			}
			set
			{
				// The list is cleared before the loop, so a node that is not an index element
				// throws partway through and leaves only the nodes added before it.
				this.indexList.Clear();
				for (int i = 0, l = value.Length; i < l; i++)
					this.indexList.Add((HnIndexElement)value[i]);
			}
		}

		public void RemoveChild(HnNode childNode)
		{
			this.indexList.Remove((HnIndexElement)childNode);
		}

		#endregion
	}
}
