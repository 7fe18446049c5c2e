using System;
using System.Collections.Generic;

namespace DalleMex.Publisher.SharePoint.Utilities
{
    /// <summary>The type of a list field, as the Lists web service names it.</summary>
    public enum HnSPFieldType
    {
        Invalid,
        Integer,
        Text,
        Note,
        DateTime,
        Lookup,
        Guid,
        Float
    }

    /// <summary>A field (column) of a list.</summary>
    public class HnSPField
    {
        private string internalName;
        private string title;
        private HnSPFieldType type;
        private bool readOnlyField;
        private bool hidden;
        private bool required;

        internal HnSPField(string internalName, string title, HnSPFieldType type, bool readOnlyField, bool hidden)
        {
            this.internalName = internalName;
            this.title = title;
            this.type = type;
            this.readOnlyField = readOnlyField;
            this.hidden = hidden;
        }

        public string InternalName
        {
            get { return internalName; }
        }

        public string Title
        {
            get { return title; }
        }

        public HnSPFieldType Type
        {
            get { return type; }
        }

        public bool ReadOnlyField
        {
            get { return readOnlyField; }
        }

        public bool Hidden
        {
            get { return hidden; }
            set { hidden = value; }
        }

        public bool Required
        {
            get { return required; }
            set { required = value; }
        }
    }

    /// <summary>
    /// The fields of a list; fields added here are sent to the list by the next item update.
    /// </summary>
    public class HnSPFieldCollection
    {
        private List<HnSPField> fields = new List<HnSPField>();
        private List<HnSPField> newFields = new List<HnSPField>();

        public List<HnSPField> NewFields
        {
            get { return newFields; }
        }

        /// <summary>The field with this internal or display name, or null.</summary>
        public HnSPField GetField(string name)
        {
            return fields.Find(delegate(HnSPField field) { return field.InternalName == name || field.Title == name; });
        }

        public bool ContainsField(string name)
        {
            return GetField(name) != null;
        }

        public HnSPField this[string name]
        {
            get { return GetField(name); }
        }

        public string Add(string name, HnSPFieldType type, bool required)
        {
            HnSPField field = new HnSPField(name, name, type, false, false);
            field.Required = required;
            fields.Add(field);
            newFields.Add(field);
            return name;
        }

        internal void Load(HnSPField field)
        {
            fields.Add(field);
        }
    }

    /// <summary>A list (document library) with its fields.</summary>
    public class HnSPList
    {
        private HnSPFieldCollection fields = new HnSPFieldCollection();

        public HnSPFieldCollection Fields
        {
            get { return fields; }
        }
    }

    /// <summary>The type of a field value given with an upload.</summary>
    public enum HnFieldType
    {
        Invalid,
        Integer,
        Text,
        Note,
        DateTime,
        Counter,
        Choice,
        Lookup,
        Boolean,
        Number,
        Currency,
        URL,
        Computed,
        Threading,
        Guid,
        MultiChoice,
        GridChoice,
        Calculated,
        File,
        Attachments,
        User,
        Recurrence,
        CrossProjectLink,
        ModStat,
        Error,
        AllDayEvent
    }

    /// <summary>A field value given with an upload: its names, type and value.</summary>
    public class HnFieldInformation
    {
        private string internalName;
        private string displayName;
        private HnFieldType type;
        private string value;

        public string InternalName
        {
            get { return internalName; }
            set { internalName = value; }
        }

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        public HnFieldType Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }
}
