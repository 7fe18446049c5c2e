// Plain stand-in for the SharePoint object model (see SPSite.cs): lists, list items, views and queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security;
using System.Text;
using System.Xml;

namespace Microsoft.SharePoint
{
    public enum SPBaseType { UnspecifiedBaseType = -1, GenericList, DocumentLibrary }
    /// <summary>host: the kind of a new list; its number is the list's ServerTemplate.</summary>
    public enum SPListTemplateType { GenericList = 100, DocumentLibrary = 101, ListTemplateCatalog = 114 }
    public enum SPFileSystemObjectType { File, Folder }
    public enum SPModerationStatusType { Approved, Pending }
    public enum PAGETYPE { PAGE_DISPLAYFORM, PAGE_EDITFORM, PAGE_NEWFORM }

    public partial class SPList
    {
        internal readonly SPWeb web;
        internal readonly List<SPListItem> items = new List<SPListItem>();
        internal readonly List<SPView> views = new List<SPView>();
        internal readonly List<SPEventReceiverDefinition> receivers = new List<SPEventReceiverDefinition>();
        internal int lastId;
        private readonly SPListTemplateType template;

        internal SPList(SPWeb web, string title, SPListTemplateType template)
        {
            this.web = web;
            this.template = template;
            Title = title;
            ID = Guid.NewGuid();
            BaseType = template == SPListTemplateType.DocumentLibrary ? SPBaseType.DocumentLibrary : SPBaseType.GenericList;
            RootFolder = web.rootFolder.Ensure(BaseType == SPBaseType.DocumentLibrary ? title : "Lists/" + title, this);
            Fields = new SPFieldCollection(this);
        }

        public string Title { get; private set; }
        public Guid ID { get; private set; }
        public SPBaseType BaseType { get; private set; }
        public bool EnableModeration { get; set; }
        public bool ForceCheckout { get; set; }
        public bool EnableVersioning { get; set; }
        public bool EnableMinorVersions { get; set; }
        public SPFolder RootFolder { get; private set; }
        public SPWeb ParentWeb { get { return web; } }
        public SPFieldCollection Fields { get; private set; }
        public SPFormCollection Forms { get { return new SPFormCollection(this); } }
        /// <summary>host: every item of the list; Add() starts a new one that Update() saves.</summary>
        public SPListItemCollection Items { get { return new SPListItemCollection(items, this); } }
        public SPListItemCollection Folders { get { return new SPListItemCollection(items.FindAll(i => i.FileSystemObjectType == SPFileSystemObjectType.Folder), null); } }
        /// <summary>host</summary>
        public SPViewCollection Views { get { return new SPViewCollection(this); } }
        /// <summary>host: the item event receivers registered on the list.</summary>
        public SPEventReceiverDefinitionCollection EventReceivers { get { return new SPEventReceiverDefinitionCollection(receivers); } }

        public string SchemaXml
        {
            get
            {
                StringBuilder xml = new StringBuilder();
                xml.AppendFormat("<List ID=\"{0}\" Title=\"{1}\" ServerTemplate=\"{2}\" BaseType=\"{3}\" RootFolder=\"{4}\"><Fields>",
                    ID.ToString("B"), SecurityElement.Escape(Title), (int)template, (int)BaseType, SecurityElement.Escape(RootFolder.Url));
                foreach (SPField field in Fields)
                    xml.AppendFormat("<Field ID=\"{0}\" Name=\"{1}\" DisplayName=\"{2}\" Type=\"{3}\" />",
                        field.Id.ToString("B"), SecurityElement.Escape(field.InternalName), SecurityElement.Escape(field.Title), field.TypeAsString);
                return xml.Append("</Fields></List>").ToString();
            }
        }

        public SPListItem GetItemById(int id)
        {
            SPListItem item = items.Find(i => i.ID == id);
            if (item == null) throw new ArgumentException("Item does not exist: " + id);
            return item;
        }

        public SPListItem GetItemByUniqueId(Guid uniqueId)
        {
            SPListItem item = items.Find(i => i.UniqueId == uniqueId);
            if (item == null) throw new ArgumentException("Item does not exist: " + uniqueId);
            return item;
        }

