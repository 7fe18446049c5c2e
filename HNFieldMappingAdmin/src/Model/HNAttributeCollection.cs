/*
 * An ordered, name-keyed collection of HNAttribute built on NameObjectCollectionBase, readable by
 * position or by name. Insert and InsertRange place items at a position by clearing the collection
 * and adding every entry again in the new order.
 */
using System;
using System.Collections.Specialized;

namespace HNFieldMappingAdmin.Model
{
    public class HNAttributeCollection : NameObjectCollectionBase
    {
        public HNAttributeCollection() : base() { }

        public HNAttribute this[int index]
        {
            get
            {
                return (HNAttribute)BaseGet(index);
            }
        }
        public HNAttribute this[string attributeName]
        {
            get
            {
                return (HNAttribute)BaseGet(attributeName);
            }
            set
            {
                // Assigning an attribute under a different name works as a rename: the old key is
                // removed, and BaseSet then replaces an entry already named like the value or
                // otherwise appends it. For example, in [a,b,c], setting this["a"] to an attribute
                // named "x" gives [b,c,x].
                if (attributeName != value.Name)
                {
                    BaseRemove(attributeName);
                }
                BaseSet(value.Name, value);
            }
        }
        public string[] AllAttributeNames
        {
            get
            {
                return BaseGetAllKeys();
            }
        }
        public HNAttribute[] AllAttributes
        {
            get
            {
                return (HNAttribute[])BaseGetAllValues(typeof(HNAttribute));
            }
        }

        public void Add(HNAttribute hnAttribute)
        {
            // BaseAdd does not reject a name already present; the string indexer then returns the
            // first entry with that name.
            BaseAdd(hnAttribute.Name, hnAttribute);
        }
        public void AddRange(HNAttribute[] hnAttributes)
        {
            for (int i = 0, iLen = hnAttributes.Length; i < iLen; i++)
            {
                BaseAdd(hnAttributes[i].Name, hnAttributes[i]);
            }
        }
        public void Clear()
        {
            BaseClear();
        }
        public int IndexOf(HNAttribute hnAttribute)
        {
            // The index comes from the key list, compared by exact, case-sensitive string match;
            // -1 means not found.
            StringCollection allKeys = new StringCollection();
            allKeys.AddRange(BaseGetAllKeys());
            return allKeys.IndexOf(hnAttribute.Name);
        }
        public int IndexOf(string attributeName)
        {
            StringCollection allKeys = new StringCollection();
            allKeys.AddRange(BaseGetAllKeys());
            return allKeys.IndexOf(attributeName);
        }
        public void Insert(int index, HNAttribute hnAttribute)
        {
            // The snapshot is taken before BaseClear, so the existing entries can be added back.
            HNAttribute[] hnAttributes = AllAttributes;
            // The index is limited to the range 0 to Count; for example, in [a,b,c], Insert(1, x)
            // gives [a,x,b,c], and Insert(10, x) appends x.
            if (index < 0) index = 0;
            if (hnAttributes.Length <= index) index = hnAttributes.Length;

            BaseClear();
            for (int i = 0; i < index; i++)
            {
                BaseAdd(hnAttributes[i].Name, hnAttributes[i]);
            }
            BaseAdd(hnAttribute.Name, hnAttribute);
            for (int i = index, iLen = hnAttributes.Length; i < iLen; i++)
            {
                BaseAdd(hnAttributes[i].Name, hnAttributes[i]);
            }
        }
        public void InsertRange(int index, HNAttribute[] hnAttributes)
        {
            HNAttribute[] currentAttributes = AllAttributes;
            if (index < 0) index = 0;
            if (currentAttributes.Length <= index) index = currentAttributes.Length;

            BaseClear();
            for (int i = 0; i < index; i++)
            {
                BaseAdd(currentAttributes[i].Name, currentAttributes[i]);
            }
            // The whole array goes in at the clamped index, keeping its order; for example, in
            // [a,b], InsertRange(1, [x,y]) gives [a,x,y,b].
            for (int i = 0, iLen = hnAttributes.Length; i < iLen; i++)
            {
                BaseAdd(hnAttributes[i].Name, hnAttributes[i]);
            }
            for (int i = index, iLen = currentAttributes.Length; i < iLen; i++)
            {
                BaseAdd(currentAttributes[i].Name, currentAttributes[i]);
            }
        }
        public void Remove(int index)
        {
            BaseRemoveAt(index);
        }
        public void Remove(string attributeName)
        {
            BaseRemove(attributeName);
        }
        public void Remove(HNAttribute hnAttribute)
        {
            BaseRemove(hnAttribute.Name);
        }
    }
}
