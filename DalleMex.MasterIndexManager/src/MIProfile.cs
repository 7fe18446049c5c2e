/*
 * Wraps one XML profile element and exposes its attributes as read-only properties that read the
 * node on every access, so nothing is cached and later changes to the node show up at once. String
 * properties return "" when the attribute is absent. Flag properties are true only when the value
 * is exactly "1". The two short properties parse their text, with their own defaults of 0 and -1.
 * The constructor stores the node, and ToString returns its markup; the node must be non-null for
 * any property or ToString to work.
 */
using System;
using System.Xml;

namespace DalleMex.MasterIndexManager
{
    /// <summary>
    /// MIProfile represents an element used to republish publication
    /// it contains the name, configuration details etc
    /// </summary>
    public class MIProfile
    {
        /// <summary>
        /// Returns DBNull.Value without reading the node, so its result is the same for every
        /// profile.
        /// </summary>
        public object DBNullValue
        {
            get { return System.DBNull.Value; }
        }
        /// <summary>
        /// Attribute lookup by name is case-sensitive, so "doc_type" does not match. An absent
        /// attribute and an empty one both give "", and callers cannot tell them apart.
        /// </summary>
        public string DOC_TYPE
        {
            get
            {
                // The indexer returns null for a missing attribute, which is why each getter
                // checks before reading Value.
                if (_nd.Attributes["DOC_TYPE"] != null)
                    return _nd.Attributes["DOC_TYPE"].Value;
                return "";
            }
        }
        public string TRANSFORMER
        {
            get
            {
                if (_nd.Attributes["TRANSFORMER"] != null)
                    return _nd.Attributes["TRANSFORMER"].Value;
                return "";
            }
        }

        public string PUB_CATEGORY
        {
            get
            {
                if (_nd.Attributes["PUB_CATEGORY"] != null)
                    return _nd.Attributes["PUB_CATEGORY"].Value;
                return "";
            }
        }

        public string LANGUAGE
        {
            get
            {
                if (_nd.Attributes["LANGUAGE"] != null)
                    return _nd.Attributes["LANGUAGE"].Value;
                return "";
            }
        }


        public string PUB_DATABASE_PROD
        {
            get
            {
                if (_nd.Attributes["PUB_DATABASE_PROD"] != null)
                    return _nd.Attributes["PUB_DATABASE_PROD"].Value;
                return "";
            }
        }

        public string URL_TARGET_PROD
        {
            get
            {
                if (_nd.Attributes["URL_TARGET_PROD"] != null)
                    return _nd.Attributes["URL_TARGET_PROD"].Value;
                return "";
            }
        }

        /// <summary>
        /// Only the exact text "1" gives true; "true", "yes", " 1" and "" all give false, as does a
        /// missing attribute.
        /// </summary>
        public bool TRANSFORMED_FORMAT
        {
            get
            {
                if (_nd.Attributes["TRANSFORMED_FORMAT"] == null)
                    return false;
                return _nd.Attributes["TRANSFORMED_FORMAT"].Value == "1";
            }
        }

        /// <summary>
        /// Holds free-form option text for the transformed output; this class passes it through
        /// without parsing it.
        /// </summary>
        public string TRANSFORMED_OPTIONS
        {
            get
            {
                if (_nd.Attributes["TRANSFORMED_OPTIONS"] != null)
                    return _nd.Attributes["TRANSFORMED_OPTIONS"].Value;
                return "";
            }
        }

        public string XSLT
        {
            get
            {
                if (_nd.Attributes["XSLT"] != null)
                    return _nd.Attributes["XSLT"].Value;
                return "";
            }
        }

        public bool XML_TRANSFORMED_FORMAT
        {
            get
            {
                if (_nd.Attributes["XML_TRANSFORMED_FORMAT"] == null)
                    return false;
                return _nd.Attributes["XML_TRANSFORMED_FORMAT"].Value == "1";
            }
        }

        public string XML_TRANSFORMED_OPTIONS
        {
            get
            {
                if (_nd.Attributes["XML_TRANSFORMED_OPTIONS"] != null)
                    return _nd.Attributes["XML_TRANSFORMED_OPTIONS"].Value;
                return "";
            }
        }

        public string XML_XSLT
        {
            get
            {
                if (_nd.Attributes["XML_XSLT"] != null)
                    return _nd.Attributes["XML_XSLT"].Value;
                return "";
            }
        }

        /// <summary>
        /// Each *_FORMAT flag follows the "1"-only rule, and the matching *_OPTIONS string defaults
        /// to "".
        /// </summary>
        public bool HTML_FORMAT
        {
            get
            {
                if (_nd.Attributes["HTML_FORMAT"] == null)
                    return false;
                return _nd.Attributes["HTML_FORMAT"].Value == "1";
            }
        }

        public string HTML_OPTIONS
        {
            get
            {
                if (_nd.Attributes["HTML_OPTIONS"] != null)
                    return _nd.Attributes["HTML_OPTIONS"].Value;
                return "";
            }
        }

        public bool PDF_FORMAT
        {
            get
            {
                if (_nd.Attributes["PDF_FORMAT"] == null)
                    return false;
                return _nd.Attributes["PDF_FORMAT"].Value == "1";
            }
        }

        /// <summary>
        /// Read independently of PDF_FORMAT; both flags can be true at once.
        /// </summary>
        public bool PDFA_FORMAT
        {
            get
            {
                if (_nd.Attributes["PDFA_FORMAT"] == null)
                    return false;
                return _nd.Attributes["PDFA_FORMAT"].Value == "1";
            }
        }

