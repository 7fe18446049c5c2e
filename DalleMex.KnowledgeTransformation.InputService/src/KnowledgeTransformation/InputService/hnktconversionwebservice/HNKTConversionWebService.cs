namespace DalleMex.KnowledgeTransformation.InputService.hnktconversionwebservice
{
	using System.Web.Services;
	using System.Web.Services.Protocols;

	/// <summary>Client of the KT conversion web service, with the method the input service's cancel timer calls.</summary>
	[WebServiceBinding(Name = "HNKTConversionWebServiceSoap", Namespace = "http://www.lorriria.com/")]
	public class HNKTConversionWebService : SoapHttpClientProtocol
	{
		public HNKTConversionWebService()
		{
			this.Url = global::DalleMex.KnowledgeTransformation.InputService.Properties.Settings.Default.HNKTInputService_hnktconversionwebservice_HNKTConversionWebService;
		}

		[SoapDocumentMethod("http://www.lorriria.com/CancelConversion", RequestNamespace = "http://www.lorriria.com/", ResponseNamespace = "http://www.lorriria.com/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public bool CancelConversion(string requestId)
		{
			return ((bool)(this.Invoke("CancelConversion", new object[] { requestId })[0]));
		}
	}
}
