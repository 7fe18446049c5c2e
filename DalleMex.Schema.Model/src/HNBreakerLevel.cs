using System;
using System.Collections;
using System.Xml;

namespace DalleMex.Schema.Model
{
	/// <summary>
	/// This class defines the schema type to describe a break level
	/// as a list of matchers.
	/// </summary>
	public class HNBreakerLevel
	{
        /// <summary>
        /// Holds HNMatcher instances, written and read back in list order. The list is untyped, so
        /// anything else added here makes ToString and ToXmlString throw an invalid cast.
        /// </summary>
        public ArrayList Matchers;



        public HNBreakerLevel()
		{
            Matchers = new ArrayList();
        }


        /// <summary>
        /// This ToString() method is only used to display the object 
        /// and should not be used for XML serialization.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
		{
            // Display only. Every matcher gets a trailing comma, including the last one, and an
            // empty list gives an empty string.
            string istr = "";
            foreach (HNMatcher m in Matchers)
            {
                istr = istr + m.ToString() + ",";
            }
            return istr;
		}
		/// <summary>
		/// Create XML from the class.
		/// </summary>
		/// <returns></returns>
		public string ToXmlString(string indent)
		{
            string subindent = indent + " ";
            // An empty list still writes an open and close breaklevel pair, which loads back as an
            // empty level.
            string ostr = indent + "<breaklevel>" + Environment.NewLine;
            foreach (HNMatcher m in Matchers)
            {
                ostr = ostr + m.ToXmlString(subindent);
            }
            ostr = ostr + indent + "</breaklevel>" + Environment.NewLine;
            return ostr;
		}

		/// <summary>
		/// Create class from XML data.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public static HNBreakerLevel LoadFromXml(XmlNode node)
		{
			// A missing node gives an empty level instead of an error.
			if(node == null)
			{
                return new HNBreakerLevel(); // empty
			}

            HNBreakerLevel hnBreakerLevel = new HNBreakerLevel();

            XmlNodeList subnods = node.SelectNodes("matcher");
            foreach (XmlNode subnode in subnods)
            {
                // A matcher element without a type attribute throws here. Style, format, pattern
                // and field matchers are read back; any other type is dropped on reload.
                switch (subnode.Attributes["type"].Value)
                {
                    case "style":
                        hnBreakerLevel.Matchers.Add(HNStyleMatcher.LoadFromXml(subnode));
                        break;
                    case "format":
                        hnBreakerLevel.Matchers.Add(HNFormatMatcher.LoadFromXml(subnode));
                        break;
                    case "pattern":
                        hnBreakerLevel.Matchers.Add(HNPatternMatcher.LoadFromXml(subnode));
                        break;
                    case "field":
                        hnBreakerLevel.Matchers.Add(HNFieldMatcher.LoadFromXml(subnode));
                        break;
                }
            }

            return hnBreakerLevel;
		}

	} // public class HNBreakerLevel

} // namespace DalleMex.
