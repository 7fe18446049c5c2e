/*
 * Represents any configuration node no typed class recognises by keeping its outer XML text and
 * writing it back raw. It tracks a hash of that text so that HashChanged reports edits made
 * through NodeXml since the last FinishParsing or Write.
 */
namespace HNConfiguration.Model
{
  using System.Xml;

  /// <summary>
  /// 未知のノードを表すクラスです。
  /// </summary>
  public class HNUnknownNode : HNNode
  {
    public const string ElementName = "#node";

    protected string nodeXml;

    public override string TagName
    {
      get { return ElementName; }
    }

    public override string XPath
    {
      // This generic path matches none of the specific child paths compared in
      // HNPublishingServer.check.
      get { return @"/DallemexConfiguration//node()"; }
    }

    /// <summary>
    /// ノードのXML
    /// </summary>
    public string NodeXml
    {
      get { return nodeXml; }
      set { nodeXml = value; }
    }

    internal HNUnknownNode(XmlNode cfgNode)
    {
      if (cfgNode == null)
      {
        return;
      }
      this.nodeXml = cfgNode.OuterXml;
    }
    public HNUnknownNode Clone()
    {
      return null;
    }

    internal override void Write(XmlTextWriter writer)
    {
      writer.WriteRaw(this.nodeXml);
      hashCode = this.nodeXml.GetHashCode();
    }

    internal override void FinishParsing()
    {
      hashCode = this.nodeXml.GetHashCode();
    }

    /// <summary>
    /// Becomes true after NodeXml is assigned different text, and false again after the next Write
    /// or FinishParsing stores the new hash.
    /// </summary>
    internal override bool HashChanged()
    {
      int newHashCode = this.nodeXml.GetHashCode();
      return (newHashCode != hashCode);
    }

    #region HNElement override members
    public override HNNode Clone(bool deep)
    {
      return null;
    }
    #endregion
  }
}
