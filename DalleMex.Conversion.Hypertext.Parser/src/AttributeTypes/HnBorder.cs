using System;

namespace DalleMex.Conversion.Hypertext.Parser.AttributeTypes
{
	/// <summary>
	/// A border written as "style width color", for example "solid 1.5pt #000000"; parts that are
	/// not set are left out.
	/// </summary>
	public class HnBorder
	{
		/// <summary>
		/// Styles in rising strength, used when two borders of the same width meet.
		/// </summary>
		private static readonly string[] styleStrength = { "", "nil", "none", "outset", "inset", "dotted", "dashed", "solid", "double", "hidden" };

		public string Style = "";
		public HnLength Width = new HnLength((string)null, "pt");
		public HnColor Color = new HnColor(null);

		public HnBorder()
		{
		}

		public HnBorder(string value)
		{
			if (value == null)
				return;

			foreach (string part in value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (part.StartsWith("#"))
					this.Color.HexValue = part;
				else if (char.IsDigit(part[0]) || part[0] == '.')
					this.Width = new HnLength(part, "pt");
				else
					this.Style = part;
			}
		}

		/// <summary>
		/// Returns the stronger of two borders where two cells meet: "hidden" always wins and a
		/// missing or "none" border always loses; otherwise the wider one wins, then the stronger
		/// style, and on a full tie this border.
		/// </summary>
		public HnBorder Combine(HnBorder border)
		{
			int thisStrength = Array.IndexOf(styleStrength, this.Style);
			int otherStrength = Array.IndexOf(styleStrength, border.Style);
			if (this.Style == "hidden" || otherStrength < 3)
				return this;
			if (border.Style == "hidden" || thisStrength < 3)
				return border;

			double thisWidth = this.Width.IsEmpty ? 0 : this.Width.Number;
			double otherWidth = border.Width.IsEmpty ? 0 : border.Width.Number;
			if (thisWidth != otherWidth)
				return thisWidth > otherWidth ? this : border;
			return otherStrength > thisStrength ? border : this;
		}

		public override string ToString()
		{
			string text = this.Style;
			if (!this.Width.IsEmpty)
				text += " " + this.Width.ToString();
			if (!this.Color.IsEmpty)
				text += " " + this.Color.ToString();
			return text.Trim();
		}
	}
}
