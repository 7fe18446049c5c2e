namespace RALNEZO.Drawing.Imaging
{
	/// <summary>
	/// Defines the compression types available.
	/// </summary>
	public enum Compression
	{
		/// <summary>
		/// No compression
		/// </summary>
		None = 0,
		/// <summary>
		/// Run Length Encoding
		/// </summary>
		Rle = 1,
		/// <summary>
		/// Super compression
		/// </summary>
		Super = 2
	}
}
