using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Web;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Schema.Model;
using DalleMex.Common.Transformation;
using DalleMex.Common.Utilities;
using DalleMex.Conversion.Hypertext.EPub;
using log4net;

namespace DalleMex.Conversion.Hypertext
{
    /// <summary>
    /// Collects several documents, has each non-EPub one converted through a separate EPub queue,
    /// waits for it, and merges the results into one output file.
    /// </summary>
    public class HNCompoundEPubTask : HNTask
    {
        /*======================================================================*/
        /* Constructor                                                          */
        /*======================================================================*/
        public HNCompoundEPubTask(CfgTask cfgTask)
            : base(cfgTask)
        {
            // EPub queue folder
            epubQueueFolder = configuredProperties["epubQueueFolder"];

            // EPub request type
            epubRequestType = configuredProperties["epubRequestType"];

            // EPub request priority
            if (!String.IsNullOrEmpty(configuredProperties["epubRequestPriority"]))
            {
                // An unrecognised priority falls back to Medium; an empty or missing setting keeps
                // the static default, also Medium.
                switch (configuredProperties["epubRequestPriority"].ToLower())
                {
                    case "high":
                        epubRequestPriority = HNRequestPriority.High;
                        break;
                    case "medium":
                        epubRequestPriority = HNRequestPriority.Medium;
                        break;
                    case "low":
                        epubRequestPriority = HNRequestPriority.Low;
                        break;
                    case "multi":
                        epubRequestPriority = HNRequestPriority.Multi;
                        break;
                    default:
                        epubRequestPriority = HNRequestPriority.Medium;
                        break;
                }
            }

            // EPub HNQueue object
            epubQueue = new HNQueue(epubQueueFolder);

            // EPub HNSchema object
            string epubSchemaFile = configuredProperties["epubSchemaFile"];
            // The schema file is opened with full sharing so that other processes may write to or
            // delete it while it is read.
            using (StreamReader sr = new StreamReader(new FileStream(epubSchemaFile, FileMode.Open, FileAccess.Read, FileShare.Read|FileShare.Write|FileShare.Delete)))
            {
                epubSchema = HNSchema.LoadFromXml(sr.ReadToEnd());
            }
        }

        /*======================================================================*/
        /* Public Methodes                                                      */
        /*======================================================================*/
        public override void InitializeQueueInfo(HNConversionQueueInfo queueInfo, string parentTaskName)
        {
            queueInfo.AddTask(Name, parentTaskName, configuration.Formats);
        }

