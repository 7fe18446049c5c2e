/*
 * Assemble gathers the output of a finished transformation into the publication and reports the
 * result back on the request. It first totals the byte size of every file under the request folder
 * and records the source file's own size. It then builds one ordered list of topics: hypertext
 * topics come first, sorted by document number, followed by at most one topic each for the epub,
 * audio, flash, pdf, native and source folders, in that order. The list is passed to
 * Publication.AddTopics, and Assemble then reads the per-format topic lists and new pub infos back
 * from Publication. From those it marks formats completed, builds the rendition format string and
 * replaces the request's pub info list.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

using DalleMex.Common.Transformation;

using log4net;

namespace DalleMex.Transformation
{
    // ***********************************************************************
    //
    public class HNAssembler : IDisposable
    {
        /// <summary>
        /// One logger shared by all instances, named after the declaring type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private HNRequest request = null;
        private DalleMex.Common.HNConfigurationPublishingServer dallemexConfiguration = null;

        /// <summary>
        /// Publication is created in the constructor; Assemble fills it with topics.
        /// </summary>
        public HNPublication Publication;
        /// <summary>
        /// Both sizes are public fields, valid only after Assemble has run.
        /// </summary>
        public long SourceFileSize; 
        public long TransformedFileSize;

        // -------------------------------------------------------------------
        //
        public HNAssembler(HNRequest request)
        {
            this.request = request;
            // With no configuration, Assemble treats file IO as enabled.
            this.Publication = new HNPublication(request, null);
        }
        // -------------------------------------------------------------------
        //
        public HNAssembler(HNRequest request, DalleMex.Common.HNConfigurationPublishingServer dallemexConfiguration)
        {
            this.request = request;
            this.dallemexConfiguration = dallemexConfiguration;
            this.Publication = new HNPublication(request, dallemexConfiguration);
        }
        // -------------------------------------------------------------------
        //
        public virtual void Dispose() 
        { 
        }
        // -------------------------------------------------------------------
        // Assemble the metadata that is needed to publish the rendered results.
        public virtual void Assemble()
        {
            // Any error while measuring is ignored, so the totals keep whatever was counted before
            // the failure and the topic pass still runs.
            try
            {
                // Full size of the files.
                this.SourceFileSize = 0;
                this.TransformedFileSize = 0;
                DirectoryInfo request_folder_info = new DirectoryInfo(this.request.FolderPath);
                string source_file = this.request.FilePath;
                // The search is recursive, so TransformedFileSize includes the source file and
                // every subfolder's output.
                FileInfo[] files = request_folder_info.GetFiles("*.*", SearchOption.AllDirectories);
                for (int i = 0; i < files.Length; i++)
                {
                    this.TransformedFileSize += files[i].Length;
                    // The source file is matched by an exact full-path string comparison; if
                    // nothing matches, SourceFileSize stays 0.
                    if (source_file == files[i].FullName)
                        this.SourceFileSize = files[i].Length;
                }
            }
            catch { }

            // Collect information about the topics that were created.
            SortedList topics = new SortedList();
            try
            {
                HNTopic topic;
                DalleMex.Common.Transformation.HNFormat format;
                string[] files;
                FileInfo[] searchFiles;
                string xmlFile, searchFile, tocFile, unid;

                // File IO is on when there is no configuration, or when the configuration's
                // KnowledgeTransformation.UseFileIO flag is set.
                bool useFileIO = this.dallemexConfiguration == null || this.dallemexConfiguration.KnowledgeTransformation.UseFileIO;

                format = DalleMex.Common.Transformation.HNFormat.HypertextFormat;
                if (log.IsDebugEnabled)
                    log.DebugFormat("Checking folder '{0}'", Path.Combine(this.request.FolderPath, format.Name));
                if (Directory.Exists(Path.Combine(request.FolderPath, format.Name)))
                {
                    log.Debug("Assemble transformed topics for the publication.");

                    // Topics are keyed here by a zero-padded document number, so that sorting the
                    // string keys gives document order.
                    SortedList check_list = new SortedList();
                    DirectoryInfo hnxmlDirInfo = new DirectoryInfo(Path.Combine(request.FolderPath, format.Name));
                    // The topic list comes from the "hnxml" subfolder, while the matching xml file
                    // is looked up in the hypertext format folder under the same unid.
                    files = Directory.GetFiles(Path.Combine(request.FolderPath, "hnxml"));
                    DirectoryInfo preHnxmlDirInfo = new DirectoryInfo(Path.Combine(request.FolderPath, "prehnxml"));
                    string preHypertextFile = "";
                    string digits = "0";
                    int count = files.Length;
                    // The pad width equals the number of decimal digits in the file count; for
                    // example, 123 files give 123→12→1, which yields digits "000".
                    while (count > 9) { count /= 10; digits += "0"; }
                    // This replaces the empty list created above with one sized for the hypertext
                    // topics plus a few attachment topics.
                    topics = new SortedList(files.Length + 3);
                    for (int i = 0; i < files.Length; i++)
                    {
                        unid = Path.GetFileNameWithoutExtension(files[i]);
                        searchFiles = hnxmlDirInfo.GetFiles(unid + ".*");
                        xmlFile = (searchFiles.Length > 0 ? searchFiles[0].FullName : "");
                        // The wildcard is "unid*.*", so a prehnxml file whose name only starts
                        // with the unid also matches; the first match is used, and an empty string
                        // is used when there is none.
                        searchFiles = preHnxmlDirInfo.GetFiles(unid + "*.*");
                        preHypertextFile = (searchFiles.Length > 0 ? searchFiles[0].FullName : "");
                        topic = new HNTopicHypertext(files[i], xmlFile, preHypertextFile, useFileIO, format);
                        System.Text.StringBuilder docNumber = new System.Text.StringBuilder();
                        string[] numbers = topic.Doc_Number.Value.Split('.');
                        // Each part of Doc_Number is padded separately, so with digits "000" the
                        // number "1.10" becomes ".001.010" and sorts after ".001.002" rather than
                        // before it.
                        for (int j = 0; j < numbers.Length; j++) { docNumber.Append(".").Append(int.Parse(numbers[j]).ToString(digits)); }
                        // Add throws on a duplicate key, so two topics with the same padded number
                        // abort the whole assembly.
                        check_list.Add(docNumber.ToString(), topic);
                    }
                    // The string keys are replaced with consecutive integers 0..n-1 in sorted
                    // order, so hypertext topics keep their document order ahead of the attachment
                    // topics.
                    for (int i = 0, n = check_list.Count; i < n; i++)
                    {
                        topics.Add(i, check_list.GetByIndex(i));
                    }
                    if (log.IsDebugEnabled)
                        log.DebugFormat("Found {0} topic in folder '{1}'", topics.Count, Path.Combine(this.request.FolderPath, format.Name));
                }
                // The attachments use ++k, so their keys start at count+1; with 5 hypertext topics
                // (keys 0–4) the first attachment gets key 6, and with none it gets key 1.
                int k = topics.Count;

                // Check for epub files.
                format = DalleMex.Common.Transformation.HNFormat.EPubFormat;
                if (log.IsDebugEnabled)
                    log.DebugFormat("Checking folder '{0}'", Path.Combine(this.request.FolderPath, format.Name));
                if (Directory.Exists(Path.Combine(request.FolderPath, format.Name)))
                {
                    log.Debug("Assemble epub attachment files for the publication.");

                    files = Directory.GetFiles(Path.Combine(request.FolderPath, format.Name), "*.*");
                    searchFile = Path.Combine(Path.Combine(request.FolderPath, "search"), format.Name + "search.txt");
                    if (files.Length > 0)
                    {
                        List<DalleMex.Common.HNPubInfo> pubInfo = this.request.PubInfoListForFormat(format.Name);
                        // The DocUnid of the request's first pub info for this format is reused; a
                        // new unid is generated only when none is recorded.
                        unid = (pubInfo.Count > 0 ? pubInfo[0].DocUnid : HNRequest.NewUnid());
                        if (log.IsDebugEnabled)
                            log.DebugFormat("Using docUnid '{0}' [{1}]", unid, pubInfo.Count);

                        // Only the first file in the folder becomes a topic, and no TOC file is
                        // passed for epub.
                        topic = new HNTopicBinary(unid, files[0], searchFile, null, useFileIO, this.request.ToString(format.TopicHeadingFormat), format);
                        topics.Add(++k, topic);
                    }
                }

                // Check for audio files.
                format = DalleMex.Common.Transformation.HNFormat.AudioFormat;
                if (log.IsDebugEnabled)
                    log.DebugFormat("Checking folder '{0}'", Path.Combine(this.request.FolderPath, format.Name));
                if (Directory.Exists(Path.Combine(request.FolderPath, format.Name)))
                {
                    log.Debug("Assemble audio attachment files for the publication.");

                    files = Directory.GetFiles(Path.Combine(request.FolderPath, format.Name), "*.*");
                    searchFile = Path.Combine(Path.Combine(request.FolderPath, "search"), format.Name + "search.txt");
                    if (files.Length > 0)
                    {
                        List<DalleMex.Common.HNPubInfo> pubInfo = this.request.PubInfoListForFormat(format.Name);
                        unid = (pubInfo.Count > 0 ? pubInfo[0].DocUnid : HNRequest.NewUnid());

                        topic = new HNTopicBinary(unid, files[0], searchFile, null, useFileIO, this.request.ToString(format.TopicHeadingFormat), format);
                        topics.Add(++k, topic);
                    }
                }

                // Check for flash files.
                format = DalleMex.Common.Transformation.HNFormat.FlashFormat;
                if (log.IsDebugEnabled)
                    log.DebugFormat("Checking folder '{0}'", Path.Combine(this.request.FolderPath, format.Name));
                if (Directory.Exists(Path.Combine(request.FolderPath, format.Name)))
                {
                    log.Debug("Assemble Flash attachment files for the publication.");

                    files = Directory.GetFiles(Path.Combine(request.FolderPath, format.Name), "*.swf");
                    searchFile = Path.Combine(Path.Combine(request.FolderPath, "search"), format.Name + "search.txt");
                    // Flash is the only format that passes a toc.xml path, taken from inside the
                    // flash folder.
                    tocFile = Path.Combine(Path.Combine(request.FolderPath, format.Name), "toc.xml");
                    if (files.Length > 0)
                    {
                        List<DalleMex.Common.HNPubInfo> pubInfo = this.request.PubInfoListForFormat(format.Name);
                        unid = (pubInfo.Count > 0 ? pubInfo[0].DocUnid : HNRequest.NewUnid());

                        topic = new HNTopicBinary(unid, files[0], searchFile, tocFile, useFileIO, this.request.ToString(format.TopicHeadingFormat), format);
                        topics.Add(++k, topic);
                    }
                }

                // Check for pdf files.
                format = DalleMex.Common.Transformation.HNFormat.PdfFormat;
                if (log.IsDebugEnabled)
                    log.DebugFormat("Checking folder '{0}'", Path.Combine(this.request.FolderPath, format.Name));
                if (Directory.Exists(Path.Combine(request.FolderPath, format.Name)))
                {
                    log.Debug("Assemble PDF attachment files for the publication.");

                    files = Directory.GetFiles(Path.Combine(request.FolderPath, format.Name), "*.pdf");
                    searchFile = Path.Combine(Path.Combine(request.FolderPath, "search"), format.Name + "search.txt");
                    if (files.Length > 0)
                    {
                        List<DalleMex.Common.HNPubInfo> pubInfo = this.request.PubInfoListForFormat(format.Name);
                        unid = (pubInfo.Count > 0 ? pubInfo[0].DocUnid : HNRequest.NewUnid());

                        topic = new HNTopicBinary(unid, files[0], searchFile, null, useFileIO, this.request.ToString(format.TopicHeadingFormat), format);
                        topics.Add(++k, topic);
                    }
                }

                // Check for native files.
                format = DalleMex.Common.Transformation.HNFormat.NativeFormat;
                if (log.IsDebugEnabled)
                    log.DebugFormat("Checking folder '{0}'", Path.Combine(this.request.FolderPath, format.Name));
                if (Directory.Exists(Path.Combine(request.FolderPath, format.Name)))
                {
                    log.Debug("Assemble Native HTML attachment files for the publication.");

                    files = Directory.GetFiles(Path.Combine(request.FolderPath, format.Name), "*.htm*");
                    searchFile = Path.Combine(Path.Combine(request.FolderPath, "search"), format.Name + "search.txt");
                    if (files.Length > 0)
                    {
                        List<DalleMex.Common.HNPubInfo> pubInfo = this.request.PubInfoListForFormat(format.Name);
                        unid = (pubInfo.Count > 0 ? pubInfo[0].DocUnid : HNRequest.NewUnid());

                        // Native output gets its own topic class, which also receives the
                        // request's file name.
                        topic = new HNTopicNative(unid, files[0], searchFile, this.request.FileName, useFileIO, this.request.ToString(format.TopicHeadingFormat), format);
                        topics.Add(++k, topic);
                    }
                }

                // Check for source files.
                format = DalleMex.Common.Transformation.HNFormat.SourceFormat;
                if (log.IsDebugEnabled)
                    log.DebugFormat("Checking folder '{0}'", Path.Combine(this.request.FolderPath, format.Name));
                if (Directory.Exists(Path.Combine(request.FolderPath, format.Name)))
                {
                    log.Debug("Assemble source attachment files for the publication.");

                    // No filename filter is used for source, so any file in the folder can be
                    // picked as files[0].
                    files = Directory.GetFiles(Path.Combine(request.FolderPath, format.Name));
                    searchFile = Path.Combine(Path.Combine(request.FolderPath, "search"), format.Name + "search.txt");
                    if (files.Length > 0)
                    {
                        List<DalleMex.Common.HNPubInfo> pubInfo = this.request.PubInfoListForFormat(format.Name);
                        unid = (pubInfo.Count > 0 ? pubInfo[0].DocUnid : HNRequest.NewUnid());

                        topic = new HNTopicBinary(unid, files[0], searchFile, null, useFileIO, this.request.ToString(format.TopicHeadingFormat), format);
                        topics.Add(++k, topic);
                    }
                }

                // Add information on each topic.
                //
                this.Publication.AddTopics(topics);

                // Tell the server what we did.
                string formats = "";
                // Statuses are set through the format names on the request; a format that produced
                // no topics keeps whatever status it already had.
                if (this.Publication.SourceTopics.Count > 0)
                    this.request.Formats["source"].Status = "completed";
                if (this.Publication.NativeHtmlTopics.Count > 0)
                    this.request.Formats["native"].Status = "completed";
                if (this.Publication.PdfTopics.Count > 0)
                    this.request.Formats["pdf"].Status = "completed";
                if (this.Publication.FlashTopics.Count > 0)
                    this.request.Formats["flash"].Status = "completed";
                if (this.Publication.AudioTopics.Count > 0)
                    this.request.Formats["audio"].Status = "completed";
                if (this.Publication.EPubTopics.Count > 0)
                    this.request.Formats["epub"].Status = "completed";
                if (this.Publication.HnxmlTopics.Count > 0)
                    this.request.Formats["hypertext"].Status = "completed";
                // The walk follows the request's own format order, and each completed format adds
                // a label with a leading ';'; for example, if pdf and hypertext are completed in
                // that order, the result is ";Pdf;Transformed".
                for (int i = 0, n = this.request.Formats.Count; i < n; i++)
                {
                    format = this.request.Formats[i];
                    // Formats that were already marked "completed" before this call are included
                    // as well, and unknown names add nothing.
                    if (format.Status == "completed")
                        formats += (format.Name == "source") ? ";Source"
                            : (format.Name == "native") ? ";Html"
                            : (format.Name == "pdf") ? ";Pdf"
                            : (format.Name == "flash") ? ";Flash"
                            : (format.Name == "audio") ? ";Audio"
                            : (format.Name == "epub") ? ";EPub"
                            : (format.Name == "hypertext") ? ";Transformed"
                            : "";
                }
                this.Publication.Rendition_Formats = formats;
                
                // The request's pub info list is replaced, not appended to, and gets the new
                // records in the fixed order hypertext, epub, audio, flash, pdf, native, source.
                this.request.PubInfoList = new List<DalleMex.Common.HNPubInfo>();
                foreach (DalleMex.Common.HNPubInfo rec in this.Publication.HnxmlNewPubInfos) this.request.PubInfoList.Add(rec);
                foreach (DalleMex.Common.HNPubInfo rec in this.Publication.EPubNewPubInfos) this.request.PubInfoList.Add(rec);
                foreach (DalleMex.Common.HNPubInfo rec in this.Publication.AudioNewPubInfos) this.request.PubInfoList.Add(rec);
                foreach (DalleMex.Common.HNPubInfo rec in this.Publication.FlashNewPubInfos) this.request.PubInfoList.Add(rec);
                foreach (DalleMex.Common.HNPubInfo rec in this.Publication.PdfNewPubInfos) this.request.PubInfoList.Add(rec);
                foreach (DalleMex.Common.HNPubInfo rec in this.Publication.NativeHtmlNewPubInfos) this.request.PubInfoList.Add(rec);
                foreach (DalleMex.Common.HNPubInfo rec in this.Publication.SourceNewPubInfos) this.request.PubInfoList.Add(rec);
            }
            catch (Exception e)
            {
                // Every failure in the topic pass, including a duplicate document number or a
                // non-numeric part, surfaces as this single wrapped exception.
                throw new Exception("Assembling the converted content failed", e);
            }
        }
    }
}
