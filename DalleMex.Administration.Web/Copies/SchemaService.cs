/*
 * Exposes schema administration as SOAP methods that list, fetch, delete, insert and update
 * schemas through one SchemaManager created per service instance. CopySchema accepts a schema file
 * upload, stores it in a temporary file and then inserts it. Other methods list the file names of
 * XSLT, PDF job option and watermarking templates from configured folders, and the names of
 * installed printers. When a folder is missing or an exception occurs, the listing methods return
 * a one-element ERROR document instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Xml;
using System.Web;
using System.Web.Services;
using System.ComponentModel;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DalleMex.MasterIndexManager;
using System.IO;
using System.Drawing.Printing;

[WebService(Namespace = "http://www.lorriria.com/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class SchemaService : System.Web.Services.WebService
{
    /// <summary>
    /// Created in the constructor, so each service instance works through its own SchemaManager.
    /// </summary>
    private SchemaManager _schmgr;
    public SchemaService() {
        this._schmgr = new SchemaManager();
    }
    /// <summary>
    /// Builds a document whose root ERROR element holds the message; the text is concatenated into
    /// markup before it is parsed.
    /// </summary>
    private XmlDocument getUserMessage(string message)
    {
        XmlDocument retval = new XmlDocument();
        retval.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><ERROR>" + message + "</ERROR>");
        return retval;
    }
    [WebMethod]
    public XmlDocument GetAvailableSchemas()
    {
        XmlDocument retval = new XmlDocument();
        // Serialises the whole DataSet that owns the returned view's table, so every table in that
        // DataSet appears in the result, not only the view.
        retval.LoadXml(_schmgr.GetAvailableSchemas().Table.DataSet.GetXml());
        return retval;
    }
    [WebMethod]
    public XmlDocument GetSchema(string schemaName)
    {
        return _schmgr.GetSchema(schemaName);
    }
    [WebMethod]
    public bool DeleteSchema(string schemaName)
    {
        return _schmgr.DeleteSchema(schemaName);
    }
    /// <summary>
    /// Handles a multipart form post: the schemaName field names the schema and the first posted
    /// file holds its XML. The file is saved as SchemaXml.xml in the TempFolder setting, read back
    /// and inserted. Then the success or failure HTML template named by the UploadSuccessful or
    /// UploadFailed setting is written with the host filled in, and the response is redirected.
    /// Nothing happens when schemaName is missing or empty.
    /// </summary>
    [WebMethod]
    public void CopySchema()
    {
        string s_name = "";
        string s_folder = "";
        string s_fullpath = "";
        // Both template paths are read from settings before the form is checked, so a missing
        // setting throws here whatever the request contains.
        string s_okPath = System.Configuration.ConfigurationManager.AppSettings["UploadSuccessful"].ToString();
        string s_failedPath = System.Configuration.ConfigurationManager.AppSettings["UploadFailed"].ToString();
        
        // process the form values
        if ((System.Web.HttpContext.Current.Request.Form["schemaName"] != null) && (!String.IsNullOrEmpty(System.Web.HttpContext.Current.Request.Form["schemaName"])))
        {
                s_name = System.Web.HttpContext.Current.Request.Form["schemaName"];
                s_folder = System.Configuration.ConfigurationManager.AppSettings["TempFolder"].ToString();
                // TempFolder is concatenated directly, so the setting must end with a path
                // separator.
                s_fullpath = s_folder + "SchemaXml.xml";

                if (System.IO.File.Exists(s_fullpath))
                {
                    // A leftover file from an earlier upload is removed first; every upload uses
                    // this one path.
                    System.IO.File.Delete(s_fullpath);
                }

                if (System.Web.HttpContext.Current.Request.Files[0] != null)
                {
                    System.Web.HttpContext.Current.Request.Files[0].SaveAs(s_fullpath);

                    StreamReader sr = null;
                    string redirectHost = "";
                    // Port 80 is left out of the host, e.g. port 8080 gives "host:8080" while port
                    // 80 gives just "host"; this value replaces [HOSTPLACEHOLDER] in the
                    // templates.
                    if (System.Web.HttpContext.Current.Request.Url.Port != 80)
                    {
                        redirectHost = System.Web.HttpContext.Current.Request.Url.Host + ":" + System.Web.HttpContext.Current.Request.Url.Port;
                    }
                    else
                        redirectHost = System.Web.HttpContext.Current.Request.Url.Host;

                    try
                    {
                        sr = new StreamReader(s_fullpath);
                        string XML = sr.ReadToEnd();
                        // Closed here so the temp file is not held open during the insert and the
                        // later delete.
                        if (sr != null)
                            sr.Close();
                        
                        if (XML.Length > 0)
                        {
                            // %2B is turned back into a plus sign and each single quote is
                            // doubled, e.g. O'Neil becomes O''Neil, before the text goes to
                            // InsertSchema.
                            XML = XML.Replace("%2B", "+");
                            XML = XML.Replace("'", "''");

                            string strHtml = "";
                            // upload the data
                            bool inserted = InsertSchema(s_name, XML);
                            if (inserted)
                            {
                                // A missing or unreadable template is ignored and leaves strHtml
                                // empty, so an empty body is written.
                                try
                                {
                                    sr = new StreamReader(s_okPath);
                                    strHtml = sr.ReadToEnd();
                                    if (sr != null)
                                        sr.Close();
                                }
                                catch
                                {
                                }

                                strHtml = strHtml.Replace("[HOSTPLACEHOLDER]", redirectHost);
                                System.Web.HttpContext.Current.Response.ContentType = "text/html";
                                System.Web.HttpContext.Current.Response.Write(strHtml);
                            }
                            else
                            {
                                try
                                {
                                    sr = new StreamReader(s_failedPath);
                                    strHtml = sr.ReadToEnd();
                                    if (sr != null)
                                        sr.Close();
                                }
                                catch
                                {
                                }
                                strHtml = strHtml.Replace("[HOSTPLACEHOLDER]", redirectHost);
                                System.Web.HttpContext.Current.Response.ContentType = "text/html";
                                System.Web.HttpContext.Current.Response.Write(strHtml);
                            }
                            System.IO.File.Delete(s_fullpath);
                            // The template body is followed by a redirect to the matching static
                            // page. Passing false and then calling CompleteRequest ends the
                            // request without the ThreadAbortException that an ending Redirect
                            // raises. The temporary file is deleted only on this path.
                            System.Web.HttpContext.Current.Response.Redirect(inserted ? "HNAdminSOA/scripts/UploadSuccess.html" : "HNAdminSOA/scripts/UploadFailed.html", false);
                            System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                        }
                        else
                        {
                            // An empty upload goes straight to the failure page without inserting
                            // anything.
                            System.Web.HttpContext.Current.Response.Redirect("HNAdminSOA/scripts/UploadFailed.html");
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception while reading, inserting or writing sends the client to
                        // the failure page; if it was raised before the delete above, the
                        // temporary file stays in place.
                        System.Web.HttpContext.Current.Response.Redirect("HNAdminSOA/scripts/UploadFailed.html");
                    }
                    finally
                    {
                        if (sr != null)
                            sr.Close();
                    }
                }
        }
        

    }
    /// <summary>
    /// Restores plus signs encoded as %2B, then stores the schema under the given name; the result
    /// is whatever SchemaManager.InsertSchema reports.
    /// </summary>
    [WebMethod]
    public bool InsertSchema(string schemaName, string schemaXml)
    {
        schemaXml = schemaXml.Replace("%2B", "+");
        return _schmgr.InsertSchema(schemaName, schemaXml);
    }
    /// <summary>
    /// Replaces a schema by deleting it and inserting it again. If the delete fails, nothing is
    /// inserted and false is returned. If the new insert fails and the old schema had a root
    /// element, the old XML is inserted again, yet false is still returned.
    /// </summary>
    [WebMethod]
    public bool UpdateSchema(string schemaName, string schemaXml)
    {
        bool retval = false;
        schemaXml = schemaXml.Replace("%2B", "+");
        XmlDocument oldSchema = _schmgr.GetSchema(schemaName);
        retval = _schmgr.DeleteSchema(schemaName);
        if(retval)
        {
            retval = _schmgr.InsertSchema(schemaName, schemaXml);
            if(!retval && oldSchema.DocumentElement != null)
                _schmgr.InsertSchema(schemaName, oldSchema.OuterXml);
        }
        return retval;
    }
    /// <summary>
    /// Gets registered XSLT
    /// </summary>
    [WebMethod(CacheDuration = 60, Description = "Returns all registered XSLT.")]
    public XmlDocument GetRegisteredXslt()
    {
        XmlDocument retval = new XmlDocument();
        retval.LoadXml("<DalleMexXslt/>");
        try
        {
            // The attribute caches results for 60 seconds, so newly added files can take up to a
            // minute to appear.
            string xsltDir = System.Configuration.ConfigurationManager.AppSettings["Xslt"];
            if (System.IO.Directory.Exists(xsltDir))
            {
                string[] subdirs = System.IO.Directory.GetDirectories(xsltDir);
                // The loop runs once, over the configured folder itself; files inside its
                // subfolders are not listed.
                foreach (string subdir in new string[] { xsltDir })
                {
                    string lastSubDir = subdir;
                    // The *.xsl* pattern matches names such as a.xsl and a.xslt; only the file
                    // name, without its folder, is returned.
                    string[] files = System.IO.Directory.GetFiles(lastSubDir, "*.xsl*");
                    //get each file
                    foreach (string file in files)
                    {
                        System.Xml.XmlElement item = retval.CreateElement("Xslt");
                        if (lastSubDir.GetHashCode() == "xml".GetHashCode())
                            item.InnerText = System.IO.Path.GetFileName(file);
                        else
                            item.InnerText = System.IO.Path.GetFileName(file);
                        retval.DocumentElement.AppendChild(item);
                    }
                }
            }
            else
            {
                return this.getUserMessage("Couldn't Find XSLT-Directory");
            }
        }
        catch (Exception ex)
        {
            // Any exception, including one from an invalid folder setting, is returned as its full
            // text inside an ERROR document rather than thrown.
            return this.getUserMessage(ex.ToString());
        }
        return retval;
    }

    [WebMethod(CacheDuration = 60, Description = "Returns all available PDF Joboptions.")]
    public XmlDocument GetPdfJoboptions()
    {
        XmlDocument retval = new XmlDocument();
        retval.LoadXml("<DalleMexPdfJoboptions/>");
        try
        {
            string pdfJoboptionsDir = System.Configuration.ConfigurationManager.AppSettings["PdfJobOptions"];
            if (System.IO.Directory.Exists(pdfJoboptionsDir))
            {
                string[] subdirs = System.IO.Directory.GetDirectories(pdfJoboptionsDir);
                foreach (string subdir in new string[] { pdfJoboptionsDir })
                {
                    string lastSubDir = subdir;
                    // Lists files matching *.joboptions* in the PdfJobOptions folder as joboptions
                    // elements, with the same single-folder scan and error handling as the XSLT
                    // listing.
                    string[] files = System.IO.Directory.GetFiles(lastSubDir, "*.joboptions*");
                    //get each file
                    foreach (string file in files)
                    {
                        System.Xml.XmlElement item = retval.CreateElement("joboptions");
                        item.InnerText = System.IO.Path.GetFileName(file);
                        retval.DocumentElement.AppendChild(item);
                    }
                }
            }
            else
            {
                return this.getUserMessage("Couldn't Find PDF Joboptions-Directory");
            }
        }
        catch (Exception ex)
        {
            return this.getUserMessage(ex.ToString());
        }
        return retval;
    }

    [WebMethod(CacheDuration = 60, Description = "Returns all available Watermarking Templates.")]
    public XmlDocument GetWatermarkingTemplates()
    {
        XmlDocument retval = new XmlDocument();
        retval.LoadXml("<DalleMexWatermarking/>");
        try
        {
            string watermarkingDir = System.Configuration.ConfigurationManager.AppSettings["Watermarking"];
            if (System.IO.Directory.Exists(watermarkingDir))
            {
                string[] subdirs = System.IO.Directory.GetDirectories(watermarkingDir);
                foreach (string subdir in new string[] { watermarkingDir })
                {
                    string lastSubDir = subdir;
                    // *.doc* matches both .doc and .docx names; each becomes a watermarking
                    // element.
                    string[] files = System.IO.Directory.GetFiles(lastSubDir, "*.doc*");
                    //get each file
                    foreach (string file in files)
                    {
                        System.Xml.XmlElement item = retval.CreateElement("watermarking");
                        item.InnerText = System.IO.Path.GetFileName(file);
                        retval.DocumentElement.AppendChild(item);
                    }
                }
            }
            else
            {
                return this.getUserMessage("Couldn't Find Watermarking Templates-Directory");
            }
        }
        catch (Exception ex)
        {
            return this.getUserMessage(ex.ToString());
        }
        return retval;
    }

    [WebMethod(CacheDuration = 60, Description = "Returns all installed Postcript Printers.")]
    public XmlDocument GetPostScriptPrinters()
    {
        XmlDocument retval = new XmlDocument();
        retval.LoadXml("<DalleMexPostscriptPrinters/>");

        try
        {
            // Every name from PrinterSettings.InstalledPrinters becomes one printer element, in
            // enumeration order.
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                System.Xml.XmlElement item = retval.CreateElement("printer");
                item.InnerText = printer;
                retval.DocumentElement.AppendChild(item);
            }
        }
        catch (Win32Exception e)
        {
            // Only a Win32Exception is turned into an ERROR document; any other exception reaches
            // the caller as a SOAP fault.
            return (this.getUserMessage(e.ToString()));
        }
        return retval;
    }

}
