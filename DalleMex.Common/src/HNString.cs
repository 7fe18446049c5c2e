/*
 * Wraps a string together with a separate null flag, so that a missing value can be passed to SQL
 * Server as DBNull, shown as an empty string, or serialised as XML text. Every setter and
 * constructor keeps the flag equal to whether the value is null. Values can come from plain
 * strings, a SqlDataReader column or an XmlNode. ToSqlPointer writes the value into a Text or
 * NText column through a text pointer, in chunks sized from the connection's packet size.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace DalleMex.Common
{
	/// <summary>
	/// A string value that keeps track of being null, for use with SQL Server and XML.
	/// </summary>
	public class HNString
	{
		/// <summary>
		/// The identifier is placed directly into the command text, so this pattern limits it to
		/// word characters, dots, brackets, '#', '@' and '$'.
		/// </summary>
		private static readonly Regex IdentifierPattern = new Regex(@"^[\w\.\[\]#@$]+$");

		private string _fValue;
		/// <summary>
		/// Starts as true, so a default-constructed instance is null.
		/// </summary>
		private bool _fIsNull = true;

		[XmlText]
		public string XmlValue {
			get { return _fValue; }
			set {
				_fValue = value;
				_fIsNull = (value == null);
			}
		}

		[XmlIgnore]
		public string Value {
			get { return _fValue; }
			set {
				_fValue = value;
				_fIsNull = (value == null);
			}
		}

		[XmlIgnore]
		public bool IsNull {
			get { return _fIsNull; }
			// Setting true clears the value; setting false leaves the current value untouched.
			set {
				if (value) {
					_fValue = null;
				}
				_fIsNull = value;
			}
		}

		public HNString()
		{
		}

		public HNString(string Value)
		{
			_fValue = Value;
			_fIsNull = (Value == null);
		}

		public HNString(SqlDataReader Reader, int Index)
		{
			if (!Reader.IsDBNull(Index)) {
				_fValue = Reader.GetString(Index);
				_fIsNull = false;
			}
		}

		/// <summary>
		/// A null node leaves the instance null. Element nodes have a null Value, so only nodes
		/// such as attributes or text yield a value.
		/// </summary>
		public HNString(XmlNode node)
		{
			if (node == null) {
				return;
			}
			string nodeValue = node.Value;
			_fValue = nodeValue;
			_fIsNull = (nodeValue == null);
		}

		public override string ToString()
		{
			if (_fIsNull) {
				return "";
			}
			return _fValue.ToString();
		}

		public object ToSql()
		{
			if (_fIsNull) {
				return Convert.DBNull;
			}
			return new SqlString(_fValue);
		}

		/// <summary>
		/// Writes the value in chunks to a Text or NText column through its text pointer.
		/// </summary>
		/// <param name="identifier">The column, formatted as table-name.column-name.</param>
		/// <param name="pointer">The 16 byte text pointer.</param>
		/// <param name="columnType">Text or NText.</param>
		/// <param name="connection">An open connection.</param>
		/// <param name="transaction">The transaction to use, if any.</param>
		public void ToSqlPointer(string identifier, byte[] pointer, SqlDbType columnType, SqlConnection connection, SqlTransaction transaction)
		{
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

			int dotIndex = identifier.IndexOf('.');
			int length = identifier.Length;
			// For example, 'Docs.Body' passes (length 9, dot at 4), while '.Body' and 'Docs.' fail
			// the dot-position checks.
			if (length < 3 || dotIndex < 1 || dotIndex == length - 1 || !IdentifierPattern.IsMatch(identifier)) {
				throw new ArgumentException("Invalid identifier format; must be formatted as <table-name>.<column-name>", "identifier");
			}

			if (columnType != SqlDbType.Text && columnType != SqlDbType.NText) {
				throw new ArgumentException("Invalid SQL column type for string. Only Text or NText are allowed", "columnType");
			}

			if (connection.State != ConnectionState.Open) {
				throw new ArgumentException("SQL connection is not open", "connection");
			}

			if (_fIsNull) {
				SqlCommand nullCommand = new SqlCommand(string.Format("writetext {0} @pointer null", identifier), connection, transaction);
				SqlParameter nullPointer = nullCommand.Parameters.Add("@pointer", SqlDbType.Binary, 16);
				nullPointer.Value = pointer;
				nullCommand.ExecuteNonQuery();
				return;
			}

			// For example, a packet size of 8000 gives 4000 characters per chunk for Text and 2000
			// for NText, whose characters take two bytes each.
			int chunkSize = connection.PacketSize / 2;
			if (columnType == SqlDbType.NText) {
				chunkSize /= 2;
			}

			// A null delete length removes existing text from @offset to the end before each
			// chunk is inserted, so the chunks replace the old value.
			SqlCommand command = new SqlCommand(string.Format("updatetext {0} @pointer @offset null @data", identifier), connection, transaction);
			SqlParameter pointerParameter = command.Parameters.Add("@pointer", SqlDbType.Binary, 16);
			pointerParameter.Value = pointer;
			SqlParameter dataParameter = command.Parameters.Add("@data", columnType, chunkSize);
			SqlParameter offsetParameter = command.Parameters.Add("@offset", SqlDbType.Int);
			offsetParameter.Value = 0;

			int remaining = _fValue.Length;
			int offset = 0;
			// A 4500-character value with chunk size 2000 is written at offsets 0 and 2000, then
			// the remaining 500 at 4000. An empty value runs no command and leaves the column as
			// it was.
			while (remaining >= chunkSize) {
				dataParameter.Value = _fValue.Substring(offset, chunkSize);
				command.ExecuteNonQuery();
				offset += chunkSize;
				offsetParameter.Value = offset;
				remaining -= chunkSize;
			}
			if (remaining > 0) {
				dataParameter.Value = _fValue.Substring(offset);
				command.ExecuteNonQuery();
			}
		}

		public static implicit operator string(HNString Operant)
		{
			return Operant._fValue;
		}

		/// <summary>
		/// A null string converts to an instance whose IsNull is true.
		/// </summary>
		public static implicit operator HNString(string Operant)
		{
			return new HNString(Operant);
		}
	}
}
