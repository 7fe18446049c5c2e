/*
 * Maps string names to string values, usually loaded from an XML element's attributes. Names are
 * case-insensitive because StringDictionary lowercases its keys, and a missing name reads as "".
 * Enumeration yields DictionaryEntry items with the lowercased keys.
 */
using System.Collections.Specialized;
using System.Collections;
using System.Xml;

namespace DalleMex.Common.Configuration
{
	public class HNParameterCollection : IEnumerable
	{
		private System.Collections.Specialized.StringDictionary parameters = new System.Collections.Specialized.StringDictionary();
		public HNParameterCollection()
		{
		}

		public HNParameterCollection(XmlAttributeCollection attributes){
			foreach(XmlAttribute a in attributes){
				// Add throws ArgumentException when two attributes differ only in case, such as
				// "Name" and "name".
				parameters.Add(a.Name, a.Value);
			}
		}

		public string this [string name]
		{
			get
			{
				return (parameters.ContainsKey(name)) ? parameters[name] : "";
			}
			set
			{
				parameters[name] = value;
			}
		}

		public IEnumerator GetEnumerator(){
			return parameters.GetEnumerator();
		}

		public string ToDictionaryEntriesArray(){
			return "";
		}
	}
}
