using System.IO;

namespace DalleMex.Common.Utilities
{
    /// <summary>
    /// File system helpers for the conversion tasks.
    /// </summary>
    public partial class FSUtilities
    {
        /// <summary>
        /// Copies a file from a local or network path to localFile, replacing it.
        /// </summary>
        public static void GetFileSystemFile(string path, string localFile)
        {
            File.Copy(path, localFile, true);
        }
    }
}
