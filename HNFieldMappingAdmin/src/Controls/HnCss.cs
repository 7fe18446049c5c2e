/*
 * Maps an indent level and a text style to short CSS class fragments and caches them. Each setter
 * recomputes only its own fragment, and only when the value really changes, so IndentCss, StyleCss
 * and Css always match Indent and Style. Css and ToString both join the two fragments with the
 * indent first.
 */
namespace HNFieldMappingAdmin.Controls {
  public class HnCss {
    private HnIndents hnIndent;
    private string indentCss;
    private HnStyles hnStyle;
    private string styleCss;

    public HnIndents Indent {
      get {
	return hnIndent;
      }
      set {
	if (hnIndent == value) return; 
	hnIndent = value;
	computeIndentCss();
      }
    }
    public string IndentCss {
      get {
	return indentCss;
      }
    }

    public HnStyles Style {
      get {
	return hnStyle;
      }
      set {
	if (hnStyle == value) return; 
	hnStyle = value;
	computeStyleCss();
      }
    }
    public string StyleCss {
      get {
	return styleCss;
      }
    }

    public string Css {
      get {
	return indentCss + styleCss;
      }
    }

    public HnCss(HnIndents indent, HnStyles style) {
      hnIndent = indent;
      hnStyle = style;
      computeIndentCss();   
      computeStyleCss();   
    }

    /// <summary>
    /// Level1 and Indent1 share "L1", and Level2 and Indent2 share "L2". Any other value leaves
    /// indentCss as it was; right after construction that is null, which joins as empty in Css.
    /// </summary>
    private void computeIndentCss() {
      switch (hnIndent) {
      case HnIndents.Level1:
      case HnIndents.Indent1:
        indentCss = "L1";
	break;
      case HnIndents.Level2:
      case HnIndents.Indent2:
        indentCss = "L2";
	break;
      case HnIndents.Level3:
        indentCss = "L3";
	break;
      case HnIndents.Level4:
        indentCss = "L4";
	break;
      default:
        break;
      }
    }

    private void computeStyleCss() {
      switch (hnStyle) {
      case HnStyles.Heading1:
        styleCss = "H1";
	break;
      case HnStyles.Heading2:
        styleCss = "H2";
	break;
      case HnStyles.Heading3:
        styleCss = "H3";
	break;
      case HnStyles.Body1:
        styleCss = "B1";
	break;
      case HnStyles.Body2:
        styleCss = "B2";
	break;
      case HnStyles.Body3:
        styleCss = "B3";
	break;
      case HnStyles.Body4:
        styleCss = "B4";
	break;
      // A defined value with no explicit code falls back to its enum name, so a new member needs
      // no change here. An undefined numeric value leaves styleCss unchanged.
      default:
        if (System.Enum.IsDefined(typeof(HnStyles), hnStyle)) styleCss = hnStyle.ToString();
        break;
      }
    }

    public override string ToString() {
      return indentCss + styleCss;
    }
  }
}
