/*
 * Converts a PowerPoint presentation into the formats a request asks for, using a PowerPoint
 * instance obtained from HNPowerPointApplicationManager. The constructor configures that shared
 * manager and the static stylesheet path the first time an instance finds the manager
 * unconfigured. process opens the input presentation once per attempt. For each requested format
 * it then either copies the original file or has PowerPoint save, print or export it, with the
 * overridable onBeforeConvert and onAfterConvert hooks around each PowerPoint write. COM failures
 * get up to three attempts. For the "original" save format, createSearchFile also writes a
 * search-text file by saving the presentation as XML and transforming it with the stylesheet.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Xsl;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;
using log4net;
using Microsoft.Office.Core;
using PowerPointInterop = Microsoft.Office.Interop.PowerPoint;

namespace DalleMex.Conversion.MsOffice12
{
    public class HNPowerpointPrepareTask : HNTask
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static and written only by the constructor that configures the manager, so every
        /// instance shares one stylesheet path. While it is null or empty, createSearchFile does
        /// nothing.
        /// </summary>
        private static string xsltFilePath = null;
        /// <summary>
        /// Static, so all constructors serialize on it when they check and set
        /// HNPowerPointApplicationManager.IsConfigured.
        /// </summary>
        private static object lockObject = new object();


        /// <summary>
        /// Applies size, culture, termination settings and the stylesheet path only while
        /// IsConfigured is false. A property that fails to parse is swallowed and leaves that value
        /// unchanged, and no later instance retries it.
        /// </summary>
        public HNPowerpointPrepareTask(CfgTask cfgTask)
            : base(cfgTask)
        {
            lock (lockObject)
            {
                if (!HNPowerPointApplicationManager.IsConfigured)
                {
                    HNPowerPointApplicationManager.IsConfigured = true;

                    //application size
                    try
                    {
                        HNPowerPointApplicationManager.ApplicationSize = int.Parse(
                            this.configuration.Properties["MsOfficePowerpointApplicationSize"]
                            );
                    }
                    catch { }


                    //culture name
                    try
                    {
                        // Stored without validation; process applies it only when non-empty, and
                        // an unknown culture name fails there rather than here.
                        HNPowerPointApplicationManager.CultureName = this.configuration.Properties["MsOfficePowerpointCultureName"];
                    }
                    catch { }


                    //application termination delay
                    try
                    {
                        HNPowerPointApplicationManager.TerminationDelay = int.Parse(
                            this.configuration.Properties["MsOfficePowerpointTerminationDelay"]
                            );
                    }
                    catch { }


                    //application termination timeout
                    try
                    {
                        HNPowerPointApplicationManager.TerminationTimeout = int.Parse(
                            this.configuration.Properties["MsOfficePowerpointTerminationTimeout"]
                            );
                    }
                    catch { }


                    //search text stylesheet
                    try
                    {
                        // Existence of the file is not checked here; createSearchFile tests it on
                        // every call.
                        xsltFilePath = this.configuration.Properties["MsOfficePowerpointTextXsltFile"];
                    }
                    catch { }
                }
            }
        }



        #region HNTask members

        /// <summary>
        /// Abort and base.Dispose share one swallowing try, so a throwing Abort skips base.Dispose
        /// silently.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                this.Abort();

                base.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Reads inputFile, searchFilesFolder and, per format, "&lt;name&gt;_FileWithoutExtension"
        /// and "&lt;name&gt;_SaveFormat" from properties. Only formats that are configured, defined
        /// and enabled in the request are converted, so request.Formats never returns null inside
        /// the loop. The task succeeds only when every one of them is marked successful.
        /// </summary>
        protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties)
        {
            string inputFile = properties["inputFile"];
            string searchFilesFolder = properties["searchFilesFolder"];
            bool visible = String.Equals(properties["visible"], "yes", StringComparison.CurrentCultureIgnoreCase);
            StringCollection requestedFormats = new StringCollection();
            StringCollection successfulFormats = new StringCollection();
            // Full paths written or copied so far, kept across retry attempts. It prevents a
            // second write to the same path and lists the files for the rename pass in finally.
            StringCollection savedFiles = new StringCollection();
            //
            HNPowerPointApplication hnApplication = null;
            PowerPointInterop._Application application = null;
            PowerPointInterop._Presentation document = null;
            string formatName;
            //
            MsoTriState _msoTrue;
            MsoTriState _msoFalse;
            // Passed to the PowerPoint COM calls for optional parameters, where Missing.Value
            // selects the parameter's default.
            object _missingValue;
            object _fileFormat;


            try
            {
                #region 1. Do initialization staff

                //input file must exist
                if (!File.Exists(inputFile))
                {
                    throw new Exception(String.Format(
                        "Input file '{0}' does not exist", inputFile
                        ));
                }

                //create search files folder if required
                if (!String.IsNullOrEmpty(searchFilesFolder) && !Directory.Exists(searchFilesFolder))
                {
                    // Created before any conversion; an empty searchFilesFolder means no search
                    // files are written at all.
                    Directory.CreateDirectory(searchFilesFolder);
                }


                //do something before processing
                this.onBeforeProcess(inputFile, request);


                //get formats
                foreach (string value in this.Formats.Split(','))
                {
                    // Same filter as for image tasks: non-blank, configured for this task, defined
                    // and enabled in the request, and not yet listed. For example, "pptx,pdf,pptx"
                    // gives [pptx, pdf].
                    formatName = value.Trim();

                    //check format
                    if (String.IsNullOrEmpty(formatName))
                    {
                        continue;
                    }
                    else if (!this.configuration.Formats.Contains(formatName))
                    {
                        continue;
                    }
                    else if (request.Formats[formatName] == null)
                    {
                        continue;
                    }
                    else if (!request.Formats[formatName].IsEnabled)
                    {
                        continue;
                    }
                    else if (requestedFormats.Contains(formatName))
                    {
                        continue;
                    }

                    requestedFormats.Add(formatName);
                }

                //apply configured culture
                if (!String.IsNullOrEmpty(HNPowerPointApplicationManager.CultureName))
                {
                    // Set on the worker thread before automation starts and not restored
                    // afterwards. An unknown culture name makes the CultureInfo constructor throw,
                    // which the outer handler logs as a failure of all formats.
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(HNPowerPointApplicationManager.CultureName);
                }
                #endregion

                #region 2. Do automation

                _msoTrue = MsoTriState.msoTrue;
                _msoFalse = MsoTriState.msoFalse;
                _missingValue = System.Reflection.Missing.Value;

                // Three attempts, with count running 3, 2, 1. Because savedFiles and
                // successfulFormats survive a failed attempt, files already saved or copied are
                // not written again on the retry.
                for (int count = 3; count > 0; count--)
                {
                    try
                    {
                        #region 2.1 Initialize powerpoint application and open the presentation

                        //start the application or retrieve an existing instance
                        hnApplication = HNPowerPointApplicationManager.RegisterTask(
                            request.Token, request.Document.PubTitle.Value
                            );
                        // The token and publication title given to RegisterTask are the same pair
                        // later given to UnregisterTask in the retry handler and in finally.
                        application = hnApplication.Application;
                        if (application == null)
                        {
                            // A plain Exception is not caught by the COMException handler, so a
                            // missing application is not retried.
                            throw new Exception("Failed to start PowerPoint application");
                        }

                        //open presentation
                        using (new HNApplicationSynchronizer("HNPowerPointApplication", hnApplication.Monitor))
                        {
                            // ReadOnly, Untitled and WithWindow are all false, so the presentation
                            // opens editable, keeps its file name and shows no window.
                            document = application.Presentations.Open(inputFile, _msoFalse, _msoFalse, _msoFalse);
                        }
                        #endregion

                        #region 2.2 Convert into all the required formats
                        for (int i = 0, k = requestedFormats.Count; i < k; i++)
                        {
                            // Cannot be null, because the filter above kept only formats the
                            // request defines.
                            HNFormat format = request.Formats[requestedFormats[i]];
                            //
                            #region a. get user file path

                            formatName = properties[String.Format("{0}_FileWithoutExtension", format.Name)];
                            if (String.IsNullOrEmpty(formatName))
                            {
                                formatName = @"{request.FolderPath}\{format}\{request.FileNameWithoutExtension}";
                            }
                            // After request.ToString has processed the template, "{format}"
                            // becomes the format name. For format "pdf" with the default template
                            // this gives a "\pdf\" folder segment, and ".pdf" is appended below.
                            formatName = request.ToString(formatName).Replace("{format}", format.Name);

                            //create format folder if required
                            if (!Directory.Exists(Path.GetDirectoryName(formatName)))
                            {
                                // The directory of the extension-less path is also the folder of
                                // the final file.
                                Directory.CreateDirectory(Path.GetDirectoryName(formatName));
                            }

                            #endregion

                            #region b. convert and save into the required format
                            string saveFormat = properties[String.Format("{0}_SaveFormat", format.Name)];
                            // The writer depends on the SaveFormat property; null or unknown
                            // values reach default. original and default copy the input unchanged,
                            // and ppt, pptx and pptm only pick a type for step c. html, ps, pdf
                            // and pdfa write here, with _fileFormat null so that step c skips
                            // them.
                            switch (saveFormat)
                            {
                                case "original":
                                    #region original

                                    // The request's own file extension is appended, and File.Copy
                                    // overwrites an existing file. The savedFiles check keeps a
                                    // second "original" format with the same path from copying
                                    // again.
                                    formatName += request.FileExtension;
                                    _fileFormat = null;
                                    if (!savedFiles.Contains(formatName))
                                    {
                                        File.Copy(inputFile, formatName, true);

                                        //register saved file
                                        savedFiles.Add(formatName);
                                    }

                                    // Called even when the copy was skipped; createSearchFile
                                    // itself returns early once the search file exists.
                                    this.createSearchFile(hnApplication, document, searchFilesFolder, format.Name);

                                    #endregion
                                    break;
                                case "ppt":
                                    #region ppt

                                    formatName += ".ppt";
                                    _fileFormat = PowerPointInterop.PpSaveAsFileType.ppSaveAsPresentation;

                                    #endregion
                                    break;
                                case "pptx":
                                    #region pptx

                                    formatName += ".pptx";
                                    _fileFormat = PowerPointInterop.PpSaveAsFileType.ppSaveAsOpenXMLPresentation;

                                    #endregion
                                    break;
                                case "pptm":
                                    #region pptm

                                    formatName += ".pptm";
                                    _fileFormat = PowerPointInterop.PpSaveAsFileType.ppSaveAsOpenXMLPresentationMacroEnabled;

                                    #endregion
                                    break;
                                case "html":
                                    #region html

                                    formatName += ".htm";
                                    _fileFormat = null;
                                    if (savedFiles.Contains(formatName))
                                    {
                                        break;
                                    }

                                    using (new HNApplicationSynchronizer("HNPowerPointApplication", hnApplication.Monitor))
                                    {
                                        // Files go in a supporting folder with the default suffix
                                        // and long names, VML is used, and the target screen is
                                        // 800x600. Saved is set to msoTrue, marking the
                                        // presentation as having no unsaved changes.
                                        document.WebOptions.OrganizeInFolder = _msoTrue;
                                        document.WebOptions.RelyOnVML = _msoTrue;
                                        document.WebOptions.ScreenSize = MsoScreenSize.msoScreenSize800x600;
                                        document.WebOptions.UseDefaultFolderSuffix();
                                        document.WebOptions.UseLongFileNames = _msoTrue;
                                        document.Saved = _msoTrue;

                                        if (log.IsDebugEnabled) log.DebugFormat("Saving the document to '{0}' ...", formatName);
                                        this.onBeforeConvert(document, format, request);
                                        // The third argument is EmbedTrueTypeFonts, passed as
                                        // msoFalse here and in the other SaveAs calls.
                                        document.SaveAs(formatName, PowerPointInterop.PpSaveAsFileType.ppSaveAsHTML, _msoFalse);
                                        this.onAfterConvert(document, format, request);
                                    }

                                    //register saved file
                                    savedFiles.Add(formatName);

                                    #endregion
                                    break;
                                case "ps":
                                    #region ps

                                    formatName += ".ps";
                                    _fileFormat = null;
                                    if (savedFiles.Contains(formatName))
                                    {
                                        break;
                                    }

                                    using (new HNApplicationSynchronizer("HNPowerPointApplication", hnApplication.Monitor))
                                    {
                                        // With background printing off, PrintOut returns only
                                        // after the output is written, so the path is registered
                                        // after a finished print.
                                        document.PrintOptions.PrintInBackground = _msoFalse;

                                        if (log.IsDebugEnabled) log.DebugFormat("Printing the document to '{0}' ...", formatName);
                                        this.onBeforeConvert(document, format, request);
                                        // The file name goes to PrintToFile, with one copy and
                                        // Collate on.
                                        document.PrintOut(-1, -1, formatName, 1, _msoTrue);
                                        this.onAfterConvert(document, format, request);

                                        //register saved file
                                        savedFiles.Add(formatName);
                                    }

                                    #endregion
                                    break;
                                case "pdf":
                                    #region pdf

                                    formatName += ".pdf";
                                    _fileFormat = null;
                                    if (savedFiles.Contains(formatName))
                                    {
                                        break;
                                    }

                                    using (new HNApplicationSynchronizer("HNPowerPointApplication", hnApplication.Monitor))
                                    {
                                        if (log.IsDebugEnabled) log.DebugFormat("Saving the document to '{0}' ...", formatName);
                                        this.onBeforeConvert(document, format, request);
                                        // A plain SaveAs to PDF, while pdfa uses
                                        // ExportAsFixedFormat; both resolve to the same ".pdf"
                                        // path when their base paths match, so only the first of
                                        // them in requestedFormats writes.
                                        document.SaveAs(formatName, PowerPointInterop.PpSaveAsFileType.ppSaveAsPDF, _msoFalse);
                                        this.onAfterConvert(document, format, request);
                                    }

                                    //register saved file
                                    savedFiles.Add(formatName);

                                    #endregion
                                    break;
                                case "pdfa":
                                    #region pdfa

                                    formatName += ".pdf";
                                    _fileFormat = null;
                                    if (savedFiles.Contains(formatName))
                                    {
                                        break;
                                    }

                                    using (new HNApplicationSynchronizer("HNPowerPointApplication", hnApplication.Monitor))
                                    {
                                        if (log.IsDebugEnabled) log.DebugFormat("Saving the document to '{0}' ...", formatName);
                                        this.onBeforeConvert(document, format, request);
                                        // Print intent, slides output, no frames, hidden slides
                                        // excluded, whole presentation, and document properties,
                                        // IRM settings, structure tags and bitmaps for missing
                                        // fonts all on. UseISO19005_1 is true, which asks for
                                        // PDF/A-1 output.
                                        document.ExportAsFixedFormat(
                                            formatName,
                                            PowerPointInterop.PpFixedFormatType.ppFixedFormatTypePDF,
                                            PowerPointInterop.PpFixedFormatIntent.ppFixedFormatIntentPrint,
                                            _msoFalse,
                                            PowerPointInterop.PpPrintHandoutOrder.ppPrintHandoutVerticalFirst,
                                            PowerPointInterop.PpPrintOutputType.ppPrintOutputSlides,
                                            _msoFalse,
                                            null,
                                            PowerPointInterop.PpPrintRangeType.ppPrintAll,
                                            null,
                                            true,
                                            true,
                                            true,
                                            true,
                                            true,
                                            _missingValue
                                            );
                                        this.onAfterConvert(document, format, request);
                                    }

                                    //register saved file
                                    savedFiles.Add(formatName);

                                    #endregion
                                    break;
                                default:
                                    #region unsupported formats
                                    //copy the original file (if conversion request is queued and no file is produced, TaskManager might fail)
                                    formatName += request.FileExtension;
                                    // Same copy as "original" but without a search file; a null
                                    // SaveFormat property also ends here.
                                    _fileFormat = null;
                                    if (!savedFiles.Contains(formatName))
                                    {
                                        File.Copy(inputFile, formatName, true);

                                        //register saved file
                                        savedFiles.Add(formatName);
                                    }
                                    #endregion
                                    break;
                            }
                            #endregion

                            #region c. save and register file
                            // _fileFormat is non-null only for ppt, pptx and pptm. The savedFiles
                            // check blocks a second save to a path already written.
                            if (_fileFormat != null && !savedFiles.Contains(formatName))
                            {
                                using (new HNApplicationSynchronizer("HNPowerPointApplication", hnApplication.Monitor))
                                {
                                    if (log.IsDebugEnabled) log.DebugFormat("Saving the document to '{0}' ...", formatName);
                                    this.onBeforeConvert(document, format, request);
                                    // The cast is valid because only PpSaveAsFileType values are
                                    // stored in _fileFormat.
                                    document.SaveAs(formatName, (PowerPointInterop.PpSaveAsFileType)_fileFormat, _msoFalse);
                                    this.onAfterConvert(document, format, request);
                                }

                                //register saved file
                                savedFiles.Add(formatName);
                            }
                            #endregion

                            #region d. register current format as successfull
                            // Reached for skipped duplicates too, so a format whose path was
                            // already written still counts as successful.
                            if (!successfulFormats.Contains(format.Name))
                            {
                                successfulFormats.Add(format.Name);
                            }
                            #endregion
                        }
                        #endregion

                        // Leaves the retry loop once every format has been handled without a COM
                        // error.
                        break;
                    }
                    catch (System.Runtime.InteropServices.COMException exception)
                    {
                        // count is 1 on the third attempt, so the COM error then goes to the outer
                        // handler.
                        if (count == 1)
                        {
                            throw exception;
                        }

                        if (hnApplication != null)
                        {
                            // A message on the instance's Monitor becomes a plain Exception, which
                            // this COMException handler does not catch, so the retries stop.
                            if (!String.IsNullOrEmpty(hnApplication.Monitor.Message))
                            {
                                throw new Exception(hnApplication.Monitor.Message);
                            }

                            //abort application
                            try
                            {
                                // Abort and UnregisterTask are guarded separately, so one failing
                                // neither skips the other nor stops the retry.
                                hnApplication.Abort();
                            }
                            catch { }

                            //remove the task from the registration
                            try
                            {
                                hnApplication.UnregisterTask(request.Token, request.Document.PubTitle.Value);
                            }
                            catch { }
                        }

                        //log application level tracking
                        if (log.IsDebugEnabled) log.DebugFormat(
                            "COM automation failed [{0}]. Retrying automation",
                            exception.Message
                            );

                        //enforce delay if the loop has to be re-iterated
                        System.Threading.Thread.Sleep(1000);
                    }
                }


                //ensure successful registration has taken place, TaskManager might fail
                if (successfulFormats.Count < requestedFormats.Count)
                {
                    throw new Exception("COM automation failed");
                }


                #endregion
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Rethrown with a bare throw so the thread abort continues; finally still releases
                // the PowerPoint instance.
                log.ErrorFormat("Failed to prepare '{0}' [Thread aborted].", inputFile);

                //re-throw exception
                throw;
            }
            catch (Exception exception)
            {
                //get failed formats
                StringBuilder sbFailedFormats = new StringBuilder();
                // Builds the quoted list of every requested format for the error message; a
                // failure here only shortens the list.
                try
                {
                    //remember failed formats
                    for (int i = 0, k = requestedFormats.Count; i < k; i++)
                    {
                        if (successfulFormats.Contains(requestedFormats[i]))
                        {
                            successfulFormats.Remove(requestedFormats[i]);
                        }
                    }

                    for (int i = 0, k = requestedFormats.Count; i < k; i++)
                    {
                        if (sbFailedFormats.Length > 0)
                        {
                            // Separator logic: for [ppt, pdf, html] the message reads 'ppt', 'pdf'
                            // and 'html'.
                            sbFailedFormats.Append(i + 1 < k ? ", " : " and ");
                        }

                        sbFailedFormats.AppendFormat("'{0}'", requestedFormats[i]);
                    }
                }
                catch { }


                //log error
                log.ErrorFormat("Failed to prepare {0} from '{1}' [{2}].", sbFailedFormats.ToString(), inputFile, exception.Message);


                //re-throw exception
                throw exception;
            }
            finally
            {
                // hnApplication is null when the failure came before RegisterTask, so nothing is
                // released.
                if (hnApplication != null)
                {
                    // With StopImmediately set, the instance is aborted without closing the
                    // presentation, and the task stays registered.
                    if (HNTask.StopImmediately)
                    {
                        hnApplication.Abort();
                    }
                    else
                    {
                        //closedown
                        hnApplication.CloseDocument(document);

                        //after document is closed, update any saved file
                        try
                        {
                            // The input file, then each saved path, is moved to "<path>.tmp" and
                            // back, ending at its own name. A move throws on a locked file or an
                            // existing .tmp name; the remaining files are skipped and the instance
                            // is aborted.
                            formatName = inputFile;
                            if (File.Exists(formatName))
                            {
                                string tempFile = formatName + ".tmp";

                                File.Move(formatName, tempFile);
                                File.Move(tempFile, formatName);
                            }


                            for (int i = 0, k = savedFiles.Count; i < k; i++)
                            {
                                formatName = savedFiles[i];
                                if (!String.IsNullOrEmpty(formatName) && File.Exists(formatName))
                                {
                                    string tempFile = formatName + ".tmp";

                                    File.Move(formatName, tempFile);
                                    File.Move(tempFile, formatName);
                                }
                            }
                        }
                        catch
                        {
                            hnApplication.Abort();
                        }

                        // Unguarded, so an exception here replaces any exception already leaving
                        // process.
                        hnApplication.UnregisterTask(request.Token, request.Document.PubTitle.Value);
                    }
                }
            }
        }
        #endregion

        #region Virtual Members
        /// <summary>
        /// Empty by default; it runs after the input check and search-folder creation, before
        /// PowerPoint is requested.
        /// </summary>
        protected virtual void onBeforeProcess(string inputFile, HNRequest request)
        {
        }

        /// <summary>
        /// Called inside the synchronizer scope right before each PowerPoint write (html, ps, pdf,
        /// pdfa, ppt, pptx, pptm), but not for file copies or the search XML save. A COMException
        /// thrown here counts as an automation failure and triggers a retry.
        /// </summary>
        protected virtual void onBeforeConvert(PowerPointInterop._Presentation document, HNFormat format, HNRequest request)
        {
        }

        /// <summary>
        /// Called only when the preceding write returned without an exception. A throw from it
        /// after the file is written leaves that path out of savedFiles.
        /// </summary>
        protected virtual void onAfterConvert(PowerPointInterop._Presentation document, HNFormat format, HNRequest request)
        {
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Writes "&lt;formatName&gt;search.txt" in searchFilesFolder by saving the presentation as
        /// PowerPoint XML beside it and transforming that XML with the configured stylesheet. It
        /// quietly returns when there is no presentation, folder or stylesheet file, or when the
        /// text file already exists. Any exception is logged as a warning and swallowed, so the
        /// calling format still counts as successful and a COM error here never triggers a retry.
        /// </summary>
        private void createSearchFile(HNPowerPointApplication hnApplication, PowerPointInterop._Presentation document, string searchFilesFolder, string formatName)
        {
            string xmlFile = null;

            try
            {
                if (document == null)
                {
                    return;
                }

                if (String.IsNullOrEmpty(searchFilesFolder))
                {
                    return;
                }

                // Format name "web" gives "<folder>\websearch.txt".
                string searchFile = Path.Combine(searchFilesFolder, String.Format("{0}search.txt", formatName));
                if (String.IsNullOrEmpty(searchFile))
                {
                    return;
                }

                //search file already exists
                if (File.Exists(searchFile))
                {
                    // An existing search file is kept as is, so a second "original" format with
                    // the same name, or a retry, does not rebuild it.
                    return;
                }

                //stylesheet is required
                if (String.IsNullOrEmpty(xsltFilePath))
                {
                    return;
                }

                if (!File.Exists(xsltFilePath))
                {
                    return;
                }

                // Same name with ".xml", e.g. "websearch.xml", which is the transform's input.
                xmlFile = Path.ChangeExtension(searchFile, ".xml");

                using (new HNApplicationSynchronizer("HNPowerPointApplication", hnApplication.Monitor))
                {
                    if (log.IsDebugEnabled) log.DebugFormat("Saving the search text of format '{0}' ...", formatName);
                    // ppSaveAsXMLPresentation writes the whole presentation as one XML file, the
                    // input the stylesheet works on.
                    document.SaveAs(xmlFile, PowerPointInterop.PpSaveAsFileType.ppSaveAsXMLPresentation, MsoTriState.msoFalse);
                }

                //transform the presentation into search text
                XslCompiledTransform transform = new XslCompiledTransform();
                // The stylesheet is loaded and compiled again on every call; nothing is cached
                // between formats or tasks.
                transform.Load(xsltFilePath);
                transform.Transform(xmlFile, searchFile);
            }
            catch (Exception exception)
            {
                log.WarnFormat("Could not create search text of format '{0}' [{1}]", formatName, exception.Message);
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Calls HNPowerPointApplicationManager.AbortOnStop before the base class aborts; Dispose
        /// also comes through here.
        /// </summary>
        public override void Abort()
        {
            HNPowerPointApplicationManager.AbortOnStop();

            base.Abort();
        }
        #endregion
    }
}
