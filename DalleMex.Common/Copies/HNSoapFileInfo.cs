using System;
using System.IO;
using DalleMex.Common.Configuration.Transmission;

namespace DalleMex.Common {
	/// <summary>
	/// Information about a msg file we need to compare with a message to resolve
	/// whether the message is too old.
	/// Note that the validity of this file is the responsibility of the caller.
	/// </summary>
	public class HNSoapFileInfo {
		public readonly FileInfo Info;
		public readonly string PubId;
		public readonly long Version;

		public HNSoapFileInfo(string fileName) {
			Info = new FileInfo(fileName);
			StreamReader reader = null;
			try {
				// Load all the lines from the file
				string line = "";
				int start, end;
				bool isPubFound = false;
				bool isVersionFound = false;
				reader = new StreamReader(fileName);
				// The loop stops once both tags have been seen, so only the first pub_id and
				// version lines count, and each tag must open and close on the same line.
				while ((line = reader.ReadLine()) != null && (!isPubFound || !isVersionFound)) {
					if ((start = line.IndexOf("<hn:pub_id")) > -1) {
						// 11 is the length of "<hn:pub_id" plus one for the closing '>', so
						// attributes on the tag would shift the value; 12 plays the same role for
						// "<hn:version".
						start = start + 11;
						end = line.IndexOf("</hn:pub_id>");
						if (start < end) {
							PubId = line.Substring(start, end - start);
						}
						isPubFound = true;
					} else if ((start = line.IndexOf("<hn:version")) > -1) {
						start = start + 12;
						end = line.IndexOf("</hn:version>");
						if (start < end) {
							Version = long.Parse(line.Substring(start, end - start));
						}
						isVersionFound = true;
					}
				} // Keep reading lines until both values are found or EOF reached

				// If parsing of the file fails
			} catch {
				PubId = "";
				Version = -1;
			} finally {
				if (reader != null) {
					reader.Close();
				}
			}

			// A file without a pub_id leaves PubId null rather than empty, so only a parse failure
			// or an empty tag forces Version to -1 here.
			if (PubId == "") {
				Version = -1;
			}
		}
	}

}
