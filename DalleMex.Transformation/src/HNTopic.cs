using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web.Services;
using System.Xml.Schema;
using DalleMex.Common;
namespace DalleMex.Transformation
{
	/// <summary>
	/// A Topic is the visible format for a row in the TREE table.
	/// Only shows topics with the action "/" and "M"
	/// (unless "set -all" is given).
	/// View so far shows the columns
	/// <UL>
	///	 <LI>DOC_UNID (FK)</LI>
	///	 <LI>DOC_HEADING</LI>
	///	 <LI>DOC_REV_HEADING</LI>
	///	 <LI>DOC_CHILDREN</LI>
	///	 <LI>DOC_LEVEL</LI>
	///	 <LI>PARENT_DOC_UNID</LI>
	///	 <LI>CONTENT</LI>
	///	 <LI>TOPIC_INDEX[]</LI>
	///	 <LI>TOPIC_BOOKMARK[]</LI>
	///	 <LI>TOPIC_READER</LI>
	///	 <LI>TOPIC_META[]</LI>
	///	 <LI>APP_XML</LI>
	///	 <LI>HNXML</LI>
	///	 <LI>TRANSFORMED</LI>
	///	 <LI>ATTACHMENT</LI>
	///	 <LI>SEARCH_DATA</LI>
	///	 <LI>META_SEARCH_DATA</LI>
	/// </UL>
	/// </summary>
	public class HNTopic
	{

		/// <summary>
		/// The DOC_UNID of this publication. Is needed for all remaining queries.
		/// </summary>
		protected HNString PUB_UNID = new HNString();

		/// <summary>
		/// Topic DOC_UNID in HyperWizard for Windows
		/// (Topic ID in HyperWizard for Java).
		/// </summary>
		protected HNString DOC_UNID = new HNString();

		/// <summary>
		/// The heading for the topic.
		/// </summary>
		protected HNString DOC_HEADING = new HNString();

		/// <summary>
		/// The revision heading.
		/// </summary>
		protected HNString DOC_REV_HEADING = new HNString();

		/// <summary>
		/// The topic type of this topic.
		/// <UL>
		///	 <LI>"S" - Structured topic</LI>
		///	 <LI>"M" - Mixed topic</LI>
		///	 <LI>"L" - Link topic</LI>
		///	 <LI>"P" - Project link topic</LI>
		///	 <LI>"/" - Virtual topic for queries and manually created folders</LI>
		///	 <LI>"N" - See NOTE topic (obsolete)</LI>
		/// </UL>
		/// </summary>
		protected HNString TOPIC_TYPE = new HNString();

		/// <summary>
		/// The topic sorter heading for this topic.
		/// Is needed to calculate the view index.
		/// </summary>
		protected HNInt32 DOC_SORTER_HEADING = new HNInt32();

		/// <summary>
		/// The automatic numbering for this topic.
		/// Only available when "Auto Numbering" is used in HyperWizard.
		/// </summary>
		protected HNString DOC_NUMBER = new HNString();

		/// <summary>
		/// The amount of children for this topic.
		/// </summary>
		protected HNInt16 DOC_CHILDREN = new HNInt16();

		/// <summary>
		/// The nesting level of this topic inside
		/// the publication view.
		/// </summary>
		protected HNInt16 DOC_LEVEL = new HNInt16();

		/// <summary>
		/// The DOC_UNID of the parent topic. This is not
		/// necessarily equivalent with the
		/// level of the topic! When an "X" topic is the ascendant
		/// of another topic, it will get the level
		/// of the next visible parent.
		/// For security reasons you HAVE to know that a topic
		/// might be invisible. Ignore the levels in that case.
		/// </summary>
		protected HNString PARENT_DOC_UNID = new HNString();

		/// <summary>
		/// Whether the topic has visible content or not.
		/// True if an associated "X" topic exists but can be seen
		/// by the reader in this context, false if not.
		/// </summary>
		protected HNBoolean CONTENT = new HNBoolean();

		/// <summary>
		/// OEM cyphered XML representation of the structured content of
		/// the topic. Only visible if set with "want -app".
		/// </summary>
		protected HNString APP_XML = new HNString();

		/// <summary>
		/// XML code of a native file input. Is only returned
		/// if the topic type is set to "N" for native and a native splitter
		/// to Dallemex XML has been used.
		/// </summary>
		protected HNString HNXML = new HNString();

		/// <summary>
		/// XSLT transformed content of APP_XML as string.
		/// It is output only with "want -trans." or "want -aboutfile".
		/// </summary>
		protected HNString TRANSFORMED = new HNString();

