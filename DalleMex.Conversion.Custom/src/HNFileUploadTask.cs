/*
 * Delivers a local file to an output location, either uploading it to a SharePoint server over
 * http or copying it on the file system. The scheme of the output path picks the branch. For
 * SharePoint, credentials come from the task properties, or the process account's default network
 * credentials are used. Errors are logged with both paths and rethrown unchanged.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Specialized;
using DalleMex.Common;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;
using DalleMex.Publisher.SharePoint.Utilities;

namespace DalleMex.Conversion.Custom
{
    public class HNFileUploadTask : HNTask
    {
        public HNFileUploadTask(CfgTask cfgTask) : base(cfgTask) { }

        protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties)
        {
            string inputFile = properties["inputFile"];
            string username = properties["username"];
            string password = properties["password"];
            string domain = properties["domain"];
            // Overwriting is on unless the property is "no" in any letter case, so a missing
            // property means overwrite.
            bool overwrite = !string.Equals(properties["overwrite"], "no", StringComparison.CurrentCultureIgnoreCase);
            string outputFile = properties["outputFile"];
            
            try
            {
                if (!File.Exists(inputFile)) throw new Exception(string.Format("File '{0}' does not exist", inputFile));

                bool isSharePoint = outputFile.StartsWith("http://");

                if (isSharePoint)
                {
                    string webServerName = outputFile.Substring(0, outputFile.IndexOf("/", 8));
                    Tools tools = new Tools(webServerName, "");
                    
                    // The share flags let other handles keep reading, writing or deleting the file
                    // while it is read.
                    using (FileStream fs = new FileStream(inputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        byte[] content = new byte[fs.Length];
                        fs.Read(content, 0, content.Length);

                        if (!string.IsNullOrEmpty(username))
                        {
                            // A null password becomes an empty one.
                            if (string.IsNullOrEmpty(password)) password = "";
                            if (string.IsNullOrEmpty(domain))
                                tools.Credentials = new NetworkCredential(username, password);
                            else
                                tools.Credentials = new NetworkCredential(username, password, domain);
                        }
                        else
                        {
                            tools.Credentials = CredentialCache.DefaultNetworkCredentials;
                        }

                        tools.UploadFile(outputFile, new MemoryStream(content, true), overwrite);
                    }
                }
                else
                {
                    if (!Directory.Exists(Path.GetDirectoryName(outputFile))) Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
                    // With overwrite off, File.Copy throws if the target already exists.
                    File.Copy(inputFile, outputFile, overwrite);
                }

                log.InfoFormat("File '{0}' uploaded to '{1}'", inputFile, outputFile);
            }
            catch (Exception exc)
            {
                log.ErrorFormat("Failed to upload '{0}' to '{1}' [{2}]", inputFile, outputFile, exc.Message);                
                throw;
            }
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
