/*
 * Static helpers that escape strings for XML attribute values or for HTML text, and turn them
 * back.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace HNFieldMappingAdmin.Model
{
    public class HNWebTools
	{
		public static string EncodeAttributeValue(object attributeValue)
        {
        	// The ampersand is replaced first so the entities added afterwards are not escaped
        	// again: "a<b" becomes "a&lt;b", not "a&amp;lt;b".
        	return attributeValue == null
                ? ""
                : attributeValue.ToString().
                  Replace("&", "&amp;").
                  Replace("<", "&lt;").
                  Replace(">", "&gt;").
                  Replace("'", "&apos;").
                  Replace("\"", "&quot;");
        }

        public static string DecodeAttributeValue(XmlAttribute attribute)
		{
		    return attribute == null
                    ? ""
                    : attribute.Value.
                      Replace("&lt;", "<").
                      Replace("&gt;", ">").
                      Replace("&amp;", "&").
                      Replace("&apos;", "'").
                      Replace("&quot;", "\"");
        }
        
        public static string EncodeText(string text)
        {
        	// After & is escaped, spaces become &nbsp; and line breaks become <br>, e.g. "a b" +
        	// NewLine + "c" gives "a&nbsp;b<br>c"; NewLine depends on the platform.
        	return text == null
                ? ""
                : text.
                  Replace("&", "&amp;").
                  Replace(" ", "&nbsp;").
                  Replace("<", "&lt;").
                  Replace(">", "&gt;").
                  Replace(Environment.NewLine, "<br>");
        }

        public static string DecodeText(string text)
		{
		    // Undoes EncodeText; only the exact lowercase "<br>" turns back into a line break.
		    return text == null
                    ? ""
                    : text.
                      Replace("<br>", Environment.NewLine).
                      Replace("&nbsp;", " ").
                      Replace("&lt;", "<").
                      Replace("&gt;", ">").
                      Replace("&amp;", "&");
        }
    }
}
