using System.Collections;

namespace DalleMex.Conversion.Hypertext.Parser.Schema
{
	/// <summary>
	/// The entries of a detector, checked in the order they were added.
	/// </summary>
	public class HnDetectorEntryCollection : CollectionBase
	{
		public HnDetectorEntry this[int index]
		{
			get { return (HnDetectorEntry)List[index]; }
		}

		public int Add(HnDetectorEntry hnDetectorEntry)
		{
			return List.Add(hnDetectorEntry);
		}
	}
}
