/*
 * Keeps meta info elements keyed by their name attribute. They can be read by position or by name
 * and are written out in position order.
 */
using System.Text;
using DalleMex.Common;
using DalleMex.Common.Utilities;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnMetaInfoElementCollection : HnBaseNamedElementCollection
	{
		public new HnMetaInfoElement this[int index]
		{
			get
			{
				return (HnMetaInfoElement)BaseGet(index);
			}
		}

		public new HnMetaInfoElement this[string name]
		{
			get
			{
				return (HnMetaInfoElement)BaseGet(name);
			}
			// The key always follows the element's own name. If the assigned element's name
			// differs from the key used, the old key is removed and the element is stored under
			// its own name.
			set
			{
				string newName = value.Attributes.Name;
				if (name != newName) BaseRemove(name);
				BaseSet(newName, value);
			}
		}

		public HnMetaInfoElementCollection()
		{
		}

		public new string[] AllIds
		{
			get
			{
				return BaseGetAllKeys();
			}
		}
		
		public HnMetaInfoElement[] AllMetaInfos
		{
			get
			{
				return (HnMetaInfoElement[])BaseGetAllValues(typeof(HnMetaInfoElement));
			}
		}

		/// <summary>
		/// Only the first element with a given name is kept, and a later one is ignored. Callers
		/// that need to merge values must fetch the stored element and extend its items, as the
		/// metadata detector does.
		/// </summary>
		public new void Add(HnMetaInfoElement hnMetaInfoElement)
		{
			string key = hnMetaInfoElement.Attributes.Name;
			if (BaseGet(key) == null)
			{
				BaseAdd(key, hnMetaInfoElement);
			}
		}

		/// <summary>
		/// Removes whatever entry is stored under the element's name, which may be a different
		/// instance than the one passed.
		/// </summary>
		public void Remove(HnMetaInfoElement hnMetaInfoElement)
		{
			BaseRemove(hnMetaInfoElement.Attributes.Name);
		}

		public override string ToHnXml()
		{
			return ToHnXml("");
		}

		/// <summary>
		/// Each element is written with the same indent, in index order. An empty collection gives
		/// an empty string.
		/// </summary>
		public override string ToHnXml(string indent)
		{
			StringBuilder xml = new StringBuilder();
			for (int i = 0, l = Count; i < l; i++) xml.Append(this[i].ToHnXml(indent));
			return xml.ToString();
		}
	}
}
