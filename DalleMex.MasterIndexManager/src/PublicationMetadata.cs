/*
 * Holds six text fields describing one published document, all defaulting to empty strings, and
 * formats them for display.
 */
using System;

namespace DalleMex.MasterIndexManager
{
	public class PublicationMetadata
	{
		public string PublicationTitle ="";
		public string PublicationCategory ="";
		public string DocumentTitle = "";
		public string Version = "";
		public string DMS = "";
		public string LastModifiedBy = "";

        public override string ToString()
        {
            // Six labelled lines joined by CRLF, e.g. "PubTitle: X" first and "Modby: Y" last,
            // with no trailing newline.
            string strResult="PubTitle: {0}\r\nCategory: {1}\r\nDocTitle: {2}\r\nVersion: {3}\r\nDMS: {4}\r\nModby: {5}";
            
            strResult = string.Format(strResult,
                this.PublicationTitle, 
                this.PublicationCategory,
                this.DocumentTitle,
                this.Version,
                this.DMS,
                this.LastModifiedBy);
            return strResult;
        }
	}
}
