using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using DalleMex.Common.Utilities;

namespace DalleMex.Publisher.SharePoint.Utilities
{
    /// <summary>
    /// The calls to one SharePoint web (site URL plus web URL): its Lists web service
    /// (_vti_bin/Lists.asmx) and its document URLs, written with HTTP PUT and read with GET.
    /// </summary>
    public class Tools
    {
        private string siteUrl;
        private string webUrl;

        private ICredentials credentials = CredentialCache.DefaultCredentials;
        public ICredentials Credentials
        {
            get { return credentials; }
            set { credentials = value; }
        }

        private WebProxy proxy;
        public WebProxy Proxy
        {
            get { return proxy; }
            set { proxy = value; }
        }

        public Tools(string siteUrl, string webUrl)
        {
            this.siteUrl = siteUrl == null ? "" : siteUrl;
            this.webUrl = webUrl == null ? "" : webUrl;
        }

        /// <summary>
        /// Credentials for url, as DalleMex.Common's WebUtilities makes them for the conversion tasks.
        /// </summary>
        public static ICredentials CreateCredentials(string url, string username, string password, string domain, string authenticationSchemes)
        {
            return WebUtilities.CreateCredentials(url, username, password, domain, authenticationSchemes);
        }

        /// <summary>
        /// The proxy at url (and port); null without a url.
        /// </summary>
        public static WebProxy CreateProxy(string url, string port, string username, string password, string domain)
        {
            return WebUtilities.CreateProxy(url, port, username, password, domain);
        }

        /// <summary>
        /// The list (library) at libraryPath of the web, with its fields.
        /// </summary>
        public HnSPList GetListByUrl(string siteUrl, string webUrl, string libraryPath)
        {
            Tools tools = new Tools(siteUrl, webUrl);
            tools.Credentials = credentials;
            tools.Proxy = proxy;
            XmlNode list = tools.CreateLists().GetList(libraryPath);

            HnSPList hnSPList = new HnSPList();
            foreach (XmlElement field in list.SelectNodes("//*[local-name()='Fields']/*[local-name()='Field']"))
            {
                HnSPFieldType type;
                if (!Enum.TryParse(field.GetAttribute("Type"), out type)) type = HnSPFieldType.Invalid;
                hnSPList.Fields.Load(new HnSPField(field.GetAttribute("Name"), field.GetAttribute("DisplayName"), type,
                    field.GetAttribute("ReadOnly").ToUpper() == "TRUE", field.GetAttribute("Hidden").ToUpper() == "TRUE"));
            }
            return hnSPList;
        }

        /// <summary>
        /// Adds the fields added to the item's list since it was read.
        /// </summary>
        public void UpdateList(string libraryPath, HnSPListItem item)
        {
            StringBuilder newFields = new StringBuilder("<Fields>");
            for (int i = 0; i < item.Fields.NewFields.Count; i++)
            {
                HnSPField field = item.Fields.NewFields[i];
                newFields.AppendFormat("<Method ID=\"{0}\"><Field Type=\"{1}\" DisplayName=\"{2}\" Required=\"{3}\" Hidden=\"{4}\" /></Method>",
                    i + 1, field.Type, SecurityElement.Escape(field.InternalName), field.Required ? "TRUE" : "FALSE", field.Hidden ? "TRUE" : "FALSE");
            }
            newFields.Append("</Fields>");
            CreateLists().UpdateList(libraryPath, null, Element(newFields.ToString()), null, null, null);
            item.Fields.NewFields.Clear();
        }

        /// <summary>
        /// Writes the item's changed fields.
        /// </summary>
        public void UpdateListItem(string libraryPath, string folderPath, HnSPListItem item)
        {
            Hashtable fields = new Hashtable(item.ChangedFields);
            fields["ID"] = item.SPID;
            fields["FileRef"] = ServerRelativeUrl(Combine(libraryPath, folderPath, item.Name));
            Batch(libraryPath, folderPath, "Update", fields);
        }

