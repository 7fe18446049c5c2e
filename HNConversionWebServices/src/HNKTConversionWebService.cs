/*
 * Exposes a SOAP web service that accepts documents for conversion, puts them in a queue and later
 * returns the zipped results. Most web methods take a shared HNQueue from application state: on
 * first use they create it from the WorkFolder setting, and on later calls they call Check on the
 * existing one. ConvertBinary and ConvertSoap pass each request through convert, which writes the
 * request description and the source bytes into a per-token subfolder and then adds the token to
 * the queue. ConvertSoap also accepts a Requests batch, which becomes a MultiRequests entry
 * listing its child requests. Clients poll Track with the token, download a zip with GetConversion
 * once the request is completed or failed, and can cancel or remove it; failures are logged and
 * reported as an Error element, false or null instead of a SOAP fault.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Reflection;
using System.IO;
using System.Configuration;
using System.Text;
using System.Xml;

using DalleMex.Common.Utilities;
using DalleMex.Common.Transformation;
using DalleMex.Common;
using DalleMex.Transformation;
using DalleMex.Conversion.WebServices.Utilities;
using DalleMex.Conversion.Pdf;

/// <summary>Summary description for RendaLor</summary>
[WebService(Namespace = "http://www.lorriria.com/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class HNKTConversionWebService : System.Web.Services.WebService
{
	public HNKTConversionWebService() { }

	#region Web Services WebMethods
	/// <summary>
	/// Does nothing; a successful call only shows that the service answers.
	/// </summary>
	[WebMethod]
	public void Ping() {}

	[System.Web.Services.WebMethod]
	public string SupportedFormats(string fileExtension)
	{
		// The try block only returns an empty string, so the method yields an empty string for
		// every extension.
		try
		{
			return "";
		}
		catch (Exception ex)
		{
			serviceLog.ErrorFormat("Determine supported formats of file extension '{0}' failed: {1}.", fileExtension, ex.Message);
		}
		return "";
	}
	#endregion

	#region Tracking
	[WebMethod]
	public XmlDocument Track(string requestId)
	{
		XmlDocument xml = new XmlDocument();
		// The token is inserted into the XML text without escaping, so a requestId containing a
		// quote or angle bracket makes LoadXml throw here, before the try block, instead of
		// producing an Error element.
		xml.LoadXml(String.Format("<?xml version='1.0' encoding='utf-8' ?><Request Token='{0}' Status='' />", requestId));
		try
		{
			serviceLog.InfoFormat("Tracking '{0}'", requestId);

			string workFolder = ConfigurationManager.AppSettings["WorkFolder"];
			if (String.IsNullOrEmpty(workFolder))
				throw new Exception("'WorkFolder' not specified");

			// From here
			HNQueue queue = (HNQueue)this.Application["Queue"];
			if (queue == null)
			{
				queue = new HNQueue(workFolder);
				try
				{
					Application.Set("Queue", queue);
				}
				catch { }
			}
			else
			{
				queue.Check();
			}
			// Till here

			HNQueue.RequestInfo request = queue.GetRequestStatus(requestId);
			// An unknown token becomes an exception, so the caller receives the Request element
			// with an empty Status and an Error child.
			if (request == null)
				throw new Exception(String.Format("Request '{0}' not found", requestId));

			//// Process request
			if (request.RequestType == "MultiRequests")
				xml.LoadXml(String.Format("<?xml version='1.0' encoding='utf-8' ?><Requests Token='{0}' Status='' />", requestId));

			xml.DocumentElement.Attributes["Status"].Value = request.Status;
			// The stored inner XML replaces the element's content; for a batch this is the
			// per-request list that ConvertSoap saved with ChangeRequestInnerXml.
			xml.DocumentElement.InnerXml = request.InnerXml;

			serviceLog.WarnFormat("Status = '{0}' [{1}]", request.Status, xml.OuterXml);
			return xml;
		}
		catch (Exception ex)
		{
			serviceLog.ErrorFormat("Tracking '{0}' failed: {1}.", requestId, ex.Message);
			// The ampersand is replaced first so the entities added by the later replacements are
			// not escaped twice. For example, the message a<b&c becomes a&lt;b&amp;c.
			xml.DocumentElement.InnerXml += String.Format("<Error>{0}</Error>",
				ex.Message.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;"));
		}
		return xml;
	}
	#endregion

	#region Conversion start and stop
	/// <summary>
	/// Sets request.FilePath to workFolder plus the request's FileName and serializes the request
	/// into workFolder. It then writes the source bytes to FilePath and queues the token with the
	/// mapped priority. Callers pass the request's own token folder as workFolder, while the
	/// containment check uses the configured WorkFolder root.
	/// </summary>
	private void convert(HNRequest request, byte[] fileContent, string workFolder, HNQueue queue, int priority)
	{
		serviceLog.InfoFormat("Start converting '{0}'.", request.Token);

		request.FilePath = Path.Combine(workFolder, request.FileName);
		// Rejects file names such as ..\..\x that resolve outside the configured work folder; the
		// check runs before anything is written.
		if (!isInside(ConfigurationManager.AppSettings["WorkFolder"], request.FilePath))
			throw new Exception(String.Format("File path '{0}' is outside the work folder", request.FilePath));
		request.Serialize(workFolder);
		// The file is written before AddRequest, so the source file already exists on disk when
		// the queue receives the token. FileMode.Create overwrites a file left there by an earlier
		// request.
		using (FileStream fs = new FileStream(request.FilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
		{
			fs.Write(fileContent, 0, fileContent.Length);
		}

		HNRequestPriority requestPriority = HNRequestPriority.Medium;
		// Only 3 maps to High and 2 to Medium; every other value, including 0, 1, negative numbers
		// and anything above 3, maps to Low. The initial Medium is therefore always replaced.
		switch (priority)
		{
			case 3: requestPriority = HNRequestPriority.High; break;
			case 2: requestPriority = HNRequestPriority.Medium; break;
			default: requestPriority = HNRequestPriority.Low; break;
		}
		queue.AddRequest(request.Token, request.RequestType, requestPriority);
	}

	/// <summary>
	/// Returns true when path, after full resolution, lies below folder. A separator is appended to
	/// the base so that a sibling such as C:\work2\a does not match C:\work. The comparison ignores
	/// case.
	/// </summary>
	private static bool isInside(string folder, string path)
	{
		string baseFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		return Path.GetFullPath(path).StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
	}

	[System.Web.Services.WebMethod]
	public XmlDocument ConvertBinary(Byte[] fileContent, XmlDocument requestXml, int priority)
	{
		XmlDocument result = new XmlDocument();
		// This response template has the attributes Bill, Token and TrackerUrl. On success all
		// three are filled in; on failure only Bill is set, and an Error element is added.
		result.LoadXml(
			"<?xml version='1.0' encoding='utf-8' ?>" +
			"<Request Bill='' Token='' TrackerUrl='' />");

		try
		{
			serviceLog.Info("Starting conversion");

			string workFolder = ConfigurationManager.AppSettings["WorkFolder"];
			if (String.IsNullOrEmpty(workFolder))
				throw new Exception("'WorkFolder' not specified");

			// From here
			HNQueue queue = (HNQueue)this.Application["Queue"];
			if (queue == null)
			{
				queue = new HNQueue(workFolder);
				try
				{
					Application.Set("Queue", queue);
				}
				catch { }
			}
			else
			{
				queue.Check();
			}
			// Till here

			//// Setup request
			HNRequest request = HNRequest.DeserializeFromXml(requestXml);
			string requestFolder = Path.Combine(workFolder, request.Token);
			string trackerUrl = Context.Request.Url.AbsoluteUri; ;
			trackerUrl = trackerUrl.Substring(0, trackerUrl.LastIndexOf(".asmx") + 5);

			// The request's own folder, WorkFolder plus the token, is passed on, so each request
			// keeps its serialized description and its source file apart from other requests.
			convert(request, fileContent, requestFolder, queue, priority);

			//// Compose response
			result.DocumentElement.Attributes["Bill"].Value = "accepted";
			result.DocumentElement.Attributes["Token"].Value = request.Token;
			result.DocumentElement.Attributes["TrackerUrl"].Value = String.Format("{0}/Track?requestId={1}", trackerUrl, request.Token); ;
		}
		catch (Exception ex)
		{
			// The request XML is logged alongside the message, so a refused call can be traced
			// back to its input.
			serviceLog.ErrorFormat("Start conversion failed: {0} [{1}]", ex.Message, requestXml);

			result.DocumentElement.Attributes["Bill"].Value = "refused";
			result.DocumentElement.InnerXml += String.Format("<Error>{0}</Error>",
				ex.Message.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;"));
		}
		return result;
	}

	[WebMethod]
	public XmlDocument ConvertSoap(XmlDocument xml, int priority)
	{
		XmlDocument result = new XmlDocument();
		result.LoadXml(
			"<?xml version='1.0' encoding='utf-8' ?>" +
			"<Request Token='' Bill='' TrackerUrl='' />");

		try
		{
			serviceLog.Info("Starting conversion");
			serviceLog.DebugFormat("xml:{0}{1}", Environment.NewLine, xml.OuterXml);
			serviceLog.DebugFormat("priority: {0}", priority);

			string workFolder = ConfigurationManager.AppSettings["WorkFolder"];
			if (String.IsNullOrEmpty(workFolder))
				throw new Exception("'WorkFolder' not specified");

			// From here
			HNQueue queue = (HNQueue)this.Application["Queue"];
			if (queue == null)
			{
				queue = new HNQueue(workFolder);
				try
				{
					Application.Set("Queue", queue);
				}
				catch { }
			}
			else
			{
				queue.Check();
			}
			// Till here

			////// Setup variables
			string requestFolder;

			string trackerUrl = Context.Request.Url.AbsoluteUri; ;
			trackerUrl = trackerUrl.Substring(0, trackerUrl.LastIndexOf(".asmx") + 5);
			HNRequest request = null;

			// A root element named Requests marks a batch; any other root is handled as a single
			// request whose source file is read from /Request/Document/SourceFile.
			if (xml.DocumentElement.Name == "Requests")
			{
				result.LoadXml(
					"<?xml version='1.0' encoding='utf-8' ?>" +
					"<Requests Bill='' Token='' TrackerUrl='' />");

				// When no Token attribute is given, a new GUID in "n" format becomes the batch
				// token, which is 32 hex digits without hyphens.
				string requestToken = (xml.DocumentElement.Attributes["Token"] != null) ?
					xml.DocumentElement.Attributes["Token"].Value :
					Guid.NewGuid().ToString("n");
				// Checks that the batch folder derived from the token lies inside the work folder
				// before any child request is processed.
				if (!isInside(workFolder, Path.Combine(workFolder, requestToken, "hnMultiRequests.xml")))
					throw new Exception(String.Format("Request '{0}' is outside the work folder", requestToken));

				//// Are errors conintuous or halted
				bool continueOnError = xml.DocumentElement.Attributes["OnError"] == null ||
					xml.DocumentElement.Attributes["OnError"].Value == "continue";

				//// Iterate conversion requests
				XmlNode defaultNode = xml.SelectSingleNode("/Requests/Default");
				XmlNodeList requestNodes = xml.SelectNodes("/Requests/Request");
				StringBuilder requestXml = new StringBuilder();

				for (int i = 0, l = requestNodes.Count; i < l; i++)
				{
					// Remembers where this child's markup begins, so a failure can remove the
					// partly appended element and write a refused entry in its place.
					int start = requestXml.Length;
					request = null; //// Needed for exception error messages
					try
					{
						request = HNRequest.DeserializeFromXml(requestNodes[i], defaultNode);
						switch (request.RequestType)
						{
							case "CompoundPdf":
								HNFormat format = HNFormat.PdfFormat;
								// A CompoundPdf request always ends up with the PDF format, which
								// is added when no format is listed or none has its name.
								if (request.Formats.Count == 0 || request.Formats[format.Name] == null)
								{
									request.Formats.Add(format);
								}
								break;
						}

						requestXml.AppendFormat("<Request Token='{0}' Type='{1}'", request.Token, request.RequestType);
						requestFolder = Path.Combine(workFolder, request.Token);
						XmlNode fileNode = requestNodes[i].SelectSingleNode("Document/SourceFile");
						// The child's source file is carried as base64 text in
						// Document/SourceFile; a missing node or invalid base64 throws and the
						// child counts as failed.
						byte[] fileContent = Convert.FromBase64String(fileNode.InnerText);

						convert(request, fileContent, requestFolder, queue, priority);

						requestXml.Append(" Bill='accepted' Status='pending' Ticks=''");
						switch (request.RequestType)
						{//// When composite pdf get file list from xml for the proxy to return xmls before conversion is completed
							case "CompoundPdf":
								// Reads the file just written to request.FilePath to list its
								// input files. This lets the response show each file as pending
								// before the conversion runs; indexes start at 1.
								HNCompoundPdfXml compoundPdfXml = HNCompoundPdfXml.Deserialize(request.FilePath, null, null);

								requestXml.Append(">");
								requestXml.Append("<Files>");
								for (int j = 0, m = compoundPdfXml.InputFiles.Count; j < m; j++)
								{
									requestXml.AppendFormat("<File Name='{0}' Index='{1}' status='pending' />",
										compoundPdfXml.InputFiles[j].
											Replace("&", "&amp;").
											Replace("\"", "&quot;").
											Replace("'", "&apos;").
											Replace("<", "&lt;").
											Replace(">", "&gt;"), j + 1);
								}
								requestXml.Append("</Files>");
								requestXml.Append("</Request>");
								break;
							default:
								requestXml.Append(" />");
								break;
						}
					}
					catch (Exception ex)
					{
						// When deserialization itself failed, request is still null and nothing is
						// written for that child, so it does not appear in the batch response.
						if (request != null)
						{
							requestXml.Length = start;
							requestXml.AppendFormat("<Request Token='{0}' Type='{1}' Bill='refused' Status='Failed'>{2}</Request>", request.Token, request.RequestType,
								ex.Message.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;"));
						}

						// When stopping on error, the outer catch returns only a refused element
						// with an Error child. Children already passed to convert remain in the
						// queue, because result's content is only assigned after the loop.
						if (!continueOnError)
							throw new Exception("Failed to enqueue request.");
					}
				}

				// The accumulated child elements become the batch response's content, and the same
				// content is saved to the file and stored in the queue.
				result.DocumentElement.InnerXml = requestXml.ToString();

				requestFolder = Path.Combine(workFolder, requestToken);

				//// Compose multirequest and its response
				request = new HNRequest(requestToken);
				result.DocumentElement.Attributes["Token"].Value = request.Token;
				result.DocumentElement.Attributes["Bill"].Value = "accepted";
				result.DocumentElement.Attributes["TrackerUrl"].Value = String.Format("{0}/Track?requestId={1}", trackerUrl, request.Token);

				request.RequestType = "MultiRequests";
				request.FilePath = Path.Combine(requestFolder, "hnMultiRequests.xml");
				request.Serialize(requestFolder);

				// The complete response document is saved as hnMultiRequests.xml in the batch
				// folder before the batch is queued.
				using (FileStream fs = new FileStream(request.FilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
				{
					result.Save(fs);
				}
				// The batch is queued with the Multi priority instead of the caller's priority.
				// Its inner XML is stored after it is added, and Track returns that stored
				// content.
				queue.AddRequest(request.Token, request.RequestType, HNRequestPriority.Multi);
				queue.ChangeRequestInnerXml(request.Token, result.DocumentElement.InnerXml);
			}
			//// Compose individual request
			else
			{
				//// Setup request
				request = null;
				// The single-request case deserializes from the whole document.
				request = HNRequest.DeserializeFromXml(xml);

				result.DocumentElement.Attributes["Token"].Value = request.Token;
				requestFolder = Path.Combine(workFolder, request.Token);

				XmlNode fileNode = xml.SelectSingleNode("/Request/Document/SourceFile");
				byte[] fileContent = Convert.FromBase64String(fileNode.InnerText);
				convert(request, fileContent, requestFolder, queue, priority);

				result.DocumentElement.Attributes["Bill"].Value = "accepted";
				result.DocumentElement.Attributes["TrackerUrl"].Value = String.Format("{0}/Track?requestId={1}", trackerUrl, request.Token);
			}
		}
		catch (Exception ex)
		{
			serviceLog.ErrorFormat("Start conversion failed: {0}{1}{2}", ex.Message, Environment.NewLine, xml);

			result.DocumentElement.Attributes["Bill"].Value = "refused";
			result.DocumentElement.InnerXml += String.Format("<Error>{0}</Error>",
				ex.Message.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;"));
		}
		return result;
	}

	/// <summary>
	/// //// Download converted file.
	/// </summary>
	/// <param name="requestId"></param>
	/// <returns></returns>
	/// <remarks>
	/// //// Downloads converted file to client.
	/// </remarks>
	[System.Web.Services.WebMethod]
	public byte[] GetConversion(string requestId)
	{
		// Declared outside the try block so the finally block can delete the zip even when a later
		// step fails.
		string zipFilePath = null;

		//// Get result
		try
		{
			serviceLog.InfoFormat("Getting '{0}'", requestId);

			string workFolder = ConfigurationManager.AppSettings["WorkFolder"];
			if (String.IsNullOrEmpty(workFolder))
				throw new Exception("'WorkFolder' not specified");

			// From here
			HNQueue queue = (HNQueue)this.Application["Queue"];
			if (queue == null)
			{
				queue = new HNQueue(workFolder);
				try
				{
					Application.Set("Queue", queue);
				}
				catch { }
			}
			else
			{
				queue.Check();
			}
			// Till here

			//// Check status
			HNQueue.RequestInfo request = queue.GetRequestStatus(requestId);
			if (request == null)
				throw new Exception(String.Format("Request '{0}' not found", requestId));
			// While the request is neither Completed nor Failed, the method returns null without
			// building a zip; a Failed request is zipped like a completed one.
			if ((request.Status != HNQueueStatus.Completed) && (request.Status != HNQueueStatus.Failed))
			{
				serviceLog.WarnFormat("queueRequestInfo.Status = '{0}' [{1}]", request.Status, request.InnerXml);
				return null;
			}

			if (request.Status == HNQueueStatus.Completed)
			{
				//// Produce pubtoc
				HNRequest hnrequest = null;
				// The request folder is WorkFolder plus requestId; only a completed MultiRequests
				// batch gets the pubtoc step below.
				hnrequest = HNRequest.Deserialize(Path.Combine(workFolder, requestId));
				if (hnrequest.RequestType == "MultiRequests")
				{
					try
					{
						// These rules are applied to each assembled publication. The tokens
						// %@attachmentname% and %@topicnumber% are left for HNAssembler to fill
						// in.
						HNConstructionRules rules = new HNConstructionRules();
						rules.NativeStartfileFromStartfile = "%@attachmentname%";
						rules.NativeResourceFromStartfile = "files/%@attachmentname%";
						rules.NativeStartfileFromResource = "../%@attachmentname%";
						rules.NativeResourceFromResource = "%@attachmentname%";
						rules.HypertextResource = "../files/%@attachmentname%";
						rules.HypertextLinkInternal = "../%@topicnumber%/topic.htm";
						HNAssembler assembler = null;
						string pubtocXsltFilePath = Server.MapPath("styles/pubtoc.xsl");
						if (!File.Exists(pubtocXsltFilePath))
							pubtocXsltFilePath = null;

						// Each subfolder of the batch folder is treated as one child request: it
						// is deserialized, assembled, and its publication XML is written to
						// pubtoc.xml in that child's folder.
						string[] directories = Directory.GetDirectories(Path.Combine(workFolder, requestId));
						for (int i = 0; i < directories.Length; i++)
						{
							hnrequest = HNRequest.Deserialize(directories[i]);
							hnrequest.FilePath = Path.Combine(directories[i], hnrequest.FileName);
							assembler = new HNAssembler(hnrequest);
							assembler.Assemble();
							assembler.Publication.ApplySettings(rules, true);
							string toctopicXml = assembler.Publication.ToXml(true);
							// When styles/pubtoc.xsl exists, it is copied next to the output and a
							// stylesheet processing instruction is inserted before the Publication
							// element.
							if (!String.IsNullOrEmpty(pubtocXsltFilePath))
							{
								File.Copy(pubtocXsltFilePath, Path.Combine(hnrequest.FolderPath, "pubtoc.xsl"));
								toctopicXml = toctopicXml.Replace("<Publication ", "<?xml-stylesheet type='text/xsl' href='pubtoc.xsl'?>\n<Publication ");
							}
							using (StreamWriter writer = new StreamWriter(new FileStream(Path.Combine(hnrequest.FolderPath, "pubtoc.xml"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)))
							{
								writer.Write(toctopicXml);
							}
						}
					}
					catch (Exception) { }
				}
			}

			//// Create zip file and return it to service consumer
			//// Create zip file
			string zipFolder = ConfigurationManager.AppSettings["ZipFolder"];
			// The ZipFolder setting defaults to "zip". A relative value is mapped under the web
			// application's root, and the folder is created if it is missing.
			if (String.IsNullOrEmpty(zipFolder))
				zipFolder = "zip";
			if (!Path.IsPathRooted(zipFolder))
				zipFolder = Server.MapPath(zipFolder);
			if (!Directory.Exists(zipFolder))
				Directory.CreateDirectory(zipFolder);

			//// Create zip file from folder content
			string sourceFolder = Path.Combine(queue.QueueFolder, requestId);
			zipFilePath = Path.Combine(zipFolder, String.Format("{0}.zip", requestId));

			ZipUtilities.Zip(sourceFolder, zipFilePath, true);
			// A missing zip is only logged; the FileStream below then throws, and the catch block
			// makes the method return null.
			if (!File.Exists(zipFilePath))
			{
				serviceLog.WarnFormat("File '{0}' does not exists", zipFilePath);
			}

			//// Compose response

			byte[] content = null;
			using (FileStream fs = new FileStream(zipFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
			{
				// The whole zip is read into memory in a single Read call; the length is cast to
				// int, which limits the size of the returned zip.
				int length = (int)fs.Length;
				content = new byte[length];
				fs.Read(content, 0, length);
			}
			return content;
		}
		catch (Exception ex)
		{
			serviceLog.ErrorFormat("Getting conversion '{0}' failed: {1}.", requestId, ex.Message);
		}
		finally
		{
			//// Delete zip file if configuration value is not equal to "no" or is not specified
			try
			{
				// The zip is deleted after the bytes have been read, unless AutoDelete equals "no"
				// in any letter case. An absent setting also leads to deletion.
				string autoDelete = ConfigurationManager.AppSettings["AutoDelete"];
				bool autoDeleteYes = !String.Equals(autoDelete, "no", StringComparison.CurrentCultureIgnoreCase);

				if (autoDeleteYes && !String.IsNullOrEmpty(zipFilePath) && File.Exists(zipFilePath))
					File.Delete(zipFilePath);
			}
			catch { }
		}
		return null;
	}

	[WebMethod]
	public bool TransferFile(string filePath, Byte[] buffer)
	{
		bool dirCreated = false;
		string dirPath = null;
		string targetPath = null;
		try
		{
			serviceLog.InfoFormat("TransferFile '{0}'", filePath);

			string workFolder = ConfigurationManager.AppSettings["WorkFolder"];
			if (String.IsNullOrEmpty(workFolder))
				throw new Exception("'WorkFolder' not specified");

			// Resolves filePath against the work folder and rejects results outside it, the same
			// rule that isInside applies.
			string baseFolder = Path.GetFullPath(workFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(Path.Combine(baseFolder, filePath));
			if (!fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
				throw new Exception(String.Format("File path '{0}' is outside the work folder", filePath));
			targetPath = fullPath;

			dirPath = Path.GetDirectoryName(targetPath);
			if (!Directory.Exists(dirPath))
			{
				Directory.CreateDirectory(dirPath);
				// Records that this call created the directory, so the cleanup on failure removes
				// only a directory it made itself.
				dirCreated = true;
			}

			// FileMode.Create replaces an existing file of the same name.
			using (FileStream fs = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.Read))
			{
				fs.Write(buffer, 0, buffer.Length);
			}
			return true;
		}
		catch (Exception ex)
		{
			// On failure, the partly written target is deleted. The directory is deleted
			// recursively only if this call created it, and errors during cleanup are ignored.
			try
			{
				if (!String.IsNullOrEmpty(targetPath) && File.Exists(targetPath))
					File.Delete(targetPath);
			}
			catch { }
			try
			{
				if (dirCreated && !String.IsNullOrEmpty(dirPath) && Directory.Exists(dirPath))
					Directory.Delete(dirPath, true);
			}
			catch { }

			serviceLog.ErrorFormat("Transferring file '{0}' failed: {1}.", filePath, ex.Message);
		}
		return false;
	}

	[WebMethod]
	public bool CancelConversion(string requestId)
	{
		try
		{
			serviceLog.InfoFormat("Cancelling '{0}'", requestId);
			string workFolder = ConfigurationManager.AppSettings["WorkFolder"];
			if (String.IsNullOrEmpty(workFolder))
				throw new Exception("'WorkFolder' not specified");

			//// From here
			HNQueue queue = (HNQueue)this.Application["Queue"];
			if (queue == null)
			{
				queue = new HNQueue(workFolder);
				try
				{
					Application.Set("Queue", queue);
				}
				catch { }
			}
			else
			{
				queue.Check();
			}
			//// Till here

			queue.ChangeRequestStatus(requestId, "cancel");

			return true;
		}
		catch (Exception ex)
		{
			serviceLog.ErrorFormat("Removing conversion '{0}' failed: {1}.", requestId, ex.Message);
		}
		return false;
	}

	/// <summary>
	/// Removes conversion from the queue.
	/// </summary>
	/// <param name="requestId"></param>
	/// <returns></returns>
	[WebMethod]
	public bool RemoveConversion(string requestId)
	{
		try
		{
			serviceLog.InfoFormat("Removing '{0}'", requestId);

			string workFolder = ConfigurationManager.AppSettings["WorkFolder"];
			if (String.IsNullOrEmpty(workFolder))
				throw new Exception("'WorkFolder' not specified");

			//// From here
			HNQueue queue = (HNQueue)this.Application["Queue"];
			if (queue == null)
			{
				queue = new HNQueue(workFolder);
				try
				{
					Application.Set("Queue", queue);
				}
				catch { }
			}
			else
			{
				queue.Check();
			}
			//// Till here

			if (!isInside(queue.QueueFolder, Path.Combine(queue.QueueFolder, requestId)))
				throw new Exception(String.Format("Request '{0}' is outside the queue folder", requestId));
			// When the folder is deleted, the request is removed from the queue. Otherwise its
			// status is set to Delete and the entry stays in the queue. Both cases return true.
			if (FSUtilities.DeleteFolder(Path.Combine(queue.QueueFolder, requestId)))
			{
				queue.RemoveRequest(requestId);
			}
			else
			{
				queue.ChangeRequestStatus(requestId, HNQueueStatus.Delete);
			}
			return true;
		}
		catch (Exception ex)
		{
			serviceLog.ErrorFormat("Removing '{0}' failed: {1}.", requestId, ex.Message);
		}
		return false;
	}
	#endregion

	#region Web Service variables
	/// <summary>
	/// One logger, named after the declaring type, is shared by all instances of the service.
	/// </summary>
	private static readonly log4net.ILog serviceLog = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

	public static bool IsValidLicense = false;
	#endregion
}
