/*
 * Builds, transports and rebuilds a document transmission record: the metadata serializes to XML,
 * and the source file and an optional additional file travel beside it. Submit picks the mode from
 * configuration. In "file" mode the XML and the raw files go straight into the incoming queue. In
 * "soap" mode each file is cut into chunks, encrypted and Base64-encoded, and after a shared-key
 * check the chunks and then the XML are sent to each configured service URL in turn. If no server
 * accepts, the chunks and XML are saved under the outgoing queue, where SubmitFromFile later
 * reloads and resends them. LoadFromFile reads the XML back and, for soap mode, decrypts and joins
 * the chunk files into whole files on disk.
 */
using System;
using System.Data;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Text;
using System.Net;
using System.Security.Cryptography;
using System.Diagnostics;

namespace DalleMex.Common
{
	/// <summary>
	/// HNSoapMessage class represents the transmission data in the schema.
	/// </summary>
	[XmlRootAttribute("soapmessage", IsNullable = false)]
	public class HNSoapMessage
    {
		//
		// Constants
		//
        internal const string dallemexEncryptCheckString = "dallemex";
        /// <summary>
        /// Prefix bound to the namespace below whenever xmlns is rebuilt before serializing, so
        /// elements are written as hn:name.
        /// </summary>
        internal const string dallemexNamespacePrefix = "hn";
        /// <summary>
        /// The same namespace string is repeated literally in every element attribute below, so a
        /// change here must also be made there or the elements end up in two namespaces.
        /// </summary>
        internal const string dallemexNamespace = "http://www.lorriria.com/dallemex";

