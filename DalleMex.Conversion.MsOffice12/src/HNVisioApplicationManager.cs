using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Microsoft.Office.Interop.Excel;

using log4net;

namespace DalleMex.Conversion.MsOffice12
{
	/// <summary>
	/// Singleton manager for Visio application instances.
	/// </summary>
	public class HNVisioApplicationManager
	{
		/// <summary>
		/// Mutex name to use for exclusion.
		/// </summary>
		public const string VisioApplicationManagerMutexName = "HNVisioApplicationManager";

		/// <summary>
		/// Mutex name to use for Visio application exclusion.
		/// </summary>
		internal const string appMutexName = "HNApplicationVisio";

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
		/// Check/Set property for maximum number of Visio applications to use.
		/// </summary>
		public static int ApplicationSize
		{
			get
			{
				return applicationSize;
			}
			set
			{
				// Values below one are ignored, so the pool always has at least one entry.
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
		public static HNVisioApplication RegisterTask(string taskToken, string taskName)
		{
			log.Debug("RegisterTask");
			Mutex appsMutex = null;
			try
			{
				// The named mutex serializes pool creation and selection for all callers of this
				// manager.
				appsMutex = HNApplicationSynchronizer.WaitForMutex(VisioApplicationManagerMutexName);

				// Check whether the application arrray is already created
				if (applications == null)
				{
					// Create application array
					log.DebugFormat("Creating applicationInfo array [{0}]", applicationSize);
					// The size is fixed at first use; the default of 1 means every task shares a
					// single application.
					applications = new HNVisioApplication[applicationSize];
					for (int i = 0; i < applications.Length; i++)
					{
						applications[i] = new HNVisioApplication(i + 1);
					}
				}

				// Find the application with the least usage
				HNVisioApplication choosen = applications[0];
				// Strict less-than keeps the earliest application on equal usage.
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
				// Each release is wrapped on its own so a failing ReleaseMutex still lets Close
				// run.
				try { appsMutex.ReleaseMutex(); }
				catch { }
				try { appsMutex.Close(); }
				catch { }
			}
			// Reached only when an exception was caught; callers must handle null.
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
				// Before the first RegisterTask the array is null; the empty catch absorbs that
				// case.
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
		/// Number of Visio applications.
		/// </summary>
		static private int applicationSize = 1;

		/// <summary>
		/// Number of milliseconds to delay execution of delayedStop method before terminating the Visio application.
		/// </summary>
		static private int terminationDelay = 300000;

		/// <summary>
		/// Number of milliseconds to await termination of an application.
		/// </summary>
		static private int terminationTimeout = 120000;

		/// <summary>
		/// List of Visio applications created.
		/// </summary>
		static private HNVisioApplication[] applications = null;
	}
}
