using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Microsoft.Office.Interop.Excel;

using DalleMex.Conversion.MsOffice12;

using log4net;

namespace DalleMex.Conversion.MsOffice12
{
	/// <summary>
	/// Singleton manager for PowerPoint application instances.
	/// </summary>
	public class HNPowerPointApplicationManager
	{
		/// <summary>
		/// Name of the mutex to use for exclusion.
		/// </summary>
		public const string PowerPointApplicationManagerMutexName = "HNPowerPointApplicationManager";

		/// <summary>
		/// Check/Set property for manager whether manager is configured.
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
		/// Check/Set property for culture name of PowerPoint application.
		/// </summary>
		public static string CultureName
		{
			get
			{
				return cultureName;
			}
			set
			{
				// Any value is accepted, including null; no check is made here.
				cultureName = value;
			}
		}

		/// <summary>
		/// Check/Set property for maximum number of PowerPoint applications to use.
		/// </summary>
		public static int ApplicationSize
		{
			get
			{
				return applicationSize;
			}
			set
			{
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
				// Values below one are ignored, leaving the previous delay in force.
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
				// Values below one are ignored, leaving the previous timeout in force.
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
		/// <returns>Application that is available for the task.</returns>
		public static HNPowerPointApplication RegisterTask(string taskToken, string taskName)
		{
			log.Debug("RegisterTask");
			Mutex appsMutex = null;
			try
			{
				// The named mutex serializes pool creation and selection for all callers of this
				// manager.
				appsMutex = HNApplicationSynchronizer.WaitForMutex(PowerPointApplicationManagerMutexName);

				// Check whether the application arrray is already created
				if (applications == null)
				{
					// Create application array
					log.DebugFormat("Creating applicationInfo array [{0}]", applicationSize);
					// The array length comes from applicationSize at first use, which is 1 here,
					// so all tasks share one application.
					applications = new HNPowerPointApplication[applicationSize];
					for (int i = 0; i < applications.Length; i++)
					{
						applications[i] = new HNPowerPointApplication(i + 1);
					}
				}

				// Find the application with the least usage
				HNPowerPointApplication choosen = applications[0];
				// With a single entry this loop never runs and applications[0] is always chosen.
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
				// Each release is wrapped separately so Close is attempted even if ReleaseMutex
				// throws.
				try { appsMutex.ReleaseMutex(); }
				catch { }
				try { appsMutex.Close(); }
				catch { }
			}
			// Reached only after a caught exception; callers must handle null.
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
				// The array is null until the first registration; the empty catch then makes this
				// a no-op.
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
		/// Name of the PowerPoint application culture name
		/// </summary>
		static private string cultureName = Thread.CurrentThread.CurrentCulture.Name;

		/// <summary>
		/// Number of PowerPoint applications.
		/// </summary>
		static private int applicationSize = 1;

		/// <summary>
		/// Number of milliseconds to delay execution of delayedStop method before terminating the PowerPoint application.
		/// </summary>
		static private int terminationDelay = 300000;

		/// <summary>
		/// Number of milliseconds to await termination of an application.
		/// </summary>
		static private int terminationTimeout = 120000;

		/// <summary>
		/// List of PowerPoint applications created.
		/// </summary>
		static private HNPowerPointApplication[] applications = null;
	}
}
