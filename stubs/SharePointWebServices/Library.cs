// Stand-in for SharePoint (see SharePointHandler.cs): one document library, a directory with its _list.xml
// (Fields, ContentTypes, Items; an item's FileRef is its path in the library) and the Lists.asmx calls on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace SharePointStandIn
{
	class Library
	{
		readonly string dir, url;
		readonly XmlDocument list = new XmlDocument();

		Library(string dir, string url)
		{
			this.dir = dir;
			this.url = url;
			list.Load(Path.Combine(dir, "_list.xml"));
		}

		// The library at dir, or null; url is its server-relative address.
		public static Library Open(string dir, string appPath, string root)
		{
			if (!File.Exists(Path.Combine(dir, "_list.xml"))) return null;
			return new Library(dir, appPath + "/" + Path.GetFullPath(dir).Substring(root.Length).Trim('/', '\\').Replace('\\', '/'));
		}

		// The library holding path (a directory, existing or not), or null.
		public static Library Find(string root, string appPath, string path)
		{
			for (string dir = Path.GetFullPath(path); dir.Length > root.Length; dir = Path.GetDirectoryName(dir))
			{
				Library library = Open(dir, appPath, root);
				if (library != null) return library;
			}
			return null;
		}

		public string Relative(string path)
		{
			return Path.GetFullPath(path).Substring(dir.Length).Trim('/', '\\').Replace('\\', '/');
		}

		public void Save()
		{
			list.Save(Path.Combine(dir, "_list.xml"));
		}

		XmlElement Items
		{
			get { return list.DocumentElement["Items"]; }
		}

		XmlElement Item(string fileRef, string id)
		{
			foreach (XmlElement item in Items.ChildNodes)
				if (item.GetAttribute("FileRef") == fileRef || (id != "" && item.GetAttribute("ID") == id)) return item;
			return null;
		}

		public XmlElement AddItem(string fileRef, bool folder)
		{
			XmlElement item = Item(fileRef, "");
			if (item != null) return item;
			int id = int.Parse(list.DocumentElement.GetAttribute("NextID"));
			list.DocumentElement.SetAttribute("NextID", (id + 1).ToString());
			item = list.CreateElement("Item");
			item.SetAttribute("ID", id.ToString());
			item.SetAttribute("FileRef", fileRef);
			item.SetAttribute("FSObjType", folder ? "1" : "0");
			Items.AppendChild(item);
			return item;
		}

		internal static void SetField(XmlElement item, string name, string value)
		{
			XmlElement field = null;
			foreach (XmlElement f in item.ChildNodes)
				if (f.GetAttribute("Name") == name) field = f;
			if (field == null)
			{
				field = item.OwnerDocument.CreateElement("Field");
				field.SetAttribute("Name", name);
				item.AppendChild(field);
			}
			field.InnerText = value;
		}

		// A path given server-relative, made relative to the library.
		string ToLibrary(string serverRelativeUrl)
		{
			return serverRelativeUrl.StartsWith(url, StringComparison.OrdinalIgnoreCase) ? serverRelativeUrl.Substring(url.Length).Trim('/') : serverRelativeUrl.Trim('/');
		}

		string Row(XmlElement item)
		{
			string id = item.GetAttribute("ID"), fileRef = item.GetAttribute("FileRef");
			StringBuilder row = new StringBuilder();
			row.AppendFormat("<z:row xmlns:z=\"#RowsetSchema\" ows_ID=\"{0}\" ows_FileLeafRef=\"{0};#{1}\" ows_FileRef=\"{0};#{2}\" ows_FSObjType=\"{0};#{3}\"",
				id, SharePointHandler.Escape(fileRef.Substring(fileRef.LastIndexOf('/') + 1)), SharePointHandler.Escape((url + "/" + fileRef).TrimStart('/')), item.GetAttribute("FSObjType"));
			foreach (XmlElement field in item.ChildNodes)
				row.AppendFormat(" ows_{0}=\"{1}\"", XmlConvert.EncodeLocalName(field.GetAttribute("Name")), SharePointHandler.Escape(field.InnerText));
			return row.Append(" />").ToString();
		}

		// Runs a Lists.asmx method on this library and returns its result's content.
		public string Call(XmlElement method)
		{
			switch (method.LocalName)
			{
				case "GetList":
					return string.Format("<List Title=\"{0}\">{1}</List>", SharePointHandler.Escape(Path.GetFileName(dir)), list.DocumentElement["Fields"].OuterXml);
				case "GetListContentTypes":
					return list.DocumentElement["ContentTypes"].OuterXml;
				case "GetListItems":
					XmlNode folderOption = method.SelectSingleNode(".//*[local-name()='Folder']");
					string folder = folderOption == null ? "" : folderOption.InnerText.Trim('/');
					folder = folder.StartsWith(Path.GetFileName(dir)) ? folder.Substring(Path.GetFileName(dir).Length).Trim('/') : ToLibrary(folder);
					StringBuilder rows = new StringBuilder();
					int count = 0;
					foreach (XmlElement item in Items.ChildNodes)
						if (SharePointHandler.Parent(item.GetAttribute("FileRef")) == folder) { rows.Append(Row(item)); count++; }
					return string.Format("<listitems xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\"><rs:data ItemCount=\"{0}\">{1}</rs:data></listitems>", count, rows);
				case "UpdateListItems":
					XmlElement batch = (XmlElement)method.SelectSingleNode(".//*[local-name()='Batch']");
					StringBuilder results = new StringBuilder("<Results>");
					foreach (XmlElement m in batch.SelectNodes("*[local-name()='Method']"))
						results.Append(Update(m, ToLibrary(batch.GetAttribute("RootFolder"))));
					Save();
					return results.Append("</Results>").ToString();
				case "UpdateList":
					foreach (XmlElement field in method.SelectNodes(".//*[local-name()='newFields']//*[local-name()='Field']"))
					{
						XmlElement added = list.CreateElement("Field");
						added.SetAttribute("Name", field.GetAttribute("DisplayName"));
						foreach (XmlAttribute attribute in field.Attributes) added.SetAttribute(attribute.Name, attribute.Value);
						list.DocumentElement["Fields"].AppendChild(added);
					}
					Save();
					return "<Results />";
				default:
					throw new Exception("Unknown method " + method.LocalName);
			}
		}

		// One method of an UpdateListItems batch: New (a folder), Update or Delete.
		string Update(XmlElement method, string rootFolder)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (XmlElement field in method.SelectNodes("*[local-name()='Field']"))
				fields[field.GetAttribute("Name")] = field.InnerText;
			string cmd = method.GetAttribute("Cmd"), error = null;
			XmlElement item = null;
			if (cmd == "New" && fields.ContainsKey("FSObjType") && fields["FSObjType"] == "1")
			{
				string fileRef = (rootFolder + "/" + fields["BaseName"]).Trim('/');
				if (Item(fileRef, "") != null)
					error = "0x8107090d;A file or folder with the name " + fileRef + " already exists.";
				else if (rootFolder != "" && Item(rootFolder, "") == null)
					error = "0x80070003;The folder " + rootFolder + " does not exist.";
				else
				{
					Directory.CreateDirectory(Path.Combine(dir, fileRef));
					item = AddItem(fileRef, true);
				}
			}
			else if (cmd == "Update" || cmd == "Delete")
			{
				item = Item(fields.ContainsKey("FileRef") ? ToLibrary(fields["FileRef"]) : null, fields.ContainsKey("ID") ? fields["ID"] : "");
				if (item == null) error = "0x81020016;Item does not exist.";
			}
			else
				error = "0x80070057;The method is not supported.";

			if (error == null && cmd == "Delete")
			{
				string fileRef = item.GetAttribute("FileRef"), path = Path.Combine(dir, fileRef);
				foreach (XmlElement child in new List<XmlElement>(GetElements(Items)))
					if (child == item || child.GetAttribute("FileRef").StartsWith(fileRef + "/")) Items.RemoveChild(child);
				if (Directory.Exists(path)) Directory.Delete(path, true);
				if (File.Exists(path)) File.Delete(path);
			}
			else if (error == null)
			{
				foreach (KeyValuePair<string, string> field in fields)
					if (field.Key != "ID" && field.Key != "FileRef" && field.Key != "FSObjType" && field.Key != "BaseName")
						SetField(item, field.Key, field.Value);
			}

			string code = error == null ? "0x00000000" : error.Substring(0, error.IndexOf(';'));
			return string.Format("<Result ID=\"{0},{1}\"><ErrorCode>{2}</ErrorCode>{3}</Result>", method.GetAttribute("ID"), cmd, code,
				error != null ? "<ErrorText>" + SharePointHandler.Escape(error.Substring(error.IndexOf(';') + 1)) + "</ErrorText>" : cmd == "Delete" ? "" : Row(item));
		}

		static IEnumerable<XmlElement> GetElements(XmlElement parent)
		{
			foreach (XmlNode node in parent.ChildNodes)
				if (node is XmlElement) yield return (XmlElement)node;
		}
	}
}
