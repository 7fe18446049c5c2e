/*
 * Reads the Transmission section of the shared configuration document and can write it back out as
 * XML. The constructor runs after the base class has loaded the document. It copies an optional
 * default event log name and level into static fields and requires the Mode attribute. It then
 * builds EventRouter, Soap and FiniteStateMachine objects only for the child elements that exist.
 * ToXml writes the Mode attribute and asks each child object that is present to render itself one
 * level deeper.
 */
using System;
using System.Xml;
using System.Text;
using DalleMex.Common.Configuration.Transmission;


namespace DalleMex.Common {
    /// <summary>
    /// Transmission konfiguration
    /// </summary>
    public class HNConfigurationTransmission : HNConfiguration {
        /// <summary>
        /// Standardwert des Eventlog
        /// </summary>
        private static string _DefaultEventLogName
            = "LogDalleMex";

        /// <summary>
        /// Standardwert des Eventlog
        /// </summary>
        public static string DefaultEventLogName {
            get {
                return _DefaultEventLogName;
            }
        }


        /// <summary>
        /// Standardwert des Eventlog level
        /// </summary>
        private static int _DefaultEventLogLevel
            = 1;

        /// <summary>
        /// Standardwert des Eventlog level
        /// </summary>
        public static int DefaultEventLogLevel {
            get {
                return _DefaultEventLogLevel;
            }
        }


        /// <summary>
        /// Übertragungsmodus
        /// </summary>
        private string _TransmissionMode;

        /// <summary>
        /// Übertragungsmodus
        /// </summary>
        public string TransmissionMode {
            get {
                return this._TransmissionMode;
            }

            // A value set here skips the lower-casing done in the constructor, and ToXml writes
            // whatever is stored.
            set {
                this._TransmissionMode = value;
            }
        }


        /// <summary>
        /// Eventrouter Konfigurationsobjekt
        /// </summary>
        private HNEventRouter _EventRouter;

        /// <summary>
        /// Eventrouter Konfigurationsobjekt
        /// </summary>
        public HNEventRouter EventRouter {
            get {
                return _EventRouter;
            }
        }


        /// <summary>
        /// FiniteStateMachine Konfigurationsobjekt
        /// </summary>
        private HNFiniteStateMachine _FiniteStateMachine;

        /// <summary>
        /// FiniteStateMachine Konfigurationsobjekt
        /// </summary>
        public HNFiniteStateMachine FiniteStateMachine {
            get {
                return _FiniteStateMachine;
            }
        }


        /// <summary>
        /// SoapTransport Konfigurationsobjekt
        /// </summary>
        private HNSoap _Soap;

        /// <summary>
        /// SoapTransport Konfigurationsobjekt
        /// </summary>
        public HNSoap Soap {
            get {
                return _Soap;
            }
        }

        /// <summary>
        /// Konstruktur
        /// </summary>
        public HNConfigurationTransmission()
            : base() {
            // This is null if the base constructor could not load the file. In that case the first
            // SelectSingleNode fails and is reported as the ArgumentException below.
            XmlNode root = this.ConfigurationXmlDocument;

            XmlNode node;

            string Name = "transmission";

            string key = "";

            try {
                // key records the attribute being read so the error message names the one that
                // failed.
                key = "@DefaultEventLogName";

                node = root.SelectSingleNode("/DallemexConfiguration/Transmission/@DefaultEventLogName");

                if (node != null) {
                    _DefaultEventLogName = node.Value;
                }

                key = "@DefaultEventLogLevel";

                node = root.SelectSingleNode("/DallemexConfiguration/Transmission/@DefaultEventLogLevel");

                if (node != null) {
                    _DefaultEventLogLevel = Int32.Parse(node.Value);
                }

                key = "@Mode";

                node = root.SelectSingleNode("/DallemexConfiguration/Transmission/@Mode");

                // Mode is required: a missing attribute makes node null and .Value throw. The
                // value is lower-cased, so 'SOAP' becomes 'soap', but it is not checked against
                // any list of modes.
                _TransmissionMode = node.Value.ToLower();
            }
            catch {
                string XPath = "/DallemexConfiguration/Transmission";

                throw new ArgumentException(
                    string.Format(
                        "Invalid or missing configuration settings for {0}: " + key + System.Environment.NewLine + "'" + XPath + "'.",
                        Name),
                    XPath);
            }
            
            // The child sections are optional and are parsed outside the try, so exceptions from
            // their constructors propagate as thrown rather than being rewrapped.
            node = root.SelectSingleNode("/DallemexConfiguration/Transmission/EventRouter");

            if (node != null) {
                _EventRouter = new HNEventRouter(node);
            }

            node = root.SelectSingleNode("/DallemexConfiguration/Transmission/Soap");
            
            if (node != null) {
                _Soap = new HNSoap(node);
            }
            
            node = root.SelectSingleNode("/DallemexConfiguration/Transmission/FiniteStateMachine");
            
            if (node != null) {
                _FiniteStateMachine = new HNFiniteStateMachine(node);
            }
        }


        /// <summary>
        /// Gibt die XML Repräsentation wieder
        /// </summary>
        /// <param name="indent">Einrückung</param>
        /// <returns>XML Repräsentation</returns>
        public string ToXml(string indent) {
            StringBuilder sb = new StringBuilder();
            
            string newline = System.Environment.NewLine;
            
            // Each nesting level adds one space, so an indent of two spaces gives children three.
            string innerindent = indent + " ";
            
            sb.Append(indent).Append("<Transmission").Append(newline);
            
            // The mode is attribute-encoded because it is placed between single quotes.
            sb.Append(indent).Append(" Mode='").Append(HNWebTools.EncodeAttributeValue(this._TransmissionMode)).Append("'").Append(newline);
            
            sb.Append(indent).Append(" >").Append(newline);
            
            if (_EventRouter != null) {
                sb.Append(_EventRouter.ToXml(innerindent));
            }

            if (_Soap != null) {
                sb.Append(_Soap.ToXml(innerindent));
            }
            
            if (_FiniteStateMachine != null) {
                sb.Append(_FiniteStateMachine.ToXml(innerindent));
            }
            
            sb.Append(indent).Append("</Transmission>").Append(newline);
            
            return sb.ToString();
        }
    }
}
