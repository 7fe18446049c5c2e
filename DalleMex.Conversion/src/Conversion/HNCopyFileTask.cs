using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Web;
using DalleMex.Common;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;
using DalleMex.Conversion.websservice;
using log4net;

namespace DalleMex.Conversion
{
    /// <summary>
    /// Task that copies one document from a local path or http(s) URL to a local path or an http(s)
    /// document library, always passing through a temp file.
    /// </summary>
    public class HNCopyFileTask : HNTask
    {
        public HNCopyFileTask(CfgTask cfgTask) : base(cfgTask)
        {
        }

        /// <summary>
        /// Reads every setting from the task properties. inputFile and outputFile are required, and
        /// empty ones throw before anything is created. tempFolder defaults to "temp" under the
        /// request folder and is created if missing.
        /// </summary>
        protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties)
        {
            string inputFile = properties["inputFile"];
            string tempFolder = properties["tempFolder"];
            string rpcMethod = properties["rpcMethod"];
            string domain = properties["domain"];
            string username = properties["username"];
            string password = properties["password"];
            string authenticationSchemes = properties["authenticationSchemes"];
            string proxyUrl = properties["proxyUrl"];
            string proxyPort = properties["proxyPort"];
            string proxyUsername = properties["proxyUsername"];
            string proxyPassword = properties["proxyPassword"];
            string proxyDomain = properties["proxyDomain"];
            string outputFile = properties["outputFile"];

            try
            {
                if (string.IsNullOrEmpty(inputFile))
                {
                    throw new System.Exception("No input file specified");
                }
                if (string.IsNullOrEmpty(outputFile))
                {
                    throw new System.Exception("No output file specified");
                }

                if (string.IsNullOrEmpty(tempFolder))
                {
                    tempFolder = Path.Combine(request.FolderPath, "temp");
                }
                if (!Directory.Exists(tempFolder))
                {
                    Directory.CreateDirectory(tempFolder);
                }

                // A GUID-based name keeps concurrent runs that share the temp folder from
                // overwriting each other's files.
                string tempOutputFile = Path.Combine(tempFolder, System.Guid.NewGuid().ToString("n") + ".tmp");
                // Names are resolved through the request only after the empty checks. Those checks
                // therefore see the configured values as written.
                inputFile = request.ToString(inputFile);
                outputFile = request.ToString(outputFile);

                if (string.IsNullOrEmpty(rpcMethod))
                {
                    // {0} receives the encoded path relative to the site and {1} the encoded file
                    // name without its extension. Both are filled in by setHttpFile.
                    rpcMethod = "method=put+document%3a12.0.4518.1016&service_name=%2f&document=[document_name={0};meta_info=[vti_title;SW|{1}]]&put_option=overwrite,createdir,migrationsemantics&comment=&keep_checked_out=false\n";
                }
                // The encoded RPC command is sent first in the POST body, with the file bytes
                // right after it. The trailing newline is what separates the command from the
                // content.
                if (!rpcMethod.EndsWith("\n"))
                {
                    rpcMethod += "\n";
                }

                ICredentials credential = null;
                WebProxy proxy = null;
                if (inputFile.StartsWith("http://") || inputFile.StartsWith("https://"))
                {
                    // Plus signs are turned into "%2b" before decoding so that they survive as
                    // literal '+' and are not read as spaces. For example, "a+b%20c" becomes "a+b
                    // c", not "a b c".
                    inputFile = HttpUtility.UrlDecode(inputFile.Replace("+", "%2b"));
                    credential = createCredentials(inputFile, username, password, domain, authenticationSchemes);
                    proxy = createProxy(proxyUrl, proxyPort, proxyUsername, proxyPassword, proxyDomain);
                    getHttpFile(inputFile, tempOutputFile, credential, proxy);
                }
                else
                {
                    getFileSystemFile(inputFile, tempOutputFile);
                }

                if (outputFile.StartsWith("http://") || outputFile.StartsWith("https://"))
                {
                    outputFile = HttpUtility.UrlDecode(outputFile.Replace("+", "%2b"));
                    // Credentials and proxy are rebuilt for the output URL, because the credential
                    // cache entries are keyed to one URL.
                    credential = createCredentials(outputFile, username, password, domain, authenticationSchemes);
                    proxy = createProxy(proxyUrl, proxyPort, proxyUsername, proxyPassword, proxyDomain);
                    setHttpFile(tempOutputFile, outputFile, rpcMethod, credential, proxy);
                }
                else
                {
                    setFileSystemFile(tempOutputFile, outputFile);
                }
            }
            catch (System.Exception ex)
            {
                // With OnError set to "continue", a failed copy is only logged as a warning and
                // the task returns normally. Any other setting logs an error and rethrows.
                if (configuration.OnError == "continue")
                {
                    log.WarnFormat("Failed to copy file '{0}' to '{1}' [{2}]", inputFile, outputFile, ex.Message);
                }
                else
                {
                    log.ErrorFormat("Failed to copy file '{0}' to '{1}' [{2}]", inputFile, outputFile, ex.Message);
                    throw ex;
                }
            }
        }

