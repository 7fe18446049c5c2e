/*
 * Runs one compound-PDF conversion request on a worker thread and builds its initial queue status.
 * Convert reads the request and its compound XML and copies the input, watermark and output paths
 * into the request's global metadata as text. It then runs the configured tasks through
 * processTasks and flattens the request folder: the output moves to the folder root, subfolders
 * are deleted and the compound XML is rewritten with bare file names. createQueueInfo reads the
 * OriginalUrl and CompoundOutputFile metadata keys, so Convert must set them first. ProcessStatus
 * and the wait handle are the state shared with the caller.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

using log4net;

using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;

namespace DalleMex.Conversion.Pdf
{
	public class HNCompoundPdfConversion : HNConversion
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public HNCompoundPdfConversion(CfgConversion cfgConversion, HNQueue queue)
			: base(cfgConversion, queue)
		{
		}

		/// <summary>
		/// The argument arrives as object and is cast to HNConversionThreadStartInfo. Each catch
		/// sets ProcessStatus to Aborted or Error. The finally signals ConversionProcessWaitHandle,
		/// so a waiting caller is released even when the conversion fails.
		/// </summary>
		public override void Convert(object startInfo)
		{
			HNConversionThreadStartInfo threadStartInfo = (HNConversionThreadStartInfo)startInfo;

			// Starts as null so the catch blocks can still log it when reading the request fails
			// before the token is known.
			string requestToken = null;
			// TickCount counts milliseconds, and the durations below divide by 1000; for example,
			// 2500 elapsed ticks are logged as "2.500" seconds with the f3 format.
			int startTicks = Environment.TickCount;

			try
			{
				threadStartInfo.ProcessStatus = HNProcessStatus.InProcess;

				string requestFolder = threadStartInfo.RequestFolderPath;
				HNRequest request = HNRequest.Deserialize(requestFolder);
				requestToken = request.Token;

				// Filling global meta data
				string sourceFilesFolder = Path.Combine(request.FolderPath, "included");
				// Deserialize writes embedded base64 inputs into subfolders of "included" and
				// embedded watermarks into "watermark", then returns their paths. Those folders
				// are removed again after processing. If Deserialize returns null, the next line
				// throws and the request ends in the Error branch.
				string watermarkFilesFolder = Path.Combine(request.FolderPath, "watermark");
				HNCompoundPdfXml compoundPdfXml = HNCompoundPdfXml.Deserialize(request.FilePath, sourceFilesFolder, watermarkFilesFolder);
				StringBuilder builder = new StringBuilder();

				// Joins the formatted input paths with "|", so two inputs give "A|B", where A and
				// B are the FormatText results; the length check puts separators only between
				// entries.
				for (int n = 0, len = compoundPdfXml.InputFiles.Count; n < len; n++)
				{
					if (builder.Length > 0)
					{
						builder.Append("|");
					}

					builder.Append(HNRequest.FormatText(compoundPdfXml.InputFiles[n]));
				}

				request.GlobalMetaData.Set("OriginalUrl", HNRequest.FormatText(compoundPdfXml.OriginalUrl));
				request.GlobalMetaData.Set("CompoundInputFiles", builder.ToString());
				request.GlobalMetaData.Set("CompoundVerticalWatermarkFile", HNRequest.FormatText(compoundPdfXml.WatermarkVerticalFile));
				request.GlobalMetaData.Set("CompoundHorizontalWatermarkFile", HNRequest.FormatText(compoundPdfXml.WatermarkHorizontalFile));
				request.GlobalMetaData.Set("CompoundOutputFile", HNRequest.FormatText(compoundPdfXml.OutputFile));

				// The tidy-up below runs only when processTasks returns without throwing.
				processTasks(request, threadStartInfo);

				// move output document from watermark folder:if exists
				if (compoundPdfXml.OutputFile.StartsWith(request.FolderPath))
				{
					try
					{
						string sourceOutputFilePath = compoundPdfXml.OutputFile;
						string targetOutputFilePath = Path.Combine(request.FolderPath, Path.GetFileName(sourceOutputFilePath));

						// When the output already sits at the folder root, source and target are
						// equal and the move is skipped.
						if (sourceOutputFilePath != targetOutputFilePath)
						{
							File.Move(sourceOutputFilePath, targetOutputFilePath);
						}

						// Every subfolder, including "included" and "watermark", is deleted
						// recursively; each failure is swallowed so one locked folder does not
						// stop the others.
						string[] folderPaths = Directory.GetDirectories(request.FolderPath);

						for (int n = 0, max = folderPaths.Length; n < max; n++)
						{
							try
							{
								Directory.Delete(folderPaths[n], true);
							}
							catch
							{
							}
						}

						// correct paths in compound xml
						StringCollection inputFiles = compoundPdfXml.InputFiles;

						// The input paths are reduced to file names so the saved XML no longer
						// points into the subfolders just deleted.
						for (int n = 0, len = inputFiles.Count; n < len; n++)
						{
							inputFiles[n] = Path.GetFileName(inputFiles[n]);
						}

						compoundPdfXml.InputFiles = inputFiles;

						if (!string.IsNullOrEmpty(compoundPdfXml.WatermarkVerticalFile))
						{
							compoundPdfXml.WatermarkVerticalFile = Path.GetFileName(compoundPdfXml.WatermarkVerticalFile);
						}

						if (!string.IsNullOrEmpty(compoundPdfXml.WatermarkHorizontalFile))
						{
							compoundPdfXml.WatermarkHorizontalFile = Path.GetFileName(compoundPdfXml.WatermarkHorizontalFile);
						}

						compoundPdfXml.OutputFile = Path.GetFileName(targetOutputFilePath);

						// This overwrites the request's compound XML. Any failure in this tidy-up
						// block is swallowed, and the request still ends as Finished.
						compoundPdfXml.Serialize(request.FilePath);
					}
					catch
					{
					}
				}

				threadStartInfo.ProcessStatus = HNProcessStatus.Finished;

				double durationInSec = (double)(Environment.TickCount - startTicks) / 1000.0;

				log.InfoFormat("Conversion '{0}' of request '{1}' successfully finished after '{2}' seconds", configuration.Name, requestToken, durationInSec.ToString("f3"));
			}
			catch (ThreadAbortException)
			{
				threadStartInfo.ProcessStatus = HNProcessStatus.Aborted;

				double durationInSec = (double)(Environment.TickCount - startTicks) / 1000.0;

				log.InfoFormat("Conversion '{0}' of request '{1}' aborted after '{2}' seconds", configuration.Name, requestToken, durationInSec.ToString("f3"));
			}
			catch (Exception exc)
			{
				threadStartInfo.ProcessStatus = HNProcessStatus.Error;

				double durationInSec = (double)(Environment.TickCount - startTicks) / 1000.0;

				log.InfoFormat("Conversion '{0}' of request '{1}' failed after '{2}' seconds [{3}]", configuration.Name, requestToken, durationInSec.ToString("f3"), exc.Message);
			}
			finally
			{
				threadStartInfo.ConversionProcessWaitHandle.Set();
			}
		}

		/// <summary>
		/// The queue info is filled and saved only when its file is new; an existing one is
		/// returned unchanged. Inputs get 1-based indexes, so three inputs become Index 1, 2 and 3,
		/// which the per-file status calls later look up.
		/// </summary>
		protected override HNConversionQueueInfo createQueueInfo(HNRequest request)
		{
			// Create queue info
			HNCompoundPdfQueueInfo queueInfo = new HNCompoundPdfQueueInfo(queue, request.FolderPath);

			if (queueInfo.IsNewFile)
			{
				queueInfo.SetAttribute(null, "originalUrl", request.GlobalMetaData["OriginalUrl"]);
				queueInfo.SetAttribute(null, "outputFile", request.GlobalMetaData["CompoundOutputFile"]);

				// With null folders, Deserialize writes no embedded contents to disk, and such
				// entries keep their Name value; only the file names are used here.
				HNCompoundPdfXml compoundPdfXml = HNCompoundPdfXml.Deserialize(request.FilePath, null, null);

				for (int n = 0, len = compoundPdfXml.InputFiles.Count; n < len; n++)
				{
					queueInfo.AddFile(Path.GetFileName(compoundPdfXml.InputFiles[n]), n + 1);
				}

				for (int n = 0, len = request.Formats.Count; n < len; n++)
				{
					queueInfo.AddFormat(request.Formats[n].Name);
				}

				{
					string formatString;

					// For each task, every request format whose name occurs in the task's Formats
					// string is marked pending if enabled, otherwise unselected. The match is a
					// substring test.
					for (int n = 0, len = tasks.Count; n < len; n++)
					{
						formatString = tasks[n].Configuration.Formats;

						for (int k = 0, num = request.Formats.Count; k < num; k++)
						{
							if (formatString.Contains(request.Formats[k].Name) == true)
							{
								if (request.Formats[k].IsEnabled)
								{
									queueInfo.ChangeFormatStatus(request.Formats[k].Name, "pending");
								}
								else
								{
									queueInfo.ChangeFormatStatus(request.Formats[k].Name, "unselected");
								}
							}
						}

						// After its formats are marked, each task adds its own entries to the
						// queue info.
						tasks[n].InitializeQueueInfo(queueInfo, null);
					}
				}

				queueInfo.Save();
			}

			return queueInfo;
		}
	}
}
