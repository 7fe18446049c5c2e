/*
 * Merges several EPUB files into one. Each file is unzipped into its own GUID-named folder under
 * the temp folder, and its package (opf) and navigation (ncx) files are parsed. On the first call,
 * Append moves this document's own content into doc001, then moves each appended document's whole
 * folder into the next numbered subfolder. It deletes the moved opf and ncx files and prefixes the
 * parsed entries with the subfolder name before merging them. Save regenerates the opf and ncx and
 * zips the folder.
 */
using System;
using System.IO;
using DalleMex.Common.Utilities;
using System.Reflection;
using log4net;

namespace DalleMex.Conversion.Hypertext.EPub
{
    public class HNEPubDocument
    {
        #region Declarations
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        private string tempFolderPath;
        private string documentFilePath;
        private string zipFolderPath;
        private HNEPubOpf epubOpf;
        private HNEPubNcx epubNcx;

        //It shows how many epub document is joined
        //If the value is 1, it means there is only 1 document
        //Otherwise there are more than 1
        private int documentSize = 1;

        #endregion
        
        public HNEPubDocument(string documentFilePath, string tempFolderPath)
        {
            this.tempFolderPath = tempFolderPath;
            this.documentFilePath = documentFilePath;
            // A fresh GUID folder lets several documents be unzipped under the same temp folder
            // without clashing.
            this.zipFolderPath = Path.Combine(this.tempFolderPath, Guid.NewGuid().ToString("N"));

            Directory.CreateDirectory(this.zipFolderPath);

            //Unzip epub file into zip folder
            ZipUtilities.Unzip(this.documentFilePath, this.zipFolderPath, true);

            epubOpf = new HNEPubOpf(this.zipFolderPath);
            epubNcx = new HNEPubNcx(this.zipFolderPath);
        }
        public void Append(HNEPubDocument epubDocument)
        {
            try
            {
                //Documents in the zip folder path of this instance will be moved into
                //a new folder. That folder name must be like doc0001.
                if (this.documentSize == 1)
                {
                    //Create a new base folder to manage contents in the zip folder
                    string newBaseFolder = Path.Combine(this.tempFolderPath, Guid.NewGuid().ToString("N"));
                    // Content goes through a separate sibling folder because doc001 itself lives
                    // inside the folder being emptied; the filled folder is then moved in whole.
                    Directory.CreateDirectory(newBaseFolder);

                    try
                    {
                        DirectoryInfo zipDirInfo = new DirectoryInfo(this.zipFolderPath);

                        //Move out files, but except mimetype
                        FileInfo[] files = zipDirInfo.GetFiles();
                        for (int i = 0; i < files.Length; i++)
                        {
                            // mimetype and META-INF stay at the root, where the EPUB container
                            // format expects them.
                            if (files[i].Name == "mimetype") continue;
                            files[i].MoveTo(Path.Combine(newBaseFolder, files[i].Name));
                        }

                        //Move out folders, but except META-INF
                        DirectoryInfo[] folders = zipDirInfo.GetDirectories();
                        for (int i = 0; i < folders.Length; i++)
                        {
                            if (folders[i].Name == "META-INF") continue;
                            folders[i].MoveTo(Path.Combine(newBaseFolder, folders[i].Name));
                        }

                        // ToString("000") pads to three digits, so 1 gives "doc001" and 12 gives
                        // "doc012"; from 1000 on the name has four digits.
                        Directory.Move(newBaseFolder, Path.Combine(this.zipFolderPath, "doc" + this.documentSize.ToString("000")));

                        // Old opf and ncx copies are removed at every level, and Save later writes
                        // new ones from the merged in-memory objects.
                        foreach (FileInfo fileInfo in zipDirInfo.GetFiles("*.opf", SearchOption.AllDirectories)) { fileInfo.Delete(); }
                        foreach (FileInfo fileInfo in zipDirInfo.GetFiles("*.ncx", SearchOption.AllDirectories)) { fileInfo.Delete(); }

                        this.epubOpf.ApplyPrefix("doc" + this.documentSize.ToString("000"));
                        this.epubNcx.ApplyPrefix("doc" + this.documentSize.ToString("000"));
                    }
                    finally
                    {
                        // After a successful move this folder no longer exists and nothing
                        // happens; after a failure this removes it along with whatever was already
                        // moved into it.
                        if (Directory.Exists(newBaseFolder))
                            Directory.Delete(newBaseFolder, true);
                    }
                }
                // The counter covers this document plus every appended one, so the new document
                // takes the next number: doc002 on the first call, doc003 on the second.
                this.documentSize++;

                // Must run before the merges below, because it applies the subfolder prefix to the
                // appended document's opf and ncx objects that are then merged.
                epubDocument.moveContent(this.zipFolderPath, "doc" + this.documentSize.ToString("000"));
                
                this.epubOpf.AppendOpf(epubDocument.epubOpf);
                this.epubNcx.AppendNcx(epubDocument.epubNcx);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Failed to append epub [{0}] [{1}]", ex.Message, this.documentSize);
                throw;
            }
        }
        /// <summary>
        /// Moves this document's whole unzip folder to baseFolderPath/subFolderName; afterwards
        /// this instance's zipFolderPath still names the old location, which no longer exists. Its
        /// META-INF is dropped, since only the root one is kept.
        /// </summary>
        private void moveContent(string baseFolderPath, string subFolderName)
        {
            try
            {
                string toDirPath = Path.Combine(baseFolderPath, subFolderName);
                Directory.Move(this.zipFolderPath, toDirPath);
                foreach (string opfFile in Directory.GetFiles(toDirPath, "*.opf", SearchOption.AllDirectories)) { File.Delete(opfFile); }
                foreach (string ncxFile in Directory.GetFiles(toDirPath, "*.ncx", SearchOption.AllDirectories)) { File.Delete(ncxFile); }

                //Remove meta-inf folder
                string metaInfPath = Path.Combine(toDirPath, "META-INF");
                if (Directory.Exists(metaInfPath))
                    Directory.Delete(metaInfPath, true);

                this.epubOpf.ApplyPrefix(subFolderName);
                this.epubNcx.ApplyPrefix(subFolderName);
            }
            catch (Exception ex)
            {
                // Only the message of the original exception is carried over.
                throw new Exception(string.Format("Moving content failed [{0}]", ex.Message));
            }
        }
        /// <summary>
        /// The opf and ncx files are written first so that they are inside the folder when it is
        /// zipped.
        /// </summary>
        public void Save(string filePath)
        {
            //Save opf file
            this.epubOpf.Save();
            this.epubNcx.Save();

            //Zip epub file
            ZipUtilities.ZipEPub(this.zipFolderPath, filePath);
        }
    }
}
