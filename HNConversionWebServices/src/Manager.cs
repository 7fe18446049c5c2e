/*
 * Picks the stamper web service a client should call. It asks each stamper listed in the
 * dallemex.conversion configuration section for its performance index and returns the URL with the
 * lowest value. If no stamper answers, it falls back to Stamper.asmx on this server.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.Services;
using System.Configuration;

using DalleMex.Conversion.WebServices.Utilities;	
using DalleMex.Conversion.WebServices.Configuration;

/// <summary>
/// Summary description for Manager.
/// </summary>
[WebService(Namespace = "http://www.lorriria.com/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class Manager : System.Web.Services.WebService 
{
	private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public Manager()
	{
	}

	[WebMethod]
	public void Ping() 
	{
	}

	[WebMethod]
	public string GetStamperWebServiceUrl()
	{
		// Getting server url
		string serverUrl = Context.Request.Url.AbsoluteUri;
		// Searching from index 8 skips the scheme's slashes, so the result is the scheme plus host
		// and port, without the path.
		serverUrl = serverUrl.Substring(0, serverUrl.IndexOf("/", 8));
		string stamperWebServiceUrl = String.Format("{0}/HNConversionWebServices/Stamper.asmx", serverUrl);
	
		// Starting at MaxValue lets the first stamper that answers win. Because the comparison
		// below is strict, the earlier URL is kept on a tie.
		double bestPerformanceIndex = Double.MaxValue;
		try 
		{
			// If the section is missing, the cast gives null and the next line throws; the catch
			// then returns the local URL.
			HNConfigurationSection section = ConfigurationManager.GetSection("dallemex.conversion") as HNConfigurationSection;
			HNStamperUrlElementCollection stamperUrls = section.StamperUrls;
			if(log.IsDebugEnabled) log.DebugFormat("stamperUrls Timeout: [{0}]", stamperUrls.Timeout);
			double performanceIndex;
			stamperservice.Stamper client = new stamperservice.Stamper();
			int timeout = stamperUrls.Timeout;
			for (int i = 0, n = stamperUrls.Count; i < n; i++)
			{
				// One client object is reused, so its URL, timeout, credentials and proxy are
				// reset for each stamper.
				client.Url = stamperUrls[i].Url;
				client.Timeout = timeout;
				client.Credentials = stamperUrls[i].Credentials;
				client.Proxy = stamperUrls[i].Proxy;
				try
				{
					performanceIndex = client.PerformanceIndex();
				}
				catch (Exception ex)
				{
					log.ErrorFormat("Failed to get performance index [{0}]: [{1}]", stamperUrls[i].Url, ex.Message);
					continue;
				}
				if(log.IsDebugEnabled) log.DebugFormat("performanceIndex[{0}]: [{1}]", stamperUrls[i].Url, performanceIndex);
				if (performanceIndex < bestPerformanceIndex)
				{
					bestPerformanceIndex = performanceIndex;
					stamperWebServiceUrl = stamperUrls[i].Url;
					if(log.IsDebugEnabled) log.DebugFormat("bestPerformanceIndex[{0}]: [{1}]", stamperWebServiceUrl, bestPerformanceIndex);
				}
			}
		}
		catch (Exception e)
		{
			log.ErrorFormat("Failed to get StamperWebService url [{0}]", e.Message);
		}
		return stamperWebServiceUrl;
	}
}
