/*
 * Holds the description of a compound EPUB job: an original URL, a list of input file paths and
 * one output file path. It writes this to, and reads it from, a small XML file with a CompoundEPub
 * root, an Input element of File entries and an Output element with one File. Serialize logs any
 * failure instead of throwing. Deserialize returns an empty instance when the file does not exist
 * and null when reading fails. An input read back may name a local path or carry its content as
 * Base64, which Deserialize writes to a new file under the given source folder.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Collections.Specialized;
using log4net;
using System.Reflection;

namespace DalleMex.Conversion.Hypertext
{
	public class HNCompoundEPubXml
	{
        #region Declarations

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Properties
        private bool isNew = true;
        /// <summary>
        /// Gets a value indicating whether this instance is new.
        /// </summary>
        /// <value><c>true</c> if this instance is new; otherwise, <c>false</c>.</value>
        public bool IsNew
        {
            get { return this.isNew; }
        }
        private string originalUrl;
        /// <summary>
        /// Gets or sets the original URL.
        /// </summary>
        /// <value>The original URL.</value>
        public string OriginalUrl
        {
            get { return this.originalUrl; }
            set { this.originalUrl = value; }
        }
        
        private StringCollection inputFiles;

        /// <summary>
        /// Gets or sets the input files.
        /// </summary>
        /// <value>The input files.</value>
        public StringCollection InputFiles
        {
            get { return this.inputFiles; }
            set { this.inputFiles = value; }
        }
        
        private string outputFile;

        /// <summary>
        /// Gets or sets the output file.
        /// </summary>
        /// <value>The output file.</value>
        public string OutputFile
        {
            get { return this.outputFile; }
            set { this.outputFile = value; }
        }
        #endregion

        /// <summary>
        /// Starts with an empty input list so that InputFiles can be added to right away;
        /// OriginalUrl and OutputFile stay null.
        /// </summary>
        public HNCompoundEPubXml()
        {
            this.inputFiles = new StringCollection();
        }

        /// <summary>
        /// Creates the target directory if needed and overwrites any existing file. The root
        /// element carries OriginalUrl as an attribute, and each input and the output become a File
        /// element with a Path attribute.
        /// </summary>
        public void Serialize(string filePath)
        {
            try
            {
                log.Debug("Serializing compound pdf xml file");

                //Create a directory used to put the serialized file inside
                if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));

                //Write into the file
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                {
                    XmlTextWriter textWriter = new XmlTextWriter(fileStream, Encoding.UTF8);
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("CompoundEPub");

                    // A null URL is written as an empty attribute, and the field keeps the empty
                    // string afterwards.
                    if (string.IsNullOrEmpty(this.originalUrl)) this.originalUrl = "";
                    textWriter.WriteAttributeString("OriginalUrl", this.originalUrl);

                    textWriter.WriteStartElement("Input");
                    // A null list set through InputFiles is replaced by an empty one, which gives
                    // an empty Input element.
                    if (this.inputFiles == null) this.inputFiles = new StringCollection();
                    for (int i = 0, count = this.inputFiles.Count; i < count; i++)
                    {
                        textWriter.WriteStartElement("File");
                        textWriter.WriteAttributeString("Path", this.inputFiles[i]);
                        textWriter.WriteEndElement();
                    }
                    textWriter.WriteEndElement();

                    //Output file
                    textWriter.WriteStartElement("Output");
                    textWriter.WriteStartElement("File");
                    
                    if (string.IsNullOrEmpty(this.originalUrl)) this.originalUrl = "";
                    textWriter.WriteAttributeString("Path", this.outputFile);
                    textWriter.WriteEndElement();
                    textWriter.WriteEndElement();

                    textWriter.WriteEndElement();
                    // Flush and Close push the buffered XML into the file stream before the using
                    // block disposes it.
                    textWriter.Flush();
                    textWriter.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a caller sees no failure apart from the
                // log entry.
                log.ErrorFormat("Failed to serialize compound pdf xml [{0}]", ex.Message);
            }
            finally
            {
                //An error occured while "serializing if HNCompoundPdfXml instance is loaded
                //by threads.
                //That's why it's deleted forcibly to avoid busy process
                try { GC.Collect(); }
                catch { }
            }
        }

        /// <summary>
        /// Reads a file written by Serialize, or one whose input entries give a Name plus Base64
        /// content instead of a Path. sourceFilesFolder is where decoded inputs are written; when
        /// it is null or empty, such entries keep only their name.
        /// </summary>
        public static HNCompoundEPubXml Deserialize(string filePath, string sourceFilesFolder)
        {
            try
            {
                HNCompoundEPubXml epubXml = new HNCompoundEPubXml();

                //If the file is not exist, do nothing anymore
                if (!File.Exists(filePath)) return epubXml;

                log.Debug("Deserializing compound pdf xml file");

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                using(FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read , FileShare.ReadWrite | FileShare.Delete))
                    doc.Load(fs);

                // Taken before the loop, which reuses the filePath parameter for each input entry;
                // relative output names and the default output are resolved against this folder.
                string filesFolderPath = Path.GetDirectoryName(filePath);
                

                // Deserialize the document
                XmlNode root = doc.DocumentElement;

                // Without this attribute, OriginalUrl stays null.
                if (root.Attributes["OriginalUrl"] != null) epubXml.originalUrl = root.Attributes["OriginalUrl"].Value;

                //Deserialize input elements
                XmlNodeList inputNodes = root.SelectNodes("Input/File");
                for (int i = 0, count = inputNodes.Count; i < count; i++)
                {
                    filePath = null;

                    // Path wins over Name when both are present.
                    if (inputNodes[i].Attributes["Path"] != null)
                    {
                        //A file exists on local machine
                        filePath = inputNodes[i].Attributes["Path"].Value;
                    }
                    else
                    {
                        // An entry with neither Path nor Name throws here, which ends in the catch
                        // below and a null result.
                        filePath = inputNodes[i].Attributes["Name"].Value;
                        if (!string.IsNullOrEmpty(sourceFilesFolder))
                        {
                            //A file is in Base64String format
                            string base64String = inputNodes[i].InnerText;
                            // Empty content leaves the bare name as the input path, and content
                            // that is not valid Base64 throws and ends with a null result.
                            if (!string.IsNullOrEmpty(base64String))
                            {
                                //Decoding the base64 string                            
                                byte[] bytes = System.Convert.FromBase64String(base64String);

                                //Create a guid inside the folder to avoid conflict the source files
                                string sourceFileGuid = Path.Combine(sourceFilesFolder, Guid.NewGuid().ToString("n"));
                                // Name "in/book.epub" becomes sourceFilesFolder/(32 hex
                                // digits)/book.epub. GetFileName drops any folder part, and the
                                // fresh GUID keeps identically named inputs apart.
                                filePath = Path.Combine(sourceFileGuid, Path.GetFileName(filePath));

                                //Create directory 
                                if (!Directory.Exists(sourceFileGuid))
                                    Directory.CreateDirectory(sourceFileGuid);

                                //Create a temporary file
                                using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                                    fileStream.Write(bytes, 0, bytes.Length);
                            }
                        }
                    }
                    // Entries are added in document order, duplicates included.
                    epubXml.inputFiles.Add(filePath);
                }
                
                //Output file
                XmlNode outputNode = root.SelectSingleNode("Output/File");
                if (outputNode != null)
                {
                    // As with inputs, Path is used as is and Name is resolved against the folder
                    // of the XML file.
                    if (outputNode.Attributes["Path"] != null)
                    {
                        epubXml.outputFile = outputNode.Attributes["Path"].Value;
                    }
                    else if (outputNode.Attributes["Name"] != null)
                    {
                        epubXml.outputFile = Path.Combine(filesFolderPath, outputNode.Attributes["Name"].Value);
                    }
                }
                
                // Without an Output file entry, or with an empty one, the output defaults to
                // publication.pdf next to the XML file.
                if(string.IsNullOrEmpty(epubXml.outputFile)) 
                    epubXml.outputFile = Path.Combine(filesFolderPath, "publication.pdf");

                return epubXml;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Failed to deserialize request [{0}]", ex.Message);
            }
            // Reached only after an exception has been logged.
            return null;
        }
    }
}
