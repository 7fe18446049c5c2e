// Plain stand-in for the SharePoint object model (see SPSite.cs): the fields (columns) of a list.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
    public enum SPFieldType
    {
        Invalid, Integer, Text, Note, DateTime, Counter, Choice, Lookup, Boolean, Number, Currency, URL, Computed,
        Guid, MultiChoice, GridChoice, Calculated, File, Attachments, User, CrossProjectLink
    }

    public class SPField
    {
        internal SPField(SPFieldCollection fields, string internalName, string title, SPFieldType type, string typeName)
        {
            ParentList = fields == null ? null : fields.list;
            InternalName = internalName;
            Title = title;
            Type = type;
            TypeAsString = typeName ?? type.ToString();
            Id = System.Guid.NewGuid();
        }

        public Guid Id { get; private set; }
        public string InternalName { get; private set; }
        public string Title { get; private set; }
        public SPFieldType Type { get; private set; }
        public string TypeAsString { get; private set; }
        public bool Hidden { get; set; }
        public SPList ParentList { get; internal set; }

        /// <summary>The control that shows or edits the field on a form; a field type that has one overrides this.</summary>
        public virtual BaseFieldControl FieldRenderingControl { get { return null; } }
    }

    public class SPFieldText : SPField
    {
        public SPFieldText(SPFieldCollection fields, string fieldName) : base(fields, fieldName, fieldName, SPFieldType.Text, null) { }

        public SPFieldText(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, SPFieldCollection.InternalNameOf(displayName), displayName, SPFieldType.Text, typeName) { }
    }

    public class SPFieldUser : SPField
    {
        internal SPFieldUser(SPFieldCollection fields, string internalName, string title) : base(fields, internalName, title, SPFieldType.User, null) { }
    }

    public class SPFieldLookup : SPField
    {
        internal SPFieldLookup(SPFieldCollection fields, string internalName, string title) : base(fields, internalName, title, SPFieldType.Lookup, null) { }

        /// <summary>The id of the list the values are looked up in, as "{guid}".</summary>
        public string LookupList { get; set; }
    }

    public partial class SPFieldCollection : IEnumerable
    {
        internal readonly SPList list;
        private readonly List<SPField> fields = new List<SPField>();

        /// <summary>A new list has the fields every list has, and a document library the file name too.</summary>
        internal SPFieldCollection(SPList list)
        {
            this.list = list;
            fields.Add(new SPField(this, "ID", "ID", SPFieldType.Counter, null));
            fields.Add(new SPField(this, "Title", "Title", SPFieldType.Text, null));
            fields.Add(new SPField(this, "Modified", "Modified", SPFieldType.DateTime, null));
            fields.Add(new SPFieldUser(this, "Editor", "Modified By"));
            if (list.BaseType == SPBaseType.DocumentLibrary) fields.Add(new SPField(this, "FileLeafRef", "Name", SPFieldType.File, null));
        }

        internal static string InternalNameOf(string displayName)
        {
            return displayName.Replace(" ", "_x0020_");
        }

        public int Count { get { return fields.Count; } }

        public SPField this[string strDisplayName]
        {
            get
            {
                SPField field = fields.Find(f => f.Title == strDisplayName);
                if (field == null) throw new ArgumentException("Value does not fall within the expected range: no field " + strDisplayName);
                return field;
            }
        }

        public SPField GetFieldByInternalName(string strName)
        {
            SPField field = fields.Find(f => f.InternalName == strName);
            if (field == null) throw new ArgumentException("Value does not fall within the expected range: no field " + strName);
            return field;
        }

        /// <summary>A field by display name or internal name, as an item's indexer takes it.</summary>
        internal SPField Find(string name)
        {
            return fields.Find(f => f.Title == name) ?? GetFieldByInternalName(name);
        }

        internal SPField Find(Guid id)
        {
            SPField field = fields.Find(f => f.Id == id);
            if (field == null) throw new ArgumentException("Value does not fall within the expected range: no field " + id);
            return field;
        }

        public IEnumerator GetEnumerator() { return fields.GetEnumerator(); }

        /// <summary>host: adds a field of a built-in type and returns its internal name.</summary>
        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            string name = InternalNameOf(strDisplayName);
            fields.Add(type == SPFieldType.User ? new SPFieldUser(this, name, strDisplayName)
                : type == SPFieldType.Lookup ? new SPFieldLookup(this, name, strDisplayName)
                : new SPField(this, name, strDisplayName, type, null));
            return name;
        }

        /// <summary>host: adds a field made by its field type class (a custom field type).</summary>
        public string Add(SPField field)
        {
            field.ParentList = list;
            fields.Add(field);
            return field.InternalName;
        }
    }
}
