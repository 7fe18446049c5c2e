namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// This class handles a collection of row elements.
	/// </summary>
	/// <remarks>This collection is a container for storing row elements.</remarks>
	public class HnTableRowElementCollection : HnBaseElementCollection
	{
		/// <summary>
		/// Indexer to return element node by its index
		/// </summary>
		/// <param name="index">The position of the element</param>
		public HnTableRowElement this[int index] { get { return (HnTableRowElement)this.List[index];}}

		/// <summary>
		/// Constructor
		/// </summary>
        public HnTableRowElementCollection() {}

		/// <summary>
		/// Returns an array containing all elements bound in this collection
		/// </summary>
		public HnTableRowElement[] AllRows { get{return (HnTableRowElement[])InnerList.ToArray(typeof(HnTableRowElement));}}

		/// <summary>
		/// Add a row element to the end of the collection
		/// </summary>
		/// <param name="hnElement">The row element to add</param>
		/// <returns>The position the element was stored at</returns>
		public int Add(HnTableRowElement hnElement) { return this.List.Add(hnElement);}
		
	}
}
