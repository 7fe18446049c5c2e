/*
 * Turns an image file into Word documents. It gets a Word instance from HNWordApplicationManager,
 * creates a blank document, embeds the input file as an inline picture and saves that document
 * once per requested format. The constructor configures the shared manager from the task
 * properties the first time an instance finds it unconfigured. process builds the format list,
 * runs the Word automation with up to three attempts on COM failures, and in its finally block
 * closes the document, renames each written file to itself and unregisters the task. Abort and
 * Dispose go through HNWordApplicationManager.AbortOnStop before the base class.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;
using log4net;
using Microsoft.Office.Core;
using WordInterop = Microsoft.Office.Interop.Word;
using DalleMex.Conversion;

namespace DalleMex.Conversion.MsOffice12
{
    public class HNImagePrepareTask : HNTask
    {
        /// <summary>
        /// One static logger serves all instances; debug calls are guarded by IsDebugEnabled so
        /// their messages are not formatted when debug logging is off.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so every instance's constructor locks the same object; the check and set of
        /// HNWordApplicationManager.IsConfigured happen as one step, and two tasks built at once
        /// cannot both apply the settings.
        /// </summary>
        private static object lockObject = new object();


        /// <summary>
        /// Applies the Word settings only while IsConfigured is false. A missing or non-numeric
        /// property is swallowed and leaves that manager value unchanged, and no later instance
        /// retries it.
        /// </summary>
        public HNImagePrepareTask(CfgTask cfgTask)
            : base(cfgTask)
        {
            lock (lockObject)
            {
                if (!HNWordApplicationManager.IsConfigured)
                {
                    // Set before any parsing, so even if all three values fail to parse, later
                    // instances skip this block.
                    HNWordApplicationManager.IsConfigured = true;

                    //application size
                    try
                    {
                        // int.Parse throws on an absent (null) or non-numeric value; the empty
                        // catch then keeps the previous ApplicationSize, so a value of "abc"
                        // changes nothing.
                        HNWordApplicationManager.ApplicationSize = int.Parse(
                            this.configuration.Properties["MsOfficeWordApplicationSize"]
                            );
                    }
                    catch { }


                    //application termination delay
                    try
                    {
                        HNWordApplicationManager.TerminationDelay = int.Parse(
                            this.configuration.Properties["MsOfficeWordTerminationDelay"]
                            );
                    }
                    catch { }


                    //application termination timeout
                    try
                    {
                        HNWordApplicationManager.TerminationTimeout = int.Parse(
                            this.configuration.Properties["MsOfficeWordTerminationTimeout"]
                            );
                    }
                    catch { }
                }
            }
        }



        #region HNTask members

        /// <summary>
        /// Abort and base.Dispose share one try with an empty catch. If Abort throws, base.Dispose
        /// is skipped and nothing is reported.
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
        /// Reads inputFile, ensuredFormats and, per format, "&lt;name&gt;_FileWithoutExtension" and
        /// "&lt;name&gt;_SaveFormat" from properties. The task succeeds only when every collected
        /// format lands in successfulFormats. Any other outcome is logged and rethrown after the
        /// finally block has released the Word instance.
        /// </summary>
        protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties)
        {
            string inputFile = properties["inputFile"];
            bool visible = ("yes").Equals(properties["visible"], StringComparison.CurrentCultureIgnoreCase);
            string ensuredFormats = properties["ensuredFormats"];
            // Ordered and free of duplicates; it drives both the conversion loop and the final
            // success count.
            StringCollection requestedFormats = new StringCollection();
            StringCollection successfulFormats = new StringCollection();
            // Full paths already written in this call, including earlier retry attempts. It stops
            // a second write to the same path and lists the files for the rename pass in finally.
            StringCollection savedFiles = new StringCollection();
            //
            HNWordApplication hnApplication = null;
            WordInterop.Application application = null;
            WordInterop.Document document = null;
            string formatName;
            //
            object _missingValue = null;
            object _fileName = null;
            object _fileFormat = null;
            object _confirmConversions = true;
            object _readOnly = false;


            try
            {
                #region 1. Do initialization staff

                //input file must exist
                if (!File.Exists(inputFile))
                {
                    // Thrown before any Word instance exists, so the outer catch logs it and the
                    // finally block does nothing because hnApplication is still null.
                    throw new Exception(String.Format(
                        "Input file '{0}' does not exist", inputFile
                        ));
                }


                //do something before processing
                this.onBeforeProcess(inputFile, request);


                //get formats
                foreach (string value in this.Formats.Split(','))
                {
                    // A name from the task's comma-separated Formats is kept only if it is
                    // non-blank, configured for this task, defined and enabled in the request, and
                    // not yet listed. For example, "pdf, ,docx,pdf" with both enabled gives [pdf,
                    // docx].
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

                //get ensured formats
                if (!String.IsNullOrEmpty(ensuredFormats))
                {
                    // Ensured formats skip the configuration and request checks; only blanks and
                    // duplicates are dropped. A name the request does not define therefore still
                    // reaches the conversion loop.
                    foreach (string value in ensuredFormats.Split(','))
                    {
                        formatName = value.Trim();

                        //check format
                        if (String.IsNullOrEmpty(formatName))
                        {
                            continue;
                        }
                        else if (requestedFormats.Contains(formatName))
                        {
                            continue;
                        }

                        requestedFormats.Add(formatName);
                    }
                }
                #endregion

                #region 2. Do automation

                // Missing.Value tells a COM call to use that parameter's default; it fills every
                // optional argument below.
                _missingValue = System.Reflection.Missing.Value;
                _confirmConversions = true;
                _readOnly = false;
                _fileFormat = WordInterop.WdSaveFormat.wdFormatXMLDocumentMacroEnabled;

                // Three attempts, with count running 3, 2, 1. successfulFormats and savedFiles are
                // not reset between attempts, so a path written before a failure is skipped on the
                // retry while its format stays marked successful.
                for (int count = 3; count > 0; count--)
                {
                    try
                    {
                        #region 2.1 Initialize word application and insert the picture into a new document

                        //start the application or retrieve an existing instance
                        hnApplication = HNWordApplicationManager.RegisterTask(
                            request.Token, request.Document.PubTitle.Value
                            );
                        // The request token and publication title passed to RegisterTask are the
                        // same pair later given to UnregisterTask in the retry handler and in
                        // finally.
                        application = hnApplication.Application;
                        if (application == null)
                        {
                            // A plain Exception, not a COMException, so it is not retried and goes
                            // straight to the outer handler.
                            throw new Exception("Failed to start Word application");
                        }

                        //create a new document and insert the picture
                        if (log.IsDebugEnabled) log.DebugFormat("Creating new document for file '{0}' ...", inputFile);
                        
                        _fileName = inputFile;
                        _fileFormat = WordInterop.WdOpenFormat.wdOpenFormatAuto;

                        using (new HNApplicationSynchronizer("HNWordApplication", hnApplication.Monitor))
                        {

                            // All four arguments are defaults, giving a new blank document on the
                            // default template.
                            document = application.Documents.Add(ref _missingValue, ref _missingValue, ref _missingValue, ref _missingValue);

                            // LinkToFile is false and SaveWithDocument is true, so the picture is
                            // embedded rather than linked. With Range left at its default, it goes
                            // in at the current selection of the new document.
                            application.Selection.InlineShapes.AddPicture(inputFile, ref _readOnly, ref _confirmConversions, ref _missingValue);
                        }
                        #endregion

                        #region 2.2 Convert into all the required formats
                        // k is read once; requestedFormats does not change inside the loop.
                        for (int i = 0, k = requestedFormats.Count; i < k; i++)
                        {
                            // An ensured format that the request does not define is converted under
                            // its own name, as HNConversion adds ensured formats.
                            HNFormat format = request.Formats[requestedFormats[i]] ?? new HNFormat(requestedFormats[i], requestedFormats[i], "");
                            //
                            #region a. get user file path

                            formatName = properties[String.Format("{0}_FileWithoutExtension", format.Name)];
                            if (String.IsNullOrEmpty(formatName))
                            {
                                // Default path template, used when no
                                // "<name>_FileWithoutExtension" property is set. It carries no
                                // extension, because the switch below appends one per save format.
                                formatName = @"{request.FolderPath}\{format}\{request.FileNameWithoutExtension}";
                            }
                            // After request.ToString has processed the template, the "{format}"
                            // token becomes the format name. For format "pdf" with the default
                            // template this yields a "\pdf\" folder segment, and the file later
                            // gets ".pdf".
                            formatName = request.ToString(formatName).Replace("{format}", format.Name);

                            //create format folder if required
                            if (!Directory.Exists(Path.GetDirectoryName(formatName)))
                            {
                                // The directory of the extension-less path is also the folder of
                                // the final file, since only the file name is extended later.
                                Directory.CreateDirectory(Path.GetDirectoryName(formatName));
                            }

                            #endregion

                            #region b. convert and save into the required format
                            string saveFormat = properties[String.Format("{0}_SaveFormat", format.Name)];
                            // The chosen writer depends on the SaveFormat property, not on the
                            // format name, and a null or unknown value falls to default. doc,
                            // docx, docm, html and mhtml only set _fileName and _fileFormat for
                            // the SaveAs in step c. ps, pdf and pdfa write here and set
                            // _fileFormat to null so that step c skips them.
                            switch (saveFormat)
                            {
                                case "doc":
                                    #region doc

                                    formatName += ".doc";
                                    _fileName = formatName;
                                    _fileFormat = WordInterop.WdSaveFormat.wdFormatDocument;

                                    #endregion
                                    break;
                                case "docx":
                                    #region docx

                                    formatName += ".docx";
                                    _fileName = formatName;
                                    _fileFormat = WordInterop.WdSaveFormat.wdFormatXMLDocument;

                                    #endregion
                                    break;

                                case "docm":
                                    #region docm

                                    formatName += ".docm";
                                    _fileName = formatName;
                                    _fileFormat = WordInterop.WdSaveFormat.wdFormatXMLDocumentMacroEnabled;

                                    #endregion
                                    break;

                                case "html":
                                    #region html

                                    formatName += ".htm";
                                    _fileName = formatName;
                                    _fileFormat = WordInterop.WdSaveFormat.wdFormatHTML;

                                    #endregion
                                    break;
                                case "mhtml":
                                    #region mhtml

                                    formatName += ".mhtm";
                                    _fileName = formatName;
                                    _fileFormat = WordInterop.WdSaveFormat.wdFormatWebArchive;

                                    #endregion
                                    break;
                                case "ps":
                                    #region ps

                                    formatName += ".ps";
                                    _fileName = formatName;
                                    _fileFormat = null;
                                    // This break leaves the switch, not the loop. The format then
                                    // still reaches step d and counts as successful although
                                    // nothing new was written.
                                    if (savedFiles.Contains(formatName))
                                    {
                                        break;
                                    }

                                    using (new HNApplicationSynchronizer("HNWordApplication", hnApplication.Monitor)) 
                                    {
                                        if (log.IsDebugEnabled) log.DebugFormat("Printing the document to '{0}' ...", formatName);
                                        // Background and Append are false, so the call waits for
                                        // printing and replaces any existing output.
                                        // OutputFileName is _fileName and PrintToFile is true, so
                                        // the active printer's output goes to that file.
                                        document.PrintOut(
                                            ref _readOnly, ref _readOnly, ref _missingValue, ref _fileName,
                                            ref _missingValue, ref _missingValue, ref _missingValue, ref _missingValue,
                                            ref _missingValue, ref _missingValue, ref _confirmConversions, ref _missingValue,
                                            ref _missingValue, ref _missingValue, ref _missingValue, ref _missingValue,
                                            ref _missingValue, ref _missingValue
                                            );
                                    }

                                    //register saved file
                                    savedFiles.Add(formatName);

                                    #endregion
                                    break;
                                case "pdf":
                                    #region pdf

                                    formatName += ".pdf";
                                    _fileName = formatName;
                                    _fileFormat = null;
                                    if (savedFiles.Contains(formatName))
                                    {
                                        break;
                                    }

                                    using (new HNApplicationSynchronizer("HNWordApplication", hnApplication.Monitor)) 
                                    {
                                        if (log.IsDebugEnabled) log.DebugFormat("Saving the document to '{0}' ...", formatName);

                                        // OpenAfterExport is false; the export covers the whole
                                        // document with markup, optimized for print, with heading
                                        // bookmarks, document properties off, structure tags and
                                        // bitmaps for missing fonts on, and UseISO19005_1 false.
                                        document.ExportAsFixedFormat(
                                            formatName,
                                            WordInterop.WdExportFormat.wdExportFormatPDF,
                                            false,
                                            WordInterop.WdExportOptimizeFor.wdExportOptimizeForPrint,
                                            WordInterop.WdExportRange.wdExportAllDocument,
                                            0,
                                            0,
                                            WordInterop.WdExportItem.wdExportDocumentWithMarkup,
                                            false,
                                            false,
                                            WordInterop.WdExportCreateBookmarks.wdExportCreateHeadingBookmarks,
                                            true,
                                            true,
                                            false,
                                            ref _missingValue
                                            );
                                    }

                                    //register saved file
                                    savedFiles.Add(formatName);

                                    #endregion
                                    break;
                                case "pdfa":
                                    #region pdfa

                                    formatName += ".pdf";
                                    _fileName = formatName;
                                    _fileFormat = null;
                                    // pdf and pdfa give the same ".pdf" path when their base paths
                                    // match, so whichever comes first in requestedFormats writes
                                    // the file and the other is skipped.
                                    if (savedFiles.Contains(formatName))
                                    {
                                        break;
                                    }

                                    using (new HNApplicationSynchronizer("HNWordApplication", hnApplication.Monitor)) 
                                    {
                                        if (log.IsDebugEnabled) log.DebugFormat("Saving the document to '{0}' [PDF/A] ...", formatName);

                                        // Same export as pdf except that the UseISO19005_1
                                        // argument is true, which asks Word for PDF/A-1 output.
                                        document.ExportAsFixedFormat(
                                            formatName,
                                            WordInterop.WdExportFormat.wdExportFormatPDF,
                                            false,
                                            WordInterop.WdExportOptimizeFor.wdExportOptimizeForPrint,
                                            WordInterop.WdExportRange.wdExportAllDocument,
                                            0,
                                            0,
                                            WordInterop.WdExportItem.wdExportDocumentWithMarkup,
                                            false,
                                            false,
                                            WordInterop.WdExportCreateBookmarks.wdExportCreateHeadingBookmarks,
                                            true,
                                            true,
                                            true,
                                            ref _missingValue
                                            );
                                    }

                                    //register saved file
                                    savedFiles.Add(formatName);

                                    #endregion
                                    break;
                                default:
                                    #region unsupported formats
                                    //ensure that we save our document (if conversion request is queued and no file is produced, TaskManager might fail)
                                    formatName += ".docx";
                                    // Also reached when no SaveFormat property exists for this
                                    // format, so every requested format yields at least a .docx.
                                    _fileName = formatName;
                                    _fileFormat = WordInterop.WdSaveFormat.wdFormatXMLDocument;
                                    #endregion
                                    break;
                            }
                            #endregion

                            #region c. save and register file
                            // Runs only for the cases that set _fileFormat. The savedFiles check
                            // prevents a second SaveAs to a path already written, such as docx and
                            // an unknown format that both resolve to the same .docx.
                            if (_fileFormat != null && !savedFiles.Contains(formatName))
                            {
                                using (new HNApplicationSynchronizer("HNWordApplication", hnApplication.Monitor)) 
                                {
                                    if (log.IsDebugEnabled) log.DebugFormat("Saving the document to '{0}' ...", formatName);
                                    // Besides file name and format, only AddToRecentFiles is given
                                    // (false, through _readOnly); the other SaveAs options keep
                                    // their defaults.
                                    document.SaveAs(
                                        ref _fileName, ref _fileFormat,
                                        ref _missingValue, ref _missingValue, ref _readOnly,
                                        ref _missingValue, ref _missingValue, ref _missingValue, ref _missingValue,
                                        ref _missingValue, ref _missingValue, ref _missingValue, ref _missingValue,
                                        ref _missingValue, ref _missingValue, ref _missingValue
                                        );
                                }

                                //register saved file
                                savedFiles.Add(formatName);
                            }
                            #endregion

                            #region d. register current format as successfull
                            // format.Name equals the requested name here, including for ensured
                            // formats built on the fly, so this list can be compared by count with
                            // requestedFormats.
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
                        // count is 1 on the third and last attempt, so the COM error goes to the
                        // outer handler instead of being retried.
                        if (count == 1)
                        {
                            throw exception;
                        }

                        if (hnApplication != null)
                        {
                            // A message on the instance's Monitor is raised as a plain Exception.
                            // That exception is not caught by this COMException handler, so it
                            // ends the retries at once.
                            if (!String.IsNullOrEmpty(hnApplication.Monitor.Message))
                            {
                                throw new Exception(hnApplication.Monitor.Message);
                            }

                            //abort application
                            try
                            {
                                // Abort and UnregisterTask each have their own empty catch, so a
                                // failure in one neither skips the other nor stops the retry.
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
                // Logged and rethrown with a bare throw so the abort keeps propagating; the
                // finally block below still releases the Word instance.
                log.ErrorFormat("Failed to prepare '{0}' [Thread aborted].", inputFile);

                //re-throw exception
                throw;
            }
            catch (Exception exception)
            {
                //get failed formats
                StringBuilder sbFailedFormats = new StringBuilder();
                // Builds the quoted list of every requested format for the error message; any
                // failure while building it only leaves the list shorter.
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
                            // The separator before the last name is " and ", otherwise ", ". For
                            // [a, b, c] the result is 'a', 'b' and 'c'.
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
                // hnApplication is null when the failure came before RegisterTask, so there is
                // nothing to release.
                if (hnApplication != null)
                {
                    // With StopImmediately set, the instance is aborted without closing the
                    // document, and the task is not unregistered.
                    if (HNTask.StopImmediately)
                    {
                        hnApplication.Abort();
                    }
                    else
                    {
                        //closedown
                        hnApplication.CloseDocument(document, false);

                        //after document is closed, update any saved file
                        try
                        {
                            // The input file first, then each saved path, is moved to "<path>.tmp"
                            // and back, ending at its own name. File.Move throws if a file is
                            // still held open or the .tmp name already exists. The remaining files
                            // are then left alone and the Word instance is aborted.
                            formatName = inputFile;
                            if (System.IO.File.Exists(formatName))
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

                        // Runs after either the rename pass or the Abort in its catch, but is
                        // itself unguarded, so an exception here replaces any exception already
                        // leaving process.
                        hnApplication.UnregisterTask(request.Token, request.Document.PubTitle.Value);
                    }
                }
            }
        }
        #endregion

        #region Virtual Members
        /// <summary>
        /// Empty by default. It runs after the input-file check and before any Word instance is
        /// requested; an exception from an override fails the task like any other error.
        /// </summary>
        protected virtual void onBeforeProcess(string inputFile, HNRequest request)
        {
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Calls HNWordApplicationManager.AbortOnStop before the base class aborts. Dispose also
        /// comes through here.
        /// </summary>
        public override void Abort()
        {
            HNWordApplicationManager.AbortOnStop();

            base.Abort();
        }
        #endregion
    }
}
