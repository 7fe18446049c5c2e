using System;
using System.Text;
using System.Xml;

namespace DalleMex.Conversion.Hypertext.Parser
{
  ///-------------------------------------------------------------------------
  /// <summary>
  /// Represents a metadata element.
  /// </summary>
  ///-------------------------------------------------------------------------
  public class HnMetaDataElement : HnElement
  {
    ///-------------------------------------------------------------------------
    /// <value>
    /// Name of the XML element, that is "metadata" in this case.
    /// </value>
    ///-------------------------------------------------------------------------
    public const string ElementName = "metadata";

    ///-------------------------------------------------------------------------
    /// <value>
    /// Name of the XML element. This is an overridden property.
    /// </value>
    ///-------------------------------------------------------------------------
    public override string TagName { get { return ElementName; } }

    ///-------------------------------------------------------------------------
    /// <value>
    /// List of meta info elements in the metadata element.
    /// </value>
    ///-------------------------------------------------------------------------
    public HnMetaInfoElementCollection MetaInfoList
    {
      // Returns the live collection, so additions made through it appear in the output of ToHnXml.
      get { return metaInfoList; }
      // Replacing the collection drops the old list; ToHnXml then reads from the new one.
      set { metaInfoList = value; }
    }
    /// <summary>
    /// Created empty, so ToHnXml writes nothing until at least one meta info entry is added.
    /// </summary>
    protected HnMetaInfoElementCollection metaInfoList = new HnMetaInfoElementCollection();


    ///-------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <c>HnMetaDataElement</c> class.
    /// </summary>
    ///-------------------------------------------------------------------------
    public HnMetaDataElement() : base()
    {
    }

    ///-------------------------------------------------------------------------
    /// <summary>
    ///  Initializes a new instance of the <c>HnMetaDataElement</c> class 
    ///  with the specified DalleMex metadata element.
    /// </summary>
    /// <param name="hnElement">
    ///  The <c>HnMetaDataElement</c> element to be copied.
    /// </param>
    ///-------------------------------------------------------------------------
    internal HnMetaDataElement(HnMetaDataElement hnElement) : base()
    {
    }

    ///-------------------------------------------------------------------------
    /// <summary>
    /// Creates a duplicate of the element.
    /// </summary>
    /// <param name="deep">
    /// <b>true</b> to recursively clone the whole tree;
    /// <b>false</b> to clone only this element.
    /// </param>
    /// <returns> The duplicate element. </returns>
    ///-------------------------------------------------------------------------
    internal override HnNode Clone(bool deep)
    {
      // Cloning always yields null here, so callers that clone a tree get null in place of this
      // element.
      return (null);
    }

    ///-------------------------------------------------------------------------
    /// <summary>
    /// Converts the element to a text (HN) formatted.
    /// </summary>
    /// <param name="indent">
    /// String to be prepended to each line.
    /// </param>
    /// <returns>
    /// The element formatted in the text (HN) format.
    /// </returns>
    ///-------------------------------------------------------------------------
    public override string ToHnXml(string indent)
    {
      // Objects are not deemed as real nodes.
      if (Ignore) return ("");

      // Object should have at least one value.
      if (metaInfoList.Count == 0) return ("");

      // Bump indent.
      string innerIndent = indent + " ";

      // Build the text formatted elements.
      StringBuilder selfString = new StringBuilder();

      // Open the element tag.
      selfString.Append(indent).Append("<").Append(FullQualifiedTagName).Append(">").Append(Environment.NewLine);

      // Add other elements.
      selfString.Append(metaInfoList.ToHnXml(innerIndent));

      // Close the element tag.
      selfString.Append(indent).Append("</").Append(FullQualifiedTagName).Append(">").Append(Environment.NewLine);

      // Return the formatted string.
      return (selfString.ToString());
    }

    ///-------------------------------------------------------------------------
    /// <summary>
    /// Loads the element from an XML source.
    /// </summary>
    ///-------------------------------------------------------------------------
    internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
    {
    }
  } // HnMetaDataElement
} // DalleMex.Conversion.Hypertext.Parser
