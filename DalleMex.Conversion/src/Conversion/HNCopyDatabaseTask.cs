using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;

using log4net;

using DalleMex.Common;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;

namespace DalleMex.Conversion
{
	/// <summary>
	/// Copies a converted file into the publication database as a topic attachment.
	/// </summary>
	public class HNCopyDatabaseTask : HNTask
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public HNCopyDatabaseTask(CfgTask cfgTask) : base(cfgTask)
		{
		}

		protected override void process(HNRequest request, HNConversionQueueInfo queueInfo, NameValueCollection properties)
		{
			string inputFile = properties["inputFile"];
			string tempFolder = properties["tempFolder"];
			string connectionString = properties["connectionString"];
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
			string retryLimit = properties["retryLimit"];
			string retryTimeout = properties["retryTimeout"];

			try
			{
				if (string.IsNullOrEmpty(inputFile))
				{
					throw new Exception("No input file specified");
				}
				if (string.IsNullOrEmpty(outputFile))
				{
					throw new Exception("No output file specified");
				}
				if (string.IsNullOrEmpty(tempFolder))
				{
					tempFolder = Path.Combine(request.FolderPath, "temp");
				}
				if (!Directory.Exists(tempFolder))
				{
					Directory.CreateDirectory(tempFolder);
				}

				string tempPath = Path.Combine(tempFolder, Guid.NewGuid().ToString("n") + ".tmp");

				// A missing or non-numeric retryLimit keeps the default of 10; the same applies to
				// retryTimeout below.
				int retries = 10;
				try
				{
					retries = int.Parse(retryLimit);
				}
				catch
				{
				}

				int timeout = 30000;
				try
				{
					timeout = int.Parse(retryTimeout);
				}
				catch
				{
				}

				if (log.IsDebugEnabled)
				{
					log.DebugFormat("outputFile: '{0}'", outputFile);
				}
				// Expands placeholders in the output name from request values; only the file name
				// and extension of the result are stored.
				outputFile = request.ToString(outputFile);

				if (log.IsDebugEnabled)
				{
					log.DebugFormat("Copy file '{0}' to database [{1}] [{2}]", inputFile, outputFile, hidePassword(connectionString));
				}

				ICredentials credentials = createCredentials(inputFile, username, password, domain, authenticationSchemes);
				WebProxy proxy = createProxy(proxyUrl, proxyPort, proxyUsername, proxyPassword, proxyDomain);
				if (inputFile.StartsWith("http://") || inputFile.StartsWith("https://"))
				{
					// A literal '+' is turned into %2b before decoding, so it survives as '+'
					// rather than becoming a space. Credentials and proxy are rebuilt from the
					// decoded address because the credential cache is keyed by the URI.
					inputFile = System.Web.HttpUtility.UrlDecode(inputFile.Replace("+", "%2b"));
					credentials = createCredentials(inputFile, username, password, domain, authenticationSchemes);
					proxy = createProxy(proxyUrl, proxyPort, proxyUsername, proxyPassword, proxyDomain);

					// getHttpFile returns false on failure instead of throwing, so a failed
					// download still goes on to the database step, which then fails when it opens
					// the temp file.
					getHttpFile(inputFile, tempPath, credentials, proxy);
				}
				else
				{
					getFileSystemFile(inputFile, tempPath);
				}

				// Each attempt opens its own connection and transaction. setDatabaseFile rethrows
				// on the last attempt (iTries == retries), so that attempt's failure reaches the
				// catch below; with retries of 0 or less the loop does not run and nothing is
				// written.
				for (int iTries = 1; iTries <= retries; iTries++)
				{
					if (setDatabaseFile(tempPath, outputFile, connectionString, request, iTries, retries))
					{
						break;
					}

					// Trying again
					System.Threading.Thread.Sleep(timeout);
				}
			}
			catch (Exception e)
			{
				// With OnError "continue" a failure is only logged as a warning and the task
				// carries on.
				if (configuration.OnError == "continue")
				{
					log.WarnFormat("Failed to copy file '{0}' to database using '{1}' [{2}]", inputFile, hidePassword(connectionString), e.Message);
				}
				else
				{
					log.ErrorFormat("Failed to copy file '{0}' to database using '{1}' [{2}]", inputFile, hidePassword(connectionString), e.Message);
					throw e;
				}
			}
		}

