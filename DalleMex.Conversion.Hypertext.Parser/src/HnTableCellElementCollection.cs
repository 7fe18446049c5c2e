namespace DalleMex.Conversion.Hypertext.Parser
{
  /// <summary>
  /// Summary description for HnTableCellElementCollection.
  /// </summary>
  public partial class HnTableCellElementCollection : HnBaseElementCollection
  {
    public HnTableCellElementCollection()
    {
    }

    /// <summary>
    /// Note: This may be a performance issue for large collections.
    /// </summary>
    public HnTableCellElement[] AllCells
    {
      // Builds a new array on every call, so cache the result inside loops.
      get { return (HnTableCellElement[]) InnerList.ToArray(typeof(HnTableCellElement)); }
    }

    /// <summary>
    /// Returns the index at which the cell was stored.
    /// </summary>
    public new int Add(HnTableCellElement hnElement)
    {
      return List.Add(hnElement);
    }
  }
}
