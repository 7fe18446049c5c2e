/*
 * Uploads a publication's attachment topics as files into a SharePoint document library folder,
 * stamping each file with list-field values taken from the publication's metadata. The constructor
 * reads connection, credential, proxy and field settings from the configuration parameters. When
 * no site URL is configured, it falls back to location values carried in the metadata. Publish
 * resolves the target folder, chooses a page contact account, then calls insertBinary once per
 * source, PDF and Flash topic, with unsafe updates enabled on the parent web for the duration.
 * insertBinary builds the field list from the "_hnlistfields" XML, may re-point the shared target
 * folder to a subfolder derived from the DMS reference, picks a file name and uploads the
 * attachment.
 */
namespace DalleMex.Publisher {

using System;
using System.Web;
using log4net;
using DalleMex;
using DalleMex.Common;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Xml;
using DalleMex.Transformation;


public class HNShadowPublisherSharepointWs : HNPublisher
{
	private static readonly ILog log = LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );
	/// <summary>
	/// Separate named logger that receives only the URL-decoded target address of each uploaded
	/// file, so these addresses can be routed to their own log.
	/// </summary>
	private static readonly ILog shadowUrlLog = LogManager.GetLogger("ShadowUrlLog");
	/// <summary>
	/// Static, so the value assigned by any constructor is shared by every instance in the process;
	/// the last publisher built wins.
	/// </summary>
	public static string DefaultReader = "";
	/// <summary>
	/// Overwritten by the constructor whenever the DTPattern parameter is non-empty; like the other
	/// static settings it is shared across all instances.
	/// </summary>
	public static string DTPattern = "dd.MM.yyyy hh:mm:ss"; // dotnet Pattern (users setting) for input: _DeltaTime)
  public static string DTCulture = "de-DE"; // dotnet Culture (of the users setting) for parsing the Input
  private DalleMex.Publisher.SharePoint.Utilities.HnSPFolder spPubsFolder;
	private DalleMex.Publisher.SharePoint.Utilities.HnSPFolder spPubFolder;
	/// <summary>
	/// Target folder for uploads; set at the start of Publish and possibly replaced by a subfolder
	/// inside insertBinary, in which case later topics of the same Publish call are uploaded to
	/// that replacement.
	/// </summary>
	private DalleMex.Publisher.SharePoint.Utilities.HnSPFolder spShadowPubFolder;
	private string publishingPageContentTypeId;
	/// <summary>
	/// Name of the Boolean list field that is always sent with the value "True"; matched against
	/// both internal and display names of the metadata fields.
	/// </summary>
	private string spShadowDisplayPublishField;
	private DalleMex.Publisher.SharePoint.Utilities.HnSPContentType spPubFolderContentType;
	private DalleMex.Publisher.SharePoint.Utilities.HnSPContentType spTopicContentType;
	private DalleMex.Publisher.SharePoint.Utilities.HnSPContentType spShadowPubFolderContentType;
	private DalleMex.Publisher.SharePoint.Utilities.HnSPContentType spShadowTopicContentType;
	/// <summary>
	/// Scratch text for the message of the HNTransformationException thrown on failure; also holds
	/// context such as the configuration database and request info.
	/// </summary>
	private string logMessage;
	private decimal startTick;
	/// <summary>
	/// Built once in the constructor and assigned to every folder and tool object created later, so
	/// all remote calls share the same authentication.
	/// </summary>
	private ICredentials credentials;
	private WebProxy proxy;
	private DalleMex.Publisher.SharePoint.Utilities.HnSPFolder spPagesFolder;
	private string contentTypeName;
	/// <summary>
	/// Publication document title with file-system and URL-sensitive characters replaced by '_';
	/// set in Publish and used by insertBinary as the base of the uploaded file name.
	/// </summary>
	public string binFileName = "";
	private string pubTOC = "";
	private string topicPageContent = "";
	/// <summary>
	/// Suffix placed between the file base name and the attachment type when the source path does
	/// not already show it; an empty value makes the EndsWith test in insertBinary always true.
	/// </summary>
	private string spShadowMultiplierChar = "";
	private string topicPageLayout = "";
	private string binaryPageLayout = "";
	private string firstTopicDocUnid = "";
	private string publicationXsltPath = "";
	/// <summary>
	/// List-relative path of the shadow folder; any "%20" is turned into a space so it can be
	/// passed as a plain path to getFolder.
	/// </summary>
	private string pubsShadowFolderPath = "";
	private string siteUrl = "";
	private string shadowWebUrl = "";
	private string webRelativeListUrl = "";
	private string listRelativeFolderUrl = "";
	/// <summary>
	/// Semicolon-delimited, lower-cased list of metadata names that are never copied to list
	/// fields; each name is wrapped in semicolons so a lookup of ";name;" matches whole names only.
	/// </summary>
	private string excludedFieldNames = "";
	/// <summary>
	/// Comma-separated field type names that are accepted as Text instead of being treated as the
	/// Error type.
	/// </summary>
	private string customFieldDefinitions = "";

