// Stand-in for SQL Server, part of stubs/SqlServer: one client connection. It speaks TDS 7.4 as far as
// System.Data.SqlClient needs it (PRELOGIN, LOGIN7, SQL batches, RPC sp_executesql, transaction manager
// requests) and hands the statements to SqlEngine, which runs them on SQLite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
	class TdsSession
	{
		const int PacketSize = 4096;
		readonly Stream stream;
		readonly SqlEngine engine;

		public TdsSession(Stream stream, SqlEngine engine)
		{
			this.stream = stream;
			this.engine = engine;
		}

		public void Run()
		{
			byte type, status;
			byte[] message;
			while ((message = ReadMessage(out type, out status)) != null)
			{
				TokenWriter w = new TokenWriter();
				// RESETCONNECTION and RESETCONNECTIONSKIPTRAN: a pooled connection is handed out again.
				if ((status & 0x18) != 0)
					engine.Reset();
				switch (type)
				{
					case 0x12: Send(PreLoginResponse()); continue;
					case 0x10: Login(message, w); break;
					case 0x01: engine.ExecuteBatch(Encoding.Unicode.GetString(message, HeadersLength(message), message.Length - HeadersLength(message)), null, w); break;
					case 0x03: Rpc(message, w); break;
					case 0x0E: TransactionManager(message, w); break;
					case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
					default: w.Error(0, "Unsupported TDS message type " + type, 0); w.Done(0xFD, 2, 0, 0); break;
				}
				Send(w.ToArray());
			}
		}

		byte[] ReadMessage(out byte type, out byte status)
		{
			MemoryStream body = new MemoryStream();
			type = 0;
			status = 0;
			byte[] header = new byte[8];
			while (true)
			{
				if (!ReadFully(header, 8))
					return null;
				type = header[0];
				status |= header[1];
				int length = (header[2] << 8) | header[3];
				byte[] data = new byte[length - 8];
				if (!ReadFully(data, data.Length))
					return null;
				body.Write(data, 0, data.Length);
				if ((header[1] & 0x01) != 0)
					return body.ToArray();
			}
		}

		bool ReadFully(byte[] buffer, int count)
		{
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(buffer, read, count - read);
				if (n <= 0)
					return false;
				read += n;
			}
			return true;
		}

		void Send(byte[] data)
		{
			int offset = 0;
			byte packetId = 1;
			do
			{
				int chunk = Math.Min(PacketSize - 8, data.Length - offset);
				int length = chunk + 8;
				byte[] packet = new byte[length];
				packet[0] = 0x04;
				packet[1] = (byte)(offset + chunk >= data.Length ? 1 : 0);
				packet[2] = (byte)(length >> 8);
				packet[3] = (byte)length;
				packet[6] = packetId++;
				Buffer.BlockCopy(data, offset, packet, 8, chunk);
				stream.Write(packet, 0, length);
				offset += chunk;
			} while (offset < data.Length);
			stream.Flush();
		}

		static int HeadersLength(byte[] message)
		{
			return BitConverter.ToInt32(message, 0);
		}

		static byte[] PreLoginResponse()
		{
			// VERSION, ENCRYPTION (not supported), INSTOPT, THREADID (empty), MARS (off), terminator.
			byte[][] options = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
			MemoryStream ms = new MemoryStream();
			int offset = options.Length * 5 + 1;
			for (int i = 0; i < options.Length; i++)
			{
				ms.WriteByte((byte)i);
				ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
				ms.WriteByte((byte)(options[i].Length >> 8)); ms.WriteByte((byte)options[i].Length);
				offset += options[i].Length;
			}
			ms.WriteByte(0xFF);
			foreach (byte[] option in options)
				ms.Write(option, 0, option.Length);
			return ms.ToArray();
		}

		void Login(byte[] m, TokenWriter w)
		{
			int offset = BitConverter.ToUInt16(m, 68);
			int length = BitConverter.ToUInt16(m, 70);
			string database = Encoding.Unicode.GetString(m, offset, length * 2);
			if (database.Length == 0)
				database = "master";
			string error = engine.Login(database);
			if (error != null)
			{
				w.Error(4060, error, 0);
				w.Done(0xFD, 2, 0, 0);
				return;
			}
			w.EnvChange(1, engine.Database, "master");
			w.EnvChangeCollation();
			w.EnvChange(2, "us_english", "");
			w.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
			w.LoginAck();
			w.Done(0xFD, 0, 0, 0);
		}

		void Rpc(byte[] m, TokenWriter tw)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(m));
			r.BaseStream.Position = HeadersLength(m);
			int nameLength = r.ReadUInt16();
			string procedure = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
			r.ReadUInt16();
			List<Parameter> positional = new List<Parameter>();
			while (r.BaseStream.Position < m.Length)
				positional.Add(Parameter.Read(r));
			if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || positional.Count == 0)
			{
				tw.Error(2812, "Could not find stored procedure '" + procedure + "'.", 0);
				tw.Done(0xFD, 2, 0, 0);
				return;
			}
			Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>(StringComparer.OrdinalIgnoreCase);
			for (int i = 2; i < positional.Count; i++)
				parameters[positional[i].Name] = positional[i];
			engine.ExecuteBatch((string)positional[0].Value, parameters, tw);
		}

		void TransactionManager(byte[] m, TokenWriter w)
		{
			int request = BitConverter.ToUInt16(m, HeadersLength(m));
			string error = null;
			switch (request)
			{
				case 5: error = engine.Begin(); if (error == null) w.EnvChangeTransaction(8, engine.TransactionId); break;
				case 7: error = engine.Commit(); if (error == null) w.EnvChangeTransaction(9, engine.TransactionId); break;
				case 8: error = engine.Rollback(); if (error == null) w.EnvChangeTransaction(10, engine.TransactionId); break;
				default: error = "Unsupported transaction manager request " + request; break;
			}
			if (error != null)
				w.Error(3902, error, 0);
			w.Done(0xFD, error == null ? 0 : 2, 0, 0);
		}
	}

	/// <summary>An RPC parameter: its name, whether it is an output parameter, its TDS type and value.</summary>
	class Parameter
	{
		public string Name;
		public bool Output;
		public ColumnType Type;
		public object Value;

		public static Parameter Read(BinaryReader r)
		{
			Parameter p = new Parameter();
			p.Name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
			p.Output = (r.ReadByte() & 1) != 0;
			byte t = r.ReadByte();
			int max = 0;
			byte scale = 0;
			Encoding text = null;
			switch (t)
			{
				case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24: case 0x3A:
					max = r.ReadByte(); break;
				case 0x6A: case 0x6C:
					max = r.ReadByte(); r.ReadByte(); scale = r.ReadByte(); break;
				case 0x29: case 0x2A: case 0x2B:
					scale = r.ReadByte(); break;
				case 0x28: break;
				case 0xE7: case 0xEF:
					max = r.ReadUInt16(); r.ReadBytes(5); text = Encoding.Unicode; break;
				case 0xA7: case 0xAF:
					max = r.ReadUInt16(); r.ReadBytes(5); text = Latin; break;
				case 0xA5: case 0xAD:
					max = r.ReadUInt16(); break;
				case 0x63: r.ReadInt32(); r.ReadBytes(5); text = Encoding.Unicode; max = -1; break;
				case 0x23: r.ReadInt32(); r.ReadBytes(5); text = Latin; max = -1; break;
				case 0x22: r.ReadInt32(); max = -1; break;
				case 0xF1: r.ReadByte(); text = Encoding.Unicode; max = 0xFFFF; break;
				default: throw new NotSupportedException("TDS parameter type " + t);
			}
			p.Type = ColumnType.ForParameter(t, max);
			byte[] data;
			if (max == -1)
			{
				int length = r.ReadInt32();
				data = length < 0 ? null : r.ReadBytes(length);
			}
			else if (max == 0xFFFF)
				data = ReadPlp(r);
			else if (t == 0xE7 || t == 0xEF || t == 0xA7 || t == 0xAF || t == 0xA5 || t == 0xAD)
			{
				int length = r.ReadUInt16();
				data = length == 0xFFFF ? null : r.ReadBytes(length);
			}
			else
			{
				int length = r.ReadByte();
				data = length == 0 ? null : r.ReadBytes(length);
			}
			p.Value = data == null ? null : Decode(t, data, scale, text);
			return p;
		}

		static readonly Encoding Latin = Encoding.GetEncoding(28591);

		static byte[] ReadPlp(BinaryReader r)
		{
			ulong total = r.ReadUInt64();
			if (total == ulong.MaxValue)
				return null;
			MemoryStream ms = new MemoryStream();
			int chunk;
			while ((chunk = r.ReadInt32()) > 0)
				ms.Write(r.ReadBytes(chunk), 0, chunk);
			return ms.ToArray();
		}

		static object Decode(byte t, byte[] d, byte scale, Encoding text)
		{
			if (text != null)
				return text.GetString(d);
			switch (t)
			{
				case 0x26:
					return d.Length == 1 ? d[0] : d.Length == 2 ? BitConverter.ToInt16(d, 0) : d.Length == 4 ? BitConverter.ToInt32(d, 0) : BitConverter.ToInt64(d, 0);
				case 0x68: return d[0] != 0 ? 1L : 0L;
				case 0x6D: return d.Length == 4 ? BitConverter.ToSingle(d, 0) : BitConverter.ToDouble(d, 0);
				case 0x6F: case 0x3A:
					if (d.Length == 4)
						return SqlEngine.FormatDate(new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(d, 0)).AddMinutes(BitConverter.ToUInt16(d, 2)));
					return SqlEngine.FormatDate(new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(d, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(d, 4) / 0.3)));
				case 0x6E:
					long money = d.Length == 4 ? BitConverter.ToInt32(d, 0) : ((long)BitConverter.ToInt32(d, 0) << 32) | BitConverter.ToUInt32(d, 4);
					return money / 10000.0;
				case 0x6A: case 0x6C:
					decimal value = 0;
					for (int i = d.Length - 1; i >= 1; i--)
						value = value * 256 + d[i];
					for (int i = 0; i < scale; i++)
						value /= 10;
					return (double)(d[0] == 1 ? value : -value);
				case 0x24: return new Guid(d).ToString().ToUpperInvariant();
				case 0x28: return SqlEngine.FormatDate(new DateTime(1, 1, 1).AddDays(d[0] | d[1] << 8 | d[2] << 16));
				case 0x2A:
				{
					long ticks = 0;
					for (int i = d.Length - 4; i >= 0; i--)
						ticks = ticks * 256 + d[i];
					for (int i = scale; i < 7; i++)
						ticks *= 10;
					int days = d[d.Length - 3] | d[d.Length - 2] << 8 | d[d.Length - 1] << 16;
					return SqlEngine.FormatDate(new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks));
				}
				default: return d;
			}
		}
	}
}
