using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;

using log4net;

using DalleMex.Conversion.Pdf.Prozessor;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;

namespace DalleMex.Conversion.Pdf {
    /// <summary>
    /// Merges the PDF files of a compound PDF request (inputFiles, '|'-separated, in order) with
    /// their bookmarks into outputFile, through HNPdfCompoundProcessor.
    /// </summary>
    public class HNCompoundPdfTask : HNTask {

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public HNCompoundPdfTask(CfgTask cfgTask) : base(cfgTask) { }

        protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties) {
            String inputFiles = properties["inputFiles"];
            String outputFilePath = properties["outputFile"];

            if (String.IsNullOrEmpty(inputFiles)) { throw new Exception("No input files specified"); }
            SortedList pdfFiles = new SortedList();
            foreach (String inputFile in inputFiles.Split('|')) {
                if (!File.Exists(inputFile)) { throw new Exception(String.Format("File '{0}' does not exist", inputFile)); }
                pdfFiles.Add(pdfFiles.Count, inputFile);
            }
            String outputFolderPath = Path.GetDirectoryName(outputFilePath);
            if (!Directory.Exists(outputFolderPath)) { Directory.CreateDirectory(outputFolderPath); }

            log.DebugFormat("Compounding {0} files into '{1}'", pdfFiles.Count, outputFilePath);
            HNPdfCompoundProcessor processor = new HNPdfCompoundProcessor(request.FolderPath, outputFilePath, pdfFiles);
            if (!processor.CreateCompoundPdf()) {
                throw new Exception(String.Format("Compounding PDF failed [{0}]", processor.ErrorMessage));
            }
        }
    }
}
