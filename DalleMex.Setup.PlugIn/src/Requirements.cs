/*
 * Finds out, once per process, whether the machine has certain operating systems,
 * registry-registered components and office installs, and exposes each answer as a static boolean.
 * Each property pairs a Checked flag with a result field. The first read computes the result from
 * FSUtilities.OperatingSystem, from registry values read through RegistryUtilities, from
 * PlugInContext.SqlServers or from a file search, then sets the flag so later reads return the
 * stored value. The fields are static, so every caller shares the results and a change on the
 * machine after the first read is not seen. IsMsOfficeSaveAsPdf reads IsMsOffice14 and so may fill
 * that cache too.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace DalleMex.Setup.PlugIn
{
  /// <summary>
  /// Holds no instance state; all detection goes through the static properties, and the public
  /// constructor does nothing.
  /// </summary>
  public class Requirements
  {
    /// <summary>
    /// Each detection uses two fields: the Checked field records that the probe has run, and the
    /// other keeps its result. Both start false, so a result that has not been probed never counts
    /// as found.
    /// </summary>
    private static  bool      isWinXPChecked                = false;
    private static  bool      isWinXP                       = false;
    private static  bool      isWin7Checked                = false;
    private static  bool      isWin7                       = false;
    private static  bool      isWin2003Checked              = false;
    private static  bool      isWin2003                     = false;
    private static  bool      isWin2008Checked              = false;
    private static  bool      isWin2008                     = false;
    private static  bool      isIisChecked                  = false;
    private static  bool      isIis                         = false;
    private static  bool      isAsp2Checked                 = false;
    private static  bool      isAsp2                        = false;
    private static  bool      isMossChecked                 = false;
    private static  bool      isMoss                        = false;
    private static  bool      isWssChecked                  = false;
    private static  bool      isWss                         = false;
    private static  bool      isMsSql2005GEChecked          = false;
    private static  bool      isMsSql2005GE                 = false;
    private static  bool      isMsOffice12Checked           = false;
    private static  bool      isMsOffice12                  = false;
    private static  bool      isMsOffice14Checked           = false;
    private static  bool      isMsOffice14                  = false;
    private static  bool      isMsOfficeSaveAsPdfChecked    = false;
    private static  bool      isMsOfficeSaveAsPdf           = false;

    /// <summary>
    /// Is WinXP
    /// </summary>
    public static bool IsWinXP
    {
      get
      {
        // Compares once against the OS type reported by FSUtilities; the other OS properties below
        // follow the same pattern, each with its own type.
        if(!isWinXPChecked)
        {
          isWinXP = (Utilities.FSUtilities.OperatingSystem == Utilities.FSUtilities.OSType.WindowsXP);
          isWinXPChecked = true;
        }

        return isWinXP;
      }
    }

    /// <summary>
    /// Is Win7
    /// </summary>
    public static bool IsWin7
    {
      get
      {
        if (!isWin7Checked)
        {
          isWin7 = (Utilities.FSUtilities.OperatingSystem == Utilities.FSUtilities.OSType.Windows7);
          isWin7Checked = true;
        }

        return isWin7;
      }
    }

    /// <summary>
    /// Is Win2003
    /// </summary>
    public static bool IsWin2003
    {
      get
      {
        if(!isWin2003Checked)
        {
          isWin2003 = (Utilities.FSUtilities.OperatingSystem == Utilities.FSUtilities.OSType.Windows2003);
          isWin2003Checked = true;
        }

        return isWin2003;
      }
    }

    /// <summary>
    /// Is Win2008
    /// </summary>
    public static bool IsWin2008
    {
      get
      {
        if(!isWin2008Checked)
        {
          isWin2008 = (Utilities.FSUtilities.OperatingSystem == Utilities.FSUtilities.OSType.Windows2008);
          isWin2008Checked = true;
        }

        return isWin2008;
      }
    }

    /// <summary>
    /// Is IIS
    /// </summary>
    public static bool IsIis
    {
      get
      {
        if(!isIisChecked)
        {
          // Starts at 0.0, so a missing or unparsable MajorVersion, whose exception is swallowed
          // below, leaves the result false.
          double majorVersion = 0.0;
          try
          {
            majorVersion = double.Parse(Utilities.RegistryUtilities.GetLocalMachineValue(@"SOFTWARE\Microsoft\InetStp", "MajorVersion"));
          }
          catch
          {
          }

          // Only a version above 5.0 counts: a value of "6" parses to 6.0 and gives true, while
          // "5" parses to 5.0 and gives false.
          isIis = (majorVersion > 5.0);
          isIisChecked = true;
        }

        return isIis;
      }
    }

    /// <summary>
    /// Is ASP.NET 2.0
    /// </summary>
    public static bool IsAsp2
    {
      // SOFTWARE\Microsoft\ASP.NET\2.0.50727.0 AssemblyVersion = '2.0.50727.867'
      get
      {
        if(!isAsp2Checked)
        {
          string assemblyVersion = Utilities.RegistryUtilities.GetLocalMachineValue(@"SOFTWARE\Microsoft\ASP.NET\2.0.50727.0", "AssemblyVersion");
          // Any non-empty AssemblyVersion string counts, whatever its contents; a null or empty
          // value means not present.
          isAsp2 = (!string.IsNullOrEmpty(assemblyVersion));
          isAsp2Checked = true;
        }

        return isAsp2;
      }
    }

    /// <summary>
    /// Is MOSS
    /// </summary>
    public static bool IsMoss
    {
      get
      {
        if(!isMossChecked)
        {
          string buildVersion = Utilities.RegistryUtilities.GetLocalMachineValue(@"SOFTWARE\Microsoft\Office Server\12.0", "BuildVersion");
          // The BuildVersion must begin with the three characters "12."; for example "12.0.1"
          // yields "12." and true, while "14.0.1" yields false. The IsNullOrEmpty test runs first,
          // so a missing value never reaches Substring.
          isMoss = (!string.IsNullOrEmpty(buildVersion)) && (buildVersion.Substring(0,3) == "12.");
          isMossChecked = true;
        }

        return isMoss;
      }
    }

    /// <summary>
    /// Is WSS
    /// </summary>
    public static bool IsWss
    {
      get
      {
        if(!isWssChecked)
        {
          string sharePointValue = Utilities.RegistryUtilities.GetLocalMachineValue(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\12.0", "SharePoint");
          // Requires the exact, case-sensitive string "Installed"; a null or any other value gives
          // false.
          isWss = (sharePointValue == "Installed");
          isWssChecked = true;
        }

        return isWss;
      }
    }

    /// <summary>
    /// Is MS Sql Server 2005 or greater
    /// </summary>
    public static bool IsMsSql2005GE
    {
      get
      {
        if(!isMsSql2005GEChecked)
        {
          // Any exception while reading SqlServers is treated as no server found, and that false
          // result is still cached, so the lookup is not retried.
          try
          {
            isMsSql2005GE = (PlugInContext.SqlServers.Count > 0);
          }
          catch
          {
            isMsSql2005GE = false;
          }
          isMsSql2005GEChecked = true;
        }
        return isMsSql2005GE;
      }
    }

    /// <summary>
    /// Is MS Office 12
    /// </summary>
    public static bool IsMsOffice12
    {
      get
      {
        if(!isMsOffice12Checked)
        {
          // SOFTWARE\Microsoft\Office\12.0\Common\InstallRoot  @Path=C:\Programme\Microsoft Office\Office12\
          string officePath = Utilities.RegistryUtilities.GetLocalMachineValue(@"SOFTWARE\Microsoft\Office\12.0\Common\InstallRoot", "Path");
          // SOFTWARE\Wow6432Node\Microsoft\Office\12.0\Common\InstallRoot  @Path=C:\Program Files (x86)\Microsoft Office\Office12\
          string officePath64 = Utilities.RegistryUtilities.GetLocalMachineValue(@"SOFTWARE\Wow6432Node\Microsoft\Office\12.0\Common\InstallRoot", "Path");

          // Checks both the native key and the Wow6432Node key, so an install registered under
          // either registry view is found; either non-empty Path is enough.
          isMsOffice12 = (!string.IsNullOrEmpty(officePath)) || (!string.IsNullOrEmpty(officePath64));
          isMsOffice12Checked = true;
        }

        return isMsOffice12;
      }
    }

    /// <summary>
    /// Is MS Office 14
    /// </summary>
    public static bool IsMsOffice14
    {
      get
      {
        if(!isMsOffice14Checked)
        {
          string officePath = Utilities.RegistryUtilities.GetLocalMachineValue(@"SOFTWARE\Microsoft\Office\14.0\Common\InstallRoot", "Path");
          string officePath64 = Utilities.RegistryUtilities.GetLocalMachineValue(@"SOFTWARE\Wow6432Node\Microsoft\Office\14.0\Common\InstallRoot", "Path");

          // Same two-view check as IsMsOffice12, using the 14.0 keys.
          isMsOffice14 = (!string.IsNullOrEmpty(officePath)) || (!string.IsNullOrEmpty(officePath64));
          isMsOffice14Checked = true;
        }

        return isMsOffice14;
      }
    }

    /// <summary>
    /// Is MS Office Save As PDF installed
    /// </summary>
    public static bool IsMsOfficeSaveAsPdf
    {
      get
      {
        // Up to three locations are probed in order, and each runs only while nothing has matched
        // yet, so a match skips the remaining probes.
        if(!isMsOfficeSaveAsPdfChecked)
        {
          string sharedFolder;
          string[] files;

          if (!isMsOfficeSaveAsPdf)
          {
            // Registry or file-system errors, such as an inaccessible subfolder during the
            // recursive search, are swallowed so the next probe still runs.
            try
            {
              sharedFolder = Utilities.RegistryUtilities.GetLocalMachineValue(@"SOFTWARE\Microsoft\Shared Tools", "SharedFilesDir");
              if ((!string.IsNullOrEmpty(sharedFolder)) && (Directory.Exists(sharedFolder)))
              {
                // Searches the whole tree below SharedFilesDir for EXP_PDF.DLL, so the scan time
                // grows with the size of that tree.
                files = Directory.GetFiles(sharedFolder, "EXP_PDF.DLL", SearchOption.AllDirectories);
                foreach (string file in files)
                {
                  // Only a copy whose containing directory name ends with "OFFICE12" counts, and
                  // the comparison is case-sensitive: C:\X\OFFICE12\EXP_PDF.DLL matches, while
                  // C:\X\Office12\EXP_PDF.DLL does not.
                  if (Path.GetDirectoryName(file).EndsWith("OFFICE12"))
                  {
                    isMsOfficeSaveAsPdf = true;
                    break;
                  }
                }
              }
            }
            catch
            {
            }
          }

          if (!isMsOfficeSaveAsPdf)
          {
            try
            {
              // Second probe: the same search, using the SharedFilesDir value under the
              // Wow6432Node registry view.
              sharedFolder = Utilities.RegistryUtilities.GetLocalMachineValue(@"SOFTWARE\Wow6432Node\Microsoft\Shared Tools", "SharedFilesDir");
              if ((!string.IsNullOrEmpty(sharedFolder)) && (Directory.Exists(sharedFolder)))
              {
                files = Directory.GetFiles(sharedFolder, "EXP_PDF.DLL", SearchOption.AllDirectories);
                foreach (string file in files)
                {
                  if (Path.GetDirectoryName(file).EndsWith("OFFICE12"))
                  {
                    isMsOfficeSaveAsPdf = true;
                    break;
                  }
                }
              }
            }
            catch
            {
            }
          }

          if (!isMsOfficeSaveAsPdf)
          {
            try
            {
              // Third probe: the folder comes from the value named "12" under OffDiag\Location
              // rather than from SharedFilesDir.
              sharedFolder = Utilities.RegistryUtilities.GetLocalMachineValue(@"SOFTWARE\Wow6432Node\Microsoft\Office\Common\OffDiag\Location", "12");
              if ((!string.IsNullOrEmpty(sharedFolder)) && (Directory.Exists(sharedFolder)))
              {
                files = Directory.GetFiles(sharedFolder, "EXP_PDF.DLL", SearchOption.AllDirectories);
                foreach (string file in files)
                {
                  if (Path.GetDirectoryName(file).EndsWith("OFFICE12"))
                  {
                    isMsOfficeSaveAsPdf = true;
                    break;
                  }
                }
              }
            }
            catch
            {
            }
          }

          if (!isMsOfficeSaveAsPdf)
          {
            // Falls back to IsMsOffice14, which runs and caches its own check if that has not
            // happened yet, so any install found by that check counts as a match here.
            isMsOfficeSaveAsPdf = IsMsOffice14;
          }

          // Set only after all probes, so even a false result is final for the rest of the
          // process.
          isMsOfficeSaveAsPdfChecked = true;
        }

        return isMsOfficeSaveAsPdf;
      }
    }

    /// <summary>
    /// Standard constructor
    /// </summary>
    public Requirements()
    {
    }
  }
}
