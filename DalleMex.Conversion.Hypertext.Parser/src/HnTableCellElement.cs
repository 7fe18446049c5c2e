using System;
using System.Text;
using System.Xml;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// A table cell holding block contents. Ignored cells (covered by a merge) are not written.
	/// </summary>
	public class HnTableCellElement : HnElement, IHnParentElement
	{
		public const string ElementName = "cell";

		public override string TagName
		{
			get { return ElementName; }
		}

		protected HnTableCellElementAttributes attributes = new HnTableCellElementAttributes();
		public HnTableCellElementAttributes Attributes
		{
			get { return this.attributes; }
			set { this.attributes = value; }
		}

		protected HnTableCellContents contents = new HnTableCellContents();
		public HnTableCellContents Contents
		{
			get { return this.contents; }
			set { this.contents = value; }
		}

		public HnTableCellElement()
		{
		}

		internal override HnNode Clone(bool deep)
		{
			HnTableCellElement result = new HnTableCellElement();
			this.attributes.CopyTo(result.attributes);
			result.Ignore = this.Ignore;
			if (deep)
			{
				for (int i = 0, aLength = this.contents.Count; i < aLength; i++)
					result.contents.Add(this.contents[i].Clone(deep));
			}
			return result;
		}

		/// <summary>
		/// The cell takes a revision id only when all its blocks carry the same one.
		/// </summary>
		internal void UpdateRevisionId()
		{
			if (this.revisionId == null && this.contents.Count > 0)
			{
				string currentRevId = this.contents[0].RevisionId;
				for (int i = 1, aLength = this.contents.Count; i < aLength && currentRevId != null; i++)
				{
					if (this.contents[i].RevisionId != currentRevId)
						currentRevId = null;
				}
				this.revisionId = currentRevId;
			}
		}

		public override string ToHnXml(string indent)
		{
			if (this.Ignore)
				return "";

			StringBuilder result = new StringBuilder();
			result.Append(indent).Append("<").Append(this.FullQualifiedTagName);
			result.Append(this.attributes.ToHnXml()).Append(">").Append(Environment.NewLine);
			result.Append(this.contents.ToHnXml(indent + " "));
			result.Append(indent).Append("</").Append(this.FullQualifiedTagName).Append(">").Append(Environment.NewLine);
			return result.ToString();
		}

		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}

		#region Implementation of IHnParentElement

		public HnNode[] Children
		{
			get { return this.contents.AllElements; }
			set
			{
				this.contents.Clear();
				this.contents.AddRange(value);
			}
		}

		public void RemoveChild(HnNode childNode)
		{
			this.contents.Remove(childNode);
		}

		#endregion

		public class HnTableCellElementAttributes : HnTableCellAttributeCollection
		{
			public string Class
			{
				get { return this["class"].Value; }
				set { this["class"].Value = value; }
			}

			public HnTableCellElementAttributes()
			{
				this.Insert(0, new HnAttribute("class"));
			}
		}
	}
}
