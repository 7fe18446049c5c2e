using System;
using System.Collections.Generic;
using System.Xml;

namespace DalleMex.Publisher.SharePoint.Utilities
{
    /// <summary>
    /// The web of a folder: the site's users (its User Information List) and the content types of
    /// the folder's library.
    /// </summary>
    public class HnSPWeb
    {
        private string siteUrl;
        private string libraryPath;
        private Tools tools;
        private bool allowUnsafeUpdates;

        internal HnSPWeb(string siteUrl, string libraryPath, Tools tools)
        {
            this.siteUrl = siteUrl;
            this.libraryPath = libraryPath;
            this.tools = tools;
        }

        /// <summary>Kept for the caller only: web service calls are not validated by form digest.</summary>
        public bool AllowUnsafeUpdates
        {
            get { return allowUnsafeUpdates; }
            set { allowUnsafeUpdates = value; }
        }

        public HnSPUserCollection AllUsers
        {
            get
            {
                Tools siteTools = new Tools(siteUrl, "");
                siteTools.Credentials = tools.Credentials;
                siteTools.Proxy = tools.Proxy;
                HnSPUserCollection users = new HnSPUserCollection();
                foreach (XmlElement row in siteTools.GetItems("User Information List", ""))
                {
                    users.Add(new HnSPUser(int.Parse(Tools.Value(row, "ID")), Tools.Value(row, "Name")));
                }
                return users;
            }
        }

        public HnSPContentTypeCollection AvailableContentTypes
        {
            get
            {
                HnSPContentTypeCollection contentTypes = new HnSPContentTypeCollection();
                XmlNode result = tools.CreateLists().GetListContentTypes(libraryPath, "0x01");
                foreach (XmlElement contentType in result.SelectNodes("//*[local-name()='ContentType']"))
                {
                    contentTypes.Add(new HnSPContentType(contentType.GetAttribute("ID"), contentType.GetAttribute("Name")));
                }
                return contentTypes;
            }
        }
    }

    public class HnSPContentType
    {
        private string id;
        private string name;

        internal HnSPContentType(string id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public string Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
        }
    }

    public class HnSPContentTypeCollection : List<HnSPContentType>
    {
        /// <summary>The content type of this name, or null.</summary>
        public HnSPContentType this[string name]
        {
            get { return Find(delegate(HnSPContentType contentType) { return contentType.Name == name; }); }
        }
    }

    public class HnSPUser
    {
        private int id;
        private string loginName;

        internal HnSPUser(int id, string loginName)
        {
            this.id = id;
            this.loginName = loginName;
        }

        public int ID
        {
            get { return id; }
        }

        public string LoginName
        {
            get { return loginName; }
        }
    }

    public class HnSPUserCollection : List<HnSPUser>
    {
    }
}
