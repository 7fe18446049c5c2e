/*
 * Converts one Word input file into each requested output format by driving a pooled Word
 * automation instance. The constructor copies three settings into the static
 * HNWordApplicationManager the first time any task is built, under a shared lock. process checks
 * paths and filters the requested formats. It then registers with the manager, opens the document,
 * refreshes TOCs and indexes, and for each format applies revision handling before writing output
 * by file copy, SaveAs, PrintOut or PDF export, with an optional text search file. Every Word call
 * runs inside an HNApplicationSynchronizer on the application's monitor. COM failures are retried
 * up to three times, and the finally block closes or aborts Word and unregisters the task.
 */
using log4net;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using DalleMex.Common;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;

namespace DalleMex.Conversion.MsOffice12
{
	/// <summary>
	/// Prepares word format.
	/// </summary>
	public class HNWordPrepareTask:
		HNTask
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="cfgTask">Task configuration</param>
		/// <exception cref="ArgumentException">Task type is not supported</exception>
		public HNWordPrepareTask(CfgTask cfgTask):
			base(cfgTask)
		{
			// lockObject is static, so every instance shares this guard. Only the first task to
			// get here configures the manager. The flag is set before parsing, so a setting that
			// fails to parse is never read again and the manager keeps whatever value it already
			// had.
			lock (lockObject)
			{
				if (!HNWordApplicationManager.IsConfigured)
				{
					HNWordApplicationManager.IsConfigured = true;

					try
					{
						// int.Parse throws on a missing key (null) or a non-numeric value. The
						// empty catch swallows it and leaves the manager's value unchanged; the
						// same holds for the two settings below.
						HNWordApplicationManager.ApplicationSize = int.Parse(configuration.Properties["MsOfficeWordApplicationSize"]);
					}
					catch
					{
						#region						
						#endregion
					}

					try
					{
						HNWordApplicationManager.TerminationDelay = int.Parse(configuration.Properties["MsOfficeWordTerminationDelay"]);
					}
					catch
					{
						#region						
						#endregion
					}

					try
					{
						HNWordApplicationManager.TerminationTimeout = int.Parse(configuration.Properties["MsOfficeWordTerminationTimeout"]);
					}
					catch
					{
						#region						
						#endregion
					}					
				}
			}
		}

		/// <summary>
		/// Cleans up the object state.
		/// </summary>
		public override void Dispose()
		{
			try
			{
				// The Word instance is aborted before the base cleanup, and an exception from
				// either call is swallowed, so Dispose never throws.
				Abort();
				base.Dispose();
			}
			catch
			{
				#region				
				#endregion
			}
		}

