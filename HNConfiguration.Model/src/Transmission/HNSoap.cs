namespace HNConfiguration.Model.Transmission
{
  using System;
  using System.Xml;
  using System.Collections;

  /// <summary>
  /// Soap要素を HNSoap レベルで
  /// 取り扱うためのクラスです
  /// </summary>
  public class HNSoap : HNElement
  {
    public const string ElementName = "Soap";
    public const string ElementPath = "/DallemexConfiguration/Transmission/Soap";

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
    /// Held as a string. The pattern requires a positive integer with no leading zero, for example
    /// "2048".
    /// </summary>
    public string AttachmentChunkSize
    {
      get { return this.attributes["AttachmentChunkSize"].Value; }
      set { this.attributes["AttachmentChunkSize"].Value = value; }
    }
    #endregion

     #region public methods

    public HNSoap()
    {
      // Optional attribute that defaults to "2048".
      this.attributes.Add(new HNAttribute("AttachmentChunkSize", false, "[1-9][0-9]*", "2048"));
    }

    public HNSoap(XmlNode cfgNode)
      :this()
    {
      if (cfgNode == null)
      {
        return;
      }

      this.isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);
      this.LoadAttributes(cfgNode);

      XmlNodeList children = cfgNode.ChildNodes;
      for( int i=0, count=children.Count; i<count; i++ )
      {
        string childName = children[i].LocalName;
        switch (childName)
        {
          case "#comment":
            this.AddChild(new HNComment(children[i]));
            break;
          case "Service":
          case "Disabled_Service":
            this.AddChild(new Transmission.Soap.HNService(children[i]));
            break;
          default:
            this.AddChild(new HNUnknownNode(children[i]));
            break;
        }
      }
    }

    public HNSoap Clone()
    {
      return (HNSoap)this.Clone(true);
    }
    #endregion

    #region HNElement override members
    public override HNNode Clone(bool deep)
    {
      HNSoap hnNode = new HNSoap();
      hnNode.isEnabled = this.isEnabled;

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

    #region Service members
    /// <summary>
    /// Service要素ノードを子ノードから抜き出します。
    /// </summary>
    public Transmission.Soap.HNService[] AllServiceElements
    {
      get
      {
        ArrayList elements = new ArrayList ();
        for( int i=0, count=this.children.Count; i<count; i++)
        {
          if (this.children[i] is Transmission.Soap.HNService)
          {
            elements.Add (this.children[i]);
          }
        }
        // Returns an empty array when no Service child exists. Disabled Service elements are
        // included.
        return (Transmission.Soap.HNService[])elements.ToArray(typeof(Transmission.Soap.HNService));
      }
    }


    public void Insert (int index, Transmission.Soap.HNService hnElement)
    {
      this.InsertChild (index, hnElement);
    }

    public void Add (Transmission.Soap.HNService hnElement)
    {
      this.AddChild(hnElement);
    }

    public void Remove (Transmission.Soap.HNService hnElement)
    {
      this.RemoveChild (hnElement);
    }
    #endregion


    #region チェックロジック
    protected override void check()
    {
    }
    #endregion

  }
}
