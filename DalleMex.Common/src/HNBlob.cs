using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;

namespace DalleMex.Common
{
	/// <summary>
	/// Available for use by DalleMex and Project code, an HNBlob object contains an instance of a sequence of bytes.
	/// This object is convenient for encoding field values prior to passing them to database queries, and 
	/// for decoding columns that contain varbinary or blob data.
	/// </summary>
	public class HNBlob
	{
		public HNBlob()
		{

		}

		/// <summary>
		/// A null array gives a null blob. Any other array, including an empty one, is stored as
		/// given and is not copied.
		/// </summary>
		public HNBlob(byte[] Value)
		{
			_fValue = Value;
			_fIsNull = (Value == null);
		}

		/// <summary>
		/// Base64 form of the value, used when the object is serialized or deserialized as XML.
		/// </summary>
		[XmlText]
		public string XmlValue 
		{
			// Returns null rather than an empty string, so the setter can restore the null state
			// from the same value.
			get
			{
				if (!this._fIsNull)
				{
					return Convert.ToBase64String(this._fValue);
				}
				else
				{
					return null;
				}
			}
			set
			{
				if (value != null)
				{
					this._fValue = Convert.FromBase64String(value);
					this._fIsNull = false;
				}
				else
				{
					this._fValue = null;
					this._fIsNull = true;
				}
			}
		}

		[XmlIgnore]
		public byte[] Value 
		{
			get
			{
				return this._fValue;
			}
			set
			{
				this._fValue = value;
				this._fIsNull = (value == null);
			}
		}

		/// <summary>
		/// Assign true to mark this object as containing null.
		/// </summary>
		[XmlIgnore]
		public bool IsNull 
		{
			get
			{
				return this._fIsNull;
			}
			// Setting true drops the stored bytes. Setting false leaves the current bytes as they
			// are.
			set
			{
				if (value)
				{
					this._fValue = null;
				}

				this._fIsNull = value;
			}
		}

		/// <summary>
		/// Instantiates and populates the contained blob from a specified column in a data reader.
		/// </summary>
		/// <param name="Reader">Reader containing the desired column</param>
		/// <param name="Index">Identifies a column within the reader</param>
		public HNBlob(SqlDataReader Reader, int Index) 
		{
			// A DBNull column leaves the blob in its default null state.
			if (!Reader.IsDBNull(Index)) 
			{
				// note: if the column is empty, this will be zero.
				long Length = Reader.GetBytes(Index, 0, null, 0, 0);
				// A non-null but zero-length column also leaves the blob null, since nothing below
				// runs.
				if (Length > 0)
				{
					// read the value in chunks
					byte [] fValue = new byte[Length];
					long CurrentPosition = 0;
					int FieldPosition = 0;
					// Example: a 2500-byte column is read as 1024, 1024 and then a final 452
					// bytes.
					int ChunkSize = 1024;
					while (CurrentPosition < Length)
					{
						// adjust the block size to not read past the end
						if ((CurrentPosition + ChunkSize) > Length)
						{
							ChunkSize = (int)(Length - CurrentPosition);
						}
						
						// get one piece of the array from the DataReader
						CurrentPosition += Reader.GetBytes(Index, FieldPosition, fValue, FieldPosition, ChunkSize);

						// adjust the following parameters
						FieldPosition = FieldPosition + ChunkSize;
					}

					// indicate that we are no longer null
					this._fValue = fValue;
					this._fIsNull = false;
				}
			}
		}

