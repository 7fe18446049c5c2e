using System;
using System.Text;
using System.Xml;
using System.Collections.Specialized;

namespace DalleMex.Conversion.Hypertext.Parser
{
  ///-------------------------------------------------------------------------
  /// <summary>
  /// Represents an reader rights element.
  /// </summary>
  ///-------------------------------------------------------------------------
  public class HnReadersElement : HnElement
  {
    ///-------------------------------------------------------------------------
    /// <value>
    /// Name of the XML element, that is "readers" in this case.
    /// </value>
    ///-------------------------------------------------------------------------
    public const string ElementName = "readers";

    ///-------------------------------------------------------------------------
    /// <value>
    /// Name of the XML element. This is an overridden property.
    /// </value>
    ///-------------------------------------------------------------------------
    public override string TagName { get { return ElementName; } }

    ///-------------------------------------------------------------------------
    /// <value>
    /// List of readers for the topic.
    /// </value>
    ///-------------------------------------------------------------------------
    public StringCollection ReaderList
    {
      // Returns the live list; entries added to it appear as values in the output.
      get { return readerList; }
      // Setting null here makes ToHnXml fail when it reads the count.
      set { readerList = value; }
    }
    /// <summary>
    /// Starts empty, so nothing is written until a reader is added.
    /// </summary>
    protected StringCollection readerList = new StringCollection();


    ///-------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <c>HnReadersElement</c> class.
    /// </summary>
    ///-------------------------------------------------------------------------
    public HnReadersElement()
      : base()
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
      // Cloning always yields null, so a cloned tree holds null in place of this element.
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
      if (readerList.Count == 0) return ("");

      // Bump indent.
      string innerIndent = indent + " ";

      // Build the text formatted elements.
      StringBuilder selfString = new StringBuilder();

      // Open the element tag.
      selfString.Append(indent).Append("<").Append(FullQualifiedTagName).Append(">").Append(Environment.NewLine);

      // Values are numbered from 1 in list order; for three readers the seqnum attributes are 1, 2
      // and 3.
      for (int i = 0, j = readerList.Count; i < j;  i++)
      {
        // Reader names are passed through HnTools.encode, like meta info values.
        selfString.Append(innerIndent).Append("<value seqnum='").Append(i+1).Append("'>").Append(HnTools.encode(readerList[i])).Append("</value>").Append(Environment.NewLine);
      }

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
  } // HnReadersElement
} // DalleMex.Conversion.Hypertext.Parser
