using System;
using DalleMex.Common.Transformation;
using log4net;
using DalleMex.Common.Configuration.Conversions;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Specialized;
using System.IO;
using System.Threading;

using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Annotations;

namespace DalleMex.Conversion.Flash
{
  /// <summary>
  /// DalleMex task. Converts PDF to Flash file using Print2Flash.
  /// </summary>
  public class HNPrint2FlashTask : HNTask
  {
    /// <summary>
    /// Logger for messages related above stuff
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Creates 'Print2Flash' HNTask.
    /// </summary>
    public HNPrint2FlashTask(CfgTask cfgTask)
      : base(cfgTask)
    {
    }

    /// <summary>
    /// Makes Print2Flash conversion from inputFile.
    /// </summary>
    /// <param name="request"> HNRequest instance, to provide some informations about current processing request.</param>
    /// <param name="queueInfo"> HNConversionQueue instance, to provide some informations about task queue and queue server.</param>
    /// <param name="properties"> Some informations on convertion that needs to be done. Expected properties are inputFile, p2fExecutableFile, p2fParameters and outputFile.</param>
    /// <exception cref="System.Exception">Gets thrown if there is something weong with conversion.</exception>
    protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties)
    {
      string inputFile = properties["inputFile"];
      string p2fExecutableFile = properties["p2fExecutableFile"];
      string p2fParameters = properties["p2fParameters"];
      string outputFile = properties["outputFile"];

      Process process = null;
      Mutex mutex = null;


      try
      {
        // The named mutex is shared by every process on the machine that uses this name. This
        // keeps Print2Flash conversions one at a time, because each run kills all p2fserver
        // instances.
        mutex = new Mutex(false, "HNPrint2FlashTask");
        // wait until no other process works on the same task
        try
        {
          // AbandonedMutexException means the previous holder exited without releasing the mutex.
          // Ownership still passes to this thread, so the conversion goes ahead.
          mutex.WaitOne();
        }
        catch (AbandonedMutexException) { }


        if (!File.Exists(inputFile))
        {
          throw new Exception(String.Format("File '{0}' does not exist", inputFile));
        }

        // create directory for output file
        if (!Directory.Exists(Path.GetDirectoryName(outputFile)))
        {
          Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
        }

        // sometimes a process hung, so we need to kill all before running a process

        killAllFlashProcesses();

        // construct parameters for Flash conversion

        p2fParameters = p2fParameters.Replace("{inputFile}", inputFile);
        // The placeholders are replaced with raw paths and no quotes are added. Any quoting must
        // come from the p2fParameters template.
        p2fParameters = p2fParameters.Replace("{outputFile}", outputFile);

        //to control document orientation by flash pagemodel,portrait or landspace
        string extension = Path.GetExtension(inputFile).ToLower();
        switch (extension)
        {
          case ".pdf":
            {
              // Orientation value 1 means portrait and 2 means landscape. An unreadable PDF falls
              // back to portrait.
              p2fParameters += string.Format(" /Orientation:{0}", isPortraitPdf(inputFile) ? "1" : "2");
              string pdfLinksFile = generateExternalLinksFile(inputFile);
              // An empty result means there is no links file, and the conversion runs without
              // /DocInfoFile.
              if (!string.IsNullOrEmpty(pdfLinksFile))
              {
                p2fParameters += string.Format(" /DocInfoFile:\"{0}\"", pdfLinksFile);
              }
              break;
            }
        }

        // construct process
        ProcessStartInfo psi = new ProcessStartInfo(p2fExecutableFile, p2fParameters);
        psi.WorkingDirectory = Path.GetDirectoryName(outputFile);

        psi.UseShellExecute = true;
        psi.CreateNoWindow = false;
        process = new Process();
        process.StartInfo = psi;

        // run process
        log.InfoFormat("Starting process [\"{0}\" {1}]...", p2fExecutableFile, p2fParameters);
        if (process.Start())
        {
          // configuration.Timeout is passed to WaitForExit, so it is in milliseconds. After a
          // timeout, the finally block kills the process.
          if (!process.WaitForExit(configuration.Timeout))
          {
            throw new Exception("Process timed out");
          }
          if (!File.Exists(outputFile))
          {
            throw new Exception(String.Format("Process [{0} {1}] did not produce an output file.", p2fExecutableFile, p2fParameters));
          }
        }
        else
        {
          throw new Exception(String.Format("Couldn't start process [{0} {1}].", p2fExecutableFile, p2fParameters));
        }

        log.Info("Process finished.");
      }
      catch (Exception e)
      {
        log.ErrorFormat("Failed to create Flash from '{0}' [{1}]", inputFile, e.Message);
        throw e;
      }
      finally
      {
        // kill the process for sure
        try
        {
          if (process != null)
          {
            // Kill throws if the process has already exited. That exception is swallowed on
            // purpose.
            process.Kill();
          }

        }
        catch { }

        // kill all flash that likely runs to do the same task
        killAllFlashProcesses();

        // and release task lock (mutex)
        try
        {
          // The mutex is released only after the leftover p2fserver processes are killed. This
          // stops the next conversion from starting beside them.
          if (mutex != null)
          {
            mutex.ReleaseMutex();
            mutex.Close();
          }

          mutex = null;
        }
        catch { }
      }
    }

