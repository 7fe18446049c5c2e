/*
 * Finds content formatted with one named style in paragraphs and list items and reports it to the
 * owning detector. An element starts as matched when its paragraph style's name, display name or
 * an alias matches, and character elements inside it can override that state. In text mode,
 * matchText collects runs of matched leaf text and reports each run. In node mode, matchNodes
 * splits the children into a leading matched run, the unmatched middle and a trailing matched run,
 * and reports the runs before FindMatch reassembles the contents. isFullMatch records whether no
 * leaf fell outside the style.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using log4net;
using DalleMex.Schema.Model;

namespace DalleMex.Conversion.Hypertext.Parser.Schema
{
	/// <summary>
	/// HnStyleMatcher class implements text extraction for paragraph and character styles.
	/// </summary>
	public class HnStyleMatcher : HnMatcher
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Supplies the style name and, through SubStyle, the subtraction pattern applied to every
		/// reported match.
		/// </summary>
		private HNStyleMatcher matcher;
		private string matcherStyleName;
		private Regex styleRegex;
		/// <summary>
		/// Overwritten by each FindMatch call with the result of the top-level walk.
		/// </summary>
		private bool isFullMatch = false;


		public string MatcherStyleName
		{
			get
			{
				return matcherStyleName;
			}
		}

		public override string SubtractionPattern
		{
			get
			{
				return matcher.SubStyle;
			}
		}

		public Regex StyleRegex
		{
			get
			{
				return styleRegex;
			}
		}

		public override bool IsFullMatch
		{
			get
			{
				return isFullMatch;
			}
		}


		public HnStyleMatcher(HNStyleMatcher matcher, HnDetectorEntry hnDetectorEntry) : base(hnDetectorEntry)
		{
			this.matcher = matcher;

			matcherStyleName = matcher.StyleName;
			// The style name is matched literally and anchored at both ends, so "Head" does
			// not match "Heading 1". Case is
			// ignored.
			styleRegex = new Regex(String.Format(@"^{0}$", Regex.Escape(matcherStyleName)), RegexOptions.IgnoreCase);
		}


		/// <summary>
		/// Finds matching text in paragraph element
		/// </summary>
		/// <param name="hnParagraphElement"></param>
		public override void FindMatch(HnParagraphElement hnParagraphElement)
		{
			// The paragraph style is looked up by the paragraph's class attribute. If no style is
			// registered under that class, the paragraph starts unmatched, but character elements
			// can still match.
			bool matcherStyleIsMatched = false;

			try
			{
				HnParagraphStyleElement hnParagraphStyleElement = DetectorEntry.Detector.Topic.TopicElement.Styles.ParagraphStyles[hnParagraphElement.Attributes.Class];

				if (hnParagraphStyleElement != null)
				{
					// check style name, display name and all alias names
					if (styleRegex.IsMatch(hnParagraphStyleElement.Attributes.Name)) matcherStyleIsMatched = true;
					if (!matcherStyleIsMatched && styleRegex.IsMatch(hnParagraphStyleElement.Attributes.DisplayName)) matcherStyleIsMatched = true;
					// Aliases are split on commas without trimming, and the regex is anchored. An
					// alias list "A, B" therefore gives " B", which does not match "B". Empty
					// entries are skipped.
					if (!matcherStyleIsMatched && hnParagraphStyleElement.Attributes.Aliases != "")
					{
						StringCollection aliasList = new StringCollection();
						aliasList.AddRange(hnParagraphStyleElement.Attributes.Aliases.Split(','));
						for (int i = 0, count = aliasList.Count; i < count; i++)
						{
							if (aliasList[i] != "")
							{
								if (styleRegex.IsMatch(aliasList[i]))
								{
									matcherStyleIsMatched = true;
									break;
								}
							}
						}
					}
				}

				switch (DetectorEntry.Detector.ExtractionMode)
				{
					// matchNodes moves the leading and trailing matched runs into the two shared
					// fields and leaves the middle as the paragraph's children. Each run is
					// subtracted and reported, and then put back before and after the middle.
					case HnDetector.HnExtractionMode.Nodes:

						// initialize
						matchedContentsFromFirst = new HnInlineContents();
						matchedContentsToLast = new HnInlineContents();

						isFullMatch = matchNodes(hnParagraphElement, matcherStyleIsMatched);

						if (matchedContentsFromFirst.Count > 0 || matchedContentsToLast.Count > 0)
						{
							HnInlineContents newContents = new HnInlineContents();

							if (matchedContentsFromFirst.Count > 0)
							{
								applySubtraction(matchedContentsFromFirst, SubtractionPattern, null, null);

								DetectorEntry.Detector.OnMatch(this, matchedContentsFromFirst);
								newContents.AddRange(matchedContentsFromFirst.AllNodes);
							}

							newContents.AddRange(hnParagraphElement.Children);

							if (matchedContentsToLast.Count > 0)
							{
								applySubtraction(matchedContentsToLast, SubtractionPattern, null, null);

								DetectorEntry.Detector.OnMatch(this, matchedContentsToLast);
								newContents.AddRange(matchedContentsToLast.AllNodes);
							}

							hnParagraphElement.Contents.Clear();
							hnParagraphElement.Contents.AddRange(newContents.AllNodes);
						}

						break;

					// Runs broken by unmatched content are reported inside matchText. The run
					// still open at the end of the walk is reported here.
					case HnDetector.HnExtractionMode.Text:

						// initialize
						matchedText = new StringBuilder();

						isFullMatch = matchText(hnParagraphElement, matcherStyleIsMatched);

						if (matchedText.Length > 0) DetectorEntry.Detector.OnMatch(this, GetSubtractedText(matchedText.ToString(), SubtractionPattern));

						break;

					// None, and any mode not listed, behave like Text.
					case HnDetector.HnExtractionMode.None:
					default:

						// initialize
						matchedText = new StringBuilder();

						isFullMatch = matchText(hnParagraphElement, matcherStyleIsMatched);

						if (matchedText.Length > 0) DetectorEntry.Detector.OnMatch(this, GetSubtractedText(matchedText.ToString(), SubtractionPattern));

						break;
				}
			}
			catch (Exception ex)
			{
				log.WarnFormat("Can not detect links/metadata/glossaries in paragraph '{0}' using style matcher due to exception [{1}].", hnParagraphElement.InnerText, ex.Message);
			}
		}

		/// <summary>
		/// Finds matching text in paragraph of list item element
		/// </summary>
		/// <param name="hnListItemElement"></param>
		public override void FindMatch(HnListItemElement hnListItemElement)
		{
			// The style comes from the enclosing list's ParagraphStyleId, not from the item
			// itself. A parent that is not an HnListElement makes the cast throw, and the catch
			// below logs it.
			if (hnListItemElement.ParentNode == null) return;

			bool matcherStyleIsMatched = false;
			
			try
			{
				HnListElement hnListElement = (HnListElement)hnListItemElement.ParentNode;
				HnParagraphStyleElement hnParagraphStyleElement = DetectorEntry.Detector.Topic.TopicElement.Styles.ParagraphStyles[hnListElement.Attributes.ParagraphStyleId];

				if (hnParagraphStyleElement != null)
				{
					// check style name, display name and all alias names
					if (styleRegex.IsMatch(hnParagraphStyleElement.Attributes.Name)) matcherStyleIsMatched = true;
					if (!matcherStyleIsMatched && styleRegex.IsMatch(hnParagraphStyleElement.Attributes.DisplayName)) matcherStyleIsMatched = true;
					if (!matcherStyleIsMatched && hnParagraphStyleElement.Attributes.Aliases != "")
					{
						StringCollection aliasList = new StringCollection();
						aliasList.AddRange(hnParagraphStyleElement.Attributes.Aliases.Split(','));
						for (int i = 0, count = aliasList.Count; i < count; i++)
						{
							if (aliasList[i] != "")
							{
								if (styleRegex.IsMatch(aliasList[i]))
								{
									matcherStyleIsMatched = true;
									break;
								}
							}
						}
					}
				}

				// The branches below mirror the paragraph version but work on the list item's
				// contents.
				switch (DetectorEntry.Detector.ExtractionMode)
				{
					case HnDetector.HnExtractionMode.Nodes:

						// initialize
						matchedContentsFromFirst = new HnInlineContents();
						matchedContentsToLast = new HnInlineContents();

						isFullMatch = matchNodes(hnListItemElement, matcherStyleIsMatched);

						if (matchedContentsFromFirst.Count > 0 || matchedContentsToLast.Count > 0)
						{
							HnInlineContents newContents = new HnInlineContents();

							if (matchedContentsFromFirst.Count > 0)
							{
								applySubtraction(matchedContentsFromFirst, SubtractionPattern, null, null);

								DetectorEntry.Detector.OnMatch(this, matchedContentsFromFirst);
								newContents.AddRange(matchedContentsFromFirst.AllNodes);
							}

							newContents.AddRange(hnListItemElement.Children);

							if (matchedContentsToLast.Count > 0)
							{
								applySubtraction(matchedContentsToLast, SubtractionPattern, null, null);

								DetectorEntry.Detector.OnMatch(this, matchedContentsToLast);
								newContents.AddRange(matchedContentsToLast.AllNodes);
							}

							hnListItemElement.Contents.Clear();
							hnListItemElement.Contents.AddRange(newContents.AllNodes);
						}

						break;

					case HnDetector.HnExtractionMode.Text:

						// initialize
						matchedText = new StringBuilder();

						isFullMatch = matchText(hnListItemElement, matcherStyleIsMatched);

						if (matchedText.Length > 0) DetectorEntry.Detector.OnMatch(this, GetSubtractedText(matchedText.ToString(), SubtractionPattern));

						break;

					case HnDetector.HnExtractionMode.None:
					default:

						// initialize
						matchedText = new StringBuilder();

						isFullMatch = matchText(hnListItemElement, matcherStyleIsMatched);

						if (matchedText.Length > 0) DetectorEntry.Detector.OnMatch(this, GetSubtractedText(matchedText.ToString(), SubtractionPattern));

						break;
				}
			}
			catch (Exception ex)
			{
				log.WarnFormat("Can not detect links/metadata/glossaries in paragraph '{0}' using style matcher due to exception [{1}].", hnListItemElement.InnerText, ex.Message);
			}
		}

		/// <summary>
		/// Walks the children depth first, appends the text of matched leaves to matchedText, and
		/// returns false if any leaf is unmatched. Inner content elements are not entered and count
		/// as matched without adding text. Link and glossary elements are treated the same way when
		/// the detector forbids matching inside them. Each child's state is recomputed from
		/// parentIsMatched, so state never carries over between siblings.
		/// </summary>
		private bool matchText(IHnParentElement parentElement, bool parentIsMatched)
		{
			if (parentElement is HnInnerContentElement) return true;
			if ((parentElement is HnLinkElement || parentElement is HnGlossaryElement) && !DetectorEntry.Detector.AllowMatchInLinkingElements)	return true;

			bool possibleTextMatch = true;
			HnNode childNode;
			HnNode[] childNodes = parentElement.Children;
			HnCharacterElement hnCharacterElement;
			HnCharacterStyleElement hnCharacterStyleElement;
			int i, count;

			bool currentIsMatched = parentIsMatched;

			for (i = 0, count = childNodes.Length; i < count; i++)
			{
				childNode = childNodes[i];

				// A character element whose style is registered replaces the inherited state. It
				// matches by name, by name plus " CHAR", by display name or by alias, all compared
				// trimmed and case-insensitively. For the matcher style "Emphasis", a style named
				// "Emphasis Char" matches. Text in any other character style is unmatched, even
				// inside a matched paragraph.
				switch (childNode.TagName)
				{
					case HnCharacterElement.ElementName:

						hnCharacterElement = (HnCharacterElement)childNode;
						hnCharacterStyleElement = DetectorEntry.Detector.Topic.TopicElement.Styles.CharacterStyles[hnCharacterElement.Attributes.Class];

						// check style name, display name and all alias names
						string charName =  matcherStyleName.Trim().ToUpper();
						charName += " CHAR";
						if (hnCharacterStyleElement != null)
						{
						
							currentIsMatched = false;

							if (hnCharacterStyleElement.Attributes.Name.Trim().ToUpper() == matcherStyleName.Trim().ToUpper()) currentIsMatched = true;
							if (hnCharacterStyleElement.Attributes.Name.Trim().ToUpper() == charName) currentIsMatched = true;
							if (!currentIsMatched && hnCharacterStyleElement.Attributes.DisplayName.Trim().ToUpper() == matcherStyleName.Trim().ToUpper()) currentIsMatched = true;
							if (!currentIsMatched && hnCharacterStyleElement.Attributes.Aliases != "")
							{
								StringCollection aliasList = new StringCollection();
								aliasList.AddRange(hnCharacterStyleElement.Attributes.Aliases.Split(','));
								for (int j = 0, countj = aliasList.Count; j < countj; j++)
								{
									if (aliasList[j] != "")
									{
										if (aliasList[j].Trim().ToUpper() == matcherStyleName.Trim().ToUpper())
										{
											currentIsMatched = true;
											break;
										}
									}
								}
							}
						}
						else
						{
							currentIsMatched = parentIsMatched;
						}
						break;

					// Content and link children inherit the parent's state only when the detector
					// allows matching in linking elements. Otherwise they are unmatched.
					case HnContentElement.ElementName:
					case HnLinkElement.ElementName:

						if (DetectorEntry.Detector.AllowMatchInLinkingElements)
						{
							currentIsMatched = parentIsMatched;
						}
						else
						{
							currentIsMatched = false;
						}
						break;

					default:

						currentIsMatched = parentIsMatched;
						break;
				}

				if (childNode is IHnParentElement)
				{
					if (!matchText((IHnParentElement) childNode, currentIsMatched)) possibleTextMatch = false;
				}
				else
				{
					if (currentIsMatched)
						matchedText.Append(childNode.InnerText);
					else
						possibleTextMatch = false;
				}

				// An unmatched child closes the current run: the text gathered so far is reported,
				// and a new run starts. For leaves a (matched), b (unmatched) and c (matched), "a"
				// is reported here and "c" is left for FindMatch.
				if (matchedText.Length > 0 && !currentIsMatched)
				{
					DetectorEntry.Detector.OnMatch(this, GetSubtractedText(matchedText.ToString(), SubtractionPattern));
					matchedText = new StringBuilder();
				}
			}

			return possibleTextMatch;
		}

		/// <summary>
		/// Returns true when nothing was unmatched. On return the leading run is in
		/// matchedContentsFromFirst and the trailing run is in matchedContentsToLast, while the
		/// middle becomes the element's children. Both fields are shared by every recursion level,
		/// so each nested result is consumed and reset right after the call. For leaves m1 u1 m2 u2
		/// m3, where m is matched and u is not: the leading run is [m1], m2 is reported and kept in
		/// the middle [u1 m2 u2], and the trailing run is [m3].
		/// </summary>
		private bool matchNodes(IHnParentElement parentElement, bool parentIsMatched)
		{
			// return if parentElement has no children
			if (parentElement.Children.Length == 0) return parentIsMatched;

			// return if parentElement basically cannot be replaced
			if (parentElement is HnInnerContentElement || parentElement is HnVmlElement) return false;

			// return if parentElement can not have match found within it
			if ((parentElement is HnLinkElement || parentElement is HnGlossaryElement) && !DetectorEntry.Detector.AllowMatchInLinkingElements)	return false;

			bool possibleNodeMatch = true;
			HnInlineContents prefixNodes = new HnInlineContents();
			HnInlineContents suffixNodes = new HnInlineContents();
			HnNode matchingNode;
			HnNode childNode;
			HnNode[] childNodes = parentElement.Children;
			HnInlineContents newContents = new HnInlineContents();
			HnCharacterElement hnCharacterElement;
			HnCharacterStyleElement hnCharacterStyleElement;
			int i, count;

			bool currentIsMatched = parentIsMatched;

			for (i = 0, count = childNodes.Length; i < count; i++)
			{
				childNode = childNodes[i];

				// Uses the same state rules as matchText.
				switch (childNode.TagName)
				{
					case HnCharacterElement.ElementName:

						hnCharacterElement = (HnCharacterElement)childNode;
						hnCharacterStyleElement = DetectorEntry.Detector.Topic.TopicElement.Styles.CharacterStyles[hnCharacterElement.Attributes.Class];

						string charName =  matcherStyleName.Trim().ToUpper();
						charName += " CHAR";

						// check style name, display name and all alias names
						if (hnCharacterStyleElement != null)
						{
							currentIsMatched = false;

							if (hnCharacterStyleElement.Attributes.Name.Trim().ToUpper() == matcherStyleName.Trim().ToUpper()) currentIsMatched = true;
							if (hnCharacterStyleElement.Attributes.Name.Trim().ToUpper() == charName) currentIsMatched = true;
							if (!currentIsMatched && hnCharacterStyleElement.Attributes.DisplayName.Trim().ToUpper() == matcherStyleName.Trim().ToUpper()) currentIsMatched = true;
							if (!currentIsMatched && hnCharacterStyleElement.Attributes.Aliases != "")
							{
								StringCollection aliasList = new StringCollection();
								aliasList.AddRange(hnCharacterStyleElement.Attributes.Aliases.Split(','));
								for (int j = 0, countj = aliasList.Count; j < countj; j++)
								{
									if (aliasList[j] != "")
									{
										if (aliasList[j].Trim().ToUpper() == matcherStyleName.Trim().ToUpper())
										{
											currentIsMatched = true;
											break;
										}
									}
								}
							}
						}
						else
						{
							currentIsMatched = parentIsMatched;
						}
						break;

					case HnContentElement.ElementName:
					case HnLinkElement.ElementName:

						if (DetectorEntry.Detector.AllowMatchInLinkingElements)
						{
							currentIsMatched = parentIsMatched;
						}
						else
						{
							currentIsMatched = false;
						}
						break;

					default:

						currentIsMatched = parentIsMatched;
						break;
				}

				// VML nodes are not entered and always stay in the middle. They do not clear
				// possibleNodeMatch, but matched nodes after them join the trailing run.
				if (childNode is HnVmlElement)
				{
					newContents.Add(childNode);
				}
				else if (childNode is IHnParentElement)
				{
					// A fully matched nested element is kept whole. It takes the nested leading
					// run as its children and joins the current run like a matched leaf.
					if (matchNodes((IHnParentElement)childNode, currentIsMatched))
					{
						((IHnParentElement)childNode).Children = matchedContentsFromFirst.AllNodes;
						matchedContentsFromFirst = new HnInlineContents();

						if (newContents.Count == 0)
							prefixNodes.Add(childNode);
						else
							suffixNodes.Add(childNode);
					}
					else
					{
						// Otherwise the nested leading run, wrapped in a childless clone, extends
						// the pending run, which is then subtracted, reported and moved to the
						// middle. The element itself stays only if children remain. Its nested
						// trailing run, wrapped in another clone, starts a new pending run.
						if (matchedContentsFromFirst.Count > 0)
						{
							matchingNode = childNode.Clone(false);
							((IHnParentElement)matchingNode).Children = matchedContentsFromFirst.AllNodes;
							matchedContentsFromFirst = new HnInlineContents();

							if (newContents.Count == 0)
								prefixNodes.Add(matchingNode);
							else
								suffixNodes.Add(matchingNode);
						}

						if (suffixNodes.Count > 0)
						{
							applySubtraction(suffixNodes, SubtractionPattern, null, null);

							DetectorEntry.Detector.OnMatch(this, suffixNodes);
							for (int j = 0, countj = suffixNodes.Count; j < countj; j++)
								newContents.Add(suffixNodes[j]);
							suffixNodes = new HnInlineContents();
						}

						if (((IHnParentElement)childNode).Children.Length > 0) newContents.Add(childNode);

						if (matchedContentsToLast.Count > 0)
						{
							matchingNode = childNode.Clone(false);
							((IHnParentElement)matchingNode).Children = matchedContentsToLast.AllNodes;
							matchedContentsToLast = new HnInlineContents();

							suffixNodes.Add(matchingNode);
						}

						possibleNodeMatch = false;
					}
				}
				else
				{
					if (currentIsMatched)
					{
						if (newContents.Count == 0)
							prefixNodes.Add(childNode);
						else
							suffixNodes.Add(childNode);
					}
					else
					{
						// An unmatched leaf first reports the pending run and moves it to the
						// middle, then joins the middle itself.
						if (suffixNodes.Count > 0)
						{
							applySubtraction(suffixNodes, SubtractionPattern, null, null);

							DetectorEntry.Detector.OnMatch(this, suffixNodes);
							for (int j = 0, countj = suffixNodes.Count; j < countj; j++)
								newContents.Add(suffixNodes[j]);
							suffixNodes = new HnInlineContents();
						}

						newContents.Add(childNode);

						possibleNodeMatch = false;
					}
				}

				// Removing a child does not disturb the loop, which walks the array taken before
				// it started. The element's children are replaced as a whole afterwards.
				parentElement.RemoveChild(childNode);
			}

			matchedContentsFromFirst = prefixNodes;

			parentElement.Children = newContents.AllNodes;

			matchedContentsToLast = suffixNodes;

			return possibleNodeMatch;
		}
	}
}
