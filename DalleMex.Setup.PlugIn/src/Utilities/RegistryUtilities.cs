using System;
using Microsoft.Win32;

namespace DalleMex.Setup.PlugIn.Utilities
{
	/// <summary>
	/// Static registry helpers. Every public method logs failures through PlugInLogger and returns
	/// a default (false, null or an empty array) instead of throwing.
	/// </summary>
	public struct RegistryUtilities
	{
		/// <summary>
		/// Path relative to HKEY_LOCAL_MACHINE; the sub key arguments of the product methods are
		/// appended below it.
		/// </summary>
		public const string DalleMexRegistryKeyName = @"SOFTWARE\Lorriria Systems International AG\DalleMex";

		/// <summary>
		/// Gets a value indicating whether DalleMex is installed on this system.
		/// </summary>
		/// <value>
		///		<b>true</b> if DalleMex is installed; otherwise, <b>false</b>.
		///	</value>
		public static bool IsDalleMexInstalled
		{
			get 
			{
				try 
				{
					RegistryKey key = Registry.LocalMachine.OpenSubKey(DalleMexRegistryKeyName, false);
					// An existing key with no sub keys counts as not installed.
					return key == null ? false : key.SubKeyCount > 0;
				} 
				catch (Exception e) 
				{
					PlugInLogger.Add("registry_IsDalleMexInstalled_Exception", e.Message);
				}
				return false;
			}
		}

		public static bool RemoveAllDalleMex()
		{
			string key = "";
			try
			{
				// Drops the last path segment, so the key one level above the product key is
				// deleted with everything under it, not just the product key.
				key = DalleMexRegistryKeyName.Substring(0, DalleMexRegistryKeyName.LastIndexOf("\\"));
				return RemoveLocalMachineKey(key);
			}
			catch (Exception e) 
			{
				PlugInLogger.Add("registry_RemoveAllDalleMex_Exception", key, e.Message);
			}
			return false;
		}

		public static string GetDalleMexValue(string hnSubKey, string entryName)
		{
			try 
			{
				string key = DalleMexRegistryKeyName;
				// Makes the sub key start with a backslash before appending it, so "Config" and
				// "\Config" both give the base path + "\Config". A null or empty sub key targets
				// the base key itself.
				if (!(string.IsNullOrEmpty(hnSubKey))) 
				{
					if (! hnSubKey.StartsWith("\\")) 
					{
						hnSubKey = "\\" + hnSubKey;
					}
				}
				if (!(string.IsNullOrEmpty(hnSubKey))) 
				{
					key += hnSubKey;
				}
				return GetLocalMachineValue(key, entryName);

			} 
			catch (Exception e) 
			{
				PlugInLogger.Add("registry_GetDalleMexValue_Exception", hnSubKey, entryName, e.Message);
			}
			return null;
		}

		public static void SetDalleMexValue(string hnSubKey, string entryName, string entryValue)
		{
			try 
			{
				string key = DalleMexRegistryKeyName;
				// Builds the path the same way as GetDalleMexValue.
				if (!(string.IsNullOrEmpty(hnSubKey))) 
				{
					if (! hnSubKey.StartsWith("\\")) 
					{
						hnSubKey = "\\" + hnSubKey;
					}
				}
				if (!(string.IsNullOrEmpty(hnSubKey))) 
				{
					key += hnSubKey;
				}
				SetLocalMachineValue(key, entryName, entryValue);
			} 
			catch (Exception e) 
			{
				PlugInLogger.Add("registry_SetDalleMexValue_Exception", hnSubKey, entryName, entryValue, e.Message);
			}
		}

		public static bool RemoveDalleMexKey(string hnSubKey)
		{
			try 
			{
				string key = DalleMexRegistryKeyName;
				if (!(string.IsNullOrEmpty(hnSubKey))) 
				{
					if (! hnSubKey.StartsWith("\\")) 
					{
						hnSubKey = "\\" + hnSubKey;
					}
				}
				if (!(string.IsNullOrEmpty(hnSubKey))) 
				{
					key += hnSubKey;
				}
				return RemoveLocalMachineKey(key);
			} 
			catch (Exception e) 
			{
				PlugInLogger.Add("registry_RemoveDalleMexKey_Exception", hnSubKey, e.Message);
			}
			return false;
		}

