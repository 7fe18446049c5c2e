// Plain stand-in for the ExtractHyperlinks.exe tool that the Flash plug-in (DalleMex.Conversion.Flash) runs beside itself
// as "ExtractHyperlinks.exe -i <pdf> -o <xml>": it writes the PDF's URI link annotations as
// <Hyperlinks><Link Page="n" Left Top Right Bottom Url/></Hyperlinks> (PDF points), read with PDFsharp.
using System;
using System.Xml;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.IO;

class ExtractHyperlinks
{
	static int Main(string[] args)
	{
		int i = Array.IndexOf(args, "-i"), o = Array.IndexOf(args, "-o");
		if (i < 0 || o < 0 || i + 1 >= args.Length || o + 1 >= args.Length)
		{
			Console.Error.WriteLine("usage: ExtractHyperlinks -i <pdf> -o <xml>");
			return 1;
		}
		PdfDocument pdf = PdfReader.Open(args[i + 1], PdfDocumentOpenMode.Import);
		XmlDocument xml = new XmlDocument();
		XmlElement root = (XmlElement)xml.AppendChild(xml.CreateElement("Hyperlinks"));
		for (int page = 0; page < pdf.PageCount; page++)
		{
			foreach (PdfAnnotation annotation in pdf.Pages[page].Annotations)
			{
				PdfDictionary action = annotation.Elements.GetDictionary("/A");
				if (annotation.Elements.GetName("/Subtype") != "/Link" || action == null || action.Elements.GetString("/URI") == "") continue;
				XmlElement link = (XmlElement)root.AppendChild(xml.CreateElement("Link"));
				link.SetAttribute("Page", (page + 1).ToString());
				link.SetAttribute("Left", annotation.Rectangle.X1.ToString());
				link.SetAttribute("Top", annotation.Rectangle.Y2.ToString());
				link.SetAttribute("Right", annotation.Rectangle.X2.ToString());
				link.SetAttribute("Bottom", annotation.Rectangle.Y1.ToString());
				link.SetAttribute("Url", action.Elements.GetString("/URI"));
			}
		}
		xml.Save(args[o + 1]);
		return 0;
	}
}
