/*
 * Typed list of HnAncestorElement items on top of HnBaseElementCollection, which keeps the storage
 * and the XML output. The hiding indexer and Add give callers typed access.
 */
namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Represents an ancestor element.
	/// </summary>
	public class HnAncestorElementCollection : HnBaseElementCollection
	{
		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnAncestorElementCollection"]/Member[@name="Item"]/*' />
		new public HnAncestorElement this[int index]
		{
			// Hides the base HnNode indexer and casts the stored item. An item added through the
			// base Add that is not an HnAncestorElement throws InvalidCastException here.
			get { return (HnAncestorElement)List[index];}
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnAncestorElementCollection"]/Constructor[@name="HnAncestorElementCollection"]/*' />
		public HnAncestorElementCollection() : base()
		{
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="BaseElementCollection"]/Member[@name="AllScripts"]/*' />
		public HnAncestorElement[] AllAncestors
		{
			get { return (HnAncestorElement[])InnerList.ToArray(typeof(HnAncestor));}
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnAncestorElementCollection"]/Member[@name="Add"]/*' />
		public int Add(HnAncestorElement ancestorElement)
		{
			return List.Add(ancestorElement);
		}
	}
}
