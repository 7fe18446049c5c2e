/*
 * Keeps an element's attributes keyed by name, in insertion order, and re-keys them when one is
 * renamed. Each added or inserted attribute gets the collection's rename handler. On a rename the
 * whole table is cleared and refilled in the same order, so lookups by name see the new name.
 * Insert and InsertRange use the same clear-and-refill approach to place entries at a position,
 * since the base collection only appends.
 */
using System;
using System.Collections.Specialized;

namespace HNConfiguration.Model
{
	public delegate void HNAttributeNameChangeEventHandler(object sender, HNAttributeNameChangeEventInfo info);

	public class HNAttributeCollection : NameObjectCollectionBase
	{
		/// <summary>
		/// One delegate instance, created in the constructor, is attached to every attribute the
		/// collection takes in and detached from each one it removes.
		/// </summary>
		private HNAttributeNameChangeEventHandler	hnAttributeNameChangeEventHandler;

		public HNAttributeCollection() : base()
		{
			this.hnAttributeNameChangeEventHandler = new HNAttributeNameChangeEventHandler(this.onAttributeNameChanged);
		}

		public HNAttribute this[int index] {get {return (HNAttribute)this.BaseGet(index);}}
		public HNAttribute this[string attributeName] {get {return (HNAttribute)this.BaseGet(attributeName);}}

		public string[] AllAttributeNames {get {return this.BaseGetAllKeys();}}
		public HNAttribute[] AllAttributes {get {return (HNAttribute[])this.BaseGetAllValues(typeof(HNAttribute));}}

		public void Add(HNAttribute hnAttribute)
		{
			this.BaseAdd(hnAttribute.Name, hnAttribute);

			hnAttribute.AttributeNameChanged += this.hnAttributeNameChangeEventHandler;
		}

		public void AddRange(HNAttribute[] hnAttributes)
		{
			int hnAttributeCount = hnAttributes.Length;

			for(int i=0; i<hnAttributeCount; i++)
			{
				this.BaseAdd(hnAttributes[i].Name, hnAttributes[i]);

				hnAttributes[i].AttributeNameChanged += this.hnAttributeNameChangeEventHandler;
			}
		}

		public void Clear()
		{
			this.BaseClear();
		}

		/// <summary>
		/// Returns the position in insertion order, or -1 when no key matches the attribute's
		/// current name.
		/// </summary>
		public int IndexOf(HNAttribute hnAttribute)
		{
			// this is slowy therefore jut for testing
			StringCollection aSet = new StringCollection();
			aSet.AddRange(this.BaseGetAllKeys());

			return aSet.IndexOf(hnAttribute.Name);
		}
			
		public int IndexOf(string attributeName)
		{
			// this is slowy therefore jut for testing
			StringCollection aSet = new StringCollection();
			aSet.AddRange(this.BaseGetAllKeys());

			return aSet.IndexOf(attributeName);
		}

		public void Insert(int index, HNAttribute hnAttribute)
		{
			HNAttribute[] allObj = this.AllAttributes;

			// The index is clamped into 0..Count. With three attributes, Insert(-2, a) puts a
			// first and Insert(10, a) appends it as the fourth.
			if(index < 0)
				index = 0;

			if(allObj.Length <= index)
				index = allObj.Length;
			
			this.BaseClear();

			for(int i=0; i<index; i++)
			{
				this.BaseAdd(allObj[i].Name, allObj[i]);
			}

			// Only the new attribute is subscribed here, since the re-added ones kept the
			// subscription they got when they first entered.
			this.BaseAdd(hnAttribute.Name, hnAttribute);
			
			hnAttribute.AttributeNameChanged += this.hnAttributeNameChangeEventHandler;

			for(int i=index, aCount=allObj.Length; i<aCount; i++)
			{
				this.BaseAdd(allObj[i].Name, allObj[i]);
			}
		}

		public void InsertRange(int index, HNAttribute[] hnAttributes)
		{
			HNAttribute[] allObj = this.AllAttributes;

			if(index < 0)
				index = 0;

			if(allObj.Length <= index)
				index = allObj.Length;
			
			this.BaseClear();

			for(int i=0; i<index; i++)
			{
				this.BaseAdd(allObj[i].Name, allObj[i]);
			}

			// The inserted attributes keep the order of the array and all sit before the entry
			// that previously held that index.
			for(int i=0, aCount=hnAttributes.Length; i<aCount; i++)
			{
				this.BaseAdd(hnAttributes[i].Name, hnAttributes[i]);
			
				hnAttributes[i].AttributeNameChanged += this.hnAttributeNameChangeEventHandler;
			}

			for(int i=index, aCount=allObj.Length; i<aCount; i++)
			{
				this.BaseAdd(allObj[i].Name, allObj[i]);
			}
		}

		public void Remove(int index)
		{
			HNAttribute hnAttribute = this[index];

			if(hnAttribute != null)
			{
				hnAttribute.AttributeNameChanged -= this.hnAttributeNameChangeEventHandler;			
			}

			this.BaseRemoveAt(index);
		}

		public void Remove(string attributeName)
		{
			// When the name is unknown the indexer yields null, so no handler is detached before
			// BaseRemove.
			HNAttribute hnAttribute = this[attributeName];

			if(hnAttribute != null)
			{
				hnAttribute.AttributeNameChanged -= this.hnAttributeNameChangeEventHandler;			
			}

			this.BaseRemove(attributeName);
		}
		
		public void Remove(HNAttribute hnAttribute)
		{
			hnAttribute.AttributeNameChanged -= this.hnAttributeNameChangeEventHandler;

			this.BaseRemove(hnAttribute.Name);
		}

		/// <summary>
		/// The base collection stored each key when the entry was added, so after a rename every
		/// entry is re-added under its current Name, keeping its position.
		/// </summary>
		private void onAttributeNameChanged(object sender, HNAttributeNameChangeEventInfo info)
		{
			HNAttribute[] allObj = this.AllAttributes;

			this.BaseClear();

			for(int i=0, aCount=allObj.Length; i<aCount; i++)
			{
				this.BaseAdd(allObj[i].Name, allObj[i]);
			}
		}
	}
}
