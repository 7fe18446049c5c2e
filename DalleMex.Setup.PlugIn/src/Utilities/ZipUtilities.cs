/*
 * Unpacks a zip archive with SharpZipLib into a folder, recreating its directories and files and
 * stamping each with the entry's time. The static Extract creates one instance per archive and
 * turns any failure into a logged false. The instance walks the entries with GetNextEntry and
 * hands each one to an overload of write. State is shared through fields: _zipStream and _entry
 * point at the current entry, so write must run while that entry is current, and counter fields
 * record what was written.
 */
namespace DalleMex.Setup.PlugIn.Utilities
{
    using System;
    using System.IO;

    using ICSharpCode.SharpZipLib.Zip;

    //ZipUtilities
    public class ZipUtilities
    {
        /// <summary>
        /// Running totals of files written, directories created or found, and bytes written, held
        /// per instance and updated by extract and both write overloads.
        /// </summary>
        int _files;
        int _directories;
        int _size;

        readonly string _sourceFile;
        /// <summary>
        /// Set only during extract and reset to null in its finally; write reads the current
        /// entry's bytes from it.
        /// </summary>
        ZipInputStream _zipStream;
        ZipEntry _entry;

        public static bool Extract(string zipFilePath, string destinationPath)
        {
            try
            {
                PlugInLogger.Add("zip_Extract_begin", zipFilePath, destinationPath);

                // A fresh instance per call keeps the counters and stream fields of one extraction
                // apart from any other.
                ZipUtilities z = new ZipUtilities(zipFilePath);
                // Success here means extract returned without throwing; its exceptions carry the
                // wrapped message that is logged below.
                z.extract(destinationPath);

                PlugInLogger.Add("zip_Extract_success", zipFilePath, destinationPath);

                return true;
            }
            catch (System.Exception ex)
            {
                PlugInLogger.Add("zip_Extract_failure_Exception", zipFilePath, destinationPath, ex.Message);
            }

            return false;
        }

        //CONTRUCTORS
        private ZipUtilities(string sourceFile)
        {
            _sourceFile = sourceFile;
        }

        //FUNCTIONS
        private bool extract(string folder)
        {
            bool success = false;

            FileStream fileStream = null;
            BufferedStream bufferedStream = null;
            try
            {
                fileStream = new FileStream(_sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                bufferedStream = new BufferedStream(fileStream, 8192);
                _zipStream = new ZipInputStream(bufferedStream);

                // The root gets a trailing separator so the prefix test below compares whole
                // folder names. With root C:\Out\, a path C:\Output\x.txt does not match, though
                // it would against C:\Out. An empty folder resolves to the current directory.
                string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    root += Path.DirectorySeparatorChar;

                while ((_entry = _zipStream.GetNextEntry()) != null)
                {
                    string name = _entry.Name;
                    // GetFullPath collapses any .. segments in the entry name before the check. An
                    // entry such as ..\x.txt therefore resolves outside root and ends the whole
                    // extraction with an exception, while entries already written stay on disk.
                    string fullPath = Path.GetFullPath(Path.Combine(folder, name));
                    if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                        throw new Exception("Zip entry is outside the destination folder: " + name);
                    if (_entry.IsDirectory)
                    {
                        DirectoryInfo info = new DirectoryInfo(fullPath);
                        // An existing folder is counted but not recreated; either way its time is
                        // then set from the entry.
                        if (!info.Exists)
                            write(info);
                        else
                            _directories++;

                        info.LastWriteTime = _entry.DateTime;
                    }
                    else
                    {
                        // An existing file is deleted first so the archive copy replaces it.
                        if (File.Exists(fullPath))
                            File.Delete(fullPath);

                        FileInfo info = new FileInfo(fullPath);
                        write(info);

                        // Set only after write has closed the file, so no later write to the
                        // stream updates the time again.
                        info.LastWriteTime = _entry.DateTime;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors, including those already wrapped by write, are wrapped again with this
                // method's prefix, and the caught exception is kept as the inner exception.
                throw new Exception("Error in ZipUtilities.Extract ->" + Environment.NewLine + ex.Message, ex);
            }
            finally
            {
                // The zip stream is closed first, then the buffered and file streams beneath it,
                // and the field is cleared so no stream from this call is left in the instance.
                if (_zipStream != null)
                {
                    _zipStream.Close();
                    _zipStream = null;
                }

                if (bufferedStream != null)
                    bufferedStream.Close();
                if (fileStream != null)
                    fileStream.Close();
            }

            return success;
        }

        private void write(DirectoryInfo info)
        {
            try
            {
                info.Create();
                // DirectoryInfo caches its state, so Refresh is needed for Exists to see the
                // directory that Create just made; only then is the folder counted and its time
                // set.
                info.Refresh();
                if (info.Exists)
                {
                    info.LastWriteTime = _entry.DateTime;
                    _directories++;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error in ZipUtilities.Write ->" + Environment.NewLine + ex.Message, ex);
            }
        }

        private void write(FileInfo info)
        {
            FileStream fileStream = null;
            BufferedStream bufferedStream = null;
            try
            {
                // An archive may list a file without an entry for its folder, so the parent
                // directory is created on demand.
                DirectoryInfo folder = info.Directory;
                if (!folder.Exists)
                    folder.Create();

                fileStream = info.Create();
                bufferedStream = new BufferedStream(fileStream, 8192);

                byte[] buf = new byte[2048];

                int totalBytes = 0;

                int localBytes;
                // Read returns bytes of the current entry only and 0 at its end, so this loop
                // copies exactly one entry in 2048-byte chunks. totalBytes sums what was copied
                // and is added to _size once the copy finishes.
                while ((localBytes = _zipStream.Read(buf, 0, buf.Length)) > 0)
                {
                    bufferedStream.Write(buf, 0, localBytes);
                    totalBytes += localBytes;
                }

                _files++;
                _size += totalBytes;
            }
            catch (Exception ex)
            {
                throw new Exception("Error in ZipUtilities.Write ->" + Environment.NewLine + ex.Message, ex);
            }
            finally
            {
                // The buffered stream is closed before the file stream so its remaining bytes are
                // flushed into the file first.
                if (bufferedStream != null)
                    bufferedStream.Close();
                if (fileStream != null)
                    fileStream.Close();
            }
        }
    }
}
