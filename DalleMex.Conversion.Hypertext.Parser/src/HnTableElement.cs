/*
 * Models a table node with attributes, a columns element and a collection of rows, and serializes
 * it as a "table" element. Before writing, it derives a table-wide revision ID when all rows share
 * the same one and records it as a revId attribute. Children returns the column children followed
 * by the rows. Setting Children has no effect.
 */
using System;
using System.Xml;
using System.Text;
using AT=DalleMex.Conversion.Hypertext.Parser.AttributeTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnTableElement : HnElement, IHnParentElement
	{
		public const string ElementName = "table";

		public override string TagName
		{
			get
			{
				return ElementName;
			}
		}


		/// <summary>
		/// Style attributes for the table element.
		/// </summary>
		/// <remarks>These attributes are used when the table has no explicit style</remarks>
		protected HnTableElementAttributes combinedStyleAttributes = new HnTableElementAttributes();
		public HnTableElementAttributes CombinedStyleAttributes
		{
			get
			{
				return this.combinedStyleAttributes;
			}
			set
			{
				this.combinedStyleAttributes = value;
			}
		}

		protected HnTableElementAttributes attributes;
		public HnTableElementAttributes Attributes
		{
			get
			{
				return this.attributes;
			}
			set
			{
				this.attributes = value;
			}
		}

		protected HnTableColumnsElement columns = new HnTableColumnsElement();
		public HnTableColumnsElement Columns
		{
			get
			{
				return this.columns;
			}
			set
			{
				this.columns = value;
			}
		}

		protected HnTableRowElementCollection rows = new HnTableRowElementCollection();
		public HnTableRowElementCollection Rows
		{
			get
			{
				return this.rows;
			}
			set
			{
				this.rows = value;
			}
		}

		public HnTableElement()
		{
			this.attributes = new HnTableElementAttributes();
		}

		/// <summary>
		/// The copy constructor copies attribute values into a new collection, but shares the
		/// source's columns and rows objects.
		/// </summary>
		internal HnTableElement(HnTableElement hnElement)
		{
			this.attributes = new HnTableElementAttributes();
			hnElement.attributes.CopyTo(this.attributes);
			this.columns = hnElement.columns;
			this.rows = hnElement.rows;
		}

		internal override HnNode Clone(bool deep)
		{
			HnTableElement result = new HnTableElement(this);
			// Columns are always cloned with the requested depth. Rows are replaced by clones only
			// when deep is true, so a shallow clone still shares the original row collection.
			result.columns = (HnTableColumnsElement)this.columns.Clone(deep);
			if (deep)
			{
				result.rows = new HnTableRowElementCollection();
				for (int i=0, aLength=this.rows.Count; i<aLength; i++)
					result.rows.Add((HnTableRowElement)this.rows[i].Clone(deep));
			}
			return result;
		}

		internal void UpdateRevisionId()
		{
			// Runs only while no revision ID is known and at least one row exists. A value already
			// set is kept.
			if (this.revisionId == null && this.rows.Count > 0)
			{
                string currentRevId = null;
                HnTableRowElement aRow;
				
                // Each row first derives its own revision ID. Row 0 sets the candidate, and the
                // first row that differs clears it and ends the loop. Rows "r1","r1" give the
                // table "r1"; rows "r1","r2" leave it null.
                for (int i = 0, aLength = this.rows.Count; i < aLength; i++)
                {
                    aRow = this.rows[i];

                    aRow.UpdateRevisionId();

                    if (i == 0)
                    {
                        currentRevId = aRow.RevisionId;
                    }
                    else if (aRow.RevisionId != currentRevId)
                    {
                        currentRevId = null;
                        i = aLength; // -> break the loop
                    }
                }

                if (currentRevId != null)
                { // set the revisionId to the common revisionId of all rows
                    this.revisionId = currentRevId;
                }
			}
		}

		public override string ToHnXml()
		{
			if (this.Ignore)
				return "";

            this.UpdateRevisionId();
            // revId is inserted only when it is absent, at position 0 ahead of class, so
            // serializing again does not add it twice.
            if (this.revisionId != null && this.attributes["revId"] == null)
                this.attributes.Insert(0, new HnAttribute("revId", this.revisionId, SimpleTypes.HnAttributeUsageTypes.Optional));

			StringBuilder result = new StringBuilder();

			result.Append("<").Append(this.FullQualifiedTagName);
			result.Append(this.attributes.ToHnXml()).Append(">").Append(Environment.NewLine);

			// This overload indents columns and rows by a single space, and ends the closing tag
			// without a newline.
			result.Append(this.columns.ToHnXml(" "));
			result.Append(this.rows.ToHnXml(" "));

			result.Append("</").Append(this.FullQualifiedTagName).Append(">");

			return result.ToString();
		}

		public override string ToHnXml(string indent)
		{
			if (this.Ignore)
				return "";

            this.UpdateRevisionId();
            if (this.revisionId != null && this.attributes["revId"] == null)
                this.attributes.Insert(0, new HnAttribute("revId", this.revisionId, SimpleTypes.HnAttributeUsageTypes.Optional));

			// Columns and rows get one more space than the table's own indent.
			string nextIndent = indent + " ";

			StringBuilder result = new StringBuilder();

			result.Append(indent).Append("<").Append(this.FullQualifiedTagName);
			result.Append(this.attributes.ToHnXml()).Append(">").Append(Environment.NewLine);

			result.Append(this.columns.ToHnXml(nextIndent));
			result.Append(this.rows.ToHnXml(nextIndent));

			// The closing tag is written without the indent prefix but is followed by a newline.
			result.Append("</").Append(this.FullQualifiedTagName).Append(">").Append(Environment.NewLine);

			return result.ToString();
		}

		#region loading table
		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{}
		#endregion

		#region Implementation of IHnParentElement

		public HnNode[] Children 
		{ 
			get
			{
				// Builds a new array on every call, column children first and then rows. Changing
				// that array does not change the table.
				HnNode[] columnChildren = this.columns.Children;
				HnNode[] rowsChildren = this.rows.AllElements;

				int aLength = columnChildren.Length + rowsChildren.Length;
				HnNode[] result = new HnNode[aLength];
				aLength = 0;
				columnChildren.CopyTo(result, aLength);
				aLength += columnChildren.Length;
				rowsChildren.CopyTo(result, aLength);

				return result;
			}
			set
			{
				// the table element has only element container as children
			}
		}

		public void RemoveChild(HnNode childNode)
        {
        }

		#endregion

		#region Attributes-Class

		/// <summary>
		/// Table attributes with a class attribute inserted at index 0, ahead of any attributes the
		/// base constructor adds.
		/// </summary>
		public class HnTableElementAttributes : HnTableAttributeCollection
		{
			public string Class
			{
				get
				{
					return this["class"].Value;
				}
				set
				{
					this["class"].Value = value;
				}
			}

			public HnTableElementAttributes() : base()
			{
				this.Insert(0, new HnAttribute("class"));
			}
		}
		#endregion
	}
}
