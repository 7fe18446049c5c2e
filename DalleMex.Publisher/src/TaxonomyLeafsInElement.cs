using System.Collections;
using System.Collections.Specialized;

namespace DalleMex.Publisher
{
    /// <summary>
    /// Groups leaves by ParentElementId: each key maps to an ArrayList of leaves, and the indexers
    /// hand out copies as TaxonomyLeaf arrays, so editing a returned array does not change the
    /// stored group.
    /// </summary>
    class TaxonomyLeafsInElement : NameObjectCollectionBase
    {
        #region Properties

        /// <summary>
        /// Returns a string[] of all keys in the Element.
        /// </summary>
        public string[] AllIds
        {
            get { return this.BaseGetAllKeys(); }
        }

        /// <summary>
        /// This indexer allows to iterate all levels.
        /// </summary>
        public TaxonomyLeaf[] this[int index]
        {
            get
            {
                try
                {
                    // A negative position yields null rather than an exception; positions past the
                    // end are caught below and also yield null.
                    if(index < 0)
                        return null;
                    ArrayList TaxonomyLeafsInElementTmp = (ArrayList)this.BaseGet(index);
                    if(TaxonomyLeafsInElementTmp == null)
                        return null;
                    // ToArray with the element type throws if the list holds anything other than a
                    // TaxonomyLeaf; the catch turns that into null as well.
                    return (TaxonomyLeaf[])TaxonomyLeafsInElementTmp.ToArray(typeof(TaxonomyLeaf));
                }
                catch
                {
                    // Every failure gives null here, while the string indexer gives an empty array
                    // for an unknown key, so callers must check both forms.
                    return null;
                }
            }
        }

        /// <summary>
        /// This indexer allows to seek for a specific key.
        /// </summary>
        public TaxonomyLeaf[] this[string id]
        {
            get
            {
                // A null key is allowed by NameObjectCollectionBase and finds the group of leaves
                // whose ParentElementId is null.
                ArrayList TaxonomyLeafsInElementTmp = (ArrayList)this.BaseGet(id);
                if(TaxonomyLeafsInElementTmp != null)
                    return (TaxonomyLeaf[])TaxonomyLeafsInElementTmp.ToArray(typeof(TaxonomyLeaf));
                return new TaxonomyLeaf[0];
            }
        }

        #endregion

        #region Constructor

        public TaxonomyLeafsInElement() : base() {}
        #endregion

        #region Methods
        /// <summary>
        /// Add all the items to the element that have belong to that level.
        /// </summary>
        /// <param name="Leaf">The leaf to add.</param>
        public void Add(TaxonomyLeaf Leaf)
        {
            // The first leaf for an element creates its list; later leaves are appended to that
            // same list in insertion order, with no duplicate check.
            if (this.BaseGet(Leaf.ParentElementId) == null)
            {
                ArrayList TaxonomyLeafsInElementTmp = new ArrayList();
                // The list is registered before the leaf is added; it is the same reference, so
                // the leaf still ends up in the stored list.
                this.BaseAdd(Leaf.ParentElementId, TaxonomyLeafsInElementTmp);
                TaxonomyLeafsInElementTmp.Add(Leaf);
            }
            else
            {
                ArrayList TaxonomyLeafsInElementTmp = (ArrayList)this.BaseGet(Leaf.ParentElementId);
                TaxonomyLeafsInElementTmp.Add(Leaf);
                // The list was changed in place, so this set stores the same reference again.
                this.BaseSet(Leaf.ParentElementId, TaxonomyLeafsInElementTmp);
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            this.BaseClear();
        }

        /// <summary>
        /// Remove the specified key.
        /// </summary>
        /// <param name="id">Name of the key.</param>
        public void Remove(string id)
        {
            this.BaseRemove(id);
        }

        #endregion
    }
}
