/*
 * Keeps a process-wide pool of HNExcelApplication objects and hands each caller the one with the
 * fewest registered tasks. The static settings are read by other classes, and ApplicationSize only
 * matters until the first RegisterTask call builds the array. RegisterTask creates the pool and
 * chooses an application while holding a named mutex, so concurrent callers share one array.
 * AbortOnStop aborts each pooled application in turn.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using log4net;
using DalleMex.Common;
using DalleMex.Common.Transformation;
using Excel = Microsoft.Office.Interop.Excel;

namespace DalleMex.Conversion.MsOffice12 {
	public class HNExcelApplicationManager {
		#region Fields
		public const string ExcelApplicationManagerMutexName = "HNExcelApplicationManager";
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Lets the configuration be applied once; HNExcelPrepareTask sets it under a lock before
		/// it reads its properties.
		/// </summary>
		private static bool isConfigured = false;
		/// <summary>
		/// Defaults to the culture of whichever thread first triggers this class's static
		/// initialization.
		/// </summary>
		private static string cultureName = Thread.CurrentThread.CurrentCulture.Name;
		private static int applicationSize = 2;
		private static int terminationDelay = 300000;
		private static int terminationTimeout = 120000;

		private static HNExcelApplication[] applications = null;
		#endregion Fields

		#region Properties
		public static bool IsConfigured {
			get { return isConfigured; }
			set { isConfigured = value; }
		}

		// Sets or returns the System.Globalization.CultureInfo.Name for the Excel Application
		public static string CultureName {
			get { return cultureName; }
			set { cultureName = value; }
		}
		public static int ApplicationSize {
			get { return applicationSize; }
			set {
				// Values below 1 are ignored, so for example ApplicationSize = 0 keeps the current
				// size (2 by default); TerminationDelay and TerminationTimeout treat values below
				// 1 the same way.
				if (value < 1)
					return;
				applicationSize = value;
			}
		}
		public static int TerminationDelay {
			get { return terminationDelay; }
			set {
				if (value < 1)
					return;
				terminationDelay = value;
			}
		}
		public static int TerminationTimeout {
			get { return terminationTimeout; }
			set {
				if (value < 1)
					return;
				terminationTimeout = value;
			}
		}
		#endregion Properties

		/// <summary>
		/// Registers the task on the least-used pooled application and returns that application. On
		/// any failure it returns null and only logs the error.
		/// </summary>
		public static HNExcelApplication RegisterTask(string taskToken, string taskName) {
			log.Debug("RegisterTask");

			Mutex mutex = null;

			try {
				mutex = HNApplicationSynchronizer.WaitForMutex(ExcelApplicationManagerMutexName);

				// The array is created on the first call with the size in effect at that moment;
				// later changes to ApplicationSize do not resize it.
				if (applications == null) {
					log.DebugFormat("Creating applicationInfo array [{0}]", applicationSize);

					applications = new HNExcelApplication[applicationSize];
					for (int index = 0; index < applications.Length; index++) {
						applications[index] = new HNExcelApplication(index + 1);
					}
				}

				// Linear scan for the smallest Usage, where the strict < keeps the lowest index on
				// ties; for example, usages [1, 0, 0] pick the second entry (application number
				// 2).
				HNExcelApplication application = applications[0];
				for (int index = 1; index < applications.Length; index++) {
					if (applications[index].Usage < application.Usage)
						application = applications[index];
				}

				if (log.IsDebugEnabled)
					log.DebugFormat("Choosen {0}", application.ToString());

				application.RegisterTask(taskToken, taskName);

				return application;
			}
			catch (Exception exception) {
				log.ErrorFormat("Failed to get application [{0}].", exception.Message);
			}
			finally {
				// Each release is wrapped on its own, so a mutex that was never obtained (null)
				// cannot throw out of finally and replace the return value.
				try { mutex.ReleaseMutex(); } catch { }
				try { mutex.Close(); } catch { }
			}
			return null;
		}

		/// <summary>
		/// If no task has been registered yet, the array is still null and the resulting exception
		/// is swallowed by the empty catch.
		/// </summary>
		public static void AbortOnStop() {
			log.Debug("Aborting applications");
			try {
				for (int index = 0; index < applications.Length; index++) {
					if (applications[index] != null)
						applications[index].Abort();
				}
			}
			catch { }
		}

		public static void xApplyReplacements(string fileName) {
		}
	}
}
