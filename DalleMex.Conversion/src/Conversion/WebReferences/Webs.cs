namespace DalleMex.Conversion.websservice
{
	using System.Web.Services;
	using System.Web.Services.Protocols;

	/// <summary>Client of SharePoint's Webs.asmx, with the one method HNCopyFileTask calls to find the site.</summary>
	[WebServiceBinding(Name = "WebsSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
	public class Webs : SoapHttpClientProtocol
	{
		public Webs()
		{
			this.Url = global::DalleMex.Conversion.Properties.Settings.Default.DalleMex_Conversion_websservice_Webs;
		}

		[SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetWebCollection", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public System.Xml.XmlNode GetWebCollection()
		{
			object[] results = this.Invoke("GetWebCollection", new object[0]);
			return ((System.Xml.XmlNode)(results[0]));
		}
	}
}