        private bool getFileSystemFile(string fromPath, string toPath)
        {
            try
            {
                log.DebugFormat("Copying '{0}' to '{1}'", fromPath, toPath);
                string directory = Path.GetDirectoryName(toPath);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // An existing target file is overwritten.
                File.Copy(fromPath, toPath, true);
                return true;
            }
            catch (System.Exception ex)
            {
                // Removes a partially written target. A failure while deleting is ignored so the
                // original exception is the one rethrown.
                try
                {
                    if (File.Exists(toPath))
                    {
                        File.Delete(toPath);
                    }
                }
                catch
                {
                }

                throw ex;
            }
        }

        private bool setFileSystemFile(string fromPath, string toPath)
        {
            try
            {
                log.DebugFormat("Copying '{0}' to '{1}'", fromPath, toPath);
                string directory = Path.GetDirectoryName(toPath);
                toPath = HttpUtility.UrlDecode(toPath);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.Copy(fromPath, toPath, true);
                return true;
            }
            catch (System.Exception ex)
            {
                try
                {
                    if (File.Exists(toPath))
                    {
                        File.Delete(toPath);
                    }
                }
                catch
                {
                }

                throw ex;
            }
        }

        private bool getHttpFile(string fromPath, string toPath, ICredentials credential, WebProxy proxy)
        {
            try
            {
                log.DebugFormat("Downloading '{0}' to '{1}'", fromPath, toPath);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(fromPath);
                req.Credentials = credential;
                req.Proxy = proxy;
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                byte[] buffer = new byte[32768];
                int count;
                using (Stream input = resp.GetResponseStream())
                {
                    // Other processes may read, write or delete the file while it is being
                    // written.
                    using (FileStream output = new FileStream(toPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Write|System.IO.FileShare.Read|System.IO.FileShare.Delete))
                    {
                        while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, count);
                        }
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                // Download failures are logged and returned as false rather than thrown. Any
                // partial temp file is removed first.
                log.ErrorFormat("Failed to copy file '{0}' [{1}]", fromPath, ex.Message);
                try
                {
                    if (File.Exists(toPath))
                    {
                        File.Delete(toPath);
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the site that contains the target, then posts the command and the file to that
        /// site's author.dll.
        /// </summary>
        private bool setHttpFile(string fromPath, string toPath, string rpcMethod, ICredentials credential, WebProxy proxy)
        {
            try
            {
                log.DebugFormat("Uploading '{0}' to '{1}'", fromPath, toPath);
                // The starting candidate for the site is the target's parent folder.
                string url = toPath.Substring(0, toPath.LastIndexOf('/'));
                using (Webs sp = new Webs())
                {
                    sp.Credentials = credential;
                    sp.Proxy = proxy;
                    bool validWeb = false;
                    while (!validWeb)
                    {
                        try
                        {
                            sp.Url = url + "/_vti_bin/webs.asmx";
                            sp.GetWebCollection();
                            validWeb = true;
                        }
                        catch
                        {
                            if (url.IndexOf('/') < 0)
                            {
                                throw new System.Exception("Site not found");
                            }
                            url = url.Substring(0, url.LastIndexOf('/'));
                        }
                    }
                }

                string p = toPath.Substring(url.Length + 1);
                string f = toPath.Substring(toPath.LastIndexOf('/') + 1);
                // Removes the extension, so "f.docx" gives "f". A name with no '.' makes Substring
                // throw. That exception is caught below, logged, and the method returns false.
                f = f.Substring(0, f.LastIndexOf('.'));

                p = rpcEncode(p);
                f = rpcEncode(f);

                rpcMethod = string.Format(rpcMethod, p, f);
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("rpcMethod [{0}]", rpcMethod);
                }

                List<byte> bytes = new List<byte>();
                bytes.AddRange(System.Text.Encoding.UTF8.GetBytes(rpcMethod));
                using (FileStream fs = new FileStream(fromPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Write|System.IO.FileShare.Read|System.IO.FileShare.Delete))
                {
                    // The whole file is held in memory next to the command bytes, so memory use
                    // grows with file size.
                    byte[] buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, buffer.Length);
                    bytes.AddRange(buffer);
                }

                using (WebClient wc = new WebClient())
                {
                    wc.Credentials = credential;
                    wc.Proxy = proxy;
                    wc.Headers.Add("Content-Type", "application/x-vermeer-urlencoded");
                    wc.Headers.Add("X-Vermeer-Content-Type", "application/x-vermeer-urlencoded");
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("request [{0}]", url + "/_vti_bin/_vti_aut/author.dll");
                    }
                    string result = System.Text.Encoding.UTF8.GetString(wc.UploadData(url + "/_vti_bin/_vti_aut/author.dll", "POST", bytes.ToArray()));
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("result [{0}]", result);
                    }
                    // The upload only counts as successful when the server response contains this
                    // marker. Any other reply returns false.
                    return result.IndexOf("\n<p>message=successfully") > -1;
                }
            }
            catch (System.Exception ex)
            {
                log.ErrorFormat("Failed to copy file to '{0}' [{1}]", toPath, ex.Message);
            }
            return false;
        }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Builds credentials for one URL. A comma-separated scheme list, trimmed and
        /// de-duplicated, produces a cache with one entry per scheme. Without schemes a single
        /// credential is returned. A missing user name falls back to the process's default network
        /// credentials, and a domain is used only when given.
        /// </summary>
        private static ICredentials createCredentials(string url, string username, string password, string domain, string authenticationSchemes)
        {
            try
            {
                StringCollection authenticationSchemesCollection = new StringCollection();
                if (!string.IsNullOrEmpty(authenticationSchemes))
                {
                    foreach (string scheme in authenticationSchemes.Split(new char[] { ',' }))
                    {
                        string trimmedScheme = scheme.Trim();
                        if (!string.IsNullOrEmpty(trimmedScheme) && !authenticationSchemesCollection.Contains(trimmedScheme))
                        {
                            authenticationSchemesCollection.Add(trimmedScheme);
                        }
                    }
                }

                if (authenticationSchemesCollection.Count > 0)
                {
                    CredentialCache credentialCache = new CredentialCache();
                    if (!string.IsNullOrEmpty(username))
                    {
                        if (!string.IsNullOrEmpty(domain))
                        {
                            for (int v = 0, N = authenticationSchemesCollection.Count; v < N; v++)
                            {
                                log.DebugFormat("CredentialCache: adding user '{0}/{1}' with '{2}' for '{3}' to the credential cache", domain, username, authenticationSchemesCollection[v], url);
                                // new Uri throws on a malformed URL. Every failure here surfaces
                                // as "Failed to apply credentials" with only the inner message
                                // kept.
                                credentialCache.Add(new System.Uri(url), authenticationSchemesCollection[v], new NetworkCredential(username, password, domain));
                            }
                        }
                        else
                        {
                            for (int v = 0, N = authenticationSchemesCollection.Count; v < N; v++)
                            {
                                log.DebugFormat("CredentialCache: adding user '{0}' with '{1}' for '{2}' to the credential cache", username, authenticationSchemesCollection[v], url);
                                credentialCache.Add(new System.Uri(url), authenticationSchemesCollection[v], new NetworkCredential(username, password));
                            }
                        }
                    }
                    else
                    {
                        for (int v = 0, N = authenticationSchemesCollection.Count; v < N; v++)
                        {
                            log.DebugFormat("CredentialCache: adding default user with '{0}' for '{1}' to the credential cache", authenticationSchemesCollection[v], url);
                            credentialCache.Add(new System.Uri(url), authenticationSchemesCollection[v], CredentialCache.DefaultNetworkCredentials);
                        }
                    }

                    return credentialCache;
                }

                if (!string.IsNullOrEmpty(username))
                {
                    if (!string.IsNullOrEmpty(domain))
                    {
                        log.DebugFormat("Credentials: user '{0}/{1}'", domain, username);
                        return new NetworkCredential(username, password, domain);
                    }
                    else
                    {
                        log.DebugFormat("Credentials: user '{0}'", username);
                        return new NetworkCredential(username, password);
                    }
                }
                else
                {
                    log.Debug("Credentials: default user");
                    return CredentialCache.DefaultNetworkCredentials;
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(string.Format("Failed to apply credentials [{0}]", ex.Message));
            }
        }

        private static WebProxy createProxy(string url, string port, string username, string password, string domain)
        {
            try
            {
                // With no proxy URL this returns null. A request whose Proxy is null bypasses any
                // proxy, including the system default.
                if (string.IsNullOrEmpty(url))
                {
                    return null;
                }

                WebProxy proxy = null;
                if (string.IsNullOrEmpty(port))
                {
                    log.DebugFormat("Applying proxy [{0}]", url);
                    proxy = new WebProxy(url);
                }
                else
                {
                    log.DebugFormat("Applying proxy [{0}:{1}]", url, port);
                    // A non-numeric port makes int.Parse throw. The exception is rewrapped below
                    // as "Failed to apply proxy".
                    proxy = new WebProxy(url, int.Parse(port));
                }
                // With no proxy user name the process's default network credentials are used for
                // the proxy.
                if (!string.IsNullOrEmpty(username))
                {
                    if (!string.IsNullOrEmpty(domain))
                    {
                        log.DebugFormat("Proxy user: {0}\\{1}", domain, username);
                        proxy.Credentials = new NetworkCredential(username, password, domain);
                    }
                    else
                    {
                        log.DebugFormat("Proxy user: {0}", username);
                        proxy.Credentials = new NetworkCredential(username, password);
                    }
                }
                else
                {
                    log.Debug("Proxy user: default user");
                    proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                }
                return proxy;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(string.Format("Failed to apply proxy [{0}]", ex.Message));
            }
        }

        /// <summary>
        /// Escapes a value so it can sit inside the bracketed, semicolon- and pipe-separated RPC
        /// command without being read as a delimiter.
        /// </summary>
        private static string rpcEncode(string text)
        {
            // '%' is escaped first. Otherwise the '%' produced by the later UrlEncode calls would
            // be escaped again. The backslash is doubled before the other characters get their
            // backslash prefix, so those added backslashes are not doubled too.
            text = text.Replace("%", HttpUtility.UrlEncode("%")).
                Replace(@"\", @"\\").
                Replace(";", @"\;").
                Replace(",", @"\,").
                Replace("'", @"\'");
            text = text.
                Replace("[", @"\[").
                Replace("]", @"\]").
                Replace("|", @"\|");
            // '=', '+' and '&' delimit fields in the form-encoded command, so they are
            // URL-encoded. For example, "=" becomes the encoded form of "\=", which is "%5c%3d".
            text = text.
                Replace("=", HttpUtility.UrlEncode(@"\=")).
                Replace("+", HttpUtility.UrlEncode("+")).
                Replace("&", HttpUtility.UrlEncode("&"));

            return text;
        }
    }
}
