using System.Text;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// A single name-value pair of an element. The value is never null (null is stored as ""), so
	/// the property getters of the collections can be compared with "" without a null check.
	/// </summary>
	public class HnAttribute
	{
		protected string name;
		public string Name
		{
			get { return this.name; }
		}

		protected string value = "";
		public string Value
		{
			get { return this.value; }
			set { this.value = value == null ? "" : value; }
		}

		protected HnAttributeUsageTypes usage;
		public HnAttributeUsageTypes Usage
		{
			get { return this.usage; }
		}

		public HnAttribute(string name) : this(name, "", HnAttributeUsageTypes.Optional)
		{
		}

		public HnAttribute(string name, HnAttributeUsageTypes usage) : this(name, "", usage)
		{
		}

		public HnAttribute(string name, string value) : this(name, value, HnAttributeUsageTypes.Optional)
		{
		}

		public HnAttribute(string name, string value, HnAttributeUsageTypes usage)
		{
			this.name = name;
			this.Value = value;
			this.usage = usage;
		}

		/// <summary>
		/// Copies value and usage of another attribute under a (possibly new) name.
		/// </summary>
		public HnAttribute(string name, HnAttribute hnAttribute) : this(name, hnAttribute.value, hnAttribute.usage)
		{
		}

		/// <summary>
		/// Writes ' name="value"' with a leading space. An optional attribute without a value
		/// is left out; a required one is always written, empty or not.
		/// </summary>
		public string ToHnXml()
		{
			return this.ToPrefixedHnXml("", false);
		}

		/// <summary>
		/// Writes the attribute under "prefix" + name; with capitalize the first letter of the
		/// name is upper-cased, so "marginLeft" with prefix "para" gives "paraMarginLeft".
		/// </summary>
		public string ToPrefixedHnXml(string prefix, bool capitalize)
		{
			if (this.value == "" && this.usage == HnAttributeUsageTypes.Optional)
				return "";

			string attributeName = this.name;
			if (capitalize && attributeName.Length > 0)
				attributeName = char.ToUpper(attributeName[0]) + attributeName.Substring(1);

			StringBuilder sb = new StringBuilder();
			sb.Append(" ").Append(prefix).Append(attributeName).Append("=\"").Append(HnTools.encode(this.value)).Append("\"");
			return sb.ToString();
		}
	}
}
