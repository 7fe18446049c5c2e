/*
 * Reads an XML field-mapping configuration file and turns one ContentClass element into a set of
 * DMS field names for the publishing fields. It can also tell whether a given list is enabled.
 * ParseFromFile opens the file and selects a ContentClass element, trying name plus path, then
 * name alone, then the "*" default. It passes that element to the private constructor, which
 * copies each child's DmsFieldname attribute into an HNFields instance, and then sets
 * PublishDrafts from the element's own attribute. IsListEnabled reads the separate
 * /Configuration/Lists section of the same kind of file. Both static methods catch every
 * exception, report it through the optional system log and return a fallback value instead of
 * throwing.
 */
namespace DalleMex.SharePoint.Publishing.Fsm
{
    #region Imports
    using System;
    using System.IO;
    using System.Xml;

    using DalleMex.Common;
    #endregion

    /// <summary>
    /// Mapping for one content class. The constructor is private, so instances come from
    /// ParseFromFile, which also sets PublishDrafts after construction.
    /// </summary>
    public class HnContentClassMapping
    {
        #region Members
        /// <summary>
        /// Holds one DMS field name per publishing field. A field whose element is missing or
        /// unreadable keeps its initial empty string.
        /// </summary>
        public HNFields Fields = new HNFields();
        /// <summary>
        /// Stays false unless the selected ContentClass element carries a PublishDrafts attribute
        /// that Boolean.Parse accepts.
        /// </summary>
        public bool PublishDrafts = false;
        /// <summary>
        /// Nothing in this file assigns DocIdField or PubIdField, so they keep these initial values
        /// unless other code changes them.
        /// </summary>
        public string DocIdField = "_HNDocId";
        public string PubIdField = "_HNPubId";
        #endregion

