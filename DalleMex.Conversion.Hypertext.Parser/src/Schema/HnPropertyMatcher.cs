/*
 * Wraps a schema-model property matcher and exposes its sub-property as the subtraction pattern.
 * IsFullMatch reports a field that starts true, and nothing shown here changes it.
 */
using DalleMex.Schema.Model;

namespace DalleMex.Conversion.Hypertext.Parser.Schema
{
	public class HnPropertyMatcher:HnMatcher
	{
		private HNPropertyMatcher matcher;
		
		public HNPropertyMatcher Matcher
		{
			get{ return matcher; }
		}
		public override string SubtractionPattern
		{
			get{ return matcher.SubProperty; }
		}
		public override bool IsFullMatch
		{
			get{ return isFullMatch; }
		}

		private bool isFullMatch = true;
		
		public HnPropertyMatcher(DalleMex.Schema.Model.HNPropertyMatcher matcher , HnDetectorEntry hnDetectorEntry):base(hnDetectorEntry)
		{
			this.matcher = matcher;
		}

		public override void FindMatch(HnParagraphElement hnParagraphElement)
		{
		}
		public override void FindMatch(HnListItemElement hnListItemElement)
		{
		}
	}
}
