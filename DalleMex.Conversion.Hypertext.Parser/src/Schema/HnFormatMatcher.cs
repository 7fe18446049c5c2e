/*
 * Finds runs of paragraph or list item content whose character and paragraph formatting meets one
 * HNFormatMatcher's criteria, and hands each run to the owning detector. FindMatch stores the
 * paragraph attributes in pac, which isFormatMatching reads for its indentation and alignment
 * checks. It then dispatches on the detector's extraction mode. In Nodes mode, matchNodes splits
 * the children into a leading run, a middle and a trailing run; OnMatch may rewrite the runs
 * before they are reassembled. Text mode collects matched text through matchText, and None mode
 * only reports that something matched. The recursive helpers return their results through the
 * inherited matchedContentsFromFirst, matchedContentsToLast and matchedText fields.
 */
using System;
using System.Text;
using System.Reflection;

using log4net;
using DalleMex.Schema.Model;
using DalleMex.Conversion.Hypertext.Parser.AttributeTypes;

namespace DalleMex.Conversion.Hypertext.Parser.Schema
{
	/// <summary>
	/// Class supporting the matching algorithm for format matchers.
	/// </summary>
	/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnFormatMatcher"]/*' />
	public class HnFormatMatcher : HnMatcher
	{
		#region Private static data
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		#endregion

