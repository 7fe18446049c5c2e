/*
 * Rewrites the links inside a converted HTML document and its resource folder into %% placeholder
 * tokens. Update builds parallel source, target and GUID lists from the file names in the first
 * subfolder beside the start file, and orders them by source length. It then runs the same
 * two-pass replace over the .htm, other *ml and .js files in that folder, and last over the start
 * file itself. Each file is written back in the encoding it was read with. The start file's
 * encoding is returned, or null when the file is missing or any step throws.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Specialized;

using log4net;

namespace DalleMex.Conversion.MsOffice12
{
    public class HNGlobalNativePostProcessTools
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	
        public static Encoding Update(string nativeStartFilePath)
        {
			Encoding targetEncoding = System.Text.Encoding.Default;
			
			try
			{
				// A missing start file returns null without logging; other failures reach the
				// catch below and also return null.
				if(!File.Exists(nativeStartFilePath))
				{
					return null;
				}
				
				StringCollection sourceItemList = new StringCollection();
				StringCollection hashItemList = new StringCollection();
				StringCollection targetItemList = new StringCollection();

				log.Debug("Preparing Native HTML files ...");
				
                // Spaces become %20 and & becomes &amp; so the name matches how it appears in the
                // HTML, e.g. 'A & B.htm' turns into 'A%20&amp;%20B.htm'.
                string startFileName = Path.GetFileName(nativeStartFilePath).Replace(" ", "%20").Replace("&", "&amp;");

				string[] nativeFiles;
				// Only the first subfolder is used; if there is none, the indexing throws and the
				// method returns null through the catch.
				string nativeLocationUrl = Directory.GetDirectories(Path.GetDirectoryName(nativeStartFilePath))[0];
				string nativeLocationAlias = Path.GetFileName(nativeLocationUrl).Replace("&", "&amp;");
				
				foreach(string filePath in Directory.GetFiles(nativeLocationUrl))
				{
					string fileName = Path.GetFileName(filePath);

					// Each resource gets three source forms: folder/name, the same with %20 for
					// spaces in the folder, and the bare name. When the folder name has no space
					// the first two are identical; the first replace then consumes every match and
					// the duplicate finds nothing.
					sourceItemList.Add(String.Format("{0}/{1}", nativeLocationAlias, fileName));
					targetItemList.Add(String.Format("%%NativeResourceFromStartfile Name='{0}' %%", fileName));

					sourceItemList.Add(String.Format("{0}/{1}", nativeLocationAlias.Replace(" ", "%20"), fileName));
					targetItemList.Add(String.Format("%%NativeResourceFromStartfile Name='{0}' %%", fileName));

					sourceItemList.Add(fileName);
					targetItemList.Add(String.Format("%%NativeResource Name='{0}' %%", fileName));
				}

				sourceItemList.Add(String.Format("../{0}", startFileName));
				targetItemList.Add(String.Format("%%NativeStartfile Name='{0}' %%", startFileName));

				// Removes any remaining folder prefix that was not followed by a listed file name.
				sourceItemList.Add(String.Format("{0}/", nativeLocationAlias));
				targetItemList.Add("");

				sourceItemList.Add("MHTMLPrefix+escape(str)");
				targetItemList.Add("MHTMLPrefix+str");
				
				SortedList sourceList = new SortedList(sourceItemList.Count);

				int n;
				string sourceItem;
				string sortKey;
				string digits = "0";

				for(int e=sourceItemList.Count; e > 9; e%= 10)
				{
					digits += "0";
				}
				
				for(int i=0; i < sourceItemList.Count; i++)
				{
					sourceItem = sourceItemList[i];
					// Keys start with the source length padded to four digits, so sorting groups
					// sources by length; e.g. a 9-character source gets a key starting '0009.',
					// which sorts before every 10-character source's '0010.' key.
					sortKey = String.Format("{0}.{1}", sourceItem.Length.ToString("0000"), i.ToString(digits));
					
					// The stored value is the list index that ties the entries of sourceItemList,
					// hashItemList and targetItemList together.
					sourceList.Add(sortKey, i);
					hashItemList.Add(System.Guid.NewGuid().ToString());
				}
				
				nativeFiles = Directory.GetFiles(nativeLocationUrl, "*.htm");
				// GetFiles with a three-letter extension pattern also returns longer extensions
				// such as .html, so only exact .htm matches are kept.
				nativeFiles = Array.FindAll(nativeFiles, delegate(string f) { return String.Equals(Path.GetExtension(f), ".htm", StringComparison.OrdinalIgnoreCase); });
				
				for(int i=0; i<nativeFiles.Length; i++)
				{
					targetEncoding = System.Text.Encoding.Default;
					
					StringBuilder outData;
					// Reads with byte order mark detection, falling back to the default code page;
					// CurrentEncoding is taken after ReadToEnd because detection happens once data
					// has been read.
					using(StreamReader tr = new StreamReader(new FileStream(nativeFiles[i], FileMode.Open, FileAccess.Read, FileShare.Read|FileShare.Write|FileShare.Delete), targetEncoding, true))
					{
						outData = new StringBuilder(tr.ReadToEnd());
						targetEncoding = tr.CurrentEncoding;
					}

					// Walking the sorted list backwards replaces the longest sources first, so a
					// bare file name cannot cut into a longer folder/name match. Sources become
					// GUIDs first and only then targets, so a placeholder that contains a file
					// name is never matched again by a later, shorter source.
					for(int s=sourceList.Count-1; s > -1 ; s--) 
					{
						n = (int) sourceList.GetByIndex(s);
						outData = outData.Replace(sourceItemList[n], hashItemList[n]);
					}

					for(int s=sourceList.Count-1; s > -1 ; s--) 
					{
						n = (int) sourceList.GetByIndex(s);
						outData = outData.Replace(hashItemList[n], targetItemList[n]);
					}

					// FileMode.Create truncates the file before it is rewritten in the encoding it
					// was read with.
					using(StreamWriter tr = new StreamWriter(new FileStream(nativeFiles[i], FileMode.Create, FileAccess.Write, FileShare.Read|FileShare.Write|FileShare.Delete), targetEncoding))
					{
						tr.Write(outData);
					}
				}

				// This pattern can also match .htm; those files were handled above and are left out here.
				nativeFiles = Directory.GetFiles(nativeLocationUrl, "*.*ml");
				nativeFiles = Array.FindAll(nativeFiles, delegate(string f) { return !String.Equals(Path.GetExtension(f), ".htm", StringComparison.OrdinalIgnoreCase); });

				for(int i=0; i<nativeFiles.Length; i++)
				{
					targetEncoding = System.Text.Encoding.Default;
					
					StringBuilder outData;
					using(StreamReader tr = new StreamReader(new FileStream(nativeFiles[i], FileMode.Open, FileAccess.Read, FileShare.Read|FileShare.Write|FileShare.Delete), targetEncoding, true))
					{
						outData = new StringBuilder(tr.ReadToEnd());
						targetEncoding = tr.CurrentEncoding;
					}

					for(int s=sourceList.Count - 1; s > -1 ; s--) 
					{
						n = (int) sourceList.GetByIndex(s);
						outData = outData.Replace(sourceItemList[n], hashItemList[n]);
					}

					for(int s=sourceList.Count - 1; s > -1 ; s--) 
					{
						n = (int) sourceList.GetByIndex(s);
						outData = outData.Replace(hashItemList[n], targetItemList[n]);
					}

					using(StreamWriter tr = new StreamWriter(new FileStream(nativeFiles[i], FileMode.Create, FileAccess.Write, FileShare.Read|FileShare.Write|FileShare.Delete), targetEncoding))
					{
						tr.Write(outData);
					}
				}

				nativeFiles = Directory.GetFiles(nativeLocationUrl, "*.js");
				
				for(int i=0; i<nativeFiles.Length; i++)
				{
					targetEncoding =  System.Text.Encoding.Default;
					
					StringBuilder outData;
					// This constructor also honours a byte order mark; without one, scripts are
					// read as the default encoding.
					using(StreamReader tr = new StreamReader(new FileStream(nativeFiles[i], FileMode.Open, FileAccess.Read, FileShare.Read|FileShare.Write|FileShare.Delete), targetEncoding))
					{
						outData = new StringBuilder(tr.ReadToEnd());
						targetEncoding = tr.CurrentEncoding;
					}

					for(int s=sourceList.Count - 1; s > -1 ; s--) 
					{
						n = (int) sourceList.GetByIndex(s);
						outData = outData.Replace(sourceItemList[n], hashItemList[n]);
					}

					for(int s=sourceList.Count - 1; s > -1 ; s--) 
					{
						n = (int) sourceList.GetByIndex(s);
						outData = outData.Replace(hashItemList[n], targetItemList[n]);
					}

					using(StreamWriter tr = new StreamWriter(new FileStream(nativeFiles[i], FileMode.Create, FileAccess.Write, FileShare.Read|FileShare.Write|FileShare.Delete), targetEncoding))
					{
						tr.Write(outData.ToString());
					}
				}

				// The start file goes through the same lists last; its encoding is the value
				// Update returns.
				targetEncoding = System.Text.Encoding.Default;
				
				StringBuilder targetData;
				using(StreamReader tr = new StreamReader(new FileStream(nativeStartFilePath, FileMode.Open, FileAccess.Read, FileShare.Read|FileShare.Write|FileShare.Delete), targetEncoding, true))
				{
					targetData = new StringBuilder(tr.ReadToEnd());
					targetEncoding = tr.CurrentEncoding;
				}

				// When no UTF-8 byte order mark was detected, a UTF-8 charset meta tag decides
				// instead.
				if(targetEncoding != System.Text.Encoding.UTF8)
				{
					if(targetData.ToString().IndexOf("<meta http-equiv=Content-Type ") > -1)
					{
						// Quotes the http-equiv value so the lower-cased check below matches both
						// spellings.
						targetData.Replace("<meta http-equiv=Content-Type ", "<meta http-equiv=\"Content-Type\" ");
					}

					if(targetData.ToString().ToLower().IndexOf("<meta http-equiv=\"content-type\" content=\"text/html; charset=utf-8\"") > -1)
					{
						// Re-reads the whole file as UTF-8 (the StreamReader default); this
						// replaces targetData, including the quoting change made above.
						using(StreamReader tr = new StreamReader(new FileStream(nativeStartFilePath, FileMode.Open, FileAccess.Read, FileShare.Read|FileShare.Write|FileShare.Delete)))
						{
							targetEncoding = System.Text.Encoding.UTF8;
							targetData = new StringBuilder(tr.ReadToEnd());
						}
					}
				}
				
				log.DebugFormat("Encoding of '{0}': {1}", nativeStartFilePath, targetEncoding.EncodingName);

				for(int s=sourceList.Count - 1; s > -1 ; s--) 
				{
					n = (int) sourceList.GetByIndex(s);
					targetData = targetData.Replace(sourceItemList[n], hashItemList[n]);
				}

				for(int s=sourceList.Count - 1; s > -1 ; s--) 
				{
					n = (int) sourceList.GetByIndex(s);
					targetData = targetData.Replace(hashItemList[n], targetItemList[n]);
				}

				using(StreamWriter tr = new StreamWriter(new FileStream(nativeStartFilePath, FileMode.Create, FileAccess.Write, FileShare.Read|FileShare.Write|FileShare.Delete), targetEncoding))
				{
					tr.Write(targetData);
				}

				log.Debug("Native HTML files prepared.");
				
				return targetEncoding;
			}
			catch(Exception ex)
			{
				// The exception is only logged as a warning; files rewritten before the failure
				// keep their changes.
				log.WarnFormat("Failed to update references in native HTML files [{0}].", ex.Message);
			}
			
			return null;
        }
    }
}
