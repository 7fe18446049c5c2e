/*
 * Serves as the shared base for name-keyed element collections, storing HnElement values in a
 * NameObjectCollectionBase and serializing them in insertion order. Subclasses add typed indexers
 * and keying rules, and may replace both ToHnXml overloads.
 */
using System.Xml.Schema;
using System.Text;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public abstract class HnBaseNamedElementCollection:System.Collections.Specialized.NameObjectCollectionBase
	{
		public virtual HnElement this[int index]
		{
			get{ return (HnElement)BaseGet( index ); }
		}

		public HnBaseNamedElementCollection()
		{
		}
		
		public virtual string[] AllKeys
		{
			get { return BaseGetAllKeys(); }
		}
		public virtual HnElement[] AllElements
		{
			get{ return (HnElement[])BaseGetAllValues( typeof( HnElement ) ); }
		}
		
		public virtual void Clear()
		{
			BaseClear();
		}
		public virtual string ToHnXml()
		{
			return ToHnXml( "" );
		}
		/// <summary>
		/// Concatenates each element's ToHnXml output, passing every element the same indent. An
		/// empty collection yields an empty string.
		/// </summary>
		public virtual string ToHnXml( string indent )
		{
			StringBuilder xmlBuilder = new StringBuilder();
			for( int i=0, ubound = Count; i<ubound ;i++)
			{
				xmlBuilder.Append( this[i].ToHnXml( indent ) );
			}
			return xmlBuilder.ToString();
		}
	}
}
