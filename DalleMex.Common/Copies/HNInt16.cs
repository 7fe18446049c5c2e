/*
 * Wraps a short together with a null flag so that it can be read from a SqlDataReader, written as
 * XML text and passed back to SQL. Whenever the flag is set, the value is held as 0. Each
 * constructor starts from the null state and clears it only when it gets a usable value.
 */
using System;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Globalization;

namespace DalleMex.Common
{
    public class HNInt16
    {
        private bool _fIsNull = true;
        private short _fValue = new short();

        /// <summary>
        /// Null state serializes as no text. The setter parses with the invariant culture and
        /// throws on bad input, for example OverflowException for "70000" or FormatException for
        /// "abc".
        /// </summary>
        [XmlText()]
        public string XmlValue
        {
            get
            {
                return _fIsNull ? null : _fValue.ToString(NumberFormatInfo.InvariantInfo);
            }
            set
            {
                if (value != null)
                {
                    _fValue = Convert.ToInt16(value, NumberFormatInfo.InvariantInfo);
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
        /// Reads 0 while null; assigning any value clears the null flag.
        /// </summary>
        [XmlIgnoreAttribute()]
        public short Value
        {
            get
            {
                return _fValue;
            }
            set
            {
                _fValue = value;
                _fIsNull = false;
            }
        }

        [XmlIgnoreAttribute()]
        public bool IsNull
        {
            get
            {
                return _fIsNull;
            }
            set
            {
                // Setting true zeroes the value; setting false keeps the current value, which
                // reads as 0 if it was null before.
                if (value) _fValue = 0;
                _fIsNull = value;
            }
        }

        public HNInt16()
        {
        }

        public HNInt16(short Value)
        {
            _fValue = Value;
            _fIsNull = false;
        }

        /// <summary>
        /// A DBNull column leaves the instance null.
        /// </summary>
        public HNInt16(SqlDataReader Reader, int Index)
        {
            if (!Reader.IsDBNull(Index))
            {
                _fValue = Reader.GetInt16(Index);
                _fIsNull = false;
            }
        }

        /// <summary>
        /// Unlike the XmlValue setter, parse errors are swallowed here: "abc" or "70000" produces a
        /// null instance instead of an exception.
        /// </summary>
        public HNInt16(string Value)
        {
            if (Value != null)
            {
                try
                {
                    _fValue = Convert.ToInt16(Value, NumberFormatInfo.InvariantInfo);
                    _fIsNull = false;
                }
                catch 
                {
                }
            }
        }

        public override string ToString()
        {
            return IsNull ? "<null>" : _fValue.ToString(NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Returns DBNull for the null state, so the result can go straight into a SqlParameter
        /// value.
        /// </summary>
        public object ToSql()
        {
            return _fIsNull ? Convert.DBNull : new SqlInt16(_fValue);
        }

        /// <summary>
        /// On a null-state instance this returns 0; a null reference throws NullReferenceException.
        /// </summary>
        public static explicit operator short(HNInt16 Operant)
        {
            return Operant._fValue;
        }

        public static implicit operator HNInt16(short Operant)
        {
            return new HNInt16(Operant);
        }

        /// <summary>
        /// Goes through the lenient string constructor, so unparsable text converts to a null
        /// instance.
        /// </summary>
        public static implicit operator HNInt16(string Operant)
        {
            return new HNInt16(Operant);
        }
    }
}
