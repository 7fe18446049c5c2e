/*
 * Defines an XML-serializable model of a list view. A root object carries list and view settings
 * as attributes, plus collections of fields, groups and rows. Each row holds row values, and each
 * value holds one or more text parts, so one field's value can span several parts. Each typed
 * collection derives from ArrayList and adds only a typed Add and a casting indexer.
 * HnXmlUtil.SerializeObjectModel can turn a filled model into an XmlDocument.
 */
using Microsoft.SharePoint;
using System.Xml.Serialization;
using System.Collections;

namespace DalleMex.Wcms.ListView.Core
{
    /// <summary>
    /// Root element of the serialized view, placed in the HnListViewUtil XML namespace.
    /// </summary>
    [XmlRoot(Namespace="HnListViewUtil", IsNullable=false)]
    public class HnListViewUtil
    {
        #region 'variables'
        /// <summary>
        /// String fields start as empty rather than null, so XmlSerializer writes each attribute,
        /// as an empty value, even when it is unset.
        /// </summary>
        private string viewId = string.Empty;
        private string listId = string.Empty;
        private string displayName = string.Empty;
        private string siteUrl = string.Empty;
        private string absoluteUrl = string.Empty;
        private string rootUrl = string.Empty;
        private string displayFormUrl = string.Empty;
        private string newFormUrl = string.Empty;
        private string editFormUrl = string.Empty;
        /// <summary>
        /// Stays UnspecifiedBaseType until a caller sets it, and is serialized as the enum member
        /// name in the BaseType attribute.
        /// </summary>
        private SPBaseType baseType = SPBaseType.UnspecifiedBaseType;
        private string groupStyle = string.Empty;
        /// <summary>
        /// The paging flag and row limit default to false and 0. They are only carried to the XML,
        /// and Rows is not trimmed to RowLimit here.
        /// </summary>
        private bool itemsPaged = false;
        private int rowLimit = 0;
        /// <summary>
        /// All three collections are created in the constructor, so a new instance never has them
        /// null, but their setters accept null.
        /// </summary>
        private HnLViewFieldCollection fields;
        private HnLViewRowCollection rows;
        private HnLViewGroupCollection groups;
        #endregion

        #region 'attributes'
        //'attributes
        //'Property handling if we want to separate the variable from the actual
        //'property. Otherwise we can just use the attributes list:
        //'* listid, displayname, baseurl, basetype, viewid, viewurl
        [XmlAttribute]
        public string ViewID
        {
            get { return viewId;  }
            set { viewId = value;
            }
        
         }

        [XmlAttribute]
        public string GroupStyle
        {
            get { return groupStyle; }
            set { groupStyle = value; }
        }

        //'ListID
        [XmlAttribute]
        public string ListID
        {
            get { return listId; }
            set { listId = value; }

        }

        //'DisplayName
        [XmlAttribute]
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        //'SiteUrl
        [XmlAttribute]
        public string SiteUrl
        {
            get { return siteUrl; }
            set { siteUrl = value; }

        }

        //'AbsoluteUrl
        [XmlAttribute]
        public string AbsoluteUrl
        {
            get { return absoluteUrl; }
            set { absoluteUrl = value; }
        }

        //'RootUrl
        [XmlAttribute]
        public string RootUrl
        {
            get { return rootUrl; }
            set { rootUrl = value; }
        }

        //'DisplayFormUrl
        [XmlAttribute]
        public string DisplayFormUrl
        {
            get { return displayFormUrl; }
            set { displayFormUrl = value; }

        }

        //'NewFormUrl
        [XmlAttribute]
        public string NewFormUrl
        {
            get { return newFormUrl; }
            set { newFormUrl = value; }

        }

        //'EditFormURL
        [XmlAttribute]
        public string EditFormUrl
        {
            get { return editFormUrl; }
            set { editFormUrl = value; }

        }

        //' attributes used for the baselist type
        [XmlAttribute]
        public SPBaseType BaseType
        {
            get { return baseType; }
            set {baseType = value; }
        }

        [XmlAttribute]
        public int RowLimit
        {
            get { return rowLimit;}
            set { rowLimit = value; }
        }

        [XmlAttribute]
        public bool ItemsPaged
        {
            get { return itemsPaged; }
            set { itemsPaged = value; }
        }

        #endregion


        //' 'ViewFields'
        public HnLViewFieldCollection Fields
        {
            // Fields carries no XmlAttribute, so it is written as a child element holding one
            // entry per field.
            get{ return fields; }
            set{ fields = value;}
        }

        // ' 'ViewRows'

        public HnLViewRowCollection Rows
        {
            get { return rows; }
            set { rows = value; }
        }
        //'groups
        public HnLViewGroupCollection Groups
        {
            get { return groups; }
            set { groups = value; }
        }


        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to rebuild the object when
        /// deserializing.
        /// </summary>
        public HnListViewUtil()
        {  // initialize the fields, rows and groups collections
            fields = new HnLViewFieldCollection();
            rows = new HnLViewRowCollection();
            groups =  new HnLViewGroupCollection();
        }
    }

    #region "Classes/Collections of Classes"
    /// <summary>
    /// Describes one column of the view; each of its properties is serialized as an attribute on
    /// the field's element.
    /// </summary>
    public class HnLViewField
    {
        private bool hidden = false;
        /// <summary>
        /// Left uninitialized, so it defaults to false like Hidden.
        /// </summary>
        private bool linkToItem;

        [XmlAttribute]
        public string Name
        {
            get{return name;}
            set{name = value;}
        }

        [XmlAttribute]
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        [XmlAttribute]
        public string FieldType
        {
            get { return fieldType; }
            set { fieldType = value; }
        }

        [XmlAttribute]
        public bool Hidden
        {
            get { return hidden; }
            set {hidden = value; }
        }