        /// <summary>
        /// Deletes the item; a folder goes with all it holds.
        /// </summary>
        public void DeleteListItem(string libraryPath, string folderPath, HnSPListItem item)
        {
            Hashtable fields = new Hashtable();
            fields["ID"] = item.SPID;
            fields["FileRef"] = ServerRelativeUrl(Combine(libraryPath, folderPath, item.Name));
            Batch(libraryPath, folderPath, "Delete", fields);
        }

        /// <summary>
        /// Puts the stream's content at url. Without overwrite an existing file is an error.
        /// </summary>
        public void UploadFile(string url, Stream stream, bool overwrite)
        {
            if (!overwrite && FileExists(url))
            {
                throw new Exception(string.Format("The file '{0}' already exists", url));
            }
            if (stream.CanSeek) stream.Position = 0;
            MemoryStream content = new MemoryStream();
            stream.CopyTo(content);

            HttpWebRequest request = CreateRequest(url, "PUT");
            request.ContentLength = content.Length;
            using (Stream requestStream = request.GetRequestStream())
            {
                content.WriteTo(requestStream);
            }
            request.GetResponse().Close();
        }

        #region Calls used by the other utility classes

        /// <summary>The web's address: site URL and web URL joined.</summary>
        internal string WebAbsoluteUrl
        {
            get { return Combine(siteUrl.TrimEnd('/'), webUrl); }
        }

        /// <summary>The address of a path inside the web (library/folder/file).</summary>
        internal string AbsoluteUrl(string webRelativeUrl)
        {
            return Combine(WebAbsoluteUrl, webRelativeUrl);
        }

        internal string ServerRelativeUrl(string webRelativeUrl)
        {
            return "/" + Combine(Uri.UnescapeDataString(new Uri(WebAbsoluteUrl).AbsolutePath), webRelativeUrl);
        }

        /// <summary>Joins the non-empty parts with single slashes.</summary>
        internal static string Combine(params string[] parts)
        {
            StringBuilder url = new StringBuilder();
            foreach (string part in parts)
            {
                string p = part == null ? "" : part.Trim('/');
                if (p == "") continue;
                if (url.Length > 0) url.Append('/');
                url.Append(p);
            }
            return url.ToString();
        }

        internal ListService.Lists CreateLists()
        {
            ListService.Lists lists = new ListService.Lists();
            lists.Url = WebAbsoluteUrl + "/_vti_bin/Lists.asmx";
            lists.Credentials = credentials;
            if (proxy != null) lists.Proxy = proxy;
            return lists;
        }

