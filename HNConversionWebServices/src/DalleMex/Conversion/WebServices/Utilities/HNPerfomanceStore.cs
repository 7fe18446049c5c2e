/*
 * Keeps a fixed-size ring of recent integer timings and a running mean over every timing ever
 * added, and stores both in performance.xml under the given folder. The constructor reloads the
 * newest stored entries and the mean, AddEntry updates them in memory, and Save rewrites the whole
 * file. Xml builds the same document in memory. A named mutex is held around each file read and
 * write so that processes using that name take turns.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Text;

namespace DalleMex.Conversion.WebServices.Utilities
{
	public class HNPerfomanceStore
	{
		private string folder;
		private string filePath;
		private string mutexName;

		private double averageTime;
		private int averageCount;

		/// <summary>
		/// Ring buffer: entryIndex is the next slot to write, and once isEntriesFull is set every
		/// slot holds a value.
		/// </summary>
		private int[] entries;
		private int entryIndex;
		private bool isEntriesFull;

		public double AverageTime
		{
			get
			{
				return averageTime;
			}
		}

		public int AverageCount
		{
			get
			{
				return averageCount;
			}
		}

		public double PerformanceIndex
		{
			get
			{
				double result = 0;
				// The stored mean counts as one more value next to the buffered entries. For
				// example, entries 10 and 20 with averageTime 30 give 10/3 + 20/3 + 30/3 = 20.
				// With no entries the result is averageTime.
				int length = (isEntriesFull) ? entries.Length : entryIndex;
				double x = length + 1;
				for (int i = 0; i < length; i++)
				{
					result += entries[i] / x;
				}
				result += averageTime / x;
				return result;
			}
		}

		public XmlDocument Xml
		{
			get
			{
				try
				{
					XmlDocument result = new XmlDocument();
					StringBuilder sb = new StringBuilder("<?xml version='1.0'?>");
					sb.AppendLine().AppendFormat("<Performance AverageTime='{0}' AverageCount='{1}'>", averageTime, averageCount).AppendLine();
					int length = (isEntriesFull) ? entries.Length : entryIndex;
					for (int i = 0; i < length; i++)
					{
						sb.AppendFormat(" <Entry Time='{0}' />", entries[i]).AppendLine();
					}
					sb.Append("</Performance>");
					result.LoadXml(sb.ToString());
					return result;
				}
				catch
				{ }
				// Reached only when building or parsing the document threw.
				return null;
			}
		}

		#region C'tors
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public HNPerfomanceStore(int entrySize, string folder)
		{
			if (entrySize < 1)
				throw new RankException("EntrySize has to be greater than 0.");
			if (log.IsDebugEnabled)
				log.DebugFormat("Initialize perfomance store '{0}'.", this.filePath);

			this.entries = new int[entrySize];
			this.entryIndex = 0;
			this.isEntriesFull = false;
			this.folder = folder;
			this.filePath = Path.Combine(folder, "performance.xml");
			this.mutexName = "HNCWSMutex_" + filePath.GetHashCode().ToString("x");
			Mutex fileMutex = null;
			try
			{
				fileMutex = new Mutex(false, this.mutexName);
				try
				{
					// An abandoned mutex still becomes owned by this thread, so the exception is
					// ignored and work continues.
					fileMutex.WaitOne();
				}
				catch (AbandonedMutexException)
				{
				}

				//// Preload entries
				if (File.Exists(this.filePath))
				{
					using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
					{
						XmlDocument xmlDocument = new XmlDocument();
						xmlDocument.XmlResolver = null;
						xmlDocument.Load(fs);
						this.averageTime = Double.Parse(xmlDocument.DocumentElement.Attributes["AverageTime"].Value);
						this.averageCount = Int32.Parse(xmlDocument.DocumentElement.Attributes["AverageCount"].Value);
						XmlNodeList entryNodes = xmlDocument.SelectNodes("/Performance/Entry");
						// When the file holds at least entrySize entries, only the last entrySize
						// are loaded. For example, with capacity 3 and 5 stored entries, entries
						// 2, 3 and 4 are loaded.
						if (entryNodes.Count < entrySize)
						{
							for (int i = 0, l = entryNodes.Count; i < l; i++)
							{
								this.entries[this.entryIndex++] = Int32.Parse(entryNodes[i].Attributes["Time"].Value);
							}
						}
						else
						{
							for (int i = (entryNodes.Count - entrySize), l = entryNodes.Count; i < l; i++)
							{
								this.entries[this.entryIndex++] = Int32.Parse(entryNodes[i].Attributes["Time"].Value);
							}
						}
						// A buffer filled exactly by the load wraps to slot 0, so the next
						// AddEntry overwrites the oldest value.
						if (this.entryIndex >= entries.Length)
						{
							this.entryIndex = 0;
							this.isEntriesFull = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any load failure is only logged. Fields keep whatever was parsed before the
				// error.
				log.FatalFormat("Failed to initialize perfomance store '{0}' [{1}].", this.filePath, ex.Message);
			}
			finally
			{
				// Errors from releasing or closing the mutex are swallowed.
				try
				{
					if (fileMutex != null)
					{
						fileMutex.ReleaseMutex();
						fileMutex.Close();
					}
					fileMutex = null;
				}
				catch
				{ }
			}
		}
		#endregion

		#region Methods
		public void AddEntry(int time)
		{
			this.entries[this.entryIndex++] = time;
			if (this.entryIndex >= this.entries.Length)
			{
				this.entryIndex = 0;
				this.isEntriesFull = true;
			}
			// Running mean: new = old / (n + 1) * n + time / (n + 1). For example, a mean of 10
			// over 3 values plus a time of 30 gives 7.5 + 7.5 = 15.
			if (averageCount == 0)
			{
				averageTime = time;
			}
			else
			{
				double c = averageCount + 1;
				averageTime = averageTime / c * averageCount + time / c;
			}
			averageCount++;
		}

		public void Save()
		{
			Mutex fileMutex = null;

			try
			{
				fileMutex = new Mutex(false, this.mutexName);
				try
				{
					fileMutex.WaitOne();
				}
				catch (AbandonedMutexException)
				{
				}

				if (!Directory.Exists(Path.GetDirectoryName(filePath)))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(filePath));
				}
				// FileMode.Create truncates any existing file before writing.
				using (StreamWriter writer = new StreamWriter(new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete), Encoding.UTF8))
				{
					StringBuilder sb = new StringBuilder("<?xml version='1.0'?>");
					sb.AppendLine().AppendFormat("<Performance AverageTime='{0}' AverageCount='{1}'>", averageTime, averageCount).AppendLine();
					// Entries are written in array order from slot 0, not oldest first.
					int length = (isEntriesFull) ? entries.Length : entryIndex;
					for (int i = 0; i < length; i++)
					{
						sb.AppendFormat(" <Entry Time='{0}' />", entries[i]).AppendLine();
					}
					sb.Append("</Performance>");
					writer.Write(sb.ToString());
				}
			}
			catch (Exception ex)
			{
				// The original exception is replaced. Only its message is carried into the new
				// one.
				throw new Exception(String.Format("Failed to save perfomance store '{0}' [{1}]", filePath, ex.Message));
			}
			finally
			{
				try
				{
					if (fileMutex != null)
					{
						fileMutex.ReleaseMutex();
						fileMutex.Close();
					}
					fileMutex = null;
				}
				catch
				{ }
			}
		}
		#endregion
	}
}