        // we need to associate a flag with a field that links to the url
        [XmlAttribute]
        public bool LinkToItem
        {
            get { return linkToItem; }
            set { linkToItem = value; }
        }
        private string name = string.Empty;
        private string displayName = string.Empty;
        private string fieldType = string.Empty;
    }

    /// <summary>
    /// A typed wrapper over ArrayList, where Add accepts only HnLViewField and the new indexer
    /// casts on read. An element of another type put in through the inherited ArrayList members
    /// makes that indexer throw InvalidCastException.
    /// </summary>
    public class HnLViewFieldCollection : ArrayList
    {
        public int Add(HnLViewField value)
        {
            return base.Add(value);
        }


        public new HnLViewField this[int index]
        {
            get { return (HnLViewField)(base[index]); }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Same typed ArrayList pattern as HnLViewFieldCollection, for group entries.
    /// </summary>
    public class HnLViewGroupCollection : ArrayList
    {
        public int Add(HnLViewGroup value)
        {
            return base.Add(value);
        }


        public new HnLViewGroup this[int index]
        {
            get { return (HnLViewGroup)(base[index]); }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// A group marker whose GroupBy text and BeginGroup flag are both written as attributes.
    /// </summary>
    public class HnLViewGroup
    {
        private string groupBy = "";
        [XmlAttribute]
        public string GroupBy
        {
            get { return groupBy; }
            set { groupBy = value; }
        }

        private bool beginGroup = false;
        [XmlAttribute]
        public bool BeginGroup
        {
            get { return beginGroup; }
            set { beginGroup = value; }
        }
    }

    /// <summary>
    /// Same typed ArrayList pattern, holding HnLViewRow items.
    /// </summary>
    public class HnLViewRowCollection : ArrayList
    {
        public int Add(HnLViewRow value)
        {
            return base.Add(value);
        }


        public new HnLViewRow this[int index]
        {
            get { return (HnLViewRow)(base[index]); }
            set { base[index] = value; }
        }


    }

    /// <summary>
    /// One list item in the view. Its Id, group value and file URL become attributes, and its field
    /// values sit in RowValues.
    /// </summary>
    public class HnLViewRow
    {
        private HnLViewRowValueCollection rowValues;
        public HnLViewRowValueCollection RowValues
        {
            get { return rowValues; }
            set { rowValues = value; }
        }

        /// <summary>
        /// Defaults to -1 until a caller assigns one, so an unassigned row serializes as Id="-1".
        /// </summary>
        private int id = -1;
        [XmlAttribute]
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        private string groupBy = "";
        [XmlAttribute]
        public string GroupBy
        {
            get { return groupBy; }
            set { groupBy = value; }
        }

        private string fileUrl = "";
        [XmlAttribute]
        public string FileUrl
        {
            get { return fileUrl; }
            set { fileUrl = value; }
        }


        /// <summary>
        /// Creates RowValues so that values can be added straight after construction.
        /// </summary>
        public HnLViewRow()
        {  // initialize the component value
            rowValues = new HnLViewRowValueCollection();
        }
    }


    /// <summary>
    /// Same typed ArrayList pattern, holding HnLViewRowValue items.
    /// </summary>
    public class HnLViewRowValueCollection : ArrayList
    {
        public int Add(HnLViewRowValue value)
        {
            return base.Add(value);
        }


        public new HnLViewRowValue this[int index]
        {
            get { return (HnLViewRowValue)(base[index]); }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// A single field's value in a row, keyed by FieldName and split into one or more text parts.
    /// </summary>
    public class HnLViewRowValue
    {
        private string fieldName = "";

        [XmlAttribute]
        public string FieldName
        {
            get { return fieldName; }
            set { fieldName = value; }
        }


        private HnLViewRowValuePartCollection parts;

        public HnLViewRowValuePartCollection Parts
        {
            get { return parts; }
            set { parts = value;}
        }

        /// <summary>
        /// Parameterless constructor used by XmlSerializer; it starts with an empty part list and
        /// an empty FieldName.
        /// </summary>
        public HnLViewRowValue()
        {  // initialize the component value
            parts = new HnLViewRowValuePartCollection();
        }

        public HnLViewRowValue(string fieldName)
        {
            this.fieldName = fieldName;
            parts = new HnLViewRowValuePartCollection();
        }

        /// <summary>
        /// Builds a value with exactly one part. For example, new HnLViewRowValue("Title",
        /// "Budget") yields FieldName "Title" with one part whose Value is "Budget".
        /// </summary>
        public HnLViewRowValue(string fieldName, string singleValue)
        {
            this.fieldName = fieldName;
            parts = new HnLViewRowValuePartCollection();
            parts.Add(new HnLViewRowValuePart(singleValue));
        }
    }

    /// <summary>
    /// Same typed ArrayList pattern, holding HnLViewRowValuePart items.
    /// </summary>
    public class HnLViewRowValuePartCollection : ArrayList
    {
        public int Add(HnLViewRowValuePart value)
        {
            return base.Add(value);
        }


        public new HnLViewRowValuePart this[int index]
        {
            get { return (HnLViewRowValuePart)(base[index]); }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Holds one piece of text of a row value.
    /// </summary>
    public class HnLViewRowValuePart
    {
        private string _value = string.Empty;

        /// <summary>
        /// XmlText writes the value as the element's text content, not as an attribute or child
        /// element.
        /// </summary>
        [XmlText]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }


        public HnLViewRowValuePart()
        {  // initialize the component value

        }

        /// <summary>
        /// A null partValue is stored as null, replacing the empty-string default.
        /// </summary>
        public HnLViewRowValuePart(string partValue)
        {

            _value = partValue;

        }
    }

    #endregion
}