        /// <summary>The rows of the items directly in the folder of the list.</summary>
        internal List<XmlElement> GetItems(string libraryPath, string folderPath)
        {
            XmlElement queryOptions = Element("<QueryOptions><Folder>" + SecurityElement.Escape(Combine(libraryPath, folderPath)) + "</Folder></QueryOptions>");
            XmlNode result = CreateLists().GetListItems(libraryPath, "", Element("<Query />"), Element("<ViewFields />"), "100000", queryOptions, null);
            List<XmlElement> rows = new List<XmlElement>();
            foreach (XmlElement row in result.SelectNodes("//*[local-name()='row']"))
            {
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>A field of a row, without the "id;#" prefix of lookup values.</summary>
        internal static string Value(XmlElement row, string field)
        {
            string value = row.GetAttribute("ows_" + XmlConvert.EncodeLocalName(field));
            int i = value.IndexOf(";#");
            return i < 0 ? value : value.Substring(i + 2);
        }

        internal static bool IsFolder(XmlElement row)
        {
            return Value(row, "FSObjType") == "1";
        }

        /// <summary>The row of the item named name in the folder, or null.</summary>
        internal XmlElement GetRow(string libraryPath, string folderPath, string name)
        {
            return GetItems(libraryPath, folderPath).Find(delegate(XmlElement row) { return Value(row, "FileLeafRef") == name; });
        }

        /// <summary>The item named name in the folder, or null.</summary>
        internal HnSPListItem GetListItem(string libraryPath, string folderPath, string name)
        {
            XmlElement row = GetRow(libraryPath, folderPath, name);
            if (row == null) return null;

            HnSPListItem item = new HnSPListItem(siteUrl, webUrl, libraryPath, folderPath);
            item.Credentials = credentials;
            item.Proxy = proxy;
            item.Name = name;
            item.SPID = Value(row, "ID");
            item.Url = Combine(libraryPath, folderPath, name);
            return item;
        }

        /// <summary>Deletes the folders or the files directly in the folder.</summary>
        internal void DeleteAll(string libraryPath, string folderPath, bool folders)
        {
            foreach (XmlElement row in GetItems(libraryPath, folderPath))
            {
                if (IsFolder(row) == folders)
                {
                    Hashtable fields = new Hashtable();
                    fields["ID"] = Value(row, "ID");
                    fields["FileRef"] = ServerRelativeUrl(Combine(libraryPath, folderPath, Value(row, "FileLeafRef")));
                    Batch(libraryPath, folderPath, "Delete", fields);
                }
            }
        }

        /// <summary>
        /// Sends one method (New, Update or Delete) with its fields to UpdateListItems and throws on
        /// its error code; a new folder that exists already is no error.
        /// </summary>
        internal void Batch(string libraryPath, string folderPath, string cmd, IDictionary fields)
        {
            StringBuilder batch = new StringBuilder();
            batch.AppendFormat("<Batch OnError=\"Return\" RootFolder=\"{0}\"><Method ID=\"1\" Cmd=\"{1}\">",
                SecurityElement.Escape(ServerRelativeUrl(Combine(libraryPath, folderPath))), cmd);
            foreach (DictionaryEntry field in fields)
            {
                batch.AppendFormat("<Field Name=\"{0}\">{1}</Field>", SecurityElement.Escape(field.Key.ToString()), SecurityElement.Escape(FormatValue(field.Value)));
            }
            batch.Append("</Method></Batch>");

            XmlNode result = CreateLists().UpdateListItems(libraryPath, Element(batch.ToString()));
            XmlNode errorCode = result.SelectSingleNode("//*[local-name()='ErrorCode']");
            if (errorCode != null && errorCode.InnerText != "0x00000000" && !(cmd == "New" && errorCode.InnerText == "0x8107090d"))
            {
                XmlNode errorText = result.SelectSingleNode("//*[local-name()='ErrorText']");
                throw new Exception(string.Format("{0} of '{1}' failed [{2}] {3}", cmd, fields["FileRef"] ?? fields["BaseName"], errorCode.InnerText, errorText == null ? "" : errorText.InnerText));
            }
        }

        /// <summary>A field value as the web service takes it: dates in ISO 8601, numbers invariant.</summary>
        private static string FormatValue(object value)
        {
            if (value == null) return "";
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            if (value is bool) return (bool)value ? "1" : "0";
            IFormattable formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        internal bool FileExists(string url)
        {
            try
            {
                CreateRequest(url, "HEAD").GetResponse().Close();
                return true;
            }
            catch (WebException exc)
            {
                HttpWebResponse response = exc.Response as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.NotFound) return false;
                throw;
            }
        }

        internal byte[] Download(string url)
        {
            using (WebResponse response = CreateRequest(url, "GET").GetResponse())
            {
                MemoryStream content = new MemoryStream();
                response.GetResponseStream().CopyTo(content);
                return content.ToArray();
            }
        }

        private HttpWebRequest CreateRequest(string url, string method)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Credentials = credentials;
            if (proxy != null) request.Proxy = proxy;
            return request;
        }

        private static XmlElement Element(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        #endregion
    }
}
