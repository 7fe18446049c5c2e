using System;
using System.Xml;

namespace DalleMex.Schema.Model
{
	/// <summary>
	/// This class defines the field matcher.
	/// </summary>
	public class HNFieldMatcher : HNMatcher
	{
		public string FieldName = "";
		public string SubField = "";



        public HNFieldMatcher()
        {
            // Used for display only. The XML uses the lower-case type "field".
            MatcherType = "FieldMatcher";
        }
		/// <summary>
		/// This ToString() method is only used to display the object 
		/// and should not be used for XML serialization.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// A matcher with no field name shows as empty, and the SubField is never shown.
			if (FieldName != "")
			{
				return "Field" + "[" + FieldName + "]";
			}
			else
			{
				return "";
			}
		}
		/// <summary>
		/// Create XML from the class.
		/// </summary>
		/// <returns></returns>
		public override string ToXmlString(string indent)
		{
            string ostr = indent + "<matcher type=\"field\"";
            ostr = ostr + " name=\"" + HNSchema.EncodeAttributeValue(FieldName) + "\"";
            // SubField is stored under the shared attribute name matchersubtractors, the same name
            // the format matcher uses for SubFormat.
            ostr = ostr + " matchersubtractors=\"" + HNSchema.EncodeAttributeValue(SubField) + "\"";
            ostr = ostr + " />" + Environment.NewLine;
            return ostr;
		}

		/// <summary>
		/// Create class from XML data.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public static HNFieldMatcher LoadFromXml(XmlNode node)
		{
			if(node == null)
			{
                return new HNFieldMatcher(); // empty
			}

            HNFieldMatcher hnFieldMatcher = new HNFieldMatcher();
            hnFieldMatcher.FieldName = HNSchema.DecodeAttributeValue(node.Attributes["name"]);
            hnFieldMatcher.SubField = HNSchema.DecodeAttributeValue(node.Attributes["matchersubtractors"]);
            return hnFieldMatcher;
		}

	} // public class HNFieldMatcher

} // namespace DalleMex.
