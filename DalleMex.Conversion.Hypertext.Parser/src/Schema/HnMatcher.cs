using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace DalleMex.Conversion.Hypertext.Parser.Schema
{
	/// <summary>
	/// Handles match searching and highlighting of a node.
	/// </summary>
	public abstract class HnMatcher
	{
		/// <summary>
		/// Separator placed between text runs in the patterned inner text; FindMatch splits on it
		/// so a pattern never matches across runs, and offsets into node text are counted with it
		/// removed.
		/// </summary>
		public static readonly char SequenceSeparatorChar = (char)0x10;
		public static readonly string SequenceSeparator = HnMatcher.SequenceSeparatorChar.ToString();

		public HnDetectorEntry DetectorEntry;
		protected StringBuilder matchedText;
		protected HnInlineContents matchedContentsFromFirst;
		protected HnInlineContents matchedContentsToLast;

		/// <summary>
		/// Gets the subtraction pattern.
		/// </summary>
		/// <value>The subtraction pattern.</value>
		public abstract String SubtractionPattern
		{
			get;
		}
		/// <summary>
		/// Marks a full-match, indicating that roughly all text can be assigned a metadata.
		/// This is used to determine whether a paragraph has a mandatory metadata (Requirement number),
		/// for navigational purpose.
		/// </summary>
		/// <value><c>true</c> if this instance is full match; otherwise, <c>false</c>.</value>
		public abstract bool IsFullMatch
		{
			get;
		}

		public HnMatcher(HnDetectorEntry hnDetectorEntry)
		{
			this.DetectorEntry = hnDetectorEntry;
		}

		/// <summary>
		/// Finds the match(es) in the specified hnParagraphElement.
		/// </summary>
		/// <param name="hnParagraphElement">The hnParagraphElement.</param>
		public abstract void FindMatch(HnParagraphElement hnParagraphElement);

		/// <summary>
		/// Finds the match(es) in the specified hnListItemElement.
		/// </summary>
		/// <param name="hnListItemElement">The hnListItemElement.</param>
		/// <returns></returns>
		public abstract void FindMatch(HnListItemElement hnListItemElement);
		
		/// <summary>
		/// Subtracts the substring specified in the subtraction pattern from the matched text.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="subtractionPattern">The subtraction pattern.</param>
		/// <returns></returns>
		public static string GetSubtractedText(string text, string subtractionPattern)
		{
			// Null or empty pattern, or empty text, returns the text unchanged without building
			// any regex.
			if (subtractionPattern == null || subtractionPattern == "" || text == "") return text;

			try
			{
				string[] substractionPatterns;
				// Outer whitespace and surrounding double quotes are stripped before deciding
				// between one raw regex and a quoted list.
				string subPattern = subtractionPattern.Trim().Trim("\"".ToCharArray());
				// Matches a run of one or more quoted items joined by commas; Split uses it as the
				// delimiter, so the pieces returned are whatever lies outside such runs.
				Regex regex = new Regex(@"""[^""]*""([\s]*,[\s]*""[^""]*"")*");
				// A "{regex}" prefix keeps the whole pattern as one entry, so commas and quotes
				// inside a raw regex are not split.
				if (! subPattern.StartsWith("{regex}"))
					// Split the subtraction pattern by the comma-character.
					substractionPatterns = regex.Split(subPattern);
				else
					substractionPatterns = new string[] { subPattern };
				
				// Process the subtraction pattern(s).
				for (int i = 0, ii = substractionPatterns.Length; i < ii; i++)
				{
					// A bad entry is skipped without stopping the remaining entries.
					try
					{
						string substractionPattern = getRegxPattern(substractionPatterns[i]);
						regex = new Regex(substractionPattern);
						Match matchSub = regex.Match(text);
						// Replace removes every occurrence of the matched value, not just the one
						// at this index, so later matches from the same scan may find nothing left
						// to remove.
						for (; matchSub.Success; matchSub = matchSub.NextMatch())
							text = text.Replace(matchSub.Value, "");
					}
					catch {}
				}
			}
			catch {}

			return text;
		}

		/// <summary>
		/// Removes the subtraction text from the noded text.
		/// </summary>
		/// <param name="nodes">The nodes.</param>
		/// <param name="subtractionPattern">The subtraction pattern.</param>
		/// <param name="subtractedPrecedingContents">The subtracted preceding contents.</param>
		/// <param name="subtractedFollowingContents">The subtracted following contents.</param>
		public static void applySubtraction(HnInlineContents nodes, String subtractionPattern, HnInlineContents subtractedPrecedingContents, HnInlineContents subtractedFollowingContents)
		{
			// Same early exit as GetSubtractedText, but measured on the combined inner text of the
			// nodes.
			if (subtractionPattern == null || subtractionPattern == "" || nodes.InnerText == "") return;

			try
			{
				string[] substractionPatterns;
				string subPattern = subtractionPattern.Trim().Trim("\"".ToCharArray());
				Regex regex = new Regex(@"""[^""]*""([\s]*,[\s]*""[^""]*"")*");
				// Split the subtraction pattern by the comma-character.
				if (! subPattern.StartsWith("{regex}"))
					substractionPatterns = regex.Split(subPattern);
				else
					substractionPatterns = new string[] { subPattern };

				// Null collectors are replaced by local ones, so callers passing null discard the
				// removed pieces.
				if (subtractedPrecedingContents == null)
					subtractedPrecedingContents = new HnInlineContents();
				if (subtractedFollowingContents == null)
					subtractedFollowingContents = new HnInlineContents();

				// Process the subtraction pattern(s).
				for (int i = 0, ii = substractionPatterns.Length; i < ii; i++)
				{
					try
					{
						string subPatternRegEx = getRegxPattern(substractionPatterns[i]);
						if (! string.IsNullOrEmpty(subPatternRegEx))
						{
							regex = new Regex(subPatternRegEx);
							Match matchSub = regex.Match(nodes.InnerText);
							// The regex is rerun on the rebuilt text after every removal because
							// node offsets change; a zero-length match removes nothing, so the
							// scan steps on to the next match instead.
							while (matchSub.Success)
							{
								if (matchSub.Length == 0)
								{
									matchSub = matchSub.NextMatch();
									continue;
								}
								// Starts with isPrecedingContent true so pieces before the first
								// kept text count as preceding content.
								HnNode[] newNodes = removeText(nodes.AllNodes, matchSub.Index, matchSub.Length, subtractedPrecedingContents, subtractedFollowingContents, true, false);
								nodes.Clear();
								nodes.AddRange(newNodes);
				    
								matchSub = regex.Match(nodes.InnerText);
							}
						}
					}
					catch {}
				}
			}
			catch {}
		}
		
		/// <summary>
		/// Get a regular expression pattern from a word/sentence with builtin pattern.
		/// </summary>
		/// <param name="pml"></param>
		/// <returns></returns>
		public static string getRegxPattern(string pml)
		{
			string pattern = string.Empty;

			try
			{
				// Raw regex: the "{regex}" prefix is seven characters and is dropped, with no
				// placeholder expansion.
				if (pml.StartsWith("{regex}"))
					return pml.Substring(7);

				pattern = pml.Trim("\"".ToCharArray());
				if (pattern.StartsWith("{regex}"))
					return pattern.Substring(7);

				// Expansion order matters: parentheses are escaped before the placeholders are
				// inserted, so placeholder classes keep their brackets unescaped.
				int match = -1;
				// Trap any partial-word redlines: "~" replaced by ".".
				pattern = pattern.Replace("~+", ".+");
				// Treat parentheses as "literal", not as "match group".
				pattern = pattern.Replace("(", @"\(").Replace(")", @"\)");
				// Digit
				pattern = pattern.Replace("%N", "[0-9]+").Replace("%n", "[0-9]+");
				// Letter/digit
				pattern = pattern.Replace("%A", "[A-Za-z0-9]+").Replace("%a", "[A-Za-z0-9]+");
				// Real number
				pattern = pattern.Replace("%R", "[0-9\\.]+").Replace("%r", "[0-9\\.]+");
				// Quote
				pattern = pattern.Replace("%Q", "[\"“”„]");
				// Word
				pattern = pattern.Replace("%W", "[a-zA-Z]+").Replace("%w", "[a-zA-Z]+");
				// UpperLetterWord
				pattern = pattern.Replace("%U", "[A-Z][a-z]+").Replace("%u", "[A-Z][a-z]+");
				// LowerLetterWord
				pattern = pattern.Replace("%L", "[a-z]+").Replace("%l", "[a-z]+");
				// Phrase
				pattern = pattern.Replace("%P", "[^\\.,;]+").Replace("%p", "[^\\.,;]+");
				
				// Convert decimal literals to characters for certain punctuation marks.
				// "\c<decimal>" sequence, such as "\c930", will be translated to a hex literal decimal
				// (which is regex-SAFE for "<decimal>" < 999).
				// Realistically, a decimal should be less than 99, considering that the US-ASCII
				// table is not larger than 127. The check for 999 is added to support Non-US-ASCII
				// text such as UTF-8 or UTF-16.
				match = pattern.IndexOf("\\c");
				// Example: "\c44" becomes "\x2c". Up to three characters are taken, then cut after
				// the last digit in them; a "\c" with no digits makes int.Parse throw and the
				// partly converted pattern is returned from the catch.
				while (match > -1)
				{
					string decimalCode = pattern.Substring(match + 2, Math.Min(3, pattern.Length - match - 2));
					// Keeps text up to and including the last digit among the taken characters.
					decimalCode = decimalCode.Substring(0, decimalCode.LastIndexOfAny(new char[] {'0','1','2','3','4','5','6','7','8','9'}) + 1);
					int charValue = int.Parse(decimalCode);
					pattern = pattern.Replace("\\c" + decimalCode, "\\x" + charValue.ToString("x2"));

					match = pattern.IndexOf("\\c");
				}
				
				return pattern;
			}
			catch {}

			// Reached only after an exception; returns whatever conversion had been done so far,
			// or empty if the input was null.
			return pattern;
		}
		
		/// <summary>
		/// Removes the subtraction text and return the remaining nodes.
		/// Pro active subtraction, i.e. all the matched text will be removed from
		/// the original text
		/// </summary>
		/// <param name="nodes">Original nodes.</param>
		/// <param name="matchStart">Match start (based on combined InnerText of all the nodes.</param>
		/// <param name="matchLength">Match length (based on combined InnerText of all the nodes.</param>
		/// <param name="isPrecedingContent">Indicate preceding content(s)</param>
		/// <param name="isFollowingContent">Indicate following content(s)</param>
		/// <returns></returns>
		private static HnNode[] removeText(HnNode[] nodes, int matchStart, int matchLength, 
			HnInlineContents subtractedPrecedingContents, HnInlineContents subtractedFollowingContents,
			bool isPrecedingContent, bool isFollowingContent)
		{
			// A zero-length match changes nothing.
			if (matchLength == 0)
				return nodes;

			ArrayList newNodes = new ArrayList();
			HnNode node = null;
			HnTextNode textNode = null;
			string nodeInnerText;
			// Offsets are in the combined inner text of nodes; nodeStart and nodeEnd bracket
			// the current node as [nodeStart, nodeEnd).
			int matchNodesStart = matchStart;
			int matchNodesEnd = matchStart + matchLength;
			int nodeStart = 0;
			int nodeEnd = 0;
			
			for (int i = 0, ii = nodes.Length; i < ii; i++)
			{
				node = nodes[i];
				nodeInnerText = node.InnerText;
				// nodeEnd holds the end of the previous node, which is where this one begins.
				nodeStart = nodeEnd;

				nodeEnd = nodeStart + nodeInnerText.Length;

				// Case 0: Node # completely outside the match, i.e. no change required:
				//			<----- node -------->
				// |--------------------- +++ match
				if (nodeEnd < matchNodesStart || matchNodesEnd < nodeStart)
				{
					newNodes.Add(node);

					// Once unaffected text has been passed, any further removed pieces are
					// recorded as following content.
					isPrecedingContent = false;
					isFollowingContent = true;
				}
				// Case 1: Match # completely contains node, i.e. the whole node is subtracted:
				//			<----- node -------->
				// ------------- +++ (match)
				//                <---- node -------->
				// ------------------- +++ (match)
				//                  <--- node -------->
				// ------------------------ +++ (match)
				//						     <-- node -->
				//					 --------------------- +++ (match)
				//				                           <--- node ---->
				//									--------------------- +++ (match)
				//										       <-- node -->
				//								    -------------------- +++ (match)
				//										              <-- node -->
				//									------------------------ +++ (match)
				//				   							 <-- node   -->
				//						-------------------------------- +++ (match)
				else if (matchNodesStart <= nodeStart && nodeEnd <= matchNodesEnd)
				{
					if (isPrecedingContent)
						subtractedPrecedingContents.Add(node);
					if (isFollowingContent)
						subtractedFollowingContents.Add(node);

					matchLength -= nodeInnerText.Length;
				}
				// Case 2: Node # in the middle of the match, remove the match text from here:
				//             <---------------- node ---------------->
				// |--------------------- +++ (match) ------------------------------|
				//             <-- node -->
				// |---------------- +++ (match) ------------------------------|
				//             <-------------- node --->
				// |---------------- +++ (match) ------------------------------|
				//                           <------------- node --->
				// |---------------- +++ (match) ------------------------------|
				//                            <- node -->
				// |---------------- +++ (match) ------------------------------|
				else if (node is HnTextNode)
				{
					textNode = (HnTextNode)node;
					// Match strictly inside this text node: cut it out in place; nothing is
					// recorded as preceding or following.
					if (nodeStart < matchNodesStart && matchNodesEnd < nodeEnd)
					{
						textNode.Text = nodeInnerText.Remove(matchNodesStart - nodeStart, matchLength);
						
						isPrecedingContent = false;
						isFollowingContent = false;
					}
					else if (nodeStart < matchNodesStart && matchNodesStart < nodeEnd && nodeEnd <= matchNodesEnd)
					{
						subtractedFollowingContents.Add(new HnTextNode(nodeInnerText.Substring(matchNodesStart - nodeStart)));

						textNode.Text = nodeInnerText.Substring(0, matchNodesStart - nodeStart);
					}
					else if (matchNodesStart <= nodeStart && nodeStart < matchNodesEnd && matchNodesEnd <= nodeEnd)
					{
						if (isPrecedingContent)
							subtractedPrecedingContents.Add(new HnTextNode(nodeInnerText.Substring(0, matchNodesEnd - nodeStart)));

						textNode.Text = nodeInnerText.Substring(matchNodesEnd - nodeStart);
						
						isPrecedingContent = false;
						isFollowingContent = true;
					}
					// There shouldn't be any other cases left, but just in case:
					else
					{
						isPrecedingContent = false;
						isFollowingContent = true;
					}

					// The node's shortened length is charged against the match so the next node
					// removes only what remains.
					matchLength -= (nodeInnerText.Length - textNode.Text.Length);

					newNodes.Add(node);
				}
				else if (node is IHnParentElement)
				{
					// Child pieces are gathered separately and wrapped in clones of this parent so
					// removed text keeps its formatting.
					HnInlineContents subtractedChildPrecedingContents = new HnInlineContents();
					HnInlineContents subtractedChildFollowingContents = new HnInlineContents();

					((IHnParentElement)node).Children = removeText(((IHnParentElement)node).Children, Math.Max(matchNodesStart, nodeStart) - nodeStart, matchLength, subtractedChildPrecedingContents, subtractedChildFollowingContents,
						isPrecedingContent, isFollowingContent);
					if (subtractedChildPrecedingContents.Count > 0)
					{
						// A shallow clone supplies the wrapper; its children are set to the
						// removed pieces.
						HnNode childClone = node.Clone(false);
						((IHnParentElement)childClone).Children = subtractedChildPrecedingContents.AllNodes;
						subtractedPrecedingContents.Add(childClone);
					}
					if (subtractedChildFollowingContents.Count > 0)
					{
						HnNode childClone = node.Clone(false);
						((IHnParentElement)childClone).Children = subtractedChildFollowingContents.AllNodes;
						subtractedFollowingContents.Add(childClone);
					}

					// Whatever the children lost is subtracted from the remaining match length.
					matchLength -= (nodeInnerText.Length - node.InnerText.Length);

					newNodes.Add(node);
				}
				else
				{
					newNodes.Add(node);

					// A node that is neither text nor a parent is kept unchanged and ends both
					// preceding and following regions.
					isPrecedingContent = false;
					isFollowingContent = false;
				}
			}

			HnNode[] remainingNodes = new HnNode[newNodes.Count];
			newNodes.CopyTo(remainingNodes);
			return remainingNodes;
		}
	}
}
