/*
 * Wraps a double with a separate null flag and keeps the value at 0 whenever it is null. Strings
 * are parsed and formatted with the invariant culture, both for XML text and for ToString. A
 * malformed string passed to the string constructor is ignored and leaves the value null, but the
 * XmlValue setter lets the same parse error propagate.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using System.Globalization;
using DalleMex.Common;
using DalleMex.Common.Configuration.PublishingServer;

namespace DalleMex.Common {
	public class HNDouble {
		public HNDouble() {
		}
		public HNDouble(double Value) {
			_fValue = Value;
			_fIsNull = false;
		}
		public HNDouble(SqlDataReader Reader, int Index) {
			if (!Reader.IsDBNull(Index)) {
				_fValue = Reader.GetDouble(Index);
				_fIsNull = false;
			}
		}
		public HNDouble(string Value) {
			if (Value == null) {
				return;
			}
			// Any conversion failure is swallowed, so "abc" gives IsNull true with the value 0.
			try {
				_fValue = Convert.ToDouble(Value, NumberFormatInfo.InvariantInfo);

				_fIsNull = false;
			} catch {
				// We don't care about wrong formatting. Let it default.

			}
		}

		private double _fValue = 0;
		private bool _fIsNull = true;

		[XmlText]
		public string XmlValue {
			get {
				if (_fIsNull) return null;
				else return _fValue.ToString(NumberFormatInfo.InvariantInfo);
			}
			// This path has no try block, so bad XML text throws during deserialization.
			set {
				if (value != null) {
					this._fValue = Convert.ToDouble(value, NumberFormatInfo.InvariantInfo);
					this._fIsNull = false;
				} else {
					_fValue = 0;
					_fIsNull = true;
				}
			}
		}

		[XmlIgnore]
		public double Value {
			get {
				return _fValue;
			}
			set {
				_fValue = value;
				_fIsNull = false;
			}
		}

		[XmlIgnore]
		public bool IsNull {
			get {
				return _fIsNull;
			}
			set {
				// Resetting the value to 0 keeps a null HNDouble converting to 0 through the
				// explicit operator.
				if (value) _fValue = 0;
				_fIsNull = value;
			}
		}

		public override string ToString() {
			if (!IsNull)
				return _fValue.ToString(NumberFormatInfo.InvariantInfo);
			else		// Hack
				return "<null>";
		}

		public object ToSql() {
			if (!_fIsNull) {
				return new SqlDouble(_fValue);
			} else {
				return Convert.DBNull;
			}
		}

		/// <summary>
		/// A null instance yields 0, because every path that marks the value null also leaves or
		/// resets the field to 0.
		/// </summary>
		public static explicit operator double(HNDouble Operant) {
			return Operant._fValue;
		}

		public static implicit operator HNDouble(double Operant) {
			return new HNDouble(Operant);
		}

		public static implicit operator HNDouble(string Operant) {
			return new HNDouble(Operant);
		}
	}

}
