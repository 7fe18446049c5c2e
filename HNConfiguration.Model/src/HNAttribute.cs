/*
 * Represents one named configuration attribute whose string value is checked against an anchored
 * regular expression on every assignment. The constructor validates and trims the name, anchors
 * the pattern and works out whether that pattern accepts an empty string. It then assigns the
 * initial value through the Value setter, so a default that fails the pattern throws during
 * construction. Renaming through Name raises AttributeNameChanged only when the trimmed name
 * actually differs.
 */
using System;
using System.Text.RegularExpressions;

namespace HNConfiguration.Model 
{
	public class HNAttribute
	{
        #region - Exposing Administrative Methods/Properties -

        public const string BooleanTrueString = "true";
        public const string BooleanFalseString = "false";

        /// <summary>
        /// These patterns are unanchored; the constructor wraps them in ^ and $ so the whole value
        /// must match.
        /// </summary>
        public struct PatternTypes
        {
            public const string AnyPattern = ".*";
            public const string BooleanPattern = "(true|false)";
            public const string OptionalBooleanPattern = "(true|false)?";
            public const string PositiveIntegerPattern = "[1-9][0-9]*";
            public const string OptionalPositiveIntegerPattern = "([1-9][0-9]*)?";
            public const string NonNegativeIntegerPattern = "[0-9]+";
            /// <summary>
            /// Unlike the plain variant this one also allows empty, and both allow leading zeros
            /// such as "007".
            /// </summary>
            public const string OptionalNonNegativeIntegerPattern = "[0-9]*";
            public const string NamePattern = ".+";
            public const string OptionalNamePattern = ".*";
            public const string FormatPattern = "Source|Native|Pdf|Flash|Audio|Transformed";
        }

        public event HNAttributeNameChangeEventHandler AttributeNameChanged;

        /// <summary>
        /// These are defaults the constructor may replace; with a null pattern, Pattern and
        /// PatternAllowsEmptyString keep these values.
        /// </summary>
        public readonly bool IsNullable = true;
        public readonly string Pattern = "^*$";
        public readonly bool PatternAllowsEmptyString = true;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                string oldName = name;
                if(value == null)
                    throw new ArgumentNullException("name", "Attribute name cannot be null.");
                name = value.Trim();
                if(name == "")
                    throw new ArgumentException("Attribute name cannot be empty.", "name");
                // Markup characters, quotes and slashes are refused in the trimmed name.
                if(name.IndexOfAny(new char[] {'<', '&', '"', '\'', '/', '\\', '>'}) > -1)
                    throw new ArgumentException("Attribute name contains invalid character.", "name");
                
                string newName = name;
                // The names are compared after trimming, so setting " Foo " on an attribute
                // already named Foo raises no event.
                if(oldName != newName)
                    OnAttributeNameChanged(new HNAttributeNameChangeEventInfo(oldName, newName));
            }
        }

        public string Value
        {
            get
            {
                return underlyingValue;
            }
            set
            {
                // Null is stored as an empty string, so the getter never returns null.
                string safeValue = ((value == null) ? "" : value);
                // When HNConfigAdmin.IsUnsafe is true the pattern check is bypassed and any value
                // is stored.
                if(!HNConfigAdmin.IsUnsafe && !Regex.IsMatch(safeValue, Pattern))
                    throw new ArgumentNullException(name, String.Format("Value '{0}' assigned to attribute '{1}' doesn't match '{2}'.", safeValue, name, Pattern));
                underlyingValue = safeValue;
            }
        }

        #endregion - Exposing Administrative Methods/Properties -

        #region - Hanlding Internal Logic -

        private string name;
        private string underlyingValue = "";

        public HNAttribute(string name, bool isNullable, string pattern, string value)
        {
            if(name == null)
                throw new ArgumentNullException("name", "Attribute name cannot be null.");
            this.name = name.Trim();
            if(this.name == "")
                throw new ArgumentException("Attribute name cannot be empty.", "name");
            if(this.name.IndexOfAny(new char[] {'<', '&', '"', '\'', '/', '\\', '>'}) > -1)
                throw new ArgumentException("Attribute name contains invalid character.", "name");

            IsNullable = isNullable;

            if(pattern != null)
            {
                // Existing anchors are stripped before new ones are added, so an already anchored
                // pattern stays the same: "^.*$" becomes ".*" and then "^.*$" again, which lets
                // Clone pass Pattern back in.
                Pattern = '^' + pattern.TrimStart('^').TrimEnd('$') + '$';
                // For AnyPattern the flag keeps its true default; otherwise it is computed, e.g.
                // PositiveIntegerPattern gives false because "^[1-9][0-9]*$" does not match an
                // empty string.
                if(pattern != PatternTypes.AnyPattern)
                    PatternAllowsEmptyString = Regex.IsMatch("", Pattern);
            }

            Value = value;
        }

        internal HNAttribute Clone()
        {
            // Event subscribers are not copied; the clone starts with no AttributeNameChanged
            // handlers.
            return new HNAttribute(name, this.IsNullable, this.Pattern, underlyingValue);
        }

        protected string encode(string value)
        {
            if(value != null)
                return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("'", "&apos;").Replace("\"", "&quot;");
            else
                return "";
        }

        protected string decode(string value)
        {
            // "&amp;" is replaced last, so that "&amp;lt;" decodes to "&lt;" and not to "<".
            if(value != null)
                return value.Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&gt;", ">").Replace("&lt;", "<").Replace("&amp;", "&");
            else
                return "";
        }

        protected void OnAttributeNameChanged(HNAttributeNameChangeEventInfo info)
        {
            if(AttributeNameChanged != null)
                AttributeNameChanged(this, info);
        }

        #endregion - Handling Internal Logic -
	}
}
