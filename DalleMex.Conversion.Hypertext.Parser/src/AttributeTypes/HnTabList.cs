/*
 * Parses, stores and formats a list of tab stop positions written as one comma-joined string with
 * a unit suffix, such as "10pt,20.5pt". The constructor strips the unit, splits on commas and
 * passes each parsed number to Add. Add keys each stop by its value rounded to the given
 * precision, so near-equal stops collapse into one. A SortedList keeps the stops in ascending
 * order, and Tabs and ToString read them back in that order to rebuild the string.
 */
using System;
using System.Collections;
using System.Text;
using System.Globalization;

namespace DalleMex.Conversion.Hypertext.Parser.AttributeTypes
{
	/// <summary>
	/// Class supporting the handling of a list of tabs.
	/// </summary>
	/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnTabList"]/*' />
	public class HnTabList
	{
		#region Public Constants
		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnTabList"]/Constant[@name="TabSeparator"]/*' />
		public const string TabSeparator = ",";
		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnTabList"]/Constant[@name="TabSeparatorChar"]/*' />
		public const char TabSeparatorChar = ',';
		#endregion

		#region Private data - Instance variables
		/// <summary>
		/// Maps the rounded key from getTabKey to the original double. The key rises with the
		/// value, so enumerating the list yields the stops in ascending order.
		/// </summary>
		private SortedList tabList = new SortedList();
		#endregion

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnTabList"]/Member[@name="IsEmpty"]/*' />
		public bool IsEmpty
		{
			get { return tabList.Count < 1; }
		}
		
		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnTabList"]/Member[@name="Unit"]/*' />
		public string Unit
		{
			get { return unit; }
		}
		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnTabList"]/Member[@name="Precision"]/*' />
		public int Precision
		{
			get { return precision; }
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnTabList"]/Member[@name="Count"]/*' />
		public int Count
		{
			get { return tabList.Count; }
		}
		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnTabList"]/Member[@name="Tabs"]/*' />
		public double[] Tabs
		{
			get 
			{ 
				// An empty list yields null rather than an empty array, so callers must check
				// IsEmpty or test for null.
				if (tabList.Count == 0)
					return null;

				double[] rc = new double[tabList.Count];
				tabList.Values.CopyTo(rc, 0);
				return rc;
			}
		}

		/// <summary>
		/// Holds 10 to the power of precision. The default of 100 matches the default precision of
		/// 2, and the constructor recomputes it.
		/// </summary>
		private double precisionMultiplier = 100;
		protected string unit = "pt";
		protected int precision = 2;

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnTabList"]/Constructor[@name="HnTabList"]/*' />
		public HnTabList(string value, string unit, int precision)
		{
			try
			{
				this.unit = unit;
				this.precision = precision;
				// Computed before the empty-value check, so Add and Remove round with the caller's
				// precision even when the list starts empty. A negative precision gives a
				// fractional multiplier: -1 gives 0.1, which rounds keys to the nearest ten.
				precisionMultiplier = Math.Pow(10, precision);

				if (value == null || value == "")
					return;

				// For "10pt,20.5pt" with unit "pt" this gives "10,20.5", which splits into 10 and
				// 20.5. A null or empty unit makes Replace throw, and the catch below then leaves
				// the list empty.
				string stringWithoutUnits = value.Replace(this.unit, "");
				string[] tabNumbersAsStrings = stringWithoutUnits.Split(TabSeparatorChar);

				for (int i = 0, tabsCount = tabNumbersAsStrings.Length; i < tabsCount; i++)
					Add(getTab(tabNumbersAsStrings[i]));
			}
			catch
			{
				// Any exception discards the stops already added, so a partly parsed value never
				// survives.
				Clear();
			}
		}

		private double getTab(string tabStopString)
		{
			// Parsing trims whitespace and uses the invariant culture, so "." is the decimal
			// point. A piece that cannot be parsed, such as the empty piece in "10,,20", returns
			// NaN, and Add skips it.
			double rc = double.NaN;
			try{rc = double.Parse(tabStopString.Trim(), NumberFormatInfo.InvariantInfo);}
			catch{}
			return rc;
		}

		private double getTabKey(double tabStop)
		{
			// Rounds half up onto the precision grid. With precision 2, 12.347 gives floor(1234.7
			// + 0.5) = 1235 and 12.352 gives floor(1235.2 + 0.5) = 1235, so the second is treated
			// as a duplicate of the first.
			return Math.Floor(tabStop * precisionMultiplier + 0.5);
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnTabList"]/Member[@name="Add"]/*' />
		public virtual void Add(double tab)
		{
			if (double.IsNaN(tab))
				return;

			double key = getTabKey(tab);

			// A duplicate key keeps the value added first; the new value does not replace it.
			if (tabList.ContainsKey(key))
				return;

			tabList.Add(key, tab);
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnTabList"]/Member[@name="Remove"]/*' />
		public virtual void Remove(double tab)
		{
			if (double.IsNaN(tab))
				return;

			// Removal matches by rounded key, so at precision 2 a call with 12.352 removes a
			// stored 12.347.
			double key = getTabKey(tab);

			if (!tabList.ContainsKey(key))
				return;

			tabList.Remove(key);
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnTabList"]/Member[@name="Clear"]/*' />
		public virtual void Clear()
		{
			tabList.Clear();
		}


		public override string ToString() 
		{
			// An empty list yields null, not an empty string.
			if (IsEmpty)
				return null;

			StringBuilder rc = new StringBuilder();
			double[] tabs = Tabs;
			
			string convertedToString;
			for (int i = 0, count = tabs.Length; i < count; i++)
			{
				// A negative precision uses default formatting. Otherwise the "f" format fixes the
				// digits, so with precision 2 the stops become "20.50" and "10.00" before
				// trimming.
				if (precision < 0)
					convertedToString = tabs[i].ToString(NumberFormatInfo.InvariantInfo);
				else
					convertedToString = tabs[i].ToString("f" + precision.ToString(), NumberFormatInfo.InvariantInfo);

				// Trailing zeros are stripped only when a decimal point is present, so "20.50"
				// becomes "20.5" and "10.00" becomes "10", while "100" stays intact.
				if (convertedToString.IndexOf('.') > -1)
					convertedToString = convertedToString.TrimEnd('0').TrimEnd('.');

				rc.Append(convertedToString).Append(unit).Append(TabSeparatorChar);
			}

			// Drops the separator left after the last stop, giving for example "10pt,20.5pt".
			return rc.ToString().TrimEnd(TabSeparatorChar);
		}
	}
}
