/*
 * Loads an EPUB's package document through META-INF/container.xml, parses its manifest items and
 * spine itemrefs into editable lists, and writes both files back so the package sits at the folder
 * root as content.opf. The constructor replaces the manifest and spine contents with random
 * placeholder strings and keeps the rest of the package XML as text. Save later swaps those
 * placeholders for the lists as they are at that time. Between the two, ApplyPrefix renames ids
 * and hrefs under a prefix and AppendOpf pulls content items from another instance, so several
 * packages can be merged into one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml;
using log4net;

namespace DalleMex.Conversion.Hypertext.EPub
{
	/// <summary>
	/// EPubOpf
	/// </summary>
	public class HNEPubOpf
	{
		#region " privates "

		private static readonly ILog log =
			LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Name the package gets when saved; container.xml is rewritten to point at it, and
		/// ApplyPrefix renames the package's own manifest entry to it.
		/// </summary>
		public const string EPubOpfFileName = "content.opf";

		/// <summary>
		/// Folder holding the unpacked EPUB; Save writes container.xml and content.opf under it.
		/// </summary>
		private string zipFolderPath;
		/// <summary>
		/// container.xml text with the package path already replaced by EPubOpfFileName, written
		/// back unchanged by Save.
		/// </summary>
		private string containerDocumentXml;
		/// <summary>
		/// Package XML text whose manifest and spine contents are the placeholder strings below.
		/// </summary>
		private string opfDocumentXml;

		/// <summary>
		/// Random 32-hex-digit markers (Guid format "N") that stand in for the manifest and spine
		/// children in opfDocumentXml until Save substitutes the lists.
		/// </summary>
		private string manifestInnerXml;
		private string spineInnerXml;

		/// <summary>
		/// Folder of the package relative to the EPUB root, e.g. "OEBPS" for "OEBPS/content.opf",
		/// or empty when the package sits at the root; ApplyPrefix uses it to keep hrefs
		/// resolvable.
		/// </summary>
		private string epubRelativeUrl;

		private List<ManifestItem> manifestItems = new List<ManifestItem>();
		private List<SpineItemRef> spineItemRefs = new List<SpineItemRef>();

		public List<ManifestItem> ManifestItems {
			get {
				return manifestItems;
			}
			set {
				manifestItems = value;
			}
		}

		public List<SpineItemRef> SpineItemRefs {
			get {
				return spineItemRefs;
			}
			set {
				spineItemRefs = value;
			}
		}

		#endregion

		#region " constructors "

		/// <summary>
		/// Creates an EPubOpf object from an epub zip folder.
		/// </summary>
		public HNEPubOpf(string zipFolderPath)
		{
			this.zipFolderPath = zipFolderPath;

			// path of container.xml
			string containerFilePath = Path.Combine(Path.Combine(zipFolderPath, "META-INF"), "container.xml");
			XmlDocument containerDocument = new XmlDocument();
			// With no resolver, external resources referenced by the file are not fetched.
			containerDocument.XmlResolver = null;
			// Whitespace is kept so the text written back by Save keeps its layout.
			containerDocument.PreserveWhitespace = true;
			using (FileStream containerXmlStream = new FileStream(containerFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
			{
				containerDocument.Load(containerXmlStream);
			}

			XmlNamespaceManager xmlns = new XmlNamespaceManager(containerDocument.NameTable);
			// The "_" prefix maps the container namespace so XPath can match the namespaced
			// elements.
			xmlns.AddNamespace("_", "urn:oasis:names:tc:opendocument:xmlns:container");

			// path of opf file
			string opfRelativePath = containerDocument.SelectSingleNode("/_:container/_:rootfiles/_:rootfile[@media-type='application/oebps-package+xml']/@full-path", xmlns).Value;
			string opfFilePath = Path.Combine(zipFolderPath, opfRelativePath);
			// Rejects a full-path such as "../x.opf" that would resolve outside the EPUB folder,
			// before any file is opened from it.
			if (!isInsideFolder(zipFolderPath, opfFilePath))
			{
				throw new InvalidDataException(String.Format("Package path '{0}' lies outside the epub folder", opfRelativePath));
			}

			// Example: "OEBPS/text/book.opf" contains a slash, so the text before the last slash,
			// "OEBPS/text", becomes epubRelativeUrl; "book.opf" gives an empty string.
			int slashIndex = opfRelativePath.IndexOf('/');

			if (slashIndex > -1)
				epubRelativeUrl = opfRelativePath.Substring(0, opfRelativePath.LastIndexOf('/'));
			else
				epubRelativeUrl = "";
			// save container.xml document
			containerDocumentXml = containerDocument.OuterXml.Replace(opfRelativePath, EPubOpfFileName);

			// load opf file
			XmlDocument opfDocument = new XmlDocument();
			opfDocument.XmlResolver = null;
			opfDocument.PreserveWhitespace = true;
			using (FileStream opfStream = new FileStream(opfFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
			{
				opfDocument.Load(opfStream);
			}

			xmlns = new XmlNamespaceManager(opfDocument.NameTable);
			xmlns.AddNamespace("_", "http://www.idpf.org/2007/opf");

			// parse manifest
			XmlNode manifestNode = opfDocument.SelectSingleNode("/_:package/_:manifest", xmlns);
			// Each item must carry id, href and media-type attributes; ManifestItem reads them
			// directly, so a missing one ends the constructor with an exception.
			XmlNodeList nodes = manifestNode.SelectNodes("_:item", xmlns);
			for (int j = 0, cj = nodes.Count; j < cj; j++)
			{
				this.manifestItems.Add(new ManifestItem(nodes[j]));
			}

			// The manifest's children are replaced by a fresh GUID string so Save can find the
			// spot by plain text replacement in the serialized document.
			this.manifestInnerXml = Guid.NewGuid().ToString("N");
			manifestNode.InnerXml = this.manifestInnerXml;

			// parse spine
			XmlNode spineNode = opfDocument.SelectSingleNode("/_:package/_:spine", xmlns);
			// Itemrefs are parsed the same way; only idref is required.
			nodes = spineNode.SelectNodes("_:itemref", xmlns);
			for (int j = 0, cj = nodes.Count; j < cj; j++)
			{
				this.spineItemRefs.Add(new SpineItemRef(nodes[j]));
			}

			this.spineInnerXml = Guid.NewGuid().ToString("N");
			spineNode.InnerXml = this.spineInnerXml;

			// save opf document
			this.opfDocumentXml = opfDocument.OuterXml;
		}

		#endregion

		#region " helpers "

		/// <summary>
		/// True when filePath resolves under folderPath. The appended separator keeps a sibling
		/// such as "/books/a2/x" from passing for root "/books/a"; an empty folder means the
		/// current directory, and case is ignored.
		/// </summary>
		private static bool isInsideFolder(string folderPath, string filePath)
		{
			string root = Path.GetFullPath(String.IsNullOrEmpty(folderPath) ? "." : folderPath)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(filePath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		#endregion

		#region " publics "

		/// <summary>
		/// Moves this package's content under a folder named by prefix: each content item gets id
		/// "prefix_id" and href prefix/epubRelativeUrl/href. For example, prefix "b1", id "ch1",
		/// href "ch1.xhtml" and epubRelativeUrl "OEBPS" give "b1_ch1" and "b1/OEBPS/ch1.xhtml".
		/// Items ending in .opf or .ncx are pointed at the fixed root names instead and keep their
		/// ids. Any exception is swallowed, leaving the changes made so far in place.
		/// </summary>
		public void ApplyPrefix(string prefix)
		{
			try
			{
				StringCollection unprefixedIds = new StringCollection();
				for (int j = 0, cj = manifestItems.Count; j < cj; j++)
				{
					ManifestItem item = manifestItems[j];
					if (item.Href.EndsWith(".opf"))
					{
						item.Href = EPubOpfFileName;
						unprefixedIds.Add(item.Id);
					}
					else if (item.Href.EndsWith(".ncx"))
					{
						item.Href = HNEPubNcx.EPubNcxFileName;
						unprefixedIds.Add(item.Id);
					}
					else
					{
						item.Id = String.Format("{0}_{1}", prefix, item.Id);
						if (String.IsNullOrEmpty(epubRelativeUrl))
						{
							item.Href = String.Format("{0}/{1}", prefix, item.Href);
						}
						else
						{
							item.Href = String.Format("{0}/{1}/{2}", prefix, epubRelativeUrl, item.Href);
						}
					}
				}

				for (int j = 0, cj = spineItemRefs.Count; j < cj; j++)
				{
					SpineItemRef itemRef = spineItemRefs[j];
					// Idrefs naming the unprefixed .opf/.ncx items stay unchanged so they still
					// match their manifest ids.
					if (!unprefixedIds.Contains(itemRef.IdRef))
					{
						itemRef.IdRef = String.Format("{0}_{1}", prefix, itemRef.IdRef);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Appends the other package's manifest items and spine itemrefs to this one, leaving out
		/// its .opf and .ncx items and any itemref pointing at them. The same item objects are
		/// added, not copies, and duplicate ids are not checked; exceptions are swallowed.
		/// </summary>
		public void AppendOpf(HNEPubOpf epubOpf)
		{
			try
			{
				StringCollection ignoredIds = new StringCollection();
				for (int j = 0, cj = epubOpf.manifestItems.Count; j < cj; j++)
				{
					ManifestItem item = epubOpf.manifestItems[j];
					if (item.Href.EndsWith(".opf") || item.Href.EndsWith(".ncx"))
					{
						ignoredIds.Add(item.Id);
						continue;
					}

					manifestItems.Add(item);
				}

				for (int j = 0, cj = epubOpf.spineItemRefs.Count; j < cj; j++)
				{
					SpineItemRef itemRef = epubOpf.spineItemRefs[j];
					if (!ignoredIds.Contains(itemRef.IdRef))
					{
						spineItemRefs.Add(itemRef);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Saves the current settings.
		/// </summary>
		public void Save()
		{
			// Writes container.xml and content.opf under zipFolderPath, the latter with each
			// manifest item and itemref serialized one per line in place of the placeholders.
			// Because opfDocumentXml itself is overwritten, a second Save finds no placeholder and
			// writes the lists from the first call.
			string containerFolder = Path.Combine(zipFolderPath, "META-INF");
			if (!Directory.Exists(containerFolder))
			{
				Directory.CreateDirectory(containerFolder);
			}

			using (StreamWriter wr = new StreamWriter(new FileStream(Path.Combine(containerFolder, "container.xml"), FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete), Encoding.UTF8))
			{
				wr.Write(this.containerDocumentXml);
			}

			if (!Directory.Exists(zipFolderPath))
			{
				Directory.CreateDirectory(zipFolderPath);
			}

			using (StreamWriter wr = new StreamWriter(new FileStream(Path.Combine(zipFolderPath, EPubOpfFileName), FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete), Encoding.UTF8))
			{
				StringBuilder sb = new StringBuilder();
				for (int j = 0, cj = manifestItems.Count; j < cj; j++)
				{
					sb.AppendLine(manifestItems[j].ToXml());
				}

				opfDocumentXml = opfDocumentXml.Replace(manifestInnerXml, sb.ToString());

				sb = new StringBuilder();
				for (int j = 0, cj = spineItemRefs.Count; j < cj; j++)
				{
					sb.AppendLine(spineItemRefs[j].ToXml());
				}

				opfDocumentXml = opfDocumentXml.Replace(spineInnerXml, sb.ToString());


				wr.Write(this.opfDocumentXml);
			}
		}

		#endregion

		#region " subclasses "

		public class ManifestItem
		{
			public string Id;
			public string Href;
			public string MediaType;

			public ManifestItem(XmlNode node)
			{
				Id = node.Attributes["id"].Value;
				Href = node.Attributes["href"].Value;
				MediaType = node.Attributes["media-type"].Value;
			}

			public string ToXml()
			{
				// Attribute values are escaped for XML and delimited by single quotes.
				return String.Format("<item id='{0}' href='{1}' media-type='{2}'/>", SecurityElement.Escape(Id), SecurityElement.Escape(Href), SecurityElement.Escape(MediaType));
			}
		}

		public class SpineItemRef
		{
			public string IdRef;
			public string Linear;

			public SpineItemRef(XmlNode node)
			{
				IdRef = node.Attributes["idref"].Value;
				// linear is optional; without it Linear stays null.
				if (node.Attributes["linear"] != null)
				{
					Linear = node.Attributes["linear"].Value;
				}
			}

			public string ToXml()
			{
				// With no linear attribute in the source, Linear is null and the attribute is
				// omitted.
				if (Linear == null)
				{
					return String.Format("<itemref idref='{0}'/>", IdRef);
				}
				return String.Format("<itemref idref='{0}' linear='{1}'/>", IdRef, Linear);
			}
		}

		#endregion
	}
}
