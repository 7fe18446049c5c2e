/*
 * Element that carries a VML tag name, its raw attribute text and child nodes, and writes them
 * back as a "v:"-prefixed tag. With children it writes an opening and closing pair around the
 * children's XML; without children it writes a self-closing tag. Children are exposed through
 * IHnParentElement for reading and for replacement all at once, and cloning gives the copy its own
 * contents list.
 */
using System;
using System.Text;
using System.Xml;
using DalleMex.Schema.Model;


namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Represents a Vml element.
	/// </summary>
	public class HnVmlElement : HnElement, IHnParentElement
	{
		#region Public Constants
		public const string ElementName = "v";
		#endregion

		#region Private data - Instance variables
		/// <summary>
		/// Written out exactly as stored, with no escaping or validation.
		/// </summary>
		protected string vmlTagString = "";
		protected string vmlAttributesString = "";
		protected HnVmlElementContents contents = new HnVmlElementContents();
		#endregion

		public override string TagName
		{
			get { return ElementName; }
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnImageElement"]/Member[@name="VmlTagString"]/*' />
		public string VmlTagString
		{
			get { return vmlTagString; }
			set { vmlTagString = value; }
		}
		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnImageElement"]/Member[@name="VmlAttributesString"]/*' />
		public string VmlAttributesString
		{
			get { return vmlAttributesString; }
			set { vmlAttributesString = value; }
		}
		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnImageElement"]/Member[@name="Contents"]/*' />
		public HnVmlElementContents Contents
		{
			get { return contents; }
			set { contents = value; }
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnVmlElement"]/Constructor[@name="VmlElement"]/*' />
		public HnVmlElement()
		{
		}
		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnVmlElement"]/Constructor[@name="VmlElement"]/*' />
		public HnVmlElement(string vmlTagString, string vmlAttributesString)
		{
			this.vmlTagString = vmlTagString;
			this.vmlAttributesString = vmlAttributesString;
		}
		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnVmlElement"]/Constructor[@name="VmlElement"]/*' />
		public HnVmlElement(HnVmlElement hnElement)
		{
			vmlTagString = hnElement.vmlTagString;
			vmlAttributesString = hnElement.vmlAttributesString;
			// Shares the source's contents list; Clone replaces it with a new one.
			contents = hnElement.contents;
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnVmlElement"]/Member[@name="Clone"]/*' />
		internal override HnNode Clone(bool deep)
		{
			HnVmlElement rc = new HnVmlElement(this);
			// A shallow clone keeps the tag and attribute text but starts with no children.
			rc.contents = new HnVmlElementContents();

			if (deep)
			{
				for (int i = 0, contentsCount = contents.Count; i < contentsCount; i++)
					rc.contents.Add(contents[i].Clone(deep));
			}

			return rc;
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnVmlElement"]/Member[@name="ToHnXml"]/*' />
		public override string ToHnXml(string indent)
		{
			if (Ignore)
				return "";

			StringBuilder rc = new StringBuilder();

			// Ensures a space between the tag name and the attributes, and stores the change so
			// later calls find the space already there. The attribute string must not be null at
			// this point.
			if (vmlAttributesString != "" && !vmlAttributesString.StartsWith(" "))
				vmlAttributesString = " " + vmlAttributesString;

			if (contents.Count > 0)
			{
				// With tag "shape" and attributes id="s1", this writes <v:shape
				// id="s1">children</v:shape>; without children it writes <v:shape id="s1" />. The
				// indent argument is not used, and the children are written with no indent.
				rc.Append("<v:").Append(vmlTagString).Append(vmlAttributesString).Append(">");
				rc.Append(contents.ToHnXml());
				rc.Append("</v:").Append(vmlTagString).Append(">");
			}
			else 
			{
				rc.Append("<v:").Append(vmlTagString).Append(vmlAttributesString).Append(" />");
			}

			return rc.ToString();
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnVmlElement"]/Member[@name="Load"]/*' />
		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}


		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnVmlElement"]/Member[@name="Children"]/*' />
		public HnNode[] Children
		{
			get { return contents.AllNodes; }
			set 
			{
				// Replaces all children: the list is cleared, then filled in array order.
				contents.Clear();
				contents.AddRange(value);
			}
		}		
		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnVmlElement"]/Member[@name="RemoveChild"]/*' />
		public void RemoveChild(HnNode childNode)
		{}
	}
}
