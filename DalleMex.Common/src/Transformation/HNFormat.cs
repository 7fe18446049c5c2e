using log4net;
using System;
using System.Data.SqlClient;
using System.Xml;

namespace DalleMex.Common.Transformation
{
    /// <summary>
    /// The formats available for transformation.
    /// </summary>
    /// <remarks>
    /// The formats can be shared by multiple transformers 
    /// and should be considered immutables.
    /// </remarks>
    /// <see cref="HNTransformer"/>
    public class HNFormat
    {
        /// <summary>
        /// The revision mode for the format.
        /// </summary>
        public HNRevisionModes RevisionMode;
        /// <summary>
        /// The name of the format.
        /// </summary>
        /// <remarks>
        /// The name is used to reference the format.
        /// </remarks>
        public string Name = "source";
        /// <summary>
        /// The user-friendly name of the format.
        /// </summary>
        public string DisplayName = "Source";
        /// <summary>
        /// The topic type of the format.
        /// </summary>
        /// <remarks>
        /// The dots.simple interface require this to be correctly set.
        /// </remarks>
        public HNTopicTypes TopicType;
        /// <summary>
        /// The list of subfolders in which the format are located.
        /// </summary>
        public string SubFolderList = "source";
        /// <summary>
        /// An optional order in which the formats are processed.
        /// </summary>
        /// <remarks>
        /// Default value is max int value.
        /// </remarks>
        public int TopicIndex = int.MaxValue;
        /// <summary>
        /// Is format enabled.
        /// </summary>
        public bool IsEnabled = true;
        /// <summary>
        /// When using the dots.simple interface, the topic heading format is used to format the topic heading.
        /// </summary>
        /// <remarks>
        /// E.g. "{request.FileNameWithoutExtension}::s".
        /// </remarks>
        public string TopicHeadingFormat = "";
        /// <summary>
        /// The XSLT file to process the in-parameters with.
        /// </summary>
        public string Xslt = "";
        /// <summary>
        /// The formatting-status of the format.
        /// </summary>
        /// <remarks>
        /// Valid states are pending, completed (i.e. no additional formats needs to be created,) 
        /// and valid state (The topic is fully formatted and all XSLT conversions are complete.)
        /// </remarks>
        /// <see cref="HNStates"/>
        public string Status = "pending";

