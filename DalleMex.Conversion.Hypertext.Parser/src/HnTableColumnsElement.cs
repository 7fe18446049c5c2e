using System;
using System.Text;
using System.Xml;

namespace DalleMex.Conversion.Hypertext.Parser
{
  ///-------------------------------------------------------------------------
  /// <summary>
  /// Represents an table columns element.
  /// </summary>
  ///-------------------------------------------------------------------------
  public class HnTableColumnsElement : HnElement, IHnParentElement
  {
    ///-------------------------------------------------------------------------
    /// <value>
    /// Name of the XML element, that is "columns" in this case.
    /// </value>
    ///-------------------------------------------------------------------------
    public const string ElementName = "columns";

    ///-------------------------------------------------------------------------
    /// <value>
    /// Name of the XML element. This is an overridden property.
    /// </value>
    ///-------------------------------------------------------------------------
    public override string TagName { get { return ElementName; } }

    ///-------------------------------------------------------------------------
    /// <value>
    /// List of columns (table column elements) in the table columns element.
    /// </value>
    ///-------------------------------------------------------------------------
    public HnTableColumnElementCollection Columns
    {
      // The setter replaces the collection reference; the old collection is not cleared and may
      // still be held elsewhere.
      get { return columns; }
      set { columns = value; }
    }
    /// <summary>
    /// Starts with an empty collection so ToHnXml and Children work on a freshly built element.
    /// </summary>
    protected HnTableColumnElementCollection columns = new HnTableColumnElementCollection();

    ///-------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <c>HnTableColumnsElement</c> class.
    /// </summary>
    ///-------------------------------------------------------------------------
    public HnTableColumnsElement()
    {
    }

    ///-------------------------------------------------------------------------
    /// <summary>
    ///  Initializes a new instance of the <c>HnTableColumnsElement</c> class 
    ///  with the specified DalleMex table columns element.
    /// </summary>
    /// <param name="hnElement">
    ///  The <c>HnTableColumnsElement</c> element to be copied.
    /// </param>
    ///-------------------------------------------------------------------------
    internal HnTableColumnsElement(HnTableColumnsElement hnElement) : base()
    {
      // The copy shares the same column collection object as the source; Clone replaces it right
      // after.
      columns = hnElement.columns;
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
      // The copy constructor shares the source's columns, so the next line must give the clone its
      // own collection before any child is added.
      HnTableColumnsElement c = new HnTableColumnsElement(this);
      // Without this fresh collection, adding cloned columns would also add them to the original
      // element.
      c.columns = new HnTableColumnElementCollection();
      // If deep cloning, clone all child nodes. 
      if (deep)
      {
        // A shallow clone leaves the new collection empty; only a deep clone fills it with cloned
        // columns.
        for (int i = 0, j = columns.Count; i < j; i++)
          c.columns.Add(columns[i].Clone(deep));
      }
      // The clone never shares column objects with this element: it is empty for a shallow clone
      // and holds copies for a deep one.
      return (c);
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

      // Build the text formatted elements.
      StringBuilder selfString = new StringBuilder();

      // Open the element tag.
      selfString.Append(indent).Append("<").Append(FullQualifiedTagName).Append(">");

      // Add its columns.
      selfString.Append(columns.ToHnXml());

      // Close the element tag.
      selfString.Append("</").Append(FullQualifiedTagName).Append(">").Append(Environment.NewLine);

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
      // Not required.
    }

    ///-----------------------------------------------------------------------
    /// <value>
    /// Gets or sets collection of child elements in the table columns element.
    /// </value>
    ///-----------------------------------------------------------------------
    public HnNode[] Children
    {
      // Returns the columns held in the collection as an array.
      get
      {
        // The array is built by the collection; changing array slots does not change the set of
        // columns.
        return (columns.AllElements);
      }
      // Replaces every column with the given nodes, in the given order.
      set
      {
        // The old columns are cleared first so that the new set is not appended after them.
        columns.Clear();
        // AddRange receives plain HnNode values; what it accepts is up to the column collection.
        columns.AddRange(value);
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
      // Removal goes by the node reference; a node that is not in the collection is handed to the
      // collection's Remove as is.
      columns.Remove(childNode);
    }
  } // HnTableColumnsElement
} // DalleMex.Conversion.Hypertext.Parser
