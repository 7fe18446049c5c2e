namespace DalleMex.Conversion.Pdf
{
	/// <summary>
	/// Request file of an archive PDF request (archive.xml): the calling URL and the input file, in the
	/// form of the single input request file, which HNSingleInputConversion reads.
	/// </summary>
	public class HNArchivePdfXml : HNSingleInputXml
	{
	}
}
