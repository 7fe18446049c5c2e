using System;
using System.IO;

namespace DalleMex.Common.Utilities
{
	/// <summary>
	/// File and folder operations on request folders. Targets are overwritten and their folders
	/// created as needed.
	/// </summary>
	public class FSUtilities
	{
		/// <summary>Copies a file, creating the target folder first.</summary>
		public static void GetFileSystemFile(string fromPath, string toPath)
		{
			string directory = Path.GetDirectoryName(toPath);
			if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}
			File.Copy(fromPath, toPath, true);
		}

		/// <summary>Moves a file, replacing an existing target.</summary>
		public static void MoveFile(string fromPath, string toPath)
		{
			string directory = Path.GetDirectoryName(toPath);
			if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}
			if (File.Exists(toPath))
			{
				File.Delete(toPath);
			}
			File.Move(fromPath, toPath);
		}

		/// <summary>Copies a folder with all its files and subfolders into toPath.</summary>
		public static void CopyFolder(string fromPath, string toPath)
		{
			Directory.CreateDirectory(toPath);
			foreach (string file in Directory.GetFiles(fromPath))
			{
				File.Copy(file, Path.Combine(toPath, Path.GetFileName(file)), true);
			}
			foreach (string folder in Directory.GetDirectories(fromPath))
			{
				CopyFolder(folder, Path.Combine(toPath, Path.GetFileName(folder)));
			}
		}

		/// <summary>Moves the contents of a folder into toPath, merging with what is there, and removes the folder.</summary>
		public static void MoveFolder(string fromPath, string toPath)
		{
			if (!Directory.Exists(fromPath))
			{
				return;
			}
			Directory.CreateDirectory(toPath);
			foreach (string file in Directory.GetFiles(fromPath))
			{
				MoveFile(file, Path.Combine(toPath, Path.GetFileName(file)));
			}
			foreach (string folder in Directory.GetDirectories(fromPath))
			{
				MoveFolder(folder, Path.Combine(toPath, Path.GetFileName(folder)));
			}
			Directory.Delete(fromPath, true);
		}

		/// <summary>True when the folder is gone or never existed, false when it could not be deleted.</summary>
		public static bool DeleteFolder(string path)
		{
			try
			{
				if (Directory.Exists(path))
				{
					Directory.Delete(path, true);
				}
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
