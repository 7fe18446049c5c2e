using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using DalleMex.MasterIndexManager;

public class SourceDisplay : IHttpHandler
{
	HttpRequest Request;
	HttpResponse Response;

	public SourceDisplay()
	{
	}

    public bool IsReusable
    {
		get { return false; }
	}

    public void ProcessRequest(HttpContext context)
    {
		Request  = context.Request;
		Response = context.Response;
	
		// Extract the query string values
		string docID		= Request.QueryString["DOC_ID"];
		string blob			= Request.QueryString["BLOB"];
		string fileName		= Request.QueryString["FILENAME"];
		string isTextSource = Request.QueryString["TEXT_SOURCE"];
	
		// Retrieve the source document
		DalleMex.MasterIndexManager.Source source = SourceDocument.GetSourceDocument(docID, blob, fileName, isTextSource);
	
		// Check whether we have got back any source document
		if(source == null)
		{
			bool asHtml = Request.Browser.Browser == "IE";
			Response.ContentType = asHtml ? "text/html" : "text/plain";
			Response.Write(asHtml ? HttpUtility.HtmlEncode(SourceDocument.LastExecutionMessage) : SourceDocument.LastExecutionMessage);
			Response.Flush();
            return;
		}
	
		// Non-text sources are sent as an attachment
		if(source.FileName.Length > 0)
		{
			Response.ContentType = source.MIME;
			Response.AddHeader("Content-Disposition", "attachment; filename=" + source.FileName);
		
			Response.BinaryWrite(source.Blob);
			Response.Flush();
		} else 
		{
			// We display text source MIME types "text/plain" as "text/html" in the browser
			// for IE to display them, otherwise we get a download request
			bool plainAsHtml = source.MIME == "text/plain" && Request.Browser.Browser == "IE";
			string mimeType = plainAsHtml ? "text/html" : source.MIME;
			Response.ContentType = mimeType;
		
			// Take care of Encoding issue
			string text = Encoding.Default.GetString(source.Blob).Replace("encoding=\"utf-16", "encoding=\"utf-8");
			if(plainAsHtml)
			{
				Response.Write("<pre>" + HttpUtility.HtmlEncode(text) + "</pre>");
			} else
			{
				Response.Write(text);
			}
			Response.Flush();
		}

		Response.End();
    }
    
}
