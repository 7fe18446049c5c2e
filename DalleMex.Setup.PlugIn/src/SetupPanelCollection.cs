using System.Collections.Specialized;

namespace DalleMex.Setup.PlugIn
{
    /// <summary>
    /// This is one-level list of vales.
    /// </summary>
    public class SetupPanelCollection : NameObjectCollectionBase
    {
        #region Public Properties
        /// <summary>
        /// Gets the setupPanel at the specified index.
        /// </summary>
        /// <param name="index">The position of the item in the DataCollection instance.
        /// The position is a zero-based index.</param>
        /// <value>An instance of SetupPanel.</value>
        public new SetupPanel this[int index]
        {
            get
            {
                // BaseGet throws ArgumentOutOfRangeException for an index outside 0 to Count - 1.
                return (SetupPanel)BaseGet(index);
            }
        }

        /// <summary>
        /// Gets the setupPanel that has the specified plugInId.
        /// </summary>
        /// <param name="plugInId">The plugInId of the item to locate. The search is case-insensitive.</param>
        /// <value>An instance of SetupPanel.</value>
        public new SetupPanel this[string plugInId]
        {
            get
            {
                return (SetupPanel)BaseGet(plugInId);
            }
        }
        #endregion

        #region Public Overriden Methods
        /// <summary>
        /// Adds a setupPanel to this DataCollection instance.
        /// </summary>
        /// <param name="setupPanel">The setupPanel to add to collection.</param>
        public void Add(SetupPanel setupPanel)
        {
            if (setupPanel == null)
            {
                return;
            }
            // Null is ignored. A duplicate PlugInId is added as a second entry, and lookups by id
            // return the first one.
            BaseAdd(setupPanel.PlugInId, setupPanel);
        }
        #endregion

        #region Public Supports Methods
        /// <summary>
        /// Adds an installation setup setupPanel into the collection after the specified index.
        /// </summary>
        /// <param name="afterIndex">The position of the item in the DataCollection instance.</param>
        /// <param name="setupPanel">A new setupPanel to be included in the collection.</param>
        /// <returns>A zero-based index of a new setupPanel in the collection.</returns>
        public int InsertAfter(int afterIndex, SetupPanel setupPanel)
        {
            if (setupPanel == null)
            {
                return -1;
            }
            // The panel is appended at the end. Each later panel is then moved behind it in turn,
            // which leaves it at afterIndex + 1.
            BaseAdd(setupPanel.PlugInId, setupPanel);
            int pos = afterIndex + 1;
            // For example, with [A,B,C,D] and afterIndex 1, appending X gives [A,B,C,D,X]. Moving
            // C and D to the end gives [A,B,X,C,D], and 2 is returned. An afterIndex of -1 puts
            // the panel first.
            for (int i = pos, j = this.Count - 1; i < j; i++)
            {
                // Each removal shifts the rest down, so pos always holds the next panel to move.
                setupPanel = this[pos];
                BaseRemoveAt(pos);
                BaseAdd(setupPanel.PlugInId, setupPanel);
            }
            // This is afterIndex + 1 whatever the final position. When afterIndex is at or past
            // the old last index, no panel moves and the new panel stays at the end.
            return pos;
        }
        /// <summary>
        /// Determines whether this DataCollection instance has the
        /// specified setupPanel in the collection.
        /// </summary>
        /// <param name="plugInId">The plugInId of the item to locate. The search is case-insensitive.
        /// This name can be null.</param>
        /// <returns>true if the collection contains a setupPanel with the 
        /// specified plugInId; otherwise, false.</returns>
        public bool Contains(string plugInId)
        {
            if (BaseGet(plugInId) == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether this DataCollection instance has the
        /// specified setupPanel in the collection.
        /// </summary>
        /// <param name="setupPanel">The setupPanel to check with.</param>
        /// <returns>true if the collection contains the specified
        /// setupPanel; otherwise, false.</returns>
        public bool Contains(SetupPanel setupPanel)
        {
            // setupPanel must not be null. The match is by PlugInId only.
            if (BaseGet(setupPanel.PlugInId) == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the position of the setupPanel with the specified plugInId.
        /// </summary>
        /// <param name="plugInId">The plugInId of the setupPanel instance to find.</param>
        /// <returns>A zero-based index of the setupPanel with the specified plugInId. -1 if not found.</returns>
        public int IndexOf(string plugInId)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // == compares ordinally and case-sensitively, unlike the case-insensitive lookup
                // by id. Ids that differ only in case are not found here.
                if (this[i].PlugInId == plugInId)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns the previous SetupPanel with the specified plugInId.
        /// </summary>
        /// <param name="plugInId">The plugInId of the setupPanel instance to find.</param>
        /// <returns>A SetupPanel of the setupPanel with the specified plugInId. null if not found.</returns>
        public SetupPanel Previous(string plugInId)
        {
            // Starts at 1 because the first panel has no previous one. Returns null for the first
            // panel and for unknown ids.
            for (int i = 1; i < this.Count; i++)
            {
                if (this[i].PlugInId == plugInId)
                {
                    return this[i - 1];
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the next SetupPanel with the specified plugInId.
        /// </summary>
        /// <param name="plugInId">The plugInId of the setupPanel instance to find.</param>
        /// <returns>A SetupPanel of the setupPanel with the next of specified plugInId. null if not found.</returns>
        public SetupPanel Next(string plugInId)
        {
            // Stops before the last panel, which has no next one. Returns null for the last panel
            // and for unknown ids.
            for (int i = 0; i < this.Count - 1; i++)
            {
                if (this[i].PlugInId == plugInId)
                {
                    return this[i + 1];
                }
            }
            return null;
        }
        /// <summary>
        /// Removes the specified setupPanel of this DataCollection instance.
        /// </summary>
        /// <param name="setupPanel">The setupPanel to remove from this collection.</param>
        public void Remove(SetupPanel setupPanel)
        {
            // Removes every entry with this PlugInId. setupPanel must not be null.
            BaseRemove(setupPanel.PlugInId);
        }
        #endregion
    }
}
