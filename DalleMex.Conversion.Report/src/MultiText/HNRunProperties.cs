namespace DalleMex.Conversion.Report.MultiText
{
    using System.Text;

    /// <summary>
    /// Character formatting of a run, inherited from the enclosing HTML element: each value not
    /// set here is taken from the parent.
    /// </summary>
    public class HNRunProperties
    {
        public string Bold;
        public string Italics;
        public string Underline;
        public string FontFamily;
        public string Color;
        public string FontSize;
        public string BackgroundColor;

        public HNRunProperties(HNRunProperties parent)
        {
            if(parent == null)
                return;
            Bold = parent.Bold;
            Italics = parent.Italics;
            Underline = parent.Underline;
            FontFamily = parent.FontFamily;
            Color = parent.Color;
            FontSize = parent.FontSize;
            BackgroundColor = parent.BackgroundColor;
        }

        /// <summary>The w:rPr element, empty when nothing is set.</summary>
        public string DocumentXml
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if(!string.IsNullOrEmpty(FontFamily))
                    sb.AppendFormat("<w:rFonts w:ascii=\"{0}\" w:hAnsi=\"{0}\" w:cs=\"{0}\" />", FontFamily);
                if(!string.IsNullOrEmpty(Bold))
                    sb.AppendFormat("<w:b w:val=\"{0}\" />", Bold);
                if(!string.IsNullOrEmpty(Italics))
                    sb.AppendFormat("<w:i w:val=\"{0}\" />", Italics);
                if(!string.IsNullOrEmpty(Color))
                    sb.AppendFormat("<w:color w:val=\"{0}\" />", Color.TrimStart('#'));
                if(!string.IsNullOrEmpty(FontSize))
                    sb.AppendFormat("<w:sz w:val=\"{0}\" />", FontSize);
                if(!string.IsNullOrEmpty(BackgroundColor))
                    sb.AppendFormat("<w:shd w:val=\"clear\" w:color=\"auto\" w:fill=\"{0}\" />", BackgroundColor.TrimStart('#'));
                if(!string.IsNullOrEmpty(Underline))
                    sb.AppendFormat("<w:u w:val=\"{0}\" />", Underline);
                return sb.Length == 0 ? "" : "<w:rPr>" + sb.ToString() + "</w:rPr>";
            }
        }
    }
}
