/*
 * Packages a SharePoint solution and moves it through the local farm. Build runs an external
 * builder executable on a solution folder and succeeds only when the tool exits with 0 and the
 * expected .wsp file exists. DeployLocal adds that file to the farm's solution store and deploys
 * it on this server, and RetractLocal reverses this by name. CreateInstallScripts writes
 * PowerShell and stsadm scripts beside the package for installing it by hand. Each method reports
 * failure as false and logs the exception message through PlugInLogger, except
 * CreateInstallScripts, which logs nothing.
 */
namespace DalleMex.Setup.PlugIn.Utilities
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;

    using Microsoft.SharePoint.Administration;

    //WSPUtilities
    public class WSPUtilities
    {
        public static bool Build(string wspBuilderExe, string solutionPath, string wspFolderPath, string wspFileName)
        {
            PlugInLogger.Add("wsp_Build_begin", wspFolderPath, wspFileName);

            bool isSuccess = false;
            Process process = null;

            try
            {
                // Placeholders are substituted one by one. An exe at C:\Tools\builder.exe,
                // solution C:\Sln, output C:\Out and name Foo.wsp give -SolutionPath "C:\Sln"
                // -OutputPath "C:\Out" -WSPName "Foo.wsp" -DLLReferencePath "C:\Tools", so the
                // builder's own folder is passed as the DLL reference path.
                string arguments = @"-SolutionPath ""{SolutionPath}"" -OutputPath ""{OutputPath}"" -WSPName ""{WSPName}"" -DLLReferencePath ""{DLLReferencePath}""";
                arguments = arguments.Replace("{SolutionPath}", solutionPath);
                arguments = arguments.Replace("{OutputPath}", wspFolderPath);
                arguments = arguments.Replace("{WSPName}", wspFileName);
                arguments = arguments.Replace("{DLLReferencePath}", Path.GetDirectoryName(wspBuilderExe));

                ProcessStartInfo processStartInfo = new ProcessStartInfo(wspBuilderExe, arguments);
                // The builder runs inside the solution folder, whereas the COM and GAC helpers run
                // in the assembly's folder.
                processStartInfo.WorkingDirectory = solutionPath;
                processStartInfo.CreateNoWindow = true;
                processStartInfo.RedirectStandardError = true;
                processStartInfo.RedirectStandardOutput = true;
                processStartInfo.UseShellExecute = false;
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                process = new Process();
                process.StartInfo = processStartInfo;

                StringBuilder errorOutput = new StringBuilder();
                // Collects stderr line by line on a background thread; the null check skips the
                // final event, which signals the end of the stream.
                process.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e)
                {
                    if (e.Data != null)
                    {
                        errorOutput.AppendLine(e.Data);
                    }
                };

                if (process.Start())
                {
                    // Both streams are drained while the process runs, so a tool that writes a lot
                    // cannot block on a full pipe buffer before exiting.
                    process.BeginErrorReadLine();
                    string standardOutput = process.StandardOutput.ReadToEnd();
                    // The parameterless WaitForExit also waits for the asynchronous stderr handler
                    // to finish, so errorOutput is complete when it is logged on the next lines.
                    process.WaitForExit();

                    PlugInLogger.Add("wsp_Build_processOutput", standardOutput);
                    PlugInLogger.Add("wsp_Build_processError", errorOutput.ToString());

                    // A zero exit code is not enough: the package must also exist at
                    // wspFolderPath\wspFileName, so a run that exits cleanly without writing it
                    // still counts as a failure.
                    isSuccess = process.ExitCode == 0 && File.Exists(Path.Combine(wspFolderPath, wspFileName));

                    if (isSuccess)
                    {
                        PlugInLogger.Add("wsp_Build_success");
                    }
                    else
                    {
                        PlugInLogger.Add("wsp_Build_failure");
                    }
                }
                else
                {
                    PlugInLogger.Add("wsp_Build_failure_CannotStartProcess");
                }
            }
            catch (Exception ex)
            {
                PlugInLogger.Add("wsp_Build_failure_Exception", ex.Message);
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

        /// <summary>
        /// Adds the package at wspFolder\wspFileName to the local farm's solution store and deploys
        /// it to this server only, with both flags set to true. Any exception, such as one from
        /// Add, is logged with both names and turned into false. A solution that was added but not
        /// deployed stays in the store.
        /// </summary>
        public static bool DeployLocal(string wspFolder, string wspFileName)
        {
            PlugInLogger.Add("wsp_DeployLocal_begin", wspFileName);

            try
            {
                SPSolution s = SPFarm.Local.Solutions.Add(Path.Combine(wspFolder, wspFileName));
                s.DeployLocal(true, true);

                return true;
            }
            catch (System.Exception ex)
            {
                PlugInLogger.Add("wsp_DeployLocal_failure_Exception", wspFolder, wspFileName, ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Looks the solution up by its file name, retracts it from this server and then deletes it
        /// from the farm store. A lookup that fails or finds nothing, or a failing retract, ends in
        /// the catch and skips the remaining steps.
        /// </summary>
        public static bool RetractLocal(string wspFileName)
        {
            PlugInLogger.Add("wsp_RetractLocal_begin", wspFileName);

            try
            {
                SPSolution s = SPFarm.Local.Solutions[wspFileName];
                s.RetractLocal();

                SPFarm.Local.Solutions.Remove(wspFileName);

                return true;
            }
            catch (System.Exception ex)
            {
                PlugInLogger.Add("wsp_RetractLocal_failure_Exception", wspFileName, ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Writes two scripts named from the package without its extension, so Foo.wsp gives
        /// _Install_Foo.ps1 and _Install_Foo.cmd in wspFolder. FileMode.Create overwrites earlier
        /// copies, and the share flags let others read or delete the files while they are open. Any
        /// error returns false silently, and if the second write fails the first script is left in
        /// place.
        /// </summary>
        public static bool CreateInstallScripts(string wspFolder, string wspFileName)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(
                                            new FileStream(
                                                Path.Combine(wspFolder, String.Format("_Install_{0}.ps1", Path.GetFileNameWithoutExtension(wspFileName))),
                                                FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)))
                {
                    sw.WriteLine("Add-PsSnapin Microsoft.SharePoint.PowerShell");
                    sw.WriteLine();
                    // The PowerShell script only adds the solution, by full path; it does not
                    // deploy it.
                    sw.WriteLine("Add-SPSolution \"{0}\"", Path.Combine(wspFolder, wspFileName));
                }

                using (StreamWriter sw = new StreamWriter(
                                            new FileStream(
                                                Path.Combine(wspFolder, String.Format("_Install_{0}.cmd", Path.GetFileNameWithoutExtension(wspFileName))),
                                                FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)))
                {
                    sw.WriteLine(@"@SET STSADM=""%CommonProgramFiles%\microsoft shared\web server extensions\12\bin\stsadm.exe""");
                    sw.WriteLine();
                    // The batch script uses the bare file name, so it has to be run from
                    // wspFolder. It adds the solution, deploys it immediately with GAC deployment
                    // allowed, then runs pending administrative jobs so the deployment is carried
                    // out before the script ends.
                    sw.WriteLine("%STSADM% -o addsolution -filename {0}", wspFileName);
                    sw.WriteLine("%STSADM% -o deploysolution -name {0} -immediate -allowGacDeployment", wspFileName);
                    sw.WriteLine("%STSADM% -o execadmsvcjobs");
                }

                return true;
            }
            catch (System.Exception)
            {
            }

            return false;
        }
    }
}
