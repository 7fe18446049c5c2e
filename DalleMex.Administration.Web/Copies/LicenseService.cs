/*
 * Exposes one SOAP method that returns the XmlDocument from LicenseManager.GetInfo as it stands.
 */
using System.Xml;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using DalleMex.MasterIndexManager;

[WebService(Namespace = "http://www.vendor.example/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class LicenseService : System.Web.Services.WebService
{
	public LicenseService()
	{
	}
	
	[WebMethod]
    public XmlDocument GetLicenseInfo()
	{
		return LicenseManager.GetInfo();
	}
}
