/*
 * Reads the text of a document at a URL. It tries the SharePoint object model first and falls back
 * to a plain HTTP request, which sends the process's default credentials.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.SharePoint;
using System.Web;

namespace DalleMex.Wcms.ListView.Core
{
    public class HnFileUtil
    {
        public static string LoadDocument(string url, HttpContext context)
        {
            string result = string.Empty;
            bool IsCanRead = false;
            if (context != null)
            {
                try
                {
                    using (SPSite site = new SPSite(url))
                    using (SPWeb web = site.OpenWeb())
                    {
                        if(url.ToUpper().IndexOf(web.Url.ToUpper()) >= 0)//ignore case
                        {
                            result = web.GetFileAsString(url);
                            IsCanRead = true;
                        }
                    }
                }
                catch (Exception) { }
                
            }
            // The HTTP path is taken when context is null, when the URL lies outside the opened
            // web, or when opening the site or reading the file threw.
            if(!IsCanRead)
            {
                WebRequest oWrq = WebRequest.Create(url);
                // not sure credentials are required but maybe if a site is not anonymous
                oWrq.Credentials = CredentialCache.DefaultCredentials;
                WebResponse oWrs = oWrq.GetResponse();
                using (StreamReader sr = new StreamReader(oWrs.GetResponseStream()))
                {
                    result = sr.ReadToEnd();
                }
                oWrs.Close();
            }
            return result;
        }
    }
}
