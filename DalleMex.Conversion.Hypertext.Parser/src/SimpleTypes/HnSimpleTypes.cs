/*
 * Enumerations and string constant sets shared by the parser's elements. HnSymbolTypes is indexed
 * by position elsewhere, so its member order carries meaning.
 */
using System;

namespace DalleMex.Conversion.Hypertext.Parser.SimpleTypes
{
	/// <summary>
	/// HnAttributeUsageTypes.
	/// </summary>
	public enum HnAttributeUsageTypes
	{
		Optional,
		Required
	}

	public enum HnPositionTypes
	{
		Start,
		End,
		Single
	}
	
	public enum HnInnerContentTypeTypes
	{
	    Comment,
	    Footnote
	}
	
	/// <summary>
	/// These are string constants grouped in structs, compared as text rather than as enum values.
	/// </summary>
	public struct HnListTypes
	{
		public const string Ordered = "Ordered";
		public const string Unordered = "Unordered";
		public const string Undefined = "Undefined";
	}
	
	public struct HnListItemBulletTypes
	{
		public const string Image = "Image";
		public const string Bullet = "Bullet";
		public const string Arabic = "Arabic";
		public const string RomanUppercase = "RomanUppercase";
		public const string RomanLowercase = "RomanLowercase";
		public const string LetterUppercase = "LetterUppercase";
		public const string LetterLowercase = "LetterLowercase";
		public const string Undefined = "Undefined";
	}

	/// <summary>
	/// Order must match the names array in HnSymbolTypeAttribute, which is indexed by each member's
	/// integer value; inserting a member shifts every later name.
	/// </summary>
	public enum HnSymbolTypes
	{
	    Break,
	    SoftBreak,
	    Tab,
	    NoBreakHyphen,
	    SoftHyphen,
	    Separator,
	    ContinuationSeparator,
	    Undefined
	}
	
	public enum HnImageTypes
	{
	    Png,
	    Jpg,
	    Gif
	}
	
	/// <summary>
	/// HnRevInfoElement builds ids from the first three letters of these names, so each member
	/// needs at least three characters.
	/// </summary>
	public enum HnRevisionTypes
	{
	    Insertion,
	    Deletion
	}
	
	public enum HnStyleTypes
	{
	    Undefined,
	    Para,
	    Char,
	    List,
	    Table,
	    Cell
	}
}