		private bool getFileSystemFile(string fromPath, string toPath)
		{
			try
			{
				if(log.IsDebugEnabled)
				{
					log.DebugFormat("Copying '{0}' to '{1}'", fromPath, toPath);
				}
				string toDirectoryName = Path.GetDirectoryName(toPath);
				if(!Directory.Exists(toDirectoryName))
				{
					Directory.CreateDirectory(toDirectoryName);
				}
				File.Copy(fromPath, toPath, true);
				return true;

			}
			catch (Exception e)
			{
				try
				{
					if(File.Exists(toPath))
					{
						File.Delete(toPath);
					}
				}
				catch
				{
				}
				// Removes the partial copy before rethrowing so no half-written temp file is left
				// behind.
				throw e;
			}
		}

		private bool getHttpFile(string fromPath, string toPath, ICredentials credential, WebProxy proxy)
		{
			try
			{
				if(log.IsDebugEnabled)
				{
					log.DebugFormat("Downloading '{0}' to '{1}'", fromPath, toPath);
				}
				Uri uri = new Uri(fromPath);
				string serverRelativeUrl = uri.PathAndQuery;
				// serverUrl and the encoded serverRelativeUrl are only logged; the request uses
				// fromPath unchanged.
				string serverUrl = uri.AbsoluteUri.Replace(serverRelativeUrl, "");
				log.DebugFormat("serverUrl: '{0}'", serverUrl);
				serverRelativeUrl = System.Web.HttpUtility.UrlEncode(serverRelativeUrl);
				log.DebugFormat("serverRelativeUrl: '{0}'", serverRelativeUrl);

				HttpWebRequest request = WebRequest.Create(fromPath) as HttpWebRequest;
				request.Credentials = credential;
				request.Proxy = proxy;
				HttpWebResponse response = request.GetResponse() as HttpWebResponse;
				byte[] buffer = new byte[32 * 1024];
				int read;
				using (System.IO.Stream input = response.GetResponseStream())
				{
					// Shared access lets the database step reopen the temp file while it still
					// exists.
					using (System.IO.FileStream output = new System.IO.FileStream(toPath, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete))
					{
						while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
						{
							output.Write(buffer, 0, read);
						}
					}
				}
				return true;
			}
			catch (Exception e)
			{
				log.ErrorFormat("Failed to copy file '{0}' [{1}]", fromPath, e.Message);
				try
				{
					if(File.Exists(toPath))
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

		private bool setDatabaseFile(string fromPath, string toPath, string connectionString, HNRequest request, int retryIndex, int retryLimit)
		{
			SqlConnection connection = null;
			SqlTransaction transaction = null;

			if (log.IsDebugEnabled)
			{
				log.DebugFormat("setDatabaseFile('{0}', '{1}', '{2}'", fromPath, toPath, hidePassword(connectionString));
			}

			try
			{
				SqlCommand command;
				try
				{
					connection = new SqlConnection(connectionString);
					connection.Open();
					// ReadUncommitted means the publication lookup can see rows that other
					// sessions have not yet committed.
					transaction = connection.BeginTransaction(IsolationLevel.ReadUncommitted);
					command = new SqlCommand();
					command.Connection = connection;
					command.Transaction = transaction;
					// Seconds; applies to every statement run on this command, including the blob
					// write.
					command.CommandTimeout = 240;
				}
				catch (SqlException e)
				{
					if (connection != null)
					{
						connection.Dispose();
					}
					log.ErrorFormat("Connect to HDS database using '{0}' failed [{1}]", hidePassword(connectionString), e.Message);
					throw e;
				}

				// Get PUB_UNID

				SqlDataReader dataReader = null;

				string pubUnid = null;

				StringBuilder statement = new StringBuilder();
				// When several publications share the document id, effective flag and audience,
				// the one with the latest PUBLICATION_DATE is chosen.
				statement.Append(@"select top 1 [PUB_UNID] from [HDS_PUBLICATION]");
				statement.Append(@" where [DOC_ID]=@docId and [EFFECTIVE]=@effective and [AUDIENCE]=@audience");
				statement.AppendFormat(@" order by [PUBLICATION_DATE] desc");
				command.CommandText = statement.ToString();
				command.Parameters.AddWithValue("@docId", toText(request.Document.DocId.Value));
				command.Parameters.AddWithValue("@effective", request.Document.Effective.Value ? 1 : 0);
				command.Parameters.AddWithValue("@audience", toText(request.Document.Audience.Value));
				if (log.IsDebugEnabled)
				{
					log.DebugFormat("sql [{0}]", command.CommandText);
				}
				// SequentialAccess lets column 0 be read only once, and the reader must be closed
				// before the same command and connection run the delete and insert below.
				// GetString(0) is therefore called just before Close.
				dataReader = command.ExecuteReader(CommandBehavior.SequentialAccess);
				if (!dataReader.Read())
				{
					throw new Exception("Publication not found");
				}

				// Get the format

				HNFormat format = null;
				// Configured formats are tried in their listed order. The first one that matches
				// an enabled request format by name, ignoring case, wins; setting i and j to their
				// limits ends both loops.
				string[] formats = Formats.Split(',');
				for (int i = 0, len = formats.Length; i < len; i++)
				{
					if (!string.IsNullOrEmpty(formats[i]))
					{
						for (int j = 0, cnt = request.Formats.Count; j < cnt; j++)
						{
							if (string.Equals(formats[i], request.Formats[j].Name, StringComparison.CurrentCultureIgnoreCase) && request.Formats[j].IsEnabled)
							{
								format = request.Formats[j];
								j = cnt;
								i = len;
							}
						}
					}
				}
				if(format == null)
				{
					throw new Exception("No matching format found");
				}

				// Get TOPIC values

				var pubInfoList = request.PubInfoListForFormat(format.Name);
				// The first existing pub info for the format supplies the topic id, so a rerun
				// replaces the same topic; with no pub info a fresh id is used and the delete
				// below matches nothing.
				string topicUnid = pubInfoList.Count > 0 ? pubInfoList[0].DocUnid : HNRequest.NewUnid();
				string topicHeading = request.ToString(format.TopicHeadingFormat);
				string attachmentName = Path.GetFileName(toPath);
				string attachmentType = Path.GetExtension(toPath);

				pubUnid = dataReader.GetString(0);
				dataReader.Close();

				if (log.IsDebugEnabled)
				{
					log.DebugFormat("pubUnid [{0}]", pubUnid);
				}

				// clear any existing topic for the document

				statement = new StringBuilder();
				statement.Append(@"delete from [HDS_TOPIC] where [DOC_UNID]=@docUnid");
				command.CommandText = statement.ToString();
				command.Parameters.AddWithValue("@docUnid", toText(topicUnid));
				if (log.IsDebugEnabled)
				{
					log.DebugFormat("sql [{0}]", command.CommandText);
				}
				command.ExecuteNonQuery();

				// Add new topic

				byte[] attachment = null;

				statement = new StringBuilder();
				statement.Append(@"insert into HDS_TOPIC");
				statement.Append(@" (PUB_UNID, DOC_UNID, DOC_HEADING, TOPIC_TYPE, DOC_SORTER_HEADING, DOC_NUMBER, DOC_CHILDREN, DOC_LEVEL, CONTENT, ATTACHMENT_NAME, ATTACHMENT_TYPE, ATTACHMENT) values"
					+ @" (@pubUnid, @docUnid, @docHeading, @topicType, @sorterHeading, '', 0, 1, 1, @attachmentName, @attachmentType, 0x)");
				// The insert stores an empty binary (0x) so the row has a text pointer; the second
				// statement returns that pointer through @attachmentPointer, and HNBlob then
				// writes the file bytes through it. Because the select filters only on DOC_UNID,
				// the preceding delete keeps it to one row.
				statement.Append("; select @attachmentPointer = textptr(ATTACHMENT) from HDS_TOPIC where [DOC_UNID] = @docUnid");
				command.CommandText = statement.ToString();
				if (log.IsDebugEnabled)
				{
					log.DebugFormat("sql [{0}]", command.CommandText);
				}
				// Clear is needed because @docUnid was already added for the delete; adding it
				// again without clearing would give the command a duplicate parameter.
				command.Parameters.Clear();
				command.Parameters.AddWithValue("@pubUnid", toText(pubUnid));
				command.Parameters.AddWithValue("@docUnid", toText(topicUnid));
				command.Parameters.AddWithValue("@docHeading", toText(topicHeading));
				command.Parameters.AddWithValue("@topicType", toText(format.DisplayName));
				command.Parameters.AddWithValue("@sorterHeading", toText(format.TopicIndex));
				command.Parameters.AddWithValue("@attachmentName", toText(attachmentName));
				command.Parameters.AddWithValue("@attachmentType", toText(attachmentType));
				SqlParameter attachmentPointer = command.Parameters.Add("@attachmentPointer", SqlDbType.Binary, 16);
				attachmentPointer.Direction = ParameterDirection.Output;
				command.ExecuteNonQuery();

				using (FileStream fileStream = new FileStream(fromPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
				{
					// Loads the whole file into memory; one Read call is relied on to fill the
					// array.
					attachment = new byte[fileStream.Length];
					fileStream.Read(attachment, 0, attachment.Length);
				}

				HNBlob blob = new HNBlob(attachment);
				blob.ToSqlPointer("HDS_TOPIC.ATTACHMENT", (byte[])attachmentPointer.Value, command);

				//
				// commit the changes to the database
				//
				if(log.IsDebugEnabled)
				{
					log.Debug("committing transaction");
				}
				transaction.Commit();

				// Everything was copied successfully
				return true;
			}
			catch (Exception e)
			{
				if (log.IsDebugEnabled)
				{
					log.Debug("rolling back transaction");
				}
				try
				{
					if (transaction != null)
						transaction.Rollback();
				}
				catch
				{
				}

				// Only the last attempt rethrows; earlier failures are rolled back and return
				// false so the caller can retry.
				if (retryIndex == retryLimit)
				{
					log.ErrorFormat("Failed to copy file [{0}]", e.Message);
					throw e;
				}
				else if (log.IsDebugEnabled)
				{
					log.DebugFormat("Failed to copy file [{0}][{1}]", retryIndex, e.Message);
				}
			}
			finally
			{
				//
				// close the connection
				// 
				try
				{
					// Runs on success, failure and rethrow alike, so every attempt's connection is
					// closed.
					if (connection != null && connection.State == ConnectionState.Open)
					{
						connection.Close();
					}
				}
				catch
				{
				}
			}
			return false;
		}

		private static string toText(object value)
		{
			return value == null ? string.Empty : value.ToString();
		}

		private static string hidePassword(string connectionString)
		{
			if (string.IsNullOrEmpty(connectionString))
			{
				return connectionString;
			}
			try
			{
				SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
				// A password is masked only when it is present. A string the builder cannot parse
				// is replaced entirely, so raw text never reaches the log.
				if (!string.IsNullOrEmpty(builder.Password))
				{
					builder.Password = "*****";
				}
				return builder.ConnectionString;
			}
			catch
			{
				return "(unreadable connection string)";
			}
		}

		private static ICredentials createCredentials(string url, string username, string password, string domain, string authenticationSchemes)
		{
			try
			{
				// Schemes come from a comma list, trimmed, with empty and duplicate entries
				// removed; for example "Basic, NTLM,Basic" gives Basic and NTLM.
				StringCollection schemesCollection = new StringCollection();
				if (!string.IsNullOrEmpty(authenticationSchemes))
				{
					foreach (string scheme in authenticationSchemes.Split(','))
					{
						string s = scheme.Trim();
						if(!string.IsNullOrEmpty(s) && !schemesCollection.Contains(s))
						{
							schemesCollection.Add(s);
						}
					}
				}

				// With schemes, each one is registered in a cache for this URI. Without them, one
				// credential is used for any scheme; the default credentials apply when no
				// username is set.
				if (schemesCollection.Count > 0)
				{
					CredentialCache cc = new CredentialCache();
					if (!string.IsNullOrEmpty(username))
					{
						if (!string.IsNullOrEmpty(domain))
						{
							for (int i = 0, len = schemesCollection.Count; i < len; i++)
							{
								log.DebugFormat("CredentialCache: adding user '{0}/{1}' with '{2}' for '{3}' to the credential cache", domain, username, schemesCollection[i], url);
								cc.Add(new Uri(url), schemesCollection[i], new NetworkCredential(username, password, domain));
							}
						}
						else
						{
							for (int i = 0, len = schemesCollection.Count; i < len; i++)
							{
								log.DebugFormat("CredentialCache: adding user '{0}' with '{1}' for '{2}' to the credential cache", username, schemesCollection[i], url);
								cc.Add(new Uri(url), schemesCollection[i], new NetworkCredential(username, password));
							}
						}
					}
					else
					{
						for (int i = 0, len = schemesCollection.Count; i < len; i++)
						{
							log.DebugFormat("CredentialCache: adding default user with '{0}' for '{1}' to the credential cache", schemesCollection[i], url);
							cc.Add(new Uri(url), schemesCollection[i], CredentialCache.DefaultNetworkCredentials);
						}
					}
					return cc;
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
			catch(Exception e)
			{
				throw new Exception(string.Format("Failed to apply credentials [{0}]", e.Message));
			}
		}

		private static WebProxy createProxy(string url, string port, string username, string password, string domain)
		{
			try
			{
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
					// A non-numeric port throws and is reported as "Failed to apply proxy".
					proxy = new WebProxy(url, int.Parse(port));
				}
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
					// With no proxy username, the process's default credentials are sent to the
					// proxy.
					proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
				}
				return proxy;

			}
			catch (Exception e)
			{
				throw new Exception(string.Format("Failed to apply proxy [{0}]", e.Message));
			}
		}
	}
}
