/*
 * Builds a hypertext topic from one topic XML file, then rewrites the topic's transformed text for
 * publishing. The constructor parses the XML and fills the inherited topic fields: headings,
 * level, numbering, index entries, bookmarks, readers, metadata and search text. It also gathers
 * the resource and thumbnail files found beside the XML file by the topic's sequence number.
 * Either ApplyConstructionRules overload then takes the transformed text read at construction time
 * and replaces its link, link-id, resource and URL placeholder tokens with construction-rule
 * templates. It stores the result in TRANSFORMED and rebuilds the published-link list exposed by
 * TransformedPubLinkInfos.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.XPath;
using DalleMex.Common;
using DalleMex.Common.Transformation;
using DalleMex.Common.Configuration.PublishingServer;

namespace DalleMex.Transformation
{
	/// <summary>
	/// Topic Hypertext class
	/// </summary>
	public class HNTopicHypertext : HNTopic
	{
        /// <summary>
        /// Path of the transformed content file; it is read once in the constructor and, when
        /// non-empty, overwritten by the rule overload that takes updateFiles.
        /// </summary>
        private string transformedFile;

        /// <summary>
        /// One HNPubLinkInfo per published link, cleared and refilled by each
        /// ApplyConstructionRules call that gets past its empty-content check; both overloads share
        /// it.
        /// </summary>
        private ArrayList transformedPubLinkInfos = new ArrayList();

        /// <summary>
        /// Returns the list instance itself, so callers see the entries left by the most recent
        /// ApplyConstructionRules call.
        /// </summary>
        public ArrayList TransformedPubLinkInfos
        {
            get { return transformedPubLinkInfos; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public HNTopicHypertext(string hnxmlFile,
                                string transformedFile,
                                string appxmlFile,
                                bool useFileIO,
                                DalleMex.Common.Transformation.HNFormat format)
        {
                    
            // Prefix of every wrapped error; the catch block appends the current section text and
            // the inner message, so a failure names the hnxml file and the stage it reached.
            string errorMessage = "Creating topic from hnxml file '" + hnxmlFile + "' failed." + Environment.NewLine;
            // Stays empty while the topic attributes are read, so failures there carry only the
            // file prefix; each later stage sets its own text before doing any work.
            string section = "";

            // Collects every index value and metadata value, each followed by a space, to become
            // META_SEARCH_DATA; index "alpha" plus one metadata value "beta" ends as "alpha beta
            // ".
            StringBuilder metaTotal = new StringBuilder();

			try
			{
             
                // These fields must be set first, because the HNXML and SEARCH_DATA assignments
                // below branch on useFileIO.
                this.transformedFile = transformedFile;
                this.useFileIO = useFileIO;
                originalFile = hnxmlFile;

                #region /*----------------------------------- Begin: Reading hnxml file -----------------------------------*/
            
                XmlDocument xDoc = new XmlDocument();

                // The file name without extension becomes the topic id; the rule methods later
                // take its first eight characters for link ids, so they need a name at least that
                // long.
                DOC_UNID = (HNString) Path.GetFileNameWithoutExtension(hnxmlFile);
                // With useFileIO the path itself is stored; otherwise the result of GetText for
                // that path is stored.
                HNXML = (HNString) (this.useFileIO ? hnxmlFile : GetText(hnxmlFile));
                
                // An empty path leaves the transformed content empty, which makes both
                // ApplyConstructionRules overloads mark TRANSFORMED as null and return without
                // resolving anything.
                if(transformedFile != "")
                {
                    transformedContent = GetText(transformedFile);
                }
                else
                {
                    transformedContent = "";
                }

                APP_XML = (HNString) appxmlFile;

                // No single attachment is set for a hypertext topic: the attachment name and data
                // are marked null and the type is empty.
                ATTACHMENT_NAME.IsNull = true;
                ATTACHMENT_TYPE = (HNString) "";
                ATTACHMENT.IsNull = true;

                // Reset here and assigned only after the index and metadata passes have appended
                // to metaTotal.
                META_SEARCH_DATA = (HNString) "";

                //Load xml document
                xDoc.LoadXml((string) Hnxml);

                #region /*---------- Set HNXML content attributes ----------*/

                // Reads the attributes of the first topic element; every attribute read below must
                // exist, since a missing one gives a null attribute whose .Value access throws,
                // and the catch then wraps that exception.
                XmlAttributeCollection attColl = xDoc.GetElementsByTagName("topic").Item(0).Attributes;

                string strValue = attColl["seqNum"].Value;
                // An empty seqNum gives a default HNInt32; other text is parsed and throws if not
                // numeric. This number later names the resource, thumbnail and search files.
                DOC_SORTER_HEADING = (strValue == "" ? new HNInt32() : new HNInt32(Convert.ToInt32(strValue)));

				strValue = attColl["type"].Value;
                // Only the exact value "about" maps to "About"; any other type, including an empty
                // one, becomes "Topic".
                TOPIC_TYPE = new HNString(strValue == "about" ? "About" : "Topic");
				
				strValue = attColl["heading"].Value;
                DOC_HEADING = (strValue == "" ? new HNString("") : new HNString(strValue));

				strValue = attColl["revheading"].Value;
                DOC_REV_HEADING = (strValue == "" ? new HNString("") : new HNString(strValue));

				strValue = attColl["level"].Value;
                // level and childSize are parsed as Int16, so values outside -32768 to 32767 throw
                // an OverflowException.
                DOC_LEVEL = (strValue == "" ? new HNInt16() : new HNInt16(Convert.ToInt16(strValue)));

				strValue = attColl["multiNum"].Value;
                DOC_NUMBER = (strValue == "" ? new HNString() : new HNString(strValue));

				strValue = attColl["parentUnid"].Value;
                PARENT_DOC_UNID = (strValue == "" ? new HNString() : new HNString(strValue));

				strValue = attColl["childSize"].Value;
                DOC_CHILDREN = (strValue == "" ? new HNInt16() : new HNInt16(Convert.ToInt16(strValue)));

                strValue = attColl["isEmpty"].Value;
                // An isEmpty value of "0" sets CONTENT true; any other value, including an empty
                // one, sets it false.
                CONTENT = (strValue == "0" ? new HNBoolean(true) : new HNBoolean(false));

                #endregion


                #region /*---------- Set HNXML Index analysing ----------*/

                section = "Error occured while extracting index infos." + Environment.NewLine;

                //Get Index values from hnxml
                XmlNodeList xNodeList = xDoc.GetElementsByTagName("index");
				if (xNodeList != null)
				{
					// One HNIndex per index element, in document order; GetElementsByTagName
					// matches index elements at any depth, and each must carry a value attribute
					// or the read throws.
					topicIndex = new HNIndex[xNodeList.Count];
					for (int i = 0; i < xNodeList.Count; i++)
					{
						strValue = xNodeList.Item(i).Attributes["value"].Value;
                        // Values longer than 384 characters are cut to 380 characters plus " ...",
                        // so the stored text is then exactly 384 characters long; a 500-character
                        // value keeps its first 380 characters.
                        strValue = (strValue.Length > 384 ? strValue.Substring(0, 380) + " ..." : strValue);

                        metaTotal.Append(strValue).Append(" ");

						topicIndex[i] = new HNIndex(strValue);
					}
				}

				#endregion


                #region /*---------- Set HNXML File analysing ----------*/
                
                section = "Error occured while loading topic's resource files." + Environment.NewLine;

                //Get all files under 'res' directory belong the topic
                string resDir = System.IO.Path.Combine(Path.GetDirectoryName(hnxmlFile), "res");
                // Both folders sit beside the hnxml file; with seqNum 7 the patterns below match
                // "topic7_*.*" in res and "topic7_thumb*.*" in thumb.
                string thumbDir = System.IO.Path.Combine(Path.GetDirectoryName(hnxmlFile), "thumb");

                // Without a res folder no attachment array is created here, even when thumbnails
                // exist.
                if(System.IO.Directory.Exists(resDir))
				{
					string[] filesAll = System.IO.Directory.GetFiles(resDir, "topic" + Doc_Sorter_Heading.Value.ToString() + "_*.*");
					string[] filesThumb = (System.IO.Directory.Exists(thumbDir) ? System.IO.Directory.GetFiles(thumbDir, "topic" + Doc_Sorter_Heading.Value.ToString() + "_thumb*.*") : null);
                    // The thumbnail list is null when the thumb folder is absent, so it then adds
                    // nothing to the count.
                    int totalCount = (filesAll != null ? filesAll.Length : 0) + (filesThumb != null ? filesThumb.Length : 0);
					// Res files fill the array first and thumbnails follow at offset
					// filesAll.Length; with 3 res files and 2 thumbnails, the thumbnails land in
					// slots 3 and 4.
					topicFileAttachment = new HNFileAttachment[totalCount];
                    // With useFileIO each attachment is built from its path by the constructor;
                    // otherwise HNFileAttachment.CreateFrom is used, matching how HNXML and
                    // SEARCH_DATA are stored.
                    if(this.useFileIO)
                    {
                        for(int i = 0; i < filesAll.Length; i++)
                            topicFileAttachment[i] = new HNFileAttachment(filesAll[i]);
                        // Checking the folder again keeps the loop away from the null thumbnail
                        // list.
                        if (System.IO.Directory.Exists(thumbDir))
                        {
                            for (int i = 0; i < filesThumb.Length; i++)
                                topicFileAttachment[i + filesAll.Length] = new HNFileAttachment(filesThumb[i]);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < filesAll.Length; i++)
                            topicFileAttachment[i] = HNFileAttachment.CreateFrom(filesAll[i]);

                        if (System.IO.Directory.Exists(thumbDir))
                        {
                            for (int i = 0; i < filesThumb.Length; i++)
                                topicFileAttachment[i + filesAll.Length] = HNFileAttachment.CreateFrom(filesThumb[i]);
                        }
                    }
				}

                section = "Error occured while extracting bookmark infos" + Environment.NewLine;

                //Get bookmarks from hnxml
                xNodeList = xDoc.SelectNodes("/topic/bookmarks/bookmark");
                // The array is allocated only when bookmarks exist; with none, the loop below does
                // not run, so the array is never touched.
                if (xNodeList.Count > 0)
                {
                    topicBookmark = new HNBookmark[xNodeList.Count];
                }
                for (int i = 0; i < xNodeList.Count; i++)
                {
                    // Each listed name is matched against a bookmark element inside the topic
                    // content. Names containing an apostrophe are quoted with double quotes in the
                    // XPath, others with single quotes. If no element matches, SelectSingleNode
                    // gives null and the navigator call throws, which the catch wraps with the
                    // bookmark section text.
                    string bookmarkName = xNodeList.Item(i).Attributes["name"].Value;
                    string bookmarkValue;
                    if (bookmarkName.IndexOf("'") >= 0)
                        bookmarkValue = getBookmarkValueForXmlParser(xDoc.SelectSingleNode("/topic/content/descendant::bookmark[@name=\"" + bookmarkName + "\"]").CreateNavigator());
                    else
                        bookmarkValue = getBookmarkValueForXmlParser(xDoc.SelectSingleNode("/topic/content/descendant::bookmark[@name='" + bookmarkName + "']").CreateNavigator());

                    // The collected text is trimmed and capped at 1024 characters: longer text
                    // keeps 1020 characters plus " ...".
                    bookmarkValue = bookmarkValue.Trim();
                    if (bookmarkValue.Length > 1024)
                    {
                        bookmarkValue = bookmarkValue.Substring(0, 1020) + " ...";
                    }
                    topicBookmark[i] = new HNBookmark(bookmarkName, bookmarkValue);
                }

                // Get readers from hnxml
                section = "Error occured while extracting reader infos" + Environment.NewLine;



                // Reader values are taken from readers elements anywhere in the document, and each
                // value's inner text becomes one HNReader. The array exists only when at least one
                // value is found.
                xNodeList = xDoc.SelectNodes("//readers/value");
                if (xNodeList.Count > 0)
                {
                    topicReader = new HNReader[xNodeList.Count];
                }
               
                for (int i = 0; i < xNodeList.Count; i++)
                {
                   
                    topicReader[i] = new HNReader(xNodeList.Item(i).InnerText);
                  
                }
          


                #endregion


                #region /*---------- Set HNXML MetaInfo analysing ----------*/
                
                section = "Error occured while extracting metadata." + Environment.NewLine;

                //Get metainfo values from hnxml
				xNodeList = xDoc.GetElementsByTagName("metainfo");
				// Accumulates values across all metainfo elements, and the array is rebuilt from
				// it after each element. The final array therefore holds every value of every
				// element in document order; it is left unassigned when there are none.
				ArrayList metaList = new ArrayList();

				for (int mi = 0; mi < xNodeList.Count; mi++)
				{
					//MetaInfo attributes
					attColl = xNodeList.Item(mi).Attributes;
					string name = attColl["name"].Value;
					string type = attColl["type"].Value;

					XmlNodeList xNodeListValue = xNodeList.Item(mi).SelectNodes("value");
					foreach (XmlNode xMetaValue in xNodeListValue)
					{
						// A missing or empty seqnum counts as 1; any other text is parsed as Int16
						// and throws if not numeric.
						string seqNumTmp = (xMetaValue.Attributes["seqnum"] != null ? xMetaValue.Attributes["seqnum"].Value : null);
						short seqNum = Convert.ToInt16(seqNumTmp == null || seqNumTmp == "" ? "1" : seqNumTmp);
                        strValue = xMetaValue.InnerText;
                        // Capped at 3840 characters: longer text keeps 3836 characters plus "
                        // ...".
                        strValue = (strValue.Length > 3840 ? strValue.Substring(0, 3836) + " ..." : strValue);

						metaList.Add(new HNMetaData(name, seqNum, type, strValue));
                        metaTotal.Append(strValue).Append(" ");
					}
					topicMetaData = new HNMetaData[metaList.Count];
					metaList.CopyTo(topicMetaData);
				}

                // Index values come first, then metadata values, because the index pass ran
                // earlier.
                META_SEARCH_DATA = (HNString) metaTotal.ToString();

                #endregion


                #region /*---------- Set Search data from textfile containted in 'search' directory ----------*/

                // The search text is named by sequence number in a search folder beside the hnxml
                // file, for example search/topic7_search.txt for seqNum 7; with useFileIO only
                // this path is stored.
                string searchFile = Path.Combine(Path.GetDirectoryName(hnxmlFile), "search");
				searchFile = Path.Combine(searchFile, "topic" + Doc_Sorter_Heading.Value.ToString() + "_search.txt");
                SEARCH_DATA = (HNString) (this.useFileIO ? searchFile : GetText(searchFile));

                #endregion

				#endregion /*----------------------------------- End: Reading hnxml file -----------------------------------*/
			}
			catch(Exception e)
			{
                // Every failure is rethrown as a general Exception carrying the file, the section
                // and the original message, with the original kept as the inner exception.
                string message = errorMessage + section + Environment.NewLine + e.Message;
                throw new Exception(message, e);
            }
		}

        private string getBookmarkValue(XPathNavigator navigator)
        {
            string name = navigator.GetAttribute("name", "");

            if (name == "")
            {
                return "";
            }

            StringBuilder text = new StringBuilder();
                
            try
            {
                bool moveUpAction = false;
                do
                {
                    if ((navigator.Name == "bookmarkend") && (navigator.GetAttribute("name", "") == name))
                    {
                        moveUpAction = true;
                    }
                    else
                    {
                        text.Append(navigator.Value);
                        if (navigator.MoveToNext() == false)
                        {
                            moveUpAction = navigator.MoveToParent();
                        }
                    }
                } while (moveUpAction == false);
            }
            catch { }

            return text.ToString();
        }

        /// <summary>
        /// Collects the text a content bookmark spans. The navigator starts on the start element,
        /// whose id identifies the span; a start element without an id yields "". The walk enters
        /// any node with children, appends the value of each leaf and moves to the next sibling. It
        /// stops at a node whose pos attribute is "end" and whose id matches. If siblings run out,
        /// it moves to the parent and the loop ends there. Exceptions are swallowed and the text
        /// gathered so far is returned, so start marker, text "Hello world" and end marker as
        /// siblings give "Hello world".
        /// </summary>
        private string getBookmarkValueForXmlParser(XPathNavigator navigator)
        {
            string id = navigator.GetAttribute("id", "");

            if (id == "")
            {
                return "";
            }

            StringBuilder text = new StringBuilder();

            try
            {
                bool moveUpAction = false;
                do
                {
                    if ((navigator.GetAttribute("pos", "") == "end") && (navigator.GetAttribute("id", "") == id))
                    {
                        moveUpAction = true;
                    }
                    else
                    {
                        // Nodes with content are entered rather than read whole, so an end marker
                        // nested inside them can still be found.
                        if(navigator.HasChildren == true)
                        {
                            navigator.MoveToFirstChild();
                        }
                        else
                        {
                            text.Append(navigator.Value);
                            if (navigator.MoveToNext() == false)
                            {
                                // MoveToParent returns true whenever a parent exists, so running
                                // out of siblings normally ends the loop.
                                moveUpAction = navigator.MoveToParent();
                            }
                        }
                    }
                } while (moveUpAction == false);
            }
            catch { }

            return text.ToString();
        }


        /// <summary>
        /// Resolves the placeholder tokens with HNConstructionRules templates, in a fixed order:
        /// outside, internal and external links, then leftover link-id markers, resource tokens in
        /// plain and HTML-escaped form, and the popup and PNG URL tokens. The link passes must come
        /// before the leftover-id pass. Each link gives its own "e" and "d" markers numbered ids,
        /// and any marker still present afterwards gets an "x" id. When updateFiles is true and a
        /// transformed file path exists, the result is also written back.
        /// </summary>
        public void ApplyConstructionRules(HNConstructionRules constructionRules,
                                           System.Collections.Specialized.StringDictionary topicSorterList,
                                           System.Collections.Specialized.StringDictionary topicNumberList,
                                           bool updateFiles)
        {
            // Empty transformed content marks TRANSFORMED null and returns before the link list is
            // cleared.
            if (this.transformedContent == "")
            {
                TRANSFORMED.IsNull = true;
                return;
            }

            // A local copy is rewritten, so the stored transformedContent keeps the unresolved
            // input and the method can run again with other rules.
            string transformedContent = this.transformedContent;
            
            //Substitue the hypertext link's tag name to URL
            int indexFrom;
            int indexTo;
            int indexStart, indexEnd;
            string orgTokenValue;
            string tokenValue;
            // Shared by every pass, so ids stay unique across link kinds; each resolved link or
            // leftover marker takes the next number.
            int linkCount = 0;
            // Id prefix taken from the first eight characters of the topic id; for id "ab12cd34ef"
            // it is "_ab12cd34_", so the first link's markers become "e_ab12cd34_1" and
            // "d_ab12cd34_1". A shorter topic id makes Substring throw.
            string guid8 = "_" + DOC_UNID.Value.Substring(0, 8) + "_";

            string linkId = "";
            string linkHandler = "";
            string linkTopicId = "";
            string linkText = "";
            string linkAttachment = "";
            string externalUrl1 = "";
            string externalUrl2 = "";
            string externalUrl3 = "";
            string externalUrl4 = "";
            string encodedValue = "";
            string linkParam = "";

            // Rebuilt on each call, so afterwards the list holds only the links found by this
            // call.
            transformedPubLinkInfos.Clear();

            #region Resolve outside hyperlink
            // Each token runs from "<#hnlink/outside" to the next "#>" and holds two fields in
            // angle brackets, the link id and the link text. In "<#hnlink/outside<L1><Home>#>" the
            // id is "L1", the text is "Home", and the whole token is replaced by "Home".
            while ((indexFrom = transformedContent.IndexOf("<#hnlink/outside")) > -1)
            {
                // If no "#>" follows, IndexOf gives -1, indexTo becomes 1 and the Substring
                // arithmetic throws; this method has no handler, so the exception reaches the
                // caller.
                indexTo = transformedContent.IndexOf("#>", indexFrom + 1) + 2;

                orgTokenValue = transformedContent.Substring(indexFrom, indexTo - indexFrom);

                // Searching from index 1 skips the token's own leading "<"; every later field is
                // found by the next "<" after the previous ">".
                indexEnd = 1;
                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkId = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkText = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");

                linkCount++;

                transformedPubLinkInfos.Add(new HNPubLinkInfo((string) DOC_UNID, constructionRules.Publisher, linkCount, "outside", null, null, null, null, null, null, linkText));

                // Replace rewrites every identical copy of the token at once, and the loop ends
                // only when no token of this kind remains; the next two replacements give the
                // link's "e" and "d" markers their numbered ids.
                transformedContent = transformedContent.Replace(orgTokenValue, linkText);
                transformedContent = transformedContent.Replace("<#assignlinkid_e " + linkId + "#>", "e" + guid8 + linkCount);
                transformedContent = transformedContent.Replace("<#assignlinkid_d " + linkId + "#>", "d" + guid8 + linkCount);
            }
            #endregion

            #region Resolve internal hyperlink
            while ((indexFrom = transformedContent.IndexOf("<#hnlink/internal")) > -1)
            {
                indexTo = transformedContent.IndexOf("#>", indexFrom + 1) + 2;

                orgTokenValue = transformedContent.Substring(indexFrom, indexTo - indexFrom);

                // Template placeholders %@linkhandler%, %@topicid%, %@topicsorter%, %@topicnumber%
                // and %@param% are filled from the token's fields, which follow in order: id,
                // handler, topic id, text and attachment.
                tokenValue = constructionRules.HypertextLinkInternal;
                // A link marked "!exclude" is still resolved and still consumes a number, but it
                // is kept out of the published link list.
                bool linkExcluded = orgTokenValue.StartsWith("<#hnlink/internal!exclude");

                indexEnd = 1;
                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkId = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkHandler = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");
                // An empty handler field falls back to the rules' default handler before decoding
                // and URL-encoding.
                if (linkHandler == "")
                    linkHandler = constructionRules.DefaultLinkHandler;
                linkHandler = getHNDecodedParam(linkHandler);
                encodedValue = System.Web.HttpUtility.UrlEncode(linkHandler);
                tokenValue = tokenValue.Replace("%@linkhandler%", encodedValue);

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkTopicId = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");
                linkTopicId = getHNDecodedParam(linkTopicId);
                encodedValue = System.Web.HttpUtility.UrlEncode(linkTopicId);
                tokenValue = tokenValue.Replace("%@topicid%", encodedValue);
                // Both lists are keyed by the URL-encoded topic id and matched case-insensitively
                // by StringDictionary; a missing key returns null, and String.Replace with null
                // removes the placeholder.
                tokenValue = tokenValue.Replace("%@topicsorter%", topicSorterList[encodedValue]);
                tokenValue = tokenValue.Replace("%@topicnumber%", topicNumberList[encodedValue]);

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkText = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");
                linkText = getHNDecodedParam(linkText);
                encodedValue = System.Web.HttpUtility.UrlEncode(linkText);
                tokenValue = tokenValue.Replace("%@param%", encodedValue);

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkAttachment = orgTokenValue.Substring(indexStart, indexEnd - indexStart);
                linkAttachment = getHNDecodedParam(linkAttachment);
                // A non-empty attachment becomes a URL fragment, and a trailing "&" in the
                // template is dropped first; "show?id=5&" with attachment "sec2" becomes
                // "show?id=5#sec2".
                if (linkAttachment != "")
                {
                    if (tokenValue.EndsWith("&"))
                        tokenValue = tokenValue.Substring(0, tokenValue.Length - 1);

                    tokenValue = tokenValue + "#" + linkAttachment;
                }

                linkCount++;
                if (linkExcluded == false)
                {
                    // Records the decoded handler, topic id and text together with the finished
                    // URL as this link's published target.
                    transformedPubLinkInfos.Add(new HNPubLinkInfo((string) DOC_UNID, constructionRules.Publisher, linkCount, "internal", null, linkHandler, linkTopicId, linkText, null, null, tokenValue));
                }

                transformedContent = transformedContent.Replace(orgTokenValue, tokenValue);
                transformedContent = transformedContent.Replace("<#assignlinkid_e " + linkId + "#>", "e" + guid8 + linkCount);
                transformedContent = transformedContent.Replace("<#assignlinkid_d " + linkId + "#>", "d" + guid8 + linkCount);
            }
            #endregion

			#region Resolve external hyperlink
            // External tokens carry a bracketed selector before the fields;
            // "<#hnlink/external[web]<...>...#>" gives linkParam "web". Here the selector is only
            // recorded, while the publisher overload uses it to pick the template.
            while ((indexFrom = transformedContent.IndexOf("<#hnlink/external")) > -1)
            {
                indexTo = transformedContent.IndexOf("#>", indexFrom + 1) + 2;

                orgTokenValue = transformedContent.Substring(indexFrom, indexTo - indexFrom);

                indexStart = orgTokenValue.IndexOf("[") + 1;
                // LastIndexOf, searching backward from the first "]", lands on that same "]", so
                // the selector is the text between the first "[" and the first "]".
                indexEnd = orgTokenValue.LastIndexOf("]", orgTokenValue.IndexOf("]"));
                linkParam = orgTokenValue.Substring(indexStart, indexEnd - indexStart);
                tokenValue = constructionRules.HypertextLinkExternal;
                // "!encoded" anywhere in the token marks the four URL fields as already
                // URL-encoded.
                bool isEncoded = (orgTokenValue.IndexOf("!encoded") > -1);

                // Field parsing restarts at index 1, independent of where the selector was read.
                indexEnd = 1;
                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkId = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkHandler = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");

                if (linkHandler == "")
                    linkHandler = constructionRules.DefaultLinkHandler;
                //Get the real value without any transient character
                linkHandler = getHNDecodedParam(linkHandler);

                encodedValue = System.Web.HttpUtility.UrlEncode(linkHandler);
                tokenValue = tokenValue.Replace("%@linkhandler%", encodedValue);

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                externalUrl1 = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");
                
                externalUrl1 = getHNDecodedParam(externalUrl1);
                // Without "!encoded", a literal "+" becomes "%2b" so the decode below keeps it as
                // a plus instead of a space. Trace: "a b+c" becomes "a b%2bc", decodes to "a b+c",
                // encodes to "a+b%2bc", and after the final "+" replacement ends as "a%20b%2bc".
                if (isEncoded == false)
                {
                    externalUrl1 = externalUrl1.Replace("+", "%2b");
                }
                // Decoding before encoding means an already-encoded field such as "x%2fy" is not
                // encoded twice; it comes out as "x%2fy" again.
                externalUrl1 = System.Web.HttpUtility.UrlDecode(externalUrl1);

                encodedValue = System.Web.HttpUtility.UrlEncode(externalUrl1);
                tokenValue = tokenValue.Replace("%@param1%", encodedValue);

                // URL fields two to four repeat the same decode, plus-protect, decode and
                // re-encode steps as the first, filling %@param2% to %@param4%.
                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                externalUrl2 = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");
                
                externalUrl2 = getHNDecodedParam(externalUrl2);
                if (isEncoded == false)
                {
                    externalUrl2 = externalUrl2.Replace("+", "%2b");
                }
                externalUrl2 = System.Web.HttpUtility.UrlDecode(externalUrl2);

                encodedValue = System.Web.HttpUtility.UrlEncode(externalUrl2);
                tokenValue = tokenValue.Replace("%@param2%", encodedValue);

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                externalUrl3 = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");
                
                externalUrl3 = getHNDecodedParam(externalUrl3);

                if (isEncoded == false)
                {
                    externalUrl3 = externalUrl3.Replace("+", "%2b");
                }
                externalUrl3 = System.Web.HttpUtility.UrlDecode(externalUrl3);

                encodedValue = System.Web.HttpUtility.UrlEncode(externalUrl3);
                tokenValue = tokenValue.Replace("%@param3%", encodedValue);

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                externalUrl4 = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");
                
                externalUrl4 = getHNDecodedParam(externalUrl4);
                if (isEncoded == false)
                {
                    externalUrl4 = externalUrl4.Replace("+", "%2b");
                }
                externalUrl4 = System.Web.HttpUtility.UrlDecode(externalUrl4);
                encodedValue = System.Web.HttpUtility.UrlEncode(externalUrl4);
                tokenValue = tokenValue.Replace("%@param4%", encodedValue);

                // Revert space sign to %20, because striking % and + could cause problem if param contains % or + in link
                tokenValue = tokenValue.Replace("+", "%20");

                // The "+" to "%20" replacement above runs on the whole built URL, so a "+" in the
                // template text itself also becomes "%20".
                linkCount++;
                // The record keeps the selector, the decoded handler and URL fields, and the
                // finished URL.
                transformedPubLinkInfos.Add(new HNPubLinkInfo((string) DOC_UNID, constructionRules.Publisher, linkCount, "external", linkParam, linkHandler, externalUrl1, externalUrl2, externalUrl3, externalUrl4, tokenValue));

                transformedContent = transformedContent.Replace(orgTokenValue, tokenValue);
                transformedContent = transformedContent.Replace("<#assignlinkid_e " + linkId + "#>", "e" + guid8 + linkCount);
                transformedContent = transformedContent.Replace("<#assignlinkid_d " + linkId + "#>", "d" + guid8 + linkCount);
            }
            #endregion

            #region Resolve hyperlink id
            // Markers not claimed by any resolved link get "x" ids that continue the shared
            // counter; after two resolved links the first leftover becomes "x_ab12cd34_3". An
            // unterminated marker throws inside the try, which ends this pass and leaves that
            // marker in the text.
            while ((indexFrom = transformedContent.IndexOf("<#assignlinkid_")) > -1)
            {
                try
                {
                    indexTo = transformedContent.IndexOf("#>", indexFrom + 1) + 2;

                    orgTokenValue = transformedContent.Substring(indexFrom, indexTo - indexFrom);

                    indexStart = orgTokenValue.IndexOf(" ") + 1;
                    indexEnd = orgTokenValue.Length - 2;
                    linkId = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");

                    linkCount++;
                    transformedContent = transformedContent.Replace(orgTokenValue, "x" + guid8 + linkCount);
                }
                catch
                {
                    break;
                }
            }
            #endregion

            #region Resolve topic's resource
            // Resource tokens hold one field, the attachment name, which fills %@attachmentname%
            // together with the topic id; apart from "&amp;" the name is neither decoded nor
            // URL-encoded.
            while ((indexFrom = transformedContent.IndexOf("<#hnresource")) > -1)
            {
                indexTo = transformedContent.IndexOf("#>", indexFrom + 1) + 2;

                orgTokenValue = transformedContent.Substring(indexFrom, indexTo - indexFrom);

                tokenValue = constructionRules.HypertextResource;
                indexEnd = 1;
                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkText = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");

                tokenValue = tokenValue.Replace("%@attachmentname%", linkText);
                tokenValue = tokenValue.Replace("%@topicid%", (string) DOC_UNID);

                transformedContent = transformedContent.Replace(orgTokenValue, tokenValue);
            }
            #endregion

            #region Resolve instance topic's resource
            // The same resource placeholder in HTML-escaped form, with &lt; and &gt; in place of
            // the angle brackets; the +5 skips "#&gt;".
            while ((indexFrom = transformedContent.IndexOf("&lt;#hnresource")) > -1)
            {
                indexTo = transformedContent.IndexOf("#&gt;", indexFrom + 1) + 5;

                orgTokenValue = transformedContent.Substring(indexFrom, indexTo - indexFrom);

                tokenValue = constructionRules.HypertextResource;
                indexEnd = 1;
                // "&lt;" is four characters long, hence the +4; in
                // "&lt;#hnresource&lt;pic.png&gt;#&gt;" the field starts at index 19 and the name
                // read is "pic.png".
                indexStart = orgTokenValue.IndexOf("&lt;", indexEnd) + 4;
                indexEnd = orgTokenValue.IndexOf("&gt;", indexStart);
                linkText = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");

                tokenValue = tokenValue.Replace("%@attachmentname%", linkText);
                tokenValue = tokenValue.Replace("%@topicid%", (string) DOC_UNID);

                transformedContent = transformedContent.Replace(orgTokenValue, tokenValue);
            }
            #endregion

            #region Resolve URL reference

            orgTokenValue = "<#hnpopupurl#>";
            tokenValue = constructionRules.HypertextPopupUrl;
            transformedContent = transformedContent.Replace(orgTokenValue, tokenValue);

            // This token has no angle brackets, so it is replaced wherever the text "#hnpngurl#"
            // occurs.
            orgTokenValue = "#hnpngurl#";
            tokenValue = constructionRules.HypertextPngUrl;
            transformedContent = transformedContent.Replace(orgTokenValue, tokenValue);
            #endregion

            TRANSFORMED = (HNString) transformedContent;
            // FileMode.Create truncates an existing file, and the sharing flags let other handles
            // read, write or delete it while it is rewritten.
            if (updateFiles == true && !String.IsNullOrEmpty(transformedFile))
            {
                using (StreamWriter writer = new StreamWriter(new FileStream(transformedFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)))
                {
                    writer.Write(TRANSFORMED.Value);
                }
            }
        }

        /// <summary>
        /// Runs the same passes as the other overload, but every template comes from the
        /// publisher's construction rule, and the publisher recorded on each link is built from its
        /// name and database type. The result is never written to a file. The external template is
        /// chosen for each link from TransformedLinkExternal by the bracketed selector.
        /// </summary>
        public void ApplyConstructionRules(DalleMex.Common.Configuration.PublishingServer.HNPublisher currentPublisher)
        {
            if (this.transformedContent == "")
            {
                TRANSFORMED.IsNull = true;
                return;
            }

            // A name "Main" with database type "Sql" gives "Main.Sql".
            string publisher = currentPublisher.Name + "." + currentPublisher.DatabaseType;
            // Rule values are read once into locals and reused for every token.
            string constructionRulesDefaultLinkHandler = currentPublisher.ConstructionRule.DefaultLinkHandler;
            string constructionRulesTransformedPopupUrl = currentPublisher.ConstructionRule.TransformedPopupUrl;
            string constructionRulesTransformedPngUrl = currentPublisher.ConstructionRule.TransformedPngUrl;
            string constructionRulesTransformedResource = currentPublisher.ConstructionRule.TransformedResource;
            string constructionRulesTransformedLinkInternal = currentPublisher.ConstructionRule.TransformedLinkInternal;


            string transformedContent = this.transformedContent;

            //Substitue the hypertext link's tag name to URL
            int indexFrom;
            int indexTo;
            int indexStart, indexEnd;
            string orgTokenValue;
            string tokenValue;
            int linkCount = 0;
            // Same eight-character id prefix as the other overload; a topic id shorter than eight
            // characters makes Substring throw.
            string guid8 = "_" + DOC_UNID.Value.Substring(0, 8) + "_";

            string linkId = "";
            string linkHandler = "";
            string linkTopicId = "";
            string linkText = "";
            string linkAttachment = "";
            string externalUrl1 = "";
            string externalUrl2 = "";
            string externalUrl3 = "";
            string externalUrl4 = "";
            string encodedValue = "";
            string linkParam = "";

            transformedPubLinkInfos.Clear();
            #region Resolve outside hyperlink
            while ((indexFrom = transformedContent.IndexOf("<#hnlink/outside")) > -1)
            {
                indexTo = transformedContent.IndexOf("#>", indexFrom + 1) + 2;
                orgTokenValue = transformedContent.Substring(indexFrom, indexTo - indexFrom);

                indexEnd = 1;
                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkId = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
				indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkText = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");

                linkCount++;
                transformedPubLinkInfos.Add(new HNPubLinkInfo((string) DOC_UNID, publisher, linkCount, "outside", null, null, null, null, null, null, linkText));

                transformedContent = transformedContent.Replace(orgTokenValue, linkText);
                transformedContent = transformedContent.Replace("<#assignlinkid_e " + linkId + "#>", "e" + guid8 + linkCount);
                transformedContent = transformedContent.Replace("<#assignlinkid_d " + linkId + "#>", "d" + guid8 + linkCount);
            }
            #endregion

            #region Resolve internal hyperlink
            while ((indexFrom = transformedContent.IndexOf("<#hnlink/internal")) > -1)
            {
                indexTo = transformedContent.IndexOf("#>", indexFrom + 1) + 2;
                orgTokenValue = transformedContent.Substring(indexFrom, indexTo - indexFrom);
                // Only %@linkhandler%, %@topicid% and %@param% are filled in this overload; any
                // %@topicsorter% or %@topicnumber% in the template stays in the output.
                tokenValue = constructionRulesTransformedLinkInternal;
                bool linkExcluded = orgTokenValue.StartsWith("<#hnlink/internal!exclude");

                indexEnd = 1;
                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkId = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkHandler = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");
                if (linkHandler == "")
                    linkHandler = constructionRulesDefaultLinkHandler;
                linkHandler = getHNDecodedParam(linkHandler);
                encodedValue = System.Web.HttpUtility.UrlEncode(linkHandler);
                tokenValue = tokenValue.Replace("%@linkhandler%", encodedValue);

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkTopicId = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");
                linkTopicId = getHNDecodedParam(linkTopicId);
                encodedValue = System.Web.HttpUtility.UrlEncode(linkTopicId);
                tokenValue = tokenValue.Replace("%@topicid%", encodedValue);

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkText = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");
                linkText = getHNDecodedParam(linkText);
                encodedValue = System.Web.HttpUtility.UrlEncode(linkText);
                tokenValue = tokenValue.Replace("%@param%", encodedValue);

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkAttachment = orgTokenValue.Substring(indexStart, indexEnd - indexStart);
                linkAttachment = getHNDecodedParam(linkAttachment);

                if (linkAttachment != "")
                {
                    if (tokenValue.EndsWith("&"))
                        tokenValue = tokenValue.Substring(0, tokenValue.Length - 1);

                    tokenValue = tokenValue + "#" + linkAttachment;
                }

                linkCount++;

                if (linkExcluded == false)
                {
                    transformedPubLinkInfos.Add(new HNPubLinkInfo((string) DOC_UNID, publisher, linkCount, "internal", null, linkHandler, linkTopicId, linkText, null, null, tokenValue));
                }

                transformedContent = transformedContent.Replace(orgTokenValue, tokenValue);
                transformedContent = transformedContent.Replace("<#assignlinkid_e " + linkId + "#>", "e" + guid8 + linkCount);
                transformedContent = transformedContent.Replace("<#assignlinkid_d " + linkId + "#>", "d" + guid8 + linkCount);
            }
            #endregion

            #region Resolve external hyperlink
            while ((indexFrom = transformedContent.IndexOf("<#hnlink/external")) > -1)
            {
                indexTo = transformedContent.IndexOf("#>", indexFrom + 1) + 2;
                orgTokenValue = transformedContent.Substring(indexFrom, indexTo - indexFrom);

                indexStart = orgTokenValue.IndexOf("[") + 1;
                indexEnd = orgTokenValue.LastIndexOf("]", orgTokenValue.IndexOf("]"));
                linkParam = orgTokenValue.Substring(indexStart, indexEnd - indexStart);
                // The bracketed selector picks this link's template from the publisher's
                // TransformedLinkExternal collection.
                tokenValue = currentPublisher.ConstructionRule.TransformedLinkExternal[linkParam];
                bool isEncoded = (orgTokenValue.IndexOf("!encoded") > -1);

                indexEnd = 1;
                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkId = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkHandler = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");
                if (linkHandler == "")
                    linkHandler = constructionRulesDefaultLinkHandler;
                //Get the real value without any transient character
                linkHandler = getHNDecodedParam(linkHandler);
                encodedValue = System.Web.HttpUtility.UrlEncode(linkHandler);
                tokenValue = tokenValue.Replace("%@linkhandler%", encodedValue);

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                externalUrl1 = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");
                
                externalUrl1 = getHNDecodedParam(externalUrl1);
                if (isEncoded == false)
                {
                    externalUrl1 = externalUrl1.Replace("+", "%2b");
                }
                externalUrl1 = System.Web.HttpUtility.UrlDecode(externalUrl1);
                encodedValue = System.Web.HttpUtility.UrlEncode(externalUrl1);
                tokenValue = tokenValue.Replace("%@param1%", encodedValue);

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                externalUrl2 = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");
                
                externalUrl2 = getHNDecodedParam(externalUrl2);
                if (isEncoded == false)
                {
                    externalUrl2 = externalUrl2.Replace("+", "%2b");
                }
                externalUrl2 = System.Web.HttpUtility.UrlDecode(externalUrl2);
                encodedValue = System.Web.HttpUtility.UrlEncode(externalUrl2);
                tokenValue = tokenValue.Replace("%@param2%", encodedValue);

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                externalUrl3 = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");

                externalUrl3 = getHNDecodedParam(externalUrl3);
                if (isEncoded == false)
                {
                    externalUrl3 = externalUrl3.Replace("+", "%2b");
                }
                externalUrl3 = System.Web.HttpUtility.UrlDecode(externalUrl3);
                encodedValue = System.Web.HttpUtility.UrlEncode(externalUrl3);
                tokenValue = tokenValue.Replace("%@param3%", encodedValue);

                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                externalUrl4 = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");

                externalUrl4 = getHNDecodedParam(externalUrl4);
                if (isEncoded == false)
                {
                    externalUrl4 = externalUrl4.Replace("+", "%2b");
                }
                externalUrl4 = System.Web.HttpUtility.UrlDecode(externalUrl4);
                encodedValue = System.Web.HttpUtility.UrlEncode(externalUrl4);
                tokenValue = tokenValue.Replace("%@param4%", encodedValue);

                // Revert space sign to %20, because striking % and + could cause problem if param contains % or + in link
                tokenValue = tokenValue.Replace("+", "%20");

                linkCount++;

                transformedPubLinkInfos.Add(new HNPubLinkInfo((string) DOC_UNID, publisher, linkCount, "external", linkParam, linkHandler, externalUrl1, externalUrl2, externalUrl3, externalUrl4, tokenValue));

                transformedContent = transformedContent.Replace(orgTokenValue, tokenValue);
                transformedContent = transformedContent.Replace("<#assignlinkid_e " + linkId + "#>", "e" + guid8 + linkCount);
                transformedContent = transformedContent.Replace("<#assignlinkid_d " + linkId + "#>", "d" + guid8 + linkCount);
            }
            #endregion

            #region Resolve hyperlink id
            // As in the other overload, leftover markers receive "x" ids from the shared counter,
            // and an unterminated marker ends the pass.
            while ((indexFrom = transformedContent.IndexOf("<#assignlinkid_")) > -1)
            {
                try
                {
                    indexTo = transformedContent.IndexOf("#>", indexFrom + 1) + 2;
                    orgTokenValue = transformedContent.Substring(indexFrom, indexTo - indexFrom);

                    indexStart = orgTokenValue.IndexOf(" ") + 1;
                    indexEnd = orgTokenValue.Length - 2;
                    linkId = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");

                    linkCount++;
                    transformedContent = transformedContent.Replace(orgTokenValue, "x" + guid8 + linkCount);
                }
                catch
                {
                    break;
                }
            }
            #endregion

            #region Resolve topic's resource
            while ((indexFrom = transformedContent.IndexOf("<#hnresource")) > -1)
            {
                indexTo = transformedContent.IndexOf("#>", indexFrom + 1) + 2;
                orgTokenValue = transformedContent.Substring(indexFrom, indexTo - indexFrom);

                tokenValue = constructionRulesTransformedResource;
                indexEnd = 1;
                indexStart = orgTokenValue.IndexOf("<", indexEnd) + 1;
                indexEnd = orgTokenValue.IndexOf(">", indexStart);
                linkText = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");

                tokenValue = tokenValue.Replace("%@attachmentname%", linkText);
                tokenValue = tokenValue.Replace("%@topicid%", (string) DOC_UNID);

                transformedContent = transformedContent.Replace(orgTokenValue, tokenValue);
            }
            #endregion

            #region Resolve instance topic's resource
            // The HTML-escaped resource form is parsed with "&lt;" and "&gt;" in place of the
            // angle brackets and filled from the same resource template.
            while ((indexFrom = transformedContent.IndexOf("&lt;#hnresource")) > -1)
            {
                indexTo = transformedContent.IndexOf("#&gt;", indexFrom + 1) + 5;
                orgTokenValue = transformedContent.Substring(indexFrom, indexTo - indexFrom);

                tokenValue = constructionRulesTransformedResource;
                indexEnd = 1;
                indexStart = orgTokenValue.IndexOf("&lt;", indexEnd) + 4;
                indexEnd = orgTokenValue.IndexOf("&gt;", indexStart);
                linkText = orgTokenValue.Substring(indexStart, indexEnd - indexStart).Replace("&amp;", "&");

                tokenValue = tokenValue.Replace("%@attachmentname%", linkText);
                tokenValue = tokenValue.Replace("%@topicid%", (string) DOC_UNID);

                transformedContent = transformedContent.Replace(orgTokenValue, tokenValue);
            }
            #endregion

            #region Resolve URL reference

            orgTokenValue = "<#hnpopupurl#>";
            tokenValue = constructionRulesTransformedPopupUrl;
            transformedContent = transformedContent.Replace(orgTokenValue, tokenValue);

            orgTokenValue = "#hnpngurl#";
            tokenValue = constructionRulesTransformedPngUrl;
            transformedContent = transformedContent.Replace(orgTokenValue, tokenValue);
            #endregion

            // Nothing is written to disk here; callers read the result from TRANSFORMED.
            TRANSFORMED = (HNString) transformedContent;

        }

        /// <summary>
        /// Undoes three HTML entities in a field, replacing "&amp;gt;", then "&amp;lt;", then
        /// "&amp;amp;". Because "&amp;amp;" goes last, only one level is undone: "&amp;amp;lt;"
        /// becomes "&amp;lt;", not "&lt;". Callers have already turned "&amp;amp;" into "&amp;" in
        /// most fields, so field text "&amp;amp;lt;" arrives here as "&amp;lt;" and leaves as
        /// "&lt;".
        /// </summary>
        private string getHNDecodedParam(string param)
        {
            StringBuilder decodedParam = new StringBuilder(param);
            try
            {
                decodedParam.Replace("&gt;", ">");
                decodedParam.Replace("&lt;", "<");
                decodedParam.Replace("&amp;", "&");
            }
            catch
            {
            }
            return decodedParam.ToString();
        }
	}
}
