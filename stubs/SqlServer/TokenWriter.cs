// Stand-in for SQL Server, part of stubs/SqlServer: writes the TDS tokens that SqlClient reads (LOGINACK,
// ENVCHANGE, COLMETADATA, ROW, RETURNVALUE, DONE, ERROR) and the column types the results are sent in.
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
	/// <summary>The TDS type a column or output parameter is sent as.</summary>
	class ColumnType
	{
		public byte Tds;      // 0x26 INTN, 0x68 BITN, 0x6F DATETIMN, 0x6D FLTN, 0xE7 NVARCHAR, 0xA5 BIGVARBINARY, 0xF1 XML
		public int Length;    // INTN byte length; for NVARCHAR and BIGVARBINARY 0xFFFF means (max)

		public ColumnType(byte tds, int length)
		{
			Tds = tds;
			Length = length;
		}

		public bool IsPlp { get { return Tds == 0xF1 || ((Tds == 0xE7 || Tds == 0xA5) && Length == 0xFFFF); } }

		public static ColumnType ForParameter(byte t, int max)
		{
			switch (t)
			{
				case 0x26: return new ColumnType(0x26, max);
				case 0x68: return new ColumnType(0x68, 1);
				case 0x6D: case 0x6A: case 0x6C: case 0x6E: return new ColumnType(0x6D, 8);
				case 0x6F: case 0x3A: case 0x28: case 0x2A: case 0x2B: return new ColumnType(0x6F, 8);
				case 0xA5: case 0xAD: return new ColumnType(0xA5, max == 0xFFFF ? 0xFFFF : 8000);
				case 0x22: return new ColumnType(0xA5, 0xFFFF);
				default: return new ColumnType(0xE7, max == 0xFFFF || max == -1 ? 0xFFFF : 8000);
			}
		}
	}

	class TokenWriter
	{
		static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
		readonly MemoryStream ms = new MemoryStream();
		readonly BinaryWriter w;

		public TokenWriter()
		{
			w = new BinaryWriter(ms, Encoding.Unicode);
		}

		public byte[] ToArray()
		{
			w.Flush();
			return ms.ToArray();
		}

		void BVarChar(string s)
		{
			w.Write((byte)s.Length);
			w.Write(Encoding.Unicode.GetBytes(s));
		}

		void UsVarChar(string s)
		{
			w.Write((ushort)s.Length);
			w.Write(Encoding.Unicode.GetBytes(s));
		}

		// Writes a token whose body starts with a USHORT length, filled in after the body.
		long BeginLength()
		{
			w.Write((ushort)0);
			return ms.Position;
		}

		void EndLength(long start)
		{
			long end = ms.Position;
			ms.Position = start - 2;
			w.Write((ushort)(end - start));
			ms.Position = end;
		}

		public void EnvChange(byte type, string newValue, string oldValue)
		{
			w.Write((byte)0xE3);
			long start = BeginLength();
			w.Write(type);
			BVarChar(newValue);
			BVarChar(oldValue);
			EndLength(start);
		}

		public void EnvChangeCollation()
		{
			w.Write((byte)0xE3);
			long start = BeginLength();
			w.Write((byte)7);
			w.Write((byte)5);
			w.Write(Collation);
			w.Write((byte)0);
			EndLength(start);
		}

		// 8 begins a transaction (new value), 9 commits and 10 rolls back (old value).
		public void EnvChangeTransaction(byte type, long id)
		{
			w.Write((byte)0xE3);
			long start = BeginLength();
			w.Write(type);
			if (type == 8)
			{
				w.Write((byte)8); w.Write(id); w.Write((byte)0);
			}
			else
			{
				w.Write((byte)0); w.Write((byte)8); w.Write(id);
			}
			EndLength(start);
		}

		public void LoginAck()
		{
			w.Write((byte)0xAD);
			long start = BeginLength();
			w.Write((byte)1);
			w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
			BVarChar("Microsoft SQL Server");
			w.Write(new byte[] { 11, 0, 0, 0 });
			EndLength(start);
		}

		public void Error(int number, string message, int line)
		{
			w.Write((byte)0xAA);
			long start = BeginLength();
			w.Write(number);
			w.Write((byte)1);
			w.Write((byte)16);
			UsVarChar(message);
			BVarChar("SqlServerStandIn");
			BVarChar("");
			w.Write(line);
			EndLength(start);
		}

		public void Done(byte token, int status, int command, long count)
		{
			w.Write(token);
			w.Write((ushort)status);
			w.Write((ushort)command);
			w.Write(count);
		}

		public void ReturnStatus(int value)
		{
			w.Write((byte)0x79);
			w.Write(value);
		}

		void TypeInfo(ColumnType t)
		{
			w.Write(t.Tds);
			switch (t.Tds)
			{
				case 0x26: case 0x68: case 0x6F: case 0x6D: w.Write((byte)t.Length); break;
				case 0xE7: w.Write((ushort)t.Length); w.Write(Collation); break;
				case 0xA5: w.Write((ushort)t.Length); break;
				case 0xF1: w.Write((byte)0); break;
			}
		}

		public void ColMetadata(string[] names, ColumnType[] types)
		{
			w.Write((byte)0x81);
			w.Write((ushort)names.Length);
			for (int i = 0; i < names.Length; i++)
			{
				w.Write(0);
				w.Write((ushort)0x0009); // nullable, updatable unknown
				TypeInfo(types[i]);
				BVarChar(names[i]);
			}
		}

		public void Row(object[] values, ColumnType[] types)
		{
			w.Write((byte)0xD1);
			for (int i = 0; i < values.Length; i++)
				Value(types[i], values[i]);
		}

		public void ReturnValue(int ordinal, Parameter p)
		{
			w.Write((byte)0xAC);
			w.Write((ushort)ordinal);
			BVarChar(p.Name);
			w.Write((byte)1);
			w.Write(0);
			w.Write((ushort)0x0009);
			TypeInfo(p.Type);
			Value(p.Type, p.Value);
		}

		void Value(ColumnType t, object v)
		{
			if (v == null || v is DBNull)
			{
				if (t.IsPlp)
					w.Write(ulong.MaxValue);
				else if (t.Tds == 0xE7 || t.Tds == 0xA5)
					w.Write((ushort)0xFFFF);
				else
					w.Write((byte)0);
				return;
			}
			switch (t.Tds)
			{
				case 0x26:
					long n = Convert.ToInt64(v);
					w.Write((byte)t.Length);
					if (t.Length == 1) w.Write((byte)n);
					else if (t.Length == 2) w.Write((short)n);
					else if (t.Length == 4) w.Write((int)n);
					else w.Write(n);
					break;
				case 0x68:
					w.Write((byte)1);
					w.Write((byte)(Convert.ToBoolean(v is string ? (object)((string)v != "0" && ((string)v).ToLowerInvariant() != "false") : v) ? 1 : 0));
					break;
				case 0x6D:
					w.Write((byte)8);
					w.Write(Convert.ToDouble(v));
					break;
				case 0x6F:
					DateTime d = v is DateTime ? (DateTime)v : DateTime.Parse(Convert.ToString(v), System.Globalization.CultureInfo.InvariantCulture);
					uint ticks = (uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
					w.Write((byte)8);
					w.Write((d.Date - new DateTime(1900, 1, 1)).Days);
					w.Write(ticks);
					break;
				default:
					byte[] data = v as byte[];
					if (data == null)
						data = Encoding.Unicode.GetBytes(v is DateTime ? SqlEngine.FormatDate((DateTime)v) : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
					if (t.IsPlp)
					{
						w.Write((ulong)data.Length);
						if (data.Length > 0)
						{
							w.Write(data.Length);
							w.Write(data);
						}
						w.Write(0);
					}
					else
					{
						w.Write((ushort)data.Length);
						w.Write(data);
					}
					break;
			}
		}
	}
}
