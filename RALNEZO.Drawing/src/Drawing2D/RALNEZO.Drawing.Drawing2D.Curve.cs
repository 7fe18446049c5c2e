using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using RALNEZO.Collections;
using RALNEZO.Wrapper;

namespace RALNEZO.Drawing.Drawing2D
{
	/// <summary>
	/// Class Curve: describes the basic elements of curves: a set of control points, a tension, a fillmode,
	///	and the close mode. 
	/// </summary>
	public partial class Curve : ICloneable, ISerializable
	{
		//#region enums

		// Indicates whether the curve is Standard or Bezier
		public enum TypeConstants
		{
			/// <summary>
			/// The values match the native nType field, which FromWrapperCurve reads as 0 for
			/// Bezier and anything else for Standard.
			/// </summary>
			Bezier = 0,
			Standard = 1
		}

		// Indicates whether the curve is open or closed 
		public enum CloseConstants
		{
			NoClose = 0,
			Close = 1,
			/// <summary>
			/// PartialClose is a third close state, so the close mode is not simply true or false.
			/// </summary>
			PartialClose = 2
		}

		//#endregion /* Enums */

		// Indicates whether the curve is Standard or Bezier
		private TypeConstants m_type = TypeConstants.Standard;

		// The array of points of curve
		private Point[] m_points = null;

		// Sets or returns the fillmode to use when drawing a curve.
		private FillMode m_fillMode = FillMode.Winding;

		// Returns or sets a value specifying the bending or stiffness of the curve.
		private double m_tension = 0;

		// Indicates whether the curve is closed 
		private CloseConstants m_close = CloseConstants.NoClose;

		//#region Constructors & Destructor

		public Curve()
		{}

		//#endregion /* Constructors & Destructor */

		//#region ICloneable interface functions

		public virtual object Clone()
		{
			// The clone shares the point array with the source, so changing an element in one
			// shows in the other.
			Curve clone = new Curve();

			clone.m_type = m_type;
			clone.m_points = m_points;
			clone.m_fillMode = m_fillMode;
			clone.m_tension = m_tension;
			clone.m_close = m_close;

			return clone;
		}

		//#endregion /* ICloneable interface functions */

		//#region ISerializable Interface Methods

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{}

		//#endregion /* ISerializable Interface Methods */

		//#region Properties

		/// <summary>
		/// Gets the <see cref="RALNEZO.Drawing.Drawing2D.Curve.TypeConstants">TypeConstants</see> of curve.
		/// </summary>
		/// <seealso cref="RALNEZO.Drawing.Drawing2D.Curve.TypeConstants" />
		public TypeConstants Type
		{ 
			get{ return m_type; } 
			set{ m_type = value;}
		}

		/// <summary>
		/// Retrieves a collection of curve control points.
		/// </summary>
		/// <value>Array of System.Drawing.Point.</value>
		public Point[] Points
		{ 
			get{ return m_points;} 
			set{ m_points = value;}
		}

		/// <summary>
		/// Gets the <see cref="System.Drawing.Drawing2D.FillMode" /> constant representing the filling method used when rendering
		///	closed curve.  
		/// </summary>
		public FillMode FillMode
		{ 
			get{ return m_fillMode;} 
			set{ m_fillMode = value;}
		}

		/// <summary>
		/// Gets or sets tension of the curve.
		/// </summary>
		public double Tension
		{ 
			get{ return m_tension;} 
			set{
				   // Tension must be within 0 to 1 inclusive; anything outside throws and leaves
				   // the old value in place.
				   if (value < 0 || value > 1)
				   {
				        throw new RALNEZO.Drawing.Exception(Exception.CodeConstants.PARAMETER_INVALID);
				   }

				   m_tension = value;
			   }
		}

		/// <summary>
		/// Gets the <see cref="RALNEZO.Drawing.Drawing2D.Curve.CloseConstants">CloseConstants</see> of Curve.
		/// </summary>
		public CloseConstants Close
		{ 
			get{ return m_close;} 
			set{ m_close = value;}
		}

		//#endregion /* Properties */

