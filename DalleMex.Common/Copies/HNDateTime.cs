using System;
using System.Xml;
using System.Xml.Serialization;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Globalization;

namespace DalleMex.Common {

/// <summary>
/// Nullable DateTime class
/// </summary>
public class HNDateTime
{
	/// <summary>
	/// The value is DateTime.Now whenever the object is null, so callers must check IsNull rather
	/// than the value.
	/// </summary>
	private DateTime	_fValue = DateTime.Now;
	private bool		_fIsNull = true;

	/// <summary>
	/// xml wrapper
	/// </summary>
	[XmlText]
	public string XmlValue
	{
		get
		{	return ((_fIsNull)?(null):(_fValue.ToUniversalTime().ToString(DateTimeFormatInfo.InvariantInfo)));
		}
		set
		{ 
			if (value!=null)
			{ 
				_fValue = Convert.ToDateTime(value, DateTimeFormatInfo.InvariantInfo).ToLocalTime();
				_fIsNull = false;
			}
			else
			{ 
				_fValue = DateTime.Now;
				_fIsNull = true;
			}
		}
	}

	[XmlIgnore]
	public DateTime Value
	{
		get
		{ return _fValue; }
		set
		{
			_fValue = value;
			_fIsNull = false;
		}
	}

	[XmlIgnore]
	public bool IsNull
	{
		get
		{ return _fIsNull; }
		set
		{	if (value==true)
				_fValue = DateTime.Now;
			_fIsNull = value;
		}
	}

	/// <summary>
	/// default constructor
	/// </summary>
	public HNDateTime()
	{
	}

	/// <summary>
	/// constructor taking DateTime argument as parameter
	/// </summary>
	/// <param name="Value"></param>
	public HNDateTime(DateTime Value)
	{
		_fValue = Value;
		_fIsNull = false;
	}

	/// <summary>
	/// value init constructor
	/// </summary>
	/// <param name="Reader"></param>
	/// <param name="Index"></param>
	public HNDateTime(SqlDataReader Reader, int Index)
	{	if (!Reader.IsDBNull(Index))
		{	_fValue = Reader.GetDateTime(Index);
			_fIsNull = false;
		}
	}

	/// <summary>
	/// Returns null when the current culture cannot parse the string, so the caller can fall back
	/// to invariant parsing.
	/// </summary>
	private object CustomDateTimeConverter(string Value)
	{	// parse using the current culture
		try
		{	String sCulture = System.Globalization.CultureInfo.CurrentCulture.Name;
			IFormatProvider iFormatProvider = new CultureInfo(sCulture, true);
			return DateTime.Parse(Value, iFormatProvider, DateTimeStyles.None);
		}
		catch
		{
		}
		return null;
	}

	/// <summary>
	/// constructor taking string as parameter
	/// </summary>
	/// <param name="Value"></param>
	public HNDateTime(string Value)
	{ 
		if (Value!=null)
		{ 
			// The current culture is tried before the invariant culture. An ambiguous string such
			// as "03/04/2010" therefore follows the server culture. If neither parse succeeds, the
			// object stays null.
			try
			{
				object _CustomDateTime = CustomDateTimeConverter(Value);
				if (_CustomDateTime!=null)
				{
					_fValue = (DateTime)_CustomDateTime;
				}
				else
				{
					_fValue = Convert.ToDateTime(Value, DateTimeFormatInfo.InvariantInfo);
				}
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
		return (IsNull==true ? "<null>" : _fValue.ToString(DateTimeFormatInfo.InvariantInfo));
	}

	/// <summary>
	/// object ToSql
	/// converts this object to a SqlDateTime object if possible
	/// else returns database null
	/// </summary>
	/// <returns></returns>
	public object ToSql()
	{	if (!_fIsNull && _fValue>=SqlDateTime.MinValue && _fValue<=SqlDateTime.MaxValue)
			return new SqlDateTime(_fValue);
		else
			return Convert.DBNull;
	}

	/// <summary>
	/// conversion for cast operator
	/// </summary>
	/// <param name="Operant"></param>
	/// <returns></returns>
	public static explicit operator DateTime(HNDateTime Operant)
	{	return Operant._fValue;
	}

	/// <summary>
	/// explicit conversion
	/// </summary>
	/// <param name="Operant"></param>
	/// <returns></returns>
	public static implicit operator HNDateTime(DateTime Operant)
	{	return new HNDateTime( Operant );
	}

	/// <summary>
	/// explicit conversion
	/// </summary>
	/// <param name="Operant"></param>
	/// <returns></returns>
	public static implicit operator HNDateTime(string Operant)
	{	return new HNDateTime( Operant );
	}
}
}