		public static bool RemoveDalleMexValue(string hnSubKey, string entryName)
		{
			try 
			{
				string key = DalleMexRegistryKeyName;
				if (!(string.IsNullOrEmpty(hnSubKey))) 
				{
					if (! hnSubKey.StartsWith("\\")) 
					{
						hnSubKey = "\\" + hnSubKey;
					}
				}
				if (!(string.IsNullOrEmpty(hnSubKey))) 
				{
					key += hnSubKey;
				}
				return RemoveLocalMachineValue(key, entryName);

			} 
			catch (Exception e) 
			{
				PlugInLogger.Add("registry_RemoveDalleMexValue_Exception", hnSubKey, e.Message);
			}
			return false;
		}

		public static bool DalleMexKeyExists(string hnSubKey)
		{
			RegistryKey key = null;
			try 
			{
				string keyName = DalleMexRegistryKeyName;
				if (! hnSubKey.StartsWith("\\")) 
				{
					hnSubKey = "\\" + hnSubKey;
				}
				if (!(string.IsNullOrEmpty(hnSubKey))) 
				{
					keyName += hnSubKey;
				}
				// Opened read-only, since only existence is tested.
				key = Registry.LocalMachine.OpenSubKey(keyName, false);
				return (key != null);
			} 
			catch (Exception e) 
			{
				PlugInLogger.Add("registry_DalleMexKeyExists_Exception", hnSubKey, e.Message);
			}
			finally 
			{
				// Close failures are swallowed so they cannot replace the returned value or the
				// logged exception.
				try 
				{
					if (key != null) key.Close();
				}
				catch {}
			}
			return false;
		}



		/// <summary>
		/// Gets the array of value names under the given key in the local machine hive. 
		/// If the given key name is invalid or does not exist, an empty array is returned.
		/// </summary>
		/// <param name="lmSubKey">Local Machine key name.</param>
		/// <returns>Key list as array of strings.</returns>
		public static string[] GetLocalMachineValueNames(string lmSubKey)
		{
			RegistryKey key = null;
			try 
			{
				if (string.IsNullOrEmpty(lmSubKey)) return new string[0];
				// Registry paths are relative to the hive, so a leading backslash is stripped. A
				// bare "\" ends up empty and returns an empty array.
				if (lmSubKey.StartsWith("\\")) lmSubKey = lmSubKey.Substring(1);
				if (string.IsNullOrEmpty(lmSubKey)) return new string[0];
					
				key = Registry.LocalMachine.OpenSubKey(lmSubKey, false);
				if (key == null) return new string[0];
				return key.GetValueNames() ;
			} 
			catch (Exception e) 
			{
				PlugInLogger.Add("registry_GetLocalMachineValue_Exception", lmSubKey, "", e.Message);
			}
			finally 
			{
				try 
				{
					if (key != null) key.Close();
				}
				catch {}
			}
			return new string[0];
		}


		/// <summary>
		/// Gets the value associated with the specified key/name pair in the local machine 
		/// hive. If the given key name is invalid or does not exist, <b>null</b> is returned.
		/// </summary>
		/// <param name="lmSubKey">Local Machine key name.</param>
		/// <param name="entryName">Local Machine value name.</param>
		/// <returns>Value as string</returns>
		public static string GetLocalMachineValue(string lmSubKey, string entryName)
		{
			RegistryKey key = null;
			try 
			{
				if (string.IsNullOrEmpty(entryName)) return null;
				if (string.IsNullOrEmpty(lmSubKey)) return null;
				if (lmSubKey.StartsWith("\\")) lmSubKey = lmSubKey.Substring(1);
				if (string.IsNullOrEmpty(lmSubKey)) return null;
					
				key = Registry.LocalMachine.OpenSubKey(lmSubKey, false);
				if (key == null) return null;
                // GetValue returns null for a missing value name. Non-string kinds come back
                // through ToString, so a DWORD 5 reads as "5".
                object value = key.GetValue(entryName);
                if (value == null) return null;
                return value.ToString();
			} 
			catch (Exception e) 
			{
				PlugInLogger.Add("registry_GetLocalMachineValue_Exception", lmSubKey, entryName, e.Message);
			}
			finally 
			{
				try 
				{
					if (key != null) key.Close();
				}
				catch {}
			}
			return null;
		}

