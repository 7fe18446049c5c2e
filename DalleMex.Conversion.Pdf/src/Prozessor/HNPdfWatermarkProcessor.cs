/*
 * Stamps a watermark image onto every page of a PDF with PdfSharp and saves the result to the
 * output path. ApplyWatermark opens the input for modification and treats pages wider than tall as
 * landscape. GetXImage loads one portrait and one landscape image on first need, and each image is
 * drawn at the page origin either over or under the existing content. GetXImage uses a local path
 * directly or downloads an http path through GetFileFromUrl. ApplyWatermark reports failure by
 * returning false and appending to ErrorMessage.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;

using log4net;

using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace DalleMex.Conversion.Pdf.Prozessor
{
	public class HNPdfWatermarkProcessor
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private string inputFilePath = "";
		private string outputFilePath = "";
		private string watermarkPortraitFilePath = "";
		private string watermarkLandscapeFilePath = "";
		/// <summary>
		/// "over", case-insensitive, or null draws on top; any other value draws beneath the page
		/// content.
		/// </summary>
		private string watermarkPosition = "over";
		/// <summary>
		/// Messages accumulate across calls and are never cleared.
		/// </summary>
		private StringBuilder errorMessage = new StringBuilder();

		private NetworkCredential credentials;

		public NetworkCredential Credentials
		{
			get { return credentials; }
			set { credentials = value; }
		}

		public string InputFilePath
		{
			get { return inputFilePath; }
			set { inputFilePath = value; }
		}

		public string OutputFilePath
		{
			get { return outputFilePath; }
			set { outputFilePath = value; }
		}

		public string WatermarkPortraitFilePath
		{
			get { return watermarkPortraitFilePath; }
			set { watermarkPortraitFilePath = value; }
		}

		public string WatermarkLandscapeFilePath
		{
			get { return watermarkLandscapeFilePath; }
			set { watermarkLandscapeFilePath = value; }
		}

		public string WatermarkPosition
		{
			get { return watermarkPosition; }
			set { watermarkPosition = value; }
		}

		public string ErrorMessage
		{
			get
			{
				return errorMessage.ToString();
			}
		}

		/// <summary>
		/// The portrait path comes before the landscape path in the parameter list.
		/// </summary>
		public HNPdfWatermarkProcessor(string inputFilePath, string outputFilePath, string watermarkPortraitFilePath, string watermarkLandscapeFilePath, string watermarkPosition)
		{

			this.inputFilePath = inputFilePath;
			this.outputFilePath = outputFilePath;
			this.watermarkLandscapeFilePath = watermarkLandscapeFilePath;
			this.watermarkPortraitFilePath = watermarkPortraitFilePath;
			this.watermarkPosition = watermarkPosition;
		}

		public HNPdfWatermarkProcessor()
		{
		}

		/// <summary>
		/// An image that GetXImage could not find stays null and is looked up again for the next
		/// page of that orientation. Returns true only after the document is saved.
		/// </summary>
		public bool ApplyWatermark()
		{
			try
			{
				LogInfo("Opnening document [" + inputFilePath + "]");

				PdfDocument inputDocument = PdfReader.Open(inputFilePath, PdfDocumentOpenMode.Modify);
				XImage xPortraitImage = null;
				XImage xLandscapeImage = null;
				XGraphics gfx = null;


				for (int idx = 0; idx < inputDocument.Pages.Count; idx++)
				{
					PdfPage pdfPage = inputDocument.Pages[idx];

					// Only wider pages are switched to Landscape; a page already marked Landscape
					// stays so even if it is taller.
					if (pdfPage.Width > pdfPage.Height)
					{
						pdfPage.Orientation = PageOrientation.Landscape;

					}
					if (pdfPage.Orientation == PageOrientation.Landscape)
					{
						LogInfo("Page[" + idx + "] Orientation [Landscape]");

						if (xLandscapeImage == null)
						{
							xLandscapeImage = GetXImage(pdfPage.Orientation);
						}
						pdfPage.Rotate = pdfPage.Rotate;
						XUnit currentPageHeight = pdfPage.Height;
						XUnit currentPageWidth = pdfPage.Width;
						// Width and height of landscape pages are swapped, so 842 by 595 becomes
						// 595 by 842.
						pdfPage.Width = currentPageHeight;
						pdfPage.Height =  currentPageWidth;

					}
					else
					{
						if (xPortraitImage == null)
						{
							xPortraitImage = GetXImage(pdfPage.Orientation);
						}

					}
					// Append draws after the existing content, so the image lies on top; Prepend
					// draws first, so the page covers it.
					if (watermarkPosition == null || watermarkPosition.ToLower() == "over")
					{
						gfx = XGraphics.FromPdfPage(pdfPage, XGraphicsPdfPageOptions.Append);
					}
					else
					{
						gfx = XGraphics.FromPdfPage(pdfPage, XGraphicsPdfPageOptions.Prepend);
					}

					if (pdfPage.Orientation == PageOrientation.Landscape)
					{
						LogInfo("Page[" + idx + "] XImage [Landscape]");
						if (xLandscapeImage != null)
						{
							// The image is drawn at the origin at its own size, without scaling to
							// the page.
							gfx.DrawImage(xLandscapeImage, 0, 0);
						}
					}
					else
					{
						LogInfo("Page[" + idx + "] XImage [Portrait]");
						if (xPortraitImage != null)
						{
							gfx.DrawImage(xPortraitImage, 0, 0);
						}
					}
				}
				inputDocument.Save(outputFilePath);
				return true;
			}
			catch (Exception ex)
			{

				errorMessage.Append(ex.Message);
				return false;

			}
		}

		/// <summary>
		/// Returns null when the path is empty or XImage.ExistsFile rejects it, leaving the page
		/// unmarked. Paths starting with "http", including https, are downloaded first; a download
		/// error propagates and makes ApplyWatermark return false.
		/// </summary>
		private XImage GetXImage(PageOrientation orientation)
		{
			XImage image = null;
			string fileName = "";

			if (orientation == PageOrientation.Landscape)
			{
				LogInfo("XImage Landscape from file [" + watermarkLandscapeFilePath + "]");

				if (watermarkLandscapeFilePath != null && watermarkLandscapeFilePath.StartsWith("http"))
				{
					fileName = GetFileFromUrl(watermarkLandscapeFilePath, orientation);
				}
				else
				{
					fileName = watermarkLandscapeFilePath;
				}

			}
			else
			{
				LogInfo("XImage Portrait from file [" + watermarkPortraitFilePath + "]");

				if (watermarkPortraitFilePath != null && watermarkPortraitFilePath.StartsWith("http"))
				{
					fileName = GetFileFromUrl(watermarkPortraitFilePath, orientation);
				}
				else
				{
					fileName = watermarkPortraitFilePath;
				}

			}
			if (!string.IsNullOrEmpty(fileName) && XImage.ExistsFile(fileName))
			{
				// The pause runs once per image actually loaded, so one ApplyWatermark call waits
				// at most about 2 seconds here.
				Thread.Sleep(1000);
				image = XImage.FromFile(fileName);
			}


			return image;



		}



		private void LogInfo(string message)
		{
			if (log != null)
			{
				log.Debug(message);
			}
		}
		/// <summary>
		/// The file is saved to the parent of the input's folder, so input /req/included/abc/in.pdf
		/// gives /req/included/Landscape.pdf or Portrait.pdf, overwriting earlier downloads. The
		/// set Credentials are used, otherwise the default network credentials. Any failure is
		/// rethrown as a new Exception wrapping the original message.
		/// </summary>
		private string GetFileFromUrl(string url, PageOrientation orientation)
		{
			FileStream fileStream = null;
			string filePath = "";
			try
			{
				string folderPath = Path.GetDirectoryName(Directory.GetParent(inputFilePath).ToString());

				HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);

				webRequest.Credentials = Credentials != null ? Credentials : CredentialCache.DefaultNetworkCredentials;

				HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
				Stream responseStream = webResponse.GetResponseStream();
				Int32 size = Convert.ToInt32(webResponse.ContentLength);
				byte[] buffer = new byte[1024];

				if (responseStream != null && buffer.Length > 0)
				{
					if (orientation == PageOrientation.Landscape)
					{
						filePath = Path.Combine(folderPath, "Landscape.pdf");
					}
					else
					{
						filePath = Path.Combine(folderPath, "Portrait.pdf");
					}
					int count;

					using (fileStream = new FileStream(filePath, FileMode.Create))
					{
						// Copies the response in 1024-byte chunks until Read returns 0.
						while ((count = responseStream.Read(buffer, 0, buffer.Length)) > 0)
						{
							fileStream.Write(buffer, 0, count);
						}
						fileStream.Flush();
					}
				}
				else
				{
					throw new Exception("Cannot load file from Url [" + url + "] due: Files does not exist or not accessible");
				}

				return filePath;
			}
			catch (Exception exc)
			{
				throw new Exception("Cannot load file from Url [" + url + "] due: " + exc.Message);
			}
			finally
			{
				if (fileStream != null)
				{
					fileStream.Close();
					fileStream.Dispose();
					fileStream = null;
				}
			}
		}
	}
}