		/// <summary>
		/// The full attachment of the topic, name of the attachment,
		/// as set in source file.
		/// Only available with "set -bin". File attachments of type "N"
		/// for native are always available.
		/// </summary>
		protected HNString ATTACHMENT_NAME = new HNString();

		/// <summary>
		/// The full attachment of the topic, type of the attachment,
		/// as set in source file.
		/// </summary>
		protected HNString ATTACHMENT_TYPE = new HNString();

		/// <summary>
		/// The full attachment of the topic, content of the attachment,
		/// as set in source file.
		/// Only available with "set -bin". File attachments of type "N"
		/// for native are always available.
		/// </summary>
		protected HNBlob ATTACHMENT = new HNBlob();

		/// <summary>
		/// The full attachment of the topic, path to the attachment,
		/// as set in source file.
		/// Only available with type "N" for native file attachments
		/// or as "- useFileIO 1".
		/// </summary>
		protected HNString ATTACHMENT_PATH = new HNString();

		/// <summary>
		/// The attached search data.
		/// Is only sent if set in the actionquery and not with topic
		/// type "L" or "P".
		/// </summary>
		protected HNString SEARCH_DATA = new HNString();

		/// <summary>
		/// The attached Meta search data.
		/// Is only sent if set in the actionquery and not with topic
		/// type "L" or "P".
		/// </summary>
		protected HNString META_SEARCH_DATA = new HNString();

		/// <summary>
		/// If true the last managed attachment file is used as content data
		/// instead of the directly given content and the full path to
		/// the attachment is returned within the according return table
		/// for attachments.
		///
		/// If the value does not get set all content data will
		/// be returned as special DIME attachment with reference
		/// in the parameter Attachment.
		/// </summary>
		protected bool useFileIO = false;

		/// <summary>
		/// Returns the index for all windows levels below this topic.
		/// </summary>
		protected HNIndex[] topicIndex;

		/// <summary>
		/// Returns all bookmarks in this topic.
		/// </summary>
		protected HNBookmark[] topicBookmark;

		/// <summary>
		/// Returns The JavaReader for the topic.
		/// </summary>
		protected HNReader[] topicReader;

		/// <summary>
		/// Returns all Meta informations in this topic.
		/// </summary>
		protected HNMetaData[] topicMetaData;

		/// <summary>
		/// Returns all native files in this topic.
		/// The index is equal with the index of topicFileAttachment
		/// </summary>
		protected HNFileAttachment[] topicFileAttachment;
        
        /// <summary>
        /// Marked NonSerialized so the loaded start file text does not travel with a serialized
        /// topic; it is filled by HNTopicNative from disk.
        /// </summary>
        [NonSerialized]
		protected string nativeStartFileContent = "";

        /// <summary>
        /// Resource file name to decoded text, filled by HNTopicNative; keys are bare file names,
        /// so files with the same name in two subfolders cannot both be held.
        /// </summary>
        [NonSerialized]
		protected StringDictionary nativeResourceContent;
		protected string transformedContent = "";
		protected string originalFile = "";
        /**
         * Properties for fast field access
         */

