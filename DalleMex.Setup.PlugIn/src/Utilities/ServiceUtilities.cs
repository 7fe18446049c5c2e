/*
 * Installs, uninstalls, starts and stops Windows services. Install and Uninstall run
 * InstallUtil.exe from the current runtime directory against a service assembly, copy its standard
 * output and error into the log, and treat exit code zero as success. Before that, Install may
 * write an account name and password into a side file next to the assembly, which it deletes in
 * its finally block. Start and Stop drive ServiceController with a wait timeout of 90 seconds by
 * default. StartAll and StopAll act on a fixed list of service names, stopping them in the reverse
 * of the starting order. Most failures are logged and turned into a false result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;

namespace DalleMex.Setup.PlugIn.Utilities
{
    public struct ServiceUtilities
    {

        /// <summary>
        /// Gets the install util.
        /// </summary>
        /// <value>The install util.</value>
        private static string installUtil
        {
            // Taken from the directory of the running runtime, so the installer version matches
            // the framework the setup runs on.
            get
            {
                return (Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "InstallUtil.exe"));
            }
        }

        /// <summary>
        /// Creating the controller alone does not prove the service exists; reading Status forces
        /// the lookup, and any exception in either step is reported as not installed.
        /// </summary>
        public static bool IsInstalled(string serviceName)
        {
            try
            {
                ServiceController sc = null;
                try
                {
                    sc = new ServiceController(serviceName);
                    ServiceControllerStatus status = sc.Status;
                }
                catch
                {
                    sc = null;
                }
                return (sc != null);
            }
            catch
            {
            }
            return (false);
        }

        /// <summary>
        /// Returns true only when InstallUtil started and exited with code 0; exceptions are logged
        /// and give false.
        /// </summary>
        public static bool Install(string folder, ServiceInfo serviceInfo)
        {
            PlugInLogger.Add("service_Install_begin",
                serviceInfo.DisplayName);
            bool result = (false);
            Process process = (null);
            string file = (Path.Combine(folder, serviceInfo.FileName));
            string serviceInfoFile = file + ".info";
            string userName = serviceInfo.UserName;
            string userPassword = serviceInfo.UserPassword;
            // If either the account name or the password is missing or empty, no side file is
            // written and the LocalSystem log messages are used.
            bool useLocalSystem = ((string.IsNullOrEmpty(userName)) ||
                (string.IsNullOrEmpty(userPassword)));
            try
            {
                if (!useLocalSystem)
                {
                    // A name without a backslash is qualified with the local machine prefix, e.g.
                    // "svcuser" becomes ".\svcuser".
                    if (userName.IndexOf(@"\") < (0))
                    {
                        userName = ((@".\") + (userName));
                    }
                    // The side file is the assembly path plus ".info", e.g. "Svc.exe" gives
                    // "Svc.exe.info", holding the account on the first line and the password on
                    // the second. It is closed before InstallUtil runs.
                    using (StreamWriter writer = new StreamWriter(
                        new FileStream(serviceInfoFile,
                        FileMode.Create, FileAccess.Write,
                        FileShare.Read | FileShare.Delete)))
                    {
                        writer.WriteLine(userName);
                        writer.WriteLine(userPassword);
                    }
                }
                process = new Process();
                process.StartInfo.FileName = installUtil;
                // LogToConsole sends the installer log to the redirected streams so it can be
                // captured; the path is quoted so folders with spaces still work.
                process.StartInfo.Arguments =
                    string.Format("/LogToConsole=true /ShowCallStack \"{0}\"", file);
                process.StartInfo.CreateNoWindow = (true);
                process.StartInfo.RedirectStandardError = (true);
                process.StartInfo.RedirectStandardOutput = (true);
                // Redirecting standard output and error requires UseShellExecute to be false.
                process.StartInfo.UseShellExecute = (false);
                process.StartInfo.WindowStyle = (ProcessWindowStyle.Hidden);
                process.StartInfo.WorkingDirectory = folder;
                if (process.Start())
                {
                    string errorOutput = null;
                    // Standard error is drained on a second thread while this thread reads
                    // standard output. Reading them one after the other could block for good if
                    // the child filled the unread pipe.
                    Thread errorReader = new Thread(delegate() { errorOutput = process.StandardError.ReadToEnd(); });
                    errorReader.Start();
                    string output = process.StandardOutput.ReadToEnd();
                    // Joining before WaitForExit ensures errorOutput holds the full error text
                    // before it is logged below.
                    errorReader.Join();
                    process.WaitForExit();
                    if (!string.IsNullOrEmpty(output))
                    {
                        // Replace works on non-overlapping pairs, so the loop repeats until no
                        // blank lines remain: three newlines in a row become two after one pass
                        // and one after the next.
                        while (output.IndexOf(Environment.NewLine +
                            Environment.NewLine) > (-1))
                        {
                            output = output.Replace(Environment.NewLine +
                                Environment.NewLine, Environment.NewLine);
                        }
                        output = output.Trim();
                        PlugInLogger.Add("service_Install_processOutput", output);
                    }
                    output = errorOutput;
                    if (!string.IsNullOrEmpty(output))
                    {
                        while (output.IndexOf(Environment.NewLine +
                            Environment.NewLine) > (-1))
                        {
                            output = output.Replace(Environment.NewLine +
                                Environment.NewLine, Environment.NewLine);
                        }
                        output = output.Trim();
                        PlugInLogger.Add("service_Install_processError", output);
                    }
                    // If Start returned false, result stays false and the failure message is
                    // logged below.
                    result = (process.ExitCode == 0);
                }
                if (useLocalSystem)
                {
                    if (result)
                    {
                        PlugInLogger.Add(
                            "service_Install_success_LocalSystem",
                            serviceInfo.DisplayName);
                    }
                    else
                    {
                        PlugInLogger.Add(
                            "service_Install_failure_LocalSystem",
                            serviceInfo.DisplayName);
                    }
                }
                else
                {
                    if (result)
                    {
                        PlugInLogger.Add(
                            "service_Install_success_UserAccount",
                            serviceInfo.DisplayName, userName);
                    }
                    else
                    {
                        PlugInLogger.Add(
                            "service_Install_failure_UserAccount",
                            serviceInfo.DisplayName, userName);
                    }
                }
            }
            catch (Exception ex)
            {
                if (useLocalSystem)
                {
                    PlugInLogger.Add("service_Install_failure_LocalSystem_exception",
                        serviceInfo.DisplayName, ex.Message);
                }
                else
                {
                    PlugInLogger.Add("service_Install_failure_UserAccount_exception",
                        serviceInfo.DisplayName, userName, ex.Message);
                }
            }
            finally
            {
                // Runs on success and on exception: the process is killed if it is still alive,
                // which can happen when an exception interrupted the reads, and the credentials
                // side file is removed. Errors in either step are ignored.
                try
                {
                    if ((process != null) && (!process.HasExited))
                    {
                        process.Kill();
                    }
                }
                catch
                {
                }
                try
                {
                    if (File.Exists(serviceInfoFile))
                    {
                        File.Delete(serviceInfoFile);
                    }
                }
                catch
                {
                }
            }
            return (result);
        }

        /// <summary>
        /// Follows the same flow as Install with the /u switch, but never uses an account or side
        /// file.
        /// </summary>
        public static bool Uninstall(string folder, string fileName, string displayName)
        {
            PlugInLogger.Add("service_Uninstall_begin",
                displayName);
            bool result = (false);
            Process process = (null);
            string file = (Path.Combine(folder, fileName));
            try
            {
                process = new Process();
                process.StartInfo.FileName = installUtil;
                process.StartInfo.Arguments =
                    string.Format("/u /LogToConsole=true /ShowCallStack \"{0}\"", file);
                process.StartInfo.CreateNoWindow = (true);
                process.StartInfo.RedirectStandardError = (true);
                process.StartInfo.RedirectStandardOutput = (true);
                process.StartInfo.UseShellExecute = (false);
                process.StartInfo.WindowStyle = (ProcessWindowStyle.Hidden);
                process.StartInfo.WorkingDirectory = folder;
                if (process.Start())
                {
                    string errorOutput = null;
                    Thread errorReader = new Thread(delegate() { errorOutput = process.StandardError.ReadToEnd(); });
                    errorReader.Start();
                    string output = process.StandardOutput.ReadToEnd();
                    errorReader.Join();
                    process.WaitForExit();
                    if (!string.IsNullOrEmpty(output))
                    {
                        while (output.IndexOf(Environment.NewLine +
                            Environment.NewLine) > (-1))
                        {
                            output = output.Replace(Environment.NewLine +
                                Environment.NewLine, Environment.NewLine);
                        }
                        output = output.Trim();
                        PlugInLogger.Add("service_Uninstall_processOutput", output);
                    }
                    output = errorOutput;
                    if (!string.IsNullOrEmpty(output))
                    {
                        while (output.IndexOf(Environment.NewLine +
                            Environment.NewLine) > (-1))
                        {
                            output = output.Replace(Environment.NewLine +
                                Environment.NewLine, Environment.NewLine);
                        }
                        output = output.Trim();
                        PlugInLogger.Add("service_Uninstall_processError", output);
                    }
                    result = (process.ExitCode == 0);
                }
                if (result)
                {
                    PlugInLogger.Add("service_Uninstall_success",
                        displayName);
                }
                else
                {
                    PlugInLogger.Add("service_Uninstall_failure",
                        displayName);
                }
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("service_Uninstall_failure_exception",
                    displayName, ex.Message);
            }
            finally
            {
                try
                {
                    if ((process != null) && (!process.HasExited))
                    {
                        process.Kill();
                    }
                }
                catch
                {
                }
            }
            return (result);
        }

        public static bool Start(string serviceName)
        {
            // TimeSpan(0, 1, 30) is hours, minutes and seconds, so the default wait is 90 seconds.
            return (Start(serviceName, new TimeSpan((0), (1), (30))));
        }

        /// <summary>
        /// A StartPending service is first given the wait time to reach Running. Only if it is
        /// still not running is Start called, followed by a second wait, so the total can reach
        /// twice the timeout. A wait that expires throws, and that exception ends in the catch
        /// below with a false result.
        /// </summary>
        public static bool Start(string serviceName, TimeSpan wait)
        {
            PlugInLogger.Add("service_Start_begin",
                serviceName);
            bool result = (false);
            try
            {
                ServiceController sc = null;
                try
                {
                    sc = new ServiceController(serviceName);
                }
                catch
                {
                }
                // sc is null only when the constructor threw. A name that does not match any
                // service usually fails later, when Status is read, and is logged in the exception
                // branch instead.
                if (sc == null)
                {
                    PlugInLogger.Add("service_Start_failure_ServiceNotFound",
                        serviceName);
                    return (false);
                }
                ServiceControllerStatus status = sc.Status;
                if (sc.Status == ServiceControllerStatus.StartPending)
                {
                    sc.WaitForStatus(ServiceControllerStatus.Running, wait);
                }
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running, wait);
                }
                result = (sc.Status == ServiceControllerStatus.Running);
                if (result)
                {
                    PlugInLogger.Add("service_Start_success",
                        serviceName);
                }
                else
                {
                    PlugInLogger.Add("service_Start_failure",
                        serviceName);
                }
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("service_Start_failure_exception",
                    serviceName, ex.Message);
            }
            return (result);
        }

        public static bool Stop(string serviceName)
        {
            return (Stop(serviceName, new TimeSpan((0), (1), (30))));
        }

        /// <summary>
        /// Mirrors Start: it waits out a StopPending state, then calls Stop and waits for Stopped.
        /// Unlike Start, a controller that cannot be created returns true, so the service is
        /// treated as already stopped and no end message is logged.
        /// </summary>
        public static bool Stop(string serviceName, TimeSpan wait)
        {
            PlugInLogger.Add("service_Stop_begin",
                serviceName);
            bool result = (false);
            try
            {
                ServiceController sc = null;
                try
                {
                    sc = new ServiceController(serviceName);
                }
                catch
                {
                }
                if (sc == null)
                {
                    return (true);
                }
                if (sc.Status == ServiceControllerStatus.StopPending)
                {
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, wait);
                }
                // Calling Stop on a service that refuses to stop throws; the catch below logs it
                // and returns false.
                if (sc.Status != ServiceControllerStatus.Stopped)
                {
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, wait);
                }
                result = (sc.Status == ServiceControllerStatus.Stopped);
                if (result)
                {
                    PlugInLogger.Add("service_Stop_success",
                        serviceName);
                }
                else
                {
                    PlugInLogger.Add("service_Stop_failure",
                        serviceName);
                }
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("service_Stop_failure_Exception",
                    serviceName, ex.Message);
            }
            return (result);
        }

        /// <summary>
        /// Services are started in a fixed order, and only those IsInstalled finds are touched;
        /// each Start result is ignored, so one failure does not stop the rest.
        /// </summary>
        public static void StartAll()
        {
            if (IsInstalled("HN_FSMService"))
            {
                Start("HN_FSMService");
            }
            if (IsInstalled("HN_KTInputService"))
            {
                Start("HN_KTInputService");
            }
            if (IsInstalled("RendaLor"))
            {
                Start("RendaLor");
            }
            if (IsInstalled("HN_KTOutputService"))
            {
                Start("HN_KTOutputService");
            }
        }

        /// <summary>
        /// Stops the same services in the reverse of StartAll's order; missing services are skipped
        /// and each Stop result is ignored.
        /// </summary>
        public static void StopAll()
        {
            if (IsInstalled("HN_KTOutputService"))
            {
                Stop("HN_KTOutputService");
            }
            if (IsInstalled("RendaLor"))
            {
                Stop("RendaLor");
            }
            if (IsInstalled("HN_KTInputService"))
            {
                Stop("HN_KTInputService");
            }
            if (IsInstalled("HN_FSMService"))
            {
                Stop("HN_FSMService");
            }
        }

    }
}
