/*
 * Holds the full set of character-formatting attributes, such as borders, colours, font settings
 * and text effects, as named entries in the base attribute collection. The constructor registers
 * every key up front. Each property then reads or writes the Value of the entry with that key, so
 * a key string in a property must match one registered in the constructor exactly. Subclasses add
 * their own keys on top, as the character element's attribute class does by putting class at
 * position 0.
 */
namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Summary description for HnCharacterAttributeCollection.
	/// </summary>
	public class HnCharacterAttributeCollection : HnAttributeCollection
	{
		#region the frame
		/// <summary>
		/// Each accessor goes through the string indexer. The element code compares that indexer's
		/// result with null, so a key that was never registered would give null here, and reading
		/// or setting Value on it would fail.
		/// </summary>
		public string Border
		{
			get
			{
				return this["charBorder"].Value;
			}
			set
			{
				this["charBorder"].Value = value;
			}
		}

		public string BorderLeft
		{
			get
			{
				return this["charBorderLeft"].Value;
			}
			set
			{
				this["charBorderLeft"].Value = value;
			}
		}
		public string BorderTop
		{
			get
			{
				return this["charBorderTop"].Value;
			}
			set
			{
				this["charBorderTop"].Value = value;
			}
		}
		public string BorderRight
		{
			get
			{
				return this["charBorderRight"].Value;
			}
			set
			{
				this["charBorderRight"].Value = value;
			}
		}
		public string BorderBottom
		{
			get
			{
				return this["charBorderBottom"].Value;
			}
			set
			{
				this["charBorderBottom"].Value = value;
			}
		}
		/// <summary>
		/// This entry sits in the frame region with the borders and is stored under
		/// charBackgroundColor, apart from the plain foregroundColor key below.
		/// </summary>
		public string BackgroundColor
		{
			get
			{
				return this["charBackgroundColor"].Value;
			}
			set
			{
				this["charBackgroundColor"].Value = value;
			}
		}
		#endregion

		public string ForegroundColor
		{
			get
			{
				return this["foregroundColor"].Value;
			}
			set
			{
				this["foregroundColor"].Value = value;
			}
		}

		public string FontFamily
		{
			get
			{
				return this["fontFamily"].Value;
			}
			set
			{
				this["fontFamily"].Value = value;
			}
		}

		public string FontName
		{
			get
			{
				return this["fontName"].Value;
			}
			set
			{
				this["fontName"].Value = value;
			}
		}

		public string FontSize
		{
			get
			{
				return this["fontSize"].Value;
			}
			set
			{
				this["fontSize"].Value = value;
			}
		}

		public string Pitch
		{
			get
			{
				return this["pitch"].Value;
			}
			set
			{
				this["pitch"].Value = value;
			}
		}

		public string Bold
		{
			get
			{
				return this["bold"].Value;
			}
			set
			{
				this["bold"].Value = value;
			}
		}

		public string Italic
		{
			get
			{
				return this["italic"].Value;
			}
			set
			{
				this["italic"].Value = value;
			}
		}

		public string Strike
		{
			get
			{
				return this["strike"].Value;
			}
			set
			{
				this["strike"].Value = value;
			}
		}

		public string Underline
		{
			get
			{
				return this["underline"].Value;
			}
			set
			{
				this["underline"].Value = value;
			}
		}

		/// <summary>
		/// The property name and the key differ here: VerticalAlign is stored under vAlign, so a
		/// search for one will not find the other.
		/// </summary>
		public string VerticalAlign
		{
			get
			{
				return this["vAlign"].Value;
			}
			set
			{
				this["vAlign"].Value = value;
			}
		}

		public string Caps
		{
			get
			{
				return this["caps"].Value;
			}
			set
			{
				this["caps"].Value = value;
			}
		}

		public string SmallCaps
		{
			get
			{
				return this["smallCaps"].Value;
			}
			set
			{
				this["smallCaps"].Value = value;
			}
		}

		public string Effects
		{
			get
			{
				return this["effects"].Value;
			}
			set
			{
				this["effects"].Value = value;
			}
		}

		public string Hidden
		{
			get
			{
				return this["hidden"].Value;
			}
			set
			{
				this["hidden"].Value = value;
			}
		}

		public string CharScaling
		{
			get
			{
				return this["charScaling"].Value;
			}
			set
			{
				this["charScaling"].Value = value;
			}
		}

		public string CharSpacing
		{
			get
			{
				return this["charSpacing"].Value;
			}
			set
			{
				this["charSpacing"].Value = value;
			}
		}

		public string CharVerticalPosition
		{
			get
			{
				return this["charVerticalPosition"].Value;
			}
			set
			{
				this["charVerticalPosition"].Value = value;
			}
		}

		/// <summary>
		/// Registers the six frame keys first and then the seventeen font and effect keys, 23
		/// entries in all, each created by name alone with no value or usage type passed. The
		/// properties above depend on every one of these entries existing. A subclass constructor
		/// runs after this one, so anything it inserts at position 0 ends up ahead of all of these.
		/// </summary>
		public HnCharacterAttributeCollection() : base()
		{
			#region the frame
			this.Add(new HnAttribute("charBorder"));
			this.Add(new HnAttribute("charBorderLeft"));
			this.Add(new HnAttribute("charBorderTop"));
			this.Add(new HnAttribute("charBorderRight"));
			this.Add(new HnAttribute("charBorderBottom"));
			this.Add(new HnAttribute("charBackgroundColor"));
			#endregion
			this.Add(new HnAttribute("foregroundColor"));
			this.Add(new HnAttribute("fontFamily"));
			this.Add(new HnAttribute("fontName"));
			this.Add(new HnAttribute("fontSize"));
			this.Add(new HnAttribute("pitch"));
			this.Add(new HnAttribute("bold"));
			this.Add(new HnAttribute("italic"));
			this.Add(new HnAttribute("strike"));
			this.Add(new HnAttribute("underline"));
			this.Add(new HnAttribute("vAlign"));
			this.Add(new HnAttribute("caps"));
			this.Add(new HnAttribute("smallCaps"));
			this.Add(new HnAttribute("effects"));
			this.Add(new HnAttribute("hidden"));
			this.Add(new HnAttribute("charScaling"));
			this.Add(new HnAttribute("charSpacing"));
			this.Add(new HnAttribute("charVerticalPosition"));
		}


	}
}
