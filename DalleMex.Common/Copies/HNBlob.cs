using System;
using System.Xml;
using System.Xml.Serialization;
using System.Data.SqlClient;

namespace DalleMex.Common {

/// <summary>
/// Nullable Blob class
/// </summary>
public class HNBlob
{
	private byte[] _fValue = null;
	private bool _fIsNull = true;

	/// <summary>
	/// xml wrapper
	/// </summary>
	[XmlText]
	public string XmlValue
	{
		get
		{ 
			return ((_fIsNull)?(null):(Convert.ToBase64String(_fValue)));
		}
		set
		{ 
			if (value!=null)
			{ 
				_fValue = Convert.FromBase64String(value);
				_fIsNull = false;
			}
			else
			{ 
				_fValue = null;
				_fIsNull = true;
			}
		}
	}

	[XmlIgnore]
	public byte[] Value
	{
		get
		{ return _fValue; }
		set
		{
			_fValue = value;
			_fIsNull = (value==null);
		}
	}

	[XmlIgnore]
	public bool IsNull
	{
		get
		{ return _fIsNull; }
		set
		{	if (value==true)
				_fValue = null;
			_fIsNull = value;
		}
	}

	/// <summary>
	/// default constructor
	/// </summary>
	public HNBlob()
	{
	}

	/// <summary>
	/// constructor taking byte[] argument as parameter
	/// </summary>
	/// <param name="Value"></param>
	public HNBlob(byte[] Value)
	{
		_fValue = Value;
		_fIsNull = (Value==null);
	}

	/// <summary>
	/// value init constructor
	/// </summary>
	/// <param name="Reader"></param>
	/// <param name="Index"></param>
	public HNBlob(SqlDataReader Reader, int Index)
	{	if (!Reader.IsDBNull(Index))
		{	// get the length of the blob
			// GetBytes with a null buffer returns the total length of the field.
			long blobSize = Reader.GetBytes(Index, 0, null, 0, 0); 
			// A zero-length field leaves the object null, the same as DBNull.
			if (blobSize > 0)
			{	// create the buffer
				byte[] barr = new byte[blobSize]; 
				long bytesRead = 0;
				int curPos = 0;
				// The field is read in chunks of 1024 bytes. The last chunk is trimmed; for
				// example, 2500 bytes are read as 1024, 1024 and 452.
				int curSzRw = 1024;
				// read the bytes out into byte array in chunks
				while (bytesRead < blobSize)
				{	if (bytesRead + curSzRw > blobSize)
						curSzRw = (int)(blobSize-bytesRead);
					bytesRead += Reader.GetBytes(Index, curPos, barr, curPos, curSzRw); 
					curPos += curSzRw; 
				}

				_fValue = barr;
				_fIsNull = false;
			}
		}
	}

	/// <summary>
	/// formats the value as string
	/// returns <null> if this object is null object
	/// </summary>
	/// <returns></returns>
	public override string  ToString()
	{
		if (_fIsNull==false)
			return Convert.ToBase64String(_fValue);
		else
			return "<null>";
	}

	/// <summary>
	/// object ToSql
	/// converts this object to a SqlBinary object if possible
	/// else returns database null
	/// </summary>
	/// <returns></returns>
	public object ToSql()
	{	if (!_fIsNull)
			return _fValue;
		else
			return Convert.DBNull;
	}

