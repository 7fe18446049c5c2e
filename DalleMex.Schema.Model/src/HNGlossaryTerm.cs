/*
 * Holds one glossary term as a set of text settings plus an optional matcher that selects the text
 * the term applies to, and converts it to and from a glossarydefinition element. ToXmlString
 * writes every setting as an attribute and nests the matcher's own XML. LoadFromXml reads the
 * settings back, accepts alternative attribute names for the name and the definition, and fills
 * defaults where attributes are absent. Only style, format and pattern matchers are restored on
 * load.
 */
using System;
using System.Xml;
using System.Text;

namespace DalleMex.Schema.Model
{
    /// <summary>
	/// This class defines the schema type to describe a pattern recognized
    /// as a glossary term with a definition.
	/// </summary>
	public class HNGlossaryTerm
    {
        public string Name = "";
        public string Type = "";
		public string Definition = "";
		
        public string TitleSubtractors = "";
		public string Publication = "";
        public string DatabaseToSearch = "";
		public string LinkHandler = "";
		public string LinkParameters = "";
		public string Frame = "";

        /// <summary>
        /// Select the text that matches the term.
        /// </summary>
        public HNMatcher Matcher = null;



        public HNGlossaryTerm()
		{
        }

		/// <summary>
		/// This ToString() method is only used to display the object 
		/// and should not be used for XML serialization.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
            return Name;
		}
		/// <summary>
		/// Create XML from the class.
		/// </summary>
		/// <returns></returns>
		public string ToXmlString(string indent)
		{
            string subindent = indent + " ";
            // Each value passes through HNSchema.EncodeAttributeValue before it is placed in
            // quotes, and a space separates it from the next attribute.
            StringBuilder ostr = new StringBuilder();
            ostr.Append(indent).Append("<glossarydefinition").Append(" ");
            ostr.Append("name=\"").Append(HNSchema.EncodeAttributeValue(Name)).Append("\" ");
            ostr.Append("type=\"").Append(HNSchema.EncodeAttributeValue(Type)).Append("\" ");
            ostr.Append("definition=\"").Append(HNSchema.EncodeAttributeValue(Definition)).Append("\" ");
            ostr.Append("titlesubtractors=\"").Append(HNSchema.EncodeAttributeValue(TitleSubtractors)).Append("\" ");
            ostr.Append("publication=\"").Append(HNSchema.EncodeAttributeValue(Publication)).Append("\" ");
            ostr.Append("database=\"").Append(HNSchema.EncodeAttributeValue(DatabaseToSearch)).Append("\" ");
            ostr.Append("linkhandler=\"").Append(HNSchema.EncodeAttributeValue(LinkHandler)).Append("\" ");
            ostr.Append("linkparameters=\"").Append(HNSchema.EncodeAttributeValue(LinkParameters)).Append("\" ");
            // The start tag closes with no line break, so any matcher XML follows on the same
            // line. With no matcher, the indented closing tag follows directly.
            ostr.Append("frame=\"").Append(HNSchema.EncodeAttributeValue(Frame)).Append("\">");
            if (Matcher != null)
            {
                // Each matcher subclass writes its own element. A base HNMatcher writes type none,
                // which LoadFromXml does not restore.
                ostr.Append(Matcher.ToXmlString(subindent));
            }
            ostr.Append(indent).Append("</glossarydefinition>").Append(Environment.NewLine);
            return ostr.ToString();
		}

		/// <summary>
		/// Create class from XML data.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public static HNGlossaryTerm LoadFromXml(XmlNode node)
		{
			// A null node yields an empty term instead of null.
			if(node == null)
			{
                return new HNGlossaryTerm(); // empty
			}

            HNGlossaryTerm hnGlossaryTerm = new HNGlossaryTerm();

            // The term attribute takes precedence over name, so a node that carries both takes its
            // name from term. ToXmlString only ever writes name.
            if (node.Attributes["term"] != null)
            {
                hnGlossaryTerm.Name = HNSchema.DecodeAttributeValue(node.Attributes["term"]);
            }
            else
            {
                hnGlossaryTerm.Name = HNSchema.DecodeAttributeValue(node.Attributes["name"]);
            }


            // When the type attribute is absent the term is typed static, unlike the empty default
            // that the field has on a constructed object.
            if (node.Attributes["type"] != null)
            {
                hnGlossaryTerm.Type = HNSchema.DecodeAttributeValue(node.Attributes["type"]);
            }
            else
            {
                hnGlossaryTerm.Type = "static";
            }


            // definitions is checked before definition. If neither attribute exists, Definition
            // keeps its empty default.
            if (node.Attributes["definitions"] != null)
            {
                hnGlossaryTerm.Definition = HNSchema.DecodeAttributeValue(node.Attributes["definitions"]);
            }
            else if (node.Attributes["definition"] != null)
            {
                hnGlossaryTerm.Definition = HNSchema.DecodeAttributeValue(node.Attributes["definition"]);
            }

            // From here on each attribute is decoded only when it is present, so a missing one
            // leaves its field as an empty string.
            if (node.Attributes["titlesubtractors"] != null)
            {
                hnGlossaryTerm.TitleSubtractors = HNSchema.DecodeAttributeValue(node.Attributes["titlesubtractors"]);
            }

            if (node.Attributes["publication"] != null)
            {
                hnGlossaryTerm.Publication = HNSchema.DecodeAttributeValue(node.Attributes["publication"]);
            }

            if (node.Attributes["database"] != null)
            {
                hnGlossaryTerm.DatabaseToSearch = HNSchema.DecodeAttributeValue(node.Attributes["database"]);
            }

            if (node.Attributes["linkhandler"] != null)
            {
                hnGlossaryTerm.LinkHandler = HNSchema.DecodeAttributeValue(node.Attributes["linkhandler"]);
            }

            if (node.Attributes["linkparameters"] != null)
            {
                hnGlossaryTerm.LinkParameters = HNSchema.DecodeAttributeValue(node.Attributes["linkparameters"]);
            }

            if (node.Attributes["frame"] != null)
            {
                hnGlossaryTerm.Frame = HNSchema.DecodeAttributeValue(node.Attributes["frame"]);
            }

            XmlNode subnode = node.SelectSingleNode("matcher");
            if (subnode != null)
            {
                // A matcher element without a type attribute throws here. Only style, format and
                // pattern matchers are read, so a field or other matcher is skipped and Matcher
                // stays null, although ToXmlString writes any matcher it is given.
                switch (subnode.Attributes["type"].Value)
                {
                    case "style":
                        hnGlossaryTerm.Matcher = HNStyleMatcher.LoadFromXml(subnode);
                        break;
                    case "format":
                        hnGlossaryTerm.Matcher = HNFormatMatcher.LoadFromXml(subnode);
                        break;
                    case "pattern":
                        hnGlossaryTerm.Matcher = HNPatternMatcher.LoadFromXml(subnode);
                        break;
                }
            }

            return hnGlossaryTerm;
		}
	} // public class HNGlossaryTerm
} // DalleMex.
