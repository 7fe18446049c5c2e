using System;
using System.IO;
using System.Xml;
using System.Threading;
using System.Reflection;
using System.Collections.Specialized;
using log4net;
using DalleMex.Common.Transformation;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Conversion.transformservice;

namespace DalleMex.Conversion
{
	/// <summary>
	/// Hands the request and its file to a KT conversion web service (webServiceUrl, else the
	/// configured default) as a request of its own there: a new token, the type requestType (else
	/// the request's) and the priority requestPriority (high, low, else medium), so that a service
	/// fed by that web service neither takes this request's folder nor hands it on again. Polls it
	/// every sleepTimeout ms (default 5000) until it has finished and writes the returned
	/// conversion to outputFile (default "{token}.zip" in the request folder).
	/// </summary>
	public class HNCopyRequestWebServiceTask : HNTask
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public HNCopyRequestWebServiceTask(CfgTask cfgTask) : base(cfgTask)
		{
		}

		protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties)
		{
			string outputFile = properties["outputFile"];
			if (string.IsNullOrEmpty(outputFile)) outputFile = Path.Combine(request.FolderPath, request.Token + ".zip");
			int sleepTimeout = 5000;
			if (!string.IsNullOrEmpty(properties["sleepTimeout"])) sleepTimeout = int.Parse(properties["sleepTimeout"]);

			using (HNKTConversionWebService service = new HNKTConversionWebService())
			{
				if (!string.IsNullOrEmpty(properties["webServiceUrl"])) service.Url = properties["webServiceUrl"];
				service.Credentials = HNCopyFileWebServiceTask.CreateCredentials(properties);

				XmlDocument requestXml = request.SerializeToXml();
				requestXml.DocumentElement.SetAttribute("Token", Guid.NewGuid().ToString("n"));
				if (!string.IsNullOrEmpty(properties["requestType"])) requestXml.DocumentElement.SetAttribute("RequestType", properties["requestType"]);
				HNRequestPriority priority;
				switch ((properties["requestPriority"] ?? "").ToLower())
				{
					case "high": priority = HNRequestPriority.High; break;
					case "low": priority = HNRequestPriority.Low; break;
					default: priority = HNRequestPriority.Medium; break;
				}

				XmlNode result = service.ConvertBinary(File.ReadAllBytes(request.FilePath), requestXml, priority);
				if (result is XmlDocument) result = ((XmlDocument)result).DocumentElement;
				if (result.Attributes["Bill"].Value != "accepted")
				{
					throw new Exception(string.Format("Request refused by '{0}' [{1}]", service.Url, result.InnerText));
				}
				string token = result.Attributes["Token"].Value;
				log.DebugFormat("Request '{0}' accepted by '{1}'", token, service.Url);

				string status = "";
				while (status != "completed" && status != "failed")
				{
					Thread.Sleep(sleepTimeout);
					XmlNode track = service.Track(token);
					if (track is XmlDocument) track = ((XmlDocument)track).DocumentElement;
					status = track.Attributes["Status"].Value;
				}
				if (status == "failed") throw new Exception(string.Format("Request '{0}' failed at '{1}'", token, service.Url));

				File.WriteAllBytes(outputFile, service.GetConversion(token));
			}
		}
	}
}
