/*
 * Reads licensing data from a separate key assembly found next to the entry executable or in one
 * of the four folders above it. The first property read calls findLicenseType. It walks up the
 * folders and loads the first candidate .lic file whose public key matches this assembly's and
 * which passes strong-name verification, then caches the type taken from it. Each property reads
 * public static fields of that cached type by reflection and falls back to a default on any
 * exception. DisposeType clears the cache, so the next read searches again.
 */
using System;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;

namespace DalleMex.License
{
    public class HNLicense
    {
        static HNLicense()
        {
        }
        /// <summary>
        /// Cached key type. It stays null until a search sets it, and DisposeType resets it. While
        /// it is null, every property read starts a new folder search, and the following GetField
        /// call throws and is caught.
        /// </summary>
        private static Type licenseType;

        public static string Mode
        {
            get
            {
                try
                {
                    if (licenseType == null)
                        findLicenseType();
			        FieldInfo fieldInfo = licenseType.GetField("Mode");
                    return (string)fieldInfo.GetValue(null);
                }
			    catch {}
			// Reached when no key type was found, the field is missing or its value is not a
			// string, because each of these throws inside the try.
			return "Invalid";
		}
	}
        public static DateTime EvaluationExpirationDate
        {
            get
            {
                try
                {
                    if (licenseType == null)
                        findLicenseType();
                    FieldInfo fieldInfo = licenseType.GetField("Mode");
                    string mode = (string)fieldInfo.GetValue(null);
                    // Only the two evaluation modes carry an expiration. Every other mode reports
                    // DateTime.MaxValue, meaning no expiry.
                    if (mode != "Evaluation" && mode != "EvaluationLimited")
                    {
                        return DateTime.MaxValue;
                    }
                    else
                    {
                        fieldInfo = licenseType.GetField("ExpirationDateTicks");
                        long ticks = (long)fieldInfo.GetValue(null);
                        DateTime exactDate = new DateTime(ticks);
                        // Drops the time of day, so ticks that fall at 14:30 give midnight of that
                        // same day. IsValid compares the full tick count, so the license stays
                        // valid until the exact stored moment, later than this date.
                        DateTime date = new DateTime(exactDate.Year, exactDate.Month, exactDate.Day);
                        return date;
                    }
			}
			catch {}
			return DateTime.MaxValue;
		}
	}
        public static int VolumeSize
        {
            get
            {
                try
                {
                    if (licenseType == null)
                        findLicenseType();
                    FieldInfo fieldInfo = licenseType.GetField("Mode");
                    string mode = (string)fieldInfo.GetValue(null);
                    // A nonzero size is returned only in "Volume" mode. The (int) unboxing throws
                    // unless the field holds an Int32, which turns the result into 0.
                    if (mode != "Volume")
                    {
                        return 0;
                    }
                    else
                    {
                        fieldInfo = licenseType.GetField("Volume");
                        int volume = (int)fieldInfo.GetValue(null);
                        return volume;
                    }
			    }
			    catch {}
			    return 0;
		    }
	    }
        public static bool IsValid
        {
            get
            {
                bool isLicenced = true;
                try
                {
                    if (licenseType == null)
                        findLicenseType();
                    FieldInfo fieldInfo = licenseType.GetField("Mode");
                    string mode = (string)fieldInfo.GetValue(null);
                    // A null or unknown mode falls to default and is rejected. "FullUnlimited"
                    // skips every machine check.
                    switch (mode)
                    {
                        case "FullUnlimited":
                            isLicenced = true;
                            break;
                        case "Full":
                            if (isLicenced)
                            {
                                fieldInfo = licenseType.GetField("MachineName");
                                string machineName = (string)fieldInfo.GetValue(null);
                                // "Full" binds the key to one machine: the name must match
                                // ignoring case, and the processor count must match exactly. A key
                                // recorded with 8 processors fails on a 16-processor machine.
                                isLicenced = string.Equals(machineName, Environment.MachineName, StringComparison.InvariantCultureIgnoreCase);
                            }
                            if (isLicenced)
                            {
                                fieldInfo = licenseType.GetField("ProcessorCount");
                                int processorCount = (int)fieldInfo.GetValue(null);
                                isLicenced = processorCount == Environment.ProcessorCount;
                            }
                            break;
                        case "Evaluation":
                        case "EvaluationLimited":
                            fieldInfo = licenseType.GetField("ExpirationDateTicks");
                            long ticks = (long)fieldInfo.GetValue(null);
                            // Compares against local current time with a strict greater-than, so
                            // equal ticks already count as expired.
                            isLicenced = ticks > DateTime.Now.Ticks;
                            break;
                        default:
                            isLicenced = false;
                            break;
                    }
                }
                catch
                {
                    // Any failure, including no key type being found, counts as unlicensed.
                    isLicenced = false;
                }
                return isLicenced;
            }
        }
        public static void DisposeType()
        {
            try
            {
                // The next property access searches the folders again and loads the file anew.
                licenseType = null;
                GC.Collect();
            }
            catch { }
        }
        private static void findLicenseType()
        {
            try
            {
                // Starts in the entry assembly's folder with a budget of five levels. If
                // GetEntryAssembly returns null, the exception is swallowed and licenseType stays
                // null.
                findLicenseType(new DirectoryInfo
                 (System.IO
                    .Path.GetDirectoryName
                  (Assembly.GetEntryAssembly().Location)), 5);
            }
            catch { }
        }
        private static void findLicenseType(DirectoryInfo folder, int level)
        {
            string licenseFile;
            try
            {
                // try correct spelling first
                licenseFile = System.IO.Path.Combine(folder.FullName, "DalleMex.License.Key.lic");
                // The key and signature check runs before LoadFrom, so a file that fails it is
                // never loaded.
                if (System.IO.File.Exists(licenseFile) && isSignedLicenseFile(licenseFile))
                {
                    Assembly assembly = Assembly.LoadFrom(licenseFile);
                    string s_pktWrong = assembly.FullName;
                    // Compares the "PublicKeyToken=..." tails of both full names. If either name
                    // lacks the token, Substring throws and the outer catch ends the whole search,
                    // including the alternate name and the parent folders.
                    s_pktWrong = s_pktWrong.Substring(s_pktWrong.IndexOf("PublicKeyToken="));
                    string ms_pktWrong = Assembly.GetExecutingAssembly().FullName;
                    ms_pktWrong = ms_pktWrong.Substring(ms_pktWrong.IndexOf("PublicKeyToken="));
                    if (s_pktWrong == ms_pktWrong)
                    {
                        licenseType = assembly.
                        GetType("DalleMex.License.HNLicenseKey");
                        // Stops even when GetType returned null, leaving the cache empty.
                        return;
                    }
                }
                // try incorrect spelling
                licenseFile = System.IO.Path.Combine(folder.FullName, "DalleMex.Licence.Key.lic");
                if (System.IO.File.Exists(licenseFile) && isSignedLicenseFile(licenseFile))
                {
                    Assembly assembly = Assembly.LoadFrom(licenseFile);
                    string s_pktWrong = assembly.FullName;
                    s_pktWrong = s_pktWrong.Substring(s_pktWrong.IndexOf("PublicKeyToken="));
                    string ms_pktWrong = Assembly.GetExecutingAssembly().FullName;
                    ms_pktWrong = ms_pktWrong.Substring(ms_pktWrong.IndexOf("PublicKeyToken="));
                    if (s_pktWrong == ms_pktWrong)
                    {
                        licenseType = assembly.
                        GetType("DalleMex.Licence.HNLicenceKey");
                        return;
                    }
                }
                // At the drive root Parent is null. The next call then throws on FullName, and its
                // catch ends the search.
                folder = folder.Parent;
                level--;
                if (level > 0)
                {
                    findLicenseType(folder, level);
                }
            }
            catch { }
        }

