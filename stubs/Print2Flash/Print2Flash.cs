// Plain stand-in for the Print2Flash converter program (it can't be had here), started by the Flash
// plug-in (DalleMex.Conversion.Flash) as "Print2Flash.exe <input> <output> [/Orientation:1|2] [/DocInfoFile:<xml>]".
// It writes a plain SWF movie with one empty A4 frame per page of a PDF input (one frame for other
// files), portrait or landscape as asked; the hyperlinks file is not used.
using System;
using System.Collections.Generic;
using System.IO;

class Print2Flash
{
	static int Main(string[] args)
	{
		List<string> files = new List<string>();
		bool landscape = false;
		foreach (string arg in args)
		{
			if (arg.StartsWith("/Orientation:") || arg.StartsWith("/DocInfoFile:")) landscape |= arg == "/Orientation:2";
			else files.Add(arg);
		}
		if (files.Count != 2 || !File.Exists(files[0]))
		{
			Console.Error.WriteLine("usage: Print2Flash <input> <output> [/Orientation:1|2] [/DocInfoFile:<xml>]");
			return 1;
		}
		int frames = Path.GetExtension(files[0]).ToLower() == ".pdf"
			? PdfSharp.Pdf.IO.PdfReader.Open(files[0], PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).PageCount : 1;
		int width = 595 * 20, height = 842 * 20;
		if (landscape) { width = 842 * 20; height = 595 * 20; }

		MemoryStream body = new MemoryStream();
		// frame size: a RECT of 16-bit fields (Xmin, Xmax, Ymin, Ymax in twips) after their 5-bit size
		string rect = ("10000" + bits16(0) + bits16(width) + bits16(0) + bits16(height)).PadRight(72, '0');
		for (int i = 0; i < rect.Length; i += 8) body.WriteByte(Convert.ToByte(rect.Substring(i, 8), 2));
		body.Write(new byte[] { 0, 12, (byte)frames, (byte)(frames >> 8) }, 0, 4);   // 12 frames/s, frame count
		for (int i = 0; i < frames; i++) body.Write(new byte[] { 0x40, 0 }, 0, 2);  // ShowFrame
		body.Write(new byte[] { 0, 0 }, 0, 2);                                      // End

		int length = 8 + (int)body.Length;
		using (FileStream swf = File.Create(files[1]))
		{
			swf.Write(new byte[] { (byte)'F', (byte)'W', (byte)'S', 10, (byte)length, (byte)(length >> 8), (byte)(length >> 16), (byte)(length >> 24) }, 0, 8);
			body.WriteTo(swf);
		}
		return 0;
	}

	static string bits16(int value)
	{
		return Convert.ToString(value, 2).PadLeft(16, '0');
	}
}
