/*
 * Before Word opens a .docx, removes the attached-template link from the package on disk. It first
 * drops the w:attachedTemplate element from word/settings.xml, then the matching Relationship from
 * word/_rels/settings.xml.rels. Each entry is rewritten with its original compression method. It
 * runs as the onBeforeProcess hook of HNWordPrepareTask, and any failure is only logged, so
 * conversion goes on with the file as it is.
 */
using log4net;
using ICSharpCode.SharpZipLib.Zip;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;
using static DalleMex.Common.Utilities.ZipUtilities;
using System;
using System.Reflection;
using System.IO;
using System.Text;

namespace DalleMex.Conversion.MsOffice12
{
	/// <summary>
	/// Prepares word format with attached template link repair.
	/// https://support.microsoft.com/en-us/kb/2648431
	/// </summary>
	public class HNWordPrepareWithRepairTask:
		HNWordPrepareTask
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="cfgTask">Task configuration</param>
		/// <exception cref="ArgumentException">Task type is not supported</exception>
		public HNWordPrepareWithRepairTask(CfgTask cfgTask) :
			base(cfgTask)
		{
		}

		/// <summary>
		/// Repairs attached template link in XML document.
		/// </summary>
		/// <param name="inputFile">Input file</param>
		/// <param name="request">Transformation request</param>
		protected override void onBeforeProcess(string inputFile, HNRequest request)
		{
			// The extension check ignores case; .docm and other types are left unchanged.
			if (Path.GetExtension(inputFile).ToLower() != ".docx")
			{
				return;
			}

			int tickCount = Environment.TickCount;
			ZipFile zipFile = null;

			try
			{
				// ZipFile works on the input file directly, so the commits below change it in
				// place.
				zipFile = new ZipFile(inputFile);
				string entryName = "word/settings.xml";
				log.DebugFormat("Accessing '{0}'", entryName);

				string rId;
				ZipEntry entry = zipFile.GetEntry(entryName);

				if (entry != null)
				{
					Stream stream = zipFile.GetInputStream(entry.ZipFileIndex);
					StreamReader streamReader = new StreamReader(stream, Encoding.UTF8);
					string xmlData = streamReader.ReadToEnd();

					// Without the element there is nothing to repair; finally still closes the
					// archive.
					if (xmlData.IndexOf("<w:attachedTemplate r:id=") < 0)
					{
						return;
					}

					string xmlTag = xmlData.Substring(xmlData.IndexOf("<w:attachedTemplate r:id="));
					// The tag runs from its start to the first "/>" inclusive, for example
					// <w:attachedTemplate r:id="rId1"/>.
					xmlTag = xmlTag.Substring(0, xmlTag.IndexOf("/>") + 2);
					log.DebugFormat("tag [{0}]", xmlTag);

					// The relationship id is the text between the first two double quotes of the
					// tag, "rId1" in the example above.
					rId = xmlTag.Substring(xmlTag.IndexOf("\"") + 1);
					rId = rId.Substring(0, rId.IndexOf("\""));
					log.DebugFormat("rId [{0}]", rId);

					xmlData = xmlData.Replace(xmlTag, "");

					CompressionMethod compressionMethod = entry.CompressionMethod;
					// The entry is deleted and added again under the same name and compression,
					// and CommitUpdate writes the change to disk.
					zipFile.BeginUpdate();
					zipFile.Delete(entry);
					zipFile.Add(new ZipStringDataSource(xmlData), entryName, compressionMethod);
					zipFile.CommitUpdate();
				}
				else
				{
					return;
				}

				entryName = "word/_rels/settings.xml.rels";
				log.DebugFormat("Accessing '{0}'", entryName);
				entry = zipFile.GetEntry(entryName);
				
				if (entry != null)
				{
					Stream stream = zipFile.GetInputStream(entry.ZipFileIndex);
					StreamReader streamReader = new StreamReader(stream, Encoding.UTF8);
					string xmlData = streamReader.ReadToEnd();

					// The match needs Id as the first attribute followed by a space; any other
					// form leaves the rels entry unchanged.
					if (xmlData.IndexOf(string.Format("<Relationship Id=\"{0}\" ", rId)) < 0)
					{
						return;
					}

					string xmlTag = xmlData.Substring(xmlData.IndexOf(string.Format("<Relationship Id=\"{0}\" ", rId)));
					xmlTag = xmlTag.Substring(0, xmlTag.IndexOf("/>") + 2);
					log.DebugFormat("tag [{0}]", xmlTag);

					xmlData = xmlData.Replace(xmlTag, "");

					CompressionMethod compressionMethod = entry.CompressionMethod;
					zipFile.BeginUpdate();
					zipFile.Delete(entry);
					zipFile.Add(new ZipStringDataSource(xmlData), entryName, compressionMethod);
					zipFile.CommitUpdate();
				}
			}
			catch (Exception e)
			{
				// Errors are only logged, so a failed repair never stops conversion.
				log.WarnFormat("Failed to repair Word document [{0}].", e.Message);
			}
			finally
			{
				try
				{
					if (zipFile != null)
					{
						zipFile.Close();
					}
				}
				catch
				{
					#region					
					#endregion
				}

				if (log.IsDebugEnabled)
				{
					// Elapsed time is measured with Environment.TickCount from the start of the
					// method.
					log.DebugFormat("Word document repair in {0}ms.", Environment.TickCount - tickCount);
				}
			}
		}

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
