// Plain stand-in for the SharePoint object model (see SPSite.cs): the setup folder and encoding helpers.
using System;
using System.IO;
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>host: the folder standing for SharePoint's setup folder (the one holding TEMPLATE).</summary>
        public static string SetupPath { get; set; }

        /// <summary>
        /// A folder under the setup folder, given with '\' or '/'. Each part matches an existing folder whatever
        /// its case, as on the Windows file system SharePoint runs on.
        /// </summary>
        public static string GetGenericSetupPath(string strSubdir)
        {
            string path = SetupPath;
            foreach (string part in strSubdir.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string next = Path.Combine(path, part);
                if (!Directory.Exists(next) && Directory.Exists(path))
                    foreach (string folder in Directory.GetDirectories(path))
                        if (string.Equals(Path.GetFileName(folder), part, StringComparison.OrdinalIgnoreCase)) next = folder;
                path = next;
            }
            return path;
        }

        /// <summary>The icon image of a file type: "ic" and the extension of the file name, ".gif".</summary>
        public static string MapToIcon(SPWeb web, string fileName, string progId)
        {
            string extension = Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant();
            return "ic" + (extension == "" ? "gen" : extension) + ".gif";
        }
    }

    public static class SPHttpUtility
    {
        public static string EcmaScriptStringLiteralEncode(string scriptLiteralToEncode)
        {
            return HttpUtility.JavaScriptStringEncode(scriptLiteralToEncode);
        }

        public static string HtmlEncode(string s)
        {
            return HttpUtility.HtmlEncode(s);
        }
    }
}
