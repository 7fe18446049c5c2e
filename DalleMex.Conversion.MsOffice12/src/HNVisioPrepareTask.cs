/*
 * Converts one Visio input file into each requested output format through Visio COM automation.
 * The constructor copies pool settings from the task configuration into static
 * HNVisioApplicationManager fields, once per process. process keeps the requested formats that are
 * enabled, gets a Visio application registered for the request and opens the document. It then
 * writes each format and retries the whole automation up to three times on COMException. Its
 * finally block either aborts the application or closes the document, renames every touched file
 * to ".tmp" and back, and unregisters the task.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Specialized;

using log4net;

using Microsoft.Office.Interop.Visio;

using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;

using System.Runtime.InteropServices;

namespace DalleMex.Conversion.MsOffice12
{
	public class HNVisioPrepareTask:HNTask
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Shared by all instances so that only one constructor at a time checks and applies the
		/// one-time manager configuration.
		/// </summary>
		private static Object lockObject = new Object();

		// --------------------------------------------------
		//  Constructor
		// --------------------------------------------------

		/// <summary>
		/// Initialize.
		/// </summary>
		/// <param name="cfgTask"></param>
		public HNVisioPrepareTask(CfgTask cfgTask):base(cfgTask)
		{
			// IsConfigured is set before parsing, so a missing or non-integer property leaves the
			// manager's existing value and is never read again. For example,
			// "MsOfficeVisioTerminationDelay" = "abc" makes int.Parse throw, and the exception is
			// swallowed.
			lock(lockObject){
				if(!HNVisioApplicationManager.IsConfigured){
					HNVisioApplicationManager.IsConfigured=true;
					try{
						HNVisioApplicationManager.ApplicationSize=int.Parse(configuration.Properties["MsOfficeVisioApplicationSize"]);
					}catch{}
					try{
						HNVisioApplicationManager.TerminationDelay=int.Parse(configuration.Properties["MsOfficeVisioTerminationDelay"]);
					}catch{}
					try{
						HNVisioApplicationManager.TerminationTimeout=int.Parse(configuration.Properties["MsOfficeVisioTerminationTimeout"]);
					}catch{}
				}
			}
		}

		// --------------------------------------------------
		//  Task cancel
		// --------------------------------------------------

		/// <summary>
		/// Cancel the process.
		/// </summary>
		public override void Dispose()
		{
			// Abort runs before base.Dispose. An exception from Abort skips base.Dispose, and all
			// exceptions are swallowed.
			try{
				Abort();
				base.Dispose();
			}catch{
			}
		}

		// --------------------------------------------------
		//  Process
		// --------------------------------------------------

		/// <summary>
		/// Execute the task.
		/// </summary>
		/// <param name="request"></param>
		/// <param name="queueInfo"></param>
		/// <param name="properties"></param>
		protected override void process(HNRequest request,HNConversionQueueInfo queueInfo,NameValueCollection properties)
		{
			string inputFile=properties["inputFile"];
			string visible=properties["visible"];

			bool isVisible=string.Equals(visible,"yes",StringComparison.CurrentCultureIgnoreCase);

			// formatNames holds the requested formats in Formats order, without repeats.
			// producedFormatNames holds the ones written. files holds the output paths already
			// written, so two formats resolving to the same path write it only once.
			StringCollection formatNames=new StringCollection();
			StringCollection producedFormatNames=new StringCollection();
			StringCollection files=new StringCollection();
			HNVisioApplication hnApplication=null;
			ApplicationClass vApplication=null;
			Document vDocument=null;

			try{
				if(!File.Exists(inputFile)){
					throw new Exception(String.Format("Input file '{0}' does not exist",inputFile));
				}

				onBeforeProcess(inputFile,request);

				// Check what formats to export to
				foreach(string formatName in Formats.Split(',')){
					string format=formatName.Trim();
					// A format is kept only when it is non-empty after trimming, known to the
					// configuration, present and enabled in the request, and not yet listed. For
					// example, Formats "pdf, pdf,,html" with both enabled gives ["pdf","html"].
					if(!string.IsNullOrEmpty(format) && configuration.Formats.Contains(format) && request.Formats[format]!=null && request.Formats[format].IsEnabled && !formatNames.Contains(format)){
						formatNames.Add(format);
					}
				}

				// There may be COM/XML issues. Retry automation
				object optional=System.Reflection.Missing.Value;
				// Three attempts, counting 3, 2, 1. A COMException on the last attempt propagates.
				// On an earlier attempt it aborts and unregisters the application, waits one
				// second and starts again from registration. If the application's monitor has set
				// a message, that message is thrown instead of retrying.
				for(int counter=3;counter>0;counter--){
					try{
						hnApplication=HNVisioApplicationManager.RegisterTask(request.Token,request.Document.PubTitle.Value);
						vApplication=hnApplication.Application;
						if(vApplication==null){
							throw new Exception("Failed to start Visio application");
						}

						// Opening and writing the document each run inside an
						// HNApplicationSynchronizer scope named "HNVisioApplication" and built on
						// the application's monitor. The scope is disposed as soon as the call
						// returns.
						using(HNApplicationSynchronizer hnSynchronizer=new HNApplicationSynchronizer("HNVisioApplication",hnApplication.Monitor)){
							vDocument=vApplication.Documents.Open(inputFile);
						}

						for(int i=0,imax=formatNames.Count;i<imax;i++){
							HNFormat hnFormat=request.Formats[formatNames[i]];

							// The base path comes from the property
							// "<format>_FileWithoutExtension", or from the default template.
							// request.ToString fills its placeholders and "{format}" becomes the
							// format name, so format "pdf" yields
							// "<FolderPath>\pdf\<FileNameWithoutExtension>" before its extension
							// is added.
							string outputFileName=properties[String.Format("{0}_FileWithoutExtension",hnFormat.Name)];
							if(String.IsNullOrEmpty(outputFileName)){
								outputFileName="{request.FolderPath}\\{format}\\{request.FileNameWithoutExtension}";
							}
							outputFileName=request.ToString(outputFileName).Replace("{format}",hnFormat.Name);

							// Saving fails if the target folder is absent, so it is created here.
							if(!Directory.Exists(Path.GetDirectoryName(outputFileName))){
								Directory.CreateDirectory(Path.GetDirectoryName(outputFileName));
							}

							// A null or unrecognised "<format>_SaveFormat" reaches the default
							// case, which copies the input file under its own extension, the same
							// as "original".
							string saveFormat=properties[String.Format("{0}_SaveFormat",hnFormat.Name)];
							switch(saveFormat){
							case "original":
								outputFileName+=request.FileExtension;
								// A path already in files is skipped. This break only leaves the
								// switch, so the format is still recorded as produced.
								if(files.Contains(outputFileName)){
									break;
								}

								File.Copy(inputFile,outputFileName,true);
								files.Add(outputFileName);
								break;
							case "vsd":
							case "vss":
							case "vst":
							case "vdx":
							case "vsx":
							case "vtx":
								outputFileName+="."+saveFormat;
								if(files.Contains(outputFileName)){
									break;
								}

								using(HNApplicationSynchronizer hnSynchronizer=new HNApplicationSynchronizer("HNVisioApplication",hnApplication.Monitor)){
									log.DebugFormat("Saving the document to '{0}' ...",outputFileName);
									onBeforeConvert(vDocument,hnFormat,request);
									vDocument.SaveAs(outputFileName);
									onAfterConvert(vDocument,hnFormat,request);
								}
								files.Add(outputFileName);
								break;
							case "html":
								outputFileName+=".htm";
								if(files.Contains(outputFileName)){
									break;
								}

								using(HNApplicationSynchronizer hnSynchronizer=new HNApplicationSynchronizer("HNVisioApplication",hnApplication.Monitor)){
									log.DebugFormat("Saving the document to '{0}' ...",outputFileName);
									onBeforeConvert(vDocument,hnFormat,request);
									// HTML export runs the "SaveAsWeb" add-on with a quoted target
									// path instead of a Document method.
									vApplication.Addons["SaveAsWeb"].Run(String.Format("/quiet /silent /search /target=\"{0}\"",outputFileName));
									onAfterConvert(vDocument,hnFormat,request);
								}
								files.Add(outputFileName);
								break;
							case "ps":
								outputFileName+=".ps";
								if(files.Contains(outputFileName)){
									break;
								}

								using(HNApplicationSynchronizer hnSynchronizer=new HNApplicationSynchronizer("HNVisioApplication",hnApplication.Monitor)){
									// The drawing is fitted onto one page across and one page
									// down. PrintOut then sends all pages to the file
									// outputFileName.
									vDocument.PrintPagesAcross=1;
									vDocument.PrintPagesDown=1;
									vDocument.PrintFitOnPages=true;

									log.DebugFormat("Printing the document to '{0}' ...",outputFileName);
									onBeforeConvert(vDocument,hnFormat,request);
									vDocument.PrintOut(VisPrintOutRange.visPrintAll,1,-1,false,null,true,outputFileName,1,false,false);
									onAfterConvert(vDocument,hnFormat,request);
								}
								files.Add(outputFileName);
								break;
							case "pdf":
								outputFileName+=".pdf";
								if(files.Contains(outputFileName)){
									break;
								}

								using(HNApplicationSynchronizer hnSynchronizer=new HNApplicationSynchronizer("HNVisioApplication",hnApplication.Monitor)){
									log.DebugFormat("Saving the document to '{0}' ...",outputFileName);
									onBeforeConvert(vDocument,hnFormat,request);
									// Exports every page to PDF with print intent; optional fills
									// the last parameter with Missing.Value.
									vDocument.ExportAsFixedFormat(VisFixedFormatTypes.visFixedFormatPDF,outputFileName,VisDocExIntent.visDocExIntentPrint,VisPrintOutRange.visPrintAll,1,-1,false,true,true,true,false,optional);
									onAfterConvert(vDocument,hnFormat,request);
								}
								files.Add(outputFileName);
								break;
							default:
								outputFileName+=request.FileExtension;
								if(!files.Contains(outputFileName)){
									File.Copy(inputFile,outputFileName,true);
									files.Add(outputFileName);
								}
								break;
							}

							if(!producedFormatNames.Contains(hnFormat.Name)){
								producedFormatNames.Add(hnFormat.Name);
							}
						}
						// All formats were handled without a COM error, so the retry loop ends.
						break;
					}catch(COMException e){
						if(counter==1){
							throw e;
						}
						if(hnApplication!=null){
							if(!String.IsNullOrEmpty(hnApplication.Monitor.Message)){
								throw new Exception(hnApplication.Monitor.Message);
							}
							try{
								hnApplication.Abort();
							}catch{}
							try{
								hnApplication.UnregisterTask(request.Token,request.Document.PubTitle.Value);
							}catch{}
						}
						if(log.IsDebugEnabled){
							log.DebugFormat("COM automation failed [{0}]. Retrying automation",e.Message);
						}
						System.Threading.Thread.Sleep(1000);
					}
				}
				// The task fails if any requested format was not recorded as produced.
				if(producedFormatNames.Count<formatNames.Count){
					throw new Exception("COM automation failed");
				}
			}catch(System.Threading.ThreadAbortException){
				log.ErrorFormat("Failed to prepare '{0}' [Thread aborted].",inputFile);
				throw;
			}catch(Exception e){
				System.Text.StringBuilder sb=new System.Text.StringBuilder();

				try{
					for(int i=0,imax=formatNames.Count;i<imax;i++){
						if(producedFormatNames.Contains(formatNames[i])){
							producedFormatNames.Remove(formatNames[i]);
						}
					}
					// Builds a quoted list of every requested format for the error log. For
					// example, ["pdf","html","ps"] gives "'pdf', 'html' and 'ps'".
					for(int i=0,imax=formatNames.Count;i<imax;i++){
						if(sb.Length>0){
							sb.Append(i+1<imax?", ":" and ");
						}
						sb.AppendFormat("'{0}'",formatNames[i]);
					}
				}catch{}

				log.ErrorFormat("Failed to prepare {0} from '{1}' [{2}].",sb.ToString(),inputFile,e.Message);
				throw e;
			}finally{
				if(hnApplication!=null){
					// When an immediate stop is requested, the application is aborted without
					// closing the document or unregistering the task.
					if(HNTask.StopImmediately){
						hnApplication.Abort();
					}else{
						hnApplication.CloseDocument(vDocument);

						// The input file and each output file are renamed to name + ".tmp" and
						// back. For example, "a.pdf" becomes "a.pdf.tmp" and then "a.pdf" again. A
						// failure on any rename aborts the application, and the task is still
						// unregistered afterwards.
						try{
							string fileName=inputFile;
							if(File.Exists(fileName)){
								string tempFileName=fileName+".tmp";
								File.Move(fileName,tempFileName);
								File.Move(tempFileName,fileName);
							}
							for(int i=0,imax=files.Count;i<imax;i++){
								fileName=files[i];
								if(!string.IsNullOrEmpty(fileName) && File.Exists(fileName)){
									string tempFileName=fileName+".tmp";
									File.Move(fileName,tempFileName);
									File.Move(tempFileName,fileName);
								}
							}
						}catch{
							hnApplication.Abort();
						}

						hnApplication.UnregisterTask(request.Token,request.Document.PubTitle.Value);
					}
				}
			}
		}

		/// <summary>
		/// Pre-convert handler.
		/// </summary>
		/// <param name="inputFile"></param>
		/// <param name="request"></param>
		protected virtual void onBeforeProcess(string inputFile,HNRequest request)
		{
		}

		/// <summary>
		/// Pre-convert handler.
		/// </summary>
		/// <param name="document"></param>
		/// <param name="format"></param>
		/// <param name="request"></param>
		protected virtual void onBeforeConvert(Document document,HNFormat format,HNRequest request)
		{
		}

		/// <summary>
		/// Post-convert handler.
		/// </summary>
		/// <param name="document"></param>
		/// <param name="format"></param>
		/// <param name="request"></param>
		protected virtual void onAfterConvert(Document document,HNFormat format,HNRequest request)
		{
		}

		/// <summary>
		/// Handle task stop.
		/// </summary>
		public override void Abort()
		{
			// Applications held by the manager are stopped before the base task's own abort
			// handling runs.
			HNVisioApplicationManager.AbortOnStop();
			base.Abort();
		}
	}
}
