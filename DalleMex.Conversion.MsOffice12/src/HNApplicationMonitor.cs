using System;
using System.Reflection;
using System.Threading;
using System.Diagnostics;

using log4net;

using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;

namespace DalleMex.Conversion.MsOffice12
{
	/// <summary>
	/// Application termination monitor.
	/// </summary>
	public class HNApplicationMonitor
	{
		// --------------------------------------------------
		//  Variables
		// --------------------------------------------------

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Sampling interval in milliseconds for the hang check. It is static, so it applies to
		/// every monitor.
		/// </summary>
		public static int Timeout=15000;

    /// <summary>
    /// The application process instance.
    /// </summary>
		public Process ApplicationProcess;

		// -------------------------------------

		private Thread monitorThread;
		/// <summary>
		/// Set only when the process is killed for not responding. Callers treat a non-null value
		/// as a hang.
		/// </summary>
		private string message;
		private static Object threadLockObject=new Object();


		// --------------------------------------------------
		//  Constructor
		// --------------------------------------------------

    /// <summary>
    /// Initialize.
    /// </summary>
    /// <param name="process"></param>
		public HNApplicationMonitor(Process process)
		{
			ApplicationProcess=process;
		}

    /// <summary>
    /// Get the error message.
    /// </summary>
		public string Message{
			get{
				return message;
			}
		}

		/// <summary>
		/// Release this instance.
		/// </summary>
		public void Dispose()
		{
			try{
				// Throws if Enter was never called, because the thread is then null. The catch
				// hides that.
				monitorThread.Abort();
			}catch{}
		}


		// --------------------------------------------------
		//  Monitor
		// --------------------------------------------------

    /// <summary>
    /// Wait for the application to start, then monitor the application.
    /// </summary>
		public void Enter()
		{
			log.Debug("Entering monitor");

			// The lock is static, so starting and stopping monitors is serialized across all
			// instances.
			lock(threadLockObject){
				try{
					if(monitorThread!=null){
						monitorThread.Abort();
					}
				}catch{}

				monitorThread=new Thread(monitor);
				if(log.IsDebugEnabled){
					log.DebugFormat("monitorThread: starting... [{0}][{1}]",Thread.CurrentThread.ManagedThreadId,monitorThread.ManagedThreadId);
				}
				monitorThread.Start();

				// Wait for monitor thread to start
				for(int i=0;i<16;i++){
					if(monitorThread.ThreadState!=System.Threading.ThreadState.Unstarted){
						break;
					}
					if(i<15){
						Thread.Sleep(250);
					}
				}
			}
		}

		/// <summary>
		/// Stop the monitor.
		/// </summary>
		public void Exit()
		{
			lock(threadLockObject){
				log.Debug("Exiting monitor");
				if(monitorThread!=null){
					if(log.IsDebugEnabled){
						log.DebugFormat("monitorThread: stopping... [{0}][{1}]",Thread.CurrentThread.ManagedThreadId,monitorThread.ManagedThreadId);
					}
				}
				try{
					if(monitorThread!=null){
						monitorThread.Abort();
					}
				}catch{}
			}
		}


		// --------------------------------------------------
		//  Wait for file exit
		// --------------------------------------------------

