/*
 * Runs an external PDF tool on a copy of the input file and moves the tool's result to the
 * configured output path. The tool path, the argument template, the optional temp folder and the
 * input and output paths all come from the properties collection. The input is copied under a
 * random name into the temp folder, the template's placeholders are filled in, and the tool is
 * started and awaited for the configured timeout. On failure the task either copies the input
 * through or rethrows, depending on the configured OnError value.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Reflection;

using log4net;

using DalleMex.Conversion;
using DalleMex.Conversion.Pdf.Prozessor;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;

namespace DalleMex.Conversion.Pdf {
    public class HNPdfTkTask : HNTask {

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public HNPdfTkTask(CfgTask cfgTask) : base(cfgTask) { }

        protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties) {
            String inputFilePath = properties["inputFile"];
            String pdfTkExecutableFile = properties["pdfTkExecutableFile"];
            String pdfTkParameters = properties["pdfTkParameters"];
            String tempFolderPath = properties["tempFolder"];
            String outputFilePath = properties["outputFile"];

            Process oProcess = null;
            try {
                if (!File.Exists(inputFilePath)) { throw new Exception(String.Format("File '{0}' does not exist", inputFilePath)); }

                // Without a configured temp folder, a "temp" subfolder of the request folder is
                // used, and it is created if it is missing.
                if (String.IsNullOrEmpty(tempFolderPath)) { tempFolderPath = System.IO.Path.Combine(request.FolderPath, "temp"); }
                if (!System.IO.Directory.Exists(tempFolderPath)) { System.IO.Directory.CreateDirectory(tempFolderPath); }

                // Fresh GUID names in the 32-digit "n" form keep separate runs in a shared temp
                // folder apart. The input copy keeps its own extension, and the output name always
                // ends in .pdf.
                String inputFileName = Guid.NewGuid().ToString("n") + Path.GetExtension(inputFilePath);
                String outputFileName = Guid.NewGuid().ToString("n") + ".pdf";
                //copy the input file to the temp folder
                String localInput = Path.Combine(tempFolderPath, inputFileName);
                String tempOutput = Path.Combine(tempFolderPath, outputFileName);

                File.Copy(inputFilePath, localInput);

                // Placeholders are replaced as literal, case-sensitive text. For example,
                // "{inputfile} output {outputfolderpath}\{outputfilename}" becomes the temp copy's
                // path, then "output", then the temp folder joined to the GUID .pdf name. A null
                // template throws here and ends up in the catch.
                pdfTkParameters = pdfTkParameters.Replace("{inputfile}", localInput);
                pdfTkParameters = pdfTkParameters.Replace("{outputfolderpath}", tempFolderPath);
                pdfTkParameters = pdfTkParameters.Replace("{outputfilename}", Path.GetFileName(tempOutput));

                ProcessStartInfo oProcessInfo = new ProcessStartInfo(pdfTkExecutableFile, pdfTkParameters);
                oProcessInfo.WorkingDirectory = tempFolderPath;
                oProcessInfo.UseShellExecute = true;
                oProcessInfo.CreateNoWindow = false;

                oProcess = new Process();
                oProcess.StartInfo = oProcessInfo;

                log.InfoFormat("Starting process [{0} {1}]...", pdfTkExecutableFile, pdfTkParameters);
                bool started = oProcess.Start();
                if (started) {
                    // WaitForExit takes milliseconds. The exit code is never read, so success
                    // means only that the expected temp .pdf exists afterwards.
                    bool exited = oProcess.WaitForExit(configuration.Timeout);
                    if (!exited) {
                        throw new Exception("Process timed out");
                    } else if (!File.Exists(tempOutput)) {
                        throw new Exception(String.Format("Process failed [{0} {1}] [No PDF file generated].", pdfTkExecutableFile, pdfTkParameters));
                    } else {
                        // File.Move does not overwrite, so any existing output is deleted first.
                        if (File.Exists(outputFilePath)) { File.Delete(outputFilePath); }
                        File.Move(tempOutput, outputFilePath);
                    }
                } else {
                    throw new Exception(String.Format("Couldn't start process [{0} {1}].", pdfTkExecutableFile, pdfTkParameters));
                }
                log.Debug("Process finished.");
            } catch (Exception ex) {
                // With OnError "continue", the input is copied unchanged to the output so later
                // steps still get a file. The copy does not overwrite, and its errors, including
                // an output that already exists, are swallowed. Any other value, including null,
                // logs the error and rethrows.
                if (configuration.OnError == "continue") {
                    log.WarnFormat("Failed to create PDF from '{0}' [{1}]", inputFilePath, ex.Message);
                    try {
                        if (inputFilePath != outputFilePath) { File.Copy(inputFilePath, outputFilePath); }
                    } catch { }
                } else {
                    log.ErrorFormat("Failed to create PDF from '{0}' [{1}]", inputFilePath, ex.Message);
                    throw ex;
                }
            } finally {
                //clean up
                try { if (oProcess != null) { oProcess.Kill(); } } catch { }
            }
        }
    }
}
