/*
 * Describes a formatting test (font name, size, indentation, alignment and character effects) as
 * pairs of a check flag and a value. It turns that test into a display label, into a self-closing
 * matcher element, and back again. ToXmlString writes each flag as the text true or false and each
 * value through HNSchema.EncodeAttributeValue. LoadFromXml reads the same attribute names, so the
 * two methods must be changed together when a property is added or renamed. The normal flag is
 * derived on write, so its value can change across a save and reload.
 */
using System;
using System.Xml;

namespace DalleMex.Schema.Model
{
	/// <summary>
	/// This class defines the matcher element to check formattings 
	/// such as font, font size, indentation, alignment and character effects.
	/// </summary>
	public class HNFormatMatcher : HNMatcher
	{
		/// <summary>
		/// The constructor turns on the size, indentation, alignment and normal checks and leaves
		/// font and the three effects off. These defaults hold only for objects built with the
		/// constructor, because LoadFromXml sets every flag whose attribute is missing to false.
		/// </summary>
		public bool FontCheck = false;
		public string FontName = "";
		public bool FontSizeCheck = true;
		public string FontSize = "";
		public bool FontIndentationCheck = true;
		public string FontIndentation = "0";
		public bool FontAlignmentCheck = true;
		public string FontAlignment = "";
		public bool NormalCheck = true;
		public bool BoldCheck = false;
		public bool ItalicCheck = false;
		public bool UnderlineCheck = false;
		public bool EffectsCheck = false;
		/// <summary>
		/// Defaults to a string of two double-quote characters, not an empty string, and is stored
		/// under the matchersubtractors attribute.
		/// </summary>
		public string SubFormat = "\"\"";


        public HNFormatMatcher()
        {
            MatcherType = "FormatMatcher";
        }

		/// <summary>
		/// This ToString() method is only used to display the object 
		/// and should not be used for XML serialization.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
            // Format properties.
            string istr = "Format[";
            // Only non-empty values are listed, each followed by a plus sign, and the font, size,
            // indentation and alignment check flags are not consulted. With the constructor
            // defaults the label is Format[0+Normal+], because indentation starts as 0 and
            // NormalCheck starts true.
            istr = istr + ((FontName == "") ? "" : FontName + "+" );
            istr = istr + ((FontSize == "") ? "" : FontSize + "+" );
            istr = istr + ((FontIndentation == "") ? "" : FontIndentation + "+" );
            istr = istr + ((FontAlignment == "") ? "" : FontAlignment + "+");
            // Normal is shown when NormalCheck is set, or when effects are checked with none of
            // bold, italic or underline. For example, EffectsCheck true with the three effects
            // false gives Normal+ even when NormalCheck is false.
            istr = istr + ((NormalCheck || (EffectsCheck && !BoldCheck && !ItalicCheck && !UnderlineCheck)) ? "Normal+" : "");
            istr = istr + ((BoldCheck) ? "Bold+" : "");
            istr = istr + ((ItalicCheck) ? "Italic+" : "");
            istr = istr + ((UnderlineCheck) ? "Underline+" : "");
            istr = istr + "]";
            return istr;

		}
		/// <summary>
		/// Create XML from the class.
		/// </summary>
		/// <returns></returns>
		public override string ToXmlString(string indent)
		{
            string ostr = indent + "<matcher type=\"format\"";
            // Every flag is written as the literal text true or false, which matches the exact
            // comparison LoadFromXml uses to read it back.
            ostr = ostr + " fontchecked=\"" + ((FontCheck) ? "true" : "false") + "\""
                + " fontname=\"" + HNSchema.EncodeAttributeValue(FontName) + "\"";
            ostr = ostr + " fontsizechecked=\"" + ((FontSizeCheck) ? "true" : "false") +  "\"" 
                + " fontsize=\"" + HNSchema.EncodeAttributeValue(FontSize) + "\"";
            ostr = ostr + " fontindentationchecked=\"" + ((FontIndentationCheck) ? "true" : "false") + "\" "
                + " fontindentation=\"" + HNSchema.EncodeAttributeValue(FontIndentation) + "\"";
            ostr = ostr + " fontalignmentchecked=\"" + ((FontAlignmentCheck) ? "true" : "false") + "\""
                + " fontalignment=\"" + HNSchema.EncodeAttributeValue(FontAlignment) + "\"";
            ostr = ostr + " fonteffectschecked=\"" + ((EffectsCheck) ? "true" : "false") + "\"";
            // The derived normal value is stored, not the field itself. An object with
            // EffectsCheck true, NormalCheck false and no bold, italic or underline is written
            // with normalchecked true, and LoadFromXml then restores NormalCheck as true.
            ostr = ostr + " normalchecked=\"" + ((NormalCheck || (EffectsCheck && !BoldCheck && !ItalicCheck && !UnderlineCheck)) ? "true" : "false") + "\"";
            ostr = ostr + " boldchecked=\"" + ((BoldCheck) ? "true" : "false") + "\"";
            ostr = ostr + " italicchecked=\"" + ((ItalicCheck) ? "true" : "false") + "\"";
            ostr = ostr + " underlinechecked=\"" + ((UnderlineCheck) ? "true" : "false") + "\"";
            ostr = ostr + " matchersubtractors=\"" + HNSchema.EncodeAttributeValue(SubFormat) + "\"";

            ostr = ostr + " />" + Environment.NewLine;
            return ostr;
		}

