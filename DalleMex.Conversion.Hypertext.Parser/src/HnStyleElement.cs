using System;
using System.Text;
using System.Xml;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public abstract class HnStyleElement : HnElement
	{
		public const string ElementName = "style";
		protected string styleId;

		/// <summary>
		/// Returns tag name.
		/// </summary>
		public override String TagName
		{
			get
			{
				return ElementName;
			}
		}
		
		/// <summary>
		/// Gets the style id.
		/// </summary>
		/// <value>The style id.</value>
		public string StyleId
		{
			get
			{
				return styleId;
			}
		}

		/// <summary>
		/// Gets the type of the style.
		/// </summary>
		/// <value>The type of the style.</value>
		public abstract HnStyleTypes StyleType
		{
			get;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HnStyleElement"/> class.
		/// </summary>
		/// <param name="styleId">The style id.</param>
		public HnStyleElement(string styleId)
		{
			this.styleId = styleId;
		}
	}

    /// <summary>
    /// Represents a HTML style element's table cell element.
    /// </summary>
    public class HnTableCellStyleElement : HnStyleElement
    {
    	protected HnTableCellStyleElementAttributes attributes;
    	/// <summary>
    	/// Gets or sets the attributes.
    	/// </summary>
    	/// <value>The attributes.</value>
    	public HnTableCellStyleElementAttributes Attributes
    	{
    		get
    		{
    			return attributes;
    		}
    		set
    		{
    			attributes = value;
    		}
    	}

		/// <summary>
		/// Gets the type of the style.
		/// </summary>
		/// <value>The type of the style.</value>
		public override HnStyleTypes StyleType
		{
			get
			{
				return HnStyleTypes.Cell;
			}
		}

        /// <summary>
        /// Create new HnTableCellStyleElement object.
        /// </summary>
        public HnTableCellStyleElement(string styleId) : base(styleId)
        {
        	attributes = new HnTableCellStyleElementAttributes(styleId);
        }

		internal override HnNode Clone(bool deep)
		{
			// Has no clone; returns null.
			return null;
		}

		/// <summary>
        /// Return XML representation of this object.
        /// </summary>
        /// <param name="indent">A string used to indent this element (use the empty string to suppress indent).</param>
        public override String ToHnXml(string indent)
        {
			// Ignored styles produce no output at all.
			if (Ignore)
				return "";

			StringBuilder sb = new StringBuilder();
			sb.Append(indent).Append("<").Append(FullQualifiedTagName);
			sb.Append(attributes.ToHnXml()).Append(" />").Append(Environment.NewLine);
			return sb.ToString();
        }

		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{}
		
		public class HnTableCellStyleElementAttributes : HnTableCellAttributeCollection
		{
			public string StyleId
			{
				get
				{
					return this["styleId"].Value;
				}
				set
				{
					this["styleId"].Value = value;
				}
			}
			public HnTableCellStyleElementAttributes(string styleId)
			{
				// Both attributes are inserted at the front, with type first, so they come first
				// in the written XML.
				Insert(0,
					new HnAttribute("type", "cell", HnAttributeUsageTypes.Required),
					new HnAttribute("styleId", styleId, HnAttributeUsageTypes.Required)
					);
			}
		}
	}
}
