using System;
using System.Xml;

namespace DalleMex.Schema.Model
{
	/// <summary>
	/// Contains the publication header information
	/// </summary>
	public class HNPublicationHeader
	{
		/// <summary>
		/// Title of the Aboutpage
		/// </summary>
		public string AboutDocumentTitle = "";
		
		/// <summary>
		/// Public constructor.
		/// </summary>
		public HNPublicationHeader()
		{
		}

		/// <summary>
		/// Overridden ToString function.
		/// </summary>
		/// <returns>String representation of this object.</returns>
		public override string ToString()
		{
			return this.AboutDocumentTitle;
		}

		/// <summary>
		/// Get the Xml string representation of the HNPublicationHeader object.
		/// </summary>
		/// <param name="indent">Number of spaces.</param>
		/// <returns>Xml string representation.</returns>
		public string ToXmlString(string indent)
		{
			string indentedXml = indent;

			// Only the title is stored; any other attribute on the element is dropped on the next
			// save.
			indentedXml += "<publicationheader title=\"" + HNSchema.EncodeAttributeValue(this.AboutDocumentTitle) + "\" />" + System.Environment.NewLine;

			return indentedXml;
		}

		/// <summary>
		/// Load the HNPublicationHeader object from the given XmlNode.
		/// </summary>
		/// <param name="node">Xml node to be parsed.</param>
		/// <returns>HNPublicationHeader object.</returns>
		public static HNPublicationHeader LoadFromXml(XmlNode node)
		{
			// A missing publicationheader element gives an empty title instead of null.
			if (node == null)
			{
				return new HNPublicationHeader();
			}

			HNPublicationHeader hnPublicationHeader = new HNPublicationHeader();
			// A missing title attribute reads as an empty string.
			hnPublicationHeader.AboutDocumentTitle = HNSchema.DecodeAttributeValue(node.Attributes["title"]);

			return hnPublicationHeader;	
		}
	}
}
