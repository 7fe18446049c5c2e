using System.Collections.Specialized;
using DalleMex.Conversion.Hypertext.Parser;

namespace DalleMex.Conversion.Hypertext.DocXParser {
    ///<summary>
    /// Contains the <a href="MS-DOCX">MS-DOCX</a> settings document content plus additional
    /// dynamic settings which changes during the conversion.
    /// </summary>
    public class DocXSettings {
        public double TabStop = 0;

        public string MajorFontName = "";
        public string MinorFontName = "";
        public string FontSize = "";

        // list of document relations <rId> paired to <rels:Relationship r:id="rId5">
        public StringDictionary DocumentRelsById = new StringDictionary();
        public StringDictionary FontCharsets = new StringDictionary();

        public string ParagraphStyleId = "";
        public string CharacterStyleId = "";
        public string TableStyleId = "";
        public string ListStyleId = "";

        public string CurrentParagraphStyleId = "";
        public HnParagraphAttributeCollection CurrentParagraphAttributes = new HnParagraphAttributeCollection();
        public int[] AutonumFieldIndices = new int[10];
    }
}