	/// <summary>
	/// Reads all settings in order; any exception is only logged, so construction finishes and the
	/// fields not yet assigned keep their empty defaults.
	/// </summary>
	public HNShadowPublisherSharepointWs( HNPublication publication ) : base(publication)
	{            
		try 
		{  
			siteUrl = publication.ConfigurationDatabase.Parameters["SiteUrl"];
			shadowWebUrl = publication.ConfigurationDatabase.Parameters["ShadowWebUrl"];           
			pubsShadowFolderPath = publication.ConfigurationDatabase.Parameters["ShadowFolderPath"];
			contentTypeName = publication.ConfigurationDatabase.Parameters["ContentTypeName"];
			// An empty content type name is left as is here; insertBinary may then take it from a
			// "contenttype" metadata entry.
			if (!string.IsNullOrEmpty(contentTypeName))
			{
			  contentTypeName = publication.Request.ToString(contentTypeName);
      }
			log.DebugFormat("ContentTypeName: '{0}'", contentTypeName);

			excludedFieldNames = publication.ConfigurationDatabase.Parameters["ExcludedFieldNames"];            
			// With no configured list, a built-in default set of system and housekeeping field
			// names is used.
			if (string.IsNullOrEmpty(excludedFieldNames))
			{
				excludedFieldNames = ";_hnlistfields;title;basename;linkfilename;selecttitle;file_x0020_size;created_x0020_date;last_x0020_modified;edit;permmask;scopeid;linkfilenamenomenu;encodedabsurl;_level;ischeckedouttolocal;parentleafname;file_x0020_type;editor;author;repairdocument;docicon;guid;selectfilename;fileref;filesizedisplay;workflowversion;created;filedirref;_checkincomment;_iscurrentversion;parentversionstring;virusstatus;modified_x0020_by;fsobjtype;uniqueid;_editmenutablestart;serverurl;_uiversion;order;owshiddenversion;modified;combine;created_x0020_by;checkedoutuserid;_editmenutableend;checkedouttitle;_uiversionstring;contenttype;";				
			}
			// Lower-cased once here so the later Contains test can compare against it without case
			// conversion of the list.
			excludedFieldNames = excludedFieldNames.ToLower();

			customFieldDefinitions = publication.ConfigurationDatabase.Parameters["CustomFields"];

			webRelativeListUrl = pubsShadowFolderPath;

			// is shadow url configured correctly, if not calculte a parameters
			listRelativeFolderUrl = "";
			// No configured SiteUrl means the location comes from the publication metadata
			// instead: the four recognised names are matched case-insensitively, and the list and
			// folder URLs are reset first so leftovers from the configuration are not mixed in.
			if (string.IsNullOrEmpty(siteUrl))
			{
				webRelativeListUrl = "";
				listRelativeFolderUrl = "";

				foreach (HNMetaData metaData in publication.MetaDataAll)
				{
					switch (metaData.Name.ToLower())
					{
						case "sitecollectionurl": 
							siteUrl = metaData.Value;
							break;
						case "relativesiteurl": 
							shadowWebUrl = metaData.Value;
							break;
						case "webrelativelisturl": 
							webRelativeListUrl = metaData.Value;
							break;
						case "listrelativefolderurl":
							listRelativeFolderUrl = metaData.Value;
							break;
					}
				}
				// Joined as "list/folder", e.g. "Docs" and "Shadow/Team" give "Docs/Shadow/Team";
				// an empty folder value yields "Docs/".
				pubsShadowFolderPath = string.Format("{0}/{1}", webRelativeListUrl, listRelativeFolderUrl);
			}
			// Decodes only the encoded space; other percent escapes are kept as they are.
			if (pubsShadowFolderPath.Contains("%20"))
			{
				pubsShadowFolderPath = pubsShadowFolderPath.Replace("%20", " ");
			}


			string webPath = siteUrl.TrimEnd('/');                                                 
        if (!string.IsNullOrEmpty(shadowWebUrl)) 
          {
            webPath = webPath + "/" + shadowWebUrl.Trim('/');
          }
			string username = publication.ConfigurationDatabase.Parameters["Username"];
			string password = publication.ConfigurationDatabase.Parameters["Password"];
			string domain = publication.ConfigurationDatabase.Parameters["Domain"];
			string authenticationSchemes = publication.ConfigurationDatabase.Parameters["AuthenticationSchemes"];
            
			// Credential creation needs the full web address, so webPath must be computed first.
			this.credentials = DalleMex.Publisher.SharePoint.Utilities.Tools.CreateCredentials(webPath, username, password, domain, authenticationSchemes);


			//proxy
			string proxyUrl = publication.ConfigurationDatabase.Parameters["ProxyUrl"];
			string proxyPort = publication.ConfigurationDatabase.Parameters["ProxyPort"];
			string proxyUsername = publication.ConfigurationDatabase.Parameters["ProxyUsername"];
			string proxyPassword = publication.ConfigurationDatabase.Parameters["ProxyPassword"];
			string proxyDomain = publication.ConfigurationDatabase.Parameters["ProxyDomain"];
			this.proxy = DalleMex.Publisher.SharePoint.Utilities.Tools.CreateProxy(proxyUrl, proxyPort, proxyUsername, proxyPassword, proxyDomain);
			
      
			spShadowDisplayPublishField = publication.ConfigurationDatabase.Parameters["PublishDisplayField"];
			spShadowMultiplierChar = publication.ConfigurationDatabase.Parameters["MultiplierChar"];
			// As with the content type name, a non-empty multiplier value is passed through
			// publication.Request.ToString before it is stored.
			if (!string.IsNullOrEmpty(spShadowMultiplierChar))
			{
			  spShadowMultiplierChar = publication.Request.ToString(spShadowMultiplierChar);
      }
			log.DebugFormat("MultiplierChar: '{0}'", spShadowMultiplierChar);
			DefaultReader = publication.ConfigurationDatabase.DefaultReader;
			// Culture and pattern defaults are only replaced when the parameter is non-empty, so
			// an unset parameter keeps whatever value is currently held in the static field.
			if (!String.IsNullOrEmpty(publication.ConfigurationDatabase.Parameters["DTCulture"]))
				DTCulture = publication.ConfigurationDatabase.Parameters["DTCulture"];
			if (!String.IsNullOrEmpty(publication.ConfigurationDatabase.Parameters["DTPattern"]))
				DTPattern = publication.ConfigurationDatabase.Parameters["DTPattern"];
		}
		catch (Exception ex)
		{
			// Swallowing here keeps the object usable; failures resurface later when Publish uses
			// the empty or null fields.
			log.Error("Exception occured initializing SharePoint publisher due to : " + ex.Message);
		}

	}
  
	/// <summary>
	/// Performs no work for any audience: the Production branch has an empty body, and topics are
	/// uploaded in Publish instead.
	/// </summary>
	public override void PublishTopics()
	{
		if (this.publication.Audience.Value == "Production") 
		{
		}
	}
  
