/*
 * Stamps portrait and landscape watermark files onto a PDF through HNPdfWatermarkProcessor and
 * places the result at the output path. When neither watermark file is configured, the input is
 * moved to the output, or left alone if both paths are equal. Otherwise the processor writes to a
 * GUID-named file in a temp folder, and only a successful run replaces the output with that file.
 * Failures follow the configured OnError value: "continue" copies the input through, and anything
 * else rethrows.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Net;
using System.Reflection;

using log4net;

using DalleMex.Conversion;
using DalleMex.Conversion.Pdf.Prozessor;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;

namespace DalleMex.Conversion.Pdf {
    public class HNWatermarkTask : HNTask {

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public HNWatermarkTask(CfgTask cfgTask) : base(cfgTask) { }

        protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties) {
            String inputFilePath = properties["inputFile"];
            String verticalWatermarkFilePath = properties["verticalWatermarkFile"];
            String horizontalWatermarkFilePath = properties["horizontalWatermarkFile"];
            String watermarkPosition = properties["watermarkPosition"];
            String watermarkDomain = properties["watermarkDomain"];
            String watermarkUsername = properties["watermarkUsername"];
            String watermarkPassword = properties["watermarkPassword"];
            String tempFolderPath = properties["tempFolder"];
            String outputFilePath = properties["outputFile"];

            try {
                if (!File.Exists(inputFilePath)) { throw new Exception(String.Format("File '{0}' does not exist", inputFilePath)); }
                log.DebugFormat("inputFile: '{0}'; outputFile: '{1}'", inputFilePath, outputFilePath);

                // Both watermark paths being empty or null means pass-through. This branch returns
                // before any temp folder or credentials are set up.
                if (String.IsNullOrEmpty(verticalWatermarkFilePath) && String.IsNullOrEmpty(horizontalWatermarkFilePath)) {
                    //no watermarks specified
                    if (inputFilePath != outputFilePath) {
                        if (File.Exists(outputFilePath)) { File.Delete(outputFilePath); }
                        log.DebugFormat("No watermarks. Moving '{0}' to '{1}'", inputFilePath, outputFilePath);
                        // Because this moves rather than copies, the input file no longer exists
                        // at its old path after this branch.
                        File.Move(inputFilePath, outputFilePath);
                    }
                    return;
                }

                // This uses the same default as the PdfTk task: a "temp" subfolder of the request
                // folder, created on demand.
                if (String.IsNullOrEmpty(tempFolderPath)) { tempFolderPath = System.IO.Path.Combine(request.FolderPath, "temp"); }
                if (!System.IO.Directory.Exists(tempFolderPath)) { System.IO.Directory.CreateDirectory(tempFolderPath); }

                string tempOutputFilePath = Path.Combine(tempFolderPath, Guid.NewGuid().ToString("n") + ".pdf");

                // Without a username, the process's default network credentials are used. A domain
                // is added only when one is configured.
                NetworkCredential credentials = CredentialCache.DefaultNetworkCredentials;
                if (!String.IsNullOrEmpty(watermarkUsername)) {
                    if (String.IsNullOrEmpty(watermarkDomain)) {
                        credentials = new NetworkCredential(watermarkUsername, watermarkPassword);
                    } else {
                        credentials = new NetworkCredential(watermarkUsername, watermarkPassword, watermarkDomain);
                    }
                }

                HNPdfWatermarkProcessor processor = new HNPdfWatermarkProcessor();
                processor.InputFilePath = inputFilePath;
                // Vertical maps to portrait and horizontal maps to landscape. Either one may be
                // empty here, as long as the other is set.
                processor.WatermarkPortraitFilePath = verticalWatermarkFilePath;
                processor.WatermarkLandscapeFilePath = horizontalWatermarkFilePath;
                processor.WatermarkPosition = watermarkPosition;
                processor.Credentials = credentials;
                processor.OutputFilePath = tempOutputFilePath;

                log.DebugFormat("Applying watermarks to '{0}' and save it to '{1}'", processor.InputFilePath, processor.OutputFilePath);
                
                // A false result without an exception leaves the existing output untouched and is
                // treated as an error.
                if (processor.ApplyWatermark()) {
                    // The output is deleted first because File.Move will not overwrite an existing
                    // file.
                    if (File.Exists(outputFilePath)) { File.Delete(outputFilePath); }
                    File.Move(tempOutputFilePath, outputFilePath);
                } else {
                    throw new Exception(String.Format("Watermark processor failed for '{0}' [{1}]", inputFilePath, processor.ErrorMessage));
                }
            } catch (Exception ex) {
                // In continue mode, the input is copied unchanged to the output without
                // overwriting, and any copy errors are swallowed. Any other OnError value,
                // including null, logs the error and rethrows.
                if (configuration.OnError == "continue") {
                    log.WarnFormat("Failed to apply watermarks [{0}]", ex.Message);
                    try {
                        if (inputFilePath != outputFilePath) { File.Copy(inputFilePath, outputFilePath); }
                    } catch { }
                } else {
                    log.ErrorFormat("Failed to apply watermarks [{0}]", ex.Message);
                    throw ex;
                }
            }
        }
    }
}