        /// <summary>
        /// The DOC_UNID of this publication. Is needed for all remaining queries.
        /// </summary>
        public HNString Pub_Unid
        {
            get{ return PUB_UNID; } 
            set{ PUB_UNID = value; }
        }
        /// <summary>
        /// Topic DOC_UNID in HyperWizard for Windows
        /// (Topic ID in HyperWizard for Java).
        /// </summary>
        public HNString Doc_Unid
        {
            get{ return DOC_UNID; } 
            set{ DOC_UNID = value; }
        }
        /// <summary>
        /// The heading for the topic.
        /// </summary>
        public HNString Doc_Heading
        {
            get{ return DOC_HEADING; } 
            set{ DOC_HEADING = value; }
        }
        /// <summary>
        /// The revision heading.
        /// </summary>
        public HNString Doc_Rev_Heading
        {
            get{ return DOC_REV_HEADING; } 
            set{ DOC_REV_HEADING = value; }
        }
        /// <summary>
        /// The topic type of this topic.
        /// <UL>
        ///	 <LI>"S" - Structured topic</LI>
        ///	 <LI>"M" - Mixed topic</LI>
        ///	 <LI>"L" - Link topic</LI>
        ///	 <LI>"P" - Project link topic</LI>
        ///	 <LI>"/" - Virtual topic for queries and manually created folders</LI>
        ///	 <LI>"N" - See NOTE topic (obsolete)</LI>
        /// </UL>
        /// </summary>
        public HNString Topic_Type
        {
            get{ return TOPIC_TYPE; } 
            set{ TOPIC_TYPE = value; }
        }
        /// <summary>
        /// The topic sorter heading for this topic.
        /// Is needed to calculate the view index.
        /// </summary>
        public HNInt32 Doc_Sorter_Heading
        {
            get{ return DOC_SORTER_HEADING; } 
            set{ DOC_SORTER_HEADING = value; }
        }
        /// <summary>
        /// The automatic numbering for this topic.
        /// Only available when "Auto Numbering" is used in HyperWizard.
        /// </summary>
        public HNString Doc_Number
        {
            get{ return DOC_NUMBER; } 
            set{ DOC_NUMBER = value; }
        }
        /// <summary>
        /// The amount of children for this topic.
        /// </summary>
        public HNInt16 Doc_Children
        {
            get{ return DOC_CHILDREN; } 
            set{ DOC_CHILDREN = value; }
        }
        /// <summary>
        /// The nesting level of this topic inside
        /// the publication view.
        /// </summary>
        public HNInt16 Doc_Level
        {
            get{ return DOC_LEVEL; } 
            set{ DOC_LEVEL = value; }
        }
        /// <summary>
        /// The DOC_UNID of the parent topic. This is not
        /// necessarily equivalent with the
        /// level of the topic! When an "X" topic is the ascendant
        /// of another topic, it will get the level
        /// of the next visible parent.
        /// For security reasons you HAVE to know that a topic
        /// might be invisible. Ignore the levels in that case.
        /// </summary>
        public HNString Parent_Doc_Unid
        {
            get{ return PARENT_DOC_UNID; } 
            set{ PARENT_DOC_UNID = value; }
        }
        /// <summary>
        /// Whether the topic has visible content or not.
        /// True if an associated "X" topic exists but can be seen
        /// by the reader in this context, false if not.
        /// </summary>
        public HNBoolean Content
        {
            get{ return CONTENT; } 
            set{ CONTENT = value; }
        }
        /// <summary>
        /// OEM cyphered XML representation of the structured content of
        /// the topic. Only visible if set with "want -app".
        /// </summary>
        public HNString App_Xml
        {
            get
            {
                // An empty APP_XML yields an empty string rather than a read attempt; otherwise
                // the stored value is used as a file path, whatever useFileIO says.
                if((String)APP_XML != "")
                    return (HNString)GetText((String)APP_XML);
                return (HNString)"";
            } 
            set{ APP_XML = value; }
        }
        /// <summary>
        /// XML code of a native file input. Is only returned
        /// if the topic type is set to "N" for native and a native splitter
        /// to Dallemex XML has been used.
        /// </summary>
        public HNString Hnxml
        {
            get
            {
                // With useFileIO the stored value is a file path and the getter returns that
                // file's text; a missing file or empty path gives an empty string.
                if(useFileIO)
                    return (HNString)GetText((String)HNXML);
                return HNXML;
            } 
            set{ HNXML = value; }
        }
        /// <summary>
        /// XSLT transformed content of APP_XML as string.
        /// It is output only with "want -trans." or "want -aboutfile".
        /// </summary>
        public HNString Transformed
        {
            get{ return TRANSFORMED; } 
            set{ TRANSFORMED = value; }
        }
        /// <summary>
        /// The full attachment of the topic, name of the attachment,
        /// as set in source file.
        /// Only available with "set -bin". File attachments of type "N"
        /// for native are always available.
        /// </summary>
        public HNString Attachment_Name
        {
            get{ return ATTACHMENT_NAME; } 
            set{ ATTACHMENT_NAME = value; }
        }
        /// <summary>
        /// The full attachment of the topic, type of the attachment,
        /// as set in source file.
        /// </summary>
        public HNString Attachment_Type
        {
            get{ return ATTACHMENT_TYPE; } 
            set{ ATTACHMENT_TYPE = value; }
        }
        /// <summary>
        /// The full attachment of the topic, content of the attachment,
        /// as set in source file.
        /// Only available with "set -bin". File attachments of type "N"
        /// for native are always available.
        /// </summary>
        public HNBlob Attachment
        {
            get
            {
                // Only native topics with useFileIO read the blob from ATTACHMENT_PATH; GetFile
                // returns null when the path is empty or the file is absent.
                if(useFileIO && this is HNTopicNative)
                    return (HNBlob)GetFile((String)ATTACHMENT_PATH);
                return ATTACHMENT;
            } 
            set{ ATTACHMENT = value; }
        }
        /// <summary>
        /// The full attachment of the topic, path to the attachment,
        /// as set in source file.
        /// Only available with type "N" for native file attachments
        /// or as "- useFileIO 1".
        /// </summary>
        public HNString Attachment_Path
        {
            get{ return ATTACHMENT_PATH; } 
            set{ ATTACHMENT_PATH = value; }
        }
        /// <summary>
        /// The attached search data.
        /// Is only sent if set in the actionquery and not with topic
        /// type "L" or "P".
        /// </summary>
        public HNString Search_Data
        {
            get
            {
                // Same rule as Hnxml: under useFileIO SEARCH_DATA holds a path, and the
                // HNTopicNative constructor stores the raw search file path in that case.
                if(useFileIO)
                    return (HNString)GetText((String)SEARCH_DATA);
                return SEARCH_DATA;
            } 
            set{ SEARCH_DATA = value; }
        }
        /// <summary>
        /// The attached Meta search data.
        /// Is only sent if set in the actionquery and not with topic
        /// type "L" or "P".
        /// </summary>
        public HNString Meta_Search_Data
        {
            get{ return META_SEARCH_DATA; } 
            set{ META_SEARCH_DATA = value; }
        }
        /// <summary>
        /// If true the last managed attachment file is used as content data
        /// instead of the directly given content and the full path to
        /// the attachment is returned within the according return table
        /// for attachments.
        ///
        /// If the value does not get set all content data will
        /// be returned as special DIME attachment with reference
        /// in the parameter Attachment.
        /// </summary>
        public bool UseFileIO
        {
            get{ return useFileIO; }
            set{ useFileIO = value; }
        }
		public string OriginalFile
		{
			get
			{
				return originalFile;
			}
		}
        		/// <summary>
		/// Returns the index for all windows levels below this topic.
		/// </summary>
		public HNIndex[] Index
		{
			get
			{
				return topicIndex;
			}

		}

