/*
 * Installs, detects and removes a SQL Server database for a setup plug-in whose settings live
 * under the registry key "HNMI(Database)". Install records the version and the encrypted master
 * connection string, then runs every command from an XML file in the setup folder, but only when
 * IsInstalled finds no database named PlugInContext.HnmiDatabaseName. IsInstalled and Uninstall
 * both read back the stored connection string, so Install must have written it first. Each member
 * opens its own connection and closes it in a finally block. Failures are not thrown: IsInstalled
 * reports false, and Install and Uninstall log the error and return false.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using DalleMex.Setup.PlugIn.Utilities;

namespace DalleMex.Setup.PlugIn.Database.HNMI
{
    public class PlugInSetup : PlugInBase
    {
        #region Public Properties

        #region RegistryKeyName
        /// <summary>
        /// Names the registry subkey that holds Version and ConnectionString; Uninstall deletes
        /// this whole key.
        /// </summary>
        public override string RegistryKeyName
        {
            get
            {
                return "HNMI(Database)";
            }
        }
        #endregion

        #region SetupPanel
        public override SetupPanel SetupPanel
        {
            get
            {
                // The plug-in has no setup panel, so callers get null.
                return null;
            }
        }
        #endregion

        #region IsInstalled
        public override bool IsInstalled
        {
            get
            {
                SqlConnection sqlConnection = null;
                try
                {
                    // Decryption is skipped when the stored value is missing or empty, so a
                    // plug-in that was never installed returns false without contacting the
                    // server.
                    string connectionString = RegistryUtilities.GetDalleMexValue(RegistryKeyName, "ConnectionString");
                    if (!String.IsNullOrEmpty(connectionString))
                    {
                        connectionString = SecurityUtilities.Decrypt(connectionString);
                    }
                    // Rechecked after decryption, because a value that decrypts to an empty string
                    // must also count as not installed.
                    if (String.IsNullOrEmpty(connectionString))
                    {
                        return false;
                    }

                    sqlConnection = new SqlConnection();
                    sqlConnection.ConnectionString = connectionString;
                    if (sqlConnection.State != ConnectionState.Open)
                    {
                        sqlConnection.Open();
                    }

                    SqlCommand sqlCommand = new SqlCommand();
                    sqlCommand.Connection = sqlConnection;
                    // Switches to master so the catalog query works whatever initial catalog the
                    // stored string names.
                    sqlCommand.CommandText = @"USE [master]";
                    sqlCommand.ExecuteNonQuery();
                    sqlCommand.CommandText = "SELECT COUNT(*) FROM sys.databases WHERE name = @DatabaseName";
                    sqlCommand.Parameters.AddWithValue("@DatabaseName", PlugInContext.HnmiDatabaseName);
                    // Database names in sys.databases are unique, so the count is 0 or 1;
                    // Convert.ToBoolean maps 1 to true and 0 to false.
                    return Convert.ToBoolean(sqlCommand.ExecuteScalar());
                }
                catch (Exception)
                {
                    // Any failure, such as an unreachable server, a bad login or a decryption
                    // error, is reported as not installed.
                    return false;
                }
                finally
                {
                    if (sqlConnection != null && sqlConnection.State == ConnectionState.Open)
                    {
                        sqlConnection.Close();
                    }
                }
            }
        }
        #endregion

        #endregion

        #region Public Methods

        #region Install
        /// <summary>
        /// Returns true when the commands ran or the database already existed, and false after
        /// logging any exception.
        /// </summary>
        public override bool Install()
        {
            SqlConnection sqlConnection = null;
            string sqlCommandText = String.Empty;
            try
            {
                PlugInLogger.Add("plugin_DatabaseHNMI_Install_begin");

                // The version is written before any server access, so it stays in the registry
                // even if the install fails later.
                RegistryUtilities.SetDalleMexValue(RegistryKeyName, "Version", Version);

                sqlConnection = new SqlConnection();
                sqlConnection.ConnectionString = PlugInContext.SqlServer.GetConnectionString("master");
                if (sqlConnection.State != ConnectionState.Open)
                {
                    sqlConnection.Open();
                }

                // The string comes from the server settings and is stored encrypted. IsInstalled
                // and Uninstall read it back from here.
                RegistryUtilities.SetDalleMexValue(RegistryKeyName, "ConnectionString", SecurityUtilities.Encrypt(PlugInContext.SqlServer.GetConnectionString("master")));

                // IsInstalled opens a second connection with the string stored just above. If the
                // database already exists, no command runs and the install still reports success.
                if (!IsInstalled)
                {
                    SqlCommand sqlCommand = new SqlCommand();
                    sqlCommand.Connection = sqlConnection;

                    #region collect and run SQL commands
                    System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                    // With a null resolver, external DTDs and entities are not fetched while the
                    // file loads.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(System.IO.Path.Combine(PlugInContext.SetupFolder, @"PlugIns\SqlCommands.HNMI.xml"));
                    // Commands run in document order, one after another, on the same SqlCommand.
                    System.Xml.XmlNodeList xmlNodeList = xmlDocument.SelectNodes("//command");
                    foreach (System.Xml.XmlNode xmlNode in xmlNodeList)
                    {
                        // The command object is reused, so parameters and text from the previous
                        // element must be cleared.
                        sqlCommand.Parameters.Clear();
                        sqlCommand.CommandText = "";
                        if (xmlNode.Attributes["type"] != null && xmlNode.Attributes["type"].Value == "CreateDatabase")
                        {
                            sqlCommand.CommandText = xmlNode.InnerText;
                        }
                        else if (xmlNode.Attributes["type"] != null && xmlNode.Attributes["type"].Value == "HNMI_PROFILE")
                        {
                            System.Xml.XmlDocument xmlDocumentProfile = new System.Xml.XmlDocument();
                            xmlDocumentProfile.XmlResolver = null;
                            // The element's text is itself an XML document. Only the first child
                            // of its root is read, and each attribute of that child supplies one
                            // column and one value.
                            xmlDocumentProfile.LoadXml(xmlNode.InnerText.Trim());
                            System.Xml.XmlNode xmlNodeProfile = xmlDocumentProfile.DocumentElement.FirstChild;
                            string theColumns = "";
                            string theValues = "";
                            int parameterIndex = 0;
                            foreach (System.Xml.XmlAttribute xmlAttribute in xmlNodeProfile.Attributes)
                            {
                                // Example: attributes A="x" B="y" produce columns ", A, B" and
                                // values ", @p0, @p1", with "x" and "y" bound as @p0 and @p1.
                                string parameterName = "@p" + parameterIndex++;
                                theColumns = theColumns + ", " + xmlAttribute.Name;
                                theValues = theValues + ", " + parameterName;
                                sqlCommand.Parameters.AddWithValue(parameterName, xmlAttribute.Value);
                            }
                            // Substring(1) drops the leading comma, giving " A, B". A row with no
                            // attributes makes Substring throw, and the install fails.
                            theColumns = theColumns.Substring(1);
                            theValues = theValues.Substring(1);
                            sqlCommand.CommandText = String.Format("INSERT INTO [MI_DTPROFILES] ({0}) VALUES ({1})", theColumns, theValues);
                        }
                        else if (xmlNode.Attributes["type"] != null && xmlNode.Attributes["type"].Value == "HNS")
                        {
                            sqlCommand.CommandText = @"INSERT INTO [MI_SCHEMA] ([SCHEMA_NAME],[SCHEMA_DATA]) VALUES";
                            sqlCommand.CommandText += "(@SchemaName, @SchemaData)";
                            // An HNS element must carry a name attribute. The schema text is bound
                            // separately below with an explicit NText type.
                            sqlCommand.Parameters.AddWithValue("@SchemaName", xmlNode.Attributes["name"].Value);

                            SqlParameter sqlParameter = new SqlParameter();
                            sqlParameter.ParameterName = "@SchemaData";
                            sqlParameter.SqlDbType = SqlDbType.NText;
                            sqlParameter.Value = xmlNode.InnerText.Trim();
                            sqlCommand.Parameters.Add(sqlParameter);
                        }
                        else
                        {
                            sqlCommand.CommandText = xmlNode.InnerText;
                        }
                        // The text is saved before it runs so that the catch block can log which
                        // SQL statement failed.
                        sqlCommandText = sqlCommand.CommandText;
                        // Elements with empty text are skipped instead of being sent to the
                        // server.
                        if (sqlCommand.CommandText != "")
                        {
                            sqlCommand.ExecuteNonQuery();
                        }
                    }
                    // Cleared after the loop, so a later failure is logged as a general exception
                    // rather than blamed on the last SQL statement.
                    sqlCommandText = "";
                    #endregion
                }

                PlugInLogger.Add("plugin_DatabaseHNMI_Install_success");
                return true;
            }
            catch (Exception exc)
            {
                // An empty saved text means the failure happened outside command execution, so no
                // SQL is logged with it.
                if (String.IsNullOrEmpty(sqlCommandText))
                {
                    PlugInLogger.Add("plugin_DatabaseHNMI_Install_failure_Exception", exc.Message);
                }
                else
                {
                    PlugInLogger.Add("plugin_DatabaseHNMI_Install_failure_SQLException", sqlCommandText, exc.Message);
                }
            }
            finally
            {
                if (sqlConnection != null && sqlConnection.State == ConnectionState.Open)
                {
                    sqlConnection.Close();
                }
            }
            // Reached only after the catch block has logged a failure.
            return false;
        }
        #endregion

        #region Uninstall
        public override bool Uninstall()
        {
            SqlConnection sqlConnection = new SqlConnection();
            try
            {
                PlugInLogger.Add("plugin_DatabaseHNMI_Uninstall_begin");

                // Services are stopped before the drop, because DROP DATABASE fails while other
                // sessions are using the database.
                ServiceUtilities.StopAll();

                sqlConnection = new SqlConnection();
                // Uses the encrypted string that Install stored, not the current server settings.
                sqlConnection.ConnectionString = SecurityUtilities.Decrypt(RegistryUtilities.GetDalleMexValue(RegistryKeyName, "ConnectionString"));
                if (sqlConnection.State != ConnectionState.Open)
                {
                    sqlConnection.Open();
                }

                SqlCommand sqlCommand = new SqlCommand();
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandText = "USE [master]";
                sqlCommand.ExecuteNonQuery();
                // Closing brackets are doubled so the name stays a single identifier; for example,
                // a]b becomes [a]]b].
                sqlCommand.CommandText = String.Format("DROP DATABASE [{0}]", PlugInContext.HnmiDatabaseName.Replace("]", "]]"));
                sqlCommand.ExecuteNonQuery();

                // The key is removed only after the drop succeeds. If the drop fails, the stored
                // string remains for IsInstalled and for a later retry.
                RegistryUtilities.RemoveDalleMexKey(RegistryKeyName);

                PlugInLogger.Add("plugin_DatabaseHNMI_Uninstall_success");
                return true;
            }
            catch (Exception exc)
            {
                PlugInLogger.Add("plugin_DatabaseHNMI_Uninstall_failure_Exception", exc.Message);
            }
            finally
            {
                if (sqlConnection != null && sqlConnection.State == ConnectionState.Open)
                {
                    sqlConnection.Close();
                }
            }
            return false;
        }
        #endregion

        #endregion
    }
}
