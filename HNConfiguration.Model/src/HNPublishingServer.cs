/*
 * Models the PublishingServer configuration element as an in-memory node tree. The XmlNode
 * constructor reads this element's two attributes, then wraps each child node in a typed object
 * chosen by its tag name. Callers then query, add, insert or remove those typed children. Each
 * child kind gets the same set of members: a property listing every child of that type, a lookup
 * of the first enabled one, and mutators that forward to the base child list. check counts the
 * enabled children of each kind and records errors or warnings depending on which services
 * HNConfigAdmin reports as installed. AllowRemoveChildren uses the same service lookup to refuse
 * removing the last enabled copy of a required setting.
 */
namespace HNConfiguration.Model
{
  using System;
  using System.Xml;
  using System.Collections;

  /// <summary>
  /// PublishingServer要素を HNPublishingServer レベルで
  /// 取り扱うためのクラスです
  /// </summary>
  public class HNPublishingServer : HNElement
  {
    /// <summary>
    /// Holds four semicolon-separated service names. check and the allowRemove helpers look up
    /// HN_BLService on its own, and the first three names as one joined string.
    /// </summary>
    public const string ResponsibleServiceNames = "HN_KTInputService;RendaLor;HN_KTPublishService;HN_BLService";
    public const string ElementName = "PublishingServer";
    /// <summary>
    /// The child paths compared in check and AllowRemoveChildren are this path followed by a slash
    /// and the child tag name.
    /// </summary>
    public const string ElementPath = "/DallemexConfiguration/PublishingServer";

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
    /// Both properties read and write through the attributes collection by name, so the names must
    /// match the ones registered in the parameterless constructor.
    /// </summary>
    public string DefaultEventLogName
    {
      get { return this.attributes["DefaultEventLogName"].Value; }
      set { this.attributes["DefaultEventLogName"].Value = value; }
    }
    public string DefaultEventLogLevel
    {
      get { return this.attributes["DefaultEventLogLevel"].Value; }
      set { this.attributes["DefaultEventLogLevel"].Value = value; }
    }
    #endregion

     #region public methods

    /// <summary>
    /// Registers the attribute definitions that every instance starts with; both the XmlNode
    /// constructor and Clone(bool) build on this set.
    /// </summary>
    public HNPublishingServer()
    {
      // Attribute arguments read as name, a required flag, a value pattern and a default.
      // DefaultEventLogName defaults to "LogDalleMex" and accepts any text.
      this.attributes.Add(new HNAttribute("DefaultEventLogName", true, ".*", "LogDalleMex"));
      // The level defaults to empty text, and the pattern [0-9]* can match zero digits.
      this.attributes.Add(new HNAttribute("DefaultEventLogLevel", true, "[0-9]*", ""));
    }

    /// <summary>
    /// Chains to this() so that the attribute definitions exist before LoadAttributes fills them
    /// from the node.
    /// </summary>
    public HNPublishingServer(XmlNode cfgNode)
      :this()
    {
      // For a null node the object keeps the default attribute values and gets no children.
      if (cfgNode == null)
      {
        return;
      }

      // The enabled flag comes only from the tag name's prefix, so an element written in its
      // disabled form is still fully parsed, but it loads as disabled.
      this.isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);
      this.LoadAttributes(cfgNode);

