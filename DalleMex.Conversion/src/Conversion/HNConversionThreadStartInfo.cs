using System.Threading;

namespace DalleMex.Conversion
{
	/// <summary>
	/// Start parameter of HNConversion.Convert: the request folder in, the status and the queue's
	/// inner XML out. The handle is set once the conversion has ended.
	/// </summary>
	public class HNConversionThreadStartInfo
	{
		public string RequestFolderPath;
		public HNProcessStatus ProcessStatus = HNProcessStatus.None;
		public AutoResetEvent ConversionProcessWaitHandle;
		public string InnerXml;

		public HNConversionThreadStartInfo(string requestFolderPath)
		{
			RequestFolderPath = requestFolderPath;
		}
	}
}
