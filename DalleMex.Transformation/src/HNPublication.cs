/*
 * Turns one publishing request into a publication: it sorts the request's topics into per-format
 * lists, applies construction rules to hypertext and native topics, fills text templates, and
 * writes either an XML manifest or a zip archive. The constructor captures the request's previous
 * pub infos for each format and reads the event info from the request's XML source. AddTopics then
 * rebuilds every format list from a sorted table of contents and replaces the request's pub infos
 * with the new ones. Either ApplySettings overload may run next, and ToXml or ToZip read the lists
 * they leave behind. All of this state lives in one mutable object, so the order of calls decides
 * what each output contains.
 */
namespace DalleMex.Transformation
{
	using System;
	using System.IO;
	using System.Xml;
	using System.Text;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Reflection;
	using DalleMex.Common;	
	using DalleMex.Common.Transformation;
	using DalleMex.Common.Configuration;
	using DalleMex.Common.Configuration.PublishingServer;
	using DalleMex.Common.Utilities;
	using LogManager = log4net.LogManager;
	using ILog = log4net.ILog;
	
	using System.Web.Services;

	using ICSharpCode.SharpZipLib.Zip;
	
	/// <summary>
	/// Holds one publication built from a single HNRequest. Document-level values are not copied:
	/// most properties read the request's document each time they are called, so they follow any
	/// later change to the request. The topic lists, pub info lists and linked-info list are owned
	/// here and replaced or cleared by AddTopics and ApplySettings. Publication-wide values that
	/// exist only here (the unid, the publication date, the rendition formats, the chosen publisher
	/// and database) are fixed at construction or set by those calls. Construct first, call
	/// AddTopics, then ApplySettings if needed, and only then produce XML or a zip.
	/// </summary>
	public class HNPublication
	{        
		// PROPERTIES
		HNString pubUnid = new HNString();
		/// <summary>
		/// Returns the same HNString each time; the constructor replaces the field's initial empty
		/// value with a freshly generated unid.
		/// </summary>
		public HNString PubUnid
		{
			get { return pubUnid; }
		}
        /// <summary>
        /// Starts as an empty HNString set in the constructor; no other member of this class reads
        /// or writes it, so it holds whatever a caller assigns.
        /// </summary>
        HNString pub_Toc;
        public HNString Pub_Toc
        {
            get
            {
                return pub_Toc;
            }
            set
            {
                pub_Toc = value;
            }

        }

        /// <summary>
        /// Fixed when the object is created, so the manifest and the templates all show the same
        /// publication date.
        /// </summary>
        private HNDateTime publicationDate = new HNDateTime(DateTime.Now);

        /// <summary>
        /// Holds the "Topic" and "About" topics in table-of-contents order; ApplySettings casts
        /// every element to HNTopicHypertext, and the manifest writers cast them to HNTopic.
        /// </summary>
        ArrayList hnxmlTopics = new ArrayList();
		/// <summary>
		/// The getter hands out the current list object. AddTopics swaps in a new list, so a
		/// reference taken before AddTopics keeps pointing at the old, discarded list; the same
		/// holds for every other topic list and new pub info list here.
		/// </summary>
		public ArrayList HnxmlTopics 
		{
			get { return hnxmlTopics; }
		}
        /// <summary>
        /// The initializer value is discarded: the constructor replaces it with the request's
        /// hypertext pub infos, read before AddTopics clears the request's list, so it keeps the
        /// previous publication's state for comparison.
        /// </summary>
        List<HNPubInfo> hnxmlOldPubInfos = new List<HNPubInfo>();
		public List<HNPubInfo> HnxmlOldPubInfos
		{
			get
			{
				return hnxmlOldPubInfos;
			}
		}
		/// <summary>
		/// Filled by AddTopics with one HNPubInfo per hypertext topic, in the same order as
		/// hnxmlTopics, and then copied first into the request's pub info list.
		/// </summary>
		List<HNPubInfo> hnxmlNewPubInfos = new List<HNPubInfo>();
		public List<HNPubInfo> HnxmlNewPubInfos
		{
			get
			{
				return hnxmlNewPubInfos;
			}
		}

		/// <summary>
		/// EPub topics, one entry per topic typed "EPub"; the manifests and the zip expect each to
		/// carry an attachment name and attachment bytes.
		/// </summary>
		ArrayList ePubTopics = new ArrayList();
		public ArrayList EPubTopics
		{
			get
			{
				return ePubTopics;
			}
		}
        /// <summary>
        /// Replaced in the constructor with the request's EPub pub infos from before AddTopics
        /// runs.
        /// </summary>
        List<HNPubInfo> ePubOldPubInfos = new List<HNPubInfo>();
        public List<HNPubInfo> EPubOldPubInfos
		{
			get
			{
				return ePubOldPubInfos;
			}
		}
        List<HNPubInfo> ePubNewPubInfos = new List<HNPubInfo>();
        public List<HNPubInfo> EPubNewPubInfos
		{
			get
			{
				return ePubNewPubInfos;
			}
        }

        /// <summary>
        /// Audio topics, filled by AddTopics from topics typed "Audio".
        /// </summary>
        ArrayList audioTopics = new ArrayList();
		public ArrayList AudioTopics
		{
			get
			{
				return audioTopics;
			}
		}
        List<HNPubInfo> audioOldPubInfos = new List<HNPubInfo>();
        public List<HNPubInfo> AudioOldPubInfos
		{
			get
			{
				return audioOldPubInfos;
			}
		}
        List<HNPubInfo> audioNewPubInfos = new List<HNPubInfo>();
        public List<HNPubInfo> AudioNewPubInfos
		{
			get
			{
				return audioNewPubInfos;
			}
        }

        /// <summary>
        /// Flash topics, filled by AddTopics from topics typed "Flash".
        /// </summary>
        ArrayList flashTopics = new ArrayList();
		public ArrayList FlashTopics
		{
			get
			{
				return flashTopics;
			}
		}
        List<HNPubInfo> flashOldPubInfos = new List<HNPubInfo>();
        public List<HNPubInfo> FlashOldPubInfos
		{
			get
			{
				return flashOldPubInfos;
			}
		}
        List<HNPubInfo> flashNewPubInfos = new List<HNPubInfo>();
        public List<HNPubInfo> FlashNewPubInfos
		{
			get
			{
				return flashNewPubInfos;
			}
        }
        
        /// <summary>
        /// Holds topics of both "PDF" and "PDFA" types, so its count can exceed the number of
        /// topics of either type alone.
        /// </summary>
        ArrayList pdfTopics = new ArrayList();
		public ArrayList PdfTopics
		{
			get
			{
				return pdfTopics;
			}
		}
        List<HNPubInfo> pdfOldPubInfos = new List<HNPubInfo>();
        public List<HNPubInfo> PdfOldPubInfos
		{
			get
			{
				return pdfOldPubInfos;
			}
		}
        List<HNPubInfo> pdfNewPubInfos = new List<HNPubInfo>();
        public List<HNPubInfo> PdfNewPubInfos
		{
			get
			{
				return pdfNewPubInfos;
			}
        }

        /// <summary>
        /// Native HTML topics; both ApplySettings overloads cast each element to HNTopicNative and
        /// apply rules to these before the hypertext topics.
        /// </summary>
        ArrayList nativeHtmlTopics = new ArrayList();
		public ArrayList NativeHtmlTopics
		{
			get
			{
				return nativeHtmlTopics;
			}
		}
        List<HNPubInfo> nativeHtmlOldPubInfos = new List<HNPubInfo>();
        public List<HNPubInfo> NativeHtmlOldPubInfos
		{
			get
			{
				return nativeHtmlOldPubInfos;
			}
		}
        List<HNPubInfo> nativeHtmlNewPubInfos = new List<HNPubInfo>();
        public List<HNPubInfo> NativeHtmlNewPubInfos
		{
			get
			{
				return nativeHtmlNewPubInfos;
			}
        }

        /// <summary>
        /// Source topics, filled by AddTopics from topics typed "Source"; they get pub infos and
        /// manifest entries like the other attachment formats.
        /// </summary>
        ArrayList sourceTopics = new ArrayList();
		public ArrayList SourceTopics
		{
			get
			{
				return sourceTopics;
			}
		}
        List<HNPubInfo> sourceOldPubInfos = new List<HNPubInfo>();
        public List<HNPubInfo> SourceOldPubInfos
		{
			get
			{
				return sourceOldPubInfos;
			}
		}
        List<HNPubInfo> sourceNewPubInfos = new List<HNPubInfo>();
        public List<HNPubInfo> SourceNewPubInfos
		{
			get
			{
				return sourceNewPubInfos;
			}
        }

        /// <summary>
        /// Receives the unid of every topic passed to AddTopics, including types that join no
        /// format list; nothing in this class removes entries from it.
        /// </summary>
        StringCollection sortedTopicUnids = new StringCollection();
		public StringCollection SortedTopicUnids
		{
			get
			{
				return sortedTopicUnids;
			}
		}
		/// <summary>
		/// Returns "" when there are no topics, rather than null.
		/// </summary>
		public string FirstTopicDocUnid
		{
			get
			{
				if (sortedTopicUnids.Count > 0) return sortedTopicUnids[0];
				else return "";
			}
		}

