namespace ICSharpCode.SharpZipLib.Zip
{
	using System;
  using System.Runtime.Serialization;

	/// <summary>
	/// Represents exception conditions specific to Zip archive handling
	/// </summary>
  [Serializable]
	public class ZipException : SharpZipBaseException
	{
    /// <summary>
    /// Initialise a new instance of ZipException.
    /// </summary>
    /// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/> data for this exception.</param>
    /// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
    protected ZipException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    } // Constructor

		/// <summary>
		/// Initialise a new instance of ZipException
		/// </summary>
		public ZipException() : base()
		{
		}

		/// <summary>
		/// Initialise a new instance of ZipException with its message string
		/// </summary>
		/// <param name="message">A <see cref="string"/> that describes the error.</param>
		public ZipException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initialise a new instance of ZipException
		/// </summary>
		/// <param name="message">A <see cref="string"/> that describes the error.</param>
		/// <param name="exception">A <see cref="Exception"/> that describes the error.</param>
		public ZipException(string message, Exception exception) : base(message, exception)
		{
		}
	}
}
