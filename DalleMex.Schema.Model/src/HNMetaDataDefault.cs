using System;
using System.Xml;

namespace DalleMex.Schema.Model
{
	/// <summary>
	/// This class defines a default value of a metadata field.
	/// </summary>
	public class HNMetaDataDefault
	{
		/// <summary>
		/// These have no initial values, so a new or empty-loaded instance carries null strings
		/// into ToXmlString and the encoder.
		/// </summary>
		public string Name;
		public string Type;
		public string Value;
		public bool PublishValuesCheck;



        public HNMetaDataDefault()
        {
        }


        /// <summary>
        /// This ToString() method is only used to display the object 
        /// and should not be used for XML serialization.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
		{
            return Name;
		}
		/// <summary>
		/// Create XML from the class.
		/// </summary>
		/// <returns></returns>
		public string ToXmlString(string indent)
		{
            string ostr = indent + "<metadatadefault";
            ostr = ostr + " name=\"" + HNSchema.EncodeAttributeValue(Name) + "\"";
            ostr = ostr + " type=\"" + HNSchema.EncodeAttributeValue(Type) + "\"";
            ostr = ostr + " value=\"" + HNSchema.EncodeAttributeValue(Value) + "\"";
            ostr = ostr + " publishvaluescheck=\"" + ((PublishValuesCheck) ? "true" : "false") + "\"";
            ostr = ostr + "/>" + Environment.NewLine;
            return ostr;
		}

		/// <summary>
		/// Create class from XML data.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public static HNMetaDataDefault LoadFromXml(XmlNode node)
		{
			if(node == null)
			{
                return new HNMetaDataDefault(); // empty
			}

            HNMetaDataDefault hnMetaDataDefault = new HNMetaDataDefault();
            hnMetaDataDefault.Name = HNSchema.DecodeAttributeValue(node.Attributes["name"]);
            hnMetaDataDefault.Type = HNSchema.DecodeAttributeValue(node.Attributes["type"]);
            hnMetaDataDefault.Value = HNSchema.DecodeAttributeValue(node.Attributes["value"]);
            // Only the exact text "true" sets the flag. A missing attribute gives false.
            hnMetaDataDefault.PublishValuesCheck = (node.Attributes["publishvaluescheck"] == null) ? false : (node.Attributes["publishvaluescheck"].Value == "true") ? true : false;
            return hnMetaDataDefault;
		}

	} // public class HNMetaDataDefault

} // namespace DalleMex.
