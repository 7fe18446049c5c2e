/*
 * Converts one Excel workbook into each requested output format by driving a pooled Excel instance
 * through COM. The constructor copies pool settings from the task configuration into
 * HNExcelApplicationManager once per process. process checks the input, picks the formats,
 * registers with the manager and opens the workbook read-only. It then writes each format with
 * SaveAs, PrintOut or ExportAsFixedFormat, wrapping most Excel calls in HNApplicationSynchronizer
 * on the application's monitor. COM failures are retried up to three times, and the finally block
 * closes the workbook, renames the files and unregisters the task.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using log4net;
using DalleMex.Common;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;
using DalleMex.Conversion;
using Excel = Microsoft.Office.Interop.Excel;

namespace DalleMex.Conversion.MsOffice12 {
    public partial class HNExcelPrepareTask : HNTask {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Guards the one-time configuration check in the constructor against tasks that are built
        /// on different threads.
        /// </summary>
        private static object lockObject = new object();

        /// <summary>
        /// Each property is parsed in its own try, so a missing or non-numeric key (int.Parse
        /// throws on null or bad text) leaves only that setting at its default while the others
        /// still apply.
        /// </summary>
        public HNExcelPrepareTask(CfgTask cfgTask)
            : base(cfgTask) {
            lock (lockObject) {
                if (!HNExcelApplicationManager.IsConfigured) {
                    // Set before parsing, so a failed parse is not retried by later tasks.
                    HNExcelApplicationManager.IsConfigured = true;
                    try {
                        HNExcelApplicationManager.ApplicationSize = int.Parse(configuration.Properties["MsOfficeExcelApplicationSize"]);
                    } catch { }
                    try {
                        // A missing key yields null here; process then skips the culture switch
                        // because it checks IsNullOrEmpty.
                        HNExcelApplicationManager.CultureName = configuration.Properties["MsOfficeExcelCultureName"];
                    }
                    catch { }
                    try {
                        HNExcelApplicationManager.TerminationDelay = int.Parse(configuration.Properties["MsOfficeExcelTerminationDelay"]);
                    }
                    catch { }
                    try {
                        HNExcelApplicationManager.TerminationTimeout = int.Parse(configuration.Properties["MsOfficeExcelTerminationTimeout"]);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Abort goes through HNExcelApplicationManager.AbortOnStop, so it affects each pooled
        /// Excel application and not only the one this task used. Any exception, including one from
        /// base.Dispose, is swallowed.
        /// </summary>
        public override void Dispose() {
            try {
                Abort();
                base.Dispose();
            }
            catch {
            }
        }

        #region Prepare

        /// <summary>
        /// Reads inputFile and searchFilesFolder from properties, plus a per-format
        /// '&lt;format&gt;_FileWithoutExtension' and '&lt;format&gt;_SaveFormat'. It throws if the
        /// input file is missing or if any selected format was not written.
        /// </summary>
        protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties) {
            string inputFile = properties["inputFile"];
            string searchFilesFolderPath = properties["searchFilesFolder"];
            bool visible = "yes".Equals(properties["visible"], StringComparison.CurrentCultureIgnoreCase);

            // formats is the deduplicated work list and doneFormats records finished formats
            // across retries. convertedFiles lists written paths, so no path is written twice and
            // the finally block can rename each written file.
            StringCollection formats = new StringCollection();
            StringCollection doneFormats = new StringCollection();
            StringCollection convertedFiles = new StringCollection();

            HNExcelApplication hnApplication = null;
            Excel._Application application = null;
            Excel._Workbook document = null;

            try {
                if (!File.Exists(inputFile))
                    throw new Exception(string.Format("Input file '{0}' does not exist", inputFile));

                if (!string.IsNullOrEmpty(searchFilesFolderPath) && !Directory.Exists(searchFilesFolderPath))
                    Directory.CreateDirectory(searchFilesFolderPath);

                onBeforeProcess(inputFile, request);

                // A format is kept only if it is named in this.Formats, defined in the
                // configuration, present and enabled in the request, and not already listed. For
                // example, ' pdf, html,pdf' gives [pdf, html] when both are enabled.
                foreach (string format in this.Formats.Split(',')) {
                    string formatName = format.Trim();
                    if (!string.IsNullOrEmpty(formatName)
                        && configuration.Formats.Contains(formatName)
                        && request.Formats[formatName] != null
                        && request.Formats[formatName].IsEnabled
                        && !formats.Contains(formatName)
                        )
                        formats.Add(formatName);
                }

                // Applied to the calling thread before the workbook is opened, so all later Excel
                // calls made on this thread run under that culture.
                if (!string.IsNullOrEmpty(HNExcelApplicationManager.CultureName)) {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(HNExcelApplicationManager.CultureName);
                }

                // Type.Missing lets the COM optional parameters fall back to Excel's own defaults.
                object omissing = Type.Missing;
                object readOnly = true;
                object macroCheck = false;

                object outputFileName = null;
                object fileFormat = null;

                // Up to three attempts, counting down 3, 2, 1. Only a COMException leads to
                // another attempt; any other exception goes straight to the outer catch.
                for (int tryIndex = 3; tryIndex > 0; tryIndex--) {
                    try {
                        // A null return from RegisterTask makes the next line throw a
                        // NullReferenceException, which is not retried.
                        hnApplication = HNExcelApplicationManager.RegisterTask(request.Token, request.Document.PubTitle.Value);

                        application = hnApplication.Application;
                        if (application == null)
                            throw new Exception("Failed to start Excel application");

                        using (new HNApplicationSynchronizer("HNExcelApplication", hnApplication.Monitor)) {
                            // Positional arguments: UpdateLinks gets macroCheck (false), ReadOnly
                            // is true, and the thirteenth, AddToMru, is false, so the source is
                            // opened read-only and is not added to the recent files list.
                            document = application.Workbooks.Open(inputFile, macroCheck, readOnly, omissing, omissing, omissing,
                                                omissing, omissing, omissing, omissing, omissing, omissing, false, omissing, omissing);
                        }

                        for (int index = 0, count = formats.Count; index < count; index++) {
                            HNFormat format = request.Formats[formats[index]];

                            // Example with the default template and format 'pdf': the literal
                            // '{request.FolderPath}\{format}\{request.FileNameWithoutExtension}'
                            // is passed through request.ToString, '{format}' becomes 'pdf', the
                            // folder is created if needed, and the case below appends '.pdf'.
                            string outputFile = properties[string.Format("{0}_FileWithoutExtension", format.Name)];
                            if (string.IsNullOrEmpty(outputFile))
                                outputFile = @"{request.FolderPath}\{format}\{request.FileNameWithoutExtension}";
                            outputFile = request.ToString(outputFile).Replace("{format}", format.Name);
                            if (!Directory.Exists(Path.GetDirectoryName(outputFile)))
                                Directory.CreateDirectory(Path.GetDirectoryName(outputFile));

                            string saveFormat = properties[string.Format("{0}_SaveFormat", format.Name)];
                            // original, xls, xlsx, xlsm and default only choose a path and
                            // fileFormat and are written by the shared SaveAs after the switch.
                            // html, ps and pdf write inline and set fileFormat to null, so that
                            // shared block is skipped. An unknown or missing SaveFormat behaves
                            // like 'original'.
                            switch (saveFormat) {
                                case "original":
                                    outputFile += request.FileExtension;
                                    outputFileName = outputFile;
                                    fileFormat = document.FileFormat;
                                    break;
                                case "xls":
                                    outputFile += ".xls";
                                    outputFileName = outputFile;
                                    fileFormat = Excel.XlFileFormat.xlExcel8;
                                    break;
                                case "xlsx":
                                    outputFile += ".xlsx";
                                    outputFileName = outputFile;
                                    fileFormat = Excel.XlFileFormat.xlOpenXMLWorkbook;
                                    break;
                                case "xlsm":
                                    outputFile += ".xlsm";
                                    outputFileName = outputFile;
                                    fileFormat = Excel.XlFileFormat.xlOpenXMLWorkbookMacroEnabled;
                                    break;
                                case "html":
                                    outputFile += ".htm";
                                    outputFileName = outputFile;
                                    fileFormat = null;

                                    // A path already written by an earlier format or attempt is
                                    // not written again, yet the format still counts as done.
                                    if (convertedFiles.Contains(outputFile))
                                        break;

                                    using (new HNApplicationSynchronizer("HNExcelApplication", hnApplication.Monitor)) {
                                        // Before the HTML save these web options make Excel put
                                        // supporting files in a folder with long file names, rely
                                        // on CSS and VML, and target 96 pixels per inch on an
                                        // 800x600 screen.
                                        document.WebOptions.OrganizeInFolder = true;
                                        document.WebOptions.PixelsPerInch = 96;
                                        document.WebOptions.RelyOnCSS = true;
                                        document.WebOptions.RelyOnVML = true;
                                        document.WebOptions.ScreenSize = Microsoft.Office.Core.MsoScreenSize.msoScreenSize800x600;
                                        document.WebOptions.UseDefaultFolderSuffix();
                                        document.WebOptions.UseLongFileNames = true;

                                        if (document.CustomViews.Count > 0) {
                                            Excel.CustomViews customViews = document.CustomViews;
                                            // Deleting from the last index down keeps the
                                            // remaining 1-based indexes valid while the collection
                                            // shrinks.
                                            for (int customViewIndex = customViews.Count; customViewIndex > 0; customViewIndex--) {
                                                customViews[customViewIndex].Delete();
                                            }
                                        }
                                    }

                                    if (log.IsDebugEnabled)
                                        log.DebugFormat("Saving the document to '{0}' ...", outputFile);

                                    onBeforeConvert(document, format, request);
                                    // Saved as xlHtml with xlExclusive access; the ninth argument,
                                    // AddToMru, receives macroCheck (false).
                                    document.SaveAs(outputFileName,
                                        Excel.XlFileFormat.xlHtml, omissing, omissing, omissing, omissing, Excel.XlSaveAsAccessMode.xlExclusive,
                                        omissing, macroCheck, omissing, omissing, omissing);
                                    onAfterConvert(document, format, request);
                                    convertedFiles.Add(outputFile);
                                    createSearchFile(hnApplication, document, searchFilesFolderPath, format.Name);
                                    break;
                                case "ps":
                                    outputFile += ".ps";
                                    outputFileName = outputFile;
                                    fileFormat = null;

                                    if (convertedFiles.Contains(outputFile))
                                        break;

                                    using (new HNApplicationSynchronizer("HNExcelApplication", hnApplication.Monitor)) {
                                        // The default printer's resolution is copied to each
                                        // worksheet and chart page setup (PrintQuality index 1 is
                                        // horizontal, 2 is vertical). Other sheet types are left
                                        // alone, and a failure only logs a warning before printing
                                        // goes on.
                                        PrinterSettings printerSettings = new PrinterSettings();
                                        PrinterResolution printerResolution = printerSettings.DefaultPageSettings.PrinterResolution;
                                        object horizontalResolution = printerResolution.X;
                                        object verticalResolution = printerResolution.Y;
                                        try {
                                            foreach (object sheetObject in document.Sheets) {
                                                if (sheetObject is Excel._Worksheet) {
                                                    Excel._Worksheet sheet = sheetObject as Excel._Worksheet;
                                                    sheet.PageSetup.set_PrintQuality(1, horizontalResolution);
                                                    sheet.PageSetup.set_PrintQuality(2, verticalResolution);
                                                }
                                                else if (sheetObject is Excel._Chart) {
                                                    Excel._Chart chart = sheetObject as Excel._Chart;
                                                    chart.PageSetup.set_PrintQuality(1, horizontalResolution);
                                                    chart.PageSetup.set_PrintQuality(2, verticalResolution);
                                                }
                                            }
                                        } catch (Exception exception) {
                                            log.WarnFormat("Failed to set the PrintQuality [{0}].", exception.Message);
                                        }

                                        if (log.IsDebugEnabled)
                                            log.DebugFormat("Printing the document to '{0}' ...", outputFile);

                                        onBeforeConvert(document, format, request);

                                        // PrintOut(ref From, ref To, ref Copies, ref Preview, 
                                        //   ref ActivePrinter, ref PrintToFile, ref Collate, 
                                        //   ref PrToFileName) 
                                        document.PrintOut(omissing, omissing, omissing, omissing, omissing, readOnly, omissing, outputFileName);

                                        onAfterConvert(document, format, request);
                                    }
                                    convertedFiles.Add(outputFile);
                                    createSearchFile(hnApplication, document, searchFilesFolderPath, format.Name);
                                    break;
                                case "pdf":
                                    outputFile += ".pdf";
                                    outputFileName = outputFile;
                                    fileFormat = null;

                                    if (convertedFiles.Contains(outputFile))
                                        break;

                                    using (new HNApplicationSynchronizer("HNExcelApplication", hnApplication.Monitor)) {
                                        if (log.IsDebugEnabled)
                                            log.DebugFormat("Saving the document to '{0}' ...", outputFile);

                                        onBeforeConvert(document, format, request);
                                        // After the path: standard quality, IncludeDocProperties
                                        // true, IgnorePrintAreas false, no From/To page range, and
                                        // OpenAfterPublish false.
                                        document.ExportAsFixedFormat(Excel.XlFixedFormatType.xlTypePDF, outputFile,
                                            Excel.XlFixedFormatQuality.xlQualityStandard, true, false, omissing, omissing, false, omissing);
                                        onAfterConvert(document, format, request);

                                    }
                                    convertedFiles.Add(outputFile);
                                    createSearchFile(hnApplication, document, searchFilesFolderPath, format.Name);
                                    break;
                                default:
                                    outputFile += request.FileExtension;
                                    outputFileName = outputFile;
                                    fileFormat = document.FileFormat;
                                    break;
                            }

                            // Shared save for the cases that set fileFormat. 'original' and the
                            // default case reuse the workbook's own FileFormat, and
                            // xlLocalSessionChanges settles a save conflict in favour of this
                            // session's changes.
                            if (fileFormat != null && !convertedFiles.Contains(outputFile)) {
                                using (new HNApplicationSynchronizer("HNExcelApplication", hnApplication.Monitor)) {
                                    if (log.IsDebugEnabled)
                                        log.DebugFormat("Saving the document to '{0}' ...", outputFile);

                                    onBeforeConvert(document, format, request);
                                    document.SaveAs(outputFileName,
                                        fileFormat, omissing, omissing, omissing, omissing, Excel.XlSaveAsAccessMode.xlNoChange,
                                        Excel.XlSaveConflictResolution.xlLocalSessionChanges, omissing, omissing, omissing, omissing);
                                    onAfterConvert(document, format, request);
                                }
                                convertedFiles.Add(outputFile);
                                createSearchFile(hnApplication, document, searchFilesFolderPath, format.Name);
                            }

                            // doneFormats survives a retry, so a format finished before a
                            // COMException is not lost; on the next attempt its path is already in
                            // convertedFiles and is skipped.
                            if (!doneFormats.Contains(format.Name))
                                doneFormats.Add(format.Name);
                        }
                        // Leaves the retry loop once every selected format has been handled.
                        break;
                    }
                    catch (COMException exception) {
                        // On the last attempt the COM error is rethrown to the outer catch.
                        if (tryIndex == 1)
                            throw exception;

                        if (hnApplication != null) {
                            // A message recorded by the application monitor stops retrying at once
                            // and becomes the reported error.
                            if (!string.IsNullOrEmpty(hnApplication.Monitor.Message))
                                throw new Exception(hnApplication.Monitor.Message);

                            // Otherwise the Excel instance is aborted and the task unregistered,
                            // so the next attempt registers again through the manager.
                            try { hnApplication.Abort(); }
                            catch { }
                            try { hnApplication.UnregisterTask(request.Token, request.Document.PubTitle.Value); }
                            catch { }
                        }

                        if (log.IsDebugEnabled)
                            log.DebugFormat("COM automation failed [{0}]. Retrying automation", exception.Message);

                        Thread.Sleep(1 * 1000);
                    }
                }

				// Ensures that a normal return from this method means every selected format was
				// written.
				if (doneFormats.Count < formats.Count)
					throw new Exception("COM automation failed");
            }
            catch (ThreadAbortException) {
                log.ErrorFormat("Failed to prepare '{0}' [Thread aborted].", inputFile);
                throw;
            }
            catch (Exception exception) {
                // Builds a readable list of each selected format, joined by commas and a final
                // 'and': for example, [pdf, html, xls] gives "'pdf', 'html' and 'xls'".
                StringBuilder failedFormats = new StringBuilder();
                try {
                    for (int index = 0, count = formats.Count; index < count; index++) {
                        if (doneFormats.Contains(formats[index]))
                            doneFormats.Remove(formats[index]);
                    }

                    for (int index = 0, count = formats.Count; index < count; index++) {
                        if (failedFormats.Length > 0)
                            failedFormats.Append(index + 1 < count ? ", " : " and ");
                        failedFormats.AppendFormat("'{0}'", formats[index]);
                    }
                }
                catch { }

                log.ErrorFormat("Failed to prepare {0} from '{1}' [{2}].", failedFormats.ToString(), inputFile, exception.Message);
                throw exception;
            }
            finally {
                // hnApplication is null only if the last registration returned no application; in
                // that case nothing is closed or unregistered.
                if (hnApplication != null) {
                    // StopImmediately aborts the application without closing the workbook or
                    // unregistering the task.
                    if (StopImmediately)
                        hnApplication.Abort();
                    else {
                        hnApplication.CloseDocument(document);
                        // The input file and each written file are renamed to '<name>.tmp' and
                        // back. If any rename throws, for example because a file is still open,
                        // the Excel application is aborted before the task is unregistered.
                        try { //Touch
                            string fileName = inputFile;
                            if (File.Exists(fileName)) {
                                string tempFileName = fileName + ".tmp";
                                File.Move(fileName, tempFileName);
                                File.Move(tempFileName, fileName);
                            }
                            for (int index = 0, count = convertedFiles.Count; index < count; index++) {
                                fileName = convertedFiles[index];
                                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName)) {
                                    string tempFileName = fileName + ".tmp";
                                    File.Move(fileName, tempFileName);
                                    File.Move(tempFileName, fileName);
                                }
                            }
                        } catch { hnApplication.Abort(); }
                        hnApplication.UnregisterTask(request.Token, request.Document.PubTitle.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Hooks for subclasses: onBeforeProcess runs once after the input and search-folder
        /// checks. onBeforeConvert and onAfterConvert bracket each write of a format and are not
        /// called for a path that is already in convertedFiles.
        /// </summary>
        protected virtual void onBeforeProcess(string inputFile, HNRequest request) {
        }

        protected virtual void onBeforeConvert(Excel._Workbook document, HNFormat format, HNRequest request) {
        }

        protected virtual void onAfterConvert(Excel._Workbook document, HNFormat format, HNRequest request) {
        }
        #endregion

        #region Stop, abort
        /// <summary>
        /// Through the manager this aborts each pooled Excel application, not only the one this
        /// task registered with, and then runs the base abort.
        /// </summary>
        public override void Abort() {
            HNExcelApplicationManager.AbortOnStop();
            base.Abort();
        }

        #endregion
    }

}
