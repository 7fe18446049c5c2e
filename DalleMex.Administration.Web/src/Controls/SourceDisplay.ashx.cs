/*
 * Serves a stored source document over HTTP. It reads DOC_ID, BLOB, FILENAME and TEXT_SOURCE from
 * the query string and asks SourceDocument for the matching Source, then writes an error message,
 * a file download or inline text. For a browser reported as "IE", plain text is sent as HTML
 * instead.
 */
using System;
using System.Web;
using DalleMex.MasterIndexManager;

namespace DalleMex.Administration.Web.Controls {
	public class SourceDisplay : IHttpHandler {

		private HttpRequest Request;
		private HttpResponse Response;

		public SourceDisplay() {
		}

		public bool IsReusable {
			get {
				return false;
			}
		}

		public void ProcessRequest( HttpContext context ) {

			//Set local variables
			Request		= context.Request;
			Response	= context.Response;

			String strDocID			= Request.QueryString[ "DOC_ID" ];
			String strBlob			= Request.QueryString[ "BLOB" ];
			String strFileName		= Request.QueryString[ "FILENAME" ];
			String strTextSource	= Request.QueryString[ "TEXT_SOURCE" ];
			Source source			= SourceDocument.GetSourceDocument( strDocID, strBlob, strFileName, strTextSource );

			// No source was found, so the message last recorded by SourceDocument is sent; for IE
			// it is HTML-encoded so markup in it is shown as text.
			if( source == null ) {
				Boolean asHtml = Request.Browser.Browser == "IE";
				Response.ContentType = asHtml ? "text/html" : "text/plain";
				Response.Write( asHtml ? HttpUtility.HtmlEncode( SourceDocument.LastExecutionMessage ) : SourceDocument.LastExecutionMessage );
				Response.Flush();
				return;
			}

			// A non-empty file name selects a download: the raw bytes go out with an attachment
			// header, so the browser saves them under that name.
			if( source.FileName.Length != 0 ) {
				// Output stream in Blob and Mime for Source Document
				Response.ContentType = source.MIME;
				Response.AddHeader( "Content-Disposition", "attachment; filename=" + source.FileName );
				Response.BinaryWrite( source.Blob );
				Response.Flush();
			} else {
				Boolean plainAsHtml = ( source.MIME == "text/plain" && Request.Browser.Browser == "IE" );
				Response.ContentType = plainAsHtml ? "text/html" : source.MIME;
				// Bytes are decoded with the system default encoding, and any text reading
				// encoding="utf-16 is rewritten to utf-8 before it is written.
				String text = System.Text.Encoding.Default.GetString( source.Blob ).Replace( "encoding=\"utf-16", "encoding=\"utf-8" );
				Response.Write( plainAsHtml ? "<pre>" + HttpUtility.HtmlEncode( text ) + "</pre>" : text );
				Response.Flush();
			}
			Response.End();
		}
	}
}
