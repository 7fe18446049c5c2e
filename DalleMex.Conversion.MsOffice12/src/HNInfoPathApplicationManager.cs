/*
 * Hands out HNInfoPathApplication instances from a static pool shared by every caller.
 * RegisterTask takes the mutex named by InfoPathApplicationManagerMutexName, creates the pool on
 * first use, picks the entry with the lowest Usage and registers the task on it. AbortOnStop calls
 * Abort on each created entry, and the static properties hold settings with defaults.
 */
using System;
using System.Threading;

using log4net;

namespace DalleMex.Conversion.MsOffice12
{
    public class HNInfoPathApplicationManager
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public const string InfoPathApplicationManagerMutexName = "HNInfoPathApplicationManager";
		
        #region --- Properties ---
		
		private static bool isConfigured = false;
		
		public static bool IsConfigured
		{
			get {return isConfigured;}
			set {isConfigured = value;}
		}
		
		/// <summary>
		/// Captured from the thread that first initializes this class's static fields.
		/// </summary>
		private static string cultureName = Thread.CurrentThread.CurrentCulture.Name;
		
		public static string CultureName
		{
			get {return cultureName;}
			set {cultureName = value;}
		}

		private static int applicationSize = 1;
		
		public static int ApplicationSize
		{
			get {return applicationSize;}
			set {}
		}
		
		private static int terminationDelay = 5 * 60 * 1000;
		
		public static int TerminationDelay
		{
			get {return terminationDelay;}
			// Values below 1 are ignored and the previous value stays; the default is 5 * 60 *
			// 1000 = 300000.
			set {if(value < 1) return; terminationDelay = value;}
		}

		private static int terminationTimeout = 2 * 60 * 1000;

		public static int TerminationTimeout
		{
			get {return terminationTimeout;}
			// Same rule as TerminationDelay; the default is 2 * 60 * 1000 = 120000.
			set {if(value < 1) return; terminationTimeout = value;}
		}

		#endregion

        #region --- Methods ---
		
		/// <summary>
		/// Null until the first RegisterTask, which sizes it from applicationSize at that moment.
		/// </summary>
		private static HNInfoPathApplication[] applications = null;
		
		public static HNInfoPathApplication RegisterTask(string taskToken, string taskName)
		{
			log.Debug("RegisterTask");
			
			Mutex mutex = null;
			
			try
			{
				mutex = HNApplicationSynchronizer.WaitForMutex(InfoPathApplicationManagerMutexName);

				if(applications == null)
				{
					log.DebugFormat("Creating applicationInfo array [{0}]", applicationSize);

					applications = new HNInfoPathApplication[applicationSize];
				
					for(int i=0; i < applications.Length; i++)
					{
						// Entries are numbered from 1.
						applications[i] = new HNInfoPathApplication(i+1);
					}
				}

				HNInfoPathApplication application = applications[0];

				// Strict < keeps the earliest entry on equal Usage, e.g. usages 2, 1, 1 choose the
				// second entry.
				for(int i=1; i < applications.Length; i++)
				{
					if(applications[i].Usage < application.Usage)
					{
						application = applications[i];
					}
				}

				if(log.IsDebugEnabled) 
				{
					log.DebugFormat("Choosen {0}", application.ToString());
				}

				application.RegisterTask(taskToken, taskName);
				
				return application;
			}
			catch(Exception ex)
			{
				log.ErrorFormat("Failed to get application [{0}].", ex.Message);
			}
			finally
			{
				// If WaitForMutex threw, mutex is null and these calls throw too; the empty
				// catches absorb that and the method returns null.
				try {mutex.ReleaseMutex();} catch {}
				try {mutex.Close();} catch {}
			}
			
			return null;
		}
		
		public static void AbortOnStop()
		{
			log.Debug("Aborting applications");
		
			try
			{
				// Before the first RegisterTask applications is null; that exception, like one
				// thrown by any Abort, is swallowed and ends the loop.
				for(int i=0; i < applications.Length; i++)
				{
					if(applications[i] != null)
					{
						applications[i].Abort();
					}
				}
			}
			catch {}
		}

        #endregion
    }
}
