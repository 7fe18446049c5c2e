/*
 * Reads licence details from a key file stored beside the configured configuration file and
 * reports them as a single LicenseInfo XML element. The key file is loaded as an assembly, and its
 * static fields are read by reflection into a name/value collection. GetInfo turns that collection
 * into attributes, and the licence mode decides which attributes appear. For volume licences it
 * also counts publications in the MI_MAIN table over the ConString connection. Errors are
 * swallowed: a missing value gives an empty attribute, and any failure in GetInfo gives an element
 * with no attributes.
 */
using System;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Configuration;
using System.Text;
using log4net;
using System.Collections.Specialized;

// DataAccess classes:
using System.Data;
using System.Data.SqlClient;

namespace DalleMex.MasterIndexManager
{	
	public class LicenseManager
	{
		#region Logging
		private static readonly ILog log =
			log4net.LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType);
		#endregion
		/// <summary>
		/// Built anew on every read, so the key file is loaded each time. It returns an empty
		/// collection when no key file exists or an outer step throws. A key is left out when its
		/// field is missing or has another type, because each lookup has its own empty catch.
		/// </summary>
		private static NameValueCollection licenseInfo
		{
			get
			{
				NameValueCollection result = new NameValueCollection();
				try
				{
					// The key file must sit in the directory of the file named by the
					// HNConfigurationFile setting. The 'License' spelling is tried first, then
					// 'Licence'.
					string licFile = Path.Combine(Path.GetDirectoryName(ConfigurationManager.AppSettings["HNConfigurationFile"]),"DalleMex.License.Key.lic");
					if (!File.Exists(licFile))
						licFile = Path.Combine(Path.GetDirectoryName(ConfigurationManager.AppSettings["HNConfigurationFile"]),"DalleMex.Licence.Key.lic");
					

					
					if (!File.Exists(licFile))
						return result;
				
					Assembly licFileAssembly = Assembly.LoadFrom(licFile);
				
					if (licFileAssembly != null)
					{
						// If the type is absent, licType is null, so each GetField call below
						// throws and its catch skips that key.
						Type licType = licFileAssembly.GetType("DalleMex.License.HNLicenseKey");
					
						// License Key
						try
						{
							result.Add("LicenseKey", (string)licType.GetField("LicenseKey").GetValue(null));
						}
						catch{}
						// Company name
						try
						{
							result.Add("CompanyName", (string)licType.GetField("CompanyName").GetValue(null));
						}
						catch{}
						// Display Mode
						try
						{
							result.Add("DisplayMode", (string)licType.GetField("DisplayMode").GetValue(null));
						}
						catch{}
					
						// Stays empty when Mode cannot be read, which sends control to the
						// machine-details branch below.
						string licMode = "";
						// Mode
						try
						{
							licMode = (string)licType.GetField("Mode").GetValue(null);
							result.Add("Mode", licMode);
						}
						catch{}
						// The field types differ by branch: Volume is an int and
						// ExpirationDateTicks a long, both stored as text. Any mode other than the
						// volume and evaluation ones reads the machine fields.
						if (licMode == "Volume")
						{
							// Volume
							try
							{
								result.Add("Volume", ((int)licType.GetField("Volume").GetValue(null)).ToString());
							}
							catch{}
						}
						else if (licMode == "Evaluation" || licMode == "EvaluationLimited")
						{
							// Expiration Date
							try
							{
								result.Add("ExpirationDate", new DateTime((long)licType.GetField("ExpirationDateTicks").GetValue(null)).ToString("yyyy-MM-dd HH:mm.ss"));
							}
							catch{}
						}
						else
						{	
							// Machine Name
							try
							{
								result.Add("MachineName", (string)licType.GetField("MachineName").GetValue(null));
							}
							catch{}
							// Operating System
							try
							{
								result.Add("OperatingSystem", (string)licType.GetField("OperatingSystem").GetValue(null));
							}
							catch{}
							// # Processors
							try
							{
								result.Add("ProcessorCount", ((int)licType.GetField("ProcessorCount").GetValue(null)).ToString());
							}
							catch{}
						}	
					}
				}
				catch
				{}
				return result;
			}
		}

