/*
 * Gathers static helpers for the parser: converting twips to points, escaping and unescaping the
 * five XML special characters, and writing lower-case Roman numerals. None of them holds state, so
 * they are called on the class without creating an instance.
 */
using System;
using System.Text;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Summary description for HnTools.
	/// </summary>
	public class HnTools
	{
		/// <summary>
		/// Float division keeps fractions: 240 twips gives 12 points and 30 twips gives 1.5.
		/// </summary>
		public static float Twips2Points(int t)
		{
			//1 inch = 1440 Twips = 72 point
			// or 1 Twip = 1/20 point
			return (float)t / 20;
		}

		public static string encode(string Value)
		{
			if (Value == null) return "";
			// The en space U+2002 becomes a plain space. The ampersand is escaped first, so the
			// entities added by the later replacements are not escaped again; for example, a<b & c
			// becomes a&lt;b &amp; c.
			return Value.Replace('\u2002',' ').Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("'", "&apos;").Replace("\"", "&quot;");
		}

		public static string decode(string Value)
		{
			if (Value == null) return "";
			// The ampersand is decoded last, so that "&amp;lt;" becomes "&lt;" and not "<".
			return Value.Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&gt;", ">").Replace("&lt;", "<").Replace("&amp;", "&");
		}

		/// <summary>
		/// Works greedily from large values to small, using the subtractive pairs cm, cd, xc, xl,
		/// ix and iv. For 1994 it writes m, then cm leaving 94, then xc leaving 4, then iv, giving
		/// mcmxciv. Zero or negative input returns an empty string, and thousands repeat without
		/// limit, so 4000 gives mmmm.
		/// </summary>
		public static string ArabicToRoman(int arabic)
		{     
			StringBuilder roman = new StringBuilder();      
		 
			while(arabic >= 1000)      
			{        
				arabic = arabic - 1000;        
				roman.Append("m");      
			}      
		 
			if(arabic >= 900)      
			{       
				arabic = arabic - 900;       
				roman.Append("cm");      
			}        
			if(arabic >= 500)      
			{       
				arabic = arabic - 500;       
				roman.Append("d");      
			}      
		 
			if(arabic >= 400)      
			{        
				arabic = arabic - 400;        
				roman.Append("cd");      
			}      
		 
			while(arabic >= 100)      
			{        
				arabic = arabic - 100;        
				roman.Append("c");      
			}      
		 
			if(arabic >= 90)      
			{       
				arabic = arabic - 90;       
				roman.Append("xc");      
			}      
		 
			if(arabic >= 50)      
			{       
				arabic = arabic - 50;       
				roman.Append("l");      
			}      
		 
			if(arabic >= 40)      
			{        
				arabic = arabic - 40;        
				roman.Append("xl");      
			}      
		 
			while(arabic >= 10)      
			{       
				arabic = arabic - 10;       
				roman.Append("x");      
			}      
		 
			if(arabic >= 9)      
			{        
				arabic = arabic - 9;        
				roman.Append("ix");      
			}      
		 
			if(arabic >= 5)      
			{        
				arabic = arabic - 5;        
				roman.Append("v");      
			}      
		 
			if(arabic >= 4)      
			{        
				arabic = arabic - 4;        
				roman.Append("iv");      
			}      
		 
			while(arabic >= 1)      
			{        
				arabic = arabic - 1;        
				roman.Append("i");      
			}

			return roman.ToString();
		}

		public HnTools()
		{
		}
	}
}