        #region Constructor
        /// <summary>
        ///   private constructur - only used by parsing class method
        /// </summary>
        /// <param name="contentClassTag"> </param>
        private HnContentClassMapping(XmlNode contentClassTag)
        {
            // One node variable is reused by every block below. The assignments in the catch
            // blocks only reset it and have no other effect.
            System.Xml.XmlNode wrkTag;
            // Each element is read in its own try block, so a failure in one block leaves only
            // that field at its default and the remaining elements are still read. For example, a
            // Doc_Type element without a DmsFieldname attribute makes .Value throw on a null
            // attribute, and Doc_Type_DmsFieldname stays "". If contentClassTag itself were null,
            // every block would throw and the whole mapping would stay at its defaults.
            try
            {
                // A relative name selects a direct child element only. If the name appears more
                // than once, the first one in document order is used.
                wrkTag = contentClassTag.SelectSingleNode("Doc_Type");
                if (wrkTag != null)
                    this.Fields.Doc_Type_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Maintain_External_Publication");
                if (wrkTag != null)
                {
                    // The ExtPubManagement object is created before DmsFieldname is read. If that
                    // attribute is missing, the exception leaves a non-null object with empty
                    // values, and its Default and action children are never read.
                    this.Fields.MaintainExternalPublication = new HNFields.ExtPubManagement();
                    this.Fields.MaintainExternalPublication.DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
                    
                    //Check for default attribute and value for all existing ExtMgmt values
                    if (wrkTag.Attributes["Default"] != null)
                        this.Fields.MaintainExternalPublication.DefaultValue = wrkTag.Attributes["Default"].Value;

                    // HasChildNodes is also true for text or comment children. In that case each
                    // lookup below simply finds nothing.
                    if (wrkTag.HasChildNodes)
                    {
                        // The four action lookups run in a fixed order: Nothing, Delete, Publish,
                        // MetaOnly. Each found element must have a lower-case "value" attribute.
                        // If one lacks it, the exception ends this try block and the later actions
                        // keep their empty defaults.
                        System.Xml.XmlNode actionTag = wrkTag.SelectSingleNode("child::Nothing");
                        if (actionTag != null)
                            this.Fields.MaintainExternalPublication.NothingValue = actionTag.Attributes["value"].Value;
                        
                        actionTag = wrkTag.SelectSingleNode("child::Delete");
                        if (actionTag != null)
                            this.Fields.MaintainExternalPublication.DeleteValue = actionTag.Attributes["value"].Value;
                        
                        actionTag = wrkTag.SelectSingleNode("child::Publish");
                        if (actionTag != null)
                            this.Fields.MaintainExternalPublication.PublishValue = actionTag.Attributes["value"].Value;
                        
                        actionTag = wrkTag.SelectSingleNode("child::MetaOnly");
                        if (actionTag != null)
                            this.Fields.MaintainExternalPublication.MetaOnlyValue = actionTag.Attributes["value"].Value;
                    }
                }
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                // This block and each later one use the same pattern: the element name selects a
                // child, and its DmsFieldname attribute fills the matching field in HNFields.
                wrkTag = contentClassTag.SelectSingleNode("Pub_Category");
                if (wrkTag != null)
                    this.Fields.Pub_Category_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Pub_Title");
                if (wrkTag != null)
                    this.Fields.Pub_Title_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Document_Title");
                if (wrkTag != null)
                    this.Fields.Document_Title_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Language");
                if (wrkTag != null)
                    this.Fields.Language_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Request_Priority");
                if (wrkTag != null)
                    this.Fields.Request_Priority_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Request_Publication_Date");
                if (wrkTag != null)
                    this.Fields.Request_Publication_Date_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Request_Effective_Date");
                if (wrkTag != null)
                    this.Fields.Request_Effective_Date_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }

            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Request_Expiration_Date");
                if (wrkTag != null)
                    this.Fields.Request_Expiration_Date_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Pub_Database_Prod");
                if (wrkTag != null)
                    this.Fields.Pub_Database_Prod_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Transformed_Format");
                if (wrkTag != null)
                    this.Fields.Transformed_Format_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Transformed_Options");
                if (wrkTag != null)
                    this.Fields.Transformed_Options_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("XSLT_Name");
                if (wrkTag != null)
                    this.Fields.XSLT_Name_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                // Audio_Format and Audio_Options are read here like the other fields, but ToString
                // does not list them.
                wrkTag = contentClassTag.SelectSingleNode("Audio_Format");
                if (wrkTag != null)
                    this.Fields.Audio_Format_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Audio_Options");
                if (wrkTag != null)
                    this.Fields.Audio_Options_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Flash_Format");
                if (wrkTag != null)
                    this.Fields.Flash_Format_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Flash_Options");
                if (wrkTag != null)
                    this.Fields.Flash_Options_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("PDF_Format");
                if (wrkTag != null)
                    this.Fields.PDF_Format_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("PDFA_Format");
                if (wrkTag != null)
                    this.Fields.PDFA_Format_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("PDF_Options");
                if (wrkTag != null)
                    this.Fields.PDF_Options_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("HTML_Format");
                if (wrkTag != null)
                    this.Fields.HTML_Format_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("HTML_Options");
                if (wrkTag != null)
                    this.Fields.HTML_Options_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Source_Format");
                if (wrkTag != null)
                    this.Fields.Source_Format_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Source_Options");
                if (wrkTag != null)
                    this.Fields.Source_Options_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Schema_Name");
                if (wrkTag != null)
                    this.Fields.Schema_Name_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Notification_Email_App");
                if (wrkTag != null)
                    this.Fields.Notification_Email_App_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Notification_Email_Prod");
                if (wrkTag != null)
                    this.Fields.Notification_Email_Prod_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Publication_Readers");
                if (wrkTag != null)
                    this.Fields.Publication_Readers_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                // Custom1 to Custom7 and Custom_Date are read independently, so any subset of them
                // may be configured.
                wrkTag = contentClassTag.SelectSingleNode("Custom1");
                if (wrkTag != null)
                    this.Fields.Custom1_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Custom2");
                if (wrkTag != null)
                    this.Fields.Custom2_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Custom3");
                if (wrkTag != null)
                    this.Fields.Custom3_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Custom4");
                if (wrkTag != null)
                    this.Fields.Custom4_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Custom5");
                if (wrkTag != null)
                    this.Fields.Custom5_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Custom6");
                if (wrkTag != null)
                    this.Fields.Custom6_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Custom7");
                if (wrkTag != null)
                    this.Fields.Custom7_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Custom_Date");
                if (wrkTag != null)
                    this.Fields.Custom_Date_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Comment");
                if (wrkTag != null)
                    this.Fields.Comment_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                wrkTag = contentClassTag.SelectSingleNode("Search_Data");
                if (wrkTag != null)
                    this.Fields.Search_Data_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
            try
            {
                // Taxonomy_Data is the last element read. Elements with names not listed in this
                // constructor are ignored.
                wrkTag = contentClassTag.SelectSingleNode("Taxonomy_Data");
                if (wrkTag != null)
                    this.Fields.Taxonomy_Data_DmsFieldname = wrkTag.Attributes["DmsFieldname"].Value;
            }
            catch
            {
                wrkTag = null;
            }
        }
        #endregion

