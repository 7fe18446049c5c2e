/*
 * An XML attribute node whose name is trimmed and validated once, and whose value is never null.
 * Write emits the attribute unless it is nullable and its value is empty.
 */
using System;
using System.Xml;

namespace HNFieldMappingAdmin.Model
{
    public class HNAttribute : HNNode
    {
        private string name;
        private string underlyingValue = "";
        public readonly bool IsNullable = true;

        public override HNNodeTypes NodeType { get { return HNNodeTypes.Attribute; } }
        public override string XPath { get { return name; } }
        public string Name { get { return name; } }
        public string Value
        {
            get { return underlyingValue; }
            // A null value is stored as "", so Write's emptiness test covers both null and empty.
            set { underlyingValue = value == null ? "" : value; }
        }

        public HNAttribute(string name, bool isNullable, string value)
        {
            if (name == null) { throw new ArgumentNullException("name", "Attribute name cannot be null."); }
            // The name is trimmed before it is checked; for example, " id " becomes "id", and "  "
            // fails the empty check below.
            this.name = name.Trim();
            if (this.name == "") { throw new ArgumentException("Attribute name cannot be empty.", "name"); }
            if (this.name.IndexOfAny(new char[] { '<', '&', '"', '\'', '/', '\\', '>' }) > -1) { throw new ArgumentException("Attribute name contains invalid character.", "name"); }
            IsNullable = isNullable;
            Value = value;
        }

        /// <summary>
        /// "&amp;" is replaced first, so the entities added by the later replacements are not
        /// encoded again; for example, "&lt;" becomes "&amp;lt;" and not "&amp;amp;lt;".
        /// </summary>
        protected string encode(string value)
        {
            if (value != null)
            {
                return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("'", "&apos;").Replace("\"", "&quot;");
            }
            return "";
        }
        protected string decode(string value)
        {
            if (value != null)
            {
                // Replacements run in the reverse order of encode, with &amp; last, so "&amp;lt;"
                // decodes to "&lt;" and not to "<".
                return value.Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&gt;", ">").Replace("&lt;", "<").Replace("&amp;", "&");
            }
            return "";
        }

        /// <summary>
        /// The copy goes back through the constructor, so its name is validated again.
        /// </summary>
        public HNAttribute Clone()
        {
            return new HNAttribute(name, IsNullable, underlyingValue);
        }
        /// <summary>
        /// For example, a nullable attribute with value "" writes nothing, while a non-nullable one
        /// writes name="".
        /// </summary>
        public override void Write(XmlTextWriter writer)
        {
            // Write only if not nullable or not empty.
            if (!IsNullable || underlyingValue != "")
            {
                writer.WriteAttributeString(name, underlyingValue);
            }
        }
    }
}
