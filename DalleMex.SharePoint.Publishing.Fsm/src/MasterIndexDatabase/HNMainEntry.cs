/*
 * Holds one master index entry as typed HN values and derives a content hash for it. The first
 * constructor creates an entry from a document id alone. The second copies an incoming
 * HNSoapMessage field by field, computing a display version and defaulting the publication date.
 * String properties pass their values through HNMasterIndexDatabase.EnsureMaximumSize with a
 * per-field limit, while dates, flags, blobs and a few long texts are stored as given. IsPublished
 * reads either the production or the application status pair. GetHashCode hashes the XML source
 * after removing parts chosen by two static settings shared by all entries, and caches the result.
 */
using System;
using System.Xml;
using Common = DalleMex.Common;

namespace DalleMex.SharePoint.Publishing.Fsm.MasterIndexDatabase 
{
	public class HNMainEntry 
	{
		private const string traceCategory = "HNMainEntry";
		/// <summary>
		/// Shared by every entry: a semicolon-separated list of metadata names to drop from the XML
		/// before hashing. Each piece is trimmed and blank pieces are skipped, so "author;
		/// ;modified;" removes the metadata named author and modified.
		/// </summary>
		public static string ExcludedMetaDataNames;
		/// <summary>
		/// Shared by every entry. When true, the request_publication_date element is removed before
		/// hashing, so entries that differ only in that date hash alike.
		/// </summary>
		public static bool IsDefaultRequestPublicationDate;

		/// <summary>
		/// Cached hash. Zero means not yet computed, so a hash that really is zero is recomputed on
		/// every call. Nothing resets it when XmlSource or the static settings change.
		/// </summary>
		private int hashCode;

