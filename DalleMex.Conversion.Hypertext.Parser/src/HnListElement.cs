using System;
using System.Text;
using System.Xml;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
  ///-------------------------------------------------------------------------
  /// <summary>
  /// Represents an list element.
  /// </summary>
  ///-------------------------------------------------------------------------
  public class HnListElement : HnElement, IHnParentElement
  {
    ///-------------------------------------------------------------------------
    /// <summary>
    /// Attributes associated with list elements.
    /// </summary>
    ///-------------------------------------------------------------------------
    public class HnListElementAttributes : HnListAttributeCollection
    {
      /// <summary>
      /// Reads and writes the "class" entry registered in the constructor below.
      /// </summary>
      public string Class
      {
        get { return this["class"].Value; }
        set { this["class"].Value = value; }
      }

      /// <summary>
      /// Reads and writes "listLayout", kept as text.
      /// </summary>
      public string ListLayout
      {
        get { return this["listLayout"].Value; }
        set { this["listLayout"].Value = value; }
      }

      /// <summary>
      /// Reads and writes "itemLeft", stored verbatim.
      /// </summary>
      public string ItemLeft
      {
        get { return this["itemLeft"].Value; }
        set { this["itemLeft"].Value = value; }
      }

      /// <summary>
      /// Reads and writes "itemIndent", stored verbatim.
      /// </summary>
      public string ItemIndent
      {
        get { return this["itemIndent"].Value; }
        set { this["itemIndent"].Value = value; }
      }

      /// <summary>
      /// Reads and writes "itemPaddingLeft", stored verbatim.
      /// </summary>
      public string ItemPaddingLeft
      {
        get { return this["itemPaddingLeft"].Value; }
        set { this["itemPaddingLeft"].Value = value; }
      }

      /// <summary>
      /// Reads and writes "bulletLeft", stored verbatim.
      /// </summary>
      public string BulletLeft
      {
        get { return this["bulletLeft"].Value; }
        set { this["bulletLeft"].Value = value; }
      }

      /// <summary>
      /// Reads and writes "bulletWidth", stored verbatim.
      /// </summary>
      public string BulletWidth
      {
        get { return this["bulletWidth"].Value; }
        set { this["bulletWidth"].Value = value; }
      }

      /// <summary>
      /// Reads and writes "textLeft", stored verbatim.
      /// </summary>
      public string TextLeft
      {
        get { return this["textLeft"].Value; }
        set { this["textLeft"].Value = value; }
      }

      /// <summary>
      /// Reads and writes "textIndent", stored verbatim.
      /// </summary>
      public string TextIndent
      {
        get { return this["textIndent"].Value; }
        set { this["textIndent"].Value = value; }
      }

      /// <summary>
      /// Reads and writes "textPaddingLeft", stored verbatim.
      /// </summary>
      public string TextPaddingLeft
      {
        get { return this["textPaddingLeft"].Value; }
        set { this["textPaddingLeft"].Value = value; }
      }

      // ----------------------------------------------------------------------
      /// <summary>
      /// Attribute constructor for the element.
      /// </summary>
      // ----------------------------------------------------------------------
      public HnListElementAttributes()
      {
        // Insert the attribute names into the list.
        Insert(0, new HnAttribute[] { 
                    new HnAttribute("class"),
                    new HnAttribute("listLayout"),
                    new HnAttribute("itemLeft"),
                    new HnAttribute("itemIndent"),
                    new HnAttribute("itemPaddingLeft"),
                    new HnAttribute("bulletLeft"),
                    new HnAttribute("bulletWidth"),
                    new HnAttribute("textLeft"),
                    new HnAttribute("textIndent"),
                    new HnAttribute("textPaddingLeft")});
        // Set-up the paragraph list item style dictionary.
        this.paragraphStyle = new HnParagraphAttributeCollection();
      }
    } // HnListElementAttributes


    ///-------------------------------------------------------------------------
    /// <value>
    /// Name of the XML element, this is "list" in this case.
    /// </value>
    ///-------------------------------------------------------------------------
    public const string ElementName = "list";

    ///-------------------------------------------------------------------------
    /// <value>
    /// Name of the XML element. This is an overridden property.
    /// </value>
    ///-------------------------------------------------------------------------
    public override string TagName { get { return ElementName; } }

    ///-------------------------------------------------------------------------
    /// <value>
    /// An aggregate of all of list item and hierarchical list element style attributes.
    /// </value>
    ///-------------------------------------------------------------------------
    public HnListElementAttributes CombinedStyleAttributes
    {
      // This is a separate collection from Attributes; nothing here fills it from the list's own
      // attributes.
      get { return combinedStyleAttributes; }
      // Setting it replaces the whole combined set.
      set { combinedStyleAttributes = value; }
    }
    /// <summary>
    /// Starts as an empty set of list attributes, separate from the one in Attributes.
    /// </summary>
    protected HnListElementAttributes combinedStyleAttributes = new HnListElementAttributes();

    /// <summary>
    /// Builds a style id from the list id and level.
    /// </summary>
    public static string GetStyleId(string listId, string listLevel)
    {
      // The id is "List" followed by the id, a dot and the level; for example "7" and "2" give
      // "List7.2".
      return(String.Format("List{0}.{1}", listId, listLevel));
    }

    ///-------------------------------------------------------------------------
    /// <value>
    /// Attributes associated with the list element.
    /// </value>
    ///-------------------------------------------------------------------------
    public HnListElementAttributes Attributes
    {
      // Built in every constructor; ToHnXml may insert a revId entry into it.
      get { return attributes; }
      // A replacement collection loses any revId inserted earlier, and ToHnXml adds it again when
      // needed.
      set { attributes = value; }
    }
    /// <summary>
    /// Assigned in each constructor, not at the field.
    /// </summary>
    protected HnListElementAttributes attributes;

    ///-------------------------------------------------------------------------
    /// <value>
    /// Collection of list item elements.
    /// </value>
    ///-------------------------------------------------------------------------
    public HnListItemElementCollection ListItems
    {
      // Read only as a reference; Clone is the only place that assigns a new collection.
      get { return listItems; }
    }
    /// <summary>
    /// Assigned in each constructor; the copy constructor shares the source's collection.
    /// </summary>
    protected HnListItemElementCollection listItems;


    ///-------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <c>HnListElement</c> class.
    /// </summary>
    ///-------------------------------------------------------------------------
    public HnListElement()
      : base()
    {
      // Create the attribute collection.
      attributes = new HnListElementAttributes();

      // Create the collection of list items.
      listItems = new HnListItemElementCollection();
    }

    ///-------------------------------------------------------------------------
    /// <summary>
    ///  Initializes a new instance of the <c>HnListElement</c> class 
    ///  with the specified DalleMex list element.
    /// </summary>
    /// <param name="hnElement">
    ///  The <c>HnListElement</c> element to be copied.
    /// </param>
    ///-------------------------------------------------------------------------
    internal HnListElement(HnListElement hnElement)
      : base()
    {
      // The copy gets its own attribute collection, filled from the source on the next line.
      attributes = new HnListElementAttributes();
      // Copies the source's values, including any revId already inserted.
      hnElement.attributes.CopyTo(attributes);
      // Shares the source's item collection until Clone replaces it.
      listItems = hnElement.listItems;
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
      // The copy constructor shares the item collection with this element.
      HnListElement c = new HnListElement(this);
      // A fresh collection keeps cloned items from being added to this element's list.
      c.listItems = new HnListItemElementCollection();
      // If deep cloning, clone all child nodes. 
      if (deep)
      {
        // A shallow clone has no items; a deep clone gets a copy of every item.
        for (int i = 0, j = listItems.Count; i < j; i++)
          c.listItems.Add((HnListItemElement) listItems[i].Clone(deep));
      }
      return (c);
    }

    ///-------------------------------------------------------------------------
    internal void UpdateRevisionId()
    {
      // An id already set is kept, and an empty list gets none.
      if (revisionId == null && listItems.Count > 0)
      {
        // The first item's id is replaced in the loop once that item has updated itself.
        string listItemRevisionId = listItems[0].RevisionId;
        HnListItemElement listItem;
        // Starts at 0 so that every item updates its own revision id before it is compared.
        for (int i = 0, j = listItems.Count;  i < j; i++)
        {
          // Each item works out its id from its own contents first.
          listItem = listItems[i];
          // Recursive call to itself and all child elements.
          listItem.UpdateRevisionId();
          // The first item's id, after its update, is the candidate.
          if (i == 0)
          {
            // Replaces the value read before the update.
            listItemRevisionId = listItem.RevisionId;
          }
          else if (listItem.RevisionId != listItemRevisionId)
          {
            // Any item whose id differs means the list does not share one id.
            listItemRevisionId = null;
            // Setting i to j ends the loop, so items after the first mismatch are not updated
            // here.
            i = j;
          }
        }
        // The list takes an id only when every item has the same non-null id.
        if (listItemRevisionId != null)
        {
          // Once set, it is not recomputed on later calls.
          revisionId = listItemRevisionId;
        }
      }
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

      // The revision ids of the items must be worked out before the list's attributes are written.
      UpdateRevisionId();
      // The revId entry is inserted once; later calls find it and skip the insert, so output never
      // repeats it.
      if (revisionId != null && attributes["revId"] == null)
        attributes.Insert(0, new HnAttribute("revId", revisionId, HnAttributeUsageTypes.Optional));

      // Build the text formatted elements.
      StringBuilder selfString = new StringBuilder();

      // Open the element tag.
      selfString.Append(indent).Append("<").Append(FullQualifiedTagName);

      // Add its attributes, if any.
      selfString.Append(attributes.ToHnXml()).Append(">").Append(Environment.NewLine);

      // Append all list item elements.
      selfString.Append(listItems.ToHnXml(indent + " "));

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
    }

    ///-----------------------------------------------------------------------
    /// <value>
    /// Gets or sets collection of child elements in the list element.
    /// </value>
    ///-----------------------------------------------------------------------
    public HnNode[] Children
    {
      // The array is built by the item collection.
      get { return (listItems.AllElements); }
      // Replaces every item with the given nodes.
      set
      {
        // Clearing first makes this a replacement rather than an append.
        listItems.Clear();
        // Checking the node types is left to the item collection's AddRange.
        listItems.AddRange(value);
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
      // Nodes that are not list items are ignored without error.
      if (childNode is HnListItemElement)
        listItems.Remove((HnListItemElement) childNode);
    }

  } // HnListElement
} // DalleMex.Conversion.Hypertext.Parser
