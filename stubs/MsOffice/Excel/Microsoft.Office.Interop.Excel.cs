// Plain stand-in for the Excel interop assembly (Excel itself can't be had here): the members the
// conversion plug-in (DalleMex.Conversion.MsOffice12) calls. A workbook is the text of its input file; SaveAs, PrintOut and
// ExportAsFixedFormat write it as HTML, PostScript or a PDF (office's StandInFile), and a save in a
// workbook format copies the input. Not Microsoft's library.
using System.Collections;
using System.Diagnostics;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
	public enum XlFileFormat { xlUnicodeText = 42, xlExcel8 = 56, xlHtml = 44, xlOpenXMLWorkbook = 51, xlOpenXMLWorkbookMacroEnabled = 52 }
	public enum XlSaveAsAccessMode { xlNoChange = 1, xlExclusive = 3 }
	public enum XlSaveAction { xlSaveChanges = 1, xlDoNotSaveChanges = 2 }
	public enum XlSaveConflictResolution { xlLocalSessionChanges = 2 }
	public enum XlFixedFormatType { xlTypePDF = 0 }
	public enum XlFixedFormatQuality { xlQualityStandard = 0 }

	public class _Application
	{
		public bool Visible, DisplayAlerts;
		public readonly Workbooks Workbooks = new Workbooks();
		readonly Process process = StandInFile.StartApplication("excel");

		public void Quit()
		{
			StandInFile.QuitApplication(process);
		}
	}

	public class ApplicationClass : _Application
	{
	}

	public class Workbooks
	{
		public _Workbook Open(string filename, object updateLinks, object readOnly, object format, object password,
			object writeResPassword, object ignoreReadOnlyRecommended, object origin, object delimiter, object editable,
			object notify, object converter, object addToMru, object local, object corruptLoad)
		{
			return new _Workbook(new StandInFile(filename));
		}
	}

	public class WebOptions
	{
		public bool OrganizeInFolder, RelyOnCSS, RelyOnVML, UseLongFileNames;
		public int PixelsPerInch;
		public MsoScreenSize ScreenSize;
		public void UseDefaultFolderSuffix() { }
	}

	public class CustomView { public void Delete() { } }

	public class CustomViews
	{
		public int Count { get { return 0; } }
		public CustomView this[object index] { get { return null; } }
	}

	public class PageSetup
	{
		public void set_PrintQuality(object index, object value) { }
	}

	public class _Worksheet { public readonly PageSetup PageSetup = new PageSetup(); }
	public class _Chart { public readonly PageSetup PageSetup = new PageSetup(); }

	public class _Workbook
	{
		readonly StandInFile file;
		internal _Workbook(StandInFile file) { this.file = file; }

		public readonly WebOptions WebOptions = new WebOptions();
		public readonly CustomViews CustomViews = new CustomViews();
		/// <summary>One worksheet: the stand-in keeps the workbook's text only.</summary>
		public IEnumerable Sheets { get { return new object[] { new _Worksheet() }; } }
		public bool Saved;

		public XlFileFormat FileFormat
		{
			get { return file.FileName.ToLower().EndsWith(".xls") ? XlFileFormat.xlExcel8 : XlFileFormat.xlOpenXMLWorkbook; }
		}

		public void SaveAs(object filename, object fileFormat, object password, object writeResPassword, object readOnlyRecommended,
			object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution, object addToMru, object textCodepage,
			object textVisualLayout, object local)
		{
			switch ((XlFileFormat)fileFormat)
			{
				case XlFileFormat.xlHtml: file.SaveHtml((string)filename); break;
				case XlFileFormat.xlUnicodeText: file.SaveText((string)filename); break;
				default: file.SaveCopy((string)filename); break;
			}
		}

		public void PrintOut(object from, object to, object copies, object preview, object activePrinter, object printToFile,
			object collate, object prToFileName)
		{
			file.SavePostScript((string)prToFileName);
		}

		public void ExportAsFixedFormat(XlFixedFormatType type, object filename, object quality, object includeDocProperties,
			object ignorePrintAreas, object from, object to, object openAfterPublish, object fixedFormatExtClassPtr)
		{
			file.SavePdf((string)filename);
		}

		public void Close(object saveChanges, object filename, object routeWorkbook) { }
	}
}
