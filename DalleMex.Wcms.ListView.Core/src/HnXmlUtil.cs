/*
 * Turns an object into an XmlDocument with XmlSerializer, and applies an XSLT stylesheet to an
 * XmlDocument, returning the output as a string. The two methods are independent, but a caller can
 * serialize the list view model and pass the result to TransformXml.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using System.Security;
using System.Security.Policy;
using Microsoft.SharePoint;

namespace DalleMex.Wcms.ListView.Core
{
    public class HnXmlUtil
    {
        /// <summary>
        /// typeOfObjectToSerialize must be the object's type or a base of it, or Serialize throws.
        /// If the writer produced no text, an empty document is returned.
        /// </summary>
        public static XmlDocument SerializeObjectModel(object objectToSerialize, Type typeOfObjectToSerialize)
        {
            XmlDocument results = new XmlDocument();
            string serializedXml = string.Empty;

            XmlSerializer serializer = new XmlSerializer(typeOfObjectToSerialize);
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, objectToSerialize);
                serializedXml = writer.GetStringBuilder().ToString();
            }

            if (serializedXml.Length > 0) 
            {
                results.LoadXml(serializedXml);
            }

            return results;
        }

        public static string TransformXml(XmlDocument docXml, XmlDocument docXsl, XsltArgumentList args, Evidence evidence)
        {
            string result = string.Empty;

            // we need to grant permissions on the serverside via evidence to allow the XML transformation to occur. 
            XslTransform oTransform = new XslTransform();
            // The XmlUrlResolver resolves the stylesheet's xsl:import and xsl:include references
            // while it loads.
            oTransform.Load(docXsl, new XmlUrlResolver(), evidence);

            using (StringWriter sw = new StringWriter())
            {
                // Output goes to the StringWriter, so the result is the transformed text rather
                // than a document.
                oTransform.Transform(docXml, args, sw, null);
                result = sw.GetStringBuilder().ToString();
            }

            return result;
        }
    }
}
