using System;
using System.IO;
using System.Text;

namespace DalleMex.Setup.PlugIn.Utilities
{
	/// <summary>
	/// File system and operating system helpers of the setup.
	/// </summary>
	public class FSUtilities
	{
		public enum OSType
		{
			Other,
			WindowsXP,
			Windows7,
			Windows2003,
			Windows2008,
			x64
		}

		/// <summary>
		/// The Windows version setup runs on: 5.1 is XP, 5.2 is 2003 (x64 on a 64-bit system), 6.0 is 2008
		/// and 6.1 or later is 7. Any other system is Other.
		/// </summary>
		public static OSType OperatingSystem
		{
			get
			{
				System.OperatingSystem os = Environment.OSVersion;
				if (os.Platform != PlatformID.Win32NT) return OSType.Other;
				if (os.Version.Major == 5 && os.Version.Minor == 1) return OSType.WindowsXP;
				if (os.Version.Major == 5 && os.Version.Minor == 2) return Environment.Is64BitOperatingSystem ? OSType.x64 : OSType.Windows2003;
				if (os.Version.Major == 6 && os.Version.Minor == 0) return OSType.Windows2008;
				if (os.Version.Major >= 6) return OSType.Windows7;
				return OSType.Other;
			}
		}

		/// <summary>Deletes a file; true when it is gone (or never was).</summary>
		public static bool DeleteFile(string path)
		{
			try
			{
				if (File.Exists(path))
				{
					File.SetAttributes(path, FileAttributes.Normal);
					File.Delete(path);
				}
				return true;
			}
			catch (Exception exc)
			{
				PlugInLogger.AddDebug(exc.Message);
				return false;
			}
		}

		/// <summary>Deletes a folder with all it holds; true when it is gone (or never was).</summary>
		public static bool DeleteFolder(string path)
		{
			try
			{
				if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
					Directory.Delete(path, true);
				return true;
			}
			catch (Exception exc)
			{
				PlugInLogger.AddDebug(exc.Message);
				return false;
			}
		}

		/// <summary>Replaces each occurrence of oldValue in a text file, written back in the given encoding.</summary>
		public static void ReplaceInFile(string path, string oldValue, string newValue, Encoding encoding)
		{
			string text = File.ReadAllText(path, encoding);
			File.WriteAllText(path, text.Replace(oldValue, newValue), encoding);
		}
	}
}
