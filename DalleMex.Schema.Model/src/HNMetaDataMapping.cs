/*
 * Describes how one metadata field is taken from a publication: a set of flags for collecting,
 * listing, inheriting and constant publishing, plus an ordered list of matchers that pick the
 * source text. ToXmlString writes a metadatamapping element with the settings as attributes and
 * each matcher as a child element. LoadFromXml reads the attributes and rebuilds the matchers in
 * document order, including property matchers.
 */
using System;
using System.Xml;
using System.Collections;

namespace DalleMex.Schema.Model
{
	/// <summary>
	/// This class defines the schema type to describe how to map info from 
	/// the publication to its appropriate attribute.
	/// </summary>
	public class HNMetaDataMapping
	{
		/// <summary>
		/// The string fields have no initializer, so they are null on a constructed object until
		/// LoadFromXml or a caller sets them.
		/// </summary>
		public string FieldName;
		/// <summary>
		/// Stored under the fieldtype attribute, not under type.
		/// </summary>
		public string Type;
		public bool CollectMultipleValues;
		public bool PublishValuesAsList;
		public bool InheritValueWhenNotMapped;
        public bool DataIsInNextNonEmptyParagraph;
		public bool PublishConstantValuecheckBox;
		public string PublishConstantValue;
        /// <summary>
        /// An untyped list. ToXmlString casts each element to HNMatcher, so adding any other kind
        /// of object makes serialization throw InvalidCastException.
        /// </summary>
        public ArrayList Matchers;



        public HNMetaDataMapping()
        {
            // Created empty here, so loops over Matchers never see null.
            Matchers = new ArrayList();
        }


		/// <summary>
		/// This ToString() method is only used to display the object 
		/// and should not be used for XML serialization.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
            return FieldName;
		}
		/// <summary>
		/// Create XML from the class.
		/// </summary>
		/// <returns></returns>
		public string ToXmlString(string indent)
		{
            string subindent = indent + " ";
            string ostr = indent + "<metadatamapping ";
            ostr = ostr + " fieldname=\"" + HNSchema.EncodeAttributeValue(FieldName) + "\"";
            ostr = ostr + " fieldtype=\"" + HNSchema.EncodeAttributeValue(Type) + "\"";
            ostr = ostr + " collectmultiplevalues=\"" + ((CollectMultipleValues)?"true":"false") + "\"";
            ostr = ostr + " publishvaluesaslist=\"" + ((PublishValuesAsList)?"true":"false") + "\"";
            ostr = ostr + " inheritvaluewhennotmapped=\"" + ((InheritValueWhenNotMapped)?"true":"false") + "\"";
            ostr = ostr + " dataisinnextnonemptyparagraph=\"" + ((DataIsInNextNonEmptyParagraph) ? "true" : "false") + "\"";
            // Each flag is written as true or false, and the start tag ends with a line break
            // before the child matchers.
            ostr = ostr + " publishconstantvaluecheck=\"" + ((PublishConstantValuecheckBox)?"true":"false") + "\""
                + " publishconstantvalue=\"" + HNSchema.EncodeAttributeValue(PublishConstantValue) + "\">"
                + Environment.NewLine;
            // Matchers are written in list order and LoadFromXml adds them back in document order,
            // so order survives a round trip for the matcher types the loader recognises.
            foreach (HNMatcher m in Matchers)
            {
                // A plain HNMatcher writes type none with no trailing newline, and that entry is
                // not read back.
                ostr = ostr + m.ToXmlString(subindent);
            }
            ostr = ostr + indent + "</metadatamapping>" + Environment.NewLine;
            return ostr;
		}

		/// <summary>
		/// Create class from XML data.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public static HNMetaDataMapping LoadFromXml(XmlNode node)
		{
			// A null node yields a mapping with an empty matcher list and null strings.
			if(node == null)
			{
                return new HNMetaDataMapping(); // empty
			}

            HNMetaDataMapping hnMetaDataMapping = new HNMetaDataMapping();

            hnMetaDataMapping.FieldName = HNSchema.DecodeAttributeValue(node.Attributes["fieldname"]);
            hnMetaDataMapping.Type = HNSchema.DecodeAttributeValue(node.Attributes["fieldtype"]);
            // A flag is true only for the exact text true, and absent attributes give false.
            hnMetaDataMapping.CollectMultipleValues = (node.Attributes["collectmultiplevalues"] == null) ? false : (node.Attributes["collectmultiplevalues"].Value == "true") ? true : false;
            hnMetaDataMapping.PublishValuesAsList = (node.Attributes["publishvaluesaslist"] == null) ? false : (node.Attributes["publishvaluesaslist"].Value == "true") ? true : false;
            hnMetaDataMapping.InheritValueWhenNotMapped = (node.Attributes["inheritvaluewhennotmapped"] == null) ? false : (node.Attributes["inheritvaluewhennotmapped"].Value == "true") ? true : false;
            hnMetaDataMapping.DataIsInNextNonEmptyParagraph = (node.Attributes["dataisinnextnonemptyparagraph"] == null) ? false : (node.Attributes["dataisinnextnonemptyparagraph"].Value == "true") ? true : false;
            hnMetaDataMapping.PublishConstantValuecheckBox = (node.Attributes["publishconstantvaluecheck"] == null) ? false : (node.Attributes["publishconstantvaluecheck"].Value == "true") ? true : false;
            hnMetaDataMapping.PublishConstantValue = HNSchema.DecodeAttributeValue(node.Attributes["publishconstantvalue"]);

            // SelectNodes with a bare element name returns only the direct matcher children, in
            // document order.
            XmlNodeList subnods = node.SelectNodes("matcher");
            foreach (XmlNode subnode in subnods)
            {
                // This is the only loader that accepts property matchers. A matcher without a
                // type attribute throws, and an unknown type is skipped.
                switch (subnode.Attributes["type"].Value)
                {
                    case "style":
                        hnMetaDataMapping.Matchers.Add(HNStyleMatcher.LoadFromXml(subnode));
                        break;
                    case "format":
                        hnMetaDataMapping.Matchers.Add(HNFormatMatcher.LoadFromXml(subnode));
                        break;
                    case "pattern":
                        hnMetaDataMapping.Matchers.Add(HNPatternMatcher.LoadFromXml(subnode));
                        break;
                    case "field":
                        hnMetaDataMapping.Matchers.Add(HNFieldMatcher.LoadFromXml(subnode));
                        break;
                    case "property":
                        hnMetaDataMapping.Matchers.Add(HNPropertyMatcher.LoadFromXml(subnode));
                        break;
                }
            }

            return hnMetaDataMapping;
		}

	} // public class HNMetaDataMapping

} // DalleMex.
