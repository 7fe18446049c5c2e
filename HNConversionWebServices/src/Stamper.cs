/*
 * Stamps a file on request as an ASMX web service and reports load figures. StampByUrl writes an
 * input XML and a request into a fresh subfolder of the configured work folder, then adds the
 * request to a queue kept in Application state. It polls that queue once a second until the
 * request is Completed or Failed, and returns the produced PDF as bytes. Its finally block records
 * elapsed time in the shared performance store, removes the request, and deletes the subfolder.
 * Errors are logged or swallowed and end in null or default results.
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

using DalleMex.Conversion;
using DalleMex.Conversion.WebServices.Utilities;

/// <summary>
/// Summary description for Stamper.
/// </summary>
[WebService(Namespace = "http://www.lorriria.com/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class Stamper : WebService 
{
	/// <summary>
	/// Logger named after the declaring type, Stamper.
	/// </summary>
	private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

	public Stamper()
	{
	}
	
	[WebMethod]
	public void Ping()
	{
	}
	
	[WebMethod]
	public XmlDocument PerfomanceStore()
	{
		try
		{
			HNPerfomanceStore perfomanceStore = (HNPerfomanceStore)Application["PerfomanceStore"];
			// If the store is absent from Application state, the cast gives null, this throws, and
			// the catch leads to returning null.
			return perfomanceStore.Xml;
		}
		catch
		{
			
		}
		return null;
	}

	[WebMethod]
	public double PerformanceIndex()
	{
		try
		{
			HNPerfomanceStore perfomanceStore = (HNPerfomanceStore)Application["PerfomanceStore"];
			double avg = perfomanceStore.PerformanceIndex;

			HNQueue queue = (HNQueue)Application["Queue"];
			Int32 requestCount = queue.GetRequestCount(HNQueueStatus.Pending, HNQueueStatus.InProgress);
			// Scales the average by the queue length plus one, e.g. average 2.5 with 3 pending or
			// in-progress requests gives (3+1)*2.5 = 10; an empty queue gives the average itself.
			return (requestCount + 1) * avg;
		}
		catch
		{
		}
		// Reached when the store or queue is missing or any call throws.
		return 1;
	}

	[WebMethod]
	public byte[] StampByUrl(string inputFile, string stamp, int priority)
	{
		HNPerfomanceStore perfomanceStore = null;
		HNQueue queue = null;
		string sRequestId = null;
		string sDestination = null;
		int tick1 = Environment.TickCount;
		try
		{
			string sWorkFolder = ConfigurationManager.AppSettings["WorkFolder"];
			if (String.IsNullOrEmpty(sWorkFolder)) throw new Exception("'WorkFolder' not specified");
			perfomanceStore = (HNPerfomanceStore)Application["PerfomanceStore"];
			queue = (HNQueue)Application["Queue"];
			if (queue == null)
			{
				queue = new HNQueue(sWorkFolder);
				// A failed Set is ignored; the local queue still serves this call.
				try { Application.Set("Queue", queue); }
				catch { }
			}
			// The "n" format gives 32 hex digits with no dashes; the id also names the request's
			// subfolder.
			sRequestId = String.Format("_stamp_{0}", Guid.NewGuid().ToString("n"));
			string sTrackUrl = Context.Request.Url.AbsoluteUri;
			// Cuts the URL just after ".asmx", e.g. ".../Stamper.asmx/StampByUrl" becomes
			// ".../Stamper.asmx".
			sTrackUrl = sTrackUrl.Substring(0, sTrackUrl.LastIndexOf(".asmx") + 5);
			sDestination = System.IO.Path.Combine(sWorkFolder, sRequestId);
			if (!System.IO.Directory.Exists(sDestination)) System.IO.Directory.CreateDirectory(sDestination);
			string sStampInput = System.IO.Path.Combine(sDestination, "stamp.xml");
			HNSingleInputXml hnSingleInputXml = new HNSingleInputXml();
			hnSingleInputXml.OriginalUrl = Context.Request.Url.OriginalString;
			hnSingleInputXml.InputFile = inputFile;
			// stamp.pdf in the same subfolder; read back once the request completes.
			hnSingleInputXml.OutputFile = System.IO.Path.ChangeExtension(sStampInput, ".pdf");
			hnSingleInputXml.Serialize(sStampInput);
			HNRequestPriority priorityValue = HNRequestPriority.High;
			// 3 maps to High and 2 to Medium; every other value, including 1, 0 and negatives,
			// maps to Low.
			switch (priority)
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
			request.RequestType = "StampByUrl";
			request.Priority = priorityValue;
			request.FilePath = sStampInput;
			request.Formats.Add(HNFormat.PdfFormat);
			request.Document.Custom1 = stamp;
			request.Serialize(sDestination);
			log.InfoFormat("Start stamping '{0}'.", sRequestId);
			queue.AddRequest(request.Token, request.RequestType, priorityValue);

			HNQueue.RequestInfo info = queue.GetRequestStatus(sRequestId);
			// A null status means the queue has no record of the id just added.
			if (info == null) throw new Exception(String.Format("Request '{0}' not found", sRequestId));
			int n = 1;
			while (info.Status != HNQueueStatus.Completed && info.Status != HNQueueStatus.Failed)
			{
				log.DebugFormat("Tracking request '{0}' [{1}]", sRequestId, n++);
				System.Threading.Thread.Sleep(1000);
				info = queue.GetRequestStatus(sRequestId);				
			}
			log.DebugFormat("Conversion finished [{0}]", info.Status);
			if (info.Status == HNQueueStatus.Failed) throw new Exception("Conversion failed");
			byte[] binary = null;
			using (System.IO.FileStream fs = new System.IO.FileStream(hnSingleInputXml.OutputFile,
				System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete))
			{
				// The whole file is read into one buffer sized from the stream length.
				int length = (int)fs.Length;
				binary = new byte[length];
				fs.Read(binary, 0, length);
			}
			return binary;
		}
		catch (Exception e)
		{
			// Failures fall through to return null after logging.
			log.ErrorFormat("Stamping failed: {0} [{1}]", e.Message, inputFile);
		}
		finally
		{
			try
			{
				int tick2 = Environment.TickCount; // in milliseconds
				// Elapsed milliseconds are recorded on success and failure alike, once the store
				// was fetched.
				if(perfomanceStore != null) perfomanceStore.AddEntry(tick2 - tick1);
			}
			catch
			{
			}
			try
			{
				if(!String.IsNullOrEmpty(sRequestId) && queue != null) queue.RemoveRequest(sRequestId);
			}
			catch
			{
			}
			try
			{
				string autoDelete = ConfigurationManager.AppSettings["AutoDelete"];
				// Deletion happens unless AutoDelete is "no" in any case; a missing setting also
				// deletes.
				bool del = !(String.Equals(autoDelete, "no", StringComparison.CurrentCultureIgnoreCase));
				if (del && !String.IsNullOrEmpty(sDestination) && System.IO.Directory.Exists(sDestination)) System.IO.Directory.Delete(sDestination, true);
			}
			catch
			{
			}
		}	
		return null;
	}

}
