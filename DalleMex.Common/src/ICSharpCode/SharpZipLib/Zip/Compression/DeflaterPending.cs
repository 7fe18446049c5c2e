namespace ICSharpCode.SharpZipLib.Zip.Compression
{
	/// <summary>
	/// This class stores the pending output of the Deflater.
	/// </summary>
	public class DeflaterPending : PendingBuffer
	{
		/// <summary>
		/// Output buffer of 65536 bytes, which is 64 KB.
		/// </summary>
		public DeflaterPending() : base(65536)
		{
		}
	}	
}
