namespace DalleMex.Conversion.Report
{
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// The report request file (report.xml): &lt;Report Title FileUrl Type&gt; with
    /// Items/Item elements, each read by HNReportItem.
    /// </summary>
    public class HNReportXml
    {
        public string ReportTitle = "";
        public string ReportFileUrl = "";
        public string ReportType = "";
        public List<HNReportItem> Items = new List<HNReportItem>();

        public static HNReportXml Load(string filePath)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            using(FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                document.Load(fs);
            }

            HNReportXml report = new HNReportXml();
            XmlElement root = document.DocumentElement;
            report.ReportTitle = root.GetAttribute("Title");
            report.ReportFileUrl = root.GetAttribute("FileUrl");
            report.ReportType = root.GetAttribute("Type");
            foreach(XmlNode itemNode in root.SelectNodes("Items/Item"))
            {
                report.Items.Add(new HNReportItem(itemNode));
            }
            return report;
        }
    }
}
