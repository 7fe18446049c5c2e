// Plain stand-in for the SharePoint object model (see SPSite.cs): folders and files of a web, with the items
// that stand for them in a list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.SharePoint
{
    public partial class SPFolder
    {
        private readonly SPWeb web;
        private readonly SPFolder parent;
        private SPList list;
        internal readonly List<SPFolder> folders = new List<SPFolder>();
        internal readonly List<SPFile> files = new List<SPFile>();
        private bool exists;

        internal SPFolder(SPWeb web, SPFolder parent, string name, SPList list)
        {
            this.web = web;
            this.parent = parent;
            this.list = list;
            Name = name;
            exists = parent == null;
        }

        public string Name { get; private set; }
        public bool Exists { get { return exists; } }
        public string Url { get { return parent == null || parent.Url == "" ? Name : parent.Url + "/" + Name; } }
        public SPListItem Item { get; private set; }
        public SPFileCollection Files { get { return new SPFileCollection(this); } }
        public SPFolderCollection SubFolders { get { return new SPFolderCollection(this); } }
        internal SPWeb Web { get { return web; } }
        internal SPList List { get { return list; } }

        internal SPFolder Sub(string name)
        {
            SPFolder folder = folders.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            return folder ?? new SPFolder(web, this, name, list);
        }

        internal bool IsIn(SPFolder folder)
        {
            return this == folder || (parent != null && parent.IsIn(folder));
        }

        /// <summary>Creates the folders of a relative path; the last one is the root folder of the list given.</summary>
        internal SPFolder Ensure(string path, SPList rootOf)
        {
            SPFolder folder = this;
            foreach (string name in path.Split('/'))
            {
                folder = folder.Sub(name);
                if (!folder.exists)
                {
                    folder.exists = true;
                    folder.parent.folders.Add(folder);
                }
            }
            folder.list = rootOf;
            return folder;
        }

        internal void Remove()
        {
            parent.folders.Remove(this);
            exists = false;
        }

        internal SPFolder AddFolder(string name)
        {
            if (Sub(name).exists) throw new SPException("A folder named " + name + " already exists in " + Url + ".");
            SPFolder folder = Ensure(name, null);
            folder.list = list;
            if (list != null)
            {
                folder.Item = new SPListItem(list, this, SPFileSystemObjectType.Folder) { Folder = folder };
                folder.Item.Update();
            }
            return folder;
        }
    }

    public class SPFolderCollection : IEnumerable
    {
        private readonly SPFolder folder;

        internal SPFolderCollection(SPFolder folder) { this.folder = folder; }

        public int Count { get { return folder.folders.Count; } }
        public SPFolder this[int index] { get { return folder.folders[index]; } }

        /// <summary>A folder by a URL relative to this one, or by a web-relative or server-relative URL.</summary>
        public SPFolder this[string urlOfFolder]
        {
            get
            {
                SPFolder found = urlOfFolder.StartsWith("/") ? folder.Web.GetFolder(urlOfFolder) : folder.Web.GetFolder(folder.Url + "/" + urlOfFolder);
                if (!found.Exists) throw new ArgumentException("There is no folder " + urlOfFolder + " in " + folder.Url + ".");
                return found;
            }
        }

        public IEnumerator GetEnumerator() { return folder.folders.GetEnumerator(); }

        /// <summary>host: a new folder; in a list it gets a folder item, and ItemAdded is raised.</summary>
        public SPFolder Add(string strUrl)
        {
            return folder.AddFolder(strUrl);
        }
    }

    public partial class SPFile
    {
        public enum SPCheckOutType { Online, Offline, None }
        public enum SPCheckOutStatus { None, ShortTerm, LongTerm }

        internal static readonly SPUser CurrentUser = new SPUser(Environment.UserName);

        private readonly SPFolder folder;
        private byte[] content;

        internal SPFile(SPFolder folder, string name, byte[] content, SPListItem item)
        {
            this.folder = folder;
            this.content = content;
            Name = name;
            Item = item;
            TimeLastModified = DateTime.UtcNow;
            ModifiedBy = CurrentUser;
            bool draft = item != null && item.ParentList.EnableVersioning && item.ParentList.EnableMinorVersions;
            MajorVersion = draft ? 0 : 1;
            MinorVersion = draft ? 1 : 0;
        }

        public string Name { get; private set; }
        public bool Exists { get { return content != null; } }
        public string Url { get { return folder.Url == "" ? Name : folder.Url + "/" + Name; } }
        public SPListItem Item { get; private set; }
        public long Length { get { return checkedContent.Length; } }
        public int MajorVersion { get; private set; }
        public int MinorVersion { get; private set; }
        public DateTime TimeLastModified { get; private set; }
        public SPUser ModifiedBy { get; private set; }
        // Nothing checks files out in the stand-in.
        public SPCheckOutType CheckOutType { get { return SPCheckOutType.None; } }
        public SPCheckOutStatus CheckOutStatus { get { return SPCheckOutStatus.None; } }

        private byte[] checkedContent
        {
            get
            {
                if (content == null) throw new FileNotFoundException("The file " + Url + " does not exist.");
                return content;
            }
        }

        public Stream OpenBinaryStream()
        {
            return new MemoryStream(checkedContent, false);
        }

        /// <summary>Deletes the file; a file of a list goes with its item, raising ItemDeleting first.</summary>
        public void Delete()
        {
            if (checkedContent != null && Item != null) Item.Delete();
            else Remove();
        }

        internal void Remove()
        {
            folder.files.Remove(this);
            content = null;
        }

        /// <summary>A new minor version where the list keeps minor versions, a new major one where it keeps versions.</summary>
        internal void NextVersion()
        {
            TimeLastModified = DateTime.UtcNow;
            if (!Item.ParentList.EnableVersioning) return;
            if (Item.ParentList.EnableMinorVersions) MinorVersion++;
            else { MajorVersion++; MinorVersion = 0; }
        }

        internal void SetContent(byte[] file)
        {
            content = file;
        }
    }

    public partial class SPFileCollection : IEnumerable
    {
        private readonly SPFolder folder;

        internal SPFileCollection(SPFolder folder) { this.folder = folder; }

        public int Count { get { return folder.files.Count; } }
        public IEnumerator GetEnumerator() { return folder.files.GetEnumerator(); }

        public void Delete(string urlOfFile)
        {
            folder.Web.GetFile(folder.Url + "/" + urlOfFile).Delete();
        }

        /// <summary>
        /// host: uploads a file into the folder. In a document library it gets an item and ItemAdded is raised;
        /// overwriting an existing file saves a new version and raises ItemUpdated.
        /// </summary>
        public SPFile Add(string urlOfFile, byte[] file, bool overwrite = false)
        {
            SPFile existing = folder.files.Find(f => string.Equals(f.Name, urlOfFile, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                if (!overwrite) throw new SPException("A file named " + urlOfFile + " already exists in " + folder.Url + ".");
                existing.SetContent(file);
                if (existing.Item != null) existing.Item.Update();
                return existing;
            }
            SPListItem item = folder.List == null ? null : new SPListItem(folder.List, folder, SPFileSystemObjectType.File);
            SPFile added = new SPFile(folder, urlOfFile, file, item);
            folder.files.Add(added);
            if (item != null)
            {
                item.File = added;
                item.Update();
            }
            return added;
        }
    }
}
