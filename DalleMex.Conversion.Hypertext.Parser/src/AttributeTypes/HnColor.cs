/*
 * Stores a color as a hex string without its leading '#' and reads red, green and blue channel
 * values from it. The HexValue setter normalizes the input. The channel getters parse the
 * two-digit hex pairs at offsets 0, 2 and 4, and ToString puts the '#' back. An empty color reads
 * as 0 in every channel and serializes as null.
 */
using System;

namespace DalleMex.Conversion.Hypertext.Parser.AttributeTypes
{
	public class HnColor
	{
		public bool IsEmpty {get{return this.isEmpty;}}
	
		protected string hexValue;
		public string HexValue
		{
			get
			{
				return this.hexValue;
			}
			set
			{
				if (value != null)
				{
					// Trims the value and strips one leading '#', so " #FF8000 " is stored as
					// "FF8000". A bare "#" leaves an empty string and marks the color empty.
					string hv = value.Trim();
					if (hv.StartsWith("#"))
						hv = hv.Substring(1);
					this.hexValue = hv;
					this.isEmpty = (this.hexValue == null || this.hexValue == "");
				}
				else
					this.Clear();
			}
		}

		public int Red
		{
			get
			{
				int v = 0;
				if (!this.isEmpty)
				{
					// For "FF8000" this reads "FF" as 255, Green reads 128 and Blue reads 0. A
					// string too short for the pair, or not hex, lands in the catch and gives 0.
					try
					{
						string s = this.hexValue.Substring(0, 2);
						v = Int32.Parse(s, System.Globalization.NumberStyles.AllowHexSpecifier);
					}
					catch
					{
						v = 0;
					}
				}
				return v;
			}
		}

		public int Green
		{
			get
			{
				int v = 0;
				if (!this.isEmpty)
				{
					try
					{
						string s = this.hexValue.Substring(2, 2);
						v = Int32.Parse(s, System.Globalization.NumberStyles.AllowHexSpecifier);
					}
					catch
					{
						v = 0;
					}
				}
				return v;
			}
		}

		public int Blue
		{
			get
			{
				int v = 0;
				if (!this.isEmpty)
				{
					try
					{
						string s = this.hexValue.Substring(4, 2);
						v = Int32.Parse(s, System.Globalization.NumberStyles.AllowHexSpecifier);
					}
					catch
					{
						v = 0;
					}
				}
				return v;
			}
		}
	
		protected bool isEmpty = true;
	
		public HnColor(string value)
		{
			// A null argument leaves the color empty. Any other value goes through the HexValue
			// setter.
			if (value == null)
				return;

			try
			{
				this.HexValue = value;
			}
			catch
			{
				this.Clear();
			}
		}

		public virtual void Clear()
		{
			this.hexValue = null;
			this.isEmpty = true;
		}
	
		public override string ToString()
		{
			if (this.isEmpty)
				return null;
			else
				return "#" + this.hexValue;
		}
	}
}