		/// <summary>
		/// Returns all bookmarks in this topic.
		/// </summary>
		public HNBookmark[] Bookmark
		{
			get
			{
				return topicBookmark;
			}

		}

		/// <summary>
		/// Returns The JavaReader for the topic.
		/// </summary>
		public HNReader[] Reader
		{
			get
			{
				return topicReader;
			}
		}

		/// <summary>
		/// Returns all Meta informations in this topic.
		/// </summary>
		public HNMetaData[] MetaData
		{
			get
			{
				return topicMetaData;
			}
		}

		/// <summary>
		/// Returns all native files in this topic.
		/// The index is equal with the index of topicFileAttachment
		/// </summary>
		public HNFileAttachment[] FileAttachment
		{
			get
			{
				return topicFileAttachment;
			}
		}
		public HNTopic() {
		}
		/// <summary>
		/// Copy contstructor
		/// </summary>
		/// <param name="topic">The copied src topic object</param>
		public HNTopic(HNTopic topic) {
			// Shallow copy: the HN wrappers, arrays and the resource dictionary are shared with
			// the source topic, so changing one through its members is seen by both.
			this.PUB_UNID = topic.PUB_UNID;
			this.DOC_UNID = topic.DOC_UNID;
			this.DOC_HEADING = topic.DOC_HEADING;
			this.DOC_REV_HEADING = topic.DOC_REV_HEADING;
			this.TOPIC_TYPE = topic.TOPIC_TYPE;
			this.DOC_SORTER_HEADING = topic.DOC_SORTER_HEADING;
			this.DOC_NUMBER = topic.DOC_NUMBER;
			this.DOC_CHILDREN = topic.DOC_CHILDREN;
			this.DOC_LEVEL = topic.DOC_LEVEL;
			this.PARENT_DOC_UNID = topic.PARENT_DOC_UNID;
			this.CONTENT = topic.CONTENT;
			this.APP_XML = topic.APP_XML;
			this.HNXML = topic.HNXML;
			this.TRANSFORMED = topic.TRANSFORMED;
			this.ATTACHMENT_NAME = topic.ATTACHMENT_NAME;
			this.ATTACHMENT_TYPE = topic.ATTACHMENT_TYPE;
			this.ATTACHMENT_PATH = topic.ATTACHMENT_PATH;
			this.ATTACHMENT = topic.ATTACHMENT;
			this.SEARCH_DATA = topic.SEARCH_DATA;
			this.META_SEARCH_DATA = topic.META_SEARCH_DATA;

			this.nativeStartFileContent = topic.nativeStartFileContent;
			this.nativeResourceContent = topic.nativeResourceContent;
			this.transformedContent = topic.transformedContent;
			this.originalFile = topic.originalFile;

			this.topicIndex = topic.topicIndex;
			this.topicBookmark = topic.topicBookmark;
			this.topicReader = topic.topicReader;
			this.topicMetaData = topic.topicMetaData;
			this.topicFileAttachment = topic.topicFileAttachment;
			this.useFileIO = topic.useFileIO;
		}
		/// <summary>
		/// Reads a whole file as bytes; returns null for an empty path or a missing file.
		/// </summary>
		protected byte[] GetFile(String filepath) {
			byte[] bytes = null;

			if(filepath == "")
				return null;
			if(!File.Exists(filepath))
				return null;
			FileStream fs = null;
			try
			{
				// The File.Exists check comes first, so OpenOrCreate only opens the file and does
				// not create one here.
				fs = new FileStream(filepath, FileMode.OpenOrCreate, FileAccess.Read);
				bytes = new byte[fs.Length];
				// The length is narrowed to int, so files of 2 GB or more throw an
				// OverflowException in the conversion.
				fs.Read(bytes, 0, Convert.ToInt32(fs.Length));
			} 
			finally
			{
				if (fs != null)
					fs.Close();
			}
			return bytes;
		}

