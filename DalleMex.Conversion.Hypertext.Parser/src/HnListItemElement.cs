using System;
using System.Text;
using System.Xml;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
  ///-------------------------------------------------------------------------
  /// <summary>
  /// Represents an list item element.
  /// </summary>
  ///-------------------------------------------------------------------------
  public class HnListItemElement : HnElement, IHnParentElement
  {
    ///-------------------------------------------------------------------------
    /// <summary>
    /// Attributes associated with list item elements.
    /// </summary>
    ///-------------------------------------------------------------------------
    public class HnListItemElementAttributes : HnAttributeCollection
    {
      // ----------------------------------------------------------------------
      /// <summary>
      /// Attribute constructor for the element.
      /// </summary>
      // ----------------------------------------------------------------------
      public HnListItemElementAttributes()
      {
      }
    } // HnListItemElementAttributes

    ///-------------------------------------------------------------------------
    /// <value>
    /// Name of the XML element, this is "item" in this case.
    /// </value>
    ///-------------------------------------------------------------------------
    public const string ElementName = "item";

    ///-------------------------------------------------------------------------
    /// <value>
    /// Name of the XML element. This is an overridden property.
    /// </value>
    ///-------------------------------------------------------------------------
    public override string TagName { get { return ElementName; } }

    ///-------------------------------------------------------------------------
    /// <value>
    /// String that contains the inner text of the list item element.
    /// </value>
    ///-------------------------------------------------------------------------
    public override string InnerText
    {
      // The text is delegated to the contents; the bullet text is not included.
      get
      {
        // The contents collection builds the text itself.
        return(contents.InnerText);
      }
    }

    ///-------------------------------------------------------------------------
    /// <value>
    /// Indicates if the list item element has any contents.
    /// </value>
    ///-------------------------------------------------------------------------
    internal bool IsEmpty
    {
      // The item counts as empty when it has no contents, even if a bullet is set.
      get
      {
        // Only the contents count is checked; the bullet is ignored.
        if (contents.Count == 0)
          return(true);
        else
          return(false);
      }
    }


    ///-------------------------------------------------------------------------
    /// <value>
    /// Attributes associated with the list item element.
    /// </value>
    ///-------------------------------------------------------------------------
    public HnListItemElementAttributes Attributes
    {
      // Built in every constructor; ToHnXml may add a revId entry to it.
      get { return attributes; }
      // A replacement collection loses any revId already inserted, and ToHnXml adds it again when
      // the revision id is set.
      set { attributes = value; }
    }
    protected HnListItemElementAttributes attributes;


    ///-------------------------------------------------------------------------
    /// <value>
    /// Bullet of the list item element.
    /// </value>
    ///-------------------------------------------------------------------------
    public HnListItemBulletElement Bullet
    {
      // Always set by the field initialiser, and RemoveChild puts a new empty bullet in place
      // rather than null.
      get { return bullet; }
      // Children and ToHnXml expect a bullet to be present; setting null makes them fail.
      set { bullet = value; }
    }
    /// <summary>
    /// Each item starts with its own empty bullet, so the first slot of Children is never null for
    /// a new item.
    /// </summary>
    protected HnListItemBulletElement bullet = new HnListItemBulletElement();


    ///-------------------------------------------------------------------------
    /// <value>
    /// Contents of the list item element which consists of inline or block-level elements.
    /// </value>
    ///-------------------------------------------------------------------------
    public HnInlineContents Contents
    {
      // Returns the live contents; IsEmpty and UpdateRevisionId read from it.
      get { return contents; }
      // Setting null makes InnerText, IsEmpty and ToHnXml fail.
      set { contents = value; }
    }
    /// <summary>
    /// Starts empty, so a new item counts as empty.
    /// </summary>
    protected HnInlineContents contents = new HnInlineContents();


    ///-------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <c>HnListItemElement</c> class.
    /// </summary>
    ///-------------------------------------------------------------------------
    public HnListItemElement() : base()
    {
      // Create the attribute collection.
      attributes = new HnListItemElementAttributes();
    }

    ///-------------------------------------------------------------------------
    /// <summary>
    ///  Initializes a new instance of the <c>HnListItemElement</c> class 
    ///  with the specified DalleMex list item element.
    /// </summary>
    /// <param name="hnElement">
    ///  The <c>HnListItemElement</c> element to be copied.
    /// </param>
    ///-------------------------------------------------------------------------
    internal HnListItemElement(HnListItemElement hnElement) : base()
    {
      // Create the attribute collection.
      attributes = new HnListItemElementAttributes();
      // The copy gets its own attribute collection, filled from the source.
      hnElement.attributes.CopyTo(attributes);
      // The bullet and contents are shared with the source here; Clone replaces the contents next
      // and, for a deep clone, the bullet too.
      bullet = hnElement.bullet;
      // Until reassigned, the copy shares the same contents object as the source.
      contents = hnElement.contents;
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
      // The copy constructor shares the bullet and contents with this element.
      HnListItemElement c = new HnListItemElement(this);
      // A fresh contents list keeps the clone from adding to this element's contents.
      c.contents = new HnInlineContents();
      // If deep cloning, clone all child nodes. 
      if (deep)
      {
        // A shallow clone keeps sharing this element's bullet object; only a deep clone gets its
        // own.
        c.bullet = (HnListItemBulletElement) bullet.Clone(deep);
        // A shallow clone ends with empty contents; a deep clone gets copies of every child.
        for (int i = 0, j = contents.Count; i < j; i++)
          c.contents.Add(contents[i].Clone(deep));
      }
      // The returned clone never shares contents with this element.
      return (c);
    }

    ///-------------------------------------------------------------------------
    internal void UpdateRevisionId()
    {
      // An id already set is kept, and an item with no contents gets none.
      if (revisionId == null && contents.Count > 0)
      {
        // The first child's revision id is the candidate; if it is null, nothing is set.
        string contentsRevisionId = contents[0].RevisionId;
        if (contentsRevisionId != null)
        {
          // Comparison starts at the second child, since the first gave the candidate.
          for (int i = 1, j = contents.Count;  i < j; i++)
          {
            // Any child whose revision id differs from the candidate means the contents do not
            // share one id.
            if (contents[i].RevisionId != contentsRevisionId)
            {
              // Clearing the candidate leaves the item's revision id unset.
              contentsRevisionId = null;
              // Setting i to j ends the loop at the first mismatch.
              i = j;
            }
          }
          // The id is taken only when every child has the same non-null revision id; for example
          // "r5", "r5" gives "r5", while "r5", "r6" gives none.
          if (contentsRevisionId != null)
          {
            // Once set, this id is not recomputed on later calls.
            revisionId = contentsRevisionId;
          }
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

      // The revision id must be worked out before the attributes are written, so that revId can be
      // included in them.
      UpdateRevisionId();
      // The revId entry is added only once; later calls see it and skip the insert, so the
      // attribute is never repeated.
      if (revisionId != null && attributes["revId"] == null)
        attributes.Insert(0, new HnAttribute("revId", revisionId, HnAttributeUsageTypes.Optional));

      // Build the text formatted elements.
      StringBuilder selfString = new StringBuilder();

      // Open the element tag.
      selfString.Append(indent).Append("<").Append(FullQualifiedTagName);

      // Add its attributes, if any.
      selfString.Append(attributes.ToHnXml()).Append(">");

      // Add bullet.
      selfString.Append(bullet.ToHnXml());

      // Add the contents.
      selfString.Append(contents.ToHnXml());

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

    ///-------------------------------------------------------------------------
    /// <value>
    /// Gets or sets collection of child elements in the list  item element.
    /// </value>
    ///-------------------------------------------------------------------------
    public HnNode[] Children
    {
      // The bullet is always in slot 0 and the contents follow from slot 1, which is the layout
      // the setter expects.
      get
      { 
        // The contents array comes from the collection; the returned array is a new one.
        HnNode[] contentsNodes = contents.AllNodes;
        // One slot more than the number of contents, for the bullet.
        HnNode[] allNodes = new HnNode[contentsNodes.Length + 1];
        // Slot 0 holds the bullet, even when the item has no contents.
        allNodes[0] = bullet;
        // The contents start at slot 1, after the bullet.
        contentsNodes.CopyTo(allNodes, 1);
        // An item with no contents returns an array of length 1 holding only the bullet.
        return (allNodes);
      }
      // The array must have the bullet at slot 0, as the getter gives it.
      set
      {
        // Slot 0 is cast to a bullet; an empty array or another type there makes this line throw.
        bullet = (HnListItemBulletElement) value[0];
        // Clearing first makes the contents a full replacement.
        contents.Clear();
        // Every slot from 1 onward becomes contents, in order.
        for (int i = 1, j = value.Length; i < j;  i++) contents.Add(value[i]);
      }
    }

    ///-------------------------------------------------------------------------
    /// <summary>
    /// Removes the specified node from the collection.
    /// </summary>
    /// <param name="childNode">
    /// Node to be removed.
    /// </param>
    ///-----------------------------------------------------------------------
    public void RemoveChild(HnNode childNode)
    {
      // A bullet is never removed outright: it is replaced with an empty one, so the item always
      // has a bullet.
      if (childNode is HnListItemBulletElement)
        bullet = new HnListItemBulletElement();
      else
        contents.Remove(childNode);
    }
  } // HnListItemElement
} // DalleMex.Conversion.Hypertext.Parser
