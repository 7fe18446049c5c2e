using System.Collections.Specialized;
using System.Threading;
using DalleMex.Common.Transformation;

namespace DalleMex.Conversion
{
	/// <summary>
	/// Start parameter of HNTask.Process. The task reports a failure that stops its parent through
	/// ProcessFailed and FailureMessage, and sets the handle, when one is given, once it has ended.
	/// </summary>
	public class HNTaskThreadStartInfo
	{
		public HNRequest Request;
		public HNConversionQueueInfo QueueInfo;
		public NameValueCollection ParentProperties;
		public bool ProcessFailed = false;
		public string FailureMessage;
		public AutoResetEvent TaskProcessWaitHandle;

		public HNTaskThreadStartInfo(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection parentProperties)
			: this(request, queueInfo, parentProperties, null)
		{
		}

		public HNTaskThreadStartInfo(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection parentProperties, AutoResetEvent taskProcessWaitHandle)
		{
			Request = request;
			QueueInfo = queueInfo;
			ParentProperties = parentProperties;
			TaskProcessWaitHandle = taskProcessWaitHandle;
		}
	}
}
