namespace DalleMex.Setup.Lorriria.CustomerFeedback {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <summary>
    /// Client of the customer feedback web service the finish page sends its answers to (app setting FeedbackUrl).
    /// </summary>
    [WebServiceBinding(Name = "FeedbackServiceSoap", Namespace = "http://www.lorriria.com/")]
    [DesignerCategory("code")]
    public class FeedbackService : SoapHttpClientProtocol {
        [SoapDocumentMethod("http://www.lorriria.com/HNSPEInstallFeedback", RequestNamespace = "http://www.lorriria.com/", ResponseNamespace = "http://www.lorriria.com/")]
        public void HNSPEInstallFeedback(string country, string company, string isInstallationConfusing, string name, string phone, string email, string comment, string usageMode, string usageTimeframe, string installLog) {
            this.Invoke("HNSPEInstallFeedback", new object[] { country, company, isInstallationConfusing, name, phone, email, comment, usageMode, usageTimeframe, installLog });
        }

        [SoapDocumentMethod("http://www.lorriria.com/HNSPEUninstallFeedback", RequestNamespace = "http://www.lorriria.com/", ResponseNamespace = "http://www.lorriria.com/")]
        public void HNSPEUninstallFeedback(string country, string company, string isInstallationConfusing, string name, string phone, string email, string comment, string reason, string installLog) {
            this.Invoke("HNSPEUninstallFeedback", new object[] { country, company, isInstallationConfusing, name, phone, email, comment, reason, installLog });
        }
    }
}
