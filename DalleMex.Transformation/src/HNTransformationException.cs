using System;

namespace DalleMex.Transformation
{
	/// <summary>
	/// A failed step of a transformation; the message may be a format with one argument.
	/// </summary>
	public class HNTransformationException : Exception
	{
		public HNTransformationException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public HNTransformationException(string format, string arg) : base(string.Format(format, arg))
		{
		}

		public HNTransformationException(string format, string arg, Exception innerException) : base(string.Format(format, arg), innerException)
		{
		}
	}
}
