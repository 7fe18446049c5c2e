using System;

namespace DalleMex.Common.Utilities
{
	/// <summary>
	/// Summary description for XmlUtilities.
	/// </summary>
	public class XmlUtilities
	{
		public static string XmlEncode(string text) 
		{
			if( string.IsNullOrEmpty(text) ) 
				return "";
			// "&" is replaced first, so the entities added by the later replacements are not
			// encoded a second time.
			return text.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
		}
		
		public static string XmlDecode(string text) 
		{
			if( string.IsNullOrEmpty(text) ) 
				return "";
			// "&amp;" is replaced last, so "&amp;lt;" decodes to "&lt;" and not to "<".
			return text.Replace("&gt;", ">").Replace("&lt;", "<").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
		}
	}
}
