// Plain stand-in for the InfoPath interop assembly (InfoPath itself can't be had here): the members the
// conversion plug-in (DalleMex.Conversion.MsOffice12) calls. A form is the text of its XML file; View.Export writes it as MHTML or
// a PDF (office's StandInFile). DalleMex.Conversion.MsOffice12 creates the application by its ProgID, which Mono does not
// activate, so on Mono the InfoPath task stops there. Not Microsoft's library.
using System.Diagnostics;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.InfoPath.SemiTrust
{
	public class _Application2
	{
		public readonly XDocuments XDocuments = new XDocuments();
		readonly Process process = StandInFile.StartApplication("infopath");

		public void RegisterSolution(string solutionURL, object behavior) { }
		public void UnregisterSolution(string solutionURL) { }

		public void Quit(bool force)
		{
			StandInFile.QuitApplication(process);
		}
	}

	public class Application : _Application2
	{
	}

	public class XDocuments
	{
		public XDocument Open(object input, int behavior)
		{
			return new XDocument(new StandInFile((string)input));
		}
	}

	public class XDocument
	{
		public readonly View View;
		internal XDocument(StandInFile file) { View = new View(file); }
	}

	public class View
	{
		readonly StandInFile file;
		internal View(StandInFile file) { this.file = file; }

		public void Export(string url, string format)
		{
			if (format == "PDF") file.SavePdf(url);
			else file.SaveMhtml(url);
		}
	}
}
