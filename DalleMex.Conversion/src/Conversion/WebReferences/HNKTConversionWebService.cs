namespace DalleMex.Conversion.transformservice
{
	using System.Web.Services;
	using System.Web.Services.Protocols;
	using System.Xml;
	using System.Xml.Serialization;

	/// <summary>Client of the KT conversion web service (transform.asmx), with the methods HNCopyRequestWebServiceTask calls.</summary>
	[WebServiceBinding(Name = "HNKTConversionWebServiceSoap", Namespace = "http://www.lorriria.com/")]
	public class HNKTConversionWebService : SoapHttpClientProtocol
	{
		public HNKTConversionWebService()
		{
			this.Url = global::DalleMex.Conversion.Properties.Settings.Default.DalleMex_Conversion_transformservice_HNKTConversionWebService;
		}

		[SoapDocumentMethod("http://www.lorriria.com/ConvertBinary", RequestNamespace = "http://www.lorriria.com/", ResponseNamespace = "http://www.lorriria.com/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public XmlNode ConvertBinary([XmlElement(DataType = "base64Binary")] byte[] fileContent, XmlNode requestXml, int priority)
		{
			return ((XmlNode)(this.Invoke("ConvertBinary", new object[] { fileContent, requestXml, priority })[0]));
		}

		[SoapDocumentMethod("http://www.lorriria.com/Track", RequestNamespace = "http://www.lorriria.com/", ResponseNamespace = "http://www.lorriria.com/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public XmlNode Track(string requestId)
		{
			return ((XmlNode)(this.Invoke("Track", new object[] { requestId })[0]));
		}

		[SoapDocumentMethod("http://www.lorriria.com/GetConversion", RequestNamespace = "http://www.lorriria.com/", ResponseNamespace = "http://www.lorriria.com/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		[return: XmlElement(DataType = "base64Binary")]
		public byte[] GetConversion(string requestId)
		{
			return ((byte[])(this.Invoke("GetConversion", new object[] { requestId })[0]));
		}
	}
}
