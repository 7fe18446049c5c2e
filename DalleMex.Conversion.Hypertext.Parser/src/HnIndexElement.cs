/*
 * Represents an empty index element whose only content is a required "value" attribute. Cloning
 * copies that attribute set, and serialization writes one self-closing tag on its own indented
 * line.
 */
using System;
using System.Xml;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public class HnIndexElement:HnElement
	{
		public const string ElementName = "index";
		
		protected HnIndexElementAttributes attributes;

		public override string TagName
		{
			get{ return ElementName; }
		}
		public HnIndexElementAttributes Attributes
		{
			get{ return attributes; }
			set{ attributes = value; }
		}
		public HnIndexElement( string indexValue )
		{
			this.attributes = new HnIndexElementAttributes( indexValue );
		}
		/// <summary>
		/// Builds a fresh required "value" attribute, then CopyTo replaces it with the source's
		/// attribute of the same name. The copy therefore carries the source's value.
		/// </summary>
		internal HnIndexElement( HnIndexElement hnElement ) 
		{
			this.attributes = new HnIndexElementAttributes();
			hnElement.attributes.CopyTo( this.attributes );
		}
		
		/// <summary>
		/// The deep flag makes no difference, because the element has no children to copy.
		/// </summary>
		internal override HnNode Clone( bool deep )
		{		
			return new HnIndexElement( this );
		}

		/// <summary>
		/// Ignored elements produce nothing. Otherwise the output is the indent, the self-closing
		/// tag with its attributes, and a newline.
		/// </summary>
		public override string ToHnXml( string indent )
		{
			if (Ignore)
				return "";

			System.Text.StringBuilder xmlBuilder = new System.Text.StringBuilder();
			
			xmlBuilder.Append( indent ).Append("<").Append( FullQualifiedTagName );
			xmlBuilder.Append( attributes.ToHnXml() ).Append(" />").Append( Environment.NewLine );
			
			return xmlBuilder.ToString();
		}
		
		internal override void Load( XmlNode xmlNode, HnDocument hnDocument ) {}
	
	
		#region child classes

		public class HnIndexElementAttributes: HnAttributeCollection
		{
			public string Value
			{	
				get{ return this["value"].Value; }
			}

			internal HnIndexElementAttributes()
			{
				Add( new HnAttribute( "value", HnAttributeUsageTypes.Required ) );
			}
			public HnIndexElementAttributes( string indexValue )
			{
				Add( new HnAttribute( "value", indexValue, HnAttributeUsageTypes.Required ) );
			}
		}
		#endregion
	
	}
}
