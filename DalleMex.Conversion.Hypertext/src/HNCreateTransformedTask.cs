/*
 * Task that runs one XSLT over every .xml file in an input folder and writes one output file per
 * input. Folders and extension come from task properties, with defaults under the request folder.
 * The stylesheet is chosen by the request format named first in the task's Formats setting. Any
 * failure logs the error, moves the partly written output folder aside with an "_error" suffix,
 * leaves an empty output folder and rethrows.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Xsl;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;
using log4net;

namespace DalleMex.Conversion.Hypertext
{
	/// <summary>
	/// createtransformed task
	/// </summary>
	public class HNCreateTransformedTask : HNTask
	{
		#region " privates "

		private static readonly ILog log =
			LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		#endregion

		#region " initialize "

		/// <summary>
		/// constructor
		/// </summary>
		public HNCreateTransformedTask(CfgTask cfgTask)
			: base(cfgTask)
		{
		}

		#endregion

		#region " overridings "

		protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties)
		{
			// Missing properties fall back to request-folder/hnxml for input, ".htm" for the
			// extension and request-folder/hypertext for output; xsltFolder has no default, so an
			// empty one fails the existence check below.
			string inputFolder = properties["inputFolder"];
			string xsltFolder = properties["xsltFolder"];
			string outputFileExtension = properties["outputFileExtension"];
			string outputFolder = properties["outputFolder"];

			try
			{
				// Initialize conversion
				if (String.IsNullOrEmpty(inputFolder))
				{
					inputFolder = Path.Combine(request.FolderPath, "hnxml");
				}
				if (String.IsNullOrEmpty(outputFileExtension))
				{
					outputFileExtension = ".htm";
				}
				if (String.IsNullOrEmpty(outputFolder))
				{
					outputFolder = Path.Combine(request.FolderPath, "hypertext");
				}

				// Check folers and formats
				inputFolder = request.ToString(inputFolder);
				// Only the input folder is passed through request.ToString before this check.
				if (!Directory.Exists(inputFolder))
				{
					throw new Exception(String.Format("Input folder '{0}' does not exist", inputFolder));
				}
				if (!Directory.Exists(xsltFolder))
				{
					throw new Exception(String.Format("Xslt folder '{0}' does not exist", xsltFolder));
				}

				string formatNames = configuration.Formats;
				// Only the first name of a comma-separated list is used, e.g. "epub,pdf" selects
				// "epub".
				if (formatNames.IndexOf(',') > -1)
				{
					formatNames = formatNames.Substring(0, formatNames.IndexOf(','));
				}

				if (String.IsNullOrEmpty(formatNames))
				{
					throw new Exception(String.Format("Input folder '{0}' does not exist", inputFolder));
				}

				HNFormat format = request.Formats[formatNames];
				if (format == null)
				{
					throw new Exception("Request contains no corresponding format");
				}

				// Get and check the Xslt file
				string xsltFilePath = Path.Combine(xsltFolder, format.Xslt);
				// format.Xslt is taken relative to xsltFolder.
				if (!File.Exists(xsltFilePath))
				{
					throw new Exception(String.Format("File '{0}' does not exist", xsltFilePath));
				}

				// Create the output folder if not exists
				if (!Directory.Exists(outputFolder))
				{
					Directory.CreateDirectory(outputFolder);
				}

				// Get hnxml files to convert.
				string[] inputFiles = Directory.GetFiles(inputFolder, "*.xml");
				// Only files directly in the input folder matching *.xml are converted; finding
				// none is an error.
				if (inputFiles == null || inputFiles.Length == 0)
				{
					throw new Exception(String.Format("Input folder '{0}' contains no hnxml files", inputFolder));
				}

				// Load the xslt file
				XslCompiledTransform xslt = new XslCompiledTransform();
				// The stylesheet is compiled once and reused for every input file.
				xslt.Load(xsltFilePath);

				// Start conversion
				log.Debug("Converting hnxml files to transformed topics.");

				FileStream inputStream = null;
				FileStream outputStream = null;
				for (int j = 0; j < inputFiles.Length; j++)
				{
					try
					{
						inputStream = new FileStream(
							inputFiles[j], FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
						// The output keeps the input's base name with the new extension, e.g.
						// "ch01.xml" becomes "ch01.htm", and overwrites any existing file.
						outputStream = new FileStream(
							Path.Combine(outputFolder, Path.GetFileNameWithoutExtension(inputFiles[j]) + outputFileExtension),
							FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete);

						// No XSLT arguments are passed.
						xslt.Transform(XmlReader.Create(inputStream), null, outputStream);

						if (inputStream != null)
						{
							inputStream.Close();
						}
					}
					catch (Exception)
					{
						// Diagnostic only: logs the first "<topic" start tag of the failing file,
						// then rethrows the original exception; any error while reading is
						// ignored.
						StreamReader rd = null;
						try
						{
							rd = new StreamReader(inputFiles[j]);
							string content = rd.ReadToEnd();
							int spos = content.IndexOf("<topic");
							string currentnode = content.Substring(spos, content.IndexOf(">", spos) - spos);
							log.Debug("['" + currentnode + "']");
						}
						catch
						{
						}
						finally
						{
							if (rd != null)
							{
								rd.Close();
							}
						}

						throw;
					}
					finally
					{
						// Both streams are closed after every file, whether the transform
						// succeeded or not.
						if (inputStream != null)
						{
							inputStream.Close();
						}
						if (outputStream != null)
						{
							outputStream.Close();
						}
					}
				}
			}
			catch (Exception ex)
			{
				log.ErrorFormat("Failed to create transformed from '{0}' [{1}].", inputFolder, ex.Message);

				try
				{
					// An earlier error folder is deleted first so Directory.Move has a free
					// target, and the output folder is recreated empty; errors here are ignored so
					// the original exception is still rethrown.
					if (Directory.Exists(outputFolder))
					{
						string errorFolder = outputFolder + "_error";
						if (Directory.Exists(errorFolder))
						{
							Directory.Delete(errorFolder, true);
						}
						Directory.Move(outputFolder, errorFolder);
						Directory.CreateDirectory(outputFolder);
					}
				}
				catch
				{
				}

				throw;
			}
		}

		#endregion
	}
}
