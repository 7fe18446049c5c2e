using ICSharpCode.SharpZipLib.Zip;
using log4net;
using System.IO;
using System.Linq;
using System.Text;

namespace DalleMex.Common.Utilities
{
    public class ZipUtilities
    {
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static void Zip(string folder, string zipFile, bool overwrite)
        {
            log.InfoFormat("Zipping '{0}' to '{1}'", folder, zipFile);
            // Selects all File in subdirectories, create a Tree Structure, but do not allow extraction of empty directories 
            FastZip fastZip = new FastZip();
            // The overwrite flag is not used here; CreateZip recurses into subfolders and a null
            // filter includes every file.
            fastZip.CreateZip(zipFile, folder, true, null);
        }

        public static void Unzip(byte[] zipFile, string folder, bool overwrite)
        {
            using (MemoryStream zipStream = new MemoryStream(zipFile))
            {
                Unzip(zipStream, folder, overwrite);
            }
        }

        public static void Unzip(string zipFile, string folder, bool overwrite)
        {
            // The shared-access flags let other handles read, write or delete the file while it is
            // being extracted.
            using (FileStream zipStream = new FileStream(zipFile, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
            {
                Unzip(zipStream, folder, overwrite);
            }
        }

        public static void Unzip(Stream zipStream, string folder, bool overwrite)
        {
            // When false, existing files in the target folder are kept and the matching entries
            // are skipped.
            FastZip.Overwrite overwriteType = overwrite ? FastZip.Overwrite.Always : FastZip.Overwrite.Never;
            // Extract the zip
            FastZip fastZip = new FastZip();
            // The null arguments leave confirmation, file filter and directory filter unset, so
            // every entry is extracted; true restores the archive's folder structure, false leaves
            // the stream open, and the caller's using block disposes it.
            fastZip.ExtractZip(zipStream, folder, overwriteType, null, null, null, true, false);
        }

        // Zips up an ePub
        // Technique via http://idpf.org/epub/30/spec/epub30-ocf.html
        // Via discussions on http://stackoverflow.com/questions/29920870/creating-a-valid-epub-zip-with-c-sharp-zipfile-api
        public static void ZipEPub(string folderPath, string zipFilePath)
        {
            // Create zip file
            using (var zip = ZipFile.Create(zipFilePath))
            {
                // Store entries relative to the folder being zipped
                zip.NameTransform = new ZipNameTransform(folderPath);

                // Gather up list of all the files we want to add
                string[] allFiles = Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories);
                allFiles = allFiles.OrderBy(f => Path.GetFileName(f) == "mimetype" ? 0 : 1).ToArray();

                // Each file is added in its own BeginUpdate/CommitUpdate pair, so entries are
                // written in list order; mimetype is moved to the front of that list so it lands first.
                foreach (var file in allFiles)
                {
                    // Open the zip file
                    zip.BeginUpdate();

                    // Special case - the one file which must be first and not *compressed* is mimetype
                    if (Path.GetFileName(file) == "mimetype")
                    {
                        // Stored keeps the mimetype bytes uncompressed, as e-book readers expect
                        // them raw.
                        zip.Add(file, CompressionMethod.Stored);
                    }
                    else
                    {
                        zip.Add(file);
                    }

                    // Close the zip file
                    zip.CommitUpdate();
                }
            }
        }

        public class ZipStringDataSource : IStaticDataSource
        {
            public ZipStringDataSource(string text)
            {
                this.text = text;
            }

            #region IStaticDataSource Members
            public Stream GetSource()
            {
                // A new stream is built on each call, so the text is encoded to UTF-8 fresh every
                // time.
                return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text));
            }
            #endregion

            private string text;
        }
    }
}
