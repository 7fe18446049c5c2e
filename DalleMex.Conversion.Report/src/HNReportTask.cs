/*
 * Fills a .docx template with report items and merges the result with every item attachment into
 * one PDF through a separate compound-PDF queue. The template is unzipped into temp folders.
 * Fields whose instruction text holds an escaped <name> are found with regexes, and report-level
 * fields are replaced. The block between the ReportItemStart and ReportItemEnd markers is cut out
 * and repeated once per item. Attachments are written to numbered folders and listed after the
 * docx in a compound XML file. A sub-request is then queued and polled every second. The queue
 * settings are static fields, so all instances share the values set by the most recent
 * constructor.
 */
namespace DalleMex.Conversion.Report
{
	using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Reflection;
    using System.Security;
    using System.Text;
    using System.Text.RegularExpressions;

    using log4net;

    using DalleMex.Common.Configuration.Conversions;
    using DalleMex.Common.Transformation;
    using DalleMex.Common.Utilities;
    using DalleMex.Conversion.Pdf;
    using DalleMex.Conversion.Report.MultiText;

	public class HNReportTask : HNTask
	{
        private static readonly ILog log = LogManager
            .GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Static, so each new HNReportTask overwrites these for every instance.
		/// </summary>
		private static string compoundPdfQueueFolder = null;
        private static string compoundPdfRequestType = null;
        private static HNQueue compoundPdfQueue = null;
        /// <summary>
        /// Used when compoundPdfRequestPriority is not configured.
        /// </summary>
        private static HNRequestPriority compoundPdfRequestPriority = HNRequestPriority.Medium;

        public HNReportTask(CfgTask cfgTask)
            : base(cfgTask)
        {
            compoundPdfQueueFolder = configuredProperties["compoundPdfQueueFolder"];
            compoundPdfRequestType = configuredProperties["compoundPdfRequestType"];
            // Matching is case-insensitive; an unknown value such as "urgent" falls back to
            // Medium.
            if (!string.IsNullOrEmpty(configuredProperties["compoundPdfRequestPriority"]))
            {
                switch (configuredProperties["compoundPdfRequestPriority"].ToLower())
                {
                    case "high": 
                        compoundPdfRequestPriority = HNRequestPriority.High;
                        break;
                    case "medium":
                        compoundPdfRequestPriority = HNRequestPriority.Medium;
                        break;
                    case "low":
                        compoundPdfRequestPriority = HNRequestPriority.Low;
                        break;
                    case "multi":
                        compoundPdfRequestPriority = HNRequestPriority.Multi;
                        break;
                    default:
                        compoundPdfRequestPriority = HNRequestPriority.Medium;
                        break;
                }
            }

            compoundPdfQueue = new HNQueue(compoundPdfQueueFolder);
        }

