// Plain stand-in for the Office core interop assembly ("office"): the two enums the conversion
// plug-in (DalleMex.Conversion.MsOffice12) passes, and StandInFile, this stand-in's own helper shared by the Word, Excel,
// PowerPoint, Visio and InfoPath stand-ins: it reads the text of an input file and writes the output
// files they are asked for (text, HTML, MHTML, PostScript, a PDF made with PDFsharp). Not Microsoft's library.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Web;
using System.Xml;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Microsoft.Office.Core
{
	public enum MsoTriState { msoTrue = -1, msoFalse = 0 }

	public enum MsoScreenSize { msoScreenSize800x600 = 2 }

	/// <summary>An opened input file: its paragraphs of text and the pictures inserted into it.</summary>
	public class StandInFile
	{
		public readonly string FileName;
		public readonly List<string> Paragraphs = new List<string>();
		public readonly List<string> Pictures = new List<string>();

		public StandInFile(string fileName)
		{
			FileName = fileName;
			if (fileName == null) return;
			if (!File.Exists(fileName)) throw new System.Runtime.InteropServices.COMException("File not found: " + fileName);
			string extension = Path.GetExtension(fileName).ToLower();
			if (extension == ".txt" || extension.StartsWith(".htm"))
			{
				foreach (string line in File.ReadAllLines(fileName))
					Paragraphs.Add(HttpUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(line, "<[^>]*>", "")));
			}
			else if (extension == ".xml")
			{
				XmlDocument xml = new XmlDocument();
				xml.Load(fileName);
				Paragraphs.Add(xml.DocumentElement.InnerText);
			}
			else if (extension.EndsWith("x") || extension.EndsWith("m"))
				readPackage();
		}

		/// <summary>An Office Open XML package: the paragraphs (p, si, Text elements) of its document, strings, slide and page parts.</summary>
		void readPackage()
		{
			using (ZipArchive zip = ZipFile.OpenRead(FileName))
			{
				foreach (ZipArchiveEntry entry in zip.Entries)
				{
					if (!entry.FullName.EndsWith(".xml") || !(entry.FullName == "word/document.xml" || entry.FullName == "xl/sharedStrings.xml"
						|| entry.FullName.StartsWith("ppt/slides/") || entry.FullName.StartsWith("visio/pages/"))) continue;
					XmlDocument xml = new XmlDocument();
					using (Stream stream = entry.Open()) xml.Load(stream);
					foreach (XmlElement element in xml.SelectNodes("//*[local-name()='p' or local-name()='si' or local-name()='Text']"))
					{
						// the shown text (t elements), not field instructions
						string text = element.LocalName == "Text" ? element.InnerText : "";
						foreach (XmlNode t in element.SelectNodes(".//*[local-name()='t']")) text += t.InnerText;
						Paragraphs.Add(text);
					}
				}
			}
		}

		public string Text
		{
			get { return string.Join(Environment.NewLine, Paragraphs.ToArray()); }
		}

		public void SaveText(string file)
		{
			File.WriteAllText(file, Text);
		}

		/// <summary>The HTML page; pictures are linked from resourceFolder (as the web page's "_files" folder holds them).</summary>
		string html(string resourceFolder)
		{
			StringBuilder page = new StringBuilder("<html><head><title>" + HttpUtility.HtmlEncode(Path.GetFileName(FileName)) + "</title></head><body>\n");
			foreach (string paragraph in Paragraphs) page.AppendFormat("<p>{0}</p>\n", HttpUtility.HtmlEncode(paragraph));
			for (int i = 0; i < Pictures.Count; i++) page.AppendFormat("<img src=\"{0}/image{1:000}{2}\" />\n", resourceFolder, i + 1, Path.GetExtension(Pictures[i]));
			return page.Append("</body></html>\n").ToString();
		}

		/// <summary>A web page: the HTML file and beside it the folder "&lt;name&gt;_files" with its file list and pictures.</summary>
		public void SaveHtml(string file)
		{
			string folderName = Path.GetFileNameWithoutExtension(file) + "_files";
			string folder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), folderName);
			Directory.CreateDirectory(folder);
			StringBuilder list = new StringBuilder("<xml xmlns:o=\"urn:schemas-microsoft-com:office:office\">\n <o:MainFile HRef=\"../" + Path.GetFileName(file) + "\"/>\n");
			for (int i = 0; i < Pictures.Count; i++)
			{
				string name = string.Format("image{0:000}{1}", i + 1, Path.GetExtension(Pictures[i]));
				File.Copy(Pictures[i], Path.Combine(folder, name), true);
				list.AppendFormat(" <o:File HRef=\"{0}\"/>\n", name);
			}
			File.WriteAllText(Path.Combine(folder, "filelist.xml"), list.Append(" <o:File HRef=\"filelist.xml\"/>\n</xml>\n").ToString());
			File.WriteAllText(file, html(folderName));
		}

		public void SaveMhtml(string file)
		{
			File.WriteAllText(file, "MIME-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"part\"\r\n\r\n--part\r\nContent-Type: text/html; charset=\"utf-8\"\r\n\r\n" + html("") + "\r\n--part--\r\n");
		}

		public void SavePostScript(string file)
		{
			StringBuilder ps = new StringBuilder("%!PS-Adobe-3.0\n/Helvetica findfont 11 scalefont setfont\n");
			int y = 800;
			foreach (string paragraph in Paragraphs)
			{
				if (y < 40) { ps.Append("showpage\n"); y = 800; }
				ps.AppendFormat("40 {0} moveto ({1}) show\n", y, paragraph.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)"));
				y -= 14;
			}
			File.WriteAllText(file, ps.Append("showpage\n").ToString());
		}

		/// <summary>The input file itself, for a save in its own format.</summary>
		public void SaveCopy(string file)
		{
			if (Path.GetFullPath(file) != Path.GetFullPath(FileName)) File.Copy(FileName, file, true);
		}

		/// <summary>A4 pages with the paragraphs, wrapped at the margins, then the pictures.</summary>
		public void SavePdf(string file)
		{
			if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new FontResolver();
			PdfDocument pdf = new PdfDocument();
			pdf.Info.Title = Path.GetFileNameWithoutExtension(FileName);
			XFont font = new XFont("DejaVu Sans", 11);
			XGraphics graphics = null;
			double y = 0, width = 0, bottom = 0;
			Action newPage = delegate
			{
				if (graphics != null) graphics.Dispose();
				PdfPage page = pdf.AddPage();
				graphics = XGraphics.FromPdfPage(page);
				width = page.Width.Point - 100;
				bottom = page.Height.Point - 50;
				y = 50;
			};
			newPage();
			foreach (string paragraph in Paragraphs)
			{
				string line = "";
				foreach (string word in (paragraph.Length == 0 ? " " : paragraph).Split(' '))
				{
					if (line.Length > 0 && graphics.MeasureString(line + " " + word, font).Width > width)
					{
						if (y > bottom) newPage();
						graphics.DrawString(line, font, XBrushes.Black, 50, y);
						y += 14;
						line = word;
					}
					else line = line.Length == 0 ? word : line + " " + word;
				}
				if (y > bottom) newPage();
				graphics.DrawString(line, font, XBrushes.Black, 50, y);
				y += 18;
			}
			foreach (string picture in Pictures)
			{
				using (XImage image = XImage.FromFile(picture))
				{
					double scale = Math.Min(1, width / image.PointWidth);
					if (y + image.PointHeight * scale > bottom) newPage();
					graphics.DrawImage(image, 50, y, image.PointWidth * scale, image.PointHeight * scale);
					y += image.PointHeight * scale + 10;
				}
			}
			graphics.Dispose();
			pdf.Save(file);
		}

		/// <summary>Every typeface is Debian's DejaVu Sans (fonts-dejavu-core).</summary>
		class FontResolver : IFontResolver
		{
			public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
			{
				return new FontResolverInfo("DejaVuSans");
			}

			public byte[] GetFont(string faceName)
			{
				return File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf");
			}
		}

		/// <summary>
		/// Starts the stand-in process of the application (stubs/MsOffice/Application, built under the
		/// application's process name beside this assembly), which runs until Quit closes its input.
		/// </summary>
		public static Process StartApplication(string processName)
		{
			ProcessStartInfo start = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(typeof(StandInFile).Assembly.Location), processName));
			start.UseShellExecute = false;
			start.RedirectStandardInput = true;
			return Process.Start(start);
		}

		public static void QuitApplication(Process process)
		{
			try { process.StandardInput.Close(); process.WaitForExit(5000); }
			catch { }
		}
	}
}