		/// <summary>
		/// Sets the value associated with the specified key/name pair in the local machine 
		/// hive.
		/// </summary>
		/// <param name="lmSubKey">Local Machine key name.</param>
		/// <param name="entryName">Local Machine value name.</param>
		/// <param name="entryValue">Value as string</param>
		public static void SetLocalMachineValue(string lmSubKey, string entryName, string entryValue)
		{
			RegistryKey key = null;
			try 
			{
				// A null value is ignored without logging; an empty string is still written.
				if (entryValue == null) return;
				if (string.IsNullOrEmpty(entryName)) return;
				if (string.IsNullOrEmpty(lmSubKey)) return;
				if (lmSubKey.StartsWith("\\")) lmSubKey = lmSubKey.Substring(1);
				if (string.IsNullOrEmpty(lmSubKey)) return;
					
				// Fast path when the whole key already exists. Otherwise the loop opens each
				// segment writable and creates the missing ones; for "SOFTWARE\A\B" it opens
				// SOFTWARE and A, then creates B.
				key = Registry.LocalMachine.OpenSubKey(lmSubKey, true);
				if(key == null) 
				{
					string[] keyParts = lmSubKey.Split(new char[]{'\\'});
					RegistryKey parent = Registry.LocalMachine;
					key = Registry.LocalMachine;
					for (int i = 0; i < keyParts.Length; i++) 
					{
						key = parent.OpenSubKey(keyParts[i], true);
						if(key == null) 
						{
							key = parent.CreateSubKey(keyParts[i]);
						}
						parent = key;
					}
				}
				// A string value is stored as REG_SZ and overwrites any existing value of that
				// name.
				key.SetValue(entryName, entryValue);
			} 
			catch (Exception e) 
			{
				PlugInLogger.Add("registry_SetLocalMachineValue_Exception", lmSubKey, entryName, entryValue, e.Message);
			}
			finally 
			{
				try 
				{
					if (key != null) key.Close();
				}
				catch {}
			}
		}


		/// <summary>
		/// Same as the string overload but with an explicit value kind. The object must fit that
		/// kind or SetValue throws, which is logged.
		/// </summary>
		public static void SetLocalMachineValue(string lmSubKey, string entryName, object entryValue, RegistryValueKind entryValueKind)
		{
			RegistryKey key = null;
			try 
			{
				if (entryValue == null) return;
				if (string.IsNullOrEmpty(entryName)) return;
				if (string.IsNullOrEmpty(lmSubKey)) return;
				if (lmSubKey.StartsWith("\\")) lmSubKey = lmSubKey.Substring(1);
				if (string.IsNullOrEmpty(lmSubKey)) return;
					
				key = Registry.LocalMachine.OpenSubKey(lmSubKey, true);
				if(key == null) 
				{
					string[] keyParts = lmSubKey.Split(new char[]{'\\'});
					RegistryKey parent = Registry.LocalMachine;
					key = Registry.LocalMachine;
					for (int i = 0; i < keyParts.Length; i++) 
					{
						key = parent.OpenSubKey(keyParts[i], true);
						if(key == null) 
						{
							key = parent.CreateSubKey(keyParts[i]);
						}
						parent = key;
					}
				}
				key.SetValue(entryName, entryValue, entryValueKind);
			} 
			catch (Exception e) 
			{
                PlugInLogger.Add("registry_SetLocalMachineValue_Exception", lmSubKey, entryName, entryValue == null ? "" : entryValue.ToString(), e.Message);
			}
			finally 
			{
				try 
				{
					if (key != null) key.Close();
				}
				catch {}
			}
		}

		/// <summary>
		/// Deletes the specified key from the local machine registry.
		/// </summary>
		/// <param name="lmSubKey">Local Machine key name.</param>
		/// <returns>
		///		<b>true</b> if successful, <b>false</b> otherwise.
		/// </returns>
		public static bool RemoveLocalMachineKey(string lmSubKey)
		{
			RegistryKey key = null;
			try 
			{
				// A parent path is required. A name without a backslash, or with only a leading
				// one, returns false and deletes nothing.
				int lastIdx = lmSubKey.LastIndexOf('\\');
				if (lastIdx > 0) 
				{
					string parentKey = lmSubKey.Substring(0, lastIdx);
					lmSubKey = lmSubKey.Substring(lastIdx + 1);
					// A trailing backslash leaves an empty child name, which is treated as
					// success.
					if (string.IsNullOrEmpty(lmSubKey)) return true;				
					key = Registry.LocalMachine.OpenSubKey(parentKey, true);
					if (key == null) return true;
					// Existence is checked first because DeleteSubKeyTree throws when the sub key
					// is missing. A missing parent or child both count as success.
					RegistryKey ckey = key.OpenSubKey(lmSubKey);
					if (ckey == null) return true;
					ckey.Close();
					// Removes the key together with all of its sub keys and values.
					key.DeleteSubKeyTree(lmSubKey);
					return true;
				}
				return false;
			} 
			catch (Exception e) 
			{
				PlugInLogger.Add("registry_RemoveLocalMachineKey_Exception", lmSubKey, e.Message);
			}
			finally 
			{
				try 
				{
					if (key != null) key.Close();
				}
				catch {}
			}
			return false;
		}