        #region To string
        /// <summary>
        /// Builds a multi-line diagnostic text with one "Name = 'value'" line per field. An
        /// unmapped field appears as ''. The order follows the constructor, except that the Audio
        /// fields are not included.
        /// </summary>
        public override String ToString()
        {
            string theretValue = "Field mapping:";
            theretValue += System.Environment.NewLine + " Doc_Type = '" + this.Fields.Doc_Type_DmsFieldname + "'";
            // MaintainExternalPublication is null when its element was absent, so the null check
            // prints '' in that case instead of dereferencing it.
            theretValue += System.Environment.NewLine + " Maintain_External_Publication = '"  + (this.Fields.MaintainExternalPublication != null ? this.Fields.MaintainExternalPublication.DmsFieldname : "") + "'";
            theretValue += System.Environment.NewLine + " Pub_Category = '" + this.Fields.Pub_Category_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Pub_Title = '" + this.Fields.Pub_Title_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Document_Title = '" + this.Fields.Document_Title_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Language = '" + this.Fields.Language_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Request_Priority = '" + this.Fields.Request_Priority_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Request_Publication_Date = '" + this.Fields.Request_Publication_Date_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Request_Effective_Date = '" + this.Fields.Request_Effective_Date_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Request_Expiration_Date = '" + this.Fields.Request_Expiration_Date_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Pub_Database_Prod = '" + this.Fields.Pub_Database_Prod_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Transformed_Format = '" + this.Fields.Transformed_Format_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Transformed_Options = '" + this.Fields.Transformed_Options_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " XSLT_Name = '" + this.Fields.XSLT_Name_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Flash_Format = '" + this.Fields.Flash_Format_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Flash_Options = '" + this.Fields.Flash_Options_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " PDF_Format = '" + this.Fields.PDF_Format_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " PDFA_Format = '" + this.Fields.PDFA_Format_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " PDF_Options = '" + this.Fields.PDF_Options_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " HTML_Format = '" + this.Fields.HTML_Format_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " HTML_Options = '" + this.Fields.HTML_Options_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Source_Format = '" + this.Fields.Source_Format_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Source_Options = '" + this.Fields.Source_Options_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Schema_Name = '" + this.Fields.Schema_Name_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Notification_Email_App = '" + this.Fields.Notification_Email_App_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Notification_Email_Prod = '" + this.Fields.Notification_Email_Prod_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Publication_Readers = '" + this.Fields.Publication_Readers_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Custom1 = '" + this.Fields.Custom1_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Custom2 = '" + this.Fields.Custom2_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Custom3 = '" + this.Fields.Custom3_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Custom4 = '" + this.Fields.Custom4_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Custom5 = '" + this.Fields.Custom5_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Custom6 = '" + this.Fields.Custom6_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Custom7 = '" + this.Fields.Custom7_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Custom_Date = '" + this.Fields.Custom_Date_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Comment = '" + this.Fields.Comment_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Search_Data = '" + this.Fields.Search_Data_DmsFieldname + "'";
            theretValue += System.Environment.NewLine + " Taxonomy_Data = '" + this.Fields.Taxonomy_Data_DmsFieldname + "'";
            return theretValue;
        }
        #endregion

