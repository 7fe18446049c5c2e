/*
 * Gathers metadata values and reader names for one topic and then validates and reshapes them. The
 * constructor turns each mapping into a detector entry that carries its matchers. Check records
 * the paragraph or list item being examined before delegating, so that OnMatch knows where a match
 * came from. OnMatch adds each matched string to the topic's readers list or meta info list.
 * EndCheck then merges document properties, validates values by type, applies each mapping's
 * publishing options, inherits missing values from the parent topic and narrows readers to those
 * of the parent.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Text;
using log4net;
using DalleMex.Common;
using DalleMex.Schema.Model;
using DalleMex.Conversion.Hypertext.Parser.Schema;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnMetadataDetector : HnDetector
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// The topic's metadata and readers elements are fetched once here and filled in place by
		/// OnMatch, AddDocumentProperties and EndCheck.
		/// </summary>
		private HnMetaDataElement hnMetaDataElement;
		private HnReadersElement hnReadersElement;
		/// <summary>
		/// Set by Check before base.Check, so OnMatch can find the siblings of the element that
		/// matched.
		/// </summary>
		private IHnParentElement hnCurrentElement;

		/// <summary>
		/// Text mode makes style matchers report plain strings rather than node runs.
		/// </summary>
		public override HnExtractionMode ExtractionMode
		{
			get
			{
				return HnExtractionMode.Text;
			}
		}

		/// <summary>
		/// Returning true lets matchers also collect text inside link, content and glossary
		/// elements.
		/// </summary>
		public override bool AllowMatchInLinkingElements
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Entries keep the order of metaDataMappings, and EndCheck processes them in that order.
		/// </summary>
		public HnMetadataDetector(HnTopic topic, ArrayList metaDataMappings) : base(topic)
		{
			hnMetaDataElement = topic.TopicElement.MetaData;
			hnReadersElement = topic.TopicElement.Readers;

			HnDetectorEntry hnDetectorEntry;
			foreach (HNMetaDataMapping metaDataMapping in metaDataMappings)
			{
				hnDetectorEntry = new HnDetectorEntry(this, metaDataMapping);

				foreach (HNMatcher matcher in metaDataMapping.Matchers)
					hnDetectorEntry.Matchers.Add(matcher);

				hnDetectorEntries.Add(hnDetectorEntry);
			}
		}


		public override void Check(HnParagraphElement hnParagraphElement)
		{
			hnCurrentElement = hnParagraphElement;

			base.Check(hnParagraphElement);
		}

		public override void Check(HnListItemElement hnListItemElement)
		{
			hnCurrentElement = hnListItemElement;

			base.Check(hnListItemElement);
		}

		public override void OnMatch(HnMatcher hnMatcher, string matchedText)
		{
			matchedText = matchedText.Trim();
			if (matchedText == "") return;

			HNMetaDataMapping metaDataMapping = (HNMetaDataMapping)hnMatcher.DetectorEntry.SchemaEntry;

			// In this case the matched text is only a label. The value is taken from the inner
			// text of the first later sibling whose text is non-empty. For siblings [label, "",
			// "X"] the value is "X". If there is no parent or no such sibling, nothing is
			// recorded.
			if (metaDataMapping.DataIsInNextNonEmptyParagraph)
			{
				matchedText = "";

				IHnParentElement hnParentElement;
				if (hnCurrentElement is HnListItemElement)
					hnParentElement = (IHnParentElement)((HnListItemElement)hnCurrentElement).ParentNode;
				else
					hnParentElement = (IHnParentElement)((HnParagraphElement)hnCurrentElement).ParentNode;
				if (hnParentElement != null)
				{
					// The index stays -1 until the loop reaches the current element, so only
					// siblings after it are considered.
					int currentChildNodeIndex = -1;
					HnNode[] childNodes = hnParentElement.Children;
					for (int i = 0, count = childNodes.Length; i < count; i++)
					{
						if (currentChildNodeIndex > -1)
						{
							if (childNodes[i].InnerText != "")
							{
								matchedText = childNodes[i].InnerText;
								break;
							}
						}
						else
						{
							if (childNodes[i] == hnCurrentElement) currentChildNodeIndex = i;
						}
					}
				}

				if (matchedText == "") return;
			}

			// Reader names go to the readers list, never to the meta info list here. When the
			// document defines publication readers, any name outside that set is dropped, and
			// duplicates are skipped.
			if (metaDataMapping.Type == "ReaderNames")
			{
				if (Topic.Document.PublicationReaders != null
						&& Topic.Document.PublicationReaders.Count > 0
						&& !Topic.Document.PublicationReaders.Contains(matchedText))
					return;

				StringCollection hnReaderList = hnReadersElement.ReaderList;
				if (!hnReaderList.Contains(matchedText)) hnReaderList.Add(matchedText);
			}
			else
			{
				HnMetaInfoElement hnMetaInfoElement;

				// The first match for a field creates its element, and later distinct matches are
				// appended in the order they were found. EndCheck relies on this order when it
				// keeps only the last valid item.
				hnMetaInfoElement = hnMetaDataElement.MetaInfoList[metaDataMapping.FieldName];
				if (hnMetaInfoElement == null)
				{
					hnMetaDataElement.MetaInfoList.Add(new HnMetaInfoElement(metaDataMapping.FieldName, metaDataMapping.Type, matchedText));
				}
				else
				{
					StringCollection hnItemList = hnMetaInfoElement.Items;
					if (!hnItemList.Contains(matchedText)) hnItemList.Add(matchedText);
				}
			}
		}

		/// <summary>
		/// Runs after all checks. Document properties are merged first so that they are validated
		/// like matched text. A failure for one mapping is logged, and the loop continues with the
		/// next one.
		/// </summary>
		public override void EndCheck()
		{
			AddDocumentProperties();

			HNMetaDataMapping metaDataMapping;
			HnMetaDataElement parentTopicMetaData = Topic.Parent != null ? Topic.Parent.TopicElement.MetaData : null;
			int i = 0, count = hnDetectorEntries.Count;
			HnMetaInfoElement hnMetaInfoElement;

			for (; i < count; i++)
			{
				metaDataMapping = (HNMetaDataMapping)hnDetectorEntries[i].SchemaEntry;

				try
				{
					string type = metaDataMapping.Type;
					if (type != "ReaderNames")
					{
						hnMetaInfoElement = hnMetaDataElement.MetaInfoList[metaDataMapping.FieldName];
						StringCollection newValueList = new StringCollection();
						if (hnMetaInfoElement != null)
						{
							// In list mode each valid part becomes its own item. A constant value
							// splits on ';' and replaces all matched values. An empty constant
							// yields no values, which removes the field.
							if (metaDataMapping.PublishValuesAsList)
							{
								if (metaDataMapping.PublishConstantValuecheckBox)
								{
									if (metaDataMapping.PublishConstantValue != "")
									{
										string[] values = metaDataMapping.PublishConstantValue.Split(';');
										for (int j = 0, valueCount = values.Length; j < valueCount; j++)
											addValidValue(values[j], type, newValueList, true);
									}
								}
								else if (metaDataMapping.CollectMultipleValues)
								{
									for (int j = 0, itemCount = hnMetaInfoElement.Items.Count; j < itemCount; j++)
									{
										addValidValue(hnMetaInfoElement.Items[j], type, newValueList, true);
									}
								}
								else
								{
									// Walks the items from the last one backwards until one of
									// them yields a valid value. If the last item holds nothing
									// valid for the type, the one before it is tried.
									int j = hnMetaInfoElement.Items.Count - 1;
									while (newValueList.Count == 0 && j > -1)
									{
										addValidValue(hnMetaInfoElement.Items[j--], type, newValueList, true);
									}
								}
							}
							else
							{
								if (metaDataMapping.PublishConstantValuecheckBox)
								{
									addValidValue(metaDataMapping.PublishConstantValue, type, newValueList, false);
								}
								else if (metaDataMapping.CollectMultipleValues)
								{
									// Non-empty items are joined with ';' and validated as a
									// single string. The result is one item that holds only the
									// valid parts, for example "a;b" for Text items "a" and "b".
									StringBuilder sb = new StringBuilder();
									for (int j = 0, itemCount = hnMetaInfoElement.Items.Count; j < itemCount; j++)
									{
										if (hnMetaInfoElement.Items[j] != "") sb.Append(hnMetaInfoElement.Items[j]).Append(";");
									}

									if (sb.Length > 0)
									{
										sb.Remove(sb.Length - 1, 1);
										addValidValue(sb.ToString(), type, newValueList, false);
									}
								}
								else
								{
									int j = hnMetaInfoElement.Items.Count - 1;
									while (newValueList.Count == 0 && j > -1)
									{
										addValidValue(hnMetaInfoElement.Items[j--], type, newValueList, false);
									}
								}
							}

							// A field left with no valid value is removed. Otherwise its items are
							// replaced by the validated values.
							if (newValueList.Count == 0)
							{
								hnMetaDataElement.MetaInfoList.Remove(hnMetaInfoElement);
							}
							else
							{
								hnMetaInfoElement.Items.Clear();
								for (int j = 0, newValueCount = newValueList.Count; j < newValueCount; j++)
									hnMetaInfoElement.Items.Add(newValueList[j]);
							}
						}

						// Inheritance applies whenever no value survived, including fields that
						// never matched, since newValueList is then still empty. In that case a
						// clone of the parent's element for the same field is added.
						if (metaDataMapping.InheritValueWhenNotMapped && parentTopicMetaData !=	null && newValueList.Count == 0)
						{
							hnMetaInfoElement = parentTopicMetaData.MetaInfoList[metaDataMapping.FieldName];
							if (hnMetaInfoElement !=	null)
							{
								hnMetaInfoElement = (HnMetaInfoElement)hnMetaInfoElement.Clone(true);
								hnMetaDataElement.MetaInfoList.Add(hnMetaInfoElement);
							}
						}
					}

					// This block sits inside the per-mapping loop, so it runs once for every
					// mapping. Readers are split on ';' and then reduced to names also present in
					// the parent topic's readers. If the parent's reader list is empty, every
					// reader is removed.
					if (hnReadersElement.ReaderList.Count > 0)
					{
						StringCollection newReadersList = new StringCollection();

						for (int j = 0; j < hnReadersElement.ReaderList.Count; j++)
							addValidValue(hnReadersElement.ReaderList[j], "Text", newReadersList, true);

						hnReadersElement.ReaderList.Clear();
						hnReadersElement.ReaderList = newReadersList;

						if (Topic.Parent !=	null)
						{
							HnReadersElement hnParentReadersElement = Topic.Parent.TopicElement.Readers;
							if (hnParentReadersElement != null)
							{
								StringCollection hnParentReaderList	= hnParentReadersElement.ReaderList;
								StringCollection hnCurrentReaderList = hnReadersElement.ReaderList;

								newReadersList = new StringCollection();

								for (int j = 0; j < hnCurrentReaderList.Count; j++)
								{
									if (hnParentReaderList.Contains(hnCurrentReaderList[j]))
										newReadersList.Add(hnCurrentReaderList[j]);
								}
								hnReadersElement.ReaderList.Clear();
								hnReadersElement.ReaderList = newReadersList;
							}
						}
					}
				}
				catch (System.Exception e)
				{
					// Writing the mapping out for the log may throw as well. That failure is
					// ignored, so the warning is still written, with a null description.
					string metaDataString = null;
					try { metaDataString = metaDataMapping.ToXmlString(""); }
					catch {}
					log.WarnFormat("Meta data couldn't be processed [{0}] [{1}] [{2}]", i, metaDataString, e.Message);
				}
			}
		}

		/// <summary>
		/// Trims the value, splits it on ';' and keeps the parts valid for the type. Number and
		/// Date parts must give a non-null HNDouble or HNDateTime, while any other type accepts
		/// every part, including empty ones. The parts themselves are not trimmed. A null or empty
		/// value adds nothing.
		/// </summary>
		private void addValidValue(string value, string type, StringCollection newValueList, bool publishAsList)
		{
			if (value == null || value == "") return;

			StringBuilder strBuilder = new StringBuilder();

			string[] values;
			string valueOrg = value.Trim();
			values = valueOrg.Split(new char[]{';'});
			for (int j = 0, count = values.Length; j < count; j++)
			{
				bool valid = false;
				switch (type)
				{
					case "Number":

						HNDouble hnDoubleText = new HNDouble(values[j]);
						if (!hnDoubleText.IsNull) valid = true;
						break;

					case "Date":

						HNDateTime hnDateTimeText = new HNDateTime(values[j]);
						if (!hnDateTimeText.IsNull) valid = true;
						break;

					default:

						valid = true;
						break;
				}

				if (valid)
				{
					if (publishAsList)
						newValueList.Add(values[j]);
					else
						strBuilder.Append(values[j]).Append(";");
				}
			}

			// Outside list mode the valid parts are joined with ';', and TrimEnd removes every
			// trailing ';'. For Text input "a;" the parts "a" and "" give "a;;", which becomes
			// "a".
			if (!publishAsList && strBuilder.Length > 0)
				newValueList.Add(strBuilder.ToString().TrimEnd(new char[]{';'}));
		}

		/// <summary>
		/// Records a value for each property matcher whose named document property is non-empty
		/// after subtraction. Unlike OnMatch, an accepted ReaderNames value is also stored as a
		/// meta info item under the mapping's field name. A rejected reader moves on to the next
		/// matcher.
		/// </summary>
		private void AddDocumentProperties()
		{
			HNMetaDataMapping metaDataMapping;
			HnPropertyMatcher hnPropertyMatcher;
			HnDocProperty hnDocProperty;
			string matchedText;
			StringCollection hnReaderList;
			HnMetaInfoElement hnMetaInfoElement;
			StringCollection hnItemList;

			foreach (HnDetectorEntry hnDetectorEntry in hnDetectorEntries)
			{
				foreach (HnMatcher hnMatcher in hnDetectorEntry.Matchers)
				{
					if (hnMatcher is HnPropertyMatcher && Topic.Document.Properties != null)
					{
						metaDataMapping = (HNMetaDataMapping)hnMatcher.DetectorEntry.SchemaEntry;

						hnPropertyMatcher = (HnPropertyMatcher)hnMatcher;
						hnDocProperty = Topic.Document.Properties[hnPropertyMatcher.Matcher.PropertyName];
						if (hnDocProperty != null && hnDocProperty.Value != "")
						{
							matchedText = HnMatcher.GetSubtractedText(hnDocProperty.Value, hnPropertyMatcher.SubtractionPattern);
							matchedText = matchedText.Trim();
							if (matchedText != "")
							{
								if (metaDataMapping.Type == "ReaderNames")
								{
									if (Topic.Document.PublicationReaders != null
											&& Topic.Document.PublicationReaders.Count > 0
											&& !Topic.Document.PublicationReaders.Contains(matchedText))
										continue;

									hnReaderList = hnReadersElement.ReaderList;
									if (!hnReaderList.Contains(matchedText)) hnReaderList.Add(matchedText);
								}

								hnMetaInfoElement = hnMetaDataElement.MetaInfoList[metaDataMapping.FieldName];
								if (hnMetaInfoElement == null)
								{
									hnMetaDataElement.MetaInfoList.Add(new HnMetaInfoElement(metaDataMapping.FieldName, metaDataMapping.Type, matchedText));
								}
								else
								{
									hnItemList = hnMetaInfoElement.Items;
									if (!hnItemList.Contains(matchedText)) hnItemList.Add(matchedText);
								}
							}
						}
					}
				}
			}
		}
	}
}
