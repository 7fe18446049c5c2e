/*
 * Runs one compound EPUB request on a worker thread. It reads the request and its job description,
 * records the input files, output file and original URL as global metadata, and hands the request
 * to the configured tasks through processTasks. When the output file lies inside the request
 * folder, it is moved to the folder root, every subfolder is deleted and the job description is
 * rewritten with bare file names. createQueueInfo builds the progress record the tasks update,
 * with one numbered File entry per input and a status per requested format.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;
using log4net;

namespace DalleMex.Conversion.Hypertext
{
	/// <summary>
	///  hnxml -> xhtml -> compound epub
	/// </summary>
	public class HNCompoundEPubConversion : HNConversion
	{
		#region " privates "

		private static readonly ILog log =
			LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		#endregion

		#region " constructors "

		/// <summary>
		/// constructor
		/// </summary>
		public HNCompoundEPubConversion(CfgConversion cfgConversion, HNQueue queue) :
			base(cfgConversion, queue)
		{
		}

		#endregion

		#region " protecteds "

		/// <summary>
		/// Converts an HNRequest object using the specified tasks.
		/// The argument must be an instance of HNConversionThreadStartInfo.
		/// </summary>
		/// <remarks>
		/// This method runs on a separete thread.
		/// </remarks>
		public override void Convert(object startInfo)
		{
			HNConversionThreadStartInfo info = (HNConversionThreadStartInfo)startInfo;
			string token = null;
			// Start time in milliseconds; elapsed seconds are the difference divided by 1000, e.g.
			// 2500 ms is logged as "2.500".
			int ticks = Environment.TickCount;
			double elapsed;

			try
			{
				info.ProcessStatus = HNProcessStatus.Running;

				// Get the request
				string requestFolderPath = info.RequestFolderPath;
				HNRequest request = HNRequest.Deserialize(requestFolderPath);
				token = request.Token;

				// Deserialize xml compound epub job
				string inputFolder = Path.Combine(request.FolderPath, "included");
				// Input files are resolved against the request's "included" subfolder.
				HNCompoundEPubXml srcdoc = HNCompoundEPubXml.Deserialize(request.FilePath, inputFolder);

				// Set compoundInputFiles
				StringBuilder sb = new StringBuilder();
				for (int j = 0, cj = srcdoc.InputFiles.Count; j < cj; j++)
				{
					// Entries are joined with "|", e.g. two files give "a|b".
					if (sb.Length > 0) sb.Append("|");
					sb.Append(HNRequest.FormatText(srcdoc.InputFiles[j]));
				}

				// Set variables
				request.GlobalMetaData.Set("OriginalUrl", HNRequest.FormatText(srcdoc.OriginalUrl));
				request.GlobalMetaData.Set("CompoundInputFiles", sb.ToString());
				request.GlobalMetaData.Set("CompoundOutputFile", HNRequest.FormatText(srcdoc.OutputFile));

				// Queue the request in the tasks
				processTasks(request, info);

				// Move outputFile
				if (srcdoc.OutputFile.StartsWith(request.FolderPath))
				{
					try
					{
						string srcFile = srcdoc.OutputFile;
						string dstFile = Path.Combine(request.FolderPath, Path.GetFileName(srcFile));
						// Skipped when the file is already at the folder root.
						if (srcFile != dstFile)
						{
							File.Move(srcFile, dstFile);
						}

						// Delete all directories
						string[] dstDirs = Directory.GetDirectories(request.FolderPath);
						// Subfolders are removed one by one; a folder that cannot be deleted is
						// left and the loop continues.
						for (int j = 0, cj = dstDirs.Length; j < cj; j++)
						{
							try
							{
								Directory.Delete(dstDirs[j], true);
							}
							catch
							{
							}
						}

						// Remove the root folder from the sourcesxml file
						StringCollection files = srcdoc.InputFiles;
						// Paths are reduced to file names so the saved job description matches the
						// flattened folder; any failure in this block is swallowed and the request
						// still counts as succeeded.
						for (int j = 0, cj = files.Count; j < cj; j++)
						{
							files[j] = Path.GetFileName(files[j]);
						}
						srcdoc.InputFiles = files;
						srcdoc.OutputFile = Path.GetFileName(dstFile);
						srcdoc.Serialize(request.FilePath);
					}
					catch
					{
					}
				}

				// Set HNProcessStatus.Succeeded
				info.ProcessStatus = HNProcessStatus.Succeeded;

				elapsed = (Environment.TickCount - ticks) / 1000.0;
				log.InfoFormat("Conversion '{0}' of request '{1}' successfully finished after '{2}' seconds",
					configuration.Name, token, elapsed.ToString("f3"));
			}
			catch (ThreadAbortException)
			{
				// Set HNProcessStatus.Canceled
				info.ProcessStatus = HNProcessStatus.Canceled;

				// Reached when the worker thread is aborted; the status is Canceled rather than
				// Failed.
				elapsed = (Environment.TickCount - ticks) / 1000.0;
				log.InfoFormat("Conversion '{0}' of request '{1}' aborted after '{2}' seconds",
					configuration.Name, token, elapsed.ToString("f3"));
			}
			catch (Exception ex)
			{
				// Set HNProcessStatus.Failed
				info.ProcessStatus = HNProcessStatus.Failed;

				elapsed = (Environment.TickCount - ticks) / 1000.0;
				log.InfoFormat("Conversion '{0}' of request '{1}' failed after '{2}' seconds [{3}]",
					configuration.Name, token, elapsed.ToString("f3"), ex.Message);
			}
			finally
			{
				// Signalled on success, cancel and failure alike, so whoever waits on this handle
				// is released.
				info.ConversionProcessWaitHandle.Set();
			}
		}

		/// <summary>
		/// createQueueInfo
		/// </summary>
		protected override HNConversionQueueInfo createQueueInfo(HNRequest request)
		{
			// The queue info may already exist in the request folder; only a new one is filled in
			// and saved here.
			HNCompoundEPubQueueInfo queueInfo = new HNCompoundEPubQueueInfo(queue, request.FolderPath);

			if (queueInfo.IsNewFile)
			{
				// Set originalUrl inputFiles and outputFile
				queueInfo.SetAttribute(null, "originalUrl", request.GlobalMetaData["OriginalUrl"]);
				queueInfo.SetAttribute(null, "outputFile", request.GlobalMetaData["CompoundOutputFile"]);

				// Get input files from the sourcesxml file.
				HNCompoundEPubXml srcdoc = HNCompoundEPubXml.Deserialize(request.FilePath, null);
				for (int k = 0, ck = srcdoc.InputFiles.Count; k < ck; k++)
				{
					// Files are numbered from 1, matching the Index that the queue info's File
					// lookups use.
					queueInfo.AddFile(Path.GetFileName(srcdoc.InputFiles[k]), k + 1);
				}

				// Add format names in the queueinfo object
				for (int j = 0, cj = request.Formats.Count; j < cj; j++)
				{
					queueInfo.AddFormat(request.Formats[j].Name);
				}

				// Set format statuses in the queueinfo object
				for (int t = 0, ct = tasks.Count; t < ct; t++)
				{
					string formatNames = tasks[t].Configuration.Formats;
					for (int j = 0, cj = request.Formats.Count; j < cj; j++)
					{
						// Plain substring test against the task's Formats text; an enabled
						// matching format starts as "pending", a disabled one as "unselected".
						if (formatNames.Contains(request.Formats[j].Name))
						{
							if (request.Formats[j].IsEnabled)
								queueInfo.ChangeFormatStatus(request.Formats[j].Name, "pending");
							else
								queueInfo.ChangeFormatStatus(request.Formats[j].Name, "unselected");
						}
					}
					// Each task then adds its own entries before the single Save below.
					tasks[t].InitializeQueueInfo(queueInfo, null);
				}

				queueInfo.Save();
			}
			return queueInfo;
		}

		#endregion
	}
}
