/*
 * Rewrites a native HTML file in place. HNGlobalNativePostProcessTools.Update runs first and
 * returns the encoding used to read and rewrite the file. On lines that start with "new FileEntry
 * (", the startfile resource marker is changed to the native one. Failures are logged and
 * rethrown.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Text;

using DalleMex.Common;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;

using log4net;

namespace DalleMex.Conversion.MsOffice12 {
  public class HNVisioNativePostProcessTask: HNTask {
    public HNVisioNativePostProcessTask( CfgTask cfgTask ): base( cfgTask ) {
    }

    protected override void process( HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties ) {
      string inputFile = properties[ "inputFile" ];

      try {
        if ( !File.Exists( inputFile ) ) {
          throw new Exception( string.Format( "Input file '{0}' does not exist", inputFile ) );
        }

        // The encoding from Update is used for both reading and writing, so the file keeps the
        // encoding Update settled on.
        Encoding encoding = HNGlobalNativePostProcessTools.Update( inputFile );
        StringBuilder builder = new StringBuilder();
        string line = null;

        using ( StreamReader reader = new StreamReader( new FileStream( inputFile, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete ), encoding ) ) {
          while ( ( line = reader.ReadLine() ) != null ) {
            if ( line.Trim().StartsWith( "new FileEntry (" ) ) {
              // Replace any a resource reference from startfile with a resource reference from native
              line = line.Replace( "%%NativeResourceFromStartfile ", "%%NativeResource " );
            }
            // AppendLine ends every line with Environment.NewLine, so line endings are normalized
            // and the file ends with a newline.
            builder.AppendLine( line );
          }
        }

        // The file is rewritten only after it has been read completely. FileMode.Create truncates
        // it before the buffered text is written.
        using ( StreamWriter writer = new StreamWriter( new FileStream( inputFile, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete ), encoding ) ) {
          writer.Write( builder.ToString() );
        }
      } catch ( Exception ex ) {
        log.ErrorFormat( "Failed to post process native HTML file '{0}' [{1}].", inputFile, ex.Message );
        // The original exception is rethrown after logging, so callers still see the failure.
        throw;
      }
    }

    private static readonly ILog log = LogManager.GetLogger( MethodInfo.GetCurrentMethod().DeclaringType );
  }
}