      XmlNodeList children = cfgNode.ChildNodes;
      // Children are added in document order, and the GetActive lookups and the "1st one will be
      // used" warnings in check depend on that order.
      for( int i=0, count=children.Count; i<count; i++ )
      {
        string childName = children[i].LocalName;
        // The plain and the Disabled_ spellings of a tag map to the same wrapper class, and
        // comments are kept as HNComment.
        switch (childName)
        {
          case "#comment":
            this.AddChild(new HNComment(children[i]));
            break;
          case "Instrumentation":
          case "Disabled_Instrumentation":
            this.AddChild(new PublishingServer.HNInstrumentation(children[i]));
            break;
          case "BrokenLink":
          case "Disabled_BrokenLink":
            this.AddChild(new PublishingServer.HNBrokenLink(children[i]));
            break;
          case "KnowledgeTransformation":
          case "Disabled_KnowledgeTransformation":
            this.AddChild(new PublishingServer.HNKnowledgeTransformation(children[i]));
            break;
          case "MasterIndex":
          case "Disabled_MasterIndex":
            this.AddChild(new PublishingServer.HNMasterIndex(children[i]));
            break;
          case "Smtp":
          case "Disabled_Smtp":
            this.AddChild(new PublishingServer.HNSmtp(children[i]));
            break;
          case "Converters":
          case "Disabled_Converters":
            this.AddChild(new PublishingServer.HNConverters(children[i]));
            break;
          case "Publishers":
          case "Disabled_Publishers":
            this.AddChild(new PublishingServer.HNPublishers(children[i]));
            break;
          case "Transformers":
          case "Disabled_Transformers":
            this.AddChild(new PublishingServer.HNTransformers(children[i]));
            break;
          case "Databases":
          case "Disabled_Databases":
            this.AddChild(new PublishingServer.HNDatabases(children[i]));
            break;
          // Any other node, such as text, whitespace or an unrecognised tag, becomes an
          // HNUnknownNode, which stores the node's raw outer XML and writes it back unchanged.
          default:
            this.AddChild(new HNUnknownNode(children[i]));
            break;
        }
      }
    }

    /// <summary>
    /// Typed convenience wrapper that always makes a deep copy.
    /// </summary>
    public HNPublishingServer Clone()
    {
      return (HNPublishingServer)this.Clone(true);
    }
    #endregion

