/*
 * Groups link elements by their reference attribute. Each key of the underlying Hashtable holds an
 * HnLinkElementCollection of every link that shares that reference.
 */
using System.Collections;
using log4net;
using DalleMex.Common;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnLinkElementHashedCollection : Hashtable
	{
		public HnLinkElementHashedCollection()
		{
		}

		/// <summary>
		/// An unknown reference returns a new empty collection that is not stored, so adding to the
		/// result does not register anything here.
		/// </summary>
		public new HnLinkElementCollection this[string reference]
		{
			get
			{
				return !ContainsKey(reference) ? new HnLinkElementCollection() : (HnLinkElementCollection)base[reference];
			}
		}

		/// <summary>
		/// Links with the same reference collect in one list, in the order they were added. The
		/// first link for a reference creates that list and stores it through the inherited
		/// Hashtable.Add(key, value).
		/// </summary>
		public void Add(HnLinkElement hnLinkElement)
		{
			string reference = hnLinkElement.Attributes.Reference;
			HnLinkElementCollection hnLinkElementCollection;
			if (ContainsKey(reference))
			{
				hnLinkElementCollection = (HnLinkElementCollection)base[reference];
				hnLinkElementCollection.Add(hnLinkElement);
			}
			else
			{
				hnLinkElementCollection = new HnLinkElementCollection();
				hnLinkElementCollection.Add(hnLinkElement);
				Add(hnLinkElement.Attributes.Reference, hnLinkElementCollection);
			}
		}
	}
}
