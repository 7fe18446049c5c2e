/*
 * Detector that turns matched text into link elements pointing at another topic or publication.
 * Each HNHyperlinkDetection becomes a detector entry with its matcher. On a match, OnMatch derives
 * the topic and publication titles from the matched text. Only when at least one title is
 * non-empty does it wrap the matched nodes in a link carrying the detection's settings.
 */
using System;
using System.Collections;
using log4net;

using DalleMex.Schema.Model;
using DalleMex.Conversion.Hypertext.Parser.Schema;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Class supporting the activity of detecting references to external topics.
	/// </summary>
	/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnHyperlinkDetector"]/*' />
	public class HnHyperlinkDetector : HnDetector
	{
		public override HnExtractionMode ExtractionMode
		{
			get { return HnExtractionMode.Nodes; }
		}

		/// <summary>
		/// Returning false makes matchers skip existing link and glossary elements, so links are
		/// never nested.
		/// </summary>
		public override bool AllowMatchInLinkingElements
		{
			get { return false; }
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnHyperlinkDetector"]/Constructor[@name="HnHyperlinkDetector"]/*' />
		public HnHyperlinkDetector(HnTopic topic, ArrayList hyperlinkDetections)
			: base(topic)
		{
			HnDetectorEntry hnDetectorEntry;
			foreach (HNHyperlinkDetection hyperlinkDetection in hyperlinkDetections)
			{
				hnDetectorEntry = new HnDetectorEntry(this, hyperlinkDetection);
				hnDetectorEntry.Matchers.Add(hyperlinkDetection.Matcher);
				hnDetectorEntries.Add(hnDetectorEntry);
         }
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnHyperlinkDetector"]/Member[@name="OnMatch"]/*' />
		public override void OnMatch(HnMatcher hnMatcher, HnInlineContents matchedNodes)
		{
			HNHyperlinkDetection hyperlinkDetection = (HNHyperlinkDetection)hnMatcher.DetectorEntry.SchemaEntry;
			// The comparison ignores case; any other setting yields "external".
			string destination = hyperlinkDetection.SearchForTargetTopics.ToLower() == "the same publication" ? "internal" : "external";

			HnLinkElement hnLinkElement = new HnLinkElement(destination);

			string textToEvaluate = matchedNodes.InnerText;

			// Each title is whatever the matching set of subtraction matchers leaves of the whole
			// matched text.
			string TargetTopicTitle = HnMatcher.GetSubtractedText(textToEvaluate, hyperlinkDetection.SubtractionMatchersProducingTargetTopicTitle);
			string PublicationTitle = HnMatcher.GetSubtractedText(textToEvaluate, hyperlinkDetection.SubtractionMatchersProducingPublicationTitle);

			if (TargetTopicTitle != "")
			{
				// A template containing %T gets the extracted text substituted, so "Chapter %T"
				// with "5" gives "Chapter 5". A non-empty template without %T keeps the extracted
				// text unchanged. An empty template discards the title.
				if (hyperlinkDetection.TargetTopicTitle != "")
				{
					if (hyperlinkDetection.TargetTopicTitle.IndexOf("%T") != -1)
						TargetTopicTitle = hyperlinkDetection.TargetTopicTitle.Replace("%T", TargetTopicTitle);
				}
				else
					TargetTopicTitle = "";
			}

			// Applies the same rules as for the topic title, with %P as the placeholder.
			if (PublicationTitle != "")
			{
				if (hyperlinkDetection.PublicationTitle != "")
				{
					if (hyperlinkDetection.PublicationTitle.IndexOf("%P") != -1)
						PublicationTitle = hyperlinkDetection.PublicationTitle.Replace("%P", PublicationTitle);
				}
				else
					PublicationTitle = "";
			}

			if (TargetTopicTitle != "")
				hnLinkElement.Attributes.Topictitle = TargetTopicTitle.Trim();

			if (PublicationTitle != "")
				hnLinkElement.Attributes.Pubtitle = PublicationTitle.Trim();

			// When neither title is set, the method returns before touching matchedNodes, so the
			// text stays unlinked.
			if (hnLinkElement.Attributes.Pubtitle == "" && hnLinkElement.Attributes.Topictitle == "")
				return;

			hnLinkElement.Attributes.Database = hyperlinkDetection.DatabaseToSearch;
			hnLinkElement.Attributes.Handler = hyperlinkDetection.LinkResolutionASPX;
			hnLinkElement.Attributes.Param = hyperlinkDetection.AdditionalParameters;
			hnLinkElement.Attributes.Target = hyperlinkDetection.Frame;
			
			// The matched nodes move into the link, and the link becomes the only node in
			// matchedNodes for the caller to splice back.
			hnLinkElement.Contents.AddRange(matchedNodes.AllNodes);

			matchedNodes.Clear();
			matchedNodes.Add(hnLinkElement);
		}

	}
}
