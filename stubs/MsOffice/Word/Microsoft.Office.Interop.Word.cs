// Plain stand-in for the Word interop assembly (Word itself can't be had here): the members the
// conversion plug-in (DalleMex.Conversion.MsOffice12) calls. A document is the text of its input file (and the pictures inserted
// into it); SaveAs, PrintOut and ExportAsFixedFormat write it as text, HTML, MHTML, PostScript, a
// minimal .docx or a PDF (office's StandInFile). Not Microsoft's library.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Security;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
	public enum WdSaveFormat { wdFormatDocument = 0, wdFormatText = 2, wdFormatHTML = 8, wdFormatWebArchive = 9, wdFormatXMLDocument = 12, wdFormatXMLDocumentMacroEnabled = 13 }
	public enum WdOpenFormat { wdOpenFormatAuto = 0 }
	public enum WdViewType { wdNormalView = 1 }
	public enum WdProtectionType { wdNoProtection = -1 }
	public enum WdExportFormat { wdExportFormatPDF = 17 }
	public enum WdExportOptimizeFor { wdExportOptimizeForPrint = 0 }
	public enum WdExportRange { wdExportAllDocument = 0 }
	public enum WdExportItem { wdExportDocumentWithMarkup = 7 }
	public enum WdExportCreateBookmarks { wdExportCreateHeadingBookmarks = 1 }
	public enum WdAlertLevel { wdAlertsNone = 0 }
	public enum WdSaveOptions { wdDoNotSaveChanges = 0, wdSaveChanges = -1 }

	public class Options
	{
		public int SaveInterval;
		public bool BackgroundSave, CheckSpellingAsYouType, CheckGrammarAsYouType, CheckGrammarWithSpelling, PrintBackground, UpdateFieldsAtPrint, UpdateLinksAtPrint;
	}

	public class Application
	{
		public bool Visible;
		public WdAlertLevel DisplayAlerts;
		public readonly Options Options = new Options();
		public readonly Documents Documents;
		public readonly Selection Selection = new Selection();
		readonly Process process;

		public Application()
		{
			Documents = new Documents(this);
			process = StandInFile.StartApplication("winword");
		}

		public void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument)
		{
			StandInFile.QuitApplication(process);
		}
	}

	public class ApplicationClass : Application
	{
	}

	public class Documents
	{
		readonly Application application;
		internal Documents(Application application) { this.application = application; }

		public Document Open(ref object fileName, ref object confirmConversions, ref object readOnly, ref object addToRecentFiles,
			ref object passwordDocument, ref object passwordTemplate, ref object revert, ref object writePasswordDocument,
			ref object writePasswordTemplate, ref object format, ref object encoding, ref object visible, ref object openAndRepair,
			ref object documentDirection, ref object noEncodingDialog, ref object xmlTransform)
		{
			return new Document(new StandInFile((string)fileName));
		}

		public Document Add(ref object template, ref object newTemplate, ref object documentType, ref object visible)
		{
			Document document = new Document(new StandInFile(null));
			application.Selection.Document = document;
			return document;
		}
	}

	public class Selection
	{
		internal Document Document;
		public InlineShapes InlineShapes { get { return new InlineShapes(Document); } }
	}

	public class InlineShapes
	{
		readonly Document document;
		internal InlineShapes(Document document) { this.document = document; }

		public object AddPicture(string fileName, ref object linkToFile, ref object saveWithDocument, ref object range)
		{
			document.File.Pictures.Add(Path.GetFullPath(fileName));
			return null;
		}
	}

	public class View { public WdViewType Type; }
	public class Window { public readonly View View = new View(); }
	public class TableOfContents { public void Update() { } }
	public class Index { public void Update() { } }

	public class _Document
	{
		internal readonly StandInFile File;
		internal _Document(StandInFile file) { File = file; }

		public readonly Window ActiveWindow = new Window();
		public bool IsMasterDocument { get { return false; } }
		public WdProtectionType ProtectionType { get { return WdProtectionType.wdNoProtection; } }
		/// <summary>The stand-in computes no tables of contents or indexes, so there are none to update.</summary>
		public IEnumerable TablesOfContents { get { return new TableOfContents[0]; } }
		public IEnumerable Indexes { get { return new Index[0]; } }
		public bool TrackRevisions, ShowRevisions;
		public void AcceptAllRevisions() { }
		public void RejectAllRevisions() { }

		public int SaveFormat
		{
			get { return (int)(".docx".Equals(Path.GetExtension(File.FileName ?? ".docx")) ? WdSaveFormat.wdFormatXMLDocument : WdSaveFormat.wdFormatDocument); }
		}

		public void SaveAs(ref object fileName, ref object fileFormat, ref object lockComments, ref object password,
			ref object addToRecentFiles, ref object writePassword, ref object readOnlyRecommended, ref object embedTrueTypeFonts,
			ref object saveNativePictureFormat, ref object saveFormsData, ref object saveAsAOCELetter, ref object encoding,
			ref object insertLineBreaks, ref object allowSubstitutions, ref object lineEnding, ref object addBiDiMarks)
		{
			string file = (string)fileName;
			switch ((WdSaveFormat)Convert.ToInt32(fileFormat))
			{
				case WdSaveFormat.wdFormatText: File.SaveText(file); break;
				case WdSaveFormat.wdFormatHTML: File.SaveHtml(file); break;
				case WdSaveFormat.wdFormatWebArchive: File.SaveMhtml(file); break;
				default:
					if (File.FileName != null && Path.GetExtension(file).ToLower() == Path.GetExtension(File.FileName).ToLower()) File.SaveCopy(file);
					else saveDocx(file);
					break;
			}
		}

		/// <summary>A minimal WordprocessingML package with the document's paragraphs.</summary>
		void saveDocx(string file)
		{
			System.IO.File.Delete(file);
			using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
			{
				Action<string, string> add = delegate(string name, string text)
				{
					using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open())) writer.Write(text);
				};
				add("[Content_Types].xml", "<?xml version=\"1.0\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
				add("_rels/.rels", "<?xml version=\"1.0\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
				string body = "";
				foreach (string paragraph in File.Paragraphs) body += "<w:p><w:r><w:t xml:space=\"preserve\">" + SecurityElement.Escape(paragraph) + "</w:t></w:r></w:p>";
				add("word/document.xml", "<?xml version=\"1.0\"?><w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>" + body + "</w:body></w:document>");
			}
		}

		/// <summary>Printing to a file (printToFile) writes PostScript.</summary>
		public void PrintOut(ref object background, ref object append, ref object range, ref object outputFileName,
			ref object from, ref object to, ref object item, ref object copies, ref object pages, ref object pageType,
			ref object printToFile, ref object collate, ref object activePrinterMacGX, ref object manualDuplexPrint,
			ref object printZoomColumn, ref object printZoomRow, ref object printZoomPaperWidth, ref object printZoomPaperHeight)
		{
			File.SavePostScript((string)outputFileName);
		}

		public void ExportAsFixedFormat(string outputFileName, WdExportFormat exportFormat, bool openAfterExport,
			WdExportOptimizeFor optimizeFor, WdExportRange range, int from, int to, WdExportItem item, bool includeDocProps,
			bool keepIRM, WdExportCreateBookmarks createBookmarks, bool docStructureTags, bool bitmapMissingFonts,
			bool useISO19005_1, ref object fixedFormatExtClassPtr)
		{
			File.SavePdf(outputFileName);
		}

		public void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument)
		{
		}
	}

	public class Document : _Document
	{
		internal Document(StandInFile file) : base(file) { }
	}
}
