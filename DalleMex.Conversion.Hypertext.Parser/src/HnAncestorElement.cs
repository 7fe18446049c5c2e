using System;
using System.Text;
using System.Xml;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
  ///-------------------------------------------------------------------------
  /// <summary>
  /// Represents an ancestor element.
  /// </summary>
  ///-------------------------------------------------------------------------
  public class HnAncestorElement : HnElement
  {
    ///-------------------------------------------------------------------------
    /// <summary>
    /// Attributes associated with the element.
    /// </summary>
    ///-------------------------------------------------------------------------
    public class HnAncestorElementAttributes : HnAttributeCollection
    {
      ///-------------------------------------------------------------------------
      /// <value>
      /// The ancestor universal identifier.
      /// </value>
      ///-------------------------------------------------------------------------
      public string Unid
      {
        // Read only; values are set through the constructors or through Load.
        get { return this["unid"].Value; }
      }

      ///-------------------------------------------------------------------------
      /// <value>
      /// The ancestor level.
      /// </value>
      ///-------------------------------------------------------------------------
      public string Level
      {
        // Level is kept as text; the element constructor converts the numeric level with ToString.
        get { return this["level"].Value; }
      }

      ///-------------------------------------------------------------------------
      /// <value>
      /// The ancestor heading.
      /// </value>
      ///-------------------------------------------------------------------------
      public string Heading
      {
        // Read only, like Unid and Level.
        get { return this["heading"].Value; }
      }

      ///-------------------------------------------------------------------------
      /// <summary>
      /// Initializes a new instance of the <c>HnAncestorElementAttributes</c> class.
      /// </summary>
      ///-------------------------------------------------------------------------
      internal HnAncestorElementAttributes()
      {
        // Create the collection of attributes.
        Add(new HnAttribute("unid", HnAttributeUsageTypes.Required));
        // This constructor registers the three required names without values, to be filled by
        // CopyTo or Load.
        Add(new HnAttribute("level", HnAttributeUsageTypes.Required));
        // All three entries are marked Required, which governs how the collection treats them when
        // written out.
        Add(new HnAttribute("heading", HnAttributeUsageTypes.Required));
      }

      ///-------------------------------------------------------------------------
      /// <summary>
      ///  Initializes a new instance of the <c>HnAncestorElementAttributes</c> class 
      ///  with the specified ancestor id, level and heading.
      /// </summary>
      /// <param name="unid">
      /// Topic universal identifier.
      /// </param>
      /// <param name="level">
      /// Topic level.
      /// </param>
      /// <param name="heading">
      /// Topic heading.
      /// </param>
      ///-------------------------------------------------------------------------
      public HnAncestorElementAttributes(string unid, string level, string heading)
      {
        // Create the collection of attributes.
        Add(new HnAttribute("unid", unid, HnAttributeUsageTypes.Required));
        // The level arrives already converted to text; this constructor does not check it.
        Add(new HnAttribute("level", level, HnAttributeUsageTypes.Required));
        // No null check is made here; the element constructor checks its inputs before calling.
        Add(new HnAttribute("heading", heading, HnAttributeUsageTypes.Required));
      }

      ///-------------------------------------------------------------------------
      /// <summary>
      /// Loads the attributes from an XML source.
      /// </summary>
      ///-------------------------------------------------------------------------
      public override void Load(XmlAttributeCollection attributes)
      {
        // Each attribute is copied only if present in the XML, so a missing one keeps its earlier
        // value rather than being cleared.
        if (attributes["unid"] != null) this["unid"].Value = attributes["unid"].Value;
        // Heading is read before level; the order does not matter because each assignment is
        // independent.
        if (attributes["heading"] != null) this["heading"].Value = attributes["heading"].Value;
        if (attributes["level"] != null) this["level"].Value = attributes["level"].Value;
      }

    } // HnAncestorElementAttributes

    ///-------------------------------------------------------------------------
    /// <value>
    /// Name of the XML element, this is "ancestor" in this case.
    /// </value>
    ///-------------------------------------------------------------------------
    public const string ElementName = "ancestor";

    ///-------------------------------------------------------------------------
    /// <value>
    /// Name of the XML element. This is an overridden property.
    /// </value>
    ///-------------------------------------------------------------------------
    public override string TagName { get { return ElementName; } }

    ///-------------------------------------------------------------------------
    /// <value>
    /// Attributes associated with the element.
    /// </value>
    ///-------------------------------------------------------------------------
    public HnAncestorElementAttributes Attributes
    {
      // The attribute collection is built in every constructor, so it is never null unless set to
      // null through this property.
      get { return attributes; }
      set { attributes = value; }
    }
    private HnAncestorElementAttributes attributes;

    ///-------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <c>HnAncestorElement</c> 
    /// class with the specified DalleMex ancestor.
    /// </summary>
    /// <param name="ancestor">
    /// Ancestor from which element attributes are to be copied from.
    /// </param>
    ///-------------------------------------------------------------------------
    public HnAncestorElement(HnAncestor ancestor)
    {
      // A null id is rejected before any attributes are built, so a half-built element is never
      // produced.
      if (ancestor.UnId == null) throw (new ArgumentNullException("Ancestor.Unid", "Topic universal id is null."));
      // A level of zero is rejected, but with ArgumentNullException, so catch blocks must expect
      // that type for this case too.
      if (ancestor.Level == 0) throw (new ArgumentNullException("Ancestor.Level", "Topic level is zero."));
      // A null heading is rejected; an empty heading is still accepted.
      if (ancestor.Heading == null) throw (new ArgumentNullException("Ancestor.Heading", "Topic heading is null."));
      // The numeric level is written out as its decimal text, for example 3 becomes "3".
      this.attributes = new HnAncestorElementAttributes(ancestor.UnId, ancestor.Level.ToString(), ancestor.Heading);
    }

    ///-------------------------------------------------------------------------
    /// <summary>
    ///  Initializes a new instance of the <c>HnAncestorElement</c> class 
    ///  with the specified DalleMex ancestor element.
    /// </summary>
    /// <param name="hnElement">
    ///  The <c>HnAncestorElement</c> element to be copied.
    /// </param>
    ///-------------------------------------------------------------------------
    internal HnAncestorElement(HnAncestorElement hnElement)
      : base()
    {
      // The copy gets its own attribute collection, so later changes to the copy do not affect the
      // source.
      attributes = new HnAncestorElementAttributes();
      // CopyTo fills the new collection from the source's values.
      hnElement.attributes.CopyTo(attributes);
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
      // Deep and shallow clones are the same: the element has no children, only copied attributes.
      return new HnAncestorElement(this);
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
      selfString.Append(indent).Append("<").Append(FullQualifiedTagName);

      // Add its attributes, if any.
      selfString.Append(attributes.ToHnXml()).Append("/>").Append(Environment.NewLine);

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

  } // HnAncestorElement
} // DalleMex.Conversion.Hypertext.Parser
