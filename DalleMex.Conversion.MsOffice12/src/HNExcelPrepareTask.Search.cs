using System;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;

namespace DalleMex.Conversion.MsOffice12 {
    public partial class HNExcelPrepareTask {
        /// <summary>
        /// Best effort, as for Word: saves the workbook's text as "&lt;format&gt;search.txt" in the
        /// search folder, once per format; a failure is only logged as a warning.
        /// </summary>
        private void createSearchFile(HNExcelApplication hnApplication, Excel._Workbook document, string searchFilesFolder, string formatName) {
            try {
                if (document == null || string.IsNullOrEmpty(searchFilesFolder))
                    return;

                string searchFile = Path.Combine(searchFilesFolder, string.Format("{0}search.txt", formatName));
                if (File.Exists(searchFile))
                    return;

                object omissing = Type.Missing;
                using (new HNApplicationSynchronizer("HNExcelApplication", hnApplication.Monitor)) {
                    if (log.IsDebugEnabled) log.DebugFormat("Saving the search text of format '{0}' ...", formatName);
                    document.SaveAs(searchFile, Excel.XlFileFormat.xlUnicodeText, omissing, omissing, omissing, omissing,
                        Excel.XlSaveAsAccessMode.xlNoChange, omissing, omissing, omissing, omissing, omissing);
                }
            } catch (Exception e) {
                log.WarnFormat("Could not create search text of format '{0}' [{1}]", formatName, e.Message);
            }
        }
    }
}
