/*
 * Declares a class that is itself named WebService, so its base type is written fully qualified;
 * its one method returns a constant greeting string.
 */
using System.Web;
using System.Web.Services;

namespace DalleMex.Administration.Web
{
	[WebService(Namespace="http://tempuri.org/")]
	[WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
	public class WebService : System.Web.Services.WebService
	{
		public WebService()
		{
		}

		[WebMethod]
		public string HelloWorld()
		{
			return "Hello World";
		}
	}
}
