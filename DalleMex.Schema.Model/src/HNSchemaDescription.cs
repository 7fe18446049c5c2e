using System;
using System.Xml;

namespace DalleMex.Schema.Model
{
	/// <summary>
	/// Contains the schemadescription information.
	/// </summary>
	public class HNSchemaDescription
	{
		/// <summary>
		/// Only this field is saved and loaded; SchemaImport and SchemaExport stay in memory only.
		/// </summary>
		public string SchemaDescription = "";

		public string SchemaImport = "";
		public string SchemaExport = "";

		/// <summary>
		/// Public constructor.
		/// </summary>
		public HNSchemaDescription()
		{
		}

		/// <summary>
		/// Overridden ToString function.
		/// </summary>
		/// <returns>String representation of this object.</returns>
		public override string ToString()
		{
			return this.SchemaDescription;
		}

		/// <summary>
		/// Get the Xml string representation of the HNSchemaDescription object.
		/// </summary>
		/// <param name="indent">Number of spaces.</param>
		/// <returns>Xml string representation.</returns>
		public string ToXmlString(string indent)
		{
			string indentedXml = indent;
			// Only the description text is written; SchemaImport and SchemaExport are not part of
			// the XML.
			indentedXml += "<description schemadescription=\"" + HNSchema.EncodeAttributeValue(this.SchemaDescription) + "\" />" + System.Environment.NewLine;

			return indentedXml;
		}

		/// <summary>
		/// Load the HNSchemaDescription object from the given XmlNode.
		/// </summary>
		/// <param name="node">Xml node to be parsed.</param>
		/// <returns>HNSchemaDescription object.</returns>
		public static HNSchemaDescription LoadFromXml(XmlNode node)
		{
			// A missing description element gives an empty description instead of null.
			if (node == null)
				return new HNSchemaDescription();

			HNSchemaDescription hnSchemaDescription = new HNSchemaDescription();

			hnSchemaDescription.SchemaDescription = HNSchema.DecodeAttributeValue(node.Attributes["schemadescription"]);

			return hnSchemaDescription;	
		}
	}
}
