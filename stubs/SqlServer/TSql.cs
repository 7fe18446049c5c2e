// Stand-in for SQL Server, part of stubs/SqlServer: splits a T-SQL batch into statements and rewrites the
// T-SQL this suite sends into SQLite's dialect: [names], N'..', 0x.., dbo. and database prefixes, TOP,
// GETDATE(), ISNULL, LEN, SUBSTRING, CONVERT, DATEDIFF(day), TEXTPTR, '+' on strings, numbers quoted as
// strings, and the char types of CREATE TABLE (case-insensitive, as SQL Server's default collation).
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServerStandIn
{
	enum Kind { Space, Word, Name, String, Number, Hex, Param, Op }

	class Token
	{
		public Kind Kind;
		public string Text;   // Name: the bare name; String: with its quotes; Param: lower case

		public Token(Kind kind, string text)
		{
			Kind = kind;
			Text = text;
		}

		public bool Is(string word)
		{
			return (Kind == Kind.Word || Kind == Kind.Op) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
		}

		public bool IsName { get { return Kind == Kind.Word || Kind == Kind.Name; } }
	}

	static class TSql
	{
		public static List<List<Token>> Split(string sql)
		{
			List<List<Token>> statements = new List<List<Token>>();
			List<Token> current = new List<Token>();
			int depth = 0;
			foreach (Token t in Tokenize(sql))
			{
				if (t.Is("(")) depth++;
				if (t.Is(")")) depth--;
				if (t.Is(";") && depth == 0)
				{
					Add(statements, current);
					current = new List<Token>();
				}
				else
					current.Add(t);
			}
			Add(statements, current);
			return statements;
		}

		static void Add(List<List<Token>> statements, List<Token> tokens)
		{
			while (tokens.Count > 0 && tokens[tokens.Count - 1].Kind == Kind.Space)
				tokens.RemoveAt(tokens.Count - 1);
			while (tokens.Count > 0 && tokens[0].Kind == Kind.Space)
				tokens.RemoveAt(0);
			if (tokens.Count > 0)
				statements.Add(tokens);
		}

		static List<Token> Tokenize(string s)
		{
			List<Token> tokens = new List<Token>();
			int i = 0;
			while (i < s.Length)
			{
				char c = s[i];
				int start = i;
				if (char.IsWhiteSpace(c))
				{
					while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
					tokens.Add(new Token(Kind.Space, " "));
				}
				else if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
				{
					while (i < s.Length && s[i] != '\n') i++;
					tokens.Add(new Token(Kind.Space, " "));
				}
				else if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
				{
					int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
					i = end < 0 ? s.Length : end + 2;
					tokens.Add(new Token(Kind.Space, " "));
				}
				else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
				{
					if (c != '\'') { i++; start++; }
					i++;
					while (i < s.Length && !(s[i] == '\'' && (i + 1 >= s.Length || s[i + 1] != '\''))) i += s[i] == '\'' ? 2 : 1;
					i++;
					tokens.Add(new Token(Kind.String, s.Substring(start, Math.Min(i, s.Length) - start)));
				}
				else if (c == '[' || c == '"')
				{
					char close = c == '[' ? ']' : '"';
					StringBuilder name = new StringBuilder();
					i++;
					while (i < s.Length && !(s[i] == close && (i + 1 >= s.Length || s[i + 1] != close)))
					{
						name.Append(s[i]);
						i += s[i] == close ? 2 : 1;
					}
					i++;
					tokens.Add(new Token(Kind.Name, name.ToString()));
				}
				else if (c == '0' && i + 1 < s.Length && (s[i + 1] == 'x' || s[i + 1] == 'X'))
				{
					i += 2;
					while (i < s.Length && Uri.IsHexDigit(s[i])) i++;
					tokens.Add(new Token(Kind.Hex, s.Substring(start + 2, i - start - 2)));
				}
				else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
				{
					while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
					tokens.Add(new Token(Kind.Number, s.Substring(start, i - start)));
				}
				else if (c == '@')
				{
					i++;
					while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
					tokens.Add(new Token(Kind.Param, s.Substring(start, i - start).ToLowerInvariant()));
				}
				else if (char.IsLetter(c) || c == '_' || c == '#')
				{
					while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$')) i++;
					tokens.Add(new Token(Kind.Word, s.Substring(start, i - start)));
				}
				else
				{
					string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
					int length = two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "||" ? 2 : 1;
					i += length;
					tokens.Add(new Token(Kind.Op, s.Substring(start, length)));
				}
			}
			return tokens;
		}

		public static int Next(List<Token> t, int i)
		{
			i++;
			while (i < t.Count && t[i].Kind == Kind.Space) i++;
			return i;
		}

		static int Previous(List<Token> t, int i)
		{
			i--;
			while (i >= 0 && t[i].Kind == Kind.Space) i--;
			return i;
		}

		// The index of the ')' closing the '(' at open.
		public static int Close(List<Token> t, int open)
		{
			int depth = 0;
			for (int i = open; i < t.Count; i++)
			{
				if (t[i].Is("(")) depth++;
				if (t[i].Is(")") && --depth == 0) return i;
			}
			return t.Count - 1;
		}

		// The comma-separated arguments between open and its ')'.
		static List<List<Token>> Arguments(List<Token> t, int open, int close)
		{
			List<List<Token>> args = new List<List<Token>>();
			List<Token> current = new List<Token>();
			int depth = 0;
			for (int i = open + 1; i < close; i++)
			{
				if (t[i].Is("(")) depth++;
				if (t[i].Is(")")) depth--;
				if (t[i].Is(",") && depth == 0)
				{
					args.Add(current);
					current = new List<Token>();
				}
				else
					current.Add(t[i]);
			}
			args.Add(current);
			return args;
		}

		/// <summary>Rewrites a statement's tokens into SQLite text. attach gives the schema name under
		/// which another database is reachable (null for the current one).</summary>
		public static string ToSqlite(List<Token> t, Func<string, string> attach)
		{
			t = new List<Token>(t);
			bool createTable = t.Count > 2 && t[0].Is("CREATE") && t[Next(t, 0)].Is("TABLE");
			for (int i = 0; i < t.Count; i++)
			{
				Token token = t[i];
				int next = Next(t, i);
				// database.dbo.name, database..name and dbo.name
				if (token.IsName && next < t.Count && t[next].Is("."))
				{
					int second = Next(t, next);
					if (second < t.Count && t[second].Is(".") || second < t.Count && t[second].IsName && Next(t, second) < t.Count && t[Next(t, second)].Is(".") && string.Equals(t[second].Text, "dbo", StringComparison.OrdinalIgnoreCase))
					{
						int last = t[second].Is(".") ? second : Next(t, second);
						string schema = attach(token.Text);
						t.RemoveRange(i, last - i + 1);
						if (schema != null)
						{
							t.Insert(i, new Token(Kind.Word, schema + "."));
						}
						i--;
						continue;
					}
					if (string.Equals(token.Text, "dbo", StringComparison.OrdinalIgnoreCase))
					{
						t.RemoveRange(i, next - i + 1);
						i--;
						continue;
					}
				}
				if (token.Kind == Kind.Word && next < t.Count && t[next].Is("("))
				{
					int close = Close(t, next);
					string name = token.Text.ToUpperInvariant();
					string replacement = null;
					List<List<Token>> args = Arguments(t, next, close);
					switch (name)
					{
						case "GETDATE":
							replacement = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
							break;
						case "ISNULL": token.Text = "IFNULL"; break;
						case "LEN": token.Text = "LENGTH"; break;
						case "SUBSTRING": token.Text = "SUBSTR"; break;
						case "TEXTPTR": replacement = "rowid"; break;
						case "CONVERT":
						{
							string type = args[0].Find(a => a.Kind != Kind.Space).Text.ToUpperInvariant();
							string value = ToSqlite(args[1], attach);
							string style = args.Count > 2 ? Text(args[2]).Trim() : "";
							if (type.Contains("CHAR"))
								replacement = style == "20" || style == "120" ? "substr(" + value + ",1,19)" : "CAST(" + value + " AS TEXT)";
							else if (type.Contains("INT") || type == "BIT")
								replacement = "CAST(" + value + " AS INTEGER)";
							else if (type == "FLOAT" || type == "REAL" || type == "DECIMAL" || type == "NUMERIC")
								replacement = "CAST(" + value + " AS REAL)";
							else
								replacement = "(" + value + ")";
							break;
						}
						case "DATEDIFF":
							if (Text(args[0]).Trim().ToUpperInvariant() == "DAY")
								replacement = "CAST(julianday(date(" + ToSqlite(args[2], attach) + ")) - julianday(date(" + ToSqlite(args[1], attach) + ")) AS INTEGER)";
							break;
					}
					if (replacement != null)
					{
						t.RemoveRange(i, close - i + 1);
						t.Insert(i, new Token(Kind.Word, replacement));
						continue;
					}
				}
				// SELECT [DISTINCT] TOP n ... becomes SELECT [DISTINCT] ... LIMIT n, at the end of its query.
				if (token.Is("TOP") && Previous(t, i) >= 0 && (t[Previous(t, i)].Is("SELECT") || t[Previous(t, i)].Is("DISTINCT")))
				{
					int count = next;
					bool parenthesised = t[count].Is("(");
					if (parenthesised) count = Next(t, count);
					int end = parenthesised ? Next(t, count) : count;
					string limit = t[count].Text;
					t.RemoveRange(i, end - i + 1);
					int depth = 0, scope = i;
					for (; scope < t.Count; scope++)
					{
						if (t[scope].Is("(")) depth++;
						if (t[scope].Is(")") && --depth < 0) break;
					}
					t.Insert(scope, new Token(Kind.Word, " LIMIT " + limit));
					i--;
					continue;
				}
				if (token.Is("+") && ((Previous(t, i) >= 0 && t[Previous(t, i)].Kind == Kind.String) || (next < t.Count && t[next].Kind == Kind.String)))
					token.Text = "||";
				if (createTable && (token.Is("CLUSTERED") || token.Is("NONCLUSTERED")))
					token.Text = "";
				if (createTable && token.Kind == Kind.Word && Previous(t, i) >= 0 && t[Previous(t, i)].IsName && !t[Previous(t, i)].Is("TABLE"))
				{
					string type = token.Text.ToUpperInvariant();
					if (type == "VARCHAR" || type == "NVARCHAR" || type == "CHAR" || type == "NCHAR" || type == "TEXT" || type == "NTEXT")
					{
						int after = next < t.Count && t[next].Is("(") ? Close(t, next) : i;
						t.Insert(after + 1, new Token(Kind.Word, " COLLATE NOCASE"));
					}
				}
			}
			return Text(t);
		}

		static string Text(List<Token> t)
		{
			StringBuilder sb = new StringBuilder();
			foreach (Token token in t)
			{
				switch (token.Kind)
				{
					// In backquotes: SQLite reads an unknown "name" as a string, an unknown `name` is an error.
					case Kind.Name: sb.Append('`').Append(token.Text.Replace("`", "``")).Append('`'); break;
					case Kind.Hex: sb.Append("X'").Append(token.Text.Length % 2 == 1 ? "0" + token.Text : token.Text).Append("'"); break;
					case Kind.String:
						// A whole number quoted as a string compares as a number, as SQL Server converts it.
						string inner = token.Text.Substring(1, token.Text.Length - 2);
						long number;
						if (inner.Length > 0 && inner.Length < 10 && (inner == "0" || inner[0] != '0') && long.TryParse(inner, System.Globalization.NumberStyles.None, null, out number))
							sb.Append(inner);
						else
							sb.Append(token.Text);
						break;
					default: sb.Append(token.Text); break;
				}
			}
			return sb.ToString();
		}
	}
}
