using System;

namespace RALNEZO.Drawing.Imaging
{
	/// <summary>
	/// Defines the pixel format enumeration for bitmap data.
	/// </summary>
	[ Flags ]
	public enum PixelFormat
	{
		/// <summary>
		/// Category bits sit at 0x10000 and above; the lower 16 bits carry the bit depth in the
		/// high byte and a format index in the low byte.
		/// </summary>
		Indexed = 0x00010000,
		GDI     = 0x00020000,
		Alpha   = 0x00040000,
		PAlpha  = 0x00080000,
		Extended= 0x00100000,
		Canonical=0x00200000,

		/// <summary>
		/// Undefined and DontCare have the same value and cannot be told apart.
		/// </summary>
		Undefined = 0x400000,
		DontCare  = 0x400000,

		/// <summary>
		/// Pixel data contains a single black and white.
		/// </summary>
		Format1bppIndexed		= (Indexed | GDI | 0x0101),
		/// <summary>
		/// Pixel data contains a single gray scale.
		/// </summary>
		Format2bppIndexed		= (Indexed | GDI | 0x0202),
		/// <summary>
		/// Pixel data contains a single color hypermap supporting up to "8" colors.
		/// </summary>
		Format3bppIndexed		= (Indexed | GDI | 0x0303),
		/// <summary>
		/// Pixel data contains a single color hypermap supporting up to "16" colors.
		/// </summary>
		Format4bppIndexed		= (Indexed | GDI | 0x0404),
		/// <summary>
		/// Pixel data contains a single color hypermap supporting up to "32" colors.
		/// </summary>
		Format5bppIndexed		= (Indexed | GDI | 0x0505),
		/// <summary>
		/// Pixel data contains a single color hypermap supporting up to "64" colors.
		/// </summary>
		Format6bppIndexed		= (Indexed | GDI | 0x0606),
		/// <summary>
		/// Pixel data contains a single color hypermap supporting up to "128" colors.
		/// </summary>
		Format7bppIndexed		= (Indexed | GDI | 0x0707),
		/// <summary>
		/// Pixel data contains a single color hypermap supporting up to "256" colors.
		/// </summary>
		Format8bppIndexed		= (Indexed | GDI | 0x0808),
		/// <summary>
		/// 0x0C09 puts 12 bits per pixel (0x0C) in the high byte and format index 9 in the low
		/// byte.
		/// </summary>
		Format12bppGrayScale	= (Extended | 0x0C09),
		Format16bppGrayScale	= (Extended | 0x100A),
		/// <summary>
		/// Pixel data contains a single color hypermap containing alpha.
		/// </summary>
		Format16bppArgb1555		= (GDI | Alpha | 0x100B),
		/// <summary>
		/// Pixel data contains a triple color RGB unsigned format.
		/// </summary>
		Format24bppRgb			= (GDI | 0x180C),
		/// <summary>
		/// Pixel data contains a triple color BGR unsigned format.
		/// </summary>
		Format24bppBgr			= (GDI | 0x180D),
		/// <summary>
		/// Pixel data contains a triple color ARGB unsigned format with alpha.
		/// </summary>
		Format32bppArgb			= (GDI | Alpha | Canonical | 0x200E),
		/// <summary>
		/// Extended formats leave out the GDI bit, so they can be told apart from the GDI formats
		/// by that bit.
		/// </summary>
		Format48bppRgb			= (Extended | 0x300F),
		Format64bppArgb			= (Alpha | Extended | Canonical | 0x4010),
	}
}
