/*
 * Container element "bookmarks" that holds a list of bookmark elements and writes them between an
 * opening and a closing tag, one extra space deeper. Through IHnParentElement it exposes the
 * bookmarks as generic child nodes that can be read, replaced all at once or removed one at a
 * time. It supports both shallow and deep cloning of the list.
 */
using System;
using System.Text;
using System.Xml;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Represents a bookmark element.
	/// </summary>
	/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnBookmarksElement"]/*' />
	public class HnBookmarksElement : HnElement, IHnParentElement
	{
		#region Public Constants
		public const string ElementName = "bookmarks";
		#endregion

		#region Private data - Instance variables
		/// <summary>
		/// Holds only HnBookmarkElement items. The Children setter and RemoveChild keep it that
		/// way, the first by casting and the second by filtering.
		/// </summary>
		protected HnBookmarkElementCollection bookmarkList = new HnBookmarkElementCollection();
		#endregion

		public override string TagName
		{
			get { return ElementName; }
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnBookmarksElement"]/Member[@name="List"]/*' />
		public HnBookmarkElementCollection List
		{
			get { return bookmarkList; }
			set { bookmarkList = value; }
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnBookmarksElement"]/Constructor[@name="HnFootnotesElement"]/*' />
		public HnBookmarksElement()
		{
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnBookmarksElement"]/Constructor[@name="HnBookmarksElement"]/*' />
		internal HnBookmarksElement(HnBookmarksElement hnElement)
		{
			// Shares the source's list object instead of copying it; Clone replaces it right
			// after.
			bookmarkList = hnElement.bookmarkList;
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnBookmarksElement"]/Member[@name="Clone"]/*' />
		internal override HnNode Clone(bool deep)
		{
			HnBookmarksElement rc = new HnBookmarksElement(this);
			// Detaches the clone from the original's list, so a shallow clone starts with no
			// bookmarks.
			rc.bookmarkList = new HnBookmarkElementCollection();

			if (deep)
			{
				for (int i = 0, bookmarksCount = bookmarkList.Count; i < bookmarksCount; i++)
					rc.bookmarkList.Add((HnBookmarkElement)bookmarkList[i].Clone(deep));
			}
			
			return rc;
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnBookmarksElement"]/Member[@name="ToHnXml"]/*' />
		public override string ToHnXml(string indent)
		{
			if (Ignore)
				return "";

			// An empty list emits nothing at all, not an empty pair of tags.
			if (bookmarkList.Count < 1)
				return "";

			StringBuilder rc = new StringBuilder();

			rc.Append(indent).Append("<").Append(FullQualifiedTagName).Append(">").Append(Environment.NewLine);
			rc.Append(bookmarkList.ToHnXml(indent + " "));
			rc.Append(indent).Append("</").Append(FullQualifiedTagName).Append(">").Append(Environment.NewLine);

			return rc.ToString();
		}


		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnBookmarksElement"]/Member[@name="Load"]/*' />
		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnBookmarksElement"]/Member[@name="Children"]/*' />
		public HnNode[] Children
		{
			get { return bookmarkList.AllBookmarks; }
			set 
			{ 
				// The list is cleared before the casts run. A node in value that is not a bookmark
				// throws InvalidCastException and leaves only the bookmarks that came before it.
				bookmarkList.Clear();

				for (int i = 0, childrenCount = value.Length; i < childrenCount; i++)
					bookmarkList.Add((HnBookmarkElement)value[i]);
			}
		}
		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnBookmarksElement"]/Member[@name="RemoveChild"]/*' />
		public void RemoveChild(HnNode childNode)
		{
			// Nodes of other types are ignored.
			if (childNode is HnBookmarkElement)
				bookmarkList.Remove((HnBookmarkElement)childNode);
		}
	}
}
