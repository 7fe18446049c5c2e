namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Paragraph styles keyed by style id
	/// </summary>
	public class HnParagraphStyleElementCollection : HnBaseStyleElementCollection
	{
		#region Properties and indexers
		
		public HnParagraphStyleElement this[string styleId]
		{
			get
			{ 
				// Looking a style up by id clears its Ignore flag, so a style that is fetched this
				// way gets written out.
				HnParagraphStyleElement hnParagraphStyleElement = (HnParagraphStyleElement)BaseGet(styleId);
				if (hnParagraphStyleElement != null)
					hnParagraphStyleElement.Ignore = false;
				return hnParagraphStyleElement;
			}
		}
		#endregion
		
		#region Constructor

		public HnParagraphStyleElementCollection() : base() {}
		
		#endregion
		
		public HnParagraphStyleElement[] AllStyles  
		{ 
			get { return (HnParagraphStyleElement[])BaseGetAllValues(typeof(HnParagraphStyleElement)); } 
		}		
		
		#region Add and Remove

		public void Add(HnParagraphStyleElement hnStyleElement)
		{
			base.Add(hnStyleElement);
		}

		public void Remove(HnParagraphStyleElement hnStyleElement) 
		{
			base.Remove(hnStyleElement);
		}

		#endregion
	}
}
