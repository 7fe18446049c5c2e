/*
 * Holds HNNode objects by ID while a parallel ID list keeps their order, and adds reordering.
 * Lookups by ID go straight to the keyed store, while positions come only from the ids list, so
 * moving a node just rearranges IDs and leaves the store untouched.
 */
using System;
using System.Collections.Specialized;

namespace HNFieldMappingAdmin.Model
{
    public class HNNodeCollection : NameObjectCollectionBase
    {
        private StringCollection ids = new StringCollection();
        
        public HNNode this[int index]
        {
        	get { return (HNNode)this.BaseGet(this.ids[index]); }
        }
        
        public HNNode this[string id]
        {
        	get { return (HNNode)this.BaseGet(id); }
        }
        
        public HNNodeCollection() {}

        public string[] AllIds
        {
            get
            {
                string[] allIds = new string[this.ids.Count];
                this.ids.CopyTo(allIds, 0);
                return allIds;
            }
        }

        public HNNode[] AllNodes
        {
            get
            {
                HNNode[] allNodes = new HNNode[this.Count];
                for (int i = 0, n = this.Count; i < n; i ++)
                {
                    allNodes[i] = (HNNode)this.BaseGet(this.ids[i]);
                }
                return allNodes;
            }
        }
        
        public void Insert(int index, HNNode hnNode)
        {
        	this.ids.Insert(index, hnNode.Id);
        	this.BaseAdd(hnNode.Id, hnNode);
        }

        public void Add(HNNode hnNode)
        {
        	this.ids.Add(hnNode.Id);
        	this.BaseAdd(hnNode.Id, hnNode);
        }        

        public int IndexOf(string id)
        {
            return this.ids.IndexOf(id);
        }
        
        /// <summary>
        /// Swaps the node with its predecessor and returns the node that is now below it. It
        /// returns null for an unknown ID (index -1) or for the first node (index 0). E.g. with ids
        /// [a,b,c], MoveUp("b") gives [b,a,c] and returns a.
        /// </summary>
        public HNNode MoveUp(string id)
        {
        	int index = this.ids.IndexOf(id);
        	if (index < 1)
        	{
        	    return null;
        	}
        	HNNode movedDown = (HNNode)this.BaseGet(this.ids[index - 1]);
        	this.ids[index] = this.ids[index - 1];
        	this.ids[index - 1] = id;
        	return movedDown;
        }

        /// <summary>
        /// The guard Count - 2 &lt; index rejects the last node, and index &lt; 0 rejects unknown
        /// IDs. E.g. with 3 nodes, index 2 fails because 1 &lt; 2, while MoveDown("a") on [a,b,c]
        /// gives [b,a,c] and returns b.
        /// </summary>
        public HNNode MoveDown(string id)
        {
        	int index = this.ids.IndexOf(id);
        	if (index < 0 || this.Count - 2 < index)
        	{
        	    return null;
        	}
        	HNNode movedUp = (HNNode)this.BaseGet(this.ids[index + 1]);
        	this.ids[index] = this.ids[index + 1];
        	this.ids[index + 1] = id;
        	return movedUp;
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

        public void Remove(HNNode hnNode)
        {
        	this.ids.Remove(hnNode.Id);
        	this.BaseRemove(hnNode.Id);
        }         
    }
}
