/*
 * Installs an assembly into the global assembly cache and removes it again by running a
 * gacutil.exe that must sit in the same folder as the assembly. Install and Uninstall start the
 * tool hidden in that folder, drain its output through WSSUtilities.readProcessOutput and wait for
 * it. They log both streams and count exit code 0 as success. Every outcome is logged under a gac_
 * key, and a missing tool, a failed start or any exception returns false instead of throwing.
 */
namespace DalleMex.Setup.PlugIn.Utilities
{
    using System;
    using System.Diagnostics;
    using System.IO;

    //GACUtilities
    public struct GACUtilities
    {
        public static bool Install(string assemblyFile)
        {
            PlugInLogger.Add("gac_Install_begin", assemblyFile);

            // Null, empty or missing paths return false before the tool is even looked for.
            if (string.IsNullOrEmpty(assemblyFile) || !File.Exists(assemblyFile))
            {
                PlugInLogger.Add("gac_Install_failure_AssemblyNotFound", assemblyFile);

                return false;
            }

            bool isSuccess = false;
            Process process = null;

            try
            {
                string workingFolder = Path.GetDirectoryName(assemblyFile);
                string fileName = Path.GetFileName(assemblyFile);
                // The tool is taken from the assembly's own folder, not from a framework SDK path,
                // so gacutil.exe has to be present next to the assemblies being installed.
                string gacutil = Path.Combine(workingFolder, "gacutil.exe");

                // This check sits inside the try, so the early return still passes through
                // finally, where process is still null and nothing is killed.
                if (!File.Exists(gacutil))
                {
                    PlugInLogger.Add("gac_Install_failure_MissingGACUtil", gacutil);

                    return false;
                }

                process = new Process();
                process.StartInfo.FileName = gacutil;
                // /i installs from a file, given by bare name because the working directory is the
                // assembly's folder. For C:\Setup\Foo.dll this runs gacutil /i "Foo.dll" in
                // C:\Setup.
                process.StartInfo.Arguments = string.Format("/i \"{0}\"", fileName);
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.WorkingDirectory = workingFolder;

                if (process.Start())
                {
                    // Both streams are drained while the tool runs, so a full pipe buffer cannot
                    // keep this wait from returning.
                    string output, error;
                    WSSUtilities.readProcessOutput(process, out output, out error);
                    process.WaitForExit();

                    PlugInLogger.Add("gac_Install_processOutput", output);
                    PlugInLogger.Add("gac_Install_processError", error);

                    isSuccess = process.ExitCode == 0;
                }

                if (isSuccess)
                {
                    PlugInLogger.Add("gac_Install_success", assemblyFile);
                }
                else
                {
                    PlugInLogger.Add("gac_Install_failure", assemblyFile);
                }
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("gac_Install_failure_Exception", assemblyFile, ex.Message);
            }
            finally
            {
                try
                {
                    // Only a process left running by an exception is killed. The empty catch
                    // absorbs the error HasExited raises for a process that never started, and a
                    // Kill that races a normal exit.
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
        /// Unlike Install, the file is not checked for existence, because removal works by assembly
        /// name; only its folder is used, to locate gacutil.exe. A null or empty path fails inside
        /// the try and is reported through the exception branch.
        /// </summary>
        public static bool Uninstall(string assemblyFile)
        {
            PlugInLogger.Add("gac_Uninstall_begin", assemblyFile);

            bool isSuccess = false;
            Process process = null;

            try
            {
                string workingFolder = Path.GetDirectoryName(assemblyFile);
                // gacutil /u expects an assembly name rather than a file, so the folder and
                // extension are dropped. C:\Setup\Foo.dll becomes Foo, which can match every
                // cached version with that simple name.
                string fileName = Path.GetFileNameWithoutExtension(assemblyFile);
                string gacutil = Path.Combine(workingFolder, "gacutil.exe");

                if (!File.Exists(gacutil))
                {
                    PlugInLogger.Add("gac_Uninstall_failure_MissingGACUtil", gacutil);

                    return false;
                }

                process = new Process();
                process.StartInfo.FileName = gacutil;
                process.StartInfo.Arguments = string.Format(@" /u ""{0}""", fileName);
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

                    PlugInLogger.Add("gac_Uninstall_processOutput", output);
                    PlugInLogger.Add("gac_Uninstall_processError", error);

                    // Exit code 0 is the only success test, matching Install.
                    isSuccess = process.ExitCode == 0;
                }

                if (isSuccess)
                {
                    PlugInLogger.Add("gac_Uninstall_success", assemblyFile);
                }
                else
                {
                    PlugInLogger.Add("gac_Uninstall_failure", assemblyFile);
                }
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("gac_Uninstall_failure_Exception", assemblyFile, ex.Message);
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