	/// <summary>
	/// Entry point for uploading: resolves the target folder, picks a page contact, builds the
	/// shared search text and uploads every source, PDF and Flash topic in that order through
	/// insertBinary.
	/// </summary>
	public override void Publish()
	{
		log.Debug("Publish");

		
		// Uses the web-relative list URL and list-relative folder URL, so a nested folder path is
		// created on demand by getFolder.
		this.spShadowPubFolder = getFolder(siteUrl, shadowWebUrl, webRelativeListUrl, listRelativeFolderUrl);
		spShadowPubFolder.Credentials = this.credentials;
		spShadowPubFolder.Proxy = this.proxy;

		HNTopic hnTopic;
		StringBuilder metaSearchData = new StringBuilder(getPublicationMetaSearchData());
		StringBuilder metaComparableData = new StringBuilder();

		int pubBuddyUserIdx = -1;
		string pubBuddy = "";
		try
		{
			// A missing PageContactAccount parameter makes ToLower throw; the catch below only
			// logs it and the upload proceeds.
			string pageContactAccount = publication.ConfigurationDatabase.Parameters["PageContactAccount"].ToLower();
			// first find a web administrator account if no valid pubBuuddy account found
			DalleMex.Publisher.SharePoint.Utilities.HnSPUserCollection spWebUsers = this.spShadowPubFolder.ParentWeb.AllUsers;
			// Scans every user of the parent web, remembering the user with ID 1 as a fallback and
			// stopping early when the configured account is found.
			for (int i = 0, n = spWebUsers.Count; i < n; i++)
			{
				DalleMex.Publisher.SharePoint.Utilities.HnSPUser spWebUser = spWebUsers[i];
				if (spWebUser.ID == 1)
				{
					pubBuddy = spWebUser.LoginName.ToLower();
				}
				if (spWebUser.LoginName.ToLower() == pageContactAccount.ToLower())
				{
					pubBuddyUserIdx = spWebUser.ID;
					// Setting i to n ends the loop right after the match, so later users cannot
					// overwrite the result.
					i = n;
				}
			}
			// Fallback order when the configured account is not found: the user with ID 1,
			// otherwise the first user in the collection; with no users at all, only an error is
			// logged and the index stays -1.
			if (pubBuddyUserIdx == -1)
			{
				if (pubBuddy != "") 
				{
					pubBuddyUserIdx = 1;
				}
				else 
				{
					if (spWebUsers.Count > 0) 
					{
						pubBuddy = spWebUsers[0].LoginName.ToLower();
						pubBuddyUserIdx = spWebUsers[0].ID;
					}
					else 
					{
						log.Error("[No users found in this SharePoint Site Collection!!]");
					}
				}
				log.WarnFormat("[pageContactAccount {0} does not exist in this SharePoint Site Collection, "
					+ "the User {1} with ID={2} has been taken instead. Please change it in the dallemexconfig.xml in the &lt;database&gt; section.",
					pageContactAccount, pubBuddy, pubBuddyUserIdx);
			}
		}
		catch (Exception ex)
		{
			log.Error("Problems with the Publishing Page Contact:", ex);
		}

		//see if publication has atleast one Topic

		if (this.publication.PdfTopics.Count > 0)
		{
			// The first topic's Doc_Unid is taken from the PDF topics if there are any, otherwise
			// from the source topics; with neither, it stays empty.
			firstTopicDocUnid = ((HNTopic)this.publication.PdfTopics[0]).Doc_Unid.Value;
		}
		else if (this.publication.SourceTopics.Count > 0)
		{
			firstTopicDocUnid = ((HNTopic)this.publication.SourceTopics[0]).Doc_Unid.Value;
		}

		binFileName = this.publication.Document_Title.Value;
		// Four extra slots are reserved beyond the platform's invalid file name characters for
		// ':', '/', '?' and '%', which are also replaced in folder and URL contexts.
		char[] invalidFilenameChars = new char[Path.GetInvalidFileNameChars().Length + 4];
		Path.GetInvalidFileNameChars().CopyTo(invalidFilenameChars, 0);
		invalidFilenameChars[invalidFilenameChars.Length - 4] = ':'; //public folders
		invalidFilenameChars[invalidFilenameChars.Length - 3] = '/'; //public falders
		invalidFilenameChars[invalidFilenameChars.Length - 2] = '?'; //public folders
		invalidFilenameChars[invalidFilenameChars.Length - 1] = '%'; //public files

		// Each listed character becomes '_', e.g. the title "Q3: Plan/Review?" becomes "Q3_
		// Plan_Review_".
		foreach (char invalidFilenameChar in invalidFilenameChars)
		{
			binFileName = binFileName.Replace(invalidFilenameChar, '_');
		} 

		// Code block added to suppress security validation during SharePoint Item Update.
		bool spIsSkipValidation = false;
		try
		{
			// The current AllowUnsafeUpdates value is saved before being switched on, and the
			// finally block puts it back even when an upload fails.
			spIsSkipValidation = spShadowPubFolder.ParentWeb.AllowUnsafeUpdates;
			spShadowPubFolder.ParentWeb.AllowUnsafeUpdates = true;
			// replace standard meta serch data of a sourceTopic with serch data from publication and topic
			string topicsMetaSearchData = metaSearchData.ToString();
                        if (this.publication.SourceTopics.Count > 0)
			{
				for (int i = 0; i < this.publication.SourceTopics.Count; i++)
				{
					hnTopic = (HNTopic)this.publication.SourceTopics[i];
					hnTopic.Meta_Search_Data = (HNString)((string)hnTopic.Meta_Search_Data + topicsMetaSearchData);
					insertBinary(hnTopic);
				}
			}

			if (this.publication.PdfTopics.Count > 0)
			{
				for (int i = 0; i < this.publication.PdfTopics.Count; i++)
				{
					hnTopic = (HNTopic)this.publication.PdfTopics[i];
					hnTopic.Meta_Search_Data = (HNString)((string)hnTopic.Meta_Search_Data + topicsMetaSearchData);
					insertBinary(hnTopic);
				}
			}

            if (this.publication.FlashTopics.Count > 0 )
            {
                for (int i = 0; i < this.publication.FlashTopics.Count; i++)
                {
                    hnTopic = (HNTopic)this.publication.FlashTopics[i];
                    hnTopic.Meta_Search_Data = (HNString)((string)hnTopic.Meta_Search_Data + topicsMetaSearchData);
                    insertBinary(hnTopic);
                }
            }
		}
		catch (HNTransformationException ex)
		{
            // Transformation errors from insertBinary pass through unchanged; only other exception
            // types are wrapped below.
            throw ex;
		}
		catch (Exception ex)
		{
			// The wrapped message carries the configuration database, the request document info
			// and the original error text, so a failed upload can be traced to its request.
			this.logMessage = "Inserting topic into the HDS database '" + this.publication.ConfigurationDatabase.ToString() + "' failed.";
			this.logMessage += Environment.NewLine;
			this.logMessage += this.publication.RequestDocumentInfo;
			this.logMessage += Environment.NewLine;
			this.logMessage += ex.Message;
      throw new HNTransformationException(this.logMessage, ex);
		}
		finally
		{
			try
			{
				// Restores the saved setting on the parent web of whatever folder
				// spShadowPubFolder holds now, which insertBinary may have replaced; any error
				// during restore is ignored so it cannot hide the original exception.
				spShadowPubFolder.ParentWeb.AllowUnsafeUpdates = spIsSkipValidation;
			}
			catch{}
		}
	}

