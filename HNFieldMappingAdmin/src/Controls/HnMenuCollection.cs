/*
 * Keeps HnMenu objects both by ID and in insertion order. The base NameObjectCollectionBase stores
 * each menu under its ID, while the parallel ids list fixes its position. Integer indexers and
 * AllMenus therefore go through ids to reach the keyed store, and every mutator updates both in
 * the same call.
 */
using System;
using System.Collections.Specialized;

namespace HNFieldMappingAdmin.Controls
{
    public class HnMenuCollection : NameObjectCollectionBase
    {
        /// <summary>
        /// Order of IDs: position i here is the menu at index i, so this list must match the keyed
        /// store entry for entry.
        /// </summary>
        private StringCollection ids = new StringCollection();
        
        public HnMenu this[int index]
        {
        	get { return (HnMenu)this.BaseGet(this.ids[index]); }
        }
        
        public HnMenu this[string id]
        {
        	get { return (HnMenu)this.BaseGet(id); }
        }
        
        public HnMenuCollection() {}

        public string[] AllIds
        {
            get
            {
                string[] allIds = new string[this.ids.Count];
                this.ids.CopyTo(allIds, 0);
                return allIds;
            }
        }

        public HnMenu[] AllMenus
        {
            get
            {
                HnMenu[] allMenus = new HnMenu[this.Count];
                // The array is sized from the base Count but filled by reading ids[i], which only
                // works while both hold the same entries.
                for (int i = 0, n = this.Count; i < n; i ++)
                {
                    allMenus[i] = (HnMenu)this.BaseGet(this.ids[i]);
                }
                return allMenus;
            }
        }
        
        public void Insert(int index, HnMenu hnMenu)
        {
        	this.ids.Insert(index, hnMenu.ID);
        	this.BaseAdd(hnMenu.ID, hnMenu);
        }

        public void Add(HnMenu hnMenu)
        {
        	this.ids.Add(hnMenu.ID);
        	this.BaseAdd(hnMenu.ID, hnMenu);
        }        

        public int IndexOf(string id)
        {
            return this.ids.IndexOf(id);
        }

        public void Remove(int index)
        {
        	this.BaseRemove(this.ids[index]);
        	this.ids.RemoveAt(index);
        }

        public void Remove(string id)
        {
        	this.BaseRemove(id);
        	this.ids.Remove(id);
        } 
    }
}
