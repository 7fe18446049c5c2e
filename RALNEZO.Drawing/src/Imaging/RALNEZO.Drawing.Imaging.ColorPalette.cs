using System;
using System.Drawing;
using System.Runtime.Serialization;
using RALNEZO.Wrapper;

namespace RALNEZO.Drawing.Imaging
{
	/// <summary>
	/// Class ColorPalette encapsulates a palette for indexed images. 
	/// </summary>
	/// <remarks>
	/// A palette is a array of <see cref="System.Drawing.Color">Colors</see> that specifies the colors used by an indexed image. 
	/// An indexed image contains an index for each pixel, not a full-color specification. When the image is displayed on 
	/// the screen, the software determines what color to assign to each pixel index by using a table that relates the pixel 
	/// indexes to colors. This table is called a palette. <p>
	/// Class ColorPalette can also contain an array of Color that is not a palette. It can be used to store a array of 
	/// colors that can be used in another methods.
	/// </remarks>
	[ Serializable ]
	public class ColorPalette : IDisposable, ICloneable, ISerializable
	{
		/// <summary>
		/// Native palette handle owned by this instance; zero means no palette has been created
		/// yet.
		/// </summary>
		private IntPtr m_hPalette = IntPtr.Zero;
		private int m_flags = 0;

		// Constructor standard
		public ColorPalette() 
		{
		}

		//#region IDisposable interface methods

		public void Dispose()
		{
			// CleanUp zeroes the handle after deleting it, so calling Dispose twice deletes the
			// handle only once.
			CleanUp();
			GC.SuppressFinalize(this); 
		}

		/// <summary>
		/// The finalizer runs only if Dispose was not called, since Dispose suppresses
		/// finalization.
		/// </summary>
		~ColorPalette()
		{
			CleanUp();
		}

		private unsafe void CleanUp()
		{
			if (m_hPalette != IntPtr.Zero)
			{
				Win32.DeleteObject(m_hPalette);
				m_hPalette = IntPtr.Zero;
			}
		}

		//#endregion /* IDisposable interface methods */

		//#region ICloneable interface methods

		public virtual object Clone()
		{
			ColorPalette palette = null;

			// A palette with a handle is cloned by reading its colours and building a new native
			// palette, so the clone owns its own handle and disposing one leaves the other usable.
			if (m_hPalette != IntPtr.Zero)
			{
				palette = ColorPalette.FromHpalette(m_hPalette);
				palette.m_flags = m_flags;
			}
			else
			{
				// With no handle the clone also has none, and reading Entries on it throws just as
				// it does on the source.
				palette = new ColorPalette();
				palette.m_flags = m_flags;
				palette.m_hPalette = IntPtr.Zero;
			}

			return palette;
		}

		//#endregion /* ICloneable interface methods */

		//#region Static methods

		/// <summary>
		/// Creates a ColorPalette object from a HPALETTE.
		/// </summary>
		/// <param name="hpalette"> Handle to palette used to create the ColorPalette. </param>
		/// <returns> A <see cref="RALNEZO.Drawing.Imaging.ColorPalette">ColorPalette</see> instance that copy the palette.
		/// You need to call Dispose method to clean memory used for this palette </returns>
		public static ColorPalette FromHpalette(IntPtr hpalette)
		{
			//Create a new instance of palette
			ColorPalette pal = new ColorPalette();

			//Retrieve the colors of palette
			Color[] color = GetPaletteColors(hpalette);

			//Now, create the color palette
			pal.m_hPalette = CreatePalette(color);

			return pal;
		}

		/// <summary>
		/// Always reads 256 entries and returns 256 colours, whatever size the native palette has.
		/// </summary>
		private static unsafe Color[] GetPaletteColors(IntPtr hPalette)
		{
			//Verify palette
			if (hPalette == IntPtr.Zero)
			{
				// A zero handle is rejected here, before the native call is made.
				throw new RALNEZO.Drawing.Exception(Exception.CodeConstants.PALETTE_NOT_VALID);
			}

			//Define array
			Color[] color = new Color[256];
			// The buffer is cleared first, so slots the native call does not fill come back as
			// black.
			Win32.RGBQUAD[] rgbQuad = new Win32.RGBQUAD[256];

			//Zero palette array
			for (int x = 0; x < 256; x++)
			{
				rgbQuad[x].rgbRed = 0;
				rgbQuad[x].rgbGreen = 0;
				rgbQuad[x].rgbBlue = 0;
				rgbQuad[x].rgbReserved = 0;
			}

			//Retrieve colors from palette
			int r = Ltkrn.L_GetPaletteEntries(hPalette,0,256,ref rgbQuad[0]);
			// A zero result from the native call is treated as failure.
			if (r != 0)
			{
				for (int i = 0; i < 256; i++)
				{
					// The reserved byte is ignored, so every returned colour is fully opaque.
					color[i] = Color.FromArgb(rgbQuad[i].rgbRed,rgbQuad[i].rgbGreen,rgbQuad[i].rgbBlue);
				}
			}
			else
			{
				//Throw exeception for cannot retrive palette
				throw new RALNEZO.Drawing.Exception(Exception.CodeConstants.NONSPECIFIC_ERROR);
			}

			return color;
		}

