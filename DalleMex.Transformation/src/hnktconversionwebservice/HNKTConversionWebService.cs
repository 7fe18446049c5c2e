namespace DalleMex.Transformation.hnktconversionwebservice
{
	using System.Web.Services;
	using System.Web.Services.Protocols;
	using System.Xml;
	using System.Xml.Serialization;

	/// <summary>Client of the KT conversion web service, with the method HNTransformer.TransformInput calls (the service's ConvertBinary).</summary>
	[WebServiceBinding(Name = "HNKTConversionWebServiceSoap", Namespace = "http://www.lorriria.com/")]
	public class HNKTConversionWebService : SoapHttpClientProtocol
	{
		[SoapDocumentMethod("http://www.lorriria.com/ConvertBinary", RequestElementName = "ConvertBinary", RequestNamespace = "http://www.lorriria.com/", ResponseElementName = "ConvertBinaryResponse", ResponseNamespace = "http://www.lorriria.com/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		[return: XmlElement("ConvertBinaryResult")]
		public XmlNode Convert([XmlElement(DataType = "base64Binary")] byte[] fileContent, XmlNode requestXml, int priority)
		{
			return ((XmlNode)(this.Invoke("Convert", new object[] { fileContent, requestXml, priority })[0]));
		}
	}
}
