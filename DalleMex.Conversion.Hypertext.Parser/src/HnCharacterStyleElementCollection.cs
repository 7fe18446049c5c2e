/*
 * Wraps the base style collection for character styles, keyed by each style's StyleId and cast to
 * HnCharacterStyleElement on the way out. Looking a style up by id clears its Ignore flag, and
 * assigning by id keeps the key equal to the stored element's StyleId.
 */
using DalleMex.Common;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Summary description for HnCharacterStyleElementCollection
	/// </summary>	
	
	public class HnCharacterStyleElementCollection : HnBaseStyleElementCollection
	{
		#region Properties and indexers
		
		public HnCharacterStyleElement this[int index]
		{
			get{ return (HnCharacterStyleElement)BaseGet(index); }
		}
		
		public HnCharacterStyleElement this[string styleId]
		{
			get
			{ 
				// A found element has Ignore reset to false as a side effect of the read; an
				// unknown id returns null and changes nothing.
				HnCharacterStyleElement hnCharacterStyleElement = (HnCharacterStyleElement)BaseGet(styleId);
				if (hnCharacterStyleElement != null)
					hnCharacterStyleElement.Ignore = false;
				return hnCharacterStyleElement;
			}

			set
			{
				// When the key differs from the value's id, the old entry is dropped and the value
				// is stored under its own StyleId. For example, this["a"] = a style whose StyleId
				// is "b" removes "a" and sets "b".
				if (styleId != value.StyleId)
					BaseRemove(styleId);
				BaseSet(value.StyleId, value);
			}
		}
		#endregion
		
		#region Constructor

		public HnCharacterStyleElementCollection() : base() {}
		
		#endregion
		
		public HnCharacterStyleElement[] AllStyles  
		{ 
			get { return (HnCharacterStyleElement[])BaseGetAllValues(typeof(HnCharacterStyleElement)); } 
		}		
		
		#region Add, Remove and AddRange

		public void Add(HnCharacterStyleElement hnStyleElement)
		{
			base.Add(hnStyleElement);
		}

		public void AddRange(HnCharacterStyleElement[] hnStyleElements)
		{
			base.AddRange(hnStyleElements);
		}

		public void Remove(HnCharacterStyleElement hnStyleElement) 
		{
			base.Remove(hnStyleElement);
		}

		#endregion
	}
}
