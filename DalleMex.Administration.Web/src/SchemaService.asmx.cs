/*
 * Exposes schema management and server-side resource lists as ASMX web methods. Schema calls go
 * through the SchemaManager held by the service instance. CopySchema takes a posted form with a
 * schema name and an uploaded file, stores the file's text through InsertSchema and answers with
 * an HTML page read from a configured path. UpdateSchema replaces a schema by deleting and then
 * inserting, and restores the previous XML if the insert fails. The listing methods read directory
 * paths from appSettings and return one element per matching file name or installed printer, or an
 * ERROR document built by getUserMessage when a step fails.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Caching;
using System.Web.Services;
using System.Xml;
using DalleMex.MasterIndexManager;
using System.Configuration;
using System.Drawing.Printing;

namespace DalleMex.Administration.Web {


	[WebService( Namespace = "http://www.lorriria.com/" )]
	[WebServiceBinding( ConformsTo = WsiProfiles.BasicProfile1_1 )]
	public class SchemaService : WebService {

		SchemaManager _schmgr;

		public SchemaService() {

			// ASMX creates a service instance for each request, so each call works with its own
			// SchemaManager.
			_schmgr = new SchemaManager();

		}

		/// <summary>
		/// Wraps text in an ERROR root. SecurityElement.Escape turns &lt;, &gt;, &amp;, quotes and
		/// apostrophes into entities, so any message, exception text included, still parses as XML.
		/// </summary>
		private XmlDocument getUserMessage( string message ) {
			XmlDocument retVal = new XmlDocument();
			retVal.LoadXml( "<?xml version=\"1.0\" encoding=\"utf-8\" ?><ERROR>" + System.Security.SecurityElement.Escape( message ) + "</ERROR>" );
			return retVal;
		}

		[WebMethod]
		public XmlDocument GetAvailableSchemas() {
			XmlDocument retVal = new XmlDocument();
			retVal.LoadXml( _schmgr.GetAvailableSchemas().Table.DataSet.GetXml() );
			return retVal;
		}

		[WebMethod]
		public XmlDocument GetSchema( String schemaName ) {
			return _schmgr.GetSchema( schemaName );
		}

		[WebMethod]
		public	Boolean DeleteSchema( String schemaName ) {
			return _schmgr.DeleteSchema( schemaName );
		}

		[WebMethod]
		public void CopySchema() {

			String schemaName = "";
			String tempFolder = "";
			String tempFile = "";
			// Both settings must exist, because ToString on a missing key throws before the
			// request is examined.
			String uploadSuccessScreen = System.Configuration.ConfigurationManager.AppSettings[ "UploadSuccessful" ].ToString();
			String uploadFailedScreen = System.Configuration.ConfigurationManager.AppSettings[ "UploadFailed" ].ToString();

			/*Assign All Parameters to Local variables*/
			if( ( HttpContext.Current.Request.Form[ "schemaName" ] != null ) && ( !String.IsNullOrEmpty( HttpContext.Current.Request.Form[ "schemaName" ] ) ) ) {

				// Without a non-empty schemaName form field the method writes no response body at
				// all.
				schemaName = HttpContext.Current.Request.Form[ "schemaName" ];
				tempFolder = System.Configuration.ConfigurationManager.AppSettings[ "TempFolder" ].ToString();
				// TempFolder is joined by plain concatenation, so it must end with a path
				// separator. Every upload uses the same SchemaXml.xml file, which is deleted first
				// so SaveAs starts fresh.
				tempFile = tempFolder + "SchemaXml.xml";

				if( System.IO.File.Exists( tempFile ) ) {
					System.IO.File.Delete( tempFile );
				}

				if( HttpContext.Current.Request.Files[ 0 ] != null ) {

					HttpContext.Current.Request.Files[ 0 ].SaveAs( tempFile );

					StreamReader reader = null;

					String hostInformation = "";

					// The host, plus the port when it is not 80, replaces [HOSTPLACEHOLDER] in the
					// returned page; for example, a request to host admin on port 8080 gives
					// admin:8080.
					if( HttpContext.Current.Request.Url.Port != 80 ) {
						hostInformation = HttpContext.Current.Request.Url.Host + ":" + HttpContext.Current.Request.Url.Port;
					} else {
						hostInformation = HttpContext.Current.Request.Url.Host;
					}

					try {

						reader = new StreamReader( tempFile );
						String schemaXml = reader.ReadToEnd();


						// The reader is closed straight away so the temp file is no longer open
						// when it is deleted later; the finally block may close it again, which is
						// harmless.
						if( reader != null ) { reader.Close(); }


						if( schemaXml.Length > 0 ) {

							// Turns every %2B into +. InsertSchema repeats this, and the second
							// pass changes nothing because no %2B is left.
							schemaXml = schemaXml.Replace( "%2B", "+" );

							String returnSite = "";

							if( InsertSchema( schemaName, schemaXml ) ) {


								// If the page file is missing or unreadable, the empty catch
								// leaves returnSite empty, and the response is an empty text/html
								// body.
								try {
									reader = new StreamReader( uploadSuccessScreen );
									returnSite = reader.ReadToEnd();
									if( reader != null ) { reader.Close(); }

								} catch { }


								returnSite = returnSite.Replace( "[HOSTPLACEHOLDER]", hostInformation );
								HttpContext.Current.Response.ContentType = "text/html";
								HttpContext.Current.Response.Write( returnSite );

							} else {

								try {
									reader = new StreamReader( uploadFailedScreen );
									returnSite = reader.ReadToEnd();
									if( reader != null ) { reader.Close(); }
								} catch { }

								returnSite = returnSite.Replace( "[HOSTPLACEHOLDER]", hostInformation );
								HttpContext.Current.Response.ContentType = "text/html";
								HttpContext.Current.Response.Write( returnSite );

							}

							// The temp file is deleted only after a non-empty upload has been
							// processed. An empty file or an exception leaves it in place until
							// the next upload deletes it.
							System.IO.File.Delete( tempFile );

						} else {
							HttpContext.Current.Response.Write( "Upload failed: the file is empty" );
						}
					} catch( Exception e ) {
						// Any exception from reading, inserting or deleting is written back as
						// plain text with its message.
						HttpContext.Current.Response.Write( "Upload failed: " + e.Message );
					} finally {
						if( reader != null ) { reader.Close(); }
					}
				}
			}
		}

		[WebMethod]
		public Boolean InsertSchema( String schemaName, String schemaXml ) {
			// Every %2B in the XML becomes + before it is stored, so callers may send + in encoded
			// form.
			schemaXml = schemaXml.Replace( "%2B", "+" );
			return _schmgr.InsertSchema( schemaName, schemaXml );
		}

		[WebMethod]
		public Boolean UpdateSchema( String schemaName, String schemaXml ) {

			Boolean retVal = false;
			schemaXml = schemaXml.Replace( "%2B", "+" );
			// The old schema is read before deletion so it can be restored. If the delete fails,
			// nothing is inserted and false is returned. If the insert fails and the old document
			// has a root element, the old XML is inserted again, but false is still returned.
			XmlDocument oldSchema = _schmgr.GetSchema( schemaName );
			retVal = _schmgr.DeleteSchema( schemaName );

			if( retVal ) {
				retVal = _schmgr.InsertSchema( schemaName, schemaXml );
				if( !retVal && oldSchema.DocumentElement != null ) {
					_schmgr.InsertSchema( schemaName, oldSchema.OuterXml );
				}
			}

			return retVal;

		}

		[WebMethod( CacheDuration = 60, Description = "Returns all registered XSLT." )]
		public XmlDocument GetRegisteredXslt() {

			XmlDocument retVal = new XmlDocument();
			retVal.LoadXml( "<DalleMexXslt/>" );
			try {
				// Only the top level of the directory is searched. The pattern *.xsl* matches
				// names such as .xsl and .xslt, and each match becomes an Xslt element holding the
				// bare file name.
				String XsltDir = ConfigurationManager.AppSettings[ "Xslt" ];

				if( Directory.Exists( XsltDir ) ) {
					string[] dirs = Directory.GetDirectories( XsltDir );
					// Add file reference
					string[] files = Directory.GetFiles( XsltDir, "*.xsl*" );

					foreach( string f in files ) {
						XmlElement el = retVal.CreateElement( "Xslt" );
						if( XsltDir.GetHashCode() == ( "xml" ).GetHashCode() ) {
							el.InnerText = Path.GetFileName( f );
						} else {
							el.InnerText = Path.GetFileName( f );
						}
						retVal.DocumentElement.AppendChild( el );
					}
				} else {
					// A missing or empty setting also lands here, because Directory.Exists returns
					// false for null or empty paths.
					return getUserMessage( "Couldn't Find XSLT-Directory" );
				}
			} catch( Exception e ) {
				// The full exception text, stack trace included, is returned escaped inside ERROR.
				return getUserMessage( e.ToString() );
			}

			return retVal;

		}

		[WebMethod( CacheDuration = 60, Description = "Returns all available PDF Joboptions." )]
		public XmlDocument GetPdfJoboptions() {

			XmlDocument retVal = new XmlDocument();
			retVal.LoadXml( "<DalleMexPdfJoboptions/>" );
			try {
				String JoboptionsDir = ConfigurationManager.AppSettings[ "PdfJobOptions" ];

				if( Directory.Exists( JoboptionsDir ) ) {
					string[] dirs = Directory.GetDirectories( JoboptionsDir );

					// Matches file names whose extension begins with joboptions, top level only.
					string[] files = Directory.GetFiles( JoboptionsDir, "*.joboptions*" );

					foreach( string f in files ) {
						XmlElement el = retVal.CreateElement( "joboptions" );
						el.InnerText = Path.GetFileName( f );
						retVal.DocumentElement.AppendChild( el );
					}
				} else {
					return getUserMessage( "Couldn't Find PDF Joboptions-Directory" );
				}
			} catch( Exception e ) {
				return getUserMessage( e.ToString() );
			}

			return retVal;

		}

		[WebMethod( CacheDuration = 60, Description = "Returns all available Watermarking Templates." )]
		public XmlDocument GetWatermarkingTemplates() {

			XmlDocument retVal = new XmlDocument();
			retVal.LoadXml( "<DalleMexWatermarking/>" );
			try {

				String WatermarkingDir = ConfigurationManager.AppSettings[ "Watermarking" ];

				if( Directory.Exists( WatermarkingDir ) ) {
					String[] dirs = Directory.GetDirectories( WatermarkingDir );

					// Matches .doc, .docx and any other extension beginning with doc, top level
					// only.
					string[] files = Directory.GetFiles( WatermarkingDir, "*.doc*" );

					foreach( string f in files ) {
						XmlElement el = retVal.CreateElement( "watermarking" );
						el.InnerText = Path.GetFileName( f );
						retVal.DocumentElement.AppendChild( el );
					}
				} else {
					return getUserMessage( "Couldn't Find Watermarking Templates-Directory" );
				}
			} catch( Exception e ) {
				return getUserMessage( e.ToString() );
			}

			return retVal;

		}

		[WebMethod( CacheDuration = 60, Description = "Returns all installed Postcript Printers." )]
		public XmlDocument GetPostScriptPrinters() {

			XmlDocument retVal = new XmlDocument();
			retVal.LoadXml( "<DalleMexPostscriptPrinters/>" );
			try {
				// Each name from PrinterSettings.InstalledPrinters, the printers installed on the
				// server, becomes a printer element. Only a Win32Exception is turned into an ERROR
				// document; other exceptions reach the caller.
				foreach( String pname in PrinterSettings.InstalledPrinters ) {
					XmlElement el = retVal.CreateElement( "printer" );
					el.InnerText = pname;
					retVal.DocumentElement.AppendChild( el );
				}
			} catch( System.ComponentModel.Win32Exception e ) {
				return getUserMessage( e.ToString() );
			}
			return retVal;
		}
	}
}
