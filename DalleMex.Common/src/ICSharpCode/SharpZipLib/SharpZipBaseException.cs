namespace ICSharpCode.SharpZipLib
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// SharpZipBaseException is the base exception class for SharpZipLib.
	/// All exceptions thrown by SharpZipLib inherit from this class.
	/// </summary>
	[Serializable]
	public class SharpZipBaseException : ApplicationException
	{
		/// <summary>
		/// Initialise a new instance of SharpZipBaseException.
		/// </summary>
		/// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/> data for this exception.</param>
		/// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
		protected SharpZipBaseException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		} // Constructor

		/// <summary>
		/// Initialise a new instance of SharpZipBaseException.
		/// </summary>
		public SharpZipBaseException() : base()
		{
		} // Constructor

		/// <summary>
		/// Initialise a new instance of SharpZipBaseException with its message string.
		/// </summary>
		/// <param name="message">A <see cref="string"/> that describes the error.</param>
		public SharpZipBaseException(string message) : base(message)
		{
		} // Constructor

		/// <summary>
		/// Initialise an instance of SharpZipBaseException with its message string and inner exception.
		/// </summary>
		/// <param name="message">A <see cref="string"/> that describes the error.</param>
		/// <param name="innerException">The <see cref="Exception"/> that caused this exception.</param>
		public SharpZipBaseException(string message, Exception innerException) : base(message, innerException)
		{
		} // Constructor
	} // Class SharpZipBaseException
}