		/// <summary>
		/// Returns the contents of the blob as base64 text.
		/// </summary>
		/// <returns>An empty string when null, otherwise the base64-encoded blob value.</returns>
		public override string ToString()
		{
			if (!this._fIsNull)
			{
				return Convert.ToBase64String(this._fValue);
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Converts the current object into an instance appropriate for passing the object to SqlParameter.Value
		/// </summary>
		/// <returns>Value: Object to pass to SqlParameter.Value; DBNull when the blob is null</returns>
		public Object ToSql()
		{
			if (!this._fIsNull)
			{
				return this._fValue;
			}
			else
			{
				return DBNull.Value;
			}
		}


		/// <summary>
		/// Writes the contents of the blob to a particular database record using Microsoft
		/// SQL server's extensions to allow direct access to the data.
		/// </summary>
		public void ToSqlPointer(string identifier, byte[] pointerValue, SqlCommand command)
		{
			/* validate parameters */
			if (identifier == null)
			{
				throw new ArgumentNullException("identifier");
			}
			else if (identifier.Length == 0)
			{
				throw new ArgumentException("Empty identifier", "identifier");
			}
			else
			{
				// The identifier is formatted straight into the command text, because table and
				// column names cannot be passed as parameters. It must contain a dot that is
				// neither first nor last, and only the characters checked below.
				int dot = identifier.IndexOf('.');
				int len = identifier.Length;
				if (len < 3 || dot < 1 || dot == len-1)
				{
					throw new ArgumentException("Invalid identifier format. Identifier must be formatted as <table-name>.<column-name>", "identifier");
				}
				foreach (char c in identifier)
				{
					if (!char.IsLetterOrDigit(c) && c != '_' && c != '.' && c != '[' && c != ']' && c != '$' && c != '#')
					{
						throw new ArgumentException("Invalid identifier format. Identifier must be formatted as <table-name>.<column-name>", "identifier");
					}
				}
			}

			if (pointerValue == null)
			{
				throw new ArgumentNullException("pointerValue");
			}

			/* validate command state */
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}
			else if (command.Connection == null)
			{
				throw new ArgumentException("Command's SQL connection is null", "command");
			}
			else if (command.Connection.State != ConnectionState.Open)
			{
				throw new ArgumentException("SQL connection is not open", "connection");
			}

			// Clears any parameters the caller's command still holds, so the names added below do
			// not clash with them.
			command.Parameters.Clear();
			
			// The caller supplies the 16-byte text pointer for the target row's column.
			SqlParameter varPointer = command.Parameters.Add("@pointer", SqlDbType.Binary, 16);
			varPointer.Value = pointerValue;

			if (_fIsNull)
			{
				/* write a null. */
				command.CommandText = string.Format("writetext {0} @pointer null", identifier);
				command.ExecuteNonQuery();
			}
			else
			{
				/* issue a updatetext to append the stream */
				int packetSize = command.Connection.PacketSize / 2;
				// Each statement sends half a network packet of data. Example: with a PacketSize
				// of 8000, a 9000-byte value goes as 4000 bytes at offset 0, 4000 at offset 4000,
				// and then 1000 at offset 8000.
				byte[] buffer = new byte[packetSize];

				// A null delete length makes updatetext remove existing data from @offset to the
				// end before inserting @data, so the chunks replace the old value in order.
				command.CommandText = string.Format("updatetext {0} @pointer @offset null @data", identifier);
			
				SqlParameter varOffset = command.Parameters.Add("@offset", SqlDbType.Int);
				varOffset.Value = 0;

				SqlParameter varData = command.Parameters.Add("@data", SqlDbType.Image, packetSize);
				varData.Value = buffer;

				int valueSize = this._fValue.Length;
				int valuePosition = 0;

				try
				{
					// A value that is an exact multiple of the chunk size ends here with valueSize
					// 0, so no final statement is sent.
					while (packetSize <= valueSize) 
					{
						Array.Copy(this._fValue, valuePosition, buffer, 0, packetSize);
						command.ExecuteNonQuery();

						valuePosition += packetSize;
						valueSize -= packetSize;
						varOffset.Value = valuePosition;
					}

					if (valueSize > 0) 
					{
						// The last piece gets its own smaller buffer, so no leftover bytes from
						// the previous chunk are written.
						buffer = new byte[valueSize];
						varData.Value = buffer;
						Array.Copy(this._fValue, valuePosition, buffer, 0, valueSize);
						command.ExecuteNonQuery();
					}

				}
				catch (Exception caught)
				{
					string ignored = caught.Message;
					throw;
				}
			}
		}


		#region OPERATORS
		/// <summary>
		/// Implicit conversion from an HNBlob object to a byte array.
		/// </summary>
		public static implicit operator Byte[] (HNBlob Operant) 
		{
			// Operant must not be null. A null blob converts to a null array.
			return Operant._fValue;
		}

		/// <summary>
		/// Implicit conversion from a byte array to an HNBlob object.
		/// </summary>
		public static implicit operator HNBlob(Byte[] Operant) 
		{
			return new HNBlob(Operant);
		}
		#endregion

		private byte[] _fValue;	
		private bool _fIsNull = true;
	}
}