        /*======================================================================*/
        /* Private methodes                                                     */
        /*======================================================================*/
        protected override void process(HNRequest request, HNConversionQueueInfo conversionQueueInfo, NameValueCollection properties)
        {
            string inputFiles   = properties["inputFiles"];
            string tempFolder   = properties["tempFolder"];
            string domain       = properties["domain"];
            string username     = properties["username"];
            string password     = properties["password"];
            string authSchemes  = properties["authenticationSchemes"];
            string proxyUrl     = properties["proxyUrl"];
            string proxyPort    = properties["proxyPort"];
            string proxyUser    = properties["proxyUsername"];
            string proxyPass    = properties["proxyPassword"];
            string proxyDomain  = properties["proxyDomain"];
            string outputFile   = properties["outputFile"];
            
            HNCompoundEPubQueueInfo queueInfo = (HNCompoundEPubQueueInfo) conversionQueueInfo;
            bool continueOnInputFileError = String.Equals(properties["onInputFileError"], "continue", StringComparison.CurrentCultureIgnoreCase);

            // The sub-documents are converted through the EPub queue here rather than by this
            // task's sub tasks.
            processSubTasks = false;
            try
            {
                // Create and check tempFolder
                if (String.IsNullOrEmpty(tempFolder))
                    tempFolder = Path.Combine(request.FolderPath, "temp");
                if (!Directory.Exists(tempFolder))
                    Directory.CreateDirectory(tempFolder);
                if (!Directory.Exists(Path.GetDirectoryName(outputFile)))
                    Directory.CreateDirectory(Path.GetDirectoryName(outputFile));

                // Delete output file
                try { if (File.Exists(outputFile)) File.Delete(outputFile); }
                catch { }

                // Create credentials and proxy information 
                ICredentials credentials = WebUtilities.CreateCredentials(inputFiles, username, password, domain, authSchemes);
                WebProxy webProxy = WebUtilities.CreateProxy(proxyUrl, proxyPort, proxyUser, proxyPass, proxyDomain);

                // Split input files string based on '|' and load in StringCollection.
                StringCollection inputFileList = new StringCollection();
                // Input entries are separated by '|'; an empty entry still counts as a file and is
                // reported as failed on its own.
                inputFileList.AddRange(inputFiles.Split(new char[] { '|' }));
                StringCollection outputFileList = new StringCollection();
                
                // Loop input files
                log.DebugFormat("Sub tasks size: {0}", tasks.Count);
                // Progress numbers passed to OnFileStart and OnFileEnd are 1-based, so the first
                // file is reported as 1.
                for (int fileIndex = 0, size=inputFileList.Count; fileIndex < size; fileIndex ++)
                {
                    // Set input files of queue item
                    queueInfo.OnFileStart(fileIndex + 1);

                    try
                    {
                        string sourceFile = inputFileList[fileIndex].Trim();
                        log.DebugFormat("Processing subdocument '{0}'", sourceFile);

                        // Create input and output file paths
                        string inputFile = Path.Combine(tempFolder, Path.GetFileName(HttpUtility.UrlDecode(sourceFile.Replace("+", "%2b"))));
                        if (File.Exists(inputFile))
                        {
                            // Construct a new file name
                            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(inputFile);
                            string fileExtension = Path.GetExtension(inputFile);
                            int index = 2;
                            // When a temp file with this name exists, the suffix counts up from 2,
                            // e.g. "report.doc" becomes "report-2.doc", then "report-3.doc".
                            while (File.Exists(inputFile))
                            {
                                inputFile = Path.Combine(tempFolder, String.Format("{0}-{1}{2}", fileNameWithoutExtension, index++, fileExtension));
                            }
                        }
                        int currentIndex = fileIndex;
                        // Entries that are neither http(s) addresses nor rooted paths are not
                        // fetched, so they fail the existence check below.
                        if (sourceFile.StartsWith("http://") || sourceFile.StartsWith("https://"))
                        {
                            sourceFile = HttpUtility.UrlDecode(sourceFile.Replace("+", "%2b"));
                            WebUtilities.GetHttpFile(sourceFile, inputFile, credentials, webProxy);
                        }
                        else if (Path.IsPathRooted(sourceFile))
                        {
                            // Retrieve from file system
                            FSUtilities.GetFileSystemFile(sourceFile, inputFile);
                        }
                        if (!File.Exists(inputFile))
                            throw new Exception(String.Format("Failed to access file '{0}'", sourceFile));

                        // Create OutputFile
                        string outputFilePath = Path.ChangeExtension(inputFile, ".epub");
                        log.DebugFormat("InputFile for sub task is '{0}'", inputFile);
                        log.DebugFormat("OutputFile for sub task is '{0}'", outputFilePath);

                        // Create EPubFile
                        bool epubFileIsCreated = false;
                        string extension = Path.GetExtension(inputFile).ToLower();
                        switch (extension)
                        {
                            // Files that are already EPub are merged as they are; outputFilePath
                            // then equals inputFile.
                            case ".epub":
                                epubFileIsCreated = true;
                                break;
                            default:
                                // Create new request
                                string epubToken = String.Format("_epub_{0}", Guid.NewGuid().ToString("n"));
                                string epubRequestFolder = Path.Combine(epubQueueFolder, epubToken);
                                string epubInputFile = Path.Combine(epubRequestFolder, Path.GetFileName(inputFile));
                                try
                                {
                                    // Create folder for EPub request
                                    if (!Directory.Exists(epubRequestFolder))
                                        Directory.CreateDirectory(epubRequestFolder);

                                    // Copy input file to EPub request folder
                                    File.Copy(inputFile, epubInputFile);

                                    // Create EPub request
                                    HNRequest epubRequest = new HNRequest(epubToken);
                                    epubRequest.RequestType = epubRequestType;
                                    epubRequest.Priority = epubRequestPriority;
                                    epubRequest.FilePath = epubInputFile;
                                    epubRequest.Document.PubTitle = Path.GetFileNameWithoutExtension(inputFile);
                                    epubRequest.Document.LastModDate = File.GetLastWriteTime(inputFile);
                                    epubRequest.Formats.Add(HNFormat.EPubFormat);
                                    epubRequest.GlobalMetaData.Add("EPubInputFile", epubInputFile);
                                    epubRequest.GlobalMetaData.Add("EPubFileIndex", currentIndex.ToString());
                                    epubRequest.GlobalMetaData.Add("EPubOutputFile", outputFilePath);
                                    epubRequest.Schema = epubSchema;
                                    epubRequest.Serialize(epubRequestFolder);

                                    // Add EPub request to queue
                                    log.InfoFormat("Start creating EPub '{0}'.", epubToken);
                                    epubQueue.AddRequest(epubRequest.Token, epubRequest.RequestType, epubRequest.Priority);

                                    // Loop request status
                                    string epubRequestStatus = "pending";
                                    // Polls once a second until the queue reports completed or
                                    // failed; there is no timeout, so a request that stays in
                                    // another status blocks this task.
                                    while (epubRequestStatus != "completed" && epubRequestStatus != "failed")
                                    {
                                        System.Threading.Thread.Sleep(1000);
                                        epubRequestStatus = epubQueue.GetRequestStatus(epubToken).Status;
                                    }
                                    if (epubRequestStatus != "completed")
                                    {
                                        throw new Exception(String.Format("Creating EPub from '{0}' failed.", sourceFile));
                                    }
                                    epubFileIsCreated = true;
                                }
                                finally
                                {
                                    // Delete EPub request folder and file
                                    try
                                    {
                                        if (Directory.Exists(epubRequestFolder))
                                            Directory.Delete(epubRequestFolder, true);
                                    }
                                    catch { }

                                    // Delete EPub request from queue
                                    try { epubQueue.RemoveRequest(epubToken); } 
                                    catch { }
                                }
                                break;
                        }
                        if (!epubFileIsCreated)
                            throw new Exception(String.Format("Unsupported file format of file '{0}'", sourceFile));

                        // Add file to list
                        outputFileList.Add(outputFilePath);
                        
                        // Set QueueItem status to completed
                        queueInfo.OnFileEnd(fileIndex + 1, "completed", "");
                    }
                    catch (Exception ex)
                    {
                        // A failed file is reported and then either logged and skipped or
                        // rethrown, which aborts the whole merge.
                        queueInfo.OnFileEnd(fileIndex + 1, "failed", "");
                        if (continueOnInputFileError)
                            log.Warn(ex.Message);
                        else
                            throw new Exception(ex.Message);
                    }
                }

                // Compound all output files
                if (outputFileList.Count == 0)
                    throw new Exception("No transform EPub file available");
                // With a single result the file is copied as is; several results are merged in
                // input order onto the first document.
                if (outputFileList.Count == 1)
                {
                    File.Copy(outputFileList[0], outputFile);
                }
                else
                {
                    HNEPubDocument epubDocument = new HNEPubDocument(outputFileList[0], tempFolder);
                    for (int fileIndex = 1, size = outputFileList.Count; fileIndex < size; fileIndex++)
                    {
                        epubDocument.Append(new HNEPubDocument(outputFileList[fileIndex], tempFolder));
                    }
                    epubDocument.Save(outputFile);
                }
            }
            catch (Exception e)
            {
                // With onInputFileError set to continue, even a failure of the merge itself is
                // only logged and no output file is produced.
                if (continueOnInputFileError)
                    log.ErrorFormat("EPub files could not be compounded [{0}]", e.Message);
                else
                    throw new Exception(String.Format("EPub files could not be compounded [{0}]", e.Message));
            }
        }

        /*======================================================================*/
        /* Private data                                                         */
        /*======================================================================*/
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // Static data
        private static string epubQueueFolder = null;
        /// <summary>
        /// These settings are static, so each new task instance overwrites them for every other
        /// instance.
        /// </summary>
        private static string epubRequestType = null;
        private static HNQueue epubQueue = null;
        private static HNRequestPriority epubRequestPriority = HNRequestPriority.Medium;
        private static HNSchema epubSchema = null;
    }
}
