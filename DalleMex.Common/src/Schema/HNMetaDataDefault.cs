/*
 * Holds the default for a metadata field (name, type, value and a publish-values flag) and
 * converts it to and from one self-closing metadatadefault XML element. Attribute text passes
 * through HNSchema's encode and decode helpers.
 */
using System;
using System.Xml;
using DalleMex.Common.Schema;

namespace DalleMex.Common.Schema
{
    /// <summary>
    /// Represents a default value of a metadata field.   
    /// </summary>
    public class HNMetaDataDefault
    {
        public string Name;
        public string Type;
        public string Value;
        public bool   PublishValuesCheck;

        public HNMetaDataDefault() 
	{ }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// The output starts with the caller's indent and ends with Environment.NewLine, so nested
        /// elements can be joined by concatenation; the flag is always written as literal true or
        /// false.
        /// </summary>
        public string ToXmlString(string indent)
        {
            string xmlString = indent + "<metadatadefault";

            xmlString += " name=\"" + HNSchema.EncodeAttributeValue(this.Name) + "\"";
            xmlString += " type=\"" + HNSchema.EncodeAttributeValue(this.Type) + "\"";
            xmlString += " value=\"" + HNSchema.EncodeAttributeValue(this.Value) + "\"";
            xmlString += " publishvaluescheck=\"" + (this.PublishValuesCheck ? "true" : "false") + "\"";
            xmlString += "/>" + Environment.NewLine;

            return xmlString;
        }

        public static HNMetaDataDefault LoadFromXml(XmlNode node)
        {
            // A null node gives an empty instance with every field unset rather than an error.
            if (node == null)
                return new HNMetaDataDefault();

            HNMetaDataDefault newMetaDataDefault = new HNMetaDataDefault();
            newMetaDataDefault.Name = HNSchema.DecodeAttributeValue(node.Attributes["name"]);
            newMetaDataDefault.Type = HNSchema.DecodeAttributeValue(node.Attributes["type"]);
            newMetaDataDefault.Value = HNSchema.DecodeAttributeValue(node.Attributes["value"]);
            // Only the exact lowercase string "true" sets the flag; a missing attribute, "True" or
            // "1" leaves it false.
            newMetaDataDefault.PublishValuesCheck = (node.Attributes["publishvaluescheck"] != null ? node.Attributes["publishvaluescheck"].Value == "true" : false);

            return newMetaDataDefault;
        }
    }
}
