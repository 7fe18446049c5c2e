/*
 * Stores named HnAttribute objects in insertion order and serializes them by concatenating each
 * attribute's own output. Element attribute sets derive from it and pre-populate the names they
 * expect. Typed properties in those subclasses read these names back, and the CopyTo overloads
 * merge one set into another. The table-cell subclass also nests a paragraph attribute set, which
 * its CopyTo and ToHnXml overloads carry along.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Specialized;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnAttributeCollection:NameObjectCollectionBase
	{
		#region constructor

		public HnAttributeCollection() {}

		#endregion

		public HnAttribute this[int index]
		{
			get{ return (HnAttribute)BaseGet( index ); }
		}
		public HnAttribute this[string attributeName]
		{
			get{ return (HnAttribute)BaseGet( attributeName ); }
			// Keys the entry by the value's Name. When that differs from the index key, the old
			// entry is removed before the value is stored.
			set
			{
				if ( attributeName != value.Name )
					BaseRemove( attributeName );
				
				BaseSet( value.Name, value );
			}
		}
		public string[] AllAttributeNames
		{
			get{ return BaseGetAllKeys(); }
		}
		public HnAttribute[] AllAttributes
		{
			get{ return (HnAttribute[])BaseGetAllValues( typeof( HnAttribute ) ); }
		}

		public void Add( HnAttribute hnAttribute )
		{
			BaseAdd( hnAttribute.Name, hnAttribute );
		}
		public void AddRange( HnAttribute[] hnAttributes )
		{
			for(int i=0, ubound = hnAttributes.Length; i < ubound; i++)
				BaseAdd( hnAttributes[i].Name, hnAttributes[i] );
		}
		/// <summary>
		/// Merges this set into ac. Names ac already had are replaced, and other names are
		/// appended. The list of ac's names is taken once, before the loop starts.
		/// </summary>
		public void CopyTo( HnAttributeCollection ac)
        {
			StringCollection sc = new StringCollection();
			sc.AddRange( ac.AllAttributeNames );
			for(int i=0, ubound = Count; i<ubound; i++)
			{
				if ( sc.Contains(this[i].Name) )
					ac[ this[i].Name ] = new HnAttribute( this[i].Name, this[i] );
				else
					ac.Add( new HnAttribute( this[i].Name, this[i] ) );
			}
		}
		/// <summary>
		/// When noEmptyValues is true, source attributes whose Value is null or "" are skipped.
		/// Their counterparts in ac keep their current values.
		/// </summary>
		public void CopyTo( HnAttributeCollection ac , bool noEmptyValues)
		{
			StringCollection sc = new StringCollection();
			sc.AddRange( ac.AllAttributeNames );
			int i, ubound;
			if(noEmptyValues==false)
			{
				for(i=0, ubound = Count; i<ubound; i++)
				{
					if ( sc.Contains(this[i].Name) )
						ac[ this[i].Name ] = new HnAttribute( this[i].Name, this[i] );
					else
						ac.Add( new HnAttribute( this[i].Name, this[i] ) );
				}
			}
			else
			{
				for(i=0, ubound = Count; i<ubound; i++)
				{
					if (this[i].Value != null && this[i].Value != "")
					{
						if ( sc.Contains(this[i].Name) )
							ac[ this[i].Name ] = new HnAttribute( this[i].Name, this[i] );
						else
							ac.Add( new HnAttribute( this[i].Name, this[i] ) );
					}
				}
			}
		}
		/// <summary>
		/// When noNewAttributes is true, only names ac already holds are overwritten, and ac never
		/// grows. For example, with source {a=1, b=2} and ac {a=""}, only a is updated.
		/// </summary>
		public void CopyTo( HnAttributeCollection ac , bool noEmptyValues, bool noNewAttributes)
		{
			StringCollection sc = new StringCollection();
			sc.AddRange( ac.AllAttributeNames );
			int i, ubound;
			if(noEmptyValues==false)
			{
				for(i=0, ubound = Count; i<ubound; i++)
				{
					if ( sc.Contains(this[i].Name) )
						ac[ this[i].Name ] = new HnAttribute( this[i].Name, this[i] );
					else if (noNewAttributes==false)
						ac.Add( new HnAttribute( this[i].Name, this[i] ) );
				}
			}
			else
			{
				for(i=0, ubound = Count; i<ubound; i++)
				{
					if (this[i].Value != null && this[i].Value != "")
					{
						if ( sc.Contains(this[i].Name) )
							ac[ this[i].Name ] = new HnAttribute( this[i].Name, this[i] );
						else if (noNewAttributes==false)
							ac.Add( new HnAttribute( this[i].Name, this[i] ) );
					}
				}
			}
		}
		/// <summary>
		/// Blanks the Value of each attribute here that is the very same object ac holds under that
		/// name. Equal but distinct objects keep their values.
		/// </summary>
		public void Subtract(HnAttributeCollection ac)
		{
			StringCollection sc = new StringCollection();
			sc.AddRange( ac.AllAttributeNames );
			for(int i=0, ubound = Count; i<ubound; i++)
			{
				if (this[i]==ac[this[i].Name])
					this[i].Value="";
			}
		}
		/// <summary>
		/// NameObjectCollectionBase has no positional insert, so the collection is rebuilt. The
		/// index is clamped to 0..Count. For example, with 3 attributes, index 5 appends at the end
		/// and index -2 puts the new attribute first.
		/// </summary>
		public void Insert( int index, HnAttribute hnAttribute )
		{
			HnAttribute [] originalArray = AllAttributes;

			if (index < 0)
				index = 0;
			if (index >= originalArray.Length )
				index = originalArray.Length;

			BaseClear();
			
			int i = 0;
			for( ; i < index ; i++ )
				BaseAdd( originalArray[i].Name, originalArray[i] );
			BaseAdd( hnAttribute.Name, hnAttribute );
			for( i = index; i < originalArray.Length ; i++ )
				BaseAdd( originalArray[i].Name, originalArray[i] );			
		}
		/// <summary>
		/// Works like the single insert, but places the whole array, in order, at the clamped
		/// position.
		/// </summary>
		public void Insert( int index, params HnAttribute[] hnAttributes )
		{
			HnAttribute [] originalArray = AllAttributes;

			if (index < 0)
				index = 0;
			if (index >= originalArray.Length )
				index = originalArray.Length;

			BaseClear();
			
			int i = 0;
			for( ; i < index ; i++ )
				BaseAdd( originalArray[i].Name, originalArray[i] );
			for( i = 0; i < hnAttributes.Length ; i++ )
				BaseAdd( hnAttributes[i].Name, hnAttributes[i] );
			for( i = index; i < originalArray.Length ; i++ )
				BaseAdd( originalArray[i].Name, originalArray[i] );			
		}
		/// <summary>
		/// Replaces all current entries with the XML node's attributes. Each entry is keyed by
		/// LocalName, so any namespace prefix is dropped.
		/// </summary>
		public virtual void Load( XmlAttributeCollection attributes )
		{
			BaseClear();
			for(int i=0, ubound = attributes.Count; i < ubound; i++)
			{
				BaseAdd( attributes[i].LocalName , new HnAttribute( attributes[i].LocalName, attributes[i].Value ) );
			}
		}
		public void Remove(int index)
		{
			BaseRemoveAt(index);
		}
		public void Remove(string attributeName)
		{
			BaseRemove(attributeName);
		}
		public void Remove(HnAttribute hnAttribute)
		{
			BaseRemove(hnAttribute.Name);
		}
		/// <summary>
		/// Unlike Load, this keeps every entry and name and only empties the values. Subclass
		/// properties that look attributes up by name therefore keep working.
		/// </summary>
		public void Clear()
		{
			for(int i = 0, ubound = Count; i<ubound; i++)
				this[i].Value="";
		}
		public virtual string ToHnXml()
		{
			StringBuilder xmlBuilder = new StringBuilder();
			for(int i = 0, ubound = Count; i<ubound; i++)
			{	
				xmlBuilder.Append( this[i].ToHnXml() );
			}
			return xmlBuilder.ToString();
		}
	}
    
	/// <summary>
	/// Pre-populates the cell attribute names its properties rely on. Looking up a name that is
	/// absent returns null, and reading .Value from that throws.
	/// </summary>
	public class HnTableCellAttributeCollection : HnAttributeCollection
	{

		/// <summary>
		/// Nested paragraph formatting for the cell, created in the constructor. The CopyTo
		/// overloads and ToHnXml carry it along.
		/// </summary>
		protected HnParagraphAttributeCollection paragraphStyle;

		public string Border		
		{	
			get{ return this["border"].Value; }
			set{ this["border"].Value = value; }
		}
		public string BorderLeft	
		{	
			get{ return this["borderLeft"].Value; }
			set{ this["borderLeft"].Value = value; }
		}
		public string BorderTop		
		{	
			get{ return this["borderTop"].Value; }
			set{ this["borderTop"].Value = value; }
		}
		public string BorderRight	
		{	
			get{ return this["borderRight"].Value; }
			set{ this["borderRight"].Value = value; }
		}
		public string BorderBottom	
		{	
			get{ return this["borderBottom"].Value; }
			set{ this["borderBottom"].Value = value; }
		}
		public string PaddingLeft	
		{	
			get{ return this["paddingLeft"].Value; }
			set{ this["paddingLeft"].Value = value; }
		}
		public string PaddingTop	
		{	
			get{ return this["paddingTop"].Value; }
			set{ this["paddingTop"].Value = value; }
		}
		public string PaddingRight	
		{	
			get{ return this["paddingRight"].Value; }
			set{ this["paddingRight"].Value = value; }
		}
		public string PaddingBottom	
		{	
			get{ return this["paddingBottom"].Value; }
			set{ this["paddingBottom"].Value = value; }
		}
		public string Width			
		{	
			get{ return this["width"].Value; }
			set{ this["width"].Value = value; }
		}
		public string RowSpan		
		{	
			get{ return this["rowSpan"].Value; }
			set{ this["rowSpan"].Value = value; }
		}
		public string ColSpan		
		{	
			get{ return this["colSpan"].Value; }
			set{ this["colSpan"].Value = value; }
		}
		public string Align			
		{	
			get{ return this["align"].Value; }
			set{ this["align"].Value = value; }
		}
		public string VerticalAlign	
		{	
			get{ return this["vAlign"].Value; }
			set{ this["vAlign"].Value = value; }
		}
		public string BackgroundColor
		{	
			get{ return this["backgroundColor"].Value; }
			set{ this["backgroundColor"].Value = value; }
		}
		public string ParagraphStyleId
		{	
			get{ return this["paragraphStyleId"].Value; }
			set{ this["paragraphStyleId"].Value = value; }
		}
		public HnParagraphAttributeCollection ParagraphStyle
		{	
			get{ return paragraphStyle; }
		}

		public HnTableCellAttributeCollection()
		{ 
			this.Add( new HnAttribute("border") );
			this.Add( new HnAttribute("borderLeft") );
			this.Add( new HnAttribute("borderTop") );
			this.Add( new HnAttribute("borderRight") );
			this.Add( new HnAttribute("borderBottom") );
			this.Add( new HnAttribute("paddingLeft") );
			this.Add( new HnAttribute("paddingTop") );
			this.Add( new HnAttribute("paddingRight") );
			this.Add( new HnAttribute("paddingBottom") );
			this.Add( new HnAttribute("width") );
			this.Add( new HnAttribute("rowSpan") );
			this.Add( new HnAttribute("colSpan") );
			this.Add( new HnAttribute("align") );
			this.Add( new HnAttribute("vAlign") );
			this.Add( new HnAttribute("backgroundColor") );
			this.Add( new HnAttribute("paragraphStyleId") );

			paragraphStyle = new HnParagraphAttributeCollection();
		}

		/// <summary>
		/// Copies both the cell's own attributes and its paragraph attributes into tcac, using the
		/// same merge rules for each.
		/// </summary>
		public void CopyTo( HnTableCellAttributeCollection tcac ) 
		{
			base.CopyTo(tcac);
			paragraphStyle.CopyTo( tcac.paragraphStyle );
		}
		public void CopyTo( HnTableCellAttributeCollection tcac, bool noEmptyValues ) 
		{
			base.CopyTo(tcac, noEmptyValues);
			paragraphStyle.CopyTo( tcac.paragraphStyle, noEmptyValues );
		}
		public void CopyTo( HnTableCellAttributeCollection tcac, bool noEmptyValues, bool noNewAttributes ) 
		{
			base.CopyTo(tcac, noEmptyValues, noNewAttributes);
			paragraphStyle.CopyTo( tcac.paragraphStyle, noEmptyValues, noNewAttributes );
		}
        /// <summary>
        /// Copies only the cell-level attributes and leaves tcac's paragraph style untouched.
        /// CopyOnlyParagraphAttributesTo below does the reverse.
        /// </summary>
        public void CopyOnlyCellAttributesTo( HnTableCellAttributeCollection tcac, bool noEmptyValues, bool noNewAttributes ) 
		{
			base.CopyTo(tcac, noEmptyValues, noNewAttributes);
		}
        public void CopyOnlyParagraphAttributesTo( HnParagraphAttributeCollection pac, bool noEmptyValues, bool noNewAttributes ) 
		{
			paragraphStyle.CopyTo(pac, noEmptyValues, noNewAttributes);
		}
		
		/// <summary>
		/// Writes three parts in order: the cell attributes, the paragraph attributes prefixed with
		/// "para", and the paragraph's character style attributes.
		/// </summary>
		public override string ToHnXml()
		{
			StringBuilder xmlBuilder = new StringBuilder();

			for(int i = 0, ubound = this.Count; i<ubound; i++)
				xmlBuilder.Append( this[i].ToHnXml() );

			for(int i = 0, ubound = paragraphStyle.Count; i<ubound; i++)
				xmlBuilder.Append( paragraphStyle[i].ToPrefixedHnXml("para", true) );

			xmlBuilder.Append( paragraphStyle.CharacterStyle.ToHnXml() );

			return xmlBuilder.ToString();
		}
	}
}
