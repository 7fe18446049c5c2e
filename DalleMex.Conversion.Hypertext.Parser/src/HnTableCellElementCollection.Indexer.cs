/*
 * Adds a typed, read-only indexer that casts each stored item to a table cell.
 */
namespace DalleMex.Conversion.Hypertext.Parser
{
  public partial class HnTableCellElementCollection : HnBaseElementCollection
  {
    public new HnTableCellElement this[int index]
    {
      // The cast throws InvalidCastException if the stored item isn't a table cell.
      get { return (HnTableCellElement) List[index]; }
    }
  }
}
