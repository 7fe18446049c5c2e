/*
 * Runs one report conversion on a worker thread. It reads the request saved in the folder named by
 * the start info and loads that request's report XML. It copies the report title, file URL and
 * type into the request's global metadata, then hands the request to the inherited processTasks
 * pipeline. The outcome is recorded as a process status on the shared start-info object and logged
 * with the elapsed seconds. The wait handle on that object is signalled whether the run succeeds,
 * fails or is aborted.
 */
namespace DalleMex.Conversion.Report
{
    using System;
	using System.Reflection;
    using System.Threading;
	
	using log4net;

    using DalleMex.Common.Configuration.Conversions;
    using DalleMex.Common.Transformation;

	public class HNReportConversion : HNConversion
	{
        private static readonly ILog log = LogManager
            .GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public HNReportConversion(CfgConversion cfgConversion, HNQueue queue)
            : base(cfgConversion, queue)
        {
        }

		/// <summary>
		/// The object parameter fits a thread-start callback and must be an
		/// HNConversionThreadStartInfo; the cast runs before the try block.
		/// </summary>
		override public void Convert(object startInfo)
		{
			HNConversionThreadStartInfo convertThreadInfo = (HNConversionThreadStartInfo) startInfo;
			// Stays null in the log messages if the failure happens before the request is
			// deserialized.
			string requestToken = null;
			
            // TickCount is in milliseconds, so a difference of 2500 is logged as "2.500" seconds.
            int startTick = Environment.TickCount;
            double durationSeconds;
			try
			{
				convertThreadInfo.ProcessStatus = HNProcessStatus.Processing;

				
				string requestFolderPath = convertThreadInfo.RequestFolderPath;
				
				HNRequest request = HNRequest.Deserialize(requestFolderPath);
				requestToken = request.Token;
				
				HNReportXml report = HNReportXml.Load(request.FilePath);
				// Set before processTasks runs, so the values are already in the metadata when the
				// tasks start.
				request.GlobalMetaData.Set("ReportTitle", report.ReportTitle);
                request.GlobalMetaData.Set("ReportFileUrl", report.ReportFileUrl);
                request.GlobalMetaData.Set("ReportType", report.ReportType);

				processTasks(request, convertThreadInfo);

				convertThreadInfo.ProcessStatus = HNProcessStatus.Finished;
				
				durationSeconds = (Environment.TickCount - startTick) / 1000.0;
				log.InfoFormat("Conversion '{0}' of request '{1}' successfully " + 
							"finished after '{2}' seconds", 
							configuration.Name, requestToken, durationSeconds.ToString("f3"));
			}
			catch(ThreadAbortException)
			{
				convertThreadInfo.ProcessStatus = HNProcessStatus.Aborted;
					
				durationSeconds = (Environment.TickCount - startTick) / 1000.0;
				log.InfoFormat("Conversion '{0}' of request '{1}' aborted after '{2}' " + 
							"seconds", configuration.Name, requestToken,
								durationSeconds.ToString("f3"));
			}
			catch(Exception ex)
			{
				convertThreadInfo.ProcessStatus = HNProcessStatus.Failed;
				
				durationSeconds = (Environment.TickCount - startTick) / 1000.0;

                log.InfoFormat("Conversion '{0}' of request '{1}' failed after '{2}' seconds [{3}]", 
                    configuration.Name, requestToken, durationSeconds.ToString("f3"), ex.Message);
			}
			finally
			{
				// Signalled on every path, so a thread waiting on this handle is released even
				// after an abort or a failure.
				convertThreadInfo.ConversionProcessWaitHandle.Set();
			}
		}
	}
}
