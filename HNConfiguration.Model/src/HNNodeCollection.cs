/*
 * Keeps HNNode objects keyed by their Id in the NameObjectCollectionBase store, while the ids
 * StringCollection records their order. Add, Insert and each Remove overload update both, so
 * position lookups and id lookups agree. MoveUp and MoveDown swap only entries in ids, because the
 * keyed store is reached by id and its order is never read here.
 */
using System;
using System.Collections.Specialized;


namespace HNConfiguration.Model
{
	/// <summary>
	/// HNNodeCollection の概要の説明です。
	/// </summary>
	public class HNNodeCollection : NameObjectCollectionBase
	{
		/// <summary>
		/// Node ids in display order. Positional access, AllIds, AllNodes and the Move methods all
		/// take their order from this list, not from the base store.
		/// </summary>
		private StringCollection ids = new StringCollection();

		//==========================================================
		// constructor
		//==========================================================
		public HNNodeCollection()
		{
		}

		//==========================================================
		// to be internal
		//==========================================================

		internal HNNode this[int index]
		{
			get
			{
				// The position goes through ids, so it follows the order set by Insert and the
				// Move methods.
				return (HNNode)BaseGet(ids[index]);
			}
		}

		internal HNNode this[string id]
		{
			get
			{
				return (HNNode)BaseGet(id);
			}
		}

		internal string[] AllIds
		{
			get
			{
				string[] allIds = new string[ids.Count];
				ids.CopyTo(allIds, 0);
				return allIds;
			}
		}

		internal HNNode[] AllNodes
		{
			get
			{
				HNNode[] allNodes = new HNNode[this.Count];
				for(int i = 0, count = this.Count; i < count; i++)
				{
					allNodes[i] = (HNNode)BaseGet(ids[i]);
				}
				return allNodes;
			}
		}

		//==========================================================
		// functions for internal
		//==========================================================
		internal void Insert(int index, HNNode hnNode)
		{
			ids.Insert(index, hnNode.Id);
			BaseAdd(hnNode.Id, hnNode);
		}

		internal void Add(HNNode hnNode)
		{
			ids.Add(hnNode.Id);
			BaseAdd(hnNode.Id, hnNode);
		}

		internal int IndexOf(string id)
		{
			return ids.IndexOf(id);
		}

		internal HNNode MoveUp(string id)
		{
			int i = ids.IndexOf(id);
			// i is -1 when id is absent and 0 when it is already first; both cases return null and
			// leave the order unchanged.
			if(i < 1)
				return null;

			HNNode hnUpperNode = (HNNode)BaseGet(ids[i-1]);

			ids[i] = ids[i-1];
			ids[i-1] = id;

			return hnUpperNode;
		}

		internal HNNode MoveDown(string id)
		{
			int i = ids.IndexOf(id);
			// Rejects a missing id and the last position. With Count 3 and i = 2, the test 1 < 2
			// is true, so the result is null.
			if(i < 0 || this.Count - 2 < i)
				return null;

			HNNode hnLowerNode = (HNNode)BaseGet(ids[i+1]);

			ids[i] = ids[i+1];
			ids[i+1] = id;

			return hnLowerNode;
		}

		internal void Remove(int index)
		{
			string id = ids[index];
			ids.RemoveAt(index);
			BaseRemove(id);
		}

		internal void Remove(string id)
		{
			ids.Remove(id);
			BaseRemove(id);
		}

		internal void Remove(HNNode hnNode)
		{
			ids.Remove(hnNode.Id);
			BaseRemove(hnNode.Id);
		}

		internal void RemoveAll()
		{
			BaseClear();
			ids.Clear();
		}
	}
}
