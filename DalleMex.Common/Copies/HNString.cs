/*
 * Wraps a string together with a separate null flag, so a null database or XML value stays
 * distinct from an empty string. Values come in through the constructors, a SqlDataReader column,
 * XML element text or an implicit conversion, and all of these keep the flag in step with the
 * field. They leave as a string, as a SqlString or DBNull for a parameter, or through
 * ToSqlPointer, which streams the text into a Text or NText column. ToSqlPointer sends writetext
 * or updatetext commands on a caller-supplied open connection and text pointer.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using System.Text;
using DalleMex.Common;
using DalleMex.Common.Configuration.PublishingServer;
using DalleMex.Common.Logging;

namespace DalleMex.Common {
	public class HNString {

		public HNString() {
		}

		/// <summary>
		/// A null argument sets IsNull to true, so converting a null string gives a null HNString
		/// rather than an empty one.
		/// </summary>
		public HNString(string Value) {
			_fValue = Value;
			_fIsNull = (Value == null);
		}

		/// <summary>
		/// A DBNull column leaves the field defaults, a null value with IsNull true; only a
		/// non-null column is read with GetString.
		/// </summary>
		public HNString(SqlDataReader Reader, int Index) {
			if (!Reader.IsDBNull(Index)) {
				_fValue = Reader.GetString(Index);
				_fIsNull = false;
			}
		}

		private string _fValue = null;
		private bool _fIsNull = true;

		/// <summary>
		/// XmlValue and Value share the same two fields; only XmlValue is serialized, as the
		/// element text.
		/// </summary>
		[XmlText]
		public string XmlValue {
			get {
				return _fValue;
			}
			set {
				_fValue = value;
				_fIsNull = (value == null);
			}
		}

		[XmlIgnore]
		public string Value {
			get {
				return _fValue;
			}
			set {
				_fValue = value;
				_fIsNull = (value == null);
			}
		}

		[XmlIgnore]
		public bool IsNull {
			get {
				return _fIsNull;
			}
			// Setting true also clears the string, but setting false keeps whatever value is
			// already held.
			set {
				if (value)
					_fValue = null;
				_fIsNull = value;
			}
		}

		public override string ToString() {
			if (!_fIsNull) 
				return _fValue.ToString();
			else		// Hack
				return "<null>";
		}

		public object ToSql() {
			if (!_fIsNull) {
				return new SqlString(_fValue);
			} else {
				return Convert.DBNull;
			}
		}

		/// <summary>
		/// This function is used to stream data into long text columns using pointers.
		/// </summary>
		/// <param name="identifier">formed as table-name.column-name (case is insensitive)</param>
		/// <param name="pointer">the data pointer obtained from the text-pointer select stmt</param>
		/// <param name="columnType">the SQL type of the column</param>
		/// <param name="connection">the SQL connection to execute the statement on</param>
		public void ToSqlPointer(string identifier, byte[] pointer, SqlDbType columnType, 
                                 SqlConnection connection, SqlTransaction transaction) {
			// Validate parameters
			if (identifier == null) {
				throw new ArgumentNullException("identifier");
			}
			if (pointer == null) {
				throw new ArgumentNullException("pointer");
			}
			if (connection == null) {
				throw new ArgumentNullException("connection");
			}
			if (identifier.Length == 0) {
				throw new ArgumentException("Empty identifier", "identifier");
			}
			// The identifier needs at least three characters and a dot that is neither first nor
			// last: "t.c" passes, while ".tc" and "tc." are rejected.
			int dot = identifier.IndexOf('.');
			int length = identifier.Length;
			if (length < 3 || dot < 1 || dot == length-1) {
				throw new ArgumentException("Invalid identifier format; must be formatted as <table-name>.<column-name>", "identifier");
			}
			// The identifier is formatted straight into the command text and is not bound as a
			// parameter, so only letters, digits and _ . [ ] # $ are accepted.
			for (int c = 0; c < length; c++) {
				char ch = identifier[c];
				if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '.' && ch != '[' && ch != ']' && ch != '#' && ch != '$') {
					throw new ArgumentException("Invalid character in identifier", "identifier");
				}
			}

			// Stream the data into the database
			switch (columnType) {
				case SqlDbType.NText:
				case SqlDbType.Text:
					// Validate the connection state
					if (connection.State != ConnectionState.Open){
						throw new ArgumentException("SQL connection is not open", "connection");
					}

					// Clear the column if value is null
					if (_fIsNull){
						// A null value is written as null through the 16-byte pointer instead of
						// being streamed.
						SqlCommand nullCmd = new SqlCommand(string.Format("writetext {0} @pointer null", identifier),
                                                            connection, transaction);
						SqlParameter pp = nullCmd.Parameters.Add("@pointer", SqlDbType.Binary, 16);
						pp.Value = pointer;
						nullCmd.ExecuteNonQuery();

						// Stream the data in in chunks of size equal to packet size
					} else {
						// Each chunk is half the packet size, counted in characters: a 4096-byte
						// packet gives 2048 characters for Text and 1024 for NText.
						int chunkSize = connection.PacketSize/2;
						if (columnType == SqlDbType.NText){
							chunkSize /= 2;			// NText is unicode, therefore 2 bytes per character
						}
						
						// updatetext with a null delete length removes everything from the offset
						// onward before it inserts, so the first chunk at offset 0 replaces the
						// old contents.
						SqlCommand updateCmd = new SqlCommand(
							string.Format("updatetext {0} @pointer @offset null @data", identifier), connection, transaction);
						SqlParameter p1 = updateCmd.Parameters.Add("@pointer", SqlDbType.Binary, 16);
						p1.Value = pointer;

						SqlParameter p2 = updateCmd.Parameters.Add("@data", columnType, chunkSize);
						SqlParameter p3 = updateCmd.Parameters.Add("@offset", SqlDbType.Int);
						p3.Value = 0;
						
						int valueLength = _fValue.Length;
						int offset = 0;
						// With 5000 characters and chunks of 2048, full chunks are written at
						// offsets 0 and 2048, and the 904 characters left over go out below at
						// offset 4096.
						while (chunkSize <= valueLength){
							p2.Value = _fValue.Substring(offset, chunkSize);
							updateCmd.ExecuteNonQuery();
							offset += chunkSize;
							p3.Value = offset;
							valueLength -= chunkSize;
						}
						// An empty string never enters the loop and skips this step too, so no
						// command runs for it.
						if (valueLength > 0){
							p2.Value = _fValue.Substring(offset);
							updateCmd.ExecuteNonQuery();
						}
					}
					break;
				default:
					throw new ArgumentException("Invalid SQL column type for string. Only Text or NText are allowed", "columnType");
			}
		}

        public static implicit operator string(HNString Operant) {
			return Operant._fValue;
		}

		public static implicit operator HNString(string Operant) {
			return new HNString(Operant);
		}
	}

}