		//
		// Public fields
		//
        [XmlAttributeAttribute(AttributeName = "soapaction")]
        public string SoapAction = "";
        /// <summary>
        /// Plain string attributes are always written; their "" defaults appear as empty attributes
        /// rather than being left out.
        /// </summary>
        [XmlAttributeAttribute(AttributeName = "dms")]
        public string DocumentManagementSystem = "";
        /// <summary>
        /// Only the exact string "true" keeps metadata names as given; any other value, including
        /// "True", makes submitFile and submitSoap lowercase every metadata Name before sending.
        /// </summary>
        [XmlAttributeAttribute(AttributeName = "case-sensitive")]
        public string CaseSensitive = "false";
        [XmlAttributeAttribute(AttributeName = "transmission-mode")]
        public string TransmissionMode = "";
        /// <summary>
        /// XmlSerializer leaves out an attribute whose string value is null, so event-info appears
        /// only once it is set.
        /// </summary>
        [XmlAttributeAttribute(AttributeName = "event-info")]
        public string EventInfo = null;
        [XmlElementAttribute(ElementName = "doc_id", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Doc_ID = new HNString();
        [XmlElementAttribute(ElementName = "pub_id", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Pub_ID = new HNString();
        [XmlElementAttribute(ElementName = "folder_id", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Folder_ID = new HNString();
        [XmlElementAttribute(ElementName = "pub_category", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Pub_Category = new HNString(); 
        [XmlElementAttribute(ElementName = "pub_title", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Pub_Title = new HNString();
        [XmlElementAttribute(ElementName = "document_title", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Document_Title = new HNString();
        [XmlElementAttribute(ElementName = "doc_type", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Doc_Type = new HNString();
        [XmlElementAttribute(ElementName = "version", Namespace = "http://www.lorriria.com/dallemex")]
        public HNInt64 Version = new HNInt64();
        [XmlElementAttribute(ElementName = "folder_path", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Folder_Path = new HNString();
        [XmlElementAttribute(ElementName = "language", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Language = new HNString();
        [XmlElementAttribute(ElementName = "request_priority", Namespace = "http://www.lorriria.com/dallemex")]
        public HNBoolean Request_Priority = new HNBoolean();
        [XmlElementAttribute(ElementName = "request_publication_date", Namespace = "http://www.lorriria.com/dallemex")]
        public HNDateTime Request_Publication_Date = new HNDateTime();
        [XmlElementAttribute(ElementName = "request_effective_date", Namespace = "http://www.lorriria.com/dallemex")]
        public HNDateTime Request_Effective_Date = new HNDateTime();
        [XmlElementAttribute(ElementName = "request_expiration_date", Namespace = "http://www.lorriria.com/dallemex")]
        public HNDateTime Request_Expiration_Date = new HNDateTime();
        [XmlElementAttribute(ElementName = "source_filename", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Source_Filename = new HNString();
        [XmlElementAttribute(ElementName = "reference_dms", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Reference_DMS = new HNString();
        [XmlElementAttribute(ElementName = "pub_database_prod", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Pub_Database_Prod = new HNString();
        [XmlElementAttribute(ElementName = "transformed_format", Namespace = "http://www.lorriria.com/dallemex")]
        public HNBoolean Transformed_Format = new HNBoolean();
        [XmlElementAttribute(ElementName = "transformed_options", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Transformed_Options = new HNString();
        [XmlElementAttribute(ElementName = "xslt_name", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString XSLT_Name = new HNString();
        [XmlElementAttribute(ElementName = "epub_format", Namespace = "http://www.lorriria.com/dallemex")]
        public HNBoolean EPub_Format = new HNBoolean();
        [XmlElementAttribute(ElementName = "epub_options", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString EPub_Options = new HNString();
        [XmlElementAttribute(ElementName = "audio_format", Namespace = "http://www.lorriria.com/dallemex")]
        public HNBoolean Audio_Format = new HNBoolean();
        [XmlElementAttribute(ElementName = "audio_options", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Audio_Options = new HNString();
        [XmlElementAttribute(ElementName = "flash_format", Namespace = "http://www.lorriria.com/dallemex")]
        public HNBoolean Flash_Format = new HNBoolean();
        [XmlElementAttribute(ElementName = "flash_options", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Flash_Options = new HNString();
        [XmlElementAttribute(ElementName = "pdf_format", Namespace = "http://www.lorriria.com/dallemex")]
        public HNBoolean PDF_Format = new HNBoolean();
        [XmlElementAttribute(ElementName = "pdfa_format", Namespace = "http://www.lorriria.com/dallemex")]
        public HNBoolean PDFA_Format = new HNBoolean();
        [XmlElementAttribute(ElementName = "pdf_options", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString PDF_Options = new HNString();
        [XmlElementAttribute(ElementName = "html_format", Namespace = "http://www.lorriria.com/dallemex")]
        public HNBoolean HTML_Format = new HNBoolean();
        [XmlElementAttribute(ElementName = "html_options", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString HTML_Options = new HNString();
        [XmlElementAttribute(ElementName = "source_format", Namespace = "http://www.lorriria.com/dallemex")]
        public HNBoolean Source_Format = new HNBoolean();
        [XmlElementAttribute(ElementName = "source_options", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Source_Options = new HNString();
        [XmlElementAttribute(ElementName = "schema_name", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Schema_Name = new HNString();
        [XmlElementAttribute(ElementName = "notification_email_app", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Notification_Email_App = new HNString();
        [XmlElementAttribute(ElementName = "notification_email_prod", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Notification_Email_Prod = new HNString();
        [XmlElementAttribute(ElementName = "last_mod_date", Namespace = "http://www.lorriria.com/dallemex")]
        public HNDateTime Last_Mod_Date = new HNDateTime();
        [XmlElementAttribute(ElementName = "last_mod_by", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Last_Mod_By = new HNString();
        [XmlElementAttribute(ElementName = "last_approval_date", Namespace = "http://www.lorriria.com/dallemex")]
        public HNDateTime Last_Approval_Date = new HNDateTime();
        [XmlElementAttribute(ElementName = "last_approver", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Last_Approver = new HNString();
        [XmlElementAttribute(ElementName = "publication_readers", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Publication_Readers = new HNString();
        [XmlElementAttribute(ElementName = "custom1", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Custom1 = new HNString();
        [XmlElementAttribute(ElementName = "custom2", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Custom2 = new HNString();
        [XmlElementAttribute(ElementName = "custom3", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Custom3 = new HNString();
        [XmlElementAttribute(ElementName = "custom4", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Custom4 = new HNString();
        [XmlElementAttribute(ElementName = "custom5", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Custom5 = new HNString();
        [XmlElementAttribute(ElementName = "custom6", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Custom6 = new HNString();
        [XmlElementAttribute(ElementName = "custom7", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Custom7 = new HNString();
        [XmlElementAttribute(ElementName = "custom_date", Namespace = "http://www.lorriria.com/dallemex")]
        public HNDateTime Custom_Date = new HNDateTime();
        [XmlElementAttribute(ElementName = "comment", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Comment = new HNString();
        [XmlElementAttribute(ElementName = "search_data", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Search_Data = new HNString();
        /// <summary>
        /// The XML element name is taxonomy_data even though the field name differs; the element
        /// name is what travels and what deserialization matches.
        /// </summary>
        [XmlElementAttribute(ElementName = "taxonomy_data", Namespace = "http://www.lorriria.com/dallemex")]
        public HNString Infomapper_MenuData = new HNString();

        /// <summary>
        /// Filled in just before each serialization (submitFile, submitSoap, SaveToFile,
        /// CreateXmlSource) so the output declares the hn prefix; a deserialized message gets
        /// whatever declarations the file carried.
        /// </summary>
        [XmlNamespaceDeclarations()]
        public XmlSerializerNamespaces xmlns;
        /// <summary>
        /// Null by default, and then no metadatalist element is written; submitFile and submitSoap
        /// lowercase the Name of each entry unless CaseSensitive is "true".
        /// </summary>
        [XmlArray(ElementName = "metadatalist", Namespace = "http://www.lorriria.com/dallemex")]
        [XmlArrayItem(ElementName = "metadata", Namespace = "http://www.lorriria.com/dallemex")]
        public HNMetaData[] MetaDataList = null;
        /// <summary>
        /// The file bytes never go into the XML; they are written beside it (file mode) or sent as
        /// encrypted parts (soap mode), and on load only SourcePath is set.
        /// </summary>
        [XmlIgnore()]
        public HNBlob Source = new HNBlob();
        /// <summary>
        /// Set by LoadFromFile or createFileFromParts to where the rebuilt or stored source file
        /// lies on the receiving side.
        /// </summary>
        [XmlIgnore()]
        public string SourcePath = "";
        [XmlIgnore()]
        public HNBlob Additional_File = new HNBlob();
        [XmlIgnore()]
        public string Additional_FilePath = "";

        /// <remarks>
        ///  XMLSerializer always runs elements in the order they are declared on the class
        /// </remarks>
		       
		//
		// Private fields
		//
		private HNConfigurationTransmission	configuration;
        /// <summary>
        /// Event log target used for errors; SubmitFromFile swaps in its own log after
        /// deserializing.
        /// </summary>
        private HNSystemLog                 systemLog;
        /// <summary>
        /// Information messages are written only when this is above 3; errors are logged
        /// regardless. The constructors overwrite the initial 3 with the configured default.
        /// </summary>
        private int                         systemLogLevel = 3;
        /// <summary>
        /// False in file mode; submitSoap sets it true once the chunks are encrypted. It travels as
        /// the encrypted attribute through XmlEncrypted.
        /// </summary>
        private bool                        encrypted = false;
        /// <summary>
        /// A 32-hex-digit GUID (format "N") created per submit; it names both the
        /// &lt;partId&gt;.xml message file and the folder holding its parts.
        /// </summary>
        private string                      partId = "";
        /// <summary>
        /// Number of chunk files or raw files stored for the source; 0 means there is none.
        /// createFileFromParts requires exactly this many part files.
        /// </summary>
        private int                         partsOfSource = 0;
        private int                         partsOfAdditional_File = 0;

        /// <summary>
        /// Writes "True" or "False" from bool.ToString; Convert.ToBoolean reads either case back,
        /// but any other text throws and fails the whole deserialization.
        /// </summary>
        [XmlAttributeAttribute(AttributeName = "encrypted")]
        public string XmlEncrypted
        {
            get { return this.encrypted.ToString(); }
            set { this.encrypted = System.Convert.ToBoolean(value); }
        }
        /// <summary>
        /// Read-only and excluded from XML, so the id is serialized once, through XmlPartId.
        /// </summary>
        [XmlIgnore()]
        public string PartId
        {
            get { return this.partId; }
        }
        /// <summary>
        /// The public setter is what lets XmlSerializer restore the id; LoadFromFile and
        /// SubmitFromFile build the part folder path from it.
        /// </summary>
        [XmlAttributeAttribute(AttributeName = "part_id")]
        public string XmlPartId
        {
            get { return this.partId; }
            set { this.partId = value; }
        }
        /// <summary>
        /// Convert.ToInt32 throws on text that is not a number, which aborts deserialization and
        /// sends LoadFromFile and SubmitFromFile into their failure paths.
        /// </summary>
        [XmlAttributeAttribute(AttributeName = "parts_of_source")]
        public string XmlPartsOfSource
        {
            get { return this.partsOfSource.ToString(); }
            set { this.partsOfSource = System.Convert.ToInt32(value); }
        }
        /// <summary>
        /// Same conversion rule as parts_of_source, for the additional file's part count.
        /// </summary>
        [XmlAttributeAttribute(AttributeName = "parts_of_additional_file")]
        public string XmlPartsOfAdditional_File
        {
            get { return this.partsOfAdditional_File.ToString(); }
            set { this.partsOfAdditional_File = System.Convert.ToInt32(value); }
        }


		//
		// Constructor
		//		
        public HNSoapMessage()
        {
            // XmlSerializer uses this parameterless constructor when deserializing, so every
            // loaded message reads the transmission configuration and opens its own log before its
            // fields are filled.
            this.configuration         = new HNConfigurationTransmission();
            this.systemLog             = new HNSystemLog(HNConfigurationTransmission.DefaultEventLogName, "SoapMessage");
            this.systemLogLevel        = HNConfigurationTransmission.DefaultEventLogLevel;
        }

        /// <summary>
        /// Sets the action and DMS name, then loads configuration and creates a default log as the
        /// parameterless constructor does.
        /// </summary>
        public HNSoapMessage(string soapAction, string documentManagementSystem)
        {
            this.SoapAction            = soapAction;
            this.DocumentManagementSystem = documentManagementSystem;
            this.configuration         = new HNConfigurationTransmission();
            this.systemLog             = new HNSystemLog(HNConfigurationTransmission.DefaultEventLogName, "SoapMessage");
            this.systemLogLevel        = HNConfigurationTransmission.DefaultEventLogLevel;
        }

        /// <summary>
        /// Uses the caller's log instead of creating one; a null log here would make any later
        /// error logging throw.
        /// </summary>
        public HNSoapMessage(string soapAction, string documentManagementSystem, HNSystemLog systemLog)
        {
            this.SoapAction            = soapAction;
            this.DocumentManagementSystem = documentManagementSystem;
            this.configuration         = new HNConfigurationTransmission();
            this.systemLog             = systemLog;
            this.systemLogLevel        = HNConfigurationTransmission.DefaultEventLogLevel;
        }

        /// <summary>
        /// Without loadConfiguration no configuration file is read; the message can then be built
        /// and handed on, but not submitted.
        /// </summary>
        public HNSoapMessage(string soapAction, string documentManagementSystem, HNSystemLog systemLog, bool loadConfiguration)
        {
            this.SoapAction            = soapAction;
            this.DocumentManagementSystem = documentManagementSystem;
            // Without this branch configuration stays null. Submit then fails inside its try block
            // and returns false, and SaveToFile fails into its catch and returns false.
            if (loadConfiguration)
                this.configuration     = new HNConfigurationTransmission();
            this.systemLog             = systemLog;
            this.systemLogLevel        = HNConfigurationTransmission.DefaultEventLogLevel;
        }

        /// <summary>
        /// Derives the symmetric key from the HNSoapMessageCryptKey app setting and a fixed salt
        /// with PasswordDeriveBytes, at the algorithm's largest legal key size (for Rijndael 256
        /// bits, so 32 bytes). Every encrypting and decrypting path calls this, so sender and
        /// receiver must have the same setting. Callers catch any failure here and log a hint about
        /// that setting.
        /// </summary>
        private static byte[] getKey(SymmetricAlgorithm provider)
        {
            string             pwd   = System.Configuration.ConfigurationManager.AppSettings["HNSoapMessageCryptKey"];
            byte[]             salt  = Encoding.ASCII.GetBytes("SALT-PLACEHOLDER");
            PasswordDeriveBytes pdb   = new PasswordDeriveBytes(pwd, salt);
            return pdb.GetBytes(provider.LegalKeySizes[0].MaxSize / 8); 
        }

        /// <summary>
        /// The IV comes from an empty password and the same salt, sized to the block (128 bits, so
        /// 16 bytes for the default Rijndael block). It is identical for every call, which is why
        /// decryptPart and CheckDecryption can rebuild it without it being sent.
        /// </summary>
        private static byte[] getIV(SymmetricAlgorithm provider)
        {
            byte[]             salt  = Encoding.ASCII.GetBytes("SALT-PLACEHOLDER");
            PasswordDeriveBytes pdb   = new PasswordDeriveBytes("", salt);
            return pdb.GetBytes(provider.BlockSize / 8);
        }

        /// <summary>
        /// Produces the token that servers test with CheckDecryption. The constant is read as
        /// Base64 text, decoded to bytes, encrypted with the shared key and IV (default CBC mode
        /// with PKCS7 padding), and Base64-encoded again. A server whose key differs cannot
        /// reproduce the constant and rejects the submit.
        /// </summary>
        private string getEncryptedCheckString()
        {
            try 
            {
                // Create a RijndaelManaged object.
                RijndaelManaged  aesm        = new RijndaelManaged();
                ICryptoTransform encryptor   = aesm.CreateEncryptor(getKey(aesm), getIV(aesm));

                byte[]  checkString          = System.Convert.FromBase64String(dallemexEncryptCheckString);
                byte[]  finalBuffer          = encryptor.TransformFinalBlock(checkString, 0, checkString.Length);

                return System.Convert.ToBase64String(finalBuffer);
            }
            catch (Exception ex)
            {
                this.systemLog.CreateError("Soap message encryption check failed." + Environment.NewLine + " Check AppSettings 'HNSoapMessageCryptKey' in the machine.config." + Environment.NewLine + ex.Message);

                // An empty token cannot decrypt to the constant, so a local key failure shows up
                // as the remote check failing.
                return "";
            }
        }

        /// <summary>
        /// Resends a message that submitSoap saved under the outgoing queue: &lt;id&gt;.xml plus an
        /// &lt;id&gt; folder of Base64 chunk files. The call returns true only when one server
        /// accepts every part and then the message. A file that cannot be deserialized is moved
        /// with its folder to error_out. When every server fails, the file stays where it was.
        /// </summary>
        public static bool SubmitFromFile(string fileName)
        {
            HNConfigurationTransmission configuration = null;
            HNSystemLog systemLog = null;

            try
            {
                configuration = new HNConfigurationTransmission();
                systemLog     = new HNSystemLog(HNConfigurationTransmission.DefaultEventLogName, "SoapMessage");
            }
            catch
            {
            }
            // Configuration is null only when constructing it (or the log) threw, and then nothing
            // is touched.
            if (configuration == null)
            {
                return false;
            }
            // With no service URLs there is nowhere to send, so the file is left unmoved.
            if (configuration.Soap.ServiceUrls.Count == 0)
            {
                return false;
            }

            HNSoapMessage hnSoapMessage = null;
            FileStream fs = null;
            try
            {
                // FileMode.Open throws when the file is missing; the catch below then only logs,
                // because File.Exists is false.
                fs = new FileStream(fileName, FileMode.Open);

                // Deserialize non submitted object
                XmlSerializer s = new XmlSerializer(typeof(HNSoapMessage));
                hnSoapMessage = (HNSoapMessage)s.Deserialize(fs);
                // Replaces the log the deserializing constructor created, so all later errors go
                // to this method's log.
                hnSoapMessage.systemLog = systemLog;
            }
            catch
            {
                string errorFolder = "";
                try
                {
                    // The error folder lives under the EventRouter queue directory, not beside the
                    // failing file.
                    errorFolder = Path.Combine(configuration.EventRouter.QueueDirectory, "error_out");
                    systemLog.CreateError("Unable to deserialize soap message from file '" + fileName + "'." + Environment.NewLine + "File will be moved to '" + errorFolder + "'.");

                    // The stream is closed before File.Move, since an open handle on the file
                    // would make the move fail.
                    if (fs != null)
                    {
                        fs.Close();
                        fs = null;
                    }
                    if (File.Exists(fileName))
                    {
                        if (!Directory.Exists(errorFolder))
                        {
                            Directory.CreateDirectory(errorFolder);
                        }
                        File.Move(fileName,Path.Combine(errorFolder, Path.GetFileName(fileName)));
                        // The part folder shares the xml file's name without extension, matching
                        // the <partId>.xml and <partId> pair written by submitSoap, so both move
                        // together.
                        string folder = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName));
                        if (Directory.Exists(folder))
                        {
                            Directory.Move(folder, Path.Combine(errorFolder, Path.GetFileNameWithoutExtension(fileName)));
                        }
                    }
                }
                catch
                {
                    // A failed move is logged only; the method still returns false and the file
                    // stays in the outgoing folder.
                    systemLog.CreateError("Unable to move soap message to '" + errorFolder + "'." + Environment.NewLine + "Please check the outgoing directory.");
                }
                return false;
            }
            finally
            {
                // This finally also runs after the catch has returned; the catch sets fs to null
                // after closing, so the stream is not closed twice.
                if (fs != null)
                {
                    fs.Close();
                }
            }

            DalleMex.Common.SoapServiceProxy.HNSoapService hnSoapService = null;
            try
            {
                bool       soapStatus = false;
                StreamReader sr = null;
                // The part folder is built from the part_id attribute inside the file, before
                // partId is replaced below.
                string     partFolder = Path.Combine(Path.GetDirectoryName(fileName), hnSoapMessage.partId);
                // Rejects part ids that resolve outside the xml's own directory, for example
                // "..\\other"; an empty id resolves to that directory itself and passes.
                if (!isInsideFolder(Path.GetDirectoryName(fileName), partFolder))
                {
                    systemLog.CreateError("Invalid part id in soap message file '" + Path.GetFileName(fileName) + "'.");
                    return false;
                }
                // The check token is computed once and reused for every server in the loop.
                string     encryptedCheckString = hnSoapMessage.getEncryptedCheckString();
                // The part id sent to the server becomes the xml file's name stem. For files
                // written by submitSoap this equals the stored id, so the parts and the message
                // share one id.
                hnSoapMessage.partId = Path.GetFileNameWithoutExtension(fileName);

                // Servers are tried in configured order, each with a fresh proxy; the first one
                // that takes all parts and the message ends the method with true.
                for (int soapServer=0;soapServer<configuration.Soap.ServiceUrls.Count;soapServer++)
                {
                    try
                    {
                        hnSoapService = new DalleMex.Common.SoapServiceProxy.HNSoapService();
                        hnSoapService.Url = configuration.Soap.ServiceUrls[soapServer];
                        CredentialCache netCred = getCredentials(hnSoapService.Url);
                        if (netCred != null)
                        {
                            hnSoapService.Credentials = netCred;
                        }
                        // A server that rejects the token ends the whole loop, so later servers
                        // are not tried and the method returns false.
                        if (!hnSoapService.CheckDecryption(encryptedCheckString))
                        {
                            break;
                        }
                        soapStatus = true;
                        // Parts always go before the message, so the server holds every chunk by
                        // the time ReceiveSoapMessage arrives.
                        if (hnSoapMessage.partsOfSource > 0 || hnSoapMessage.partsOfAdditional_File > 0)
                        {
                            // first Source
                            if (hnSoapMessage.partsOfSource > 0)
                            {
                                for (int partOfSource = 0; partOfSource < hnSoapMessage.partsOfSource; partOfSource++)
                                {
                                    try
                                    {
                                        // Each part file holds one chunk as Base64 text exactly as
                                        // submitSoap wrote it, and it is sent unchanged with its
                                        // zero-based index.
                                        sr = new StreamReader(Path.Combine(partFolder, "Source_" + partOfSource.ToString() + ".txt"));
                                        string bufferString = sr.ReadToEnd();
                                        soapStatus = hnSoapService.ReceiveSoapPart(hnSoapMessage.partId, "Source", partOfSource, bufferString);
                                        if (!soapStatus)
                                        {
                                            // This break leaves only the part loop; the check
                                            // after the loop then ends the server loop.
                                            break;
                                        }
                                    }
                                    finally
                                    {
                                        sr.Close();
                                    }
                                }
                            }
                            // A rejected source part stops everything: no additional file parts
                            // and no message are sent, and no further server is tried.
                            if (!soapStatus)
                            {
                                break;
                            }
                            
                            // then Additional_file
                            if (hnSoapMessage.partsOfAdditional_File > 0)
                            {
                                for (int partOfAdditional_File = 0; partOfAdditional_File < hnSoapMessage.partsOfAdditional_File; partOfAdditional_File++)
                                {
                                    try
                                    {
                                        sr = new StreamReader(Path.Combine(partFolder, "Additional_File_" + partOfAdditional_File.ToString() + ".txt"));
                                        string bufferString = sr.ReadToEnd();
                                        soapStatus = hnSoapService.ReceiveSoapPart(hnSoapMessage.partId, "AdditionalFile", partOfAdditional_File, bufferString);
                                        if (!soapStatus)
                                        {
                                            break;
                                        }
                                    }
                                    finally
                                    {
                                        sr.Close();
                                    }
                                }
                            }
                            // Same rule for the additional file parts: a rejected part ends the
                            // server loop before the message is sent.
                            if (!soapStatus)
                            {
                                break;
                            }
                        }

                        // Finally message
                        soapStatus = hnSoapService.ReceiveSoapMessage(hnSoapMessage);
                        // A server that accepts all parts but rejects the message does not end the
                        // loop; the next server receives everything again.
                        if (soapStatus)
                        {
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from a single server (network, proxy or file errors) are
                        // written straight to the LogDalleMex event source, and the loop goes on
                        // to the next server.
                        EventLog.WriteEntry("LogDalleMex", "SubmitFromFile\r\n" + ex.Message, EventLogEntryType.Error);
                    }
                    finally
                    {
                        // Each proxy is disposed and cleared, whatever the outcome, before the
                        // next server gets a new one.
                        if (hnSoapService != null)
                        {
                            hnSoapService.Dispose();
                            hnSoapService = null;
                        }
                    }
                } // for


            }
            catch (Exception ex)
            {
                string fileNameOnly = Path.GetFileName(fileName);
                // Reached for errors outside the per-server try, such as the event log or path
                // calls, which fail the submit without moving the file.
                systemLog.CreateError("Unexpected error while submitting file '" + fileNameOnly + "'." + Environment.NewLine + ex.Message);

                return false;
            }

            // Every server failed or rejected the submit; the file stays in place.
            return false;
        }
        /// <summary>
        /// Tests whether path lies at or below baseFolder after both are made absolute, trimmed of
        /// trailing separators and given exactly one. Example: base C:\q\in and path C:\q\incoming
        /// become "C:\q\in\" and "C:\q\incoming\", and the second does not start with the first, so
        /// a folder whose name only shares a prefix is rejected. An empty base means the current
        /// directory. The comparison ignores case.
        /// </summary>
        private static bool isInsideFolder(string baseFolder, string path)
        {
            char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(separators) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds Basic credentials for exactly this URL from the UserName and Password attributes
        /// of the service section of the configuration file named in app settings. Both values go
        /// through GetDecryptedString with the same crypt key setting. A missing attribute is
        /// decrypted as "".
        /// </summary>
        private static CredentialCache getCredentials(string url)
        {
            try
            {
                string hnConfigurationFile = System.Configuration.ConfigurationManager.AppSettings["HNConfigurationFile"];
                string encryptPwd = System.Configuration.ConfigurationManager.AppSettings["HNSoapMessageCryptKey"];
                System.Xml.XmlNode serviceSection = DalleMex.Common.Tools.getServiceSection(hnConfigurationFile);
                if (serviceSection != null)
                {
                    string userName = "";
                    string password = "";
                    if (serviceSection.Attributes["UserName"] != null)
                    {
                        userName = serviceSection.Attributes["UserName"].Value;
                    }
                    if (serviceSection.Attributes["Password"] != null)
                    {
                        password = serviceSection.Attributes["Password"].Value;
                    }
                    userName = DalleMex.Common.Tools.GetDecryptedString(userName, encryptPwd);
                    password = DalleMex.Common.Tools.GetDecryptedString(password, encryptPwd);

                    CredentialCache credentialCache = new CredentialCache();
                    // The credential is registered for this one URI with the Basic scheme, so each
                    // server in the list gets its own cache entry.
                    credentialCache.Add(new Uri(url), "Basic", new NetworkCredential(userName, password));
                    return credentialCache;
                }
            }
            catch (Exception ex)
            {
                // Any failure here is logged as a warning and null is returned; the caller then
                // leaves the proxy's Credentials unset.
                EventLog.WriteEntry("LogDalleMex", "getCredentials\r\n" + ex.Message, EventLogEntryType.Warning);
            }

            return null;
        }

		//
		// Public methods
		//		
        public bool Submit()
        {
            // Dispatches on the configured transmission mode and returns true only when that
            // mode's submit succeeded. Any exception, including the one thrown when configuration
            // was never loaded, is swallowed and gives false.
            bool        status = false;

            if (this.systemLogLevel > 3)
            {
                this.systemLog.CreateInformation("Start submitting soap message (Source='" + this.Source_Filename + "'; Mode='" + this.TransmissionMode + "')...");
            }
            try
            {
                // The mode comes from configuration, not from the TransmissionMode field. The
                // chosen mode is then written into the field so the serialized message records it
                // and LoadFromFile picks the matching branch.
                switch (this.configuration.TransmissionMode)
                {
                  // The "ftp" mode, like any unknown mode, does nothing, and the result stays
                  // false.
                  case "ftp":
                    // No longer in development or use
                    break;
                  case "file":
                    this.TransmissionMode = "file";
                    status = this.submitFile();
                    break;
                  case "soap":
                    // Returns before the mode is recorded or anything is written when no service
                    // URL is configured.
                    if (this.configuration.Soap.ServiceUrls.Count == 0)
                    {
                        return false;
                    }
                    this.TransmissionMode = "soap";
                    status = this.submitSoap();
                    break;
                  default:                
                    break;
                }
            }
            catch
            {}

            // Reached for every mode, including after a swallowed exception, so the final log line
            // reports the real outcome.
            if (this.systemLogLevel > 3)
            {
                this.systemLog.CreateInformation("Soap message " + (status ? "submitted." : "submission failed."));
            }

            return status;
        }
        
        /// <summary>
        /// Writes the message directly into the state machine's incoming queue as
        /// &lt;partId&gt;.xml, with the raw, unencrypted source and additional file in a
        /// &lt;partId&gt; folder beside it. This is the layout LoadFromFile expects for "file"
        /// mode. It returns false only when serialization or setup fails. A source file that cannot
        /// be written is skipped silently and leaves its part count at 0.
        /// </summary>
        private bool submitFile()
        {
            string      fileName = "";
            string      soapMessagePath = "";
            string      sourcePath = "";
            string      sourceFolder = "";
            string      additional_FilePath = "";

            try
            {
                // A new id for every call, so a message submitted twice gets two separate files
                // and folders.
                this.partId = Guid.NewGuid().ToString("N");

                string inputFolder = Path.Combine(this.configuration.FiniteStateMachine.QueueDirectory, "incoming");
                sourceFolder = Path.Combine(inputFolder, this.partId);
                if (!Directory.Exists(sourceFolder))
                {
                    // Directory.CreateDirectory also creates every missing parent, so the incoming
                    // folder exists after this call too.
                    Directory.CreateDirectory(sourceFolder);
                }
                else if (!Directory.Exists(inputFolder))
                {
                    Directory.CreateDirectory(inputFolder);
                }
                soapMessagePath = Path.Combine(inputFolder, this.partId + ".xml");
                // The stored source keeps the original file's extension, for example "report.docx"
                // becomes Source.docx. LoadFromFile builds the same name from Source_Filename.
                sourcePath = Path.Combine(sourceFolder, "Source" + Path.GetExtension(this.Source_Filename));
                additional_FilePath = Path.Combine(sourceFolder, "Additional_File.bin");

                // set MetaDataList to lower case
                if (this.CaseSensitive != "true" && this.MetaDataList != null)
                {
                    // This changes the caller's metadata objects in place. A null Name throws here
                    // and the outer catch returns false.
                    foreach (HNMetaData metaData in this.MetaDataList)
                    {
                        metaData.Name = metaData.Name.ToLower();
                    }
                }    

                // create source file
                FileStream fs = null;
                try
                {
                    // Nothing is written when Source reports IsNull, and partsOfSource stays at
                    // whatever value it already had.
                    if (!this.Source.IsNull)
                    {
                        if (this.systemLogLevel > 3)
                        {
                            this.systemLog.CreateInformation("Creating source file...");
                        }

                        try
                        {
                            fs = new FileStream(sourcePath, FileMode.Create);
                            fs.Write(this.Source.Value, 0, this.Source.Value.Length);
                            // Set only after a successful write, so the count reflects a file that
                            // really exists; a write failure is swallowed by the catch below.
                            this.partsOfSource = 1;
                        }
                        catch
                        {}
                    }
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    // Cleared so the additional-file block below starts without a stream and its
                    // finally does not close this one again.
                    fs = null;
                }

                // create Additional_File
                try
                {
                    if (!this.Additional_File.IsNull)
                    {
                        if (this.systemLogLevel > 3)
                        {
                            this.systemLog.CreateInformation("Creating additional file...");
                        }

                        try
                        {
                            fs = new FileStream(additional_FilePath, FileMode.Create);
                            fs.Write(this.Additional_File.Value, 0, this.Additional_File.Value.Length);
                            // A single raw file counts as one part, which is how LoadFromFile
                            // knows to set Additional_FilePath.
                            this.partsOfAdditional_File = 1;
                        }
                        catch
                        {}
                    }

                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    fs = null;
                }

                // create soap message
                this.encrypted = false;
                
                if (this.systemLogLevel > 3)
                {
                    this.systemLog.CreateInformation("Creating soap message file...");
                }
                
                try
                {
                    // The encrypted flag was set to false just above because file mode stores
                    // plain bytes; the flag and both part counts go into the XML written here.
                    fs = new FileStream(soapMessagePath, FileMode.Create);

                    this.xmlns = new XmlSerializerNamespaces();      
                    this.xmlns.Add(dallemexNamespacePrefix, dallemexNamespace);      

                    // Serialize object
                    XmlSerializer s = new XmlSerializer(typeof(HNSoapMessage));
                    s.Serialize(fs, this);
                }
                catch(Exception ex)
                {
                    this.systemLog.CreateError("Soap message serialization from file '" + this.Source_Filename + "' failed." + Environment.NewLine + ex.Message);
                    // Returns without removing the files already written to the part folder.
                    return false;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }

            }
            catch (Exception ex)
            {
                this.systemLog.CreateError("Unexpected error while submitting file '" + this.Source_Filename + "'." + Environment.NewLine + ex.Message);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Splits the source and additional file into chunks, encrypts and Base64-encodes each, and
        /// sends them with the message to the first server that accepts them. If none accepts, the
        /// chunks go to outgoing\&lt;partId&gt;\Source_N.txt and Additional_File_N.txt and the
        /// message to outgoing\&lt;partId&gt;.xml for SubmitFromFile. It returns true only on live
        /// delivery, and false even after a successful save.
        /// </summary>
        private bool submitSoap()
        {
            try
            {
                // Repeats Submit's guard so this method is safe on its own when no URLs are
                // configured.
                if (this.configuration.Soap.ServiceUrls.Count == 0)
                {
                    return false;
                }

                string[] sourceParts = null;
                string[] additional_FileParts = null;

                // set MetaDataList to lower case
                if (this.CaseSensitive != "true" && this.MetaDataList != null)
                {
                    // Lowercasing happens before serialization, so the sent message and any saved
                    // copy carry the same names.
                    foreach (HNMetaData metaData in this.MetaDataList)
                    {
                        metaData.Name = metaData.Name.ToLower();
                    }
                }    

                //
                // create SOAP message parts
                //
                if (this.systemLogLevel > 3)
                {
                    this.systemLog.CreateInformation("Creating soap message parts...");
                }
                int attachmentChunkSize;
                int chunkSize;
                int index;
                int parts;
                byte[]  buffer  = null;
                byte[]  bufferEncrypted = null;
                if (!this.Source.IsNull)
                {
                    if (this.configuration.Soap.AttachmentChunkSize > 0)
                    {
                        // The configured size is in kilobytes. Example: 64 gives 65536 bytes, and
                        // three quarters of that is 49152 raw bytes per chunk, whose Base64 text
                        // is about 64 KB once the 16-byte encryption padding is added (49168
                        // bytes, 65560 characters).
                        attachmentChunkSize = this.configuration.Soap.AttachmentChunkSize * 1024;
                        // We subtract 25% to compensate for the enlargement from base64 encoding.
                        chunkSize = attachmentChunkSize * 3 / 4;
                    }
                    else
                    {
                        // A size of 0 or less means no chunking: the whole file becomes a single
                        // part.
                        chunkSize = this.Source.Value.Length;
                    }
                    // Copy in Chunk pieces
                    buffer = new byte[chunkSize];
                    index = 0;
                    // Example: 100000 bytes with 49152-byte chunks gives 2 full parts, and the
                    // remainder of 1696 bytes adds a third, so sourceParts has 3 entries.
                    parts = this.Source.Value.Length / chunkSize;
                    sourceParts = new string[parts + (this.Source.Value.Length % chunkSize > 0 ? 1 : 0)];
                    int part = 0;
                    for (; part < parts; part++)
                    {
                        // The same buffer is reused for every full chunk; this works because
                        // encryptPart returns a new array each time, and the result is encoded
                        // right away.
                        System.Array.Copy(this.Source.Value, index, buffer, 0, chunkSize);
                        bufferEncrypted = this.encryptPart(buffer);
                        sourceParts[part] = System.Convert.ToBase64String(bufferEncrypted);
                        index += chunkSize;
                    }
                    // Left over
                    if (index < this.Source.Value.Length)
                    {
                        // The last chunk gets a buffer of exactly the leftover length, so no
                        // trailing zeros are encrypted into the file.
                        buffer = new byte[this.Source.Value.Length-index];
                        System.Array.Copy(this.Source.Value, index, buffer, 0, this.Source.Value.Length - index);
                        bufferEncrypted = this.encryptPart(buffer);
                        sourceParts[part] = System.Convert.ToBase64String(bufferEncrypted);
                    }
                    // The part count goes into the XML so the receiver can check that every chunk
                    // arrived.
                    this.partsOfSource = sourceParts.Length;
                }
                if (!this.Additional_File.IsNull)
                {
                    if (this.configuration.Soap.AttachmentChunkSize > 0)
                    {
                        attachmentChunkSize = this.configuration.Soap.AttachmentChunkSize * 1024;
                        // We subtract 25% to compensate for the enlargement from base64 encoding.
                        chunkSize = attachmentChunkSize * 3 / 4;
                    }
                    else
                    {
                        chunkSize = this.Additional_File.Value.Length;
                    }
                    // Copy in Chunk pieces
                    buffer = new byte[chunkSize];
                    index = 0;
                    parts = this.Additional_File.Value.Length / chunkSize;
                    additional_FileParts = new string[parts + (this.Additional_File.Value.Length % chunkSize > 0 ? 1 : 0)];
                    int part = 0;
                    for (; part < parts; part++)
                    {
                        System.Array.Copy(this.Additional_File.Value, index, buffer, 0, chunkSize);
                        bufferEncrypted = this.encryptPart(buffer);
                        additional_FileParts[part] = System.Convert.ToBase64String(bufferEncrypted);
                        index += chunkSize;
                    }
                    // Left over
                    if (index < this.Additional_File.Value.Length)
                    {
                        buffer = new byte[this.Additional_File.Value.Length - index];
                        System.Array.Copy(this.Additional_File.Value, index, buffer, 0, this.Additional_File.Value.Length - index);
                        bufferEncrypted = this.encryptPart(buffer);
                        additional_FileParts[part] = System.Convert.ToBase64String(bufferEncrypted);
                    }
                    // Same chunking, encryption and count as for the source, using the additional
                    // file's length.
                    this.partsOfAdditional_File = additional_FileParts.Length;
                }
                // Marks the message as carrying encrypted parts. This is set before sending, so
                // the sent message and any saved copy both record it.
                this.encrypted = true;

                //
                // submit SOAP message
                //
                if (this.systemLogLevel > 3)
                {
                    this.systemLog.CreateInformation("Submitting soap message and parts...");
                }
                DalleMex.Common.SoapServiceProxy.HNSoapService hnSoapService = null;
                // Computed once, before the server loop, and reused for each server.
                string      encryptedCheckString = this.getEncryptedCheckString();
                bool        soapStatus  = false;
                // One new id for all parts and the message of this submit. A retry through
                // SubmitFromFile keeps the same id, because the saved files are named after it.
                this.partId = Guid.NewGuid().ToString("N");

                for (int soapServer=0;soapServer<this.configuration.Soap.ServiceUrls.Count;soapServer++)
                {
                    try
                    {
                        hnSoapService = new DalleMex.Common.SoapServiceProxy.HNSoapService();
                        hnSoapService.Url = this.configuration.Soap.ServiceUrls[soapServer];
                        CredentialCache netCred = getCredentials(hnSoapService.Url);
                        if (netCred != null)
                        {
                            hnSoapService.Credentials = netCred;
                        }
                        // A rejected token ends the loop and goes straight to saving, without
                        // trying the remaining servers.
                        if (!hnSoapService.CheckDecryption(encryptedCheckString))
                        {
                            break;
                        }
                        soapStatus = true;
                        // first Source
                        if (sourceParts != null)
                        {
                            for (int part = 0; part < sourceParts.Length; part++)
                            {
                                // Chunks are sent in index order, starting at 0, under the
                                // "Source" kind.
                                soapStatus = hnSoapService.ReceiveSoapPart(this.partId, "Source", part, sourceParts[part]);
                                if (!soapStatus) break;
                            }
                        }
                        // A rejected source part skips the additional file and the message and
                        // leaves the server loop.
                        if (!soapStatus) break;
                        
                        // then Additional_file
                        if (additional_FileParts != null)
                        {
                            for (int part = 0; part < additional_FileParts.Length; part++)
                            {
                                // Additional file chunks use the kind name "AdditionalFile" and
                                // their own index sequence from 0.
                                soapStatus = hnSoapService.ReceiveSoapPart(this.partId, "AdditionalFile", part, additional_FileParts[part]);
                                if (!soapStatus) break;
                            }
                        }
                        if (!soapStatus) break;

                        // Finally message
                        soapStatus = hnSoapService.ReceiveSoapMessage(this);
                        // Only an accepted message counts as delivery; a rejection falls through
                        // to the next server.
                        if (soapStatus)
                        {
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing server is logged to the LogDalleMex event source and the loop
                        // moves on.
                        EventLog.WriteEntry("LogDalleMex", "submitSoap\r\n" + ex.Message, EventLogEntryType.Error);
                    }
                    finally
                    {
                        if (hnSoapService != null)
                        {
                            hnSoapService.Dispose();
                            hnSoapService = null;
                        }
                    }
                } // for

                // Cannot submit SOAP message and parts, so save them
                if (this.systemLogLevel > 3)
                {
                    this.systemLog.CreateInformation("Saving unsubmitting soap message and parts to the file system...");
                }

                // The fallback goes to the EventRouter's outgoing folder, a different queue from
                // the incoming folder that submitFile writes to.
                string outputFolder = Path.Combine(this.configuration.EventRouter.QueueDirectory, "outgoing");
                string partFolder = Path.Combine(outputFolder, this.partId);
                string soapMessagePath = Path.Combine(outputFolder, this.partId + ".xml");
                // The part folder is created only when there are chunks; CreateDirectory also
                // creates outgoing itself. With no chunks, only outgoing is needed for the xml
                // file.
                if (sourceParts != null || additional_FileParts != null)
                {
                    if (!Directory.Exists(partFolder))
                    {
                        Directory.CreateDirectory(partFolder);
                    }
                }
                else if (!Directory.Exists(outputFolder))
                {
                    Directory.CreateDirectory(outputFolder);
                }

                string       filePath;
                StreamWriter sw = null;
                FileStream fs = null;
                try
                {
                    // create parts
                    if (sourceParts != null)
                    {
                        for (int part = 0; part < sourceParts.Length; part++)
                        {
                            // These names and their zero-based indices must match what
                            // SubmitFromFile reads back.
                            filePath = Path.Combine(partFolder, "Source_" + part.ToString() + ".txt");
                            sw = new StreamWriter(filePath);
                            sw.Write(sourceParts[part]);
                            sw.Flush();
                            sw.Close();
                            // Cleared after each close so the finally below does not close a
                            // writer twice.
                            sw = null;
                        }
                    }
                    if (additional_FileParts != null)
                    {
                        for (int part = 0; part < additional_FileParts.Length; part++)
                        {
                            filePath = Path.Combine(partFolder, "Additional_File_" + part.ToString() + ".txt");
                            sw = new StreamWriter(filePath);
                            sw.Write(additional_FileParts[part]);
                            sw.Flush();
                            sw.Close();
                            sw = null;
                        }
                    }

                    // create soap message
                    fs = new FileStream(soapMessagePath, FileMode.Create);

                    // The saved XML carries encrypted=true, the part id and both part counts,
                    // which SubmitFromFile needs to find and resend the chunks.
                    this.xmlns = new XmlSerializerNamespaces();      
                    this.xmlns.Add(dallemexNamespacePrefix, dallemexNamespace);      

                    // Serialize object
                    XmlSerializer s = new XmlSerializer(typeof(HNSoapMessage));
                    s.Serialize(fs, this);
                }
                catch(Exception ex)
                {
                    // Chunk files written before the failure stay in the part folder.
                    this.systemLog.CreateError("Soap message serialization from file '" + this.Source_Filename + "' failed." + Environment.NewLine + ex.Message);
                    return false;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    if (sw != null)
                    {
                        sw.Close();
                    }
                }

            }
            catch (Exception ex)
            {
                this.systemLog.CreateError("Unexpected error while submitting file '" + this.Source_Filename + "'." + Environment.NewLine + ex.Message);
                
                return false;
            }

            // Returns false even after a successful save, so callers see that nothing was
            // delivered yet.
            return false;
        }

        /// <summary>
        /// Encrypts one chunk with a fresh Rijndael instance and the shared key and IV. Each chunk
        /// is padded and encrypted on its own, so decryptPart can decrypt it without the other
        /// chunks. Returns null after logging if the key setting or the transform fails.
        /// </summary>
        private byte[] encryptPart(byte[] inputBuffer)
        {
            byte[] outputBuffer = null;

            try
            {
                // Create a RijndaelManaged object.
                RijndaelManaged  aesm        = new RijndaelManaged();
                ICryptoTransform encryptor   = aesm.CreateEncryptor(getKey(aesm), getIV(aesm));
                outputBuffer = encryptor.TransformFinalBlock(inputBuffer, 0, inputBuffer.Length);
            
                return outputBuffer;
            }
            catch (Exception ex)
            {
                this.systemLog.CreateError("Soap message encryption failed." + Environment.NewLine + " Check AppSettings 'HNSoapMessageCryptKey' in the machine.config." + Environment.NewLine + ex.Message);

                return null;
            }
        }

        /// <summary>
        /// Counterpart to getEncryptedCheckString: decrypts the token with the local key and IV,
        /// re-encodes the bytes as Base64, and compares the result with the constant. Invalid
        /// Base64, a padding error from a different key, or any other exception gives false.
        /// </summary>
        public static bool CheckDecryption(string encryptedCheckString)
        {
            try 
            {
                // Create a RijndaelManaged object.
                RijndaelManaged  aesm        = new RijndaelManaged();
                ICryptoTransform decryptor   = aesm.CreateDecryptor(getKey(aesm), getIV(aesm));

                byte[]  buffer               = System.Convert.FromBase64String(encryptedCheckString);
                byte[]  finalBuffer          = decryptor.TransformFinalBlock(buffer, 0, buffer.Length);
                string  decryptedCheckString = System.Convert.ToBase64String(finalBuffer);

                return decryptedCheckString == dallemexEncryptCheckString;
            }
            catch
            {}

            return false;
        }

        /// <summary>
        /// Writes only the XML of this message to incoming\&lt;partId&gt;.xml; the source and
        /// additional file are not written, so the part folder must already hold them. The partId
        /// must already be set, because an empty id gives a file named just ".xml". It returns
        /// false when configuration was not loaded or any write fails.
        /// </summary>
        public bool SaveToFile()
        {
            FileStream fs = null;
            try 
            {
                string inputFolder = Path.Combine(this.configuration.FiniteStateMachine.QueueDirectory, "incoming");
                if (!Directory.Exists(inputFolder))
                {
                    Directory.CreateDirectory(inputFolder);
                }
                string soapMessagePath = Path.Combine(inputFolder, this.partId + ".xml");

                fs = new FileStream(soapMessagePath, FileMode.Create);

                this.xmlns = new XmlSerializerNamespaces();      
                this.xmlns.Add(dallemexNamespacePrefix, dallemexNamespace);      

                // Serialize object
                XmlSerializer s = new XmlSerializer(typeof(HNSoapMessage));
                s.Serialize(fs, this);

                return true;
            }
            catch(Exception ex)
            {
                this.systemLog.CreateError("Soap message serialization failed." + Environment.NewLine + ex.Message);
                return false;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Deserializes a message from the incoming queue and points SourcePath and
        /// Additional_FilePath at its files. In soap mode the files are first rebuilt from the
        /// decrypted chunks. Returns null on any failure, including an unreadable file, a part id
        /// that leaves the incoming folder, or a failed rebuild.
        /// </summary>
        public static HNSoapMessage LoadFromFile(string fileName)
        {
            HNSoapMessage hnSoapMessage = null;
            FileStream fs = null;
            try
            {
                fs = new FileStream(fileName, FileMode.Open);

                // Deserialize object
                XmlSerializer s = new XmlSerializer(typeof(HNSoapMessage));
                hnSoapMessage = (HNSoapMessage)s.Deserialize(fs);
                // The configuration used here is the one the deserializing constructor loaded, not
                // anything stored in the file.
                string incomingFolder = Path.Combine(hnSoapMessage.configuration.FiniteStateMachine.QueueDirectory, "incoming");
                string partFolder = Path.Combine(incomingFolder, hnSoapMessage.partId);
                // Rejects part ids that would point outside the incoming folder, for example
                // "..\\x".
                if (!isInsideFolder(incomingFolder, partFolder))
                {
                    return null;
                }
                // The branch follows the mode recorded in the file when it was submitted.
                switch (hnSoapMessage.TransmissionMode)
                {
                  case "ftp":
                    // no longer in development or use
                      break;
                  case "file":
                    // Get paths
                      if (hnSoapMessage.partsOfSource > 0)
                      {
                          // Paths are set from the part counts alone; whether the files exist is
                          // not checked here.
                          hnSoapMessage.SourcePath = Path.Combine(partFolder, "Source" + Path.GetExtension(hnSoapMessage.Source_Filename));
                      }
                      if (hnSoapMessage.partsOfAdditional_File > 0)
                      {
                          hnSoapMessage.Additional_FilePath = Path.Combine(partFolder, "Additional_File.bin");
                      }
                      break;
                  case "soap":
                    // Create source and Additional_File, set paths
                    if (!hnSoapMessage.createFileFromParts(partFolder))
                    {
                        // A message whose parts cannot be rebuilt is not returned at all, rather
                        // than returned with missing paths.
                        return null;
                    }
                    break;
                  default:                
                    break;
                }
            }
            catch
            {
                // Any exception, from reading, deserializing or rebuilding, turns the result into
                // null.
                hnSoapMessage = null;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                fs = null;
            }

            return hnSoapMessage;
        }
        /// <summary>
        /// Rebuilds the source and additional file in partsFolder from their chunk files. It
        /// requires exactly the stored number of chunks, puts them in order by the index in each
        /// file name, then decrypts and appends them in that order. Returns false, after logging,
        /// on any mismatch or failure.
        /// </summary>
        private bool createFileFromParts(string partsFolder)
        {
            StreamReader sr       = null;
            FileStream fs         = null;

            try
            {
                string[]   sourceParts = null;
                string[]   orderedSourceParts = null;
                string[]   additional_FileParts = null;
                string[]   orderedAdditional_FileParts = null;

                if (this.partsOfSource > 0)
                {
                    // The file count must equal partsOfSource exactly; a missing or extra chunk
                    // fails the rebuild before anything is written.
                    sourceParts = Directory.GetFiles(partsFolder, "Source_*.txt");
                    if (this.partsOfSource != sourceParts.Length)
                    {
                        return false;
                    }
                    orderedSourceParts = new string[sourceParts.Length];
                    for (int i=0;i<sourceParts.Length;i++)
                    {
                        // The index is read between the last underscore and the next dot, for
                        // example ...\Source_10.txt gives "10.txt" and so 10. Because the last
                        // underscore is used, underscores in folder names do not matter.
                        string indexString = sourceParts[i].Substring(sourceParts[i].LastIndexOf('_')+1);
                        int index = System.Convert.ToInt32(indexString.Substring(0, indexString.IndexOf('.')));
                        // Indices must run from 0 to count minus 1. An index out of range throws
                        // and fails the rebuild. A duplicate index leaves an empty slot, and
                        // opening it throws later.
                        orderedSourceParts[index] = sourceParts[i];
                    } 
                }
                if (this.partsOfAdditional_File > 0)
                {
                    // Same counting and ordering rules as for the source chunks, applied to the
                    // additional file's chunk names.
                    additional_FileParts = Directory.GetFiles(partsFolder, "AdditionalFile_*.txt");
                    if (this.partsOfAdditional_File != additional_FileParts.Length)
                    {
                        return false;
                    }
                    orderedAdditional_FileParts = new string[additional_FileParts.Length];
                    for (int i=0;i<additional_FileParts.Length;i++)
                    {
                        string indexString = additional_FileParts[i].Substring(additional_FileParts[i].LastIndexOf('_')+1);
                        int index = System.Convert.ToInt32(indexString.Substring(0, indexString.IndexOf('.')));
                        orderedAdditional_FileParts[index] = additional_FileParts[i];
                    } 
                }
                
                string bufferString = "";
                if (this.partsOfSource > 0)
                {
                    // The rebuilt file keeps the original extension, as in file mode, so consumers
                    // find it under the same name in either mode.
                    this.SourcePath = Path.Combine(partsFolder, "Source" + Path.GetExtension(this.Source_Filename)); 
                    if (File.Exists(this.SourcePath))
                    {
                        // An old file is deleted first, because Append mode would otherwise add
                        // the chunks after its content.
                        File.Delete(this.SourcePath);
                    }
                    fs = new FileStream(this.SourcePath, FileMode.Append, FileAccess.Write);
                    for (int part = 0; part < orderedSourceParts.Length; part++)
                    {
                        sr = new StreamReader(orderedSourceParts[part]);
                        bufferString = sr.ReadToEnd();
                        // Each chunk file is Base64 text of one encrypted chunk. If decryptPart
                        // returns null, buffer.Length throws and the catch reports the failure.
                        byte[] buffer = System.Convert.FromBase64String(bufferString);
                        buffer = this.decryptPart(buffer);
                        fs.Write(buffer, 0, buffer.Length);
                        sr.Close();
                        sr = null;
                    }
                    fs.Close();
                }

                if (this.partsOfAdditional_File > 0)
                {
                    // The additional file is always rebuilt as Additional_File.bin, as in file
                    // mode.
                    this.Additional_FilePath = Path.Combine(partsFolder, "Additional_File.bin"); 
                    if (File.Exists(this.Additional_FilePath))
                    {
                        File.Delete(this.Additional_FilePath);
                    }
                    // Same delete-then-append rebuild as for the source, one decrypted chunk per
                    // file in index order.
                    fs = new FileStream(this.Additional_FilePath, FileMode.Append, FileAccess.Write);
                    for (int part = 0; part < orderedAdditional_FileParts.Length; part++)
                    {
                        sr = new StreamReader(orderedAdditional_FileParts[part]);
                        bufferString = sr.ReadToEnd();
                        byte[] buffer = System.Convert.FromBase64String(bufferString);
                        buffer = this.decryptPart(buffer);
                        fs.Write(buffer, 0, buffer.Length);
                        sr.Close();
                        sr = null;
                    }
                    fs.Close();
                }
                return true;
            }
            catch(Exception ex)
            {
                // Partially rebuilt files are left in the folder after a failure.
                this.systemLog.CreateError("Creating part files in '" + partsFolder + "' failed." + Environment.NewLine + ex.Message);
                return false;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
        }
        /// <summary>
        /// Reverses encryptPart for one chunk with the same derived key and IV. It returns null
        /// after logging when the key setting is wrong or the padding check fails.
        /// </summary>
        private byte[] decryptPart(byte[] inputBuffer)
        {
            byte[] outputBuffer = null;

            try
            {
                // Create a RijndaelManaged object.
                RijndaelManaged  aesm        = new RijndaelManaged();
                ICryptoTransform decryptor   = aesm.CreateDecryptor(getKey(aesm), getIV(aesm));
                outputBuffer = decryptor.TransformFinalBlock(inputBuffer, 0, inputBuffer.Length);
            
                return outputBuffer;
            }
            catch (Exception ex)
            {
                this.systemLog.CreateError("Soap message decryption failed." + Environment.NewLine + " Check AppSettings 'HNSoapMessageCryptKey' in the machine.config." + Environment.NewLine + ex.Message);

                return null;
            }
        }
        
        /// <summary>
        /// Serializes the message to a string rather than a file, with the hn namespace declared.
        /// Because StringWriter reports UTF-16, the XML declaration names that encoding. On failure
        /// the error is logged and "" is returned.
        /// </summary>
        public string CreateXmlSource()
        {
            string  soapMessageXMLMessage = "";

            StringWriter sw = null;
            try 
            {
                StringBuilder sb = new StringBuilder();
                sw = new StringWriter(sb);                  

                this.xmlns = new XmlSerializerNamespaces();      
                this.xmlns.Add(dallemexNamespacePrefix, dallemexNamespace);      

                // Serialize object
                XmlSerializer s = new XmlSerializer(typeof(HNSoapMessage));
                s.Serialize(sw, this);

                soapMessageXMLMessage = sb.ToString();
            }
            catch(Exception ex)
            {
                this.systemLog.CreateError("Creating xml source from soap message failed." + Environment.NewLine + ex.Message);
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
            }
            
            return soapMessageXMLMessage;
        }
	}
}
