/*
 * Converts raw WordprocessingML attribute and element values into HyperText strings. These cover
 * on/off flags, underline and vertical-align codes, effect lists, borders, colors and lengths, as
 * well as list numbering labels and measured text widths. Every member is static, and nothing is
 * shared between calls except a logger that only Normalize writes to. Most converters take an
 * XmlNode that may be null plus a default, and return that default when the node is absent or when
 * parsing throws. They read attributes through AttributeValue, AttributeInteger or
 * AttributeDouble. GetEffects is built to be chained: its default carries the effect list
 * accumulated from earlier elements, and its result becomes the next call's default.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml;
using log4net;
using DalleMex.Conversion.Hypertext.Parser;
using DalleMex.Conversion.Hypertext.Parser.AttributeTypes;

namespace DalleMex.Conversion.Hypertext.DocXParser
{
    public class DocXTools
    {
        /// <summary>
        /// Logger for the declaring type; in this class only Normalize writes to it, and only at
        /// debug level.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Base lookup used by the other helpers, so each caller picks its own fallback for a
        /// missing attribute instead of handling null itself.
        /// </summary>
        public static string AttributeValue(XmlNode attribute, string defaultValue)
        {
            if (attribute != null)
                return attribute.Value;
            else
                return defaultValue;
        }

        /// <summary>
        /// int.Parse follows the current culture; any failure, whether bad format or overflow,
        /// falls back to defaultValue, so "12" gives 12 and "abc" gives the default.
        /// </summary>
        public static int AttributeInteger(XmlNode attribute, int defaultValue)
        {
            try
            {
                if (attribute == null)
                    return defaultValue;
                else
                    return int.Parse(attribute.Value);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Divides by fraction to convert Word's sub-units, e.g. w:sz "12" with fraction 8 gives
        /// 1.5. Because the division is on a double, a fraction of 0 yields infinity rather than an
        /// exception.
        /// </summary>
        public static double AttributeDouble(XmlNode attribute, int fraction, double defaultValue)
        {
            try
            {
                if (attribute == null)
                    return defaultValue;
                else
                    return double.Parse(attribute.Value) / fraction;
            }
            catch
            {
                return defaultValue;
            }
        }


        /// <summary>
        /// Returns HyperText standard binary value 
        /// for On/Off element (attribute 'w:val').
        /// </summary>
        /// <param name="element">
        /// Reference to an XML element 
        /// that includes 'On/Off' properties.
        /// </param>
        /// <returns>
        /// Returns "0" or "1" if the element exists
        /// ("1" when attribute is missing),
        /// otherwise the 'defaultValue'.
        /// </returns>
        public static string GetOnOff(XmlNode element, string defaultValue)
        {
            try
            {
                if (element == null)
                    return defaultValue;

                XmlNode val = element.Attributes["w:val"];
                // A present element with no w:val counts as on, so an empty toggle element such as
                // <w:b/> yields "1".
                if (val == null)
                    return "1";

                switch (val.Value)
                {
                    case "0":
                    case "off":
                    case "false":
                        return "0";
                    case "1":
                    case "on":
                    case "true":
                        return "1";
                    // Unrecognised values fall back to defaultValue rather than being guessed as
                    // on or off.
                    default:
                        return defaultValue;
                }
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Returns HyperText standard binary value 
        /// for Underline element (attribute 'w:val').
        /// </summary>
        /// <param name="element">
        /// Reference to an XML element 
        /// that includes 'Underline' properties.
        /// </param>
        /// <returns>
        /// Returns "0" or "1" or "" if the element exists,
        /// otherwise the 'defaultValue'.
        /// </returns>
        public static string GetUnderline(XmlNode element, string defaultValue)
        {
            try
            {
                if (element == null)
                    return defaultValue;

                // When w:val is missing, defaultValue itself goes through the switch. So a default
                // of "1" or "0" maps to itself, and any other default becomes "".
                string underline = AttributeValue(element.Attributes["w:val"], defaultValue);
                switch (underline)
                {
                    case "single":
                    case "words":
                    case "double":
                    case "thick":
                    case "dotted":
                    case "dotted-heavy":
                    case "dash":
                    case "dashed-heavy":
                    case "dash-long":
                    case "dash-long-heavy":
                    case "dot-dash":
                    case "dash-dot-dot-heavy":
                    case "wave":
                    case "wavy-heavy":
                    case "wavy-double":
                    // The literal "1" and "0" are accepted so that already-normalised values pass
                    // through unchanged.
                    case "1":
                        return "1";
                    case "none":
                    case "0":
                        return "0";
                    default:
                        // An element whose value is not listed yields "" rather than defaultValue,
                        // unlike the missing-element case.
                        return "";
                }
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Returns HyperText standard text value 
        /// for Vertical Align element (attribute 'w:val').
        /// </summary>
        /// <param name="element">
        /// Reference to an XML element 
        /// that includes 'Vertical Align' properties.
        /// </param>
        /// <returns>
        /// Returns "baseline" or "super" or "sub" or "" if the element exists,
        /// otherwise the 'defaultValue'.
        /// </returns>
        public static string GetCharVerticalAlign(XmlNode element, string defaultValue)
        {
            try
            {
                if (element == null)
                    return defaultValue;

                // As in GetUnderline, a missing w:val sends defaultValue through the switch, and
                // unknown values come back as "".
                string val = AttributeValue(element.Attributes["w:val"], defaultValue);
                switch (val)
                {
                    case "baseline":
                        return "baseline";
                    case "superscript":
                    case "super":
                        return "super";
                    case "subscript":
                    case "sub":
                        return "sub";
                    default:
                        return "";
                }
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Returns HyperText standard string value
        /// for effect elements
        /// ('emboss',
        /// 'imprint',
        /// 'outline',
        /// 'shadow',
        /// 'effect').
        /// </summary>
        /// <param name="element">
        /// Reference to an XML element.
        /// </param>
        /// <returns>
        /// Returns standard text value for "effect" element
        /// that will be added to other former
        /// "effect" values if exists,
        /// or 'defaultValue'.
        /// </returns>
        public static string GetEffects
         (XmlNode element, string defaultValue)
        {
            try
            {
                if (element == null)
                    return defaultValue;

                StringBuilder effects = new StringBuilder();
                StringCollection collection = new StringCollection();
                // The incoming list is split on single spaces; empty tokens from repeated spaces
                // survive here and are dropped when the result is joined.
                collection.AddRange(defaultValue.Split(' '));
                string effect;
                string val = "";
                switch (element.LocalName)
                {
                    case "emboss":
                    case "imprint":
                    case "outline":
                    case "shadow":
                        effect = element.LocalName;
                        // A missing w:val means on; any other value, e.g. "off" or "0", removes
                        // the effect if it is already present.
                        val = AttributeValue(element.Attributes["w:val"], "on");
                        if (val == "on")
                        {
                            if (!collection.Contains(effect))
                                collection.Add(effect);
                        }
                        else
                        {
                            if (collection.Contains(effect))
                                collection.Remove(effect);
                        }
                        break;
                    case "effect":
                        // The animated effects are mutually exclusive, so every one of them is
                        // removed before the new value is added. For example, defaultValue "emboss
                        // shimmer" with <w:effect w:val="lights"/> gives "emboss lights".
                        string[] effects_group = new string[] { "blink-background", "lights", "ants-black", "ants-red", "shimmer", "sparkle" };
                        for (int i = 0, len = effects_group.Length; i < len; i++)
                            collection.Remove(effects_group[i]);

                        val = AttributeValue(element.Attributes["w:val"], "none");
                        // A value of "none", or a missing w:val, just clears the animated effect
                        // without adding a new one.
                        if (val != "none") { collection.Add(val); }
                        break;
                }

                // Joins with single spaces and skips empty tokens. An element with any other local
                // name therefore returns defaultValue with its spacing tidied.
                for (int i = 0, len = collection.Count; i < len; i++)
                    if (collection[i] != "")
                        effects.Append((effects.Length == 0) ? "" : " ").Append(collection[i]);

                return effects.ToString();
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Returns HyperText standard Border value
        /// for Border element (attribute 'w:val').
        /// </summary>
        /// <param name="element">
        /// Reference to an XML element.
        /// </param>
        /// <param name="autoHexColor">
        /// Color used when the border color is 'auto'.
        /// </param>
        /// <param name="defaultValue">
        /// Value returned when the element is missing or invalid.
        /// </param>
        /// <returns>
        /// Returns standard Border value (HyperText.HnBorder)
        /// for Border element (attribute 'w:val')
        /// if exists,
        /// or 'defaultValue'.
        /// </returns>
        public static string GetBorder(XmlNode element, string autoHexColor, string defaultValue)
        {
            try
            {
                if (element == null)
                    return defaultValue;

                HnBorder border = new HnBorder();
                // Null when w:color is absent; the literal "auto" is swapped for the
                // caller-supplied autoHexColor.
                string user_color = AttributeValue(element.Attributes["w:color"], null);
                border.Color.HexValue = (user_color == "auto") ? autoHexColor : user_color;
                // w:sz is in eighths of a point, so "4" becomes 0.5; a missing or unparsable size
                // becomes NaN.
                border.Width.Number = DocXTools.AttributeDouble
                 (element.Attributes["w:sz"], 8, double.NaN);
                border.Style = DocXTools.AttributeValue
                 (element.Attributes["w:val"], "none");

                // "nil" and "none" clear color and width, the listed CSS style names pass through,
                // and "hidden" is kept. Every other Word style, e.g. "single" or "thick", is
                // emitted as "solid".
                switch (border.Style)
                {
                    case "nil":
                        border.Color.HexValue = "";
                        border.Width.Number = double.NaN;
                        border.Style = "nil";
                        break;
                    case "none":
                        border.Color.HexValue = "";
                        border.Width.Number = double.NaN;
                        border.Style = "none";
                        break;
                    case "solid":
                    case "dashed":
                    case "dotted":
                    case "double":
                    case "inset":
                    case "outset":
                        border.Style = border.Style;
                        break;
                    case "hidden":
                        border.Style = "hidden";
                        break;
                    default:
                        border.Style = "solid";
                        break;
                }

                return border.ToString();
            }
            catch
            {
                return defaultValue;
            }
        }

        public static string GetForegroundColor
         (XmlNode element, string autoHexColor, string defaultValue)
        {
            try
            {
                // The fresh color's own HexValue is the fallback when w:val is missing. A null
                // element throws inside the try, so defaultValue is returned.
                HnColor color = new HnColor(null);
                string user_color = DocXTools.AttributeValue(element.Attributes["w:val"], color.HexValue);
                color.HexValue = (user_color == "auto") ? autoHexColor : user_color;
                return color.ToString();
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Returns "pattern" in #rrggbb HyperText standard color
        /// for background color 
        /// (attributes "wx:bgcolor", "w:val", "w:color", "w:fill").</summary>
        /// <param name="element">
        /// Reference to an XML element.
        /// </param>
        /// <param name="defaultValue">
        /// Value returned when the element is missing or invalid.
        /// </param>
        /// <returns>
        /// Returns HyperText standard background color in #rrggbb format,
        /// or 'defaultValue'.
        /// </returns>
        public static string GetBackgroundColor(XmlNode element, string defaultValue)
        {
            try
            {
                // A precomputed wx:bgcolor wins outright and is returned as given, without the
                // pattern blending below.
                string attr_bgcolor = AttributeValue(element.Attributes["wx:bgcolor"], null);
                if (attr_bgcolor != null)
                    return attr_bgcolor;

                string pattern = AttributeValue(element.Attributes["w:val"], "solid");
                string color = AttributeValue(element.Attributes["w:color"], "auto");
                string fill = AttributeValue(element.Attributes["w:fill"], "auto");

                #region Get percent of foreground
                // Fraction of the foreground color in the shading pattern. "pctNN" gives NN/100,
                // so "pct25" gives 0.25; nil/clear gives 0 (fill only); solid gives 1 (color
                // only); any other pattern gives 0.5.
                double foreground = 0.5;
                if (pattern.StartsWith("pct"))
                {
                    string pct = pattern.Substring(3);
                    foreground = double.Parse(pct) / 100;
                }
                else
                {
                    switch (pattern)
                    {
                        case "nil":
                        case "clear":
                            foreground = 0.0;
                            break;
                        case "solid":
                            foreground = 1.0;
                            break;
                        default:
                            foreground = 0.5;
                            break;
                    }
                }
                #endregion

                // Weight of the fill color; the two weights always sum to 1.
                double background = 1 - foreground;

                #region Breaking colors
                string black = "000000";
                string white = "FFFFFF";

                string blackRed = black.Substring(0, 2);
                string blackGreen = black.Substring(2, 2);
                string blackBlue = black.Substring(4, 2);

                string whiteRed = white.Substring(0, 2);
                string whiteGreen = white.Substring(2, 2);
                string whiteBlue = white.Substring(4, 2);

                // An "auto" foreground is black and an "auto" fill is white. Other values must
                // begin with six hex digits, and a shorter string makes Substring throw, which
                // returns defaultValue.
                byte foreRed = Byte.Parse((color == "auto") ? blackRed : color.Substring(0, 2), NumberStyles.AllowHexSpecifier);
                byte foreGreen = Byte.Parse((color == "auto") ? blackGreen : color.Substring(2, 2), NumberStyles.AllowHexSpecifier);
                byte foreBlue = Byte.Parse((color == "auto") ? blackBlue : color.Substring(4, 2), NumberStyles.AllowHexSpecifier);

                byte backRed = Byte.Parse((fill == "auto") ? whiteRed : fill.Substring(0, 2), NumberStyles.AllowHexSpecifier);
                byte backGreen = Byte.Parse((fill == "auto") ? whiteGreen : fill.Substring(2, 2), NumberStyles.AllowHexSpecifier);
                byte backBlue = Byte.Parse((fill == "auto") ? whiteBlue : fill.Substring(4, 2), NumberStyles.AllowHexSpecifier);
                #endregion

                #region Calculate finaly color
                // Linear blend per channel. With pct25, color 000000 and fill FFFFFF: 0*0.25 +
                // 255*0.75 = 191.25, which rounds to 191 (bf). A percent above 100 pushes the sum
                // past 255, Convert.ToByte throws, and defaultValue is returned.
                byte red = Convert.ToByte(Convert.ToDouble(foreRed) * foreground + Convert.ToDouble(backRed) * background);
                byte green = Convert.ToByte(Convert.ToDouble(foreGreen) * foreground + Convert.ToDouble(backGreen) * background);
                byte blue = Convert.ToByte(Convert.ToDouble(foreBlue) * foreground + Convert.ToDouble(backBlue) * background);
                #endregion

                #region Format color string
                // The "x" format is lowercase and unpadded, so single digits need the leading zero
                // added below; e.g. 11 becomes "b" and then "0b".
                string red_hex = red.ToString("x");
                string green_hex = green.ToString("x");
                string blue_hex = blue.ToString("x");
                if (red_hex.Length < 2) red_hex = "0" + red_hex;
                if (green_hex.Length < 2) green_hex = "0" + green_hex;
                if (blue_hex.Length < 2) blue_hex = "0" + blue_hex;

                // The result is always "#" plus six lowercase hex digits, e.g. "#bfbfbf" for the
                // pct25 example above.
                return String.Format("#{0}{1}{2}", red_hex, green_hex, blue_hex);
                #endregion
            }
            catch
            {
                return defaultValue;
            }
        }

        public static string GetPointLength
         (XmlNode attribute, int fraction, int precision, string defaultValue)
        {
            try
            {
                // precision is handed to HnLength to control the formatted output. A null
                // attribute throws on .Value, so defaultValue is returned.
                HnLength length = new HnLength(null, "pt", precision);
                // fraction converts Word units to points, e.g. "240" with fraction 20 gives 12 pt.
                length.Number = double.Parse(attribute.Value) / fraction;
                return length.ToString();
            }
            catch
            {
                return defaultValue;
            }
        }

        public static string GetTypedLength
         (XmlNode element, string defaultValue)
        {
            try
            {
                string result = null;

                // w defaults to "", so a dxa, nil or pct type with no w:w makes double.Parse
                // throw, and defaultValue is returned.
                string w = AttributeValue(element.Attributes["w:w"], "");
                string type = AttributeValue(element.Attributes["w:type"], "auto");
                // dxa and nil are twentieths of a point ("1440" gives 72 pt); pct is fiftieths of
                // a percent ("5000" gives 100%). "auto" and unknown types return null rather than
                // defaultValue.
                switch (type)
                {
                    case "auto":
                        break;
                    case "nil":
                    case "dxa":
                        result = (new HnLength(double.Parse(w) / 20, "pt", 1)).ToString();
                        break;
                    case "pct":
                        result = (new HnLength(double.Parse(w) / 50, "%", 1)).ToString();
                        break;
                }
                return result;
            }
            catch
            {
                return defaultValue;
            }
        }

        public static double GetTextLength(string text, System.Drawing.Font font)
        {
            try
            {
                // The bitmap exists only to obtain a Graphics for measurement; nothing is drawn on
                // it.
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(
                 640, 480, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                using (System.Drawing.StringFormat strFormat = new System.Drawing.StringFormat())
                {

                System.Drawing.CharacterRange[] charRanges = new System.Drawing.CharacterRange[]{
        new System.Drawing.CharacterRange(0, text.Length)
       };

                System.Drawing.RectangleF rect = new System.Drawing.RectangleF(0,0,1024,768);
                // NoWrap keeps the whole text on one line within the 1024x768 layout box, so the
                // measured region is a single run.
                strFormat.FormatFlags = System.Drawing.StringFormatFlags.NoWrap;
                strFormat.SetMeasurableCharacterRanges(charRanges);
                System.Drawing.Region[] stringRegions = new System.Drawing.Region[1];

                // One character range covers the whole text, so exactly one region comes back, and
                // its bounds give the text extent.
                stringRegions = graphics.MeasureCharacterRanges(text, font, rect, strFormat);
                try
                {
                    rect = stringRegions[0].GetBounds(graphics);
                }
                finally
                {
                    // Regions are disposed even if GetBounds throws, so the GDI handles are
                    // released on every path.
                    foreach (System.Drawing.Region region in stringRegions)
                        region.Dispose();
                }
                float width = rect.Width - rect.X;
                // Scales by 72/96, treating a pixel as 1/96 inch, so 96 pixels become 72 points.
                // Any failure, such as null text or font, returns NaN.
                return width * 72 / 96;
                }
            }
            catch
            {
                return double.NaN;
            }
        }

        /// <summary>
        /// Builds a list label from a 1-based index for the given number format. There is no
        /// try/catch, so exceptions reach the caller.
        /// </summary>
        public static string GetNumberFormatString(string numFmt, int index)
        {
            StringBuilder text = new StringBuilder();
            string table;
            int rank;
            int pointer;
            switch (numFmt)
            {
                case "upper-roman":
                    text.Append(HnTools.ArabicToRoman(index).ToUpper());
                    break;
                case "lower-roman":
                    text.Append(HnTools.ArabicToRoman(index).ToLower());
                    break;
                case "upper-letter":
                case "lower-letter":
                    // Letters count from a zero-based position, and rank repeats the letter. For
                    // index 28: 27/26+1 gives 2 and 27%26 gives 1, so the label is "bb"; 1 gives
                    // "a" and 27 gives "aa".
                    index--;
                    table = "abcdefghijklmnopqrstuvwxyz";
                    rank = (index / 26) + 1;
                    pointer = index % 26;
                    string letter = table.Substring(pointer, 1);
                    if (numFmt == "upper-letter")
                    {
                        letter = letter.ToUpper();
                    }
                    for (int i = 0; i < rank; i++)
                    {
                        text.Append(letter);
                    }
                    break;
                case "ordinal":
                    // Produces the number followed by a dot, e.g. 3 gives "3.".
                    text.Append(index).Append(".");
                    break;
                case "hex":
                    // Uppercase hex with no padding, e.g. 255 gives "FF".
                    text.Append(index.ToString("X"));
                    break;
                case "chicago":
                    // Cycles the four symbols with repetition, like the letter scheme: 1 gives
                    // "*", 5 gives "**", and 6 (position 5, rank 2, pointer 1) gives "††".
                    index--;
                    table = "*†‡§";
                    rank = (index / 4) + 1;
                    pointer = index % 4;
                    string asterisk = table.Substring(pointer, 1);
                    for (int i = 0; i < rank; i++)
                    {
                        text.Append(asterisk);
                    }
                    break;
                default:
                    // Any unlisted format, such as plain decimal, falls back to the index as a
                    // number.
                    text.Append(index);
                    break;
            }
            return text.ToString();
        }

        /// <summary>
        /// Returns genuine text by removing
        /// bit-flags that used by Word
        /// for faster indexing.
        /// </summary>
        /// <param name="text">
        /// Reference to source text
        /// that is not genuine.
        /// </param>
        /// <returns>
        /// Returns genuine text.
        /// </returns>
        public static string Normalize(string text)
        {
            // Each character is masked to its low 12 bits, e.g. U+F041 becomes U+0041 ('A'). Any
            // character above U+0FFF is altered the same way, so U+1041 also becomes 'A'.
            char[] cleanText = text.ToCharArray();
            for (int i = 0, len = cleanText.Length; i < len; i++)
            {
                cleanText[i] = Convert.ToChar(Convert.ToInt32(cleanText[i]) & 0xFFF);
            }
            // The check avoids building the debug message, including a second string, when debug
            // logging is off.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Normalize: before='{0}'; after='{1}'",
                 text, new string(cleanText));
            }
            return new string(cleanText);
        }
    }
}