        public string PDF_OPTIONS
        {
            get
            {
                if (_nd.Attributes["PDF_OPTIONS"] != null)
                    return _nd.Attributes["PDF_OPTIONS"].Value;
                return "";
            }
        }

        public bool FLASH_FORMAT
        {
            get
            {
                if (_nd.Attributes["FLASH_FORMAT"] == null)
                    return false;
                return _nd.Attributes["FLASH_FORMAT"].Value == "1";
            }
        }

        public string FLASH_OPTIONS
        {
            get
            {
                if (_nd.Attributes["FLASH_OPTIONS"] != null)
                    return _nd.Attributes["FLASH_OPTIONS"].Value;
                return "";
            }
        }

        public bool AUDIO_FORMAT
        {
            get
            {
                if (_nd.Attributes["AUDIO_FORMAT"] == null)
                    return false;
                return _nd.Attributes["AUDIO_FORMAT"].Value == "1";
            }
        }

        public string AUDIO_OPTIONS
        {
            get
            {
                if (_nd.Attributes["AUDIO_OPTIONS"] != null)
                    return _nd.Attributes["AUDIO_OPTIONS"].Value;
                return "";
            }
        }

        public bool SOURCE_FORMAT
        {
            get
            {
                if (_nd.Attributes["SOURCE_FORMAT"] == null)
                    return false;
                return _nd.Attributes["SOURCE_FORMAT"].Value == "1";
            }
        }

        public string SOURCE_OPTIONS
        {
            get
            {
                if (_nd.Attributes["SOURCE_OPTIONS"] != null)
                    return _nd.Attributes["SOURCE_OPTIONS"].Value;
                return "";
            }
        }

        public string SCHEMA_NAME
        {
            get
            {
                if (_nd.Attributes["SCHEMA_NAME"] != null)
                    return _nd.Attributes["SCHEMA_NAME"].Value;
                return "";
            }
        }

        public string NOTIFICATION_EMAIL_APP
        {
            get
            {
                if (_nd.Attributes["NOTIFICATION_EMAIL_APP"] != null)
                    return _nd.Attributes["NOTIFICATION_EMAIL_APP"].Value;
                return "";
            }
        }

        public string NOTIFICATION_EMAIL_PROD
        {
            get
            {
                if (_nd.Attributes["NOTIFICATION_EMAIL_PROD"] != null)
                    return _nd.Attributes["NOTIFICATION_EMAIL_PROD"].Value;
                return "";
            }
        }

        /// <summary>
        /// Returns 0 both for a missing attribute and for an empty value. A value of "3" gives 3.
        /// Non-numeric text such as "abc" makes short.Parse throw FormatException, and values
        /// outside -32768..32767 make it throw OverflowException, straight out of the getter.
        /// </summary>
        public short EFFECTIVE_VERSION_MANAGEMENT
        {
            get
            {
                if (_nd.Attributes["EFFECTIVE_VERSION_MANAGEMENT"] != null)
                {
                    string attributeValue = _nd.Attributes["EFFECTIVE_VERSION_MANAGEMENT"].Value;
                    // The length check keeps short.Parse("") from throwing on an empty attribute.
                    if (attributeValue.Length > 0)
                        return short.Parse(attributeValue);
                    return 0;
                }
                return 0; //0: no effective version management
            }
        }

        /// <summary>
        /// The default here is -1, not 0, so 0 stays available as a real retention count. Both ""
        /// and a missing attribute give -1, and "5" gives 5. Bad text throws from short.Parse as
        /// above.
        /// </summary>
        public short EFFECTIVE_VERSION_RETENTION
        {
            get
            {
                if (_nd.Attributes["EFFECTIVE_VERSION_RETENTION"] != null)
                {
                    string attributeValue = _nd.Attributes["EFFECTIVE_VERSION_RETENTION"].Value;
                    if (attributeValue.Length > 0)
                        return short.Parse(attributeValue);
                    return -1;
                }
                return -1; //-1: no effective version retention strategy
            }
        }

        /// <summary>
        /// Returned as raw text, unlike EFFECTIVE_VERSION_RETENTION, so any number parsing is up to
        /// the caller.
        /// </summary>
        public string NON_EFFECTIVE_VERSION_RETENTION
        {
            get
            {
                if (_nd.Attributes["NON_EFFECTIVE_VERSION_RETENTION"] != null)
                    return _nd.Attributes["NON_EFFECTIVE_VERSION_RETENTION"].Value;
                return "";
            }
        }

        public string PUBLICATION_READERS
        {
            get
            {
                if (_nd.Attributes["PUBLICATION_READERS"] != null)
                    return _nd.Attributes["PUBLICATION_READERS"].Value;
                return "";
            }
        }

        /// <summary>
        /// Same rule as the other flags: true only for exactly "1".
        /// </summary>
        public bool USE_DTPROFILE_VALUES
        {
            get
            {
                if (_nd.Attributes["USE_DTPROFILE_VALUES"] != null)
                    return _nd.Attributes["USE_DTPROFILE_VALUES"].Value == "1" ? true : false;
                return false;
            }

        }
        /// <summary>
        /// The profile element every getter reads; it is set only by the constructor and is not
        /// copied.
        /// </summary>
        private System.Xml.XmlNode _nd = null;
        public MIProfile(XmlNode nd)
        {
            _nd = nd;
        }

        /// <summary>
        /// Gives the element's full markup, including all its attributes, which is handy for
        /// logging a profile as configured.
        /// </summary>
        public override string ToString()
        {
            return _nd.OuterXml;
        }


    }
}
