using System;
using System.Text;
using System.Xml;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
  ///-------------------------------------------------------------------------
  /// <summary>
  /// Represents a placeholder element.
  /// </summary>
  ///-------------------------------------------------------------------------
  public class HnPlaceholderElement : HnElement, IHnParentElement
  {
    ///-------------------------------------------------------------------------
    /// <value>
    /// Name of the XML element, that is "dummy" in this case.
    /// </value>
    ///-------------------------------------------------------------------------
    public const string ElementName = "dummy";

    ///-------------------------------------------------------------------------
    /// <value>
    /// Name of the XML element. This is an overridden property.
    /// </value>
    ///-------------------------------------------------------------------------
    public override string TagName { get { return ElementName; } }

    ///-------------------------------------------------------------------------
    /// <value>
    /// String that contains the inner text and inline contents of the placeholder element.
    /// </value>
    ///-------------------------------------------------------------------------
    public override string InnerText
    {
      // The text of all contents joined in order, with no separator between nodes.
      get
      {
        StringBuilder buffer = new StringBuilder();
        HnNode hnNode;
        // An empty contents list yields an empty string.
        for (int i = 0, j = contents.Count; i < j; i++)
        {
          hnNode = contents[i];
          // Each node gives its own inner text, so nested inline content is flattened to plain
          // text.
          buffer.Append(hnNode.InnerText);
        }
        return (buffer.ToString());
      }
    }

    ///-------------------------------------------------------------------------
    /// <value>
    /// List of inline objects and inline text segments within the placeholder.
    /// </value>
    ///-------------------------------------------------------------------------
    public HnInlineContents Contents
    {
      // Returns the live contents; changes through it show up in the output and in Children.
      get { return contents; }
      // Setting null makes InnerText, ToHnXml and Children fail.
      set { contents = value; }
    }
    protected HnInlineContents contents;


    ///-------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <c>HnPlaceholderElement</c> class.
    /// </summary>
    ///-------------------------------------------------------------------------
    public HnPlaceholderElement() : base()
    {
      // Contents is built in the constructor rather than at the field, so a subclass or caller
      // sees it set once the constructor has run.
      contents = new HnInlineContents();
    }

    ///-------------------------------------------------------------------------
    /// <summary>
    /// Converts the element to a text (HN) formatted.
    /// </summary>
    /// <param name="indent">
    /// String to be prepended to each line.
    /// </param>
    /// <returns>
    /// The contents of the placeholder formatted in the text (HN) format.
    /// </returns>
    ///-------------------------------------------------------------------------
    public override string ToHnXml(string indent)
    {
      // Objects are not deemed as real nodes.
      if (Ignore) return ("");

      // Only the contents are written; the element adds no tag of its own, and the indent is not
      // used.
      return (contents.ToHnXml());
    }

    ///-------------------------------------------------------------------------
    /// <summary>
    /// Loads the element from an XML source.
    /// </summary>
    ///-------------------------------------------------------------------------
    internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
    {
    }

    ///-----------------------------------------------------------------------
    /// <value>
    /// Gets or sets collection of child elements in the placeholder element.
    /// </value>
    ///-----------------------------------------------------------------------
    public HnNode[] Children
    {
      // The array comes from the contents collection; changing it does not change the contents.
      get { return (contents.AllNodes); }
      set
      {
        // Clearing first makes the setter a full replacement, not an append.
        contents.Clear();
        contents.AddRange(value);
      }
    }

    ///-----------------------------------------------------------------------
    /// <summary>
    /// Removes the specified node from the collection.
    /// </summary>
    /// <param name="childNode">
    /// Node to be removed.
    /// </param>
    ///-----------------------------------------------------------------------
    public void RemoveChild(HnNode childNode)
    {
      // Removes by node reference from the inline contents.
      contents.Remove(childNode);
    }

  } // HnPlaceholderElement
} // DalleMex.Conversion.Hypertext.Parser
