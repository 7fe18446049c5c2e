/*
 * Holds an attachment's name together with its bytes, either in memory or read from disk on
 * demand. The single-argument constructor makes a file-backed instance whose name is a path. Both
 * CreateFrom factories read the file at once, keep only the file name, and return an in-memory
 * instance; one of them first replaces text in the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace DalleMex.Transformation
{
    public class HNFileAttachment
    {
        public string AttachmentName;
        protected bool useFileIO;

        /// <summary>
        /// In-memory content; it is ignored while useFileIO is true.
        /// </summary>
        public byte[] attachment;

        public bool UseFileIO
        {
            get { return useFileIO; }
            set { useFileIO = value; }
        }
        // ---------------------------------------------------------------------
        public byte[] Attachment
        {
            get
            {
                // A file-backed instance re-reads the whole file on every get, using
                // AttachmentName as the path, so the file must still exist when the attachment is
                // read.
                if (useFileIO)
                {
                    byte[] data = null;
                    try
                    {
                        FileStream stream = new FileStream(AttachmentName, FileMode.Open, FileAccess.Read);
                        data = new byte[stream.Length];
                        stream.Read(data, 0, (int)stream.Length);
                        stream.Close();
                    }
                    catch { throw; }
                    return data;
                }
                else
                    return attachment;

            }
            set { attachment = value; }
        }
        //---------------------------------------------------------------------
        public HNFileAttachment(string attachmentName)
        {
            this.AttachmentName = attachmentName;
            // This runs before useFileIO is set, so it only clears the in-memory field.
            this.Attachment = null;
            useFileIO = true;
        }
        //---------------------------------------------------------------------
        public HNFileAttachment(string attachmentName, byte[] attachment)
        {
            this.AttachmentName = attachmentName;
            this.Attachment = attachment;
            useFileIO = false;
        }
        //---------------------------------------------------------------------
        public static HNFileAttachment CreateFrom(string filePath)
        {
            // Only the bare file name is kept, so the result can't later be switched to file IO
            // against the original path.
            string attachmentName = Path.GetFileName(filePath);
            byte[] attachment = null;
            try
            {
                FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                attachment = new byte[stream.Length];
                stream.Read(attachment, 0, (int)stream.Length);
                stream.Close();
            }
            catch { throw; }
            return new HNFileAttachment(attachmentName, attachment);
        }
        //---------------------------------------------------------------------
        public static HNFileAttachment CreateFrom(string filePath, string search, string replace)
        {
            string attachmentName = Path.GetFileName(filePath);
            StreamReader sr = null;
            BinaryWriter bw = null;
            MemoryStream ms = null;
            try
            {
                sr = new StreamReader(filePath);
                // The whole file is loaded as text, and every occurrence of search is replaced
                // with an ordinal match.
                StringBuilder sb = new StringBuilder(sr.ReadToEnd());
                sb.Replace(search, replace);
                ms = new MemoryStream(sb.Length);
                bw = new BinaryWriter(ms);
                // The edited text is written as raw bytes in the encoding the reader detected,
                // without any length prefix.
                bw.Write(sr.CurrentEncoding.GetBytes(sb.ToString()));
            }
            catch { throw; }
            finally
            {
                if (sr != null) sr.Close();
                if (bw != null) bw.Close();
                if (ms != null) ms.Close();
            }
            // MemoryStream.ToArray still returns the buffered bytes after the stream has been
            // closed.
            return new HNFileAttachment(attachmentName, ms.ToArray());
        }
    }

}
