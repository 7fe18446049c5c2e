/*
 * Groups TaxonomyLeaf objects by their ParentElementId, keeping one ArrayList per parent id inside
 * a NameObjectCollectionBase. Add creates a parent's list the first time that id appears and
 * appends to it after that. The indexers copy a stored list out as a TaxonomyLeaf array, looked up
 * by position or by id.
 */
using System.Xml.XPath;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.Linq;

using DalleMex.Configuration;
using DalleMex.Domain;
using DalleMex.Configuration.Metadata;
using DalleMex.Publisher;
using DalleMex.Common;
using DalleMex.Taxonomy;
using DalleMex.Taxonomy.Data;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Publishing.WebControls;
using log4net;
using log4net.Config;

using System.Collections.Specialized;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Client;
using System.Security;
using Microsoft.SharePoint.Publishing.Fields;

namespace DalleMex.Publisher
{
    #region TaxonomyLeafsInElement

    internal class TaxonomyLeafsInElement : NameObjectCollectionBase
    {
        public string[] AllIds
        {
            get
            {
                return BaseGetAllKeys();
            }
        }

        public TaxonomyLeaf[] this[int index]
        {
            get
            {
                // Any lookup failure yields null here, whether the index is negative or BaseGet
                // throws for an index past the end, unlike the string indexer, which returns an
                // empty array.
                try
                {
                    if (index < 0)
                    {
                        return null;
                    }
                    ArrayList Leafs = (ArrayList)BaseGet(index);
                    // ArrayList.ToArray builds a new array, so callers editing the result leave
                    // the stored group untouched.
                    return (Leafs == null ? null : (TaxonomyLeaf[])Leafs.ToArray(typeof(TaxonomyLeaf)));
                }
                catch
                {
                    return null;
                }

            }
        }

        public TaxonomyLeaf[] this[string id]
        {
            get
            {
                ArrayList Leafs = (ArrayList)BaseGet(id);
                if (Leafs != null)
                {
                    return ((TaxonomyLeaf[])Leafs.ToArray(typeof(TaxonomyLeaf)));
                }
                // An unknown id gives an empty array rather than null, so callers can enumerate
                // without a null check.
                return new TaxonomyLeaf[0];
            }
        }

        public TaxonomyLeafsInElement()
            : base()
        { }

        public void Add(TaxonomyLeaf Leaf)
        {
            if (BaseGet(Leaf.ParentElementId) == null)
            {
                ArrayList Leafs = new ArrayList();
                // The list is registered before the leaf is appended, which works because the
                // collection holds the same list reference.
                BaseAdd(Leaf.ParentElementId, Leafs);

                Leafs.Add(Leaf);
            }
            else
            {
                ArrayList Leafs = (ArrayList)BaseGet(Leaf.ParentElementId);
                Leafs.Add(Leaf);
                BaseSet(Leaf.ParentElementId, Leafs);
            }
        }

        public void Clear()
        {
            BaseClear();
        }

        public void Remove(string id)
        {
            // Drops the whole group of leaves for that parent id, not a single leaf.
            BaseRemove(id);
        }
    }

    #endregion

}
