/*
 * Reads document records from the MI_MAIN table by DOC_ID, either as metadata packed into a
 * PublicationMetadata or as file content packed into a Source with bytes, file name and MIME type.
 * Both static methods load the connection string lazily into a shared static field, open a new
 * connection per call and close it in a finally block. Failures and empty records return null and
 * leave a message in the shared static LastExecutionMessage. GetSourceDocument reads either a
 * binary column with a file-name column, whose extension GetMIME maps to a MIME type, or a single
 * text column converted to bytes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Xsl;
using System.Configuration;
using System.IO;

namespace DalleMex.MasterIndexManager
{
	//Source class
	public class Source
	{
		/// <summary>
		/// Result of GetSourceDocument: MIME type, lower-cased file name (left empty for text
		/// sources) and the content bytes.
		/// </summary>
		public string MIME="";
		public string FileName="";
		public byte[] Blob=null;
	}

	//SouceDocument Class
	public class SourceDocument
	{
		/// <summary>
		/// Shared by all callers and set to an "ERROR: ..." or notice text when a method returns
		/// null; GetSourceDocument resets it on each call with an id, while GetPublicationMetadata
		/// only appends to it.
		/// </summary>
		public static string LastExecutionMessage="";
		/// <summary>
		/// Filled from the "ConString" app setting on the first call that finds it empty, then
		/// reused by later calls.
		/// </summary>
		public static string ConnectionString="";

		/// <summary>
		/// Wraps a column name in square brackets and doubles any "]", so "a]b" becomes "[a]]b]",
		/// letting caller-supplied names sit in the SELECT list as identifiers.
		/// </summary>
		private static string QuoteIdentifier(string name)
		{
			return "["+name.Replace("]","]]")+"]";
		}

		/// <summary>
		/// Returns metadata for the MI_MAIN row with the given DOC_ID, or null when no row matches
		/// or the query fails; only the failure case writes to LastExecutionMessage.
		/// </summary>
		public static PublicationMetadata GetPublicationMetadata(string doc_id)
		{

			PublicationMetadata publMetadata = null;
			//Set connection string
			if(ConnectionString.Length==0)
				ConnectionString=ConfigurationSettings.AppSettings["ConString"];

			//Create SQLConnection object
			SqlConnection dbconn=new SqlConnection(ConnectionString);

			SqlCommand dbcmd=new SqlCommand();
			
			try
			{
				//Assign text command to execute 
                dbcmd.CommandText="SELECT PUB_TITLE, PUB_CATEGORY, DOCUMENT_TITLE, VERSION, DMS, LAST_MOD_BY FROM MI_MAIN WHERE DOC_ID=@docId";
				// A null id is sent as an empty string rather than DBNull.
				dbcmd.Parameters.AddWithValue("@docId", doc_id ?? "");
				dbcmd.Connection=dbconn;
					
				//Opening database  connection
				if(dbconn.State == ConnectionState.Closed)
					dbconn.Open();

				//Reading data through execution command
				SqlDataReader dataReader=dbcmd.ExecuteReader();
				// If several rows match, each one replaces the previous object, so the last row
				// read is returned.
				while (dataReader.Read())
				{
					string publTitle = dataReader.GetString(0);
					// NULL in the nullable columns becomes an empty string rather than failing the
					// read.
					string publCategory = dataReader.IsDBNull(1)?"":dataReader.GetString(1);
					string docTitle = dataReader.IsDBNull(2)?"":dataReader.GetString(2);
					// VERSION is read as a 64-bit integer and stored as its decimal text, e.g. 3
					// becomes "3".
					string version = dataReader.IsDBNull(3)? "":dataReader.GetInt64(3).ToString();
					string dms = dataReader.IsDBNull(4)? "":dataReader.GetString(4);
					string lastModifBy = dataReader.IsDBNull(5)? "":dataReader.GetString(5);
					publMetadata = new PublicationMetadata();
					publMetadata.PublicationTitle = publTitle;
					publMetadata.PublicationCategory = publCategory;
					publMetadata.DocumentTitle = docTitle;
					publMetadata.Version = version;
					publMetadata.DMS = dms;
					publMetadata.LastModifiedBy = lastModifBy;
				}
				
				//Closing data reader
				dataReader.Close();

				return publMetadata;
			}
			catch(Exception ex)
			{
				// Appended rather than assigned, so earlier messages stay in front of this one.
				LastExecutionMessage+="ERROR: "+ex.Message;
				return null;
			}
			finally
			{
				//Closing database  connection
				if(dbconn.State == ConnectionState.Open)
					dbconn.Close();
			}
		}

		//Static Method to get Document Source
		public static Source GetSourceDocument(string docID,string blob,string fileName,string textSource)
		{
			// Picks its query from which arguments are non-null: blob and fileName together win,
			// then textSource; a null docID, or neither column set, returns null with an "ERROR:
			// ..." message.
			string id=docID;
			string sourceBlob=blob;
			string sourceFileName=fileName;
			string sourceText=textSource;

			//Declare Source object
			Source objSource=null;

			//Check if any docID is transmitted
			if(id!=null)
			{
				//Set Last Execution Message to empty string
				LastExecutionMessage="";

	  	   		//Set connection string
				if(ConnectionString.Length==0)
					ConnectionString=ConfigurationSettings.AppSettings["ConString"];

				//Create SQLConnection object
				SqlConnection dbconn=new SqlConnection(ConnectionString);

				//Declare data reader
				SqlDataReader dataReader=null;

				#region Check if blob AND filename are transmitted
				// Both the binary column and the file-name column must be named; if only one is,
				// the call falls through to the text branch.
				if(sourceBlob!=null && sourceFileName!=null)
				{
					// Column names are bracket-quoted into the SQL text, while the id goes in as
					// the @docId parameter.
					try
					{
						//Declare SQL Query String
						string query="SELECT "+QuoteIdentifier(sourceBlob)+", "+QuoteIdentifier(sourceFileName)+" FROM MI_MAIN WHERE DOC_ID =@docId";
						
						//Declare SQL Command object
						SqlCommand dbComm=new SqlCommand(query,dbconn);
						dbComm.Parameters.AddWithValue("@docId", id);

						//Opening database  connection
						dbconn.Open();

						//Reading data through execution command
						dataReader=dbComm.ExecuteReader();
						// No matching row leaves objSource null with an empty
						// LastExecutionMessage, which tells "not found" apart from the error
						// cases.
						if(dataReader.Read())
						{
							//Check if record does have any data
							if(dataReader.IsDBNull(0))
							{
								LastExecutionMessage="No Informations available!!";
								// Returning here still runs the finally block, which closes the
								// reader and the connection.
								return null;
							}
							
							//Set file name
							string file = dataReader[sourceFileName].ToString().ToLower();
							
							//Set extension
							string ext=Path.GetExtension(file);

							//Set Source Object
							objSource=new Source();
							// The file name was lower-cased first so its extension matches
							// GetMIME's lower-case cases; e.g. "Plan.XLS" gives ".xls" and
							// application/vnd.ms-excel.
							objSource.MIME=GetMIME(ext);
							objSource.FileName=file;
							// The column value is cast to byte[], so the blob column must hold
							// binary data; any other type throws and is reported through the catch
							// below.
							objSource.Blob=(byte[])dataReader[sourceBlob];
						}
											
					}
					catch(Exception ex)
					{
						// Records the full exception text including the stack trace, whereas
						// GetPublicationMetadata keeps only the message.
						LastExecutionMessage="ERROR: "+ex.ToString();
						return null;
					}
					finally
					{
						//Closing data reader
						if(dataReader!=null)
							dataReader.Close();

						//Closing database connection
						dbconn.Close();
					}
					#endregion Check if blob AND filename are transmitted
				}
				else if (sourceText!=null)
				{	
					//Declare text data reader
					SqlDataReader textdataReader=null;

					// Same lookup as above but for one text column; no file name is read, so the
					// returned FileName stays empty.
					try
					{
						//Declare SQL Query String
						string query="SELECT "+QuoteIdentifier(sourceText)+" FROM MI_MAIN WHERE DOC_ID =@docId";
						
						//Declare SQL Command object
						SqlCommand dbComm=new SqlCommand(query,dbconn);
						dbComm.Parameters.AddWithValue("@docId", id);

						//Opening database  connection
						dbconn.Open();

						//Reading data through execution command
						textdataReader=dbComm.ExecuteReader();

						//Check if Source does exists
						if(textdataReader.Read())
						{
							//Check if record does have any data
							if(textdataReader.IsDBNull(0))
							{
								LastExecutionMessage="No Informations available!!";
								return null;
							}

							//Set Source Object
							objSource=new Source();
							// The MIME type comes from the column name, not the content: a name
							// containing upper-case "XML", such as "SOURCE_XML", gives text/xml,
							// and any other gives text/html.
							objSource.MIME=(sourceText.IndexOf("XML") > -1)?"text/xml":"text/html";
							// Text becomes bytes through the system's default code page, so the
							// byte layout depends on the server's settings.
							objSource.Blob=System.Text.Encoding.Default.GetBytes(textdataReader[sourceText].ToString());
						}
											
					}
					catch(Exception e)
					{
						LastExecutionMessage="ERROR: "+e.ToString();
						return null;
					}
					finally
					{
						//Closing data reader
						if(textdataReader!=null)
							textdataReader.Close();

						//Closing database connection
						dbconn.Close();
					}
				}
				#region Neither blob nor text transmitted
				else
				{
					// Reached when an id is given but neither the blob/file-name pair nor a text
					// column is.
					LastExecutionMessage="ERROR: ID transmitted, but additional Informations are missing!!";
					return null;
				}
				#endregion Neither blob nor text transmitted
			}
			#region Nothing was transmitted
			else
			{
				// A null docID is rejected first, before any connection string is loaded.
				LastExecutionMessage="ERROR: No ID transmitted!!";
				return null;
			}
			#endregion Nothing was transmitted

			//return Source object
			return objSource;
		}

		/// <summary>
		/// Maps a file extension, including its leading dot, to a MIME type by exact,
		/// case-sensitive match; e.g. ".pdf" gives application/pdf while ".PDF" or "pdf" falls to
		/// the default.
		/// </summary>
		public static string GetMIME(string SOURCE_Extension)
		{
			string MimeTypeInfo="";
      
			#region Switching case statement
			switch(SOURCE_Extension)
			{
				case ".vsd": case ".vss": case ".vst":
					MimeTypeInfo="application/vnd.visio";
					break;
				case ".doc": case ".dot":
					MimeTypeInfo="application/msword";
					break;
				case ".pub":
					MimeTypeInfo="application/x-mspublisher";
					break;
				case ".mpp":
					MimeTypeInfo="application/vnd.ms-project";
					break;
				case ".pot": case ".ppt": case ".pps":
					MimeTypeInfo="application/vnd.ms-powerpoint";
					break;
				case ".scd":
					MimeTypeInfo="application/vnd.ms-schedule";
					break;
				case ".wcm": case ".wdb": case ".wps":
					MimeTypeInfo="application/vnd.ms-works";
					break;
				case ".wri":
					MimeTypeInfo="application/x-mswrite";
					break;
				case ".xla": case ".xlc": case ".xlm": case ".xls": case ".xlt": case ".xlw":
					MimeTypeInfo="application/vnd.ms-excel";
					break;
				case ".123": case ".wk4": case ".wk3": case ".wk1": case ".wks":
					MimeTypeInfo="application/vnd.lotus-1-2-3";
					break;
				case ".scm":
					MimeTypeInfo="application/vnd.lotus-screencam";
					break;
				case ".lwp": case ".sam": case ".mwp":
					MimeTypeInfo="application/vnd.lotus-wordpro";
					break;
				case ".prz": case ".pre": case ".mas": case ".smc": case ".dgm": case ".sym":
					MimeTypeInfo="application/vnd.lotus-freelance";
					break;
				case ".imp":
					MimeTypeInfo="application/vnd.lotus-improv";
					break;
				case ".bmp":
					MimeTypeInfo="image/bmp";
					break;
				case ".gif":
					MimeTypeInfo="image/gif";
					break;
				case ".ief":
					MimeTypeInfo="image/ief";
					break;
				case ".jpg": case ".jpe": case ".jpeg":
					MimeTypeInfo="image/jpeg ";
					break;
				case ".tif": case ".tiff":
					MimeTypeInfo="image/tiff";
					break;
				case ".ras":
					MimeTypeInfo="image/cmu-raster";
					break;
				case ".png":
					MimeTypeInfo="image/x-png";
					break;
				case ".pnm":
					MimeTypeInfo="image/x-portable-anymap";
					break;
				case ".pbm":
					MimeTypeInfo="image/x-portable-bitmap";
					break;
				case ".pgm":
					MimeTypeInfo="image/x-portable-graymap";
					break;
				case ".ppm":
					MimeTypeInfo="image/x-portable-pixmap";
					break;
				case ".rgb":
					MimeTypeInfo="image/x-rgb";
					break;
				case ".xbm":
					MimeTypeInfo="image/x-xbitmap";
					break;
				case ".xpm":
					MimeTypeInfo="image/x-xpixmap";
					break;
				case ".xwd":
					MimeTypeInfo="image/x-xwindowdump";
					break;
				case ".cmx":
					MimeTypeInfo="image/x-cmx";
					break;
				case ".ico":
					MimeTypeInfo="image/x-icon";
					break;
				case ".snd": case ".au":
					MimeTypeInfo="audio/basic";
					break;
				case ".aiff": case ".aifc": case ".aif":
					MimeTypeInfo="audio/x-aiff";
					break;
				case ".wav":
					MimeTypeInfo="audio/x-wav";
					break;
				case ".mid": case ".rmi":
					MimeTypeInfo="audio/mid ";
					break;
				case ".mpg": case ".mpe": case ".mpeg":
					MimeTypeInfo="video/mpeg";
					break;
				case ".qt": case ".mov":
					MimeTypeInfo="video/quicktime";
					break;
				case ".avi":
					MimeTypeInfo="video/avi";
					break;
				case ".movie":
					MimeTypeInfo="video/x-sgi-movie";
					break;
				case ".asf": case ".asx":
					MimeTypeInfo="video/x-ms-asf";
					break;
				case ".vdo":
					MimeTypeInfo="video/x-vdolive";
					break;
				case ".rm":
					MimeTypeInfo="application/vnd.rn-realmedia";
					break;
				case ".rpm":
					MimeTypeInfo="audio/x-pn-realaudio-plugin";
					break;
				case ".ra": case ".ram":
					MimeTypeInfo="audio/x-pn-realaudio";
					break;
				case ".rv":
					MimeTypeInfo="video/vnd.rn-realvideo";
					break;
				case ".html": case ".htm":
					MimeTypeInfo="text/html";
					break;
				case ".htmls": case ".shtml":
					MimeTypeInfo="text/x-ssi-html";
					break;
				case ".css":
					MimeTypeInfo="text/css";
					break;
				case ".xml":
					MimeTypeInfo="text/xml";
					break;
				// Source code, configuration and log extensions are all served as plain text.
				case ".c": case ".h": case ".cc": case ".cpp": case ".cxx": case ".hh": case ".hhx": case ".m": case ".f90": case ".txt": case ".for": case ".mar": case ".log": case ".com": case ".sdml": case ".list": case ".lst": case ".def": case ".conf": case ".cnf":
					MimeTypeInfo="text/plain";
					break;
				case ".rtx":
					MimeTypeInfo="text/richtext";
					break;
				case ".tsv":
					MimeTypeInfo="text/tab-separated-values";
					break;
				case ".etx":
					MimeTypeInfo="text/x-setext";
					break;
				case ".vcf":
					MimeTypeInfo="text/x-vcard";
					break;
				case ".ods":
					MimeTypeInfo="application/oleobject";
					break;
				case ".cdf":
					MimeTypeInfo="application/x-cdf";
					break;
				case ".323":
					MimeTypeInfo="application/h323";
					break;
				case ".js":
					MimeTypeInfo="application/x-javascript";
					break;
				case ".class": case ".bin":
					MimeTypeInfo="application/octet-stream";
					break;
				case ".wp5":
					MimeTypeInfo="application/wordperfect5.1";
					break;
				case ".oda":
					MimeTypeInfo="application/oda";
					break;
				case ".pdf":
					MimeTypeInfo="application/pdf";
					break;
				case ".ai": case ".eps": case ".ps":
					MimeTypeInfo="application/postscript";
					break;
				case ".rtf":
					MimeTypeInfo="application/x-rtf";
					break;
				case ".csh":
					MimeTypeInfo="application/x-csh";
					break;
				case ".dvi":
					MimeTypeInfo="application/x-dvi";
					break;
				case ".hdf":
					MimeTypeInfo="application/x-hdf";
					break;
				case ".latex":
					MimeTypeInfo="application/x-latex";
					break;
				case ".nc":
					MimeTypeInfo="application/x-netcdf";
					break;
				case ".sh":
					MimeTypeInfo="application/x-sh";
					break;
				case ".tcl":
					MimeTypeInfo="application/x-tcl";
					break;
				case ".tex":
					MimeTypeInfo="application/x-tex";
					break;
				case ".texi": case ".texinfo":
					MimeTypeInfo="application/x-texinfo";
					break;
				case ".t": case ".roff": case ".tr":
					MimeTypeInfo="application/x-troff";
					break;
				case ".man":
					MimeTypeInfo="application/x-troff-man";
					break;
				case ".me":
					MimeTypeInfo="application/x-troff-me";
					break;
				case ".ms":
					MimeTypeInfo="application/x-troff-ms";
					break;
				case ".src":
					MimeTypeInfo="application/x-wais-source";
					break;
				case ".bcpio":
					MimeTypeInfo="application/x-bcpio";
					break;
				case ".cpio":
					MimeTypeInfo="application/x-cpio";
					break;
				case ".gtar":
					MimeTypeInfo="application/x-gtar";
					break;
				case ".shar":
					MimeTypeInfo="application/x-shar";
					break;
				case ".sv4cpio":
					MimeTypeInfo="application/x-sv4cpio";
					break;
				case ".sv4crc":
					MimeTypeInfo="application/x-sv4crc";
					break;
				case ".ice":
					MimeTypeInfo="x-conference/x-cooltalk";
					break;
				case ".rrf": case ".wis":
					MimeTypeInfo="application/x-InstallFromWeb";
					break;
				case ".eml": case ".mht": case ".mhtml":
					MimeTypeInfo="message/rfc822";
					break;
				case ".gz":
					MimeTypeInfo="application/x-gzip";
					break;
				case ".zip":
					MimeTypeInfo="application/x-zip";
					break;
				case ".tar":
					MimeTypeInfo="application/x-tar";
					break;
				case ".ustar":
					MimeTypeInfo="application/x-ustar";
					break;
				case ".dcr": case ".dir": case ".dxr":
					MimeTypeInfo="application/x-director";
					break;
				case ".swf":
					MimeTypeInfo="application/x-shockwave-flash";
					break;
				case ".spl":
					MimeTypeInfo="application/futuresplash";
					break;
				case ".wrl": case ".wrz": case ".xaf": case ".xof":
					MimeTypeInfo="x-world/x-vrml";
					break;
				default:
					// Any extension not listed, including the empty one from a file name without a
					// dot, yields this value.
					MimeTypeInfo="www/unknown";
					break;
			}
			#endregion Switching case statement

			return MimeTypeInfo;

		}
	}
}
