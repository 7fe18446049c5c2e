using System;


namespace DalleMex.Common {
	/// <summary>
	/// Werte und TransmissionModes
	/// </summary>
	public struct HNTransmissionModes {

        /// <summary>
        /// Defaultwert für das Dateisystem Transfer
        /// </summary>
		public const string File = "file";

        /// <summary>
        /// Defaultwert für die Kommunikation über SOAP
        /// </summary>
		public const string Soap = "soap";

        /// <summary>
        /// dummy; SOAP Kommunkation über FTP kann nur im Auftrag an das Mapper_tool erfolgen
        /// </summary>
		public const string Ftp = "ftp";

        /// <summary>
        /// überprüft die Kommunikationsart
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
		public static string GetTransmissionMode(string mode) {
			// Throws NullReferenceException on a null mode; matching ignores case, so "SOAP" gives
			// "soap".
			switch (mode.ToLower()) {
				case HNTransmissionModes.File:
					return HNTransmissionModes.File;

				case HNTransmissionModes.Soap:
					return HNTransmissionModes.Soap;
			
				// Ftp is accepted as a value even though it is documented as a dummy.
				case HNTransmissionModes.Ftp:
					return HNTransmissionModes.Ftp;
			}
			
			// default mode
			return HNTransmissionModes.File;
		}
	}
}
