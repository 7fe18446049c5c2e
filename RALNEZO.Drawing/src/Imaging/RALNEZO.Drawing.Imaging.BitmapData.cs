using System;
using System.Runtime.Serialization;
using RALNEZO.Wrapper;

namespace RALNEZO.Drawing.Imaging
{
	/// <summary>
	/// Represents the address of the top scan line of a RasterImage.
	/// </summary>
	[ Serializable ]
	public class BitmapData : ISerializable
	{
		/// <summary>
		/// Every field starts zeroed except the pixel format, so a new descriptor describes an
		/// empty 32 bits per pixel ARGB image with no pixel buffer.
		/// </summary>
		private int m_width = 0;
		private int m_height = 0;
		private int m_stride = 0;
		private PixelFormat m_pixelFormat = PixelFormat.Format32bppArgb;
		private IntPtr m_scan0 = IntPtr.Zero;
		private int m_reserved = 0;

		public BitmapData() 
		{}

		public int Width
		{
			get { return m_width; }
			set { m_width = value;}
		}

		public int Height
		{
			get { return m_height; }
			set { m_height = value;}
		}

		public int Stride
		{
			get { return m_stride; }
			set { m_stride = value;}
		}

		public PixelFormat PixelFormat
		{
			get { return m_pixelFormat; }
			set { m_pixelFormat = value;}
		}

		/// <summary>
		/// Scan0 is only an address; this class neither allocates nor frees the memory it points
		/// to, so whoever sets it owns that buffer.
		/// </summary>
		public IntPtr Scan0
		{
			get { return m_scan0; }
			set { m_scan0 = value;}
		}

		public int Reserved
		{
			get { return m_reserved; }
			set { m_reserved = value;}
		}

		//#endregion /* Properties */

		//#region ISerializable interface methods

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{}

		//#endregion /* ISerializable interface methods */
	}
}