	#region Sp Specific

    /// <summary>
    /// Returns the folder at folderPath inside the library at libraryPath, creating each missing
    /// segment, with this object's credentials and proxy set on each folder object built here; any
    /// failure is rethrown as a plain Exception carrying only the inner message.
    /// </summary>
    public DalleMex.Publisher.SharePoint.Utilities.HnSPFolder getFolder(string siteUrl, string webUrl, string libraryPath, string folderPath)
	{
		try
		{   
			DalleMex.Publisher.SharePoint.Utilities.Tools sptools = new DalleMex.Publisher.SharePoint.Utilities.Tools(siteUrl, webUrl);
			sptools.Credentials = this.credentials;
			sptools.Proxy = this.proxy;
			// The list lookup runs before the folder is built, so an unreachable or unknown
			// library fails here.
			DalleMex.Publisher.SharePoint.Utilities.HnSPList list = sptools.GetListByUrl(siteUrl, webUrl, libraryPath);

			DalleMex.Publisher.SharePoint.Utilities.HnSPFolder folder = new DalleMex.Publisher.SharePoint.Utilities.HnSPFolder(siteUrl, webUrl, libraryPath, folderPath);
			folder.Credentials = this.credentials;
			folder.Proxy = this.proxy;
			// A blank folderPath returns the library root; a null folderPath throws on Trim and
			// ends up in the catch below.
			if (folderPath.Trim() != "")
			{
				// When the folder is missing, the path is rebuilt segment by segment from the
				// library root.
				if (folder.Exists == false)
				{
					// takeover the existing web, because the "folderPath" maybe consists path in web too
					folder = new DalleMex.Publisher.SharePoint.Utilities.HnSPFolder(siteUrl, webUrl, libraryPath, "");
					folder.Credentials = this.credentials;
					folder.Proxy = this.proxy;
					// Empty segments are skipped, so "Team//Specs/" creates "Team" and then
					// "Specs" inside it; each Add result becomes the parent of the next segment.
					string[] folderPathElements = folderPath.Split('/');

					foreach (string folderPathElement in folderPathElements)
					{
						if (folderPathElement.Length > 0)
						{
							folder = folder.SubFolders.Add(folderPathElement);
						}
					}
				}
			}

			return folder;
		}
		catch(Exception ex)
		{
			throw new Exception("get Folder failed due: " + ex.Message);
		}
	}


