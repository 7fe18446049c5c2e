using System;
using System.Text;
using System.Xml;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;
using System.Collections.Specialized;

namespace DalleMex.Conversion.Hypertext.Parser
{
  ///-------------------------------------------------------------------------
  /// <summary>
  /// Represents a meta info element.
  /// </summary>
  ///-------------------------------------------------------------------------
  public class HnMetaInfoElement : HnElement
  {
    ///-------------------------------------------------------------------------
    /// <value>
    /// Name of the XML element, that is "metainfo" in this case.
    /// </value>
    ///-------------------------------------------------------------------------
    public const string ElementName = "metainfo";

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
    public HnMetaInfoElementAttributes Attributes
    {
      // The attributes are always built by the constructors below; setting null makes ToHnXml
      // fail.
      get { return attributes; }
      set { attributes = value; }
    }
    protected HnMetaInfoElementAttributes attributes;

    ///-------------------------------------------------------------------------
    /// <value>
    /// List of values of the meta info.
    /// </value>
    ///-------------------------------------------------------------------------
    public StringCollection Items
    {
      // Read only as a reference, but the returned list can be changed in place.
      get { return items; }
    }
    /// <summary>
    /// Holds the values in order; ToHnXml numbers them from 1.
    /// </summary>
    protected StringCollection items = new StringCollection();


    ///-------------------------------------------------------------------------
    public HnMetaInfoElement(string name, string type, string content)
    {
      // The attributes are built from name and type; a single content string becomes the only
      // item.
      this.attributes = new HnMetaInfoElementAttributes(name, type);
      // A null content is added as an item as it stands.
      this.items.Add(content);
    }

    ///-------------------------------------------------------------------------
    public HnMetaInfoElement(string name, string type, StringCollection contents)
    {
      // The name and type go into a fresh attribute collection.
      this.attributes = new HnMetaInfoElementAttributes(name, type);
      // The items are copied one by one, so later changes to the given collection do not reach
      // this element.
      for (int i = 0, j = contents.Count; i < j;  i++) this.items.Add(contents[i]);
    }

    ///-------------------------------------------------------------------------
    /// <summary>
    ///  Initializes a new instance of the <c>HnMetaInfoElement</c> class 
    ///  with the specified DalleMex meta info element.
    /// </summary>
    /// <param name="hnElement">
    ///  The <c>HnMetaInfoElement</c> element to be copied.
    /// </param>
    ///-------------------------------------------------------------------------
    internal HnMetaInfoElement(HnMetaInfoElement hnElement) : base()
    {
      // The parameterless attribute constructor sets type to "Text", which CopyTo then overwrites
      // with the source's values.
      attributes = new HnMetaInfoElementAttributes();
      // Copies name and type into the new collection, so the copy does not share attributes with
      // the source.
      hnElement.attributes.CopyTo(attributes);
      // Items are strings copied into a new list, so copy and source can be changed independently.
      for (int i = 0, j = hnElement.items.Count; i < j;  i++) this.items.Add(hnElement.items[i]);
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
      // Deep and shallow clones are the same: the copy constructor already copies attributes and
      // items.
      return new HnMetaInfoElement(this);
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

      // Bump indent.
      string innerIndent = indent + " ";

      // Build the text formatted elements.
      StringBuilder selfString = new StringBuilder();

      // Open the element tag.
      selfString.Append(indent).Append("<").Append(FullQualifiedTagName);

      // Add its attributes, if any.
      selfString.Append(attributes.ToHnXml()).Append(">").Append(Environment.NewLine);

      // Add its items.
      for (int i = 0, j = items.Count; i < j;  i++)
      {
        // Each value is passed through HnTools.encode before being written; values are numbered
        // from 1, for example two items get seqnum 1 and 2.
        selfString.Append(innerIndent).Append("<value seqnum='").Append(i+1).Append("'>").Append(HnTools.encode(items[i])).Append("</value>").Append(Environment.NewLine);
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


    // ------------------------------------------------------------------------
    /// <summary>
    /// Meta info element specific list of attributes.
    /// </summary>
    // ------------------------------------------------------------------------
    public class HnMetaInfoElementAttributes : HnAttributeCollection
    {
      /// <value> Name of the meta info. This is a required attribute.  </value>
      public string Name
      {
        // Read only; set through the constructors or CopyTo.
        get { return this["name"].Value; }
      }

      /// <value> Type of the meta info. This is a required attribute.  </value>
      public string Type
      {
        // Defaults to "Text" when the one-argument or parameterless constructor is used.
        get { return this["type"].Value; }
      }

      // ----------------------------------------------------------------------
      /// <summary>
      /// Attribute constructor for the element.
      /// </summary>
      // ----------------------------------------------------------------------
      internal HnMetaInfoElementAttributes()
      {
        // Create the collection of attributes.
        Add(new HnAttribute("name", HnAttributeUsageTypes.Required));
        // Name starts without a value and type defaults to "Text" until CopyTo fills them.
        Add(new HnAttribute("type", "Text", HnAttributeUsageTypes.Required));
      }

      /// <summary>
      /// Only the name is given; the type defaults to "Text".
      /// </summary>
      public HnMetaInfoElementAttributes(string name)
      {
        // Create the collection of attributes.
        Add(new HnAttribute("name", name, HnAttributeUsageTypes.Required));
        // Both entries are Required, matching the other constructors.
        Add(new HnAttribute("type", "Text", HnAttributeUsageTypes.Required));
      }

      /// <summary>
      /// Both name and type are taken from the caller, with no default applied.
      /// </summary>
      public HnMetaInfoElementAttributes(string name, string type)
      {
        // Create the collection of attributes.
        Add(new HnAttribute("name", name, HnAttributeUsageTypes.Required));
        // Name is registered first and type second, the same order as in the other constructors.
        Add(new HnAttribute("type", type, HnAttributeUsageTypes.Required));
      }
    }
  } // HnMetaInfoElement
} // DalleMex.Conversion.Hypertext.Parser
