using System;
using System.Runtime.Serialization;
using RALNEZO.Wrapper;
using RI = RALNEZO.RasterImaging;

namespace RALNEZO.Drawing
{
	/// <summary>
	/// Provides the data of an image change event.
	/// </summary>
	/// <remarks>
	/// The nested enumeration provides a specific identification of the change that occurred.
	/// </remarks>

	[ Serializable ]
	public class ImageChangeEventArgs : EventArgs, ISerializable
	{
		// Constants to indicate the type of change made.
		/// <summary>
		/// Specifies the type of change made.
		/// </summary>
		public enum ChangeFlagsConstants
		{
			/// <summary>
			/// Single flags are powers of two so they can be combined; Size, Color and All are such
			/// combinations.
			/// </summary>
			None = 0,
			Dimension = 1,
			Data = 2,
			Palette = 4,
			Background = 8,
			Zoom = 16,
			BitmapDataPathDone = 32,
			AnimationPalette = 64,
			List = 128,
			/// <summary>
			/// Size is Dimension plus Data, 1 | 2 = 3; Color is Data plus Palette, 2 | 4 = 6; All
			/// is the four lowest flags, 1 | 2 | 4 | 8 = 15.
			/// </summary>
			Size = 3,
			Color = 6,
			All = 15,
			/// <summary>
			/// All stops at Background, so Zoom and every higher flag must be tested for on their
			/// own.
			/// </summary>
			NewBitmap = 256,
			Destroy = 512,
			UpdateList = 1024
		}

		//#region Constructors & Destructor

		/// <summary>
		/// Constructor with no parameter.
		/// </summary>
		public ImageChangeEventArgs()
		{
			m_change = ChangeFlagsConstants.None;
		}

		/// <summary>
		/// Constructor to initialize the event data.
		/// </summary>
		internal ImageChangeEventArgs(ChangeFlagsConstants change, int flag1, int flag2, int flag3)
		{
			// Only library code can set the flag values, so the event data stays read-only for
			// handlers.
			m_change = change;
			m_flag1 = flag1;
			m_flag2 = flag2;
			m_flag3 = flag3;
		}

		//#endregion /* Constructors & Destructor */		
		//#region Private members

		private ChangeFlagsConstants m_change = ChangeFlagsConstants.None;
		private int m_flag1 = 0;
		private int m_flag2 = 0;
		private int m_flag3 = 0;

		//#endregion /* Private members */		

		//#region Properties

		/// <summary>
		/// Gets the <see cref="RALNEZO.Drawing.ImageChangeEventArgs.ChangeFlagsConstants"/> of image.
		/// </summary>
		public ChangeFlagsConstants Change
		{
			get { return m_change; }
		}

		/// <summary>
		/// Gets flag 1.
		/// </summary>
		public int Flag1
		{
			get { return m_flag1; }
		}

		/// <summary>
		/// Gets flag 2.
		/// </summary>
		public int Flag2
		{
			get { return m_flag2; }
		}

		/// <summary>
		/// Gets flag 3.
		/// </summary>
		public int Flag3
		{
			get { return m_flag3; }
		}

		//#endregion /* Properties */

		//#region ISerializable Implementation

		/// <summary>
		/// Retrieves the object data, returns a serialized object based on the specified information and context parameters for serialization.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{}

		//#endregion /* ISerializable Implementation */
	}
}
