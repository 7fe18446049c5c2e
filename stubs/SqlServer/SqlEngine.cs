// Stand-in for SQL Server, part of stubs/SqlServer: runs one client's statements on SQLite. Each SQL Server
// database is the file <data folder>/<name>.db; another database named in a statement is ATTACHed. USE,
// CREATE/DROP DATABASE, sys.databases, SELECT @variable = ..., WRITETEXT/UPDATETEXT and FOR XML are done
// here; everything else goes to SQLite as rewritten by TSql. An SQLite error comes back as a SQL error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	class SqlEngine
	{
		readonly string dataFolder;
		string loginDatabase;
		SqliteConnection connection;
		SqliteTransaction transaction;
		readonly List<string> attached = new List<string>();
		public string Database;
		public long TransactionId;

		public SqlEngine(string dataFolder)
		{
			this.dataFolder = dataFolder;
		}

		public static string FormatDate(DateTime d)
		{
			return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
		}

		// The file of a database, found without regard to case; null if it doesn't exist.
		string FileOf(string name)
		{
			foreach (string file in Directory.GetFiles(dataFolder, "*.db"))
				if (string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase))
					return file;
			if (string.Equals(name, "master", StringComparison.OrdinalIgnoreCase))
				return Path.Combine(dataFolder, "master.db");
			return null;
		}

		public string Login(string database)
		{
			string error = Use(database);
			loginDatabase = Database;
			return error == null ? null : "Cannot open database \"" + database + "\" requested by the login. The login failed.";
		}

		string Use(string database)
		{
			string file = FileOf(database);
			if (file == null)
				return "Database '" + database + "' does not exist. Make sure that the name is entered correctly.";
			Close();
			bool created = !File.Exists(file);
			connection = new SqliteConnection("Data Source=" + file + ";Version=3;Default Timeout=30");
			connection.Open();
			if (created)
				Run("PRAGMA journal_mode=WAL");
			Database = file == null ? database : Path.GetFileNameWithoutExtension(file);
			return null;
		}

		public void Close()
		{
			if (connection != null)
				connection.Dispose();
			connection = null;
			transaction = null;
			attached.Clear();
		}

		public void Reset()
		{
			if (transaction != null)
				Rollback();
			if (!string.Equals(Database, loginDatabase, StringComparison.OrdinalIgnoreCase))
				Use(loginDatabase);
		}

		public string Begin()
		{
			if (transaction != null)
				return "A transaction is already open.";
			transaction = connection.BeginTransaction();
			TransactionId++;
			return null;
		}

		public string Commit()
		{
			if (transaction == null)
				return "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.";
			try
			{
				transaction.Commit();
			}
			catch (SqliteException e)
			{
				return e.Message;
			}
			finally
			{
				transaction = null;
			}
			return null;
		}

		public string Rollback()
		{
			if (transaction == null)
				return "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.";
			try
			{
				transaction.Rollback();
			}
			catch (SqliteException)
			{
				// SQLite already rolled back after an error.
			}
			transaction = null;
			return null;
		}

		SqliteCommand Command(string sql)
		{
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = sql;
			command.Transaction = transaction;
			return command;
		}

		void Run(string sql)
		{
			using (SqliteCommand command = Command(sql))
				command.ExecuteNonQuery();
		}

		// The schema under which another database is reachable, attached on first use.
		string Attach(string database)
		{
			if (string.Equals(database, Database, StringComparison.OrdinalIgnoreCase))
				return null;
			string file = FileOf(database);
			if (file == null)
				throw new SqliteException("Database '" + database + "' does not exist.");
			string schema = "\"" + database.Replace("\"", "\"\"") + "\"";
			if (!attached.Contains(database.ToLowerInvariant()))
			{
				using (SqliteCommand command = Command("ATTACH DATABASE @file AS " + schema))
				{
					command.Parameters.AddWithValue("@file", file);
					command.ExecuteNonQuery();
				}
				attached.Add(database.ToLowerInvariant());
			}
			return schema;
		}

		/// <summary>Runs a batch (its statements separated by ';'), with the RPC parameters if any, and
		/// writes the results. Output parameters come back as RETURNVALUE tokens.</summary>
		public void ExecuteBatch(string sql, Dictionary<string, Parameter> parameters, TokenWriter w)
		{
			bool rpc = parameters != null;
			Dictionary<string, object> variables = new Dictionary<string, object>();
			if (rpc)
				foreach (Parameter p in parameters.Values)
					variables[p.Name.ToLowerInvariant()] = p.Value;
			bool failed = false;
			try
			{
				foreach (List<Token> statement in TSql.Split(sql))
					Execute(statement, variables, w, rpc);
			}
			catch (Exception e)
			{
				string message = e.Message;
				if (e is SqliteException)
				{
					// Mono.Data.Sqlite repeats "SQLite error" and the message on several lines.
					List<string> lines = new List<string>();
					foreach (string line in message.Split('\n'))
						if (line.Trim().Length > 0 && line.Trim() != "SQLite error" && !lines.Contains(line.Trim()))
							lines.Add(line.Trim());
					message = string.Join(" ", lines);
				}
				w.Error(message.Contains("no such table") ? 208 : message.Contains("no such column") ? 207 : message.Contains("UNIQUE") ? 2627 : 50000, message, 1);
				failed = true;
			}
			if (!rpc)
			{
				w.Done(0xFD, failed ? 2 : 0, 0, 0);
				return;
			}
			w.ReturnStatus(failed ? 1 : 0);
			int ordinal = 2;
			foreach (Parameter p in parameters.Values)
			{
				if (p.Output)
				{
					object value = variables[p.Name.ToLowerInvariant()];
					// A TEXTPTR is the row's rowid, sent as a 16-byte pointer.
					if (p.Type.Tds == 0xA5 && value is long)
					{
						byte[] pointer = new byte[16];
						BitConverter.GetBytes((long)value).CopyTo(pointer, 0);
						value = pointer;
					}
					p.Value = value;
					w.ReturnValue(ordinal, p);
				}
				ordinal++;
			}
			w.Done(0xFE, failed ? 2 : 0, 0, 0);
		}

		void Execute(List<Token> t, Dictionary<string, object> variables, TokenWriter w, bool rpc)
		{
			byte done = rpc ? (byte)0xFF : (byte)0xFD;
			string first = t[0].Text.ToUpperInvariant();
			int second = TSql.Next(t, 0);
			if (first == "USE")
			{
				string old = Database;
				string error = Use(t[second].Text);
				if (error != null)
					throw new Exception(error);
				w.EnvChange(1, Database, old);
				w.Done(done, 1, 0, 0);
				return;
			}
			if ((first == "CREATE" || first == "DROP") && t[second].Is("DATABASE"))
			{
				string name = t[TSql.Next(t, second)].Text;
				string file = FileOf(name);
				if (first == "CREATE")
				{
					if (file != null)
						throw new Exception("Database '" + name + "' already exists. Choose a different database name.");
					using (SqliteConnection created = new SqliteConnection("Data Source=" + Path.Combine(dataFolder, name + ".db") + ";Version=3"))
					{
						created.Open();
						// Readers go on while another connection writes, as under SQL Server.
						using (SqliteCommand wal = created.CreateCommand())
						{
							wal.CommandText = "PRAGMA journal_mode=WAL";
							wal.ExecuteNonQuery();
						}
					}
				}
				else
				{
					if (file == null)
						throw new Exception("Cannot drop the database '" + name + "', because it does not exist.");
					File.Delete(file);
				}
				w.Done(done, 1, 0, 0);
				return;
			}
			if (first == "WRITETEXT" || first == "UPDATETEXT")
			{
				w.Done(done, 1 | 0x10, 0xC5, WriteText(t, variables));
				return;
			}
			// FOR XML RAW|AUTO [, ELEMENTS] [, XMLDATA] at the end of a SELECT.
			string xmlMode = null;
			bool elements = false, xmlData = false;
			for (int i = 0; i < t.Count; i++)
			{
				if (t[i].Is("FOR") && TSql.Next(t, i) < t.Count && t[TSql.Next(t, i)].Is("XML"))
				{
					for (int j = i; j < t.Count; j++)
					{
						elements |= t[j].Is("ELEMENTS");
						xmlData |= t[j].Is("XMLDATA");
						if (t[j].Is("RAW") || t[j].Is("AUTO")) xmlMode = t[j].Text.ToUpperInvariant();
					}
					t = t.GetRange(0, i);
					break;
				}
			}
			// SELECT @a = x, @b = y FROM ...: the values of the last row go into the variables.
			List<string> assigned = new List<string>();
			if (first == "SELECT" && t[second].Kind == Kind.Param && t[TSql.Next(t, second)].Is("="))
			{
				List<Token> rewritten = new List<Token>();
				int depth = 0;
				bool itemStart = true;
				for (int i = 0; i < t.Count; i++)
				{
					if (t[i].Is("(")) depth++;
					if (t[i].Is(")")) depth--;
					if (itemStart && t[i].Kind == Kind.Param && TSql.Next(t, i) < t.Count && t[TSql.Next(t, i)].Is("="))
					{
						assigned.Add(t[i].Text);
						i = TSql.Next(t, i);
						itemStart = false;
						continue;
					}
					if (t[i].Kind != Kind.Space)
						itemStart = depth == 0 && (t[i].Is(",") || t[i].Is("SELECT"));
					rewritten.Add(t[i]);
				}
				t = rewritten;
			}
			bool databases = false;
			for (int i = 0; i + 2 < t.Count; i++)
				if (t[i].Is("sys") && t[i + 1].Is(".") && t[i + 2].Is("databases"))
				{
					t[i] = new Token(Kind.Word, "temp.sys_databases");
					t.RemoveRange(i + 1, 2);
					databases = true;
				}
			if (databases)
			{
				Run("CREATE TEMP TABLE IF NOT EXISTS sys_databases (name TEXT COLLATE NOCASE, database_id INTEGER); DELETE FROM temp.sys_databases");
				int id = 1;
				foreach (string file in Directory.GetFiles(dataFolder, "*.db"))
					using (SqliteCommand insert = Command("INSERT INTO temp.sys_databases VALUES (@name, @id)"))
					{
						insert.Parameters.AddWithValue("@name", Path.GetFileNameWithoutExtension(file));
						insert.Parameters.AddWithValue("@id", id++);
						insert.ExecuteNonQuery();
					}
			}
			string element = xmlMode == "AUTO" ? FromName(t) : "row";
			using (SqliteCommand command = Command(TSql.ToSqlite(t, Attach)))
			{
				foreach (Token token in t)
					if (token.Kind == Kind.Param && !command.Parameters.Contains(token.Text))
					{
						object value;
						variables.TryGetValue(token.Text, out value);
						command.Parameters.AddWithValue(token.Text, Bindable(value));
					}
				using (SqliteDataReader reader = command.ExecuteReader())
				{
					if (reader.FieldCount == 0)
					{
						int affected = reader.RecordsAffected;
						w.Done(done, 1 | 0x10, 0xC3, Math.Max(affected, 0));
						return;
					}
					string[] names = new string[reader.FieldCount];
					string[] declared = new string[reader.FieldCount];
					for (int i = 0; i < names.Length; i++)
					{
						names[i] = reader.GetName(i);
						declared[i] = (reader.GetDataTypeName(i) ?? "").ToUpperInvariant();
					}
					List<object[]> rows = new List<object[]>();
					while (reader.Read())
					{
						object[] row = new object[names.Length];
						for (int i = 0; i < row.Length; i++)
							row[i] = Read(reader, i);
						rows.Add(row);
					}
					ColumnType[] types = new ColumnType[names.Length];
					for (int i = 0; i < types.Length; i++)
						types[i] = TypeOf(declared[i], rows, i);
					if (assigned.Count > 0)
					{
						foreach (object[] row in rows)
							for (int i = 0; i < assigned.Count && i < row.Length; i++)
								variables[assigned[i]] = row[i];
						w.Done(done, 1 | 0x10, 0xC1, rows.Count);
						return;
					}
					if (xmlMode != null)
					{
						string xml = ForXml(element, names, types, rows, elements, xmlData);
						ColumnType xmlType = new ColumnType(0xF1, 0xFFFF);
						w.ColMetadata(new[] { "XML_F52E2B61-18A1-11d1-B105-00805F49916B" }, new[] { xmlType });
						if (xml.Length > 0)
							w.Row(new object[] { xml }, new[] { xmlType });
						w.Done(done, 1 | 0x10, 0xC1, xml.Length > 0 ? 1 : 0);
						return;
					}
					w.ColMetadata(names, types);
					foreach (object[] row in rows)
						w.Row(row, types);
					w.Done(done, 1 | 0x10, 0xC1, rows.Count);
				}
			}
		}

		static object Bindable(object value)
		{
			if (value is DateTime)
				return FormatDate((DateTime)value);
			if (value is bool)
				return (bool)value ? 1L : 0L;
			return value ?? DBNull.Value;
		}

		static object Read(SqliteDataReader reader, int i)
		{
			if (reader.IsDBNull(i))
				return null;
			try
			{
				return reader.GetValue(i);
			}
			catch (Exception)
			{
				return reader.GetString(i);
			}
		}

		// The TDS type of a result column: from its declared SQLite type, else from its values.
		static ColumnType TypeOf(string declared, List<object[]> rows, int column)
		{
			bool big = false, wide = false;
			Type type = null;
			foreach (object[] row in rows)
			{
				object v = row[column];
				if (v == null) continue;
				if (type == null) type = v.GetType();
				if (v is long && ((long)v > int.MaxValue || (long)v < int.MinValue)) wide = true;
				if (v is string && ((string)v).Length > 4000) big = true;
				if (v is byte[] && ((byte[])v).Length > 8000) big = true;
			}
			if (declared.Contains("BIGINT")) return new ColumnType(0x26, 8);
			if (declared.Contains("SMALLINT")) return new ColumnType(0x26, 2);
			if (declared.Contains("TINYINT")) return new ColumnType(0x26, 1);
			if (declared.Contains("BIT")) return new ColumnType(0x68, 1);
			if (declared.Contains("INT")) return new ColumnType(0x26, 4);
			if (declared.Contains("DATE")) return new ColumnType(0x6F, 8);
			if (declared.Contains("FLOAT") || declared.Contains("REAL") || declared.Contains("DOUBLE") || declared.Contains("DECIMAL") || declared.Contains("NUMERIC") || declared.Contains("MONEY"))
				return new ColumnType(0x6D, 8);
			if (declared.Contains("IMAGE") || declared.Contains("BINARY") || declared.Contains("BLOB"))
				return new ColumnType(0xA5, big || declared.Contains("IMAGE") || declared.Contains("MAX") ? 0xFFFF : 8000);
			if (declared.Contains("CHAR") || declared.Contains("TEXT") || declared.Contains("XML") || declared.Contains("UNIQUEIDENTIFIER"))
				return new ColumnType(0xE7, big || declared.Contains("TEXT") || declared.Contains("MAX") || declared.Contains("XML") ? 0xFFFF : 8000);
			if (type == typeof(long) || type == typeof(int) || type == typeof(short) || type == typeof(byte)) return new ColumnType(0x26, wide ? 8 : 4);
			if (type == typeof(double) || type == typeof(float) || type == typeof(decimal)) return new ColumnType(0x6D, 8);
			if (type == typeof(bool)) return new ColumnType(0x68, 1);
			if (type == typeof(DateTime)) return new ColumnType(0x6F, 8);
			if (type == typeof(byte[])) return new ColumnType(0xA5, big ? 0xFFFF : 8000);
			return new ColumnType(0xE7, big ? 0xFFFF : 8000);
		}

		// FOR XML AUTO names each row after the table (or its alias) of the FROM clause.
		static string FromName(List<Token> t)
		{
			for (int i = 0; i < t.Count; i++)
				if (t[i].Is("FROM"))
				{
					int n = TSql.Next(t, i);
					while (TSql.Next(t, n) < t.Count && t[TSql.Next(t, n)].Is("."))
						n = TSql.Next(t, TSql.Next(t, n));
					string name = t[n].Text;
					int alias = TSql.Next(t, n);
					if (alias < t.Count && t[alias].Is("AS"))
						return t[TSql.Next(t, alias)].Text;
					if (alias < t.Count && t[alias].IsName && !t[alias].Is("WHERE") && !t[alias].Is("ORDER") && !t[alias].Is("GROUP") && !t[alias].Is("INNER") && !t[alias].Is("LEFT") && !t[alias].Is("JOIN"))
						return t[alias].Text;
					return name;
				}
			return "row";
		}

		static string ForXml(string element, string[] names, ColumnType[] types, List<object[]> rows, bool elements, bool xmlData)
		{
			StringBuilder sb = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment, OmitXmlDeclaration = true };
			using (XmlWriter x = XmlWriter.Create(sb, settings))
			{
				if (xmlData && rows.Count > 0)
				{
					x.WriteStartElement("Schema", "urn:schemas-microsoft-com:xml-data");
					x.WriteAttributeString("name", "Schema1");
					x.WriteAttributeString("xmlns", "dt", null, "urn:schemas-microsoft-com:datatypes");
					x.WriteStartElement("ElementType", "urn:schemas-microsoft-com:xml-data");
					x.WriteAttributeString("name", XmlConvert.EncodeLocalName(element));
					x.WriteAttributeString("content", elements ? "eltOnly" : "empty");
					x.WriteAttributeString("model", "closed");
					for (int i = 0; i < names.Length; i++)
					{
						x.WriteStartElement(elements ? "ElementType" : "AttributeType", "urn:schemas-microsoft-com:xml-data");
						x.WriteAttributeString("name", XmlConvert.EncodeLocalName(names[i]));
						x.WriteAttributeString("type", "urn:schemas-microsoft-com:datatypes", XdrType(types[i]));
						x.WriteEndElement();
					}
					for (int i = 0; i < names.Length; i++)
					{
						x.WriteStartElement(elements ? "element" : "attribute", "urn:schemas-microsoft-com:xml-data");
						x.WriteAttributeString("type", XmlConvert.EncodeLocalName(names[i]));
						x.WriteEndElement();
					}
					x.WriteEndElement();
					x.WriteEndElement();
				}
				string ns = xmlData ? "x-schema:#Schema1" : "";
				foreach (object[] row in rows)
				{
					x.WriteStartElement(XmlConvert.EncodeLocalName(element), ns);
					for (int i = 0; i < names.Length; i++)
					{
						if (row[i] == null) continue;
						if (elements)
							x.WriteElementString(XmlConvert.EncodeLocalName(names[i]), ns, XmlValue(row[i], types[i]));
						else
							x.WriteAttributeString(XmlConvert.EncodeLocalName(names[i]), XmlValue(row[i], types[i]));
					}
					x.WriteEndElement();
				}
			}
			return sb.ToString();
		}

		static string XdrType(ColumnType t)
		{
			switch (t.Tds)
			{
				case 0x26: return t.Length == 8 ? "i8" : t.Length == 2 ? "i2" : t.Length == 1 ? "ui1" : "i4";
				case 0x68: return "boolean";
				case 0x6F: return "dateTime";
				case 0x6D: return "r8";
				case 0xA5: return "bin.base64";
				default: return "string";
			}
		}

		static string XmlValue(object v, ColumnType t)
		{
			if (v is byte[]) return Convert.ToBase64String((byte[])v);
			if (t.Tds == 0x68) return Convert.ToBoolean(v) ? "1" : "0";
			if (t.Tds == 0x6F)
				return (v is DateTime ? (DateTime)v : DateTime.Parse(v.ToString(), CultureInfo.InvariantCulture)).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
			return Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		// WRITETEXT table.column @pointer data|NULL and UPDATETEXT table.column @pointer offset delete data:
		// the pointer is the row's rowid (see TEXTPTR in TSql); the new value is spliced here.
		long WriteText(List<Token> t, Dictionary<string, object> variables)
		{
			List<Token> words = t.FindAll(x => x.Kind != Kind.Space);
			int dot = words.FindIndex(x => x.Is("."));
			string table = TSql.ToSqlite(words.GetRange(1, dot - 1), Attach);
			string column = TSql.ToSqlite(words.GetRange(dot + 1, 1), Attach);
			List<object> args = new List<object>();
			for (int i = dot + 2; i < words.Count; i++)
			{
				if (words[i].Is("WITH") || words[i].Is("LOG")) continue;
				object value = null;
				if (words[i].Kind == Kind.Param) variables.TryGetValue(words[i].Text, out value);
				else if (words[i].Kind == Kind.Number) value = long.Parse(words[i].Text);
				else if (words[i].Kind == Kind.String) value = words[i].Text.Substring(1, words[i].Text.Length - 2).Replace("''", "'");
				else if (words[i].Kind == Kind.Hex) value = Hex(words[i].Text);
				args.Add(value);
			}
			byte[] pointer = args[0] as byte[];
			if (pointer == null || pointer.Length < 8)
				throw new Exception("NULL textptr (text, ntext, or image pointer) passed to " + t[0].Text.ToUpperInvariant() + " function.");
			long rowid = BitConverter.ToInt64(pointer, 0);
			object data;
			if (t[0].Is("WRITETEXT"))
				data = args[1];
			else
			{
				object current;
				using (SqliteCommand select = Command("SELECT " + column + " FROM " + table + " WHERE rowid = @rowid"))
				{
					select.Parameters.AddWithValue("@rowid", rowid);
					current = select.ExecuteScalar();
				}
				object inserted = args[3];
				if (inserted is string || current is string)
				{
					string text = current is byte[] ? Encoding.UTF8.GetString((byte[])current) : current is string ? (string)current : "";
					string add = inserted is byte[] ? Encoding.UTF8.GetString((byte[])inserted) : (string)inserted ?? "";
					int offset = args[1] == null ? text.Length : Convert.ToInt32(args[1]);
					int remove = args[2] == null ? text.Length - offset : Convert.ToInt32(args[2]);
					data = text.Remove(offset, remove).Insert(offset, add);
				}
				else
				{
					List<byte> bytes = new List<byte>(current as byte[] ?? new byte[0]);
					byte[] add = inserted as byte[] ?? new byte[0];
					int offset = args[1] == null ? bytes.Count : Convert.ToInt32(args[1]);
					int remove = args[2] == null ? bytes.Count - offset : Convert.ToInt32(args[2]);
					bytes.RemoveRange(offset, remove);
					bytes.InsertRange(offset, add);
					data = bytes.ToArray();
				}
			}
			using (SqliteCommand update = Command("UPDATE " + table + " SET " + column + " = @data WHERE rowid = @rowid"))
			{
				update.Parameters.AddWithValue("@data", data ?? DBNull.Value);
				update.Parameters.AddWithValue("@rowid", rowid);
				return update.ExecuteNonQuery();
			}
		}

		static byte[] Hex(string hex)
		{
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber);
			return bytes;
		}
	}
}
