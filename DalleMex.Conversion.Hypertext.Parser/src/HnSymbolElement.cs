/*
 * Represents a self-closing symbol element. Its attributes name the symbol either by a symbol type
 * or by a hex value plus a font name. When serialized inside a parent without a revision id, the
 * element also records its own revision id as an attribute.
 */
using System;
using System.Xml;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnSymbolElement : HnElement
	{
		public const string ElementName = "symbol";
		
		protected HnSymbolElementAttributes attributes;

		public override string TagName
		{
			get { return ElementName; }
		}
        /// <summary>
        /// A symbol counts as a single space in extracted text.
        /// </summary>
        public override string InnerText
        {
            get { return " "; }
        }

		public HnSymbolElementAttributes Attributes
		{
			get{ return this.attributes; }
		}
        
		/// <summary>
		/// Stores the symbol type as its name, resolved by HnSymbolTypeAttribute.GetName, in an
		/// optional "special" attribute.
		/// </summary>
		public HnSymbolElement( HnSymbolTypes hnSymbolType ) 
		{
			this.attributes = new HnSymbolElementAttributes( DalleMex.Conversion.Hypertext.Parser.SimpleTypes.HnSymbolTypeAttribute.GetName( hnSymbolType ) );
		}
		public HnSymbolElement( string hexValue, string fontName ) 
		{
			this.attributes = new HnSymbolElementAttributes( hexValue, fontName );
		}
		/// <summary>
		/// The target starts with an empty "special" attribute, and CopyTo then overwrites or adds
		/// the source's attributes. A copy of a hex/font symbol therefore also carries an empty
		/// "special".
		/// </summary>
		internal HnSymbolElement( HnSymbolElement hnElement ) 
		{
			this.attributes = new HnSymbolElementAttributes();
			hnElement.attributes.CopyTo( this.attributes );
		}
		
		internal override HnNode Clone( bool deep )
		{		
			return new HnSymbolElement( this );
		}

		public override string ToHnXml( string indent )
		{
			if (Ignore)
				return "";

			// Adds "revId" only when the element has a revision id, no "revId" attribute yet, and
			// no parent carrying a revision id. The attribute stays on the element, so later calls
			// skip this step.
			if ( revisionId != null && this.attributes["revId"] == null && ( this.ParentNode == null || this.ParentNode.RevisionId == null ) )
				this.attributes.Insert( 0, new HnAttribute( "revId", revisionId, HnAttributeUsageTypes.Optional ) );

			System.Text.StringBuilder xmlBuilder = new System.Text.StringBuilder();

			// No indent or newline is written, so the symbol stays inline with the surrounding
			// text.
			xmlBuilder.Append( "<" ).Append( FullQualifiedTagName );
			xmlBuilder.Append( attributes.ToHnXml() ).Append(" />");

			return xmlBuilder.ToString();
		}
		
		internal override void Load( XmlNode xmlNode , HnDocument hnDocument ) {}
	

		#region child classes

		public class HnSymbolElementAttributes:HnAttributeCollection
		{
			public string HexValue
			{	
				get{ return this["hexValue"].Value; }
			}
			public string FontName
			{	
				get{ return this["fontName"].Value; }
			}
			public string Special
			{	
				get{ return this["special"].Value; }
			}

			internal HnSymbolElementAttributes()
			{
				this.Add( new HnAttribute("special", HnAttributeUsageTypes.Optional) );
			}
			public HnSymbolElementAttributes( string special )
			{
				this.Add( new HnAttribute("special", special, DalleMex.Conversion.Hypertext.Parser.SimpleTypes.HnAttributeUsageTypes.Optional) );
			}
			public HnSymbolElementAttributes( string hexValue, string fontName )
			{
				this.Add( new HnAttribute("hexValue", hexValue, DalleMex.Conversion.Hypertext.Parser.SimpleTypes.HnAttributeUsageTypes.Optional) );
				this.Add( new HnAttribute("fontName", fontName, DalleMex.Conversion.Hypertext.Parser.SimpleTypes.HnAttributeUsageTypes.Optional) );
			}
		}
		#endregion

	}
}
