/*
 * Holds one level of breaking rules as an ordered list of matchers. LoadFromXml builds the list
 * from a breaklevel node, and ToXmlString writes it back out. Each matcher loads and serializes
 * itself. This class only picks the matcher class from the node's type attribute and nests the
 * children inside its own element.
 */
using System;
using System.Xml;
using System.Collections;

namespace DalleMex.Common.Schema
{
	public class HNBreakerLevel
	{
		/// <summary>
		/// Untyped list; ToString and ToXmlString cast each entry to HNMatcher, so any other object
		/// in it makes them throw InvalidCastException.
		/// </summary>
		public	ArrayList	Matchers;

		public HNBreakerLevel()
		{
			this.Matchers = new ArrayList();
		}
		public override string ToString()
		{
			string	value = "";
			foreach (HNMatcher m in Matchers)
			{
				// Every entry gets a trailing comma, e.g. "Field[Title],"; an empty level gives
				// "".
				value += m.ToString() + ",";
			}
			return value;
		}
        public string   ToXmlString(string indent)
        {
		    // Child matchers are indented one space deeper than the breaklevel tags.
		    string childIndent = indent + " ";
            string xmlString;

            xmlString = indent + "<breaklevel>" + Environment.NewLine;
            foreach (HNMatcher m in Matchers)
            {
                xmlString += m.ToXmlString(childIndent);
            }
            xmlString += indent + "</breaklevel>" + Environment.NewLine;

            return xmlString;
        }
        public static  HNBreakerLevel LoadFromXml(XmlNode node)
        {
            if (node == null)
            {
                // A missing node yields an empty level, not null.
                return new HNBreakerLevel();
            }

            HNBreakerLevel bl = new HNBreakerLevel();

            // Only direct child elements named matcher are read, in document order.
            XmlNodeList matchernodelist = node.SelectNodes("matcher");
            
            // Only style, format, pattern and field matchers are loaded here; property matchers
            // are dropped, unlike in a metadata mapping. A matcher node without a type attribute
            // throws.
            foreach (XmlNode matchernode in matchernodelist)
            {
                // Type values not listed in the cases are skipped without error.
                switch (matchernode.Attributes["type"].Value) 
                {
                    case "style":
                        bl.Matchers.Add(HNStyleMatcher.LoadFromXml(matchernode));
                        break;
                    case "format":
                        bl.Matchers.Add(HNFormatMatcher.LoadFromXml(matchernode));
                        break;
                    case "pattern":
                        bl.Matchers.Add(HNPatternMatcher.LoadFromXml(matchernode));
                        break;
                    case "field":
                        bl.Matchers.Add(HNFieldMatcher.LoadFromXml(matchernode));
                        break;
                }
            }

            return bl;
        }
	}
}
