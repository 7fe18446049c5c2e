/*
 * Reads and writes the compound PDF description: an optional original URL, an ordered input file
 * list, vertical and horizontal watermark files and one output file. Deserialize accepts each file
 * either as a Path attribute or as a Name attribute with optional base64 content, which it writes
 * under the given folders and replaces with the written path. Serialize writes back only Path
 * attributes, so a round trip turns embedded entries into path references. Both methods log and
 * swallow exceptions; Deserialize then returns null.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Text;
using System.Timers;
using System.Xml;

using log4net;

using DalleMex.Common.Transformation;

namespace DalleMex.Conversion.Pdf
{
	public class HNCompoundPdfXml
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private string originalUrl;
		private StringCollection inputFiles;
		private string watermarkVerticalFile;
		private string watermarkHorizontalFile;
		private string outputFile;

		private bool isNew = true;

		public bool IsNew
		{
			get { return isNew; }
		}

		public string OriginalUrl
		{
			get { return originalUrl; }
			set { originalUrl = value; }
		}

		/// <summary>
		/// May be set to null; Serialize then writes an empty Input element and replaces the field
		/// with an empty collection.
		/// </summary>
		public StringCollection InputFiles
		{
			get { return inputFiles; }
			set { inputFiles = value; }
		}

		public string WatermarkVerticalFile
		{
			get { return watermarkVerticalFile; }
			set { watermarkVerticalFile = value; }
		}

		public string WatermarkHorizontalFile
		{
			get { return watermarkHorizontalFile; }
			set { watermarkHorizontalFile = value; }
		}

		public string OutputFile
		{
			get { return outputFile; }
			set { outputFile = value; }
		}

		public HNCompoundPdfXml()
		{
			inputFiles = new StringCollection();
		}

		/// <summary>
		/// Creates the target folder when missing, and FileMode.Create truncates an existing file.
		/// Null or empty URL and watermark paths are written as empty attributes, and those fields
		/// are set to "" as a side effect.
		/// </summary>
		public void Serialize(string filePath)
		{
			try
			{
				log.Debug("Serializing compound pdf xml file");

				if (!Directory.Exists(Path.GetDirectoryName(filePath)))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(filePath));
				}

				// The share flags let other handles read, write or delete the file while it is
				// being written.
				using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete))
				{
					XmlTextWriter writer = new XmlTextWriter(fileStream, Encoding.UTF8);

					writer.WriteStartDocument();

					writer.WriteStartElement("CompoundPdf");

					if (string.IsNullOrEmpty(originalUrl))
					{
						originalUrl = "";
					}

					writer.WriteAttributeString("OriginalUrl", originalUrl);

					// Source files
					writer.WriteStartElement("Input");

					if (inputFiles == null)
					{
						inputFiles = new StringCollection();
					}

					for (int n = 0, len = inputFiles.Count; n < len; n++)
					{
						writer.WriteStartElement("File");

						writer.WriteAttributeString("Path", inputFiles[n]);

						writer.WriteEndElement();
					}

					writer.WriteEndElement();

					// Watermark
					writer.WriteStartElement("Watermark");

					writer.WriteStartElement("Vertical");

					if (string.IsNullOrEmpty(watermarkVerticalFile))
					{
						watermarkVerticalFile = "";
					}

					writer.WriteAttributeString("Path", watermarkVerticalFile);

					writer.WriteEndElement();

					writer.WriteStartElement("Horizontal");

					if (string.IsNullOrEmpty(watermarkHorizontalFile))
					{
						watermarkHorizontalFile = "";
					}

					writer.WriteAttributeString("Path", watermarkHorizontalFile);

					writer.WriteEndElement();

					writer.WriteEndElement();

					// Target file
					writer.WriteStartElement("Output");

					writer.WriteStartElement("File");

					if (string.IsNullOrEmpty(originalUrl))
					{
						originalUrl = "";
					}

					writer.WriteAttributeString("Path", outputFile);

					writer.WriteEndElement();

					writer.WriteEndElement();

					writer.WriteEndElement();

					writer.Flush();
					writer.Close();
				}
			}
			catch (Exception exc)
			{
				log.ErrorFormat("Failed to serialize compound pdf xml [{0}]", exc.Message);
			}
			finally
			{
				try
				{
					GC.Collect();
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// A missing file yields a fresh instance with no inputs and a null output, before the
		/// default output name is applied; any exception yields null, so callers face both. With
		/// null folders, embedded contents are not written and the entry keeps its Name value.
		/// </summary>
		public static HNCompoundPdfXml Deserialize(string filePath, string sourceFilesFolder, string watermarkFilesFolder)
		{
			try
			{
				HNCompoundPdfXml compoundPdfXml = new HNCompoundPdfXml();

				if (!File.Exists(filePath))
				{
					return compoundPdfXml;
				}

				log.Debug("Deserializing compound pdf xml file");

				XmlDocument aDocument = new XmlDocument();
				// With no resolver, Load does not fetch external entities or DTDs.
				aDocument.XmlResolver = null;

				using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
				{
					aDocument.Load(fileStream);
				}

				// Taken before filePath is reused for each entry; it anchors Name-based and
				// default output paths.
				string folderPath = Path.GetDirectoryName(filePath);
				XmlNodeList nodeList;
				XmlNode compoundPdfNode = aDocument.DocumentElement;

				if (compoundPdfNode.Attributes["OriginalUrl"] != null)
				{
					compoundPdfXml.originalUrl = compoundPdfNode.Attributes["OriginalUrl"].Value;
				}

				nodeList = compoundPdfNode.SelectNodes("Input/File");

				for (int n = 0, len = nodeList.Count; n < len; n++)
				{
					// An entry with neither Path nor Name throws here and makes the whole call
					// return null.
					filePath = null;

					if (nodeList[n].Attributes["Path"] != null)
					{
						filePath = nodeList[n].Attributes["Path"].Value;
					}
					else
					{
						filePath = nodeList[n].Attributes["Name"].Value;

						if (!string.IsNullOrEmpty(sourceFilesFolder))
						{
							string contentsXml = nodeList[n].InnerText;

							if (!string.IsNullOrEmpty(contentsXml))
							{
								// FromBase64String throws on text that is not valid base64, which
								// also ends the call with null.
								byte[] fileContents = Convert.FromBase64String(contentsXml);
								// Each embedded input gets its own 32-hex-digit GUID folder, so
								// two inputs named report.pdf land in different folders;
								// GetFileName drops any directories in Name.
								string newFolderPath = Path.Combine(sourceFilesFolder, Guid.NewGuid().ToString("n"));

								filePath = Path.Combine(newFolderPath, Path.GetFileName(filePath));

								if (!Directory.Exists(newFolderPath))
								{
									Directory.CreateDirectory(newFolderPath);
								}

								using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete))
								{
									fileStream.Write(fileContents, 0, fileContents.Length);
								}
							}
						}
					}

					compoundPdfXml.inputFiles.Add(filePath);
				}

				XmlNode watermarkNode = compoundPdfNode.SelectSingleNode("Watermark/Vertical");

				if (watermarkNode != null)
				{
					if (watermarkNode.Attributes["Path"] != null)
					{
						filePath = watermarkNode.Attributes["Path"].Value;
					}
					else
					{
						filePath = watermarkNode.Attributes["Name"].Value;

						if (!string.IsNullOrEmpty(watermarkFilesFolder))
						{
							string contentsXml = watermarkNode.InnerText;

							if (!string.IsNullOrEmpty(contentsXml))
							{
								byte[] fileContents = Convert.FromBase64String(contentsXml);

								// Both watermarks share one folder without a GUID subfolder, so a
								// vertical and a horizontal watermark with the same name write the
								// same file, and the later write wins.
								filePath = Path.Combine(watermarkFilesFolder, Path.GetFileName(filePath));

								if (!Directory.Exists(watermarkFilesFolder))
								{
									Directory.CreateDirectory(watermarkFilesFolder);
								}

								using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete))
								{
									fileStream.Write(fileContents, 0, fileContents.Length);
								}
							}
						}
					}

					compoundPdfXml.watermarkVerticalFile = filePath;
				}

				watermarkNode = compoundPdfNode.SelectSingleNode("Watermark/Horizontal");

				if (watermarkNode != null)
				{
					if (watermarkNode.Attributes["Path"] != null)
					{
						filePath = watermarkNode.Attributes["Path"].Value;
					}
					else
					{
						filePath = watermarkNode.Attributes["Name"].Value;

						if (!string.IsNullOrEmpty(watermarkFilesFolder))
						{
							string contentsXml = watermarkNode.InnerText;

							if (!string.IsNullOrEmpty(contentsXml))
							{
								byte[] fileContents = Convert.FromBase64String(contentsXml);

								filePath = Path.Combine(watermarkFilesFolder, Path.GetFileName(filePath));

								if (!Directory.Exists(watermarkFilesFolder))
								{
									Directory.CreateDirectory(watermarkFilesFolder);
								}

								using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete))
								{
									fileStream.Write(fileContents, 0, fileContents.Length);
								}
							}
						}
					}

					compoundPdfXml.watermarkHorizontalFile = filePath;
				}

				// A Path is taken as is; a Name is joined to the XML's folder, so folder /req and
				// Name out.pdf give /req/out.pdf.
				watermarkNode = compoundPdfNode.SelectSingleNode("Output/File");

				if (watermarkNode != null)
				{
					if (watermarkNode.Attributes["Path"] != null)
					{
						compoundPdfXml.outputFile = watermarkNode.Attributes["Path"].Value;
					}
					else if (watermarkNode.Attributes["Name"] != null)
					{
						compoundPdfXml.outputFile = Path.Combine(folderPath, watermarkNode.Attributes["Name"].Value);
					}
				}

				// With no output given, the default is publication.pdf beside the compound XML.
				if (string.IsNullOrEmpty(compoundPdfXml.outputFile))
				{
					compoundPdfXml.outputFile = Path.Combine(folderPath, "publication.pdf");
				}

				return compoundPdfXml;
			}
			catch (Exception exc)
			{
				log.ErrorFormat("Failed to deserialize request [{0}]", exc.Message);
			}

			return null;
		}
	}
}
