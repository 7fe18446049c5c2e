using System;

namespace DalleMex.Common.Schema
{
	/// <summary>
	/// Settings for watermarking pdf creation
	/// </summary>
	public class HNPdfCreation
	{

		#region Public Variables

		public bool EnabledRadio = false;
		
		public string JobOptions = "";
		
		public string Portrait = "";
		
		public string Landscape = "";

		public string PostScriptPrinter = "";

		public bool DisabledRadio = true;

		public bool FirstPageOnlyRadio = false;

		public bool AllPagesExceptFirstPageRadio = false;

		public bool AllPagesRadio = false;

		#endregion
		#region Constructors

		/// <summary>
		/// Constructs and initializes a new instance of this class from the by passing inthe Dock Converstion Metadata Pdf Creation properties.
		/// </summary>
		public HNPdfCreation()
		{

		}

		#endregion

		public override string ToString()
		{
			return "HNPdfCreation";
		}

		/// <summary>
		/// Provides XML from this Dallemex Schema Pdf Creation object..
		/// </summary>
		/// <param name="indent">string to append before the first lineof the string</param>
		/// <returns>an xml string in the dallemex schema.</returns>
		public string ToXmlString(string indent)
		{
			string returnString = indent + "<pdfcreation";
			returnString += " joboptions=\"" + HNSchema.EncodeAttributeValue(JobOptions) + "\"";
			returnString += " portrait=\"" + HNSchema.EncodeAttributeValue(Portrait) + "\"";
			returnString += " landscape=\"" + HNSchema.EncodeAttributeValue(Landscape) + "\"";
			returnString += " postscriptprinter=\"" + HNSchema.EncodeAttributeValue(PostScriptPrinter) + "\"";
			returnString += " watermarkingenabled=\"" + ( EnabledRadio ? "true" : "false") + "\"";
			returnString += " watermarkingdisabled=\"" + ( DisabledRadio ? "true" : EnabledRadio ? "false" : "true") + "\"";
			returnString += " firstpageonly=\"" + ( FirstPageOnlyRadio ? "true" : "false") + "\"";
			returnString += " allpagesexceptfirstpage=\"" + ( AllPagesExceptFirstPageRadio ? "true" : "false") + "\"";
			returnString += " allpages=\"" + ( AllPagesRadio ? "true" : "false") + "\"";
			returnString += "/>" + Environment.NewLine;
			return returnString;
		}
		
		/// <summary>
		/// Creates a Dock Conversion metadata Pdf Creation object from an XML node.
		/// </summary>
		/// <param name="node">an XML node set to the HNPdfCreation node</param>
		/// <returns>Dock Conversion Metadata Pdf Creation object</returns>
		public static HNPdfCreation LoadFromXml(System.Xml.XmlNode node)
		{
			if (node == null)
			{
				return new HNPdfCreation();
			}

			HNPdfCreation NewHNPdfCreation = new HNPdfCreation();

			NewHNPdfCreation.JobOptions = HNSchema.DecodeAttributeValue(node.Attributes["joboptions"]);
			NewHNPdfCreation.Portrait = HNSchema.DecodeAttributeValue(node.Attributes["portrait"]);
			NewHNPdfCreation.Landscape = HNSchema.DecodeAttributeValue(node.Attributes["landscape"]);
			NewHNPdfCreation.PostScriptPrinter  = HNSchema.DecodeAttributeValue(node.Attributes["postscriptprinter"]);
			NewHNPdfCreation.EnabledRadio  = node.Attributes["watermarkingenabled"] != null ? (node.Attributes["watermarkingenabled"].Value == "true" ? true : false) : false;
			NewHNPdfCreation.DisabledRadio  = node.Attributes["watermarkingdisabled"] != null ? (node.Attributes["watermarkingdisabled"].Value == "true" ? true : false) : false;
			NewHNPdfCreation.FirstPageOnlyRadio  = node.Attributes["firstpageonly"] != null ? (node.Attributes["firstpageonly"].Value == "true" ? true : false) : false;
			NewHNPdfCreation.AllPagesExceptFirstPageRadio  = node.Attributes["allpagesexceptfirstpage"] != null ? (node.Attributes["allpagesexceptfirstpage"].Value == "true" ? true : false) : false;
			NewHNPdfCreation.AllPagesRadio  = node.Attributes["allpages"] != null ? (node.Attributes["allpages"].Value == "true" ? true : false) : false;

			return NewHNPdfCreation;
		}
	}
}
