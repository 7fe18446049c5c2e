using System;
using System.Diagnostics;
using System.Security;
using System.Security.Permissions;

namespace DalleMex.Common
{
	/// <summary>
	/// Writes entries to the Windows event log. If registering the source for the requested log
	/// fails, it falls back to the Application log.
	/// </summary>
	public class HNSystemLog: IDisposable
	{
		private EventLog systemLog;

		public HNSystemLog(String logName, String sourceName)
		{
			try
			{
				// create or update registered source
				if (!EventLog.SourceExists(sourceName))
				{	// create new source
					EventLog.CreateEventSource(sourceName, logName);
				}
				else
				{	// validate registered source
					// A source can belong to only one log, so it is deleted and registered again
					// when it points elsewhere. This requires administrative rights.
					if (logName != EventLog.LogNameFromSourceName(sourceName, "."))
					{	// re-register source in other log
						EventLog.DeleteEventSource(sourceName);
						EventLog.CreateEventSource(sourceName, logName);
					}
				}

				// create system log object
				systemLog = new EventLog(logName);
				systemLog.Source = sourceName;
			}
			catch (Exception ex)
			{	// something wrong with event log: 
				// try to log warning in default event log 
				try
				{	// create or update registered source
					if (!EventLog.SourceExists(sourceName))
					{	// create new source
						// Fallback path: registers the source under Application so the failure can
						// still be reported.
						EventLog.CreateEventSource(sourceName, "Application");
					}
					else
					{	// validate registered source
						if (logName != EventLog.LogNameFromSourceName(sourceName, "."))
						{	// re-register source in other log
							EventLog.DeleteEventSource(sourceName);
							EventLog.CreateEventSource(sourceName, "Application");
						}
					}

					// create system log object
					systemLog = new EventLog("Application");
					systemLog.Source = sourceName;

					// write warning message
					CreateWarning("Unable to register source '" + sourceName + "' for log '" + logName + "'." + Environment.NewLine + ex.Message);
				}
				catch
				{	// nothing we can do about it
				}
			}
		}
		
		public virtual void Dispose()
		{
			if (systemLog != null) 
			{
				systemLog.Dispose();
				systemLog = null;
			}
		}

		public void CreateInformation(String eventMessage)
		{	// try to log message in system log
			try
			{	systemLog.WriteEntry(eventMessage, EventLogEntryType.Information);
			}
			catch
			{	// in case of an exception, we have to ignore it
				// otherwise a lot of the code using this method would need
				// alot of try-catch clauses
			}
		}

		public void CreateWarning(String eventMessage)
		{	// try to log message in system log
			try
			{	systemLog.WriteEntry(eventMessage, EventLogEntryType.Warning);
			}
			catch
			{	// in case of an exception, we have to ignore it
				// otherwise a lot of the code using this method would need
				// alot of try-catch clauses
			}
		}

		public void CreateError(String eventMessage)
		{	// try to log message in system log
			try
			{	systemLog.WriteEntry(eventMessage, EventLogEntryType.Error);
			}
			catch
			{	// in case of an exception, we have to ignore it
				// otherwise a lot of the code using this method would need
				// alot of try-catch clauses
			}
		}
	}
}