        /// <summary>
        /// Runtime strong-name check from the .NET Framework shim. U1 marshals the booleans as
        /// single bytes.
        /// </summary>
        [DllImport("mscoree.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool StrongNameSignatureVerificationEx(string wszFilePath, [MarshalAs(UnmanagedType.U1)] bool fForceVerification, [MarshalAs(UnmanagedType.U1)] ref bool pfWasVerified);

        private static bool isSignedLicenseFile(string licenseFile)
        {
            try
            {
                byte[] expected = Assembly.GetExecutingAssembly().GetName().GetPublicKey();
                byte[] actual = AssemblyName.GetAssemblyName(licenseFile).GetPublicKey();
                // Rejects the file when this assembly has no public key or when the two key
                // lengths differ, before comparing them byte by byte.
                if (expected == null || expected.Length == 0 || actual == null || actual.Length != expected.Length)
                    return false;
                for (int i = 0; i < expected.Length; i++)
                {
                    if (expected[i] != actual[i])
                        return false;
                }
                bool wasVerified = false;
                // Forces verification, and requires both the call's result and the wasVerified
                // flag to be true.
                return StrongNameSignatureVerificationEx(licenseFile, true, ref wasVerified) && wasVerified;
            }
            catch
            {
                return false;
            }
        }
    }
}