        /// <summary>
        /// The items of the query's folder (the root folder when none is set; every level below it with
        /// Scope="Recursive", folders left out, or "RecursiveAll") that the CAML Where (Eq, Neq, And, Or) accepts,
        /// sorted by the first OrderBy field.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            SPFolder folder = query.Folder ?? RootFolder;
            string scope = query.ViewAttributes ?? "";
            bool recursiveAll = scope.Contains("RecursiveAll"), recursive = !recursiveAll && scope.Contains("Recursive");
            XmlElement caml = new XmlDocument().CreateElement("Query");
            caml.InnerXml = query.Query ?? "";
            XmlElement where = (XmlElement)caml.SelectSingleNode("Where/*");
            List<SPListItem> found = items.FindAll(item =>
                (recursive || recursiveAll ? item.parentFolder.IsIn(folder) && (recursiveAll || item.FileSystemObjectType == SPFileSystemObjectType.File) : item.parentFolder == folder)
                && (where == null || matches(item, where)));
            XmlElement orderBy = (XmlElement)caml.SelectSingleNode("OrderBy/FieldRef");
            if (orderBy != null)
            {
                string name = orderBy.GetAttribute("Name");
                int direction = orderBy.GetAttribute("Ascending").ToUpperInvariant() == "FALSE" ? -1 : 1;
                found.Sort((a, b) => direction * Comparer.Default.Compare(a[name], b[name]));
            }
            return new SPListItemCollection(found, null);
        }

        private static bool matches(SPListItem item, XmlElement condition)
        {
            XmlNodeList operands = condition.SelectNodes("*");
            switch (condition.Name)
            {
                case "And": return matches(item, (XmlElement)operands[0]) && matches(item, (XmlElement)operands[1]);
                case "Or": return matches(item, (XmlElement)operands[0]) || matches(item, (XmlElement)operands[1]);
                case "Eq":
                case "Neq":
                    object value = item[((XmlElement)condition.SelectSingleNode("FieldRef")).GetAttribute("Name")];
                    bool equal = string.Equals(Convert.ToString(value), condition.SelectSingleNode("Value").InnerText, StringComparison.OrdinalIgnoreCase);
                    return condition.Name == "Eq" ? equal : !equal;
            }
            throw new SPException("The CAML element " + condition.Name + " is not supported.");
        }

