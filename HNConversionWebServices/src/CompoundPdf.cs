/*
 * Exposes SOAP web methods that queue jobs combining several input files into one PDF output,
 * report their status and delete them. Convert checks the file list and the output path, then
 * writes them, together with the watermark paths, to compound.xml inside a new folder under the
 * WorkFolder setting. It serializes an HNRequest carrying any publication metadata beside that
 * file, and only then adds the token to the HNQueue kept in Application state under "Queue". Track
 * and RemoveCompoundRequest read or remove entries in that same queue; removal deletes the request
 * folder first.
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
/// Summary description for CompoundPdf.
/// </summary>
[WebService(Namespace = "http://www.lorriria.com/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class CompoundPdf : WebService 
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
		answer.LoadXml(String.Format("<?xml version='1.0' encoding='utf-8' ?><Request Token='{0}' Status='' />", requestId));
		try
		{
			string sWorkFolder = ConfigurationManager.AppSettings["WorkFolder"];
			if(String.IsNullOrEmpty(sWorkFolder)) throw new Exception("'WorkFolder' not specified");
			HNQueue queue = (HNQueue)Application["Queue"];
			if(queue == null)
			{
				queue = new HNQueue(sWorkFolder);
				// If storing the queue in Application state fails, the failure is ignored and this
				// call uses its own queue.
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
			// Escaping starts with the ampersand so the entities added afterwards stay intact; the
			// escaped message is added as the text of a new Error element.
			answer.DocumentElement.InnerXml += String.Format("<Error>{0}</Error>", e.Message.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;"));
		}
		return answer;
	}

	[WebMethod]
	public XmlDocument Convert(string inputFilesXml, string requestType, string metaDataXml, string watermarkHorizontalFile, 
		string watermarkVerticalFile, string outputFile, int priority)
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
			// The id is _compoundPdf_ plus 32 hex digits, which gives each call a separate work
			// folder.
			string sRequestId = String.Format("_compoundPdf_{0}", Guid.NewGuid().ToString("n"));
			string sTrackUrl = Context.Request.Url.AbsoluteUri;
			// Keeps the URL up to and including the last ".asmx", so a
			// ".../CompoundPdf.asmx/Convert" call yields ".../CompoundPdf.asmx" as the tracker
			// base.
			sTrackUrl = sTrackUrl.Substring(0, sTrackUrl.LastIndexOf(".asmx") + 5);
        
			string sDestination = System.IO.Path.Combine(sWorkFolder, sRequestId);
			if(!System.IO.Directory.Exists(sDestination)) System.IO.Directory.CreateDirectory(sDestination);
			string sInputFile = System.IO.Path.Combine(sDestination, "compound.xml");
			HNCompoundPdfXml compoundPdf = new HNCompoundPdfXml();
			compoundPdf.OriginalUrl = Context.Request.Url.OriginalString;
			if(String.IsNullOrEmpty(inputFilesXml)) throw new Exception("Missing parameter 'inputFilesXml'");
			try 
			{
				XmlDocument inputFilesXmlDoc = new XmlDocument();
				// With no resolver, external DTDs and entities referenced in the caller's XML are
				// not fetched.
				inputFilesXmlDoc.XmlResolver = null;
				inputFilesXmlDoc.LoadXml(inputFilesXml);
				// Only the path attributes of file elements directly under a fileList root are
				// read. A fileList holding two file elements with paths a.pdf and b.pdf adds two
				// entries in document order; any other elements are ignored.
				XmlNodeList filePathNodes = inputFilesXmlDoc.SelectNodes("/fileList/file/@path");
				for(int i = 0, n = filePathNodes.Count; i < n; i++)	compoundPdf.InputFiles.Add(filePathNodes[i].Value);
			} 
			catch (Exception e) 
			{
				// Any parse or XPath error is rethrown with the parameter name, so the outer catch
				// reports it and refuses the request.
				throw new Exception(String.Format("Invalid parameter 'inputFilesXml' [{0}]", e.Message));
			}
			// A well-formed list with no matching path attribute, such as an empty fileList, is
			// refused here.
			if (compoundPdf.InputFiles.Count < 1) throw new Exception("Invalid parameter 'inputFiles' [No files specified.]");
		
			// The watermark paths are stored as given, without checks, so null or empty values are
			// accepted.
			compoundPdf.WatermarkHorizontalFile = watermarkHorizontalFile;
			compoundPdf.WatermarkVerticalFile = watermarkVerticalFile;
			if(String.IsNullOrEmpty(outputFile)) throw new Exception("Missing parameter 'outputFile'");
			compoundPdf.OutputFile = outputFile;
			compoundPdf.Serialize(sInputFile);
			HNRequestPriority priorityValue = HNRequestPriority.High;
			// A priority of 3 maps to High, 2 maps to Medium, and every other number maps to Low.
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
			answer.DocumentElement.Attributes["Token"].Value = request.Token;
			answer.DocumentElement.Attributes["Bill"].Value = "accepted";
			answer.DocumentElement.Attributes["TrackerUrl"].Value = String.Format("{0}/Track?requestId={1}", sTrackUrl, request.Token);
			// An empty requestType falls back to CompoundPdf. The chosen value is both stored in
			// the request and passed to the queue.
			request.RequestType = String.IsNullOrEmpty(requestType) ? "CompoundPdf" : requestType;
			request.Priority = priorityValue;
			request.FilePath = sInputFile;
			request.Formats.Add(HNFormat.PdfFormat);
			// Meta data
			if (!String.IsNullOrEmpty(metaDataXml))
			{
				XmlDocument metaDataXmlDoc = new System.Xml.XmlDocument();
				metaDataXmlDoc.XmlResolver = null;
				metaDataXmlDoc.LoadXml(metaDataXml);
				// Each /MetaData/Entry element becomes one HNMetaData. A missing name attribute
				// throws and refuses the whole request. seqNum is optional: a missing, non-numeric
				// or out-of-range value such as 40000 is silently skipped. The type attribute
				// defaults to string.
				XmlNodeList metaDataNodes = metaDataXmlDoc.SelectNodes("/MetaData/Entry");
				for(int i = 0, n = metaDataNodes.Count; i < n; i++)
				{
					XmlNode metaDataNode = metaDataNodes[i];
					HNMetaData metaDataEntry = new HNMetaData();
					metaDataEntry.Name = metaDataNode.Attributes["name"].Value;
					try { metaDataEntry.SeqNum = Int16.Parse(metaDataNode.Attributes["seqNum"].Value); }
					catch {}
					metaDataEntry.Type = metaDataNode.Attributes["type"] != null ? metaDataNode.Attributes["type"].Value : "string";
					// InnerXml keeps child markup, so an entry that contains a b element stores
					// that element's markup rather than only its text.
					metaDataEntry.Value = metaDataNode.InnerXml;
					request.PublicationMetaData.Add(metaDataEntry);
				}
			}
			// Metadata errors throw before this point, so a refused request is never serialized or
			// queued. The request file is written before the token enters the queue.
			request.Serialize(sDestination);
			log.InfoFormat("Start compounding PDF '{0}'.", sRequestId);
			queue.AddRequest(request.Token, request.RequestType, priorityValue);
		}
		catch (Exception e)
		{
			log.ErrorFormat("Start compounding PDF failed: {0} [{1}]", e.Message, outputFile);
			answer.DocumentElement.Attributes["Bill"].Value = "refused";
			answer.DocumentElement.InnerXml += String.Format("<Error>{0}</Error>", e.Message.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;"));
		}
		return answer;
	}

	[WebMethod]
	public bool RemoveCompoundRequest(string requestId)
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
			// If the folder cannot be deleted, the method returns false before touching the queue
			// entry.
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
	/// Builds the full folder path for requestId and throws unless it lies strictly below the queue
	/// folder. An id such as "..\x" or an empty id is rejected, and an empty queue folder means the
	/// current directory.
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
