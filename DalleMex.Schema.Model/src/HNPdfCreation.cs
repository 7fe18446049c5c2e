using System;
using System.Xml;

namespace DalleMex.Schema.Model
{
	/// <summary>
	/// Contains the document creation information
	/// </summary>
	public class HNPdfCreation
	{
		/// <summary>
		/// filename for the job options file
		/// </summary>
		public string JobOptions = "";

		///<summary>
		///filename for the Portrait watermark file
		///</summary>
		public string Portrait = "";

		/// <summary>
		/// filename for the Landscape watermark file
		/// </summary>
		public string Landscape = "";

		/// <summary>
		/// name of the postscriptprinter
		/// </summary>
		public string PostScriptPrinter = "";

		///<summary>
		///true or false to indicate if watermarking is active
		///</summary>
		public bool EnabledRadio = false;
		
		///<summary>
		///converse of enabled radio.  one should always be on.
		///</summary>
		public bool DisabledRadio = true;

		///<summary>
		///Apply watermark only to first page.
		///</summary>
		public bool FirstPageOnlyRadio = false;

		///<summary>
		///Apply watermark to all pages but first.
		///</summary>
		public bool AllPagesExceptFirstPageRadio = false;

		///<summary>
		/// Apply watermark to all pages.
		///</summary>
		public bool AllPagesRadio = false;

		/// <summary>
		/// Public constructor.
		/// </summary>
		public HNPdfCreation()
		{
		}

		/// <summary>
		/// Overridden ToString function.
		/// </summary>
		/// <returns>String representation of this object.</returns>
		public override string ToString()
		{
			return "HNPdfCreation";
		}

		/// <summary>
		/// Get the Xml string representation of the HNPdfCreation object.
		/// </summary>
		/// <param name="indent">Number of spaces.</param>
		/// <returns>Xml string representation.</returns>
		public string ToXmlString(string indent)
		{
			string indentedXml = indent;

			indentedXml += "<pdfcreation";
			indentedXml += " joboptions=\"" + HNSchema.EncodeAttributeValue(JobOptions) + "\"";
			indentedXml += " portrait=\"" + HNSchema.EncodeAttributeValue(Portrait) + "\"";
			indentedXml += " landscape=\"" + HNSchema.EncodeAttributeValue(Landscape) + "\"";
			indentedXml += " postscriptprinter=\"" + HNSchema.EncodeAttributeValue(PostScriptPrinter) + "\"";
			indentedXml += " watermarkingenabled=\"" + ((EnabledRadio)?"true":"false") + "\"";
			// Written as true when DisabledRadio is set or when watermarking is not enabled, so
			// the file always marks one of enabled or disabled. For example, both flags false
			// writes enabled="false" and disabled="true".
			indentedXml += " watermarkingdisabled=\"" + ((DisabledRadio)?"true":(!EnabledRadio)?"true":"false") + "\"";
			indentedXml += " firstpageonly=\"" + ((FirstPageOnlyRadio)?"true":"false") + "\"";
			indentedXml += " allpagesexceptfirstpage=\"" + ((AllPagesExceptFirstPageRadio)?"true":"false") + "\"";
			// When neither first page only nor all pages except the first is set, all pages is
			// written as true, so one page choice is always marked in the file.
			indentedXml += " allpages=\"" + ((AllPagesRadio)?"true":(!FirstPageOnlyRadio && !AllPagesExceptFirstPageRadio)?"true":"false") + "\"";
			indentedXml += "/>"+ System.Environment.NewLine;
			return indentedXml;
		}

		/// <summary>
		/// Load the HNPdfCreation object from the given XmlNode.
		/// </summary>
		/// <param name="node">Xml node to be parsed.</param>
		/// <returns>HNPdfCreation object.</returns>
		public static HNPdfCreation LoadFromXml(XmlNode node)
		{
			// A missing pdfcreation element keeps the field defaults, where DisabledRadio is true.
			if (node == null)
				return new HNPdfCreation();
			
			HNPdfCreation pdfCreation = new HNPdfCreation();
			
			pdfCreation.JobOptions = HNSchema.DecodeAttributeValue(node.Attributes["joboptions"]);
			pdfCreation.Portrait = HNSchema.DecodeAttributeValue(node.Attributes["portrait"]);
			pdfCreation.Landscape = HNSchema.DecodeAttributeValue(node.Attributes["landscape"]);
			pdfCreation.PostScriptPrinter = HNSchema.DecodeAttributeValue(node.Attributes["postscriptprinter"]);
			// Only the exact value "true" sets a flag; a missing attribute or any other text, such
			// as "True", gives false. A present element with no watermarkingdisabled attribute
			// therefore gives DisabledRadio false, unlike the field default.
			pdfCreation.EnabledRadio = (node.Attributes["watermarkingenabled"]!=null)?(node.Attributes["watermarkingenabled"].Value == "true")?true:false:false;
			pdfCreation.DisabledRadio = (node.Attributes["watermarkingdisabled"]!=null)?(node.Attributes["watermarkingdisabled"].Value == "true")?true:false:false;
			pdfCreation.FirstPageOnlyRadio = (node.Attributes["firstpageonly"]!=null)?(node.Attributes["firstpageonly"].Value == "true")?true:false:false;
			pdfCreation.AllPagesExceptFirstPageRadio = (node.Attributes["allpagesexceptfirstpage"]!=null)?(node.Attributes["allpagesexceptfirstpage"].Value == "true")?true:false:false;
			pdfCreation.AllPagesRadio = (node.Attributes["allpages"]!=null)?(node.Attributes["allpages"].Value == "true")?true:false:false;
				
			
			return pdfCreation;	
		}
	}
}
