using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.Xml.Serialization;

namespace DalleMex.Common
{
	/// <summary>
	/// This class is an Int32 Class that can be serialized by Xml
	/// and supports NULL values.
	/// </summary>
	public class HNInt32
	{
		/// <summary>
		/// XmlSerializer writes this text as the element content. Null means no value, which makes
		/// parsing and formatting round-trip through the invariant culture.
		/// </summary>
		[ XmlText ]
		public string XmlValue
		{
			get
			{
				string xmlValue =null;
				if ( !this._fIsNull ) 
				{
					xmlValue = this._fValue.ToString( NumberFormatInfo.InvariantInfo );
				}
				return xmlValue;
			}
			set
			{
				if ( value != null ) 
				{
					// Text that is not a number, or that lies outside the int range, throws a
					// FormatException or OverflowException during deserialization.
					this._fValue = Convert.ToInt32( value, NumberFormatInfo.InvariantInfo );
					this._fIsNull = false;
				} 
				else 
				{
					this._fValue = 0;
					this._fIsNull = true;
				}
			}
		}

		/// <summary>
		/// When IsNull is true this returns 0, so callers must check IsNull to tell a stored zero
		/// from a missing value.
		/// </summary>
		[ XmlIgnore ]
		public int Value
		{
			get 
			{
				return( this._fValue );
			}
			set
			{
				this._fValue = value;
				this._fIsNull = false;
			}
		}

		[ XmlIgnore ]
		public bool IsNull
		{
			get
			{
				return( this._fIsNull );
			}
			set
			{
				// Setting this to null also resets the stored value to 0. Setting it to false
				// keeps whatever value is already stored.
				if ( value )
				{
					this._fValue = 0;
				}
				this._fIsNull = value;
			}
		}

		private int _fValue;

		// Null values are assumed until otherwise assigned. This feature of the structure is required by
		// any serializable value type due to the fact that HNInt32's Default constructor is called before readXml(), and
		// therefore this flag MUST be set by default.
		private bool _fIsNull = true;

		/// <summary>
		/// HNInt32 default constructor - required for any serializable object.
		/// </summary>
		public HNInt32()
		{

		}

		/// <summary>
		/// Initializes a new instance of the HNInt32 with a specified value.
		/// </summary>
		public HNInt32( int Value )
		{
			this._fValue = Value;
			this._fIsNull = false;
		}

		/// <summary>
		/// Initializes a new instance of the HNInt32 with a specified value.
		/// </summary>
		public HNInt32( SqlDataReader Reader, int Index )
		{
			// A database null leaves the instance null with the default value of 0. This
			// constructor does not reset anything.
			if ( !Reader.IsDBNull( Index ) )
			{
				this._fValue = Reader.GetInt32( Index );
				this._fIsNull = false;
			}
		}

		/// <summary>
		/// Initializes a new instance of the HNInt32 with a specified value.
		/// </summary>
		public HNInt32( string Value )
		{
			// This will initialize a (null) if the CLR value is not valid. A SQL equivalent is
			// not provided since we are implying no type safety with the CLR string.

			if ( Value != null )
			{
				try
				{
					// Invalid or out-of-range text is caught and leaves the instance null, unlike
					// the XmlValue setter, which throws.
					this._fValue = Convert.ToInt32( Value, NumberFormatInfo.InvariantInfo );
					this._fIsNull = false;
				}
				catch
				{
					// Conversion didn't take place, but dont tell the user - just leave NULL
				}
			}
		}

		/// <summary>
		/// returns a CLR formatted string representation of the current value
		/// </summary>
		public override string ToString()
		{
			// Return a CLR string representing the current value.
			if ( !this.IsNull )
				return this._fValue.ToString( NumberFormatInfo.InvariantInfo );
			// This marker is returned as plain text, so any caller that stores ToString output
			// keeps the literal "<null>" string.
			return "<null>";
		}

		/// <summary>
		/// returns an SQL formatted wrapping of the current value
		/// </summary>
		public object ToSql()
		{
			// Create an SQL data type and wrap the current value
            if ( !this._fIsNull )
            {
				return new SqlInt32( _fValue );
            }
            return DBNull.Value;			
		}

		/// <summary>
		/// A null wrapper gives 0 and throws no error, but a null reference throws
		/// NullReferenceException.
		/// </summary>
		public static explicit operator int( HNInt32 Operant )
		{
			// Return the current value as a CLR int
			return Operant._fValue;
		}

		public static implicit operator HNInt32( int Operant )
		{
			// Accept an int CLR type as a new value for this type
			return new HNInt32( Operant );
		}

        /// <summary>
        /// Because of this conversion, assigning a string to an HNInt32 never throws; text that
        /// does not parse produces a null value.
        /// </summary>
        public static implicit operator HNInt32(string Operant)
        {
            // Accept a string CLR type as a new value for this type
            return new HNInt32(Operant);
        }
	}
}
