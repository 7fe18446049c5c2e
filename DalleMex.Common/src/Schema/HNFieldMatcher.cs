/*
 * Matches on a named field and writes itself to, and reads itself from, a matcher element of type
 * field. SubField is written to the matchersubtractors attribute and read back from that same
 * attribute, so the two sides stay in step.
 */
using System;
using System.Xml;

namespace DalleMex.Common.Schema
{
    public class HNFieldMatcher : HNMatcher
    {
        public  string  FieldName = "";
        public  string  SubField = "";

        public HNFieldMatcher() : base()
        {
            // Set here so instances built by LoadFromXml carry the type too.
            MatcherType = "FieldMatcher";
        }
        public override string  ToString()
		{
            // With no field name this returns "", which leaves a bare comma in
            // HNBreakerLevel.ToString.
            if (FieldName != "")
            {
                return "Field[" + FieldName + "]";
            }
            else
            {
                return "";
            }
		}
        public override string ToXmlString(string indent)
        {
            return indent + "<matcher type=\"field\"" +
                " name=\"" + HNSchema.EncodeAttributeValue(FieldName) + "\"" +
                " matchersubtractors=\"" + HNSchema.EncodeAttributeValue(SubField) + "\"" +
                " />" + Environment.NewLine;
        }
        /// <summary>
        /// new hides the base class's LoadFromXml, so callers must call it through HNFieldMatcher,
        /// as the schema loaders do.
        /// </summary>
        public static new  HNFieldMatcher LoadFromXml(XmlNode node)
        {
            if (node == null)
            {
                return new HNFieldMatcher();
            }

            HNFieldMatcher fm = new HNFieldMatcher();

            fm.FieldName = HNSchema.DecodeAttributeValue(node.Attributes["name"]);
            fm.SubField = HNSchema.DecodeAttributeValue(node.Attributes["matchersubtractors"]);

            return fm;
        }
    }
}
