using System;
using System.Drawing.Imaging;

namespace RALNEZO.Drawing.Imaging
{
	/// <summary>
	/// Converts a PixelFormat to int value or a int value to PixelFormat.
	/// </summary>
	public class PixelFormatConverter
	{	
		//#region Static methods

		/// <summary>
		/// Gets a PixelFormat based in BitsPerPixel.
		/// </summary>
		/// <param name="bitsPerPixel">Bits per pixel for this format.</param>
		/// <returns> Return a PixelFormat. </returns>
		public static PixelFormat Convert(int bitsPerPixel)
		{
			//Call method convert
			return Convert(bitsPerPixel, 2);
		}

		/// <summary>
		/// Gets a PixelFormat based in BitsPerPixel and Order of bytes.
		/// </summary>
		/// <param name="bitsPerPixel">Bits per pixel for this format.</param>
		/// <param name="order">Byte order for this PixelFormat.</param>
		/// <returns> Return a PixelFormat. </returns>
		public static PixelFormat Convert (int bitsPerPixel, int order)
		{
			PixelFormat format;
			switch (bitsPerPixel)
			{
				case 0:
					format = PixelFormat.Undefined;
					break;
					
				case 1:
					format = PixelFormat.Format1bppIndexed;
					break;
					
				case 2:
					format = PixelFormat.Format2bppIndexed;
					break;

				case 3:
					format = PixelFormat.Format3bppIndexed;
					break;

				case 4:
					format = PixelFormat.Format4bppIndexed;
					break;
					
				case 5:
					format = PixelFormat.Format5bppIndexed;
					break;

				case 6:
					format = PixelFormat.Format6bppIndexed;
					break;

				case 7:
					format = PixelFormat.Format7bppIndexed;
					break;

				case 8:
					format = PixelFormat.Format8bppIndexed;
					break;

				case 12:
					format = PixelFormat.Format12bppGrayScale;
					break;

				case 16:
					// For 16 bits, byte order 2 gives grayscale and any other order gives ARGB
					// 1555.
					if (order == 2)
					{
						format = PixelFormat.Format16bppGrayScale;
					}
					else
					{
						format = PixelFormat.Format16bppArgb1555;
					}
					break;

				case 24:
					// For 24 bits only order 0 gives RGB; every other order gives BGR.
					if (order == 0)
					{
						format = PixelFormat.Format24bppRgb;
					}
					else
					{
						format = PixelFormat.Format24bppBgr;
					}
					break;

				case 32:
					format = PixelFormat.Format32bppArgb;
					break;

				case 48:
					format = PixelFormat.Format48bppRgb;
					break;

				case 64:
					format = PixelFormat.Format64bppArgb;
					break;

				// Depths without a case, such as 10 or 15, throw rather than falling back to a
				// default.
				default:
					throw new System.InvalidProgramException();
			}

			return format;
		}

		/// <summary>
		/// Gets BitsPerPixed associated with this PixelFormat (ignore grayscale and palette).
		/// </summary>
		/// <param name="format">PixelFormat for return BitsPerPixel value.</param>
		/// <returns> Number of bits per pixel. </returns>
		public static int Convert(PixelFormat format)
		{
			//Define return values
			int bitsPerPixel;
			bool usePalette;
			bool grayScale;
			int order;
			int flags;

			//Call method
			Convert(format,out bitsPerPixel,out usePalette,out grayScale,out order,out flags);

			//Return the valueof bitsPerPixel
			return bitsPerPixel;
		}

		/// <summary>
		/// Gets BitsPerPixed associated with this PixelFormat and others infomations.
		/// </summary>
		/// <param name="format">PixelFormat for retrun informations.</param>
		/// <param name="bitsPerPixel">Number of bits per pixels.</param>
		/// <param name="usePalette">True if use palette.</param>
		/// <param name="grayScale">True if is group scale.</param>
		/// <param name="order">Value of byte order.</param>
		/// <param name="flags">Conversion flags for this format.</param>
		public static void Convert(PixelFormat format, out int bitsPerPixel, out bool usePalette, out bool grayScale, out int order, out int flags)
		{
			//Defautl values

			bitsPerPixel = 1;
			// The out values start as a 1 bit colour format with order 0 and are then replaced for
			// the format that was given.
			usePalette = false;
			grayScale = false;
			order = 0;
			flags = 0;

			//Indetify value
			switch (format)
			{
				case PixelFormat.Format1bppIndexed:
					bitsPerPixel = 1;
					usePalette = true;
					break;

				case PixelFormat.Format2bppIndexed:
					bitsPerPixel = 2;
					usePalette = true;
					break;

				case PixelFormat.Format3bppIndexed:
					bitsPerPixel = 3;
					usePalette = true;
					break;

				case PixelFormat.Format4bppIndexed:
					bitsPerPixel = 4;
					usePalette = true;
					break;

				case PixelFormat.Format5bppIndexed:
					bitsPerPixel = 5;
					usePalette = true;
					break;

				case PixelFormat.Format6bppIndexed:
					bitsPerPixel = 6;
					usePalette = true;
					break;

				case PixelFormat.Format7bppIndexed:
					bitsPerPixel = 7;
					usePalette = true;
					break;

				case PixelFormat.Format8bppIndexed:
					bitsPerPixel = 8;
					usePalette = true;
					break;

				case PixelFormat.Undefined:
					bitsPerPixel = 0;
					break;

				case PixelFormat.Format12bppGrayScale:
					bitsPerPixel = 12;
					grayScale = true;
					break;

				case PixelFormat.Format16bppGrayScale:
					bitsPerPixel = 16;
					grayScale = true;
					break;

				case PixelFormat.Format16bppArgb1555:
					bitsPerPixel = 16;
					break;

				case PixelFormat.Format24bppRgb:
					bitsPerPixel = 24;
					break;

				case PixelFormat.Format24bppBgr:
					bitsPerPixel = 24;
					order = 1;
					break;

				case PixelFormat.Format32bppArgb:
					bitsPerPixel = 32;
					break;

				case PixelFormat.Format48bppRgb:
					bitsPerPixel = 48;
					break;

				case PixelFormat.Format64bppArgb:
					bitsPerPixel = 64;
					break;

				default:
					// Formats such as DontCare or the single flag values throw; DontCare has the
					// same value as Undefined and so maps to 0 bits.
					throw new System.InvalidProgramException();
			}

			//Set flags
			if (grayScale)
			{
				// Flags for grayscale ignore the byte order; for example Format16bppGrayScale
				// gives 128.
				flags = 128;
			}
			else
			{
				// Only Format24bppBgr sets order 1, so it is the only format that gives flag 4.
				flags = (order == 0) ? 0 : 4;
			}

			//Set palette
			if (usePalette)
			{
				// Indexed formats add 2 to the flags; for example Format8bppIndexed gives 0 | 2 =
				// 2.
				flags |= 2;
			}
		}
	
		//#endregion /* Static methods */
	}
}
