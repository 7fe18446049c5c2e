using System;
using System.Runtime.Serialization;
using System.Drawing;
using System.Drawing.Drawing2D;
using RI = RALNEZO.RasterImaging;

namespace RALNEZO.Drawing.Drawing2D
{
	#region Region Enums

	/// <summary>
	/// Defines the <see cref="RALNEZO.RasterImaging.RasterRegion.Combine(RALNEZO.Drawing.Drawing2D.RegionCombineMode,System.Drawing.Rectangle)">RasterRegion Combine mode constants</see>.
	/// </summary>
	public enum RegionCombineMode
	{
		/// <summary>Specifies that the union of two regions is downloaded as the new RasterRegion.</summary>
		And,
		/// <summary>Specifies that one regions overwrite by other</summary>
		Set,
		/// <summary>Specifies that a bitmap clears the sections it overlaps.</summary>
		AndNotBitmap,
		/// <summary>Specifies that region clears the sections it overlaps.</summary>
		AndNotRegion,
		/// <summary>Specifies that the union of two regions is downloaded as the new. RasterRegion</summary>
		Or,
		/// <summary>Specifies that the union of two regions minus the intersection of the two regions is downloaded as the new RasterRegion.</summary>
		Xor,
		/// <summary>Specifies that the new region is the area covered by the first region minus the second. Pixels are inverted and the bitmap is converted to Black and White.</summary>
		SetNot
	}

	#endregion

	#region Region RegionXForm enums and structures

	/// <summary>
	/// Defines which pixel of the <see cref="RALNEZO.RasterImaging.RasterRegion">RasterRegion</see> is assumed to be the upper-left corner of the
	/// <see cref="RALNEZO.RasterImaging.RasterRegion">RasterRegion</see>.
	/// </summary>
	public enum ViewPerspective
	{
		/// <summary> Indicate that the origin is the upper-left corner. </summary>
		TopLeft = 0,
		/// <summary> Indicate that the origin is the bottom-left corner. </summary>
		BottomLeft = 2,
		/// <summary> Indicate that the origin is the upper-right corner. </summary>
		TopRight = 1,
		/// <summary> Indicate that the origin is the bottom-left corner. </summary>
		BottomLeft180 = 1,
		/// <summary> Indicate that the origin is the bottom-right corner. </summary>
		BottomRight = 3,
		/// <summary> Indicate that the origin is the upper-left corner. </summary>
		TopLeft180 = 3,
		/// <summary> Indicate that the x and y-axes are switched so that the y-axis increases to the right and the x-axis increases towards the bottom.</summary>
		RightTop = 4,
		/// <summary> Indicate that the x and y-axes are switched so that the y-axis increases to the right and the x-axis increases towards the bottom.</summary>
		TopLeft90 = 4,
		/// <summary> Indicate that the x and y-axes are switched so that the y-axis increases towards the bottom and the x-axis increases to the left.</summary>
		LeftBottom = 8,
		/// <summary> Indicate that the x and y-axes are switched so that the y-axis increases towards the bottom and the x-axis increases to the left.</summary>
		TopLeft270 = 8,
		/// <summary> Indicate that the x and y-axes are switched so that the y-axis increases to the left and the x-axis increases towards the top.</summary>
		LeftTop = 5,
		/// <summary> Indicate that the x and y-axes are switched so that the y-axis increases to the left and the x-axis increases towards the top.</summary>
		BottomLeft90 = 5,
		/// <summary> Indicate that the x and y-axes are switched so that the y-axisincreases toward the top and the x-axis increases to the right.</summary>
		RightBottom = 7,
		/// <summary> Indicate that the x and y-axes are switched so that the y-axisincreases toward the top and the x-axis increases to the right.</summary>
		BottomLeft270 = 7
	}

	/// <summary>
	/// Represents a series of transformation that maps from one coordinate space to another coordinate space.
	/// </summary>
	/// <remarks>
	/// This structure RegionXForm is used by the <see cref="RALNEZO.RasterImaging.RasterRegion">RasterRegion</see> class.
	/// </remarks>
	[ Serializable ]
	public class RegionXForm : ISerializable
	{
		/// <summary>
		/// Region reference for perspective
		/// </summary>
		public ViewPerspective ViewPerspective;
		/// <summary>
		/// Destination numerator of rectangle used by View()
		/// </summary>
		public int XScalarNumerator;
		/// <summary>
		/// Destination denominator of rectangle used by View()
		/// </summary>
		public int XScalarDenominator;
		/// <summary> 
		/// Desination numerator of Y axis
		/// </summary>
		public int YScalarNumerator;
		/// <summary> 
		/// Desination denominator of Y axis
		/// </summary>
		public int YScalarDenominator;
		/// <summary> 
		/// X offset from top left corner used by View()
		/// </summary>
		public int XOffset;
		/// <summary> 
		/// Y offset from top left corner used by View()
		/// </summary>
		public int YOffset;

		/// <summary>
		/// Create a default structure based on a ViewPerspective
		/// </summary>
		/// <param name="viewPerspective">View perspective.</param> 
		/// <returns>The structure RegionXForm.</returns>
		public static RegionXForm Default(ViewPerspective viewPerspective)
		{
			return new RegionXForm(viewPerspective);
		}

		/// <summary>
		///Constructor
		/// </summary>
		/// <param name="viewPerspective">View perspective.</param> 
		public RegionXForm(ViewPerspective viewPerspective)
		{
			SetDefault(viewPerspective);
		}

		/// <summary>
		/// ISerializable Member
		/// </summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo to populated with data. </param>
		/// <param name="context">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{}

		//#region Private methodes

		private void SetDefault(ViewPerspective viewPerspective)
		{
			// Scale factors start at 1/1 and offsets at 0, so a default transform only sets the
			// perspective and keeps size and position.
			ViewPerspective = viewPerspective;
			XScalarNumerator = 1;
			// Both denominators start at 1, so a default transform never divides by zero.
			XScalarDenominator = 1;
			YScalarNumerator = 1;
			YScalarDenominator = 1;
			XOffset = 0;
			YOffset = 0;
		}

		//#endregion /* Private methodes */

	}
}
#endregion
