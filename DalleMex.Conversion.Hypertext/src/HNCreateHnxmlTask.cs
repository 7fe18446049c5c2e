/*
 * Turns one input file into a folder of hnxml topics. It loads a parser type named in the task
 * configuration and hands it the request's schema, publication info, readers and size limits. The
 * parser is created by reflection from an assembly file, and CreateTransformed then writes the
 * topics to the output folder, with the temp folder as scratch space. On failure, the partly
 * written output folder is moved aside to a folder ending in _error, an empty one is recreated,
 * and the exception is rethrown. The parser document is closed whether or not the work succeeds.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using DalleMex.Common.Utilities;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;

using DalleMex.Conversion.Hypertext.Parser;
using System.Reflection;

namespace DalleMex.Conversion.Hypertext
{
    public class HNCreateHnxmlTask : HNTask
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public HNCreateHnxmlTask(CfgTask cfgTask) : base(cfgTask) { }

        /// <summary>
        /// inputFile and the folder settings come from the per-request properties, while parserType
        /// comes from configuredProperties. The three size limits default to 0 when absent. A
        /// non-numeric limit makes int.Parse throw before the try block, so the error-folder
        /// handling does not run.
        /// </summary>
        protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties)
        {
            string inputFile = properties["inputFile"];
            string parserType = configuredProperties["parserType"];
            string tempFolder = properties["tempFolder"];
            string outputFolder = properties["outputFolder"];
            int paraMaxSize = !String.IsNullOrEmpty(properties["paraMaxSize"]) ? int.Parse(properties["paraMaxSize"]) : 0;
            int charMaxSize = !String.IsNullOrEmpty(properties["charMaxSize"]) ? int.Parse(properties["charMaxSize"]) : 0;
            int headingCharSize = !String.IsNullOrEmpty(properties["headingCharSize"]) ? int.Parse(properties["headingCharSize"]) : 0;

            HnDocument hndoc = null;
            try
            {
                if (String.IsNullOrEmpty(tempFolder)) tempFolder = Path.Combine(request.FolderPath, "temp");
                if (String.IsNullOrEmpty(outputFolder)) outputFolder = Path.Combine(request.FolderPath, "hnxml");
                // Only the output folder has its tokens expanded; the temp folder is used as
                // given.
                outputFolder = request.ToString(outputFolder);

                if (!File.Exists(inputFile)) throw new Exception(String.Format("Input file '{0}' does not exist", inputFile));
                if (String.IsNullOrEmpty(parserType)) throw new Exception("Invalid or empty parser type property");

                if (!Directory.Exists(tempFolder)) Directory.CreateDirectory(tempFolder);
                if (!Directory.Exists(outputFolder)) Directory.CreateDirectory(outputFolder);

                hndoc = getParserDocument(parserType, inputFile);
                hndoc.Schema = request.Schema;
                // Publication info is taken for the hypertext format, whatever format the request
                // asks for.
                hndoc.PubInfoList = request.PubInfoListForFormat(HNFormat.HypertextFormat.Name);

                for (int i = 0, j = request.Readers.Count; i < j; i++)
                    hndoc.PublicationReaders.Add(request.Readers[i]);

                hndoc.OutputDirectory = outputFolder;
                hndoc.TempDirectory = tempFolder;

                hndoc.ParaMaxSize = paraMaxSize;
                hndoc.CharMaxSize = charMaxSize;
                hndoc.OversizedTopicHeadingCharSize = headingCharSize;

				log.Debug("Invoke hnxml transformation component to create hnxml topics.");
                hndoc.CreateTransformed(false);
            }
            catch(Exception ex)
            {
                log.ErrorFormat("Failed to create hnxml from '{0}' [{1}].", inputFile, ex.Message);

                try
                {
                    if (Directory.Exists(outputFolder))
                    {
                        // An existing _error folder is deleted first, because Directory.Move
                        // throws when the target already exists.
                        string errorFolder = outputFolder + "_error";
                        if (Directory.Exists(errorFolder)) Directory.Delete(errorFolder, true);

                        Directory.Move(outputFolder, errorFolder);
                        Directory.CreateDirectory(outputFolder);
                    }
                }
                catch (Exception exm) { System.Diagnostics.Debug.WriteLine("Unable to reset the content of document folder: " + exm.Message); }
                throw;
            }
            finally { if (hndoc != null) hndoc.Close(); }
        }

        /// <summary>
        /// parserType has the form "Type.Full.Name, assemblyFile": text before the first comma
        /// names the type, and the rest names the assembly file. .dll is appended if missing, and a
        /// relative name is resolved against HNConversion.TypesDefaultDirectory; for example
        /// "My.Parser, parsers" loads parsers.dll from that directory. The type is built through a
        /// constructor taking the input file path and must be an HnDocument for the cast to
        /// succeed. Any failure is replaced by a plain exception carrying errMessage, so the
        /// original exception is dropped.
        /// </summary>
        protected virtual HnDocument getParserDocument(string parserType, string preHnXmlFile)
        {
            string errMessage = null; // message to use if any errors
            try
            {
                string parserTypeFullName = parserType.Substring(0, parserType.IndexOf(',')).Trim();
                string parserTypeAssembly = parserType.Substring(parserType.IndexOf(',') + 1).Trim();
                if (!parserTypeAssembly.ToLower().EndsWith(".dll")) parserTypeAssembly += ".dll";

                // errMessage is set before each stage, so the catch below reports the last stage
                // reached.
                errMessage = String.Format("Assembly couldn't be loaded from file '{0}'", parserTypeAssembly);
                if (String.IsNullOrEmpty(parserTypeAssembly)) throw new Exception();
                if (!Path.IsPathRooted(parserTypeAssembly)) parserTypeAssembly = Path.Combine(HNConversion.TypesDefaultDirectory, parserTypeAssembly);
                if (!File.Exists(parserTypeAssembly)) throw new Exception();

                Assembly parserAssembly = Assembly.LoadFrom(parserTypeAssembly);
                if (parserAssembly == null) throw new Exception();

                errMessage = String.Format("Type '{0}' couldn't be located in assembly '{1}'", parserTypeFullName, parserTypeAssembly);
                // ignoreCase is false, so the type name must match exactly.
                // Assembly.CreateInstance returns null when the type is absent, and the check
                // below turns that into the type error.
                HnDocument downConvert = (HnDocument)parserAssembly.CreateInstance(parserTypeFullName, false, BindingFlags.CreateInstance, null, new object[] { preHnXmlFile }, null, null);
                if (downConvert == null) throw new Exception();

                return downConvert;
            }
            catch { throw new Exception(errMessage); }
        }
    }
}
