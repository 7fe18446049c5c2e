/*
 * Holds the settings of one conversion service: a polling interval, an obsolete-request delay and
 * one ThreadSetting per request priority. Values come from a conversionService XML element or stay
 * at their defaults. The XML constructor reads attributes and Threads children in order and keeps
 * the name of the setting being read in item. Any failure is then rethrown as one
 * ArgumentException naming that setting and the element's path.
 */
namespace DalleMex.Common.Configuration.Conversions
{
  using System;
  using System.Collections.Generic;
  using System.Threading;
  using System.Xml;
  using DalleMex.Common.Transformation;

  public class HNConversionService
  {
    private int interval=600000;
    public int Interval
    { get { return interval; } set { interval=value; } }

    #region Nested Type: ThreadSetting
    public class ThreadSetting
    {
      public HNRequestPriority RequestPriority=HNRequestPriority.Medium;
      public ThreadPriority ThreadPriority=ThreadPriority.Normal;
      public int Size=1;
      public int Timeout=600000;

      public ThreadSetting()
      { RequestPriority=HNRequestPriority.Medium; }
      public ThreadSetting(string requestPriority)
      {
        // Matching ignores case, and unrecognised text such as "urgent" falls through to Medium,
        // the same as the parameterless constructor.
        switch(requestPriority.ToLower())
        {
          case "high": RequestPriority=HNRequestPriority.High; return;
          case "medium": RequestPriority=HNRequestPriority.Medium; return;
          case "low": RequestPriority=HNRequestPriority.Low; return;
          case "multi": RequestPriority=HNRequestPriority.Multi; return;
        }
        RequestPriority=HNRequestPriority.Medium;
      }
    }
    #endregion

    /// <summary>
    /// Keyed by request priority, so each priority has at most one setting.
    /// </summary>
    private Dictionary<HNRequestPriority,ThreadSetting> threadSettings
      =new Dictionary<HNRequestPriority,ThreadSetting>();
    public Dictionary<HNRequestPriority,ThreadSetting> ThreadSettings
    { get { return threadSettings; } set { threadSettings=value; } }

    private int obsoleteRequestDelay=86400000;
    public int ObsoleteRequestDelay
    { get { return obsoleteRequestDelay; } set { obsoleteRequestDelay=value; } }


    /// <summary>
    /// Constructs a new object with default settings.
    /// </summary>
    public HNConversionService() { }

    /// <summary>
    /// Constructs a new object based on data contained in an XmlNode object.
    /// </summary>
    /// <remarks>
    /// example of xml representation of a conversion service:
    /// <code>
    /// <!-- DalleMex conversion service SERVICE1 -->
    /// <conversionService Name="SERVICE1" Interval="10000" ObsoleteRequestDelay="3600000">
    ///   <Threads RequestPriority="High" Size="1"/>
    ///   <Threads RequestPriority="Medium" Size="1"/>
    ///   <Threads RequestPriority="Low" Size="1"/>
    ///   <Threads RequestPriority="Multi" Size="1"/>
    /// </conversionService>
    /// </code>
    /// </remarks>
    public HNConversionService(XmlNode node)
    {
      string location="conversionService";
      string item="";

      try {
        item="@Interval";
        if(node.Attributes["Interval"]!=null) {
          interval=Int32.Parse(node.Attributes["Interval"].Value);
        }

        XmlNodeList threadlist=node.SelectNodes("Threads");
        for(int i=0,j=threadlist.Count;i<j;i++)
        {
          // A Threads element without RequestPriority throws here and ends up in the catch below.
          ThreadSetting threadSetting=new ThreadSetting(threadlist[i].Attributes["RequestPriority"].Value);

          if(threadlist[i].Attributes["ThreadPriority"]!=null)
          {
            // A missing attribute keeps Normal, and any unknown value also becomes Normal.
            switch(threadlist[i].Attributes["ThreadPriority"].Value.ToLower())
            {
              case "lowest": threadSetting.ThreadPriority=ThreadPriority.Lowest; break;
              case "belownormal": threadSetting.ThreadPriority=ThreadPriority.BelowNormal; break;
              case "normal": threadSetting.ThreadPriority=ThreadPriority.Normal; break;
              case "abovenormal": threadSetting.ThreadPriority=ThreadPriority.AboveNormal; break;
              case "highest": threadSetting.ThreadPriority=ThreadPriority.Highest; break;
              default: threadSetting.ThreadPriority=ThreadPriority.Normal; break;
            }
          }

          // Parse errors and missing attributes are swallowed, leaving Size at 1 and Timeout at
          // 600000.
          try{threadSetting.Size=Int32.Parse(threadlist[i].Attributes["Size"].Value);}catch{}
          try{threadSetting.Timeout=Int32.Parse(threadlist[i].Attributes["Timeout"].Value);}catch{}

          // Two Threads that resolve to the same priority, e.g. "low" and "Low", make Add throw,
          // which the catch turns into the configuration error.
          threadSettings.Add(threadSetting.RequestPriority, threadSetting);
        }

        item="@ObsoleteRequestDelay";
        if(node.Attributes["ObsoleteRequestDelay"]!=null) {
          obsoleteRequestDelay=Int32.Parse(node.Attributes["ObsoleteRequestDelay"].Value);
        }
      }
      catch {
        string xpos="";
        try {
          // Walks up to the root, prepending each element name, so a conversionService element
          // inside root gives "/root/conversionService"; non-element nodes such as the document
          // are skipped.
          for(XmlNode current=node;current!=null;current=current.ParentNode) {
            if(current.NodeType==XmlNodeType.Element) {
              xpos="/"+current.Name+xpos;
            }
          }
        }
        catch{}
        // The element path is also passed as the exception's parameter name.
        throw new ArgumentException(String.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.",location,item,Environment.NewLine,xpos),xpos);
      }
    }
  }
}
