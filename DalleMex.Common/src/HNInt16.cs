/*
 * Wraps a short with its own null flag so one value can move between SQL Server readers and
 * parameters, XML serialization and plain strings. _fIsNull starts true, so a default-constructed
 * instance is null until a value arrives. The Value setter, the short and reader constructors and
 * the successful string and XML paths all clear the flag. Setting null through XmlValue or IsNull
 * resets the stored value to 0. Numbers are read and written with the invariant culture, so "1234"
 * means the same on every machine.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Data.SqlClient;
using System.Xml.Serialization;

namespace DalleMex.Common
{
    public class HNInt16
    {
        private short   _fValue;

        // Needed for xml representation
        [XmlText()]
        public string   XmlValue
        {
            get
            {
                // Null maps to a null string rather than "0", so the null state survives a round
                // trip back through the setter.
                return this._fIsNull ? null : this._fValue.ToString(NumberFormatInfo.InvariantInfo);
            }
            set
            {
                if (value != null)
                {
                    // Unlike the string constructor, bad text is not caught here: Convert.ToInt16
                    // throws for "abc" or "40000", and both fields keep their previous state.
                    this._fValue = Convert.ToInt16(value, NumberFormatInfo.InvariantInfo);
                    this._fIsNull = false;
                }
                else
                {
                    this._fValue = 0;
                    this._fIsNull = true;
                }
            }
        }
        [XmlIgnore()]
        public short    Value
        {
            get
            {
                return this._fValue;
            }
            set
            {
                this._fValue = value;
                this._fIsNull = false;
            }
        }
        private bool    _fIsNull = true;
        [XmlIgnore()]
        public bool     IsNull
        {
            get
            {
                return this._fIsNull;
            }
            set
            {
                // Setting true zeroes the value; setting false keeps whatever was stored, so a
                // null instance switched to false reads as 0.
                if (value)
                {
                    this._fValue = 0;
                }
                this._fIsNull = value;
            }
        }

        public HNInt16()
        {
        }
        public HNInt16(short Value)
        {
            this._fValue = Value;
            this._fIsNull = false;
        }
        public HNInt16(SqlDataReader Reader, int Index)
        {
            // A DBNull column leaves the default null state; GetInt16 needs the column to hold a
            // 16-bit integer.
            if (!Reader.IsDBNull(Index))
            {
                this._fValue = Reader.GetInt16(Index);
                this._fIsNull = false;
            }
        }
        public HNInt16(string Value)
        {
            if (Value != null)
            {
                // Parse failures are swallowed, so "abc" or "40000" (above 32767) give a null
                // instance instead of an exception; the implicit string conversion below behaves
                // the same way.
                try
                {
                    this._fValue = Convert.ToInt16(Value, NumberFormatInfo.InvariantInfo);
                    this._fIsNull = false;
                }
                catch {}
            }
        }
        public HNInt16(XmlNode node)
        {
            if (node == null)
            {
                return;
            }

            string  value = node.Value;

            // An empty value is treated like a missing node and leaves the instance null.
            if ((value != null) && (value.Length > 0))
            {
                try
                {
                    this._fValue = Int16.Parse(value, NumberFormatInfo.InvariantInfo);
                    this._fIsNull = false;
                }
                catch {}
            }
        }
        public override string ToString()
        {
            // Null renders as an empty string, whereas XmlValue returns null for it.
            return this._fIsNull ? "" : this._fValue.ToString(NumberFormatInfo.InvariantInfo);
        }
        public  object  ToSql()
        {
            if (!this._fIsNull)
            {
                return new System.Data.SqlTypes.SqlInt16(_fValue);
            }
            // Null becomes DBNull, and a value becomes SqlInt16, so the result can be used as a
            // SqlParameter value.
            return Convert.DBNull;
        }
        public static explicit operator short(HNInt16 Operant)
        {
            // Reads the raw field, so a null instance converts to 0, and a null reference throws.
            return Operant._fValue;
        }
        public  static implicit operator HNInt16(short Operant)
        {
            return new HNInt16(Operant);
        }
        public  static implicit operator HNInt16(string Operant)
        {
            return new HNInt16(Operant);
        }
    }
}
