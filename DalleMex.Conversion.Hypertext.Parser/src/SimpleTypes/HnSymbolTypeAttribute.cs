/*
 * Maps each HnSymbolTypes value to its XML name by using the enum's integer value as an index into
 * a parallel array.
 */
namespace DalleMex.Conversion.Hypertext.Parser.SimpleTypes
{
	/// <summary>
	/// HnSymbolTypeAttribute.
	/// </summary>	

	public class HnSymbolTypeAttribute
	{
		private static string[] names = {"br", "softBr", "tab", "noBreakHyphen", "softHyphen", "separator", "continuationSeparator", "undefined"};

		public static string GetName(HnSymbolTypes hnSymbolType)
		{
    		// For example, Tab has the value 2 and gives "tab".
    		return names[(int)hnSymbolType];
		}
	}
}
