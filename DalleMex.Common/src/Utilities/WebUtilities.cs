using System;
using System.Net;

namespace DalleMex.Common.Utilities
{
    /// <summary>
    /// Credentials, proxy and download for the files a conversion fetches over HTTP.
    /// </summary>
    public class WebUtilities
    {
        /// <summary>
        /// Without a user name the process's own credentials are used. With authenticationSchemes
        /// (for example "Basic,NTLM") the credential is offered only for those schemes, on the
        /// host of every http(s) address in url ('|'-separated); otherwise it is offered to any.
        /// </summary>
        public static ICredentials CreateCredentials(string url, string username, string password, string domain, string authenticationSchemes)
        {
            if (String.IsNullOrEmpty(username))
                return CredentialCache.DefaultCredentials;

            NetworkCredential credential = new NetworkCredential(username, password, domain);
            if (String.IsNullOrEmpty(authenticationSchemes) || String.IsNullOrEmpty(url))
                return credential;

            CredentialCache cache = new CredentialCache();
            foreach (string address in url.Split('|'))
            {
                Uri uri;
                if (!Uri.TryCreate(address.Trim(), UriKind.Absolute, out uri) || !uri.Scheme.StartsWith("http"))
                    continue;
                Uri prefix = new Uri(uri.GetLeftPart(UriPartial.Authority));
                foreach (string scheme in authenticationSchemes.Split(','))
                {
                    if (scheme.Trim() != "" && cache.GetCredential(prefix, scheme.Trim()) == null)
                        cache.Add(prefix, scheme.Trim(), credential);
                }
            }
            return cache;
        }

        /// <summary>
        /// Returns null (no proxy) when no proxy address is given.
        /// </summary>
        public static WebProxy CreateProxy(string proxyUrl, string proxyPort, string username, string password, string domain)
        {
            if (String.IsNullOrEmpty(proxyUrl))
                return null;

            WebProxy proxy = String.IsNullOrEmpty(proxyPort) ? new WebProxy(proxyUrl) : new WebProxy(proxyUrl, int.Parse(proxyPort));
            if (String.IsNullOrEmpty(username))
                proxy.UseDefaultCredentials = true;
            else
                proxy.Credentials = new NetworkCredential(username, password, domain);
            return proxy;
        }

        public static void GetHttpFile(string url, string localFile, ICredentials credentials, WebProxy proxy)
        {
            using (WebClient client = new WebClient())
            {
                client.Credentials = credentials;
                if (proxy != null)
                    client.Proxy = proxy;
                client.DownloadFile(url, localFile);
            }
        }
    }
}
