// Plain stand-in for the Visio interop assembly (Visio itself can't be had here): the members the
// conversion plug-in (DalleMex.Conversion.MsOffice12) calls. A drawing is the text of its input file; PrintOut, ExportAsFixedFormat
// and the "SaveAsWeb" add-on write it as PostScript, a PDF or HTML (office's StandInFile), and SaveAs
// copies the input. Not Microsoft's library.
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Visio
{
	public enum VisWindowStates { visWSMinimized = 2 }
	public enum VisPrintOutRange { visPrintAll = 0 }
	public enum VisFixedFormatTypes { visFixedFormatPDF = 1 }
	public enum VisDocExIntent { visDocExIntentPrint = 1 }

	public class Window { public int WindowState; }

	public class ApplicationClass
	{
		public bool Visible;
		public short AlertResponse, ScreenUpdating;
		public readonly Window ActiveWindow = new Window();
		public readonly Documents Documents = new Documents();
		readonly Process process = StandInFile.StartApplication("visio");

		public Addons Addons { get { return new Addons(this); } }

		public void Quit()
		{
			StandInFile.QuitApplication(process);
		}
	}

	public class Documents
	{
		internal Document Active;

		public Document Open(string fileName)
		{
			return Active = new Document(new StandInFile(fileName));
		}
	}

	public class Addons
	{
		readonly ApplicationClass application;
		internal Addons(ApplicationClass application) { this.application = application; }
		public Addon this[object index] { get { return new Addon(application, (string)index); } }
	}

	/// <summary>The only add-on the stand-in knows: "SaveAsWeb", which writes the active drawing to /target="file" as HTML.</summary>
	public class Addon
	{
		readonly ApplicationClass application;
		readonly string name;
		internal Addon(ApplicationClass application, string name) { this.application = application; this.name = name; }

		public void Run(string arguments)
		{
			Match target = Regex.Match(arguments, "/target=\"([^\"]*)\"");
			if (name != "SaveAsWeb" || !target.Success) throw new System.Runtime.InteropServices.COMException("Add-on '" + name + "' can't run '" + arguments + "'");
			application.Documents.Active.File.SaveHtml(target.Groups[1].Value);
		}
	}

	public class Document
	{
		internal readonly StandInFile File;
		internal Document(StandInFile file) { File = file; }

		public short PrintPagesAcross, PrintPagesDown;
		public bool PrintFitOnPages, Saved;

		public void SaveAs(string fileName)
		{
			File.SaveCopy(fileName);
		}

		public void PrintOut(VisPrintOutRange printRange, int fromPage, int toPage, bool scaleCurrentViewToPaper, string printerName,
			bool printToFile, string outputFilename, int copies, bool collate, bool colorAsBlack)
		{
			File.SavePostScript(outputFilename);
		}

		public void ExportAsFixedFormat(VisFixedFormatTypes fixedFormat, string outputFileName, VisDocExIntent intent, VisPrintOutRange printRange,
			int fromPage, int toPage, bool colorAsBlack, bool includeBackground, bool includeDocumentProperties, bool includeStructureTags,
			bool useISO19005_1, object fixedFormatExtClass)
		{
			File.SavePdf(outputFileName);
		}

		public void Close() { }
	}
}
