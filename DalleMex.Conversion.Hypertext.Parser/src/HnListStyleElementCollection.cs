namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// This class handles a collection of list styles elements.
	/// </summary>
	/// <remarks>This collection is a container for storing list style elements.</remarks>
	public class HnListStyleElementCollection : HnBaseStyleElementCollection
	{
		/// <summary>
		/// Indexer to return list style node by its index
		/// </summary>
		/// <param name="index">The position of the list style element</param>
		public HnListStyleElement this[int index] { get { return (HnListStyleElement)BaseGet(index);}}

		/// <summary>
		/// Indexer to return list style node by its style@id
		/// </summary>
		/// <param name="styleId">The style@id of the list style element</param>
		public HnListStyleElement this[string styleId] 
		{ 
			get
			{
				// A successful lookup also clears Ignore, so reading a style marks it to be
				// written. When nothing is found, null is returned unchanged.
				HnListStyleElement hnListStyle = (HnListStyleElement)BaseGet(styleId);
				if(hnListStyle != null) hnListStyle.Ignore = false;
				return hnListStyle;
			}
			set
			{
				// The entry is always stored under value.StyleId. The key passed in is used only
				// to drop an old entry that had a different key. A null value throws
				// NullReferenceException.
				if (styleId != value.StyleId) BaseRemove(styleId);
				BaseSet(value.StyleId, value);
			}
		}

		/// <summary>
		/// Indexer to return list style node by its @listId@listLevel
		/// </summary>
		/// <param name="listId">The @listId of the list style element</param>
		/// <param name="listLevel">The @listLevel of the list style element</param>
		public HnListStyleElement this[string listId, string listLevel] 
		{ 
			get
			{
				// The key is built from the list id and level by GetStyleId, so it matches entries
				// added by style id. A hit also clears Ignore.
				HnListStyleElement hnListStyle = (HnListStyleElement)BaseGet(HnListStyleElement.GetStyleId(listId, listLevel));
				if(hnListStyle != null) hnListStyle.Ignore = false;
				return hnListStyle;
			}
			set
			{
				// Same rule as the string setter: an entry under the computed key is removed when
				// it differs from value.StyleId.
				string styleId = HnListStyleElement.GetStyleId(listId, listLevel);
				if (styleId != value.StyleId) BaseRemove(styleId);
				BaseSet(value.StyleId, value);
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public HnListStyleElementCollection() { }

		/// <summary>
		/// Returns an array containing all list style elements bound in this collection
		/// </summary>
		public HnListStyleElement[] AllStyles { get{return (HnListStyleElement[])BaseGetAllValues(typeof(HnListStyleElement));}}

		/// <summary>
		/// Add an element to the collection
		/// </summary>
		/// <param name="hnStyleElement">An instance of a HnListStyleElement</param>
		public new void Add(HnListStyleElement hnStyleElement) { base.Add(hnStyleElement); }
		
		/// <summary>
		/// Empties and loads the collection with the elements from the given array
		/// </summary>
		/// <param name="hnStyleElements">An array of HnElements</param>
		public new void AddRange(HnListStyleElement[] hnStyleElements) { base.AddRange(hnStyleElements); }

		/// <summary>
		/// Remove an element from the collection
		/// </summary>
		/// <param name="hnStyleElement">An instance of a HnListStyleElement</param>
		public new void Remove(HnListStyleElement hnStyleElement) { base.Remove(hnStyleElement); }

	}
}
