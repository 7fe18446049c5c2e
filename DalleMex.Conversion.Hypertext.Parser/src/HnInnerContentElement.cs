/*
 * Describes an inner content element identified by an id and a content type, with optional
 * creation details kept as attributes. The attributes are fixed at construction. ToHnXml writes
 * them into the opening tag and then writes the inherited contents between the tags.
 */
using System;
using System.Text;
using System.Xml;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Description of InnerContentElement.
	/// </summary>
	public class HnInnerContentElement : HnContentElement
	{
		public class HnInnerContentElementAttributes : HnAttributeCollection
		{
			public string Id
			{
				get
				{
					return this["id"].Value;
				}
				set
				{
					this["id"].Value = value;
				}
			}

			public string ContentType
			{
				get
				{
					return this["type"].Value;
				}
				set
				{
					this["type"].Value = value;
				}
			}

			public string CreateBy
			{
				get
				{
					return this["createBy"].Value;
				}
				set
				{
					this["createBy"].Value = value;
				}
			}

			public string CreateByAbbreviated
			{
				get
				{
					return this["createByAbbr"].Value;
				}
				set
				{
					this["createByAbbr"].Value = value;
				}
			}

			public string CreateDate
			{
				get
				{
					return this["createDate"].Value;
				}
				set
				{
					this["createDate"].Value = value;
				}
			}

			/// <summary>
			/// Id and type are added as required, with their values set here, while the three
			/// creation fields are optional and start without a value. ContentType and
			/// CreateByAbbreviated map to the keys type and createByAbbr.
			/// </summary>
			public HnInnerContentElementAttributes(string id, string contentType) : base()
			{
				this.Add(new HnAttribute("id", id, SimpleTypes.HnAttributeUsageTypes.Required));
				this.Add(new HnAttribute("type", contentType, SimpleTypes.HnAttributeUsageTypes.Required));
				this.Add(new HnAttribute("createBy", SimpleTypes.HnAttributeUsageTypes.Optional));
				this.Add(new HnAttribute("createByAbbr", SimpleTypes.HnAttributeUsageTypes.Optional));
				this.Add(new HnAttribute("createDate", SimpleTypes.HnAttributeUsageTypes.Optional));
			}
		}

		protected HnInnerContentElementAttributes attributes;

		public HnInnerContentElementAttributes Attributes
		{
			get { return this.attributes; }
			set { this.attributes = value; }
		}

		public HnInnerContentElement(string id, SimpleTypes.HnInnerContentTypeTypes contentType)
		{
			// The type attribute holds the enum member's name in lower case, so its written form
			// follows the member name rather than its numeric value.
			this.attributes = new HnInnerContentElementAttributes(id, contentType.ToString().ToLower());
		}

		#region internal use only
		/// <summary>
		/// Outputs this element in XML format.
		/// </summary>
		/// <returns>XML data.</returns>
		public override string ToHnXml(string indent)
		{
			if (this.Ignore) return "";
            
			StringBuilder sb = new StringBuilder();
			// The indent argument is not applied: the opening tag starts at the current position
			// with a line break after it, the contents are written with an empty indent, and the
			// closing tag ends without a line break.
			sb.Append("<").Append(this.FullQualifiedTagName);
			sb.Append(this.attributes.ToHnXml()).Append(">").Append(Environment.NewLine);
			sb.Append(this.contents.ToHnXml(""));
			sb.Append("</").Append(this.FullQualifiedTagName).Append(">");

			return sb.ToString();
		}

		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}
		#endregion
	}
}