        /// <summary>
        /// This format is used if the source format is disabled.
        /// </summary>
        public static HNFormat DisabledSourceFormat = new HNFormat("source", "Source", "source", int.MaxValue, false, HNRevisionModes.Accept, HNTopicTypes.Binary, "{request.FileNameWithoutExtension} ({request.FileExtensionWithoutDot 'lowercase'})", null);
        /// <summary>
        /// This format is used if the native format is disabled.
        /// </summary>
        public static HNFormat DisabledNativeFormat = new HNFormat("native", "NativeHTML", "native", int.MaxValue - 1, false, HNRevisionModes.Accept, HNTopicTypes.Native, "{request.FileNameWithoutExtension} (html)", null);
        /// <summary>
        /// This format is used if the PDF format is disabled.
        /// </summary>
        public static HNFormat DisabledPdfFormat = new HNFormat("pdf", "PDF", "pdf", int.MaxValue - 2, false, HNRevisionModes.Accept, HNTopicTypes.Binary, "{request.FileNameWithoutExtension} (pdf)", null);
        /// <summary>
        /// This format is used if the Flash format is disabled.
        /// </summary>
        public static HNFormat DisabledFlashFormat = new HNFormat("flash", "Flash", "flash", int.MaxValue - 3, false, HNRevisionModes.Accept, HNTopicTypes.Binary, "{request.FileNameWithoutExtension} (swf)", null);
        /// <summary>
        /// This format is used if the Audio format is disabled.
        /// </summary>
        public static HNFormat DisabledAudioFormat = new HNFormat("audio", "Audio", "audio", int.MaxValue - 4, false, HNRevisionModes.Accept, HNTopicTypes.Binary, "{request.FileNameWithoutExtension} (audio)", null);
        /// <summary>
        /// This format is used if the EPub format is disabled.
        /// </summary>
        public static HNFormat DisabledEPubFormat = new HNFormat("epub", "EPub", "epub", int.MaxValue - 5, false, HNRevisionModes.Accept, HNTopicTypes.Binary, "{request.FileNameWithoutExtension} (epub)", null);
        /// <summary>
        /// This format is used if the Hypertext format is disabled.
        /// </summary>
        public static HNFormat DisabledHypertextFormat = new HNFormat("hypertext", "Topic", "hypertext,hnxml", 0, false, HNRevisionModes.Accept, HNTopicTypes.Hypertext, null, "hnxml.xslt");
        /// <summary>
        /// The default source format.
        /// </summary>
        public static HNFormat SourceFormat = new HNFormat("source", "Source", "source", int.MaxValue, true, HNRevisionModes.Accept, HNTopicTypes.Binary, "{request.FileNameWithoutExtension} ({request.FileExtensionWithoutDot 'lowercase'})", null);
        /// <summary>
        /// The default native HTML format.
        /// </summary>
        public static HNFormat NativeFormat = new HNFormat("native", "NativeHTML", "native", int.MaxValue - 1, true, HNRevisionModes.Accept, HNTopicTypes.Native, "{request.FileNameWithoutExtension} (html)", null);
        /// <summary>
        /// The default PDF format.
        /// </summary>
        public static HNFormat PdfFormat = new HNFormat("pdf", "PDF", "pdf", int.MaxValue - 2, true, HNRevisionModes.Accept, HNTopicTypes.Binary, "{request.FileNameWithoutExtension} (pdf)", null);
        /// <summary>
        /// The default Flash format.
        /// </summary>
        public static HNFormat FlashFormat = new HNFormat("flash", "Flash", "flash", int.MaxValue - 3, true, HNRevisionModes.Accept, HNTopicTypes.Binary, "{request.FileNameWithoutExtension} (swf)", null);
        /// <summary>
        /// The default Audio format.
        /// </summary>
        public static HNFormat AudioFormat = new HNFormat("audio", "Audio", "audio", int.MaxValue - 4, true, HNRevisionModes.Accept, HNTopicTypes.Binary, "{request.FileNameWithoutExtension} (audio)", null);
        /// <summary>
        /// The default EPub format.
        /// </summary>
        public static HNFormat EPubFormat = new HNFormat("epub", "EPub", "epub", int.MaxValue - 5, true, HNRevisionModes.Accept, HNTopicTypes.Binary, "{request.FileNameWithoutExtension} (epub)", null);
        /// <summary>
        /// The default Hypertext format.
        /// </summary>
        public static HNFormat HypertextFormat = new HNFormat("hypertext", "Topic", "hypertext,hnxml", 0, true, HNRevisionModes.Accept, HNTopicTypes.Hypertext, null, "hnxml.xslt");

        /// <summary>
        /// Leaves every field at its initializer (name "source", TopicIndex int.MaxValue, enabled,
        /// status "pending"); LoadFromXml relies on these for attributes it does not read or that
        /// are absent.
        /// </summary>
        public HNFormat()
        {
        }

        /// <summary>
        /// Constructor for the HNFormat class.
        /// </summary>
        /// <param name="name">The name of the format.</param>
        /// <param name="displayName">The display name of the format.</param>
        /// <param name="subFolderList">The subfolder list.</param>
        public HNFormat(string name, string displayName, string subFolderList)
        {
            // Only the naming fields are set; TopicIndex, IsEnabled, TopicHeadingFormat, Xslt and
            // Status keep their initializer values, while RevisionMode and TopicType stay at the
            // enum defaults.
            this.Name = name;
            this.DisplayName = displayName;
            this.SubFolderList = subFolderList;
        }

        /// <summary>
        /// Constructor for the HNFormat class.
        /// </summary>
        /// <param name="name">The name of the format.</param>
        /// <param name="displayName">The display name of the format.</param>
        /// <param name="subFolderList">The subfolder list.</param>
        /// <param name="topicIndex">The topic index.</param>
        /// <param name="revisionMode">The revision mode.</param>
        /// <param name="topicType">The topic type.</param>
        /// <param name="topicHeadingFormat">The topic heading format.</param>
        /// <param name="xslt">The path to the XSLT file.</param>
        public HNFormat(string name, string displayName, string subFolderList, int topicIndex, bool isEnabled, HNRevisionModes revisionMode, HNTopicTypes topicType, string topicHeadingFormat, string xslt)
        {
            // Every field except Status and Ticks is overwritten, so a null topicHeadingFormat or
            // xslt replaces the empty-string defaults with null.
            this.Name = name;
            this.DisplayName = displayName;
            this.SubFolderList = subFolderList;
            this.TopicIndex = topicIndex;
            this.IsEnabled = isEnabled;
            this.RevisionMode = revisionMode;
            this.TopicType = topicType;
            this.TopicHeadingFormat = topicHeadingFormat;
            this.Xslt = xslt;
        }

