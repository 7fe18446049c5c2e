/*
 * Turns an InfoPath form file into the output formats a request asks for, using an InfoPath
 * application leased from HNInfoPathApplicationManager. The constructor copies a few manager
 * settings from the task configuration, once per process, under a static lock. process selects the
 * enabled formats, then copies the form's template next to it and registers that copy as a
 * solution. It opens the form and, for each format, copies the original file or exports MHT or PDF
 * through the form's view. Every InfoPath call runs inside an HNApplicationSynchronizer on the
 * application's Monitor, and a COMException leads to up to three attempts. The finally block
 * unregisters and deletes the template copy, then either aborts the application or renames the
 * files and releases the task. The private helpers read the form XML to find its template href and
 * fetch that template from a local path or over HTTP.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;

using Microsoft.Office.Interop.InfoPath.SemiTrust;

using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;

using log4net;

namespace DalleMex.Conversion.MsOffice12 {
  public class HNInfoPathPrepareTask: HNTask {
    public HNInfoPathPrepareTask( CfgTask cfgTask ): base( cfgTask ) {
      // The static lock and the IsConfigured flag make sure only the first task built in the
      // process writes the manager settings. The flag is set before any parsing, so a bad value is
      // never read again by later tasks.
      lock ( lockObject ) {
        if ( !HNInfoPathApplicationManager.IsConfigured ) {
          HNInfoPathApplicationManager.IsConfigured = true;

          // Each setting has its own try block, so a missing or malformed property (int.Parse
          // throws on null or non-numeric text) keeps that manager value unchanged while the other
          // settings still apply.
          try {
            HNInfoPathApplicationManager.ApplicationSize = int.Parse( configuration.Properties[ "MsOfficeInfoPathApplicationSize" ] );
          } catch {
            // ignore
          }

          try {
            HNInfoPathApplicationManager.CultureName = configuration.Properties[ "MsOfficeInfoPathCultureName" ];
          } catch {
            // ignore
          }

          try {
            HNInfoPathApplicationManager.TerminationDelay = int.Parse( configuration.Properties[ "MsOfficeInfoPathTerminationDelay" ] );
          } catch {
            // ignore
          }

          try {
            HNInfoPathApplicationManager.TerminationTimeout = int.Parse( configuration.Properties[ "MsOfficeInfoPathTerminationTimeout" ] );
          } catch {
            // ignore
          }
        }
      }
    }

    /// <summary>
    /// Abort runs before base disposal, and any exception from either is swallowed, so Dispose
    /// itself never throws.
    /// </summary>
    public override void Dispose() {
      try {
        Abort();
        base.Dispose();
      } catch { }
    }

    /// <summary>
    /// Works through three stages: selecting formats, a retry loop that drives InfoPath, and
    /// cleanup in finally. formats holds the wanted names, preparedFormats the ones produced, and
    /// preparedFiles the output paths already written, so one path is not produced twice.
    /// </summary>
    protected override void process( HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties ) {
      string inputFile = properties[ "inputFile" ];
      bool visible = string.Equals( properties[ "visible" ], "yes", StringComparison.CurrentCultureIgnoreCase );
      StringCollection formats = new StringCollection();
      StringCollection preparedFormats = new StringCollection();
      StringCollection preparedFiles = new StringCollection();
      string tempPath = null;

      HNInfoPathApplication application = null;
      Microsoft.Office.Interop.InfoPath.SemiTrust.Application infoPathApplication = null;
      Microsoft.Office.Interop.InfoPath.SemiTrust.XDocument xSignatureFormDocument = null;

      try {
        if ( !File.Exists( inputFile ) ) {
          throw new Exception( string.Format( "Input file '{0}' does not exist", inputFile ) );
        }

        onBeforeProcess( inputFile, request );

        // Formats is a comma list. A name is kept only if it is non-empty after trimming, known to
        // the configuration, present and enabled in the request, and not already taken, so "pdf,
        // ,pdf" yields one "pdf".
        foreach ( string fmtName in Formats.Split( ',' ) ) {
          string formatName = fmtName.Trim();

          if ( !string.IsNullOrEmpty( formatName ) && configuration.Formats.Contains( formatName ) && request.Formats[ formatName ] != null && request.Formats[ formatName ].IsEnabled && !formats.Contains( formatName ) ) {
            formats.Add( formatName );
          }
        }

        // The configured culture is set on this thread before InfoPath is driven from it.
        if ( !string.IsNullOrEmpty( HNInfoPathApplicationManager.CultureName ) ) {
          Thread.CurrentThread.CurrentCulture = new CultureInfo( HNInfoPathApplicationManager.CultureName );
        }

        // The counter runs down from 3, so i == 1 marks the last attempt, where a COMException is
        // rethrown instead of retried.
        for ( int i = 3; i > 0; i-- ) {
          try {
            // The token and publication title are the key for this lease, and the same pair is
            // passed to UnregisterTask on retry and in finally.
            application = HNInfoPathApplicationManager.RegisterTask( request.Token, request.Document.PubTitle.Value );
            infoPathApplication = application.Application;
            if ( infoPathApplication == null ) {
              throw new Exception( "Failed to start InfoPath application" );
            }

            // Each block of InfoPath calls takes its own synchronizer on the shared Monitor, so
            // calls from concurrent tasks on the same application are serialized.
            using ( HNApplicationSynchronizer synchronizer = new HNApplicationSynchronizer( "HNInfoPathApplication", application.Monitor ) ) {
              try {
                // If the template copy or registration fails, tempPath is reset to null and the
                // form is still opened. finally only unregisters and deletes when tempPath is set.
                tempPath = copyTemplate( inputFile );
                if ( tempPath != null ) {
                  infoPathApplication.RegisterSolution( tempPath, "overwrite" );
                }
              } catch {
                tempPath = null;
              }
            }

            using ( HNApplicationSynchronizer synchronizer = new HNApplicationSynchronizer( "HNInfoPathApplication", application.Monitor ) ) {
              if ( log.IsDebugEnabled ) {
                log.DebugFormat( "Opening file '{0}' ...", inputFile );
              }

              // The opened document is kept for the exports below. Its view is what Export works
              // on.
              xSignatureFormDocument = infoPathApplication.XDocuments.Open( inputFile, 8 );
            }

            for ( int j = 0, c = formats.Count; j < c; j++ ) {
              HNFormat format = request.Formats[ formats[ j ] ];

              if ( log.IsDebugEnabled ) {
                log.DebugFormat( "Preparing format '{0}' ...", format.DisplayName );
              }

              string outputFileWithoutExtension = properties[ string.Format( "{0}_FileWithoutExtension", format.Name ) ];
              string saveFormat;

              if ( string.IsNullOrEmpty( outputFileWithoutExtension ) ) {
                outputFileWithoutExtension = @"{request.FolderPath}\{format}\{request.FileNameWithoutExtension}";
              }

              outputFileWithoutExtension = request.ToString( outputFileWithoutExtension ).Replace( "{format}", format.Name );

              if ( !Directory.Exists( Path.GetDirectoryName( outputFileWithoutExtension ) ) ) {
                Directory.CreateDirectory( Path.GetDirectoryName( outputFileWithoutExtension ) );
              }

              saveFormat = properties[ string.Format( "{0}_SaveFormat", format.Name ) ];

              // A save format other than original, mht or pdf, including a missing property,
              // matches no case. That format is never added to preparedFormats, so the count check
              // after the loop throws.
              switch ( saveFormat ) {
                case "original":
                  string outputFile = outputFileWithoutExtension + request.FileExtension;

                  // The file is copied only once per path, but the format is marked prepared even
                  // when an earlier format already produced the same copy.
                  if ( !preparedFiles.Contains( outputFile ) ) {
                    if ( log.IsDebugEnabled ) {
                      log.DebugFormat( "Saving the document to '{0}' ...", outputFile );
                    }

                    File.Copy( inputFile, outputFile, true );
                    preparedFiles.Add( outputFile );
                  }

                  if ( !preparedFormats.Contains( format.Name ) ) {
                    preparedFormats.Add( format.Name );
                  }

                  break;
                case "mht":
                  outputFile = outputFileWithoutExtension + ".mht";

                  // If an earlier format already exported to this path, the loop moves to the next
                  // format without exporting again.
                  if ( preparedFiles.Contains( outputFile ) ) {
                    continue;
                  }

                  using ( HNApplicationSynchronizer synchronizer = new HNApplicationSynchronizer( "HNInfoPathApplication", application.Monitor ) ) {
                    if ( log.IsDebugEnabled ) {
                      log.DebugFormat( "Saving the document to '{0}' ...", outputFile );
                    }

                    xSignatureFormDocument.View.Export( outputFile, "MHT" );
                    if ( !preparedFormats.Contains( format.Name ) ) {
                      preparedFormats.Add( format.Name );
                    }
                    preparedFiles.Add( outputFile );
                  }

                  break;
                case "pdf":
                  outputFile = outputFileWithoutExtension + ".pdf";

                  if ( preparedFiles.Contains( outputFile ) ) {
                    continue;
                  }

                  using ( HNApplicationSynchronizer synchronizer = new HNApplicationSynchronizer( "HNInfoPathApplication", application.Monitor ) ) {
                    if ( log.IsDebugEnabled ) {
                      log.DebugFormat( "Saving the document to '{0}' ...", outputFile );
                    }

                    xSignatureFormDocument.View.Export( outputFile, "PDF" );
                    if ( !preparedFormats.Contains( format.Name ) ) {
                      preparedFormats.Add( format.Name );
                    }
                    preparedFiles.Add( outputFile );
                  }
                  break;
              }
            }
            // Leaves the retry loop after all formats have been handled without a COMException.
            break;
          } catch ( COMException ex ) {
            if ( i == 1 ) {
              throw ex;
            }

            if ( application != null ) {
              // A message recorded on the application's monitor ends the retries with that message
              // as a plain Exception.
              if ( !string.IsNullOrEmpty( application.Monitor.Message ) ) {
                throw new Exception( application.Monitor.Message );
              }

              // The failed application is aborted and its task released before waiting, so the
              // next RegisterTask starts from a fresh lease. Errors from these steps are ignored.
              try {
                application.Abort();
              } catch { }

              try {
                application.UnregisterTask( request.Token, request.Document.PubTitle.Value );
              } catch { }
            }

            if ( log.IsDebugEnabled ) {
              log.DebugFormat( "COM automation failed [{0}]. Retrying automation", ex.Message );
            }

            Thread.Sleep( 1000 );
          }
        }

        // A format that was skipped or fell through the switch leaves preparedFormats shorter than
        // formats, which turns into a failure here.
        if ( preparedFormats.Count < formats.Count ) {
          throw new Exception( "COM automation failed" );
        }
      } catch ( ThreadAbortException ) {
        log.ErrorFormat( "Failed to prepare '{0}' [Thread aborted].", inputFile );
        throw;
      } catch ( Exception ex ) {
        StringBuilder message = new StringBuilder();

        // Builds a readable list of the requested formats. For a, b and c: i=0 writes 'a'; at i=1
        // the separator is ", " because 2 < 3; at i=2 it is " and " because 3 < 3 is false. The
        // result is "'a', 'b' and 'c'".
        try {
          for ( int i = 0, c = formats.Count; i < c; i++ ) {
            if ( preparedFormats.Contains( formats[ i ] ) ) {
              preparedFormats.Remove( formats[ i ] );
            }
          }

          for ( int i = 0, c = formats.Count; i < c; i++ ) {
            if ( message.Length > 0 ) {
              message.Append( i + 1 < c ? ", " : " and " );
            }

            message.AppendFormat( "'{0}'", formats[ i ] );
          }
        } catch { }

        log.ErrorFormat( "Failed to prepare {0} from '{1}' [{2}].", message.ToString(), inputFile, ex.Message );
        throw ex;
      } finally {
        // The temporary template is unregistered and deleted under the synchronizer. Each step has
        // its own try block, so a failed unregister does not stop the delete.
        if ( application != null ) {
          using ( HNApplicationSynchronizer synchronizer = new HNApplicationSynchronizer( "HNInfoPathApplication", application.Monitor ) ) {
            if ( tempPath != null ) {
              try {
                infoPathApplication.UnregisterSolution( tempPath );
              } catch { }

              try {
                File.Delete( tempPath );
              } catch { }
            }
          }
        }

        if ( application != null ) {
          // When StopImmediately is set, the application is aborted and UnregisterTask is not
          // called.
          if ( HNTask.StopImmediately ) {
            application.Abort();
          } else {
            try {
              string filePath;
              string tempFilePath;

              // The input and every output are moved to "<path>.tmp" and back. File.Move fails if
              // a handle still holds the file without delete sharing or if the .tmp name already
              // exists. Any such failure aborts the application.
              filePath = inputFile;
              if ( File.Exists( filePath ) ) {
                tempFilePath = filePath + ".tmp";
                File.Move( filePath, tempFilePath );
                File.Move( tempFilePath, filePath );
              }

              for ( int i = 0, c = preparedFiles.Count; i < c; i++ ) {
                filePath = preparedFiles[ i ];

                if ( !string.IsNullOrEmpty( filePath ) && File.Exists( filePath ) ) {
                  tempFilePath = filePath + ".tmp";
                  File.Move( filePath, tempFilePath );
                  File.Move( tempFilePath, filePath );
                }
              }
            } catch {
              application.Abort();
            }

            // Runs whether or not the rename step aborted the application, so the lease is
            // released in both cases.
            application.UnregisterTask( request.Token, request.Document.PubTitle.Value );
          }
        }
      }
    }

    /// <summary>
    /// Hook for subclasses. It is called after the input file is confirmed to exist and before any
    /// format is selected or InfoPath is started.
    /// </summary>
    protected virtual void onBeforeProcess( string inputFile, HNRequest request ) {
    }

    /// <summary>
    /// The manager's AbortOnStop is called before the base abort. Dispose reaches this path too.
    /// </summary>
    public override void Abort() {
      HNInfoPathApplicationManager.AbortOnStop();
      base.Abort();
    }

    /// <summary>
    /// Reads the form as UTF-8 and takes the text between the first ` href="` and the next quote as
    /// the template URL. It copies that template next to the form and returns the copy's path, or
    /// null after logging a warning.
    /// </summary>
    private string copyTemplate( string formPath ) {
      // The name is "template" plus the hex form of a new GUID's hash code, such as
      // template1a2b3c4d.xsn, in the form's own folder.
      string tempPath = Path.Combine( Path.GetDirectoryName( formPath ), string.Format( "template{0}.xsn", Guid.NewGuid().GetHashCode().ToString( "x" ) ) );
      string message = null;

      try {
        string xml = null;

        // message is set before each stage, so the warning in catch names the stage that failed.
        message = "Form couldn't be opened";
        if ( log.IsDebugEnabled ) {
          log.DebugFormat( "Opening '{0}'", formPath );
        }
        using ( StreamReader reader = new StreamReader( new FileStream( formPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete ), Encoding.UTF8 ) ) {
          xml = reader.ReadToEnd();
        }

        if ( xml == null ) {
          return null;
        }

        message = "Unexpected content in form";
        if ( log.IsDebugEnabled ) {
          log.DebugFormat( "Form xml: {0}", xml );
        }

        // IndexOf returns -1 when there is no href, and -1 + 7 makes the substring start at index
        // 6. The closing-quote search then decides the result or throws, and catch turns that into
        // null.
        string templateUrl = xml.Substring( xml.IndexOf( " href=\"" ) + 7 );
        templateUrl = templateUrl.Substring( 0, templateUrl.IndexOf( "\"" ) );

        message = string.Format( "Template '{0}' [{1}] couldn't be accessed", templateUrl, WindowsIdentity.GetCurrent().Name );
        if ( log.IsDebugEnabled ) {
          log.DebugFormat( "Accessing template '{0}' ...", templateUrl );
        }

        using ( FileStream stream = new FileStream( tempPath, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete ) ) {
          Uri uri = new Uri( templateUrl );

          // A file URI is read into a buffer sized to the template's length and written out.
          if ( uri.IsFile ) {
            using ( FileStream templateStream = new FileStream( uri.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete ) ) {
              byte[] buffer = new byte[ templateStream.Length ];

              templateStream.Read( buffer, 0, buffer.Length );
              stream.Write( buffer, 0, buffer.Length );
            }
          } else {
            // Other URIs are fetched over HTTP with the process identity's default network
            // credentials and copied in 8 KB chunks until Read returns 0.
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create( uri.AbsoluteUri );

            request.Credentials = CredentialCache.DefaultNetworkCredentials;

            HttpWebResponse response = (HttpWebResponse) request.GetResponse();

            using ( Stream data = response.GetResponseStream() ) {
              byte[] buffer = new byte[ 8192 ];
              int length;

              if ( log.IsDebugEnabled ) {
                log.DebugFormat( "Template size: {0} bytes", response.ContentLength );
              }
              while ( ( length = data.Read( buffer, 0, buffer.Length ) ) > 0 ) {
                stream.Write( buffer, 0, length );
              }
            }
          }
        }

        return tempPath;
      } catch ( Exception ex ) {
        if ( string.IsNullOrEmpty( message ) ) {
          log.WarnFormat( "Failed to copy template URL from form '{0}' [{1}]", formPath, ex.Message );
        } else {
          log.WarnFormat( "Failed to extract template URL from form '{0}' [{1}] [{2}]", formPath, message, ex.Message );
        }
      }

      return null;
    }

    /// <summary>
    /// Returns null when the template at url can be opened and its stream reads. Otherwise it
    /// returns a message with the url and the current Windows identity, plus the exception text
    /// when one was thrown.
    /// </summary>
    private string checkTemplateAccessible( string url ) {
      StringBuilder message = new StringBuilder();

      try {
        message.AppendFormat( "Failed to access template '{0}' [{1}]", url, WindowsIdentity.GetCurrent().Name );

        Uri uri = new Uri( url );

        if ( uri.IsFile ) {
          using ( FileStream stream = new FileStream( uri.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete ) ) {
            if ( stream.CanRead ) {
              return null;
            }
          }
        } else {
          HttpWebRequest request = (HttpWebRequest) WebRequest.Create( uri.AbsoluteUri );

          request.Credentials = CredentialCache.DefaultNetworkCredentials;

          HttpWebResponse response = (HttpWebResponse) request.GetResponse();

          using ( Stream data = response.GetResponseStream() ) {
            if ( data.CanRead ) {
              return null;
            }
          }
        }
      } catch ( Exception ex ) {
        message.AppendFormat( " [{0}]", ex.Message );
      }

      return message.ToString();
    }

    /// <summary>
    /// Uses the same href extraction as copyTemplate but only returns the URL, or null after a
    /// warning.
    /// </summary>
    private string getTemplateUrl( string formPath ) {
      string message = null;

      try {
        string xml = null;

        message = "Form couldn't be opened";
        if ( log.IsDebugEnabled ) {
          log.DebugFormat( "Opening '{0}'", formPath );
        }
        using ( StreamReader reader = new StreamReader( new FileStream( formPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete ), Encoding.UTF8 ) ) {
          xml = reader.ReadToEnd();
        }

        if ( xml == null ) {
          return null;
        }

        message = "Unexpected content in form";
        if ( log.IsDebugEnabled ) {
          log.DebugFormat( "Form xml: {0}", xml );
        }

        string templateUrl = xml.Substring( xml.IndexOf( " href=\"" ) + 7 );

        templateUrl = templateUrl.Substring( 0, templateUrl.IndexOf( "\"" ) );
        if ( log.IsDebugEnabled ) {
          log.DebugFormat( "Template URL: {0}", templateUrl );
        }

        return templateUrl;
      } catch ( Exception ex ) {
        if ( string.IsNullOrEmpty( message ) ) {
          log.WarnFormat( "Failed to extract template URL from form '{0}' [{1}]", formPath, ex.Message );
        } else {
          log.WarnFormat( "Failed to extract template URL from form '{0}' [{1}] [{2}]", formPath, message, ex.Message );
        }
      }

      return null;
    }

    /// <summary>
    /// Splits the form XML into three parts: the text up to and including ` href="`, the URL, and
    /// the rest starting at the closing quote. It downloads the template beside the form under a
    /// random name, then rewrites the form so the href holds just that file name.
    /// </summary>
    private void localizeTemplate( string formPath ) {
      string message = null;

      try {
        string xml = null;

        message = "Form couldn't be opened";
        if ( log.IsDebugEnabled ) {
          log.DebugFormat( "Opening '{0}'", formPath );
        }
        using ( StreamReader reader = new StreamReader( new FileStream( formPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete ), Encoding.UTF8 ) ) {
          xml = reader.ReadToEnd();
        }

        if ( xml == null ) {
          return;
        }

        message = "Unexpected content in form";
        if ( log.IsDebugEnabled ) {
          log.DebugFormat( "Form xml: {0}", xml );
        }

        string xml0 = xml.Substring( 0, xml.IndexOf( " href=\"" ) + 7 );
        string templateUrl = xml.Substring( xml0.Length );
        templateUrl = templateUrl.Substring( 0, templateUrl.IndexOf( "\"" ) );
        string xml2 = xml.Substring( xml0.Length + templateUrl.Length );

        if ( log.IsDebugEnabled ) {
          log.DebugFormat( "xml[0]: {0}", xml0 );
        }
        if ( log.IsDebugEnabled ) {
          log.DebugFormat( "xml[1]: {0}", templateUrl );
        }
        if ( log.IsDebugEnabled ) {
          log.DebugFormat( "xml[2]: {0}", xml2 );
        }

        string directory = Path.GetDirectoryName( formPath );
        string filename = string.Format( "template{0}.xsn", Guid.NewGuid().GetHashCode().ToString( "x" ) );

        if ( log.IsDebugEnabled ) {
          log.DebugFormat( "template '{0}' in '{1}'", filename, directory );
        }

        message = string.Format( "Template '{0}' [{1}] couldn't be accessed", templateUrl, WindowsIdentity.GetCurrent().Name );
        if ( log.IsDebugEnabled ) {
          log.DebugFormat( "Accessing template '{0}' ...", templateUrl );
        }

        using ( FileStream stream = new FileStream( Path.Combine( directory, filename ), FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete ) ) {
          byte[] buffer = new byte[ 8192 ];
          int length;
          Uri uri = new Uri( templateUrl );

          if ( uri.IsFile ) {
            using ( FileStream templateStream = new FileStream( uri.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete ) ) {
              while ( ( length = templateStream.Read( buffer, 0, buffer.Length ) ) > 0 ) {
                stream.Write( buffer, 0, length );
              }
            }
          } else {
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create( uri.AbsoluteUri );

            request.Credentials = CredentialCache.DefaultNetworkCredentials;

            HttpWebResponse response = (HttpWebResponse) request.GetResponse();

            using ( Stream data = response.GetResponseStream() ) {
              while ( ( length = data.Read( buffer, 0, buffer.Length ) ) > 0 ) {
                stream.Write( buffer, 0, length );
              }
            }
          }
        }

        message = "Form couldn't be saved";
        if ( log.IsDebugEnabled ) {
          log.DebugFormat( "Modifing template reference to '{0}'", filename );
        }
        if ( log.IsDebugEnabled ) {
          log.DebugFormat( "Saving '{0}'", formPath );
        }
        // FileMode.Create truncates the form, and the three parts are written back as UTF-8 with
        // the new file name in place of the URL.
        using ( StreamWriter writer = new StreamWriter( new FileStream( formPath, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete ), Encoding.UTF8 ) ) {
          writer.Write( xml0 );
          writer.Write( filename );
          writer.Write( xml2 );
        }
      } catch ( Exception ex ) {
        if ( string.IsNullOrEmpty( message ) ) {
          log.WarnFormat( "Failed to update form '{0}' [{1}]", formPath, ex.Message );
        } else {
          log.WarnFormat( "Failed to update form '{0}' [{1}] [{2}]", formPath, message, ex.Message );
        }
      }
    }

    private static readonly ILog log = LogManager.GetLogger( MethodInfo.GetCurrentMethod().DeclaringType );
    /// <summary>
    /// Static and shared by all instances. It only guards the one-time configuration in the
    /// constructor.
    /// </summary>
    private static object lockObject = new object();
  }
}