		/// <summary>
		/// Every mode writes LicenseKey, DisplayMode and InternalMode. Further attributes depend on
		/// the mode, and an unrecognised mode adds nothing more.
		/// </summary>
		public static XmlDocument GetInfo()
		{
			SqlConnection sqlConn=null;
			SqlDataReader dataReader=null;
			XmlDocument result=new XmlDocument();
			try
			{
				NameValueCollection licInfo = licenseInfo;
				StringBuilder xmlInfo = new StringBuilder("<?xml version='1.0' encoding='utf-8' ?>");
				xmlInfo.Append("<LicenseInfo");

				// License Key
				xmlInfo.AppendFormat(" LicenseKey='{0}'", licInfo["LicenseKey"]); 
				
				// Display Mode
				xmlInfo.AppendFormat(" DisplayMode='{0}'", licInfo["DisplayMode"]); 
				
				// Mode
				string licMode = licInfo["Mode"];
				xmlInfo.AppendFormat(" InternalMode='{0}'", licMode); 
				
				if (licMode == "Volume")
				{
					// Volume
					xmlInfo.AppendFormat(" Volume='{0}'", licInfo["Volume"]); 
					
					// Current volume
					sqlConn=new SqlConnection(ConfigurationManager.AppSettings["ConString"]);
					sqlConn.Open();
					SqlCommand PublQuery = new SqlCommand();
					PublQuery.Connection = sqlConn;
					// ISNULL turns a NULL status into an empty string, so such a row counts as not
					// published in either column.
					PublQuery.CommandText = "select count(distinct m.[PUB_ID]) from [MI_MAIN] as m where (isnull(m.[STATUS_APP],'')='Published' or isnull(m.[STATUS_PROD],'')='Published')";
					dataReader=PublQuery.ExecuteReader();
					int vol = 0;
					if(dataReader.Read()) 
					{
						vol = dataReader.GetInt32(0);
						// The reader is closed before the command runs again, because by default a
						// connection allows only one open reader at a time.
						dataReader.Close();
					} 
					xmlInfo.AppendFormat(" CurrentCompletedVolume='{0}'", vol); 

					// Counts every distinct PUB_ID whatever its status, so the queued volume is
					// never below the completed volume.
					PublQuery.CommandText = "select count(distinct [PUB_ID]) from [MI_MAIN]";
					dataReader=PublQuery.ExecuteReader();
					vol = 0;
					if(dataReader.Read()) 
					{
						vol = dataReader.GetInt32(0);
						dataReader.Close();
					} 
					xmlInfo.AppendFormat(" CurrentQueuedVolume='{0}'", vol); 
				}
				else if (licMode == "Evaluation" || licMode == "EvaluationLimited")
				{
					// Expiration Date
					xmlInfo.AppendFormat(" ExpirationDate='{0}'", licInfo["ExpirationDate"]); 
					// Gives yes only for EvaluationLimited and no for plain Evaluation.
					xmlInfo.AppendFormat(" IsLimited='{0}'", 
						licMode == "EvaluationLimited"?"yes":"no"); 
				}
				else if (licMode == "Full" || licMode == "FullUnlimited")
				{	
					// Company name
					xmlInfo.AppendFormat(" CompanyName='{0}'", licInfo["CompanyName"]); 
				
					// Machine Name
					xmlInfo.AppendFormat(" MachineName='{0}'", licInfo["MachineName"]); 
				
					// Operating System
					xmlInfo.AppendFormat(" OperatingSystem='{0}'", licInfo["OperatingSystem"]); 
				
					// # Processors
					xmlInfo.AppendFormat(" ProcessorCount='{0}'", licInfo["ProcessorCount"]); 
				
					xmlInfo.AppendFormat(" IsUnlimited='{0}'", 
						licMode == "FullUnlimited"?"yes":"no"); 
				}
				xmlInfo.Append(" />");
				if(log.IsDebugEnabled) log.DebugFormat("xml [{0}]",xmlInfo.ToString());
				result.LoadXml(xmlInfo.ToString());
			}
			catch
			{
					// Any exception, such as a failed database call or markup that does not parse,
					// discards the partial text.
					result.LoadXml("<?xml version='1.0' encoding='utf-8' ?><LicenseInfo />");
			}
			finally
			{
				// Runs on both the success and failure paths, so the reader and connection opened
				// for volume licences are released either way.
				if(dataReader!=null) 
					try{dataReader.Close();}catch{}
				if (sqlConn!=null && sqlConn.State!=ConnectionState.Closed)
					try{sqlConn.Close();}catch{} 
			}

			return result;
		}
	}
}
