using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Microsoft.Office.Interop.Excel;

using log4net;

namespace DalleMex.Conversion.MsOffice12
{
	/// <summary>
	/// Singleton manager for Word applications instances.
	/// </summary>
	public class HNWordApplicationManager
	{
		/// <summary>
		/// Mutex name to use for exclusion.
		/// </summary>
		public const string WordApplicationManagerMutexName = "HNWordApplicationManager";

		/// <summary>
		/// Check/Set property for flag whether manager is configured.
		/// </summary>
		public static bool IsConfigured
		{
			get
			{
				return isConfigured;
			}
			set
			{
				isConfigured = value;
			}
		}

		/// <summary>
		/// Check/Set property for maximum number of Word applications to use.
		/// </summary>
		public static int ApplicationSize
		{
			get
			{
				return applicationSize;
			}
			set
			{
				// Values below one are ignored silently, so the pool always holds at least one
				// application and applications[0] exists.
				if (value < 1)
				{
					return;
				}
				applicationSize = value;
			}
		}

		/// <summary>
		/// Check/Set property for milliseconds to be used as delay before termination of an applicatin that is not used.
		/// </summary>
		public static int TerminationDelay
		{
			get
			{
				return terminationDelay;
			}
			set
			{
				if (value < 1)
				{
					return;
				}
				terminationDelay = value;
			}
		}

		/// <summary>
		/// Check/Set property for milliseconds to be used as timeout before termination of an applicatin is cancled.
		/// </summary>
		public static int TerminationTimeout
		{
			get
			{
				return terminationTimeout;
			}
			set
			{
				if (value < 1)
				{
					return;
				}
				terminationTimeout = value;
			}
		}

		/// <summary>
		/// Static method to retrieve an application for a task.
		/// </summary>
		/// <param name="taskToken">Token that uniquely identifies the task for which the application is retrieved.</param>
		/// <param name="taskName">Name of the task for which the application is retrieved.</param>
		/// <returns>Application that is available.</returns>
		public static HNWordApplication RegisterTask(string taskToken, string taskName)
		{
			log.Debug("RegisterTask");
			Mutex appsMutex = null;
			try
			{
				// The named mutex serializes pool creation and selection with every other caller
				// of this manager.
				appsMutex = HNApplicationSynchronizer.WaitForMutex(WordApplicationManagerMutexName);

				// Check whether the application arrray is already created
				if (applications == null)
				{
					// Create application array
					log.DebugFormat("Creating applicationInfo array [{0}]", applicationSize);
					// The pool size is fixed at first use; changing ApplicationSize later has no
					// effect on an existing array. Indices start at 1, so the default of 2 gives
					// applications [1] and [2].
					applications = new HNWordApplication[applicationSize];
					for (int i = 0; i < applications.Length; i++)
					{
						applications[i] = new HNWordApplication(i + 1);
					}
				}

				// Find the application with the least usage
				HNWordApplication choosen = applications[0];
				// Strict less-than keeps the earliest application on a tie, so with usages {0, 0}
				// the first one is chosen.
				for (int i = 1; i < applications.Length; i++)
				{
					if (applications[i].Usage < choosen.Usage)
					{
						choosen = applications[i];
					}
				}

				if (log.IsDebugEnabled)
				{
					log.DebugFormat("Choosen {0}", choosen.ToString());
				}
				// Register task
				choosen.RegisterTask(taskToken, taskName);

				return choosen;
			}
			catch (Exception ex)
			{
				log.ErrorFormat("Failed to get application [{0}].", ex.Message);
			}
			finally
			{
				// Each release is wrapped on its own so that a failing ReleaseMutex still lets
				// Close run.
				try { appsMutex.ReleaseMutex(); }
				catch { }
				try { appsMutex.Close(); }
				catch { }
			}
			// Reached only when an exception was caught above; callers must expect null.
			return null;
		}

		/// <summary>
		/// Static method to terminate all applications due to shutdown of singleton.
		/// </summary>
		public static void AbortOnStop()
		{
			log.Debug("Aborting applications");
			try
			{
				// If no task was ever registered the array is null; the empty catch absorbs the
				// resulting exception and nothing is aborted.
				for (int i = 0; i < applications.Length; i++)
				{
					if (applications[i] != null)
					{
						applications[i].Abort();
					}
				}
			}
			catch { }
		}

		// Private class fields

		/// <summary>
		/// The log4net.ILog logger instance.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Flag whether manager is configured.
		/// </summary>
		static private bool isConfigured = false;

		/// <summary>
		/// Number of Word applications.
		/// </summary>
		static private int applicationSize = 2;

		/// <summary>
		/// Number of milliseconds to delay execution of delayedStop method before terminating the Word application.
		/// </summary>
		static private int terminationDelay = 300000;

		/// <summary>
		/// Number of milliseconds to await termination of an application.
		/// </summary>
		static private int terminationTimeout = 120000;

		/// <summary>
		/// List of Word applications created.
		/// </summary>
		static private HNWordApplication[] applications = null;
	}
}
