namespace DalleMex.Conversion
{
	/// <summary>
	/// State of a conversion run. The conversions name the same states differently, so the names
	/// that mean one state share one value: a finished conversion reads as Success.
	/// </summary>
	public enum HNProcessStatus
	{
		None = 0,
		InProgress = 1, Running = 1, InProcess = 1, Processing = 1,
		Success = 2, Completed = 2, Succeeded = 2, Finished = 2,
		Failed = 3, Error = 3,
		TimedOut = 4, Aborted = 4, Canceled = 4
	}
}