    /// <summary>
    /// Only the first page is checked. The comparison is flipped when the page reports Landscape.
    /// Width and height use strict comparison, so a square page counts as landscape. Any failure,
    /// including a document with no pages, returns true.
    /// </summary>
    private bool isPortraitPdf(string pdfFile)
    {
        bool isPortrait = true;
        PdfDocument currDoc = null;
        try
        {
            // Open the file
            currDoc = PdfSharp.Pdf.IO.PdfReader.Open(pdfFile);
            PdfPage currPage = currDoc.Pages[0];
            // PDFsharp 6 gives a landscape page's Width and Height as they are shown (1.x swapped them)
            if (currPage.Orientation == PdfSharp.PageOrientation.Landscape)
                isPortrait = (currPage.Width < currPage.Height);
            else
                isPortrait = (currPage.Width < currPage.Height);
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Orientation is {0}.", isPortrait ? "'Portrait'" : "'Landscape'");
            }
        }
        catch (Exception e)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Failed to determine orientation [{0}].", e.Message);
            }
        }
        finally
        {
            try
            {
                if (currDoc != null) currDoc.Close();
            }
            catch { }
        }
        return isPortrait;
    }

    /// <summary>
    /// kills all running processes named 'p2fserver'
    /// </summary>
    private void killAllFlashProcesses()
    {
      try
      {
        // The name has no ".exe" suffix. Every p2fserver process on the machine is targeted, not
        // just ones started here. A failure on one process is ignored so the rest are still
        // killed.
        Process[] processes = System.Diagnostics.Process.GetProcessesByName("p2fserver");
        for (int i = 0; i < processes.Length; i++)
        {
          try
          {
            processes[i].Kill();
          }
          catch { }
        }
      }
      catch (Exception e)
      {
        if (log.IsDebugEnabled)
        {
          log.DebugFormat("Failed to kill flash processes. [{0}]", e.Message);
        }
      }
    }

    /// <summary>
    /// Returns the XML path, or "" when the tool is missing, fails or writes nothing. It never
    /// throws. The file sits beside the input, so "C:\in\a.pdf" gives "C:\in\a.xml".
    /// </summary>
    private string generateExternalLinksFile(string inputPdf)
    {
        Process process = null;
        try
        {
            string exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // get exe for creating links XML file
            string linksExeFile = Path.Combine(exeDir, "ExtractHyperlinks.exe");
            if (!File.Exists(linksExeFile))
            {
              log.WarnFormat("Hyperlink was not generated from file '{0}'", inputPdf);
              return "";
            }

            string outputXml = Path.ChangeExtension(inputPdf, ".xml"); 
            string linksExeParameters = string.Format("-i \"{0}\" -o \"{1}\"", inputPdf, outputXml);

            ProcessStartInfo psi = new ProcessStartInfo(linksExeFile, linksExeParameters);
            psi.WorkingDirectory = exeDir;

            psi.UseShellExecute = true;
            psi.CreateNoWindow = false;
            process = new Process();
            process.StartInfo = psi;

            log.DebugFormat("Starting process [\"{0}\" {1}]", linksExeFile, linksExeParameters);

            process.Start();
            // The result of the 30-second wait is ignored. Success is judged only by whether the
            // XML file exists.
            process.WaitForExit(30 * 1000);

            if (File.Exists(outputXml))
            {
              log.InfoFormat("External hyperlink file successfully generated [{0}]", outputXml);
              return outputXml;
            }

            log.WarnFormat("Hyperlink was not generated from file '{0}'", inputPdf);
            return "";
          }
          catch (Exception e)
          {
            log.WarnFormat("Hyperlink was not generated from file '{0}' [{1}]", inputPdf, e.Message);
            return "";
          }
          finally
          {
            // kill the process for sure
            try
            {
              if (process != null)
              {
                process.Kill();
              }

            }
            catch { }
          }
    }

    /// <summary>
    /// Snapshot of a process. If a property read fails, the fields already read keep their values
    /// and the rest keep their defaults (Id -1, empty name, zeros).
    /// </summary>
    public class ProcessInfo
    {
      public readonly int Id = -1;
      public readonly string ProcessName = "";
      public readonly bool HasExited;
      public long TotalProcessorTimeTicks;
      public long VirtualMemorySize;

      public ProcessInfo(Process process)
      {
        try
        {
          Id = process.Id;
          ProcessName = process.ProcessName;
          HasExited = process.HasExited;
          TotalProcessorTimeTicks = process.TotalProcessorTime.Ticks;
          VirtualMemorySize = process.VirtualMemorySize64;
        }
        catch
        {
        }
      }

      public override string ToString()
      {
        return string.Format("Process [Id={0}; ProcessName={1}; HasExited={2}; TotalProcessorTime={3}; VirtualMemorySize={4}]",
          Id, ProcessName, HasExited, TotalProcessorTimeTicks, VirtualMemorySize);
      }
    }
  }
}
