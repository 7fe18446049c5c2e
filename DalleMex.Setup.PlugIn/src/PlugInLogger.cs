/*
 * Keeps a process-wide text log built from message templates that are looked up by key in a
 * culture-specific XML file. The file is read lazily on the first lookup and kept for every later
 * lookup. Placeholders {0} to {4} are filled in, and each entry gets a timestamp before it is
 * appended to an in-memory buffer. Each appended entry is also copied to an optional
 * ConsoleLogger. The public methods swallow every exception, so logging never interrupts the
 * caller.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Globalization;
using System.Xml.XPath;
using System.Management;

namespace DalleMex.Setup.PlugIn
{
	public class PlugInLogger
	{
		/// <summary>
		/// Cached template document; loadLogMessages assigns it a new XmlDocument before trying any
		/// file, so after the first lookup it is never null.
		/// </summary>
		private static XmlDocument logMessages;
		/// <summary>
		/// Accumulated log text; created on first write, and Clear replaces it with an empty
		/// buffer.
		/// </summary>
		private static StringBuilder log;
		/// <summary>
		/// Optional mirror; when set, every write to the buffer is also sent here.
		/// </summary>
		public static ConsoleLogger Console;

		private PlugInLogger() {}

		private static string dallemexShortcut;

		public static string Abbreviate(string path)
		{
			try
			{
				// An empty lookup result is cached as "" rather than null, so a missing entry is
				// looked up only once and paths stay unabbreviated from then on.
				if (dallemexShortcut == null) dallemexShortcut = getLogMessage("dallemex_folderpath_shortcut");
				if (string.IsNullOrEmpty(dallemexShortcut)) return path;

				// If DallemexFolder is null or empty, Replace throws; the catch then returns the
				// path unchanged.
				path = path.Replace(PlugInContext.DallemexFolder, dallemexShortcut);
			}
			catch {}

			return path;
		}

		public static void Add(string key)
		{
			try
			{
				if (string.IsNullOrEmpty(key)) return;

				string text = getLogMessage(key);
				if (string.IsNullOrEmpty(text)) return;

				// A key with no entry, or one whose text is empty, logs nothing.
				add(text);
			}
			catch {}
		}

		public static void Add(string key, string arg0)
		{
			try
			{
				if (string.IsNullOrEmpty(key)) return;

				string text = getLogMessage(key);
				if (arg0 == null) arg0 = "";
				// A null argument becomes "", so a template "Copying {0}" with a null argument
				// logs "Copying ".
				text = text.Replace("{0}", arg0);
				if (string.IsNullOrEmpty(text)) return;

				add(text);
			}
			catch {}
		}

		public static void Add(string key, string arg0, string arg1)
		{
			try
			{
				if (string.IsNullOrEmpty(key)) return;

				string text = getLogMessage(key);
				if (arg0 == null) arg0 = "";
				if (arg1 == null) arg1 = "";
				// Replacements run in order, so a "{1}" that appears inside the value of arg0 is
				// itself replaced by arg1.
				text = text.Replace("{0}", arg0).Replace("{1}", arg1);
				// The empty check runs after substitution; a missing key yields "", and Replace
				// keeps it "", so nothing is logged.
				if (string.IsNullOrEmpty(text)) return;

				add(text);
			}
			catch {}
		}

		public static void Add(string key, string arg0, string arg1, string arg2)
		{
			try
			{
				if (string.IsNullOrEmpty(key)) return;

				string text = getLogMessage(key);
				if (arg0 == null) arg0 = "";
				if (arg1 == null) arg1 = "";
				if (arg2 == null) arg2 = "";
				text = text.Replace("{0}", arg0).Replace("{1}", arg1).Replace("{2}", arg2);
				if (string.IsNullOrEmpty(text)) return;

				add(text);
			}
			catch {}
		}

		public static void Add(string key, string arg0, string arg1, string arg2, string arg3)
		{
			try
			{
				if (string.IsNullOrEmpty(key)) return;

				string text = getLogMessage(key);
				if (arg0 == null) arg0 = "";
				if (arg1 == null) arg1 = "";
				if (arg2 == null) arg2 = "";
				if (arg3 == null) arg3 = "";
				text = text.Replace("{0}", arg0).Replace("{1}", arg1).Replace("{2}", arg2).Replace("{3}", arg3);
				if (string.IsNullOrEmpty(text)) return;

				add(text);
			}
			catch {}
		}

		public static void Add(string key, string arg0, string arg1, string arg2, string arg3, string arg4)
		{
			try
			{
				if (string.IsNullOrEmpty(key)) return;

				string text = getLogMessage(key);
				if (arg0 == null) arg0 = "";
				if (arg1 == null) arg1 = "";
				if (arg2 == null) arg2 = "";
				if (arg3 == null) arg3 = "";
				if (arg4 == null) arg4 = "";
				text = text.Replace("{0}", arg0).Replace("{1}", arg1).Replace("{2}", arg2).Replace("{3}", arg3).Replace("{4}", arg4);
				if (string.IsNullOrEmpty(text)) return;

				add(text);
			}
			catch {}
		}

		public static void AddLine()
		{
			try
			{
				if (log == null) log = new StringBuilder();

				log.AppendLine();
				// The log gets a bare line break without a timestamp, unlike entries written
				// through add.
				if (Console != null) Console.Add(Environment.NewLine);
			}
			catch {}
		}

		public static void AddDebug(string text)
		{
			try
			{
				if (string.IsNullOrEmpty(text)) return;
				add(text);
			}
			catch {}
		}

		public static void AddToPreviousLine(string text)
		{
			try
			{
				if (string.IsNullOrEmpty(text)) return;

				if (log == null) log = new StringBuilder();

				string newLog = log.ToString();
				// Inserts the text before the trailing line break so it joins the last entry, for
				// example "A" + NewLine followed by "B" becomes "AB" + NewLine.
				if (newLog.EndsWith(Environment.NewLine))
					newLog = newLog.Substring(0, newLog.Length - Environment.NewLine.Length) + text + Environment.NewLine;
				else
					newLog += text;
				// The whole log is copied and rebuilt, so each call costs time in proportion to
				// the log's length.
				log = new StringBuilder(newLog);

				if (Console != null) Console.AddToPreviousLine(text);
			}
			catch {}
		}

		/// <summary>
		/// Shared by Add and AddDebug; unlike the public methods it has no try block and relies on
		/// its callers to catch.
		/// </summary>
		private static void add(string text)
		{
			if (log == null) log = new StringBuilder();

			// The timestamp uses the current culture's default format, and a tab separates it from
			// the message.
			string entry = string.Format("[{0}] \t{1}", DateTime.Now.ToString(), text);
			log.Append(entry).AppendLine();
			// The console receives the entry without the line break that the buffer gets.
			if (Console != null) Console.Add(entry);
		}

		public static string Log
		{
			get
			{
				if (log != null) return log.ToString();
				return "";
			}
		}

		public static void Clear()
		{
			log = new StringBuilder();
		}

		public static string GetLogMessage(string key)
		{
			try
			{
				// Each GetLogMessage overload resolves and fills a template exactly as the
				// matching Add does, but it returns the text instead of logging it; a missing key
				// or an error returns "".
				if (string.IsNullOrEmpty(key)) return "";

				string text = getLogMessage(key);
				if (string.IsNullOrEmpty(text)) return "";
				return text;
			}
			catch {}
			return "";
		}

		public static string GetLogMessage(string key, string arg0)
		{
			try
			{
				if (string.IsNullOrEmpty(key)) return "";

				string text = getLogMessage(key);
				if (arg0 == null) arg0 = "";
				text = text.Replace("{0}", arg0);
				if (string.IsNullOrEmpty(text)) return "";
				return text;
			}
			catch {}
			return "";
		}

		public static string GetLogMessage(string key, string arg0, string arg1)
		{
			try
			{
				if (string.IsNullOrEmpty(key)) return "";

				string text = getLogMessage(key);
				if (arg0 == null) arg0 = "";
				if (arg1 == null) arg1 = "";
				text = text.Replace("{0}", arg0).Replace("{1}", arg1);
				if (string.IsNullOrEmpty(text)) return "";
				return text;
			}
			catch {}
			return "";
		}

		public static string GetLogMessage(string key, string arg0, string arg1, string arg2)
		{
			try
			{
				if (string.IsNullOrEmpty(key)) return "";

				string text = getLogMessage(key);
				if (arg0 == null) arg0 = "";
				if (arg1 == null) arg1 = "";
				if (arg2 == null) arg2 = "";
				text = text.Replace("{0}", arg0).Replace("{1}", arg1).Replace("{2}", arg2);
				if (string.IsNullOrEmpty(text)) return "";
				return text;
			}
			catch {}
			return "";
		}

		public static string GetLogMessage(string key, string arg0, string arg1, string arg2, string arg3)
		{
			try
			{
				if (string.IsNullOrEmpty(key)) return "";

				string text = getLogMessage(key);
				if (arg0 == null) arg0 = "";
				if (arg1 == null) arg1 = "";
				if (arg2 == null) arg2 = "";
				if (arg3 == null) arg3 = "";
				text = text.Replace("{0}", arg0).Replace("{1}", arg1).Replace("{2}", arg2).Replace("{3}", arg3);
				if (string.IsNullOrEmpty(text)) return "";
				return text;
			}
			catch {}
			return "";
		}

		public static string GetLogMessage(string key, string arg0, string arg1, string arg2, string arg3, string arg4)
		{
			try
			{
				if (string.IsNullOrEmpty(key)) return "";

				string text = getLogMessage(key);
				if (arg0 == null) arg0 = "";
				if (arg1 == null) arg1 = "";
				if (arg2 == null) arg2 = "";
				if (arg3 == null) arg3 = "";
				if (arg4 == null) arg4 = "";
				text = text.Replace("{0}", arg0).Replace("{1}", arg1).Replace("{2}", arg2).Replace("{3}", arg3).Replace("{4}", arg4);
				if (string.IsNullOrEmpty(text)) return "";
				return text;
			}
			catch {}
			return "";
		}

		private static string getLogMessage(string key)
		{
			if (logMessages == null) loadLogMessages();
			if (logMessages == null) return "";

			// The "//" matches an entry at any depth under the root, and the first match in
			// document order wins.
			XmlNode entryNode = logMessages.SelectSingleNode(string.Format("/logMessages//entry[@key='{0}']", key));
			if (entryNode == null) return "";

			string text = entryNode.InnerText;
			if (string.IsNullOrEmpty(text)) return "";
			// Strips the indentation that comes from writing template text across several lines in
			// the XML file.
			return trimNewLineWhiteSpaces(text);
		}

		private static void loadLogMessages()
		{
			logMessages = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while the file is
			// parsed.
			logMessages.XmlResolver = null;
			string setupFolder = PlugInContext.SetupFolder;
			string file = null;

			try
			{
				// Lookup order is the two-letter language file, then the full culture name, then
				// the neutral file. For a German culture these are logMessages.de.xml,
				// logMessages.de-DE.xml and logMessages.xml.
				file = Path.Combine(setupFolder, string.Format("logMessages.{0}.xml", CultureInfo.CurrentCulture.TwoLetterISOLanguageName));
				if (File.Exists(file))
				{
					// The sharing flags let other processes keep the file open for writing or
					// deleting while it is read.
					using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete)))
						logMessages.LoadXml(reader.ReadToEnd());
					
					return;
				}
			}
			catch {}

			try
			{
				file = Path.Combine(setupFolder, string.Format("logMessages.{0}.xml", CultureInfo.CurrentCulture.Name));
				if (File.Exists(file))
				{
					using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete)))
						logMessages.LoadXml(reader.ReadToEnd());
					
					return;
				}
			}
			catch {}

			try
			{
				file = Path.Combine(setupFolder, "logMessages.xml");
				if (File.Exists(file))
				{
					using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete)))
						logMessages.LoadXml(reader.ReadToEnd());

					return;
				}
			}
			catch {}

			// If no file loads, an empty root is used, so every key resolves to "".
			logMessages.LoadXml("<?xml version='1.0' encoding='utf-8' ?><logMessages></logMessages>");
		}

		private static string trimNewLineWhiteSpaces(string text)
		{
			// The two-character sequence backslash-n in template text becomes a real line break.
			// The loops then repeat until no line starts with a space or tab, so "A\n" followed by
			// three spaces and "B" yields "A", NewLine, "B".
			text = text.Trim().Replace("\\n", Environment.NewLine);
			while (text.IndexOf(Environment.NewLine + " ") > -1) text = text.Replace(Environment.NewLine + " ", Environment.NewLine);
			while (text.IndexOf(Environment.NewLine + "\t") > -1) text = text.Replace(Environment.NewLine + "\t", Environment.NewLine);
			return text;
		}
	}
}
