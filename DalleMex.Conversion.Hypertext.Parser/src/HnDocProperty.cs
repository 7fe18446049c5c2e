/*
 * Holds document properties as plain name, type and value triples, plus a collection that keys
 * each property by its Name. Callers fill a property and then add it. The property's Name at that
 * moment becomes its lookup key, and that key does not follow later changes to Name.
 */
using System;
using System.Collections.Specialized;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnDocProperty
	{
		protected string propertyName;
		protected string propertyType;
		protected string propertyValue;

		public string Name
		{
			get{ return propertyName; }
			set{ propertyName = value; }
		}
		public string Type
		{
			get{ return propertyType; }
			set{ propertyType = value; }
		}
		public string Value
		{
			get{ return propertyValue; }
			set{ propertyValue = value; }
		}

		public HnDocProperty() {}
	}

	public class HnDocPropertyCollection:System.Collections.Specialized.NameObjectCollectionBase
	{
		#region constructor

		public HnDocPropertyCollection() {}

		#endregion

		public HnDocProperty this[int index]
		{
			get{ return (HnDocProperty)BaseGet( index ); }
		}
		public HnDocProperty this[string propertyName]
		{
			get{ return (HnDocProperty)BaseGet( propertyName ); }
			// If the value's Name differs from the index key, the entry under the old key is
			// dropped first. The value is then stored under its own Name, so key and Name stay
			// matched.
			set
			{
				if ( propertyName != value.Name )
					BaseRemove( propertyName );
				
				BaseSet( value.Name, value );
			}
		}
		public string[] AllValues
		{
			get{ return BaseGetAllKeys(); }
		}
		public HnDocProperty[] AllProperties
		{
			get{ return (HnDocProperty[])BaseGetAllValues( typeof( HnDocProperty ) ); }
		}

		/// <summary>
		/// BaseAdd does not reject an existing name. A second property with the same Name is stored
		/// too, and lookup by name returns the first one.
		/// </summary>
		public void Add( HnDocProperty hnDocProperty )
		{
			BaseAdd( hnDocProperty.Name, hnDocProperty );
		}
		public void AddRange( HnDocProperty[] hnDocProperties )
		{
			for(int i=0, ubound = hnDocProperties.Length; i < ubound; i++)
				BaseAdd( hnDocProperties[i].Name, hnDocProperties[i] );
		}
	}
}
