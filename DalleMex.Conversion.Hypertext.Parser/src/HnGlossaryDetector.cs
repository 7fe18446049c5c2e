/*
 * Finds glossary terms in a topic's text and replaces each matched run of inline nodes with either
 * an inline glossary definition or an external link. The constructor turns each term in the list
 * into one detector entry that carries that term's matcher. When a matcher fires, OnMatch reads
 * the term back from the entry and rewrites the matched node collection in place.
 */
using System;
using System.Collections;
using DalleMex.Conversion.Hypertext.Parser.Schema;
using DalleMex.Schema.Model;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnGlossaryDetector : HnDetector
	{
		public override HnDetector.HnExtractionMode ExtractionMode
		{
			get
			{
				return HnDetector.HnExtractionMode.Nodes;
			}
		}

		public override bool AllowMatchInLinkingElements
		{
			get
			{
				return false;
			}
		}

		public HnGlossaryDetector(HnTopic topic, ArrayList glossaryTerms) : base(topic)
		{
			HnDetectorEntry hnEntry;

			// Each item is cast to HNGlossaryTerm, so the list must hold only glossary terms.
			foreach (HNGlossaryTerm glossaryTerm in glossaryTerms)
			{
				hnEntry = new HnDetectorEntry(this, glossaryTerm);
				hnEntry.Matchers.Add(glossaryTerm.Matcher);
				hnDetectorEntries.Add(hnEntry);
			}
		}

		public override void OnMatch(HnMatcher hnMatcher, HnInlineContents matchedNodes)
		{
			HNGlossaryTerm glossaryTerm = (HNGlossaryTerm) hnMatcher.DetectorEntry.SchemaEntry;
			
			HnGlossaryElement hnGlossaryElement = null;
			HnLinkElement hnLinkElement = null;

			// The type is compared case-insensitively, so "Static" also qualifies. A static term
			// with an empty definition falls through to the link branch.
			if (glossaryTerm.Type.ToLower() == "static" && glossaryTerm.Definition != "")
			{
				hnGlossaryElement = new HnGlossaryElement();
				hnGlossaryElement.Term.AddRange(matchedNodes.AllNodes);
				hnGlossaryElement.Definition = glossaryTerm.Definition;

				matchedNodes.Clear();
				matchedNodes.Add(hnGlossaryElement);
			}
			else
			{
				hnLinkElement = new HnLinkElement("external");
				
				// Titel "reparieren" wie z. B. ":", am Ende u. ä. abschneiden
				string title = HnMatcher.GetSubtractedText(matchedNodes.InnerText, glossaryTerm.TitleSubtractors);
				// If subtracting the title parts leaves nothing, the matched nodes are left
				// unchanged and no link is made.
				if (title == "")
					return;

				hnLinkElement.Attributes.Topictitle = title.Trim();
				// Quote characters are stripped from both ends, so a configured value written as
				// "Manual" in quotes becomes Manual. The publication title is also trimmed of
				// whitespace first.
				hnLinkElement.Attributes.Pubtitle = glossaryTerm.Publication.Trim().Trim('"');
				hnLinkElement.Attributes.Handler = glossaryTerm.LinkHandler.Trim('"');
				hnLinkElement.Attributes.Param = glossaryTerm.LinkParameters.Trim('"');
				hnLinkElement.Attributes.Target = glossaryTerm.Frame.Trim('"');
				hnLinkElement.Contents.AddRange(matchedNodes.AllNodes);

				// The matched nodes now live inside the link, so the collection is emptied and
				// then holds only the new element.
				matchedNodes.Clear();
				matchedNodes.Add(hnLinkElement);
			}
		}	
	}
}
