// Plain stand-in for the CAD program (it can't be had here), started by the Custom plug-in's (DalleMex.Conversion.Custom)
// HNCreateAutoCadPdfTask as "CadPdf.exe <drawing> <outputFolder>". It writes <outputFolder>/<drawing name>.pdf:
// one A4 page naming the drawing, then the texts of a DXF drawing's TEXT and MTEXT entities (a DWG's
// binary content is not read; its page names only its version code).
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

class CadPdf
{
	static int Main(string[] args)
	{
		if (args.Length != 2 || !File.Exists(args[0]))
		{
			Console.Error.WriteLine("usage: CadPdf <drawing> <outputFolder>");
			return 1;
		}
		List<string> lines = new List<string>();
		lines.Add("Drawing: " + Path.GetFileName(args[0]));
		if (Path.GetExtension(args[0]).ToLower() == ".dxf") lines.AddRange(texts(File.ReadAllLines(args[0])));
		else
		{
			byte[] version = new byte[6];
			using (FileStream dwg = File.OpenRead(args[0])) dwg.Read(version, 0, 6);
			lines.Add("Version: " + System.Text.Encoding.ASCII.GetString(version));
		}

		GlobalFontSettings.FontResolver = new FontResolver();
		PdfDocument pdf = new PdfDocument();
		pdf.Info.Title = Path.GetFileNameWithoutExtension(args[0]);
		PdfPage page = pdf.AddPage();
		XFont font = new XFont("DejaVu Sans", 11);
		using (XGraphics graphics = XGraphics.FromPdfPage(page))
		{
			double y = 50;
			foreach (string line in lines)
			{
				if (y > page.Height.Point - 50) break;
				graphics.DrawString(line, font, XBrushes.Black, 50, y);
				y += 16;
			}
		}
		pdf.Save(Path.Combine(args[1], Path.GetFileNameWithoutExtension(args[0]) + ".pdf"));
		return 0;
	}

	/// <summary>
	/// The values of group codes 1 and 3 (text and its leading chunks) of TEXT and MTEXT entities, read
	/// from the DXF's code/value line pairs; MTEXT paragraph breaks become spaces.
	/// </summary>
	static List<string> texts(string[] dxf)
	{
		List<string> result = new List<string>();
		string entity = "", text = "";
		for (int i = 0; i + 1 < dxf.Length; i += 2)
		{
			string code = dxf[i].Trim(), value = dxf[i + 1];
			if (code == "0") entity = value.Trim();
			else if (entity == "TEXT" || entity == "MTEXT")
			{
				if (code == "3") text += value;
				else if (code == "1")
				{
					result.Add((text + value).Replace("\\P", " "));
					text = "";
				}
			}
		}
		return result;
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
}
