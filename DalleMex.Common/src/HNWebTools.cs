/*
 * Escapes and unescapes the five XML special characters in attribute text, where a null input
 * becomes "".
 */
using System;
using System.Xml;

namespace DalleMex.Common
{
	public class HNWebTools
	{
        public static string EncodeAttributeValue(object attributeValue){
            // "&" is escaped first so the entities added afterwards are not escaped again. For
            // example, "a<b" becomes "a&lt;b", not "a&amp;lt;b".
            return (attributeValue == null) ? "" : attributeValue.ToString()
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("'", "&apos;")
                .Replace("\"", "&quot;") ;
        }

        public static string DecodeAttributeValue(XmlAttribute attribute){
            // "&amp;" is replaced last so that "&amp;lt;" becomes the literal "&lt;" and not "<".
            return (attribute == null) ? "" : attribute.Value
                .Replace("&lt;", "<")
                .Replace("&gt;", ">")
                .Replace("&apos;", "'")
                .Replace("&quot;", "\"")
                .Replace("&amp;", "&");
        }
	}
}
