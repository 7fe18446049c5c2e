/*
 * Collects the attributes and typed metadata of a document-management request and hands them to an
 * HNSoapMessage, either serialized as XML to a stream or submitted through the message itself.
 * Every publication, source, destination and additional property reads and writes the message's
 * own field directly. Metadata is gathered separately in a Hashtable keyed by name and sequence
 * number. The AddMetaData overloads turn each value into a string plus a type tag through its HN
 * wrapper type, and SerializeSoapMessage and Submit copy the gathered metadata onto the message
 * first.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Web;
using System.Web.Services.Protocols;
using System.IO;
using System.Security.Cryptography;

namespace DalleMex.Common
{
    public class HNDmsApi
    {
        HNConfigurationTransmission configuration;
        HNSystemLog systemLog;
        /// <summary>
        /// Holds every attribute value; the properties below keep no copy of their own, so whatever
        /// is set through them is what serialization and Submit see.
        /// </summary>
        HNSoapMessage soapMessage;

        /// <summary>
        /// Metadata waiting to be copied onto the message. Keys are name + "_" + sequence number
        /// starting at 1, so a scalar "Author" lands under "Author_1" and a three-element array
        /// under "Author_1" to "Author_3". The public overloads test for name_1 to decide that a
        /// name has already been added.
        /// </summary>
        Hashtable metaDataList = new Hashtable();

        /// <summary>
        /// The soap action and document management system are passed straight to the message; the
        /// system log gets the default event log name with "DMSAPI" as its second argument.
        /// </summary>
        public HNDmsApi( string soapAction, string documentManagementSystem )
        {
            this.configuration = new HNConfigurationTransmission();
            this.systemLog = new HNSystemLog( HNConfigurationTransmission.DefaultEventLogName, "DMSAPI" );
            this.soapMessage = new HNSoapMessage( soapAction, documentManagementSystem );
        }

        /// <summary>
        /// Prepares an approval request with action "Approve" and an empty document management
        /// system, filling in only the document id, approval date and approver on the message;
        /// every other field is left as the message constructor set it.
        /// </summary>
        public static HNDmsApi CreateApproval( string Doc_ID, DateTime Last_Approval_Date, string Last_Approver )
        {
            HNDmsApi approval = new HNDmsApi( "Approve", "" );
            approval.soapMessage.Doc_ID = Doc_ID;
            approval.soapMessage.Last_Approval_Date = Last_Approval_Date;
            approval.soapMessage.Last_Approver = Last_Approver;
            return approval;
        }

        #region Publication Attributes

        /// <summary>
        /// Each property in these regions is a pass-through to the field of the same name on the
        /// message: getting returns the message's current value and setting replaces it.
        /// </summary>
        public HNString Doc_ID { get { return this.soapMessage.Doc_ID; } set { this.soapMessage.Doc_ID = value; } }
        public HNString Pub_ID { get { return this.soapMessage.Pub_ID; } set { this.soapMessage.Pub_ID = value; } }
        public HNString Folder_ID { get { return this.soapMessage.Folder_ID; } set { this.soapMessage.Folder_ID = value; } }
        public HNString Pub_Category { get { return this.soapMessage.Pub_Category; } set { this.soapMessage.Pub_Category = value; } }
        public HNString Pub_Title { get { return this.soapMessage.Pub_Title; } set { this.soapMessage.Pub_Title = value; } }
        public HNString Document_Title { get { return this.soapMessage.Document_Title; } set { this.soapMessage.Document_Title = value; } }
        public HNString Doc_Type { get { return this.soapMessage.Doc_Type; } set { this.soapMessage.Doc_Type = value; } }
        public HNInt64 Version { get { return this.soapMessage.Version; } set { this.soapMessage.Version = value; } }
        public HNString Folder_Path { get { return this.soapMessage.Folder_Path; } set { this.soapMessage.Folder_Path = value; } }
        public HNString Language { get { return this.soapMessage.Language; } set { this.soapMessage.Language = value; } }
        public HNBoolean Request_Priority { get { return this.soapMessage.Request_Priority; } set { this.soapMessage.Request_Priority = value; } }
        public HNDateTime Request_Publication_Date { get { return this.soapMessage.Request_Publication_Date; } set { this.soapMessage.Request_Publication_Date = value; } }
        public HNDateTime Request_Effective_Date { get { return this.soapMessage.Request_Effective_Date; } set { this.soapMessage.Request_Effective_Date = value; } }
        public HNDateTime Request_Expiration_Date { get { return this.soapMessage.Request_Expiration_Date; } set { this.soapMessage.Request_Expiration_Date = value; } }

        #endregion

        #region Source Attributes

        public HNString Source_Filename { get { return this.soapMessage.Source_Filename; } set { this.soapMessage.Source_Filename = value; } }
        public HNBlob Source { get { return this.soapMessage.Source; } set { this.soapMessage.Source = value; } }
        public HNString Reference_DMS { get { return this.soapMessage.Reference_DMS; } set { this.soapMessage.Reference_DMS = value; } }

        #endregion

        #region Destination Attributes

        public HNString Pub_Database_Prod { get { return this.soapMessage.Pub_Database_Prod; } set { this.soapMessage.Pub_Database_Prod = value; } }
        public HNBoolean Transformed_Format { get { return this.soapMessage.Transformed_Format; } set { this.soapMessage.Transformed_Format = value; } }
        public HNString Transformed_Options { get { return this.soapMessage.Transformed_Options; } set { this.soapMessage.Transformed_Options = value; } }
        public HNString XSLT_Name { get { return this.soapMessage.XSLT_Name; } set { this.soapMessage.XSLT_Name = value; } }
        public HNBoolean Audio_Format { get { return this.soapMessage.Audio_Format; } set { this.soapMessage.Audio_Format = value; } }
        public HNString Audio_Options { get { return this.soapMessage.Audio_Options; } set { this.soapMessage.Audio_Options = value; } }
        public HNBoolean Flash_Format { get { return this.soapMessage.Flash_Format; } set { this.soapMessage.Flash_Format = value; } }
        public HNString Flash_Options { get { return this.soapMessage.Flash_Options; } set { this.soapMessage.Flash_Options = value; } }
        public HNBoolean PDF_Format { get { return this.soapMessage.PDF_Format; } set { this.soapMessage.PDF_Format = value; } }
        public HNBoolean PDFA_Format { get { return this.soapMessage.PDFA_Format; } set { this.soapMessage.PDFA_Format = value; } }
        public HNString PDF_Options { get { return this.soapMessage.PDF_Options; } set { this.soapMessage.PDF_Options = value; } }
        public HNBoolean HTML_Format { get { return this.soapMessage.HTML_Format; } set { this.soapMessage.HTML_Format = value; } }
        public HNString HTML_Options { get { return this.soapMessage.HTML_Options; } set { this.soapMessage.HTML_Options = value; } }
        public HNBoolean Source_Format { get { return this.soapMessage.Source_Format; } set { this.soapMessage.Source_Format = value; } }
        public HNString Source_Options { get { return this.soapMessage.Source_Options; } set { this.soapMessage.Source_Options = value; } }
        public HNString Schema_Name { get { return this.soapMessage.Schema_Name; } set { this.soapMessage.Schema_Name = value; } }
        public HNString Notification_Email_App { get { return this.soapMessage.Notification_Email_App; } set { this.soapMessage.Notification_Email_App = value; } }
        public HNString Notification_Email_Prod { get { return this.soapMessage.Notification_Email_Prod; } set { this.soapMessage.Notification_Email_Prod = value; } }

        #endregion

        #region Additional Attributes

        public HNString Last_Mod_By { get { return this.soapMessage.Last_Mod_By; } set { this.soapMessage.Last_Mod_By = value; } }
        public HNDateTime Last_Mod_Date { get { return this.soapMessage.Last_Mod_Date; } set { this.soapMessage.Last_Mod_Date = value; } }
        public HNString Publication_Readers { get { return this.soapMessage.Publication_Readers; } set { this.soapMessage.Publication_Readers = value; } }

        public HNString Custom1 { get { return this.soapMessage.Custom1; } set { this.soapMessage.Custom1 = value; } }
        public HNString Custom2 { get { return this.soapMessage.Custom2; } set { this.soapMessage.Custom2 = value; } }
        public HNString Custom3 { get { return this.soapMessage.Custom3; } set { this.soapMessage.Custom3 = value; } }
        public HNString Custom4 { get { return this.soapMessage.Custom4; } set { this.soapMessage.Custom4 = value; } }
        public HNString Custom5 { get { return this.soapMessage.Custom5; } set { this.soapMessage.Custom5 = value; } }
        public HNString Custom6 { get { return this.soapMessage.Custom6; } set { this.soapMessage.Custom6 = value; } }
        public HNString Custom7 { get { return this.soapMessage.Custom7; } set { this.soapMessage.Custom7 = value; } }
        public HNDateTime Custom_Date { get { return this.soapMessage.Custom_Date; } set { this.soapMessage.Custom_Date = value; } }

        public HNString Comment { get { return this.soapMessage.Comment; } set { this.soapMessage.Comment = value; } }
        public HNString Search_Data { get { return this.soapMessage.Search_Data; } set { this.soapMessage.Search_Data = value; } }
        public HNString Infomapper_MenuData { get { return this.soapMessage.Infomapper_MenuData; } set { this.soapMessage.Infomapper_MenuData = value; } }

        public HNBlob Additional_File { get { return this.soapMessage.Additional_File; } set { this.soapMessage.Additional_File = value; } }

        #endregion

        /// <summary>
        /// Stores one entry with no duplicate check of its own; Hashtable.Add throws
        /// ArgumentException if the composed key already exists, so the public overloads test for
        /// name_1 before calling this.
        /// </summary>
        private void addMetaData( string MDName, short MDSeqNum, string MDType, string MDValue )
        {
            HNMetaData metaData = new HNMetaData( MDName, MDSeqNum, MDType, MDValue );
            this.metaDataList.Add( MDName + "_" + MDSeqNum.ToString(), metaData );
        }
        /// <summary>
        /// Returns silently when the name already has a first entry, so the first value added under
        /// a name wins and later calls of any type are ignored. The bool is wrapped as HNBoolean
        /// and stored under sequence 1 with the tag "boolean".
        /// </summary>
        public void AddMetaData( string MDName, bool MDValue )
        {
            if ( this.metaDataList.ContainsKey( MDName + "_1" ) )
                return;
            HNBoolean iMDValue = MDValue;
            this.addMetaData( MDName, 1, "boolean", iMDValue.ToString() );
        }
        /// <summary>
        /// Stores one entry per element, numbered from 1 and all tagged "boolean", so {true, false}
        /// becomes Name_1 and Name_2. An empty array adds nothing and leaves the name free for a
        /// later call; a null array throws when its Length is read.
        /// </summary>
        public void AddMetaData( string MDName, bool [ ] MDValue )
        {
            if ( this.metaDataList.ContainsKey( MDName + "_1" ) )
                return;
            short len = Math.Min( (short)MDValue.Length, Int16.MaxValue );
            for ( short sn = 1; sn <= len; sn++ )
            {
                HNBoolean iMDValue = MDValue[ sn - 1 ];
                this.addMetaData( MDName, sn, "boolean", iMDValue.ToString() );
            }
        }
        /// <summary>
        /// Follows the same first-value-wins rule; the value is wrapped as HNInt16 and tagged
        /// "int16".
        /// </summary>
        public void AddMetaData( string MDName, short MDValue )
        {
            if ( this.metaDataList.ContainsKey( MDName + "_1" ) )
                return;
            HNInt16 iMDValue = MDValue;
            this.addMetaData( MDName, 1, "int16", iMDValue.ToString() );
        }
        /// <summary>
        /// Element i of the array becomes sequence i + 1, so the key for MDValue[0] is Name_1.
        /// </summary>
        public void AddMetaData( string MDName, short [ ] MDValue )
        {
            if ( this.metaDataList.ContainsKey( MDName + "_1" ) )
                return;
            short len = Math.Min( (short)MDValue.Length, Int16.MaxValue );
            for ( short sn = 1; sn <= len; sn++ )
            {
                HNInt16 iMDValue = MDValue[ sn - 1 ];
                this.addMetaData( MDName, sn, "int16", iMDValue.ToString() );
            }
        }
        /// <summary>
        /// HNInt32 formats with the invariant culture, so AddMetaData("Pages", 1200) stores "1200"
        /// tagged "int32" under Pages_1, without group separators whatever the thread culture.
        /// </summary>
        public void AddMetaData( string MDName, int MDValue )
        {
            if ( this.metaDataList.ContainsKey( MDName + "_1" ) )
                return;
            HNInt32 iMDValue = MDValue;
            this.addMetaData( MDName, 1, "int32", iMDValue.ToString() );
        }
        /// <summary>
        /// {5, -3} stores "5" as Pages_1 and "-3" as Pages_2, both tagged "int32"; if Pages_1
        /// already exists nothing is added, even when the new array is longer.
        /// </summary>
        public void AddMetaData( string MDName, int [ ] MDValue )
        {
            if ( this.metaDataList.ContainsKey( MDName + "_1" ) )
                return;
            short len = Math.Min( (short)MDValue.Length, Int16.MaxValue );
            for ( short sn = 1; sn <= len; sn++ )
            {
                HNInt32 iMDValue = MDValue[ sn - 1 ];
                this.addMetaData( MDName, sn, "int32", iMDValue.ToString() );
            }
        }
        /// <summary>
        /// The value is wrapped as HNInt64 and tagged "int64"; the object overload routes boxed
        /// long values here.
        /// </summary>
        public void AddMetaData( string MDName, Int64 MDValue )
        {
            if ( this.metaDataList.ContainsKey( MDName + "_1" ) )
                return;
            HNInt64 iMDValue = MDValue;
            this.addMetaData( MDName, 1, "int64", iMDValue.ToString() );
        }
        /// <summary>
        /// Per-element form of the Int64 overload; the whole array is skipped when the name is
        /// already present.
        /// </summary>
        public void AddMetaData( string MDName, Int64 [ ] MDValue )
        {
            if ( this.metaDataList.ContainsKey( MDName + "_1" ) )
                return;
            short len = Math.Min( (short)MDValue.Length, Int16.MaxValue );
            for ( short sn = 1; sn <= len; sn++ )
            {
                HNInt64 iMDValue = MDValue[ sn - 1 ];
                this.addMetaData( MDName, sn, "int64", iMDValue.ToString() );
            }
        }
        /// <summary>
        /// Tagged "double"; the stored text is whatever HNDouble.ToString produces for the value.
        /// </summary>
        public void AddMetaData( string MDName, Double MDValue )
        {
            if ( this.metaDataList.ContainsKey( MDName + "_1" ) )
                return;
            HNDouble iMDValue = MDValue;
            this.addMetaData( MDName, 1, "double", iMDValue.ToString() );
        }
        /// <summary>
        /// Per-element form of the double overload, numbered from 1 and all tagged "double".
        /// </summary>
        public void AddMetaData( string MDName, Double [ ] MDValue )
        {
            if ( this.metaDataList.ContainsKey( MDName + "_1" ) )
                return;
            short len = Math.Min( (short)MDValue.Length, Int16.MaxValue );
            for ( short sn = 1; sn <= len; sn++ )
            {
                HNDouble iMDValue = MDValue[ sn - 1 ];
                this.addMetaData( MDName, sn, "double", iMDValue.ToString() );
            }
        }
        /// <summary>
        /// Tagged "datetime"; the stored text is whatever HNDateTime.ToString produces for the
        /// value.
        /// </summary>
        public void AddMetaData( string MDName, DateTime MDValue )
        {
            if ( this.metaDataList.ContainsKey( MDName + "_1" ) )
                return;
            HNDateTime iMDValue = MDValue;
            this.addMetaData( MDName, 1, "datetime", iMDValue.ToString() );
        }
        /// <summary>
        /// Per-element form of the DateTime overload, numbered from 1 and all tagged "datetime".
        /// </summary>
        public void AddMetaData( string MDName, DateTime [ ] MDValue )
        {
            if ( this.metaDataList.ContainsKey( MDName + "_1" ) )
                return;
            short len = Math.Min( (short)MDValue.Length, Int16.MaxValue );
            for ( short sn = 1; sn <= len; sn++ )
            {
                HNDateTime iMDValue = MDValue[ sn - 1 ];
                this.addMetaData( MDName, sn, "datetime", iMDValue.ToString() );
            }
        }
        /// <summary>
        /// Tagged "string"; the object overload also routes plain string values here.
        /// </summary>
        public void AddMetaData( string MDName, string MDValue )
        {
            if ( this.metaDataList.ContainsKey( MDName + "_1" ) )
                return;
            HNString iMDValue = MDValue;
            this.addMetaData( MDName, 1, "string", iMDValue.ToString() );
        }
        /// <summary>
        /// Per-element form of the string overload; an empty array adds nothing and leaves the name
        /// free.
        /// </summary>
        public void AddMetaData( string MDName, string [ ] MDValue )
        {
            if ( this.metaDataList.ContainsKey( MDName + "_1" ) )
                return;
            short len = Math.Min( (short)MDValue.Length, Int16.MaxValue );
            for ( short sn = 1; sn <= len; sn++ )
            {
                HNString iMDValue = MDValue[ sn - 1 ];
                this.addMetaData( MDName, sn, "string", iMDValue.ToString() );
            }
        }
        
        /// <summary>
        /// Chooses a typed overload by the runtime type of the value, testing arrays first. Only
        /// string, bool, short, int, long, double and DateTime, and arrays of exactly those, are
        /// handled. Any other type, such as float, decimal or object[], adds nothing and reports
        /// nothing. A null value throws from GetType, and the chosen overload applies the
        /// first-value-wins rule.
        /// </summary>
        public void AddMetaData( string MDName, object MDValue )
        {
            Type vType = MDValue.GetType();
            if ( vType.IsArray )
            {
                // The casts select the typed array overloads at compile time, so
                // AddMetaData("Tags", (object)new[] { "a", "b" }) reaches the string-array
                // overload rather than this method again.
                if ( MDValue is string[] )
                    this.AddMetaData( MDName, (string[])MDValue );
                else if ( MDValue is bool[] )
                    this.AddMetaData( MDName, (bool[])MDValue );
                else if ( MDValue is short[] )
                    this.AddMetaData( MDName, (short[])MDValue );
                else if ( MDValue is int[] )
                    this.AddMetaData( MDName, (int[])MDValue );
                else if ( MDValue is long[] )
                    this.AddMetaData( MDName, (long[])MDValue );
                else if ( MDValue is double[] )
                    this.AddMetaData( MDName, (double[])MDValue );
                else if ( MDValue is DateTime[] )
                    this.AddMetaData( MDName, (DateTime[])MDValue );
            }
            else
            {
                // As with arrays, each cast picks a typed overload at compile time, so none of
                // these calls comes back into the object overload.
                if ( MDValue is string )
                    this.AddMetaData( MDName, (string)MDValue );
                else if ( MDValue is bool )
                    this.AddMetaData( MDName, (bool)MDValue );
                else if ( MDValue is short )
                    this.AddMetaData( MDName, (short)MDValue );
                else if ( MDValue is int )
                    this.AddMetaData( MDName, (int)MDValue );
                else if ( MDValue is long )
                    this.AddMetaData( MDName, (long)MDValue );
                else if ( MDValue is double )
                    this.AddMetaData( MDName, (double)MDValue );
                else if ( MDValue is DateTime )
                    this.AddMetaData( MDName, (DateTime)MDValue );
            }
        }
        
        /// <summary>
        /// Converts the text through the string conversion of the wrapper the tag selects, then
        /// stores it under sequence 1. Tags match case-sensitively, and an unrecognised tag such as
        /// "Int32" stores nothing and leaves the name free. With HNInt32, text that does not parse
        /// becomes a null value, so ("Pages", "abc", "int32") stores "&lt;null&gt;" while ("Pages",
        /// "12", "int32") stores "12".
        /// </summary>
        public void AddMetaData( string MDName, string MDValue, string MDType )
        {
            if ( this.metaDataList.ContainsKey( MDName + "_1" ) )
                return;
            switch ( MDType )
            {
                case "boolean": {
                        HNBoolean iMDValue = MDValue;
                        this.addMetaData( MDName, 1, "boolean", iMDValue.ToString() );
                    }
                    break;
                case "int16": {
                        HNInt16 iMDValue = MDValue;
                        this.addMetaData( MDName, 1, "int16", iMDValue.ToString() );
                    }
                    break;
                case "int32": {
                        HNInt32 iMDValue = MDValue;
                        this.addMetaData( MDName, 1, "int32", iMDValue.ToString() );
                    }
                    break;
                case "int64": {
                        HNInt64 iMDValue = MDValue;
                        this.addMetaData( MDName, 1, "int64", iMDValue.ToString() );
                    }
                    break;
                case "double": {
                        HNDouble iMDValue = MDValue;
                        this.addMetaData( MDName, 1, "double", iMDValue.ToString() );
                    }
                    break;
                case "datetime": {
                        HNDateTime iMDValue = MDValue;
                        this.addMetaData( MDName, 1, "datetime", iMDValue.ToString() );
                    }
                    break;
                case "string": {
                        HNString iMDValue = MDValue;
                        this.addMetaData( MDName, 1, "string", iMDValue.ToString() );
                    }
                    break;
                // The tags "name", "reader" and "author" involve no parsing: the text goes through
                // HNString, and only the tag differs from "string".
                case "name": {
                        HNString iMDValue = MDValue;
                        this.addMetaData( MDName, 1, "name", iMDValue.ToString() );
                    }
                    break;
                case "reader": {
                        HNString iMDValue = MDValue;
                        this.addMetaData( MDName, 1, "reader", iMDValue.ToString() );
                    }
                    break;
                case "author": {
                        HNString iMDValue = MDValue;
                        this.addMetaData( MDName, 1, "author", iMDValue.ToString() );
                    }
                    break;
                // The tags "decimal", "currency" and "float" are all parsed as HNDouble, but each
                // keeps its own tag in the stored entry.
                case "decimal": {
                        HNDouble iMDValue = MDValue;
                        this.addMetaData( MDName, 1, "decimal", iMDValue.ToString() );
                    }
                    break;
                case "currency": {
                        HNDouble iMDValue = MDValue;
                        this.addMetaData( MDName, 1, "currency", iMDValue.ToString() );
                    }
                    break;
                case "float": {
                        HNDouble iMDValue = MDValue;
                        this.addMetaData( MDName, 1, "float", iMDValue.ToString() );
                    }
                    break;
            }
        }
        /// <summary>
        /// Array form of the tagged overload: each element is converted with the wrapper the tag
        /// selects and numbered from 1, so tag "int32" with {"7", "x"} stores "7" as Name_1 and
        /// "&lt;null&gt;" as Name_2. An unknown tag or an empty array stores nothing. The length is
        /// read before the tag is checked, so a null array throws even when the tag is unknown.
        /// </summary>
        public void AddMetaData( string MDName, string [ ] MDValue, string Type )
        {
            if ( this.metaDataList.ContainsKey( MDName + "_1" ) )
                return;
            short len = Math.Min( (short)MDValue.Length, Int16.MaxValue );
            switch ( Type )
            {
                case "boolean": {
                        for ( short sn = 1; sn <= len; sn++ )
                        {
                            HNBoolean iMDValue = MDValue[ sn - 1 ];
                            this.addMetaData( MDName, sn, "boolean", iMDValue.ToString() );
                        }
                    }
                    break;
                case "int16": {
                        for ( short sn = 1; sn <= len; sn++ )
                        {
                            HNInt16 iMDValue = MDValue[ sn - 1 ];
                            this.addMetaData( MDName, sn, "int16", iMDValue.ToString() );
                        }
                    }
                    break;
                case "int32": {
                        for ( short sn = 1; sn <= len; sn++ )
                        {
                            HNInt32 iMDValue = MDValue[ sn - 1 ];
                            this.addMetaData( MDName, sn, "int32", iMDValue.ToString() );
                        }
                    }
                    break;
                case "int64": {
                        for ( short sn = 1; sn <= len; sn++ )
                        {
                            HNInt64 iMDValue = MDValue[ sn - 1 ];
                            this.addMetaData( MDName, sn, "int64", iMDValue.ToString() );
                        }
                    }
                    break;
                case "double": {
                        for ( short sn = 1; sn <= len; sn++ )
                        {
                            HNDouble iMDValue = MDValue[ sn - 1 ];
                            this.addMetaData( MDName, sn, "double", iMDValue.ToString() );
                        }
                    }
                    break;
                case "datetime": {
                        for ( short sn = 1; sn <= len; sn++ )
                        {
                            HNDateTime iMDValue = MDValue[ sn - 1 ];
                            this.addMetaData( MDName, sn, "datetime", iMDValue.ToString() );
                        }
                    }
                    break;
                case "string": {
                        for ( short sn = 1; sn <= len; sn++ )
                        {
                            HNString iMDValue = MDValue[ sn - 1 ];
                            this.addMetaData( MDName, sn, "string", iMDValue.ToString() );
                        }
                    }
                    break;
                case "name": {
                        for ( short sn = 1; sn <= len; sn++ )
                        {
                            HNString iMDValue = MDValue[ sn - 1 ];
                            this.addMetaData( MDName, sn, "name", iMDValue.ToString() );
                        }
                    }
                    break;
                case "reader": {
                        for ( short sn = 1; sn <= len; sn++ )
                        {
                            HNString iMDValue = MDValue[ sn - 1 ];
                            this.addMetaData( MDName, sn, "reader", iMDValue.ToString() );
                        }
                    }
                    break;
                case "author": {
                        for ( short sn = 1; sn <= len; sn++ )
                        {
                            HNString iMDValue = MDValue[ sn - 1 ];
                            this.addMetaData( MDName, sn, "author", iMDValue.ToString() );
                        }
                    }
                    break;
                case "decimal": {
                        for ( short sn = 1; sn <= len; sn++ )
                        {
                            HNDouble iMDValue = MDValue[ sn - 1 ];
                            this.addMetaData( MDName, sn, "decimal", iMDValue.ToString() );
                        }
                    }
                    break;
                case "currency": {
                        for ( short sn = 1; sn <= len; sn++ )
                        {
                            HNDouble iMDValue = MDValue[ sn - 1 ];
                            this.addMetaData( MDName, sn, "currency", iMDValue.ToString() );
                        }
                    }
                    break;
                case "float": {
                        for ( short sn = 1; sn <= len; sn++ )
                        {
                            HNDouble iMDValue = MDValue[ sn - 1 ];
                            this.addMetaData( MDName, sn, "float", iMDValue.ToString() );
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes the message as XML to the caller's stream and leaves the stream open. The
        /// gathered metadata is first copied into a fresh array on the message in the Hashtable's
        /// enumeration order, which need not follow sequence numbers or insertion order. Metadata
        /// added after this call reaches the message only when this method or Submit runs again.
        /// </summary>
        public void SerializeSoapMessage( System.IO.Stream stream )
        {
            try
            {
                // Any exception while copying is swallowed, and serialization goes ahead with
                // whatever array the message then holds.
                this.soapMessage.MetaDataList = new HNMetaData[ this.metaDataList.Count ];
                this.metaDataList.Values.CopyTo( this.soapMessage.MetaDataList, 0 );
            } catch { }
            // Replaces the namespace declarations held on the message on each call, mapping the
            // prefix "hn" to the namespace URI before serializing.
            soapMessage.xmlns = new XmlSerializerNamespaces();
            soapMessage.xmlns.Add( "hn", "http://www.lorriria.example/dallemex" );
            XmlSerializer serializer = new XmlSerializer( typeof( HNSoapMessage ) );
            serializer.Serialize( stream, soapMessage );
        }

        /// <summary>
        /// Takes the same metadata snapshot as SerializeSoapMessage, swallowing copy failures in
        /// the same way, then leaves the sending to the message's own Submit.
        /// </summary>
        public void Submit()
        {
            try
            {
                this.soapMessage.MetaDataList = new HNMetaData[ this.metaDataList.Count ];
                this.metaDataList.Values.CopyTo( this.soapMessage.MetaDataList, 0 );
            } catch { }
            this.soapMessage.Submit();
        }
    }
}
