/*
 * Collects the block-level nodes of a content area, where the typed Add overloads limit the list
 * to paragraphs, lists, tables, bookmarks, comments and inner content elements, each returning the
 * index at which the node was stored.
 */
namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnBlockContents : HnBaseElementCollection
	{
		public HnBlockContents() : base()
		{
		}

		public int Add(HnParagraphElement hnElement)
		{
			return List.Add(hnElement);
		}

		public int Add(HnListElement hnElement)
		{
			return List.Add(hnElement);
		}		

		public int Add(HnTableElement hnElement)
		{
			return List.Add(hnElement);
		}

		public int Add(HnBookmarkElement hnElement)
		{
			return List.Add(hnElement);
		}

		public int Add(HnCommentElement hnElement)
		{
			return List.Add(hnElement);
		}

		public int Add(HnInnerContentElement hnElement)
		{
			return List.Add(hnElement);
		}
	}
}