		/// <summary>
		/// Processes the request.
		/// </summary>
		/// <param name="request">Transformation request</param>
		/// <param name="queueInfo">Queue info</param>
		/// <param name="properties">Task properties</param>
		/// <exception cref="ArgumentNullException">Request object is null</exception>
		/// <exception cref="Exception">Failed to process the request</exception>
		protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties)
		{
            // Both values come from the task properties; searchFilesFolder may be null or empty,
            // which turns off search file creation.
            string inputFile = properties["inputFile"];
            var searchFilesFolder = properties["searchFilesFolder"];

			// formats holds the filtered requested names, preparedFormats the ones finished, and
			// savedFiles the output paths already written, which stops a path from being written
			// twice.
			StringCollection formats = new StringCollection();
			StringCollection preparedFormats = new StringCollection();
			StringCollection savedFiles = new StringCollection();
			
			HNWordApplication hnApplication = null;
			Microsoft.Office.Interop.Word.Application application = null;
			Microsoft.Office.Interop.Word.Document document = null;
			
			try
			{
				// A missing input raises a plain Exception, which the outer catch logs with the
				// format list and rethrows.
				if (!File.Exists(inputFile))
				{
					throw new Exception(string.Format("Input file '{0}' does not exist", inputFile));
				}

				if (!string.IsNullOrEmpty(searchFilesFolder)
                    && !Directory.Exists(searchFilesFolder))
				{					
                    Directory.CreateDirectory(searchFilesFolder);
				}

			    // Resolve %{...} tokens
                inputFile = request.ToString(inputFile);

				// Perform operations on Word document before it is opened
				onBeforeProcess(inputFile, request);

				// Parse the string of requested formats
			    foreach (string format in Formats.Split(','))
			    {
			        string formatName = format.Trim();

			        // A format is kept only if its name is non-blank, configured for this task,
			        // present and enabled in the request, and not already listed. For example,
			        // Formats "pdf, docx,pdf" gives [pdf, docx] when both are enabled.
			        if (!String.IsNullOrEmpty(formatName)
			            && configuration.Formats.Contains(formatName) && request.Formats[formatName] != null
			            && request.Formats[formatName].IsEnabled && !formats.Contains(formatName))
			        {
			            formats.Add(formatName);
			        }
			    }

				//// Make a list of objects necessary for calls to Word
				object Nothing = Missing.Value;
				object True = true;
				object False = false;
				object new_Inputfile;
				object new_SaveFormat;

				// Initialize the Word format
				new_SaveFormat = WdSaveFormat.wdFormatXMLDocumentMacroEnabled;

				// Check if it is a master document
				bool isMasterDocument = true;

				// Check if the document is password protected
				bool isProtected = true;

				// Retry loop with at most three attempts. Only COMException is caught per attempt;
				// any other exception leaves the loop at once.
				for (int tries = 3; tries > 0; tries--)
				{
					try
					{
						// Returns a pooled Word wrapper tied to this request's token and title.
						// The same pair is passed to UnregisterTask on retry and in finally.
						hnApplication = HNWordApplicationManager.RegisterTask(request.Token, request.Document.PubTitle.Value);
						application = hnApplication.Application;

						if (application == null)
						{
							throw new Exception(
								"Failed to start Word application");
						}

						//// Make a list of objects necessary for calls to Word
						new_Inputfile = inputFile;
						// new_SaveFormat is reused here as the Format argument of Documents.Open,
						// so Word detects the input format itself.
						new_SaveFormat = WdOpenFormat.wdOpenFormatAuto;

						// Open the input document
						using (HNApplicationSynchronizer synchronizer = new HNApplicationSynchronizer("HNWordApplication", hnApplication.Monitor))
						{
							if (log.IsDebugEnabled) log.DebugFormat("Opening file '{0}' ...", inputFile);
							// The arguments are ConfirmConversions false, ReadOnly true,
							// AddToRecentFiles false, Revert false, Visible true, OpenAndRepair
							// false and NoEncodingDialog true. The input file is therefore opened
							// read-only and without dialogs.
							document = application.Documents.Open(
								ref new_Inputfile, ref False, ref True, ref False, ref Nothing,
								ref Nothing, ref False, ref Nothing, ref Nothing, ref new_SaveFormat,
								ref Nothing, ref True, ref False, ref Nothing, ref True, ref Nothing);

							log.Debug("Document opened");

							document.ActiveWindow.View.Type = WdViewType.wdNormalView;
							log.Debug("ActiveWindow View: Normal");

							// Both flags start as true, so they only turn false once Word reports
							// them.
							isMasterDocument = document.IsMasterDocument;
							isProtected = document.ProtectionType != WdProtectionType.wdNoProtection;
						}

						// We will not process master documents
						if (isMasterDocument)
						{
							// This is a plain Exception, not a COMException, so master documents
							// are not retried.
							throw new Exception("Document contains subdocuments.");
						}

						// A protected document is still converted, but the revision step below is
						// skipped for it.
						if (isProtected)
						{
							log.Warn("Document is protected and cannot be updated.");
						}

						using (HNApplicationSynchronizer synchronizer = new HNApplicationSynchronizer("HNWordApplication", hnApplication.Monitor))
						{
							// Revision tracking is turned off so that the field updates below and
							// the revision changes after them are not recorded as new revisions.
							document.TrackRevisions = false;

							// TOCs and indexes each have their own catch, so a failed TOC update
							// does not stop the index update or the conversion.
							try
							{
								log.Debug("Updating TOCs ...");

								// Update TOCs
								foreach (Microsoft.Office.Interop.Word.TableOfContents toc in document.TablesOfContents)
								{
									toc.Update();
								}
							}
							catch (Exception e)
							{
								log.WarnFormat("Updating TOCs failed [{0}].", e.Message);
							}

							try
							{
								log.Debug("Updating indexes ...");

								// Update indexes
								foreach (Microsoft.Office.Interop.Word.Index index in document.Indexes)
								{
									index.Update();
								}
							}
							catch(Exception e)
							{
								log.WarnFormat("Updating indexes failed [{0}].", e.Message);
							}
						}

						// All formats are written from the same open document, so changes made for
						// one format are still present for the next ones.
						for (int i = 0, n = formats.Count; i < n; i++)
						{
							HNFormat format = request.Formats[formats[i]];

                            // Don't process revisions if protected
						    if (!isProtected)
						    {							
							    using (HNApplicationSynchronizer synchronizer = new HNApplicationSynchronizer("HNWordApplication", hnApplication.Monitor))
							    {
							        if (log.IsDebugEnabled)
							        {
							            log.DebugFormat("Applying revision settings for format '{0}' ...", format.DisplayName);
							        }

							        try
							        {
							            if (log.IsDebugEnabled)
							            {
							                log.DebugFormat("RevisionMode: '{0}'", format.RevisionMode.ToString());
							            }

							            // Accept and Reject change the document itself. With
							            // formats [A Accepted, B Rejected], the rejection for B
							            // finds no revisions left and B gets the accepted text.
							            // Any unknown mode accepts all revisions.
							            switch (format.RevisionMode)
							            {
							                case HNRevisionModes.Accepted: document.AcceptAllRevisions(); break;
							                case HNRevisionModes.Rejected: document.RejectAllRevisions(); break;
							                case HNRevisionModes.Detailed: document.ShowRevisions = true; break;
							                default: document.AcceptAllRevisions(); break;
							            }
							        }
							        catch (Exception e)
							        {
							            if (log.IsDebugEnabled)
							            {
							                log.DebugFormat("Failed to apply revision settings for format '{0}' [{1}]", format.DisplayName, e.Message);
							            }
							        }
							    }
						    }

							// Determine target file
							string file = properties[string.Format("{0}_FileWithoutExtension", format.Name)];
							// The fallback template places each format in its own subfolder next
							// to the request.
							if (String.IsNullOrEmpty(file))
							{
								file = "{request.FolderPath}\\{format}\\{request.FileNameWithoutExtension}";
							}

                            // Resolve %{...} tokens
							file = request.ToString(file);
                            // {format} is replaced after token resolution, for example
                            // "C:\out\{format}\report" with format pdf gives "C:\out\pdf\report".
                            file = file.Replace("{format}", format.Name);							

							if (!Directory.Exists(Path.GetDirectoryName(file)))
							{
								Directory.CreateDirectory(Path.GetDirectoryName(file));
							}

							// Determine target format
							string targetFormat = properties[string.Format("{0}_SaveFormat", format.Name)];

							// Each case adds the extension and sets new_SaveFormat. A null save
							// format means the case has already written the file itself (copy,
							// print or export), so the generic SaveAs below is skipped.
							switch (targetFormat)
							{
								case "original": 
									file += request.FileExtension;
									new_Inputfile = file;
									new_SaveFormat = null;

									// For second and more formats we save the document under new name
									if (!savedFiles.Contains(file))
									{
										// The copy overwrites an existing target.
										File.Copy(inputFile, file, true);
										savedFiles.Add(file);
									}

									break;

								case "text":
									file += ".txt";
									new_Inputfile = file;
									new_SaveFormat = WdSaveFormat.wdFormatText;
									break;

								case "doc": 
									file += ".doc";
									new_Inputfile = file;
									new_SaveFormat = WdSaveFormat.wdFormatDocument;
									break;

								case "docx":
									file += ".docx";
									new_Inputfile = file;
									new_SaveFormat = WdSaveFormat.wdFormatXMLDocument;
									break;

								case "docm":
									file += ".docm";
									new_Inputfile = file;
									new_SaveFormat = WdSaveFormat.wdFormatXMLDocumentMacroEnabled;
									break;

								case "html": 
									file += ".htm";
									new_Inputfile = file;
									new_SaveFormat = WdSaveFormat.wdFormatHTML;
									break;

								case "mhtml": 
									file += ".mhtm";
									new_Inputfile = file;
									new_SaveFormat = WdSaveFormat.wdFormatWebArchive;
									break;

								case "ps":
									file += ".ps";
									new_Inputfile = file;
									new_SaveFormat = null;

									// The savedFiles check stops a second format that resolves to
									// the same path from printing again.
									if (!savedFiles.Contains(file))
									{
										using (HNApplicationSynchronizer synchronizer = new HNApplicationSynchronizer("HNWordApplication", hnApplication.Monitor))
										{
											if (log.IsDebugEnabled)
											{
												log.DebugFormat("Printing the document to '{0}' ...", file);
											}

											onBeforeConvert(document, format, request);

											// The eleventh argument (PrintToFile true) makes the
											// active printer write its output to new_Inputfile
											// instead of printing on paper, with Background and
											// Append false.
											document.PrintOut(ref False, ref False, ref Nothing, ref new_Inputfile, 
												ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing, 
												ref True, ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing, 
												ref Nothing, ref Nothing);

											onAfterConvert(document, format, request);
										}

										savedFiles.Add(file);
										createSearchFile(hnApplication, document, searchFilesFolder, format.Name);
									}

									break;

								case "pdf":
									file += ".pdf";
									new_Inputfile = file;
									new_SaveFormat = null;

									if (!savedFiles.Contains(file))
									{
										using (HNApplicationSynchronizer synchronizer = new HNApplicationSynchronizer("HNWordApplication", hnApplication.Monitor))
										{
											if (log.IsDebugEnabled)
											{
												log.DebugFormat("Saving the document to '{0}' ...", file);
											}

											onBeforeConvert(document, format, request);

											// Exports the whole document with markup, heading
											// bookmarks, structure tags and bitmaps for missing
											// fonts. The final boolean (ISO 19005-1) is false
											// here.
											document.ExportAsFixedFormat(file, WdExportFormat.wdExportFormatPDF, 
												false, WdExportOptimizeFor.wdExportOptimizeForPrint, WdExportRange.wdExportAllDocument, 
												0, 0, WdExportItem.wdExportDocumentWithMarkup, false, false, 
												WdExportCreateBookmarks.wdExportCreateHeadingBookmarks, 
												true, true, false, ref Nothing);

											onAfterConvert(document, format, request);
										}

										savedFiles.Add(file);
										createSearchFile(hnApplication, document, searchFilesFolder, format.Name);
									}

									break;

								case "pdfa":
									file += ".pdf";
									new_Inputfile = file;
									new_SaveFormat = null;

									if (!savedFiles.Contains(file))
									{
										using (HNApplicationSynchronizer synchronizer = new HNApplicationSynchronizer("HNWordApplication", hnApplication.Monitor))
										{
											if (log.IsDebugEnabled)
											{
												log.DebugFormat("Saving the document to '{0}' [PDF/A] ...", file);
											}

											onBeforeConvert(document, format, request);

											// Only the ISO 19005-1 flag differs from "pdf", and it
											// is true here, which gives a PDF/A file. Because it
											// also uses the .pdf extension, a "pdf" and a "pdfa"
											// format that resolve to the same base path produce
											// just one file.
											document.ExportAsFixedFormat(file, WdExportFormat.wdExportFormatPDF,
												false, WdExportOptimizeFor.wdExportOptimizeForPrint, WdExportRange.wdExportAllDocument,
												0, 0, WdExportItem.wdExportDocumentWithMarkup, false, false,
												WdExportCreateBookmarks.wdExportCreateHeadingBookmarks,
												true, true, true, ref Nothing);

											onAfterConvert(document, format, request);
										}

										savedFiles.Add(file);
										createSearchFile(hnApplication, document, searchFilesFolder, format.Name);
									}

									break;

								default: 
									file += request.FileExtension;
									new_Inputfile = file;
									// Unknown targets keep the request's extension and the
									// document's current save format.
									new_SaveFormat = document.SaveFormat;
									break;
							}

							// Generic SaveAs path for every case that set a save format, skipped
							// if the path was already written.
							if (new_SaveFormat != null && !savedFiles.Contains(file))
							{
								using (HNApplicationSynchronizer synchronizer = new HNApplicationSynchronizer("HNWordApplication", hnApplication.Monitor))
								{
									if (log.IsDebugEnabled)
									{
										log.DebugFormat("Saving the document to '{0}' ...", file);
									}

									onBeforeConvert(document, format, request);

									// SaveAs also makes the open document refer to the new file,
									// so later formats continue from it.
									document.SaveAs(ref new_Inputfile, ref new_SaveFormat, ref Nothing, ref Nothing, ref False,
										ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing,
										ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing);

									onAfterConvert(document, format, request);
								}

								savedFiles.Add(file);
								// The search file is created after every successful write. It is
								// written only once per format name.
								createSearchFile(hnApplication, document, searchFilesFolder, format.Name);
							}

							// Documents
							if (!preparedFormats.Contains(format.Name))
							{
                                preparedFormats.Add(format.Name);
							}
						}

						// Success leaves the retry loop, so only a COMException leads to another
						// attempt.
						break;
					}
					catch (COMException e)
					{
						// Re-throw exception
						if (tries == 1)
						{
							throw e;
						}

						if (hnApplication != null)
						{
                            // A message on the monitor turns the COM failure into a plain
                            // Exception and ends the retries.
                            if (!string.IsNullOrEmpty(hnApplication.Monitor.Message))
                            {
                                throw new Exception(hnApplication.Monitor.Message);                            
                            }

							try
							{
								// The failed instance is aborted and unregistered before the next
								// attempt registers again. Files already listed in savedFiles are
								// skipped on that attempt.
								hnApplication.Abort();
							}
							catch
							{
                                #region								
                                #endregion
							}

							try
							{
								hnApplication.UnregisterTask(request.Token, request.Document.PubTitle.Value);
							}
							catch
							{
								#region								
								#endregion
							}
						}

						if (log.IsDebugEnabled)
						{
							log.DebugFormat("COM automation failed [{0}]. Retrying automation", e.Message);
						}

						// Waits one second before the next attempt.
						Thread.Sleep(1000);
					}
				}

                if (preparedFormats.Count < formats.Count)
				{
					throw new Exception("COM automation failed");			
				}
			}
			catch(ThreadAbortException)			
			{
				// A thread abort is logged and rethrown as it is, without the format list.
				log.ErrorFormat("Failed to prepare '{0}' [Thread aborted].", inputFile);
				throw;
			}
            catch (Exception e)
            {
                // Builds a readable list of the requested formats for the log. For [pdf, docx,
                // html] it gives "'pdf', 'docx' and 'html'": i=1 adds ", " because 2<3, and i=2
                // adds " and " because 3<3 is false.
                StringBuilder sb = new StringBuilder();

                try
                {
                    for (int i = 0, n = formats.Count; i < n; i++)
                    {
                        if (preparedFormats.Contains(formats[i]))
                        {
                            preparedFormats.Remove(formats[i]);
                        }
                    }

                    for (int i = 0, n = formats.Count; i < n; i++)
					{
                        if (sb.Length > 0)
                        {
                            sb.Append(i + 1 < n ? ", " : " and ");
                        }

                        sb.AppendFormat("'{0}'", formats[i]);
                    }
                }
                catch
                {
                    #region                    
                    #endregion
                }

				log.ErrorFormat("Failed to prepare {0} from '{1}' [{2}].", sb.ToString(), inputFile, e.Message);

                // Re-throw the exception
                throw e;
			}
			finally
			{
				if (hnApplication != null)
				{
					// On an immediate stop Word is aborted without closing the document or
					// unregistering.
					if (StopImmediately)
					{
						// Abort all on stop
						hnApplication.Abort();
					}
					else
					{
						// Close Word document
						hnApplication.CloseDocument(document, false);

						// Renames the input and each saved file to ".tmp" and back. File.Move
						// throws while another process holds the file, and such a failure makes
						// the code abort the Word instance.
						try
						{
							string fileName = inputFile;
							if (File.Exists(fileName))
							{
								string fileNameTmp = fileName + ".tmp";
								File.Move(fileName, fileNameTmp);
								File.Move(fileNameTmp, fileName);
							}

							for (int i = 0, n = savedFiles.Count; i < n; i++)
							{
								fileName = savedFiles[i];

								if (!string.IsNullOrEmpty(fileName)
									&& File.Exists(fileName))
								{
									string fileNameTmp = fileName + ".tmp";
									File.Move(fileName, fileNameTmp);
									File.Move(fileNameTmp, fileName);
								}
							}
						}
						catch
						{
							hnApplication.Abort();
						}

						// Always reached on the non-stop path, even after the abort in the catch
						// above.
						hnApplication.UnregisterTask(request.Token, request.Document.PubTitle.Value);
					}
				}
			}
		}
				
		/// <summary>
		/// Hook called with the token-resolved input path before Word opens the file. It is empty
		/// here.
		/// </summary>
		protected virtual void onBeforeProcess(string inputFile, HNRequest request)
		{
        }

        /// <summary>
        /// Hook called inside the synchronizer just before each write for a format. It is empty
        /// here.
        /// </summary>
        protected virtual void onBeforeConvert(Microsoft.Office.Interop.Word.Document document, HNFormat format, HNRequest request)
		{
		}

		/// <summary>
		/// Hook called inside the synchronizer just after each write. It is empty here.
		/// </summary>
		protected virtual void onAfterConvert(Microsoft.Office.Interop.Word.Document document, HNFormat format, HNRequest request)
		{
		}

		/// <summary>
		/// Aborts a running task.
		/// </summary>
		public override void Abort()
		{
			// Tells the manager to abort its Word instances on stop before the base abort runs.
			HNWordApplicationManager.AbortOnStop();
			base.Abort();
		}

		/// <summary>
		/// Creates the search file.
		/// </summary>
		/// <param name="hnApplication">HN word application</param>
		/// <param name="document">Input document</param>
		/// <param name="searchFilesFolder">Search folder</param>
		/// <param name="formatName">Format name</param>
		private void createSearchFile(HNWordApplication hnApplication, Microsoft.Office.Interop.Word.Document document,
			string searchFilesFolder, string formatName)
		{
			try
			{
				// Missing document or folder returns silently, so search files are optional.
				if (document == null)
				{
					return;
				}

				if (string.IsNullOrEmpty(searchFilesFolder))
				{
					return;
				}

				// One file per format, for example format "pdf" gives "<folder>\pdfsearch.txt".
				string searchFile = System.IO.Path.Combine(searchFilesFolder, string.Format("{0}search.txt", formatName));

				if (string.IsNullOrEmpty(searchFile))
				{
					return;
				}

				// An existing search file is kept, so later writes of the same format do not
				// overwrite it.
				if (File.Exists(searchFile))
				{
					return;
				}

				object Nothing = Missing.Value;
				object False = false;
				object new_Outputfile = searchFile;
				object wordFormat = WdSaveFormat.wdFormatText;

				using (HNApplicationSynchronizer synchronizer = new HNApplicationSynchronizer("HNWordApplication", hnApplication.Monitor))
				{
					if (log.IsDebugEnabled)
					{ 
						log.DebugFormat("Saving the search text of format '{0}' ...", formatName);
					}

					// Saves plain text with the same SaveAs call, so the open document then refers
					// to this text file.
					document.SaveAs(ref new_Outputfile, ref wordFormat, ref Nothing, ref Nothing, ref False, ref Nothing,
						ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing,
						ref Nothing, ref Nothing);
				}
			}
			catch (Exception e)
			{
				// Failures only log a warning and never stop the conversion.
				log.WarnFormat("Could not create search text of format '{0}' [{1}]",
					formatName, e.Message);
			}
		}

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Static, so it serializes the one-time manager configuration across all task instances.
		/// </summary>
		private static object lockObject = new object();
	}
}
