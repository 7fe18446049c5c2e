using System.Collections.Specialized;

namespace DalleMex.Common.Transformation
{
    /// <summary>
    /// The formats of a request, in the order they were added, keyed by format name.
    /// </summary>
    public class HNFormatCollection : NameObjectCollectionBase
    {
        public HNFormat this[int index] { get { return (HNFormat)BaseGet(index); } }
        public HNFormat this[string name] { get { return (HNFormat)BaseGet(name); } }

        public void Add(HNFormat format)
        {
            BaseAdd(format.Name, format);
        }

        /// <summary>
        /// Replaces the format of the same name, or adds it when there is none.
        /// </summary>
        public void Set(HNFormat format)
        {
            BaseSet(format.Name, format);
        }
    }
}
