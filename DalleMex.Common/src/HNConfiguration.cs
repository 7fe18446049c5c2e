namespace DalleMex.Common
{
  using System;
  using System.Xml;
  using System.Diagnostics;
  using System.IO;
  using System.Configuration;

  /// <summary>
  /// Loads the XML file named by the HNConfigurationFile app setting. On any failure
  /// ConfigurationXmlDocument stays null, so derived classes must check it.
  /// </summary>
  public class HNConfiguration
  {
    protected XmlDocument ConfigurationXmlDocument;
    protected EventLog SystemLog;

    public HNConfiguration()
    {
      string configfile="";

      try {
        // obtain System Logging adapter
        try
        {
          string _Name = "Application";
          string _Machine = System.Environment.MachineName;
          string _Source = "DalleMex";

          // The source must be registered to the Application log; one bound to a different log is
          // deleted and recreated below.
          EventSourceCreationData EventSourceData = 
            new EventSourceCreationData(_Source,_Name);

          // If the event source does not exist then create it.
          if (!EventLog.SourceExists(_Source,_Machine))
          {
            EventLog.CreateEventSource(EventSourceData);
          }
          else if (_Name != EventLog.LogNameFromSourceName(_Source,_Machine))
          {
            // event source exists but does not link to the
            // correct event log, in this case we need to change the event source to the correct log 
            EventLog.DeleteEventSource(_Source,_Machine); 
            EventLog.CreateEventSource(EventSourceData);
          }

          // Any failure in this block is swallowed and leaves SystemLog null. Every log write
          // below is then skipped by its null check.
          SystemLog=new EventLog(_Name,_Machine,_Source);
          SystemLog.Source= _Source;

        }
        catch {}

        configfile=ConfigurationManager.AppSettings["HNConfigurationFile"];
      }
      catch {
        if(SystemLog!=null) {
          SystemLog.WriteEntry("Missing AppSetting 'HNConfigurationFile'.",EventLogEntryType.Error);
        }
        return;
      }
      // An empty setting stops loading without writing any log entry.
      if(configfile=="") {
        return;
      }

      try {
        ConfigurationXmlDocument=Read(configfile);
      }
      catch(Exception e) {
        if(SystemLog!=null) {
          SystemLog.WriteEntry(
            "Invalid configuration file '"+configfile+"'."
            +Environment.NewLine
            +e.Message
            ,EventLogEntryType.Error);
        }
        return;
      }
    }

    /// <summary>
    /// Reads a configuration file from disk.
    /// </summary>
    /// <param name="configfile">Path to configuration file</param>
    /// <returns>XmlDocument with configuration data</returns>

    static private XmlDocument Read(string configfile)
    {
      XmlDocument doc=null;
      FileStream fileStream=null;
      TextReader reader=null;

      try
      {
        fileStream=new FileStream(configfile,FileMode.Open,FileAccess.Read,FileShare.Read);
        // XmlDocument.Load on a TextReader ignores the file's encoding declaration, and byte order
        // marks are not used for detection, so the file is always read as UTF-8.
        reader=new StreamReader(fileStream,System.Text.Encoding.UTF8,false,8192);

        XmlDocument result = new XmlDocument();
        result.Load(reader);
        doc= result;
      }
      finally
      {
        if(fileStream!=null) fileStream.Close();
        if(reader!=null) reader.Close();
      }
      return doc;
    }
  }
}
