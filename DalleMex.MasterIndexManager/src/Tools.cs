/*
 * Reads an embedded resource from the caller's assembly as UTF-8 text, using the first manifest
 * resource whose name contains the given fragment.
 */
using System;
using System.Data;
using System.Text;
using System.IO;

namespace DalleMex.MasterIndexManager
{
	/// <summary>
	/// helper class
	/// </summary>
	public class Tools
	{
		public static string GetStringFromResource(object sender, string resname)
		{
			//look for the first resource whose name contains resname
			string[] ress = sender.GetType().Assembly.GetManifestResourceNames();
			string resource="";
			foreach (string res in ress) 
			{
				// This is a substring match, so a fragment like "a.txt" also matches "data.txt".
				if (res.IndexOf(resname) > -1)
				{
					resource = res;
					break;
				}
			}
			if (resource.Length > 0)
			{
				Stream inst = sender.GetType().Assembly.GetManifestResourceStream(resource);
				int siz = (int)inst.Length;
				byte[] b = new byte[siz];

				inst.Read(b, 0, siz);
				inst.Close();
				return System.Text.Encoding.UTF8.GetString(b);
			}
			// A fixed text is returned instead of null, so callers get a string either way.
			return "Resource Not Found!";
		}//GetStringFromResource
	}//class
}//ns
