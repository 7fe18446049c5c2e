using System.Collections;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnLinkElementCollection : CollectionBase 
	{
		public HnLinkElementCollection()
		{

		}

		public HnLinkElement[] AllLinks
		{
			get 
			{
				// Returns a fresh array copy, so changing the array does not change the
				// collection; an empty collection yields an empty array.
				return (HnLinkElement[])InnerList.ToArray(typeof(HnLinkElement));
			}
		}

		/// <summary>
		/// Adds the specified hn link element to the collection.
		/// </summary>
		/// <param name="hnLinkElement">The hn link element.</param>
		public int Add(HnLinkElement hnLinkElement)
		{
			// Returns the index at which the element was stored; duplicates are accepted.
			return List.Add(hnLinkElement);		
		}
	}
}
