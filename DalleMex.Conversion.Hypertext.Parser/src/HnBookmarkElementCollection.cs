/*
 * Keeps bookmarks keyed by their Id attribute, ignores a second bookmark with an Id already
 * present, and re-keys an entry when it is assigned under a different name. It serializes through
 * each bookmark's ToIndentedHnXml.
 */
using System.Text;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnBookmarkElementCollection:HnBaseNamedElementCollection
	{
		public new HnBookmarkElement this[int index]
		{
			get{ return (HnBookmarkElement)BaseGet( index ); }
		}
		public new HnBookmarkElement this[string id]
		{
			get{ return (HnBookmarkElement)BaseGet( id ); }
			// The stored key always follows the value's own Id. For example, assigning a bookmark
			// with Id "b" to this["a"] removes entry "a", then sets "b", adding it if absent.
			set
			{
				string valueId = value.Attributes.Id;
				if ( id != valueId )
					BaseRemove( id );
				
				BaseSet( valueId, value );
			}
		}

		public HnBookmarkElementCollection() {}
		
		public string[] AllIds
		{
			get{ return BaseGetAllKeys(); }
		}
		public HnBookmarkElement[] AllBookmarks
		{
			get{ return (HnBookmarkElement[])BaseGetAllValues( typeof( HnBookmarkElement ) ); }
		}
		
		public void Add( HnBookmarkElement hnBookmarkElement )
		{
			string bookmarkId = hnBookmarkElement.Attributes.Id;
			// A duplicate Id is skipped silently, so the first bookmark added under an Id stays in
			// place.
			if ( BaseGet(bookmarkId) == null )
			{
				BaseAdd( bookmarkId, hnBookmarkElement );
			}
		}
		public void Remove( HnBookmarkElement hnBookmarkElement )
		{
			BaseRemove( hnBookmarkElement.Attributes.Id );
		}
		public override string ToHnXml()
		{
			return ToHnXml( "" );
		}
		/// <summary>
		/// Uses ToIndentedHnXml rather than the element's ToHnXml used by the base class.
		/// </summary>
		public override string ToHnXml( string indent )
		{
			StringBuilder xmlBuilder = new StringBuilder();
			for( int i=0, ubound = Count ; i<ubound ; i++)
			{
				xmlBuilder.Append( this[i].ToIndentedHnXml( indent ) );
			}
			return xmlBuilder.ToString();
		}
	}
}