		//#region Methods

		public void ToBezier()
		{
			//Create a wrapper curve
			RALNEZO.Wrapper.Ltdis.CURVE curve = new RALNEZO.Wrapper.Ltdis.CURVE(0);
		
			//Create a auxiliar variable
			IntPtr tempPoint = IntPtr.Zero;

			// The first native call passes a null buffer and only gets the point count; the second
			// fills a buffer of that size.
			try
			{
				//Copy data to a wrapper curve
				ToWrapperCurve(ref curve);

				//Makes a conversion
				int points = 0;
				// The native call returns 1 on success; any other value is passed on as the
				// exception code.
				int retVal = Ltdis.L_CurveToBezier(ref curve, ref points, IntPtr.Zero);
	
				//Verify for error
				if (retVal != 1)
				{
					//Throw exception
					throw new RALNEZO.Drawing.Exception((Exception.CodeConstants)retVal);
				}

				// With zero points nothing is allocated, so the curve ends with an empty point
				// array.
				if (points > 0)
				{
					//Allocate memory for new points
					tempPoint = new IntPtr(Win32.Alloc(points * 8));

					//If cannot allocate
					if (tempPoint == IntPtr.Zero)
					{
						//Throw exeception for cannot allocate
						throw new RALNEZO.Drawing.Exception(Exception.CodeConstants.GENERIC_ERROR);
					}

					//Make conversion
					retVal = Ltdis.L_CurveToBezier(ref curve,ref points,tempPoint);

					//Verify for error
					if (retVal != 1)
					{
						//Throw exception
						throw new RALNEZO.Drawing.Exception((Exception.CodeConstants)retVal);
					}
				}

				//Free Points
				FreeCurve(ref curve);

				//Make new points
				curve.nPointCount = points;
				// The native buffer is handed to the wrapper curve so that FreeCurve can release
				// it; the curve's earlier points were freed just above.
				curve.pPoints = tempPoint;

				//Retrieve values
				FillMode oldFillMode = m_fillMode;
				// FromWrapperCurve also overwrites the fill mode, so it is saved before and
				// restored after to keep the caller's setting.
				FromWrapperCurve(ref curve);

				//Assign values
				m_fillMode = oldFillMode;

				//Free curve
				FreeCurve(ref curve);
			}
			catch(System.Exception ex)
			{
				//Free memory used
				FreeCurve(ref curve);

				//Throw exeception
				throw ex;
			}
		}

		//#endregion /* Methods */

		//#region Internal Methods

		internal unsafe void FromWrapperCurve(ref RALNEZO.Wrapper.Ltdis.CURVE curve)
		{
			//Copy data type
			m_type = (curve.nType == 0) ? TypeConstants.Bezier : TypeConstants.Standard;

			//Allocate Points
			m_points = new Point[curve.nPointCount];

			//Retrieve points
			if (curve.nPointCount > 0)
			{
				// The buffer holds pairs of 32 bit X and Y values, 8 bytes per point, matching the
				// allocation in ToBezier.
				int* pIntPoint = (int*)(uint)(curve.pPoints.ToInt32());
				for (int x = 0; x < curve.nPointCount; x++)
				{
					m_points[x].X = *pIntPoint++;
					m_points[x].Y = *pIntPoint++;
				}
			}

			//Copy fill mode
			m_fillMode = (curve.uFillMode == 0) ? System.Drawing.Drawing2D.FillMode.Winding :
												  System.Drawing.Drawing2D.FillMode.Alternate;

			//Copy tension
			m_tension = curve.dTension;
		}

		/// <summary>
		/// The pointer is zeroed after freeing, so calling this twice, as the error path in
		/// ToBezier can do, frees the memory only once.
		/// </summary>
		internal static void FreeCurve(ref RALNEZO.Wrapper.Ltdis.CURVE curve)
		{
			//Free points
			if (curve.pPoints != IntPtr.Zero)
			{
				Win32.Free(curve.pPoints.ToInt32());
				curve.pPoints = IntPtr.Zero;
			}
		}

		//#endregion /* Internal Methods */
	}
}
