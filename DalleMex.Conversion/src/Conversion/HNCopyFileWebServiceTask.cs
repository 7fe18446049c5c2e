using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Collections.Specialized;
using log4net;
using DalleMex.Common.Transformation;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Conversion.copyservice;

namespace DalleMex.Conversion
{
	/// <summary>
	/// Copies inputFile into a document library at the URL outputFile through the Copy web service
	/// (webServiceUrl, else the configured default), as username/password/domain or the process
	/// account.
	/// </summary>
	public class HNCopyFileWebServiceTask : HNTask
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public HNCopyFileWebServiceTask(CfgTask cfgTask) : base(cfgTask)
		{
		}

		protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties)
		{
			string inputFile = properties["inputFile"];
			string outputFile = properties["outputFile"];
			if (string.IsNullOrEmpty(inputFile)) throw new Exception("No input file specified");
			if (string.IsNullOrEmpty(outputFile)) throw new Exception("No output file specified");

			log.DebugFormat("Uploading '{0}' to '{1}'", inputFile, outputFile);
			using (Copy copy = new Copy())
			{
				if (!string.IsNullOrEmpty(properties["webServiceUrl"])) copy.Url = properties["webServiceUrl"];
				copy.Credentials = CreateCredentials(properties);
				CopyResult[] results;
				FieldInformation title = new FieldInformation();
				title.DisplayName = title.InternalName = "Title";
				title.Value = Path.GetFileNameWithoutExtension(outputFile);
				copy.CopyIntoItems(inputFile, new string[] { outputFile }, new FieldInformation[] { title }, File.ReadAllBytes(inputFile), out results);
				if (results == null || results.Length == 0 || results[0].ErrorCode != CopyErrorCode.Success)
				{
					throw new Exception(string.Format("Failed to copy file '{0}' to '{1}' [{2}]", inputFile, outputFile, results != null && results.Length > 0 ? results[0].ErrorMessage : ""));
				}
			}
		}

		/// <summary>The user of the properties username, password and domain, or the process account.</summary>
		internal static ICredentials CreateCredentials(NameValueCollection properties)
		{
			if (string.IsNullOrEmpty(properties["username"])) return CredentialCache.DefaultNetworkCredentials;
			return new NetworkCredential(properties["username"], properties["password"], properties["domain"] ?? "");
		}
	}
}
