using System.Collections.Specialized;
using DalleMex.Common;

namespace DalleMex.SharePoint.Publishing.Fsm.MasterIndexDatabase
{
	/// <summary>
	/// HNQueueEntryCollection - Class providing a keyed collection of queue entries
	/// </summary>
	public class HNQueueEntryCollection : NameObjectCollectionBase
	{
		//*******************************************************************
		//*** Constructors
		//*******************************************************************
		#region public HNQueueEntryCollection()

		/// <summary>
		/// Constructor
		/// </summary>
		public HNQueueEntryCollection()
		{
		}

		#endregion public HNQueueEntryCollection()

		//*******************************************************************
		//*** Properties
		//*******************************************************************
		#region public HNQueueEntry this[int index]

        /// <summary>
        /// This indexer returns the queue entry item from the collection by the specified index
        /// </summary>
        /// <param name="index">index - integer position in the collection</param>
        ///<remarks></remarks>
        public HNQueueEntry this[int index]
		{
			get
			{
				// Position lookup goes through NameObjectCollectionBase, so an index outside
				// 0..Count-1 throws ArgumentOutOfRangeException instead of returning null.
				return (HNQueueEntry) BaseGet(index);
			}
		}

		#endregion public HNQueueEntry this[int index]
		#region public HNQueueEntry this[HNString pubAction, HNString audience, HNBoolean effective]

        /// <summary>
        /// This indexer returns the queue entry associated with the specified publication action, audience and effectiveness
        /// </summary>
        /// <param name="pubAction">pubAction - pubAction string</param>
        /// <param name="audience">audience - audience string</param>
        /// <param name="effective">effective - effectiveness flag</param>
        ///<remarks></remarks>
		public HNQueueEntry this[HNString pubAction, HNString audience, HNBoolean effective]
		{
			get
			{
				// Key lookup returns null when no entry carries the key, so callers must check
				// before use.
				return (HNQueueEntry) BaseGet(GetQueueEntryKey(pubAction, audience, effective));
			}
		}

		#endregion public HNQueueEntry this[HNString pubAction, HNString audience, HNBoolean effective]
		#region public HNQueueEntry[] AllQueueEntries

        /// <summary>
        /// AllQueueEntries - Gets all queue entries in an queue entry array
        /// </summary>
        ///<remarks>
        ///</remarks>
        public HNQueueEntry[] AllQueueEntries
		{
			get
			{
				// The array follows the collection's internal order, which is insertion order,
				// with one slot per stored key.
				return (HNQueueEntry[]) BaseGetAllValues( typeof( HNQueueEntry ) );
			}
		}

		#endregion public HNQueueEntry[] AllQueueEntries

		//*******************************************************************
		//*** Methods
		//*******************************************************************
		#region public void Add( HNQueueEntry hnQueueEntry )

        /// <summary>
        /// This method adds a queue entry to the collection
        /// </summary>
        /// <param name="hnQueueEntry">hnQueueEntry - queue entry</param>
        ///<remarks></remarks>
        public void Add(HNQueueEntry hnQueueEntry)
		{
            // The key is built from PubAction, Audience and Effective only, so two entries for
            // different documents that share those three values get the same key. A later Add does
            // not replace the first; BaseGet then returns only the first entry stored under that
            // key.
            BaseAdd(GetQueueEntryKey(hnQueueEntry), hnQueueEntry);
		}

		#endregion public void Add( HNQueueEntry hnQueueEntry )
		#region public void Remove( int index )

        /// <summary>
        /// This method removes the value at the specified index from the collection
        /// </summary>
        /// <param name="index">index - integer index in the collection</param>
        ///<remarks></remarks>
        public void Remove(int index)
		{
			BaseRemoveAt(index);
		}

		#endregion public void Remove( int index )
		#region public void Remove( string queueEntryKey )

        /// <summary>
        /// This method removes the specified queue entry from the collection
        /// </summary>
        /// <param name="hnQueueEntry">hnQueueEntry - queue entry</param>
        ///<remarks></remarks>
        public void Remove(HNQueueEntry hnQueueEntry)
		{
            // Removal goes by the computed key, so it removes every stored entry whose action,
            // audience and effectiveness match, not only this object.
            BaseRemove(GetQueueEntryKey(hnQueueEntry));
		}

        /// <summary>
        /// This method removes the specified queue entry key from the collection
        /// </summary>
        /// <param name="queueEntryKey">queueEntryKey - queue entry key</param>
        ///<remarks></remarks>
        public void Remove(string queueEntryKey)
        {
            BaseRemove(queueEntryKey);
        }
        #endregion public void Remove( string... )

		#region public static string GetQueueEntryKey( HNString pubAction, HNString audience, HNBoolean effective )
	    /// <summary>
	    /// Gets the queue entry key.
	    /// </summary>
	    /// <param name="pubAction">Publication action.</param>
	    /// <param name="audience">The audience.</param>
	    /// <param name="effective">if set to <c>true</c> [effective].</param>
	    /// <returns></returns>
	    public static string GetQueueEntryKey( HNString pubAction, HNString audience, HNBoolean effective )
		{
			// The key joins the three values with colons, for example "Publish:Production:True".
			// Any value that itself contains a colon can produce the same key as a different
			// triple.
			return $"{pubAction.ToString()}:{audience.ToString()}:{effective.ToString()}" ;
		} 
		#endregion public static string GetQueueEntryKey( HNString pubAction, HNString audience, HNBoolean effective )

		#region public static string GetQueueEntryKey( HNQueueEntry hnQueueEntry )
	    /// <summary>
	    /// Gets the queue entry key.
	    /// </summary>
	    /// <param name="hnQueueEntry">The hn queue entry.</param>
	    /// <returns></returns>
	    public static string GetQueueEntryKey( HNQueueEntry hnQueueEntry )
		{
			// Changing PubAction, Audience or Effective after Add leaves the entry stored under
			// its old key. Remove(entry) and the three-value indexer will then no longer find it.
			return GetQueueEntryKey( hnQueueEntry.PubAction, hnQueueEntry.Audience, hnQueueEntry.Effective );
		} 
		#endregion public static string GetQueueEntryKey( HNQueueEntry hnQueueEntry )
	}
}
