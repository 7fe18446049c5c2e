/*
 * Publishes a converted publication into a SharePoint document library through the HnSP wrapper
 * types, and keeps two shared XML files in the parent folder up to date. The constructor reads
 * connection, layout and VTD settings from publication.ConfigurationDatabase.Parameters and
 * resolves or creates the publication folder. Publish builds the page template and the table of
 * contents string first, because insertTopic and insertBinary read them from fields for every
 * topic. It then empties the folder and creates one subfolder per topic holding a topic.aspx page,
 * a per-topic copy of the table of contents and any attachments. The search index indexDB.xml and,
 * when VTD is enabled, taxonomyDB.xml are read whole, changed in memory and written back whole,
 * and Delete and DeleteTopics remove the publication folder for the Production audience.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml;
using DalleMex.Common;
using DalleMex.Publisher.SharePoint.Utilities;
using DalleMex.Transformation;
using DalleMex.Taxonomy.Data;
using log4net;

namespace DalleMex.Publisher
{
    /// <summary>
    /// Each instance is bound to one publication. Fields filled in the constructor and at the start
    /// of Publish are shared by the per-topic insert methods, so insertTopic and insertBinary give
    /// correct pages only after Publish has set pubTOC, topicPageContent, binFileName and
    /// firstTopicDocUnid.
    /// </summary>
    public class HNPublisherSharePointWs : HNPublisher
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Publication document title with characters unusable in file names turned into '_'.
        /// Publish sets it, and it is the stem of every binary file name, with the lower-cased
        /// attachment type appended directly and no separator added.
        /// </summary>
        public string binFileName = "";
        /// <summary>
        /// Static, so the value read by the most recent constructor call is visible to every
        /// instance in the process.
        /// </summary>
        public static string DefaultReader = "";
        /// <summary>
        /// Fallback format for DateTime fields when DateTime.Parse fails in setFieldValue. It is
        /// static and the constructor overwrites it when the DTPattern parameter is non-empty, so
        /// the last constructed publisher decides it for every instance.
        /// </summary>
        public static string DTPattern = "dd.MM.yyyy hh:mm:ss";
        /// <summary>
        /// Culture used together with DTPattern in the ParseExact fallback; static, with the same
        /// last-writer rule as DTPattern.
        /// </summary>
        public static string DTCulture = "de-DE";
        private static StringBuilder debugMessage = new StringBuilder();


        /// <summary>
        /// Parent of spPubFolder, taken in the constructor. indexDB.xml and taxonomyDB.xml are read
        /// from and written to this folder, so every publication published under it shares those
        /// two files.
        /// </summary>
        private HnSPFolder spPubsFolder; // Folder UnitTest_Pubs
        /// <summary>
        /// Folder named after Pub_Id inside the configured library path. Publish clears it and adds
        /// one subfolder per topic, and Delete and DeleteTopics remove it with all its content.
        /// </summary>
        private HnSPFolder spPubFolder; //Folder pudUnid
        private string publishingPageContentTypeId;
        /// <summary>
        /// Read by updatePubTOCPage to find the publication page named after Pub_Title.
        /// </summary>
        private HnSPFolder spPagesFolder; //Folder pudUnid\\Pages
        /// <summary>
        /// Content types looked up by display name in the constructor. Either can be null, and
        /// every caller then leaves ContentTypeId as it is instead of setting it.
        /// </summary>
        private HnSPContentType spPubFolderContentType;
        private HnSPContentType spTopicContentType;

        private string logMessage;
        /// <summary>
        /// Table of contents XML built in Publish. Each topic folder receives its own copy in which
        /// the empty selectedTopicId is replaced by that topic's Doc_Unid.
        /// </summary>
        private string pubTOC = "";
        /// <summary>
        /// Page template built in Publish with a {0} placeholder for the page layout. insertTopic
        /// and insertBinary pass it to string.Format, so the template, including any configured
        /// values appended into it, must hold no other braces.
        /// </summary>
        private string topicPageContent = "";
        /// <summary>
        /// Layout for HNXML topic pages, chosen in the constructor: the structured layout when the
        /// publication has more than one HNXML topic, the unstructured one for zero or one.
        /// </summary>
        private string topicPageLayout = "";
        /// <summary>
        /// Layout for the topic.aspx page that insertBinary creates beside each binary file.
        /// </summary>
        private string binaryPageLayout = "";

        // VTD
        private bool VtdEnabled;
        private XmlDocument vtdXml;
        /// <summary>
        /// Connection string for the VTD database, read only when VtdEnabled is true; updateVTD
        /// opens the database with it.
        /// </summary>
        private string vtdDatabaseConnection = "";

        /// <summary>
        /// Doc_Unid of the first topic, chosen in Publish with HNXML topics first. It sets
        /// PUB_START to "True" on that topic's page and forms the publication URL written into the
        /// taxonomy; it stays "" when the publication has no topics.
        /// </summary>
        private string firstTopicDocUnid = "";
        /// <summary>
        /// Credentials and proxy are built once in the constructor and handed to the Tools object
        /// and folder wrappers in getFolder.
        /// </summary>
        private ICredentials credentials;
        private WebProxy proxy;

        private string publicationXsltPath = "";

        /// <summary>
        /// Updates the meta information of a SharePoint document or list item.
        /// The name-value pairs are taken from publication.MetaData.
        /// This only succeeds if the corresponding fields do already exist.
        /// </summary>
        /// <param name="item">HnSPListItem to update.</param>
        /// <see cref="setFieldValueIfExist"/>
        private void setItemMetaData(HnSPListItem item)
        {
            // Exceptions not already handled inside setFieldValue, such as ones thrown by
            // ContainsField or GetField, end the loop silently; pairs processed before the failure
            // keep their new values and the rest are skipped. Nothing is saved here, the caller's
            // Update does that.
            try
            {
                if (publication.MetaData != null)
                {
                    foreach (HNMetaData metaData in publication.MetaData)
                    {
                        setFieldValueIfExist(item, metaData.Name, metaData.Value);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Checks the existance of a field in a SharePoint document or list item.
        /// If the specified field exists it's attributes are changed. Changes become 
        /// effective after item.Update().
        /// </summary>
        /// <param name="item">HnSPListItem to inspect.</param>
        /// <param name="staticFieldName">Name or InervalName of the field.</param>
        /// <param name="staticFieldValue">New value.</param>
        /// <see cref="setFieldValue"/>
        private static void setFieldValueIfExist(HnSPListItem item, string staticFieldName, string staticFieldValue)
        {
            HnSPField hnSPField = null;
            HnSPFieldCollection fields = null;

            fields = item.Fields;

            // Concatenating with empty strings turns a null name into "", so ContainsField always
            // gets a string. A name for which ContainsField is false is skipped without any log
            // entry, which lets publications carry metadata for columns the library lacks.
            if (fields.ContainsField("" + staticFieldName + ""))
            {
                hnSPField = fields.GetField("" + staticFieldName + "");
                setFieldValue(item, hnSPField, staticFieldValue);
            }
        }

        /// <summary>
        /// Perfoms explicit data type conversions to modify the value of a SharePoint 
        /// document or list item field according to it's data type.
        /// Data types are defined in field HnSPField.Type. Changes become effective after
        /// item.Update().
        /// </summary>
        /// <param name="item">HnSPListItem to update.</param>
        /// <param name="field">HnSPField to inspect; may correspond to a column of the
        /// item.</param>
        /// <param name="newValue">New value.</param>
        private static void setFieldValue(HnSPListItem item, HnSPField field, string newValue)
        {
            // Read-only fields are skipped. The value is written under the field's InternalName,
            // not under the name the caller passed, so a display name that differs from the
            // internal name still reaches the right column. Exceptions raised inside the switch,
            // for example Convert.ToInt32 on "abc", are caught by the outer handler and logged as
            // warnings, so callers never see a failure from here.
            string staticFieldName = null;

            try
            {
                if (!field.ReadOnlyField)
                {
                    staticFieldName = field.InternalName;

                    switch (field.Type)
                    {
                        // System.Text.String
                        case HnSPFieldType.Guid:
                            break;
                        case HnSPFieldType.Note:
                            break;
                        case HnSPFieldType.Lookup:
                            // Lookup values arrive as id;#text pairs. For "5;#Apple" the split
                            // gives two parts and the text after the first ';#' is kept: "Apple".
                            // For "5;#Apple;#7;#Pear" the loop below keeps the odd-indexed parts
                            // and joins them with commas: "Apple,Pear". A value without ';#' is
                            // stored unchanged.
                            string newStringValue = newValue.Replace(";#", "|");

                            if (newValue.IndexOf(";#") > -1)
                            {
                                // A '|' already present in the text also acts as a separator,
                                // because ';#' is turned into '|' before the split and the two
                                // cannot be told apart afterwards.
                                string[] lookupValues = newStringValue.Split('|');

                                if (lookupValues.Length == 2)
                                {
                                    newStringValue = newValue.Substring(newValue.IndexOf(";#") + 2);
                                }
                                else
                                {
                                    newStringValue = "";

                                    // isKey alternates on every part, starting with true, so parts
                                    // 0, 2, 4 are treated as ids and dropped while parts 1, 3, 5
                                    // are collected.
                                    bool isKey = true;

                                    for (int lookupMultivalueFieldIndex = 0; lookupMultivalueFieldIndex < lookupValues.Length; lookupMultivalueFieldIndex++)
                                    {
                                        if (isKey == false)
                                        {
                                            newStringValue = newStringValue + lookupValues[lookupMultivalueFieldIndex] + ",";
                                        }

                                        isKey = !isKey;
                                    }

                                    // Drops the trailing comma. The string is never empty here:
                                    // the value contains ';#' and did not split into two parts, so
                                    // at least three parts exist and part 1 was appended with its
                                    // comma.
                                    newStringValue = newStringValue.Remove(newStringValue.Length - 1);
                                }
                            }

                            item[staticFieldName] = newStringValue;
                            break;

                        // DateTime
                        case HnSPFieldType.DateTime:
                            // An empty or null value leaves the field untouched. Otherwise
                            // DateTime.Parse with the current culture is tried first and
                            // ParseExact with DTPattern and DTCulture only when that throws.
                            // Because the assignment sits in finally, a value that neither parse
                            // accepts is stored as DateTime.MaxValue after the warning is logged.
                            if (!string.IsNullOrEmpty(newValue))
                            {
                                DateTime dt = DateTime.MaxValue;
                                try
                                {
                                    try
                                    {
                                        dt = DateTime.Parse(newValue);
                                    }
                                    catch
                                    {
                                        try
                                        {
                                            IFormatProvider culture = new CultureInfo(DTCulture);
                                            dt = DateTime.ParseExact(newValue, DTPattern, culture, DateTimeStyles.AllowWhiteSpaces);
                                        }
                                        catch (Exception exc)
                                        {
                                            log.WarnFormat("Metainfo Fehler (Datum)['{0}'; '{1}']: {2}.", staticFieldName, newValue, exc.Message);
                                        }
                                    }
                                }
                                finally
                                {
                                    item[staticFieldName] = dt;
                                }
                            }

                            break;

                        // Numeric
                        case HnSPFieldType.Float:
                            // Convert uses the current culture, so decimal separators follow the
                            // process locale. A null value converts to 0; a non-numeric one throws
                            // and ends up in the outer warning handler with the field left
                            // unchanged.
                            item[staticFieldName] = Convert.ToDouble(newValue);
                            break;

                        case HnSPFieldType.Integer:
                            item[staticFieldName] = Convert.ToInt32(newValue);
                            break;

                        // All other field types receive the raw string. Any error in this
                        // assignment is swallowed here without a log entry, unlike the numeric
                        // cases above.
                        default:
                            try
                            {
                                item[staticFieldName] = newValue;
                            }
                            catch
                            {
                            }

                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                log.WarnFormat("Failed to set field[{0}]: '{1}' [{2}].", staticFieldName, newValue, exc.Message);
            }
        }

        /// <summary>
        /// Constructor builds a HNPublisherSharepoint object and inits the environment.
        /// </summary>
        /// <param name="publication">HN publication.</param>
        public HNPublisherSharePointWs(HNPublication publication)
            : base(publication)
        {
            // Every setting is read inside one try block whose handler only logs. A failure, for
            // instance a null FolderPath value dereferenced for its Length, leaves the fields
            // assigned after it at their defaults and spPubFolder possibly null, and the first use
            // of spPubFolder in Publish or Delete then throws.
            try
            {
                string siteUrl = publication.ConfigurationDatabase.Parameters["SiteUrl"];
                string webUrl = publication.ConfigurationDatabase.Parameters["WebUrl"];
                string folderPath = publication.ConfigurationDatabase.Parameters["FolderPath"];

                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("SiteUrl:'{0}', WebUrl:'{1}', FolderPath:'{2}'", siteUrl, webUrl, folderPath);
                }

                // Site and web URLs are joined with exactly one slash: "site/" and "/web/" give
                // "site/web", and an empty web part leaves the site URL alone. The joined URL is
                // used only to create the credentials; getFolder receives the parts separately.
                string url = siteUrl.TrimEnd('/');

                if (!string.IsNullOrEmpty(webUrl))
                {
                    url = url + "/" + webUrl.Trim('/');
                }

                string userName = publication.ConfigurationDatabase.Parameters["Username"];
                string password = publication.ConfigurationDatabase.Parameters["Password"];
                string domain = publication.ConfigurationDatabase.Parameters["Domain"];
                string authenticationSchemes = publication.ConfigurationDatabase.Parameters["AuthenticationSchemes"];
                credentials = Tools.CreateCredentials(url, userName, password, domain, authenticationSchemes);

                //proxy usage
                string sProxyUrl = publication.ConfigurationDatabase.Parameters["ProxyUrl"];
                string sProxyPort = publication.ConfigurationDatabase.Parameters["ProxyPort"];
                string sProxyUsername = publication.ConfigurationDatabase.Parameters["ProxyUsername"];
                string sProxyPassword = publication.ConfigurationDatabase.Parameters["ProxyPassword"];
                string sProxyDomain = publication.ConfigurationDatabase.Parameters["ProxyDomain"];
                proxy = Tools.CreateProxy(sProxyUrl, sProxyPort, sProxyUsername, sProxyPassword, sProxyDomain);

                // FolderPath is passed as the library path and Pub_Id as the folder path, so the
                // publication folder is libraryPath/Pub_Id, and getFolder creates it if it does
                // not exist yet.
                spPubFolder = getFolder(siteUrl, webUrl, (folderPath.Length == 0 ? "" : folderPath), this.publication.Pub_Id.Value);

                if(log.IsDebugEnabled)
                {
                    log.DebugFormat("PubFolder: '{0}' [{1}]", spPubFolder.Url, spPubFolder.ServerRelativeUrl);
                }

                // Content types are looked up by display name on the web that owns the publication
                // folder; a name the web does not offer leaves the field null.
                spPubFolderContentType = spPubFolder.ParentWeb.AvailableContentTypes["PublicationFolder"];
                spTopicContentType = spPubFolder.ParentWeb.AvailableContentTypes["DalleMex Topic"];

                // The parent of the publication folder is the common folder that holds indexDB.xml
                // and taxonomyDB.xml for all publications.
                spPubsFolder = spPubFolder.ParentFolder;

                topicPageLayout = this.publication.HnxmlTopics.Count > 1
                                      ? publication.ConfigurationDatabase.Parameters[
                                            "PageLayoutTopicStructured"]
                                      : publication.ConfigurationDatabase.Parameters[
                                            "PageLayoutTopicUnstructured"];

                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("this.topicPageLayout:'{0}'", topicPageLayout);
                }

                binaryPageLayout = publication.ConfigurationDatabase.Parameters["PageLayoutTopicRendition"];
                publishingPageContentTypeId = publication.ConfigurationDatabase.Parameters["PublishingPageContentTypeId"];

                // VtdEnabled stays false unless the parameter parses as a Boolean, which accepts
                // "true" or "false" in any case. Any other text logs a warning and leaves VTD
                // disabled instead of failing the constructor.
                VtdEnabled = false;

                try
                {
                    if (!string.IsNullOrEmpty(
                        publication.ConfigurationDatabase.Parameters["VtdEnabled"]))
                    {
                        VtdEnabled =
                            Boolean.Parse(
                                publication.ConfigurationDatabase.Parameters["VtdEnabled"]);
                    }
                }
                catch (Exception exc)
                {
                    log.WarnFormat("Failed to parse configuration setting 'VtdEnabled': {0}", exc.Message);
                    VtdEnabled = false;
                }

                if (VtdEnabled)
                {
                    vtdDatabaseConnection = publication.ConfigurationDatabase.Parameters["VtdDatabaseConnection"];
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("this.vtdDatabaseConnection configured:'{0}'", !string.IsNullOrEmpty(vtdDatabaseConnection));
                    }
                }

                // These assignments change static members shared by all instances. DTCulture and
                // DTPattern keep whatever value they had before when the corresponding parameter
                // is empty.
                DefaultReader = publication.ConfigurationDatabase.DefaultReader;

                if (!string.IsNullOrEmpty(publication.ConfigurationDatabase.Parameters["DTCulture"]))
                {
                    DTCulture = publication.ConfigurationDatabase.Parameters["DTCulture"];
                }

                if (!string.IsNullOrEmpty(publication.ConfigurationDatabase.Parameters["DTPattern"]))
                {
                    DTPattern = publication.ConfigurationDatabase.Parameters["DTPattern"];
                }

                // XSLT publication specific
                if (!string.IsNullOrEmpty(publication.ConfigurationDatabase.Parameters["PublicationXslPath"]))
                {
                    publicationXsltPath = publication.ConfigurationDatabase.Parameters["PublicationXslPath"];
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception occured initializing SharePoint publisher due to : " + ex.Message);
            }
        }

        /// <summary>
        /// Performs the publishing actions over all Topics of a HNPublication.
        /// </summary>
        /// <remarks>Will be overridden.</remarks>
        public override void Publish()
        {
            // Only the Production audience is published; any other audience returns before
            // anything in SharePoint is changed.
            if (publication.Audience.Value != "Production")
            {
                return;
            }

            // TickCount deltas divided by 1000 give whole seconds, truncated by integer division:
            // 1999 ms is logged as 1.
            int startTicks = Environment.TickCount;
            log.Debug("Publish");
            
            HNTopic topic;
            // Publication-wide search text is computed once here and later appended to the
            // Meta_Search_Data of every topic, binary and HNXML alike.
            StringBuilder allTopicsmetaSearchData = new StringBuilder(getPublicationMetaSearchData());


            HnSPListItem splistItem;
            splistItem = spPubFolder.Item;
            // The title is stored with the five XML special characters turned into entities. '&'
            // is replaced first so that the ampersands of the entities added afterwards are not
            // escaped a second time.
            splistItem["PublicationFolderTitle"] =
                publication.Pub_Title.Value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace(
                    "\"", "&quot;").Replace("'", "&apos;");

            if(log.IsDebugEnabled)
            {
                log.DebugFormat("spListItem['PublicationFolderTitle']:'{0}'", splistItem["PublicationFolderTitle"]);
            }

            if (spPubFolderContentType != null)
            {
                splistItem["ContentTypeId"] = spPubFolderContentType.Id;
            }

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Updating pub folder '{0}'.", spPubFolder.Url);
            }

            // The folder item is saved before any content is deleted or added, so its title and
            // content type change even if a later step fails.
            splistItem.Update();

            StringBuilder pageData = new StringBuilder();
            // The header lines declare a page that inherits TemplateRedirectionPage. The
            // CustomDocumentProperties block carries the contact, the content type and the {0}
            // layout placeholder that insertTopic and insertBinary fill in with string.Format.
            pageData.Append(
                @"<%@ Register TagPrefix=""WpNs0"" Namespace=""Microsoft.SharePoint.WebPartPages"" Assembly=""Microsoft.SharePoint, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c"" %>")
                .Append(Environment.NewLine);
            pageData.Append(
                @"<%@ Page Inherits=""Microsoft.SharePoint.Publishing.TemplateRedirectionPage,Microsoft.SharePoint.Publishing,Version=12.0.0.0,Culture=neutral,PublicKeyToken=71e9bce111e9429c"" %> <%@ Reference VirtualPath=""~TemplatePageUrl"" %> <%@ Reference VirtualPath=""~masterurl/custom.master"" %><html xmlns:mso=""urn:schemas-microsoft-com:office:office"" xmlns:msdt=""uuid:C2F41010-65B3-11d1-A29F-00AA00C14882""><head>")
                .Append(Environment.NewLine);
            pageData.Append(
                @"&nbsp;<META name=""WebPartPageExpansion"" content=""full""><!--[if gte mso 9]><xml>")
                .Append(Environment.NewLine);
            pageData.Append(
                @"<mso:CustomDocumentProperties>").Append(Environment.NewLine);
            int defaultUserID = -1;
            string defaultUser = "";

            // Finds the user whose login, compared case-insensitively, equals PageContactAccount
            // and writes that user's ID as PublishingContact. With no match the user with ID 1 is
            // used when present, else the first user in AllUsers; with no users at all the ID
            // stays -1. A null parameter throws at ToLower, the handler logs it, and the
            // PublishingContact element is left out of the template.
            try
            {
                string pageContactAccount = publication.ConfigurationDatabase.Parameters["PageContactAccount"].ToLower();

                HnSPUserCollection allUsers = spPubFolder.ParentWeb.AllUsers;

                for (int i = 0, l = allUsers.Count; i < l; i++)
                {
                    HnSPUser user = allUsers[i];
                    
                    if (user.ID == 1) //Administrator (SuperAdmin (SystemAccount))
                    {
                        defaultUser = user.LoginName.ToLower();
                    }
                    
                    if (user.LoginName.ToLower() == pageContactAccount.ToLower())
                    {
                        defaultUserID = user.ID;
                        // Setting i to l ends the loop right after the match. A user with ID 1
                        // seen earlier stays recorded in defaultUser but is no longer needed.
                        i = l; //stop for loop
                    }
                }
                
                if (defaultUserID == -1) //pageContactAccount was not found in SharePoint Site Collection
                {
                    if(defaultUser != "") 
                    {
                        defaultUserID = 1; //Administrator (SuperAdmin (SystemAccount)) is used as default Contact
                    }
                    else if(allUsers.Count > 0)
                    {
                        defaultUser= allUsers[0].LoginName.ToLower(); //If Administrator with ID=1 cannot be found in SharePoint Site Collection, the next available account is used as Contact 
                        defaultUserID = allUsers[0].ID;
                    }
                    
                    else
                        log.Error("[No users found in this SharePoint Site Collection!!]");

                    // Logged whenever no login matched, also when no user was found and the ID
                    // written below is -1.
                    log.WarnFormat("[pageContactAccount {0} does not exist in this SharePoint Site Collection, the User {1} with ID={2} has been taken instead. Please change it in the dallemexconfig.xml in the &lt;database&gt; section.", pageContactAccount, defaultUser, defaultUserID );
                }
                
                 pageData.Append(@"<mso:PublishingContact msdt:dt=""string"">").Append(defaultUserID).Append(
                @"</mso:PublishingContact>").Append(Environment.NewLine);

            }
            catch(Exception e)
            {
                log.Error("Problems with the Publishing Page Contact:",e);
            }

            // PageContentType is inserted as given; because the finished template is used as a
            // format string, this value must not contain braces either.
            pageData.Append(@"<mso:ContentType msdt:dt=""string"">").Append(
                publication.ConfigurationDatabase.Parameters["PageContentType"]).Append(@"</mso:ContentType>").Append(
                Environment.NewLine);
            pageData.Append(@"<mso:PublishingPageLayout msdt:dt=""string"">{0}</mso:PublishingPageLayout>").
                Append(Environment.NewLine);
            pageData.Append(@"</mso:CustomDocumentProperties>").Append(Environment.NewLine);
            pageData.Append(
                @"</xml><![endif]--></head>");

            topicPageContent = pageData.ToString();
            
            // get unid of first topic
            if (publication.HnxmlTopics.Count > 0)
            {
                firstTopicDocUnid = publication.FirstHnxmlTopicDocUnid;
            }
            else if (publication.NativeHtmlTopics.Count > 0)
            {
                firstTopicDocUnid = ((HNTopic)publication.NativeHtmlTopics[0]).Doc_Unid.Value;
            }
            else if (publication.PdfTopics.Count > 0)
            {
                firstTopicDocUnid = ((HNTopic)publication.PdfTopics[0]).Doc_Unid.Value;
            }
            else if (publication.FlashTopics.Count > 0)
            {
                firstTopicDocUnid = ((HNTopic)publication.FlashTopics[0]).Doc_Unid.Value;
            }
            else if (publication.AudioTopics.Count > 0)
            {
                firstTopicDocUnid = ((HNTopic)publication.AudioTopics[0]).Doc_Unid.Value;
            }
            else if (publication.SourceTopics.Count > 0)
            {
                firstTopicDocUnid = ((HNTopic)publication.SourceTopics[0]).Doc_Unid.Value;
            }

            // update vtd
            if (VtdEnabled) 
            {
                // only for production publication
                updateVTD(false);
            }
            log.Debug("Start Preparing pubTOC");
            
            // start preparing pubTOC

            NameValueCollection indexData = new NameValueCollection();

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            settings.Indent = true;
            settings.IndentChars = (" ");
            StringBuilder b = new StringBuilder();
            // The writer wraps a StringWriter, whose encoding is UTF-16, so the XML declaration
            // says utf-16; the replace after the last element rewrites it to utf-8 before the text
            // is stored.
            XmlTextWriter writer = new XmlTextWriter(new StringWriter(b));
            writer.WriteStartDocument();
            writer.WriteStartElement("TopicCollection");
            writer.WriteAttributeString("pubUrl", spPubFolder.ServerRelativeUrl);
            writer.WriteAttributeString("selectedTopicId", "");
            writer.WriteAttributeString("language", publication.Language.Value);
            // Placeholder element that is later replaced by the sorted index markup, once every
            // topic has been seen.
            writer.WriteElementString("Index", "indexentries");

            // Holds the levels of the Topic elements still open, innermost on top, so nesting can
            // follow Doc_Level.
            Stack topicStack = new Stack();
            for (int i = 0; i < publication.HnxmlTopics.Count; i++)
            {
                topic = (HNTopic)publication.HnxmlTopics[i];

                // Closes every open Topic whose level is equal to or deeper than the new one, so
                // each topic nests inside the nearest earlier topic with a smaller level. Levels
                // 1, 2, 2, 1 for A, B, C, D give A containing B and C and D beside A: B is closed
                // by C, then C and A are closed by D. The unboxing cast works only because the
                // pushed levels are boxed Int16 values.
                while (topicStack.Count > 0 && ((Int16)topicStack.Peek()) >= topic.Doc_Level.Value)
                {
                    writer.WriteEndElement();
                    topicStack.Pop();
                }

                writer.WriteStartElement("Topic");
                writer.WriteAttributeString("topicId", topic.Doc_Unid.Value);
                writer.WriteAttributeString("type", topic.Topic_Type.Value);
                writer.WriteAttributeString("docNumber", topic.Doc_Number.Value);
                writer.WriteAttributeString("level", topic.Doc_Level.Value.ToString());
                writer.WriteAttributeString("heading", topic.Doc_Heading.Value);
                writer.WriteAttributeString("name", "topic.aspx");

                topicStack.Push(topic.Doc_Level.Value);
                
                // Index
                if (topic.Index != null)
                {
                    for (int j = 0, l = topic.Index.Length; j < l; j++)
                    {
                        indexData.Add(topic.Index[j].Index, topic.Doc_Unid.Value);
                    }
                }

            }

            // Closes the topics still open after the last HNXML topic, so the binary topics
            // written next are direct children of TopicCollection and never nested under an HNXML
            // topic.
            while (topicStack.Count > 0)
            {
                writer.WriteEndElement();
                topicStack.Pop();
            }

            binFileName = publication.Document_Title.Value;

            // The platform's invalid file name characters plus ':', '/', '.', '?' and '%' all
            // become '_': a title "Plan 2/3.final?" becomes "Plan 2_3_final_". Spaces and other
            // characters stay as they are.
            char[] invalidFileNameChars = new char[Path.GetInvalidFileNameChars().Length + 5];
            Path.GetInvalidFileNameChars().CopyTo(invalidFileNameChars, 0);
            invalidFileNameChars[invalidFileNameChars.Length - 5] = ':';
            invalidFileNameChars[invalidFileNameChars.Length - 4] = '/';
            invalidFileNameChars[invalidFileNameChars.Length - 3] = '.';
            invalidFileNameChars[invalidFileNameChars.Length - 2] = '?';
            invalidFileNameChars[invalidFileNameChars.Length - 1] = '%';
            foreach (char c in invalidFileNameChars)
            {
                binFileName = binFileName.Replace(c, '_');
            }

            // audio
            for (int i = 0; i < publication.AudioTopics.Count; i++)
            {
                topic = (HNTopic)publication.AudioTopics[i];

                writer.WriteStartElement("Topic");
                writer.WriteAttributeString("topicId", topic.Doc_Unid.Value);
                writer.WriteAttributeString("type", topic.Topic_Type.Value);
                writer.WriteAttributeString("docNumber", topic.Doc_Number.Value);
                writer.WriteAttributeString("level", topic.Doc_Level.Value.ToString());
                writer.WriteAttributeString("heading", topic.Doc_Heading.Value);
                writer.WriteAttributeString("name", binFileName + topic.Attachment_Type.Value.ToLower());
                writer.WriteAttributeString("ext", topic.Attachment_Type.Value);
                writer.WriteEndElement();
            }

            // flash
            for (int i = 0; i < publication.FlashTopics.Count; i++)
            {
                topic = (HNTopic)publication.FlashTopics[i];

                writer.WriteStartElement("Topic");
                writer.WriteAttributeString("topicId", topic.Doc_Unid.Value);
                writer.WriteAttributeString("type", topic.Topic_Type.Value);
                writer.WriteAttributeString("docNumber", topic.Doc_Number.Value);
                writer.WriteAttributeString("level", topic.Doc_Level.Value.ToString());
                writer.WriteAttributeString("heading", topic.Doc_Heading.Value);
                writer.WriteAttributeString("name", binFileName + topic.Attachment_Type.Value.ToLower());
                writer.WriteAttributeString("ext", topic.Attachment_Type.Value);
                writer.WriteEndElement();
            }

            // pdf
            for (int i = 0; i < publication.PdfTopics.Count; i++)
            {
                topic = (HNTopic)publication.PdfTopics[i];

                writer.WriteStartElement("Topic");
                writer.WriteAttributeString("topicId", topic.Doc_Unid.Value);
                writer.WriteAttributeString("type", topic.Topic_Type.Value);
                writer.WriteAttributeString("docNumber", topic.Doc_Number.Value);
                writer.WriteAttributeString("level", topic.Doc_Level.Value.ToString());
                writer.WriteAttributeString("heading", topic.Doc_Heading.Value);
                writer.WriteAttributeString("name", binFileName + topic.Attachment_Type.Value.ToLower());
                writer.WriteAttributeString("ext", topic.Attachment_Type.Value);
                writer.WriteEndElement();
            }

            // native html
            for (int i = 0; i < publication.NativeHtmlTopics.Count; i++)
            {
                topic = (HNTopic)publication.NativeHtmlTopics[i];

                writer.WriteStartElement("Topic");
                writer.WriteAttributeString("topicId", topic.Doc_Unid.Value);
                writer.WriteAttributeString("type", topic.Topic_Type.Value);
                writer.WriteAttributeString("docNumber", topic.Doc_Number.Value);
                writer.WriteAttributeString("level", topic.Doc_Level.Value.ToString());
                writer.WriteAttributeString("heading", topic.Doc_Heading.Value);
                writer.WriteAttributeString("name", binFileName + topic.Attachment_Type.Value.ToLower());
                writer.WriteAttributeString("ext", topic.Attachment_Type.Value);
                writer.WriteEndElement();
            }

            // source
            for (int i = 0; i < publication.SourceTopics.Count; i++)
            {
                topic = (HNTopic)publication.SourceTopics[i];

                writer.WriteStartElement("Topic");
                writer.WriteAttributeString("topicId", topic.Doc_Unid.Value);
                writer.WriteAttributeString("type", topic.Topic_Type.Value);
                writer.WriteAttributeString("docNumber", topic.Doc_Number.Value);
                writer.WriteAttributeString("level", topic.Doc_Level.Value.ToString());
                writer.WriteAttributeString("heading", topic.Doc_Heading.Value);
                writer.WriteAttributeString("name", binFileName + topic.Attachment_Type.Value.ToLower());
                writer.WriteAttributeString("ext", topic.Attachment_Type.Value);
                writer.WriteEndElement();
            }

            // Closes TopicCollection, the only element left open at this point.
            writer.WriteEndElement();

            pubTOC = b.ToString().Replace("encoding=\"utf-16\"", "encoding=\"utf-8\"").Replace("encoding=\"UTF-16\"", "encoding=\"utf-8\"");

            // end preparing pubTOC

            // Index

            StringBuilder indexBuilder = new StringBuilder();
            string[] values;
            string key;
            // SortedList orders the distinct terms with the default comparer. Keys from a
            // NameValueCollection are already unique, even case-insensitively, so Add never meets
            // a duplicate key.
            SortedList sortedIndex = new SortedList();

            for (int i = 0, l = indexData.Count; i < l; i++)
            {
                key = indexData.GetKey(i);

                sortedIndex.Add(key, key);
            }

            for (int i = 0, l = sortedIndex.Count; i < l; i++)
            {
                key = (string)sortedIndex.GetKey(i);

                // Index terms and topic ids are escaped before they are inserted into
                // single-quoted attributes.
                indexBuilder.AppendFormat("<IndexEntry value='{0}'>", SecurityElement.Escape(key.ToLower()));

                // GetValues returns every topic id added for the term, in insertion order; a topic
                // that lists the same term twice appears twice inside the entry.
                values = indexData.GetValues(key);

                for (int j = 0, s = values.Length; j < s; j++)
                {
                    indexBuilder.AppendFormat("<Topic topicId='{0}' />", SecurityElement.Escape(values[j]));
                }

                indexBuilder.Append("</IndexEntry>");
            }

            // The index markup is spliced in as text after the writer has finished, which is why
            // terms and ids above are escaped by hand rather than by the writer.
            pubTOC = pubTOC.Replace("<Index>indexentries</Index>", "<Index>" + indexBuilder.ToString() + "</Index>");

            // data begin
            bool isAllowUnsafeUpdates = false;

            try
            {
                isAllowUnsafeUpdates = spPubFolder.ParentWeb.AllowUnsafeUpdates;

                spPubFolder.ParentWeb.AllowUnsafeUpdates = true;

                // Delete all if there if something there!

                if (spPubFolder.SubFolders != null)
                {
                    try
                    {
                        if (spPubFolder.SubFolders.Count > 0)
                        {
                            spPubFolder.SubFolders.DeleteAll();
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("Deleting all folders failed due: " + ex.Message);
                    }
                }

                if (spPubFolder.Files != null)
                {
                    try
                    {
                        if (spPubFolder.Files.Count > 0)
                        {
                            spPubFolder.Files.DeleteAll();
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("Deleting all files failed due:" + ex.Message);
                    }
                }

                // Insert -------------------------------------

                string metaSearchData = allTopicsmetaSearchData.ToString();

                // Binary topics are inserted before HNXML topics, in the order source, native
                // HTML, PDF, Flash, audio. Each topic's Meta_Search_Data gets the publication-wide
                // text appended right before its folder is written.
                if (publication.SourceTopics.Count > 0)
                {
                    for (int i = 0; i < publication.SourceTopics.Count; i++)
                    {
                        topic = (HNTopic)publication.SourceTopics[i];
                        topic.Meta_Search_Data = (HNString)((string)topic.Meta_Search_Data + metaSearchData);
                        insertBinary(topic);
                    }
                }

                if (publication.NativeHtmlTopics.Count > 0)
                {
                    for (int i = 0; i < publication.NativeHtmlTopics.Count; i++)
                    {
                        topic = (HNTopic)publication.NativeHtmlTopics[i];
                        topic.Meta_Search_Data = (HNString)((string)topic.Meta_Search_Data + metaSearchData);
                        insertBinary(topic);
                    }
                }

                if (publication.PdfTopics.Count > 0)
                {
                    for (int i = 0; i < publication.PdfTopics.Count; i++)
                    {
                        topic = (HNTopic)publication.PdfTopics[i];
                        topic.Meta_Search_Data = (HNString)((string)topic.Meta_Search_Data + metaSearchData);
                        insertBinary(topic);
                    }
                }

                if (publication.FlashTopics.Count > 0)
                {
                    for (int i = 0; i < publication.FlashTopics.Count; i++)
                    {
                        topic = (HNTopic)publication.FlashTopics[i];
                        topic.Meta_Search_Data = (HNString)((string)topic.Meta_Search_Data + metaSearchData);
                        insertBinary(topic);
                    }
                }

                if (publication.AudioTopics.Count > 0)
                {
                    for (int i = 0; i < publication.AudioTopics.Count; i++)
                    {
                        topic = (HNTopic)publication.AudioTopics[i];
                        topic.Meta_Search_Data = (HNString)((string)topic.Meta_Search_Data + metaSearchData);
                        insertBinary(topic);
                    }
                }

                XmlDocument searchIndexXmlDocument = new XmlDocument();

                // indexDB.xml is shared by all publications in the parent folder. Entries are
                // added for each term and topic pair not yet present, and none are removed here,
                // so entries from earlier runs stay in the file.
                searchIndexXmlDocument = loadXMLFile("indexDB.xml");

                // Values are entity-escaped by hand because they are concatenated into markup
                // strings that InnerXml parses; '&' goes first so the entities added afterwards
                // are not escaped again.
                string pubTitle =
                    publication.Pub_Title.Value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").
                        Replace("'", "&apos;").Replace("\"", "&quot;");
                string pubId = publication.Pub_Id.Value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace(
                    "'", "&apos;").Replace("\"", "&quot;");

                for (int i = 0; i < publication.HnxmlTopics.Count; i++)
                {
                    topic = (HNTopic)publication.HnxmlTopics[i];
                    topic.Meta_Search_Data = (HNString)((string)topic.Meta_Search_Data + metaSearchData);
                    insertTopic(topic);

                    if (topic.Index != null)
                    {
                        for (int j = 0; j < topic.Index.Length; j++)
                        {
                            string indexValue = topic.Index[j].Index.Replace("&", "&amp;").Replace("<", "&lt;").
                                Replace(">", "&gt;").Replace("'", "&apos;").Replace("\"", "&quot;");
                            string topicTitle =
                                topic.Doc_Heading.Value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").
                                    Replace("'", "&apos;").Replace("\"", "&quot;");
                            // The index and topic values are spliced into an XPath with single
                            // quotes. The HTML escaping above turns apostrophes into &apos;, and
                            // stored values are compared in that escaped form.
                            XmlNodeList topicNodes =
                                searchIndexXmlDocument.SelectNodes("/index/indexentry[@value='" + indexValue + "']/topic[@doc_unid='" + topic.Doc_Unid + "']");
                            string pubUrl;
                            // The stored URL points at topic.aspx inside this topic's folder under
                            // the publication folder.
                            pubUrl = spPubFolder.ServerRelativeUrl + "/" + topic.Doc_Unid + "/topic.aspx";

                            // A term already in the file gets another topic child; an unknown term
                            // gets a new indexentry under the root. When the file had no /index
                            // root, for instance because it did not exist, neither node is found
                            // and the term is skipped.
                            if (topicNodes == null || topicNodes.Count == 0)
                            {
                                XmlNode indexNode = searchIndexXmlDocument.SelectSingleNode("/index/indexentry[@value='" + indexValue + "']");
                                if (indexNode != null)
                                {
                                    string topicString = "<topic doc_unid=\"" + topic.Doc_Unid + "\" "
                                        + "pub_id=\"" + publication.Pub_Id + "\" "
                                        + "pub_url=\"" + pubUrl + "\" "
                                        + "topic_title=\"" + topicTitle + "\" "
                                        + "publication_title=\"" + pubTitle + "\""
                                        + "/>";
                                    // Appending to InnerXml re-parses the existing children
                                    // together with the new fragment and replaces them all.
                                    indexNode.InnerXml += topicString;
                                }
                                else
                                {
                                    XmlNode indexRecord = searchIndexXmlDocument.SelectSingleNode("/index");
                                    if (indexRecord != null)
                                    {
                                        string topicIndex = "<indexentry value=\"" + indexValue + "\">" +
                                            "<topic doc_unid=\"" + topic.Doc_Unid + "\" "
                                            + "pub_id=\"" + publication.Pub_Id + "\" "
                                            + "pub_url=\"" + pubUrl + "\" "
                                            + "topic_title=\"" + topicTitle + "\" "
                                            + "publication_title=\"" + pubTitle + "\""
                                            + "/>" +
                                            "</indexentry>";
                                        indexRecord.InnerXml += topicIndex;
                                    }
                                }
                            }
                        }
                    }
                }

                // The whole index document is written back once, after all HNXML topics have been
                // processed.
                updateXMLFile("indexDB.xml", searchIndexXmlDocument);

                MemoryStream breadCrumbStream = null;
                StreamReader breadCrumbStreamReader = null;
                StreamWriter breadCrumbStreamWriter = null;
                try
                {
                    // BreadCrumbXslTemplatePath is a local file path read with StreamReader on the
                    // publishing machine. The empty selectedPubId variable is replaced with the
                    // publication id and the result is uploaded as breadCrumb.xsl in the
                    // publication folder; a template without that exact empty element is uploaded
                    // unchanged.
                    string breadCrumbXslPath = publication.ConfigurationDatabase.Parameters["BreadCrumbXslTemplatePath"];
                    breadCrumbStreamReader = new StreamReader(breadCrumbXslPath);
                    string breadCrumbContent = breadCrumbStreamReader.ReadToEnd();
                    breadCrumbStreamReader.Close();
                    breadCrumbStream = new MemoryStream();
                    breadCrumbStreamWriter = new StreamWriter(breadCrumbStream);
                    breadCrumbStreamWriter.Write(breadCrumbContent.Replace("<xsl:variable name=\"selectedPubId\"></xsl:variable>", string.Format("<xsl:variable name=\"selectedPubId\">{0}</xsl:variable>", publication.Pub_Id.Value)));
                    breadCrumbStreamWriter.Flush();
                    spPubFolder.Files.Add("breadCrumb.xsl", breadCrumbStream, false);
                }
                finally
                {
                    if (breadCrumbStreamReader != null)
                    {
                        breadCrumbStreamReader.Close();
                    }
                    if (breadCrumbStream != null)
                    {
                        breadCrumbStream.Close();
                    }
                }


            }
            catch (HNTransformationException exc)
            {
                throw exc;
            }
            catch (Exception ex)
            {
                logMessage =
                    string.Format("Inserting topic into the HDS database '{0}' failed.{1}{2}{1}{3}",
                                  publication.ConfigurationDatabase,
                                  Environment.NewLine, publication.RequestDocumentInfo,
                                  ex.Message);

                throw new HNTransformationException(logMessage, ex);
            }
            finally
            {
                // The flag is restored even after a failure; an error while restoring it is
                // ignored so that the original exception, if any, still propagates.
                try
                {
                    spPubFolder.ParentWeb.AllowUnsafeUpdates = isAllowUnsafeUpdates;
                }
                catch
                { 
                
                }

                int endTicks = System.Environment.TickCount;
                int ticks = (endTicks - startTicks)/1000;
                log.Debug("Pure publishing finished in " + ticks + "seconds");
            }
        }

        /// <summary>
        /// Loads an XML file in a SSHarePoint folder and returns an XmlDocument.
        /// </summary>
        /// <param name="fileUrl">Server relative url of the XML file.</param>
        /// <returns>XmlDocument</returns>
        private XmlDocument loadXMLFile(string fileUrl)
        {
            HnSPFile hnSPFile;
            Stream stream = null;
            stream = new MemoryStream();
            XmlDocument xmlDocument = new XmlDocument();
            // A missing file gives an empty XmlDocument, with no root element, and callers then
            // select no nodes. A read or parse error is thrown on to the caller, so the file is
            // not rewritten without the old content.
            xmlDocument.XmlResolver = null;
            // Reads from the common parent folder, not from the publication folder itself.
            HnSPFolder hnSPFolder = spPubsFolder;
            try
            {
                hnSPFile = hnSPFolder.Files[fileUrl];
                
                if (hnSPFile != null && hnSPFile.Exists)
                {
                    stream = hnSPFile.OpenBinaryStream();
                    StreamReader streamReader = new StreamReader(stream);
                    xmlDocument.LoadXml(streamReader.ReadToEnd());
                    streamReader.Close();
                }
            }
            catch (Exception ex)
            {
                string exMessage = ex.Message;
                throw;
            }
            return xmlDocument;
        }

        /// <summary>
        /// Deletes and recreates a file containing Xml data in a SharePoint folder from a XmlDocument
        /// </summary>
        /// <param name="fileUrl">Server relative url of the Xml file.</param>
        /// <param name="xmlDocument">Xml data to add.</param>
        private void updateXMLFile(string fileUrl, XmlDocument xmlDocument)
        {
            // Writes into the common parent folder. The existing file is deleted first and the
            // document then added; exceptions from either step are logged only at debug level and
            // not passed on, so Publish and updateVTD continue after a failed write.
            try
            {
                HnSPFolder hnSPFolder = spPubsFolder;

                HnSPFile hnSPFile = hnSPFolder.Files[fileUrl];
                if (hnSPFile != null && hnSPFile.Exists)
                {
                    hnSPFile.Delete();
                }

                MemoryStream memoryStream = new MemoryStream();

                xmlDocument.Save(memoryStream);
                hnSPFile = hnSPFolder.Files.Add(fileUrl, memoryStream, true);
            }
            catch (Exception e)
            {
                if(log.IsDebugEnabled)
                {
                    log.DebugFormat("Could not update {0}: {1}", fileUrl, e.Message);
                }
            }
        }

        /// <summary>
        /// Adds a hidden "PubFolder" field to the publication page in the pages folder
        /// if the field does not exist yet.
        /// </summary>
        private void updatePubTOCPage()
        {
            log.Debug("updatePubTOCPage");
            HnSPFolder hnSPFolder;
            HnSPFile hnSPFile = null;

            // Looks for "<Pub_Title>.aspx" in spPagesFolder. When the page exists and lacks a
            // PubFolder field, a hidden lookup field is added; Update runs whether or not the
            // field was added. All exceptions are swallowed and nothing is logged.
            try
            {
                hnSPFolder = spPagesFolder;
                HnSPListItem hnSPListItem;
                string fileName = publication.Pub_Title + ".aspx";
                hnSPFile = hnSPFolder.Files[fileName];
                if (hnSPFile != null && hnSPFile.Exists)
                {
                    hnSPListItem = hnSPFile.Item;
                    if (!hnSPListItem.Fields.ContainsField("PubFolder"))
                    {
                        hnSPListItem.Fields.Add("PubFolder", HnSPFieldType.Lookup, false);
                        hnSPListItem.Fields["PubFolder"].Hidden = true;
                    }
                    hnSPListItem.Update();
                }
            }
            catch (Exception e)
            {
                string exMessage = e.Message;
            }
        }

        /// <summary>
        /// Inserts a HNTopic into a SharePoint document library on the base of the 
        /// corresponding publication.
        /// </summary>
        /// <param name="topic">HNTopic to insert.</param>
        private void insertTopic(HNTopic topic)
        {
            decimal startTicks = System.Environment.TickCount;
            HnSPFile hnSPFile = null;
            Stream stream = null;
            StreamWriter streamWriter = null;
            bool hnTransformedStyle = false;
            
            // Creates a subfolder named by Doc_Unid inside spPubFolder and fills it with
            // topic.aspx, the page's list item fields, a pubTOC.xml copy and the topic's file
            // attachments. Exceptions are rethrown to Publish, which wraps them.
            try
            {
                // topic.aspx
                decimal beginTicks = System.Environment.TickCount;

                Hashtable pubFolderProperties = new Hashtable();

                if (spPubFolderContentType != null)
                {
                    pubFolderProperties["ContentTypeId"] = spPubFolderContentType.Id;
                }

                // The folder title is escaped the same way as the publication folder title in
                // Publish, '&' first.
                pubFolderProperties["PublicationFolderTitle"] =
                    topic.Doc_Heading.Value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace(
                        "\"", "&quot;").Replace("'", "&apos;");

                HnSPFolder topicFolder = spPubFolder.SubFolders.Add(topic.Doc_Unid.Value, pubFolderProperties);
                decimal endTicks = System.Environment.TickCount;
                decimal ticks = (endTicks - beginTicks) / 1000;
                
                log.Debug("Creating folder ["+topic.Doc_Unid.Value+"]  finished in "+ticks+" seconds");
                
                ticks = (endTicks - beginTicks) / 1000;

                // transform href
                string transformed = topic.Transformed.Value;
                // The {pubUrl} and {topicUrl} tokens in the transformed HTML become the
                // server-relative URLs of the publication folder and of this topic's folder, for
                // example "/lib/P1" and "/lib/P1/U7".
                transformed = transformed.Replace("{pubUrl}", string.Format("{0}", spPubFolder.ServerRelativeUrl));
                transformed =
                    transformed.Replace("{topicUrl}",
                                        string.Format("{0}/{1}", spPubFolder.ServerRelativeUrl,
                                                      topic.Doc_Unid.Value));
                // Text before the first <div class="hn_content" is treated as style markup and the
                // rest, from the div on, as content. Transformed must contain that marker:
                // otherwise IndexOf returns -1 and Substring throws ArgumentOutOfRangeException,
                // ending the insert.
                string transformedStyle = transformed.Substring(0, transformed.IndexOf("<div class=\"hn_content\""));
                string transformedContent = transformed.Substring(transformed.IndexOf("<div class=\"hn_content\""));
                // store original file
                stream = new MemoryStream();
                streamWriter = new StreamWriter(stream);
                // The template's {0} becomes the HNXML topic layout; WriteLine adds a trailing
                // newline to the page.
                streamWriter.WriteLine(string.Format(topicPageContent, this.topicPageLayout));
                streamWriter.Flush();
                beginTicks = System.Environment.TickCount;
                hnSPFile = topicFolder.Files.Add("topic.aspx", stream, false);
                endTicks = System.Environment.TickCount;
                ticks = (endTicks - beginTicks) / 1000;
                log.Debug("Upload of topic.aspx finished in "+ ticks + " seconds");
               
                // upload page in "Topic.aspx" layout

                HnSPListItem listItem = hnSPFile.Item;

                if (spTopicContentType != null)
                {
                    listItem["ContentTypeId"] = spTopicContentType.Id;
                }

                #region Fill list item

                listItem["Title"] = topic.Doc_Heading.Value;

                // In the first branch every column goes through setFieldValueIfExist, so absent
                // columns are skipped silently. In the second they are assigned directly, and a
                // column missing from the library throws and ends the insert. PUB_START goes
                // through setFieldValueIfExist in both branches.
                if (hnTransformedStyle)
                {
                    setFieldValueIfExist(listItem, "ATTACHMENT_NAME", topic.Attachment_Name.Value);
                    setFieldValueIfExist(listItem, "ATTACHMENT_TYPE", topic.Attachment_Type.Value);
                    // PUB_START is "True" only for the topic chosen as firstTopicDocUnid and
                    // "False" for every other topic.
                    setFieldValueIfExist(listItem, "PUB_START", (topic.Doc_Unid.Value == firstTopicDocUnid).ToString());
                    setFieldValueIfExist(listItem, "DOC_CHILDREN", topic.Doc_Children.Value.ToString());
                    setFieldValueIfExist(listItem, "DOC_HEADING", topic.Doc_Heading.Value);
                    setFieldValueIfExist(listItem, "DOC_ID", publication.Doc_Id.Value);
                    setFieldValueIfExist(listItem, "DOC_LEVEL", topic.Doc_Level.Value.ToString());
                    setFieldValueIfExist(listItem, "DOC_NUMBER", topic.Doc_Number.Value);
                    setFieldValueIfExist(listItem, "DOC_SORTER_HEADING", topic.Doc_Sorter_Heading.Value.ToString());
                    setFieldValueIfExist(listItem, "DOC_UNID", topic.Doc_Unid.Value);
                    setFieldValueIfExist(listItem, "HNPubFolderUrl", spPubFolder.ServerRelativeUrl);
                    // HNTransformedStyle gets the style part with the <style type="text/css"> and
                    // </style> tags and all apostrophes removed.
                    setFieldValueIfExist(listItem, "HNTransformedStyle", transformedStyle.Replace("<style type=\"text/css\">", "").Replace("</style>", "").Replace("'", ""));
                    setFieldValueIfExist(listItem, "PARENT_DOC_UNID", topic.Parent_Doc_Unid.Value);
                    setFieldValueIfExist(listItem, "PUB_ID", publication.Pub_Id.Value);
                    setFieldValueIfExist(listItem, "PUB_TITLE", publication.Pub_Title.Value);
                    setFieldValueIfExist(listItem, "PUB_UNID", publication.PubUnid.Value);
                    setFieldValueIfExist(listItem, "TOPIC_TYPE", topic.Topic_Type.Value);
                    setFieldValueIfExist(listItem, "TRANSFORMED", transformedContent);
                    setFieldValueIfExist(listItem, "DOCUMENT_TITLE", publication.Document_Title.Value);
                    setFieldValueIfExist(listItem, "PUB_CATEGORY", publication.Pub_Category.Value);
                    setFieldValueIfExist(listItem, "DISPLAY_VERSION", publication.Display_Version.Value);
                    setFieldValueIfExist(listItem, "URL_DMS", publication.Reference_Dms.Value);
                    setFieldValueIfExist(listItem, "LAST_MOD_BY", publication.Last_Mod_By.Value);
                }
                else
                {
                    listItem["ATTACHMENT_NAME"] = topic.Attachment_Name.Value;
                    listItem["ATTACHMENT_TYPE"] = topic.Attachment_Type.Value;
                    setFieldValueIfExist(listItem, "PUB_START", (topic.Doc_Unid.Value == firstTopicDocUnid).ToString());
                    listItem["DOC_CHILDREN"] = topic.Doc_Children.Value.ToString();
                    listItem["DOC_HEADING"] = topic.Doc_Heading.Value;
                    listItem["DOC_ID"] = publication.Doc_Id.Value;
                    listItem["DOC_LEVEL"] = topic.Doc_Level.Value.ToString();
                    listItem["DOC_NUMBER"] = topic.Doc_Number.Value;
                    listItem["DOC_SORTER_HEADING"] = topic.Doc_Sorter_Heading.Value.ToString();
                    listItem["DOC_UNID"] = topic.Doc_Unid.Value;
                    listItem["HNPubFolderUrl"] = spPubFolder.ServerRelativeUrl;
                    // Same stripping as in the other branch: style tags and every apostrophe are
                    // removed before the value is stored.
                    listItem["HNTransformedStyle"] = transformedStyle.Replace("<style type=\"text/css\">", "").Replace("</style>", "").Replace("'", "");
                    listItem["PARENT_DOC_UNID"] = topic.Parent_Doc_Unid.Value;
                    listItem["PUB_ID"] = publication.Pub_Id.Value;
                    listItem["PUB_TITLE"] = publication.Pub_Title.Value;
                    listItem["PUB_UNID"] = publication.PubUnid.Value;
                    listItem["TOPIC_TYPE"] = topic.Topic_Type.Value;
                    listItem["TRANSFORMED"] = transformedContent;
                    listItem["DOCUMENT_TITLE"] = publication.Document_Title.Value;
                    listItem["PUB_CATEGORY"] = publication.Pub_Category.Value;
                    listItem["DISPLAY_VERSION"] = publication.Display_Version.Value;
                    listItem["URL_DMS"] = publication.Reference_Dms.Value;
                    listItem["LAST_MOD_BY"] = publication.Last_Mod_By.Value;
                }

                #endregion

                // Publication metadata is applied after the fixed columns, so a metadata entry
                // naming one of those columns overrides its value.
                setItemMetaData(listItem);

                beginTicks = System.Environment.TickCount;
                // A single Update saves every column set above, including the metadata.
                listItem.Update();
                endTicks = System.Environment.TickCount;
                ticks = (endTicks - beginTicks)/1000;
                log.Debug("Update of topic.aspx finished in " +ticks+" seconds");

                // store original XML
                stream = new MemoryStream();
                streamWriter = new StreamWriter(stream);
                // Each topic folder holds its own pubTOC.xml with selectedTopicId set to this
                // topic's Doc_Unid; only the TopicCollection element carries that attribute, so
                // exactly one place changes.
                streamWriter.Write(pubTOC.Replace("selectedTopicId=\"\"", string.Format("selectedTopicId=\"{0}\"", topic.Doc_Unid.Value)));
                streamWriter.Flush();
                beginTicks = System.Environment.TickCount;
                hnSPFile = topicFolder.Files.Add("pubTOC.xml", stream, false);
                endTicks = System.Environment.TickCount;
                ticks = (endTicks - beginTicks)/1000;
                log.Debug("Upload of [pubTOC.xml] finished in "+ticks+" seconds");
                
               // insert file attacment
                if (topic.FileAttachment != null && topic.FileAttachment.Length > 0)
                {
                    for (int fileAttachmentIndex = 0, l = topic.FileAttachment.Length;
                         fileAttachmentIndex < l;
                         fileAttachmentIndex++)
                    {
                        HNFileAttachment fileAttachment = topic.FileAttachment[fileAttachmentIndex];

                        beginTicks = System.Environment.TickCount;
                        hnSPFile = topicFolder.Files.Add(fileAttachment.AttachmentName, fileAttachment.Attachment, false);
                        endTicks = System.Environment.TickCount;
                        ticks = (endTicks - beginTicks) / 1000;
                        log.Debug("Update of topic attachment ["+fileAttachment.AttachmentName+"] finished in "+ticks+" seconds");
                    }
                }
            }
            catch (Exception ex)
            {
                string exMessage = ex.Message;
                throw ex;
            }
            finally
            {
                if (stream != null) { stream.Close(); }
                
                // Total time for the whole topic, logged even when the insert failed.
                decimal endTicks = System.Environment.TickCount;
                decimal ticks = (endTicks - startTicks) / 1000;
                
                log.Debug("Insert topic "+topic.Doc_Heading+" finished in "+ticks+" seconds");
            }
        }

        /// <summary>
        /// Inserts a binary HNTopic into a SharePoint document library on the base of 
        /// the corresponding publication.
        /// </summary>
        /// <param name="topic">Binary HNTopic to insert.</param>
        private void insertBinary(HNTopic topic)
        {
            decimal startTicks = System.Environment.TickCount;
            HnSPFile hnSPFile = null;
            Stream stream = null;
            StreamWriter streamWriter = null;
            bool hnTransformedStyle = false;

            // A binary topic folder gets a topic.aspx in the binary layout plus the binary file
            // itself, and both items receive the same columns. PUB_START on the binary file's item
            // is always "False", and publication metadata goes only onto the page item.
            try
            {
                // topic.aspx
                decimal beginTicks = System.Environment.TickCount;

                Hashtable pubFolderProperties = new Hashtable();

                if (spPubFolderContentType != null)
                {
                    pubFolderProperties["ContentTypeId"] = spPubFolderContentType.Id;
                }

                pubFolderProperties["PublicationFolderTitle"] =
                    topic.Doc_Heading.Value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace(
                        "\"", "&quot;").Replace("'", "&apos;");

                HnSPFolder topicFolder = spPubFolder.SubFolders.Add(topic.Doc_Unid.Value, pubFolderProperties);
                decimal endTicks = System.Environment.TickCount;
                decimal ticks = (endTicks - beginTicks) / 1000;
                
                log.Debug("Creating folder [" + topic.Doc_Unid.Value + "]  finished in " + ticks + " seconds");
                HnSPListItem listItem = topicFolder.Item;

                stream = new MemoryStream();
                streamWriter = new StreamWriter(stream);
                streamWriter.WriteLine(string.Format(topicPageContent, this.binaryPageLayout));
                streamWriter.Flush();
                hnSPFile = topicFolder.Files.Add("topic.aspx", stream, false);
                
                listItem = hnSPFile.Item;
                listItem["_CopySource"] = "";
                if (spTopicContentType != null)
                {
                    listItem["ContentTypeId"] = spTopicContentType.Id;
                }

                listItem["Title"] = topic.Doc_Heading.Value;

                // Without a '.', LastIndexOf gives -1 and Substring(0) returns the whole
                // attachment name.
                int dotPosition = topic.Attachment_Name.Value.LastIndexOf('.');
                string attachmentType = topic.Attachment_Name.Value.Substring(dotPosition + 1);

                #region Fill list item

                if (hnTransformedStyle)
                {
                     setFieldValueIfExist(listItem, "ATTACHMENT_NAME", binFileName + topic.Attachment_Type.Value.ToLower());
                    setFieldValueIfExist(listItem, "ATTACHMENT_TYPE", topic.Attachment_Type.Value);
                    setFieldValueIfExist(listItem, "PUB_START", (topic.Doc_Unid.Value == firstTopicDocUnid).ToString());
                    setFieldValueIfExist(listItem, "DOC_CHILDREN", topic.Doc_Children.Value.ToString());
                    setFieldValueIfExist(listItem, "DOC_HEADING", topic.Doc_Heading.Value);
                    setFieldValueIfExist(listItem, "DOC_ID", publication.Doc_Id.Value);
                    setFieldValueIfExist(listItem, "DOC_LEVEL", topic.Doc_Level.Value.ToString());
                    setFieldValueIfExist(listItem, "DOC_NUMBER", topic.Doc_Number.Value);
                    setFieldValueIfExist(listItem, "DOC_SORTER_HEADING", topic.Doc_Sorter_Heading.Value.ToString());
                    setFieldValueIfExist(listItem, "DOC_UNID", topic.Doc_Unid.Value);
                    setFieldValueIfExist(listItem, "HNPubFolderUrl", spPubFolder.ServerRelativeUrl);
                    setFieldValueIfExist(listItem, "HNTransformedStyle", "");
                    setFieldValueIfExist(listItem, "PARENT_DOC_UNID", topic.Parent_Doc_Unid.Value);
                    setFieldValueIfExist(listItem, "PUB_ID", publication.Pub_Id.Value);
                    setFieldValueIfExist(listItem, "PUB_TITLE", publication.Pub_Title.Value);
                    setFieldValueIfExist(listItem, "PUB_UNID", publication.PubUnid.Value);
                    setFieldValueIfExist(listItem, "TOPIC_TYPE", topic.Topic_Type.Value);
                    setFieldValueIfExist(listItem, "TRANSFORMED", "");
                    setFieldValueIfExist(listItem, "DOCUMENT_TITLE", publication.Document_Title.Value);
                    setFieldValueIfExist(listItem, "PUB_CATEGORY", publication.Pub_Category.Value);
                    setFieldValueIfExist(listItem, "DISPLAY_VERSION", publication.Display_Version.Value);
                    setFieldValueIfExist(listItem, "URL_DMS", publication.Reference_Dms.Value);
                    setFieldValueIfExist(listItem, "LAST_MOD_BY", publication.Last_Mod_By.Value);
                }
                else
                {
                    // ATTACHMENT_NAME holds the same name the binary is uploaded under and the
                    // table of contents lists, binFileName plus the lower-cased type.
                    listItem["ATTACHMENT_NAME"] = binFileName + topic.Attachment_Type.Value.ToLower();
                    listItem["ATTACHMENT_TYPE"] = topic.Attachment_Type.Value;
                    setFieldValueIfExist(listItem, "PUB_START", (topic.Doc_Unid.Value == firstTopicDocUnid).ToString());
                    listItem["DOC_CHILDREN"] = topic.Doc_Children.Value.ToString();
                    listItem["DOC_HEADING"] = topic.Doc_Heading.Value;
                    listItem["DOC_ID"] = publication.Doc_Id.Value;
                    listItem["DOC_LEVEL"] = topic.Doc_Level.Value.ToString();
                    listItem["DOC_NUMBER"] = topic.Doc_Number.Value;
                    listItem["DOC_SORTER_HEADING"] = topic.Doc_Sorter_Heading.Value.ToString();
                    listItem["DOC_UNID"] = topic.Doc_Unid.Value;
                    listItem["HNPubFolderUrl"] = spPubFolder.ServerRelativeUrl;
                    listItem["HNTransformedStyle"] = "";
                    listItem["PARENT_DOC_UNID"] = topic.Parent_Doc_Unid.Value;
                    listItem["PUB_ID"] = publication.Pub_Id.Value;
                    listItem["PUB_TITLE"] = publication.Pub_Title.Value;
                    listItem["PUB_UNID"] = publication.PubUnid.Value;
                    listItem["TOPIC_TYPE"] = topic.Topic_Type.Value;
                    listItem["TRANSFORMED"] = "";
                    listItem["DOCUMENT_TITLE"] = publication.Document_Title.Value;
                    listItem["PUB_CATEGORY"] = publication.Pub_Category.Value;
                    listItem["DISPLAY_VERSION"] = publication.Display_Version.Value;
                    listItem["URL_DMS"] = publication.Reference_Dms.Value;
                    listItem["LAST_MOD_BY"] = publication.Last_Mod_By.Value;
                }

                #endregion

                setItemMetaData(listItem);
                // The page item is saved before the binary is uploaded, so the page and its
                // columns exist even when the upload below fails.
                listItem.Update();

                beginTicks = System.Environment.TickCount;
                // The binary is uploaded under binFileName plus the lower-cased Attachment_Type,
                // with the third argument true, unlike the other uploads in this folder.
                hnSPFile = topicFolder.Files.Add(binFileName + topic.Attachment_Type.Value.ToLower(), topic.Attachment.Value, true);
                endTicks = System.Environment.TickCount;
                ticks = (endTicks - beginTicks) / 1000;
                log.Debug("File [" + binFileName + topic.Attachment_Type.Value.ToLower() + "]  uploaded in " + ticks + " seconds");
                
                // From here on the columns are set on the uploaded binary file's own item, not on
                // the page item.
                listItem = hnSPFile.Item;
                if (spTopicContentType != null)
                {
                    listItem["ContentTypeId"] = spTopicContentType.Id;
                }

                listItem["Title"] = topic.Doc_Heading.Value;

                #region Fill list item

                if (hnTransformedStyle)
                {
                    setFieldValueIfExist(listItem, "ATTACHMENT_NAME", binFileName + topic.Attachment_Type.Value.ToLower());
                    setFieldValueIfExist(listItem, "ATTACHMENT_TYPE", topic.Attachment_Type.Value);
                    // The binary file's item never marks the publication start; only the page item
                    // above can.
                    setFieldValueIfExist(listItem, "PUB_START", "False");
                    setFieldValueIfExist(listItem, "DOC_CHILDREN", topic.Doc_Children.Value.ToString());
                    setFieldValueIfExist(listItem, "DOC_HEADING", topic.Doc_Heading.Value);
                    setFieldValueIfExist(listItem, "DOC_ID", publication.Doc_Id.Value);
                    setFieldValueIfExist(listItem, "DOC_LEVEL", topic.Doc_Level.Value.ToString());
                    setFieldValueIfExist(listItem, "DOC_NUMBER", topic.Doc_Number.Value);
                    setFieldValueIfExist(listItem, "DOC_SORTER_HEADING", topic.Doc_Sorter_Heading.Value.ToString());
                    setFieldValueIfExist(listItem, "DOC_UNID", topic.Doc_Unid.Value);
                    setFieldValueIfExist(listItem, "HNPubFolderUrl", spPubFolder.ServerRelativeUrl);
                    setFieldValueIfExist(listItem, "HNTransformedStyle", "");
                    setFieldValueIfExist(listItem, "PARENT_DOC_UNID", topic.Parent_Doc_Unid.Value);
                    setFieldValueIfExist(listItem, "PUB_ID", publication.Pub_Id.Value);
                    setFieldValueIfExist(listItem, "PUB_TITLE", publication.Pub_Title.Value);
                    setFieldValueIfExist(listItem, "PUB_UNID", publication.PubUnid.Value);
                    setFieldValueIfExist(listItem, "TOPIC_TYPE", topic.Topic_Type.Value);
                    setFieldValueIfExist(listItem, "TRANSFORMED", "");
                    setFieldValueIfExist(listItem, "DOCUMENT_TITLE", publication.Document_Title.Value);
                    setFieldValueIfExist(listItem, "PUB_CATEGORY", publication.Pub_Category.Value);
                    setFieldValueIfExist(listItem, "DISPLAY_VERSION", publication.Display_Version.Value);
                    setFieldValueIfExist(listItem, "URL_DMS", publication.Reference_Dms.Value);
                    setFieldValueIfExist(listItem, "LAST_MOD_BY", publication.Last_Mod_By.Value);
                }
                else
                {
                    listItem["ATTACHMENT_NAME"] = binFileName + topic.Attachment_Type.Value.ToLower();
                    listItem["ATTACHMENT_TYPE"] = topic.Attachment_Type.Value;
                    setFieldValueIfExist(listItem, "PUB_START", "False");
                    listItem["DOC_CHILDREN"] = topic.Doc_Children.Value.ToString();
                    listItem["DOC_HEADING"] = topic.Doc_Heading.Value;
                    listItem["DOC_ID"] = publication.Doc_Id.Value;
                    listItem["DOC_LEVEL"] = topic.Doc_Level.Value.ToString();
                    listItem["DOC_NUMBER"] = topic.Doc_Number.Value;
                    listItem["DOC_SORTER_HEADING"] = topic.Doc_Sorter_Heading.Value.ToString();
                    listItem["DOC_UNID"] = topic.Doc_Unid.Value;
                    listItem["HNPubFolderUrl"] = spPubFolder.ServerRelativeUrl;
                    listItem["HNTransformedStyle"] = "";
                    listItem["PARENT_DOC_UNID"] = topic.Parent_Doc_Unid.Value;
                    listItem["PUB_ID"] = publication.Pub_Id.Value;
                    listItem["PUB_TITLE"] = publication.Pub_Title.Value;
                    listItem["PUB_UNID"] = publication.PubUnid.Value;
                    listItem["TOPIC_TYPE"] = topic.Topic_Type.Value;
                    listItem["TRANSFORMED"] = "";
                    listItem["DOCUMENT_TITLE"] = publication.Document_Title.Value;
                    listItem["PUB_CATEGORY"] = publication.Pub_Category.Value;
                    listItem["DISPLAY_VERSION"] = publication.Display_Version.Value;
                    listItem["URL_DMS"] = publication.Reference_Dms.Value;
                    listItem["LAST_MOD_BY"] = publication.Last_Mod_By.Value;
                }

                #endregion

                beginTicks = System.Environment.TickCount;
                // Saves the binary item's columns; publication metadata is not applied to this
                // item.
                listItem.Update();
                endTicks = System.Environment.TickCount;
                ticks = (endTicks - beginTicks)/1000;
                log.Debug("Item ["+listItem.Name+"] updated in "+ticks+" seconds");

                stream = new MemoryStream();
                streamWriter = new StreamWriter(stream);
                // Same per-topic table of contents copy as in insertTopic, with selectedTopicId
                // set to this topic's Doc_Unid.
                streamWriter.Write(pubTOC.Replace("selectedTopicId=\"\"", string.Format("selectedTopicId=\"{0}\"", topic.Doc_Unid.Value)));
                streamWriter.Flush();

                hnSPFile =
                    topicFolder.Files.Add("pubTOC.xml", stream, false);

                // insert file attacment
                if (topic.FileAttachment != null && topic.FileAttachment.Length > 0)
                {
                    for (int fileAttachmentIndex = 0, l = topic.FileAttachment.Length;
                         fileAttachmentIndex < l;
                         fileAttachmentIndex++)
                    {
                        HNFileAttachment fileAttachment = topic.FileAttachment[fileAttachmentIndex];

                        beginTicks = System.Environment.TickCount;
                        hnSPFile = topicFolder.Files.Add(fileAttachment.AttachmentName, fileAttachment.Attachment,
                                                         false);
                        endTicks = System.Environment.TickCount;
                        ticks = (endTicks - beginTicks)/1000;
                        log.Debug("File Attacment [" + fileAttachment.AttachmentName + "] uploaded in "+ticks+" seconds");
                    }
                }
            }
            catch (Exception ex)
            {
                string exMessage = ex.Message;
                // Any failure is rethrown as a plain Exception with a prefixed message; Publish
                // then wraps it in HNTransformationException.
                throw new Exception("insertBinary failed due: " + ex.Message);
            }
            finally
            {
                if (stream != null) { stream.Close(); }
                
                decimal endTicks = System.Environment.TickCount;
                decimal ticks = (endTicks - startTicks)/1000;
                
                log.Debug("Insert ["+topic.Topic_Type+"] finsihed in "+ticks+" seconds");
            }
        }

        /// <summary>
        /// Retrieves a SharePoint Folder used for publication on the base of 
        /// siteUrl, webUrl, libraryPath and folderPath
        /// </summary>
        /// <param name="siteUrl">Url of SharePoint Site.</param>
        /// <param name="webUrl">Additional server relative SharePoint Web Url.</param>
        /// <param name="libraryPath">Additional server relative SharePoint Library Url.</param>
        /// <param name="folderPath">Additional server relative SharePoint Folder Url.</param>
        /// <returns>Existing HnSPFolder.</returns>
        private HnSPFolder getFolder(string siteUrl, string webUrl, string libraryPath, string folderPath)
        {
            // Tools.GetListByUrl is called with the site, web and library before the folder is
            // examined. Every exception in this method is rethrown as an Exception whose message
            // is prefixed with "get Folder failed due: ".
            try
            {
                Tools TestTools = new Tools(siteUrl, webUrl);
                TestTools.Credentials = credentials;
                TestTools.Proxy = proxy;

                TestTools.GetListByUrl(siteUrl, webUrl, libraryPath);

                HnSPFolder hnSPFolderAll = new HnSPFolder(siteUrl, webUrl, libraryPath, folderPath);
                hnSPFolderAll.Credentials = credentials;
                hnSPFolderAll.Proxy = proxy;
                
                // When the folder does not exist, the path is created one segment at a time from
                // the library root: "a/b" adds a, then b inside a. Empty segments from leading,
                // trailing or doubled slashes are skipped. An existing folder is returned as
                // found.
                if (!hnSPFolderAll.Exists)
                {
                    hnSPFolderAll = new HnSPFolder(siteUrl, webUrl, libraryPath, "");
                    hnSPFolderAll.Credentials = credentials;
                    hnSPFolderAll.Proxy = proxy;
                    
                    string[] folders = folderPath.Split('/');

                    foreach (string f in folders)
                    {
                        if (f.Length > 0)
                        {
                            hnSPFolderAll = hnSPFolderAll.SubFolders.Add(f);
                        }
                    }
                }
                
                return hnSPFolderAll;
            }
            catch (Exception e)
            {
                throw new Exception("get Folder failed due: " + e.Message);
            }
        }

        /// <summary>
        /// Uploads publication.aspx into the publication folder from the topic template and fills
        /// its columns as a level-0 item of type Topic, taking pubTOC as the transformed text and
        /// splitting it at the first hn_content div like insertTopic does.
        /// </summary>
        private void xxinsertPublicationTopic()
        {
            MemoryStream stream = null;
            StreamWriter streamWriter = null;
            bool hnTransformedStyle = false;
            try
            {
                string transformed = this.pubTOC;
                string transformedStyle = transformed.Substring(0, transformed.IndexOf("<div class=\"hn_content\""));
                string transformedContent = transformed.Substring(transformed.IndexOf("<div class=\"hn_content\""));
                // store original file
                stream = new MemoryStream();
                streamWriter = new StreamWriter(stream);
                streamWriter.WriteLine(string.Format(topicPageContent, this.topicPageLayout));
                streamWriter.Flush();
                HnSPFile hnSPFile = spPubFolder.Files.Add("publication.aspx", stream, false);

                // upload page in "Topic.aspx" layout
                HnSPListItem listItem = hnSPFile.Item;
                if (spTopicContentType != null)
                {
                    listItem["ContentTypeId"] = spTopicContentType.Id;
                }

                listItem["Title"] = publication.Pub_Title.Value;

                #region Fill list item

                if (hnTransformedStyle)
                {
                    setFieldValueIfExist(listItem, "DOC_HEADING", publication.Pub_Title.Value);
                    setFieldValueIfExist(listItem, "DOC_ID", publication.Pub_Id.Value);
                    setFieldValueIfExist(listItem, "DOC_LEVEL", "0");
                    setFieldValueIfExist(listItem, "DOC_NUMBER", "0");
                    setFieldValueIfExist(listItem, "DOC_SORTER_HEADING", "0");
                    setFieldValueIfExist(listItem, "DOC_UNID", publication.PubUnid.Value);
                    setFieldValueIfExist(listItem, "HNPubFolderUrl", spPubFolder.ServerRelativeUrl);
                    setFieldValueIfExist(listItem, "HNTransformedStyle", transformedStyle.Replace("<style type=\"text/css\">", "").Replace("</style>", "").Replace("'", ""));
                    setFieldValueIfExist(listItem, "PUB_ID", publication.Pub_Id.Value);
                    setFieldValueIfExist(listItem, "PUB_TITLE", publication.Pub_Title.Value);
                    setFieldValueIfExist(listItem, "PUB_UNID", publication.PubUnid.Value);
                    setFieldValueIfExist(listItem, "TOPIC_TYPE", "Topic");
                    setFieldValueIfExist(listItem, "TRANSFORMED", transformedContent);
                    setFieldValueIfExist(listItem, "DOCUMENT_TITLE", publication.Document_Title.Value);
                    setFieldValueIfExist(listItem, "PUB_CATEGORY", publication.Pub_Category.Value);
                    setFieldValueIfExist(listItem, "DISPLAY_VERSION", publication.Display_Version.Value);
                    setFieldValueIfExist(listItem, "URL_DMS", publication.Reference_Dms.Value);
                    setFieldValueIfExist(listItem, "LAST_MOD_BY", publication.Last_Mod_By.Value);
                }
                else
                {
                    listItem["DOC_HEADING"] = publication.Pub_Title.Value;
                    listItem["DOC_ID"] = publication.Pub_Id.Value;
                    listItem["DOC_LEVEL"] = "0";
                    listItem["DOC_NUMBER"] = "0";
                    listItem["DOC_SORTER_HEADING"] = "0";
                    listItem["DOC_UNID"] = publication.PubUnid.Value;
                    listItem["HNPubFolderUrl"] = spPubFolder.ServerRelativeUrl;
                    listItem["HNTransformedStyle"] = transformedStyle.Replace("<style type=\"text/css\">", "").Replace("</style>", "").Replace("'", "");
                    listItem["PUB_ID"] = publication.Pub_Id.Value;
                    listItem["PUB_TITLE"] = publication.Pub_Title.Value;
                    listItem["PUB_UNID"] = publication.PubUnid.Value;
                    listItem["TOPIC_TYPE"] = "Topic";
                    listItem["TRANSFORMED"] = transformedContent;
                    listItem["DOCUMENT_TITLE"] = publication.Document_Title.Value;
                    listItem["PUB_CATEGORY"] = publication.Pub_Category.Value;
                    listItem["DISPLAY_VERSION"] = publication.Display_Version.Value;
                    listItem["URL_DMS"] = publication.Reference_Dms.Value;
                    listItem["LAST_MOD_BY"] = publication.Last_Mod_By.Value;
                }

                #endregion

                setItemMetaData(listItem);

                listItem.Update();
            }
            catch (Exception ex)
            {
                string exMessage = ex.Message;
                throw ex;
            }
            finally
            {
                if (stream != null) { stream.Close(); }
            }
        }

        #region not used

        /// <summary>
        /// Performs the publishing actions over all HnxmlTopics of a HNPublication.
        /// </summary>
        public override void PublishTopics()
        {
            if (publication.Audience.Value != "Production")
            {
                return;
            }
        }
        /// <summary>
        /// Performs the publishing actions over all HnxmlTopics of a HNPublication.
        /// </summary>
        public override void PublishMeta()
        {
        }

        #endregion

        /// <summary>
        /// Deletes all topics and the publication itself from the SharePoint document library.
        /// </summary>
        /// <remarks>Will be overridden.</remarks>
        public override void Delete()
        {
            // Only the Production audience is affected; any other audience returns without
            // deleting anything.
            if (publication.Audience.Value != "Production")
            {
                return;
            }

            // Removes the publication folder with all topic subfolders. With VTD on,
            // updateVTD(true) then rewrites taxonomyDB.xml without this publication's menu links,
            // because existing links with its Pub_Id are dropped and no new ones are added.
            spPubFolder.Delete();

            if (VtdEnabled)
            {
                // update VTD only for production publication
                updateVTD(true);
            }
        }

        /// <summary>
        /// Deletes Topic.aspx and Binaries for relevant topic doctypes.
        /// </summary>
        /// <param name="formats">Names of additional attachments (not used!).</param>
        /// <remarks>Will be overridden.</remarks>
        public override void DeleteTopics(StringCollection formats)
        {
            if (publication.Audience.Value != "Production")
            {
                return;
            }

            // formats is ignored; the whole publication folder is deleted as in Delete, but
            // taxonomyDB.xml is left unchanged and indexDB.xml is not touched.
            spPubFolder.Delete();
        }

        /// <summary>
        /// Updates a last occured error message at event log.
        /// </summary>
        /// <param name="confirm">If true the message box appears after finishing, otherwise it
        /// appears when the error raised.</param>
        /// <remarks>Will be overridden.</remarks>
        public override void Finish(bool confirm)
        {
        }

        private string getPublicationMetaSearchData()
        {
            // Joins the publication's descriptive fields, each followed by one space, so the
            // result ends with a space and is appended directly to each topic's own search text.
            // Date fields go in through ToString of their Value, so their text follows that type's
            // default format.
            StringBuilder metaSearchData = new StringBuilder();
            metaSearchData.Append((string) publication.Doc_Id).Append(" ");
            metaSearchData.Append((string) publication.Pub_Id).Append(" ");
            metaSearchData.Append((string) publication.Folder_Id).Append(" ");
            metaSearchData.Append((string) publication.Pub_Category).Append(" ");
            metaSearchData.Append((string) publication.Pub_Title).Append(" ");
            metaSearchData.Append((string) publication.Document_Title).Append(" ");
            metaSearchData.Append((string) publication.Folder_Path).Append(" ");
            metaSearchData.Append((string) publication.Language).Append(" ");
            metaSearchData.Append((string) publication.Comment).Append(" ");
            metaSearchData.Append(publication.Last_Mod_Date.Value.ToString()).Append(" ");
            metaSearchData.Append((string) publication.Last_Mod_By).Append(" ");
            metaSearchData.Append(publication.Last_Approval_Date.Value.ToString()).Append(" ");
            metaSearchData.Append((string) publication.Last_Approver).Append(" ");
            metaSearchData.Append((string) publication.Reference_Dms).Append(" ");
            metaSearchData.Append(publication.Publication_Date.Value.ToString()).Append(" ");
            metaSearchData.Append(publication.Effective_Date.Value.ToString()).Append(" ");
            metaSearchData.Append(publication.Expiration_Date.Value.ToString()).Append(" ");
            metaSearchData.Append((string) publication.Doc_Type).Append(" ");
            metaSearchData.Append((string) publication.Display_Version).Append(" ");
            metaSearchData.Append((string) publication.Notification_Email_App).Append(" ");
            metaSearchData.Append((string) publication.Notification_Email_Prod).Append(" ");
            metaSearchData.Append((string) publication.Custom1).Append(" ");
            metaSearchData.Append((string) publication.Custom2).Append(" ");
            metaSearchData.Append((string) publication.Custom3).Append(" ");
            metaSearchData.Append((string) publication.Custom4).Append(" ");
            metaSearchData.Append((string) publication.Custom5).Append(" ");
            metaSearchData.Append((string) publication.Custom6).Append(" ");
            metaSearchData.Append((string) publication.Custom7).Append(" ");
            metaSearchData.Append(publication.Custom_Date.Value.ToString()).Append(" ");
            return metaSearchData.ToString();
        }

        private void updateVTD(bool skipCurrentPub)
        {
            log.Debug("updateVTD");

            string connStr = vtdDatabaseConnection;
            SqlCommand cmd = new SqlCommand();
            SqlConnection myconn = new SqlConnection(connStr);
            myconn.Open();
            cmd.Connection = myconn;
            myconn.Close();

            XmlDocument taxonomyDbXml = new XmlDocument();

            // taxonomyDB.xml in the parent folder holds the menu links of all publications as of
            // the last write. They are read back here because the file is regenerated from the VTD
            // database below, and links not collected here would be lost.
            taxonomyDbXml = loadXMLFile("taxonomyDB.xml");
            
            log.Debug("taxonomyDB.xml loaded");

            string pubId = "";
            string pubUrl = "";
            string structureId = "";
            string menulevelId = "";
            string pubTitle = "";

            XmlNodeList pubNodeList = taxonomyDbXml.SelectNodes("//Publication");
            
            TaxonomyLeafsInElement menuData = new TaxonomyLeafsInElement();
            
            if (pubNodeList != null)
            {
                foreach (XmlNode pubNd in pubNodeList)
                {
                    pubId = "";
                    pubUrl = "";
                    structureId = "";
                    menulevelId = "";

                    // pub_id and pubUrl attributes are required on every Publication node; a
                    // missing one throws a NullReferenceException that is not caught in this
                    // method.
                    pubId = pubNd.Attributes["pub_id"].Value;
                    pubUrl = pubNd.Attributes["pubUrl"].Value;
                    pubTitle = pubNd.InnerText;

                    // The menu level comes from the Publication node's grandparent, its
                    // structureid and id attributes, each left "" when absent. In a file written
                    // by this method that grandparent is the element whose Publications child
                    // holds the node.
                    XmlNode pubParent = pubNd.ParentNode;

                    if (pubParent != null && pubParent.ParentNode != null && pubParent.ParentNode.Attributes != null)
                    {
                        if (pubParent.ParentNode.Attributes["structureid"] != null)
                        {
                            structureId = pubParent.ParentNode.Attributes["structureid"].Value;
                        }

                        if (pubParent.ParentNode.Attributes["id"] != null)
                        {
                            menulevelId = pubParent.ParentNode.Attributes["id"].Value;
                        }

                    }

                    // Links of the publication being processed are skipped, so its old placements
                    // are replaced rather than kept beside the new ones.
                    if (pubId != publication.Pub_Id.Value)
                    {
                        //publication menu links - existing
                        
                        TaxonomyLeaf taxonomyNode = new TaxonomyLeaf(pubId, pubTitle, pubUrl, structureId, menulevelId, "", "");

                        menuData.Add(taxonomyNode);
                    }

                }
            }
            else { log.Debug("No Publication nodes in taxonomyDB.xml found!"); log.Info("No Publication nodes in taxonomyDB.xml found!"); }

            // Infomapper_MenuData lists placements as structure:level pairs separated by ';'.
            // "S1:L4;S2;" is trimmed to "S1:L4;S2" and gives S1 with level L4 and S2 with an empty
            // level. A colon at position 0 does not count as a delimiter, so ":L4" becomes a
            // structure id with an empty level.
            if (!publication.Infomapper_MenuData.IsNull && !skipCurrentPub)
            {
                try
                {
                    //publication menu links - incoming updates

                    string[] menuDataValues =
                        publication.Infomapper_MenuData.ToString().Trim(';').Split(';');

                    int delimiterPosition = 0;

                    HNString menuStructureId = new HNString();
                    HNString menuLevelId = new HNString();

                    foreach (string menuLink in menuDataValues)
                    {
                        if (menuLink != "")
                        {
                            delimiterPosition = menuLink.IndexOf(":");

                            if (delimiterPosition > 0)
                            {
                                menuStructureId = menuLink.Substring(0, delimiterPosition);
                                menuLevelId = menuLink.Substring(delimiterPosition + 1);
                            }
                            else
                            {
                                menuStructureId = menuLink;
                                menuLevelId = "";
                            }

                            if (!menuStructureId.IsNull)
                            {
                                pubUrl = "";
                                // New links point to the first topic's page in this publication's
                                // folder, built from firstTopicDocUnid.
                                pubUrl = spPubFolder.ServerRelativeUrl + "/" + firstTopicDocUnid +
                                         "/topic.aspx";

                                // hh in the format is the 12-hour clock hour, and the pattern has
                                // no AM/PM designator.
                                TaxonomyLeaf taxonomyNode = new TaxonomyLeaf(publication.Pub_Id,
                                       publication.Pub_Title, pubUrl, menuStructureId.Value, menuLevelId.Value, publication.Last_Mod_By.Value, publication.Last_Mod_Date.Value.ToString("yyyy-MM-dd hh:mm:ss"));


                                menuData.Add(taxonomyNode);

                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    logMessage =
                        string.Format("Inserting Taxonomy values for publication into the Sharepoint Library '{0}' failed.{1}{2}{1}{3}",
                                      this.publication.ConfigurationDatabase,
                                      Environment.NewLine, publication.RequestDocumentInfo,
                                      exc.Message);
                    log.InfoFormat("Inserting Taxonomy values for publication into the Sharepoint Library {0}", exc.Message);
                    // A parse failure aborts updateVTD as HNTransformationException; from Publish
                    // this happens before the publication folder is cleared.
                    throw new HNTransformationException(logMessage, exc);
                }
            }

            // The menu structure comes from the VTD database as XML. Its Publications elements get
            // their children replaced below, and the resulting document overwrites taxonomyDB.xml.
            VtdDatabase vtdDb = new VtdDatabase();
            vtdDb.ConnectionString = connStr;
            vtdDb.Load();

            vtdXml = new XmlDocument();
            vtdXml.XmlResolver = null;
            vtdXml.LoadXml(vtdDb.DatabaseXml);

            XmlNodeList pubNodes = vtdXml.SelectNodes("//Publications");

            // Each Publications element is filled with the leaves whose menu level matches its
            // parent's id. Leaf titles are escaped before they go into the markup.
            foreach (XmlNode pubNode in pubNodes)
            {
                XmlNode trnMenuLevel = pubNode.ParentNode;
                // Every Publications element's parent must carry an id attribute; otherwise a
                // NullReferenceException ends the update before anything is written.
                menulevelId = trnMenuLevel.Attributes["id"].Value;

                string leafStr = "";

                string[] allIds = menuData.AllIds;
                TaxonomyLeaf[] menulevelLeaves = menuData[menulevelId];

                // Collected leaves that are not returned for any Publications element are not
                // written, so they are absent from the saved taxonomyDB.xml and from the next
                // run's input.
                foreach (TaxonomyLeaf leaf in menulevelLeaves)
                {                    
                    leafStr += "<Publication pub_id=\"" + leaf.PubId + "\" " +
                               "pubUrl=\"" + leaf.PubUrl + "\" " +
                               "lastModifiedBy=\"" + leaf.LastModifiedBy + "\" " +
                               "lastModifiedDate=\"" + leaf.LastModifiedDate + "\">" +
                               "<PublicationTitle>" + SecurityElement.Escape(leaf.PubTitle) + "</PublicationTitle>" +
                               "</Publication>";
                }

                // Setting InnerXml replaces whatever children the database gave this element;
                // pubUrl and the other attributes go in without escaping, only the title is
                // escaped.
                pubNode.InnerXml = leafStr;

            }

            // The regenerated document is written to the common parent folder through the same
            // delete-then-add sequence used for indexDB.xml.
            updateXMLFile("taxonomyDB.xml", vtdXml);
        }
    }
}