		/// <summary>
		/// An empty array makes rgbQuad[0] out of range, so at least one colour is required.
		/// </summary>
		private static unsafe IntPtr CreatePalette(Color[] color)
		{
			//Retrieve length of color's array
			int len = color.Length;

			//Create array of palette
			Win32.RGBQUAD[] rgbQuad = new Win32.RGBQUAD[len];

			//Now, create a array of RGBQUAD for pass to	L_CreatePalette function
			for (int i = 0; i < len; i++)
			{
				rgbQuad[i].rgbRed = color[i].R;
				rgbQuad[i].rgbGreen = color[i].G;
				rgbQuad[i].rgbBlue = color[i].B;
				// Only R, G and B are passed on; alpha in the source colours is lost.
				rgbQuad[i].rgbReserved = 0;
			}

			//Create palette
			IntPtr hPalette = Ltkrn.L_CreatePalette(ref rgbQuad[0],rgbQuad.Length);
			if (hPalette == IntPtr.Zero)
			{
				throw new RALNEZO.Drawing.Exception(Exception.CodeConstants.NONSPECIFIC_ERROR);
			}

			//Return the reference
			return hPalette;
		}

		//#endregion /* Static methods */

		//#region Properties

		public unsafe Color[] Entries
		{
			// Each read makes a new array from the native palette, so editing the result does not
			// change the palette until it is assigned back.
			get 
			{
				//Verify palette
				if (m_hPalette == IntPtr.Zero)
				{
					throw new RALNEZO.Drawing.Exception(Exception.CodeConstants.PALETTE_NOT_VALID);
				}

				//Retrieves colors from palette
				Color[] color = GetPaletteColors(m_hPalette);

				//Return the array of colors
				return color;
			}
			// The old handle is deleted before the new palette is built; if CreatePalette throws,
			// the object is left with no palette.
			set 
			{
				//Free palette used
				if (m_hPalette != IntPtr.Zero)
				{
					Win32.DeleteObject(m_hPalette);
					m_hPalette = IntPtr.Zero;
				}

				//Create palette
				m_hPalette = CreatePalette(value);
			}
		}

		public int Flags
		{
			get { return m_flags; }
			set { m_flags = value; }
		}

		//#endregion /* Properties */

		//#region Methods

		public IntPtr GetHpalette()
		{
			// The handle stays owned by this instance; a caller must not delete it, and it is
			// invalid after Dispose.
			return m_hPalette;
		}

		//#endregion /* Methods */

		//#region Friend Methods

		internal static Win32.RGBQUAD[] GetRGB(ColorPalette palette)
		{
			// A null palette gives an empty array rather than an exception.
			if (palette != null)
			{
				// Entries throws when the palette has no handle, so a palette with no colours set
				// fails here.
				Color[] colors = palette.Entries;
				int len = colors.Length;

				//If no colors
				if (len < 1)
				{
					return new Win32.RGBQUAD[0];
				}

				//Create space
				Win32.RGBQUAD[] rgbQuads = new Win32.RGBQUAD[len];

				//Now copy colors from one array to other
				for (int x = 0; x < len; x++)
				{
					rgbQuads[x].rgbRed = colors[x].R;
					rgbQuads[x].rgbGreen = colors[x].G;
					rgbQuads[x].rgbBlue = colors[x].B;
					rgbQuads[x].rgbReserved = 0;
				}

				//Return array
				return rgbQuads;
			}
			else
			{
				return new Win32.RGBQUAD[0];
			}
		}

		//#endregion /* Friend Methods */

		//#region ISerializable Interface Methods

		//Not implemented
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{}

		//#endregion /* ISerializable Interface Methods */

	}
}