		/// <summary>
		/// Reads a text file, trusting a byte order mark first and falling back to the system ANSI
		/// code page. If the file declares UTF-8 in an HTML meta tag, it is read again as UTF-8. An
		/// empty path or missing file gives an empty string.
		/// </summary>
		protected String GetText(String filepath) {
			string content = "";

			if(filepath == "")
				return "";
			if(!File.Exists(filepath))
				return "";
			String ext = Path.GetExtension(filepath).ToLower();
			// Encoding.Default is the ANSI code page on .NET Framework; the true argument lets a
			// byte order mark override it.
			Encoding encoding = Encoding.Default;
			using(var reader = new StreamReader(new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete), encoding, true)) {
				// CurrentEncoding is read after construction but before ReadToEnd, so it still
				// reports the fallback rather than a BOM-detected encoding.
				encoding = reader.CurrentEncoding;
				content = reader.ReadToEnd();
			}
			if(encoding != Encoding.UTF8 && !string.IsNullOrEmpty(content))
			{
				// Quoting the unquoted attribute lets the single case-insensitive search below
				// also match pages that write http-equiv=Content-Type without quotes.
				if(content.IndexOf("<meta http-equiv=Content-Type ") > -1) {
					content = content.Replace("<meta http-equiv=Content-Type ", @"<meta http-equiv=""Content-Type"" ");
				}
				// The match is literal: one space after the semicolon, lowercase after ToLower,
				// attributes in this order. Any other spelling keeps the ANSI result.
				if(content.ToLower().IndexOf(@"<meta http-equiv=""content-type"" content=""text/html; charset=utf-8""") > -1) {
					// The second reader uses StreamReader's default encoding, UTF-8, so the meta
					// tag decides the decoding when no BOM is present.
					using(var reader = new StreamReader(new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
					{
						encoding = Encoding.UTF8;
						content = reader.ReadToEnd();
					}
				}
			}
			return content;
		}

		/// <summary>
		/// Uses the same detection as GetText(string) but returns only the chosen encoding. Unlike
		/// GetText, it throws if the path is empty or the file is missing.
		/// </summary>
		protected Encoding GetTextEncoding(string filepath) {
			Encoding encoding = Encoding.Default;
			string content = null;
			using(var reader = new StreamReader(new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete), encoding, true)) {
				content = reader.ReadToEnd();
				encoding = reader.CurrentEncoding;
			}
			if(encoding != Encoding.UTF8 && !string.IsNullOrEmpty(content))
			{
				if(content.IndexOf("<meta http-equiv=Content-Type ") > -1) {
					content = content.Replace("<meta http-equiv=Content-Type ", @"<meta http-equiv=""Content-Type"" ");
				}
				if(content.ToLower().IndexOf(@"<meta http-equiv=""content-type"" content=""text/html; charset=utf-8""") > -1) {
					encoding = Encoding.UTF8;
				}
			}
			return encoding;
		}
		/// <summary>
		/// Reads with the given encoding; a byte order mark in the file can still override it. An
		/// empty path or missing file gives an empty string.
		/// </summary>
		protected String GetText(String filepath, Encoding encoding) {
			string content = "";

			if(filepath == "")
				return "";
			if(!File.Exists(filepath))
				return "";
			StreamReader sr = null;
			try
			{
				sr = new StreamReader(File.OpenRead(filepath), encoding);
				content = sr.ReadToEnd();
			} 
			finally
			{
				if (sr != null)
					sr.Close();
			}
			return content;
		}
    }
}
