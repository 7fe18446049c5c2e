/*
 * An ASMX web service that takes compound EPub conversion jobs, lets callers poll their status by
 * token, and deletes a job's folder on request. Each web method reads WorkFolder from app settings
 * and reuses the HNQueue kept in Application["Queue"], creating and storing one on first use.
 * Convert writes compound.xml and the serialized request into a fresh folder under the work
 * folder, then enqueues the request's token. Failures are caught inside each method and come back
 * as an escaped Error element in the response XML, or as false, rather than as a SOAP fault.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using System.Xml;

using log4net;
using System.Web.Services;

using DalleMex.Common;
using DalleMex.Common.Transformation;
using DalleMex.Conversion.Pdf;
using DalleMex.Conversion.Hypertext;

[WebService(Namespace = "http://www.vendor.example/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class CompoundEPub : System.Web.Services.WebService {

    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public static bool IsValidLicense = false;

    /// <summary>
    /// CacheDuration 0 turns off output caching, so every call reaches the server; the empty body
    /// lets a client check that the service answers.
    /// </summary>
    [WebMethod(CacheDuration = 0)]
    public void Ping()
    {
        return;
    }

    [WebMethod]
    public XmlDocument Track(string requestId)
    {
        XmlDocument doc = new XmlDocument();
        // This is the response skeleton; Status stays empty unless the queue knows the token, and
        // any failure below appends an Error child to it.
        doc.LoadXml(string.Format("<?xml version='1.0' encoding='utf-8' ?><Request Token='{0}' Status='' />", requestId));
       
        try
        {
            //get folders
            string workFolder = System.Configuration.ConfigurationManager.AppSettings["WorkFolder"];
            if (string.IsNullOrEmpty(workFolder))
            {
                throw new Exception("'WorkFolder' not specified");
            }

            //get queue
            HNQueue queue = (HNQueue)Application["Queue"];
            // If storing the new queue in application state fails, the error is swallowed and this
            // call still uses its local instance.
            if (queue == null)
            {
                queue = new HNQueue(workFolder);
                try { Application.Set("Queue", queue); }
                catch { }
            }

            HNQueue.RequestInfo info = queue.GetRequestStatus(requestId);
            if (info == null)
            {
                throw new Exception(string.Format("Request '{0}' not found", requestId));
            }

            // On success the stored status and the request's inner XML replace the skeleton's
            // empty content.
            doc.DocumentElement.Attributes["Status"].Value = info.Status;
            doc.DocumentElement.InnerXml = info.InnerXml;
            return doc;
        }
        catch (Exception ex)
        {
            log.ErrorFormat("Tracking '{0}' failed: {1}.", requestId, ex.Message);
            // Ampersand is replaced first, so the entities made by the later replacements are not
            // escaped twice; "a<b & c" becomes "a&lt;b &amp; c".
            doc.DocumentElement.InnerXml += string.Format("<Error>{0}</Error>",
                ex.Message.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;"));
        }
        return doc;
    }

    [WebMethod]
    public XmlDocument Convert(string inputFilesXml,
                               string requestType, string metaDataXml, string outputFile, int priority)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<?xml version='1.0' encoding='utf-8' ?><Request Token='' Bill='' TrackerUrl='' />");
        try
        {

            //get folders
            string workFolder = System.Configuration.ConfigurationManager.AppSettings["WorkFolder"];
            if (string.IsNullOrEmpty(workFolder))
            {
                throw new Exception("'WorkFolder' not specified");
            }

            //get queue
            HNQueue queue = (HNQueue)Application["Queue"];
            if (queue == null)
            {
                queue = new HNQueue(workFolder);
                try { Application.Set("Queue", queue); }
                catch { }
            }

            //prepare request
            string requestName = string.Format("_compoundEPub_{0}", Guid.NewGuid().ToString("n"));
            string trackerUrl = Context.Request.Url.AbsoluteUri;
            // The URL is cut to end at ".asmx", so ".../Svc.asmx/Convert" becomes ".../Svc.asmx";
            // the Track link is built on it below.
            trackerUrl = trackerUrl.Substring(0, trackerUrl.LastIndexOf(".asmx") + 5);
            string requestFolder = System.IO.Path.Combine(workFolder, requestName);
            if (!Directory.Exists(requestFolder))
            {
                Directory.CreateDirectory(requestFolder);
            }

            //save compound xml to request folder
            string inputFile = System.IO.Path.Combine(requestFolder, "compound.xml");
            HNCompoundEPubXml compoundEPubXml = new HNCompoundEPubXml();
            compoundEPubXml.OriginalUrl = Context.Request.Url.OriginalString;
            if (string.IsNullOrEmpty(inputFilesXml))
            {
                throw new Exception("Missing parameter 'inputFilesXml'");
            }

            try
            {
                XmlDocument tempDoc = new XmlDocument();
                // With no resolver, external DTDs and entities in the caller's XML are not
                // fetched.
                tempDoc.XmlResolver = null;
                tempDoc.LoadXml(inputFilesXml);
                // Only the path attributes of file elements directly under a fileList root are
                // collected, in document order.
                XmlNodeList nodeList = tempDoc.SelectNodes("/fileList/file/@path");
                for (int i = 0, iL = nodeList.Count; i < iL; ++i)
                {
                    compoundEPubXml.InputFiles.Add(nodeList[i].Value);
                }
            }
            catch (Exception ex)
            {
                // Parse or XPath errors are rethrown with the parameter name so the client sees
                // which input was rejected.
                throw new Exception(string.Format("Invalid parameter 'inputFilesXml' [{0}]", ex.Message));
            }

            // Well-formed XML with no matching file elements gives an empty list and is refused
            // here.
            if (compoundEPubXml.InputFiles.Count < 1)
            {
                throw new Exception("Invalid parameter 'inputFiles' [No files specified.]");
            }
            if (string.IsNullOrEmpty(outputFile))
            {
                throw new Exception("Missing parameter 'outputFile'");
            }

            compoundEPubXml.OutputFile = outputFile;
            // compound.xml is written before the priority and metadata are handled, so a later
            // failure leaves it in the request folder.
            compoundEPubXml.Serialize(inputFile);

            HNRequestPriority requestPriority = HNRequestPriority.High;
            // Only 3 maps to High and 2 to Medium; 1, 0, negatives and values above 3 all become
            // Low, so the High set above is always overwritten.
            switch (priority)
            {
                case 3:
                    requestPriority = HNRequestPriority.High;
                    break;
                case 2:
                    requestPriority = HNRequestPriority.Medium;
                    break;
                default:
                    requestPriority = HNRequestPriority.Low;
                    break;
            }

            // Token, Bill and TrackerUrl are set before metadata parsing and queuing, and the
            // catch block turns Bill to "refused" if those steps throw.
            HNRequest request = new HNRequest(requestName);
            doc.DocumentElement.Attributes["Token"].Value = request.Token;
            doc.DocumentElement.Attributes["Bill"].Value = "accepted";
            doc.DocumentElement.Attributes["TrackerUrl"].Value = string.Format("{0}/Track?requestId={1}", trackerUrl, request.Token);

            // An empty requestType falls back to "CompoundEPub".
            request.RequestType = string.IsNullOrEmpty(requestType) ? "CompoundEPub" : requestType;
            request.Priority = requestPriority;
            request.FilePath = inputFile;
            request.Formats.Add(HNFormat.EPubFormat);

            if (!string.IsNullOrEmpty(metaDataXml))
            {
                XmlDocument tempDoc = new XmlDocument();
                tempDoc.XmlResolver = null;
                tempDoc.LoadXml(metaDataXml);
                XmlNodeList nodeList = tempDoc.SelectNodes("/MetaData/Entry");
                for (int i = 0, iL = nodeList.Count; i < iL; ++i)
                {
                    XmlNode node = nodeList[i];
                    HNMetaData info = new HNMetaData();
                    // An Entry with no name attribute throws here and refuses the whole request,
                    // while a missing or unparsable seqNum only leaves SeqNum at its default.
                    info.Name = node.Attributes["name"].Value;
                    try { info.SeqNum = Int16.Parse(node.Attributes["seqNum"].Value); }
                    catch { }

                    info.Type = node.Attributes["type"] != null ? node.Attributes["type"].Value : "string";
                    // InnerXml keeps child markup, so HTML or XML values pass through unescaped.
                    info.Value = node.InnerXml; //InnerXml for html and other xml data
                    request.PublicationMetaData.Add(info);
                }
            }

            // The request is written to its folder before the token is queued, so the folder is
            // complete by the time the token is in the queue.
            request.Serialize(requestFolder);

            log.InfoFormat("Start compounding EPub '{0}'.", requestName);
            queue.AddRequest(request.Token, request.RequestType, requestPriority);
        }
        catch (Exception ex)
        {
            log.ErrorFormat("Start compounding EPub failed: {0} [{1}]", ex.Message, outputFile);
            doc.DocumentElement.Attributes["Bill"].Value = "refused";
            doc.DocumentElement.InnerXml += string.Format("<Error>{0}</Error>", 
                ex.Message.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;"));
        }
        return doc;
    }

    [WebMethod]
    public bool RemoveCompoundRequest(string requestId)
    {
        try
        {
            //get folders
            string workFolder = System.Configuration.ConfigurationManager.AppSettings["WorkFolder"];
            if (string.IsNullOrEmpty(workFolder))
            {
                throw new Exception("'WorkFolder' not specified");
            }

            //get queue
            HNQueue queue = (HNQueue)Application["Queue"];
            if (queue == null)
            {
                queue = new HNQueue(workFolder);
                try { Application.Set("Queue", queue); }
                catch { }
            }

            //remove request from queue
            string queueFolder = System.IO.Path.GetFullPath(string.IsNullOrEmpty(queue.QueueFolder) ? "." : queue.QueueFolder);
            // The id is resolved against the queue's folder, or the current directory if it has
            // none, into an absolute path.
            string requestFolder = System.IO.Path.GetFullPath(System.IO.Path.Combine(queueFolder, requestId));
            string queuePrefix = queueFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())
                ? queueFolder
                : queueFolder + System.IO.Path.DirectorySeparatorChar;
            // The resolved path has to sit strictly inside the queue folder: with queue C:\q, the
            // id "..\x" resolves to C:\x and fails the prefix test, and an empty id resolves to
            // the queue folder itself and fails the length test.
            if (!requestFolder.StartsWith(queuePrefix, StringComparison.OrdinalIgnoreCase) || requestFolder.Length <= queuePrefix.Length)
            {
                throw new Exception(string.Format("Invalid request '{0}'", requestId));
            }
            // The folder is removed recursively before the queue entry; if the delete throws, the
            // queue entry stays and false is returned.
            Directory.Delete(requestFolder, true);
            queue.RemoveRequest(requestId);

            return true;
        }
        catch (Exception ex)
        {
            log.ErrorFormat("Removing request '{0}' failed: {1}.", requestId, ex.Message);
        }
        return false;
    }
}