	/// <summary>
	/// Builds the list-field values for one topic, optionally re-targets the shadow folder to
	/// mirror the source document's root folder, chooses the file name and uploads the attachment;
	/// any failure is rethrown as HNTransformationException.
	/// </summary>
	private void insertBinary(HNTopic topic)
	{
		try
		{
			//Snippet added to fix handling of different extensions in the source document(valid for A-Docs)
			string pubFolderPath = (string)this.publication.Folder_Path;
			// Folder_Path must contain ':' for the substring below; with none, the index is -1,
			// Substring throws and the outer catch wraps the error.
			int pubFolderPathIdx = this.publication.Folder_Path.ToString().LastIndexOf(":");
			log.DebugFormat("publication.Folder_Path '{0}'", this.publication.Folder_Path.ToString());
			log.DebugFormat("publication.DMS_Ref '{0}'", this.publication.Reference_Dms.ToString());
			int sourceExtIdx = topic.Attachment_Name.Value.LastIndexOf('.');
			string sourceExt = topic.Attachment_Name.Value.Substring(sourceExtIdx + 1);
			
			// Attachment_Type is appended directly to the base name with no separator added here.
			log.DebugFormat("spFile '{0}'", binFileName + topic.Attachment_Type.Value.ToLower());
			try
			{
				// Lower-cased base name plus multiplier and a dot, e.g. "manual" and "_x" give
				// "manual_x.", used to test whether the source path already carries the multiplied
				// name.
				string binFileNameLower = binFileName.ToLower() + spShadowMultiplierChar + ".";
				// Takes Folder_Path from its last ':' to the end, keeping the ':' itself.
				string pubFolderPathSub = this.publication.Folder_Path.ToString().Substring(pubFolderPathIdx, pubFolderPath.Length - pubFolderPathIdx);
				int pubFolderPathFilenameIdx = pubFolderPathSub.LastIndexOf(".");
				// Drops the leading ':' and keeps up to and including the last '.', e.g.
				// "lib:Docs/Manual_x.pdf" gives ":Docs/Manual_x.pdf", last '.' at 14, result
				// "Docs/Manual_x.".
				string sourceDocParentPathDMS = pubFolderPathSub.Substring(1, pubFolderPathFilenameIdx);
				Hashtable targetFields = new Hashtable();

				//Variables for binaryData
				List<DalleMex.Publisher.SharePoint.Utilities.HnFieldInformation> binaryAttributesInfoList = new List<DalleMex.Publisher.SharePoint.Utilities.HnFieldInformation>();
				StringCollection sListFieldDisplayNames = new StringCollection();

				DalleMex.Publisher.SharePoint.Utilities.HnFieldInformation hnFieldInfo;
				DalleMex.Publisher.SharePoint.Utilities.HnFieldInformation hnFieldInfoExisting;
				string customFieldDef;
				StringCollection customFieldDefs = new StringCollection();
				if (!string.IsNullOrEmpty(customFieldDefinitions))
				{
					// Entries are trimmed; blanks and repeats are ignored.
					foreach (string customFieldDefItem in customFieldDefinitions.Split(','))
					{
						customFieldDef = customFieldDefItem.Trim();
						if (!string.IsNullOrEmpty(customFieldDef) && !customFieldDefs.Contains(customFieldDef))
						{
							customFieldDefs.Add(customFieldDef);
						}
					}
				}
				//load meta data infos if exist  <HyperlinkFieldTest Type="URL" DisplayName="HyperlinkFieldTest">
				if (this.publication.MetaDataAll == null)
				{
					// Without metadata the topic is not uploaded at all and the method returns
					// quietly.
					return;
				}

				string publicationTitle = this.publication.Pub_Title.Value.ToString();
				//for publish display
				hnFieldInfo = new DalleMex.Publisher.SharePoint.Utilities.HnFieldInformation();
				// The publish-display field is always the first entry, at index 0, registered
				// under its configured name, and always carries "True".
				hnFieldInfo.InternalName = this.spShadowDisplayPublishField;
				hnFieldInfo.DisplayName = this.spShadowDisplayPublishField;
				hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Boolean;// "Boolean";
				hnFieldInfo.Value = "True";
				binaryAttributesInfoList.Add(hnFieldInfo);
                sListFieldDisplayNames.Add(hnFieldInfo.DisplayName);

				XmlDocument doc = null;
				// Only the first "_hnlistfields" entry is loaded; it supplies the field
				// definitions that every later metadata name is looked up in.
				for (int i = 0, n = this.publication.MetaDataAll.Count; i < n; i++)
				{
					if (this.publication.MetaDataAll[i].Name == "_hnlistfields")
					{
						doc = new XmlDocument();
						doc.XmlResolver = null;
						string xml = this.publication.MetaDataAll[i].Value;
						// The stored XML arrives entity-encoded. The first "&amp;" replacement
						// already turns every "&amp;" into an apostrophe, so the last replacement
						// never finds one.
						xml = xml.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "'").Replace("&quot;", "\"").Replace("&amp;", "&");
						log.Debug(xml);
						doc.LoadXml(xml);
						break;
					}
				}

				log.Debug("Processing metadata");
				////snippet added to save document versioning information from publication meta data
				StringBuilder results = new StringBuilder();
				// Defaults give version 1.0 when no "_uiversionstring" entry is present or it
				// cannot be parsed.
				int majorVersion = 1;
				int minorVersion = 0;

				for (int i = 0, n = this.publication.MetaDataAll.Count; i < n; i++)
				{
					results = new StringBuilder();
					results.AppendFormat("[{0}]", i);
					try
					{
						HNMetaData metaData = this.publication.MetaDataAll[i];
						results.AppendFormat(" metadata['{0}']:", metaData.Name);
						if (string.Equals("_uiversionstring", metaData.Name, StringComparison.CurrentCultureIgnoreCase))
						{
							try
							{
								string metaValue = metaData.Value;
								log.DebugFormat("_uiversionstring: {0}", metaValue);
								// "5" gives 5.0 and "3.2" gives 3.2; a parse failure is logged and
								// leaves the previous values in place.
								if (metaValue.IndexOf(".") < 0)
								{
									majorVersion = Int32.Parse(metaValue);
									minorVersion = 0;
								}
								else
								{
									majorVersion = Int32.Parse(metaValue.Substring(0, metaValue.IndexOf(".")));
									minorVersion = Int32.Parse(metaValue.Substring(metaValue.IndexOf(".") + 1));
								}
								log.DebugFormat("majorVersion: {0}; minorVersion: {1}", majorVersion, minorVersion);
							}
							catch (Exception exParseUIVersion)
							{
								log.DebugFormat("Failed to parse _uiversionstring [{0}]", exParseUIVersion.Message);
							}
						}
                        
						// A configured content type name always wins; the metadata value is used
						// only when none was set.
						if(string.IsNullOrEmpty(this.contentTypeName) && string.Equals("contenttype", metaData.Name, StringComparison.CurrentCultureIgnoreCase))
						{
							this.contentTypeName = metaData.Value;
                        }

						// The metadata name is not lower-cased for this test, so only names
						// written exactly as in the lower-case list are excluded.
						if (!this.excludedFieldNames.Contains(string.Format(";{0};", metaData.Name)))
						{
							// The XPath lower-cases the Name attribute only, so a definition
							// matches when the metadata name is given in lower case. When no
							// "_hnlistfields" entry existed, doc is null, this call throws, and
							// the per-entry catch records the message and moves to the next entry.
							XmlNode dataNode = doc.SelectSingleNode(string.Format("/Fields/Field[translate(@Name,'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')='{0}']", metaData.Name));

							// Metadata without a field definition is logged and not sent.
							if (dataNode == null)
							{
								results.Append("-field not found-");
								log.Debug(results.ToString());
								continue;
							}

							hnFieldInfo = new DalleMex.Publisher.SharePoint.Utilities.HnFieldInformation();
							hnFieldInfo.InternalName = dataNode.Attributes["Name"].Value;
							hnFieldInfo.DisplayName = dataNode.Attributes["DisplayName"].Value;

							// Known type names map one-to-one onto the field type enum; any other
							// name becomes Text if listed in CustomFields, otherwise Error.
							switch (dataNode.Attributes["Type"].Value)
							{
								case "Invalid":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Invalid; 
									break;
								case "Integer":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Integer;
									break;
								case "Text":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Text;
									break;
								case "Note":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Note;
									break;
								case "DateTime":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.DateTime;
									break;
								case "Counter":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Counter;
									break;
								case "Choice":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Choice;
									break;
								case "Lookup":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Lookup;
									break;
								case "Boolean":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Boolean;
									break;
								case "Number":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Number;
									break;
								case "Currency":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Currency;
									break;
								case "URL":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.URL;
									break;
								case "Computed":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Computed;
									break;
								case "Threading":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Threading;
									break;
								case "Guid":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Guid;
									break;
								case "MultiChoice":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.MultiChoice;
									break;
								case "GridChoice":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.GridChoice;
									break;
								case "Calculated":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Calculated;
									break;
								case "File":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.File;
									break;
								case "Attachments":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Attachments;
									break;
								case "User":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.User;
									break;
								case "Recurrence":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Recurrence;
									break;
								case "CrossProjectLink":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.CrossProjectLink;
									break;
								case "ModStat":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.ModStat;
									break;
								case "AllDayEvent":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.AllDayEvent;
									break;
								case "Error":
									hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Error;
									break;
								default:
                                    string customType = dataNode.Attributes["Type"].Value;
									hnFieldInfo.Type = customFieldDefs.Contains(customType) ? DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Text : DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Error;
									break;
							}
							

							// A metadata field counts as the publish-display field when either its
							// internal or display name matches the setting, ignoring case.
							bool isDisplayPublish = string.Equals(hnFieldInfo.InternalName, this.spShadowDisplayPublishField, StringComparison.CurrentCultureIgnoreCase);
							if (!isDisplayPublish)
							{
								isDisplayPublish = string.Equals(hnFieldInfo.DisplayName, this.spShadowDisplayPublishField, StringComparison.CurrentCultureIgnoreCase);
							}
							
							if(isDisplayPublish)
							{
								//update publish field of shadowPublication
								hnFieldInfoExisting = binaryAttributesInfoList[sListFieldDisplayNames.IndexOf(this.spShadowDisplayPublishField)];
								// The fixed entry at index 0 adopts the list's real internal name,
								// while its value stays "True" because this field is skipped
								// below.
								hnFieldInfoExisting.InternalName = hnFieldInfo.InternalName;
							}

							bool hasErrorType = hnFieldInfo.Type == DalleMex.Publisher.SharePoint.Utilities.HnFieldType.Error;
							bool isRequiredField = dataNode.Attributes["Required"] != null && dataNode.Attributes["Required"].Value.ToUpper() == "TRUE";
							// Error-typed fields are dropped unless the definition marks them
							// Required, in which case they are sent anyway.
							if (isDisplayPublish || (hasErrorType && !isRequiredField))
							{
								results.Append("-skipped-");
							}
							else
							{
								hnFieldInfo.Value = metaData.Value;
								if (sListFieldDisplayNames.Contains(hnFieldInfo.InternalName))
								{
									// The duplicate test and the index lookup both use the
									// internal name, since later entries are registered under
									// their internal names.
									hnFieldInfoExisting = binaryAttributesInfoList[sListFieldDisplayNames.IndexOf(hnFieldInfo.InternalName)];
									// Repeated metadata names are merged into one multi-value,
									// e.g. "a" then "b" gives "a;#b".
									hnFieldInfoExisting.Value = hnFieldInfoExisting.Value + ";#" + hnFieldInfo.Value;
								}
								else
								{
									binaryAttributesInfoList.Add(hnFieldInfo);
									sListFieldDisplayNames.Add(hnFieldInfo.InternalName);
								}
								results.AppendFormat("-added- ('{0}','{1}')", hnFieldInfo.InternalName, hnFieldInfo.Value);
							}
						}
						else
						{
							results.Append("-skipped-");
						}
					}
					catch (Exception exParseMetaDataField)
					{
						results.AppendFormat("-[{0}]-", exParseMetaDataField.Message);
					}
					log.Debug(results.ToString());
				}
					
				log.Debug("Processing metadata finished");
								

				////HNTargetUrl
				string shadowPublicationTargetUrl = "";
				// Target URL starts from the site URL and gets the folder's server-relative path
				// appended further down.
				shadowPublicationTargetUrl = siteUrl;

				hnFieldInfo = new DalleMex.Publisher.SharePoint.Utilities.HnFieldInformation();
				hnFieldInfo.DisplayName = "Shadow Publication Target Url";
				hnFieldInfo.Type = DalleMex.Publisher.SharePoint.Utilities.HnFieldType.URL;
                  try {
                        string spShadowFolderUrl = this.spShadowPubFolder.Url;
                        if (log.IsDebugEnabled) {
                            log.DebugFormat("shadowFolderUrl {0}: ", spShadowFolderUrl);
                        }
                        // Both the folder URL and the DMS reference are decoded before comparison
                        // so encoded and plain spellings match.
                        string decodedSpShadowFolderUrl = HttpUtility.UrlDecode(spShadowFolderUrl);
                        if (log.IsDebugEnabled) {
                            log.DebugFormat("shadowFolderUrl {0}: ", decodedSpShadowFolderUrl);
                        }
                        string sourceDocRefDms = this.publication.Reference_Dms.ToString();
                        // The value after "RootFolder=" is taken as the source location; if the
                        // marker is missing, IndexOf gives -1 and the start becomes 10.
                        int sourceDocRefDmsIdx = sourceDocRefDms.IndexOf("RootFolder=");
                         sourceDocRefDmsIdx = sourceDocRefDmsIdx + "RootFolder=".Length;
                         if (log.IsDebugEnabled) {
                             log.DebugFormat("sourceDocRefDmsIdx {0}: ", sourceDocRefDmsIdx.ToString());
                         }
                        int sourceDocRefDmsLen= sourceDocRefDms.Length - sourceDocRefDmsIdx;
                        if (log.IsDebugEnabled) {
                            log.DebugFormat("sourceDocRefDmsLen {0}; sourceDocRefDms.Length {1} ", sourceDocRefDmsLen.ToString(), sourceDocRefDms.Length.ToString());
                        }
                        string sourceDocRefDecodedDms = HttpUtility.UrlDecode(sourceDocRefDms);
                        if (log.IsDebugEnabled) {
                            log.DebugFormat("sourceDocRefDecodedDms {0}: ", sourceDocRefDecodedDms);
                        }
                        // Re-targeting happens only when the reference contains the shadow folder
                        // URL followed by more path, i.e. contains it but does not end with it.
                        if (!sourceDocRefDecodedDms.EndsWith(decodedSpShadowFolderUrl) && 
                            sourceDocRefDecodedDms.IndexOf(decodedSpShadowFolderUrl) > -1) {

                            string sourceDocRefDmsVal = sourceDocRefDms.Substring(sourceDocRefDmsIdx, sourceDocRefDmsLen);
                            string sourceDocRefDmsDecodedVal = HttpUtility.UrlDecode(sourceDocRefDmsVal);

                            if (log.IsDebugEnabled) {
                                log.DebugFormat("sourceDocRefDmsVal {0}; sourceDocRefDmsDecodedVal: {1} ", sourceDocRefDmsVal,sourceDocRefDmsDecodedVal);
                            }

                            string sourceDocRootFolder = "";
                            if ( sourceDocRefDmsDecodedVal.IndexOf(decodedSpShadowFolderUrl) > -1)
                            {

                                int sourceDocRootFolderIdx = sourceDocRefDmsDecodedVal.IndexOf(decodedSpShadowFolderUrl);
                                // Skips the folder URL and the '/' after it, e.g. "/Docs/Shadow"
                                // (length 12) found at 0 in "/Docs/Shadow/Team/Specs" gives start
                                // 13 and remainder "Team/Specs".
                                sourceDocRootFolderIdx = sourceDocRootFolderIdx + 1 + decodedSpShadowFolderUrl.Length;
                                int sourceDocRootFolderLen = sourceDocRefDmsDecodedVal.Length - sourceDocRootFolderIdx;
                                sourceDocRootFolder = sourceDocRefDmsDecodedVal.Substring(sourceDocRootFolderIdx, sourceDocRootFolderLen);

                                if (log.IsDebugEnabled)
                                {
                                    log.DebugFormat("sourceDocRootFolder {0} ", sourceDocRootFolder);
                                }
                                // Replaces the shared target folder with the matching subfolder,
                                // created if needed; this choice persists for later topics of the
                                // same Publish call.
                                this.spShadowPubFolder = getFolder(siteUrl, shadowWebUrl, (pubsShadowFolderPath.Length == 0)?"": pubsShadowFolderPath, sourceDocRootFolder);

                                if (log.IsDebugEnabled) {
                                    log.DebugFormat("spShadowPubFolder.Url {0}; spShadowPubFolder.Relativeurl : {1} ", spShadowPubFolder.Url, spShadowPubFolder.ServerRelativeUrl);
                                }

                            }
                        }
                 } catch (Exception ex)
                {
                    // Any failure while working out the subfolder is only logged at debug level,
                    // and the upload continues into the current folder.
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("Exception for calculating folder structure {0}", ex.Message);
                    }
                 }
                // With a non-empty web URL the server-relative path is appended whole; otherwise
                // its first character is dropped before appending.
                if (spShadowPubFolder.WebUrl.Trim() != "")
				    {
					    shadowPublicationTargetUrl += spShadowPubFolder.ServerRelativeUrl;
				    }
				    else{
					    shadowPublicationTargetUrl += spShadowPubFolder.ServerRelativeUrl.Substring(1);
				    }
					
				    shadowPublicationTargetUrl += "/";

					// First case: the source path already holds the multiplied name, so the file
					// is stored under the plain base name.
					if (sourceDocParentPathDMS.ToLower().IndexOf(binFileNameLower) > -1)
					{
						shadowPublicationTargetUrl = shadowPublicationTargetUrl + binFileName + topic.Attachment_Type.Value.ToLower();
						hnFieldInfo.Value = shadowPublicationTargetUrl;
						targetFields.Add(hnFieldInfo.DisplayName, hnFieldInfo);
                        if (log.IsDebugEnabled) {
                            log.DebugFormat("file url: '{0}'", binFileName + topic.Attachment_Type.Value.ToLower());
                        }

						this.spShadowPubFolder.Files.Add(binFileName + topic.Attachment_Type.Value.ToLower(), topic.Attachment.Value, true, publicationTitle, majorVersion, minorVersion, this.contentTypeName, binaryAttributesInfoList);
					}
					else if (binFileName.EndsWith(spShadowMultiplierChar ?? ""))
					{ 
						// Reached when the base name ends with the multiplier, which is always the
						// case for an empty multiplier: a source path already containing "name."
						// keeps the plain name, otherwise the multiplier is appended.
						if (sourceDocParentPathDMS.ToLower().IndexOf(binFileName.ToLower() + ".") > -1)
						{
							shadowPublicationTargetUrl = shadowPublicationTargetUrl + binFileName + topic.Attachment_Type.Value.ToLower();
							hnFieldInfo.Value = shadowPublicationTargetUrl;
							if (log.IsDebugEnabled)
							{
								log.Debug("shadowTargetUrl : " + shadowPublicationTargetUrl);
							}
							targetFields.Add(hnFieldInfo.DisplayName, hnFieldInfo);
                            if (log.IsDebugEnabled) {
                                log.DebugFormat("file url: '{0}'", binFileName + topic.Attachment_Type.Value.ToLower());
                            }

							this.spShadowPubFolder.Files.Add(binFileName + topic.Attachment_Type.Value.ToLower(), topic.Attachment.Value, true, publicationTitle, majorVersion, minorVersion, this.contentTypeName, binaryAttributesInfoList);
						}
						else
						{
							shadowPublicationTargetUrl = shadowPublicationTargetUrl + binFileName + spShadowMultiplierChar + topic.Attachment_Type.Value.ToLower();
							hnFieldInfo.Value = shadowPublicationTargetUrl;
							if (log.IsDebugEnabled)
							{
								log.Debug("shadowTargetUrl : " + shadowPublicationTargetUrl);
							}
							targetFields.Add(hnFieldInfo.DisplayName, hnFieldInfo);
                            if (log.IsDebugEnabled) {
                                log.DebugFormat("file url: '{0}'", binFileName + spShadowMultiplierChar + topic.Attachment_Type.Value.ToLower());
                            }

							this.spShadowPubFolder.Files.Add(binFileName + spShadowMultiplierChar + topic.Attachment_Type.Value.ToLower(), topic.Attachment.Value, true, publicationTitle, majorVersion, minorVersion, this.contentTypeName, binaryAttributesInfoList);
						}
					}
					else  
					{
						// Base name does not end with the multiplier: the multiplier is always
						// inserted before the attachment type.
						shadowPublicationTargetUrl = shadowPublicationTargetUrl + binFileName + spShadowMultiplierChar + topic.Attachment_Type.Value.ToLower();
						hnFieldInfo.Value = shadowPublicationTargetUrl;
						if (log.IsDebugEnabled)
						{
							log.Debug("shadowTargetUrl : " + shadowPublicationTargetUrl);
							
						}
						if (log.IsDebugEnabled)
						{
							log.Debug("hnTargetUrlFieldInfo.DisplayName : " + hnFieldInfo.DisplayName);
						}
						targetFields.Add(hnFieldInfo.DisplayName, hnFieldInfo);
                        if (log.IsDebugEnabled) {
                            log.DebugFormat("file url: '{0}'", binFileName + spShadowMultiplierChar + topic.Attachment_Type.Value.ToLower());
                        }

						this.spShadowPubFolder.Files.Add(binFileName + spShadowMultiplierChar + topic.Attachment_Type.Value.ToLower(), topic.Attachment.Value, true, publicationTitle, majorVersion, minorVersion, this.contentTypeName, binaryAttributesInfoList);
					}

					// The target URL is logged to the dedicated logger only after a successful
					// upload, since a failed Add throws before reaching here.
					if (!string.IsNullOrEmpty(hnFieldInfo.Value))
					{
						// add the full targetUrl to the log file
						shadowUrlLog.Info(HttpUtility.UrlDecode(hnFieldInfo.Value));
					}
					
			}         
			catch (Exception ex)
			{
				// Errors from field building or upload are logged and rethrown as
				// HNTransformationException; the outer catch wraps them once more.
				log.Error(ex.Message + " ; In the spShadowListItemUpdate");
				this.logMessage = ex.Message + " ; Failed while adding the publication to the folder";
                throw new HNTransformationException(this.logMessage, ex);
			}  
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("this.pubTOC:'{0}'", this.pubTOC);
			}
				
		}
		catch (Exception ex)
		{
			// Outer wrapper adds " : Failed at begin" to the message, so every failure in this
			// method leaves as HNTransformationException.
			this.logMessage = ex.Message + " : Failed at begin";
              throw new HNTransformationException(this.logMessage, ex);
		}                   
	}

	/// <summary>
	/// Concatenates the publication's identifying, descriptive, date, notification and custom
	/// fields into one space-separated string that Publish appends to each topic's search data.
	/// </summary>
	private string getPublicationMetaSearchData() {
	  StringBuilder metaData = new StringBuilder();

	  metaData.Append((string)this.publication.Doc_Id).Append(" ");
	  metaData.Append((string)this.publication.Pub_Id).Append(" ");
	  metaData.Append((string)this.publication.Folder_Id).Append(" ");
	  metaData.Append((string)this.publication.Pub_Category).Append(" ");
	  metaData.Append((string)this.publication.Pub_Title).Append(" ");
	  metaData.Append((string)this.publication.Document_Title).Append(" ");
	  metaData.Append((string)this.publication.Folder_Path).Append(" ");
	  metaData.Append((string)this.publication.Language).Append(" ");
	  metaData.Append((string)this.publication.Comment).Append(" ");
	  metaData.Append(this.publication.Last_Mod_Date.Value.ToString()).Append(" ");
	  metaData.Append((string)this.publication.Last_Mod_By).Append(" ");
	  metaData.Append(this.publication.Last_Approval_Date.Value.ToString()).Append(" ");
	  metaData.Append((string)this.publication.Last_Approver).Append(" ");
	  metaData.Append((string)this.publication.Reference_Dms).Append(" ");
	  metaData.Append(this.publication.Publication_Date.Value.ToString()).Append(" ");
	  metaData.Append(this.publication.Effective_Date.Value.ToString()).Append(" ");
	  metaData.Append(this.publication.Expiration_Date.Value.ToString()).Append(" ");
	  metaData.Append((string)this.publication.Doc_Type).Append(" ");
	  metaData.Append((string)this.publication.Display_Version).Append(" ");
	  metaData.Append((string)this.publication.Notification_Email_App).Append(" ");
	  metaData.Append((string)this.publication.Notification_Email_Prod).Append(" ");
	  metaData.Append((string)this.publication.Custom1).Append(" ");
	  metaData.Append((string)this.publication.Custom2).Append(" ");
	  metaData.Append((string)this.publication.Custom3).Append(" ");
	  metaData.Append((string)this.publication.Custom4).Append(" ");
	  metaData.Append((string)this.publication.Custom5).Append(" ");
	  metaData.Append((string)this.publication.Custom6).Append(" ");
	  metaData.Append((string)this.publication.Custom7).Append(" ");
	  metaData.Append(this.publication.Custom_Date.Value.ToString()).Append(" ");

	  return metaData.ToString();
	}

	#endregion

	/// <summary>
	/// Performs no work; metadata is sent per file as list fields inside insertBinary.
	/// </summary>
	public override void PublishMeta()
	{

	}

	
	/// <summary>
	/// Performs no work regardless of confirm; uploads are already complete when Publish returns.
	/// </summary>
	public override void Finish(bool confirm)
	{
		
	}
	
	/// <summary>
	/// Performs no work for any audience; the Production branch has an empty body.
	/// </summary>
	public override void Delete()
	{
		if (this.publication.Audience.Value == "Production") 
		{
		}
	}
	
	/// <summary>
	/// Performs no work for any audience or format list; the Production branch has an empty body.
	/// </summary>
	public override void DeleteTopics(StringCollection formats)
	{
		if (this.publication.Audience.Value == "Production") 
		{
		}
	}
}
}
