/*
 * Hosts a SOAP service under the tempuri.org namespace whose one method returns the fixed string
 * "Hello World".
 */
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class WebService : System.Web.Services.WebService
{
    public WebService () {
    }

    [WebMethod]
    public string HelloWorld()
    {
        return "Hello World";
    }
    
}
