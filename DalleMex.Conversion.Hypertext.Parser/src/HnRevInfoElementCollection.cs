namespace DalleMex.Conversion.Hypertext.Parser
{
	using System;
	using System.Text;
	
	/// <summary>
	/// This class handles a collection of revInfo elements.
	/// </summary>
	/// <remarks>This collection is a container for storing revInfo elements.</remarks>
	public class HnRevInfoElementCollection : HnBaseNamedElementCollection
	{
		/// <summary>
		/// Indexer to return revInfo node by its index
		/// </summary>
		/// <param name="index">The position of the revInfo element</param>
		public HnRevInfoElement this[int index] { get { return (HnRevInfoElement)BaseGet(index);}}

		/// <summary>
		/// Indexer to return revInfo node by its id
		/// </summary>
		/// <param name="id">The id of the revInfo element</param>
		public HnRevInfoElement this[string id] { get { return (HnRevInfoElement)BaseGet(id);}}

		/// <summary>
		/// Constructor
		/// </summary>
		public HnRevInfoElementCollection() {}

		/// <summary>
		/// Returns an array containing all revInfo ids bound in this collection
		/// </summary>
		public string[] AllIds { get { return BaseGetAllKeys();}}
		
		/// <summary>
		/// Returns an array containing all revInfo elements bound in this collection
		/// </summary>
		public HnRevInfoElement[] AllRevInfos { get{return (HnRevInfoElement[])BaseGetAllValues(typeof(HnRevInfoElement));}}

		/// <summary>
		/// Add element to the collection using the value of its id as key, unless the key is already present
		/// </summary>
		/// <param name="hnRevInfoElement">An HnRevInfoElement which has the id attribute</param>
		/// <returns>A string which is the key the element was stored with</returns>
		public string Add(HnRevInfoElement hnRevInfoElement)
		{
			string id = hnRevInfoElement.Attributes.Id;
            // When the id is already present, the new element is not stored, yet its id is still
            // returned. The caller cannot tell a skipped add from a stored one.
            if(BaseGet(id) == null) BaseAdd(id, hnRevInfoElement);
			return id;
		}
		
		public void Remove(HnRevInfoElement hnRevInfoElement)
		{
			// Removes whatever is stored under this element's id, even if it is a different
			// instance with the same id.
			BaseRemove(hnRevInfoElement.Attributes.Id);
		}

		/// <summary>
		/// Overloaded. Returns the Dallemex XML representation of the whole collection.
		/// </summary>
		/// <returns>A string containing the HnXml representation</returns>
		public override string ToHnXml() { return this.ToHnXml("");	}
		
		/// <summary>
		/// Overloaded. Returns the Dallemex XML representation of the whole collection.
		/// </summary>
		/// <param name="indent">The indentation given as String for the output</param>
		/// <returns>A string containing the HnXml representation</returns>
		public override string ToHnXml(string indent)
		{
			StringBuilder buffer = new StringBuilder();
			// Elements are written in index order. The collection adds no separators between them.
			for (int i=0, j=this.Count; i<j; i++) buffer.Append(this[i].ToHnXml(indent));
			return buffer.ToString();
		}

	}
}
