/*
 * Base list of HnNode items built on CollectionBase, with typed add, remove and array access. It
 * serializes by concatenating each node's own ToHnXml output in list order.
 */
using System.Text;
using System.Collections;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Represents an element collection.
	/// </summary>
	public abstract class HnBaseElementCollection : CollectionBase
	{
		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnBaseElementCollection"]/Member[@name="Item"]/*' />
		public HnNode this[int index]
		{
			get { return (HnNode)this.List[index];}
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnBaseElementCollection"]/Constructor[@name="HnBaseElementCollection"]/*' />
		public HnBaseElementCollection() : base()
		{
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnBaseElementCollection"]/Member[@name="AllScripts"]/*' />
		public HnNode[] AllElements
		{
			// Returns a new array, so changing the array does not change the collection.
			get { return (HnNode[])InnerList.ToArray(typeof(HnNode));}
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnBaseElementCollection"]/Member[@name="Add"]/*' />
		public int Add(HnNode hnNode)
		{
			return List.Add(hnNode);
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnBaseElementCollection"]/Member[@name="AddRange"]/*' />
		public void AddRange(HnNode[] hnNodes)
		{
			// Appends in array order with no duplicate check, so the same node can appear twice.
			for (int i = 0, nodesCount = hnNodes.Length; i < nodesCount; i++)
      	List.Add(hnNodes[i]);
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnBaseElementCollection"]/Member[@name="Remove"]/*' />
		public void Remove(HnNode hnNode)
		{
			// CollectionBase removes the first equal entry and throws ArgumentException when the
			// node is not in the list.
			List.Remove(hnNode);
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnBaseElementCollection"]/Member[@name="ToXml"]/*' />
		public virtual string ToHnXml()
		{
			// Serializes with no indentation.
			return ToHnXml("");
		}
		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnBaseElementCollection"]/Member[@name="ToXml"]/*' />
		public virtual string ToHnXml(string indent)
		{
			StringBuilder rc = new StringBuilder();

			// Every node gets the same indent, and nothing is inserted between nodes. An empty
			// collection yields an empty string.
			for (int i = 0, count = Count; i < count; i++)
				rc.Append(this[i].ToHnXml(indent));

			return rc.ToString();
		}
	}
}
