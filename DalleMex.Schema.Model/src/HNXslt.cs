using System;
using System.Xml;

namespace DalleMex.Schema.Model
{
	/// <summary>
	/// Contains the xslt file creation information
	/// </summary>
	public class HNXslt
	{
		///<summary>
		///filename for the xslt file
		///</summary>
		public string Filename = "";

		/// <summary>
		/// Public constructor.
		/// </summary>
		public HNXslt()
		{
		}

		/// <summary>
		/// Overridden ToString function.
		/// </summary>
		/// <returns>String representation of this object.</returns>
		public override string ToString()
		{
			return "HNXslt";
		}

		/// <summary>
		/// Get the Xml string representation of the HNXslt object.
		/// </summary>
		/// <param name="indent">Number of spaces.</param>
		/// <returns>Xml string representation.</returns>
		public string ToXmlString(string indent)
		{
			string indentedXml = indent;

			// Only the file name is stored; the file itself is not read or checked here.
			indentedXml += "<xslt filename=\"" + HNSchema.EncodeAttributeValue(Filename) + "\" />" + System.Environment.NewLine;

			return indentedXml;
		}

		/// <summary>
		/// Load the HNXslt object from the given XmlNode.
		/// </summary>
		/// <param name="node">Xml node to be parsed.</param>
		/// <returns>HNXslt object.</returns>
		public static HNXslt LoadFromXml(XmlNode node)
		{
			// A missing xslt element gives an empty file name instead of null.
			if (node == null)
				return new HNXslt();
			
			HNXslt xslt = new HNXslt();
			
			xslt.Filename = HNSchema.DecodeAttributeValue(node.Attributes["filename"]);
	
			return xslt;	
		}
	}
}