		// Settable properties
		Common.HNString docId = new Common.HNString();
		/// <summary>
		/// Each string setter passes the value to EnsureMaximumSize with the limit shown, here 64.
		/// Field initializers and the docId constructor assign fields directly and skip that call.
		/// </summary>
		public Common.HNString DocId { get { return docId; } set { docId = HNMasterIndexDatabase.EnsureMaximumSize(value, 64); } }
		Common.HNString pubId = new Common.HNString("");
		public Common.HNString PubId { get { return pubId; } set { pubId = HNMasterIndexDatabase.EnsureMaximumSize(value, 64); } }
		Common.HNString folderId = new Common.HNString();
		public Common.HNString FolderId { get { return folderId; } set { folderId = HNMasterIndexDatabase.EnsureMaximumSize(value, 64); } }
		Common.HNString pubCategory = new Common.HNString();
		/// <summary>
		/// Limits vary by field: 64 for ids, codes and option strings; 254 for titles, categories,
		/// file names and e-mails; 128 for Language; 384 for the folder path and custom fields; 512
		/// for DMS reference, target URL and menu data; 32 for DisplayVersion; 50 for Dms.
		/// </summary>
		public Common.HNString PubCategory { get { return pubCategory; } set { pubCategory = HNMasterIndexDatabase.EnsureMaximumSize(value, 254); } }
		Common.HNString pubTitle = new Common.HNString();
		public Common.HNString PubTitle { get { return pubTitle; } set { pubTitle = HNMasterIndexDatabase.EnsureMaximumSize(value, 254); } }
		Common.HNString documentTitle = new Common.HNString();
		public Common.HNString DocumentTitle { get { return documentTitle; } set { documentTitle = HNMasterIndexDatabase.EnsureMaximumSize(value, 254); } }
		Common.HNString docType = new Common.HNString();
		public Common.HNString DocType { get { return docType; } set { docType = HNMasterIndexDatabase.EnsureMaximumSize(value, 64); } }
		Common.HNInt64 version = new Common.HNInt64();
		/// <summary>
		/// Raw 64-bit version with no size check; the message constructor derives DisplayVersion
		/// from it.
		/// </summary>
		public Common.HNInt64 Version { get { return version; } set { version = value; } }
		Common.HNString displayVersion = new Common.HNString();
		public Common.HNString DisplayVersion { get { return displayVersion; } set { displayVersion = HNMasterIndexDatabase.EnsureMaximumSize(value, 32); } }
		Common.HNString folderPath = new Common.HNString();
		public Common.HNString FolderPath { get { return folderPath; } set { folderPath = HNMasterIndexDatabase.EnsureMaximumSize(value, 384); } }
		Common.HNString language = new Common.HNString();
		public Common.HNString Language { get { return language; } set { language = HNMasterIndexDatabase.EnsureMaximumSize(value, 128); } }
		Common.HNBoolean requestPriority = new Common.HNBoolean();
		public Common.HNBoolean RequestPriority { get { return requestPriority; } set { requestPriority = value; } }
		Common.HNDateTime requestPublicationDate = new Common.HNDateTime();
		public Common.HNDateTime RequestPublicationDate { get { return requestPublicationDate; } set { requestPublicationDate = value; } }
		Common.HNDateTime requestEffectiveDate = new Common.HNDateTime();
		public Common.HNDateTime RequestEffectiveDate { get { return requestEffectiveDate; } set { requestEffectiveDate = value; } }
		Common.HNDateTime requestExpirationDate = new Common.HNDateTime();
		public Common.HNDateTime RequestExpirationDate { get { return requestExpirationDate; } set { requestExpirationDate = value; } }
		Common.HNBoolean effectiveApp = new Common.HNBoolean();
		public Common.HNBoolean EffectiveApp { get { return effectiveApp; } set { effectiveApp = value; } }
		Common.HNBoolean effectiveProd = new Common.HNBoolean();
		public Common.HNBoolean EffectiveProd { get { return effectiveProd; } set { effectiveProd = value; } }
		Common.HNString statusApp = new Common.HNString();
		public Common.HNString StatusApp { get { return statusApp; } set { statusApp = HNMasterIndexDatabase.EnsureMaximumSize(value, 64); } }
		Common.HNString statusProd = new Common.HNString();
		public Common.HNString StatusProd { get { return statusProd; } set { statusProd = HNMasterIndexDatabase.EnsureMaximumSize(value, 64); } }
		Common.HNString xmlSource = new Common.HNString();
		/// <summary>
		/// No size limit. This is the XML text GetHashCode parses, so it has to be a well-formed
		/// document for the hash to reflect its content.
		/// </summary>
		public Common.HNString XmlSource { get { return xmlSource; } set { xmlSource = value; } }
		Common.HNString sourceFileName = new Common.HNString();
		public Common.HNString SourceFileName { get { return sourceFileName; } set { sourceFileName = HNMasterIndexDatabase.EnsureMaximumSize(value, 254); } }
		Common.HNString referenceDms = new Common.HNString();
		public Common.HNString ReferenceDms { get { return referenceDms; } set { referenceDms = HNMasterIndexDatabase.EnsureMaximumSize(value, 512); } }
		Common.HNString pubDatabaseProd = new Common.HNString();
		public Common.HNString PubDatabaseProd { get { return pubDatabaseProd; } set { pubDatabaseProd = HNMasterIndexDatabase.EnsureMaximumSize(value, 64); } }
		Common.HNString urlTargetProd = new Common.HNString();
		public Common.HNString UrlTargetProd { get { return urlTargetProd; } set { urlTargetProd = HNMasterIndexDatabase.EnsureMaximumSize(value, 512); } }
		Common.HNBoolean transformedFormat = new Common.HNBoolean();
		public Common.HNBoolean TransformedFormat { get { return transformedFormat; } set { transformedFormat = value; } }
		Common.HNString transformedOptions = new Common.HNString();
		public Common.HNString TransformedOptions { get { return transformedOptions; } set { transformedOptions = HNMasterIndexDatabase.EnsureMaximumSize(value, 64); } }
		Common.HNString xslt = new Common.HNString();
		public Common.HNString Xslt { get { return xslt; } set { xslt = HNMasterIndexDatabase.EnsureMaximumSize(value, 64); } }
		Common.HNBoolean audioFormat = new Common.HNBoolean();
		public Common.HNBoolean AudioFormat { get { return audioFormat; } set { audioFormat = value; } }
		Common.HNString audioOptions = new Common.HNString();
		public Common.HNString AudioOptions { get { return audioOptions; } set { audioOptions = HNMasterIndexDatabase.EnsureMaximumSize(value, 64); } }
		Common.HNBoolean flashFormat = new Common.HNBoolean();
		public Common.HNBoolean FlashFormat { get { return flashFormat; } set { flashFormat = value; } }
		Common.HNString flashOptions = new Common.HNString();
		public Common.HNString FlashOptions { get { return flashOptions; } set { flashOptions = HNMasterIndexDatabase.EnsureMaximumSize(value, 64); } }
		Common.HNBoolean pdfFormat = new Common.HNBoolean();
		public Common.HNBoolean PdfFormat { get { return pdfFormat; } set { pdfFormat = value; } }
		Common.HNBoolean pdfAFormat = new Common.HNBoolean();
		public Common.HNBoolean PdfAFormat { get { return pdfAFormat; } set { pdfAFormat = value; } }
		Common.HNString pdfOptions = new Common.HNString();
		public Common.HNString PdfOptions { get { return pdfOptions; } set { pdfOptions = HNMasterIndexDatabase.EnsureMaximumSize(value, 64); } }
		Common.HNBoolean htmlFormat = new Common.HNBoolean();
		public Common.HNBoolean HtmlFormat { get { return htmlFormat; } set { htmlFormat = value; } }
		Common.HNString htmlOptions = new Common.HNString();
		public Common.HNString HtmlOptions { get { return htmlOptions; } set { htmlOptions = HNMasterIndexDatabase.EnsureMaximumSize(value, 64); } }
		Common.HNBoolean sourceFormat = new Common.HNBoolean();
		public Common.HNBoolean SourceFormat { get { return sourceFormat; } set { sourceFormat = value; } }
		Common.HNString sourceOptions = new Common.HNString();
		public Common.HNString SourceOptions { get { return sourceOptions; } set { sourceOptions = HNMasterIndexDatabase.EnsureMaximumSize(value, 64); } }
		Common.HNString schemaName = new Common.HNString();
		public Common.HNString SchemaName { get { return schemaName; } set { schemaName = HNMasterIndexDatabase.EnsureMaximumSize(value, 64); } }
		Common.HNString notificationEmailApp = new Common.HNString();
		public Common.HNString NotificationEmailApp { get { return notificationEmailApp; } set { notificationEmailApp = HNMasterIndexDatabase.EnsureMaximumSize(value, 254); } }
		Common.HNString notificationEmailProd = new Common.HNString();
		public Common.HNString NotificationEmailProd { get { return notificationEmailProd; } set { notificationEmailProd = HNMasterIndexDatabase.EnsureMaximumSize(value, 254); } }
		Common.HNDateTime lastModDate = new Common.HNDateTime();
		public Common.HNDateTime LastModDate { get { return lastModDate; } set { lastModDate = value; } }
		Common.HNString lastModBy = new Common.HNString();
		public Common.HNString LastModBy { get { return lastModBy; } set { lastModBy = HNMasterIndexDatabase.EnsureMaximumSize(value, 64); } }
		Common.HNDateTime lastApprovalDate = new Common.HNDateTime();
		public Common.HNDateTime LastApprovalDate { get { return lastApprovalDate; } set { lastApprovalDate = value; } }
		Common.HNString lastApprover = new Common.HNString();
		public Common.HNString LastApprover { get { return lastApprover; } set { lastApprover = HNMasterIndexDatabase.EnsureMaximumSize(value, 64); } }
		Common.HNString comment = new Common.HNString();
		public Common.HNString Comment { get { return comment; } set { comment = value; } }
		Common.HNString searchData = new Common.HNString();
		public Common.HNString SearchData { get { return searchData; } set { searchData = value; } }
		Common.HNString dms = new Common.HNString();
		public Common.HNString Dms { get { return dms; } set { dms = HNMasterIndexDatabase.EnsureMaximumSize(value, 50); } }
		Common.HNBlob source = new Common.HNBlob();
		public Common.HNBlob Source { get { return source; } set { source = value; } }
		Common.HNBlob additionalFile = new Common.HNBlob();
		public Common.HNBlob AdditionalFile { get { return additionalFile; } set { additionalFile = value; } }
		Common.HNBlob ps = new Common.HNBlob();
		public Common.HNBlob Ps { get { return ps; } set { ps = value; } }
		/// <summary>
		/// Custom1 to Custom7, CustomDate and InfoMapperMenuData have no initializer. Unlike the
		/// other fields, they stay null on an entry built with the docId constructor.
		/// </summary>
		Common.HNString custom1;
		public Common.HNString Custom1 { get { return custom1; } set { custom1 = HNMasterIndexDatabase.EnsureMaximumSize(value, 384); } }
		Common.HNString custom2;
		public Common.HNString Custom2 { get { return custom2; } set { custom2 = HNMasterIndexDatabase.EnsureMaximumSize(value, 384); } }
		Common.HNString custom3;
		public Common.HNString Custom3 { get { return custom3; } set { custom3 = HNMasterIndexDatabase.EnsureMaximumSize(value, 384); } }
		Common.HNString custom4;
		public Common.HNString Custom4 { get { return custom4; } set { custom4 = HNMasterIndexDatabase.EnsureMaximumSize(value, 384); } }
		Common.HNString custom5;
		public Common.HNString Custom5 { get { return custom5; } set { custom5 = HNMasterIndexDatabase.EnsureMaximumSize(value, 384); } }
		Common.HNString custom6;
		public Common.HNString Custom6 { get { return custom6; } set { custom6 = HNMasterIndexDatabase.EnsureMaximumSize(value, 384); } }
		Common.HNString custom7;
		public Common.HNString Custom7 { get { return custom7; } set { custom7 = HNMasterIndexDatabase.EnsureMaximumSize(value, 384); } }
		Common.HNDateTime customDate;
		public Common.HNDateTime CustomDate { get { return customDate; } set { customDate = value; } }
		Common.HNString infoMapperMenuData;
		public Common.HNString InfoMapperMenuData { get { return infoMapperMenuData; } set { infoMapperMenuData = HNMasterIndexDatabase.EnsureMaximumSize(value, 512); } }

