using System;

namespace DalleMex.Common
{
	/// <summary>
	/// The available transmission modes.
	/// </summary>
	public struct HNTransmissionModes
	{
		public const string File = "file";
		public const string Soap = "soap";
		public const string Ftp = "ftp";

		/// <summary>
		/// Returns the transmission mode matching the given name; file is the fallback.
		/// </summary>
		public static string GetTransmissionMode(string mode)
		{
			// Comparison is case-insensitive; anything unrecognised falls back to File. A null
			// mode throws at ToLower.
			switch (mode.ToLower()) {
				case File:
					return File;
				case Soap:
					return Soap;
				case Ftp:
					return Ftp;
			}
			return File;
		}
	}
}