	/// <summary>
	/// updates the blob in the database
	/// </summary>
	/// <param name="identifier">database field name</param>
	/// <param name="command"></param>
	public void ToSqlPointer(String identifier, byte[] pointerValue, SqlCommand command)
	{
		// The identifier is placed directly into the SQL text. It is therefore checked for the
		// table.column form and restricted to letters, digits and the characters _.[]#$@.
		if (identifier == null)
			throw new ArgumentNullException(nameof(identifier));
		if (identifier.Length == 0)
			throw new ArgumentException(@"Empty identifier", nameof(identifier));
		int separatorIndex = identifier.IndexOf('.');
		int identifierLength = identifier.Length;
		// At least three characters are needed ("a.b"). The first dot must not be the first or
		// last character.
		if (identifierLength < (1+1+1) || separatorIndex < 1 || separatorIndex == (identifierLength-1))
			throw new ArgumentException(@"Invalid identifier format. Identifier must be formatted as <table-name>.<column-name>", nameof(identifier));
		foreach (char c in identifier)
		{	if (!Char.IsLetterOrDigit(c) && "_.[]#$@".IndexOf(c) < 0)
				throw new ArgumentException(@"Invalid identifier format. Identifier must be formatted as <table-name>.<column-name>", nameof(identifier));
		}

		// kan text/image field inline geupdatet worden dmv updatetext/writetext
		// die zitten niet in het transactional log
		//daarom kan hier met maximale snelheid geschreven worden
		// zie MSDN: WRITETEXT

		/* This is a sample query:
		 declare @tmp binary(16)
		 select @tmp = textptr( TextToBeUpdated ) 
		 from table_A
		 where <some condition>

		 updatetext table_A.TextToBeUpdated @tmp  0 NULL documentTextUni
		*/

		if (pointerValue == null)
			throw new ArgumentNullException(nameof(pointerValue));
		if (command == null)
			throw new ArgumentNullException(nameof(command));
		if (command.Connection == null)
			throw new ArgumentException(@"Command's SQL connection is null", nameof(command));
		if (command.Connection.State != System.Data.ConnectionState.Open)
			throw new ArgumentException(@"SQL connection is not open", "connection");

		// Removes all existing parameters from the command before the @pointer, @offset and @data
		// parameters are added.
		command.Parameters.Clear();
		SqlParameter p = command.Parameters.Add("@pointer", System.Data.SqlDbType.Binary, 16);
		p.Value = pointerValue;

		if (_fIsNull == true)
		{	// set blob field to null (write null)
			command.CommandText = $"writetext {identifier} @pointer null";
			command.ExecuteNonQuery();
		}
		else
		{	// Set a number of bytes to be send to the size of a full packet
			// Each updatetext call sends half of the network packet size. For example, a packet
			// size of 8000 gives 4000-byte chunks.
			int chunkSize = command.Connection.PacketSize / 2;
			byte[] barr = new byte[chunkSize];
			command.CommandText = $"updatetext {identifier} @pointer @offset null @data";
			SqlParameter offset = command.Parameters.Add("@offset", System.Data.SqlDbType.Int);
			offset.Value = 0;
			SqlParameter data = command.Parameters.Add("@data", System.Data.SqlDbType.Image, chunkSize);
			data.Value = barr;
			int fieldSize = _fValue.Length;

			int chunk = 0;
			try
			{	for (; chunkSize <= fieldSize; fieldSize -= chunkSize)
				{	Array.Copy(_fValue, chunk, barr, 0, chunkSize);
					command.ExecuteNonQuery();
					chunk += chunkSize;
					offset.Value = chunk;
				}

				// The remainder is sent from a smaller buffer, so no stale bytes from the last
				// full chunk are written. For example, 9000 bytes with 4000-byte chunks leaves
				// 1000.
				if (fieldSize > 0)
				{	barr = new byte[fieldSize];
					data.Value = barr;
					Array.Copy(_fValue, chunk, barr, 0, fieldSize);
					command.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{	String s = ex.Message;
				throw;
			}
		}
	}	// end of ToSqlPointer

	/// <summary>
	/// cast to array of bytes
	/// </summary>
	/// <param name="Operant"></param>
	/// <returns></returns>
	public static implicit operator byte[](HNBlob Operant)
	{	return Operant._fValue;
	}

	/// <summary>
	/// cast from array of bytes
	/// </summary>
	/// <param name="Operant"></param>
	/// <returns></returns>
	public static implicit operator HNBlob(byte[] Operant)
	{	return new HNBlob( Operant );
	}
}
}