		/// <summary>
		/// Like the request-backed properties that follow, this reads request.Document on each call
		/// and returns that object's value directly, so a null request makes the call throw.
		/// </summary>
		public HNString Doc_Id
		{
			get
			{
				return request.Document.DocId;
			}
		}
		public HNBoolean Effective
		{
			get
			{
				return request.Document.Effective;
			}
		}
		public HNString Audience
		{
			get
			{
				return request.Document.Audience;
			}
		}
		public HNString Pub_Id
		{
			get
			{
				return request.Document.PubId;
			}
		}
		public HNString Pub_Category
		{
			get
			{
				return request.Document.PubCategory;
			}
		}
		public HNString Pub_Title
		{
			get
			{
				return request.Document.PubTitle;
			}
		}
		public HNString Document_Title
		{
			get
			{
				return request.Document.DocumentTitle;
			}
		}
		/// <summary>
		/// Returns the document's version as an HNInt64; ToString(string) inserts its ToString()
		/// form for "{publication.Version}".
		/// </summary>
		public HNInt64 Version
		{
			get
			{
				return request.Document.Version;
			}
		}
		public HNString Folder_Path
		{
			get
			{
				return request.Document.FolderPath;
			}
		}
		public HNString Language
		{
			get
			{
				return request.Document.Language;
			}
		}
		public HNString Comment
		{
			get
			{
				return request.Document.Comment;
			}
		}
		public HNDateTime Last_Mod_Date
		{
			get
			{
				return request.Document.LastModDate;
			}
		}
		public HNString Last_Mod_By
		{
			get
			{
				return request.Document.LastModBy;
			}
		}
		public HNDateTime Last_Approval_Date
		{
			get
			{
				return request.Document.LastApprovalDate;
			}
		}
		public HNString Last_Approver
		{
			get
			{
				return request.Document.LastApprover;
			}
		}

        public HNString MasterIndexHttpUrl
        {
            get
            {
                // Falls back to a null HNString when there is no configuration, which keeps
                // template filling working without it.
                return new HNString(this.dallemexConfiguration == null ? null : this.dallemexConfiguration.MasterIndex.HttpUrl);
            }
        }

		public HNString Reference_Dms
		{
			get
			{
				return request.Document.ReferenceDms;
			}
		}
		/// <summary>
		/// Unlike its neighbours this does not read the request: it returns the date captured when
		/// this object was built, so repeated calls and every output agree.
		/// </summary>
		public HNDateTime Publication_Date
		{
			get
			{
                return publicationDate;
			}
		}
		public HNDateTime Effective_Date
		{
			get
			{
				return request.Document.RequestEffectiveDate;
			}
		}
		public HNDateTime Expiration_Date
		{
			get
			{
				return request.Document.RequestExpirationDate;
			}
		}
		public HNString Doc_Type
		{
			get
			{
				return request.Document.DocType;
			}
		}
		public HNString Display_Version
		{
			get
			{
				return request.Document.DisplayVersion;
			}
		}
		public HNString Folder_Id
		{
			get
			{
				return request.Document.FolderId;
			}
		}
		public HNString Notification_Email_App
		{
			get
			{
				return request.Document.NotificationEmailApp;
			}
		}
		public HNString Notification_Email_Prod
		{
			get
			{
				return request.Document.NotificationEmailProd;
			}
		}
		/// <summary>
		/// Starts as an empty string, so the "Rendition_Formats" attribute and placeholder are
		/// empty until a caller sets the property.
		/// </summary>
		string renditionFormats = "";
		/// <summary>
		/// The getter wraps the stored string in a new HNString on each call; the setter keeps only
		/// value.Value, so passing a null HNString throws.
		/// </summary>
		public HNString Rendition_Formats
		{
			get
			{
				return new HNString(renditionFormats);
			}
			set
			{
				renditionFormats = value.Value;
			}
		}
		public HNString Custom1
		{
			get
			{
				return request.Document.Custom1;
			}
		}
		public HNString Custom2
		{
			get
			{
				return request.Document.Custom2;
			}
		}
		public HNString Custom3
		{
			get
			{
				return request.Document.Custom3;
			}
		}
		public HNString Custom4
		{
			get
			{
				return request.Document.Custom4;
			}
		}
		public HNString Custom5
		{
			get
			{
				return request.Document.Custom5;
			}
		}
		public HNString Custom6
		{
			get
			{
				return request.Document.Custom6;
			}
		}
		public HNString Custom7
		{
			get
			{
				return request.Document.Custom7;
			}
		}
		public HNDateTime Custom_Date
		{
			get
			{
				return request.Document.CustomDate;
			}
		}
		/// <summary>
		/// Returns the request's own collection; both ToXml overloads join its entries in order
		/// into the Readers element.
		/// </summary>
		public StringCollection Readers
		{
			get
			{
				return request.Readers;
			}
		}
		/// <summary>
		/// Taken as-is from request.PublicationMetaData; it does not include the entries that
		/// MetaDataAll parses out of the XML source.
		/// </summary>
		public List<HNMetaData> MetaData
		{
			get
			{
				return request.PublicationMetaData;
			}
		}
		public HNString Infomapper_MenuData
		{
			get
			{
				return request.Document.VtmData;
			}
		}
		// HNMetaDataAll provides also metdata, which is dynamically added and which MetaData doesn't include
		public List<HNMetaData> MetaDataAll
		{
			get
			{
				// A new list is built and the XML source reparsed on every call, so callers that
				// need it more than once should keep the result; after a failure the list still
				// holds the entries parsed before it.
				List<HNMetaData> hnMetaDataList = new List<HNMetaData>();
				
				// Load metadata from the xml source:

				try
				{	
					XmlDocument soapMessage = new XmlDocument();
					// A null or malformed XML source throws here, which the catch below turns into
					// an empty list and one logged error.
					soapMessage.LoadXml(request.Document.XmlSource.Value);
					XmlNamespaceManager nsmanager = new XmlNamespaceManager(soapMessage.NameTable);
					nsmanager.AddNamespace("hn", "http://www.lorriria.com/dallemex");
					// The root step has no prefix, so it matches only an unqualified soapmessage
					// root, while metadatalist and metadata must be in the namespace bound to "hn"
					// above.
					XmlNodeList xnl = soapMessage.SelectNodes("soapmessage/hn:metadatalist/hn:metadata",nsmanager);
					foreach(XmlNode xn  in xnl)
					{
						HNMetaData hnMetaData = new HNMetaData();
						// A metadata element without a name or type attribute makes this indexer
						// return null, and the following .Value throws, ending the loop.
						hnMetaData.Name = xn.Attributes["name"].Value;
						// A missing attribute, or a seqnum outside the short range (-32768 to
						// 32767), throws and ends the loop at that element.
						hnMetaData.SeqNum = short.Parse(xn.Attributes["seqnum"].Value);
						hnMetaData.Type = xn.Attributes["type"].Value;
						// InnerXml keeps child markup, so the value is raw XML rather than plain
						// text.
						hnMetaData.Value = xn.InnerXml;
						hnMetaDataList.Add(hnMetaData);
					}
				}
				catch (Exception ex)
				{
					// Only the message is logged and nothing is rethrown, so callers cannot tell a
					// parse failure from a source without metadata.
					logger.ErrorFormat("Failed to load metadata from the xml source [{0}].", ex.Message);
				}
						
				return hnMetaDataList;
			}
		}
		/// <summary>
		/// Exposes the wrapped request itself; changes made through it show up in every
		/// request-backed property of this object.
		/// </summary>
		public HNRequest Request
		{
			get
			{
				return request;
			}
		}
		public HNString PreviousPubInfoDOC_ID
		{
			get
			{
				return request.Document.PreviousPubInfoDocId;
			}
		}
		public HNString PreviousEffectiveDOC_ID
		{
			get
			{
				return request.Document.PreviousEffectiveDocId;
			}
		}

		/// <summary>
		/// Depends on the order AddTopics gave hnxmlTopics; returns "" before AddTopics runs or
		/// when no hypertext topics exist. Both manifests write this and LastHnxmlTopicDocUnid as
		/// attributes.
		/// </summary>
		public string FirstHnxmlTopicDocUnid
		{
			get
			{
				if (hnxmlTopics.Count > 0)
					return ((HNTopic)hnxmlTopics[0]).Doc_Unid.Value;
				else return "";
			}
		}
		/// <summary>
		/// For a single hypertext topic this returns the same unid as FirstHnxmlTopicDocUnid, since
		/// index Count - 1 is then 0.
		/// </summary>
		public string LastHnxmlTopicDocUnid
		{
			get
			{
				if (hnxmlTopics.Count > 0)
					return ((HNTopic)hnxmlTopics[hnxmlTopics.Count - 1]).Doc_Unid.Value;
				else return "";
			}
		}
		/// <summary>
		/// Returns the document's own ToString(); the publisher-based ApplySettings embeds the same
		/// text in its error messages.
		/// </summary>
		public string RequestDocumentInfo
		{
			get
			{
				return request.Document.ToString();
			}
		}
		/// <summary>
		/// The temp work folder is always the "temp" subfolder of the request folder.
		/// </summary>
		public string TempWorkFolder
		{
			get
			{
				return Path.Combine(request.FolderPath, "temp");
			}
		}

        /// <summary>
        /// May be null. MasterIndexHttpUrl and both ToXml overloads test for that, but the
        /// publisher-based ApplySettings indexes Databases directly, so there a null configuration
        /// throws and is reported as a database settings failure.
        /// </summary>
        private HNConfigurationPublishingServer dallemexConfiguration;

        /// <summary>
        /// Null until the publisher-based ApplySettings runs; that call stores it before the
        /// database lookup, so it changes even when the lookup then fails.
        /// </summary>
        DalleMex.Common.Configuration.PublishingServer.HNPublisher currentPublisher;
		public DalleMex.Common.Configuration.PublishingServer.HNPublisher ConfigurationPublisher
		{
			get
			{
                return currentPublisher;
			}
		}
        /// <summary>
        /// Null until a database lookup succeeds; a failed lookup leaves the earlier value in place
        /// because the assignment never completes.
        /// </summary>
        HNDatabase currentDatabase;
		public HNDatabase ConfigurationDatabase
		{
			get
			{
                return currentDatabase;
			}
		}
		/// <summary>
		/// Returns "" instead of null while no database is set; the manifests instead omit the
		/// DatabaseDefaultReader attribute in that case.
		/// </summary>
		public string DatabaseDefaultReader
		{
			get
			{
                if (currentDatabase != null)
                    return currentDatabase.DefaultReader;
                else return "";
			}
		}

