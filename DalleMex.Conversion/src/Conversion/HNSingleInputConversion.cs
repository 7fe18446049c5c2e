using DalleMex.Common.Transformation;
using DalleMex.Common.Configuration.Conversions;

namespace DalleMex.Conversion
{
	/// <summary>
	/// Conversion whose request file is an HNSingleInputXml. Its input file, output file and
	/// calling URL are handed to the tasks as {request.GlobalMetaData.InputFile},
	/// {request.GlobalMetaData.OutputFile} and {request.GlobalMetaData.OriginalUrl}.
	/// </summary>
	public class HNSingleInputConversion : HNConversion
	{
		public HNSingleInputConversion(CfgConversion cfgConversion, HNQueue queue)
			: base(cfgConversion, queue)
		{
		}

		protected override void processTasks(HNRequest request, HNConversionThreadStartInfo startInfo)
		{
			HNSingleInputXml singleInputXml = HNSingleInputXml.Deserialize(request.FilePath);
			request.GlobalMetaData.Set("OriginalUrl", HNRequest.FormatText(singleInputXml.OriginalUrl));
			request.GlobalMetaData.Set("InputFile", HNRequest.FormatText(singleInputXml.InputFile));
			request.GlobalMetaData.Set("OutputFile", HNRequest.FormatText(singleInputXml.OutputFile));
			base.processTasks(request, startInfo);
		}
	}
}
