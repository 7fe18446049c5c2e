/*
 * Matches on a named property and an optional sub-property, and converts to and from a schema XML
 * matcher element.
 */
using System;
using System.Xml;

namespace DalleMex.Common.Schema
{
    public class HNPropertyMatcher : HNMatcher
    {
        public string PropertyName = "";
        public string SubProperty = "";

        public HNPropertyMatcher()
        {
            base.MatcherType = "PropertyMatcher";
        }

        public override string ToString()
        {
            // An unnamed matcher prints as an empty string rather than "Property[]".
            return (PropertyName == "" ? "" : "Property[" + PropertyName + "]");
        }

        public override string ToXmlString(string indent)
        {
            string xml = indent + @"<matcher type=""property""";
            xml += " name=\"" + HNSchema.EncodeAttributeValue(this.PropertyName) + "\"";
            // SubProperty is written under the attribute name matchersubtractors, which
            // LoadFromXml reads back, so the pair round-trips.
            xml += " matchersubtractors=\"" + HNSchema.EncodeAttributeValue(this.SubProperty) + "\"";
            xml += " />" + Environment.NewLine;
            return xml;
        }

        public static HNPropertyMatcher LoadFromXml(XmlNode node)
        {
            // A null node yields a default matcher with empty names instead of throwing.
            if (node == null) return new HNPropertyMatcher();
            HNPropertyMatcher m = new HNPropertyMatcher();
            m.PropertyName = HNSchema.DecodeAttributeValue(node.Attributes["name"]);
            m.SubProperty = HNSchema.DecodeAttributeValue(node.Attributes["matchersubtractors"]);
            return m;
        }
    }
}
