/*
 * Keyed collection of HNMainEntry objects built on NameObjectCollectionBase, with each entry
 * stored under its DocId string, so entries can be read by position or by DocId and removed either
 * way.
 */
using System.Collections;
using System.Collections.Specialized;

namespace DalleMex.SharePoint.Publishing.Fsm.MasterIndexDatabase 
{
	public class HNMainEntryCollection : NameObjectCollectionBase 
	{
		public HNMainEntryCollection() { }
		public HNMainEntry this[int index] { get { return (HNMainEntry) this.BaseGet(index); } }
		public HNMainEntry this[string docId] { get { return (HNMainEntry) this.BaseGet(docId); } }
		public HNMainEntry[] AllMainEntries { get { return (HNMainEntry[]) this.BaseGetAllValues(typeof(HNMainEntry)); } }
		/// <summary>
		/// Enumerates the entries; the base class would enumerate their DocId keys.
		/// </summary>
		public new IEnumerator GetEnumerator() { return AllMainEntries.GetEnumerator(); }
		/// <summary>
		/// The base class accepts a second entry with the same DocId. The string indexer then
		/// returns the first one, and Remove by entry deletes every entry under that key.
		/// </summary>
		public void Add(HNMainEntry hnMainEntry) { BaseAdd((string) hnMainEntry.DocId, hnMainEntry); }
		public void Remove(int index) { BaseRemoveAt(index); }
		public void Remove(HNMainEntry hnMainEntry) { BaseRemove((string) hnMainEntry.DocId); }
	}
}
