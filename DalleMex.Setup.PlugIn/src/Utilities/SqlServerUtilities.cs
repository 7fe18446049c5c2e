/*
 * Finds SQL Server instances on this machine or on the network, and models one instance together
 * with the credentials needed to connect to it. ScanLocal reads the registry and then two WMI
 * namespaces. ScanNetwork runs an SMO enumeration and then an ODBC browse. Every scan applies the
 * same major-version rules driven by ScanModes, and skips an instance whose lowercased ToString
 * text is already recorded. The resulting SqlServer objects can build a connection string, open a
 * test connection to the master catalog, and log that string with the password masked by
 * EncodePasswordInConnectionString.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using System.Data;

#region Using Statements

using Microsoft.SqlServer.Management.Smo;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Management;

#endregion


namespace DalleMex.Setup.PlugIn.Utilities
{
    /// <summary>
    /// Static scanning helpers plus the nested SqlServer model. The outer class holds only
    /// constants, so the scan methods keep no state between calls and can run in any order.
    /// </summary>
    public class SqlServerUtilities
    {
        /// <summary>
        /// One discovered or manually entered instance. GetConnectionString uses InstanceName, not
        /// ServerName, as the data source, so InstanceName must hold whatever text addresses the
        /// instance.
        /// </summary>
        public class SqlServer
        {
            #region Variables

            private string serverName;
            private string instanceName;
            /// <summary>
            /// Version text such as "10.50.1600.1". Scanners read the integer before the first dot
            /// as the major version. ToString includes the version, so two entries that differ only
            /// in version are not treated as duplicates.
            /// </summary>
            private string version;
            private string userName;
            /// <summary>
            /// Held as plain text. GetConnectionString quotes it, and only when SQL authentication
            /// is used.
            /// </summary>
            private string userPassword;
            /// <summary>
            /// When true, GetConnectionString ignores UserName and UserPassword and requests SSPI
            /// authentication instead.
            /// </summary>
            private bool useIntegratedSecurity;

            #endregion

            #region Properties

            public string ServerName
            {
                get { return serverName; }
                set { serverName = value; }
            }

            public string InstanceName
            {
                get { return instanceName; }
                set { instanceName = value; }
            }

            public string Version
            {
                get { return version; }
                set { version = value; }
            }

            public string UserName
            {
                get { return userName; }
                set { userName = value; }
            }

            public string UserPassword
            {
                get { return userPassword; }
                set { userPassword = value; }
            }

            public bool UseIntegratedSecurity
            {
                get { return useIntegratedSecurity; }
                set { useIntegratedSecurity = value; }
            }

            #endregion

            #region Constructors

            public SqlServer()
            {
            }

            /// <summary>
            /// Credentials are left unset here. Callers fill UserName and UserPassword, or set
            /// UseIntegratedSecurity, before calling TestConnection.
            /// </summary>
            public SqlServer(string serverName, string instanceName, string version)
            {
                this.serverName = serverName;
                this.instanceName = instanceName;
                this.version = version;
            }

            #endregion

            /// <summary>
            /// Returns true only if a connection to the master catalog opens. Any exception is
            /// logged with its message and becomes false instead of propagating. The connection is
            /// only opened and disposed; no query runs.
            /// </summary>
            public bool TestConnection()
            {
                SqlConnection connection = null;
                string connString = null;
                try
                {
                    // The masked copy goes only to the log entries. The real string is rebuilt
                    // below for the connection, so the logged text carries asterisks where the
                    // password would be.
                    connString = EncodePasswordInConnectionString(this.GetConnectionString("master"));
                    PlugInLogger.Add("sqlserver_TestConnection_begin", this.InstanceName, connString);
                    connection = new SqlConnection(this.GetConnectionString("master"));
                    connection.Open();
                    PlugInLogger.Add("sqlserver_TestConnection_success", this.InstanceName, connString);
                    return true;
                }
                catch (Exception exc)
                {
                    PlugInLogger.Add("sqlserver_TestConnection_failure_Exception", this.InstanceName, connString, exc.Message);
                }
                finally
                {
                    // The null check covers an exception thrown before the SqlConnection was
                    // constructed. Otherwise Dispose releases the connection whether or not Open
                    // succeeded.
                    if (connection != null)
                        connection.Dispose();
                }
                return false;
            }

            /// <summary>
            /// The argument becomes the initial catalog; the server always comes from InstanceName.
            /// For example, InstanceName "HOST\SQLEXPRESS" with "master" under integrated security
            /// yields "data source=HOST\SQLEXPRESS;initial catalog=master;Integrated
            /// Security=SSPI".
            /// </summary>
            public string GetConnectionString(string dataSource)
            {
                if (UseIntegratedSecurity)
                    return String.Format("data source={0};initial catalog={1};Integrated Security=SSPI", InstanceName, dataSource);
                // For SQL authentication the password is wrapped in double quotes, so a ';' or '='
                // inside it stays part of the value. A null password leaves "password=" empty. The
                // masking in EncodePasswordInConnectionString depends on the ";password=" text
                // written here.
                return string.Format("data source={0};initial catalog={1};user id={2};password={3};persist security info=True;packet size=4096", InstanceName, dataSource, UserName, QuoteConnectionStringValue(UserPassword));
            }

            /// <summary>
            /// Surrounds the value with double quotes and doubles any embedded double quote, so a"b
            /// becomes "a""b". A null value passes through unchanged.
            /// </summary>
            private static string QuoteConnectionStringValue(string value)
            {
                if (value == null)
                    return value;
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }

            /// <summary>
            /// Produces "instance [server; version]", for example "HOST\SQLEXPRESS [HOST;
            /// 9.00.5000.00]". The scanners lowercase this text and use it as the duplicate key, so
            /// changing the format changes which instances count as the same.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0} [{1}; {2}]", this.instanceName, this.serverName, this.version);
                return sb.ToString();
            }

        }

        #region Enums

        /// <summary>
        /// Bit flags that can be OR-ed together to select major versions: Sql2000 matches major 8,
        /// Sql2005 major 9, Sql2008 major 10, and SqlFuture any major above 10. Majors of 7 and
        /// below are rejected by every filter in this class.
        /// </summary>
        public enum ScanModes
        {
            Sql2000 = 1,
            Sql2005 = 2,
            Sql2008 = 4,
            SqlFuture = 8,
            /// <summary>
            /// All is -1, with every bit set. The scanners test (mode &amp; All) == All, which
            /// holds only when the mode is exactly -1. A combination such as Sql2005 | Sql2008
            /// (value 6) gives 6, not -1, and goes through the per-version switch instead.
            /// </summary>
            All = -1
        }

        #endregion

        #region OdbcStuff

        /// <summary>
        /// Constants passed to the odbc32 calls below. Their values are the numeric codes the ODBC
        /// driver manager expects for these handle types, attributes and return codes.
        /// </summary>
        private const short SQL_HANDLE_ENV = 1;
        private const short SQL_HANDLE_DBC = 2;
        private const int SQL_ATTR_ODBC_VERSION = 200;
        private const int SQL_OV_ODBC3 = 3;
        private const short SQL_SUCCESS = 0;
        /// <summary>
        /// SQLBrowseConnect returns SQL_NEED_DATA while it still lacks connection attributes. In
        /// scanNetworkOdbc that return code, not SQL_SUCCESS, is the one whose output string is
        /// parsed for server names.
        /// </summary>
        private const short SQL_NEED_DATA = 99;
        /// <summary>
        /// Initial size of the browse result buffer. When the driver reports a larger need,
        /// scanNetworkOdbc handles it with a second call.
        /// </summary>
        private const short DEFAULT_RESULT_SIZE = 1024;
        /// <summary>
        /// Incomplete connection string naming only the SQL Server ODBC driver, so the browse call
        /// stops and reports the attributes it still needs.
        /// </summary>
        private const string SQL_DRIVER_STR = "DRIVER=SQL SERVER";
        /// <summary>
        /// Set to SQL_MORE_INFO_YES on the connection handle before browsing. scanNetworkOdbc then
        /// looks for "version:" parts in each returned entry.
        /// </summary>
        private const int SQL_COPT_SS_BROWSE_CONNECT = 1241;
        private const int SQL_MORE_INFO_NO = 0;
        private const int SQL_MORE_INFO_YES = 1;

        [DllImport("odbc32.dll")]
        private static extern short SQLAllocHandle(short hType, IntPtr inputHandle, out IntPtr
        outputHandle);
        [DllImport("odbc32.dll")]
        private static extern short SQLSetEnvAttr(IntPtr henv, int attribute, IntPtr valuePtr,
        int strLength);
        [DllImport("odbc32.dll")]
        private static extern short SQLSetConnectAttr(IntPtr hconn, int attribute, IntPtr
        valuePtr, int strLength);
        [DllImport("odbc32.dll")]
        private static extern short SQLFreeHandle(short hType, IntPtr handle);
        /// <summary>
        /// Marshaled as ANSI. outString needs capacity for the length passed as outStringLength,
        /// which is why scanNetworkOdbc raises Capacity before repeating the call with a larger
        /// length.
        /// </summary>
        [DllImport("odbc32.dll", CharSet = CharSet.Ansi)]
        private static extern short SQLBrowseConnect(IntPtr hconn, StringBuilder inString,
        short inStringLength, StringBuilder outString, short outStringLength, out short
        outLengthNeeded);

        #endregion

        #region Methods

        /// <summary>
        /// Collects instances installed on this machine from three sources in order: the registry
        /// instance list, then the WMI ComputerManagement namespace, then ComputerManagement10.
        /// Later sources add only entries whose key is new. Per-entry failures are swallowed. An
        /// exception outside them is logged and ends the scan early, and in every case the finally
        /// block may add a placeholder before the list is returned.
        /// </summary>
        public static List<SqlServer> ScanLocal(ScanModes scanModes)
        {
            List<SqlServer> sqlServers = new List<SqlServer>();
            // Lowercased ToString keys of everything added so far. They are checked before each
            // add, so an instance found by more than one source appears once.
            StringCollection sqlServersText = new StringCollection();
            try
            {
                PlugInLogger.Add("sqlserver_ScanLocal_begin");

                string[] sqlInstances;
                int i;
                string sqlInstanceID;
                int sqlVersion;
                SqlServer sqlServer;
                // Selection flags recomputed from scanModes for every registry entry. The
                // l-prefixed copies below serve the two WMI passes.
                bool sql2000 = false;
                bool sql2005 = false;
                bool sql2008 = false;
                bool sqlFuture = false;
                ManagementObjectSearcher ms;
                ManagementObjectCollection oc;
                string wmiQry;
                string mgmPath;
                bool lsql2000 = false;
                bool lsql2005 = false;
                bool lsql2008 = false;
                bool lsqlFuture = false;
                try
                {
                    // Value names under this key are the instance names. Each value's data is the
                    // instance id used below to locate that instance's own registry subtree.
                    sqlInstances = RegistryUtilities.GetLocalMachineValueNames(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL");
                    for (i = 0; i < sqlInstances.Length; i++)
                    {
                        try
                        {
                            sqlServer = new SqlServer();
                            sqlServer.ServerName = Environment.MachineName;
                            // The default instance is registered as MSSQLSERVER but stored under
                            // the bare machine name as both server and instance name.
                            sqlServer.InstanceName = (sqlInstances[i] == "MSSQLSERVER") ? sqlServer.ServerName : sqlInstances[i];
                            sqlInstanceID = RegistryUtilities.GetLocalMachineValue(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", sqlInstances[i]);
                            // A missing CurrentVersion value, or a version without a dot, makes
                            // the parsing below throw. The empty catch then simply skips that
                            // instance.
                            sqlServer.Version = RegistryUtilities.GetLocalMachineValue(string.Format(@"SOFTWARE\Microsoft\Microsoft SQL Server\{0}\MSSQLServer\CurrentVersion", sqlInstanceID), "CurrentVersion");
                            if (!sqlServersText.Contains(sqlServer.ToString().ToLower()))
                            {
                                // The major version is the text before the first dot:
                                // "10.50.1600.1" gives 10. With no dot, IndexOf returns -1 and
                                // Substring throws, which drops the entry.
                                sqlVersion = int.Parse(sqlServer.Version.Substring(0, sqlServer.Version.IndexOf('.')));
                                // Same rules as isValidVersion, written inline. Majors of 7 and
                                // below are ignored. For the rest, All accepts everything;
                                // otherwise majors 8, 9 and 10 need their own flag, and any higher
                                // major needs SqlFuture.
                                if (sqlVersion > 7)
                                {
                                    if ((scanModes & ScanModes.All) == ScanModes.All)
                                    {
                                        sqlServers.Add(sqlServer);
                                        sqlServersText.Add(sqlServer.ToString().ToLower());
                                    }
                                    else
                                    {
                                        sql2000 = (scanModes & ScanModes.Sql2000) == ScanModes.Sql2000;
                                        sql2005 = (scanModes & ScanModes.Sql2005) == ScanModes.Sql2005;
                                        sql2008 = (scanModes & ScanModes.Sql2008) == ScanModes.Sql2008;
                                        sqlFuture = (scanModes & ScanModes.SqlFuture) == ScanModes.SqlFuture;
                                        switch (sqlVersion)
                                        {
                                            case 8:
                                                if (sql2000)
                                                {
                                                    sqlServers.Add(sqlServer);
                                                    sqlServersText.Add(sqlServer.ToString().ToLower());
                                                }
                                                break;
                                            case 9:
                                                if (sql2005)
                                                {
                                                    sqlServers.Add(sqlServer);
                                                    sqlServersText.Add(sqlServer.ToString().ToLower());
                                                }
                                                break;
                                            case 10:
                                                if (sql2008)
                                                {
                                                    sqlServers.Add(sqlServer);
                                                    sqlServersText.Add(sqlServer.ToString().ToLower());
                                                }
                                                break;
                                            default:
                                                if (sqlFuture)
                                                {
                                                    if (sqlServers.Count > 0 && sqlServer.InstanceName == "MSSQLSERVER")
                                                        sqlServers.Insert(0, sqlServer);
                                                    else
                                                        sqlServers.Add(sqlServer);
                                                    sqlServersText.Add(sqlServer.ToString().ToLower());
                                                }
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }

                ms = null;
                oc = null;
                // Asks WMI only for the VERSION property of the service named MSSQLSERVER. Named
                // instances therefore come solely from the registry pass above.
                wmiQry = "select * from SqlServiceAdvancedProperty where SQLServiceType=1 and ServiceName='MSSQLSERVER' and PropertyName='VERSION'";
                mgmPath = @"root\Microsoft\SqlServer\ComputerManagement";
                // Get() and the foreach enumeration below sit outside the per-item try. An
                // exception from the query itself therefore reaches the outer catch, which logs it
                // and skips the remaining WMI pass.
                ms = new ManagementObjectSearcher(mgmPath, wmiQry);
                if (ms != null)
                {
                    oc = ms.Get();
                    if (oc != null)
                    {
                        foreach (ManagementObject mo in oc)
                        {
                            try
                            {
                                sqlServer = new SqlServer();
                                sqlServer.ServerName = Environment.MachineName;
                                // The machine name stands in as the instance name here, matching
                                // how the registry pass stores the default instance. If that pass
                                // already found the same version, the key matches and this entry
                                // is skipped.
                                sqlServer.InstanceName = sqlServer.ServerName;
                                // Only the VERSION property fills Version. Any other property
                                // would leave it null, and the parse below would then throw and
                                // skip the item.
                                switch (mo["PropertyName"].ToString())
                                {
                                    case "VERSION":
                                        sqlServer.Version = mo["PropertyStrValue"].ToString();
                                        break;
                                }
                                if (!sqlServersText.Contains(sqlServer.ToString().ToLower()))
                                {
                                    sqlVersion = int.Parse(sqlServer.Version.Substring(0, sqlServer.Version.IndexOf('.')));
                                    if (sqlVersion > 7)
                                    {
                                        if ((scanModes & ScanModes.All) == ScanModes.All)
                                        {
                                            sqlServers.Add(sqlServer);
                                            sqlServersText.Add(sqlServer.ToString().ToLower());
                                        }
                                        else
                                        {
                                            lsql2000 = (scanModes & ScanModes.Sql2000) == ScanModes.Sql2000;
                                            lsql2005 = (scanModes & ScanModes.Sql2005) == ScanModes.Sql2005;
                                            lsql2008 = (scanModes & ScanModes.Sql2008) == ScanModes.Sql2008;
                                            lsqlFuture = (scanModes & ScanModes.SqlFuture) == ScanModes.SqlFuture;
                                            switch (sqlVersion)
                                            {
                                                case 8:
                                                    if (lsql2000)
                                                    {
                                                        sqlServers.Add(sqlServer);
                                                        sqlServersText.Add(sqlServer.ToString().ToLower());
                                                    }
                                                    break;
                                                case 9:
                                                    if (lsql2005)
                                                    {
                                                        sqlServers.Add(sqlServer);
                                                        sqlServersText.Add(sqlServer.ToString().ToLower());
                                                    }
                                                    break;
                                                case 10:
                                                    if (lsql2008)
                                                    {
                                                        sqlServers.Add(sqlServer);
                                                        sqlServersText.Add(sqlServer.ToString().ToLower());
                                                    }
                                                    break;
                                                default:
                                                    if (lsqlFuture)
                                                    {
                                                        if (sqlServers.Count > 0 && sqlServer.InstanceName == "MSSQLSERVER")
                                                            sqlServers.Insert(0, sqlServer);
                                                        else
                                                            sqlServers.Add(sqlServer);
                                                        sqlServersText.Add(sqlServer.ToString().ToLower());
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                // Second pass with the same query against the ComputerManagement10 namespace. It
                // uses the same duplicate key and filter, so an instance visible in both
                // namespaces is added once.
                mgmPath = @"root\Microsoft\SqlServer\ComputerManagement10";
                ms = new ManagementObjectSearcher(mgmPath, wmiQry);
                if (ms != null)
                {
                    oc = ms.Get();
                    if (oc != null)
                    {
                        foreach (ManagementObject mo in oc)
                        {
                            try
                            {
                                sqlServer = new SqlServer();
                                sqlServer.ServerName = Environment.MachineName;
                                sqlServer.InstanceName = sqlServer.ServerName;
                                switch (mo["PropertyName"].ToString())
                                {
                                    case "VERSION":
                                        sqlServer.Version = mo["PropertyStrValue"].ToString();
                                        break;
                                }
                                if (!sqlServersText.Contains(sqlServer.ToString().ToLower()))
                                {
                                    sqlVersion = int.Parse(sqlServer.Version.Substring(0, sqlServer.Version.IndexOf('.')));
                                    if (sqlVersion > 7)
                                    {
                                        if ((scanModes & ScanModes.All) == ScanModes.All)
                                        {
                                            sqlServers.Add(sqlServer);
                                            sqlServersText.Add(sqlServer.ToString().ToLower());
                                        }
                                        else
                                        {
                                            lsql2000 = (scanModes & ScanModes.Sql2000) == ScanModes.Sql2000;
                                            lsql2005 = (scanModes & ScanModes.Sql2005) == ScanModes.Sql2005;
                                            lsql2008 = (scanModes & ScanModes.Sql2008) == ScanModes.Sql2008;
                                            lsqlFuture = (scanModes & ScanModes.SqlFuture) == ScanModes.SqlFuture;
                                            switch (sqlVersion)
                                            {
                                                case 8:
                                                    if (lsql2000)
                                                    {
                                                        sqlServers.Add(sqlServer);
                                                        sqlServersText.Add(sqlServer.ToString().ToLower());
                                                    }
                                                    break;
                                                case 9:
                                                    if (lsql2005)
                                                    {
                                                        sqlServers.Add(sqlServer);
                                                        sqlServersText.Add(sqlServer.ToString().ToLower());
                                                    }
                                                    break;
                                                case 10:
                                                    if (lsql2008)
                                                    {
                                                        sqlServers.Add(sqlServer);
                                                        sqlServersText.Add(sqlServer.ToString().ToLower());
                                                    }
                                                    break;
                                                default:
                                                    if (lsqlFuture)
                                                    {
                                                        if (sqlServers.Count > 0 && sqlServer.InstanceName == "MSSQLSERVER")
                                                            sqlServers.Insert(0, sqlServer);
                                                        else
                                                            sqlServers.Add(sqlServer);
                                                        sqlServersText.Add(sqlServer.ToString().ToLower());
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                // The logged count is taken before any placeholder is added in finally.
                PlugInLogger.Add("sqlserver_ScanLocal_success", sqlServers.Count.ToString());
            }
            catch (Exception exc)
            {
                PlugInLogger.Add("sqlserver_ScanLocal_failure_Exception", exc.Message);
            }
            finally
            {
                // Runs after success and after a logged failure alike. When manual entry is
                // allowed, an empty result becomes a single placeholder for the local machine with
                // an empty Version, so callers get one entry instead of none.
                if (sqlServers.Count == 0 && PlugInContext.AllowManuallyEnteredSqlServer)
                {
                    PlugInLogger.AddDebug("No SQLServers found but you are allowed to enter it manually...");
                    SqlServer sq = new SqlServer();
                    sq.ServerName = Environment.MachineName;
                    sq.InstanceName = sq.ServerName;
                    sq.Version = "";
                    sqlServers.Add(sq);
                }
            }

            return sqlServers;
        }

        /// <summary>
        /// Discovers instances visible on the network, first via SMO and then via the ODBC browse.
        /// Both passes fill one list and share one key collection, so an instance already reported
        /// by SMO is not repeated by ODBC. Each helper catches and logs its own exceptions, so a
        /// failing SMO pass still lets the ODBC pass run.
        /// </summary>
        public static List<SqlServer> ScanNetwork(ScanModes scanModes)
        {
            List<SqlServer> sqlServers = new List<SqlServer>();
            StringCollection sqlServersText = new StringCollection();

            try
            {
                PlugInLogger.Add("sqlserver_ScanNetwork_begin");
                scanNetworkSmo(scanModes, sqlServers, sqlServersText);
                scanNetworkOdbc(scanModes, sqlServers, sqlServersText);
                PlugInLogger.Add("sqlserver_ScanNetwork_success", sqlServers.Count.ToString());
            }
            catch (Exception exc)
            {
                PlugInLogger.Add("sqlserver_ScanNetwork_failure_Exception", exc.Message);
            }

            return sqlServers;
        }

        /// <summary>
        /// Asks SMO for available servers, writes the returned DataTable as XML and reads each
        /// row's Server, Name and Version elements. A row missing one of them makes
        /// SelectSingleNode return null. The resulting exception is swallowed and only that row is
        /// skipped.
        /// </summary>
        static void scanNetworkSmo(ScanModes scanModes, List<SqlServer> sqlServers, StringCollection sqlServersText)
        {
            try
            {
                SqlServer sqlServer;
                // Passing false means the enumeration is not limited to local servers.
                DataTable dataTable = SmoApplication.EnumAvailableSqlServers(false);
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                // The table name sets the element name of each row in the written XML. The loop
                // below walks the document element's children without checking that name.
                dataTable.TableName = "SqlServer";
                dataTable.WriteXml(sw);

                XmlDocument xd = new XmlDocument();
                xd.LoadXml(sb.ToString());
                XmlNodeList nodes = xd.DocumentElement.ChildNodes;
                for (int i = 0, l = nodes.Count; i < l; i++)
                {
                    try
                    {
                        sqlServer = new SqlServer();
                        sqlServer.ServerName = nodes[i].SelectSingleNode("Server").InnerText;
                        sqlServer.InstanceName = nodes[i].SelectSingleNode("Name").InnerText;
                        sqlServer.Version = nodes[i].SelectSingleNode("Version").InnerText;
                        // A row is added only if its key is new and isValidVersion accepts its
                        // major version. An empty Version fails parsing and is rejected.
                        if (!sqlServersText.Contains(sqlServer.ToString().ToLower()) && isValidVersion(scanModes, sqlServer))
                        {
                            sqlServers.Add(sqlServer);
                            sqlServersText.Add(sqlServer.ToString().ToLower());
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception exc)
            {
                PlugInLogger.Add("sqlserver_ScanNetwork_failure_Exception", exc.Message);
            }
        }

        /// <summary>
        /// Uses the ODBC driver manager's browse-connect to list SQL Server names. It allocates an
        /// environment, sets ODBC 3 behavior, allocates a connection, enables extended browse
        /// information, then browses. A step that returns anything other than its expected code
        /// stops the chain quietly and leaves the result empty; the handles are released in finally
        /// either way.
        /// </summary>
        static void scanNetworkOdbc(ScanModes scanModes, List<SqlServer> sqlServers, StringCollection sqlServersText)
        {
            IntPtr inputHandle = IntPtr.Zero;
            IntPtr outputHandle = IntPtr.Zero;
            try
            {
                string ServersString = String.Empty;
                StringBuilder inString = new StringBuilder(SQL_DRIVER_STR);
                StringBuilder outString = new StringBuilder(DEFAULT_RESULT_SIZE);
                short inSize;
                short outSizeNeeded = 0;
                inSize = (short)inString.Length;
                // The environment handle is allocated with a null input handle, which is why
                // inputHandle starts as IntPtr.Zero and is then overwritten by the out parameter.
                if ((SQL_SUCCESS == SQLAllocHandle(SQL_HANDLE_ENV, inputHandle, out inputHandle)))
                    if ((SQL_SUCCESS == SQLSetEnvAttr(inputHandle, SQL_ATTR_ODBC_VERSION,
                    (IntPtr)SQL_OV_ODBC3, 0)))
                        if ((SQL_SUCCESS == SQLAllocHandle(SQL_HANDLE_DBC, inputHandle,
                        out outputHandle)))
                            if ((SQL_SUCCESS == SQLSetConnectAttr(outputHandle,
                            SQL_COPT_SS_BROWSE_CONNECT, (IntPtr)SQL_MORE_INFO_YES, 0)))
                                if (SQL_NEED_DATA == SQLBrowseConnect(outputHandle,
                                inString, inSize, outString, DEFAULT_RESULT_SIZE,
                                out outSizeNeeded))
                                {
                                    // outSizeNeeded reports the full length of the result. When it
                                    // exceeds the 1024 buffer, the capacity is grown and the call
                                    // repeated with the larger length. Anything other than
                                    // SQL_NEED_DATA on the retry throws to the catch below.
                                    if (DEFAULT_RESULT_SIZE < outSizeNeeded)
                                    {
                                        outString.Capacity = outSizeNeeded;
                                        if (SQL_NEED_DATA != SQLBrowseConnect(outputHandle,
                                        inString, inSize, outString, outSizeNeeded,
                                        out outSizeNeeded)) throw new ApplicationException("Unabled to aquire SQL Servers from ODBC driver.");
                                    }
                                    ServersString = outString.ToString();
                                    // Keeps only the text between the first '{' and the first '}'.
                                    // For "x={A,B}", rangeBegin is 3 and rangeEnd is 6 - 3 = 3,
                                    // giving "A,B". With no '{', rangeBegin is 0, and with "{}"
                                    // rangeEnd is 0; both yield an empty string.
                                    int rangeBegin = ServersString.IndexOf("{") + 1;
                                    int rangeEnd = ServersString.IndexOf("}") - rangeBegin;
                                    ServersString = rangeBegin > 0 && rangeEnd > 0 ? ServersString.Substring(rangeBegin, rangeEnd) : "";
                                }
                if (ServersString.Length > 0)
                {
                    foreach (string sqlServerString in ServersString.Split(','))
                    {
                        string[] sqlServerStringParts = sqlServerString.Split(';');
                        // Each comma-separated entry's first ';'-separated part is the server
                        // name. The "(local)" alias, compared case-insensitively, is skipped, so
                        // it never becomes an instance.
                        if (sqlServerStringParts[0].ToLower() == "(local)")
                            continue;
                        string version = null;
                        // Any later part that starts with "version:" after trimming and
                        // lowercasing supplies the version, taken as the text after those 8
                        // characters. If several parts match, the last one wins.
                        try { for (int i = 1; i < sqlServerStringParts.Length; i++) if (sqlServerStringParts[i].Trim().ToLower().StartsWith("version:")) version = sqlServerStringParts[i].Trim().Substring(8); }
                        catch
                        {
                        }
                        // Entries without a version are assumed to be 9.0. Under a per-version
                        // mode they therefore pass the filter only when Sql2005 is selected.
                        if (string.IsNullOrEmpty(version)) version = "9.0";
                        if (!string.IsNullOrEmpty(version))
                        {
                            SqlServer sqlServer = new SqlServer();
                            // The host is the text before a backslash. "HOST\SQLEXPRESS" gives
                            // ServerName "HOST", while InstanceName keeps the whole
                            // "HOST\SQLEXPRESS" for the connection string.
                            sqlServer.ServerName = sqlServerStringParts[0].IndexOf(@"\") > -1 ? sqlServerStringParts[0].Substring(0, sqlServerStringParts[0].IndexOf(@"\")) : sqlServerStringParts[0];
                            sqlServer.InstanceName = sqlServerStringParts[0];
                            sqlServer.Version = version;
                            if (!sqlServersText.Contains(sqlServer.ToString().ToLower()) && isValidVersion(scanModes, sqlServer))
                            {
                                sqlServers.Add(sqlServer);
                                sqlServersText.Add(sqlServer.ToString().ToLower());
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                PlugInLogger.Add("sqlserver_ScanNetwork_failure_Exception", exc.Message);
            }
            finally
            {
                // Handles are released in reverse order of allocation: the connection handle
                // before the environment it was allocated from.
                if (outputHandle != IntPtr.Zero)
                    SQLFreeHandle(SQL_HANDLE_DBC, outputHandle);
                if (inputHandle != IntPtr.Zero)
                    SQLFreeHandle(SQL_HANDLE_ENV, inputHandle);
            }
        }

        /// <summary>
        /// Parses the major number before the first dot and applies the same rules as the inline
        /// checks in ScanLocal. For example, "9.00.1399.06" with Sql2000 | Sql2005 gives 9; sql2005
        /// is true, so it returns true, while with Sql2008 alone it returns false. Parse errors, a
        /// null Version and majors of 7 and below all return false.
        /// </summary>
        static bool isValidVersion(ScanModes scanModes, SqlServer sqlServer)
        {
            try
            {
                int sqlVersion = int.Parse(sqlServer.Version.Substring(0, sqlServer.Version.IndexOf('.')));
                if (sqlVersion > 7)
                {
                    if ((scanModes & ScanModes.All) == ScanModes.All)
                        return true;
                    bool sql2000 = (scanModes & ScanModes.Sql2000) == ScanModes.Sql2000;
                    bool sql2005 = (scanModes & ScanModes.Sql2005) == ScanModes.Sql2005;
                    bool sql2008 = (scanModes & ScanModes.Sql2008) == ScanModes.Sql2008;
                    bool sqlFuture = (scanModes & ScanModes.SqlFuture) == ScanModes.SqlFuture;
                    switch (sqlVersion)
                    {
                        case 8:
                            if (sql2000)
                                return true;
                            break;
                        case 9:
                            if (sql2005)
                                return true;
                            break;
                        case 10:
                            if (sql2008)
                                return true;
                            break;
                        default:
                            if (sqlFuture)
                                return true;
                            break;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Replaces the value after the first ";password=" with the same number of asterisks and
        /// leaves the rest intact. Tracing "user id=sa;password=abc;packet size=4096": startString
        /// ends after "password=" (IndexOf plus the 10 characters of the marker). The remainder
        /// splits at its first ';' into "abc" and ";packet size=4096", giving "user
        /// id=sa;password=***;packet size=4096". Strings without the marker, such as
        /// integrated-security ones, are returned unchanged.
        /// </summary>
        public static string EncodePasswordInConnectionString(string connectionString)
        {
            if (connectionString.IndexOf(";password=") < 0)
                return connectionString;
            string modified = connectionString;
            string startString = modified.Substring(0, modified.IndexOf(";password=") + 10);
            modified = modified.Substring(startString.Length);
            string endString = "";
            // With no following ';', the password runs to the end of the string and endString
            // stays empty.
            if (modified.IndexOf(";") > -1)
            {
                endString = modified.Substring(modified.IndexOf(";"));
                modified = modified.Substring(0, modified.IndexOf(";"));
            }
            // Length is preserved, and quotes added by GetConnectionString are masked too, so the
            // quoted "abc" becomes five asterisks.
            return startString + new string('*', modified.Length) + endString;
        }
        #endregion
    }
}
