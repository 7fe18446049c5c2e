namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Summary description for HnTableCellContents.
	/// </summary>
	public class HnTableCellContents : HnBlockContents
	{
		public HnTableCellContents() : base()
		{
		}
	}
}
