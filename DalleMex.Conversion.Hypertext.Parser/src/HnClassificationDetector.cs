/*
 * Detector that wraps formatted runs of paragraph content in classification elements. The
 * constructor registers one detector entry per HNContentClassification, each holding that
 * classification's matcher. When a matcher finds a run, it calls OnMatch with the matched nodes,
 * which are replaced in place by one wrapper carrying the CSS class.
 */
using System;
using System.Collections;
using log4net;

using DalleMex.Schema.Model;
using DalleMex.Conversion.Hypertext.Parser.Schema;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Class supporting the activity of detecting group of types of nodes constituting classifications
	/// of nodes.
	/// </summary>
	/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnClassificationDetector"]/*' />
	public class HnClassificationDetector : HnDetector
	{
		public override HnExtractionMode ExtractionMode
		{
			get { return HnExtractionMode.Nodes; }
		}

		/// <summary>
		/// Returning true lets matchers descend into link and glossary elements.
		/// </summary>
		public override bool AllowMatchInLinkingElements
		{
			get { return true; }
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnClassificationDetector"]/Constructor[@name="HnClassificationDetector"]/*' />
		public HnClassificationDetector(HnTopic topic, ArrayList contentClassifications)
			: base(topic)
		{
			HnDetectorEntry hnDetectorEntry;
			// Each item must be an HNContentClassification, or the foreach cast throws.
			foreach (HNContentClassification contentClassification in contentClassifications)
			{
				hnDetectorEntry = new HnDetectorEntry(this, contentClassification);
				hnDetectorEntry.Matchers.Add(contentClassification.Matcher);
				hnDetectorEntries.Add(hnDetectorEntry);
			}
		}

		public override void OnMatch(HnMatcher hnMatcher, HnInlineContents matchedNodes)
		{
			HnClassificationElement hnClassificationElement = new HnClassificationElement();

			// The matcher's IsFullMatch chooses the type "para"; otherwise the type is "text".
			if (hnMatcher.IsFullMatch) 
				hnClassificationElement.Attributes.Type = "para";
			else 
				hnClassificationElement.Attributes.Type = "text";

			hnClassificationElement.Attributes.CssClass = ((HNContentClassification)hnMatcher.DetectorEntry.SchemaEntry).CssClassification;		

			hnClassificationElement.Contents.AddRange(matchedNodes.AllNodes);

			// After the clear and re-add, the wrapper is the only node in the caller's list, and
			// the caller splices it back.
			matchedNodes.Clear();
			matchedNodes.Add(hnClassificationElement);		
		}
	}
}
