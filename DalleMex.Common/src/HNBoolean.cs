/*
 * Wraps a bool together with a null flag, like HNInt16, for reading from SQL, serializing as XML
 * text and converting from strings or XML nodes. The two text paths differ. The XmlValue setter
 * uses Convert.ToBoolean, which accepts "True" or "false" but throws on "1". The string
 * constructor accepts "true", "false", "1" and "0" in any case and leaves anything else null.
 */
using System;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Globalization;
using System.Xml;

namespace DalleMex.Common
{
    public class HNBoolean
    {
        private bool _fIsNull = true;
        private bool _fValue = new bool();

        [XmlText()]
        public string XmlValue
        {
            get
            {
                // bool.ToString writes "True" or "False", which the setter reads back through
                // Convert.ToBoolean.
                return _fIsNull ? null : _fValue.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                if (value != null)
                {
                    _fValue = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                    _fIsNull = false;
                }
                else
                {
                    _fValue = false;
                    _fIsNull = true;
                }
            }
        }

        [XmlIgnoreAttribute()]
        public bool Value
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
                // Setting true forces the value to false; setting false keeps the current value.
                if (value) _fValue = false;
                _fIsNull = value;
            }
        }

        public HNBoolean()
        {
        }

        public HNBoolean(bool Value)
        {
            _fValue = Value;
            _fIsNull = false;
        }

        public HNBoolean(SqlDataReader Reader, int Index)
        {
            if (!Reader.IsDBNull(Index))
            {
                _fValue = Reader.GetBoolean(Index);
                _fIsNull = false;
            }
        }

        public HNBoolean(string Value)
        {
            if (Value != null)
            {
                // There is no trimming and no default case, so " true" or "yes" leaves the
                // instance null instead of throwing.
                switch (Value.ToLower())
                {
                    case "true":
                    case "1":
                        _fValue = true;
                        _fIsNull = false;
                        break;
                    case "false":
                    case "0":
                        _fValue = false;
                        _fIsNull = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Takes the node's Value, which for an element node is null, so only attribute or text
        /// nodes give a non-null result.
        /// </summary>
        public HNBoolean(XmlNode node)
            : this(node == null ? null : node.Value)
        {
        }

        public override string ToString()
        {
            // Writes lowercase "true" or "false", unlike XmlValue's "True" or "False".
            return _fIsNull ? "<null>" : _fValue ? "true" : "false";
        }

        public object ToSql()
        {
            return _fIsNull ? Convert.DBNull : new SqlBoolean(_fValue);
        }

        /// <summary>
        /// On a null-state instance this returns false; a null reference throws
        /// NullReferenceException.
        /// </summary>
        public static explicit operator bool(HNBoolean Operant)
        {
            return Operant._fValue;
        }

        public static implicit operator HNBoolean(bool Operant)
        {
            return new HNBoolean(Operant);
        }

        public static implicit operator HNBoolean(string Operant)
        {
            return new HNBoolean(Operant);
        }
    }
}