		/// <summary>
		/// Sets only the id, bypassing the DocId setter and its 64 limit; every other field keeps
		/// its initializer value.
		/// </summary>
		public HNMainEntry(Common.HNString docId) 
		{
			this.docId = docId;
		}

		/// <summary>
		/// Copies the message through the property setters so every size limit applies. Status,
		/// effective flags, UrlTargetProd, LastApprovalDate, LastApprover and Ps are not taken from
		/// the message but set to fresh empty values.
		/// </summary>
		public HNMainEntry(Common.HNSoapMessage hnSoapMessage) 
		{
			this.DocId = hnSoapMessage.Doc_ID;
			this.PubId = hnSoapMessage.Pub_ID;
			this.FolderId = hnSoapMessage.Folder_ID;
			this.PubCategory = hnSoapMessage.Pub_Category;
			this.PubTitle = hnSoapMessage.Pub_Title;
			this.DocumentTitle = hnSoapMessage.Document_Title;
			this.DocType = hnSoapMessage.Doc_Type;
			// Version is stored as received; the local copy below replaces zero only for the
			// display string.
			this.Version = hnSoapMessage.Version;

			// A version of zero is read as 2^16, which shows as "0.1" below. The major part is
			// bits 32 to 47 and the minor part is bits 16 to 31. Example: 0x0000_0002_0003_0000
			// gives "2.3".
			Int64 version = (hnSoapMessage.Version.Value == 0)? (Int64)Math.Pow(2, 16) : hnSoapMessage.Version.Value;
			// Shifting left by 16 drops bits 48 to 63, and the arithmetic right shift by 48 brings
			// bits 32 to 47 down sign-extended. The result lies between -32768 and 32767, so
			// Convert.ToInt16 cannot overflow, and with bit 47 set the major part prints negative.
			Int16 majorVersion = System.Convert.ToInt16(version << 16 >> 48);
			// The same shifts with a left shift of 32 isolate bits 16 to 31; bits 0 to 15 never
			// reach the display string.
			Int16 minorVersion = System.Convert.ToInt16(version << 32 >> 48);
			this.DisplayVersion = (Common.HNString) string.Format("{0}.{1}", majorVersion, minorVersion);

			this.FolderPath = hnSoapMessage.Folder_Path;
			this.Language = hnSoapMessage.Language;
			this.RequestPriority = hnSoapMessage.Request_Priority;
			// A null requested publication date becomes the current local time, so the stored
			// value here is never null.
			this.RequestPublicationDate = (hnSoapMessage.Request_Publication_Date.IsNull) ? 
				new Common.HNDateTime(System.DateTime.Now) : hnSoapMessage.Request_Publication_Date;
			this.RequestEffectiveDate = hnSoapMessage.Request_Effective_Date;
			this.RequestExpirationDate = hnSoapMessage.Request_Expiration_Date;
			this.EffectiveApp = new Common.HNBoolean();
			this.EffectiveProd = new Common.HNBoolean();
			this.StatusApp = new Common.HNString();
			this.StatusProd = new Common.HNString();
			// XmlSource comes from the message's CreateXmlSource and is the text GetHashCode later
			// hashes.
			this.XmlSource = (Common.HNString) hnSoapMessage.CreateXmlSource();
			this.SourceFileName = hnSoapMessage.Source_Filename;
			this.ReferenceDms = hnSoapMessage.Reference_DMS;
			this.PubDatabaseProd = hnSoapMessage.Pub_Database_Prod;
			this.UrlTargetProd = new Common.HNString();
			this.TransformedFormat = hnSoapMessage.Transformed_Format;
			this.TransformedOptions = hnSoapMessage.Transformed_Options;
			this.Xslt = hnSoapMessage.XSLT_Name;
			this.AudioFormat = hnSoapMessage.Audio_Format;
			this.AudioOptions = hnSoapMessage.Audio_Options;
			this.FlashFormat = hnSoapMessage.Flash_Format;
			this.FlashOptions = hnSoapMessage.Flash_Options;
			this.PdfFormat = hnSoapMessage.PDF_Format;
			this.PdfAFormat = hnSoapMessage.PDFA_Format;
			this.PdfOptions = hnSoapMessage.PDF_Options;
			this.HtmlFormat = hnSoapMessage.HTML_Format;
			this.HtmlOptions = hnSoapMessage.HTML_Options;
			this.SourceFormat = hnSoapMessage.Source_Format;
			this.SourceOptions = hnSoapMessage.Source_Options;
			this.SchemaName = hnSoapMessage.Schema_Name;
			this.NotificationEmailApp = hnSoapMessage.Notification_Email_App;
			this.NotificationEmailProd = hnSoapMessage.Notification_Email_Prod;
			this.LastModDate = hnSoapMessage.Last_Mod_Date;
			this.LastModBy = hnSoapMessage.Last_Mod_By;
			this.LastApprovalDate = new Common.HNDateTime();
			this.LastApprover = new Common.HNString();
			this.Comment = hnSoapMessage.Comment;
			this.SearchData = hnSoapMessage.Search_Data;
			this.Dms = (Common.HNString) hnSoapMessage.DocumentManagementSystem;
			this.Source = hnSoapMessage.Source;
			this.AdditionalFile = hnSoapMessage.Additional_File;
			this.Ps = new Common.HNBlob();
			this.Custom1 = hnSoapMessage.Custom1;
			this.Custom2 = hnSoapMessage.Custom2;
			this.Custom3 = hnSoapMessage.Custom3;
			this.Custom4 = hnSoapMessage.Custom4;
			this.Custom5 = hnSoapMessage.Custom5;
			this.Custom6 = hnSoapMessage.Custom6;
			this.Custom7 = hnSoapMessage.Custom7;
			this.CustomDate = hnSoapMessage.Custom_Date;
			this.InfoMapperMenuData = hnSoapMessage.Infomapper_MenuData;
		}

