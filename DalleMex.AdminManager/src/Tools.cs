/*
 * Reads a text resource embedded in the assembly of the sender's runtime type, matching its name
 * by substring and decoding it as UTF-8.
 */
using System;
using System.IO;
using System.Security.Principal;

namespace DalleMex.AdminManager
{
	public class Tools
	{
		public Tools()
		{
		}

		public static string GetStringFromResource(object sender, string resname) 
		{ 
			string[] resources = sender.GetType().Assembly.GetManifestResourceNames();
  
			string resource = "";
			foreach (string r in resources) 
			{ 
				// The first name containing resname wins, so a short resname can match a longer
				// resource listed earlier.
				if (r.IndexOf(resname)>-1) 
				{ 
					resource = r;  
					break; 
				}                    
			}
  
			if (resource.Length > 0) 
			{ 
				Stream stream = sender.GetType().Assembly.GetManifestResourceStream(resource); 
				int len = (int)stream.Length; 
				byte[] data = new byte[len]; 
				stream.Read(data, 0, len); 
				stream.Close(); 
				return System.Text.Encoding.UTF8.GetString(data); 
			} 
    
			return "Resource Not Found!"; 
		} 
	}
}
