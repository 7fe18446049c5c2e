using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace stamperservice
{
	/// <summary>
	/// Client of the Stamper web service (Stamper.asmx), the web reference through which Manager asks
	/// each configured Stamper for its performance index.
	/// </summary>
	[WebServiceBinding(Name = "StamperSoap", Namespace = "http://www.lorriria.com/")]
	public class Stamper : SoapHttpClientProtocol
	{
		[SoapDocumentMethod("http://www.lorriria.com/PerformanceIndex", RequestNamespace = "http://www.lorriria.com/", ResponseNamespace = "http://www.lorriria.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public double PerformanceIndex()
		{
			return (double)Invoke("PerformanceIndex", new object[0])[0];
		}
	}
}