		/// <summary>
		/// Removes the specified value from the local machine registry.
		/// </summary>
		/// <param name="lmSubKey">Local Machine key name.</param>
		/// <param name="entryName">Local Machine value name.</param>
		public static bool RemoveLocalMachineValue(string lmSubKey, string entryName)
		{
			RegistryKey key = null;
			try 
			{
				int lastIdx = lmSubKey.LastIndexOf('\\');
				if (lastIdx > 0) 
				{
					string parentKey = lmSubKey.Substring(0, lastIdx);
					lmSubKey = lmSubKey.Substring(lastIdx + 1);
					if (string.IsNullOrEmpty(lmSubKey)) return true;				
					key = Registry.LocalMachine.OpenSubKey(parentKey + "\\" + lmSubKey, true);
					// Passing false means a missing value name is not an error.
					key.DeleteValue(entryName, false);
					return true;
				}
				return false;
			} 
			catch (Exception e) 
			{
				PlugInLogger.Add("registry_RemoveLocalMachineValue_Exception", lmSubKey, e.Message);
			}
			finally 
			{
				try 
				{
					if (key != null) key.Close();
				}
				catch {}
			}
			return false;
		}





		/// <summary>
		/// Gets the value associated with the specified key/name pair in the current user
		/// hive. If the given key name is invalid or does not exist, <b>null</b> is returned.
		/// </summary>
		/// <param name="cuSubKey">Current User key name.</param>
		/// <param name="entryName">Current User value name.</param>
		/// <returns>Value as string</returns>
		public static string GetCurrentUserValue(string cuSubKey, string entryName)
		{
			RegistryKey key = null;
			try 
			{
				if (string.IsNullOrEmpty(entryName)) return null;
				if (string.IsNullOrEmpty(cuSubKey)) return null;
				if (cuSubKey.StartsWith("\\")) cuSubKey = cuSubKey.Substring(1);
				if (string.IsNullOrEmpty(cuSubKey)) return null;
					
				key = Registry.CurrentUser.OpenSubKey(cuSubKey, false);
				if (key == null) return null;
				object value = key.GetValue(entryName);
				if (value == null) return null;
				return value.ToString();
			} 
			catch (Exception e) 
			{
				PlugInLogger.Add("registry_GetCurrentUserValue_Exception", cuSubKey, entryName, e.Message);
			}
			finally 
			{
				try 
				{
					if (key != null) key.Close();
				}
				catch {}
			}
			return null;
		}

		/// <summary>
		/// Sets the value associated with the specified key/name pair in the current user 
		/// hive.
		/// </summary>
		/// <param name="cuSubKey">Current User key name.</param>
		/// <param name="entryName">Current User value name.</param>
		/// <param name="entryValue">Value as string</param>
		public static void SetCurrentUserValue(string cuSubKey, string entryName, object entryValue, RegistryValueKind entryValueKind, bool updateOnly = false)
		{
			RegistryKey key = null;
			try 
			{
				if (entryValue == null) return;
				if (string.IsNullOrEmpty(entryName)) return;
				if (string.IsNullOrEmpty(cuSubKey)) return;
				if (cuSubKey.StartsWith("\\")) cuSubKey = cuSubKey.Substring(1);
				if (string.IsNullOrEmpty(cuSubKey)) return;
					
				key = Registry.CurrentUser.OpenSubKey(cuSubKey, true);
				if(key == null) 
				{
					// With updateOnly, a missing key stays absent and nothing is written. An
					// existing key still receives the value even if the value name is new.
					if (updateOnly) return;
					string[] keyParts = cuSubKey.Split(new char[]{'\\'});
					RegistryKey parent = Registry.CurrentUser;
					key = Registry.CurrentUser;
					for (int i = 0; i < keyParts.Length; i++) 
					{
						key = parent.OpenSubKey(keyParts[i], true);
						if(key == null) 
						{
							key = parent.CreateSubKey(keyParts[i]);
						}
						parent = key;
					}
				}
				key.SetValue(entryName, entryValue, entryValueKind);
			} 
			catch (Exception e) 
			{
				PlugInLogger.Add("registry_SetCurrentUserValue_Exception", cuSubKey, entryName, entryValue == null ? "" : entryValue.ToString(), e.Message);
			}
			finally 
			{
				try 
				{
					if (key != null) key.Close();
				}
				catch {}
			}
		}		



	}

}
