/*
 * Describes how one metadata field is filled: its name and type, a set of publishing flags, an
 * optional constant value, and the matchers that select the source content. LoadFromXml builds a
 * mapping from a metadatamapping element, and ToXmlString writes the same attributes back, so a
 * mapping can round-trip through the schema XML. Unlike a breaker level, a mapping also keeps
 * property matchers.
 */
using System;
using System.Collections;
using System.Xml;

namespace DalleMex.Common.Schema
{
    public class HNMetaDataMapping
	{
		public string       FieldName;
		public string       Type;
		public bool			CollectMultipleValues;
		public bool			PublishValuesAsList;
		public bool			InheritValueWhenNotMapped;
		public bool			DataIsInNextNonEmptyParagraph;
		/// <summary>
		/// Stored in the XML under the publishconstantvaluecheck attribute.
		/// </summary>
		public bool			PublishConstantValuecheckBox;
        public string		PublishConstantValue;
        /// <summary>
        /// Untyped list of matchers in document order; ToXmlString casts each entry to HNMatcher.
        /// </summary>
        public ArrayList    Matchers;

		public HNMetaDataMapping()
		{
			this.Matchers = new ArrayList();
        }
        public override string  ToString()
		{
			// Returns null for a mapping made with the default constructor and never filled in.
			return this.FieldName;
		}
        public string   ToXmlString(string indent)
        {
		    string childIndent = indent + " ";
            string xmlString;

            // Flags are written as lowercase "true" or "false", the exact strings LoadFromXml
            // compares against.
            xmlString = indent + "<metadatamapping " +
                        " fieldname=\"" + HNSchema.EncodeAttributeValue(this.FieldName) + "\"" +
                        " fieldtype=\"" + HNSchema.EncodeAttributeValue(this.Type) + "\"" +
                        " collectmultiplevalues=\"" + (this.CollectMultipleValues ? "true" : "false") + "\"" +
                        " publishvaluesaslist=\"" + (this.PublishValuesAsList ? "true" : "false") + "\"" +
                        " inheritvaluewhennotmapped=\"" + (this.InheritValueWhenNotMapped ? "true" : "false") + "\"" +
                        " dataisinnextnonemptyparagraph=\"" + (this.DataIsInNextNonEmptyParagraph ? "true" : "false") + "\"" +
                        " publishconstantvaluecheck=\"" + (this.PublishConstantValuecheckBox ? "true" : "false") + "\"" +
                        " publishconstantvalue=\"" + HNSchema.EncodeAttributeValue(this.PublishConstantValue) + "\">" + Environment.NewLine;

            foreach (HNMatcher m in Matchers)
            {
                // Matchers nest one space deeper than the mapping element.
                xmlString += m.ToXmlString(childIndent);
            }
            xmlString += indent + "</metadatamapping>" + Environment.NewLine;

            return xmlString;
        }
        public static  HNMetaDataMapping LoadFromXml(XmlNode node)
        {
            if (node == null)
            {
                // A missing node gives a mapping with no matchers and every flag false.
                return new HNMetaDataMapping();
            }

            HNMetaDataMapping mdm = new HNMetaDataMapping();
            
            mdm.FieldName = HNSchema.DecodeAttributeValue(node.Attributes["fieldname"]);
            mdm.Type = HNSchema.DecodeAttributeValue(node.Attributes["fieldtype"]);
            // Only the exact string "true" sets a flag; "True", "1" or a missing attribute all
            // give false.
            mdm.CollectMultipleValues = node.Attributes["collectmultiplevalues"] != null ? node.Attributes["collectmultiplevalues"].Value == "true" : false;
            mdm.PublishValuesAsList = node.Attributes["publishvaluesaslist"] != null ? node.Attributes["publishvaluesaslist"].Value == "true" : false;
            mdm.InheritValueWhenNotMapped = node.Attributes["inheritvaluewhennotmapped"] != null ? node.Attributes["inheritvaluewhennotmapped"].Value == "true" : false;
            mdm.DataIsInNextNonEmptyParagraph = node.Attributes["dataisinnextnonemptyparagraph"] != null ? node.Attributes["dataisinnextnonemptyparagraph"].Value == "true" : false;
            mdm.PublishConstantValuecheckBox = node.Attributes["publishconstantvaluecheck"] != null ? node.Attributes["publishconstantvaluecheck"].Value == "true" : false;
            mdm.PublishConstantValue = HNSchema.DecodeAttributeValue(node.Attributes["publishconstantvalue"]);

            // Only direct child elements named matcher are read, keeping their document order.
            XmlNodeList matchernodelist = node.SelectNodes("matcher");
            
            foreach (XmlNode matchernode in matchernodelist)
            {
                // A matcher element without a type attribute throws NullReferenceException here;
                // unrecognised types are skipped.
                switch (matchernode.Attributes["type"].Value) 
                {
                    case "style":
                        mdm.Matchers.Add(HNStyleMatcher.LoadFromXml(matchernode));
                        break;
                    case "format":
                        mdm.Matchers.Add(HNFormatMatcher.LoadFromXml(matchernode));
                        break;
                    case "pattern":
                        mdm.Matchers.Add(HNPatternMatcher.LoadFromXml(matchernode));
                        break;
                    case "field":
                        mdm.Matchers.Add(HNFieldMatcher.LoadFromXml(matchernode));
                        break;
                    case "property":
                        // Property matchers are loaded here, while HNBreakerLevel.LoadFromXml
                        // ignores them.
                        mdm.Matchers.Add(HNPropertyMatcher.LoadFromXml(matchernode));
                        break;
                }
            }

            return mdm;
        }
	}
}
