using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace DalleMex.Conversion.Hypertext.Parser.Schema
{
	/// <summary>
	/// For simply pattern matching a link or a metadata or else..
	/// </summary>
	public class HnPatternMatcher : HnMatcher
	{
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Pattern definition; PatternName is the search pattern and SubPattern the subtraction
		/// pattern.
		/// </summary>
		private DalleMex.Schema.Model.HNPatternMatcher matcher;
		private string matcherSearchPattern;

		/// <summary>
		/// Output of getTextNode: the offset within the returned text node where it must be split,
		/// or -1 when none was found. Reset before each search.
		/// </summary>
		private int splitNodeInnerTextIndex = -1;

		/// <summary>
		/// Gets the name of the match pattern.
		/// </summary>
		/// <value>The name of the match pattern.</value>
		public String MatchPattern
		{
			get
			{
				return matcher.PatternName;
			}
		}

		/// <summary>
		/// Gets the subtraction pattern.
		/// </summary>
		/// <value>The subtraction pattern.</value>
		public override String SubtractionPattern
		{
			get
			{
				return matcher.SubPattern;
			}
		}
		
		private bool isFullMatch;
		/// <summary>
		/// Marks a full-match, indicating that roughly all text can be assigned a metadata.
		/// This is used to determine whether a paragraph has a mandatory metadata (Requirement number),
		/// for navigational purpose.
		/// </summary>
		/// <value><c>true</c> if this instance is full match; otherwise, <c>false</c>.</value>
		public override bool IsFullMatch
		{
			get
			{
				return isFullMatch;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HnPatternMatcher"/> class.
		/// </summary>
		/// <param name="matcher">The pattern matcher definition.</param>
		/// <param name="hnDetectorEntry">The hn detector entry.</param>
		public HnPatternMatcher(DalleMex.Schema.Model.HNPatternMatcher matcher, HnDetectorEntry hnDetectorEntry) : base(hnDetectorEntry)
		{
			this.matcher = matcher;
			// Converted once here; FindMatch builds a Regex from it on each call.
			this.matcherSearchPattern = getRegxPattern(matcher.PatternName);
		}

		/// <summary>
		/// Checks the <see cref="HnParagraphElement"/> for a match using the pattern. If a match is found, 
		/// declaratively call the <see cref="DetectorEntry.Detector.OnMatch(HnMatcher, string)"/> or <see cref="DetectorEntry.Detector.OnMatch(HnMatcher, HnInlineContents)"/> function.
		/// </summary>
		/// <param name="hnParagraphElement">The hn paragraph.</param>
		public override void FindMatch(HnParagraphElement hnParagraphElement)
		{
			// Patterned text contains SequenceSeparatorChar between runs, so each run is searched
			// on its own.
			string plainText = hnParagraphElement.InnerTextPatterned;
			Regex regex = new Regex(matcherSearchPattern);
			try
			{
				switch (DetectorEntry.Detector.ExtractionMode)
				{
					case HnDetector.HnExtractionMode.Nodes:
						StringCollection textArray = new StringCollection();
						textArray.AddRange(plainText.Split(HnMatcher.SequenceSeparatorChar));
						// Running offset into the node text with separators removed, matching the
						// measure used by createPlaceholder.
						int matchNodesStart = 0;
						ArrayList resultNodes = new ArrayList();

						string text;
						for (int i = 0, ii = textArray.Count; i < ii; i++)
						{
							text = textArray[i];
							Match match = regex.Match(text);
							while (match.Success)
							{
								// createPlaceholder rewrites hnParagraphElement.Contents, wrapping
								// the matched span; later offsets still refer to the original text
								// because the match length is added below.
								HnPlaceholderElement placeHolder = createPlaceholder(hnParagraphElement.Contents, matchNodesStart + match.Index, match.Length);
								// Remove the matched part (to prevent double match of a same character)
								text = text.Remove(match.Index, match.Length); 
								// Determine the new match start for the next node
								matchNodesStart += match.Value.Length;
								if (placeHolder != null)
									resultNodes.Add(placeHolder);

								match = regex.Match(text);
							}
							//update the matchStart
							matchNodesStart += (text.Length);
						}

						// Full match means exactly one placeholder and the contents now consist
						// only of that placeholder, for example when the match covered all text.
						isFullMatch = resultNodes.Count == 1 && hnParagraphElement.Contents.Count == 1;

						for (int i = 0, ii = resultNodes.Count; i < ii; i++)
						{
							HnPlaceholderElement placeHolder = (HnPlaceholderElement)resultNodes[i];
							if (placeHolder.Contents.Count > 0)
							{
								DetectorEntry.Detector.OnMatch(this, placeHolder.Contents);
								// Listeners see the full match first; the subtraction is applied
								// to the placeholder contents afterwards.
								applySubtraction(placeHolder.Contents, SubtractionPattern, null, null);
							}
						}

						break;

					case HnDetector.HnExtractionMode.Text:					
						// Text mode leaves the nodes untouched and only reports matched strings.
						Match matchText = regex.Match(plainText);
						for (; matchText.Success; matchText = matchText.NextMatch())
						{
							string subtractedText = GetSubtractedText(matchText.Value, SubtractionPattern);
							// Overwritten on every match, so the value reflects the last match
							// only.
							this.isFullMatch = (subtractedText == plainText); 
							// Matches reduced to nothing by subtraction are not reported.
							if (subtractedText != "")
							{
								DetectorEntry.Detector.OnMatch(this, subtractedText);
							}
						}
						
						break;

					default:
						break;
				}
			}
			catch (Exception ex)
			{
				// Any failure is logged and the paragraph is left as processed so far; nodes
				// already wrapped stay wrapped.
				log.WarnFormat("Can not detect links/metadata/glossaries in paragraph '{0}' using pattern matcher due to exception [{1}].",  hnParagraphElement.InnerText, ex.Message);
			}
		}
		
		/// <summary>
		/// Finds the match in the specified HnListItemElement.
		/// </summary>
		/// <param name="hnListItemElement">The hn list element.</param>
		public override void FindMatch(HnListItemElement hnListItemElement)
		{
			// Same algorithm as the paragraph overload, applied to list item contents.
			string plainText = hnListItemElement.InnerTextPatterned;
			Regex regex = new Regex(matcherSearchPattern);
			try
			{
				switch (DetectorEntry.Detector.ExtractionMode)
				{
					case HnDetector.HnExtractionMode.Nodes:
						StringCollection textArray = new StringCollection();
						textArray.AddRange(plainText.Split(HnMatcher.SequenceSeparatorChar));
						int matchNodesStart = 0;
						ArrayList resultNodes = new ArrayList();

						string text;
						for (int i = 0, ii = textArray.Count; i < ii; i++)
						{
							text = textArray[i];
							Match match = regex.Match(text);
							while (match.Success)
							{
								// Rewrites hnListItemElement.Contents; the placeholder wraps the
								// matched span.
								HnPlaceholderElement placeHolder = createPlaceholder(hnListItemElement.Contents, matchNodesStart + match.Index, match.Length);
								// Remove the matched part (to prevent double match of a same character)
								text = text.Remove(match.Index, match.Length); 
								// Determine the new match start for the next node
								matchNodesStart += match.Value.Length;
								if (placeHolder != null)
									resultNodes.Add(placeHolder);

								match = regex.Match(text);
							}
							//update the matchStart
							matchNodesStart += (text.Length);
						}

						// Same full-match rule as for paragraphs: one placeholder and one
						// top-level node.
						isFullMatch = resultNodes.Count == 1 && hnListItemElement.Contents.Count == 1;

						for (int i = 0, ii = resultNodes.Count; i < ii; i++)
						{
							HnPlaceholderElement placeHolder = (HnPlaceholderElement)resultNodes[i];
							if (placeHolder.Contents.Count > 0)
							{
								DetectorEntry.Detector.OnMatch(this, placeHolder.Contents);
								applySubtraction(placeHolder.Contents, SubtractionPattern, null, null);
							}
						}

						break;

					case HnDetector.HnExtractionMode.Text:					
						Match matchText = regex.Match(plainText);
						for (; matchText.Success; matchText = matchText.NextMatch())
						{
							string subtractedText = GetSubtractedText(matchText.Value, SubtractionPattern);
							this.isFullMatch = (subtractedText == plainText); 
							if (subtractedText != "")
							{
								DetectorEntry.Detector.OnMatch(this, subtractedText);
							}
						}
						
						break;

					default:
						break;
				}
			}
			catch (Exception ex)
			{
				log.WarnFormat("Can not detect links/metadata/glossaries in list paragraph '{0}' using pattern matcher due to exception [{1}].",  hnListItemElement.InnerText, ex.Message);
			}
		}
		
		/// <summary>
		/// Get the actual match node.
		/// The returned placeholder contains the actual match; the split nodes (the removed prepending
		/// and appending text) are added to the <paramref name="originalInlineContents"/>
		/// </summary>
		/// <param name="originalInlineContents"></param>
		/// <param name="matchStart"></param>
		/// <param name="matchLength"></param>
		/// <returns></returns>
		private HnPlaceholderElement createPlaceholder(HnInlineContents originalInlineContents, int matchStart, int matchLength)
		{
			// Empty contents or an empty match creates no placeholder and leaves the contents
			// untouched.
			if (originalInlineContents.Count == 0 || matchLength == 0)
				return null;

			HnInlineContents newCollection = new HnInlineContents();
			HnPlaceholderElement placeHolder = null;
			string nodeInnerText;
			int matchNodesStart = matchStart;
			int matchNodesEnd = matchStart + matchLength;
			int nodeStart = 0;
			int nodeEnd = 0;

			int splitOffset;
			HnNode splitNode, textNode;
			IHnParentElement leftClone, rightClone;
			for (int i = 0, ii = originalInlineContents.Count; i < ii; i++)
			{
				splitNode = originalInlineContents[i];
				nodeInnerText = splitNode.InnerText;
				nodeStart = nodeEnd;
				// Lengths exclude separators so they agree with the offsets computed from the
				// split text in FindMatch.
				nodeEnd = nodeStart + nodeInnerText.Replace(HnMatcher.SequenceSeparator, "").Length;

				// Case 1: split node # completely resides within the match
				if (matchNodesStart <= nodeStart && nodeEnd <= matchNodesEnd)
				{
					if (placeHolder == null)
					{
						placeHolder = new HnPlaceholderElement();
						newCollection.Add(placeHolder);
					}
					placeHolder.Contents.Add(splitNode);
				}
				// Case 2: split node # mutual exclusive with the left match's end
				else if (nodeStart < matchNodesStart && nodeEnd > matchNodesStart && nodeEnd <= matchNodesEnd)
				{
					placeHolder = new HnPlaceholderElement();
					if (splitNode is HnTextNode)
					{
						// Example: node "abcdef" at 0, match from 2: "ab" stays outside and "cdef"
						// goes into the placeholder.
						splitOffset = matchNodesStart - nodeStart;
						newCollection.Add(new HnTextNode(nodeInnerText.Substring(0, splitOffset)));
						placeHolder.Contents.Add(new HnTextNode(nodeInnerText.Substring(splitOffset)));
						newCollection.Add(placeHolder);
					}
					else
					{
						splitNodeInnerTextIndex = -1;
						// Formatted nodes are deep-cloned twice; split trims the left clone to
						// text before the offset and the right clone to text after it.
						leftClone = (IHnParentElement)splitNode.Clone(true);
						rightClone = (IHnParentElement)splitNode.Clone(true);
						textNode = getTextNode(leftClone, matchNodesStart - nodeStart);
						split(textNode, leftClone, null, rightClone, splitNodeInnerTextIndex);
						newCollection.Add((HnNode)leftClone);
						placeHolder.Contents.Add((HnNode)rightClone);
						newCollection.Add(placeHolder);
					}
				}
				// Case 3: split node # mutual exclusive with the right match's start
				else if (nodeStart < matchNodesEnd && nodeEnd >= matchNodesEnd && matchNodesStart <= nodeStart)
				{
					if (placeHolder == null)
					{
						placeHolder = new HnPlaceholderElement();
						newCollection.Add(placeHolder);
					}

					if (splitNode is HnTextNode)
					{
						splitOffset = matchNodesEnd - nodeStart;
						placeHolder.Contents.Add(new HnTextNode(nodeInnerText.Substring(0, splitOffset)));
						newCollection.Add(new HnTextNode(nodeInnerText.Substring(splitOffset)));
					}
					else
					{
						splitNodeInnerTextIndex = -1;
						leftClone = (IHnParentElement)splitNode.Clone(true);
						rightClone = (IHnParentElement)splitNode.Clone(true);
						textNode = getTextNode(leftClone, matchNodesEnd - nodeStart);
						split(textNode, leftClone, null, rightClone, splitNodeInnerTextIndex);
						placeHolder.Contents.Add((HnNode)leftClone);
						newCollection.Add((HnNode)rightClone);
					}
				}
				// Case 4: split node # encapsulates the whole match
				else if (nodeStart < matchNodesStart && nodeEnd > matchNodesEnd)
				{
					placeHolder = new HnPlaceholderElement();
					if (splitNode is HnTextNode)
					{
						// Example: node "abcdef" at 0, match 2..4: "ab", placeholder "cd", then
						// "ef".
						splitOffset = matchNodesStart - nodeStart;
						newCollection.Add(new HnTextNode(nodeInnerText.Substring(0, splitOffset)));
						placeHolder.Contents.Add(new HnTextNode(nodeInnerText.Substring(splitOffset, matchLength)));
						newCollection.Add(placeHolder);
						newCollection.Add(new HnTextNode(nodeInnerText.Substring(splitOffset + matchLength)));
					}
					else
					{
						// Get left side clone
						splitNodeInnerTextIndex = -1;
						leftClone = (IHnParentElement)splitNode.Clone(true);
						rightClone = (IHnParentElement)splitNode.Clone(true);
						textNode = getTextNode(leftClone, matchNodesStart - nodeStart);
						split(textNode, leftClone, null, rightClone, splitNodeInnerTextIndex);
						newCollection.Add((HnNode)leftClone);
						// Get middle clone
						splitNodeInnerTextIndex = -1;
						// The right part is split again at the match length to separate the
						// matched middle from the trailing text.
						leftClone = (IHnParentElement)((HnNode)rightClone).Clone(true);
						textNode = getTextNode(leftClone, matchLength);
						split(textNode, leftClone, null, rightClone, splitNodeInnerTextIndex);
						placeHolder.Contents.Add((HnNode)leftClone);
						newCollection.Add(placeHolder);
						newCollection.Add((HnNode)rightClone);
					}
				}
				else
				{
					// Nodes not touching the match are carried over in order.
					newCollection.Add(originalInlineContents[i]);
				}
			}
			
			// Re-Add all the nodes to the original.
			originalInlineContents.Clear();
			newCollection.CopyTo(originalInlineContents);

			return placeHolder;
		}

		/// <summary>
		/// Finds the text node holding the given offset, with separators not counted, and records
		/// the offset inside it in splitNodeInnerTextIndex. Returns null if the offset lies beyond
		/// the text or only inside links.
		/// </summary>
		private HnNode getTextNode(IHnParentElement parentElement, int innerTextIndex)
		{
			HnNode returnNode = null, node = null;
			HnNode[] children = parentElement.Children;
			int nodeInnerTextLength;
			for (int j = 0, jj = children.Length; j < jj; j++)
			{
				node = children[j];
				nodeInnerTextLength = node.InnerText.Replace(HnMatcher.SequenceSeparator, "").Length;
				// Link text still counts toward the offset, but a split point is never placed
				// inside a link.
				if (node is HnLinkElement)
				{
					// Links are never split.
				}
				else if (innerTextIndex < nodeInnerTextLength)
				{
					if (node is HnTextNode)
					{
						splitNodeInnerTextIndex = innerTextIndex;
						return node;
					}
					else if (node is IHnParentElement)
					{
						returnNode = getTextNode((IHnParentElement)node, innerTextIndex);
						if (returnNode != null)
							return returnNode;
					}
				}
				innerTextIndex -= nodeInnerTextLength;
			}

			return null;
		}

		/// <summary>
		/// Trims the clones around splitNode: the left keeps children up to the branch holding it,
		/// the right keeps that branch and what follows. Only the local parameters are nulled when
		/// no branch is found, so callers see no change.
		/// </summary>
		private void split(HnNode splitNode, IHnParentElement leftClone, IHnParentElement centerClone, IHnParentElement rightClone, int splitNodeInnerTextIndex)
		{
			HnNode[] children = leftClone.Children;
			HnNode parentNode = (HnNode)leftClone; HnNode childNode = splitNode;
			// Climbs from the split node to the direct child of leftClone on the path to it.
			while (childNode.ParentNode != parentNode && childNode.ParentNode != null)
				childNode = childNode.ParentNode;
			if (childNode == null)
			{
				leftClone = null;
				rightClone = null;
			}
			else
			{
				bool splitFound = false;
				int splitIndex = -1;
				HnNode[] rightChildren = rightClone.Children;
				HnNode[] centerChildren = (centerClone != null) ? centerClone.Children : null;
				// Children are removed from the clones through each clone's own snapshot, so a
				// removal does not shift the nodes later indexes refer to.
				for (int i = 0, ii = children.Length; i < ii; i++)
				{
					if (children[i] == childNode)
					{
						if (centerClone != null)
						{
							leftClone.RemoveChild(children[i]);
							rightClone.RemoveChild(rightChildren[i]);
						}
						splitFound = true;
						splitIndex = i;
					}
					else if (splitFound)
					{
						leftClone.RemoveChild(children[i]);
						if (centerClone != null)
							centerClone.RemoveChild(centerChildren[i]);
					}
					else
					{
						if (centerClone != null)
							centerClone.RemoveChild(centerChildren[i]);
						rightClone.RemoveChild(rightChildren[i]);
					}
				}
				if (childNode == splitNode)
				{
					// Text is cut at the offset: the last remaining child of the left clone gets
					// the head and the first child of the right clone gets the tail.
					if (splitNodeInnerTextIndex > -1)
					{
						HnTextNode splitTextNode;
						string innerText = splitNode.InnerText;
						splitTextNode = (HnTextNode)leftClone.Children[leftClone.Children.Length - 1];
						splitTextNode.Text = innerText.Substring(0, splitNodeInnerTextIndex);
						splitTextNode = (HnTextNode)rightClone.Children[0];
						splitTextNode.Text = innerText.Substring(splitNodeInnerTextIndex);
					}
				}
				else
				{
					// The nested branch kept in each clone is split recursively toward the text node.
					HnNode leftParentClone = childNode;
					HnNode middleParentClone = ((centerClone != null) ? centerChildren[splitIndex] : null);
					HnNode rightParentClone = rightChildren[splitIndex];

					split(splitNode, (IHnParentElement)leftParentClone, (IHnParentElement)middleParentClone, (IHnParentElement)rightParentClone, splitNodeInnerTextIndex);
				}
			}
		}
	}
}
