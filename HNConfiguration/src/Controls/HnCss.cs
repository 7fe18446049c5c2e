using System;

namespace HNConfiguration.Controls
{
	/// <summary>
	/// Level0 has no CSS prefix; see computeIndentCss.
	/// </summary>
	public enum HnIndents
	{
		Level0,
		Level1,
		Level2, 
		Level3, 
		Level4,
		// The names the HNConfiguration pages use: Indent1-4 stand for Level1-4, the others give their own name.
		None,
		Indent1,
		Indent2,
		Indent3,
		Indent4,
		Db,
		DbPane,
		Min,
		Medium,
		Large
	};


	public enum HnStyles
	{
		Heading1,
		Heading2,
		Heading3, 
		Body1,
		Body2,
		Body3,
		Body4,
		// The names the HNConfiguration pages use; each gives its own name as the style part of the CSS class.
		// Table, SubComponent, Start and End have bits of their own, as the pages OR them in pairs.
		FormCaption, StationType, None, WatchFolder, Default, Normal, Odd, Content, Padding, Auto, AutoSettings,
		Settings, Level0, Level3, Level4, WhiteBack, WhiteBackPanel, WhiteAndBackPanel, WhiteAndWhiteFormPanel,
		PublishingServerPublisherHeader, PublishingServerPublisherContent, PublishingServerConstructionRulesHeader,
		PublishingServerConstructionRulesContent, PublishingServerLinkHeader, PublishingServerLinkContent,
		Table = 0x100,
		SubComponent = 0x200,
		TableSubComponent = Table | SubComponent,
		Start = 0x400,
		End = 0x800,
		StartEnd = Start | End
	};

	/// <summary>
	/// Css construct for HN Administration web application.
	/// </summary>
	public class HnCss
	{
		/// <summary>
		/// indentCss and styleCss are cached and recomputed only when the matching property
		/// actually changes.
		/// </summary>
		private HnIndents hnIndent;
		private string indentCss;
		
		private HnStyles hnStyle;
		private string styleCss;
		

		public HnIndents Indent
		{
			get
			{
				return hnIndent;
			}
			set
			{
				if (hnIndent != value)
				{
					hnIndent  = value;
					computeIndentCss();
				}
			}
		}

		public string IndentCss
		{
			get
			{
				return indentCss;
			}
		}

		public HnStyles Style
		{
			get
			{
				return hnStyle;
			}
			set
			{
				if (hnStyle != value)
				{
					hnStyle = value;
					computeStyleCss();
				}
			}
		}


		public string StyleCss
		{
			get
			{
				return styleCss;
			}
		}

		/// <summary>
		/// Concatenates the two parts; a null indent adds nothing. For example, Level2 with Body1
		/// gives "L2B1", and Level0 with Heading1 gives "H1".
		/// </summary>
		public string Css
		{
			get
			{
				return indentCss + styleCss;
				
			}
		}


		public HnCss(HnIndents indent, HnStyles style)
		{
			hnIndent = indent;
			hnStyle  = style;
			computeIndentCss();
			computeStyleCss();
		}


		private void computeIndentCss()
		{
			switch (hnIndent)
			{
				case HnIndents.Level1: case HnIndents.Indent1: indentCss = "L1"; break;
				case HnIndents.Level2: case HnIndents.Indent2: indentCss = "L2"; break;
				case HnIndents.Level3: case HnIndents.Indent3: indentCss = "L3"; break;
				case HnIndents.Level4: case HnIndents.Indent4: indentCss = "L4"; break;
				// Level0 and any undefined value give null, so Css is just the style code.
				case HnIndents.Db: case HnIndents.DbPane: case HnIndents.Min: case HnIndents.Medium: case HnIndents.Large:
					indentCss = hnIndent.ToString(); break;
				default: indentCss = null; break;
			}
		}


		private void computeStyleCss()
		{
			switch (hnStyle)
			{
				case HnStyles.Heading1: styleCss = "H1"; break;
				case HnStyles.Heading2: styleCss = "H2"; break;
				case HnStyles.Heading3: styleCss = "H3"; break;
				case HnStyles.Body1:    styleCss = "B1"; break;
				case HnStyles.Body2:    styleCss = "B2"; break;
				case HnStyles.Body3:    styleCss = "B3"; break;
				case HnStyles.Body4:    styleCss = "B4"; break;
				// An undefined style value leaves styleCss as it was, which is null in a new
				// instance.
				default:
					if (Enum.IsDefined(typeof(HnStyles), hnStyle)) styleCss = hnStyle.ToString();
					break;
			}
		}

		public override string ToString()
		{
			return indentCss + styleCss;
		}
	}
}
