using System.Text;
using System.Xml;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// One column of a table's column set; it only carries the column width.
	/// </summary>
	public class HnTableColumnElement : HnElement
	{
		public const string ElementName = "column";

		public override string TagName
		{
			get { return ElementName; }
		}

		protected HnTableColumnElementAttributes attributes = new HnTableColumnElementAttributes();
		public HnTableColumnElementAttributes Attributes
		{
			get { return this.attributes; }
		}

		internal override HnNode Clone(bool deep)
		{
			HnTableColumnElement result = new HnTableColumnElement();
			this.attributes.CopyTo(result.attributes);
			return result;
		}

		/// <summary>
		/// Written inline, since the columns element writes its columns on one line.
		/// </summary>
		public override string ToHnXml(string indent)
		{
			if (this.Ignore)
				return "";

			StringBuilder result = new StringBuilder();
			result.Append("<").Append(this.FullQualifiedTagName);
			result.Append(this.attributes.ToHnXml()).Append(" />");
			return result.ToString();
		}

		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}

		public class HnTableColumnElementAttributes : HnAttributeCollection
		{
			public string Width
			{
				get { return this["width"].Value; }
				set { this["width"].Value = value; }
			}

			public HnTableColumnElementAttributes()
			{
				this.Add(new HnAttribute("width"));
			}
		}
	}

	/// <summary>
	/// The columns of a table, in order.
	/// </summary>
	public class HnTableColumnElementCollection : HnBaseElementCollection
	{
	}
}
