/*
 * Holds list items in order and keeps each item's bullet index equal to its 1-based position. The
 * index is set when an item is added and set again for every item when the list is rendered.
 */
using System;
using System.Text;
using DalleMex.Common;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnListItemElementCollection : HnBaseElementCollection
	{
		public HnListItemElement this[int index]
		{
			get
			{
				return (HnListItemElement)List[index];
			}
		}

		public HnListItemElementCollection()
		{
		}
		
		public HnListItemElement[] AllListItems
		{
			get
			{
				return (HnListItemElement[])InnerList.ToArray(typeof(HnListItemElement));
			}
		}

		public int Add(HnListItemElement hnElement)
		{
			int index = List.Add(hnElement);

			// The item stored at index 0 gets bullet number 1.
			hnElement.Bullet.Index = index + 1;

			return index;
		}

		public override string ToHnXml()
		{
			return ToHnXml("");
		}

		public override string ToHnXml(string indent)
		{
			StringBuilder xml = new StringBuilder();
			// Positions can shift after removals, so every item is renumbered just before it
			// renders. Three items always come out numbered 1, 2, 3, whatever values they held
			// before.
			for (int i = 0, l = Count; i < l; i++)
			{
				// ensure correct item numbers
				this[i].Bullet.Index = i + 1;
				xml.Append(this[i].ToHnXml(indent));
			}

			return xml.ToString();
		}
	}
}
