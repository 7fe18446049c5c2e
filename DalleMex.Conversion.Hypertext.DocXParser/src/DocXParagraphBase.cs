/*
 * Converts the inline content of one WordprocessingML paragraph (runs, simple and complex fields,
 * hyperlinks, drawings, VML pictures, symbols, breaks, and footnote and endnote references) into
 * Hn inline elements added to an HnInlineContents tree. LoadContents sets the target collection,
 * walks the paragraph with loadContents, and then emits any field instruction still pending.
 * loadContents hands each child to processRun, processSimpleField, processHlink or an annotation
 * parser. The instance keeps a movable insertion point (contents) that these methods move into
 * character-format, link and VML elements and later set back, plus a field instruction buffer that
 * runs fill across calls until processFldCharEnd turns it into an element. IsList separately
 * decides whether a w:p node belongs to a known list style.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.Specialized;
using DalleMex.Conversion.Hypertext.Parser;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.DocXParser
{
	/// <summary>
	/// Provides a DOCX paragraph base data and processing functionality.
	/// </summary>
    public class DocXParagraphBase
	{
		#region Static members
		
		/// <summary>
		/// Class-wide logger; it records VML picture parsing and cropping failures that are skipped
		/// rather than raised.
		/// </summary>
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Analyzes the specified <paramref name="pNode"/> node and determines if 
		/// it is a list item.
		/// </summary>
		/// <param name="pNode">
		/// A System.Xml.XmlNode whose "list item" property is to be examined.
		/// </param>
		/// <param name="docXTopic">
		/// The System.Xml.XmlNode containing document properties.
		/// </param>
		/// <returns>
		/// <c>true</c> if the <see cref="System.Xml.XmlNode"/> is a list item; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsList(XmlNode pNode, DocXTopic docXTopic)
		{
			// A null node, or any node other than a w:p paragraph, is never a list item.
			if (pNode == null) 
			{
				return false;
			}

			if (pNode.Name != "w:p")
			{
				return false;
			}

			// Style id of the paragraph, falling back to the configured default ParagraphStyleId
			// when w:pPr/w:pStyle is absent; that style may still be unknown to the topic, so
			// paragraphStyle can be null below.
			string paragraphStyleId = 
				DocXTools.AttributeValue(
					pNode.SelectSingleNode("w:pPr/w:pStyle/@w:val", 
					docXTopic.xmlNamespaceManager),
					docXTopic.Document.docXSettings.ParagraphStyleId);

			HnParagraphStyleElement paragraphStyle = 
				docXTopic.TopicElement.Styles.ParagraphStyles[paragraphStyleId];

			// Direct numbering on the paragraph takes precedence over numbering linked through its
			// style. A numId of "0", or a numId element without a value (defaulted to "0"), means
			// the paragraph is not a list item.
			if (pNode.SelectSingleNode("w:pPr/w:numPr/w:numId", 
				docXTopic.xmlNamespaceManager) != null) 
			{
				string listId = 
					DocXTools.AttributeValue(
						pNode.SelectSingleNode("w:pPr/w:numPr/w:numId/@w:val",
								docXTopic.xmlNamespaceManager), "0");
				
				if (listId == "0")
				{
					return false;
				}

				string listLevel = 
					DocXTools.AttributeValue(
						pNode.SelectSingleNode("w:pPr/w:numPr/w:ilvl/@w:val", 
						docXTopic.xmlNamespaceManager), "");

				// Without w:ilvl the level comes from the paragraph style's linked list level; the
				// pair (listId, level) must name a list style known to the topic, otherwise the
				// paragraph is not treated as a list.
				if (listLevel == "" && paragraphStyle != null)
				{
					listLevel = paragraphStyle.LinkedListStyleListLevel;
				}

				HnListStyleElement listStyle = 
					docXTopic.TopicElement.Styles.ListStyles[listId, listLevel];

				if (listStyle != null) 
				{
					return true;
				}
			}
			else if (paragraphStyle != null && 
					paragraphStyle.LinkedListStyleListId != "" && 
					paragraphStyle.LinkedListStyleListId != "0") 
			{
				// Without direct numbering, the paragraph counts as a list item only when its
				// style links to a non-empty, non-zero list id and HnListElement.GetStyleId of
				// that id and level names an existing list style.
				string styleId = 
					HnListElement.GetStyleId(
						paragraphStyle.LinkedListStyleListId, 
						paragraphStyle.LinkedListStyleListLevel);

				if (docXTopic.TopicElement.Styles.ListStyles[styleId] != null)
				{
					return true;
				}
			}

			return false;
		}

		#endregion

		#region Private fields
		
		/// <summary>
		/// Topic being parsed; it supplies styles, relationships, footnote indices and the
		/// namespace manager that footnote parsing temporarily replaces.
		/// </summary>
		private DocXTopic docXTopic;
		
		/// <summary>
		/// Document-wide settings shared with other parsers; the current paragraph attributes, font
		/// charsets and AUTONUM counters read and written here live on it.
		/// </summary>
		private DocXSettings docXSettings;

		private XmlDocument doc;

		/// <summary>
		/// Namespace manager captured at construction; after a footnote or endnote part has been
		/// loaded with its own manager, the topic's manager is reset to this one.
		/// </summary>
		private XmlNamespaceManager nsmgr;

		/// <summary>
		/// Current insertion point. Methods move it into a character element, link, footnote mark
		/// or VML element while they fill that element, and set it back afterwards.
		/// </summary>
		private HnInlineContents contents;

		/// <summary>
		/// Root collection passed to LoadContents; simple fields with an instruction, and complex
		/// field ends, return the insertion point here.
		/// </summary>
		private HnInlineContents paragraphContents;

		/// <summary>
		/// Insertion point that processRun restores when a run finishes. processFldCharEnd
		/// overwrites it with a link's contents, so the runs forming a field result land inside
		/// that link until the field's end marker resets it to paragraphContents.
		/// </summary>
		private HnInlineContents runContents;

		/// <summary>
		/// Field instruction text gathered from w:instrText, w:delInstrText or w:instr; it is null
		/// until the first field, and processFldCharEnd replaces it with an empty builder each time
		/// it consumes the text.
		/// </summary>
		private StringBuilder fieldContentsText;

		/// <summary>
		/// Set when a w:tab is emitted and never cleared by this class, so it tells whether this
		/// instance has seen any tab.
		/// </summary>
		private bool containsTabs;

		#endregion

		#region Public properties

		/// <summary>
		/// Gets a value not to delete <see cref="HnInlineContents"/> if contains only tabs.
		/// </summary>
		public bool ContainsTabs
		{
			get { return containsTabs; }
		}

		#endregion

		#region Character set properties, fields and methods

		/// <summary>
		/// Charset code of the current run's font, looked up in DocXSettings.FontCharsets. "00" is
		/// the fallback whenever a lookup fails or yields nothing; "02" makes run text pass through
		/// DocXTools.Normalize.
		/// </summary>
		private string charset = "00";

		#endregion

		#region Public constructos

		/// <summary>
		/// Initializes a <see cref="DocXParagraphBase"/> instance.
		/// </summary>
		/// <param name="docXTopic">
		/// The <see cref="DocXTopic"/> instance.
		/// </param>
        public DocXParagraphBase(DocXTopic docXTopic)
		{
			// All state comes from the topic at construction, so an instance belongs to one topic;
			// the namespace manager is copied here before any footnote parsing can replace the
			// topic's.
			this.docXTopic = docXTopic;
			
			this.docXSettings = this.docXTopic.Document.docXSettings;

			this.doc = this.docXTopic.AppXmlDocument;
			this.nsmgr = this.docXTopic.xmlNamespaceManager;
		}

		#endregion

		#region Public methods

		#region LoadContents method

		/// <summary>
		/// Loads documents contents.
		/// </summary>
		/// <param name="pNode">
		/// The <see cref="XmlNode"/> representing document contents.
		/// </param>
		/// <param name="contents">
		/// The paragraph <see cref="HnInlineContents"/> instance.
		/// </param>
		internal void LoadContents(XmlNode pNode, HnInlineContents contents)
		{
			if (pNode == null) 
			{
				return;
			}
				
			// Both the paragraph root and the insertion point start at the supplied collection;
			// later steps move contents but return to paragraphContents.
			this.paragraphContents = contents;

			this.contents = paragraphContents;

			loadContents(pNode);

			// A complex field with no separate or end marker in the paragraph leaves instruction
			// text in the buffer; it is converted here, after all other paragraph content.
			if (fieldContentsText != null && fieldContentsText.Length > 0)
			{
				processFldCharEnd();
			}
		}

        #endregion

		#endregion

		#region Private methods

		#region Node processning methods

		#region combineDocumentPath method

		/// <summary>
		/// Maps a relationship target such as "media/image1.png" to a path under the document
		/// folder, converting '/' to the platform separator. The normalized full path must start
		/// with the folder's full path plus a trailing separator, compared case-insensitively; the
		/// separator keeps a folder "doc" from accepting "doc2\x". A target like "../x.png"
		/// resolves outside the folder and raises InvalidDataException. The combined path is
		/// returned, not the normalized one.
		/// </summary>
		private string combineDocumentPath(string relsTarget)
		{
			string baseFolder = docXTopic.Document.documentFolderPath;
			string combined = Path.Combine(baseFolder, relsTarget.Replace('/', Path.DirectorySeparatorChar));

			// An empty or null folder is treated as the current directory.
			string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
			if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				fullBase += Path.DirectorySeparatorChar;
			}

			string fullPath = Path.GetFullPath(combined);
			if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidDataException(
					String.Format("Relationship target '{0}' is outside of the document folder.", relsTarget));
			}

			return combined;
		}

		#endregion

		#region loadContentNode method

		/// <summary>
		/// Dispatches each child of a paragraph-level node. Unlisted elements are descended into,
		/// so runs nested in other wrappers are still reached; w:subDoc content is skipped.
		/// </summary>
		private void loadContents(XmlNode node)
		{
			if (node == null)
			{
				return;
			}

			foreach (XmlNode childNode in node.ChildNodes)
			{
				switch(childNode.Name)
				{
					case "w:pPr":
						// A paragraph property carrying w:sectPr records that section on the
						// topic; w:pPr itself produces no inline content.
						XmlNode sectPr = 
							childNode.SelectSingleNode("w:sectPr", nsmgr);
				
						if (sectPr == null)
						{
							break;
						}

						docXTopic.SectPrNode = sectPr;
				
						break;
					case "w:r":
						processRun(childNode);
						break;
					case "w:fldSimple":
						processSimpleField(childNode);
						break;
					case "w:hyperlink":
						processHlink(childNode);
						break;
					case "w:commentRangeStart":
					case "w:commentRangeEnd":
					case "w:commentReference":
					case "w:bookmarkStart":
					case "w:bookmarkEnd":
					case "w:del":
					case "w:ins":
						// Comments, bookmarks and tracked insertions or deletions go to a new
						// DocXAnnotationParser, which adds to the current insertion point.
						DocXAnnotationParser annotationParser =
							new DocXAnnotationParser(docXTopic);

						annotationParser.Parse(childNode, this.contents);
						break;
					case "w:subDoc":
						break;
					default:
						loadContents(childNode);
						break;
				}
			}
		}

		#endregion

		#region processRun method

		/// <summary>
		/// Converts one w:r into inline elements. When the run's formatting differs from the
		/// paragraph's character style, a character element is created and the run's content goes
		/// into it. Any failure other than HnXmlParserException is wrapped in one.
		/// </summary>
		private void processRun(XmlNode rNode)
		{
			try 
			{
				// The insertion point on entry is where contents returns after the run, unless a
				// field marker inside the run changes runContents.
				this.runContents = contents;

				try
				{
					// Starts from the charset of the paragraph's default character font; if the
					// lookup throws, "00" is used.
					charset = 
						docXSettings.FontCharsets[
							docXSettings.CurrentParagraphAttributes.CharacterStyle.FontName];
				}
				catch
				{
					charset = "00";
				}

				XmlNode rPr = rNode.SelectSingleNode("w:rPr", nsmgr);

				if (rPr != null)
				{
					// The character element starts as a copy of the paragraph's default character
					// attributes, then receives the run's style and direct formatting.
					HnCharacterElement charElement = new HnCharacterElement();

					HnCharacterAttributeCollection defaultStyle = 
						docXSettings.CurrentParagraphAttributes.CharacterStyle;
				
					defaultStyle.CopyTo(charElement.Attributes);

					string charStyleId = 
						DocXTools.AttributeValue(rPr.SelectSingleNode("w:rStyle/@w:val", nsmgr), null);

					if (charStyleId != null && 
						docXTopic.TopicElement.Styles.CharacterStyles[charStyleId] != null) 
					{
						// With a known style, the style attributes are layered on, the run's
						// direct w:rPr values are filled in, the full result is kept as
						// CombinedStyleAttributes, and the style's attributes are then subtracted
						// so Attributes holds only what the run changes beyond its style.
						HnCharacterAttributeCollection docStyle =
							docXTopic.TopicElement.Styles.CharacterStyles[charStyleId].Attributes;

						docStyle.CopyTo(charElement.Attributes, true, true);
						DocXStyles.FillCharacterStyle(charElement.Attributes, rPr, nsmgr);

						charElement.Attributes.CopyTo(
							charElement.CombinedStyleAttributes);
						charElement.Attributes.Subtract(docStyle);

					}
					else 
					{
						// With no known style, the direct formatting alone forms both the
						// attributes and the combined attributes.
						DocXStyles.FillCharacterStyle(charElement.Attributes, rPr, nsmgr);
						charElement.Attributes.CopyTo(
							charElement.CombinedStyleAttributes);	
					}

					// A run-level font replaces the paragraph charset; a missing or empty entry
					// falls back to "00" below.
					if (!string.IsNullOrEmpty(charElement.Attributes.FontName))
					{
						charset = docXSettings.FontCharsets[charElement.Attributes.FontName];
					}

					if (String.IsNullOrEmpty(charset))
					{
						charset = "00";
					}

					// Removing the paragraph defaults leaves only real deviations. A run with no
					// deviations and no style id gets no wrapper, and its content goes straight
					// into the current insertion point.
					charElement.Attributes.Subtract(defaultStyle);
								
					if (charElement.Attributes.ToHnXml() != "" || charStyleId != null)
					{
						// The class is set to the run's style id, which is null when only direct
						// formatting remains. A style font that maps to a non-empty charset takes
						// precedence; any failure during that lookup is ignored.
						charElement.Attributes.Class = charStyleId;

						try
						{
							HnCharacterStyleElement charStyle = docXTopic.TopicElement.Styles.CharacterStyles[charStyleId];
							if (charStyle != null && !string.IsNullOrEmpty(charStyle.Attributes.FontName))
							{
								string cs = docXSettings.FontCharsets[charStyle.Attributes.FontName];
								if (!string.IsNullOrEmpty(cs))
								{
									charset = cs;
								}
							}
						}
						catch{}

						// From here the run's children go into the character element; contents is
						// set back to runContents at the end of the run.
						contents.Add(charElement);
						contents = charElement.Contents;
					}
				}

				// prevContents is set only after a footnote reference with w:suppressRef, so the
				// next child of the run goes into the footnote mark and the insertion point
				// returns afterwards.
				HnInlineContents prevContents = null;
				bool isFirstNode = true;
				foreach (XmlNode childNode in rNode.ChildNodes)
				{
					switch (childNode.Name)
					{
						case "w:rPr":
							break;
						case "w:t":
							{
								// Each w:t becomes a text node; with charset "02" the text is
								// first passed through DocXTools.Normalize.
								if (isFirstNode)
								{
									if (charset == "02")
									{
										contents.Add(new HnTextNode(DocXTools.Normalize(childNode.InnerText)));
									}
									else
									{
										contents.Add(new HnTextNode(childNode.InnerText));
									}
								}
								else
								{
									isFirstNode = true;
								}
								break;
							}
						case "w:drawing":
							{
								HnImageElement img = new HnImageElement();

								// Only DrawingML pictures with an embedded blip are converted;
								// other drawings add nothing.
								XmlNode embedNode = 
									childNode.SelectSingleNode(
										".//a:graphic/a:graphicData/pic:pic/pic:blipFill/a:blip/@r:embed", 
										nsmgr);
			
								if (embedNode == null)
								{
									break;
								}

								// The blip's relationship id is resolved through the document
								// relationships, and the target must stay under the document
								// folder.
								string imgPath =
									combineDocumentPath(
										DocXDocument.GetRelsTargetPathById(
											embedNode.Value, 
											docXTopic.Document.documentRels));

								// The extent cx/cy and the srcRect crop edges l, t, r, b are read
								// through DocXTools.AttributeDouble with 0 when absent; with no
								// srcRect, all crop values stay 0.
								double imgWidth = DocXTools.AttributeDouble(childNode.SelectSingleNode(".//a:graphic/a:graphicData/pic:pic/pic:spPr/a:xfrm/a:ext/@cx", nsmgr), 12700, 0);
								double imgHeight = DocXTools.AttributeDouble(childNode.SelectSingleNode(".//a:graphic/a:graphicData/pic:pic/pic:spPr/a:xfrm/a:ext/@cy", nsmgr), 12700, 0);

								XmlNode srcRect = childNode.SelectSingleNode(".//a:graphic/a:graphicData/pic:pic/pic:blipFill/a:srcRect", nsmgr);

								double l = 0;
								double t = 0;
								double r = 0;
								double b = 0;
								if (srcRect != null)
								{
									l = DocXTools.AttributeDouble(srcRect.Attributes["l"], 1000, 0);
									t = DocXTools.AttributeDouble(srcRect.Attributes["t"], 1000, 0);
									r = DocXTools.AttributeDouble(srcRect.Attributes["r"], 1000, 0);
									b = DocXTools.AttributeDouble(srcRect.Attributes["b"], 1000, 0);
								}

								img.Attributes.Name = Path.GetFileName(imgPath);
								img.CreateImageFromFile(imgPath, imgWidth, imgHeight, 
										l, t, r, b, false, docXTopic.DocumentSettings);

								XmlNode docProperties = 
									childNode.SelectSingleNode(".//wp:docPr", 
									nsmgr);

								// Alt text comes from wp:docPr/@descr and is applied only when
								// non-empty.
								string altText = null;
								if (docProperties != null)
								{
									altText = DocXTools.AttributeValue(
										docProperties.Attributes[
										"descr"], 
										"");
								}

								if (!string.IsNullOrEmpty(altText))
								{
									img.Attributes.AltText = altText;
								}

								// A picture with a:hlinkClick is wrapped in a link when its r:id
								// resolves. A target starting with '#' becomes an internal link to
								// the text after '#' ("#Top" gives reference and anchor "Top").
								// Any other target is an outside link that keeps the part after
								// its first '#' as anchor ("page.htm#sec" gives anchor "sec"; with
								// no '#' the anchor is null).
								XmlNode hlinkNode = childNode.SelectSingleNode(".//a:hlinkClick", nsmgr);
								if (hlinkNode != null)
								{
									string hlinkId = DocXTools.AttributeValue(hlinkNode.Attributes["r:id"], null);

									string reference = hlinkId != null ? DocXDocument.GetRelsTargetPathById(hlinkId, docXTopic.Document.documentRels) : null;
									if (string.IsNullOrEmpty(reference))
									{
										contents.Add(img);
									}
									else
									{
										string linkTarget = reference.StartsWith("#") ? "internal" : "outside";
										string anchor = reference.IndexOf("#") > -1 ? reference.Substring(reference.IndexOf("#") + 1) : null;
										if (linkTarget == "internal") reference = anchor;

										HnLinkElement link = new HnLinkElement(linkTarget, reference, anchor);
										link.Attributes.Target = DocXTools.AttributeValue(hlinkNode.Attributes["w:tgtFrame"], null);
										link.Attributes.ScreenTip = DocXTools.AttributeValue(hlinkNode.Attributes["w:tooltip"], null);

										link.Contents.Add(img);

										contents.Add(link);
									}
								}
								else
								{
									contents.Add(img);
								}

								break;
							}
						case "w:object":
						case "w:pict":
							// The v prefix and its namespace URI, as known to the namespace
							// manager, are declared on the topic element before any VML content is
							// added.
							string vNamespacePrefix = docXTopic.xmlNamespaceManager.NameTable.Get("v");
							string vNamespace = docXTopic.xmlNamespaceManager.LookupNamespace(vNamespacePrefix);
							docXTopic.TopicElement.AddNamespace(vNamespacePrefix, vNamespace);

							if (childNode.ChildNodes.Count > 0)
							{
								// A shape with v:imagedata and an r:id becomes one image;
								// otherwise the children are converted by processVml. Any
								// exception while building the image is logged, and the element is
								// skipped.
								XmlNode shapeNode = childNode.SelectSingleNode("v:shape", nsmgr);
								XmlNode imagedataNode = childNode.SelectSingleNode("v:shape/v:imagedata", nsmgr);
								if (imagedataNode != null && imagedataNode.Attributes["r:id"] != null)
								{
									double width = 0;
									double height = 0;
									double l = 0;
									double t = 0;
									double r = 0;
									double b = 0;

									try
                                    {
                                        // Width and height come from the shape's style string. The
                                        // number is taken between the name and the last two
                                        // characters, so "width:2in" gives 2, multiplied by 72 to
                                        // 144, while "height:50pt" gives 50 unchanged.
                                        string[] tokens = DocXTools.AttributeValue(shapeNode.Attributes["style"], "").Split(';');
										for (int w = 0, wlen = tokens.Length; w < wlen; w++)
										{
											string token = tokens[w].Trim();

											if (token.StartsWith("width:"))
											{
												width = double.Parse(token.Substring(6, token.Length - 8), System.Globalization.NumberFormatInfo.InvariantInfo);
												if (token.EndsWith("in")) width *= 72;
											}
											else if (token.StartsWith("height:"))
											{
												height = double.Parse(token.Substring(7, token.Length - 9), System.Globalization.NumberFormatInfo.InvariantInfo);
												if (token.EndsWith("in")) height *= 72;
											}

										}

										// Crop attributes ending in '%' are used as given, and
										// ones ending in 'f' are divided by 655.36, so "6553.6f"
										// gives 10. Values with other endings leave that crop at
										// 0. A parse failure is logged, and the crops already read
										// are kept.
										try
										{
											XmlAttributeCollection imagedataattrs = imagedataNode.Attributes;
											int imagedataAttrsCount = imagedataattrs.Count;
											string imagedataAttrValue;
											for (int z = 0; z < imagedataAttrsCount; z++)
											{
												switch (imagedataattrs[z].Name)
												{
													case "cropleft":
														imagedataAttrValue = imagedataattrs[z].Value;
														if (imagedataAttrValue.EndsWith("%"))
														{
															l = double.Parse(imagedataAttrValue.Substring(0, imagedataAttrValue.Length - 1));
														}
														else if (imagedataAttrValue.EndsWith("f"))
														{
															l = double.Parse(imagedataAttrValue.Substring(0, imagedataAttrValue.Length - 1)) / 655.36;
														}
														break;
													case "croptop":
														imagedataAttrValue = imagedataattrs[z].Value;
														if (imagedataAttrValue.EndsWith("%"))
														{
															t = double.Parse(imagedataAttrValue.Substring(0, imagedataAttrValue.Length - 1));
														}
														else if (imagedataAttrValue.EndsWith("f"))
														{
															t = double.Parse(imagedataAttrValue.Substring(0, imagedataAttrValue.Length - 1)) / 655.36;
														}
														break;
													case "cropright":
														imagedataAttrValue = imagedataattrs[z].Value;
														if (imagedataAttrValue.EndsWith("%"))
														{
															r = double.Parse(imagedataAttrValue.Substring(0, imagedataAttrValue.Length - 1));
														}
														else if (imagedataAttrValue.EndsWith("f"))
														{
															r = double.Parse(imagedataAttrValue.Substring(0, imagedataAttrValue.Length - 1)) / 655.36;
														}
														break;
													case "cropbottom":
														imagedataAttrValue = imagedataattrs[z].Value;
														if (imagedataAttrValue.EndsWith("%"))
														{
															b = double.Parse(imagedataAttrValue.Substring(0, imagedataAttrValue.Length - 1));
														}
														else if (imagedataAttrValue.EndsWith("f"))
														{
															b = double.Parse(imagedataAttrValue.Substring(0, imagedataAttrValue.Length - 1)) / 655.36;
														}
														break;
												}
											}
										}
										catch (Exception e)
										{
											log.WarnFormat("Failed to crop 'w:pict' [{0}].", e.Message);
										}

										HnImageElement img = new HnImageElement();

										// An External relationship is used directly as the image
										// source; an internal one is loaded from the document
										// folder through combineDocumentPath.
										string srcId = imagedataNode.Attributes["r:id"].Value;
										string src = DocXDocument.GetRelsTargetPathById(srcId, docXTopic.Document.documentRels);
										string targetMode = DocXDocument.GetRelsTargetModeById(srcId, docXTopic.Document.documentRels);
										if (targetMode == "External")
										{
											img.Attributes.Source = src;
										}
										else
										{
											string imgPath = combineDocumentPath(src);
											img.Attributes.Name = Path.GetFileName(imgPath);
											img.CreateImageFromFile(imgPath, width, height, l, t, r, b, false, docXTopic.DocumentSettings);
										}

										// Alt text comes from the shape's alt attribute and is
										// applied only when non-empty.
										string altText = DocXTools.AttributeValue(shapeNode.Attributes["alt"], "");
										if (!string.IsNullOrEmpty(altText))
										{
											img.Attributes.AltText = altText;
										}

										contents.Add(img);
										break;
									}
									catch (Exception e)
									{
										log.WarnFormat("Failed to parse 'w:pict' [{0}].", e.Message);
										break;
									}
								}
								// The listed w: children are skipped; every other child goes
								// through processVml.
								foreach (XmlNode vmlChildNode in childNode.ChildNodes)
								{
									switch(vmlChildNode.Name)
									{
										case "w:movie":
										case "w:background":
										case "w:applet":
										case "w:msAccessHTML":
										case "w:scriptAnchor":
										case "w:ocx":
											continue;
									}

									processVml(vmlChildNode);
								}
							}
							break;
						case "w:sym":
                            // The first character of w:char is replaced with '0', so "F0E8"
                            // becomes "00E8", and the code is paired with the w:font name; an
                            // empty w:char adds nothing.
                            string symChar = DocXTools.AttributeValue(childNode.SelectSingleNode("@w:char", nsmgr), "");
							if (String.IsNullOrEmpty(symChar)) break;
							contents.Add(
								new HnSymbolElement("0" + symChar.Substring(1), 
									DocXTools.AttributeValue(childNode.Attributes["w:font"], "")));
							break;
						case "w:br":
							// Only a w:br without w:type becomes a line break; a break with any
							// w:type value adds nothing.
							string breakType = DocXTools.AttributeValue(childNode.Attributes["w:type"], "");
							if(breakType == "")
							{
								contents.Add(new HnSymbolElement(HnSymbolTypes.Break));
							}
							break;
						case "w:cr":
							contents.Add(new HnSymbolElement(HnSymbolTypes.Break));
							break;
						case "w:noBreakHyphen":
							contents.Add(new HnSymbolElement(HnSymbolTypes.NoBreakHyphen));
							break;
						case "w:softHyphen":
							contents.Add(new HnSymbolElement(HnSymbolTypes.SoftHyphen));
							break;
						case "w:tab":
							contents.Add(new HnSymbolElement(HnSymbolTypes.Tab));
							containsTabs = true;
							break;
						// Complex field markers work as follows: begin starts a new instruction
						// buffer, and separate and end convert the gathered instruction through
						// processFldCharEnd. That call empties the buffer, so a field converted at
						// separate is not converted again at end. End also makes the run finish
						// back at the paragraph root.
						case "w:fldChar":
							switch (DocXTools.AttributeValue(childNode.Attributes["w:fldCharType"], ""))
							{
								case "begin":
									fieldContentsText = new StringBuilder();
									break;
								case "separate":
									if (fieldContentsText != null && fieldContentsText.Length > 0)
									{
										processFldCharEnd();
									}
									break;
								case "end":
									if (fieldContentsText != null && fieldContentsText.Length > 0)
									{
										processFldCharEnd();
									}
									this.runContents = paragraphContents;
									break;
							}
							break;
						case "w:instrText":
							// Instruction text is appended to the field buffer rather than
							// emitted.
							processInstrText(childNode);
							break;
						case "w:delText":
							// Deleted run text is output like ordinary text.
							contents.Add(new HnTextNode(childNode.InnerText));
							break;
						case "w:delInstrText":
							processInstrText(childNode);
							break;
						case "w:footnoteReference":
						case "w:endnoteReference":
							// Footnote and endnote references share one path; they differ only in
							// which relationship part is read and which numbered list the note
							// joins.
							bool isEndnote = (childNode.Name == "w:endnoteReference");

							string id = DocXTools.AttributeValue(childNode.Attributes["w:id"], "");

							// A fresh GUID registers the note with the topic and the document to
							// obtain its local and global numbers; the local number names the
							// note, so local 3 gives "Footnote3".
							string fGuid = Guid.NewGuid().ToString();

							int fLocalIndex = docXTopic.FootnoteIndex(fGuid);
							int fGlobalIndex = docXTopic.Document.FootnoteIndex(fGuid);

							string fId = "Footnote" + fLocalIndex.ToString();

							// A footnote element and an inner-content element with the same id are
							// added next to each other, and the note's body is parsed into the
							// latter.
							HnFootnoteElement footnote = new HnFootnoteElement(fId, fLocalIndex);
							footnote.Attributes.Add(new HnAttribute("globalIndex", fGlobalIndex.ToString()));

							contents.Add(footnote);

							HnInnerContentElement fContents = 
								new HnInnerContentElement(fId, 
								HnInnerContentTypeTypes.Footnote);

							contents.Add(fContents);

							XmlNode target;

							if (isEndnote)
							{
								target = docXTopic.Document.documentRels.SelectSingleNode(
										"//_:Relationship[@Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/endnotes']/@Target", 
										docXTopic.Document.documentRelsNsmgr);
							}
							else
							{
								target = docXTopic.Document.documentRels.SelectSingleNode("//_:Relationship[@Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/footnotes']/@Target", 
										docXTopic.Document.documentRelsNsmgr);
							}

							// Without a footnotes or endnotes relationship, only the two empty
							// elements remain.
							if (target != null)
							{
								string path =	combineDocumentPath(target.Value);

								// The note part is loaded with no XML resolver, so external
								// entities and DTDs are not fetched.
								XmlDocument fdoc = new XmlDocument();
								fdoc.XmlResolver = null;
								fdoc.Load(path);

								// While the note body is parsed, the topic uses a namespace
								// manager built from the note part's root namespace declarations,
								// along with the note part's own relationships, so ids in the note
								// resolve against that part. The saved relationships are put back
								// after a found note is parsed, and the namespace manager after
								// each load.
								docXTopic.xmlNamespaceManager = new XmlNamespaceManager(fdoc.NameTable);

								XmlDocument savedDocumentRels = docXTopic.Document.documentRels;

                                docXTopic.Document.documentRels = DocXDocument.GetRelsXmlDocument(path);

								XmlAttributeCollection rootAttrs = fdoc.DocumentElement.Attributes;
								foreach (XmlAttribute attr in rootAttrs)
								{
									if (attr.Prefix == "xmlns" && 
										!docXTopic.xmlNamespaceManager.HasNamespace(attr.LocalName))
									{
										docXTopic.xmlNamespaceManager.AddNamespace(attr.LocalName, attr.Value);
									}
								}

								XmlNode nodeF = null;

								if (isEndnote)
								{
                                    // The note with the referenced w:id is selected; an unknown id
                                    // leaves the note's elements empty.
                                    nodeF = fdoc.SelectSingleNode(string.Format("/w:endnotes/w:endnote[@w:id='{0}']", id), docXTopic.xmlNamespaceManager);
								}
								else
								{
                                    nodeF = fdoc.SelectSingleNode(string.Format("/w:footnotes/w:footnote[@w:id='{0}']", id), docXTopic.xmlNamespaceManager);
								}

								if (nodeF != null)
								{
									#region processing doc paragraph

									// The current paragraph attributes are copied before
									// DocXBlockParser parses the note's paragraphs and copied back
									// afterwards, so the note's paragraphs do not change the
									// attributes of the paragraph being parsed.
									HnParagraphAttributeCollection paragraphAttrs = 
										new HnParagraphAttributeCollection();

									docXSettings.CurrentParagraphAttributes.CopyTo(paragraphAttrs);

									DocXBlockParser blockParser = 
										new DocXBlockParser(docXTopic);

									blockParser.Parse(nodeF, fContents.Contents);

									paragraphAttrs.CopyTo(docXSettings.CurrentParagraphAttributes);

									#endregion

									// With w:suppressRef, the note is not added to the numbered
									// lists. The first inline item of the note's first paragraph
									// is removed (errors ignored), and the insertion point moves
									// to the footnote mark so the next child of this run, the
									// custom mark text, lands there.
									if (DocXTools.AttributeValue(nodeF.Attributes["w:suppressRef"], "") == "1")
									{
										prevContents = contents;

										contents = footnote.Mark;

										try
										{
											HnParagraphElement p = 
												(HnParagraphElement)fContents.Contents[0];
											
											p.Contents.RemoveAt(0);
										}
										catch{}

										// The relationships and the namespace manager are restored
										// before continuing with the next node of this run.
										docXTopic.Document.documentRels = 
											savedDocumentRels;
										docXTopic.xmlNamespaceManager = this.nsmgr;
										continue;
									}
									else 
									{
                                        // Otherwise the note joins the topic's numbered endnotes
                                        // or footnotes.
                                        if (isEndnote)
                                        {
                                            docXTopic.NumberedEndnotes.Add(footnote);
                                        }
                                        else
                                        {
                                            docXTopic.NumberedFootnotes.Add(footnote);
                                        }
										docXTopic.Document.documentRels = 
											savedDocumentRels;
									}
								}

								docXTopic.xmlNamespaceManager = this.nsmgr;
							}

							break;
						case "w:ruby":
							break;
					}

					// After each child, an insertion point saved for a suppressed reference is
					// restored.
					if (prevContents != null)
					{
						contents = prevContents;
					}
				}

				// The run ends with the insertion point at runContents, leaving any character
				// element the run opened.
				contents = this.runContents;
			}
			catch(Exception E)
			{
				// Parser exceptions pass through unchanged; anything else is wrapped, with the
				// original as the inner exception.
				if (E is HnXmlParserException)
				{
					throw E;
				}

				throw new HnXmlParserException("Can not process content.", E);
			}
		}

		#endregion

		#region processHlink method

		/// <summary>
		/// Converts w:hyperlink. A relationship id gives an outside link to the resolved target,
		/// with w:anchor, or else w:docLocation, as anchor. With no r:id but an anchor, an internal
		/// link to that anchor is made. With neither, the element and its runs add nothing. Only
		/// w:r, w:fldSimple and nested w:hyperlink children are processed, into the link's
		/// contents, after which the previous insertion point returns.
		/// </summary>
		private void processHlink(XmlNode hlinkNode)
		{
			HnLinkElement link;

			string id = DocXTools.AttributeValue(hlinkNode.Attributes["r:id"], null);
			string anchor = DocXTools.AttributeValue(hlinkNode.Attributes["w:anchor"], null);
			string docLocation = DocXTools.AttributeValue(hlinkNode.Attributes["w:docLocation"], null);
			string tgtFrame = DocXTools.AttributeValue(hlinkNode.Attributes["w:tgtFrame"], null);
			string toolTip = DocXTools.AttributeValue(hlinkNode.Attributes["w:tooltip"], null);

			string reference = id != null ? DocXDocument.GetRelsTargetPathById(id, docXTopic.Document.documentRels) : null;
			string innerAnchor = anchor != null ? anchor : docLocation;

			if (reference != null)
			{
				link = new HnLinkElement("outside", reference, innerAnchor);
				link.Attributes.Target = tgtFrame;
				link.Attributes.ScreenTip = toolTip;
				contents.Add(link);

				HnInlineContents oldContent = contents;

				contents = link.Contents;
				foreach (XmlNode node in hlinkNode)
				{
					switch(node.Name)
					{
						case "w:r":
							processRun(node);
							break;
						case "w:fldSimple":
							processSimpleField(node);
							break;
						case "w:hyperlink":
							processHlink(node);
							break;
					}
				}
				contents = oldContent;
			}
			else if (innerAnchor != null)
			{
				link = new HnLinkElement("internal", innerAnchor, innerAnchor);
				link.Attributes.Target = tgtFrame;
				link.Attributes.ScreenTip = toolTip;
				contents.Add(link);

				HnInlineContents oldContent = contents;

				contents = link.Contents;
				foreach (XmlNode node in hlinkNode)
				{
					switch(node.Name)
					{
						case "w:r":
							processRun(node);
							break;
						case "w:fldSimple":
							processSimpleField(node);
							break;
						case "w:hyperlink":
							processHlink(node);
							break;
					}
				}
				contents = oldContent;
			}
		}

		#endregion

		#region processVml method

		/// <summary>
		/// Converts a VML subtree recursively. Elements with the v prefix become HnVmlElement nodes
		/// that carry their unprefixed attributes, with values passed through HnTools.encode. Any
		/// other node is transparent, and only its children are visited.
		/// </summary>
		private void processVml(XmlNode vmlNode)
		{
			XmlNode imageData = vmlNode.SelectSingleNode("v:imagedata", nsmgr);
			HnImageElement img = null;
			// Image data with a relationship id is loaded as an image file, and the resulting
			// Source is written into the node's src attribute (created if missing) in the source
			// XML, so the VML element built from this node carries it. The image element itself is
			// not added to the contents.
			if (imageData != null && imageData.Attributes["r:id"] != null)
			{
				string imgPath = combineDocumentPath(DocXDocument.GetRelsTargetPathById(imageData.Attributes["r:id"].Value, docXTopic.Document.documentRels));
				img = new HnImageElement();
				img.Attributes.Name = Path.GetFileName(imgPath);
				img.CreateImageFromFile(imgPath, docXTopic.DocumentSettings);
				if (imageData.Attributes["src"] == null) imageData.Attributes.Append(imageData.OwnerDocument.CreateAttribute("src"));
				imageData.Attributes["src"].Value = img.Attributes.Source;
			}

			if (vmlNode.Prefix == "v")
			{
				StringBuilder attrs = new StringBuilder();

				foreach (XmlAttribute attr in vmlNode.Attributes)
				{
					if (attr.Prefix == "" && attr.Name != "xmlns")
					{
						attrs.Append(String.Format(" {0}='{1}'", attr.Name, HnTools.encode(attr.Value)));
					}
				}

				HnVmlElement vml = new HnVmlElement(vmlNode.LocalName, attrs.ToString());
				contents.Add(vml);

				if (vmlNode.ChildNodes.Count > 0)
				{
					HnInlineContents oldContents = contents;

					contents = vml.Contents;
					foreach (XmlNode vmlChildNode in vmlNode.ChildNodes)
					{
						// Text box content is parsed as a complete DocXBody, and its elements are
						// added inside the VML element instead of being walked as VML.
						if (vmlChildNode.Name == "w:txbxContent")
						{
							var textBoxBody = new DocXBody(vmlChildNode, docXTopic);
							contents.AddRange(textBoxBody.Contents.AllElements);
							continue;
						}
						processVml(vmlChildNode);
					}
					contents = oldContents;
				}
			}
			else
			{
				foreach (XmlNode childNode in vmlNode.ChildNodes)
				{
					processVml(childNode);
				}
			}
		}

		#endregion

		#region processSimpleField method

		/// <summary>
		/// Converts w:fldSimple. A non-empty w:instr is converted at once through
		/// processFldCharEnd; if that opens a link, runContents points at the link's contents and
		/// the child runs go into it. The children are then processed, and the insertion point
		/// returns to the paragraph root, not to where it was on entry.
		/// </summary>
		private void processSimpleField(XmlNode simpleFieldNode)
		{
			// saves current contents and processes the field instruction
			if (simpleFieldNode.Attributes["w:instr"] != null)
			{
				this.runContents = this.contents;

				if (fieldContentsText == null) fieldContentsText = new StringBuilder();
				string fieldContents = 
					simpleFieldNode.Attributes["w:instr"].Value.Trim();

				if (fieldContents != "") 
				{
					this.fieldContentsText.Append(fieldContents);

					processFldCharEnd();

					this.contents = this.runContents;
				}
			}
			
			if (simpleFieldNode.HasChildNodes)
			{
				foreach (XmlNode node in simpleFieldNode.ChildNodes)
				{
					switch(node.Name)
					{
						case "w:r":
							processRun(node);
							break;
						case "w:fldData":
							break;
						case "w:fldSimple":
							processSimpleField(node);
							break;
						case "w:hyperlink":
							processHlink(node);
							break;
					}
				}
			}

			// restores original contents after simple field processing
			if (simpleFieldNode.Attributes["w:instr"] != null)
			{
				this.contents = this.paragraphContents;
			}
		}

		#endregion

		#region processFldCharEnd method

		/// <summary>
		/// Parses the buffered instruction, emptying the buffer first, so a second call without new
		/// text does nothing. The text before the first " \" holds the type and value, and the rest
		/// is split on '\' into switches. For example, HYPERLINK "page.htm" \l "sec" \o "tip" gives
		/// type HYPERLINK, value page.htm, and switches \l = sec and \o = tip.
		/// </summary>
		private void processFldCharEnd()
		{
			string fieldContents = this.fieldContentsText.ToString().Trim();
			this.fieldContentsText = new StringBuilder();

			if (fieldContents == "") return;

			StringCollection parameters = new StringCollection();

			string type = "";
			string val = "";

			string paramsStr = fieldContents;

			int i = fieldContents.IndexOf(" \\");

			if (i >= 0)
			{
				paramsStr = fieldContents.Substring(0, i);

				// Splitting the text after the space yields an empty first piece, which is skipped
				// later.
				parameters.AddRange(fieldContents.Substring(i + 1).Split('\\'));
			}

			i = paramsStr.IndexOf(' ');

			if (i >= 0)
			{
				// Type is the first word, upper-cased; the rest, trimmed of spaces and quotes, is
				// the field value. An instruction with no space is taken as the type alone.
				type = paramsStr.Substring(0, i).Trim().ToUpper();
				val = paramsStr.Substring(i).Trim().Trim('"');
			}
			else
			{
				type = paramsStr.Trim().ToUpper();
			}

			// Only HYPERLINK is kept without a value; any other type with no value produces
			// nothing.
			if (type != "HYPERLINK" && val == "") return;

			StringDictionary parametersDict = new StringDictionary();
			

			// Each key is a backslash plus the switch's first character, and the value is the
			// rest, trimmed of spaces and quotes; a repeated switch keeps its last value. So "*
			// MERGEFORMAT" gives key \* and value MERGEFORMAT.
			for (int j = 0, len = parameters.Count; j < len; j++)
			{
				if (parameters[j] == "") continue;
				string key = "\\" + parameters[j].Substring(0, 1);
				string pValue = parameters[j].Substring(1).Trim().Trim('"');
				if (parametersDict.ContainsKey(key))
				{
					parametersDict[key] = pValue;
				}
				else
				{
					parametersDict.Add(key, pValue);
				}
			}

			switch(type)
			{
				// HYPERLINK with \l links internally to that bookmark, and otherwise links outside
				// to the value; \t and \o supply the target frame and screen tip. HYPERLINK, and
				// REF with \h, set runContents to the new link, so the field result runs that
				// follow are placed inside it.
				case "HYPERLINK":
					HnLinkElement link;
					if (parametersDict.ContainsKey(@"\l"))
					{
						link = new HnLinkElement("internal", parametersDict[@"\l"], parametersDict[@"\l"]);
					}
					else
					{
						link = new HnLinkElement("outside", val, "");
					}

					if (parametersDict.ContainsKey(@"\t")) link.Attributes.Target = parametersDict[@"\t"];
					if (parametersDict.ContainsKey(@"\o")) link.Attributes.ScreenTip = parametersDict[@"\o"];

					contents.Add(link);
					this.runContents = link.Contents;
					break;
				case "REF":
					if (parametersDict.ContainsKey(@"\h"))
					{
						HnLinkElement linkToRef = new HnLinkElement("internal", val, val);
						contents.Add(linkToRef);
                        this.runContents = linkToRef.Contents;
					}
					break;
				// PRIVATE values of the form name=value become a field element split at the first
				// '='.
				case "PRIVATE":
					if (val.IndexOf('=') >= 0)
					{
						string name = val.Substring(0, val.IndexOf('='));
						string fieldValue = val.Substring(val.IndexOf('=') + 1);

						HnFieldElement fieldElement = new HnFieldElement(name, fieldValue);

						contents.Add(fieldElement);
					}
					break;
				// XE adds an index entry to the topic instead of any inline content.
				case "XE":
					HnIndexElement index;

					index = new HnIndexElement(val.Trim(' '));
						
					this.docXTopic.TopicElement.Indices.List.Add(index);

					break;
				// FORMDROPDOWN and AUTONUM carry, as their value, the text already computed by
				// processInstrText; FORMCHECKBOX becomes a CHECKBOX field with "checked" or
				// "unchecked".
				case "FORMDROPDOWN":
					contents.Add(new HnTextNode(val));
					break;
				case "FORMCHECKBOX":
					HnFieldElement ffCheckBoxField = new HnFieldElement("CHECKBOX", val);
					contents.Add(ffCheckBoxField);
					break;
				case "AUTONUM":
					contents.Add(new HnTextNode(val));
					break;
			}
		}
		#endregion

		#region processInstrText method

		/// <summary>
		/// Adds one piece of field instruction to the buffer. Form fields and AUTONUM are resolved
		/// here, and their result is written into the buffer as a quoted value, so
		/// processFldCharEnd sees, for example, FORMCHECKBOX "checked".
		/// </summary>
		private void processInstrText(XmlNode instrTextNode)
		{
			if (fieldContentsText == null) fieldContentsText = new StringBuilder();
			
			string instruction = instrTextNode.InnerText.Trim();
			if (instruction == "FORMDROPDOWN")
			{
				// Get the result
				XmlNode result = instrTextNode.SelectSingleNode("preceding::w:ddList[1]", nsmgr);
				if (result != null)
				{					
					// The dropdown settings are the nearest preceding w:ddList. The chosen entry
					// is the one whose zero-based position equals w:result, so a result of 2
					// selects the third w:listEntry. Failing that, the default path is tried, then
					// the first entry; if nothing is found, no text is added.
					XmlNode val = result.SelectSingleNode("w:listEntry[../w:result/@w:val = position()-1]/@w:val", nsmgr);
					string selectedValue = val != null ? val.Value : null;

					if (string.IsNullOrEmpty(selectedValue))
					{
						val = result.SelectSingleNode("w:listEntry/default/@w:val", nsmgr);
						selectedValue = val != null ? val.Value : null;
					}

					// Unspecified; the first item in the list
					if (string.IsNullOrEmpty(selectedValue))
					{
						val = result.SelectSingleNode("w:listEntry[1]/@w:val", nsmgr);
						selectedValue = val != null ? val.Value : null;
					}

					if (!string.IsNullOrEmpty(selectedValue))
					{
						fieldContentsText.AppendFormat("FORMDROPDOWN \"{0}\"", selectedValue);
					}
				}
			}
			else if (instruction == "FORMCHECKBOX")
			{
				// Get the result
				XmlNode result = instrTextNode.SelectSingleNode("preceding::w:checkBox[1]", nsmgr);
				if (result != null)
				{
					// A checkbox starts unchecked and becomes checked when w:default has
					// w:val='1'. w:checked overrides this: without w:val it means checked, and
					// with w:val only "true" means checked.
					string checkValue = "unchecked";
					XmlNode val = result.SelectSingleNode("w:default[@w:val='1']", nsmgr);
					if (val != null)
					{
						checkValue = "checked";
					}

					val = result.SelectSingleNode("w:checked", nsmgr);
					if (val != null)
					{
						if (val.Attributes["w:val"] == null)
						{
							checkValue = "checked";
						}
						else
						{
							checkValue = val.Attributes["w:val"].Value == "true" ? "checked" : "unchecked";
						}
					}

					fieldContentsText.AppendFormat("FORMCHECKBOX \"{0}\"", checkValue);
				}
			}
			else if (instruction.StartsWith("AUTONUM"))
			{
				// A heading style Heading1 to Heading9 selects counter 1 to 9 and resets counter
				// 0; any other style uses counter 0. The counter is incremented before formatting,
				// so the first AUTONUM after Heading2 uses value 1 of counter 2.
				int level = 0;
				switch (docXSettings.CurrentParagraphStyleId)
				{
					case "Heading1":
						level = 1;
						docXSettings.AutonumFieldIndices[0] = 0;
						break;
					case "Heading2":
						level = 2;
						docXSettings.AutonumFieldIndices[0] = 0;
						break;
					case "Heading3":
						level = 3;
						docXSettings.AutonumFieldIndices[0] = 0;
						break;
					case "Heading4":
						level = 4;
						docXSettings.AutonumFieldIndices[0] = 0;
						break;
					case "Heading5":
						level = 5;
						docXSettings.AutonumFieldIndices[0] = 0;
						break;
					case "Heading6":
						level = 6;
						docXSettings.AutonumFieldIndices[0] = 0;
						break;
					case "Heading7":
						level = 7;
						docXSettings.AutonumFieldIndices[0] = 0;
						break;
					case "Heading8":
						level = 8;
						docXSettings.AutonumFieldIndices[0] = 0;
						break;
					case "Heading9":
						level = 9;
						docXSettings.AutonumFieldIndices[0] = 0;
						break;
					default:
						level = 0;
						break;
				}
				string numberText = "";
				docXSettings.AutonumFieldIndices[level]++;
				// The format is chosen from keywords in the instruction. "arabic" in any case
				// gives decimal; then "ROMAN", "roman", "ALPHABETIC" and "alphabetic" are checked
				// case-sensitively in that order. Otherwise, the last word is passed as the format
				// name.
				if (instruction.ToLower().IndexOf("arabic") > -1)
				{
					numberText = DocXTools.GetNumberFormatString("decimal", docXSettings.AutonumFieldIndices[level]);
				}
				else if (instruction.IndexOf("ROMAN") > -1)
				{
					numberText = DocXTools.GetNumberFormatString("upper-roman", docXSettings.AutonumFieldIndices[level]);
				}
				else if (instruction.IndexOf("roman") >-1)
				{
					numberText = DocXTools.GetNumberFormatString("lower-roman", docXSettings.AutonumFieldIndices[level]);
				}
				else if (instruction.IndexOf("ALPHABETIC") > -1)
				{
					numberText = DocXTools.GetNumberFormatString("upper-letter", docXSettings.AutonumFieldIndices[level]);
				}
				else if (instruction.IndexOf("alphabetic") > -1)
				{
					numberText = DocXTools.GetNumberFormatString("lower-letter", docXSettings.AutonumFieldIndices[level]);
				}
				else
				{
					numberText = DocXTools.GetNumberFormatString(instruction.Substring(instruction.LastIndexOf(" ")+1), docXSettings.AutonumFieldIndices[level]);
				}
				fieldContentsText.AppendFormat("AUTONUM \"{0}\"", numberText);
			}
			else
			{
				// Other instruction text is appended untrimmed, so pieces split across several
				// w:instrText nodes keep their spaces.
				if (instrTextNode.InnerText != "")
				{
					fieldContentsText.Append(instrTextNode.InnerText);
				}
			}
		}
		#endregion

		#endregion

		#endregion
	}
}
