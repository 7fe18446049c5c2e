/*
 * Builds one publication topic for a single non-hypertext rendition file, such as pdf, epub,
 * audio, flash or source. The topic sits at level 1 with no parent or children, and its sort
 * heading comes from format.TopicIndex. Depending on useFileIO, it carries either the file's path
 * and the search file's path, or their loaded contents.
 */
using System;
using System.IO;

using log4net;

namespace DalleMex.Transformation
{
    // ***********************************************************************
    //
    public class HNTopicBinary : HNTopic
    {
        //--------------------------------------------------------------------
        //
        public HNTopicBinary(string docUnid, string pdfFile, string searchFile, string tocFile, bool useFileIO, string heading, DalleMex.Common.Transformation.HNFormat format)
            : base()
        {
            try
            {
                this.originalFile = pdfFile;
                this.useFileIO = useFileIO;

                this.TOPIC_TYPE = format.DisplayName;
                this.DOC_HEADING = heading;
                // Because all of a format's topics share the same TopicIndex, the format decides
                // where the topic sorts.
                this.DOC_SORTER_HEADING = new DalleMex.Common.HNInt32(format.TopicIndex);

                this.DOC_UNID = docUnid;
                this.DOC_REV_HEADING = this.DOC_HEADING;
                this.DOC_NUMBER = "";
                this.DOC_CHILDREN.Value = 0; // number of children (subordinate records), not child topics.
                this.DOC_LEVEL.Value = 1; // DOC_NUMBER has levels corresponding to subsection levels in source doc.
                this.PARENT_DOC_UNID.IsNull = true;
                CONTENT = true;

                string xml = this.GetText(tocFile);
                // A missing or empty TOC gives a null HNXML rather than an empty string.
                this.HNXML = string.IsNullOrEmpty(xml) ? null : xml;

                // Submit the file content(s).
                this.TRANSFORMED.IsNull = true;
                this.ATTACHMENT_NAME = Path.GetFileName(pdfFile);
                this.ATTACHMENT_TYPE = Path.GetExtension(pdfFile);
                // With file IO, SEARCH_DATA holds the search file's path; otherwise it holds the
                // search file's text.
                if (this.useFileIO)
                {
                    this.ATTACHMENT_PATH = Path.GetFullPath(pdfFile);
                    this.SEARCH_DATA = searchFile;
                }
                else
                {
                    this.ATTACHMENT = this.GetFile(pdfFile);
                    this.SEARCH_DATA = this.GetText(searchFile);
                }
                this.META_SEARCH_DATA = "";
            }
            catch (Exception e)
            {
                // The file name is added to the message so a failure can be traced to the
                // rendition that caused it.
                string message = "Creating topic from pdf file '" + pdfFile + "' failed." + Environment.NewLine + e.Message;
                throw new Exception(message, e);
            }
        }
    }
}
