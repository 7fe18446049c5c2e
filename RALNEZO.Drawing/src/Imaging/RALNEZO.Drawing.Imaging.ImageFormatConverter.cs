using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace RALNEZO.Drawing.Imaging
{
	/// <summary>
	/// Converts a ImageFormat to int value or a int value to ImageFormat.
	/// </summary>
	public class ImageFormatConverter
	{
		/// <summary>
		/// The number is cast as it stands, with no check that it names a known format.
		/// </summary>
		public static ImageFormat Convert(int format)
		{
			return (ImageFormat) format;
		}

		public static int Convert(ImageFormat format)
		{
			return (int) format;
		}
	}
}
