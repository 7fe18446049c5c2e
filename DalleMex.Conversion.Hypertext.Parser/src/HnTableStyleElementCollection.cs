namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Table styles are keyed by style id. Looking one up by id clears Ignore, so only referenced
	/// styles are written out.
	/// </summary>
	public class HnTableStyleElementCollection : HnBaseStyleElementCollection
	{
		/// <summary>
		/// Gets the style at the specified index
		/// </summary>
		public HnTableStyleElement this[int index]
		{
			get
			{
				return (HnTableStyleElement)base.BaseGet(index);
			}
		}

		/// <summary>
		/// Gets or sets the style with the specified id
		/// </summary>
		public HnTableStyleElement this[string styleId]
		{
			get
			{
				HnTableStyleElement hnStyleElement = (HnTableStyleElement)base.BaseGet(styleId);
				if (hnStyleElement != null)
					hnStyleElement.Ignore = false; // find style, so make it visible
				return hnStyleElement;
			}
			set
			{
				// When the key and the element's id differ, the old key is dropped so that the
				// element ends up stored only under its own id.
				if (styleId != value.StyleId)
					base.BaseRemove(styleId);

				base.BaseSet(value.StyleId, value);
			}
		}

		/// <summary>
		/// Initializes a new instance of HnTableStyleElementCollection
		/// </summary>
		public HnTableStyleElementCollection() : base()
		{}

		/// <summary>
		/// Gets all elements in this collection
		/// </summary>
		public HnTableStyleElement[] AllStyles
		{
			get
			{
				return (HnTableStyleElement[])base.BaseGetAllValues(typeof(HnTableStyleElement));
			}
		}

		/// <summary>
		/// Adds a style to the collection
		/// </summary>
		public void Add(HnTableStyleElement hnStyleElement)
		{
			base.Add(hnStyleElement);
		}

		/// <summary>
		/// Adds a range of styles to the collection
		/// </summary>
		public void AddRange(HnTableStyleElement[] hnStyleElements)
		{
			base.AddRange(hnStyleElements);
		}

		/// <summary>
		/// Removes a style from the collection
		/// </summary>
		public void Remove(HnTableStyleElement hnStyleElement)
		{
			base.Remove(hnStyleElement);
		}
	}
}