		/// <summary>
		/// Collects each hypertext topic's TransformedPubLinkInfos in topic order; either
		/// ApplySettings overload clears it before refilling, so it holds the result of the latest
		/// run only.
		/// </summary>
		ArrayList transformedPubLinkInfos = new ArrayList();
		public ArrayList TransformedPubLinkInfos
		{
			get
			{
				return transformedPubLinkInfos;
			}
		}
        /// <summary>
        /// Set once by the constructor from the eventinfo attribute of the request's XML source;
        /// stays null when the attribute or the source is missing.
        /// </summary>
        private string soapEventInfo;
        public string SoapEventInfo
        {
            get
            {
                return soapEventInfo;
            }
        }

        /// <summary>
        /// The single source for the document properties, readers, metadata and pub info lists; it
        /// is never replaced after construction.
        /// </summary>
        private HNRequest request;

		/// <summary>
		/// Old pub infos are read from the request once here; AddTopics later overwrites the
		/// request's list, so construct this object before calling AddTopics.
		/// </summary>
		public HNPublication(HNRequest request, HNConfigurationPublishingServer dallemexConfiguration)
		{
			// No null check is made; a null request fails at the first PubInfoListForFormat call
			// below.
			this.request = request;
            this.dallemexConfiguration = dallemexConfiguration;
			
			// A new unid is drawn on each construction, so two publications built from the same
			// request get different PubUnid values.
			pubUnid = new HNString(HNRequest.NewUnid());
            this.pub_Toc = new HNString();

			// Set new pubinfo lists (infomation about old and new html toc):

			// html toc:
			hnxmlOldPubInfos = request.PubInfoListForFormat(HNFormat.HypertextFormat.Name);

			// ePub toc:
			ePubOldPubInfos = request.PubInfoListForFormat(HNFormat.EPubFormat.Name);

			// Audio toc:
			audioOldPubInfos = request.PubInfoListForFormat(HNFormat.AudioFormat.Name);
			
			// Flash toc:
			flashOldPubInfos = request.PubInfoListForFormat(HNFormat.FlashFormat.Name);

			// pdf toc:
			pdfOldPubInfos = request.PubInfoListForFormat( HNFormat.PdfFormat.Name );
			
			// native toc:
			nativeHtmlOldPubInfos = request.PubInfoListForFormat( HNFormat.NativeFormat.Name );

			// Source topics provide access to source files related inside publication.
			// Source files are accessible via toc order number: source/1, source/2, source/3...
			sourceOldPubInfos = request.PubInfoListForFormat( HNFormat.SourceFormat.Name );
			// A missing or unparsable XML source leaves soapEventInfo null without any error being
			// logged.
			try
			{
				XmlDocument soapMessage = new XmlDocument();
				soapMessage.LoadXml(this.request.Document.XmlSource.Value);
				XmlNamespaceManager nsmanager = new XmlNamespaceManager(soapMessage.NameTable);
				nsmanager.AddNamespace("hn", "http://www.lorriria.com/dallemex");
				// This path has no namespace prefix, so it matches only an unqualified root
				// element named soapmessage.
				XmlNode eventInfoNode = soapMessage.SelectSingleNode("soapmessage/@eventinfo");
				if (eventInfoNode != null)
				{
					this.soapEventInfo = eventInfoNode.Value;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Rebuilds every per-format list from the sorted topics, then replaces the request's pub
		/// infos with the new ones in a fixed format order. Topic types that match no case, such as
		/// "TocEntry", are counted in sortedTopicUnids but join no format list.
		/// </summary>
		public void AddTopics(SortedList sortedTopics)
		{
			// size serves only as the initial capacity of each new list; the lists still grow if
			// needed, and each format list receives just part of the topics.
			int size = sortedTopics.Count;

			// Re-initialise the pub infos with capacity of "publication.getTOC().size()":
			hnxmlTopics = new ArrayList(size);
			// Each format list and new pub info list is replaced by a fresh empty one, so a second
			// call drops the format entries from the first call.
			hnxmlNewPubInfos = new List<HNPubInfo>(size);

			ePubTopics = new ArrayList(size);
			ePubNewPubInfos = new List<HNPubInfo>(size);
            
			audioTopics = new ArrayList(size);
			audioNewPubInfos = new List<HNPubInfo>(size);
            
			flashTopics = new ArrayList(size);
			flashNewPubInfos = new List<HNPubInfo>(size);

			pdfTopics = new ArrayList(size);
			pdfNewPubInfos = new List<HNPubInfo>(size);

			nativeHtmlTopics = new ArrayList(size);
			nativeHtmlNewPubInfos = new List<HNPubInfo>(size);

			sourceTopics = new ArrayList(size);
			sourceNewPubInfos = new List<HNPubInfo>(size);

			HNTopic topic;
            // GetByIndex walks the SortedList in ascending key order under its comparer, so that
            // order becomes the table-of-contents order for every format list; for example, keys
            // "002" then "001" yield the "001" topic first.
            for (int ind = 0; ind < sortedTopics.Count; ind++)
			{
				// A value that is not an HNTopic throws InvalidCastException out of AddTopics;
				// because the request's pub info list is only cleared after the loop, it then
				// still holds the old entries while the format lists are half filled.
				topic = (HNTopic)sortedTopics.GetByIndex(ind);
                // The check skips reading the heading and formatting the message when debug
                // logging is off.
                if (logger.IsDebugEnabled)
                {
                    logger.DebugFormat("Adding topic[{0}]: '{1}' [{2}]", ind, topic.Doc_Heading.Value, topic.Doc_Unid.Value);
                }
                // sortedTopicUnids is not reset here, so calling AddTopics twice appends a second
                // copy of the unids.
                sortedTopicUnids.Add(topic.Doc_Unid);

				// The explicit string conversion of Topic_Type is compared case-sensitively, so a
				// value such as "pdf" or "topic" matches no case and joins no list.
				switch ((string)topic.Topic_Type)
				{
					case "About":
					case "Topic":
						// NOTE: topics with the type "TocEntry" will not be written to "hnxml" format!
						hnxmlTopics.Add(topic);
						// Each pub info records the unid, revision heading, topic type, target
						// format name, sorter heading and number; the format name is the only
						// argument that differs between the branches.
						hnxmlNewPubInfos.Add(new HNPubInfo(topic.Doc_Unid, topic.Doc_Rev_Heading, topic.Topic_Type,
							HNFormat.HypertextFormat.Name, topic.Doc_Sorter_Heading.Value, topic.Doc_Number));
						break;

					case "EPub":
						ePubTopics.Add(topic);
						ePubNewPubInfos.Add(new HNPubInfo(topic.Doc_Unid, topic.Doc_Rev_Heading, topic.Topic_Type,
							HNFormat.EPubFormat.Name, topic.Doc_Sorter_Heading.Value, topic.Doc_Number));
						break;

					// Audio topics follow the same pattern as the other attachment formats: one
					// list entry and one pub info in the audio format.
					case "Audio":
						audioTopics.Add(topic);
						audioNewPubInfos.Add(new HNPubInfo(topic.Doc_Unid, topic.Doc_Rev_Heading, topic.Topic_Type,
							HNFormat.AudioFormat.Name, topic.Doc_Sorter_Heading.Value, topic.Doc_Number));
						break;
					
					case "Flash":
						flashTopics.Add(topic);
						flashNewPubInfos.Add(new HNPubInfo(topic.Doc_Unid, topic.Doc_Rev_Heading, topic.Topic_Type,
							HNFormat.FlashFormat.Name, topic.Doc_Sorter_Heading.Value, topic.Doc_Number));
						break;

					case "PDF":
					// PDF and PDFA both go to the single PDF format; the pub info keeps the
					// original Topic_Type, so the two can still be told apart.
					case "PDFA":
						pdfTopics.Add(topic);
						pdfNewPubInfos.Add(new HNPubInfo(topic.Doc_Unid, topic.Doc_Rev_Heading, topic.Topic_Type,
							HNFormat.PdfFormat.Name, topic.Doc_Sorter_Heading.Value, topic.Doc_Number));
						break;

                    case "NativeHTML":
						nativeHtmlTopics.Add(topic);
						nativeHtmlNewPubInfos.Add(new HNPubInfo(topic.Doc_Unid, topic.Doc_Rev_Heading, topic.Topic_Type,
							HNFormat.NativeFormat.Name, topic.Doc_Sorter_Heading.Value, topic.Doc_Number));
						break;

					// Source topics land in the source format, which the constructor's note says
					// is addressed by TOC order number rather than by name.
					case "Source":
						sourceTopics.Add(topic);
						sourceNewPubInfos.Add(new HNPubInfo(topic.Doc_Unid, topic.Doc_Rev_Heading, topic.Topic_Type,
							HNFormat.SourceFormat.Name, topic.Doc_Sorter_Heading.Value, topic.Doc_Number));
						break;
				}
			}

			// Set new pubinfos.
			request.PubInfoList.Clear();
            // Pub infos are appended format by format in a fixed order (hypertext, EPub, audio,
            // flash, PDF, native, source) rather than in TOC order; for example, a TOC of a PDF
            // topic followed by a "Topic" yields the hypertext pub info first.
            foreach (HNPubInfo hnPubInfo in hnxmlNewPubInfos)
            {
                request.PubInfoList.Add(hnPubInfo);
            }
            foreach (HNPubInfo hnPubInfo in ePubNewPubInfos)
            {
                request.PubInfoList.Add(hnPubInfo);
            }
            foreach (HNPubInfo hnPubInfo in audioNewPubInfos)
            {
                request.PubInfoList.Add(hnPubInfo);
            }
            foreach (HNPubInfo hnPubInfo in flashNewPubInfos)
            {
                request.PubInfoList.Add(hnPubInfo);
            }            
            foreach (HNPubInfo hnPubInfo in pdfNewPubInfos)
            {
                request.PubInfoList.Add(hnPubInfo);
            }
            foreach(HNPubInfo hnPubInfo in nativeHtmlNewPubInfos)
            {
                request.PubInfoList.Add(hnPubInfo);
            }
            foreach (HNPubInfo hnPubInfo in sourceNewPubInfos)
            {
                request.PubInfoList.Add(hnPubInfo);
            }
		}
		
		/*
		* Applies construction rules, if such exist.
		*/
        public void ApplySettings(HNConstructionRules constructionRules, Boolean updateFiles)
		{
			// Runs native topics first and then hypertext topics. Any exception, from a cast, a
			// dictionary insert or a topic's own rules, leaves the method as a new Exception that
			// keeps the original as its inner exception.
			try
			{
				// Each cast fails if a list holds a topic that is not the expected subclass, and
				// the exception is wrapped with the message below.
				foreach (HNTopicNative topic in nativeHtmlTopics)
				{
					topic.ApplyConstructionRules(constructionRules, updateFiles);
				}

				transformedPubLinkInfos.Clear();

				// Both maps are keyed by Doc_Unid. StringDictionary compares keys without regard
				// to case, and Add throws on a key that is already present, so two hypertext
				// topics with the same unid end the method through the wrapper below.
				StringDictionary topicSorterList = new StringDictionary();
				StringDictionary topicNumbers = new StringDictionary();
				foreach (HNTopicHypertext topic in hnxmlTopics)
				{
					// The sorter heading is stored in its ToString() form and the number as its
					// raw value, so every topic can look up any other hypertext topic by unid.
					topicSorterList.Add(topic.Doc_Unid.Value, topic.Doc_Sorter_Heading.Value.ToString());
					topicNumbers.Add(topic.Doc_Unid.Value, topic.Doc_Number.Value);
				}				
				// The maps are built in a full first pass so that each topic receives entries for
				// every hypertext topic, including those that come after it in the list.
				foreach (HNTopicHypertext topic in hnxmlTopics)
				{
					topic.ApplyConstructionRules(constructionRules, topicSorterList, topicNumbers, updateFiles);
					// transformedPubLinkInfos is cleared first so repeated calls do not keep links
					// from an earlier pass.
					transformedPubLinkInfos.AddRange(topic.TransformedPubLinkInfos);
				}
			}
			catch (Exception ex)
			{
				// Only the inner message is copied into the new text; the full stack stays
				// available through the inner exception.
				throw new Exception(string.Format("Applying construction rules failed [{0}].",ex.Message), ex);
			}
		}

		/*
		* Applies construction rules for the given publisher.
		*/
        public void ApplySettings(DalleMex.Common.Configuration.PublishingServer.HNPublisher currentPublisher, Boolean applyConstructionRules)
		{
            // Stored before the database lookup, so ConfigurationPublisher reports this publisher
            // even if the method throws below.
            this.currentPublisher = currentPublisher;
			
			// Get database configuration according to the current document:

            String database;
            try
            {
            	// The lookup key is "<DatabaseType>.<PubDatabaseProd>", e.g. type "sql" with
            	// database "prod" gives "sql.prod".
            	database = currentPublisher.DatabaseType + "." + (string)request.Document.PubDatabaseProd;
                // The document's PubDatabaseProd picks the database, so two documents sent to the
                // same publisher may use different database settings.
                currentDatabase = dallemexConfiguration.Databases[database];
            }
            catch (Exception ex)
            {
                // The message names the database value and type, the document and the cause, and
                // the original exception is kept as the inner exception.
                string msg = 
                "Loading hypermedia data storage settings failed."+Environment.NewLine+
                "Check configuration settings for database '"+(string)request.Document.PubDatabaseProd+"' ("+currentPublisher.DatabaseType+")."+Environment.NewLine+
                request.Document.ToString()+Environment.NewLine+
                ex.Message;
                throw new Exception(msg, ex);
            }
			
            // When false, only the publisher and database are updated; topics and
            // transformedPubLinkInfos keep whatever the last run produced.
            if (applyConstructionRules)
			{
				// NOTE: Publisher fetches database settings by document's database value, not by protocol alone!

				try
				{
					// Unlike the rules-based overload, no unid maps are built here; each topic
					// receives only the publisher.
					foreach (HNTopicNative topic in nativeHtmlTopics)
					{
                        topic.ApplyConstructionRules(currentPublisher);
					}

                    // Cleared before the hypertext pass so repeated calls do not accumulate link
                    // infos from earlier runs.
                    transformedPubLinkInfos.Clear();
					foreach (HNTopicHypertext topic in hnxmlTopics)
					{
                        topic.ApplyConstructionRules(currentPublisher);
						transformedPubLinkInfos.AddRange(topic.TransformedPubLinkInfos);
					}
				}
				catch (Exception ex)
				{
                    string msg = 
                        "Applying construction rules failed."+Environment.NewLine+
                        "Check configuration settings for publisher "+currentPublisher+"."+Environment.NewLine+
                        request.Document.ToString()+Environment.NewLine+
                        ex.Message;
					throw new Exception(msg, ex);
				}
			}
		}

		/*
		* Formats the given string value according to the publication.
		*/
		public string ToString(string format)
		{
			// A string without "{publication." is returned unchanged without testing any key; a
			// null format throws here.
			if (format.IndexOf("{publication.")>-1)
			{
				string key;
				key = "{publication.PubUnid}";
				if (format.IndexOf(key)>-1)
				{
					// Each key is checked and then replaced in every place it appears, in the
					// fixed order written here; for example,
					// "{publication.PubId}-{publication.Version}" with PubId giving "A1" and
					// Version giving "3" becomes "A1-3".
					format = format.Replace(key, PubUnid.ToString());
				}
				
				// Key names drop the underscores of the property names, so "{publication.Doc_Id}"
				// is not recognised and stays in the text.
				key = "{publication.DocId}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Doc_Id.ToString());
				}
				
				key = "{publication.Effective}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Effective.ToString());
				}
				
				key = "{publication.Audience}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Audience.ToString());
				}
				
				key = "{publication.PubId}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Pub_Id.ToString());
				}
				
				key = "{publication.PubCategory}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Pub_Category.ToString());
				}

