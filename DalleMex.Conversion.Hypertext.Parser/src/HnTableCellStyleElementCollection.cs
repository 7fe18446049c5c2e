namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Table-cell styles are keyed by style id. Looking one up by id makes it visible, so only the
	/// styles that are referenced get written out.
	/// </summary>
	public class HnTableCellStyleElementCollection : HnBaseStyleElementCollection
	{
		/// <summary>
		/// Gets the style at the specified index
		/// </summary>
		public HnTableCellStyleElement this[int index]
		{
			get
			{
				return (HnTableCellStyleElement)base.BaseGet(index);
			}
		}

		/// <summary>
		/// Gets or sets the style with the specified id
		/// </summary>
		public HnTableCellStyleElement this[string styleId]
		{
			get
			{
				HnTableCellStyleElement hnStyleElement = (HnTableCellStyleElement)base.BaseGet(styleId);
				if (hnStyleElement != null)
					hnStyleElement.Ignore = false; // find style, so make it visible
				return hnStyleElement;
			}
			set
			{
				// If the element's own id differs from the key, the entry under the old key is
				// removed and the element is stored under its own id, which keeps keys and ids in
				// step.
				if (styleId != value.StyleId)
					base.BaseRemove(styleId);

				base.BaseSet(value.StyleId, value);
			}
		}

		/// <summary>
		/// Initializes a new instance of HnTableCellStyleElementCollection
		/// </summary>
		public HnTableCellStyleElementCollection() : base()
		{}

		/// <summary>
		/// Gets all elements in this collection
		/// </summary>
		public HnTableCellStyleElement[] AllStyles
		{
			get
			{
				return (HnTableCellStyleElement[])base.BaseGetAllValues(typeof(HnTableCellStyleElement));
			}
		}

		/// <summary>
		/// Adds a style to the collection
		/// </summary>
		public void Add(HnTableCellStyleElement hnStyleElement)
		{
			base.Add(hnStyleElement);
		}

		/// <summary>
		/// Adds a range of styles to the collection
		/// </summary>
		public void AddRange(HnTableCellStyleElement[] hnStyleElements)
		{
			base.AddRange(hnStyleElements);
		}

		/// <summary>
		/// Removes a style from the collection
		/// </summary>
		public void Remove(HnTableCellStyleElement hnStyleElement)
		{
			base.Remove(hnStyleElement);
		}
	}
}
