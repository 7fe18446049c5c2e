using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;

namespace DalleMex.Publisher.SharePoint.Utilities
{
    /// <summary>
    /// A folder of a document library (the library's root folder when folderPath is empty), read
    /// and written through the Lists web service of its web.
    /// </summary>
    public class HnSPFolder
    {
        private string siteUrl;
        private string webUrl;
        private string libraryPath;
        private string folderPath;
        private Tools tools;
        private HnSPWeb parentWeb;

        public HnSPFolder(string siteUrl, string webUrl, string libraryPath, string folderPath)
        {
            this.siteUrl = siteUrl;
            this.webUrl = webUrl == null ? "" : webUrl;
            this.libraryPath = libraryPath;
            this.folderPath = folderPath == null ? "" : folderPath.Trim('/');
            tools = new Tools(siteUrl, webUrl);
        }

        public ICredentials Credentials
        {
            get { return tools.Credentials; }
            set { tools.Credentials = value; }
        }

        public WebProxy Proxy
        {
            get { return tools.Proxy; }
            set { tools.Proxy = value; }
        }

        public string WebUrl
        {
            get { return webUrl; }
        }

        /// <summary>The folder's URL relative to its web.</summary>
        public string Url
        {
            get { return Tools.Combine(libraryPath, folderPath); }
        }

        public string ServerRelativeUrl
        {
            get { return tools.ServerRelativeUrl(Url); }
        }

        public bool Exists
        {
            get
            {
                if (folderPath == "") return true;
                XmlElement row = tools.GetRow(libraryPath, ParentPath, Name);
                return row != null && Tools.IsFolder(row);
            }
        }

        public HnSPFolderCollection SubFolders
        {
            get { return new HnSPFolderCollection(this); }
        }

        public HnSPFileCollection Files
        {
            get { return new HnSPFileCollection(this); }
        }

        public HnSPWeb ParentWeb
        {
            get
            {
                if (parentWeb == null) parentWeb = new HnSPWeb(siteUrl, libraryPath, tools);
                return parentWeb;
            }
        }

        /// <summary>The folder's own list item.</summary>
        public HnSPListItem Item
        {
            get { return tools.GetListItem(libraryPath, ParentPath, Name); }
        }

        public HnSPFolder ParentFolder
        {
            get { return Folder(ParentPath); }
        }

        /// <summary>Deletes the folder with all it holds.</summary>
        public void Delete()
        {
            Item.Delete();
        }

        internal Tools Tools
        {
            get { return tools; }
        }

        internal string LibraryPath
        {
            get { return libraryPath; }
        }

        internal string FolderPath
        {
            get { return folderPath; }
        }

        private string Name
        {
            get { return folderPath.Substring(folderPath.LastIndexOf('/') + 1); }
        }

        private string ParentPath
        {
            get { return folderPath.LastIndexOf('/') < 0 ? "" : folderPath.Substring(0, folderPath.LastIndexOf('/')); }
        }

        internal HnSPFolder Folder(string path)
        {
            HnSPFolder folder = new HnSPFolder(siteUrl, webUrl, libraryPath, path);
            folder.Credentials = Credentials;
            folder.Proxy = Proxy;
            return folder;
        }

        internal HnSPFile File(string name)
        {
            return new HnSPFile(this, name);
        }
    }

    /// <summary>The folders directly in a folder.</summary>
    public class HnSPFolderCollection
    {
        private HnSPFolder folder;

        internal HnSPFolderCollection(HnSPFolder folder)
        {
            this.folder = folder;
        }

        public int Count
        {
            get { return folder.Tools.GetItems(folder.LibraryPath, folder.FolderPath).FindAll(Tools.IsFolder).Count; }
        }

        public HnSPFolder Add(string name)
        {
            return Add(name, null);
        }

        /// <summary>Creates the folder (an existing one is kept) with the given field values.</summary>
        public HnSPFolder Add(string name, Hashtable properties)
        {
            Hashtable fields = properties == null ? new Hashtable() : new Hashtable(properties);
            fields["FSObjType"] = "1";
            fields["BaseName"] = name;
            folder.Tools.Batch(folder.LibraryPath, folder.FolderPath, "New", fields);
            return folder.Folder(Tools.Combine(folder.FolderPath, name));
        }

        public void DeleteAll()
        {
            folder.Tools.DeleteAll(folder.LibraryPath, folder.FolderPath, true);
        }
    }

    /// <summary>The files directly in a folder.</summary>
    public class HnSPFileCollection
    {
        private HnSPFolder folder;

        internal HnSPFileCollection(HnSPFolder folder)
        {
            this.folder = folder;
        }

        public int Count
        {
            get { return folder.Tools.GetItems(folder.LibraryPath, folder.FolderPath).FindAll(delegate(XmlElement row) { return !Tools.IsFolder(row); }).Count; }
        }

        public HnSPFile this[string name]
        {
            get { return folder.File(name); }
        }

        public HnSPFile Add(string name, Stream stream, bool overwrite)
        {
            HnSPFile file = folder.File(name);
            folder.Tools.UploadFile(file.AbsoluteUrl, stream, overwrite);
            return file;
        }

        public HnSPFile Add(string name, byte[] content, bool overwrite)
        {
            return Add(name, new MemoryStream(content), overwrite);
        }

        /// <summary>
        /// Uploads the file and sets its title, content type, version and the given fields.
        /// </summary>
        public HnSPFile Add(string name, byte[] content, bool overwrite, string title, int majorVersion, int minorVersion, string contentTypeName, List<HnFieldInformation> fields)
        {
            HnSPFile file = Add(name, content, overwrite);
            HnSPListItem item = file.Item;
            item["Title"] = title;
            if (!string.IsNullOrEmpty(contentTypeName)) item["ContentType"] = contentTypeName;
            item["_UIVersionString"] = majorVersion + "." + minorVersion;
            foreach (HnFieldInformation field in fields)
            {
                string fieldName = string.IsNullOrEmpty(field.InternalName) ? field.DisplayName : field.InternalName;
                if (!string.IsNullOrEmpty(fieldName)) item[fieldName] = field.Value;
            }
            item.Update();
            return file;
        }

        public void DeleteAll()
        {
            folder.Tools.DeleteAll(folder.LibraryPath, folder.FolderPath, false);
        }
    }

    /// <summary>A file of a document library, at its document URL.</summary>
    public class HnSPFile
    {
        private HnSPFolder folder;
        private string name;

        internal HnSPFile(HnSPFolder folder, string name)
        {
            this.folder = folder;
            this.name = name;
        }

        internal string AbsoluteUrl
        {
            get { return folder.Tools.AbsoluteUrl(Tools.Combine(folder.Url, name)); }
        }

        public bool Exists
        {
            get { return folder.Tools.FileExists(AbsoluteUrl); }
        }

        public HnSPListItem Item
        {
            get { return folder.Tools.GetListItem(folder.LibraryPath, folder.FolderPath, name); }
        }

        public Stream OpenBinaryStream()
        {
            return new MemoryStream(folder.Tools.Download(AbsoluteUrl));
        }

        public void Delete()
        {
            Item.Delete();
        }
    }
}