		private HNFormatMatcher matcher;
		/// <summary>
		/// Paragraph attributes of the element being matched. FindMatch sets it first, and
		/// isFormatMatching reads it, so it must also be set before calling isFormatMatching
		/// directly.
		/// </summary>
		private HnParagraphAttributeCollection pac;
		/// <summary>
		/// Recomputed by each FindMatch from the helper's result; it is false as soon as any node
		/// considered there failed to match.
		/// </summary>
		private bool isFullMatch = false;

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnFormatMatcher"]/Member[@name="PAC"]/*' />
		public HnParagraphAttributeCollection PAC
		{
			get { return pac; }
			set { pac = value; }
		}
		/// <inherit />
		public override string SubtractionPattern
		{
			get { return matcher.SubFormat; }
		}
		/// <inherit />
		public override bool IsFullMatch
		{
			get { return isFullMatch; }
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnFormatMatcher"]/Member[@name="Constructor"]/*' />
		public HnFormatMatcher(HNFormatMatcher matcher, HnDetectorEntry hnDetectorEntry) : base(hnDetectorEntry)
		{
			this.matcher = matcher;
		}

		/// <inherit />
		public override void FindMatch(HnParagraphElement hnParagraphElement)
		{
			try
			{
				// Assigned before isFormatMatching runs, because the indentation and alignment
				// checks read pac.
				pac = hnParagraphElement.CombinedStyleAttributes;
				// The paragraph's own character style decides whether children without their own
				// character formatting match.
				bool parentIsMatched = isFormatMatching(hnParagraphElement.CombinedStyleAttributes.CharacterStyle);

				switch (DetectorEntry.Detector.ExtractionMode)
				{
					case HnDetector.HnExtractionMode.Nodes:
						matchedContentsFromFirst = new HnInlineContents();
						matchedContentsToLast = new HnInlineContents();

						// matchNodes leaves the unmatched middle as the paragraph's children and
						// returns the leading and trailing matched runs in the two fields. Runs
						// lying between unmatched nodes were already passed to OnMatch inside it.
						// For children [A, B, C] where only A and C match, this gives leading [A],
						// middle [B] and trailing [C].
						isFullMatch = matchNodes(hnParagraphElement, parentIsMatched);

						if (matchedContentsFromFirst.Count > 0 || matchedContentsToLast.Count > 0)
						{
							// The children are rebuilt in document order: the processed leading
							// run, the remaining children, then the processed trailing run. Each
							// run first has the subtraction pattern applied, and OnMatch may then
							// replace its nodes, for example with one wrapper element.
							HnInlineContents newChildren = new HnInlineContents();

							if (matchedContentsFromFirst.Count > 0)
							{
								applySubtraction(matchedContentsFromFirst, SubtractionPattern, null, null);
								DetectorEntry.Detector.OnMatch(this, matchedContentsFromFirst);

								newChildren.AddRange(matchedContentsFromFirst.AllNodes);
							}

							newChildren.AddRange(hnParagraphElement.Children);

							if (matchedContentsToLast.Count > 0)
							{
								applySubtraction(matchedContentsToLast, SubtractionPattern, null, null);
								DetectorEntry.Detector.OnMatch(this, matchedContentsToLast);

								newChildren.AddRange(matchedContentsToLast.AllNodes);
							}

							hnParagraphElement.Contents.Clear();
							hnParagraphElement.Contents.AddRange(newChildren.AllNodes);
						}
						break;
					case HnDetector.HnExtractionMode.Text:
						matchedText = new StringBuilder();
						isFullMatch = matchText(hnParagraphElement, parentIsMatched);

						if (matchedText.Length > 0)
							DetectorEntry.Detector.OnMatch(this, GetSubtractedText(matchedText.ToString(), SubtractionPattern));
						break;
					case HnDetector.HnExtractionMode.None:
					default:
						matchedText = new StringBuilder();
						isFullMatch = matchText(hnParagraphElement, parentIsMatched);

						if (matchedText.Length > 0)
							DetectorEntry.Detector.OnMatch(this);
						break;
				}

			}
			catch(Exception e)
			{
				// Failures are logged and swallowed, so one paragraph does not stop detection for
				// the rest.
				log.WarnFormat("Can not detect links/metadata/glossaries in paragraph '{0}' using format matcher due to exception [{1}].", hnParagraphElement.InnerText, e.Message);
			}
		}

		/// <inherit />
		public override void FindMatch(HnListItemElement hnListItemElement)
		{
			// A list item without a parent list has no formatting to test against and is skipped.
			if (hnListItemElement.ParentNode == null)
				return;

			try
			{
				// The parent must be an HnListElement. Any other parent throws
				// InvalidCastException, which is caught and logged below.
				HnListElement parentList = (HnListElement)hnListItemElement.ParentNode;
				// The list's paragraph style supplies both pac and the inherited character style;
				// the rest mirrors the paragraph overload.
				pac = parentList.CombinedStyleAttributes.ParagraphStyle;
				bool parentIsMatched = isFormatMatching(parentList.CombinedStyleAttributes.ParagraphStyle.CharacterStyle);

				switch (DetectorEntry.Detector.ExtractionMode)
				{
					case HnDetector.HnExtractionMode.Nodes:

						matchedContentsFromFirst = new HnInlineContents();
						matchedContentsToLast = new HnInlineContents();

						isFullMatch = matchNodes(hnListItemElement, parentIsMatched);

						if (matchedContentsFromFirst.Count > 0 ||
							matchedContentsToLast.Count > 0)
						{
							HnInlineContents newChildren = new HnInlineContents();

							if (matchedContentsFromFirst.Count > 0)
							{
								applySubtraction(matchedContentsFromFirst, SubtractionPattern, null, null);
								DetectorEntry.Detector.OnMatch(this, matchedContentsFromFirst);

								newChildren.AddRange(matchedContentsFromFirst.AllNodes);
							}
       
							newChildren.AddRange(hnListItemElement.Children);

							if (matchedContentsToLast.Count > 0)
							{
								applySubtraction(matchedContentsToLast, SubtractionPattern, null, null);
								DetectorEntry.Detector.OnMatch(this, matchedContentsToLast);

								newChildren.AddRange(matchedContentsToLast.AllNodes);
							}

							hnListItemElement.Contents.Clear();
							hnListItemElement.Contents.AddRange(newChildren.AllNodes);
						}                    
						break;
					case HnDetector.HnExtractionMode.Text:
						matchedText = new StringBuilder();
						isFullMatch = matchText(hnListItemElement, parentIsMatched);
     
						if (matchedText.Length > 0)
							DetectorEntry.Detector.OnMatch(this, GetSubtractedText(matchedText.ToString(), SubtractionPattern));
						break;
					case HnDetector.HnExtractionMode.None:
					default:
						matchedText = new StringBuilder();
						isFullMatch = matchText(hnListItemElement, parentIsMatched);
      
						if (matchedText.Length > 0)
							DetectorEntry.Detector.OnMatch(this);
						break;
				}

			}
			catch(Exception e)
			{
				log.WarnFormat("Can not detect links/metadata/glossaries in list paragraph '{0}' using format matcher due to exception [{1}].", hnListItemElement.InnerText, e.Message);
			}
		}

		#region matchText
		private bool matchText(IHnParentElement parentElement, bool parentIsMatched)
		{
			// Inner content elements are skipped, as are links and glossaries when the detector
			// disallows them. They return true so they do not spoil a full match.
			if (parentElement is HnInnerContentElement ||
				((parentElement is HnLinkElement || parentElement is HnGlossaryElement) &&
				!DetectorEntry.Detector.AllowMatchInLinkingElements))
				return true;

			bool fullMatchHere = true;
			HnNode childNode;
			HnNode[] nodes = parentElement.Children;
			bool childIsMatched = parentIsMatched;

			for (int i = 0, childNodesCount = nodes.Length; i < childNodesCount; i++)
			{
				childNode = nodes[i];

				switch (childNode.TagName)
				{
					// A character element is judged by its own combined attributes, regardless of
					// its parent's result.
					case HnCharacterElement.ElementName:
						HnCharacterElement ch = (HnCharacterElement)childNode;
						childIsMatched = isFormatMatching(ch.CombinedStyleAttributes);
						break;
					case HnContentElement.ElementName:
					case HnLinkElement.ElementName:
						// Content and link elements match only if the detector allows linking
						// elements and the parent matched.
						childIsMatched = DetectorEntry.Detector.AllowMatchInLinkingElements &&
							parentIsMatched;
						break;
					default:
						// Any other node takes the parent's result.
						childIsMatched = parentIsMatched;
						break;
				}

				if (childNode is IHnParentElement)
				{
					if (!matchText((IHnParentElement)childNode, childIsMatched))
						fullMatchHere = false;
				}
				else
				{
					// Matched leaf text joins the current run.
					if (childIsMatched)
						matchedText.Append(childNode.InnerText);
					else
						fullMatchHere = false;
				}

				// An unmatched child ends the current run. The text gathered so far is reported,
				// including text from matching descendants of that child, and a new run begins.
				// Leaves "a" matched, "b" unmatched and "c" matched give two reports: "a" here,
				// and "c" at the caller.
				if (matchedText.Length > 0 && !childIsMatched)
				{
					DetectorEntry.Detector.OnMatch(this, GetSubtractedText(matchedText.ToString(), SubtractionPattern));
					matchedText = new StringBuilder();
				}
			}

			return fullMatchHere;
		}
		#endregion

		#region matchNodes
		private bool matchNodes(IHnParentElement parentElement, bool parentIsMatched)
		{
			// A childless element matches exactly when its parent does.
			if (parentElement.Children.Length == 0)
				return parentIsMatched;

			// These elements are not entered and count as unmatched, so the caller keeps them
			// whole in the middle.
			if (parentElement is HnInnerContentElement ||
				parentElement is HnVmlElement ||
				((parentElement is HnLinkElement || parentElement is HnGlossaryElement) &&
				!DetectorEntry.Detector.AllowMatchInLinkingElements))
				return false;

			bool fullMatchHere = true;
			// newChildNodes gathers the leading matched run and grows only while middleNodes is
			// empty. newToLast gathers the pending run that follows an unmatched node. middleNodes
			// holds everything that stays inside this element.
			HnInlineContents newChildNodes = new HnInlineContents();
			HnInlineContents newToLast = new HnInlineContents();

			HnNode childNode;
			HnNode[] nodes = parentElement.Children;

			HnInlineContents middleNodes = new HnInlineContents();
			bool childIsMatched = parentIsMatched;
			for (int i = 0, childNodesCount = nodes.Length; i < childNodesCount; i++)
			{
				childNode = nodes[i];


				switch (childNode.TagName)
				{
					case HnCharacterElement.ElementName:
						HnCharacterElement ch = (HnCharacterElement)childNode;
						childIsMatched = isFormatMatching(ch.CombinedStyleAttributes);
						break;
					case HnContentElement.ElementName:
					case HnLinkElement.ElementName:
						childIsMatched = DetectorEntry.Detector.AllowMatchInLinkingElements &&
							parentIsMatched;
						break;
					default:
						childIsMatched = parentIsMatched;
						break;
				}


				if (childNode is IHnParentElement)
				{
					// Between siblings both result fields are empty, so the recursive call reports
					// only the child's own runs, and an early return leaves them empty. A fully
					// matched child gets all its nodes back from the leading run. The child then
					// joins the leading run or, once an unmatched node has been seen, the pending
					// run.
					if (matchNodes((IHnParentElement)childNode, childIsMatched))
					{
						((IHnParentElement)childNode).Children = matchedContentsFromFirst.AllNodes;
						matchedContentsFromFirst = new HnInlineContents();

						if (middleNodes.Count == 0)
							newChildNodes.Add(childNode);
						else
							newToLast.Add(childNode);
					}
					else
					{
						// A partly matched child is split into up to three parts. A shallow clone
						// holding its leading matched nodes joins the current run, the original
						// keeps its unmatched middle, and a clone holding its trailing matched
						// nodes starts a new pending run. For example, <b>[x, y, z]</b> with only
						// y unmatched becomes <b>[x]</b>, <b>[y]</b>, <b>[z]</b>.
						bool wasSplit = matchedContentsFromFirst.Count > 0;
						if (matchedContentsFromFirst.Count > 0)
						{
							IHnParentElement clonedNode = (IHnParentElement)childNode.Clone(false);
							clonedNode.Children = matchedContentsFromFirst.AllNodes;
							matchedContentsFromFirst = new HnInlineContents();

							if (middleNodes.Count == 0)
								newChildNodes.Add((HnNode)clonedNode);
							else
								newToLast.Add((HnNode)clonedNode);
						}

						// The pending run ends here. It is subtracted and passed to OnMatch, and
						// its nodes, possibly replaced, move into the middle ahead of this child.
						if (newToLast.Count > 0)
						{
							applySubtraction(newToLast, SubtractionPattern, null, null);
							DetectorEntry.Detector.OnMatch(this, newToLast);

							int ItemsCount = newToLast.Count;

							for (int item = 0; item < ItemsCount; item++)
								middleNodes.Add(newToLast[item]);

							newToLast = new HnInlineContents();
						}

						// The original child stays unless all its content moved into clones. An
						// unsplit child, such as a skipped link, stays whole.
						if (((IHnParentElement)childNode).Children.Length > 0 ||
							(!wasSplit && matchedContentsToLast.Count == 0))
							middleNodes.Add(childNode);

						if (matchedContentsToLast.Count > 0)
						{
							IHnParentElement clonedNode = (IHnParentElement)childNode.Clone(false);
							clonedNode.Children = matchedContentsToLast.AllNodes;
							matchedContentsToLast = new HnInlineContents();

							newToLast.Add((HnNode)clonedNode);
						}

						fullMatchHere = false;
					}
				}
				else
				{
					if (childIsMatched)
					{
						// Before the first unmatched node, a match extends the leading run; after
						// it, a match extends the pending run.
						if (middleNodes.Count == 0)
							newChildNodes.Add(childNode);
						else
							newToLast.Add(childNode);
					}
					else
					{
						// An unmatched leaf closes the pending run the same way an unmatched
						// parent does.
						if (newToLast.Count > 0)
						{
							applySubtraction(newToLast, SubtractionPattern, null, null);
							DetectorEntry.Detector.OnMatch(this, newToLast);

							int ItemsCount = newToLast.Count;

							for (int item = 0; item < ItemsCount; item++)
								middleNodes.Add(newToLast[item]);

							newToLast = new HnInlineContents();
						}

						middleNodes.Add(childNode);

						fullMatchHere = false;
					}
				}

				// Each child is detached once handled. The loop iterates the snapshot taken above,
				// and the element's children are rebuilt from middleNodes after the loop.
				parentElement.RemoveChild(childNode);
			}

			// The leading and pending runs go back through the fields, so the caller places them
			// before and after this element. A run that ends the element is reported by the
			// caller, not here.
			matchedContentsFromFirst = newChildNodes;
			parentElement.Children = middleNodes.AllNodes;
			matchedContentsToLast = newToLast;

			// True only when no child was unmatched.
			return fullMatchHere;
		}
		#endregion

		/// <summary>
		/// Method determining if the properties of a character pass their associated criteria
		/// in a given CharacterMatching section of a given matching schema.
		/// </summary>
		/// <param name="cac">
		/// The sntity whose properties are to be checked.
		/// </param>
		/// <returns>
		/// true if the properties pass all current criteria, false otherwise.
		/// </returns>
		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnFormatMatcher"]/Member[@name="isFormatMatching"]/*' />
		public bool isFormatMatching(HnCharacterAttributeCollection cac)
		{
			//
			// check font name
			//
			if (matcher.FontCheck)
			{
				// Every enabled check must pass. A null character collection fails the font, size
				// and effect checks, and a null pac fails the indentation and alignment checks.
				if (cac == null)
					return false;

				// Font names are compared without regard to case.
				string toMatch = matcher.FontName.ToLower();
				string curFont = cac.FontName.ToLower();

				if (toMatch != curFont)
					return false;
			}

			//
			// check font size
			//
			if (matcher.FontSizeCheck)
			{
				if (cac == null)
					return false;
				
				// Both sizes are read as point lengths and compared with HnLength's inequality
				// operator.
				HnLength toMatch = new HnLength(matcher.FontSize, "pt");
				HnLength cur = new HnLength(cac.FontSize, "pt");

				if (toMatch != cur)
					return false;
			}

			//
			// check font indentation
			//
			if (matcher.FontIndentationCheck)
			{
				if (pac == null)
					return false;

				HnLength toMatch = new HnLength(matcher.FontIndentation, "pt");
				HnLength cur = new HnLength(pac.MarginLeft, "pt");

				// Indentation is compared only when both values are positive, so a matcher asking
				// for 18pt still passes a paragraph with zero left margin.
				if (toMatch.Number > 0 && cur.Number > 0 && toMatch != cur)
					return false;
			}

			//
			// check font alignment
			//
			if (matcher.FontAlignmentCheck)
			{
				if (pac == null)
					return false;
         
				string toMatch = matcher.FontAlignment.ToLower();
				string cur = pac.Align.ToLower();

				// A paragraph with no alignment value passes.
				if(cur != "" && toMatch != cur)
					return false;
			} 

			//
			//	check effects
			//
			if (matcher.EffectsCheck)
			{
				if(cac == null)
					return false;

				// Each flag counts as set only when the attribute string is exactly "1".
				bool bold = cac.Bold == "1";
				bool italic = cac.Italic == "1";
				bool underline = cac.Underline == "1";

				// NormalCheck rejects any of bold, italic or underline. The other checks only
				// require their own effect, so bold italic text passes a check for bold alone.
				if(matcher.NormalCheck && (bold || italic || underline))
					return false;

				if(matcher.BoldCheck && !bold)
					return false;

				if(matcher.ItalicCheck && !italic)
					return false;

				if(matcher.UnderlineCheck && !underline)
					return false;
			}

			// All enabled checks passed. With no checks enabled, any input matches, a null
			// collection included.
			return true;
		}
	}
}
