/*
 * Models a table row holding cell elements and a height attribute, serialized as a "row" element
 * with its cells indented one space further. Like the table, it derives a row-wide revision ID
 * from its cells before writing and records it as a revId attribute. Children reads the cells and
 * replaces them when set.
 */
using System;
using System.Xml;
using System.Text;
using AT=DalleMex.Conversion.Hypertext.Parser.AttributeTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnTableRowElement : HnElement, IHnParentElement
	{
		public const string ElementName = "row";
		
		public override string TagName
		{
			get
			{
				return ElementName;
			}
		}

		protected HnTableRowElementAttributes attributes;
		public HnTableRowElementAttributes Attributes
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

		protected HnTableCellElementCollection cells = new HnTableCellElementCollection();
		public HnTableCellElementCollection Cells
		{
			get
			{
				return this.cells;
			}
			set
			{
				this.cells = value;
			}
		}

		public HnTableRowElement()
		{
			this.attributes = new HnTableRowElementAttributes();
		}

		internal HnTableRowElement(HnTableRowElement hnElement)
		{
			this.attributes = new HnTableRowElementAttributes();
			hnElement.attributes.CopyTo(this.attributes);
			// Cells are shared with the source here, and Clone replaces them right after.
			this.cells = hnElement.cells;
		}

		internal override HnNode Clone(bool deep)
		{
			HnTableRowElement result = new HnTableRowElement(this);
			// A shallow clone gets an empty cell collection, not the original cells. Only a deep
			// clone fills it, cloning each cell in turn.
			result.cells = new HnTableCellElementCollection();
			if (deep)
			{
				for (int i=0, aLength=this.cells.Count; i<aLength; i++)
					result.cells.Add((HnTableCellElement)this.cells[i].Clone(deep));
			}
			return result;
		}

		internal void UpdateRevisionId()
		{
            if (this.revisionId == null && this.cells.Count > 0)
            {
                string currentRevId = null;
                HnTableCellElement aCell;
                // Ignored cells take no part. The candidate is taken only at index 0, so an
                // ignored first cell means no revision ID is derived. Cells "r1","r1" give the row
                // "r1"; cells "r1","r2" end the loop and leave it null.
                for (int i = 0, aLength = this.cells.Count; i < aLength; i++)
                {
                    aCell = this.cells[i];
                    if (!aCell.Ignore)
                    {
                        aCell.UpdateRevisionId();

                        if (i == 0)
                        {
                            currentRevId = aCell.RevisionId;
                        }
                        else if (aCell.RevisionId != currentRevId)
                        {
                            currentRevId = null;
                            i = aLength; // -> break the loop
                        }
                    }
                }

                if (currentRevId != null)
                { // set the revisionId to the common revisionId of all cells
                    this.revisionId = currentRevId;
                }
            }
		}

		public override string ToHnXml(string indent)
		{
			if (this.Ignore)
				return "";

            this.UpdateRevisionId();
            // revId is added only if absent, so calling ToHnXml again does not duplicate it.
            if (this.revisionId != null && this.attributes["revId"] == null)
                this.attributes.Insert(0, new HnAttribute("revId", this.revisionId, SimpleTypes.HnAttributeUsageTypes.Optional));

			string nextIndent = indent + " ";

			StringBuilder result = new StringBuilder();

			result.Append(indent).Append("<").Append(this.FullQualifiedTagName);
			result.Append(this.attributes.ToHnXml()).Append(">").Append(Environment.NewLine);

			result.Append(this.cells.ToHnXml(nextIndent));
		
			result.Append(indent).Append("</").Append(this.FullQualifiedTagName).Append(">").Append(Environment.NewLine);

			return result.ToString();
		}

		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{}

		#region Implementation of IHnParentElement

		public HnNode[] Children 
		{ 
			get
			{
				return this.cells.AllElements;
			}
			set
			{
				// Existing cells are cleared before the new ones are added, so the array replaces
				// the row's cells.
				this.cells.Clear();
				this.cells.AddRange(value);
			}
		}

		public void RemoveChild(HnNode childNode)
        {
        }

		#endregion

		#region Attributes-Class

		public class HnTableRowElementAttributes : HnAttributeCollection
		{
			public string Height
			{
				get
				{
					return this["height"].Value;
				}
				set
				{
					this["height"].Value = value;
				}
			}

			public HnTableRowElementAttributes() : base()
			{
				// height is the only attribute the row adds.
				this.Add(new HnAttribute("height"));
			}
		}
		#endregion
	}
}
