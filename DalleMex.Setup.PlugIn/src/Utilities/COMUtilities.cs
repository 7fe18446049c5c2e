/*
 * Registers and unregisters a .NET assembly for COM by running the RegAsm tool that ships with the
 * runtime the current process is using, hidden and with its output captured. Register and
 * Unregister follow one pattern. They check that the file exists, then start the tool in the
 * assembly's folder with the bare file name. They drain its output through
 * WSSUtilities.readProcessOutput, wait for it to exit and treat exit code 0 as success. Every step
 * is written to PlugInLogger under a key prefixed com_, and failures, including exceptions, come
 * back as false rather than being thrown.
 */
namespace DalleMex.Setup.PlugIn.Utilities
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;

    //COMUtilities
    public struct COMUtilities
    {
        /// <summary>
        /// Built from the directory of the runtime that loaded this process, so the RegAsm used
        /// matches that runtime's version and its 32- or 64-bit framework folder.
        /// </summary>
        static string regAsm
        {
            get { return Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "RegAsm.exe"); }
        }

        public static bool Register(string assemblyFile)
        {
            PlugInLogger.Add("com_Register_begin", assemblyFile);

            // A null, empty or missing path is rejected before any process is created, so the
            // finally block below never has a process to deal with on this path.
            if (string.IsNullOrEmpty(assemblyFile) || !File.Exists(assemblyFile))
            {
                PlugInLogger.Add("com_Register_failure_AssemblyNotFound", assemblyFile);

                return false;
            }

            bool isSuccess = false;
            Process process = null;

            try
            {
                string workingFolder = Path.GetDirectoryName(assemblyFile);
                string fileName = Path.GetFileName(assemblyFile);

                process = new Process();
                process.StartInfo.FileName = regAsm;
                // /tlb exports and registers a type library, and /codebase records the assembly's
                // file path in the registry, so COM clients can load it from this folder rather
                // than from the GAC. Only the file name is passed because the working directory is
                // set to the assembly's folder below.
                process.StartInfo.Arguments = string.Format("/tlb /codebase \"{0}\" /verbose", fileName);
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.WorkingDirectory = workingFolder;

                // If Start returns false, isSuccess stays false and the failure branch below is
                // logged.
                if (process.Start())
                {
                    // Both streams are drained while the tool runs, so a full pipe buffer cannot
                    // keep this wait from returning.
                    string output, error;
                    WSSUtilities.readProcessOutput(process, out output, out error);
                    process.WaitForExit();

                    PlugInLogger.Add("com_Register_processOutput", output);
                    PlugInLogger.Add("com_Register_processError", error);

                    // Only the tool's exit code decides success; its error text is logged but
                    // never inspected.
                    isSuccess = process.ExitCode == 0;
                }

                if (isSuccess)
                {
                    PlugInLogger.Add("com_Register_success", assemblyFile);
                }
                else
                {
                    PlugInLogger.Add("com_Register_failure", assemblyFile);
                }
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("com_Register_failure_Exception", assemblyFile, ex.Message);
            }
            finally
            {
                try
                {
                    // A process still running here means an exception interrupted the wait, so it
                    // is killed rather than left behind. HasExited throws for a process that never
                    // started, and the empty catch absorbs that along with a Kill that races the
                    // process exiting on its own.
                    if (process != null && !process.HasExited)
                    {
                        process.Kill();
                    }
                }
                catch
                {
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Mirrors Register with /u in place of /tlb /codebase, removing the registrations RegAsm
        /// made. The file must still exist on disk, because the same existence check runs before
        /// the tool starts.
        /// </summary>
        public static bool Unregister(string assemblyFile)
        {
            PlugInLogger.Add("com_Unregister_begin", assemblyFile);

            if (string.IsNullOrEmpty(assemblyFile) || !File.Exists(assemblyFile))
            {
                PlugInLogger.Add("com_Unregister_failure_AssemblyNotFound", assemblyFile);

                return false;
            }

            bool isSuccess = false;
            Process process = null;

            try
            {
                string workingFolder = Path.GetDirectoryName(assemblyFile);
                string fileName = Path.GetFileName(assemblyFile);

                process = new Process();
                process.StartInfo.FileName = regAsm;
                process.StartInfo.Arguments = string.Format("/u \"{0}\" /verbose", fileName);
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.WorkingDirectory = workingFolder;

                if (process.Start())
                {
                    string output, error;
                    WSSUtilities.readProcessOutput(process, out output, out error);
                    process.WaitForExit();

                    PlugInLogger.Add("com_Unregister_processOutput", output);
                    PlugInLogger.Add("com_Unregister_processError", error);

                    // As in Register, exit code 0 alone marks success.
                    isSuccess = process.ExitCode == 0;
                }

                if (isSuccess)
                {
                    PlugInLogger.Add("com_Unregister_success", assemblyFile);
                }
                else
                {
                    PlugInLogger.Add("com_Unregister_failure", assemblyFile);
                }
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("com_Unregister_failure_Exception", assemblyFile, ex.Message);
            }
            finally
            {
                try
                {
                    if (process != null && !process.HasExited)
                    {
                        process.Kill();
                    }
                }
                catch
                {
                }
            }

            return isSuccess;
        }
    }
}
