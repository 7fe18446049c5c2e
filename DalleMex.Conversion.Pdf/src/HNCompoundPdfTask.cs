using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Threading;

using log4net;

using DalleMex.Conversion.Pdf.Prozessor;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;

namespace DalleMex.Conversion.Pdf {
    /// <summary>
    /// Merges the PDF files of a compound PDF request (inputFiles, '|'-separated, in order) with
    /// their bookmarks into outputFile, through HNPdfCompoundProcessor. An input that is no PDF (a
    /// report's .docx) is first converted to PDF as a sub-request in pdfQueueFolder (pdfRequestType,
    /// pdfRequestPriority), as the compound EPub task converts its inputs.
    /// </summary>
    public class HNCompoundPdfTask : HNTask {

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public HNCompoundPdfTask(CfgTask cfgTask) : base(cfgTask) { }

        protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties) {
            String inputFiles = properties["inputFiles"];
            String outputFilePath = properties["outputFile"];

            if (String.IsNullOrEmpty(inputFiles)) { throw new Exception("No input files specified"); }
            HNCompoundPdfQueueInfo compoundQueueInfo = (HNCompoundPdfQueueInfo)queueInfo;
            SortedList pdfFiles = new SortedList();
            foreach (String inputFile in inputFiles.Split('|')) {
                // each file's status in the queue, by its 1-based index
                int index = pdfFiles.Count + 1;
                compoundQueueInfo.OnFileStart(index);
                try {
                    if (!File.Exists(inputFile)) { throw new Exception(String.Format("File '{0}' does not exist", inputFile)); }
                    pdfFiles.Add(pdfFiles.Count, Path.GetExtension(inputFile).ToLower() == ".pdf" ? inputFile : convertToPdf(inputFile, properties));
                } catch (Exception ex) {
                    compoundQueueInfo.OnFileEnd(index, "failed", ex.Message);
                    throw;
                }
                compoundQueueInfo.OnFileEnd(index, "completed", "");
            }
            String outputFolderPath = Path.GetDirectoryName(outputFilePath);
            if (!Directory.Exists(outputFolderPath)) { Directory.CreateDirectory(outputFolderPath); }

            log.DebugFormat("Compounding {0} files into '{1}'", pdfFiles.Count, outputFilePath);
            HNPdfCompoundProcessor processor = new HNPdfCompoundProcessor(request.FolderPath, outputFilePath, pdfFiles);
            if (!processor.CreateCompoundPdf()) {
                throw new Exception(String.Format("Compounding PDF failed [{0}]", processor.ErrorMessage));
            }
        }

        /// <summary>
        /// Queues inputFile as a PDF request and waits for it (polling once a second, with no timeout,
        /// as the report and EPub tasks wait for theirs). The conversion there writes the PDF where the
        /// prepare tasks put it by default, pdf/&lt;name&gt;.pdf in the request folder; it is copied
        /// beside the input.
        /// </summary>
        private String convertToPdf(String inputFile, NameValueCollection properties) {
            String queueFolder = properties["pdfQueueFolder"];
            String token = String.Format("_pdf_{0}", Guid.NewGuid().ToString("n"));
            String requestFolder = Path.Combine(queueFolder, token);
            HNQueue queue = new HNQueue(queueFolder);
            try {
                Directory.CreateDirectory(requestFolder);
                HNRequest pdfRequest = new HNRequest(token);
                pdfRequest.RequestType = properties["pdfRequestType"];
                switch ((properties["pdfRequestPriority"] ?? "").ToLower()) {
                    case "high": pdfRequest.Priority = HNRequestPriority.High; break;
                    case "low": pdfRequest.Priority = HNRequestPriority.Low; break;
                    case "multi": pdfRequest.Priority = HNRequestPriority.Multi; break;
                    default: pdfRequest.Priority = HNRequestPriority.Medium; break;
                }
                pdfRequest.FilePath = Path.Combine(requestFolder, Path.GetFileName(inputFile));
                pdfRequest.Formats.Add(HNFormat.PdfFormat);
                File.Copy(inputFile, pdfRequest.FilePath);
                pdfRequest.Serialize(requestFolder);

                log.DebugFormat("Converting '{0}' to PDF [{1}]", inputFile, token);
                queue.AddRequest(token, pdfRequest.RequestType, pdfRequest.Priority);
                String status = "pending";
                while (status != "completed" && status != "failed") {
                    Thread.Sleep(1000);
                    status = queue.GetRequestStatus(token).Status;
                }

                String pdfFile = Path.Combine(Path.Combine(requestFolder, "pdf"), Path.GetFileNameWithoutExtension(inputFile) + ".pdf");
                if (status != "completed" || !File.Exists(pdfFile)) {
                    throw new Exception(String.Format("Converting '{0}' to PDF failed", inputFile));
                }
                String outputFile = Path.ChangeExtension(inputFile, ".pdf");
                File.Copy(pdfFile, outputFile, true);
                return outputFile;
            } finally {
                try { queue.RemoveRequest(token); } catch { }
                try { Directory.Delete(requestFolder, true); } catch { }
            }
        }
    }
}
