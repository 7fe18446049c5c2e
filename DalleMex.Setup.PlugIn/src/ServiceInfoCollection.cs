using System.Collections.Specialized;

namespace DalleMex.Setup.PlugIn
{
    /// <summary>
    /// This is one-level list of vales.
    /// </summary>
    public class ServiceInfoCollection : NameObjectCollectionBase
    {
        #region Public Properties
        /// <summary>
        /// Gets the serviceInfo at the specified index.
        /// </summary>
        /// <param name="index">The position of the item in the DataCollection instance.
        /// The position is a zero-based index.</param>
        /// <value>An instance of ServiceInfo.</value>
        public new ServiceInfo this[int index]
        {
            get
            {
                // BaseGet throws ArgumentOutOfRangeException when index is outside 0 to Count - 1.
                return (ServiceInfo)BaseGet(index);
            }
        }

        /// <summary>
        /// Gets the serviceInfo that has the specified name.
        /// </summary>
        /// <param name="name">The name of the item to locate. The search is case-insensitive.</param>
        /// <value>An instance of ServiceInfo.</value>
        public new ServiceInfo this[string name]
        {
            get
            {
                // The lookup is case-insensitive. It returns null when no item has this name, and
                // the first match when several do.
                return (ServiceInfo)BaseGet(name);
            }
        }
        #endregion

        #region Public Overriden Methods
        /// <summary>
        /// Adds a serviceInfo to this DataCollection instance.
        /// </summary>
        /// <param name="serviceInfo">The serviceInfo to add to collection.</param>
        public void Add(ServiceInfo serviceInfo)
        {
            // FileName is the key, so null items and items without a FileName are dropped silently
            // rather than stored.
            if (serviceInfo == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(serviceInfo.FileName))
            {
                return;
            }
            // BaseAdd does not replace an existing entry. A second item with the same FileName is
            // added as well, and lookups by name return the first one.
            BaseAdd(serviceInfo.FileName, serviceInfo);
        }
        #endregion

        #region Public Supports Methods
        /// <summary>
        /// Determines whether this DataCollection instance has the
        /// specified serviceInfo in the collection.
        /// </summary>
        /// <param name="name">The name of the item to locate. The search is case-insensitive.
        /// This name can be null.</param>
        /// <returns>true if the collection contains a serviceInfo with the 
        /// specified name; otherwise, false.</returns>
        public bool Contains(string name)
        {
            // Add never stores null, so a null here means no entry has this name.
            if (BaseGet(name) == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether this DataCollection instance has the
        /// specified serviceInfo in the collection.
        /// </summary>
        /// <param name="serviceInfo">The serviceInfo to check with.</param>
        /// <returns>true if the collection contains the specified
        /// serviceInfo; otherwise, false.</returns>
        public bool Contains(ServiceInfo serviceInfo)
        {
            // serviceInfo must not be null. The match is by FileName only, so another instance
            // with the same FileName also counts as contained.
            if (BaseGet(serviceInfo.FileName) == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the specified serviceInfo of this DataCollection instance.
        /// </summary>
        /// <param name="serviceInfo">The serviceInfo to remove from this collection.</param>
        public void Remove(ServiceInfo serviceInfo)
        {
            // Every entry with this FileName is removed. A name not in the collection is ignored.
            BaseRemove(serviceInfo.FileName);
        }
        #endregion
    }
}
