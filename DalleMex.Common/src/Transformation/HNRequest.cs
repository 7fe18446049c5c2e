/*
 * Holds one transformation request: a token, request type and status, the input file path with
 * name parts derived from it, an HNDocument of publication fields, and the formats, publication
 * info, link info, metadata, readers, schema and extended properties that go with it.
 * SerializeToXml turns this state into a Request XML document, and two DeserializeFromXml
 * overloads rebuild it: one reads strictly from a single document, the other merges the request
 * node over an optional default node. Serialize and Deserialize keep that XML as hnRequest.xml in
 * a folder while holding a named mutex, and each load or save records a hash of the XML so IsDirty
 * can detect later changes. Loading also copies key fields into log4net thread context properties,
 * which Dispose removes. ToString(format) and FormatText expand {request...}, {date}, {guid} and
 * {path...} placeholders in template strings.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Data.SqlClient;
using System.Threading;
using System.Collections.Specialized;
using System.Collections.Generic;

using log4net;

using DalleMex.Schema.Model;

namespace DalleMex.Common.Transformation
{
	/// <summary>
	/// Represents a dallemex transformation request.
	/// </summary>
	public class HNRequest : IDisposable
	{
		#region logger   ========================================================
		/// <summary>
		/// Shared logger named after the declaring type, which is found through reflection when the
		/// type is initialized. Serialization and load failures in this class are reported through
		/// it together with the step that was running.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		#endregion      ========================================================

		/// <summary>
		/// File name that will be used for serializition and deserialization.
		/// </summary>
		public const string SerializedRequestFileName = "hnRequest.xml";

		/// <summary>
		/// Hash of the serialized XML text, taken at the last load or Serialize call; IsDirty
		/// compares against it. It is 0 for a request built by a constructor, so such a request
		/// reads as dirty unless its XML text happens to hash to 0.
		/// </summary>
		private int dirtyHash;
		private bool isNew = true;	// flag to indicate if the request is implicitly created (empty request for a file)
									// or loaded from serialized state

		protected string token = Guid.NewGuid().ToString("n");
		/// <summary>
		/// The merging DeserializeFromXml falls back to this same "Default" when no RequestType
		/// attribute is present. The XmlDocument overload instead needs the attribute to exist.
		/// </summary>
		protected string requestType = "Default";
		protected string requestStatus = "";
		public HNRequest.HNDocument Document;		// main document
		public HNFormatCollection Formats;			// formats for the transformation

		public List<HNPubInfo> PubInfoList;			// publication info
		public List<HNPubLinkInfo> PubLinkInfoList;	// publication link info
		
		public NameValueCollection GlobalMetaData;  // collection of name/value pairs
		public List<HNMetaData> PublicationMetaData;    // collection of MetaData objects (name/value/type/format/namespace)
		public List<HNMetaDataMapping> TopicMetaDataMapping;    // collection of topic type/XPath mappings

		/// <summary>
		/// Known TransformationType values. Default is the empty string, which matches the initial
		/// value of TransformationType, so an untouched request counts as a default transformation.
		/// SerializeToXml also writes a null TransformationType as this empty string.
		/// </summary>
		public class TransformationTypes
		{
			public const string Default = "";
			public const string ConversionOnly = @"ConversionOnly";
		}

		/// <summary>
		/// Set to the time the object is built; both deserializers replace it from the
		/// TransformationDate attribute. This request-level date, not Document.TransformationDate,
		/// is the one InitializeLogProperties and the {request.TransformationDate} placeholder use.
		/// </summary>
		public HNDateTime TransformationDate = new HNDateTime(DateTime.Now); 
		public string TransformationType = "";


		/// <summary>
		/// Serialized as one text joined with ';' and split on ';' again when loaded, so a name
		/// that itself contains ';' comes back as two entries.
		/// </summary>
		public StringCollection Readers;	// user/group names that can read the transformation output

		/// <summary>
		/// Written only when set, as CDATA holding its ToXmlString output. The merging loader takes
		/// the request's schema and falls back to the default node's when none was loaded.
		/// </summary>
		public HNSchema Schema;	// Publication Schema
		
		#region   hidden properties   ========================================
		/// <summary>
		/// False only for requests produced by a DeserializeFromXml overload. The constructors, the
		/// copy constructor, and Deserialize on a folder without hnRequest.xml all give true.
		/// </summary>
		public bool IsNew
		{
			get
			{
				return isNew;
			}
		}
		/// <summary>
		/// Re-serializes the whole request on each read and compares the hash of its XML text with
		/// dirtyHash. Only what SerializeToXml writes counts: changing Priority, the blob fields or
		/// the cached file name parts leaves the result unchanged.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				return dirtyHash != SerializeToXml().OuterXml.GetHashCode();
			}
		}
		/// <summary>
		/// Holds 32 lowercase hex digits of a new Guid without dashes, unless a constructor or
		/// deserializer supplies another value. It is the first attribute written to the XML and
		/// one of the log4net context properties.
		/// </summary>
		public string Token
		{
			get
			{
				return token;
			}
		}
		#endregion        ========================================================
		#region request properties   ========================================

		/// <summary> Request type. Clients can create and pass
		/// their own types.
		/// </summary>
		public string RequestType
		{
			get { return requestType; }
			set { requestType = value; }
		}
		/// <summary> Request status. Can be customized
		/// by clients to further refine their own states.
		/// </summary>
		public string RequestStatus
		{
			get { return requestStatus; }
			set { requestStatus = value; }
		}


		#region XSLTransformationProvider requirements
		/// <summary>
		/// Builds a new list of the PubInfoList entries whose FormatName compares equal to
		/// formatName with ==, keeping list order. The list is empty when nothing matches.
		/// </summary>
		public List<HNPubInfo> PubInfoListForFormat(string formatName)
		{
			List<HNPubInfo> pubInfoForFormat = new List<HNPubInfo>();

			for (int i = 0, iLimit = PubInfoList.Count; i < iLimit; i++)
			{
				if (PubInfoList[i].FormatName == formatName)
				{
					pubInfoForFormat.Add(PubInfoList[i]);
				}
			}
			return pubInfoForFormat;
		}
		#endregion
        #endregion        ========================================================
        #region file properties   ========================================

        /// <summary>
        /// Not written by SerializeToXml and not copied by the copy constructor, so it is lost
        /// across a save and load and does not affect IsDirty.
        /// </summary>
        private HNRequestPriority priority;
		public HNRequestPriority Priority
		{
			get { return priority; }
			set { priority = value; }
		}

		private string filePath;
		/// <summary> The full pathspec of the input file.
		/// This is set upon instantiatation and must be provided.
		/// </summary>
		public string FilePath
		{
			get { return filePath; }
			// Also stores the bare file name in Document.SourceFileName, so Document must exist
			// before this setter runs. Example: "C:\in\Report.XML" gives SourceFileName
			// "Report.XML". The cached name parts below are not cleared here, so values already
			// read keep describing the earlier path.
			set
			{
				filePath = value;
				Document.SourceFileName = (HNString)Path.GetFileName(filePath);
			}
		}

		private string fileName;
		/// <summary>
		/// Computed from FilePath on first read and then cached; an empty result is recomputed on
		/// every read. With FilePath "C:\in\Report.XML", the properties below give FileName
		/// "Report.XML", FileNameWithoutExtension "Report", FileExtension ".xml",
		/// FileExtensionWithoutDot "xml", FolderPath "C:\in" and FolderName "in".
		/// </summary>
		public string FileName
		{
			get
			{
				if (string.IsNullOrEmpty(fileName))
				{
					fileName = Path.GetFileName(FilePath);
				}
				return fileName;
			}
		}
		private string fileNameWithoutExtension;
		public string FileNameWithoutExtension
		{
			get
			{
				if (string.IsNullOrEmpty(fileNameWithoutExtension))
				{
					fileNameWithoutExtension = Path.GetFileNameWithoutExtension(FilePath);
				}
				return fileNameWithoutExtension;
			}
		}
		private string fileExtension;
		public string FileExtension
		{
			get
			{
				if (string.IsNullOrEmpty(fileExtension))
				{
					// Lowercased and keeps the leading dot. A path without an extension yields "",
					// which is recomputed on every read.
					fileExtension = Path.GetExtension(FilePath).ToLower();
				}
				return fileExtension;
			}
		}
		private string fileExtensionWithoutDot;
		public string FileExtensionWithoutDot
		{
			get
			{
				if (string.IsNullOrEmpty(fileExtensionWithoutDot))
				{
					// Same extension with the dot trimmed off and lowercased, so ".XML" becomes
					// "xml".
					fileExtensionWithoutDot = Path.GetExtension(FilePath).TrimStart(new char[] { '.' }).ToLower();
				}
				return fileExtensionWithoutDot;
			}
		}
		private string folderPath;
		public string FolderPath
		{
			get
			{
				if (string.IsNullOrEmpty(folderPath))
				{
					folderPath = Path.GetDirectoryName(FilePath);
				}
				return folderPath;
			}
		}
		private string folderName;
		public string FolderName
		{
			get
			{
				if (string.IsNullOrEmpty(folderName))
				{
					// Last segment of the directory part: the file's directory is passed back
					// through GetFileName, so "C:\in\sub\a.xml" gives "sub".
					folderName = Path.GetFileName( Path.GetDirectoryName(FilePath) );
				}
				return folderName;
			}
		}
		private string processingInstruction;
		/// <summary>
		/// Reads the first processing instruction of the input file on first use and caches it as
		/// name, a space, and value; for &lt;?xml-stylesheet href="a.xsl"?&gt; it gives
		/// xml-stylesheet href="a.xsl". It stays null when the path is empty, the file is missing,
		/// holds none or cannot be read, and the file is then read again on the next access.
		/// </summary>
		public string ProcessingInstruction
		{
			get
			{
				if( string.IsNullOrEmpty(processingInstruction) )
				{
					if( !string.IsNullOrEmpty(filePath) && File.Exists(filePath) )
					{
						// read the request processing instruction
						try
						{
							// The share flags let other handles keep reading, writing or deleting
							// the file while it is scanned.
							using( FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete) )
							{
								XmlTextReader r = new XmlTextReader(fs);
								// With no resolver, external resources named by the file, such as
								// a DTD, are not fetched while reading.
								r.XmlResolver = null;
								while(r.Read())
								{
									// The XML declaration is reported as XmlDeclaration, not
									// ProcessingInstruction, so it is skipped and the first real
									// processing instruction is taken. The loop stops there
									// without reading the rest of the file.
									if( r.NodeType == XmlNodeType.ProcessingInstruction )
									{
										processingInstruction = r.Name + " " + r.Value;
										break;
									}
								}
							}
						}
						catch { /*do nothing*/ }
					}
				}
				return processingInstruction;
			}
		}

		#endregion        ========================================================
        #region custom properties   ========================================

		/// <summary>
		/// Written by SerializeToXml as Entry elements but read back only by the XmlDocument
		/// overload of DeserializeFromXml. The copy constructor gives the new request an empty
		/// collection.
		/// </summary>
		private NameValueCollection extendedProperties; // collection of name/value pairs that store user defined properties
		public NameValueCollection ExtendedProperties
		{
			get { return extendedProperties; }
			set { extendedProperties = value; }
		}

        #endregion       ========================================================

        #region  Constructors  ========================================
        /// <summary>
        /// Creates an empty instance of every collection field and a fresh Document with its
        /// defaults. Schema stays null, FilePath is unset, and the token comes from its field
        /// initializer.
        /// </summary>
        public HNRequest()
		{
			Document = new HNDocument();
			Formats = new HNFormatCollection();
			PubInfoList = new List<HNPubInfo>();
			PubLinkInfoList = new List<HNPubLinkInfo>();
			GlobalMetaData = new NameValueCollection();
			PublicationMetaData = new List<HNMetaData>();
			TopicMetaDataMapping = new List<HNMetaDataMapping>();
			Readers = new StringCollection();
			ExtendedProperties = new NameValueCollection();
		}

		/// <summary>
		/// Same as the parameterless constructor but keeps a given token; a null or empty token
		/// leaves the newly generated one in place.
		/// </summary>
		public HNRequest(string token)
		{
			if (!string.IsNullOrEmpty(token))	// restore the request token
			{
				this.token = token;
			}
			Document = new HNDocument();
			Formats = new HNFormatCollection();
			PubInfoList = new List<HNPubInfo>();
			PubLinkInfoList = new List<HNPubLinkInfo>();
			GlobalMetaData = new NameValueCollection();
			PublicationMetaData = new List<HNMetaData>();
			TopicMetaDataMapping = new List<HNMetaDataMapping>();
			Readers = new StringCollection();
			ExtendedProperties = new NameValueCollection();
		}

		/// <summary>
		/// Copies the scalar values and cached file name parts, but assigns the same Document,
		/// Formats, lists, metadata collections, Readers and Schema objects, so changes made
		/// through either request show in the other. ExtendedProperties starts empty. Priority, the
		/// cached processing instruction and the dirty hash are not carried over, and IsNew stays
		/// true.
		/// </summary>
		public HNRequest(HNRequest request)
		{
			token = request.Token;
			requestType = request.requestType;
			requestStatus = request.requestStatus;
			TransformationDate = request.TransformationDate;
			TransformationType = request.TransformationType;

			filePath = request.filePath;
			fileName = request.fileName;
			fileNameWithoutExtension = request.fileNameWithoutExtension;
			fileExtension = request.fileExtension;
			fileExtensionWithoutDot = request.fileExtensionWithoutDot;
			folderPath = request.folderPath;
			folderName = request.folderName;

			Document = request.Document;

			Formats = request.Formats;

			PubInfoList = request.PubInfoList;
			PubLinkInfoList = request.PubLinkInfoList;

			GlobalMetaData = request.GlobalMetaData;
			PublicationMetaData = request.PublicationMetaData;
			TopicMetaDataMapping = request.TopicMetaDataMapping;

			Readers = request.Readers;
			Schema = request.Schema;

			ExtendedProperties = new NameValueCollection();
		}
		#endregion ========================================

		#region IDisposable Members ========================================
		/// <summary>
		/// Only clears the log4net thread context properties; Document and the collections are left
		/// as they are. Those properties belong to the calling thread, so the clearing affects only
		/// the thread that runs Dispose.
		/// </summary>
		public virtual void Dispose()
		{
			DisposeLogProperties();
		}
		#endregion ========================================

		#region serialization

		/// <summary> Save the request to an XML document.
		///	</summary>
		public XmlDocument SerializeToXml()
		{
			// Names the section being written, so the error log shows where serialization stopped.
			string step = null;

			try
			{
				StringBuilder sb = new StringBuilder();
				// Writes into a StringBuilder through a StringWriter. No Formatting is set, so the
				// text is produced without indentation.
				XmlTextWriter writer = new XmlTextWriter( new StringWriter(sb) );
				writer.WriteStartDocument();
				writer.WriteStartElement("Request");
				{
					step = "Saving request attributes";
					writer.WriteAttributeString("Token", Token);
					writer.WriteAttributeString("RequestType", RequestType);
					writer.WriteAttributeString("RequestStatus", RequestStatus);
					writer.WriteAttributeString("TransformationDate", TransformationDate.XmlValue);
					// A null TransformationType is written as an empty attribute, the same value
					// as TransformationTypes.Default.
					writer.WriteAttributeString("TransformationType", string.IsNullOrEmpty(TransformationType) ? "" : TransformationType);
					writer.WriteAttributeString("FilePath", FilePath);

					step = "Saving request document";
					writer.WriteStartElement("Document");
					{
						writer.WriteAttributeString("DocId", Document.DocId.XmlValue);
						writer.WriteAttributeString("Effective", Document.Effective.XmlValue);
						writer.WriteAttributeString("Audience", Document.Audience.XmlValue);
						writer.WriteAttributeString("PubAction", Document.PubAction.XmlValue);
						writer.WriteAttributeString("QueueDate", Document.QueueDate.XmlValue);
						writer.WriteAttributeString("TransformationDate", Document.TransformationDate.XmlValue);
						writer.WriteAttributeString("Status", Document.Status.XmlValue);
						writer.WriteAttributeString("KtServer", Document.KtServer.XmlValue);
						writer.WriteAttributeString("RetryFailed", Document.RetryFailed.XmlValue);
						writer.WriteAttributeString("PubId", Document.PubId.XmlValue);
						writer.WriteAttributeString("DocType", Document.DocType.XmlValue);
						writer.WriteAttributeString("PubTitle", Document.PubTitle.XmlValue);
						writer.WriteAttributeString("Version", Document.Version.XmlValue);
						writer.WriteAttributeString("FolderId", Document.FolderId.XmlValue);
						writer.WriteAttributeString("PubCategory", Document.PubCategory.XmlValue);
						writer.WriteAttributeString("DocumentTitle", Document.DocumentTitle.XmlValue);
						writer.WriteAttributeString("DisplayVersion", Document.DisplayVersion.XmlValue);
						writer.WriteAttributeString("FolderPath", Document.FolderPath.XmlValue);
						writer.WriteAttributeString("Language", Document.Language.XmlValue);
						writer.WriteAttributeString("RequestPublicationDate", Document.RequestPublicationDate.XmlValue);
						writer.WriteAttributeString("RequestEffectiveDate", Document.RequestEffectiveDate.XmlValue);
						writer.WriteAttributeString("RequestExpirationDate", Document.RequestExpirationDate.XmlValue);
						writer.WriteAttributeString("Dms", Document.Dms.XmlValue);
						writer.WriteAttributeString("ReferenceDms", Document.ReferenceDms.XmlValue);
						writer.WriteAttributeString("PubDatabaseProd", Document.PubDatabaseProd.XmlValue);
						writer.WriteAttributeString("UrlTargetProd", Document.UrlTargetProd.XmlValue);
						writer.WriteAttributeString("SchemaName", Document.SchemaName.XmlValue);
						writer.WriteAttributeString("NotificationEmailApp", Document.NotificationEmailApp.XmlValue);
						writer.WriteAttributeString("NotificationEmailProd", Document.NotificationEmailProd.XmlValue);
						writer.WriteAttributeString("LastModDate", Document.LastModDate.XmlValue);
						writer.WriteAttributeString("LastModBy", Document.LastModBy.XmlValue);
						writer.WriteAttributeString("LastApprovalDate", Document.LastApprovalDate.XmlValue);
						writer.WriteAttributeString("LastApprover", Document.LastApprover.XmlValue);
						writer.WriteAttributeString("EffectiveAP", Document.EffectiveAP.XmlValue);
						writer.WriteAttributeString("StatusAP", Document.StatusAP.XmlValue);
						writer.WriteAttributeString("SourceFileName", Document.SourceFileName.XmlValue);
						writer.WriteAttributeString("Custom1", Document.Custom1.XmlValue);
						writer.WriteAttributeString("Custom2", Document.Custom2.XmlValue);
						writer.WriteAttributeString("Custom3", Document.Custom3.XmlValue);
						writer.WriteAttributeString("Custom4", Document.Custom4.XmlValue);
						writer.WriteAttributeString("Custom5", Document.Custom5.XmlValue);
						writer.WriteAttributeString("Custom6", Document.Custom6.XmlValue);
						writer.WriteAttributeString("Custom7", Document.Custom7.XmlValue);
						writer.WriteAttributeString("CustomDate", Document.CustomDate.XmlValue);
						writer.WriteAttributeString("VtmData", Document.VtmData.XmlValue);
						writer.WriteAttributeString("Transformer", Document.Transformer.XmlValue);
						writer.WriteAttributeString("EffectiveVersionManagement", Document.EffectiveVersionManagement.XmlValue);
						writer.WriteAttributeString("EffectiveVersionRetention", Document.EffectiveVersionRetention.XmlValue);
						writer.WriteAttributeString("NonEffectiveVersionRetention", Document.NonEffectiveVersionRetention.XmlValue);
						writer.WriteAttributeString("PublicationReaders", Document.PublicationReaders.XmlValue);
                        writer.WriteAttributeString("PreviousPubInfoDocId", Document.PreviousPubInfoDocId.XmlValue);
                        writer.WriteAttributeString("PreviousEffectiveDocId", Document.PreviousEffectiveDocId.XmlValue);

						// Comment, SearchData and XmlSource go into CDATA sections. XmlTextWriter
						// rejects text containing "]]>", which sends control to the catch below
						// and makes the method return null.
						writer.WriteStartElement("Comment");
						{
							writer.WriteCData(Document.Comment.XmlValue);
						}
						writer.WriteEndElement(); // Comment

						writer.WriteStartElement("SearchData");
						{
							writer.WriteCData(Document.SearchData.XmlValue);
						}
						writer.WriteEndElement(); // SearchData

						writer.WriteStartElement("XmlSource");
						{
							writer.WriteCData(Document.XmlSource.XmlValue);
						}
						writer.WriteEndElement(); // XmlSource
					}
					writer.WriteEndElement(); // Document

					step = "Saving request formats";
					writer.WriteStartElement("Formats");
					{
						// Each item writes its own element through WriteXml. The loaders read them
						// back from Formats/Format, PubInfoList/PubInfo,
						// PubLinkInfoList/PubLinkInfo and PublicationMetaData/TopicInfo, so those
						// element names have to match what WriteXml produces.
						for (int i = 0, iLimit = Formats.Count; i < iLimit; i++)
						{
							Formats[i].WriteXml(writer);
						}
					}
					writer.WriteEndElement(); // Formats


					step = "Saving request pub info";
					writer.WriteStartElement("PubInfoList");
					{
						for (int i = 0, iLimit = PubInfoList.Count; i < iLimit; i++)
						{
							PubInfoList[i].WriteXml(writer);
						}
					}
					writer.WriteEndElement(); // PubInfoList


					step = "Saving request publication link info";
					writer.WriteStartElement("PubLinkInfoList");
					{
						for (int i = 0, iLimit = PubLinkInfoList.Count; i < iLimit; i++)
						{
							PubLinkInfoList[i].WriteXml(writer);
						}
					}
					writer.WriteEndElement(); // PubLinkInfoList


					step = "Saving request global metadata";
					writer.WriteStartElement("GlobalMetaData");
					{
						// Writes one MetaData element per distinct key. A NameValueCollection that
						// holds two values for one key returns them joined by a comma, so key "a"
						// added with "1" and "2" is written as a single element with text "1,2"
						// and reloads as the single value "1,2".
						for (int i = 0, iLimit = GlobalMetaData.Count; i < iLimit; i++)
						{
							writer.WriteStartElement("MetaData");
							{
								writer.WriteAttributeString("name", GlobalMetaData.GetKey(i));
								writer.WriteString(GlobalMetaData[i]);
							}
							writer.WriteEndElement(); // MetaData
						}
					}
					writer.WriteEndElement(); // GlobalMetaData


					step = "Saving request publication metadata";
					writer.WriteStartElement("PublicationMetaData");
					{
						for (int i = 0, iLimit = PublicationMetaData.Count; i < iLimit; i++)
						{
							PublicationMetaData[i].WriteXml(writer);
						}
					}
					writer.WriteEndElement(); // PublicationMetaData


					step = "Saving request topic metadata mapping";
					writer.WriteStartElement("TopicMetaDataMapping");
					{
						// The mappings are written raw, without escaping, so ToXmlString must
						// return well-formed XML or the LoadXml call below fails. The indent
						// string is built from the writer's IndentChar and Indentation, which by
						// default is a space repeated twice.
						string indentString = new string(writer.IndentChar, writer.Indentation);
						for( int i = 0, iLimit = TopicMetaDataMapping.Count; i < iLimit; i++ )
						{
							writer.WriteRaw(TopicMetaDataMapping[i].ToXmlString(indentString));
						}
					}
					writer.WriteEndElement(); // TopicMetaDataMapping


					step = "Saving request readers";
					writer.WriteStartElement("Readers");
					{
						// Names are joined with ';' and no separator follows the last one, so
						// ["a", "b"] is written as "a;b" and an empty collection as an empty
						// element.
						for (int i = 0, iLimit = Readers.Count; i < iLimit; i++)
						{
							if (i > 0)
							{
								writer.WriteString(";");
							}
							writer.WriteString(Readers[i]);
						}
					}
					writer.WriteEndElement(); // Readers

					// With no schema, the element is left out entirely rather than written empty.
					if( Schema != null )
					{
						step = "Saving request schema";
						writer.WriteStartElement("Schema");
						{
							writer.WriteCData(Schema.ToXmlString());
						}
						writer.WriteEndElement(); // Schema
					}

					step = "Saving request extended properties";
					writer.WriteStartElement("ExtendedProperties");
					{
						for (int i = 0, iLimit = ExtendedProperties.Count; i < iLimit; i++)
						{
							writer.WriteStartElement("Entry");
							{
								writer.WriteAttributeString("name", ExtendedProperties.GetKey(i));
								writer.WriteString(ExtendedProperties[i]);
							}
							writer.WriteEndElement(); // Entry
						}
					}
					writer.WriteEndElement(); // ExtendedProperties
				} // Request
				writer.WriteEndElement();

				step = "Saving request xml file";
				// After the writer is closed, the text is parsed again into an XmlDocument. This
				// also checks that the raw and CDATA parts form well-formed XML; a parse error
				// lands in the catch below.
				writer.Flush();
				writer.Close();

				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(sb.ToString());
				return xmlDoc;
			}
			catch (Exception exc)
			{
				// On failure the method returns null instead of throwing, after logging the step
				// it had reached.
				log.ErrorFormat("Failed to serialize request to xml [{0}] [{1}]", step, exc.Message);
				return null;
			}
		}


		/// <summary>
		/// Returns the request's attribute when present, else the default node's, which may also be
		/// null. The HN typed constructors below receive this attribute object itself.
		/// </summary>
		static XmlAttribute getAttribute(XmlAttribute requestAttribute, XmlAttribute defaultAttribute)
		{
			if( requestAttribute == null )
			{
				return defaultAttribute;
			}
			else
			{
				return requestAttribute;
			}
		}

		/// <summary>
		/// Three-level fallback for string values: the request attribute, then the default
		/// attribute, then defaultValue. A present but empty request attribute still wins and gives
		/// "", because only null attributes are skipped.
		/// </summary>
		static string getAttributeValue(XmlAttribute requestAttribute, XmlAttribute defaultAttribute, string defaultValue)
		{
			if( requestAttribute != null )
			{
				return requestAttribute.Value;
			}
			if( defaultAttribute != null )
			{
				return defaultAttribute.Value;
			}
			return defaultValue;
		}


		/// <summary>
		/// Builds a request from a Request element and fills gaps from an optional default element
		/// of the same shape. Attributes and the Comment, SearchData and XmlSource texts come from
		/// the request first and the default second. Formats, publication info, publication
		/// metadata and readers combine both nodes, while link info, global metadata and topic
		/// mappings come from the request only, and ExtendedProperties are not read. Returns null
		/// after logging when anything throws, for example when the Document element is missing.
		/// </summary>
		public static HNRequest DeserializeFromXml(XmlNode requestNode, XmlNode defaultNode)
		{
			string step = null;

			try
			{
				HNRequest request = new HNRequest();
				// Marks the request as loaded rather than implicitly created, which is what IsNew
				// reports.
				request.isNew = false;

				// request attributes
				step = "Loading request attributes";
				// A missing Token gets a new one through the fallback value, and the check below
				// also replaces a token that is present but empty.
				request.token = getAttributeValue(requestNode.Attributes["Token"], null, Guid.NewGuid().ToString("n"));
				if( string.IsNullOrEmpty(request.token) )
				{
					request.token = Guid.NewGuid().ToString("n");
				}
				request.RequestType = getAttributeValue(requestNode.Attributes["RequestType"], null, "Default");
				request.RequestStatus = requestNode.Attributes["RequestStatus"] == null ? "" : requestNode.Attributes["RequestStatus"].Value;
				request.TransformationDate = new HNDateTime(requestNode.Attributes["TransformationDate"], DateTime.Now);
				request.TransformationType = requestNode.Attributes["TransformationType"] == null ? "" : requestNode.Attributes["TransformationType"].Value;
				// Set before the Document attributes, so a SourceFileName attribute loaded later
				// overrides the name this setter derives from FilePath. A missing attribute sets a
				// null path.
				request.FilePath = getAttributeValue(requestNode.Attributes["FilePath"], null, null);

				step = "Loading request document";
				XmlNode documentNode = requestNode.SelectSingleNode("Document");
				// With no default node, the request's own Document serves as its default, so each
				// lookup below falls through to the literal defaults.
				XmlNode defaultDocumentNode = defaultNode != null ? defaultNode.SelectSingleNode("Document") : documentNode;

				// When neither node has a DocId, it gets the hex form of a new Guid's hash code,
				// the same way HNDocument's own initializer does.
				request.Document.DocId = new HNString(getAttributeValue(documentNode.Attributes["DocId"], defaultDocumentNode.Attributes["DocId"], Guid.NewGuid().GetHashCode().ToString("x")));
				// The typed values (HNBoolean, HNDateTime, HNInt16, HNInt64) are given the chosen
				// attribute object, possibly null. The QueueDate and TransformationDate calls also
				// pass DateTime.Now.
				request.Document.Effective = new HNBoolean(getAttribute(documentNode.Attributes["Effective"], defaultDocumentNode.Attributes["Effective"]));
				request.Document.Audience = new HNString(getAttributeValue(documentNode.Attributes["Audience"], defaultDocumentNode.Attributes["Audience"], "Production"));
				request.Document.PubAction = new HNString(getAttributeValue(documentNode.Attributes["PubAction"], defaultDocumentNode.Attributes["PubAction"], "Publish"));
				request.Document.QueueDate = new HNDateTime(getAttribute(documentNode.Attributes["QueueDate"], defaultDocumentNode.Attributes["QueueDate"]), DateTime.Now);
				request.Document.TransformationDate = new HNDateTime(getAttribute(documentNode.Attributes["TransformationDate"], defaultDocumentNode.Attributes["TransformationDate"]), DateTime.Now);
				request.Document.Status = new HNString(getAttributeValue(documentNode.Attributes["Status"], defaultDocumentNode.Attributes["Status"], null));
				request.Document.KtServer = new HNString(getAttributeValue(documentNode.Attributes["KtServer"], defaultDocumentNode.Attributes["KtServer"], null));
				request.Document.RetryFailed = new HNInt16(getAttribute(documentNode.Attributes["RetryFailed"], defaultDocumentNode.Attributes["RetryFailed"]));
				request.Document.PubId = new HNString(getAttributeValue(documentNode.Attributes["PubId"], defaultDocumentNode.Attributes["PubId"], null));
				request.Document.DocType = new HNString(getAttributeValue(documentNode.Attributes["DocType"], defaultDocumentNode.Attributes["DocType"], null));
				request.Document.PubTitle = new HNString(getAttributeValue(documentNode.Attributes["PubTitle"], defaultDocumentNode.Attributes["PubTitle"], null));
				request.Document.Version = new HNInt64(getAttribute(documentNode.Attributes["Version"], defaultDocumentNode.Attributes["Version"]));
				request.Document.FolderId = new HNString(getAttributeValue(documentNode.Attributes["FolderId"], defaultDocumentNode.Attributes["FolderId"], null));
				request.Document.PubCategory = new HNString(getAttributeValue(documentNode.Attributes["PubCategory"], defaultDocumentNode.Attributes["PubCategory"], null));
				request.Document.DocumentTitle = new HNString(getAttributeValue(documentNode.Attributes["DocumentTitle"], defaultDocumentNode.Attributes["DocumentTitle"], null));
				request.Document.DisplayVersion = new HNString(getAttributeValue(documentNode.Attributes["DisplayVersion"], defaultDocumentNode.Attributes["DisplayVersion"], null));
				request.Document.FolderPath = new HNString(getAttributeValue(documentNode.Attributes["FolderPath"], defaultDocumentNode.Attributes["FolderPath"], null));
				request.Document.Language = new HNString(getAttributeValue(documentNode.Attributes["Language"], defaultDocumentNode.Attributes["Language"], null));
				request.Document.RequestPublicationDate = new HNDateTime(getAttribute(documentNode.Attributes["RequestPublicationDate"], defaultDocumentNode.Attributes["RequestPublicationDate"]));
				request.Document.RequestEffectiveDate = new HNDateTime(getAttribute(documentNode.Attributes["RequestEffectiveDate"], defaultDocumentNode.Attributes["RequestEffectiveDate"]));
				request.Document.RequestExpirationDate = new HNDateTime(getAttribute(documentNode.Attributes["RequestExpirationDate"], defaultDocumentNode.Attributes["RequestExpirationDate"]));
				request.Document.Dms = new HNString(getAttributeValue(documentNode.Attributes["Dms"], defaultDocumentNode.Attributes["Dms"], null));
				request.Document.ReferenceDms = new HNString(getAttributeValue(documentNode.Attributes["ReferenceDms"], defaultDocumentNode.Attributes["ReferenceDms"], null));
				request.Document.PubDatabaseProd = new HNString(getAttributeValue(documentNode.Attributes["PubDatabaseProd"], defaultDocumentNode.Attributes["PubDatabaseProd"], null));
				request.Document.UrlTargetProd = new HNString(getAttributeValue(documentNode.Attributes["UrlTargetProd"], defaultDocumentNode.Attributes["UrlTargetProd"], null));
				request.Document.SchemaName = new HNString(getAttributeValue(documentNode.Attributes["SchemaName"], defaultDocumentNode.Attributes["SchemaName"], null));
				request.Document.NotificationEmailApp = new HNString(getAttributeValue(documentNode.Attributes["NotificationEmailApp"], defaultDocumentNode.Attributes["NotificationEmailApp"], null));
				request.Document.NotificationEmailProd = new HNString(getAttributeValue(documentNode.Attributes["NotificationEmailProd"], defaultDocumentNode.Attributes["NotificationEmailProd"], null));
				request.Document.LastModDate = new HNDateTime(getAttribute(documentNode.Attributes["LastModDate"], defaultDocumentNode.Attributes["LastModDate"]));
				request.Document.LastModBy = new HNString(getAttributeValue(documentNode.Attributes["LastModBy"], defaultDocumentNode.Attributes["LastModBy"], null));
				request.Document.LastApprovalDate = new HNDateTime(getAttribute(documentNode.Attributes["LastApprovalDate"], defaultDocumentNode.Attributes["LastApprovalDate"]));
				request.Document.LastApprover = new HNString(getAttributeValue(documentNode.Attributes["LastApprover"], defaultDocumentNode.Attributes["LastApprover"], null));
				request.Document.EffectiveAP = new HNBoolean(getAttribute(documentNode.Attributes["EffectiveAP"], defaultDocumentNode.Attributes["EffectiveAP"]));
				request.Document.StatusAP = new HNString(getAttributeValue(documentNode.Attributes["StatusAP"], defaultDocumentNode.Attributes["StatusAP"], null));
				request.Document.SourceFileName = new HNString(getAttributeValue(documentNode.Attributes["SourceFileName"], defaultDocumentNode.Attributes["SourceFileName"], null));
				request.Document.Custom1 = new HNString(getAttributeValue(documentNode.Attributes["Custom1"], defaultDocumentNode.Attributes["Custom1"], null));
				request.Document.Custom2 = new HNString(getAttributeValue(documentNode.Attributes["Custom2"], defaultDocumentNode.Attributes["Custom2"], null));
				request.Document.Custom3 = new HNString(getAttributeValue(documentNode.Attributes["Custom3"], defaultDocumentNode.Attributes["Custom3"], null));
				request.Document.Custom4 = new HNString(getAttributeValue(documentNode.Attributes["Custom4"], defaultDocumentNode.Attributes["Custom4"], null));
				request.Document.Custom5 = new HNString(getAttributeValue(documentNode.Attributes["Custom5"], defaultDocumentNode.Attributes["Custom5"], null));
				request.Document.Custom6 = new HNString(getAttributeValue(documentNode.Attributes["Custom6"], defaultDocumentNode.Attributes["Custom6"], null));
				request.Document.Custom7 = new HNString(getAttributeValue(documentNode.Attributes["Custom7"], defaultDocumentNode.Attributes["Custom7"], null));
				request.Document.CustomDate = new HNDateTime(getAttribute(documentNode.Attributes["CustomDate"], defaultDocumentNode.Attributes["CustomDate"]));
				request.Document.VtmData = new HNString(getAttributeValue(documentNode.Attributes["VtmData"], defaultDocumentNode.Attributes["VtmData"], null));
				request.Document.Transformer = new HNString(getAttributeValue(documentNode.Attributes["Transformer"], defaultDocumentNode.Attributes["Transformer"], null));
				request.Document.EffectiveVersionManagement = new HNBoolean(getAttribute(documentNode.Attributes["EffectiveVersionManagement"], defaultDocumentNode.Attributes["EffectiveVersionManagement"]));
				request.Document.EffectiveVersionRetention = new HNInt16(getAttribute(documentNode.Attributes["EffectiveVersionRetention"], defaultDocumentNode.Attributes["EffectiveVersionRetention"]));
				request.Document.NonEffectiveVersionRetention = new HNString(getAttributeValue(documentNode.Attributes["NonEffectiveVersionRetention"], defaultDocumentNode.Attributes["NonEffectiveVersionRetention"], null));
				request.Document.PublicationReaders = new HNString(getAttributeValue(documentNode.Attributes["PublicationReaders"], defaultDocumentNode.Attributes["PublicationReaders"], null));
                request.Document.PreviousPubInfoDocId = new HNString(getAttributeValue(documentNode.Attributes["PreviousPubInfoDocId"], defaultDocumentNode.Attributes["PreviousPubInfoDocId"], null));
                request.Document.PreviousEffectiveDocId = new HNString(getAttributeValue(documentNode.Attributes["PreviousEffectiveDocId"], defaultDocumentNode.Attributes["PreviousEffectiveDocId"], null));

				// The request's child element is used only when it has content; an absent or empty
				// element falls back to the default node's, and with neither the field becomes an
				// empty HNString. FirstChild.InnerText reads the CDATA section that SerializeToXml
				// writes. SearchData and XmlSource below follow the same steps.
				XmlNode childNode = documentNode.SelectSingleNode("Comment");
				if (childNode == null || !childNode.HasChildNodes)
				{
					childNode = defaultDocumentNode.SelectSingleNode("Comment");
				}
				if (childNode == null || !childNode.HasChildNodes)
				{
					request.Document.Comment = new HNString();
				}
				else
				{
					request.Document.Comment = new HNString(childNode.FirstChild.InnerText);
				}

				childNode = documentNode.SelectSingleNode("SearchData");
				if (childNode == null || !childNode.HasChildNodes)
				{
					childNode = defaultDocumentNode.SelectSingleNode("SearchData");
				}
				if (childNode == null || !childNode.HasChildNodes)
				{
					request.Document.SearchData = new HNString();
				}
				else
				{
					request.Document.SearchData = new HNString(childNode.FirstChild.InnerText);
				}

				childNode = documentNode.SelectSingleNode("XmlSource");
				if (childNode == null || !childNode.HasChildNodes)
				{
					childNode = defaultDocumentNode.SelectSingleNode("XmlSource");
				}
				if (childNode == null || !childNode.HasChildNodes)
				{
					request.Document.XmlSource = new HNString();
				}
				else
				{
					request.Document.XmlSource = new HNString(childNode.FirstChild.InnerText);
				}


				step = "Loading request formats";
				request.Formats = new HNFormatCollection();
				XmlNodeList nodeList;
				// Default formats are passed to Set first and the request's own formats
				// afterwards, so request entries are applied last. The XmlDocument overload uses
				// Add instead.
				if( defaultNode != null )
				{
					nodeList = defaultNode.SelectNodes("Formats/Format");
					for( int i = 0, iLimit = nodeList.Count; i < iLimit; i++ )
					{
                        request.Formats.Set(HNFormat.LoadFromXml(nodeList[i]));
					}
				}
				nodeList = requestNode.SelectNodes("Formats/Format");
                for (int i = 0, iLimit = nodeList.Count; i < iLimit; i++)
                {
					request.Formats.Set(HNFormat.LoadFromXml(nodeList[i]));
                }


				step = "Loading request publication info";
				request.PubInfoList = new List<HNPubInfo>();

				// Request entries come first. Default entries are appended only when the list's
				// Contains, which relies on HNPubInfo equality, finds no match.
				// PublicationMetaData below merges the same way.
				nodeList = requestNode.SelectNodes("PubInfoList/PubInfo");
				for (int i = 0, iLimit = nodeList.Count; i < iLimit; i++)
				{
					request.PubInfoList.Add(HNPubInfo.LoadFromXml(nodeList[i]));
				}

				if( defaultNode != null )
				{
					nodeList = defaultNode.SelectNodes("PubInfoList/PubInfo");
					for( int i = 0, iLimit = nodeList.Count; i < iLimit; i++ )
					{
                        HNPubInfo  pubInfo = HNPubInfo.LoadFromXml(nodeList[i]);

						if( !request.PubInfoList.Contains(pubInfo) ) // default values should be added only if request does not already contain it
						{
							request.PubInfoList.Add(pubInfo);
						}
					}
				}


				step = "Loading request publication link info";
				request.PubLinkInfoList = new List<HNPubLinkInfo>();

				// Link info, global metadata and topic mappings are read from the request node
				// only; the default node is not consulted for them.
				nodeList = requestNode.SelectNodes("PubLinkInfoList/PubLinkInfo");
				for (int i = 0, iLimit = nodeList.Count; i < iLimit; i++)
				{
					request.PubLinkInfoList.Add(HNPubLinkInfo.LoadFromXml(nodeList[i]));
				}


				step = "Loading request global metadata";
				// Clear is used because the constructor already created these collections. When
				// the section is empty or missing, they stay empty.
				request.GlobalMetaData.Clear();
				nodeList = requestNode.SelectNodes("GlobalMetaData/MetaData");
				for (int i = 0, iLimit = nodeList.Count; i < iLimit; i++)
				{
					request.GlobalMetaData.Add(nodeList[i].Attributes["name"].Value, nodeList[i].InnerText);
				}


				step = "Loading request publication metadata";
				request.PublicationMetaData.Clear();
				nodeList = requestNode.SelectNodes("PublicationMetaData/TopicInfo");
				for (int i = 0, iLimit = nodeList.Count; i < iLimit; i++)
				{
					request.PublicationMetaData.Add(HNMetaData.LoadFromXml(nodeList[i]));
				}

				if( defaultNode != null )
				{
					nodeList = defaultNode.SelectNodes("PublicationMetaData/TopicInfo");
					for( int i = 0, iLimit = nodeList.Count; i < iLimit; i++ )
					{
                        HNMetaData  meta = HNMetaData.LoadFromXml(nodeList[i]);
						if( !request.PublicationMetaData.Contains(meta) ) // default values should be added only if request does not already contain it
						{
							request.PublicationMetaData.Add(meta);
						}
					}
				}


				step = "Loading request topic metadata mapping";
				request.TopicMetaDataMapping.Clear();
				nodeList = requestNode.SelectNodes("TopicMetaDataMapping/MetaDataMapping");
				for (int i = 0, iLimit = nodeList.Count; i < iLimit; i++)
				{
					request.TopicMetaDataMapping.Add(HNMetaDataMapping.LoadFromXml(nodeList[i]));
				}


				step = "Loading request readers";
				// Names are trimmed and each is added only once, by exact match: request names
				// first, then default names not yet present. Example: request "a; b" and default
				// "b;c" give a, b, c. An empty segment, as in "a;;b", adds one "" entry.
				request.Readers = new StringCollection();
				documentNode = requestNode.SelectSingleNode("Readers");
				if (documentNode != null && !string.IsNullOrEmpty(documentNode.InnerText))
				{
					foreach (string r in documentNode.InnerText.Split(new char[] { ';' }))
					{
						string theReader = r.Trim();
						if (!request.Readers.Contains(theReader))
						{
							request.Readers.Add(theReader);
						}
					}
				}
				if (defaultNode != null)
				{
					documentNode = defaultNode.SelectSingleNode("Readers");
					if (documentNode != null && !string.IsNullOrEmpty(documentNode.InnerText))
					{
						foreach (string r in documentNode.InnerText.Split(new char[] { ';' }))
						{
							string theReader = r.Trim();
							if (!request.Readers.Contains(theReader))
							{
								request.Readers.Add(theReader);
							}
						}
					}
				}


				step = "Loading request schema";
				// The request's schema is loaded when its element has content. The default's
				// schema is tried only when Schema is still null after that.
				documentNode = requestNode.SelectSingleNode("Schema");
				if( documentNode != null && documentNode.HasChildNodes )
				{
					request.Schema = HNSchema.LoadFromXml(documentNode.FirstChild.InnerText);
				}
                if (request.Schema == null && defaultNode != null)
                {
                    documentNode = defaultNode.SelectSingleNode("Schema");
                    if (documentNode != null && documentNode.HasChildNodes)
                    {
                        request.Schema = HNSchema.LoadFromXml(documentNode.FirstChild.InnerText);
                    }
                }

				// Publishes this request's values to the log4net context of the calling thread,
				// then records the hash of a fresh serialization so the loaded request starts with
				// IsDirty false.
				request.InitializeLogProperties();
				request.dirtyHash = request.SerializeToXml().OuterXml.GetHashCode();
				return request;
			}
			catch (Exception exc)
			{
				log.ErrorFormat("Failed to deserialize request from xml [{0}] [{1}]", step, exc.Message);
				return null;
			}
		}


		/// <summary>
		/// Deserialize the request from the specified file.
		/// </summary>
		///	<param name="xmlDocument">Xml Document.</param>
		public static HNRequest DeserializeFromXml(XmlDocument xmlDocument)
		{
			string step = null;

			try
			{
				// Strict counterpart of the merging overload, reading a document as SerializeToXml
				// writes it. The Token, RequestType and FilePath attributes and the Document
				// element must exist; otherwise the resulting NullReferenceException makes the
				// method log and return null. Other missing Document attributes are passed to the
				// HN constructors as null.
				HNRequest request = new HNRequest();
				request.isNew = false;

				XmlNode requestNode = xmlDocument.DocumentElement;

				// request attributes
				step = "Loading request attributes";
				request.token = requestNode.Attributes["Token"].Value;
				request.RequestType = requestNode.Attributes["RequestType"].Value;
				request.RequestStatus = requestNode.Attributes["RequestStatus"] == null ? "" : requestNode.Attributes["RequestStatus"].Value;
				request.TransformationDate = new HNDateTime(requestNode.Attributes["TransformationDate"]);
				request.TransformationType = requestNode.Attributes["TransformationType"] == null ? "" : requestNode.Attributes["TransformationType"].Value;
				request.FilePath = requestNode.Attributes["FilePath"].Value;

				step = "Loading request document";
				XmlNode documentNode = requestNode.SelectSingleNode("Document");

				request.Document.DocId = new HNString(documentNode.Attributes["DocId"]);
				request.Document.Effective = new HNBoolean(documentNode.Attributes["Effective"]);
				request.Document.Audience = new HNString(documentNode.Attributes["Audience"]);
				request.Document.PubAction = new HNString(documentNode.Attributes["PubAction"]);
				request.Document.QueueDate = new HNDateTime(documentNode.Attributes["QueueDate"]);
				request.Document.TransformationDate = new HNDateTime(documentNode.Attributes["TransformationDate"]);
				request.Document.Status = new HNString(documentNode.Attributes["Status"]);
				request.Document.KtServer = new HNString(documentNode.Attributes["KtServer"]);
				request.Document.RetryFailed = new HNInt16(documentNode.Attributes["RetryFailed"]);
				request.Document.PubId = new HNString(documentNode.Attributes["PubId"]);
				request.Document.DocType = new HNString(documentNode.Attributes["DocType"]);
				request.Document.PubTitle = new HNString(documentNode.Attributes["PubTitle"]);
				request.Document.Version = new HNInt64(documentNode.Attributes["Version"]);
				request.Document.FolderId = new HNString(documentNode.Attributes["FolderId"]);
				request.Document.PubCategory = new HNString(documentNode.Attributes["PubCategory"]);
				request.Document.DocumentTitle = new HNString(documentNode.Attributes["DocumentTitle"]);
				request.Document.DisplayVersion = new HNString(documentNode.Attributes["DisplayVersion"]);
				request.Document.FolderPath = new HNString(documentNode.Attributes["FolderPath"]);
				request.Document.Language = new HNString(documentNode.Attributes["Language"]);
				request.Document.RequestPublicationDate = new HNDateTime(documentNode.Attributes["RequestPublicationDate"]);
				request.Document.RequestEffectiveDate = new HNDateTime(documentNode.Attributes["RequestEffectiveDate"]);
				request.Document.RequestExpirationDate = new HNDateTime(documentNode.Attributes["RequestExpirationDate"]);
				request.Document.Dms = new HNString(documentNode.Attributes["Dms"]);
				request.Document.ReferenceDms = new HNString(documentNode.Attributes["ReferenceDms"]);
				request.Document.PubDatabaseProd = new HNString(documentNode.Attributes["PubDatabaseProd"]);
				request.Document.UrlTargetProd = new HNString(documentNode.Attributes["UrlTargetProd"]);
				request.Document.SchemaName = new HNString(documentNode.Attributes["SchemaName"]);
				request.Document.NotificationEmailApp = new HNString(documentNode.Attributes["NotificationEmailApp"]);
				request.Document.NotificationEmailProd = new HNString(documentNode.Attributes["NotificationEmailProd"]);
				request.Document.LastModDate = new HNDateTime(documentNode.Attributes["LastModDate"]);
				request.Document.LastModBy = new HNString(documentNode.Attributes["LastModBy"]);
				request.Document.LastApprovalDate = new HNDateTime(documentNode.Attributes["LastApprovalDate"]);
				request.Document.LastApprover = new HNString(documentNode.Attributes["LastApprover"]);
				request.Document.EffectiveAP = new HNBoolean(documentNode.Attributes["EffectiveAP"]);
				request.Document.StatusAP = new HNString(documentNode.Attributes["StatusAP"]);
				request.Document.SourceFileName = new HNString(documentNode.Attributes["SourceFileName"]);
				request.Document.Custom1 = new HNString(documentNode.Attributes["Custom1"]);
				request.Document.Custom2 = new HNString(documentNode.Attributes["Custom2"]);
				request.Document.Custom3 = new HNString(documentNode.Attributes["Custom3"]);
				request.Document.Custom4 = new HNString(documentNode.Attributes["Custom4"]);
				request.Document.Custom5 = new HNString(documentNode.Attributes["Custom5"]);
				request.Document.Custom6 = new HNString(documentNode.Attributes["Custom6"]);
				request.Document.Custom7 = new HNString(documentNode.Attributes["Custom7"]);
				request.Document.CustomDate = new HNDateTime(documentNode.Attributes["CustomDate"]);
				request.Document.VtmData = new HNString(documentNode.Attributes["VtmData"]);
				request.Document.Transformer = new HNString(documentNode.Attributes["Transformer"]);
				request.Document.EffectiveVersionManagement = new HNBoolean(documentNode.Attributes["EffectiveVersionManagement"]);
				request.Document.EffectiveVersionRetention = new HNInt16(documentNode.Attributes["EffectiveVersionRetention"]);
				request.Document.NonEffectiveVersionRetention = new HNString(documentNode.Attributes["NonEffectiveVersionRetention"]);
				request.Document.PublicationReaders = new HNString(documentNode.Attributes["PublicationReaders"]);
                request.Document.PreviousPubInfoDocId = new HNString(documentNode.Attributes["PreviousPubInfoDocId"]);
                request.Document.PreviousEffectiveDocId = new HNString(documentNode.Attributes["PreviousEffectiveDocId"]);

				XmlNode childNode = documentNode.SelectSingleNode("Comment");
				if (childNode == null || !childNode.HasChildNodes)
				{
					request.Document.Comment = new HNString();
				}
				else
				{
					request.Document.Comment = new HNString(childNode.FirstChild.InnerText);
				}

				childNode = documentNode.SelectSingleNode("SearchData");
				if (childNode == null || !childNode.HasChildNodes)
				{
					request.Document.SearchData = new HNString();
				}
				else
				{
					request.Document.SearchData = new HNString(childNode.FirstChild.InnerText);
				}

				childNode = documentNode.SelectSingleNode("XmlSource");
				if (childNode == null || !childNode.HasChildNodes)
				{
					request.Document.XmlSource = new HNString();
				}
				else
				{
					request.Document.XmlSource = new HNString(childNode.FirstChild.InnerText);
				}


				step = "Loading request formats";
				request.Formats = new HNFormatCollection();
				// Formats are added with Add, in document order.
				XmlNodeList nodeList = requestNode.SelectNodes("Formats/Format");
				for (int i = 0, iLimit = nodeList.Count; i < iLimit; i++)
				{
					request.Formats.Add(HNFormat.LoadFromXml(nodeList[i]));
				}


				step = "Loading request publication info";
				request.PubInfoList = new List<HNPubInfo>();

				nodeList = requestNode.SelectNodes("PubInfoList/PubInfo");
				for (int i = 0, iLimit = nodeList.Count; i < iLimit; i++)
				{
					request.PubInfoList.Add(HNPubInfo.LoadFromXml(nodeList[i]));
				}


				step = "Loading request publication link info";
				request.PubLinkInfoList = new List<HNPubLinkInfo>();

				nodeList = requestNode.SelectNodes("PubLinkInfoList/PubLinkInfo");
				for (int i = 0, iLimit = nodeList.Count; i < iLimit; i++)
				{
					request.PubLinkInfoList.Add(HNPubLinkInfo.LoadFromXml(nodeList[i]));
				}


				step = "Loading request global metadata";
				request.GlobalMetaData.Clear();
				nodeList = requestNode.SelectNodes("GlobalMetaData/MetaData");
				for (int i = 0, iLimit = nodeList.Count; i < iLimit; i++)
				{
					// InnerText is stored, so escaped characters in the value come back in their
					// original form.
					request.GlobalMetaData.Add(nodeList[i].Attributes["name"].Value, nodeList[i].InnerText);
				}


				step = "Loading request publication metadata";
				request.PublicationMetaData.Clear();
				nodeList = requestNode.SelectNodes("PublicationMetaData/TopicInfo");
				for (int i = 0, iLimit = nodeList.Count; i < iLimit; i++)
				{
					request.PublicationMetaData.Add(HNMetaData.LoadFromXml(nodeList[i]));
				}


				step = "Loading request topic metadata mapping";
				request.TopicMetaDataMapping.Clear();
				nodeList = requestNode.SelectNodes("TopicMetaDataMapping/MetaDataMapping");
				for (int i = 0, iLimit = nodeList.Count; i < iLimit; i++)
				{
					request.TopicMetaDataMapping.Add(HNMetaDataMapping.LoadFromXml(nodeList[i]));
				}


				step = "Loading request readers";
				request.Readers = new StringCollection();
				documentNode = requestNode.SelectSingleNode("Readers");
				if (documentNode != null && !string.IsNullOrEmpty(documentNode.InnerText))
				{
					try
					{
						// Unlike the merging overload, names are neither trimmed nor
						// de-duplicated, so "a; a" gives "a" and " a".
						request.Readers.AddRange(documentNode.InnerText.Split(new char[] { ';' }));
					}
					catch { }	// somebody tried to abuse the system
				}


				step = "Loading request schema";
				documentNode = requestNode.SelectSingleNode("Schema");
				if( documentNode != null && documentNode.HasChildNodes )
				{
					request.Schema = HNSchema.LoadFromXml(documentNode.FirstChild.InnerText);
				}


				// extended properties
				step = "Loading request extended properties";
				// Only this overload restores ExtendedProperties. Duplicate names are combined by
				// NameValueCollection.Add into one comma-joined value.
				request.ExtendedProperties.Clear();
				nodeList = requestNode.SelectNodes("ExtendedProperties/Entry");
				for (int i = 0, iLimit = nodeList.Count; i < iLimit; i++)
				{
					request.ExtendedProperties.Add(nodeList[i].Attributes["name"].Value, nodeList[i].InnerText);
				}


				request.InitializeLogProperties();
				request.dirtyHash = request.SerializeToXml().OuterXml.GetHashCode();
				return request;
			}
			catch (Exception exc)
			{
				log.ErrorFormat("Failed to deserialize request from xml [{0}] [{1}]", step, exc.Message);
				return null;
			}
		}


		/// <summary>
		/// Serialize the request to the specified file.
		/// </summary>
		/// <param name="folderPath">Path to the folder for serialized file.</param>
		public void Serialize(string folderPath)
		{
			// Opens the named mutex shared with Deserialize and with any other process using the
			// same name. It tries up to five times, pausing one second after each exception. If
			// all five attempts throw, mutex stays null, the WaitOne below fails into the catch,
			// and nothing is written.
			Mutex mutex = null;
			for (int i = 0; i < 5; i++)
			{
				try
				{
					mutex = new Mutex(false, "HN_SerializeRequest");
					if (mutex != null)
					{
						break;
					}
					else
					{
						System.Threading.Thread.Sleep(1000);
					}
				}
				catch
				{
					System.Threading.Thread.Sleep(1000);
				}
			}
			string step = "";
			try
			{
				try
				{
					// Waits without a timeout. An AbandonedMutexException still gives this thread
					// ownership, so it is ignored and the write goes ahead.
					mutex.WaitOne();
				}
				catch(AbandonedMutexException)
				{
				}
				step = "Preparing request xml file";
				// The file is named hnRequest.xml inside folderPath, and the folder is created
				// when missing.
				string serializedFilePath = Path.Combine(folderPath, SerializedRequestFileName);
				if( !Directory.Exists(folderPath) )
				{
					Directory.CreateDirectory(folderPath);
				}
				// FileMode.Create truncates an existing file, and the share flags let other
				// handles read, write or delete it meanwhile.
				using (FileStream fs = new FileStream( serializedFilePath, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete))
				{
					XmlDocument doc = SerializeToXml();
					// The hash is taken from the same document that is saved, so IsDirty reads
					// false right after a successful call.
					dirtyHash = doc.OuterXml.GetHashCode();
					doc.Save(fs);
				}
			}
			catch (Exception exc )
			{
				// Failures are only logged; the caller gets neither an exception nor a result
				// telling whether the file was written.
				log.ErrorFormat("Failed to serialize request [{0}] [{1}]", step, exc.Message);
			}
			finally
			{
				// Release and Close each run in their own try, so one failing, for instance when
				// the mutex was never acquired, does not stop the other. A full garbage collection
				// is then forced after every call, with errors ignored.
				try
				{
					mutex.ReleaseMutex();
				}
				catch { }
				try
				{
					mutex.Close();
				}
				catch { }
				try
				{
					GC.Collect();
				}
				catch { }
			}
		}

		/// <summary>
		/// Deserialize the request from the specified file.
		/// </summary>
		/// <param name="folderPath">Path to the folder with serialized file.</param>
		public static HNRequest Deserialize(string folderPath)
		{
			// Reads hnRequest.xml from folderPath under the same named mutex as Serialize, with
			// the same five attempts to open it and the same handling of an abandoned mutex.
			// Returns a new empty request, which reports IsNew true, when the file does not exist;
			// the loaded request on success; and null after logging when loading fails.
			Mutex mutex = null;
			for (int i = 0; i < 5; i++)
			{
				try
				{
					mutex = new Mutex(false, "HN_SerializeRequest");
					if (mutex != null)
					{
						break;
					}
					else
					{
						System.Threading.Thread.Sleep(1000);
					}
				}
				catch
				{
					System.Threading.Thread.Sleep(1000);
				}
			}
			string step = "";
			try 
            {
				try
				{
					mutex.WaitOne();
				}
				catch (AbandonedMutexException)
				{
				}
                HNRequest request = new HNRequest();

                string serializedFilePath = Path.Combine(folderPath, SerializedRequestFileName);
                if (!File.Exists(serializedFilePath))
                {
                    return request;
                }

				step = "Loading request xml file";
				XmlDocument xmlDocument = new XmlDocument();
				// No resolver is set, so external resources referenced by the file are not fetched
				// during Load.
				xmlDocument.XmlResolver = null;
				using (FileStream fs = new FileStream(serializedFilePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
				{
					xmlDocument.Load(fs);
				}

				// Parsing runs here, inside the lock; the finally block releases the mutex once
				// the return value has been computed.
				return DeserializeFromXml(xmlDocument);
            }
            catch (Exception exc)
            {
				log.ErrorFormat("Failed to deserialize request [{0}] [{1}]", step, exc.Message);
            }
			finally
			{
				try
				{
					mutex.ReleaseMutex();
				}
				catch { }
				try
				{
					mutex.Close();
				}
				catch { }
			}

			// Reached only when an exception was caught above.
			return null;
		}

		/// <summary>
		/// Only checks that the file exists, without taking the mutex or parsing the file.
		/// </summary>
		public static bool SerializedRequestExists(string folderPath)
		{
			string serializedFilePath = Path.Combine(folderPath, SerializedRequestFileName);
			return File.Exists(serializedFilePath);
		}

		#endregion serialization


		/// <summary>
		/// Builds a 32-character lowercase hex id from three parts: the first 16 hex digits of a
		/// new Guid, an 8-digit day number and an 8-digit time of day, the last two taken from the
		/// current UTC time. If any step throws, a plain 32-digit Guid in "n" format is returned
		/// instead.
		/// </summary>
		public static string NewUnid()
		{
            string unid = "";
            try
            {
                DateTime timev = System.DateTime.Now.ToUniversalTime();
                string randomHex = Guid.NewGuid().ToString("n").Substring(0, 16);
                // Day number: the whole days in the UTC tick count after subtracting the fixed
                // tick offset, plus the fixed day offsets, written in hex and left-padded with
                // zeros to 8 digits.
                long lTempDays = (2415019 + ((timev.Ticks - 599266080000000000) / TimeSpan.TicksPerDay) + 2);
                string daysHex = lTempDays.ToString("x");
                while (daysHex.Length < 8) { daysHex = "0" + daysHex; }
                // Time of day in hundredths of a second since UTC midnight. Example: 01:02:03.456
                // gives 45 + 300 + 12000 + 360000 = 372345, hex "5ae79", padded to "0005ae79".
                long lTempTime = (timev.Millisecond / 10) + (timev.Second * 100) + (timev.Minute * 6000) + (timev.Hour * 360000);
                string timeHex = lTempTime.ToString("x");
                while (timeHex.Length < 8) { timeHex = "0" + timeHex; }
               
                unid = randomHex + daysHex + timeHex;
            }
            catch
            {
                unid = Guid.NewGuid().ToString("n");
            }

			return unid;
        }

		#region log4net specifics   ========================================
		/// <summary>
		/// Initializes the log4net theard context properties based on the current request's content.
		/// Call this method every time the request is modified.
		/// </summary>
		public void InitializeLogProperties()
		{
			// log4net ThreadContext properties are per thread, so these values reach only log
			// calls made on the calling thread. The deserializers call this method after loading.
			// TransformationDate here is the request-level date.
			log4net.ThreadContext.Properties["Token"] = Token;
			log4net.ThreadContext.Properties["PubId"] = Document.PubId.Value;
			log4net.ThreadContext.Properties["DocId"] = Document.DocId.Value;
			log4net.ThreadContext.Properties["Effective"] = Document.Effective.Value;
			log4net.ThreadContext.Properties["Audience"] = Document.Audience.Value;
			log4net.ThreadContext.Properties["PubAction"] = Document.PubAction.Value;
			log4net.ThreadContext.Properties["PubTitle"] = Document.PubTitle.Value;
			log4net.ThreadContext.Properties["QueueDate"] = Document.QueueDate.Value;
			log4net.ThreadContext.Properties["TransformationDate"] = TransformationDate.Value;
			log4net.ThreadContext.Properties["Status"] = Document.Status.Value;
		}
		/// <summary>
		/// Removes all the log4net theard context properties which are used by DalleMex. 
		/// Call this method before control is passed to 3rd patry transformer.
		/// </summary>
		public void DisposeLogProperties()
		{
			// Removes the same ten keys that InitializeLogProperties sets, on the calling thread
			// only.
			log4net.ThreadContext.Properties.Remove("Token");
			log4net.ThreadContext.Properties.Remove("PubId");
			log4net.ThreadContext.Properties.Remove("DocId");
			log4net.ThreadContext.Properties.Remove("Effective");
			log4net.ThreadContext.Properties.Remove("Audience");
			log4net.ThreadContext.Properties.Remove("PubAction");
			log4net.ThreadContext.Properties.Remove("PubTitle");
			log4net.ThreadContext.Properties.Remove("QueueDate");
			log4net.ThreadContext.Properties.Remove("TransformationDate");
			log4net.ThreadContext.Properties.Remove("Status");
		}
		#endregion ========================================


		/// <summary> 
		/// Returns a string representation of this object
		/// </summary>
		public override string ToString()
		{
			// Produces 'DocId'; 'PubCategory/PubTitle/DocumentTitle', for example '1a';
			// 'Guides/Setup/Install'. Each part has its own try, so a null value or a failing read
			// leaves that part blank without losing the rest.
			StringBuilder sb = new StringBuilder();
			sb.Append("'");
			try
			{
				sb.Append(Document.DocId.IsNull ? "" : Document.DocId.Value);
			}
			catch { }
			sb.Append("'; '");
			try
			{
				sb.Append(Document.PubCategory.IsNull ? "" : Document.PubCategory.Value);
			}
			catch { }
			sb.Append("/");
			try
			{
				sb.Append(Document.PubTitle.IsNull ? "" : Document.PubTitle.Value);
			}
			catch { }
			sb.Append("/");
			try
			{
				sb.Append(Document.DocumentTitle.IsNull ? "" : Document.DocumentTitle.Value);
			}
			catch { }
			sb.Append("'");

			return sb.ToString();
		}

		#region parsing
		/// <summary>
		/// Returns the index-th ';'-separated part of plainValue, or the whole value when index is
		/// negative or anything fails. Example: "x;y;z" with 2 gives "z"; with 5 it gives "x;y;z"
		/// because the out-of-range access is caught. A null value comes back as null.
		/// </summary>
		private string getIndexedValue(string plainValue, int index)
		{
			try
			{
				if (index < 0)
				{
					return plainValue;
				}
				string[] vals = plainValue.Split(new char[] { ';' });
				return vals[index];
			}
			catch
			{
				return plainValue;
			}
		}
		/// <summary>
		/// Building a string from a template using parameters from the request object.
		/// </summary>
		/// <param name="format">
		/// The template containing placeholders for request object data.
		/// </param>
		/// <returns>
		/// Returns the template with each placeholder replaced with indicated HNRequest.* value.
		/// </returns>
		public string ToString(string format)
		{
			// An empty or null template gives "" rather than null.
			if (string.IsNullOrEmpty(format))
			{
				return "";
			}

			// Request placeholders take the form {request.Path 'format'[n]}, with an optional
			// quoted format, which may also contain uppercase or lowercase, and an optional index.
			// Example: a PublicationMetaData entry "Tags" with value "a;b;c" makes
			// "{request.PublicationMetaData.Tags[1]}" become "b", and "{request.FileName
			// 'uppercase'}" with FileName "r.xml" becomes "R.XML".
			int tag = format.IndexOf("{request.");
			int tagLength = "{request.".Length;
			string placeHolder;
			string tokenPath;
            string tokenValue;

			string val;
			string dbformat;
			string indexed;
			bool toUpper;
			bool toLower;

			HNDateTime hnDate;

			int seconds, xIdx, mIdx, xLoop;
			decimal val_decimal;

			HNRequest request = this;

			// replace each placeholder with the value

			while (tag > -1)
			{
				// The placeholder runs from the tag to the first "}" after it, closing brace
				// included.
				placeHolder = format.Substring(tag);
				placeHolder = placeHolder.Substring(0, placeHolder.IndexOf("}") + 1);

				val = "";
				dbformat = "";
				toUpper = false;
				toLower = false;
				try
				{
					// The format is the text between the first two single quotes. A quote is never
					// at index 0, since the placeholder starts with "{".
					if (placeHolder.IndexOf("'") > 0)
					{
						dbformat = placeHolder.Substring(placeHolder.IndexOf("'") + 1);
						dbformat = dbformat.Substring(0, dbformat.IndexOf("'"));
					}

					// The words uppercase and lowercase are removed from the format and
					// remembered; the trimmed remainder is used for dates and numbers. Example:
					// 'yyyyMMdd uppercase' leaves 'yyyyMMdd'.
					if (dbformat.IndexOf("uppercase") > -1)
					{
						toUpper = true;
						dbformat = dbformat.Replace("uppercase", "").Trim();
					}

					if (dbformat.IndexOf("lowercase") > -1)
					{
						toLower = true;
						dbformat = dbformat.Replace("lowercase", "").Trim();
					}


					// The index defaults to -1, meaning the whole value; a bracket holding
					// non-numeric text also leaves -1.
					xIdx = -1;
					if( placeHolder.IndexOf("[") > 0 )
					{
						indexed = placeHolder.Substring(placeHolder.IndexOf("[") + 1);
						indexed = indexed.Substring(0, indexed.IndexOf("]"));
						try
						{
							xIdx = int.Parse(indexed);
						}
						catch
						{
						}
					}

                    // tagLength skips "{request."; the extra 1 drops the closing '}'. Anything
                    // from the first quote or bracket onward is cut off, and spaces are trimmed.
                    tokenPath = placeHolder.Substring(tagLength, placeHolder.Length - tagLength - 1);
					// tag is reused here as a position inside tokenPath; it is reset from format
					// at the end of the pass.
					tag = tokenPath.IndexOfAny(new char[] { '\'', '[' });
					if (tag > 0)
					{
						tokenPath = tokenPath.Substring(0, tag);
					}
					tokenPath = tokenPath.Trim();

                    // GlobalMetaData.name looks up the collection by key, and a missing key gives
                    // null, which is later turned into "". No format or index is applied to this
                    // value.
                    if (tokenPath.StartsWith("GlobalMetaData."))
                    {
                        tokenPath = tokenPath.Substring("GlobalMetaData.".Length);
						val = this.GlobalMetaData[tokenPath];
                    }
                    else if (tokenPath.StartsWith("PublicationMetaData."))
                    {
                        tokenPath = tokenPath.Substring("PublicationMetaData.".Length);

						// Every entry whose Name matches, ignoring case under the current culture,
						// contributes a value, and the values are joined with ';'. Example: two
						// "Author" entries with "A" and "B" give "A;B". An empty first value adds
						// no separator.
						for (mIdx = 0, xLoop = this.PublicationMetaData.Count; mIdx < xLoop; mIdx++)
						{
                            if( string.Compare(this.PublicationMetaData[mIdx].Name, tokenPath, StringComparison.CurrentCultureIgnoreCase) == 0 )
                            {
								tokenValue = this.PublicationMetaData[mIdx].Value;
								// With a format, the entry's Type selects the formatting and the
								// index is ignored; without one, the index selects a ';'-separated
								// part. Type labels are matched case-sensitively, and other types
								// keep their raw value.
								if (!string.IsNullOrEmpty(dbformat))
								{
                                    switch (this.PublicationMetaData[mIdx].Type)
                                    {
                                        case @"Date":
                                        case @"datetime":
                                            try
                                            {
												hnDate = new HNDateTime(tokenValue);
                                                if (!hnDate.IsNull)
                                                {
                                                    switch (dbformat)
                                                    {
                                                        // SS gives seconds since midnight: 01:02:03 becomes
                                                        // 3 + 120 + 3600 = 3723. Any other format goes to
                                                        // DateTime.ToString, and a failure keeps the raw
                                                        // text.
                                                        case "SS":
                                                            seconds = hnDate.Value.Second;
                                                            seconds += hnDate.Value.Minute * 60;
                                                            seconds += hnDate.Value.Hour * 3600;
                                                            tokenValue = seconds.ToString();
                                                            break;
                                                        default:
															tokenValue = hnDate.Value.ToString(dbformat);
                                                            break;
                                                    }
                                                }
                                            }
                                            catch
                                            {
                                                //do nothing
                                            }
                                            break;

                                        case @"Number":
                                        case @"int16":
                                        case @"int32":
                                        case @"int64":
                                        case @"float":
                                        case @"double":
                                        case @"decimal":
                                            try
                                            {
                                                // Numbers are parsed with invariant culture, so
                                                // "1234.5" is read with a dot, and then written with
                                                // the format under the current culture: "0.00" gives
                                                // "1234.50" where the dot is the decimal separator.
                                                // An unparsable value stays as it was.
                                                val_decimal = decimal.Parse(tokenValue, System.Globalization.NumberFormatInfo.InvariantInfo);
												tokenValue = val_decimal.ToString(dbformat);
                                            }
                                            catch
                                            {
                                                //do nothing
                                            }
                                            break;
                                    }
                                }
								else
								{
									tokenValue = getIndexedValue(tokenValue, xIdx);
								}
								if (!string.IsNullOrEmpty(val))
								{
									val += ";";
								}
								val += tokenValue;
                            }
						}
						if( string.IsNullOrEmpty(val) )
						{
							val = "";
						}
						format = format.Replace(placeHolder, val);
						tag = format.IndexOf("{request.PublicationMetaData.");
					}
					else if (tokenPath.StartsWith("Formats."))
					{
                        tokenPath = tokenPath.Substring("Formats.".Length);
						// The form is Formats.<name>.<property>: the part before the next dot
						// names the format, which is looked up in Formats, and RevisionMode,
						// DisplayName or Name is read from it, as in
						// "{request.Formats.Html.DisplayName}". Without a second dot the Substring
						// throws, and after the catch the placeholder is replaced with "".
						HNFormat f = request.Formats[tokenPath.Substring(0, tokenPath.IndexOf('.'))];
                        if (f != null)
                        {
							tokenPath = tokenPath.Substring(tokenPath.IndexOf('.') + 1);

							switch (tokenPath)
							{
								case "RevisionMode":
									val = f.RevisionMode.ToString();
									break;
								case "DisplayName":
									val = f.DisplayName;
									break;
								case "Name":
									val = f.Name;
									break;
							}
                        }
						if (string.IsNullOrEmpty(val))
						{
							val = "";
						}
						format = format.Replace(placeHolder, val);
						tag = format.IndexOf("{request.Formats.");
					}
					else if (tokenPath.StartsWith("Document."))
					{
						tokenPath = tokenPath.Substring("Document.".Length);
						// Only the fields listed here are available, and any other Document name
						// yields "". Dates accept a format, and Custom1 to Custom7 accept an
						// index.
						switch (tokenPath)
						{
							case "DocId":
								val = request.Document.DocId.ToString();
								break;
							case "Effective":
								val = request.Document.Effective.ToString();
								break;
							case "Audience":
								val = request.Document.Audience.ToString();
								break;
							case "PubId":
								val = request.Document.PubId.ToString();
								break;
							case "PubTitle":
								val = request.Document.PubTitle.ToString();
								break;
							case "DocType":
								val = request.Document.DocType.ToString();
								break;
							case "DocumentTitle":
								val = request.Document.DocumentTitle.ToString();
								break;
							case "Language":
								val = request.Document.Language.ToString();
								break;
							case "LastModDate":
								// Without a format, the date uses DateTime.ToString() under the
								// current culture. An invalid format throws, and the catch leaves
								// the value empty.
								if (string.IsNullOrEmpty(dbformat))
								{
									val = request.Document.LastModDate.Value.ToString();
								}
								else
								{
									val = request.Document.LastModDate.Value.ToString(dbformat);
								}
							    break;
							case "LastModBy":
								val = request.Document.LastModBy.ToString();
							    break;
							case "Custom1":
								val = getIndexedValue(request.Document.Custom1.ToString(), xIdx);
							    break;
							case "Custom2":
								val = getIndexedValue(request.Document.Custom2.ToString(), xIdx);
							    break;
							case "Custom3":
								val = getIndexedValue(request.Document.Custom3.ToString(), xIdx);
							    break;
							case "Custom4":
								val = getIndexedValue(request.Document.Custom4.ToString(), xIdx);
							    break;
							case "Custom5":
								val = getIndexedValue(request.Document.Custom5.ToString(), xIdx);
							    break;
							case "Custom6":
								val = getIndexedValue(request.Document.Custom6.ToString(), xIdx);
							    break;
							case "Custom7":
								val = getIndexedValue(request.Document.Custom7.ToString(), xIdx);
							    break;
							case "CustomDate":
								if (string.IsNullOrEmpty(dbformat))
								{
									val = request.Document.CustomDate.Value.ToString();
								}
								else
								{
									val = request.Document.CustomDate.Value.ToString(dbformat);
								}
							    break;
						}
					}
                    else
                    {
                        // Top-level names map to the request's own properties, so the file name
                        // parts come from FilePath and share its caching.
                        switch (tokenPath)
                        {
                            case "Token":
                                val = request.Token;
                                break;
                            case "RequestType":
                                val = request.RequestType;
                                break;
                            case "FileExtension":
                                val = request.FileExtension;
                                break;
                            case "FileExtensionWithoutDot":
                                val = request.FileExtensionWithoutDot;
                                break;
                            case "FileName":
                                val = request.FileName;
                                break;
                            case "FileNameWithoutExtension":
                                val = request.FileNameWithoutExtension;
                                break;
                            case "FilePath":
                                val = request.FilePath;
                                break;
                            case "FolderName":
                                val = request.FolderName;
                                break;
                            case "FolderPath":
                                val = request.FolderPath;
                                break;

                            case "TransformationDate":
                                if (string.IsNullOrEmpty(dbformat))
                                {
                                    val = request.TransformationDate.Value.ToString();
                                }
                                else
                                {
                                    val = request.TransformationDate.Value.ToString(dbformat);
                                }
                                break;
                        }
                    }
                }
                catch
                {
                }
				// Any unknown path, null value or failure ends here as "". Lowercase is applied
				// before uppercase, so a format naming both yields upper case.
				if (string.IsNullOrEmpty(val))
				{
					val = "";
				}
				if (toLower == true)
				{
					val = val.ToLower();
				}
				if (toUpper == true)
				{
					val = val.ToUpper();
				}
				// Replace swaps every copy of the same placeholder at once, and the search
				// restarts from the start of the text, so a value that itself contains "{request."
				// is expanded on a later pass.
				format = format.Replace(placeHolder, val);
				tag = format.IndexOf("{request.");
			}

			// build-in functions
			DateTime now = DateTime.Now;
			// The built-in placeholders share one DateTime.Now and one Guid per call, so {date}
			// with {date 'yyyy'}, and {guid} with {guid 'N'}, describe the same instant and the
			// same Guid.
			if (format.IndexOf("{date}") != -1)
			{
				format = format.Replace("{date}", now.ToString());
			}
			if (format.IndexOf("{date ") != -1)
			{
				// Each pass takes the format from the first "{date '" and replaces that
				// placeholder, with or without its closing brace. The placeholder built from the
				// first occurrence is always in the text, so every pass removes at least one and
				// the loop ends. An invalid format removes the placeholder.
				while (format.IndexOf("{date '") != -1)
				{
					dbformat = format.Substring(format.IndexOf("{date '") + 7);
					dbformat = dbformat.Substring(0, dbformat.IndexOf("'"));
					placeHolder = quotedPlaceHolder(format, "date", dbformat);
					try
					{
						format = format.Replace(placeHolder, now.ToString(dbformat));
					}
					catch
					{
						format = format.Replace(placeHolder, "");
					}
				}
			}

			Guid guid = Guid.NewGuid();
			if (format.IndexOf("{guid}") != -1)
			{
				format = format.Replace("{guid}", guid.ToString());
			}
			if (format.IndexOf("{guid ") != -1)
			{
				// 'hash' is handled before the general loop because it is not a Guid format, and
				// the loop would otherwise replace it with "". It gives the Guid's hash code in
				// hex.
				if (format.IndexOf("{guid 'hash'}") != -1)
				{
					format = format.Replace("{guid 'hash'}", guid.GetHashCode().ToString("x"));
				}
				while (format.IndexOf("{guid '") != -1)
				{
					dbformat = format.Substring(format.IndexOf("{guid '") + 7);
					dbformat = dbformat.Substring(0, dbformat.IndexOf("'"));
					placeHolder = quotedPlaceHolder(format, "guid", dbformat);
					try
					{
						format = format.Replace(placeHolder, guid.ToString(dbformat));
					}
					catch
					{
						format = format.Replace(placeHolder, "");
					}
				}
			}

			// path.
			tag = format.IndexOf("{path.");
			// Path functions run after the request placeholders, so an argument may come from one.
			// With FilePath "C:\in\r.xml", "{path.FileNameWithoutExtension({request.FilePath})}"
			// first becomes "{path.FileNameWithoutExtension(C:\in\r.xml)}" and then "r".
			while (tag > -1)
			{
				placeHolder = format.Substring(tag);
				// The placeholder ends at the first "}" after its first ")", so the argument may
				// contain braces but not ")".
				placeHolder = placeHolder.Substring(0, placeHolder.IndexOf("}", placeHolder.IndexOf(")")) + 1);

				val = "";
				string function = null;
				string parameter = null;
				try
				{
					// The function name includes the leading "{path.", and the argument is
					// everything between the first "(" and the first ")".
					function = placeHolder.Substring( 0, placeHolder.IndexOf("(") );
					parameter = placeHolder.Substring(function.Length + 1, placeHolder.IndexOf(")") - function.Length - 1);

					// Extension, DirectoryName, FileName and FileNameWithoutExtension call the
					// Path methods of the same name. Any other function yields "", and when a call
					// throws, the argument itself is used.
					switch (function)
					{
						case "{path.Extension":
							val = Path.GetExtension(parameter);
							break;
						case "{path.DirectoryName":
							val = Path.GetDirectoryName(parameter);
							break;
						case "{path.FileName":
							val = Path.GetFileName(parameter);
							break;
						case "{path.FileNameWithoutExtension":
							val = Path.GetFileNameWithoutExtension(parameter);
							break;
					}
				}
				catch
				{
					if (!string.IsNullOrEmpty(parameter))
					{
						val = parameter;
					}
				}
				format = format.Replace(placeHolder, val);
				tag = format.IndexOf("{path.");
			}
			return format;
		}

		/// <summary>
		/// The placeholder {name 'format' as it stands in text, with its closing brace when one
		/// follows, so that a brace missing after the quote still lets it be replaced.
		/// </summary>
		private static string quotedPlaceHolder(string text, string name, string dbformat)
		{
			string placeHolder = "{" + name + " '" + dbformat + "'";
			return text.IndexOf(placeHolder + "}") != -1 ? placeHolder + "}" : placeHolder;
		}

		/// <summary>
		/// Applies only the built-in placeholders ({date}, {guid}, {path...}), with no request
		/// values. The words uppercase or lowercase anywhere in the text are removed, the text is
		/// trimmed, and the case change is applied to the whole result at the end. Example:
		/// "uppercase {path.Extension(a.txt)}" gives ".TXT". On any failure the text is returned as
		/// far as it was processed; null or empty text comes back unchanged.
		/// </summary>
		public static string FormatText(string text)
		{
			try
			{
				if (string.IsNullOrEmpty(text))
				{
					return text;
				}

				bool toUpper = false;
				bool toLower = false;

				string dbformat;
				if (text.IndexOf("uppercase") > -1)
				{
					toUpper = true;
					text = text.Replace("uppercase", "").Trim();
				}

				if (text.IndexOf("lowercase") > -1)
				{
					toLower = true;
					text = text.Replace("lowercase", "").Trim();
				}

				// build-in functions
				DateTime now = DateTime.Now;
				if (text.IndexOf("{date}") != -1)
				{
					text = text.Replace("{date}", now.ToString());
				}
				if (text.IndexOf("{date ") != -1)
				{
					while (text.IndexOf("{date '") != -1)
					{
						dbformat = text.Substring(text.IndexOf("{date '") + 7);
						dbformat = dbformat.Substring(0, dbformat.IndexOf("'"));
						string placeHolder = quotedPlaceHolder(text, "date", dbformat);
						try
						{
							text = text.Replace(placeHolder, now.ToString(dbformat));
						}
						catch
						{
							text = text.Replace(placeHolder, "");
						}
					}
				}

				Guid guid = Guid.NewGuid();
				if (text.IndexOf("{guid}") != -1)
				{
					text = text.Replace("{guid}", guid.ToString());
				}
				if (text.IndexOf("{guid ") != -1)
				{
					if (text.IndexOf("{guid 'hash'}") != -1)
					{
						text = text.Replace("{guid 'hash'}", guid.GetHashCode().ToString("x"));
					}
					while (text.IndexOf("{guid '") != -1)
					{
						dbformat = text.Substring(text.IndexOf("{guid '") + 7);
						dbformat = dbformat.Substring(0, dbformat.IndexOf("'"));
						string placeHolder = quotedPlaceHolder(text, "guid", dbformat);
						try
						{
							text = text.Replace(placeHolder, guid.ToString(dbformat));
						}
						catch
						{
							text = text.Replace(placeHolder, "");
						}
					}
				}

				// path.
				int tag = text.IndexOf("{path.");
				// Same placeholder parsing and function mapping as the {path.} loop in
				// ToString(format).
				string placeholder, val, function, parameter;
				while (tag > -1)
				{
					placeholder = text.Substring(tag);
					placeholder = placeholder.Substring(0, placeholder.IndexOf("}", placeholder.IndexOf(")")) + 1);

					val = "";
					function = null;
					parameter = null;
					try
					{
						function = placeholder.Substring(0, placeholder.IndexOf("("));
						parameter = placeholder.Substring(function.Length + 1, placeholder.IndexOf(")") - function.Length - 1);

						switch (function)
						{
							case "{path.Extension":
								val = Path.GetExtension(parameter);
								break;
							case "{path.DirectoryName":
								val = Path.GetDirectoryName(parameter);
								break;
							case "{path.FileName":
								val = Path.GetFileName(parameter);
								break;
							case "{path.FileNameWithoutExtension":
								val = Path.GetFileNameWithoutExtension(parameter);
								break;
						}
					}
					catch
					{
						if (!string.IsNullOrEmpty(parameter))
						{
							val = parameter;
						}
					}
					text = text.Replace(placeholder, val);
					tag = text.IndexOf("{path.");
				}

				// Lowercase runs first and uppercase second, so a text naming both ends in upper
				// case.
				if (toLower == true)
				{
					text = text.ToLower();
				}
				if (toUpper == true)
				{
					text = text.ToUpper();
				}
			}
			catch
			{ }
			return text;
		}

		#endregion

		#region HNDocument   ================================================
		/// <summary>
		/// Representitive class of the Document element in an Request XML file.
		/// </summary>
		public class HNDocument
		{
			#region HNDocument properties   ========================================
			/// <summary>
			/// Document fields start with defaults: a DocId from a new Guid's hash code in hex,
			/// Effective true, Audience "Production", PubAction "Publish", Status "Pending",
			/// Version 0, and QueueDate and TransformationDate set to the construction time. Most
			/// of the others start as new empty instances.
			/// </summary>
			protected HNString DOC_ID = (HNString)Guid.NewGuid().GetHashCode().ToString("x");
			public HNString DocId
			{
				get { return DOC_ID; }
				set { DOC_ID = value; }
			}

			protected HNBoolean EFFECTIVE = (HNBoolean)true;
			public HNBoolean Effective
			{
				get { return EFFECTIVE; }
				set { EFFECTIVE = value; }
			}

			protected HNString AUDIENCE = (HNString)"Production";
			public HNString Audience
			{
				get { return AUDIENCE; }
				set { AUDIENCE = value; }
			}

			protected HNString PUB_ACTION = (HNString)"Publish";
			public HNString PubAction
			{
				get { return PUB_ACTION; }
				set { PUB_ACTION = value; }
			}

			protected HNDateTime QUEUE_DATE = (HNDateTime)DateTime.Now;
			public HNDateTime QueueDate
			{
				get { return QUEUE_DATE; }
				set { QUEUE_DATE = value; }
			}

			protected HNDateTime TRANSFORMATION_DATE = (HNDateTime)DateTime.Now;
			public HNDateTime TransformationDate
			{
				get { return TRANSFORMATION_DATE; }
				set { TRANSFORMATION_DATE = value; }
			}

			protected HNString STATUS = (HNString)"Pending";
			public HNString Status
			{
				get { return STATUS; }
				set { STATUS = value; }
			}

			protected HNString KT_SERVER = new HNString();
			public HNString KtServer
			{
				get { return KT_SERVER; }
				set { KT_SERVER = value; }
			}

			protected HNInt16 RETRY_FAILED = new HNInt16();
			public HNInt16 RetryFailed
			{
				get { return RETRY_FAILED; }
				set { RETRY_FAILED = value; }
			}

			protected HNString PUB_ID = new HNString();
			public HNString PubId
			{
				get { return PUB_ID; }
				set { PUB_ID = value; }
			}

			protected HNString DOC_TYPE = new HNString();
			public HNString DocType
			{
				get { return DOC_TYPE; }
				set { DOC_TYPE = value; }
			}

			protected HNString PUB_TITLE = new HNString();
			public HNString PubTitle
			{
				get { return PUB_TITLE; }
				set { PUB_TITLE = value; }
			}

			protected HNInt64 VERSION = (HNInt64)0;
			public HNInt64 Version
			{
				get { return VERSION; }
				set { VERSION = value; }
			}

			protected HNString FOLDER_ID = new HNString();
			public HNString FolderId
			{
				get { return FOLDER_ID; }
				set { FOLDER_ID = value; }
			}

			protected HNString PUB_CATEGORY = new HNString();
			public HNString PubCategory
			{
				get { return PUB_CATEGORY; }
				set { PUB_CATEGORY = value; }
			}

			protected HNString DOCUMENT_TITLE = new HNString();
			public HNString DocumentTitle
			{
				get { return DOCUMENT_TITLE; }
				set { DOCUMENT_TITLE = value; }
			}

			protected HNString DISPLAY_VERSION = new HNString();
			public HNString DisplayVersion
			{
				get { return DISPLAY_VERSION; }
				set { DISPLAY_VERSION = value; }
			}

			protected HNString FOLDER_PATH = new HNString();
			public HNString FolderPath
			{
				get { return FOLDER_PATH; }
				set { FOLDER_PATH = value; }
			}

			protected HNString LANGUAGE = new HNString();
			public HNString Language
			{
				get { return LANGUAGE; }
				set { LANGUAGE = value; }
			}

			protected HNDateTime REQUEST_PUBLICATION_DATE = new HNDateTime();
			public HNDateTime RequestPublicationDate
			{
				get { return REQUEST_PUBLICATION_DATE; }
				set { REQUEST_PUBLICATION_DATE = value; }
			}

			protected HNDateTime REQUEST_EFFECTIVE_DATE = new HNDateTime();
			public HNDateTime RequestEffectiveDate
			{
				get { return REQUEST_EFFECTIVE_DATE; }
				set { REQUEST_EFFECTIVE_DATE = value; }
			}

			protected HNDateTime REQUEST_EXPIRATION_DATE = new HNDateTime();
			public HNDateTime RequestExpirationDate
			{
				get { return REQUEST_EXPIRATION_DATE; }
				set { REQUEST_EXPIRATION_DATE = value; }
			}

			protected HNString DMS = new HNString();
			public HNString Dms
			{
				get { return DMS; }
				set { DMS = value; }
			}

			protected HNString REFERENCE_DMS = new HNString();
			public HNString ReferenceDms
			{
				get { return REFERENCE_DMS; }
				set { REFERENCE_DMS = value; }
			}

			protected HNString PUB_DATABASE_PROD = new HNString();
			public HNString PubDatabaseProd
			{
				get { return PUB_DATABASE_PROD; }
				set { PUB_DATABASE_PROD = value; }
			}

			protected HNString URL_TARGET_PROD = new HNString();
			public HNString UrlTargetProd
			{
				get { return URL_TARGET_PROD; }
				set { URL_TARGET_PROD = value; }
			}

			protected HNString SCHEMA_NAME = new HNString();
			public HNString SchemaName
			{
				get { return SCHEMA_NAME; }
				set { SCHEMA_NAME = value; }
			}

			protected HNString NOTIFICATION_EMAIL_APP = new HNString();
			public HNString NotificationEmailApp
			{
				get { return NOTIFICATION_EMAIL_APP; }
				set { NOTIFICATION_EMAIL_APP = value; }
			}

			protected HNString NOTIFICATION_EMAIL_PROD = new HNString();
			public HNString NotificationEmailProd
			{
				get { return NOTIFICATION_EMAIL_PROD; }
				set { NOTIFICATION_EMAIL_PROD = value; }
			}

			protected HNDateTime LAST_MOD_DATE = new HNDateTime();
			public HNDateTime LastModDate
			{
				get { return LAST_MOD_DATE; }
				set { LAST_MOD_DATE = value; }
			}

			protected HNString LAST_MOD_BY = new HNString();
			public HNString LastModBy
			{
				get { return LAST_MOD_BY; }
				set { LAST_MOD_BY = value; }
			}

			protected HNDateTime LAST_APPROVAL_DATE = new HNDateTime();
			public HNDateTime LastApprovalDate
			{
				get { return LAST_APPROVAL_DATE; }
				set { LAST_APPROVAL_DATE = value; }
			}

			protected HNString LAST_APPROVER = new HNString();
			public HNString LastApprover
			{
				get { return LAST_APPROVER; }
				set { LAST_APPROVER = value; }
			}

			protected HNBoolean EFFECTIVE_AP = new HNBoolean();
			public HNBoolean EffectiveAP
			{
				get { return EFFECTIVE_AP; }
				set { EFFECTIVE_AP = value; }
			}

			protected HNString STATUS_AP = new HNString();
			public HNString StatusAP
			{
				get { return STATUS_AP; }
				set { STATUS_AP = value; }
			}

			protected HNString COMMENT = new HNString();
			public HNString Comment
			{
				get { return COMMENT; }
				set { COMMENT = value; }
			}

			protected HNString SEARCH_DATA = new HNString();
			public HNString SearchData
			{
				get { return SEARCH_DATA; }
				set { SEARCH_DATA = value; }
			}

			protected HNString XML_SOURCE = new HNString();
			public HNString XmlSource
			{
				get { return XML_SOURCE; }
				set { XML_SOURCE = value; }
			}

			protected HNString SOURCE_FILENAME = new HNString();
			public HNString SourceFileName
			{
				get { return SOURCE_FILENAME; }
				set { SOURCE_FILENAME = value; }
			}

			/// <summary>
			/// The three HNBlob fields start null and are filled only by Load. They are not part of
			/// the XML that SerializeToXml writes.
			/// </summary>
			protected HNBlob SOURCE_FILE;
			public HNBlob SourceFile
			{
				get { return SOURCE_FILE; }
				set { SOURCE_FILE = value; }
			}

			protected HNBlob ADDITIONAL_FILE;
			public HNBlob AdditionalFile
			{
				get { return ADDITIONAL_FILE; }
				set { ADDITIONAL_FILE = value; }
			}

			protected HNBlob TRANSFORMATION_FILE;
			public HNBlob TransformationFile
			{
				get { return TRANSFORMATION_FILE; }
				set { TRANSFORMATION_FILE = value; }
			}

			protected HNString CUSTOM1 = new HNString();
			public HNString Custom1
			{
				get { return CUSTOM1; }
				set { CUSTOM1 = value; }
			}

			protected HNString CUSTOM2 = new HNString();
			public HNString Custom2
			{
				get { return CUSTOM2; }
				set { CUSTOM2 = value; }
			}

			protected HNString CUSTOM3 = new HNString();
			public HNString Custom3
			{
				get { return CUSTOM3; }
				set { CUSTOM3 = value; }
			}

			protected HNString CUSTOM4 = new HNString();
			public HNString Custom4
			{
				get { return CUSTOM4; }
				set { CUSTOM4 = value; }
			}

			protected HNString CUSTOM5 = new HNString();
			public HNString Custom5
			{
				get { return CUSTOM5; }
				set { CUSTOM5 = value; }
			}

			protected HNString CUSTOM6 = new HNString();
			public HNString Custom6
			{
				get { return CUSTOM6; }
				set { CUSTOM6 = value; }
			}

			protected HNString CUSTOM7 = new HNString();
			public HNString Custom7
			{
				get { return CUSTOM7; }
				set { CUSTOM7 = value; }
			}

			protected HNDateTime CUSTOM_DATE = new HNDateTime();
			public HNDateTime CustomDate
			{
				get { return CUSTOM_DATE; }
				set { CUSTOM_DATE = value; }
			}

			protected HNString VTM_DATA = new HNString();
			public HNString VtmData
			{
				get { return VTM_DATA; }
				set { VTM_DATA = value; }
			}

			protected HNString TRANSFORMER = new HNString();
			public HNString Transformer
			{
				get { return TRANSFORMER; }
				set { TRANSFORMER = value; }
			}

			protected HNBoolean EFFECTIVE_VERSION_MANAGEMENT = new HNBoolean();
			public HNBoolean EffectiveVersionManagement
			{
				get { return EFFECTIVE_VERSION_MANAGEMENT; }
				set { EFFECTIVE_VERSION_MANAGEMENT = value; }
			}

			protected HNInt16 EFFECTIVE_VERSION_RETENTION = new HNInt16();
			public HNInt16 EffectiveVersionRetention
			{
				get { return EFFECTIVE_VERSION_RETENTION; }
				set { EFFECTIVE_VERSION_RETENTION = value; }
			}

			protected HNString NON_EFFECTIVE_VERSION_RETENTION = new HNString();
			public HNString NonEffectiveVersionRetention
			{
				get { return NON_EFFECTIVE_VERSION_RETENTION; }
				set { NON_EFFECTIVE_VERSION_RETENTION = value; }
			}

			protected HNString PUBLICATION_READERS = new HNString();
			public HNString PublicationReaders
			{
				get { return PUBLICATION_READERS; }
				set { PUBLICATION_READERS = value; }
			}
            /// <summary>PubInfo.DocId for the version from the same Publication that will be effective when the current PubInfo becomes effective.</summary>
            public HNString PreviousPubInfoDocId = new HNString();
            /// <summary>EffectiveDocId for the version from the same Publication that will be effective when the current PubInfo becomes effective.</summary>
            public HNString PreviousEffectiveDocId = new HNString();
			#endregion ========================================


			/// <summary>
			/// Instantiate a new HNDocument Instance
			/// </summary>
			public HNDocument() { }


			/// <summary>
			/// Fills the fields from the reader's current row by column position, not by name, so
			/// the reader must already be on a row. The query must return 56 columns, ordinals 0 to
			/// 55, in exactly this order, starting with the document id and ending with the
			/// publication readers. PreviousPubInfoDocId and PreviousEffectiveDocId are not read
			/// and keep their values.
			/// </summary>
			public void Load(SqlDataReader reader)
			{
				int index = 0;

				// index++ passes the current ordinal and then advances it, so inserting or
				// removing one line shifts every later column.
				DOC_ID = new HNString(reader, index++);
				EFFECTIVE = new HNBoolean(reader, index++);
				AUDIENCE = new HNString(reader, index++);
				PUB_ACTION = new HNString(reader, index++);
				QUEUE_DATE = new HNDateTime(reader, index++);
				TRANSFORMATION_DATE = new HNDateTime(reader, index++);
				STATUS = new HNString(reader, index++);
				KT_SERVER = new HNString(reader, index++);
				RETRY_FAILED = new HNInt16(reader, index++);
				PUB_ID = new HNString(reader, index++);
				DOC_TYPE = new HNString(reader, index++);
				PUB_TITLE = new HNString(reader, index++);
				VERSION = new HNInt64(reader, index++);
				FOLDER_ID = new HNString(reader, index++);
				PUB_CATEGORY = new HNString(reader, index++);
				DOCUMENT_TITLE = new HNString(reader, index++);
				DISPLAY_VERSION = new HNString(reader, index++);
				FOLDER_PATH = new HNString(reader, index++);
				LANGUAGE = new HNString(reader, index++);
				REQUEST_PUBLICATION_DATE = new HNDateTime(reader, index++);
				REQUEST_EFFECTIVE_DATE = new HNDateTime(reader, index++);
				REQUEST_EXPIRATION_DATE = new HNDateTime(reader, index++);
				DMS = new HNString(reader, index++);
				REFERENCE_DMS = new HNString(reader, index++);
				PUB_DATABASE_PROD = new HNString(reader, index++);
				URL_TARGET_PROD = new HNString(reader, index++);
				SCHEMA_NAME = new HNString(reader, index++);
				NOTIFICATION_EMAIL_APP = new HNString(reader, index++);
				NOTIFICATION_EMAIL_PROD = new HNString(reader, index++);
				LAST_MOD_DATE = new HNDateTime(reader, index++);
				LAST_MOD_BY = new HNString(reader, index++);
				LAST_APPROVAL_DATE = new HNDateTime(reader, index++);
				LAST_APPROVER = new HNString(reader, index++);
				EFFECTIVE_AP = new HNBoolean(reader, index++);
				STATUS_AP = new HNString(reader, index++);
				COMMENT = new HNString(reader, index++);
				SEARCH_DATA = new HNString(reader, index++);
				XML_SOURCE = new HNString(reader, index++);
				SOURCE_FILENAME = new HNString(reader, index++);
				SOURCE_FILE = new HNBlob(reader, index++);
				ADDITIONAL_FILE = new HNBlob(reader, index++);
				TRANSFORMATION_FILE = new HNBlob(reader, index++);
				CUSTOM1 = new HNString(reader, index++);
				CUSTOM2 = new HNString(reader, index++);
				CUSTOM3 = new HNString(reader, index++);
				CUSTOM4 = new HNString(reader, index++);
				CUSTOM5 = new HNString(reader, index++);
				CUSTOM6 = new HNString(reader, index++);
				CUSTOM7 = new HNString(reader, index++);
				CUSTOM_DATE = new HNDateTime(reader, index++);
				VTM_DATA = new HNString(reader, index++);
				TRANSFORMER = new HNString(reader, index++);
				EFFECTIVE_VERSION_MANAGEMENT = new HNBoolean(reader, index++);
				EFFECTIVE_VERSION_RETENTION = new HNInt16(reader, index++);
				NON_EFFECTIVE_VERSION_RETENTION = new HNString(reader, index++);
				PUBLICATION_READERS = new HNString(reader, index++);
			}
		}
		#endregion ========================================
	}
}
