using System;
using System.Xml;
using System.Xml.Serialization;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Globalization;

namespace DalleMex.Common {

/// <summary>
/// Nullable 64-bit integer class
/// </summary>
public class HNInt64
{
	/// <summary>
	/// The null state is stored separately from the value. While null, the value is held at 0.
	/// </summary>
	private long _fValue = 0;
	private bool _fIsNull = true;

	/// <summary>
	/// xml wrapper
	/// </summary>
	[XmlText]
	public string XmlValue
	{
		get
		{ 
			// Null is returned so that XmlSerializer writes no text for a null value.
			return ((_fIsNull)?(null):(_fValue.ToString(NumberFormatInfo.InvariantInfo)));
		}
		set
		{ 
			if (value!=null)
			{ 
				// Invalid or overflowing text throws here, and the null flag stays unchanged.
				_fValue = Convert.ToInt64(value, NumberFormatInfo.InvariantInfo);
				_fIsNull = false;
			}
			else
			{ 
				_fValue = 0;
				_fIsNull = true;
			}
		}
	}

	/// <summary>
	/// the value; setting it clears the null state
	/// </summary>
	[XmlIgnore]
	public long Value
	{
		get
		{ return _fValue; }
		set
		{
			_fValue = value;
			_fIsNull = false;
		}
	}

	/// <summary>
	/// true if value is null else false
	/// </summary>
	[XmlIgnore]
	public bool IsNull
	{
		get
		{ return _fIsNull; }
		set
		{	if (value==true)
				_fValue = 0;
			_fIsNull = value;
		}
	}

	/// <summary>
	/// default constructor
	/// </summary>
	public HNInt64()
	{
	}

	/// <summary>
	/// constructor taking long argument as parameter
	/// </summary>
	/// <param name="Value"></param>
	public HNInt64(long Value)
	{
		_fValue = Value;
		_fIsNull = false;
	}

	/// <summary>
	/// value init constructor
	/// </summary>
	/// <param name="Reader"></param>
	/// <param name="Index"></param>
	public HNInt64(SqlDataReader Reader, int Index)
	{	if (!Reader.IsDBNull(Index))
		{	_fValue = Reader.GetInt64(Index);
			_fIsNull = false;
		}
	}

	/// <summary>
	/// constructor taking string as parameter
	/// </summary>
	/// <param name="Value"></param>
	public HNInt64(string Value)
	{ 
		if (Value!=null)
		{ 
			// Unparsable text is swallowed, so the object stays null instead of throwing.
			try
			{ 
				_fValue = Convert.ToInt64(Value, NumberFormatInfo.InvariantInfo);
				_fIsNull = false;
			}
			catch { }
		}
	}

	/// <summary>
	/// formats the value as string
	/// returns <null> if this object is null object
	/// </summary>
	/// <returns></returns>
	public override string  ToString()
	{
		if (IsNull==false)
			return _fValue.ToString(NumberFormatInfo.InvariantInfo);
		else
			return "<null>";
	}

	/// <summary>
	/// object ToSql
	/// converts this object to a SqlInt64 object if possible
	/// else returns database null
	/// </summary>
	/// <returns></returns>
	public object ToSql()
	{	if (!_fIsNull)
			return new SqlInt64(_fValue);
		else
			return Convert.DBNull;
	}

	/// <summary>
	/// conversion for cast operator
	/// </summary>
	/// <param name="Operant"></param>
	/// <returns></returns>
	public static explicit operator long(HNInt64 Operant)
	{ 
		// A null object gives 0 here, and a null reference throws.
		return Operant._fValue;
	}

	/// <summary>
	/// explicit conversion
	/// </summary>
	/// <param name="Operant"></param>
	/// <returns></returns>
	public static implicit operator HNInt64(long Operant)
	{	return new HNInt64( Operant );
	}

	/// <summary>
	/// explicit conversion
	/// </summary>
	/// <param name="Operant"></param>
	/// <returns></returns>
	public static implicit operator HNInt64(string Operant)
	{	return new HNInt64( Operant );
	}
}
}