		/// <summary>
		/// Create class from XML data.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public static HNFormatMatcher LoadFromXml(XmlNode node)
		{
			// A null node gives a matcher with the constructor defaults rather than null, so
			// callers need no null check on the result.
			if(node == null)
			{
                return new HNFormatMatcher() ; // empty
			}

            HNFormatMatcher hnFormatMatcher = new HNFormatMatcher();

            // Each flag is true only when its attribute exists and equals true exactly. A missing
            // attribute, or another spelling such as True, yields false, even for flags the
            // constructor starts as true.
            hnFormatMatcher.FontCheck = (node.Attributes["fontchecked"] == null) ? false : (node.Attributes["fontchecked"].Value == "true") ? true : false;
            hnFormatMatcher.FontName = HNSchema.DecodeAttributeValue(node.Attributes["fontname"]);
            hnFormatMatcher.FontSizeCheck = (node.Attributes["fontsizechecked"] == null) ? false : (node.Attributes["fontsizechecked"].Value == "true") ? true : false;
            hnFormatMatcher.FontSize = HNSchema.DecodeAttributeValue(node.Attributes["fontsize"]);
            hnFormatMatcher.FontIndentationCheck = (node.Attributes["fontindentationchecked"] == null) ? false : (node.Attributes["fontindentationchecked"].Value == "true") ? true : false ;
            hnFormatMatcher.FontIndentation = HNSchema.DecodeAttributeValue(node.Attributes["fontindentation"]);
            hnFormatMatcher.FontAlignmentCheck = (node.Attributes["fontalignmentchecked"] == null) ? false : (node.Attributes["fontalignmentchecked"].Value == "true") ? true : false ;
            hnFormatMatcher.FontAlignment = HNSchema.DecodeAttributeValue(node.Attributes["fontalignment"]);
            hnFormatMatcher.EffectsCheck = (node.Attributes["fonteffectschecked"] == null) ? false : (node.Attributes["fonteffectschecked"].Value == "true") ? true : false ;
            hnFormatMatcher.NormalCheck = (node.Attributes["normalchecked"] == null) ? false : (node.Attributes["normalchecked"].Value == "true") ? true : false ;
            hnFormatMatcher.BoldCheck = (node.Attributes["boldchecked"] == null) ? false : (node.Attributes["boldchecked"].Value == "true") ? true : false ;
            hnFormatMatcher.ItalicCheck = (node.Attributes["italicchecked"] == null) ? false : (node.Attributes["italicchecked"].Value == "true") ? true : false ;
            hnFormatMatcher.UnderlineCheck = (node.Attributes["underlinechecked"] == null) ? false : (node.Attributes["underlinechecked"].Value == "true") ? true : false ;
            hnFormatMatcher.SubFormat = HNSchema.DecodeAttributeValue(node.Attributes["matchersubtractors"]);

            return hnFormatMatcher;
		}

	} // public class HNFormatMatcher

} // namespace DalleMex.