        #region Xml

        /// <summary>
        /// Writes one self-closing Format element; LoadFromXml reads the same attribute names back,
        /// so renaming one here breaks round-tripping of saved formats.
        /// </summary>
        public void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("Format");
            writer.WriteAttributeString("name",Name);
            writer.WriteAttributeString("displayName", DisplayName);
            writer.WriteAttributeString("subFolderList", SubFolderList);
            // bool.ToString gives "True" or "False", which Boolean.Parse in LoadFromXml accepts.
            writer.WriteAttributeString("isEnabled", IsEnabled.ToString());
            // The enum name is written, matching the string cases LoadFromXml switches on.
            writer.WriteAttributeString("revisionMode", RevisionMode.ToString());
            writer.WriteAttributeString("topicType", TopicType.ToString());
            // XmlTextWriter writes a null value as an empty attribute, so a null heading format or
            // xslt comes back as an empty string, not null.
            writer.WriteAttributeString("topicHeadingFormat", TopicHeadingFormat);
            writer.WriteAttributeString("xslt", Xslt);
            // TopicIndex is never written, so a loaded format always gets int.MaxValue and loses
            // its processing order.
            writer.WriteAttributeString("ticks", Ticks.ToString());
            writer.WriteAttributeString("status", Status);
            writer.WriteEndElement();
        }

        /// <summary>
        /// name, displayName, isEnabled, revisionMode, topicType, topicHeadingFormat, xslt and
        /// ticks are required: a missing one makes its Attributes lookup null and throws
        /// NullReferenceException; subFolderList and status are optional.
        /// </summary>
        public static HNFormat LoadFromXml(XmlNode formatNode)
        {
            HNFormat retVal = new HNFormat();
            retVal.Name = formatNode.Attributes["name"].Value;
            retVal.DisplayName = formatNode.Attributes["displayName"].Value;
            if (formatNode.Attributes["subFolderList"] != null)
            {
                retVal.SubFolderList = formatNode.Attributes["subFolderList"].Value;
            }
            // Throws FormatException for anything other than true or false, ignoring case and
            // surrounding whitespace.
            retVal.IsEnabled = Boolean.Parse(formatNode.Attributes["isEnabled"].Value);
            // An unrecognised value matches no case and leaves RevisionMode at its enum default
            // without any error. WriteXml may write any name of the mode's value.
            switch (formatNode.Attributes["revisionMode"].Value)
            {
                case "Accept": case "accept": case "Accepted": retVal.RevisionMode = HNRevisionModes.Accept; break;
                case "Reject": case "reject": case "Rejected": retVal.RevisionMode = HNRevisionModes.Reject; break;
                case "Show": case "show": case "Detailed": retVal.RevisionMode = HNRevisionModes.Show; break;
            }
            // As with revisionMode, an unknown topic type silently leaves the enum default.
            switch (formatNode.Attributes["topicType"].Value)
            {
                case "Binary": retVal.TopicType = HNTopicTypes.Binary; break;
                case "Native": retVal.TopicType = HNTopicTypes.Native; break;
                case "Hypertext": retVal.TopicType = HNTopicTypes.Hypertext; break;
            }
            retVal.TopicHeadingFormat = formatNode.Attributes["topicHeadingFormat"].Value;
            retVal.Xslt = formatNode.Attributes["xslt"].Value;
            // A non-numeric value makes TryParse set Ticks to 0 rather than throw; a missing
            // attribute still throws because of the Attributes lookup.
            int.TryParse(formatNode.Attributes["ticks"].Value, out retVal.Ticks);
            if (formatNode.Attributes["status"] != null)
            {
                retVal.Status = formatNode.Attributes["status"].Value;
            }
            return retVal;
        }
        #endregion

        #region Debugging
        /// <summary>
        /// Written to and read from XML as the "ticks" attribute but set nowhere else in this
        /// class.
        /// </summary>
        public int Ticks;
        #endregion
    }

}
