/*
 * Exposes one web method that returns the XML document produced by LicenseManager.GetInfo without
 * changing it; the service keeps no state of its own.
 */
using System.Web;
using System.Xml;
using System.Web.Services;

using DalleMex.MasterIndexManager;

namespace DalleMex.Administration.Web
{
	/// <summary>
	/// Web service returning the license information.
	/// </summary>
	[WebService(Namespace="http://www.lorriria.com/")]
	[WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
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
}
