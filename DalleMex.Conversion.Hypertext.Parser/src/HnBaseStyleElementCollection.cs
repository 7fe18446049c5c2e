/*
 * Collection of style elements keyed by their StyleId, built on the named-element base class.
 * Adding and removing by element object are protected, so only subclasses can add. Any caller can
 * remove by position or by id and can list the ids.
 */
namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Class supporting the handling of collections of style elements.
	/// </summary>
	/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnStyleElementCollection"]/*' />
	public class HnBaseStyleElementCollection : HnBaseNamedElementCollection
	{
		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnStyleElementCollection"]/Constructor[@name="HnStyleElementCollection"]/*' />
		public HnBaseStyleElementCollection() : base()
		{
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnStyleElementCollection"]/Member[@name="AllStyles"]/*' />
		public string[] AllStyleIds
		{
			// Returns the keys, that is, the StyleId values under which the elements were added.
			get { return BaseGetAllKeys();}
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnStyleElementCollection"]/Member[@name="Add"]/*' />
		protected virtual void Add(HnStyleElement hnStyleElement)
		{
			// Stores the element under its StyleId, so the id list and Remove(string) refer to
			// that id.
			BaseAdd(hnStyleElement.StyleId, hnStyleElement);
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnStyleElementCollection"]/Member[@name="AddRange"]/*' />
		protected virtual void AddRange(HnStyleElement[] hnStyleElements)
		{
			// Uses the same keying as Add, applied in array order.
			for (int i = 0, stylesCount = hnStyleElements.Length; i < stylesCount; i++)
				BaseAdd(hnStyleElements[i].StyleId, hnStyleElements[i]);
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnStyleElementCollection"]/Member[@name="Remove"]/*' />
		protected virtual void Remove(HnStyleElement hnStyleElement)
		{
			// Removal goes by the element's StyleId key, not by object identity.
			BaseRemove(hnStyleElement.StyleId);
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnStyleElementCollection"]/Member[@name="Remove"]/*' />
		public virtual void Remove(int index)
		{
			BaseRemoveAt(index);
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnStyleElementCollection"]/Member[@name="Remove"]/*' />
		public virtual void Remove(string styleId)
		{
			BaseRemove(styleId);
		}
	}
}
