using System;
using System.Globalization;

namespace DalleMex.Conversion.Hypertext.Parser.AttributeTypes
{
	/// <summary>
	/// A length such as "12pt" or "50%". A text without a unit is read in the requested unit;
	/// absolute units (pt, in, cm, mm, pc, px) are converted to the requested one, and other
	/// units such as "%" are kept as they are. Text that is not a number leaves it empty.
	/// </summary>
	public class HnLength
	{
		/// <summary>
		/// Points per unit for the absolute units.
		/// </summary>
		private static readonly string[] absoluteUnits = { "pt", "in", "cm", "mm", "pc", "px" };
		private static readonly double[] pointsPerUnit = { 1, 72, 72 / 2.54, 72 / 25.4, 12, 0.75 };

		protected double number = double.NaN;
		public double Number
		{
			get { return this.number; }
			set { this.number = value; }
		}

		protected string unit;
		public string Unit
		{
			get { return this.unit; }
		}

		protected int precision;

		public bool IsEmpty
		{
			get { return double.IsNaN(this.number); }
		}

		public HnLength(string value, string unit) : this(value, unit, 2)
		{
		}

		public HnLength(string value, string unit, int precision)
		{
			this.unit = unit;
			this.precision = precision;
			if (value == null)
				return;

			string text = value.Trim();
			int end = 0;
			while (end < text.Length && (char.IsDigit(text[end]) || text[end] == '.' || ((text[end] == '-' || text[end] == '+') && end == 0)))
				end++;

			double parsed;
			if (!double.TryParse(text.Substring(0, end), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out parsed))
				return;

			string textUnit = text.Substring(end).Trim().ToLower();
			int from = Array.IndexOf(absoluteUnits, textUnit);
			int to = Array.IndexOf(absoluteUnits, unit);
			if (textUnit == "" || textUnit == unit)
				this.number = parsed;
			else if (from > -1 && to > -1)
				this.number = parsed * pointsPerUnit[from] / pointsPerUnit[to];
			else
			{
				this.number = parsed;
				this.unit = textUnit;
			}
		}

		public HnLength(double value, string unit) : this(value, unit, 2)
		{
		}

		public HnLength(double value, string unit, int precision)
		{
			this.number = value;
			this.unit = unit;
			this.precision = precision;
		}

		/// <summary>
		/// The number is rounded to the precision and written without trailing zeros, so 12.50
		/// gives "12.5pt". An empty length gives null, like the other attribute types.
		/// </summary>
		public override string ToString()
		{
			if (this.IsEmpty)
				return null;

			string text = this.precision < 0
				? this.number.ToString(NumberFormatInfo.InvariantInfo)
				: this.number.ToString("f" + this.precision.ToString(), NumberFormatInfo.InvariantInfo);
			if (text.IndexOf('.') > -1)
				text = text.TrimEnd('0').TrimEnd('.');
			if (text == "-0")
				text = "0";
			return text + this.unit;
		}
	}
}
