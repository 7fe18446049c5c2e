namespace DalleMex.Conversion.Report.MultiText
{
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;

    /// <summary>
    /// Turns the HTML of a "Note" field into WordML paragraphs. Lists get numbering entries (a
    /// bullet and a decimal definition) and the paragraph style DalleMexWebList, which are added
    /// to the styles and numbering parts of the template.
    /// </summary>
    public class HNMultiTextParser
    {
        const string WordNamespace = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        public string MultiTextDocumentXml;
        public string StylesXml;
        public string NumberingXml;

        public HNMultiTextParser(string html, string stylesXml, string numberingXml)
        {
            StylesXml = stylesXml;
            NumberingXml = numberingXml;

            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml("<html>" + (html ?? "").Replace("&nbsp;", "&#160;") + "</html>");
            }
            catch(XmlException)
            {
                document.LoadXml("<html/>");
                document.DocumentElement.InnerText = html;
            }

            int abstractNumId = nextId(NumberingXml, "w:abstractNumId");
            int numId = nextId(NumberingXml, "w:numId");
            StringBuilder paragraphs = new StringBuilder();
            StringBuilder nums = new StringBuilder();
            StringBuilder runs = new StringBuilder();
            foreach(XmlNode child in document.DocumentElement.ChildNodes)
            {
                switch(child.LocalName.ToLower())
                {
                    case "ul":
                    case "ol":
                        flush(paragraphs, runs);
                        HNList list = new HNList(child, abstractNumId, numId++);
                        paragraphs.Append(list.ToDocumentXml());
                        nums.Append(list.ToNumeringXml());
                        break;
                    case "p":
                    case "div":
                        flush(paragraphs, runs);
                        runs.Append(new HNRun(child, null).ToDocumentXml());
                        flush(paragraphs, runs);
                        break;
                    default:
                        runs.Append(new HNRun(child, null).ToDocumentXml());
                        break;
                }
            }
            flush(paragraphs, runs);
            MultiTextDocumentXml = paragraphs.ToString();

            if(nums.Length > 0)
            {
                addNumbering(abstractNumId, nums.ToString());
                if(StylesXml.IndexOf("w:styleId=\"DalleMexWebList\"") < 0)
                {
                    StylesXml = StylesXml.Replace("</w:styles>", "<w:style w:type=\"paragraph\" w:styleId=\"DalleMexWebList\"><w:name w:val=\"DalleMexWebList\" /><w:pPr><w:ind w:left=\"720\" w:hanging=\"360\" /></w:pPr></w:style></w:styles>");
                }
            }
        }

        static void flush(StringBuilder paragraphs, StringBuilder runs)
        {
            if(runs.Length == 0)
                return;
            paragraphs.Append("<w:p>").Append(runs.ToString()).Append("</w:p>");
            runs.Length = 0;
        }

        /// <summary>One more than the highest value of the attribute in the part, or 1.</summary>
        static int nextId(string xml, string attribute)
        {
            int max = 0;
            if(!string.IsNullOrEmpty(xml))
            {
                foreach(Match m in Regex.Matches(xml, "<" + attribute.Replace("Id", "") + "[^>]*? " + attribute + "=\"(\\d+)\""))
                {
                    max = System.Math.Max(max, int.Parse(m.Groups[1].Value));
                }
            }
            return max + 1;
        }

        void addNumbering(int abstractNumId, string nums)
        {
            if(string.IsNullOrEmpty(NumberingXml))
            {
                NumberingXml = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><w:numbering xmlns:w=\"" + WordNamespace + "\"></w:numbering>";
            }
            string abstractNums = string.Format(
                "<w:abstractNum w:abstractNumId=\"{0}\"><w:lvl w:ilvl=\"0\"><w:start w:val=\"1\" /><w:numFmt w:val=\"bullet\" /><w:lvlText w:val=\"\u2022\" /><w:lvlJc w:val=\"left\" /></w:lvl></w:abstractNum>" +
                "<w:abstractNum w:abstractNumId=\"{1}\"><w:lvl w:ilvl=\"0\"><w:start w:val=\"1\" /><w:numFmt w:val=\"decimal\" /><w:lvlText w:val=\"%1.\" /><w:lvlJc w:val=\"left\" /></w:lvl></w:abstractNum>",
                abstractNumId, abstractNumId + 1);
            // Definitions come before the w:num entries in the numbering part.
            int firstNum = NumberingXml.IndexOf("<w:num ");
            if(firstNum < 0)
                firstNum = NumberingXml.IndexOf("</w:numbering>");
            NumberingXml = NumberingXml.Insert(firstNum, abstractNums);
            NumberingXml = NumberingXml.Replace("</w:numbering>", nums + "</w:numbering>");
        }
    }
}
