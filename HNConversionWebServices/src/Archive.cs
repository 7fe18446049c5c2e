/*
 * Exposes SOAP web methods that queue PDF archive jobs, report their status and delete them.
 * Convert creates a new request folder under the WorkFolder app setting, writes the archive input
 * and the request description into it, and then adds the token to an HNQueue. Track reads that
 * queue's status for a token. RemoveArchiveRequest deletes the folder and then the queue entry.
 * Each method creates the queue only if Application state holds none under "Queue", so later calls
 * reuse the stored instance. Exceptions raised inside each method's try block are logged and
 * reported either in the returned XML or as false.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.Services;
using System.Configuration;
using System.Collections.Generic;
using System.Xml;

using DalleMex.Common;
using DalleMex.Common.Transformation;

using DalleMex.Conversion.Pdf;

/// <summary>
/// Summary description for Archive.
/// </summary>
[WebService(Namespace = "http://www.lorriria.com/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class Archive : WebService 
{
	private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

	public static bool IsValidLicense = false;
				
	[WebMethod(CacheDuration = 0)]
	public void Ping()
	{
	}

	[WebMethod]
	public XmlDocument Track(string requestId)
	{
		XmlDocument answer = new XmlDocument();
		// The answer echoes the caller's id in Token and starts with an empty Status. On success
		// its child nodes are replaced by the queue's; on failure an Error element is appended
		// instead.
		answer.LoadXml(String.Format("<?xml version='1.0' encoding='utf-8' ?><Request Token='{0}' Status='' />", requestId));
		try
		{
			string sWorkFolder = ConfigurationManager.AppSettings["WorkFolder"];
			if(String.IsNullOrEmpty(sWorkFolder)) throw new Exception("'WorkFolder' not specified");
			HNQueue queue = (HNQueue)Application["Queue"];
			if(queue == null)
			{
				queue = new HNQueue(sWorkFolder);
				// A failure to store the queue in Application state is ignored, and this call
				// carries on with its own instance.
				try {Application.Set("Queue", queue);} catch {}
			}
			HNQueue.RequestInfo info = queue.GetRequestStatus(requestId);
			if (info == null) throw new Exception(String.Format("Request '{0}' not found", requestId));
			answer.DocumentElement.Attributes["Status"].Value = info.Status;
			answer.DocumentElement.InnerXml = info.InnerXml;
			return answer;
		}
		catch (Exception e)
		{
			log.ErrorFormat("Tracking '{0}' failed: {1}.", requestId, e.Message);
			// Ampersand is escaped first so that the entities added by the later replacements are
			// not escaped twice. For example, the message "a<b & c" becomes "a&lt;b &amp; c"
			// inside Error, while Status stays empty.
			answer.DocumentElement.InnerXml += String.Format("<Error>{0}</Error>", e.Message.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;"));
		}
		return answer;
	}

	[WebMethod]
	public XmlDocument Convert(string inputFile, string author, int priority)
	{
		XmlDocument answer = new XmlDocument();
		answer.LoadXml("<?xml version='1.0' encoding='utf-8' ?><Request Token='' Bill='' TrackerUrl='' />");
		try
		{
			string sWorkFolder = ConfigurationManager.AppSettings["WorkFolder"];
			if(String.IsNullOrEmpty(sWorkFolder)) throw new Exception("'WorkFolder' not specified");
			HNQueue queue = (HNQueue)Application["Queue"];
			if(queue == null)
			{
				queue = new HNQueue(sWorkFolder);
				try {Application.Set("Queue", queue);} catch {}
			}
			// Guid format "n" gives 32 hex digits without hyphens, so each call gets its own
			// folder named _archive_ followed by those digits.
			string sRequestId = String.Format("_archive_{0}", Guid.NewGuid().ToString("n"));
			string sTrackUrl = Context.Request.Url.AbsoluteUri;
			// Cuts the request URL just after the last ".asmx", so ".../Archive.asmx/Convert"
			// becomes ".../Archive.asmx". That base is used for TrackerUrl.
			sTrackUrl = sTrackUrl.Substring(0, sTrackUrl.LastIndexOf(".asmx") + 5);
        
			string sDestination = System.IO.Path.Combine(sWorkFolder, sRequestId);
			if(!System.IO.Directory.Exists(sDestination)) System.IO.Directory.CreateDirectory(sDestination);
			string sInputFile = System.IO.Path.Combine(sDestination, "archive.xml");
			HNArchivePdfXml archivePdf = new HNArchivePdfXml();
			archivePdf.OriginalUrl = Context.Request.Url.OriginalString;
			archivePdf.InputFile = inputFile;
			archivePdf.Serialize(sInputFile);
			HNRequestPriority priorityValue = HNRequestPriority.High;
			// Maps the caller's number to a queue priority: 3 is High, 2 is Medium, and any other
			// value, such as 1, 0 or a negative, is Low.
			switch(priority)
			{
				case 3:
					priorityValue = HNRequestPriority.High;
					break;
				case 2:
					priorityValue = HNRequestPriority.Medium;
					break;
				default:
					priorityValue = HNRequestPriority.Low;
					break;
			}
			HNRequest request = new HNRequest(sRequestId);
			// Token, Bill and TrackerUrl are filled before the request file is written. If a later
			// step throws, the catch changes Bill to refused, but Token and TrackerUrl stay in the
			// answer.
			answer.DocumentElement.Attributes["Token"].Value = request.Token;
			answer.DocumentElement.Attributes["Bill"].Value = "accepted";
			answer.DocumentElement.Attributes["TrackerUrl"].Value = String.Format("{0}/Track?requestId={1}", sTrackUrl, request.Token);
			request.RequestType = "Archive";
			request.Priority = priorityValue;
			request.FilePath = sInputFile;
			request.Formats.Add(HNFormat.PdfFormat);
			request.Document.LastModBy = author;
			// The request description is serialized into the folder before the token is queued, so
			// the token is only queued after both files have been written.
			request.Serialize(sDestination);
			log.InfoFormat("Start archiving '{0}'.", sRequestId);
			queue.AddRequest(request.Token, request.RequestType, priorityValue);
		}
		catch (Exception e)
		{
			log.ErrorFormat("Start archiving failed: {0} [{1}]", e.Message, inputFile);
			answer.DocumentElement.Attributes["Bill"].Value = "refused";
			answer.DocumentElement.InnerXml += String.Format("<Error>{0}</Error>", e.Message.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;"));
		}
		return answer;
	}

	[WebMethod]
	public bool RemoveArchiveRequest(string requestId)
	{
		try
		{
			string sWorkFolder = ConfigurationManager.AppSettings["WorkFolder"];
			if(String.IsNullOrEmpty(sWorkFolder)) throw new Exception("'WorkFolder' not specified");
			HNQueue queue = (HNQueue)Application["Queue"];
			if(queue == null)
			{
				queue = new HNQueue(sWorkFolder);
				try {Application.Set("Queue", queue);} catch {}
			}
			// The folder is deleted first. If that throws, for example because the folder does not
			// exist, the queue entry is kept and false is returned.
			System.IO.Directory.Delete(GetRequestFolder(queue.QueueFolder, requestId), true);
			queue.RemoveRequest(requestId);
			return true;
		}
		catch (Exception e)
		{
			log.ErrorFormat("Removing request '{0}' failed: {1}.", requestId, e.Message);
		}
		return false;
	}

	/// <summary>
	/// Resolves requestId to a full path and throws unless that path lies strictly inside the queue
	/// folder. With base C:\work, "_archive_x" gives C:\work\_archive_x, while "..\other" resolves
	/// to C:\other and is rejected. The trailing separator in the prefix stops C:\work2 from
	/// matching, and an empty requestId resolves to the base itself, which is also rejected. An
	/// empty queue folder falls back to the current directory.
	/// </summary>
	private static string GetRequestFolder(string queueFolder, string requestId)
	{
		string baseFolder = System.IO.Path.GetFullPath(String.IsNullOrEmpty(queueFolder) ? "." : queueFolder);
		string folder = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseFolder, requestId));
		string prefix = baseFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? baseFolder : baseFolder + System.IO.Path.DirectorySeparatorChar;
		if (!folder.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) throw new Exception(String.Format("Invalid request '{0}'", requestId));
		return folder;
	}

}
