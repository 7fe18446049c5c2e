/*
 * Binds one detector to a single schema entry and its matchers. Check runs every matcher, in the
 * order they were added, on the given paragraph or list item, and matchers report results through
 * Detector.
 */
using log4net;
using DalleMex.Common;
using DalleMex.Schema.Model;
using DalleMex.Common.Utilities;

namespace DalleMex.Conversion.Hypertext.Parser.Schema
{
	/// <summary>
	/// HnDetectorEntry class implements single detector entry.
	/// </summary>
	public class HnDetectorEntry
	{
		public HnDetector Detector;
		public HnMatcherCollection Matchers;
		/// <summary>
		/// Untyped, so each detector casts it back to its own mapping type, as the metadata
		/// detector does.
		/// </summary>
		public object SchemaEntry = null;

		public HnDetectorEntry(HnDetector detector, object schemaEntry)
		{
			Detector = detector;
			Matchers = new HnMatcherCollection(this);

			SchemaEntry = schemaEntry;
		}

		public void Check(HnParagraphElement hnParagraphElement)
		{
			for (int i = 0, count = Matchers.Count; i < count; i++)
			{
				Matchers[i].FindMatch(hnParagraphElement);
			}
		}

		public void Check(HnListItemElement hnListItemElement)
		{
			for (int i = 0, count = Matchers.Count; i < count; i++)
			{
				Matchers[i].FindMatch(hnListItemElement);
			}
		}
	}
}
