/*
 * Models the EventSink element under the Transmission/FiniteStateMachine configuration. It keeps
 * two optional attributes, ClassName and AssemblyFile, and preserves child comments and unknown
 * nodes unchanged. check validates the pair only when ClassName is set: it needs a non-empty
 * AssemblyFile that File.Exists can find on disk, and otherwise adds an Error entry.
 */
namespace HNConfiguration.Model.Transmission.FiniteStateMachine
{
  using System;
  using System.Xml;
  using System.IO;

  /// <summary>
  /// EventSink要素を HNEventSink レベルで
  /// 取り扱うためのクラスです
  /// </summary>
  public class HNEventSink : HNElement
  {
    public const string ElementName = "EventSink";
    public const string ElementPath = "/DallemexConfiguration/Transmission/FiniteStateMachine/EventSink";

    public override string TagName
    {
      get { return ElementName; }
    }

    public override string XPath
    {
      get { return ElementPath; }
    }

    #region プロパティ

    /// <summary>
    /// Reads and writes go through the attributes collection by the names registered in the
    /// parameterless constructor.
    /// </summary>
    public string ClassName
    {
      get { return this.attributes["ClassName"].Value; }
      set { this.attributes["ClassName"].Value = value; }
    }
    public string AssemblyFile
    {
      get { return this.attributes["AssemblyFile"].Value; }
      set { this.attributes["AssemblyFile"].Value = value; }
    }
    #endregion

     #region public methods

    public HNEventSink()
    {
      // Both attributes are optional with empty defaults, and check treats an empty ClassName as
      // "no custom sink configured".
      this.attributes.Add(new HNAttribute("ClassName", false, ".*", ""));
      this.attributes.Add(new HNAttribute("AssemblyFile", false, ".*", ""));
    }

    public HNEventSink(XmlNode cfgNode)
      :this()
    {
      if (cfgNode == null)
      {
        return;
      }

      // The enabled flag is taken from the tag's prefix, as in the other element classes.
      this.isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);
      this.LoadAttributes(cfgNode);

      XmlNodeList children = cfgNode.ChildNodes;
      for( int i=0, count=children.Count; i<count; i++ )
      {
        string childName = children[i].LocalName;
        // EventSink has no typed children here, so every node that is not a comment is kept as an
        // HNUnknownNode with its raw XML.
        switch (childName)
        {
          case "#comment":
            this.AddChild(new HNComment(children[i]));
            break;
          default:
            this.AddChild(new HNUnknownNode(children[i]));
            break;
        }
      }
    }

    public HNEventSink Clone()
    {
      return (HNEventSink)this.Clone(true);
    }
    #endregion

    #region HNElement override members
    public override HNNode Clone(bool deep)
    {
      HNEventSink hnNode = new HNEventSink();
      hnNode.isEnabled = this.isEnabled;

      // The default definitions from the constructor are cleared so that the copied attributes
      // replace them instead of duplicating them.
      hnNode.attributes.Clear();
      for(int i=0, count=this.attributes.Count; i<count; i++)
      {
        hnNode.attributes.Add(this.attributes[i].Clone());
      }

      if (deep)
      {
        for( int i=0, count=children.Count; i<count; i++)
        {
          hnNode.AddChild(this.children[i].Clone(deep));
        }
      }
      return hnNode;
    }
    #endregion
    #region チェックロジック
    protected override void check()
    {
      if (!isEnabled)
      {
        return;
      }
      string checkInfo;

      // Nothing is checked when ClassName is empty, even if AssemblyFile points at a missing file.
      if (ClassName != "")
      {
        if (AssemblyFile == "")
        {
          checkInfo = "The AssemblyFile is not set. The custom Finite State Machine will not work.";
          this.checkInfos.Add (new HNElementCheckInfo (HNElementCheckInfoType.Error,checkInfo));
        }
        else
        {
          // File.Exists resolves a relative path against the process's current directory, and it
          // also returns false for an invalid path or one the process cannot access.
          if (!File.Exists(AssemblyFile))
          {
            checkInfo = string.Format("The AssemblyFile '{0}' does not exist. The custom Finite State Machine will not work.",
              AssemblyFile);
            this.checkInfos.Add (new HNElementCheckInfo (HNElementCheckInfoType.Error,checkInfo));
          }
        }
      }

    }
    #endregion

  }
}
