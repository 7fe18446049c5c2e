using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Reflection;
using log4net;
using DalleMex.Common.Transformation;
using DalleMex.Common.Configuration.Conversions;

namespace DalleMex.Conversion
{
	/// <summary>
	/// Runs a configured program on the request: executableFile with parameters, in which
	/// {inputFile} and {outputFile} are replaced. It must exit with code 0 within the task's
	/// Timeout and, when outputFile is set, leave that file behind.
	/// </summary>
	public class HNCommandLineTask : HNTask
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public HNCommandLineTask(CfgTask cfgTask) : base(cfgTask)
		{
		}

		protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties)
		{
			string executableFile = properties["executableFile"];
			string parameters = properties["parameters"] ?? "";
			string inputFile = properties["inputFile"] ?? "";
			string outputFile = properties["outputFile"] ?? "";

			if (string.IsNullOrEmpty(executableFile)) throw new Exception("No executable file specified");
			parameters = parameters.Replace("{inputFile}", inputFile).Replace("{outputFile}", outputFile);

			ProcessStartInfo startInfo = new ProcessStartInfo(executableFile, parameters);
			startInfo.WorkingDirectory = request.FolderPath;
			startInfo.UseShellExecute = false;
			startInfo.CreateNoWindow = true;

			log.InfoFormat("Starting process [{0} {1}]...", executableFile, parameters);
			using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo))
			{
				if (!process.WaitForExit(configuration.Timeout))
				{
					try { process.Kill(); } catch { }
					throw new Exception(string.Format("Process timed out [{0} {1}]", executableFile, parameters));
				}
				if (process.ExitCode != 0)
				{
					throw new Exception(string.Format("Process failed with exit code {0} [{1} {2}]", process.ExitCode, executableFile, parameters));
				}
			}
			if (outputFile.Length > 0 && !File.Exists(outputFile))
			{
				throw new Exception(string.Format("Process failed [{0} {1}] [No output file '{2}' generated]", executableFile, parameters, outputFile));
			}
		}
	}
}
