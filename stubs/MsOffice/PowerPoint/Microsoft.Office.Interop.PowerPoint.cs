// Plain stand-in for the PowerPoint interop assembly (PowerPoint itself can't be had here): the members
// the conversion plug-in (DalleMex.Conversion.MsOffice12) calls. A presentation is the text of its input file; SaveAs, PrintOut and
// ExportAsFixedFormat write it as HTML, XML, PostScript or a PDF (office's StandInFile), and a save in
// a presentation format copies the input. Not Microsoft's library.
using System.Diagnostics;
using System.Xml;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
	public enum PpSaveAsFileType { ppSaveAsPresentation = 1, ppSaveAsHTML = 12, ppSaveAsXMLPresentation = 34, ppSaveAsOpenXMLPresentation = 24, ppSaveAsOpenXMLPresentationMacroEnabled = 25, ppSaveAsPDF = 32 }
	public enum PpFixedFormatType { ppFixedFormatTypePDF = 2 }
	public enum PpFixedFormatIntent { ppFixedFormatIntentPrint = 2 }
	public enum PpPrintHandoutOrder { ppPrintHandoutVerticalFirst = 1 }
	public enum PpPrintOutputType { ppPrintOutputSlides = 1 }
	public enum PpPrintRangeType { ppPrintAll = 1 }
	public enum PpWindowState { ppWindowMinimized = 2 }
	public enum PpAlertLevel { ppAlertsNone = 1 }

	public class _Application
	{
		public PpWindowState WindowState;
		public MsoTriState Visible;
		public PpAlertLevel DisplayAlerts;
		public readonly Presentations Presentations = new Presentations();
		readonly Process process = StandInFile.StartApplication("powerpnt");

		public void Quit()
		{
			StandInFile.QuitApplication(process);
		}
	}

	public class ApplicationClass : _Application
	{
	}

	public class Presentations
	{
		public _Presentation Open(string fileName, MsoTriState readOnly, MsoTriState untitled, MsoTriState withWindow)
		{
			return new _Presentation(new StandInFile(fileName));
		}
	}

	public class WebOptions
	{
		public MsoTriState OrganizeInFolder, RelyOnVML, UseLongFileNames;
		public MsoScreenSize ScreenSize;
		public void UseDefaultFolderSuffix() { }
	}

	public class PrintOptions { public MsoTriState PrintInBackground; }

	public class _Presentation
	{
		readonly StandInFile file;
		internal _Presentation(StandInFile file) { this.file = file; }

		public readonly WebOptions WebOptions = new WebOptions();
		public readonly PrintOptions PrintOptions = new PrintOptions();
		public MsoTriState Saved;

		public void SaveAs(string fileName, PpSaveAsFileType fileFormat, MsoTriState embedTrueTypeFonts)
		{
			switch (fileFormat)
			{
				case PpSaveAsFileType.ppSaveAsHTML: file.SaveHtml(fileName); break;
				case PpSaveAsFileType.ppSaveAsPDF: file.SavePdf(fileName); break;
				case PpSaveAsFileType.ppSaveAsXMLPresentation:
					XmlDocument xml = new XmlDocument();
					xml.AppendChild(xml.CreateElement("presentation"));
					foreach (string paragraph in file.Paragraphs) xml.DocumentElement.AppendChild(xml.CreateElement("p")).InnerText = paragraph;
					xml.Save(fileName);
					break;
				default: file.SaveCopy(fileName); break;
			}
		}

		public void PrintOut(int from, int to, string printToFile, int copies, MsoTriState collate)
		{
			file.SavePostScript(printToFile);
		}

		public void ExportAsFixedFormat(string path, PpFixedFormatType fixedFormatType, PpFixedFormatIntent intent, MsoTriState frameSlides,
			PpPrintHandoutOrder handoutOrder, PpPrintOutputType outputType, MsoTriState printHiddenSlides, object printRange,
			PpPrintRangeType rangeType, string slideShowName, bool includeDocProperties, bool keepIRMSettings, bool docStructureTags,
			bool bitmapMissingFonts, bool useISO19005_1, object externalExporter)
		{
			file.SavePdf(path);
		}

		public void Close() { }
	}
}