        /// <summary>Runs the receivers registered for an event, each in a new instance, as SharePoint does.</summary>
        internal void Raise(SPEventReceiverType type, SPListItem item)
        {
            foreach (SPEventReceiverDefinition definition in receivers.ToArray())
            {
                if (definition.Type != type) continue;
                SPItemEventReceiver receiver = (SPItemEventReceiver)Activator.CreateInstance(Type.GetType(definition.Class + ", " + definition.Assembly, true));
                SPItemEventProperties properties = new SPItemEventProperties(web, this, item);
                switch (type)
                {
                    case SPEventReceiverType.ItemAdded: receiver.ItemAdded(properties); break;
                    case SPEventReceiverType.ItemUpdated: receiver.ItemUpdated(properties); break;
                    case SPEventReceiverType.ItemDeleting: receiver.ItemDeleting(properties); break;
                }
            }
        }
    }

    public class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(SPWeb web, string title) : base(web, title, SPListTemplateType.DocumentLibrary) { }
    }

    public partial class SPListCollection : IEnumerable
    {
        private readonly SPWeb web;

        internal SPListCollection(SPWeb web) { this.web = web; }

        public int Count { get { return web.lists.Count; } }

        public SPList this[Guid uniqueID]
        {
            get
            {
                SPList list = web.lists.Find(l => l.ID == uniqueID);
                if (list == null) throw new SPException("List does not exist: " + uniqueID);
                return list;
            }
        }

        public SPList this[string strListName]
        {
            get
            {
                SPList list = web.lists.Find(l => string.Equals(l.Title, strListName, StringComparison.OrdinalIgnoreCase));
                if (list == null) throw new ArgumentException("List does not exist: " + strListName);
                return list;
            }
        }

        public IEnumerator GetEnumerator() { return web.lists.GetEnumerator(); }

        /// <summary>host</summary>
        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            SPList list = templateType == SPListTemplateType.DocumentLibrary ? new SPDocumentLibrary(web, title) : new SPList(web, title, templateType);
            web.lists.Add(list);
            return list.ID;
        }
    }

    public abstract class SPItem
    {
        public abstract object this[string fieldName] { get; set; }
    }

    public partial class SPContentType
    {
        internal SPContentType(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public class SPModerationInformation
    {
        public SPModerationStatusType Status { get; set; }
    }

    public class SPListItemVersionCollection
    {
        internal SPListItemVersionCollection(int count) { Count = count; }
        public int Count { get; private set; }
    }

    public partial class SPListItem : SPItem
    {
        private readonly SPList list;
        internal readonly SPFolder parentFolder;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly SPModerationInformation moderation = new SPModerationInformation { Status = SPModerationStatusType.Pending };
        private int versions;

        internal SPListItem(SPList list, SPFolder parentFolder, SPFileSystemObjectType type)
        {
            this.list = list;
            this.parentFolder = parentFolder;
            FileSystemObjectType = type;
            UniqueId = Guid.NewGuid();
        }

        public int ID { get; private set; }
        public Guid UniqueId { get; private set; }
        public SPFileSystemObjectType FileSystemObjectType { get; private set; }
        public SPFile File { get; internal set; }
        public SPFolder Folder { get; internal set; }
        public SPList ParentList { get { return list; } }
        public SPWeb Web { get { return list.web; } }
        public SPFieldCollection Fields { get { return list.Fields; } }
        public SPListItemCollection ListItems { get { return list.Items; } }
        public SPListItemVersionCollection Versions { get { return new SPListItemVersionCollection(versions); } }
        public SPContentType ContentType { get { return new SPContentType(list.BaseType == SPBaseType.DocumentLibrary ? "Document" : "Item"); } }
        /// <summary>Null unless the list has content approval on.</summary>
        public SPModerationInformation ModerationInformation { get { return list.EnableModeration ? moderation : null; } }

        public string Name
        {
            get { return File != null ? File.Name : Folder != null ? Folder.Name : ID + "_.000"; }
        }

        public string Url
        {
            get { return File != null ? File.Url : Folder != null ? Folder.Url : list.RootFolder.Url + "/" + Name; }
        }

        public override object this[string fieldName]
        {
            get
            {
                SPField field = list.Fields.Find(fieldName);
                switch (field.InternalName)
                {
                    case "ID": return ID;
                    case "FileLeafRef": return Name;
                }
                object value;
                return values.TryGetValue(field.InternalName, out value) ? value : null;
            }
            set { values[list.Fields.Find(fieldName).InternalName] = value; }
        }

        public object this[Guid fieldId]
        {
            get { return this[list.Fields.Find(fieldId).InternalName]; }
            set { this[list.Fields.Find(fieldId).InternalName] = value; }
        }

        /// <summary>host: saves the item, raising ItemAdded the first time and ItemUpdated after that.</summary>
        public void Update()
        {
            this["Modified"] = DateTime.Now;
            this["Editor"] = "1;#" + SPFile.CurrentUser.Name;
            versions++;
            if (ID == 0)
            {
                ID = ++list.lastId;
                list.items.Add(this);
                list.Raise(SPEventReceiverType.ItemAdded, this);
                return;
            }
            if (File != null) File.NextVersion();
            list.Raise(SPEventReceiverType.ItemUpdated, this);
        }

        /// <summary>host: raises ItemDeleting, then removes the item with its file or folder.</summary>
        public void Delete()
        {
            list.Raise(SPEventReceiverType.ItemDeleting, this);
            list.items.RemoveAll(i => i == this || (Folder != null && i.parentFolder.IsIn(Folder)));
            if (File != null) File.Remove();
            if (Folder != null) Folder.Remove();
        }
    }

    public partial class SPListItemCollection : IEnumerable
    {
        private readonly List<SPListItem> items;
        private readonly SPList list;

        internal SPListItemCollection(List<SPListItem> items, SPList list)
        {
            this.items = items;
            this.list = list;
        }

        public int Count { get { return items.Count; } }
        public SPListItem this[int index] { get { return items[index]; } }

        public SPListItem this[Guid uniqueId]
        {
            get
            {
                SPListItem item = items.Find(i => i.UniqueId == uniqueId);
                if (item == null) throw new ArgumentException("Item does not exist: " + uniqueId);
                return item;
            }
        }

        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }

        /// <summary>host: a new item of the list, saved by its Update().</summary>
        public SPListItem Add()
        {
            return new SPListItem(list, list.RootFolder, SPFileSystemObjectType.File);
        }
    }

    public class SPQuery
    {
        public string Query { get; set; }
        public string ViewFields { get; set; }
        public string ViewXml { get; set; }
        public string ViewAttributes { get; set; }
        public SPFolder Folder { get; set; }
    }

    public class SPSiteDataQuery
    {
    }

    public class SPView
    {
        internal SPView(SPList list, string name, StringCollection fields, string query, uint rowLimit, bool paged)
        {
            ParentList = list;
            ID = Guid.NewGuid();
            Url = (list.BaseType == SPBaseType.DocumentLibrary ? list.RootFolder.Url + "/Forms/" : list.RootFolder.Url + "/") + name + ".aspx";
            ViewFields = new SPViewFieldCollection(fields);
            Query = query;
            RowLimit = rowLimit;
            Paged = paged;
        }

        public SPList ParentList { get; private set; }
        public Guid ID { get; private set; }
        public string Url { get; private set; }
        public string Query { get; private set; }
        public uint RowLimit { get; private set; }
        public bool Paged { get; private set; }
        public SPViewFieldCollection ViewFields { get; private set; }

        public string SchemaXml
        {
            get
            {
                return string.Format("<View Name=\"{0}\" Url=\"{1}\"><Query>{2}</Query><ViewFields>{3}</ViewFields><RowLimit Paged=\"{4}\">{5}</RowLimit></View>",
                    ID.ToString("B"), SecurityElement.Escape(Url), Query, ViewFields.SchemaXml, Paged ? "TRUE" : "FALSE", RowLimit);
            }
        }
    }

    public class SPViewFieldCollection : IEnumerable
    {
        private readonly StringCollection names;

        internal SPViewFieldCollection(StringCollection names) { this.names = names; }

        public string SchemaXml
        {
            get
            {
                StringBuilder xml = new StringBuilder();
                foreach (string name in names) xml.AppendFormat("<FieldRef Name=\"{0}\" />", SecurityElement.Escape(name));
                return xml.ToString();
            }
        }

        public IEnumerator GetEnumerator() { return ((IEnumerable)names).GetEnumerator(); }
    }

    /// <summary>host</summary>
    public class SPViewCollection : IEnumerable
    {
        private readonly SPList list;

        internal SPViewCollection(SPList list) { this.list = list; }

        public IEnumerator GetEnumerator() { return list.views.GetEnumerator(); }

        public SPView Add(string strViewName, StringCollection strCollViewFields, string strQuery, uint iRowLimit, bool bPaged, bool bMakeViewDefault)
        {
            SPView view = new SPView(list, strViewName, strCollViewFields, strQuery, iRowLimit, bPaged);
            list.views.Add(view);
            return view;
        }
    }

    public class SPForm
    {
        internal SPForm(string url) { Url = url; }
        public string Url { get; private set; }
    }

    public class SPFormCollection
    {
        private readonly SPList list;

        internal SPFormCollection(SPList list) { this.list = list; }

        public SPForm this[PAGETYPE type]
        {
            get
            {
                string page = type == PAGETYPE.PAGE_DISPLAYFORM ? "DispForm.aspx" : type == PAGETYPE.PAGE_NEWFORM ? "NewForm.aspx" : "EditForm.aspx";
                return new SPForm(list.RootFolder.Url + (list.BaseType == SPBaseType.DocumentLibrary ? "/Forms/" : "/") + page);
            }
        }
    }
}
