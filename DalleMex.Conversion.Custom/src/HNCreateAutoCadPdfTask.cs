/*
 * Converts a drawing to PDF by running an external executable configured through task properties,
 * then copies the PDF it leaves behind to the output path. The process gets its own freshly named
 * subfolder of the temp folder as its output folder and working directory, and that subfolder is
 * then searched for *.pdf files. Any failure is logged and rethrown to the caller, and the process
 * is killed in every case.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Specialized;
using DalleMex.Common;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;

namespace DalleMex.Conversion.Custom
{
    public class HNCreateAutoCadPdfTask : HNTask
    {
        public HNCreateAutoCadPdfTask(CfgTask cfgTask) : base(cfgTask) { }

        /// <summary>
        /// Required properties are inputFile, autoCadExecutableFile, autoCadParameters and
        /// outputFile; tempFolder is optional.
        /// </summary>
        protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties)
        {
            string inputFile = properties["inputFile"];
            string executableFile = properties["autoCadExecutableFile"];
            string parameters = properties["autoCadParameters"];
            string tempFolder = properties["tempFolder"];
            string outputFile = properties["outputFile"];            
            Process procAutoCad = null;

            try
            {
                if (!File.Exists(inputFile)) throw new Exception(string.Format("File '{0}' does not exist", inputFile));                

                // With no tempFolder property, a "temp" folder under the request's folder is used.
                if (string.IsNullOrEmpty(tempFolder))
                    tempFolder = Path.Combine(request.FolderPath, "temp");

                // Adds a subfolder named from the hex hash code of a new Guid, so the PDF search
                // below normally sees only this run's files.
                tempFolder = Path.Combine(tempFolder, Guid.NewGuid().GetHashCode().ToString("x"));
                if (!Directory.Exists(tempFolder)) Directory.CreateDirectory(tempFolder);
                
                // The {inputFile} and {outputFolder} placeholders in the configured parameter
                // string are filled in here. A missing autoCadParameters property is null, so this
                // throws, and the error is logged and rethrown below.
                parameters = parameters.Replace("{inputFile}", inputFile);
                parameters = parameters.Replace("{outputFolder}", tempFolder);

                ProcessStartInfo processInfo = new ProcessStartInfo(executableFile, parameters);
                processInfo.WorkingDirectory = tempFolder;
                processInfo.UseShellExecute = true;
                processInfo.CreateNoWindow = false;
                
                procAutoCad = new Process();
                procAutoCad.StartInfo = processInfo;

                log.InfoFormat("Starting process [{0} {1}]...", executableFile, parameters);
                if (procAutoCad.Start())
                {
                    // The configured timeout bounds the wait. On timeout the process is still
                    // running, and the finally block kills it.
                    if (!procAutoCad.WaitForExit(configuration.Timeout)) throw new Exception("Process timed out");
                    // Copy pdf as output file
                    string[] pdfFiles = Directory.GetFiles(tempFolder, "*.pdf");
                    // Only the first PDF is copied; with none, an error is raised.
                    if (pdfFiles.Length > 0)
                    {
                        log.DebugFormat("Copying '{0}' to '{1}'", pdfFiles[0], outputFile);
                        // Overwrites any existing output file.
                        File.Copy(pdfFiles[0], outputFile, true);
                    }
                    else
                        throw new Exception(string.Format("No PDF file was created in '{0}'", tempFolder));
                }
                else
                    throw new Exception(string.Format("Couldn't start process [{0} {1}].", executableFile, parameters));

                log.Info("Process finished.");
            }
            catch (Exception exc)
            {
                log.ErrorFormat("Failed to create PDF/A from '{0}' [{1}]", inputFile, exc.Message);
                throw exc;
            }
            finally
            {
                // Kill also runs after a normal exit. The exception it then raises is swallowed so
                // that it cannot hide the result or the original error.
                try { if (procAutoCad != null) procAutoCad.Kill(); }
                catch { }
            }
        }

        /// <summary>
        /// Logger named after the declaring class.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
