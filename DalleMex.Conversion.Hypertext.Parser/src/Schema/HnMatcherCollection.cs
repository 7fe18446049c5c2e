/*
 * Turns schema matcher definitions into runtime matcher objects and keeps them in order for one
 * detector entry. Each matcher is built with the detector entry passed to the constructor, and the
 * indexer hands them back typed as HnMatcher.
 */
using System.Collections;
using Hnx = DalleMex.Schema.Model;

namespace DalleMex.Conversion.Hypertext.Parser.Schema
{
	/// <summary>
	/// Summary description for HnMatcherCollection.
	/// </summary>
	public class HnMatcherCollection : CollectionBase
	{
		private HnDetectorEntry hnDetectorEntry;
		public HnMatcherCollection(HnDetectorEntry hnDetectorEntry)
		{
			this.hnDetectorEntry = hnDetectorEntry;
		}

		public HnMatcher this[int index]
		{
			get
			{
				return (HnMatcher)List[index];
			}
		}

		public void Add(Hnx.HNMatcher schemaMatcher)
		{
			// The MatcherType string picks both the wrapper and the cast. A type not listed is
			// dropped without error, and a string that does not match the object's actual class
			// makes the cast throw.
			switch(schemaMatcher.MatcherType)
			{
				case "StyleMatcher":
					List.Add(new HnStyleMatcher((Hnx.HNStyleMatcher)schemaMatcher, hnDetectorEntry));
					break;
				case "FormatMatcher":
					List.Add(new HnFormatMatcher((Hnx.HNFormatMatcher)schemaMatcher, hnDetectorEntry));
					break;
				case "PatternMatcher":
					List.Add(new HnPatternMatcher((Hnx.HNPatternMatcher)schemaMatcher, hnDetectorEntry));
					break;
				case "FieldMatcher":
					List.Add(new HnFieldMatcher((Hnx.HNFieldMatcher)schemaMatcher, hnDetectorEntry));
					break;
				case "PropertyMatcher":
					List.Add(new HnPropertyMatcher((Hnx.HNPropertyMatcher)schemaMatcher, hnDetectorEntry));
					break;
			}
		}
	}
}
