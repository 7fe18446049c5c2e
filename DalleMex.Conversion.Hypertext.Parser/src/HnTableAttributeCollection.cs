using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
  ///-------------------------------------------------------------------------
  /// <summary>
  ///   Represents a collection of name-value pairs of table attributes.
  /// </summary>
  ///-------------------------------------------------------------------------
  public class HnTableAttributeCollection : HnAttributeCollection
  {
    ///-------------------------------------------------------------------------
    /// <value>
    /// Left margin space around the table, specified as
    /// either an absolute width in points ("pt") or as a percentage of
    /// the drawable width of the document ("%").
    /// </value>
    ///-------------------------------------------------------------------------
    public string MarginLeft
    {
      // The getter and setter go through the indexer by the name "marginLeft", which the
      // constructor registers; renaming one without the other makes the lookup miss.
      get { return this["marginLeft"].Value; }
      set { this["marginLeft"].Value = value; }
    }

    ///-------------------------------------------------------------------------
    /// <value>
    /// Top margin space around the table, specified as
    /// either an absolute width in points ("pt") or as a percentage of
    /// the drawable width of the document ("%").
    /// </value>
    ///-------------------------------------------------------------------------
    public string MarginTop
    {
      // Reads and writes the "marginTop" entry added in the constructor; the string is passed
      // through unchecked, so a value without "pt" or "%" is stored as given.
      get { return this["marginTop"].Value; }
      set { this["marginTop"].Value = value; }
    }

    ///-------------------------------------------------------------------------
    /// <value>
    /// Right margin space around the table, specified as
    /// either an absolute width in points ("pt") or as a percentage of
    /// the drawable width of the document ("%").
    /// </value>
    ///-------------------------------------------------------------------------
    public string MarginRight
    {
      // Reads and writes the "marginRight" entry; no unit or range check is made here.
      get { return this["marginRight"].Value; }
      set { this["marginRight"].Value = value; }
    }

    ///-------------------------------------------------------------------------
    /// <value>
    /// Bottom margin space around the table, specified as
    /// either an absolute width in points ("pt") or as a percentage of
    /// the drawable width of the document ("%").
    /// </value>
    ///-------------------------------------------------------------------------
    public string MarginBottom
    {
      // Reads and writes the "marginBottom" entry; the value is stored exactly as supplied.
      get { return this["marginBottom"].Value; }
      set { this["marginBottom"].Value = value; }
    }

    ///-------------------------------------------------------------------------
    /// <value>
    /// Width of the outside border around the whole table, specified as
    /// either an absolute width in points ("pt").
    /// </value>
    ///-------------------------------------------------------------------------
    public string Border
    {
      // The overall border is kept as its own entry, apart from the four side borders; setting it
      // leaves the side entries untouched.
      get { return this["border"].Value; }
      set { this["border"].Value = value; }
    }

    ///-------------------------------------------------------------------------
    /// <value>
    /// Width of the left border of the table, specified as
    /// either an absolute width in points ("pt").
    /// </value>
    ///-------------------------------------------------------------------------
    public string BorderLeft
    {
      // Reads and writes "borderLeft"; it is independent of the "border" entry in this collection.
      get { return this["borderLeft"].Value; }
      set { this["borderLeft"].Value = value; }
    }

    ///-------------------------------------------------------------------------
    /// <value>
    /// Width of the top border of the table, specified as
    /// either an absolute width in points ("pt").
    /// </value>
    ///-------------------------------------------------------------------------
    public string BorderTop
    {
      // Reads and writes "borderTop"; nothing here merges it with the overall border.
      get { return this["borderTop"].Value; }
      set { this["borderTop"].Value = value; }
    }

    ///-------------------------------------------------------------------------
    /// <value>
    /// Width of the right border of the table, specified as
    /// either an absolute width in points ("pt").
    /// </value>
    ///-------------------------------------------------------------------------
    public string BorderRight
    {
      // Reads and writes "borderRight"; the text is passed through without checking its unit.
      get { return this["borderRight"].Value; }
      set { this["borderRight"].Value = value; }
    }

    ///-------------------------------------------------------------------------
    /// <value>
    /// Width of the bottom border of the table, specified as
    /// either an absolute width in points ("pt").
    /// </value>
    ///-------------------------------------------------------------------------
    public string BorderBottom
    {
      // Reads and writes "borderBottom"; the text is passed through without checking its unit.
      get { return this["borderBottom"].Value; }
      set { this["borderBottom"].Value = value; }
    }

    ///-------------------------------------------------------------------------
    /// <value>
    /// Width of the table, specified as
    /// either an absolute width in points ("pt") or as a percentage of
    /// the drawable width of the document ("%").
    /// </value>
    ///-------------------------------------------------------------------------
    public string Width
    {
      // Reads and writes "width"; points and percentage forms share one string, so callers must
      // tell them apart by suffix.
      get { return this["width"].Value; }
      set { this["width"].Value = value; }
    }

    ///-------------------------------------------------------------------------
    /// <value>
    /// Spacing between cells in the same column, specified as absolute
    /// size either in points ("pt").
    /// </value>
    ///-------------------------------------------------------------------------
    public string CellSpacing
    {
      // Reads and writes "cellSpacing"; stored verbatim.
      get { return this["cellSpacing"].Value; }
      set { this["cellSpacing"].Value = value; }
    }

    ///-------------------------------------------------------------------------
    /// <value>
    /// Alignment of the text contained in the table cells. Valid values
    /// are "LEFT", "RIGHT", "CENTER" and "JUSTIFY".
    /// </value>
    ///-------------------------------------------------------------------------
    public string Align
    {
      // Reads and writes "align"; the listed values are not enforced by this setter.
      get { return this["align"].Value; }
      set { this["align"].Value = value; }
    }

    ///-------------------------------------------------------------------------
    /// <value>
    /// Background color of the table, specified as a rgb triplet value 
    /// ("(R,G,B)" i.e. "(255,0,0") or a basic color name ("RED").
    /// </value>
    ///-------------------------------------------------------------------------
    public string BackgroundColor
    {
      // Reads and writes "backgroundColor"; both the triplet and the name forms are kept as plain
      // text.
      get { return this["backgroundColor"].Value; }
      set { this["backgroundColor"].Value = value; }
    }


    ///-------------------------------------------------------------------------
    /// <summary>
    ///   Initializes a new instance of the <c>HnTableAttributeCollection</c> class.
    /// </summary>
    ///-------------------------------------------------------------------------
    public HnTableAttributeCollection()
    {
      // Create the collection of attributes.
      Add(new HnAttribute("marginLeft"));
      // Each attribute the properties above look up must be added here, since the indexer only
      // finds registered names.
      Add(new HnAttribute("marginTop")); 
      Add(new HnAttribute("marginRight"));
      Add(new HnAttribute("marginBottom")); 
      // The overall border entry is registered before the per-side entries; the order of Add calls
      // sets the order the entries are held in.
      Add(new HnAttribute("border"));
      Add(new HnAttribute("borderLeft"));
      Add(new HnAttribute("borderTop"));
      Add(new HnAttribute("borderRight"));
      Add(new HnAttribute("borderBottom"));
      // Width comes after the margin and border entries in the registration order.
      Add(new HnAttribute("width"));
      Add(new HnAttribute("cellSpacing"));
      Add(new HnAttribute("align"));
      Add(new HnAttribute("backgroundColor"));
    }
  } // HnTableAttributeCollection
} // DalleMex.Conversion.Hypertext.Parser
