/*
 * Static helpers that escape and unescape strings for XML attribute values and for HTML text, each
 * returning an empty string for null input.
 */
namespace HNAdmin.Model
{
	using System;
	using System.Xml;

	public class HNWebTools
	{
		public static string EncodeAttributeValue(object attributeValue)
		{
			if(attributeValue != null)
			{
				return attributeValue.ToString().Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("'", "&apos;").Replace("\"", "&quot;");
			}
			else
				return ""; 
		}

		public static string DecodeAttributeValue(XmlAttribute attribute)
		{
			if(attribute != null)
				return attribute.Value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&apos;", "'").Replace("&quot;", "\"").Replace("&amp;", "&");
			else
				return "";
		}

		public static string EncodeText(string text)
		{
			// Ampersand is escaped first so the entities produced later are not escaped again, and
			// newlines become <br> last so its angle brackets stay literal; "a <b>" becomes
			// "a&nbsp;&lt;b&gt;".
			if(text != null)
				return text.Replace("&", "&amp;").Replace(" ", "&nbsp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace(Environment.NewLine, "<br>");
			else
				return ""; 
		}

		public static string DecodeText(string text)
		{
			if(text != null)
				return text.Replace("<br>", Environment.NewLine).Replace("&nbsp;", " ").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
			else
				return "";
		}
	}
}