    #region HNElement override members
    public override HNNode Clone(bool deep)
    {
      // The new instance already carries the default attribute definitions added by its
      // parameterless constructor.
      HNPublishingServer hnNode = new HNPublishingServer();
      hnNode.isEnabled = this.isEnabled;

      // The defaults are cleared first so that the copied attributes replace them rather than sit
      // beside them as duplicates, and the copies keep the source's order.
      hnNode.attributes.Clear();
      for(int i=0, count=this.attributes.Count; i<count; i++)
      {
        hnNode.attributes.Add(this.attributes[i].Clone());
      }

      // A shallow copy has attributes and the enabled flag but no children, and a deep copy clones
      // each child recursively in the same order.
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

    #region Instrumentation members
    /// <summary>
    /// Instrumentation要素ノードを子ノードから抜き出します。
    /// </summary>
    public PublishingServer.HNInstrumentation[] AllInstrumentationElements
    {
      get
      {
        // Scans all children, keeping disabled ones, in document order. The result is a fresh
        // array, empty when there are no matches, but its elements are the same objects as in this
        // tree, so editing them edits the tree.
        ArrayList elements = new ArrayList ();
        for( int i=0, count=this.children.Count; i<count; i++)
        {
          if (this.children[i] is PublishingServer.HNInstrumentation)
          {
            elements.Add (this.children[i]);
          }
        }
        // The typed ToArray call builds an HNInstrumentation array; only matching children were
        // added, so the cast holds.
        return (PublishingServer.HNInstrumentation[])elements.ToArray(typeof(PublishingServer.HNInstrumentation));
      }
    }

    /// <summary>
    /// アクティブな Instrumentation 要素を返します。
    /// ない場合には null を返します。
    /// </summary>
    /// <returns>アクティブな Instrumentation 要素。ない場合には null</returns>
    public PublishingServer.HNInstrumentation GetActiveInstrumentationElement ()
    {
      // Returns the first enabled HNInstrumentation in child order and skips disabled ones. It
      // returns null when no enabled one exists, including when only disabled ones are present.
      for( int i=0, count=this.children.Count; i<count; i++)
      {
        if (this.children[i] is PublishingServer.HNInstrumentation && this.children[i].IsEnabled)
        {
          return (PublishingServer.HNInstrumentation)this.children[i];
        }
      }
      return null;
    }

    /// <summary>
    /// The index goes to InsertChild unchanged, with no translation to a position among
    /// Instrumentation elements.
    /// </summary>
    public void Insert (int index, PublishingServer.HNInstrumentation hnElement)
    {
      this.InsertChild (index, hnElement);
    }

    public void Add (PublishingServer.HNInstrumentation hnElement)
    {
      this.AddChild(hnElement);
    }

    public void Remove (PublishingServer.HNInstrumentation hnElement)
    {
      this.RemoveChild (hnElement);
    }
    #endregion

    #region BrokenLink members
    /// <summary>
    /// BrokenLink要素ノードを子ノードから抜き出します。
    /// </summary>
    public PublishingServer.HNBrokenLink[] AllBrokenLinkElements
    {
      get
      {
        // Same scan as AllInstrumentationElements, filtered to HNBrokenLink;
        // allowRemoveBrokenLinkElements counts the enabled entries of this array.
        ArrayList elements = new ArrayList ();
        for( int i=0, count=this.children.Count; i<count; i++)
        {
          if (this.children[i] is PublishingServer.HNBrokenLink)
          {
            elements.Add (this.children[i]);
          }
        }
        return (PublishingServer.HNBrokenLink[])elements.ToArray(typeof(PublishingServer.HNBrokenLink));
      }
    }

    /// <summary>
    /// アクティブな BrokenLink 要素を返します。
    /// ない場合には null を返します。
    /// </summary>
    /// <returns>アクティブな BrokenLink 要素。ない場合には null</returns>
    public PublishingServer.HNBrokenLink GetActiveBrokenLinkElement ()
    {
      // When several BrokenLink settings are enabled, this returns the first, which is the one the
      // warning in check says will be used.
      for( int i=0, count=this.children.Count; i<count; i++)
      {
        if (this.children[i] is PublishingServer.HNBrokenLink && this.children[i].IsEnabled)
        {
          return (PublishingServer.HNBrokenLink)this.children[i];
        }
      }
      return null;
    }

    public void Insert (int index, PublishingServer.HNBrokenLink hnElement)
    {
      this.InsertChild (index, hnElement);
    }

    public void Add (PublishingServer.HNBrokenLink hnElement)
    {
      this.AddChild(hnElement);
    }

    public void Remove (PublishingServer.HNBrokenLink hnElement)
    {
      this.RemoveChild (hnElement);
    }
    #endregion

    #region KnowledgeTransformation members
    /// <summary>
    /// KnowledgeTransformation要素ノードを子ノードから抜き出します。
    /// </summary>
    public PublishingServer.HNKnowledgeTransformation[] AllKnowledgeTransformationElements
    {
      get
      {
        // Same scan, filtered to HNKnowledgeTransformation;
        // allowRemoveKnowledgeTransformationElements uses this list.
        ArrayList elements = new ArrayList ();
        for( int i=0, count=this.children.Count; i<count; i++)
        {
          if (this.children[i] is PublishingServer.HNKnowledgeTransformation)
          {
            elements.Add (this.children[i]);
          }
        }
        return (PublishingServer.HNKnowledgeTransformation[])elements.ToArray(typeof(PublishingServer.HNKnowledgeTransformation));
      }
    }

    /// <summary>
    /// アクティブな KnowledgeTransformation 要素を返します。
    /// ない場合には null を返します。
    /// </summary>
    /// <returns>アクティブな KnowledgeTransformation 要素。ない場合には null</returns>
    public PublishingServer.HNKnowledgeTransformation GetActiveKnowledgeTransformationElement ()
    {
      // Picks the first enabled KnowledgeTransformation, matching the "1st one will be used"
      // warning in check.
      for( int i=0, count=this.children.Count; i<count; i++)
      {
        if (this.children[i] is PublishingServer.HNKnowledgeTransformation && this.children[i].IsEnabled)
        {
          return (PublishingServer.HNKnowledgeTransformation)this.children[i];
        }
      }
      return null;
    }

    public void Insert (int index, PublishingServer.HNKnowledgeTransformation hnElement)
    {
      this.InsertChild (index, hnElement);
    }

    public void Add (PublishingServer.HNKnowledgeTransformation hnElement)
    {
      this.AddChild(hnElement);
    }

    public void Remove (PublishingServer.HNKnowledgeTransformation hnElement)
    {
      this.RemoveChild (hnElement);
    }
    #endregion

    #region MasterIndex members
    /// <summary>
    /// MasterIndex要素ノードを子ノードから抜き出します。
    /// </summary>
    public PublishingServer.HNMasterIndex[] AllMasterIndexElements
    {
      get
      {
        // Same scan, filtered to HNMasterIndex; allowRemoveMasterIndexElements counts its enabled
        // entries.
        ArrayList elements = new ArrayList ();
        for( int i=0, count=this.children.Count; i<count; i++)
        {
          if (this.children[i] is PublishingServer.HNMasterIndex)
          {
            elements.Add (this.children[i]);
          }
        }
        return (PublishingServer.HNMasterIndex[])elements.ToArray(typeof(PublishingServer.HNMasterIndex));
      }
    }

    /// <summary>
    /// アクティブな MasterIndex 要素を返します。
    /// ない場合には null を返します。
    /// </summary>
    /// <returns>アクティブな MasterIndex 要素。ない場合には null</returns>
    public PublishingServer.HNMasterIndex GetActiveMasterIndexElement ()
    {
      for( int i=0, count=this.children.Count; i<count; i++)
      {
        if (this.children[i] is PublishingServer.HNMasterIndex && this.children[i].IsEnabled)
        {
          return (PublishingServer.HNMasterIndex)this.children[i];
        }
      }
      return null;
    }

    public void Insert (int index, PublishingServer.HNMasterIndex hnElement)
    {
      this.InsertChild (index, hnElement);
    }

    public void Add (PublishingServer.HNMasterIndex hnElement)
    {
      this.AddChild(hnElement);
    }

    public void Remove (PublishingServer.HNMasterIndex hnElement)
    {
      this.RemoveChild (hnElement);
    }
    #endregion

    #region Smtp members
    /// <summary>
    /// Smtp要素ノードを子ノードから抜き出します。
    /// </summary>
    public PublishingServer.HNSmtp[] AllSmtpElements
    {
      get
      {
        // Same scan, filtered to HNSmtp; allowRemoveSmtpElements counts its enabled entries.
        ArrayList elements = new ArrayList ();
        for( int i=0, count=this.children.Count; i<count; i++)
        {
          if (this.children[i] is PublishingServer.HNSmtp)
          {
            elements.Add (this.children[i]);
          }
        }
        return (PublishingServer.HNSmtp[])elements.ToArray(typeof(PublishingServer.HNSmtp));
      }
    }

    /// <summary>
    /// アクティブな Smtp 要素を返します。
    /// ない場合には null を返します。
    /// </summary>
    /// <returns>アクティブな Smtp 要素。ない場合には null</returns>
    public PublishingServer.HNSmtp GetActiveSmtpElement ()
    {
      // Returns the first enabled Smtp in child order, or null.
      for( int i=0, count=this.children.Count; i<count; i++)
      {
        if (this.children[i] is PublishingServer.HNSmtp && this.children[i].IsEnabled)
        {
          return (PublishingServer.HNSmtp)this.children[i];
        }
      }
      return null;
    }

    public void Insert (int index, PublishingServer.HNSmtp hnElement)
    {
      this.InsertChild (index, hnElement);
    }

    public void Add (PublishingServer.HNSmtp hnElement)
    {
      this.AddChild(hnElement);
    }

    public void Remove (PublishingServer.HNSmtp hnElement)
    {
      this.RemoveChild (hnElement);
    }
    #endregion

    #region Converters members
    /// <summary>
    /// Converters要素ノードを子ノードから抜き出します。
    /// </summary>
    public PublishingServer.HNConverters[] AllConvertersElements
    {
      get
      {
        // Same scan, filtered to HNConverters; no removal guard in AllowRemoveChildren uses it.
        ArrayList elements = new ArrayList ();
        for( int i=0, count=this.children.Count; i<count; i++)
        {
          if (this.children[i] is PublishingServer.HNConverters)
          {
            elements.Add (this.children[i]);
          }
        }
        return (PublishingServer.HNConverters[])elements.ToArray(typeof(PublishingServer.HNConverters));
      }
    }

    /// <summary>
    /// アクティブな Converters 要素を返します。
    /// ない場合には null を返します。
    /// </summary>
    /// <returns>アクティブな Converters 要素。ない場合には null</returns>
    public PublishingServer.HNConverters GetActiveConvertersElement ()
    {
      for( int i=0, count=this.children.Count; i<count; i++)
      {
        if (this.children[i] is PublishingServer.HNConverters && this.children[i].IsEnabled)
        {
          return (PublishingServer.HNConverters)this.children[i];
        }
      }
      return null;
    }

    public void Insert (int index, PublishingServer.HNConverters hnElement)
    {
      this.InsertChild (index, hnElement);
    }

    public void Add (PublishingServer.HNConverters hnElement)
    {
      this.AddChild(hnElement);
    }

    public void Remove (PublishingServer.HNConverters hnElement)
    {
      this.RemoveChild (hnElement);
    }
    #endregion

    #region Publishers members
    /// <summary>
    /// Publishers要素ノードを子ノードから抜き出します。
    /// </summary>
    public PublishingServer.HNPublishers[] AllPublishersElements
    {
      get
      {
        // Same scan, filtered to HNPublishers.
        ArrayList elements = new ArrayList ();
        for( int i=0, count=this.children.Count; i<count; i++)
        {
          if (this.children[i] is PublishingServer.HNPublishers)
          {
            elements.Add (this.children[i]);
          }
        }
        return (PublishingServer.HNPublishers[])elements.ToArray(typeof(PublishingServer.HNPublishers));
      }
    }

    /// <summary>
    /// アクティブな Publishers 要素を返します。
    /// ない場合には null を返します。
    /// </summary>
    /// <returns>アクティブな Publishers 要素。ない場合には null</returns>
    public PublishingServer.HNPublishers GetActivePublishersElement ()
    {
      for( int i=0, count=this.children.Count; i<count; i++)
      {
        if (this.children[i] is PublishingServer.HNPublishers && this.children[i].IsEnabled)
        {
          return (PublishingServer.HNPublishers)this.children[i];
        }
      }
      return null;
    }

    public void Insert (int index, PublishingServer.HNPublishers hnElement)
    {
      this.InsertChild (index, hnElement);
    }

    public void Add (PublishingServer.HNPublishers hnElement)
    {
      this.AddChild(hnElement);
    }

    public void Remove (PublishingServer.HNPublishers hnElement)
    {
      this.RemoveChild (hnElement);
    }
    #endregion

    #region Transformers members
    /// <summary>
    /// Transformers要素ノードを子ノードから抜き出します。
    /// </summary>
    public PublishingServer.HNTransformers[] AllTransformersElements
    {
      get
      {
        // Same scan, filtered to HNTransformers.
        ArrayList elements = new ArrayList ();
        for( int i=0, count=this.children.Count; i<count; i++)
        {
          if (this.children[i] is PublishingServer.HNTransformers)
          {
            elements.Add (this.children[i]);
          }
        }
        return (PublishingServer.HNTransformers[])elements.ToArray(typeof(PublishingServer.HNTransformers));
      }
    }

    /// <summary>
    /// アクティブな Transformers 要素を返します。
    /// ない場合には null を返します。
    /// </summary>
    /// <returns>アクティブな Transformers 要素。ない場合には null</returns>
    public PublishingServer.HNTransformers GetActiveTransformersElement ()
    {
      for( int i=0, count=this.children.Count; i<count; i++)
      {
        if (this.children[i] is PublishingServer.HNTransformers && this.children[i].IsEnabled)
        {
          return (PublishingServer.HNTransformers)this.children[i];
        }
      }
      return null;
    }

    public void Insert (int index, PublishingServer.HNTransformers hnElement)
    {
      this.InsertChild (index, hnElement);
    }

    public void Add (PublishingServer.HNTransformers hnElement)
    {
      this.AddChild(hnElement);
    }

    public void Remove (PublishingServer.HNTransformers hnElement)
    {
      this.RemoveChild (hnElement);
    }
    #endregion

    #region Databases members
    /// <summary>
    /// Databases要素ノードを子ノードから抜き出します。
    /// </summary>
    public PublishingServer.HNDatabases[] AllDatabasesElements
    {
      get
      {
        // Same scan, filtered to HNDatabases.
        ArrayList elements = new ArrayList ();
        for( int i=0, count=this.children.Count; i<count; i++)
        {
          if (this.children[i] is PublishingServer.HNDatabases)
          {
            elements.Add (this.children[i]);
          }
        }
        return (PublishingServer.HNDatabases[])elements.ToArray(typeof(PublishingServer.HNDatabases));
      }
    }

    /// <summary>
    /// アクティブな Databases 要素を返します。
    /// ない場合には null を返します。
    /// </summary>
    /// <returns>アクティブな Databases 要素。ない場合には null</returns>
    public PublishingServer.HNDatabases GetActiveDatabasesElement ()
    {
      // Returns the first enabled Databases element in child order, or null when none is enabled.
      for( int i=0, count=this.children.Count; i<count; i++)
      {
        if (this.children[i] is PublishingServer.HNDatabases && this.children[i].IsEnabled)
        {
          return (PublishingServer.HNDatabases)this.children[i];
        }
      }
      return null;
    }

    public void Insert (int index, PublishingServer.HNDatabases hnElement)
    {
      this.InsertChild (index, hnElement);
    }

    public void Add (PublishingServer.HNDatabases hnElement)
    {
      this.AddChild(hnElement);
    }

    public void Remove (PublishingServer.HNDatabases hnElement)
    {
      this.RemoveChild (hnElement);
    }
    #endregion


    #region .NET サービスの存在チェック
    /// <summary>
    /// チェックロジック
    /// </summary>
    protected override void check()
    {
      // A disabled PublishingServer adds no check entries, whatever its children contain.
      if (!isEnabled)
      {
        return;
      }
      string checkInfo;

      // Instrumentation has no counter, so check applies no count rule to it.
      int numberOfBrokenLink=0;
      int numberOfKnowledgeTransformation=0;
      int numberOfMasterIndex=0;
      int numberOfSmtp=0;
      int numberOfConverters=0;
      int numberOfPublishers=0;
      int numberOfTransformers=0;
      int numberOfDatabases=0;
      for( int i=0, count=this.children.Count; i<count; i++)
      {
        // The comparison uses each child's XPath property; disabled children are not counted.
        if (!children[i].IsEnabled) continue;
        // Comments, HNUnknownNode children (whose XPath is the generic //node() path) and
        // Instrumentation match no case and are ignored.
        switch (children[i].XPath)
        {
          case "/DallemexConfiguration/PublishingServer/BrokenLink":
            numberOfBrokenLink++;
            break;
          case "/DallemexConfiguration/PublishingServer/KnowledgeTransformation":
            numberOfKnowledgeTransformation++;
            break;
          case "/DallemexConfiguration/PublishingServer/MasterIndex":
            numberOfMasterIndex++;
            break;
          case "/DallemexConfiguration/PublishingServer/Smtp":
            numberOfSmtp++;
            break;
          case "/DallemexConfiguration/PublishingServer/Converters":
            numberOfConverters++;
            break;
          case "/DallemexConfiguration/PublishingServer/Publishers":
            numberOfPublishers++;
            break;
          case "/DallemexConfiguration/PublishingServer/Transformers":
            numberOfTransformers++;
            break;
          case "/DallemexConfiguration/PublishingServer/Databases":
            numberOfDatabases++;
            break;
        }
      }

      // For BrokenLink, exactly one enabled setting records nothing. Zero adds an Error and two or
      // more add one Warning; for example, three enabled BrokenLink settings give a single
      // Warning.
      if (HNConfigAdmin.InstalledServiceNames.IndexOf("HN_BLService") > -1 )
      {
        if (numberOfBrokenLink == 0)
        {
          checkInfo = "The BrokenLink service is installed but there is no BrokenLink setting. "
            + "The service will not run.";
          this.checkInfos.Add (new HNElementCheckInfo (HNElementCheckInfoType.Error, checkInfo));
        }
        else if (numberOfBrokenLink > 1)
        {
          checkInfo = "Multiple BrokenLink settings are enabled. The 1st one will be used.";
          this.checkInfos.Add (new HNElementCheckInfo (HNElementCheckInfoType.Warning,checkInfo));
        }
      }

      // This block runs only when the joined three-name string is found. For each of the seven
      // kinds, zero enabled adds an Error, more than one adds a Warning, and exactly one adds
      // nothing. For example, two Smtp and zero Databases give one Warning and one Error.
      if (HNConfigAdmin.InstalledServiceNames.IndexOf("HN_KTInputService;RendaLor;HN_KTPublishService") > -1 )
      {
        if (numberOfKnowledgeTransformation == 0)
        {
          checkInfo = "The KnowledgeTransformation service is installed but there is no KnowledgeTransformation setting. "
            + "The service will not run.";
          this.checkInfos.Add (new HNElementCheckInfo (HNElementCheckInfoType.Error, checkInfo));
        }
        else if (numberOfKnowledgeTransformation > 1)
        {
          checkInfo = "Multiple KnowledgeTransformation settings are enabled. The 1st one will be used.";
          this.checkInfos.Add (new HNElementCheckInfo (HNElementCheckInfoType.Warning, checkInfo));
        }

        if (numberOfMasterIndex == 0)
        {
          checkInfo = "The KnowledgeTransformation service is installed but there is no MasterIndex setting. "
            + "The service will not run.";
          this.checkInfos.Add (new HNElementCheckInfo (HNElementCheckInfoType.Error, checkInfo));
        }
        else if (numberOfMasterIndex > 1)
        {
          checkInfo = "Multiple MasterIndex settings are enabled. The 1st one will be used.";
          this.checkInfos.Add (new HNElementCheckInfo (HNElementCheckInfoType.Warning, checkInfo));
        }

        if (numberOfSmtp == 0)
        {
          checkInfo = "The KnowledgeTransformation service is installed but there is no Smtp setting. "
            + "The service will not run.";
          this.checkInfos.Add (new HNElementCheckInfo (HNElementCheckInfoType.Error, checkInfo));
        }
        else if (numberOfSmtp > 1)
        {
          checkInfo = "Multiple Smtp settings are enabled. The 1st one will be used.";
          this.checkInfos.Add (new HNElementCheckInfo (HNElementCheckInfoType.Warning, checkInfo));
        }

        // Converters, Publishers, Transformers and Databases also record Error entries when
        // missing, though their text speaks of a possible publication error rather than a service
        // that will not run.
        if (numberOfConverters == 0)
        {
          checkInfo = "The KnowledgeTransformation service is installed but there is no Converters setting. "
            + "A publication error may occur.";
          this.checkInfos.Add (new HNElementCheckInfo (HNElementCheckInfoType.Error, checkInfo));
        }
        else if (numberOfConverters > 1)
        {
          checkInfo = "Multiple Converters settings are enabled. The 1st one will be used.";
          this.checkInfos.Add (new HNElementCheckInfo (HNElementCheckInfoType.Warning, checkInfo));
        }

        if (numberOfPublishers == 0)
        {
          checkInfo = "The KnowledgeTransformation service is installed but there is no Publishers setting. "
            + "A publication error may occur.";
          this.checkInfos.Add (new HNElementCheckInfo (HNElementCheckInfoType.Error, checkInfo));
        }
        else if (numberOfPublishers > 1)
        {
          checkInfo = "Multiple Publishers settings are enabled. The 1st one will be used.";
          this.checkInfos.Add (new HNElementCheckInfo (HNElementCheckInfoType.Warning, checkInfo));
        }

        if (numberOfTransformers == 0)
        {
          checkInfo = "The KnowledgeTransformation service is installed but there is no Transformers setting. "
            + "A publication error may occur.";
          this.checkInfos.Add (new HNElementCheckInfo (HNElementCheckInfoType.Error, checkInfo));
        }
        else if (numberOfTransformers > 1)
        {
          checkInfo = "Multiple Transformers settings are enabled. The 1st one will be used.";
          this.checkInfos.Add (new HNElementCheckInfo (HNElementCheckInfoType.Warning, checkInfo));
        }

        if (numberOfDatabases == 0)
        {
          checkInfo = "The KnowledgeTransformation service is installed but there is no Databases setting. "
            + "A publication error may occur.";
          this.checkInfos.Add (new HNElementCheckInfo (HNElementCheckInfoType.Error, checkInfo));
        }
        else if (numberOfDatabases > 1)
        {
          checkInfo = "Multiple Databases settings are enabled. The 1st one will be used.";
          this.checkInfos.Add (new HNElementCheckInfo (HNElementCheckInfoType.Warning, checkInfo));
        }
      }
    }

    /// <summary>
    /// Answers whether children at the given path may be removed. Only KnowledgeTransformation,
    /// MasterIndex, Smtp and BrokenLink have a guard; every other path keeps the initial true.
    /// </summary>
    public override bool AllowRemoveChildren (string childElementPath)
    {
      // While the server element is disabled, any child may be removed.
      if (!isEnabled)
      {
        return true;
      }
      bool allowRemove = true;
      switch (childElementPath)
      {
        case "/DallemexConfiguration/PublishingServer/KnowledgeTransformation": 
          allowRemove = this.allowRemoveKnowledgeTransformationElements ();
          break;
        case "/DallemexConfiguration/PublishingServer/MasterIndex": 
          allowRemove = this.allowRemoveMasterIndexElements ();
          break;
        case "/DallemexConfiguration/PublishingServer/Smtp": 
          allowRemove = this.allowRemoveSmtpElements ();
          break;
        case "/DallemexConfiguration/PublishingServer/BrokenLink": 
          allowRemove = this.allowRemoveBrokenLinkElements ();
          break;
      }

      return allowRemove;
    }

    /// <summary>
    /// Counts all enabled KnowledgeTransformation children, including the one about to be removed.
    /// If its service names are not found, removal is always allowed.
    /// </summary>
    private bool allowRemoveKnowledgeTransformationElements ()
    {
      if (HNConfigAdmin.InstalledServiceNames.IndexOf("HN_KTInputService;RendaLor;HN_KTPublishService") < 0)
      {
        return true;
      }
      PublishingServer.HNKnowledgeTransformation[] elements = this.AllKnowledgeTransformationElements;
      int numberOfEnabledElements = 0;
      for (int i=0, count=elements.Length; i<count; i++)
      {
        if (elements[i].IsEnabled)
        {
          numberOfEnabledElements++;
        }
      }
      // The result is false exactly when one is enabled, because removing it would leave none,
      // which check reports as an Error. With one enabled and two disabled it returns false; with
      // zero or two enabled it returns true.
      return numberOfEnabledElements != 1;
    }

    /// <summary>
    /// Same rule as for KnowledgeTransformation, applied to MasterIndex under the same joined
    /// service name.
    /// </summary>
    private bool allowRemoveMasterIndexElements ()
    {
      if (HNConfigAdmin.InstalledServiceNames.IndexOf("HN_KTInputService;RendaLor;HN_KTPublishService") < 0)
      {
        return true;
      }
      PublishingServer.HNMasterIndex[] elements = this.AllMasterIndexElements;
      int numberOfEnabledElements = 0;
      for (int i=0, count=elements.Length; i<count; i++)
      {
        if (elements[i].IsEnabled)
        {
          numberOfEnabledElements++;
        }
      }
      return numberOfEnabledElements != 1;
    }

    /// <summary>
    /// Same rule, applied to Smtp under the same joined service name.
    /// </summary>
    private bool allowRemoveSmtpElements ()
    {
      if (HNConfigAdmin.InstalledServiceNames.IndexOf("HN_KTInputService;RendaLor;HN_KTPublishService") < 0)
      {
        return true;
      }
      PublishingServer.HNSmtp[] elements = this.AllSmtpElements;
      int numberOfEnabledElements = 0;
      for (int i=0, count=elements.Length; i<count; i++)
      {
        if (elements[i].IsEnabled)
        {
          numberOfEnabledElements++;
        }
      }
      return numberOfEnabledElements != 1;
    }

    private bool allowRemoveBrokenLinkElements ()
    {
      // BrokenLink is guarded by HN_BLService alone, the same service its check rule uses.
      if (HNConfigAdmin.InstalledServiceNames.IndexOf("HN_BLService") < 0)
      {
        return true;
      }
      PublishingServer.HNBrokenLink[] elements = this.AllBrokenLinkElements;
      int numberOfEnabledElements = 0;
      for (int i=0, count=elements.Length; i<count; i++)
      {
        if (elements[i].IsEnabled)
        {
          numberOfEnabledElements++;
        }
      }
      return numberOfEnabledElements != 1;
    }
    #endregion

  }
}