        #region Static class methods
        /// <summary>
        ///   Is SP14 list is enabled for Fsm features
        /// </summary>
        /// <param name="listDefinitionId"> </param>
        /// <param name="listName"> </param>
        /// <param name="dmsFieldMappingFile"> </param>
        /// <param name="systemLog"> </param>
        /// <returns> </returns>
        public static bool IsListEnabled(string listDefinitionId, string listName, string dmsFieldMappingFile, HNSystemLog systemLog)
        {
            // The result falls back to false, or to DefaultEnabled once that has been parsed. That
            // value is returned when no List entry matches or when parsing fails partway.
            bool retValue = false;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // The using block closes the stream as soon as the document has loaded. A missing
                // or locked file throws here and is handled by the catch below.
                using (var fs = new FileStream(dmsFieldMappingFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    xmlDoc.Load(fs);
                }
                // With no Lists element at all, every list counts as enabled. This is the only
                // path that returns true without reading any attribute.
                XmlNode listTag = xmlDoc.SelectSingleNode("/Configuration/Lists");
                if (listTag == null || listTag.ChildNodes == null)
                    return true;

                // Boolean.Parse accepts "true" or "false" in any letter case, with surrounding
                // whitespace. Any other text throws a FormatException, which makes the method log
                // a warning and return false.
                if (listTag.Attributes != null && listTag.Attributes["DefaultEnabled"] != null)
                    retValue = Boolean.Parse(listTag.Attributes["DefaultEnabled"].Value);

                // List entries are checked in document order, and the first matching entry decides
                // the result.
                XmlNodeList theXMLFieldNodes = listTag.SelectNodes("List");
                for (int i = 0, len = theXMLFieldNodes.Count; i < len; i++)
                {
                    if (theXMLFieldNodes[i].Attributes != null)
                    {
                        string defId = theXMLFieldNodes[i].Attributes["DefinitionId"] != null ? theXMLFieldNodes[i].Attributes["DefinitionId"].Value : null;

                        // The comparison ignores case under the current culture. string.Equals
                        // returns true when both sides are null, so a null listDefinitionId
                        // matches an entry that has no DefinitionId attribute.
                        bool mdef = string.Equals(defId, listDefinitionId, StringComparison.CurrentCultureIgnoreCase);

                        string name = theXMLFieldNodes[i].Attributes["Name"] != null ? theXMLFieldNodes[i].Attributes["Name"].Value : null;
                        bool mname = string.Equals(name, listName, StringComparison.CurrentCultureIgnoreCase);

                        // An entry matches when both attributes match, when the DefinitionId
                        // matches and Name is absent or empty, or when the Name matches and
                        // DefinitionId is absent or empty. Example: entry DefinitionId="101" with
                        // no Name, called with ("101", "Docs"), gives mdef true and name null, so
                        // it matches. An entry with DefinitionId="101" and Name="Other" does not
                        // match.
                        if ((mdef && mname) || (mdef && string.IsNullOrEmpty(name)) || (mname && string.IsNullOrEmpty(defId)))
                        {
                            // A matching entry without an Enabled attribute inherits the
                            // DefaultEnabled value, or false if DefaultEnabled was absent.
                            bool enabled = retValue;
                            if (theXMLFieldNodes[i].Attributes["Enabled"] != null)
                                enabled = Boolean.Parse(theXMLFieldNodes[i].Attributes["Enabled"].Value);

                            return enabled;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged as a warning, and the method still returns whatever
                // retValue held when the exception occurred.
                if (systemLog != null)
                    systemLog.CreateWarning(String.Format("Failed to check list enablement [{0}]", ex.Message));
            }
            // Reached when no entry matched. The result is DefaultEnabled, or false when that
            // attribute is missing.
            return retValue;
        }

        /// <summary>
        ///   Parses the HN-CMS DMS field mapping for FSM from an XML file
        /// </summary>
        /// <param name="contentClassName"> Content class to parse </param>
        /// <param name="location"> Content class location to parse </param>
        /// <param name="dmsFieldMappingFile"> XML File containing the field mapping </param>
        /// <param name="useDefaultClassTag"> Whether to use a missing contentclass field to point to a default content class </param>
        /// <param name="systemLog"> The system log object </param>
        /// <returns> the content class mapping for the given content class or null if not found </returns>
        public static HnContentClassMapping ParseFromFile(string contentClassName, string location, string dmsFieldMappingFile, bool useDefaultClassTag, HNSystemLog systemLog)
        {
            // Stays null when no ContentClass element is selected or when loading the file fails
            // before construction.
            var retValue = default(HnContentClassMapping);

            // Declared outside the try so that the finally block can close the stream on every
            // path.
            FileStream fs = null;

            try
            {
                fs = new FileStream(dmsFieldMappingFile, FileMode.Open, FileAccess.Read, FileShare.Read);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(fs);

                XmlNode contentClassTag = null;
                // The most specific lookup runs first and needs both values to differ from "".
                // Example: name "Report" with location "/a" first looks for Name="Report" and
                // Path="/a". If that fails, the next query finds an element with Name="Report"
                // whatever its Path. A null name is not equal to "", so the queries still run, and
                // ToXPathLiteral turns null into an empty literal.
                if (contentClassName != "" && location != "")
                    contentClassTag = xmlDoc.SelectSingleNode("/Configuration/ContentClass[@Name=" + ToXPathLiteral(contentClassName) + " and @Path=" + ToXPathLiteral(location) + "]");

                // The name-only lookup runs whenever the first lookup found nothing, including
                // when location was "".
                if (contentClassTag == null && contentClassName != "")
                    contentClassTag = xmlDoc.SelectSingleNode("/Configuration/ContentClass[@Name=" + ToXPathLiteral(contentClassName) + "]");

                // The "*" default class is used only when the caller asks for it and neither named
                // lookup found an element.
                if (contentClassTag == null)
                    if (useDefaultClassTag)
                        contentClassTag = xmlDoc.SelectSingleNode("/Configuration/ContentClass[@Name=\"*\"]");

                if (contentClassTag != null)
                {
                    // Every mapping field is filled by the constructor before PublishDrafts is
                    // looked at.
                    retValue = new HnContentClassMapping(contentClassTag);

                    // GetNamedItem returns null when the attribute is absent, and PublishDrafts
                    // then keeps its false default.
                    XmlNode publishDraftTag = contentClassTag.Attributes.GetNamedItem("PublishDrafts");

                    // If Boolean.Parse throws here, retValue is already assigned. The error is
                    // logged and the mapping is still returned, with PublishDrafts false.
                    if (publishDraftTag != null)
                        retValue.PublishDrafts = Boolean.Parse(publishDraftTag.Value);
                }
            }
            catch (Exception ex)
            {
                // A missing file, malformed XML or an XPath failure ends up here and is logged as
                // an error. The method then returns null, unless the mapping was built before the
                // failure.
                if (systemLog != null)
                    systemLog.CreateError("Unexpected error while accessing the fieldmapping file '" + dmsFieldMappingFile + "':" + System.Environment.NewLine + ex.Message);
            }
            finally
            {
                // The stream is closed whether parsing succeeded, failed or returned early.
                if (fs != null)
                    fs.Close();
            }

            return retValue;
        }

        /// <summary>
        ///   Builds a quoted XPath string literal for the given value
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            // XPath 1.0 literals have no escape character, so the delimiter is chosen to avoid the
            // quotes inside the value. Values without a double quote, and null, which gives "",
            // are wrapped in double quotes.
            if (value == null || !value.Contains("\""))
                return "\"" + value + "\"";
            // A value that contains double quotes but no apostrophes is wrapped in single quotes.
            if (!value.Contains("'"))
                return "'" + value + "'";
            // A value containing both kinds of quote is split at each double quote and rebuilt
            // with concat. Example: a"b'c becomes concat("a", '"', "b'c").
            return "concat(\"" + value.Replace("\"", "\", '\"', \"") + "\")";
        }
        #endregion

        /// <summary>
        /// Plain container filled only by the HnContentClassMapping constructor. Each string holds
        /// the name of the DMS field that supplies one publishing field.
        /// </summary>
        public class HNFields
        {
            // HN default FSM field data member names
            // --> set to empty string if not used
            public string Doc_Type_DmsFieldname = "";
            /// <summary>
            /// Stays null unless a Maintain_External_Publication element exists. ToString checks
            /// for null before reading it.
            /// </summary>
            public ExtPubManagement MaintainExternalPublication;
            public string Pub_Category_DmsFieldname = "";
            public string Pub_Title_DmsFieldname = "";
            public string Document_Title_DmsFieldname = "";
            public string Language_DmsFieldname = "";
            public string Request_Priority_DmsFieldname = "";
            public string Request_Publication_Date_DmsFieldname = "";
            public string Request_Effective_Date_DmsFieldname = "";
            public string Request_Expiration_Date_DmsFieldname = "";
            public string Pub_Database_Prod_DmsFieldname = "";
            public string Transformed_Format_DmsFieldname = "";
            public string Transformed_Options_DmsFieldname = "";
            public string XSLT_Name_DmsFieldname = "";
            public string Audio_Format_DmsFieldname = "";
            public string Audio_Options_DmsFieldname = "";
            public string Flash_Format_DmsFieldname = "";
            public string Flash_Options_DmsFieldname = "";
            public string PDF_Format_DmsFieldname = "";
            public string PDFA_Format_DmsFieldname = "";
            public string PDF_Options_DmsFieldname = "";
            public string HTML_Format_DmsFieldname = "";
            public string HTML_Options_DmsFieldname = "";
            public string Source_Format_DmsFieldname = "";
            public string Source_Options_DmsFieldname = "";
            public string Schema_Name_DmsFieldname = "";
            public string Notification_Email_App_DmsFieldname = "";
            public string Notification_Email_Prod_DmsFieldname = "";
            public string Publication_Readers_DmsFieldname = "";
            public string Custom1_DmsFieldname = "";
            public string Custom2_DmsFieldname = "";
            public string Custom3_DmsFieldname = "";
            public string Custom4_DmsFieldname = "";
            public string Custom5_DmsFieldname = "";
            public string Custom6_DmsFieldname = "";
            public string Custom7_DmsFieldname = "";
            public string Custom_Date_DmsFieldname = "";
            public string Comment_DmsFieldname = "";
            public string Search_Data_DmsFieldname = "";
            public string Taxonomy_Data_DmsFieldname = "";

            /// <summary>
            /// Holds the DMS field name for external publication management and the configured
            /// strings found under its Default attribute and its Nothing, Delete, Publish and
            /// MetaOnly child elements.
            /// </summary>
            public class ExtPubManagement
            {
                public ExtPubManagement() { }

                /// <summary>
                /// Each value starts as "" and is overwritten only when the matching attribute or
                /// child element is present.
                /// </summary>
                public string DmsFieldname = "";
                public string DefaultValue = "";
                public string PublishValue = "";
                public string NothingValue = "";
                public string DeleteValue = "";
                public string MetaOnlyValue = "";
            }
        }
    }
}
