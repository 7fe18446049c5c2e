/*
 * Wraps a long with a separate null flag, so database, string and XML values can carry an absent
 * value. Every way of becoming null also leaves the stored number at 0.
 */
using System;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

namespace DalleMex.Common
{
	public class HNInt64
	{
		#region construction and initiation
		bool _fIsNull = true;
		long _fValue;

		public HNInt64() { }
		public HNInt64(long Value) { _fValue = Value; _fIsNull = false; }
		public HNInt64(SqlDataReader Reader, int Index)
		{
			if(Reader.IsDBNull(Index) == false)
			{
				_fValue = Reader.GetInt64(Index);
				_fIsNull = false;
			}
		}
		/// <summary>
		/// Null or unparseable text is swallowed and leaves the instance null, so the implicit
		/// string conversion never throws on bad input.
		/// </summary>
		public HNInt64(string Value)  {
			if(Value != null) 
				try
				{ 
					_fValue = Convert.ToInt64(Value, NumberFormatInfo.InvariantInfo); 
					_fIsNull = false; 
				}
				catch{}
		}
		public HNInt64(XmlNode node)
		{
			if (node == null) return;
			// For an element node, Value is null, so only attribute or text nodes yield a number.
			string txt = node.Value;
			if(!string.IsNullOrEmpty(txt)) 
				try
				{ 
					_fValue = Int64.Parse(txt, NumberFormatInfo.InvariantInfo); 
					_fIsNull = false;
				}
				catch{}
		}
		#endregion

		#region properties
		[XmlText]
		public string XmlValue
		{
			get 
			{ 
				return _fIsNull? null : _fValue.ToString(NumberFormatInfo.InvariantInfo);
			}
			set 
			{ 
				if(value != null)
				{
					// Unlike the string constructor, bad text throws here instead of leaving the
					// value null.
					_fValue = Convert.ToInt64(value, NumberFormatInfo.InvariantInfo);
					_fIsNull = false;
				}
				else { _fValue = 0L; _fIsNull = true; }
			}
		}

		[XmlIgnore]
		public long Value
		{
			get { return _fValue; }
			set { _fValue = value; _fIsNull = false; }
		}

		[XmlIgnore]
		public bool IsNull
		{
			get { return _fIsNull; }
			set 
			{
				if(value)
					_fValue = 0L;
				_fIsNull = value;;
			}
		}
		#endregion

		#region method(s)
		public override string ToString()
		{
			if(IsNull)
				return "";
			else
				return _fValue.ToString(NumberFormatInfo.InvariantInfo);
		}
		/// <summary>
		/// Null maps to DBNull.Value rather than to a null SqlInt64.
		/// </summary>
		public object ToSql()
		{
			if(!_fIsNull)
				return new SqlInt64(_fValue); 
			else 
				return DBNull.Value;		
		}
		#endregion

		#region conversion operators
		/// <summary>
		/// A null HNInt64 converts to 0, since IsNull is not checked.
		/// </summary>
		public static explicit operator long(HNInt64 Operant) {return Operant._fValue;}
		public static implicit operator HNInt64(long Operant) {return new HNInt64(Operant);}
		public static implicit operator HNInt64(string Operant) {return new HNInt64(Operant);} 
		#endregion
	}

}
