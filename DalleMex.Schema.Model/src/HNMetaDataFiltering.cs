using System;
using System.Xml;

namespace DalleMex.Schema.Model
{
	/// <summary>
	/// This class defines a metadata filter that maps an input name to an output name.
	/// </summary>
	public class HNMetaDataFiltering
	{
		/// <summary>
		/// These have no initial values, so the strings are null until they are set or loaded.
		/// </summary>
		public string InputName;
		public string Type;
		public string OutputName;
		public bool PublishValuesCheck;



        public HNMetaDataFiltering()
        {
        }


        /// <summary>
        /// This ToString() method is only used to display the object 
        /// and should not be used for XML serialization.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
		{
            return InputName;
		}
		/// <summary>
		/// Create XML from the class.
		/// </summary>
		/// <returns></returns>
		public string ToXmlString(string indent)
		{
            string ostr = indent + "<metadatafiltering";
            ostr = ostr + " inputname=\"" + HNSchema.EncodeAttributeValue(InputName) + "\"";
            ostr = ostr + " type=\"" + HNSchema.EncodeAttributeValue(Type) + "\"";
            ostr = ostr + " outputname=\"" + HNSchema.EncodeAttributeValue(OutputName) + "\"";
            ostr = ostr + " publishvaluescheck=\"" + ((PublishValuesCheck) ? "true" : "false") + "\"";
            // Ends with a raw "\n" rather than Environment.NewLine, unlike the sibling classes.
            ostr = ostr + "/>\n";
            return ostr;
		}

		/// <summary>
		/// Create class from XML data.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public static HNMetaDataFiltering LoadFromXml(XmlNode node)
		{
			if(node == null)
			{
                return new HNMetaDataFiltering(); // empty
			}

            HNMetaDataFiltering hnMetaDataFiltering = new HNMetaDataFiltering();
            hnMetaDataFiltering.InputName = HNSchema.DecodeAttributeValue(node.Attributes["inputname"]);
            hnMetaDataFiltering.Type = HNSchema.DecodeAttributeValue(node.Attributes["type"]);
            hnMetaDataFiltering.OutputName = HNSchema.DecodeAttributeValue(node.Attributes["outputname"]);
            // Only the exact text "true" sets the flag. A missing attribute gives false.
            hnMetaDataFiltering.PublishValuesCheck = (node.Attributes["publishvaluescheck"] == null) ? false : (node.Attributes["publishvaluescheck"].Value == "true") ? true : false ;

            return hnMetaDataFiltering;
		}

	} // public class HNMetaDataFiltering

} // namespace DalleMex.