		/// <summary>
		/// Reads its settings from properties. On any failure the report is skipped with a warning
		/// when OnError is "continue"; otherwise the error is logged and rethrown.
		/// </summary>
		protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, 
            NameValueCollection properties)
		{
			string reportTemplate = properties["reportTemplate"];
            string tempFolder     = properties["tempFolder"];
            string outputFile     = properties["outputFile"];
            string reportTitle    = properties["reportTitle"];
            string reportDate     = properties["reportDate"];
            string layoutMode     = properties["layoutMode"];

            string templateDir    = null;
            string attachmentsDir = null;
            string docxDir        = null;
            
            try
            {
                // File.Exists also returns false for a null or empty path, so a missing
                // reportTemplate property fails here.
                if(!File.Exists(reportTemplate))
                {
                    throw new Exception(string.Format("Template '{0}' does not exist", reportTemplate));
                }

                if(string.IsNullOrEmpty(tempFolder))
                {
                    // Without a configured temp folder, the work files go under the request's own
                    // folder.
                    tempFolder = Path.Combine(request.FolderPath, "temp");
                }

                if(!Directory.Exists(tempFolder))
                {
                    Directory.CreateDirectory(tempFolder);
                }

                if(!Directory.Exists(Path.GetDirectoryName(outputFile)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
                }

                try
                {
                    // Removes any old output first; a failed delete, for example on a locked file,
                    // is ignored.
                    if(File.Exists(outputFile))
                    {
                        File.Delete(outputFile);
                    }
                }
                catch
                {
                }

                // Any value other than "table" gets the paragraph handling in the layout switch
                // below.
                if(string.IsNullOrEmpty(layoutMode))
                {
                    layoutMode = "para";
                }

                // Each GUID in "n" format is 32 hex digits, so runs that share one temp folder get
                // separate template, attachment and docx folders.
                templateDir    = Path.Combine(tempFolder, "z_" + Guid.NewGuid().ToString("n"));
                attachmentsDir = Path.Combine(tempFolder, "a_" + Guid.NewGuid().ToString("n"));
                docxDir        = Path.Combine(tempFolder, "d_" + Guid.NewGuid().ToString("n"));

                Directory.CreateDirectory(templateDir);
                Directory.CreateDirectory(attachmentsDir);
                Directory.CreateDirectory(docxDir);

                HNReportXml reportXml = HNReportXml.Load(request.FilePath);
           
                // The docx takes its name from the report file URL. For example, ".../Weekly.xml"
                // gives "Weekly.docx", because '/' counts as a directory separator.
                string docxFile = Path.Combine(docxDir, Path.GetFileNameWithoutExtension(reportXml.ReportFileUrl) + ".docx");                
          
                log.DebugFormat("docxFile: '{0}'", docxFile); 
                StringBuilder itemsXml = new StringBuilder();

                ZipUtilities.Unzip(reportTemplate, templateDir, true);
                string documentXml = null;
                // The package parts are read as plain text; all later edits are string
                // replacements on that text.
                using(StreamReader sr = new StreamReader(new FileStream(
                    Path.Combine(templateDir, "word\\document.xml"), FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite | FileShare.Delete)))
                {
                    documentXml = sr.ReadToEnd();
                }

                string stylesXml = null;
                using(StreamReader sr = new StreamReader(new FileStream(
                    Path.Combine(templateDir, "word\\styles.xml"), FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite | FileShare.Delete)))
                {
                    stylesXml = sr.ReadToEnd();
                }

                string numberingXml = null;
                // numbering.xml is optional. It stays null when absent, but a Note field can still
                // create numbering content later.
                if(File.Exists(Path.Combine(templateDir, "word\\numbering.xml")))
                {
                    using(StreamReader sr = new StreamReader(new FileStream(
                        Path.Combine(templateDir, "word\\numbering.xml"), FileMode.Open, FileAccess.Read,
                        FileShare.ReadWrite | FileShare.Delete)))
                    {
                        numberingXml = sr.ReadToEnd();
                    }
                }

                StringCollection fieldNames = new StringCollection();
                StringDictionary fieldDocumentXmls = new StringDictionary();
                // Each match runs from a run holding a field's begin marker to the run holding its
                // end marker. The lazy quantifiers and the negative lookaheads keep each match to
                // a single field rather than spanning several.
                Regex regex1 = new Regex("<w:r\\W((?!</w:r>).)*?<w:fldChar w:fldCharType=\"begin\"/>.*?<w:fldChar w:fldCharType=\"end\"/>((?!</w:r>).)*?</w:r>");
                Match match1 = regex1.Match(documentXml);
                // Captures the text just before each </w:instrText>. The pieces are joined below
                // because one instruction can be split across several instrText elements.
                Regex regex2 = new Regex("[^>]*?(?=</w:instrText>)");
                while(match1.Success)
                {
                    string fieldDocumentXml = match1.Value;
                    Match match2 = regex2.Match(fieldDocumentXml);                                     

                    string fieldName = "";                    
                    while(match2.Success)
                    {
                        fieldName += match2.Value;
                        match2 = match2.NextMatch();                       
                    }   
                    
                    // The field name is the text between the escaped < and >. For example,
                    // instruction text "&lt;?ReportTitle?&gt;" yields "?ReportTitle?". Fields
                    // without both markers are ignored.
                    if(fieldName.IndexOf("&lt;") > -1)
                    {
                        fieldName = fieldName.Substring(fieldName.IndexOf("&lt;") + 4);
                        if(fieldName.IndexOf("&gt;") > -1)
                        {
                            fieldName = fieldName.Substring(0, fieldName.IndexOf("&gt;"));
                            // Only the first field XML stored for a name is kept. A later Replace
                            // still swaps every identical copy of that XML.
                            if(!fieldDocumentXmls.ContainsKey(fieldName))
                            {
                                fieldNames.Add(fieldName);
                                fieldDocumentXmls.Add(fieldName, fieldDocumentXml); 
                            }
                        }              
                    }                     

                    match1 = match1.NextMatch();                    
                }

                // Names wrapped in '?' are report-level markers. Each is swapped for one plain run
                // holding the XML-escaped value.
                if(fieldDocumentXmls.ContainsKey("?ReportTitle?"))
                {
                    string fieldDocumentXml = fieldDocumentXmls["?ReportTitle?"];
                    documentXml = documentXml.Replace(fieldDocumentXml, string.Format("<w:r><w:t>{0}</w:t></w:r>", SecurityElement.Escape(reportTitle)));
                }

                if(fieldDocumentXmls.ContainsKey("?ReportDate?"))
                {
                    string fieldDocumentXml = fieldDocumentXmls["?ReportDate?"];
                    documentXml = documentXml.Replace(fieldDocumentXml, string.Format("<w:r><w:t>{0}</w:t></w:r>", SecurityElement.Escape(reportDate)));
                }

                if(fieldDocumentXmls.ContainsKey("?Attachments?"))
                {
                    string fieldDocumentXml = fieldDocumentXmls["?Attachments?"];
                    // This placeholder is filled separately for each item, so only a placeholder
                    // inside the item block gets that item's attachment names.
                    documentXml = documentXml.Replace(fieldDocumentXml, "<attachments>");
                }

                string itemTemplateXml = null;
                int itemStartIndex = -1;
                int itemEndIndex = -1;
                // A missing marker makes the StringDictionary indexer return null, and
                // IndexOf(null) then throws. The empty catch turns that into the whole-body
                // fallback below.
                try
                {
                    string fieldDocumentXml = fieldDocumentXmls["?ReportItemStart?"];
                    itemStartIndex = documentXml.IndexOf(fieldDocumentXml);       
                    // The text before the start marker is searched backwards for the enclosing
                    // paragraph or table row.
                    string precedingXml = documentXml.Substring(0, itemStartIndex); 

                    fieldDocumentXml = fieldDocumentXmls["?ReportItemEnd?"];
                    // Points just past the end marker's field XML.
                    itemEndIndex = documentXml.IndexOf(fieldDocumentXml) + fieldDocumentXml.Length;

                    // Widens the block to whole paragraphs, or whole table rows in "table" mode.
                    // The start is the later of the last "<w:p>" and the last "<w:p "; matching
                    // the space avoids tags such as "<w:pPr>". If those are found at 120 and 300,
                    // the block starts at 300. The +6 and +7 are the lengths of "</w:p>" and
                    // "</w:tr>".
                    switch(layoutMode)
                    {
                        default: 
                            int itemStartIndex1 = precedingXml.LastIndexOf("<w:p>");
                            int itemStartIndex2 = precedingXml.LastIndexOf("<w:p ");
                            itemStartIndex = itemStartIndex1 < itemStartIndex2 ? itemStartIndex2 : itemStartIndex1;
                            itemEndIndex = documentXml.IndexOf("</w:p>", itemEndIndex) + 6;
                            break;
                        case "table":
                            itemStartIndex1 = precedingXml.LastIndexOf("<w:tr>");
                            itemStartIndex2 = precedingXml.LastIndexOf("<w:tr ");
                            itemStartIndex = itemStartIndex1 < itemStartIndex2 ? itemStartIndex2 : itemStartIndex1;
                            itemEndIndex = documentXml.IndexOf("</w:tr>", itemEndIndex) + 7;
                            break;
                    }  
                }
                catch
                {
                }

                // When the markers are missing or out of order, all content between the <w:body>
                // start tag and </w:body> becomes the item template.
                if(itemStartIndex > -1 && itemStartIndex < itemEndIndex)
                {
                    itemTemplateXml = documentXml.Substring(itemStartIndex, itemEndIndex - itemStartIndex);
                }
                else
                {
                    itemTemplateXml = documentXml.Substring(documentXml.IndexOf("<w:body"));
                	itemTemplateXml = itemTemplateXml.Substring(itemTemplateXml.IndexOf(">") + 1);
                    itemTemplateXml = itemTemplateXml.Substring(0, itemTemplateXml.IndexOf("</w:body>"));                      
                }

                // The template block becomes a placeholder; the per-item copies collected in
                // itemsXml are put back there after the loop.
                documentXml = documentXml.Replace(itemTemplateXml, "<itemTemplateXml>");
                // Strips the marker names, so they do not show up in every copy.
                itemTemplateXml = itemTemplateXml.Replace("&lt;?ReportItemStart?&gt;", "").Replace("&lt;?ReportItemEnd?&gt;", "");

                // The compound input order is the docx first, then each attachment in item order.
                HNCompoundPdfXml compoundPdfXml = new HNCompoundPdfXml();
                compoundPdfXml.OutputFile = outputFile;
                compoundPdfXml.InputFiles.Add(docxFile);
                foreach(HNReportItem reportItem in reportXml.Items)
                {
                    string itemXml = itemTemplateXml;

                    foreach(string fieldName in fieldNames)
                    {
                        string fieldDocumentXml = fieldDocumentXmls[fieldName];
                        string fieldValue = null;
                        // Report-level names were already handled above, so they are skipped per
                        // item.
                        if(fieldName.StartsWith("?")
                            || fieldName.EndsWith("?"))
                        {
                            continue;
                        }

                        // A field the item lacks is replaced by an empty string, which removes the
                        // field from that copy.
                        if(!reportItem.Fields.ContainsKey(fieldName))
                        {
                            fieldValue = "";
                        }
                        else
                        {
                            HNReportItemField reportItemField = reportItem.Fields[fieldName];
                            fieldValue = reportItemField.FieldValue;
                            
                            switch(reportItemField.FieldType)
                            {
                                // Rich text is turned into WordprocessingML by the parser, which
                                // can also extend the styles and numbering. The updated parts
                                // carry over to the following items and are written out at the
                                // end.
                                case "Note": 
                                    HNMultiTextParser parser = new HNMultiTextParser(fieldValue, stylesXml, numberingXml);

                                    fieldValue = parser.MultiTextDocumentXml;
                                    stylesXml = parser.StylesXml;
                                    numberingXml = parser.NumberingXml;

                                    // Widens fieldDocumentXml to the field's enclosing paragraph,
                                    // so the Replace at the end of the loop swaps the whole
                                    // paragraph, not just the field runs.
                                    itemStartIndex = itemXml.IndexOf(fieldDocumentXml);       
                                    itemEndIndex = itemStartIndex + fieldDocumentXml.Length;        
                                    string precedingXml = itemXml.Substring(0, itemStartIndex);                                    
                                    int itemStartIndex1   = precedingXml.LastIndexOf("<w:p>");
                                    int itemStartIndex2   = precedingXml.LastIndexOf("<w:p ");
                                    itemStartIndex        = itemStartIndex1 < itemStartIndex2 ? itemStartIndex2 : itemStartIndex1;
                                    itemEndIndex          = itemXml.IndexOf("</w:p>", itemEndIndex) + 6;

                                    
                                    if(itemStartIndex > -1 && itemStartIndex < itemEndIndex)
                                    {
                                        fieldDocumentXml = itemXml.Substring(itemStartIndex, itemEndIndex - itemStartIndex);
                                    }
                                    else
                                    { 
                                        // With no enclosing paragraph, the value is cut down to
                                        // the span from the first "<w:r " to just before the last
                                        // "</w:r>".
                                        fieldValue = fieldValue.Substring(fieldValue.IndexOf("<w:r "));
                                        fieldValue = fieldValue.Substring(0, fieldValue.LastIndexOf("</w:r>"));   
                                    }

                                    // An empty result is replaced by an empty paragraph.
                                    if(string.IsNullOrEmpty(fieldValue))
                                    {
                                        fieldValue = "<w:p/>";
                                    }
                                    break;
                                default:
                                    // A value containing ";#" is split, and only the odd positions
                                    // are kept, joined by ';'. For example, "1;#Alpha;#2;#Beta"
                                    // gives the parts [1, Alpha, 2, Beta] and the text
                                    // "Alpha;Beta".
                                    if(fieldValue.IndexOf(";#") > -1)
                                    {
                                        string[] arr = fieldValue.Replace(";#", "|").Split('|');
                                        fieldValue = "";
                                        for(int i = 1; i < arr.Length; i = i + 2)
                                        {
                                            if(!string.IsNullOrEmpty(fieldValue))
                                            {
                                                fieldValue += ";";
                                            }
                                            fieldValue += arr[i];
                                        }
                                    }
                                    // SecurityElement.Escape escapes <, >, &, quotes and
                                    // apostrophes, so the value cannot break the surrounding XML.
                                    fieldValue = string.Format("<w:r><w:t>{0}</w:t></w:r>", SecurityElement.Escape(fieldValue));
                                    break;
                            }                          
                        }
                        
                        // Replaces every copy of this field in this item's copy only.
                        itemXml = itemXml.Replace(fieldDocumentXml, fieldValue);
                    }

                    // Builds one run listing each attachment name without its extension, with line
                    // breaks between names; an item with no attachments gets an empty text run.
                    StringBuilder sb = new StringBuilder();
                    sb.Append("<w:r>");
                    if(reportItem.Attachments.Count > 0)
                    {
                        for(int i = 0, count = reportItem.Attachments.Count; i < count; i++)
                        {
                            HNReportItemAttachment attachment = reportItem.Attachments[i];

                            if(i > 0)
                            {
                                sb.Append("<w:br/>");
                            }
                            sb.AppendFormat("<w:t>{0}</w:t>", SecurityElement.Escape(Path.GetFileNameWithoutExtension(attachment.AttachmentName)));

                            // Each attachment gets its own folder, named by the number of compound
                            // inputs so far: with only the docx listed, the folder is "1", then
                            // "2". Equal names from different items therefore do not overwrite
                            // each other.
                            string attachmentDirPath   = Path.Combine(attachmentsDir, compoundPdfXml.InputFiles.Count.ToString());
                            string attachmentFilePath  = Path.Combine(attachmentDirPath, attachment.AttachmentName);
                            // The resolved file path must start with the folder path plus a
                            // separator. A name containing ".." or a rooted path is rejected, and
                            // the whole report fails.
                            string attachmentDirFullPath = Path.GetFullPath(attachmentDirPath)
                                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                            if(!Path.GetFullPath(attachmentFilePath).StartsWith(attachmentDirFullPath, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new Exception(string.Format("Invalid attachment name '{0}'", attachment.AttachmentName));
                            }
                            Directory.CreateDirectory(attachmentDirPath);
                            using(FileStream fs = new FileStream(attachmentFilePath, FileMode.Create, 
                                FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                            {
                                fs.Write(attachment.AttachmentData, 0, attachment.AttachmentData.Length);
                                // A file is added to the compound inputs only after its data has
                                // been written.
                                compoundPdfXml.InputFiles.Add(attachmentFilePath);
                            }
                        }
                    }
                    else
                    {
                        sb.Append("<w:t></w:t>");
                    }
                    sb.Append("</w:r>");
                    itemXml = itemXml.Replace("<attachments>", sb.ToString());

                    log.DebugFormat("itemXml [{0}]", itemXml);
                    itemsXml.Append(itemXml);
                }

                // Puts every filled item copy where the template block was.
                documentXml = documentXml.Replace("<itemTemplateXml>", itemsXml.ToString());

                // FileMode.Create truncates each part before it is rewritten.
                using(StreamWriter sw = new StreamWriter(new FileStream(
                    Path.Combine(templateDir, "word\\document.xml"), FileMode.Create, FileAccess.Write,
                    FileShare.ReadWrite | FileShare.Delete)))
                {
                    sw.Write(documentXml);
                }
         
                using(StreamWriter sw = new StreamWriter(new FileStream(
                    Path.Combine(templateDir, "word\\styles.xml"), FileMode.Create, FileAccess.Write,
                    FileShare.ReadWrite | FileShare.Delete)))
                {
                    sw.Write(stylesXml);
                }
                
                // If the template had no numbering part but numbering content now exists, the part
                // is registered: a relationship is added to document.xml.rels and a content-type
                // override to [Content_Types].xml.
                if(!string.IsNullOrEmpty(numberingXml))
                {
                    if(!File.Exists(Path.Combine(templateDir, "word\\numbering.xml")))
                    {
                        string documentRelsXml = null;
                        using(StreamReader sr = new StreamReader(new FileStream(
                            Path.Combine(templateDir, "word\\_rels\\document.xml.rels"), FileMode.Open, FileAccess.Read,
                            FileShare.ReadWrite | FileShare.Delete)))
                        {
                            documentRelsXml = sr.ReadToEnd();
                        }
                        int rId = 1;
                        // Finds the first unused relationship id. With rId1 to rId7 present, the
                        // new relationship gets rId8.
                        while(documentRelsXml.IndexOf(string.Format("<Relationship Id=\"rId{0}\"", rId)) > -1)
                        {
                            rId++;
                        }
                        documentRelsXml = documentRelsXml.Replace(
                            "</Relationships>", 
                            string.Format("<Relationship Id=\"rId{0}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/numbering\" Target=\"numbering.xml\"/></Relationships>", rId));
                        using(StreamWriter sw = new StreamWriter(new FileStream(
                            Path.Combine(templateDir, "word\\_rels\\document.xml.rels"), FileMode.Create, FileAccess.Write,
                            FileShare.ReadWrite | FileShare.Delete)))
                        {
                            sw.Write(documentRelsXml);
                        }

                        string contentTypesXml = null;
                        using(StreamReader sr = new StreamReader(new FileStream(
                            Path.Combine(templateDir, "[Content_Types].xml"), FileMode.Open, FileAccess.Read,
                            FileShare.ReadWrite | FileShare.Delete)))
                        {
                            contentTypesXml = sr.ReadToEnd();
                        }

                        contentTypesXml = contentTypesXml.Replace(
                            "</Types>", 
                            "<Override PartName=\"/word/numbering.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.numbering+xml\"/></Types>");
                        using(StreamWriter sw = new StreamWriter(new FileStream(
                            Path.Combine(templateDir, "[Content_Types].xml"), FileMode.Create, FileAccess.Write,
                            FileShare.ReadWrite | FileShare.Delete)))
                        {
                            sw.Write(contentTypesXml);
                        }
                    }

                    using(StreamWriter sw = new StreamWriter(new FileStream(
                        Path.Combine(templateDir, "word\\numbering.xml"), FileMode.Create, FileAccess.Write,
                        FileShare.ReadWrite | FileShare.Delete)))
                    {
                        sw.Write(numberingXml);
                    }
                }
      
                // Zips the edited folder back into the docx file that heads the compound input
                // list.
                ZipUtilities.Zip(templateDir, docxFile, true);

                // compounding pdf
                string subRequestToken = string.Format("_compoundPdf_{0}", Guid.NewGuid().ToString("n"));
                // The sub-request folder lives in the compound queue's folder and is named by the
                // unique token.
                string subRequestFolder = Path.Combine(compoundPdfQueueFolder, subRequestToken);
                if(!Directory.Exists(subRequestFolder))
                {
                    Directory.CreateDirectory(subRequestFolder);
                }

                string compoundPdfXmlFile = Path.Combine(subRequestFolder, "compound.xml");
                try
                {
                    // The compound XML and the request are serialized before the request is
                    // queued.
                    compoundPdfXml.Serialize(compoundPdfXmlFile);

                    HNRequest compoundPdfRequest = new HNRequest(subRequestToken);
                    compoundPdfRequest.RequestType = compoundPdfRequestType;
                    compoundPdfRequest.Priority = compoundPdfRequestPriority;
                    compoundPdfRequest.FilePath = compoundPdfXmlFile;
                    compoundPdfRequest.Formats.Add(HNFormat.PdfFormat);
                    compoundPdfRequest.Serialize(subRequestFolder);

                    log.InfoFormat("Start compounding PDF '{0}'.", subRequestToken);
                    // Polls once a second until the status is "completed" or "failed"; any other
                    // status keeps the loop waiting.
                    compoundPdfQueue.AddRequest(compoundPdfRequest.Token, compoundPdfRequest.RequestType, compoundPdfRequest.Priority);
                    string status = "pending";

                    while(status != "completed" && status != "failed")
                    {
                        System.Threading.Thread.Sleep(1000);
                        status = compoundPdfQueue.GetRequestStatus(subRequestToken).Status; 
                    }

                    if(status != "completed")
					{
                        throw new Exception("Compounding report failed.");
					}
                }
                catch(Exception ex)
                {
                    // Any failure while compounding is rethrown with only the original message
                    // kept.
                    throw new Exception(string.Format("Compounding Report failed [{0}]", ex.Message));
                }
                finally
                {
                    // Cleanup always runs. Its own failures are ignored, so they cannot replace
                    // the real result or error.
                    try
                    {
                        if(Directory.Exists(subRequestFolder))
                        {
                            Directory.Delete(subRequestFolder, true);
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        compoundPdfQueue.RemoveRequest(subRequestToken);
                    }
                    catch
                    {
                    }
                }
            }
            catch(Exception ex)
            {
                // With OnError set to "continue", the report is skipped and the task returns
                // normally.
                if(configuration.OnError == "continue")
				{
                    log.WarnFormat("Failed to create report [{0}]", ex.Message);
				}
				else
				{
					log.ErrorFormat("Failed to create report [{0}]", ex.Message);
					throw ex;
				}
			}
		}
	}
}