		/// <summary>
		/// Monitor the process for exit code and timeout.
		/// </summary>
		private void monitor()
		{
			if(ApplicationProcess==null){
				if(log.IsDebugEnabled){
					log.Debug("Process not available.");
				}
				return;
			}
			// The id is read before any kill so that it can still be logged once the process has
			// been disposed.
			int monitorProcessId=ApplicationProcess.Id;
			if(ApplicationProcess.HasExited){
				if(log.IsDebugEnabled){
					log.DebugFormat("Process has exited [{0}]",monitorProcessId);
				}
				return;
			}
			if(log.IsDebugEnabled){
				log.DebugFormat("Monitor: process={0}",monitorProcessId);
			}
			lock(ApplicationProcess){
				long time1=0;
				long time2=0;
				long ws1=0;
				long ws2=0;
				try{
					bool changed;
					do{
						// The first sample always counts as a change, because the baselines start
						// at zero. The earliest a kill can happen is therefore after two intervals
						// (30 s at the default).
						Thread.Sleep(Timeout);

						time2=ApplicationProcess.TotalProcessorTime.Ticks;
						ws2=ApplicationProcess.VirtualMemorySize64;

						if(log.IsDebugEnabled){
							log.DebugFormat("Monitor: pid={0} dt={1} ds={2}",monitorProcessId,time2-time1,ws2-ws1);
						}
						// A process is treated as hung only when both CPU time and virtual memory
						// are unchanged across a full interval.
						changed=time1!=time2 || ws1!=ws2;
						time1=time2;
						ws1=ws2;
					}while(changed);

					// The application is not responding
					message=String.Format("Application '{0}' not responding. Killing process [{1}]",ApplicationProcess.ProcessName,monitorProcessId);
					log.Warn(message);
					try{
						ApplicationProcess.Kill();
					}catch{}
					try{
						ApplicationProcess.Dispose();
					}catch{}
					// The field is cleared after the kill, so monitoring an instance again ends at
					// the null check.
					ApplicationProcess=null;
				}catch(ThreadAbortException){
					// return silently
				}catch(Exception e){
					log.DebugFormat("Failed to monitor [{0}]",e.Message);
				}
			}
		}


    // --------------------------------------------------
    //  Static methods
    // --------------------------------------------------

		/// <summary>
		/// Wait for a process to start.
		/// </summary>
		/// <param name="processName"></param>
		/// <param name="startTime"></param>
		public static Process WaitForProcessStart(string processName,DateTime startTime)
		{
			if(log.IsDebugEnabled){
				log.DebugFormat("WaitForProcessStart('{0}', '{1}')",processName,startTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
			}
			Process process=null;
			try{

				// Wait for the process to show up on the process list
				Process[] processes;
				// Polls once a second for up to 120 s. Only processes started at or after
				// startTime count, so instances that were already running are skipped.
				for(int i=0;i<120;i++){
					// Find process
					processes=Process.GetProcessesByName(processName);
					for(int j=0;j<processes.Length;j++){
						if(startedSince(processes[j],startTime)){
							if(log.IsDebugEnabled){
								log.Debug("New application process found");
							}
							process=processes[j];
							break;
						}
					}
					if(process!=null){
						break;
					}

					if(log.IsDebugEnabled){
						log.Debug("Waiting for application process to appear in process list");
					}
					Thread.Sleep(1000);
				}

				long time1=0;
				long time2=0;
				long ws1=0;
				long ws2=0;
				bool changed;
				// The process is treated as started once CPU time and memory stay the same for one
				// second. If no process was found, this step throws, the error is logged, and null
				// is returned.
				do{
					Thread.Sleep(1000);
					time2=process.TotalProcessorTime.Ticks;
					ws2=process.VirtualMemorySize64;
					if(log.IsDebugEnabled){
						log.DebugFormat("wait: dt={0} ds={1}",time2-time1,ws2-ws1);
					}
					changed=time1!=time2 || ws1!=ws2;
					time1=time2;
					ws1=ws2;
				}while(changed);
			}catch(Exception e){
				log.DebugFormat("Failed to wait for start [{0}]",e.Message);
			}

			return process;
		}

		/// <summary>
		/// True when the process started at or after the given time; false when its start time
		/// cannot be read.
		/// </summary>
		private static bool startedSince(Process candidate,DateTime startTime)
		{
			try{
				return candidate.StartTime>=startTime;
			}catch(System.ComponentModel.Win32Exception){
				return false;
			}catch(InvalidOperationException){
				return false;
			}
		}

		/// <summary>
		/// Wait for a process to exit.
		/// </summary>
		public static void WaitForProcessExit(Process process)
		{
			log.Debug("WaitForProcessExit");

			if(process==null){
				return;
			}
			if(process.HasExited){
				return;
			}
			try{
				// There is no time limit, so this waits for as long as the process runs.
				do{
					Thread.Sleep(1000);
				}while(!process.HasExited);
			}catch(Exception e){
				log.DebugFormat("Failed to wait for process to exit [{0}]",e.Message);
			}
		}
	}
}