		/// <summary>
		/// A Production audience selects statusProd and effectiveProd; any other audience selects
		/// the App pair. Status must be exactly "Published". If effective is false that is enough;
		/// otherwise the selected effective flag decides. Example: statusApp "Published",
		/// effectiveApp false and effective true give false for a non-production audience.
		/// </summary>
		public bool IsPublished(Common.HNBoolean effective, Common.HNString audience) 
		{
			bool isProduction = (audience == HNQueueEntry.HNAudience.Production);
			string status = (isProduction) ? statusProd.Value : statusApp.Value;
			bool isEffective = (isProduction) ? effectiveProd.Value : effectiveApp.Value;
			if (status != "Published") 
			{
				return false;
			}
			if (!effective.Value) 
			{
				return true;
			}
			return isEffective;
		}

		/// <summary>
		/// Calculates hash code.
		/// </summary>
		/// <returns>Hash code.</returns>
		public override int GetHashCode()
		{
			// Returns the cached hash; the parsing below runs only until a nonzero value is
			// stored.
			if (hashCode != 0)
				return hashCode;

			try
			{
				var xmlDocument = new XmlDocument();
				// Malformed XML throws here and ends in the outer catch, which yields a random
				// hash.
				xmlDocument.LoadXml((string) xmlSource);

				// The elements are queried with the hn prefix, which must be bound to the entry's
				// namespace for the XPath lookups to match.
				var xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
				const string dalleMexPrefix = "hn";
				const string dalleMexNamespace = "http://www.lorriria.com/dallemex";
				xmlNamespaceManager.AddNamespace(dalleMexPrefix, dalleMexNamespace);

				// XPath root element inner XML
				var xmlDocumentElement = xmlDocument.DocumentElement;

				// Any exception in this block is swallowed and the remaining removals are skipped.
				// For example, a missing metadatalist element leaves hNSoapMetadataList null and
				// the next SelectSingleNode throws. The hash then covers the XML minus only what
				// was removed before that point.
				try
				{
					// Exclude request publication date (but before Metadatalist section as REPLACEs contained inside it can
					// modify request publication date) 
					if (IsDefaultRequestPublicationDate)
						xmlDocumentElement.RemoveChild(
							xmlDocumentElement.SelectSingleNode(
								dalleMexPrefix + ":request_publication_date", xmlNamespaceManager));

					// Exclude list definition xml and definitions' data 
					var hNSoapMetadataList = xmlDocumentElement.SelectSingleNode(
						dalleMexPrefix + ":metadatalist", xmlNamespaceManager);

					// Both special metadata nodes are looked up before either is removed, and a
					// missing one is simply left out of the removal.
					var listDefinitionXmlNode =
						hNSoapMetadataList.SelectSingleNode(
							dalleMexPrefix + ":metadata[@name='listdefinitionxml']",
							xmlNamespaceManager);

					var listFieldsNode = hNSoapMetadataList.SelectSingleNode(
						dalleMexPrefix + ":metadata[@name='_hnlistfields']", xmlNamespaceManager);

					if (listDefinitionXmlNode != null)
						hNSoapMetadataList.RemoveChild(listDefinitionXmlNode);
					if (listFieldsNode != null)
						hNSoapMetadataList.RemoveChild(listFieldsNode);

					// A null or empty setting skips name-based removal entirely.
					if (!String.IsNullOrEmpty(ExcludedMetaDataNames))
					{
						foreach (string excludedMetaDataName in ExcludedMetaDataNames.Split(';'))
						{
							string name = excludedMetaDataName.Trim();
							if (!String.IsNullOrEmpty(name))
							{
								// The trimmed name is placed inside a single-quoted attribute
								// test, and SelectSingleNode returns only the first match, so just
								// one metadata element per listed name is removed.
								XmlNode metatdataNode = hNSoapMetadataList.SelectSingleNode(string.Format(dalleMexPrefix + ":metadata[@name='{0}']", name), xmlNamespaceManager);
								if (metatdataNode != null)
									hNSoapMetadataList.RemoveChild(metatdataNode);
                            }
                        }
                    }
				}
				catch
				{
					// Nothing to do - move next X-path statement (Container in team site does not have 
					// hNSoapMetadataList.SelectSingleNode(HNSoapMessage.Constants.ElementNames.MetadataList... during replication queue processing which leads to 
					// null reference exception
				}

				// Lastly exclude all namespace declarations in its XPath root elements inner XML
				string filteredXml = xmlDocumentElement.InnerXml.Replace("xmlns:" + dalleMexPrefix + 
					"=\"" + dalleMexNamespace + "\"", "");

				// The string hash of the filtered text is stored in hashCode, so later calls
				// return it without parsing again.
				return (hashCode = filteredXml.GetHashCode());
			}
			catch (Exception exception)
			{
				// Failures are logged as critical with the entry's publication title and
				// publication id.
				HnLogger.ErrorCritical(traceCategory,
					String.Format("Failed to process main entry's '{0}' [{1}] hash code [{2}]", PubTitle.Value, PubId.Value, exception.Message));
				// A hash from a new Guid is cached instead, so an entry whose XML cannot be
				// processed almost never hashes equal to another entry, even one with identical
				// content.
				return (hashCode = Guid.NewGuid().GetHashCode());
			}
		}
	}
}