				key = "{publication.PubTitle}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Pub_Title.ToString());
				}
				
				key = "{publication.DocumentTitle}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Document_Title.ToString());
				}
				
				key = "{publication.Version}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Version.ToString());
				}
				
				key = "{publication.FolderPath}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Folder_Path.ToString());
				}
				
				key = "{publication.Language}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Language.ToString());
				}

				key = "{publication.LastModDate}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Last_Mod_Date.ToString());
				}

				key = "{publication.LastModBy}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Last_Mod_By.ToString());
				}

				key = "{publication.LastApprovalDate}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Last_Approval_Date.ToString());
				}

				key = "{publication.LastApprover}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Last_Approver.ToString());
				}

				// Works even without a configuration, because MasterIndexHttpUrl falls back to a
				// null HNString.
				key = "{publication.MasterIndexHttpUrl}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, MasterIndexHttpUrl.ToString());
				}

				key = "{publication.ReferenceDms}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Reference_Dms.ToString());
				}
				
				key = "{publication.PublicationDate}";
				if (format.IndexOf(key)>-1)
				{
					// Uses the date fixed at construction, so every call on this object inserts
					// the same publication date.
					format = format.Replace(key, Publication_Date.ToString());
				}
				
				key = "{publication.EffectiveDate}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Effective_Date.ToString());
				}
				
				key = "{publication.ExpirationDate}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Expiration_Date.ToString());
				}
				
				key = "{publication.DocType}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Doc_Type.ToString());
				}
				
				key = "{publication.DisplayVersion}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Display_Version.ToString());
				}
				
				key = "{publication.FolderId}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Folder_Id.ToString());
				}
				
				key = "{publication.NotificationEmailApp}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Notification_Email_App.ToString());
				}
				
				key = "{publication.NotificationEmailProd}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Notification_Email_Prod.ToString());
				}
				
				key = "{publication.RenditionFormats}";
				if (format.IndexOf(key)>-1)
				{
					// Inserts the rendition formats text held by this object, which is "" unless a
					// caller set it.
					format = format.Replace(key, Rendition_Formats.ToString());
				}
				
				key = "{publication.Custom1}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Custom1.ToString());
				}
				
				key = "{publication.Custom2}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Custom2.ToString());
				}
				
				key = "{publication.Custom3}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Custom3.ToString());
				}
				
				key = "{publication.Custom4}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Custom4.ToString());
				}
				
				key = "{publication.Custom5}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Custom5.ToString());
				}
				
				key = "{publication.Custom6}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Custom6.ToString());
				}
				
				key = "{publication.Custom7}";
				if (format.IndexOf(key)>-1)
				{
					format = format.Replace(key, Custom7.ToString());
				}
				
				key = "{publication.CustomDate}";
				if (format.IndexOf(key)>-1)
				{
					// Matching is case-sensitive, and placeholders such as "{publication.Comment}"
					// have no case here, so any unrecognised placeholder is left in the returned
					// text.
					format = format.Replace(key, Custom_Date.ToString());
				}
			}

			return format;
		}

		/*
		* Formats the given HNPublication configuration class to xml document.
		*/
		public string ToXml(bool renameFiles)
		{
            // itemName is updated before each section so the error log names the section that was
            // being written when the exception occurred.
            string itemName = null;
			// Returns early for renameFiles false; otherwise it builds the manifest while moving
			// the hypertext and native files into their final folders under the request folder.
			try
			{
                if (!renameFiles) 
                {
                    // Without renaming, nothing on disk is touched and the manifest describes the
                    // zip layout written by ToZip.
                    return ToXml();
                }

				HNXmlTextWriter writer = null;
				StringBuilder output = new StringBuilder("");
				// The writer fills the StringBuilder in memory, so nothing is returned until the
				// whole document has been written and closed.
				writer = new HNXmlTextWriter(output);
				writer.WriteStartDocument();
				writer.WriteStartElement("Publication");

                itemName = "Publication attributes";
				// Attributes come straight from the request's document through XmlValue, except
				// PubUnid, PublicationDate and Rendition_Formats, which are held by this object.
				writer.WriteAttributeString("PubUnid", this.PubUnid.XmlValue);
				writer.WriteAttributeString("DocId", request.Document.DocId.XmlValue);
				writer.WriteAttributeString("Effective", request.Document.Effective.XmlValue);
				writer.WriteAttributeString("Audience", request.Document.Audience.XmlValue);
				writer.WriteAttributeString("PubId", request.Document.PubId.XmlValue);
				writer.WriteAttributeString("PubCategory", request.Document.PubCategory.XmlValue);
				writer.WriteAttributeString("PubTitle", request.Document.PubTitle.XmlValue);
				writer.WriteAttributeString("DocumentTitle", request.Document.DocumentTitle.XmlValue);
				writer.WriteAttributeString("Version", request.Document.Version.XmlValue);
				writer.WriteAttributeString("FolderPath", request.Document.FolderPath.XmlValue);
				writer.WriteAttributeString("Language", request.Document.Language.XmlValue);
				writer.WriteAttributeString("LastModDate", request.Document.LastModDate.XmlValue);
				writer.WriteAttributeString("LastModBy", request.Document.LastModBy.XmlValue);
				writer.WriteAttributeString("LastApprovalDate", request.Document.LastApprovalDate.XmlValue);
				writer.WriteAttributeString("LastApprover", request.Document.LastApprover.XmlValue);
				writer.WriteAttributeString("ReferenceDms", request.Document.ReferenceDms.XmlValue);
                writer.WriteAttributeString("PublicationDate", publicationDate.XmlValue);
				writer.WriteAttributeString("EffectiveDate", request.Document.RequestEffectiveDate.XmlValue);
				writer.WriteAttributeString("ExpirationDate", request.Document.RequestExpirationDate.XmlValue);
				writer.WriteAttributeString("DocType", request.Document.DocType.XmlValue);
				writer.WriteAttributeString("DisplayVersion", request.Document.DisplayVersion.XmlValue);
				writer.WriteAttributeString("FolderId", request.Document.FolderId.XmlValue);
				writer.WriteAttributeString("NotificationEmailApp", request.Document.NotificationEmailApp.XmlValue);
				writer.WriteAttributeString("NotificationEmailProd", request.Document.NotificationEmailProd.XmlValue);
				// This attribute name keeps the underscore, unlike the rest of the attributes on
				// Publication.
				writer.WriteAttributeString("Rendition_Formats", Rendition_Formats.XmlValue);
				writer.WriteAttributeString("Custom1", request.Document.Custom1.XmlValue);
				writer.WriteAttributeString("Custom2", request.Document.Custom2.XmlValue);
				writer.WriteAttributeString("Custom3", request.Document.Custom3.XmlValue);
				writer.WriteAttributeString("Custom4", request.Document.Custom4.XmlValue);
				writer.WriteAttributeString("Custom5", request.Document.Custom5.XmlValue);
				writer.WriteAttributeString("Custom6", request.Document.Custom6.XmlValue);
				writer.WriteAttributeString("Custom7", request.Document.Custom7.XmlValue);
				writer.WriteAttributeString("CustomDate", request.Document.CustomDate.XmlValue);
				writer.WriteAttributeString("VtmData", request.Document.VtmData.XmlValue);

                // These attributes are left out entirely rather than written empty when there is
                // no configuration or no database; DatabaseDefaultReader shows up only after the
                // publisher-based ApplySettings has run.
                if (this.dallemexConfiguration != null)
                {
				    writer.WriteAttributeString("MasterIndexHttpUrl", new HNString(dallemexConfiguration.MasterIndex.HttpUrl).XmlValue);
                }
                if (this.currentDatabase != null)
                {
                    writer.WriteAttributeString("DatabaseDefaultReader", new HNString(currentDatabase.DefaultReader).XmlValue);	
                }

				writer.WriteAttributeString("FirstHnxmlTopicDocUnid", new HNString(this.FirstHnxmlTopicDocUnid).XmlValue);
				writer.WriteAttributeString("LastHnxmlTopicDocUnid", new HNString(this.LastHnxmlTopicDocUnid).XmlValue);
				writer.WriteAttributeString("PreviousPubInfoDocId", request.Document.PreviousPubInfoDocId.XmlValue);
				writer.WriteAttributeString("PreviousEffectiveDocId", request.Document.PreviousEffectiveDocId.XmlValue);

                itemName = "Comment";
				writer.WriteStartElement("Comment");
				// The comment is written as CDATA so markup characters in it pass through without
				// entity escaping.
				writer.WriteCData(request.Document.Comment.XmlValue);
				writer.WriteEndElement();

                itemName = "Readers";
				// Readers
				writer.WriteStartElement("Readers");
                // Readers are joined with ";" and no escaping, so a reader name that contains ";"
                // cannot be split back apart.
                for (int i = 0, j=this.Readers.Count; i < j; i++)
				{
					// The separator goes before every reader except the first; for readers "A",
					// "B", "C" the element text is "A;B;C", and with no readers the element is
					// empty.
					if (i > 0)
					{
						writer.WriteString(";");
					}
					writer.WriteString(this.Readers[i]);
				}
				writer.WriteEndElement();
				
                itemName = "MetaData";
				writer.WriteStartElement("MetaData");
                // Uses MetaData, not MetaDataAll, so metadata found only in the XML source is not
                // written to the manifest.
                for (int i = 0, j = this.MetaData.Count; i < j; i++)
                {
                    (this.MetaData[i]).WriteXml(writer);
                }
				writer.WriteEndElement();
				
				//write toc
                itemName = "Topics";
				// Topics of all formats share this one element, in the order hypertext, EPub,
				// audio, flash, PDF, native, source; readers tell them apart by TopicType.
				writer.WriteStartElement("Topics");
				HNTopic topic;
				HNFileAttachment[] fileAttachments;
				HNIndex[] indexes;
				string path;
				
				// Hypertext...
                itemName = "Hypertext topics";
                for (int i = 0, j=this.HnxmlTopics.Count; i < j; i++)
				{
					topic = (HNTopic) this.HnxmlTopics[i];
					writer.WriteStartElement("Topic");
					writer.WriteAttributeString("TopicType", topic.Topic_Type.XmlValue);

					writer.WriteAttributeString("ParentDocUnid", topic.Parent_Doc_Unid.XmlValue);
					writer.WriteAttributeString("DocUnid", topic.Doc_Unid.XmlValue);
					// Doc_Rev_Unid not needed
					writer.WriteAttributeString("DocHeading", topic.Doc_Heading.XmlValue);
					writer.WriteAttributeString("DocSorterHeading", topic.Doc_Sorter_Heading.XmlValue);
					writer.WriteAttributeString("DocNumber", topic.Doc_Number.XmlValue);
					writer.WriteAttributeString("DocLevel", topic.Doc_Level.XmlValue);
					writer.WriteAttributeString("DocChildren", topic.Doc_Children.XmlValue);
					writer.WriteAttributeString("Content", topic.Content.XmlValue);
				
					// Relocate topic files from "hnxml" folder to "hypertext" folder: 
					string hypertopFolder = Path.Combine(request.FolderPath, string.Format("hypertext\\{0}", topic.Doc_Number.Value));
					// CreateDirectory also creates any missing parent folders, such as hypertext
					// itself on the first topic.
					if (!Directory.Exists(hypertopFolder)) Directory.CreateDirectory(hypertopFolder);
					// Paths here are written with backslashes and Doc_Number, unlike ToXml(),
					// which uses Doc_Sorter_Heading with no subfolder; readers of the manifest
					// must know which overload produced it.
					string relativePath = string.Format("hypertext\\{0}\\hnxml.xml", topic.Doc_Number.Value);
					writer.WriteAttributeString("HnxmlFilePath", relativePath);
					// The hnxml file is looked up by Doc_Unid but stored under Doc_Number, so the
					// manifest path and the file on disk agree only after this move; a duplicate
					// Doc_Number across topics would make two topics share one folder.
					FSUtilities.MoveFile(Path.Combine(request.FolderPath, string.Format("hnxml\\{0}.xml", topic.Doc_Unid.Value)), Path.Combine(hypertopFolder, "hnxml.xml"));
                    relativePath = string.Format("hypertext\\{0}\\topic.htm", topic.Doc_Number.Value);
					writer.WriteAttributeString("FilePath", relativePath);
					// The rendered page is taken from hypertext\<Doc_Unid>.htm and renamed to
					// topic.htm inside the numbered folder.
					FSUtilities.MoveFile(Path.Combine(request.FolderPath, string.Format("hypertext\\{0}.htm", topic.Doc_Unid.Value)), Path.Combine(hypertopFolder, "topic.htm"));

					// TopicFiles
					writer.WriteStartElement("Files");
					// A topic without attachments still gets an empty Files element, as does its
					// Index element later.
					fileAttachments = topic.FileAttachment;
					if (fileAttachments != null)
					{
						for (int x = 0; x < fileAttachments.Length; x++)
						{
							writer.WriteStartElement("File");
							// Only the file name is kept, because the attachments end up flat in
							// hypertext\files after the res folder is moved there.
							writer.WriteAttributeString("Path", string.Format("hypertext\\files\\{0}",Path.GetFileName(fileAttachments[x].AttachmentName)));
							writer.WriteEndElement();
						}
					}
					writer.WriteEndElement();

					// TopicKeywords
					writer.WriteStartElement("Index");
					indexes = topic.Index;
					if (indexes != null)
					{
						for (int x = 0; x < indexes.Length; x++)
						{
							writer.WriteStartElement("Entry");
							writer.WriteAttributeString("Value",indexes[x].Index);
							writer.WriteEndElement();
						}
					}
					writer.WriteEndElement();
					
					writer.WriteEndElement();
				}

                // Move hypertext (hnxml) folders:
				FSUtilities.MoveFolder(Path.Combine(request.FolderPath, "hnxml\\res"), Path.Combine(request.FolderPath, "hypertext\\files"));
				FSUtilities.MoveFolder(Path.Combine(request.FolderPath, "hnxml\\thumb"), Path.Combine(request.FolderPath, "hypertext\\thumb"));
				FSUtilities.MoveFolder(Path.Combine(request.FolderPath, "hnxml\\search"), Path.Combine(request.FolderPath, "hypertext\\search"));
				
				// EPub...
                itemName = "EPub topics";
                for (int i = 0, j=this.EPubTopics.Count; i < j; i++)
				{
					topic = (HNTopic) this.EPubTopics[i];
					writer.WriteStartElement("Topic");
					writer.WriteAttributeString("TopicType", topic.Topic_Type.XmlValue);

					writer.WriteAttributeString("DocUnid", topic.Doc_Unid.XmlValue);
					writer.WriteAttributeString("DocHeading", topic.Doc_Heading.XmlValue);
					writer.WriteAttributeString("DocSorterHeading", topic.Doc_Sorter_Heading.XmlValue);
					writer.WriteAttributeString("AttachmentName", topic.Attachment_Name.XmlValue);
					// No file is moved for this format; the path assumes the attachment already
					// sits under epub with its original name. Audio, flash, PDF and source below
					// follow the same rule.
					writer.WriteAttributeString("FilePath", string.Format("epub\\{0}",topic.Attachment_Name.XmlValue));
					writer.WriteEndElement();
				}
				
				// Audio
                itemName = "Audio topics";
                for (int i = 0, j=this.AudioTopics.Count; i < j; i++)
				{
					topic = (HNTopic) this.AudioTopics[i];
					writer.WriteStartElement("Topic");
					writer.WriteAttributeString("TopicType", topic.Topic_Type.XmlValue);
					writer.WriteAttributeString("DocUnid", topic.Doc_Unid.XmlValue);
					writer.WriteAttributeString("DocHeading", topic.Doc_Heading.XmlValue);
					writer.WriteAttributeString("DocSorterHeading", topic.Doc_Sorter_Heading.XmlValue);
					writer.WriteAttributeString("AttachmentName", topic.Attachment_Name.XmlValue);
					writer.WriteAttributeString("FilePath", string.Format("audio\\{0}",topic.Attachment_Name.XmlValue));
					writer.WriteEndElement();
				}

				// Flash
                itemName = "Flash topics";
                for (int i = 0, j=this.FlashTopics.Count; i < j; i++)
				{
					topic = (HNTopic) this.FlashTopics[i];
					writer.WriteStartElement("Topic");
					writer.WriteAttributeString("TopicType", topic.Topic_Type.XmlValue);
					writer.WriteAttributeString("DocUnid", topic.Doc_Unid.XmlValue);
					writer.WriteAttributeString("DocHeading", topic.Doc_Heading.XmlValue);
					writer.WriteAttributeString("DocSorterHeading", topic.Doc_Sorter_Heading.XmlValue);
					writer.WriteAttributeString("AttachmentName", topic.Attachment_Name.XmlValue);
					writer.WriteAttributeString("FilePath", string.Format("flash\\{0}",topic.Attachment_Name.XmlValue));
					writer.WriteEndElement();
				}				
				
				// Pdf
                itemName = "Pdf topics";
                for (int i = 0, j=this.PdfTopics.Count; i < j; i++)
				{
					topic = (HNTopic) this.PdfTopics[i];
					writer.WriteStartElement("Topic");
					writer.WriteAttributeString("TopicType", topic.Topic_Type.XmlValue);
					writer.WriteAttributeString("DocUnid", topic.Doc_Unid.XmlValue);
					writer.WriteAttributeString("DocHeading", topic.Doc_Heading.XmlValue);
					writer.WriteAttributeString("DocSorterHeading", topic.Doc_Sorter_Heading.XmlValue);
					writer.WriteAttributeString("AttachmentName", topic.Attachment_Name.XmlValue);
					writer.WriteAttributeString("FilePath", string.Format("pdf\\{0}",topic.Attachment_Name.XmlValue));
					writer.WriteEndElement();
				}
				
				// Native...
                itemName = "Native topics";
                for (int i = 0, j=this.NativeHtmlTopics.Count; i < j; i++)
				{
					topic = (HNTopic) this.NativeHtmlTopics[i];
					writer.WriteStartElement("Topic");
					writer.WriteAttributeString("TopicType", topic.Topic_Type.XmlValue);
					writer.WriteAttributeString("DocUnid", topic.Doc_Unid.XmlValue);
					writer.WriteAttributeString("DocHeading", topic.Doc_Heading.XmlValue);
					writer.WriteAttributeString("DocSorterHeading", topic.Doc_Sorter_Heading.XmlValue);
					writer.WriteAttributeString("AttachmentName", topic.Attachment_Name.XmlValue);
					// path is reused after this loop for the native folder, so its value here
					// matters only for this attribute.
					path = String.Format("native\\{0}", topic.Attachment_Name.XmlValue);
					writer.WriteAttributeString("FilePath", path);

					// NativeFiles
					writer.WriteStartElement("Files");
					fileAttachments = topic.FileAttachment;
					if (fileAttachments != null)
					{
						try
						{
							for (int x = 0; x < fileAttachments.Length; x++)
							{
								writer.WriteStartElement("File");
								// Only the file name part of each attachment name is kept,
								// matching the flat native\files folder built by the relocation
								// below.
								writer.WriteAttributeString("Path", string.Format("native\\files\\{0}",Path.GetFileName(fileAttachments[x].AttachmentName)));

								writer.WriteEndElement();
							}
						}
						catch
						{
						}
					}
					writer.WriteEndElement();
					
					writer.WriteEndElement();
				}
				
				// Relocate native html folders!
				path = Path.Combine(request.FolderPath, "native");
				// When the request folder has no native subfolder, nothing is relocated and the
				// manifest paths stay as written.
				if (Directory.Exists(path))
				{
					// GetDirectories returns full paths, so EndsWith compares the tail of each
					// full path.
					string[] dirs = Directory.GetDirectories(path);
					for (int x = 0; x < dirs.Length; x++)
					{
                        // The files folder itself is skipped so it is never moved into itself;
                        // every other subfolder of native is merged into native\files.
                        if (!dirs[x].EndsWith("\\files")) {
                            FSUtilities.MoveFolder(dirs[x], Path.Combine(request.FolderPath, "native\\files")); 
                        }
					}
				}

				// Source Files...
                itemName = "Source topics";
                for (int i = 0, j=this.SourceTopics.Count; i < j; i++)
				{
					topic = (HNTopic) this.SourceTopics[i];
					writer.WriteStartElement("Topic");
					writer.WriteAttributeString("TopicType", topic.Topic_Type.XmlValue);
					writer.WriteAttributeString("DocUnid", topic.Doc_Unid.XmlValue);
					writer.WriteAttributeString("DocHeading", topic.Doc_Heading.XmlValue);
					writer.WriteAttributeString("DocSorterHeading", topic.Doc_Sorter_Heading.XmlValue);
					writer.WriteAttributeString("AttachmentName", topic.Attachment_Name.XmlValue);
					writer.WriteAttributeString("FilePath", string.Format("source\\{0}", topic.Attachment_Name.XmlValue));
					writer.WriteEndElement();
				}

                writer.WriteEndElement(); // topics
                writer.WriteEndElement(); // publication
 
				// The end-document call closes any element still open before the output is flushed
				// and read from the StringBuilder.
				writer.WriteEndDocument();
				writer.Flush();
				writer.Close();
				
				return output.ToString();
			}
			catch (Exception ex)
			{
                logger.ErrorFormat("Failed to generate publication xml [{0}] [{1}]", itemName, ex.Message);
                // On any failure the method logs and returns null rather than throwing, so callers
                // must check for null; when renaming, files moved before the failure stay moved.
                return null;
			}
		}

        /*
		* Formats this HNPublication to xml document.
		*/
		public string ToXml()
		{
            // Builds the manifest without touching the file system; the paths it writes describe
            // the zip layout produced by ToZip instead of folders on disk.
            string itemName = null;
            try
			{
				HNXmlTextWriter writer = null;
				StringBuilder output = new StringBuilder("");
				writer = new HNXmlTextWriter(output);
                writer.WriteStartDocument();
				writer.WriteStartElement("Publication");

				itemName = "Publication attributes";
				writer.WriteAttributeString("PubUnid", this.PubUnid.XmlValue);
                writer.WriteAttributeString("DocId", request.Document.DocId.XmlValue);
                writer.WriteAttributeString("Effective", request.Document.Effective.XmlValue);
                writer.WriteAttributeString("Audience", request.Document.Audience.XmlValue);
                writer.WriteAttributeString("PubId", request.Document.PubId.XmlValue);
                writer.WriteAttributeString("PubCategory", request.Document.PubCategory.XmlValue);
                writer.WriteAttributeString("PubTitle", request.Document.PubTitle.XmlValue);
                writer.WriteAttributeString("DocumentTitle", request.Document.DocumentTitle.XmlValue);
                writer.WriteAttributeString("Version", request.Document.Version.XmlValue);
                writer.WriteAttributeString("FolderPath", request.Document.FolderPath.XmlValue);
                writer.WriteAttributeString("Language", request.Document.Language.XmlValue);
                writer.WriteAttributeString("LastModDate", request.Document.LastModDate.XmlValue);
                writer.WriteAttributeString("LastModBy", request.Document.LastModBy.XmlValue);
                writer.WriteAttributeString("LastApprovalDate", request.Document.LastApprovalDate.XmlValue);
                writer.WriteAttributeString("LastApprover", request.Document.LastApprover.XmlValue);
                writer.WriteAttributeString("ReferenceDms", request.Document.ReferenceDms.XmlValue);
				writer.WriteAttributeString("PublicationDate", publicationDate.XmlValue);
                writer.WriteAttributeString("EffectiveDate", request.Document.RequestEffectiveDate.XmlValue);
                writer.WriteAttributeString("ExpirationDate", request.Document.RequestExpirationDate.XmlValue);
                writer.WriteAttributeString("DocType", request.Document.DocType.XmlValue);
                writer.WriteAttributeString("DisplayVersion", request.Document.DisplayVersion.XmlValue);
                writer.WriteAttributeString("FolderId", request.Document.FolderId.XmlValue);
                writer.WriteAttributeString("NotificationEmailApp", request.Document.NotificationEmailApp.XmlValue);
                writer.WriteAttributeString("NotificationEmailProd", request.Document.NotificationEmailProd.XmlValue);
                writer.WriteAttributeString("Rendition_Formats", Rendition_Formats.XmlValue);
                writer.WriteAttributeString("Custom1", request.Document.Custom1.XmlValue);
                writer.WriteAttributeString("Custom2", request.Document.Custom2.XmlValue);
                writer.WriteAttributeString("Custom3", request.Document.Custom3.XmlValue);
                writer.WriteAttributeString("Custom4", request.Document.Custom4.XmlValue);
                writer.WriteAttributeString("Custom5", request.Document.Custom5.XmlValue);
                writer.WriteAttributeString("Custom6", request.Document.Custom6.XmlValue);
                writer.WriteAttributeString("Custom7", request.Document.Custom7.XmlValue);
                writer.WriteAttributeString("CustomDate", request.Document.CustomDate.XmlValue);
                writer.WriteAttributeString("VtmData", request.Document.VtmData.XmlValue);

                if (this.dallemexConfiguration != null)
                {
                    writer.WriteAttributeString("MasterIndexHttpUrl", new HNString(dallemexConfiguration.MasterIndex.HttpUrl).XmlValue);
                }
                if (this.currentDatabase != null)
                {
                    writer.WriteAttributeString("DatabaseDefaultReader", new HNString(currentDatabase.DefaultReader).XmlValue);	
                }

                writer.WriteAttributeString("FirstHnxmlTopicDocUnid", new HNString(this.FirstHnxmlTopicDocUnid).XmlValue);
				writer.WriteAttributeString("LastHnxmlTopicDocUnid", new HNString(this.LastHnxmlTopicDocUnid).XmlValue);
				writer.WriteAttributeString("PreviousPubInfoDocId", request.Document.PreviousPubInfoDocId.XmlValue);
				writer.WriteAttributeString("PreviousEffectiveDocId", request.Document.PreviousEffectiveDocId.XmlValue);

                itemName = "Comment";
                writer.WriteStartElement("Comment");
				writer.WriteCData(request.Document.Comment.XmlValue);
				writer.WriteEndElement();

                itemName = "Readers";
				// Readers
				writer.WriteStartElement("Readers");			
				for (int i = 0, j=this.Readers.Count; i < j; i++)
				{
					if (i > 0)
					{
						writer.WriteString(";");
					}
					writer.WriteString(this.Readers[i]);
				}
				writer.WriteEndElement();
				
                itemName = "MetaData";
				writer.WriteStartElement("MetaData");			
				for (int i = 0, j=this.MetaData.Count; i < j; i++)
				{
                    (this.MetaData[i]).WriteXml(writer);
				}
				writer.WriteEndElement();

				//write toc
                itemName = "Topics";
                writer.WriteStartElement("Topics");
				HNTopic topic;
				HNFileAttachment[] fileAttachments;
				HNIndex[] indexes;
				
				// Hypertext...
                itemName = "Hypertext topics";
                for (int i = 0, j=this.HnxmlTopics.Count; i < j; i++)
				{
					topic = (HNTopic) this.HnxmlTopics[i];
					writer.WriteStartElement("Topic");
					writer.WriteAttributeString("TopicType", topic.Topic_Type.XmlValue);
					
					writer.WriteAttributeString("ParentDocUnid", topic.Parent_Doc_Unid.XmlValue);
					writer.WriteAttributeString("DocUnid", topic.Doc_Unid.XmlValue);
					// Attribute order differs from the renaming overload; XML readers treat
					// attribute order as insignificant, so only text comparisons would notice.
					writer.WriteAttributeString("DocSorterHeading", topic.Doc_Sorter_Heading.XmlValue);
					writer.WriteAttributeString("DocNumber", topic.Doc_Number.XmlValue);
					writer.WriteAttributeString("DocLevel", topic.Doc_Level.XmlValue);
					writer.WriteAttributeString("DocHeading", topic.Doc_Heading.XmlValue);
					writer.WriteAttributeString("DocChildren", topic.Doc_Children.XmlValue);
					writer.WriteAttributeString("Content", topic.Content.XmlValue);

					// These names must match the zip entry names in ToZip, e.g. sorter heading 3
					// gives "hypertext\hnxml3.xml" and "hypertext\transformed3.htm".
					string relativePath = string.Format("hypertext\\hnxml{0}.xml", topic.Doc_Sorter_Heading.Value.ToString());
					writer.WriteAttributeString("HnxmlFilePath", relativePath);
					relativePath = string.Format("hypertext\\transformed{0}.htm", topic.Doc_Sorter_Heading.Value.ToString());
					// Hypertext topics here get TransformedFilePath instead of FilePath, so
					// consumers must check which attribute the manifest carries.
					writer.WriteAttributeString("TransformedFilePath", relativePath);

					// TopicFiles
					writer.WriteStartElement("Files");
					fileAttachments = topic.FileAttachment;
					if (fileAttachments != null)
					{
						for (int x = 0; x < fileAttachments.Length; x++)
						{
							writer.WriteStartElement("File");
							// The full attachment name is kept here, unlike the renaming overload,
							// so the path matches the "hypertext/files/" entry names in ToZip.
							writer.WriteAttributeString("Path", string.Format("hypertext\\files\\{0}", fileAttachments[x].AttachmentName));
							writer.WriteEndElement();
						}
					}
					writer.WriteEndElement();

					// TopicKeywords
					writer.WriteStartElement("Index");
					indexes = topic.Index;
					if (indexes != null)
					{
						for (int x = 0; x < indexes.Length; x++)
						{
							writer.WriteStartElement("Entry");
							writer.WriteAttributeString("Value", indexes[x].Index);
							writer.WriteEndElement();
						}
					}
					writer.WriteEndElement();
					
					writer.WriteEndElement();
				}
				
				// EPub...
                itemName = "EPub topics";
                for (int i = 0, j=this.EPubTopics.Count; i < j; i++)
				{
					topic = (HNTopic) this.EPubTopics[i];
					writer.WriteStartElement("Topic");
					writer.WriteAttributeString("TopicType", topic.Topic_Type.XmlValue);
					
					writer.WriteAttributeString("DocUnid", topic.Doc_Unid.XmlValue);
					// EPub topics, and the audio, flash, PDF, native and source topics below,
					// carry no DocHeading attribute in this manifest.
					writer.WriteAttributeString("DocSorterHeading", topic.Doc_Sorter_Heading.XmlValue);
					writer.WriteAttributeString("AttachmentName", topic.Attachment_Name.XmlValue);
					// Each non-hypertext format is stored as "publication" plus the attachment
					// extension, e.g. "manual.pdf" becomes "pdf\publication.pdf"; this matches the
					// entry names written by ToZip, and two topics of one format would map to the
					// same path.
					writer.WriteAttributeString("AttachmentFilePath", string.Format("epub\\publication{0}",Path.GetExtension(topic.Attachment_Name.XmlValue)));
					writer.WriteEndElement();
				}
				
				// Audio
                itemName = "Audio topics";
                for (int i = 0, j=this.AudioTopics.Count; i < j; i++)
				{
					topic = (HNTopic) this.AudioTopics[i];
					writer.WriteStartElement("Topic");
					writer.WriteAttributeString("TopicType", topic.Topic_Type.XmlValue);
					
					writer.WriteAttributeString("DocUnid", topic.Doc_Unid.XmlValue);
					writer.WriteAttributeString("DocSorterHeading", topic.Doc_Sorter_Heading.XmlValue);
					writer.WriteAttributeString("AttachmentName", topic.Attachment_Name.XmlValue);
					writer.WriteAttributeString("AttachmentFilePath", string.Format("audio\\publication{0}",Path.GetExtension(topic.Attachment_Name.XmlValue)));
					
					writer.WriteEndElement();
				}
								
				// Flash
                itemName = "Flash topics";
                for (int i = 0, j=this.FlashTopics.Count; i < j; i++)
				{
					topic = (HNTopic) this.FlashTopics[i];
					writer.WriteStartElement("Topic");
					writer.WriteAttributeString("TopicType", topic.Topic_Type.XmlValue);
					
					writer.WriteAttributeString("DocUnid", topic.Doc_Unid.XmlValue);
					writer.WriteAttributeString("DocSorterHeading", topic.Doc_Sorter_Heading.XmlValue);
					writer.WriteAttributeString("AttachmentName", topic.Attachment_Name.XmlValue);
					writer.WriteAttributeString("AttachmentFilePath", string.Format("flash\\publication{0}",Path.GetExtension(topic.Attachment_Name.XmlValue)));
					
					writer.WriteEndElement();
				}				
				
				// Pdf
                itemName = "Pdf topics";
                for (int i = 0, j=this.PdfTopics.Count; i < j; i++)
				{
					topic = (HNTopic) this.PdfTopics[i];
					writer.WriteStartElement("Topic");
					writer.WriteAttributeString("TopicType", topic.Topic_Type.XmlValue);
					
					writer.WriteAttributeString("DocUnid", topic.Doc_Unid.XmlValue);
					writer.WriteAttributeString("DocSorterHeading", topic.Doc_Sorter_Heading.XmlValue);
					writer.WriteAttributeString("AttachmentName", topic.Attachment_Name.XmlValue);
					writer.WriteAttributeString("AttachmentFilePath", string.Format("pdf\\publication{0}",Path.GetExtension(topic.Attachment_Name.XmlValue)));
					
					writer.WriteEndElement();
				}
				
				// Native...
                itemName = "Native topics";
                for (int i = 0, j=this.NativeHtmlTopics.Count; i < j; i++)
				{
					topic = (HNTopic) this.NativeHtmlTopics[i];
					writer.WriteStartElement("Topic");
					writer.WriteAttributeString("TopicType", topic.Topic_Type.XmlValue);
					
					writer.WriteAttributeString("DocUnid", topic.Doc_Unid.XmlValue);
					writer.WriteAttributeString("DocSorterHeading", topic.Doc_Sorter_Heading.XmlValue);
					writer.WriteAttributeString("AttachmentName", topic.Attachment_Name.XmlValue);
					writer.WriteAttributeString("AttachmentFilePath", string.Format("native\\publication{0}",Path.GetExtension(topic.Attachment_Name.XmlValue)));
					
					// NativeFiles
					writer.WriteStartElement("Files");
					fileAttachments = topic.FileAttachment;
					if (fileAttachments != null)
					{
						try
						{
							for (int x = 0; x < fileAttachments.Length; x++)
							{
								writer.WriteStartElement("File");
								// An exception while listing native attachments is swallowed, so
								// the manifest is still produced.
								writer.WriteAttributeString("Path", string.Format("native\\files\\{0}",fileAttachments[x].AttachmentName));
								writer.WriteEndElement();
							}
						}
						catch
						{
						}
					}
					writer.WriteEndElement();
					
					writer.WriteEndElement();
				}
				
				// Source
				// Source Files...
                itemName = "Source topics";
                for (int i = 0, j=this.SourceTopics.Count; i < j; i++)
				{
					topic = (HNTopic) this.SourceTopics[i];
					writer.WriteStartElement("Topic");
					writer.WriteAttributeString("TopicType", topic.Topic_Type.XmlValue);
					
					writer.WriteAttributeString("DocUnid", topic.Doc_Unid.XmlValue);
					writer.WriteAttributeString("DocSorterHeading", topic.Doc_Sorter_Heading.XmlValue);
					writer.WriteAttributeString("AttachmentName", topic.Attachment_Name.XmlValue);
					writer.WriteAttributeString("AttachmentFilePath", string.Format("source\\publication{0}",Path.GetExtension(topic.Attachment_Name.XmlValue)));
					writer.WriteEndElement();
				}
				
				// close Topics
				writer.WriteEndElement();
				
				// close publication
				writer.WriteEndElement();

				writer.WriteEndDocument();
				writer.Flush();
				writer.Close();
				
				return output.ToString();
			}
			catch (Exception ex)
			{
                logger.ErrorFormat("Failed to generate publication xml [{0}] [{1}]", itemName, ex.Message);
                // Returns null after logging, so callers such as ToZip must be ready for a null
                // result.
                return null;
			}
		}

		/*
		* Creates zip archive.
		*/
		public void ToZip(Stream outputStream)
		{
			// Writes the manifest entry first, then each format's entries in the same order as the
			// manifest; any failure is logged and rethrown.
			try
			{
				// Disposing the zip stream also closes the caller's outputStream, so that stream
				// cannot be written to after this returns.
				using (ZipOutputStream zipOutputStream = new ZipOutputStream(outputStream))
				{
					// 0 is minumum, means no compression
					// and
					// 9 is maximum compression
					zipOutputStream.SetLevel(5);
					// Every entry in this zip is stamped with the current time instead of a source
					// file date.
					ZipEntry entry = new ZipEntry("publication.xml");
					entry.DateTime = DateTime.Now;

					zipOutputStream.PutNextEntry(entry);
					// The manifest goes first and uses ToXml(), so it describes the zip's own
					// layout rather than the renamed folders; if ToXml returns null, GetBytes
					// throws and the exception handler below logs it and passes it on.
					byte[] buffer = System.Text.Encoding.UTF8.GetBytes(ToXml());
					// The manifest is encoded as UTF-8 without a byte order mark, since GetBytes
					// emits none.
					zipOutputStream.Write(buffer, 0, buffer.Length);
					HNTopic topic;
					HNFileAttachment[] fileAttachments;
					
					// Hypertext...
					if (hnxmlTopics.Count > 0) 
					{
						// For each hypertext topic the archive receives the transformed page, then
						// the hnxml source, then its attachments.
						for (int i = 0, j = hnxmlTopics.Count; i < j; i++)
						{
							topic = (HNTopic)hnxmlTopics[i];
							
							// transformed
							entry = new ZipEntry(string.Format("hypertext/transformed{0}.htm", topic.Doc_Sorter_Heading.Value.ToString()));
							entry.DateTime = DateTime.Now;
							zipOutputStream.PutNextEntry(entry);
							// A topic with a null Transformed or Hnxml value makes GetBytes throw,
							// which stops the zip and is logged and rethrown below.
							buffer = System.Text.Encoding.UTF8.GetBytes(topic.Transformed.Value);
							zipOutputStream.Write(buffer, 0, buffer.Length);
							
							// hnxml
							entry = new ZipEntry(string.Format("hypertext/hnxml{0}.xml", topic.Doc_Sorter_Heading.Value.ToString()));
							entry.DateTime = DateTime.Now;
							zipOutputStream.PutNextEntry(entry);
							buffer = System.Text.Encoding.UTF8.GetBytes(topic.Hnxml.Value);
							zipOutputStream.Write(buffer, 0, buffer.Length);
							
							// files
							fileAttachments = topic.FileAttachment;
							if (fileAttachments != null)
							{
								for (int x = 0; x < fileAttachments.Length; x++)
								{
									// Attachment names are used as given, so a name that repeats
									// across topics yields duplicate entries in the archive.
									entry = new ZipEntry("hypertext/files/" + fileAttachments[x].AttachmentName);
									entry.DateTime = DateTime.Now;
									zipOutputStream.PutNextEntry(entry);
									// Attachment bytes are written as stored, without any
									// conversion.
									buffer = fileAttachments[x].attachment;
									zipOutputStream.Write(buffer, 0, buffer.Length);
								}
							}
							
						}
					} 
					
					// EPub...
					if (ePubTopics.Count > 0) 
					{
						for (int i = 0, j = ePubTopics.Count; i < j; i++)
						{
							topic = (HNTopic)ePubTopics[i];
							// Path.GetExtension keeps the leading dot, so "manual.epub" gives
							// "epub/publication.epub" and a name without an extension gives just
							// "epub/publication".
							entry = new ZipEntry("epub/publication" + Path.GetExtension(topic.Attachment_Name));
							entry.DateTime = DateTime.Now;
							zipOutputStream.PutNextEntry(entry);
							buffer = topic.Attachment.Value;
							zipOutputStream.Write(buffer, 0, buffer.Length);
						}
					}

					// Audio...
					if (audioTopics.Count > 0) 
					{
						for (int i = 0, j = audioTopics.Count; i < j; i++)
						{
							topic = (HNTopic)audioTopics[i];
							entry = new ZipEntry("audio/publication" + Path.GetExtension(topic.Attachment_Name));
							entry.DateTime = DateTime.Now;
							zipOutputStream.PutNextEntry(entry);
							buffer = topic.Attachment.Value;
							zipOutputStream.Write(buffer, 0, buffer.Length);
						}
					}					

					// Flash...
					if (flashTopics.Count > 0) 
					{
						for (int i = 0, j = flashTopics.Count; i < j; i++)
						{
							topic = (HNTopic)flashTopics[i];
							entry = new ZipEntry("flash/publication" + Path.GetExtension(topic.Attachment_Name));
							entry.DateTime = DateTime.Now;
							zipOutputStream.PutNextEntry(entry);
							buffer = topic.Attachment.Value;
							zipOutputStream.Write(buffer, 0, buffer.Length);
						}
					}


					// Pdf...
					if (pdfTopics.Count > 0) 
					{
						for (int i = 0, j = pdfTopics.Count; i < j; i++)
						{
							topic = (HNTopic)pdfTopics[i];
							entry = new ZipEntry("pdf/publication" + Path.GetExtension(topic.Attachment_Name));
							entry.DateTime = DateTime.Now;
							zipOutputStream.PutNextEntry(entry);
							buffer = topic.Attachment.Value;
							zipOutputStream.Write(buffer, 0, buffer.Length);
						}
					}

					// Native...
					if (nativeHtmlTopics.Count > 0) 
					{
						for (int i = 0, j = nativeHtmlTopics.Count; i < j; i++)
						{
							topic = (HNTopic)nativeHtmlTopics[i];
							entry = new ZipEntry("native/publication" + Path.GetExtension(topic.Attachment_Name));
							entry.DateTime = DateTime.Now;
							zipOutputStream.PutNextEntry(entry);
							buffer = topic.Attachment.Value;
							zipOutputStream.Write(buffer, 0, buffer.Length);
							
							// file attachments
							fileAttachments = topic.FileAttachment;
							if (fileAttachments != null)
							{
								for(int x = 0; x < fileAttachments.Length; x++)
								{
									// Native attachments keep their full names under native/files,
									// matching the paths in the ToXml() manifest.
									entry = new ZipEntry("native/files/" + fileAttachments[x].AttachmentName);
									entry.DateTime = DateTime.Now;
									zipOutputStream.PutNextEntry(entry);
									buffer = fileAttachments[x].attachment;
									zipOutputStream.Write(buffer, 0, buffer.Length);
								}
							}
						}
					}

					// Source...
					if (sourceTopics.Count > 0) 
					{
						for (int i = 0, j = sourceTopics.Count; i < j; i++)
						{
							topic = (HNTopic)sourceTopics[i];
							entry = new ZipEntry("source/publication" + Path.GetExtension(topic.Attachment_Name));
							entry.DateTime = DateTime.Now;
							zipOutputStream.PutNextEntry(entry);
							buffer = topic.Attachment.Value;
							zipOutputStream.Write(buffer, 0, buffer.Length);
						}
					}
					
					// Finish writes the zip's central directory; without it the archive could not
					// be read, even though the entries were written.
					zipOutputStream.Finish();
					zipOutputStream.Close();
				}
			}
			catch (Exception ex)
			{
				logger.ErrorFormat("Failed to create publication zip [{0}]", ex.Message);
				// A bare throw rethrows the original exception with its stack trace, after the log
				// line records the message.
				throw;
			}
		}

		/// <summary>
		/// Called from the static field initializer, GetCurrentMethod returns the type's static
		/// initializer, whose declaring type is HNPublication, so the logger is named after this
		/// class.
		/// </summary>
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
