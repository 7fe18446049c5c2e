/*
 * Holds one database definition as named parameters taken from the attributes of a Database
 * element, with typed properties that read and write fixed keys in that collection, and writes it
 * back out as XML text. The parameterless constructor starts from the empty attributes of a new,
 * detached Database element, while the other wraps the attributes of an existing node.
 */
using System;
using System.Xml;
using System.Collections;
using System.Text;
using System.Web;

namespace DalleMex.Common.Configuration.PublishingServer
{
    public class HNDatabase
    {
        #region Properties
        private HNParameterCollection _Parameters;
        public HNParameterCollection Parameters {
            get {
                return _Parameters;
            }
        }

        /// <summary>
        /// Joins Type and Name with a dot, e.g. Type "Sql" and Name "Main" give "Sql.Main".
        /// </summary>
        public string Key { 
            get {
                return _Parameters["Type"] + "." + _Parameters["Name"];
            }
        }

        public string Type{
            get{
                return _Parameters["Type"];
            }
            set{
                _Parameters["Type"] = value;
            }
        }

        public string Name{
            get{
                return _Parameters["Name"];
            }
            set{
                _Parameters["Name"] = value;
            }
        }

        public string DefaultReader{
            get{
                return _Parameters["DefaultReader"];
            }
            set{
                _Parameters["DefaultReader"] = value;
            }
        }

        public string HttpUrlApproval{
            get{
                return _Parameters["HttpUrlApproval"];
            }
            set{
                _Parameters["HttpUrlApproval"] = value;
            }
        }

        public string HttpUrlProduction{
            get{
                return _Parameters["HttpUrlProduction"];
            }
            set{
                _Parameters["HttpUrlProduction"] = value;
            }
        }

        public string SmtpApprovalDefinitionFile{
            get{
                return _Parameters["SmtpApprovalDefinitionFile"];
            }
            set{
                _Parameters["SmtpApprovalDefinitionFile"] = value;
            }
        }

        public string SmtpProductionDefinitionFile{
            get{
                return _Parameters["SmtpProductionDefinitionFile"];
            }
            set{
                _Parameters["SmtpProductionDefinitionFile"] = value;
            }
        }
        #endregion

        #region Constructors
        public HNDatabase()
        {
            // Creating an element from a throwaway XmlDocument supplies an empty attribute
            // collection to wrap, so parameters can be set without any source XML.
            _Parameters = new HNParameterCollection(new XmlDocument().CreateElement("Database").Attributes);
        }

        public HNDatabase(XmlNode node){
            _Parameters = new HNParameterCollection(node.Attributes);
        }
        #endregion

        #region Serialization
        public override string ToString(){
            // E.g. Name "Main" and Type "Sql" give 'Main' (Sql), with the name in single quotes.
            return string.Format("'{0}' ({1})", _Parameters["Name"], _Parameters["Type"]);
        }

        /// <summary>
        /// Writes a self-closing Database element with each parameter on its own line, indented one
        /// space past indent, as a single-quoted attribute.
        /// </summary>
        public string ToXml(string indent){
            StringBuilder sb = new StringBuilder();
            string eol = Environment.NewLine;
            string a = indent + " ";
            sb.Append(indent).Append("<Database").Append(eol);
            foreach (DictionaryEntry p in _Parameters)
            {
                // Each entry's Key becomes the attribute name, and its Value is passed through
                // HNWebTools.EncodeAttributeValue before being placed between the quotes.
                sb.Append(a).Append(p.Key).Append("='").Append(HNWebTools.EncodeAttributeValue(p.Value)).Append("'").Append(eol);
            }
            sb.Append(indent).Append("/>").Append(eol);
            return sb.ToString();
        }
        #endregion
    }
}
