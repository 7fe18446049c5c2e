// Plain stand-in for SQL Server Management Objects (Microsoft.SqlServer.Management.Smo), which ship with SQL
// Server only. It has the one member the setup calls. Where SMO finds servers through the SQL Browser, this one
// asks each data source named in the app setting SmoSqlServers (';' between them) for its version through
// System.Data.SqlClient; a server that does not answer is not listed.
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.SqlServer.Management.Smo
{
	public class SmoApplication
	{
		/// <summary>A table with one row a server: Name, Server, Instance, IsClustered, Version, IsLocal.</summary>
		public static DataTable EnumAvailableSqlServers(bool localOnly)
		{
			DataTable table = new DataTable();
			table.Columns.Add("Name", typeof(string));
			table.Columns.Add("Server", typeof(string));
			table.Columns.Add("Instance", typeof(string));
			table.Columns.Add("IsClustered", typeof(bool));
			table.Columns.Add("Version", typeof(string));
			table.Columns.Add("IsLocal", typeof(bool));
			string servers = ConfigurationManager.AppSettings["SmoSqlServers"];
			if (string.IsNullOrEmpty(servers)) return table;
			foreach (string dataSource in servers.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string name = dataSource.Trim();
				string server = name.Split('\\', ',')[0];
				bool isLocal = server == "." || server == "127.0.0.1" || server.ToLower() == "localhost"
					|| string.Equals(server, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
				if (localOnly && !isLocal) continue;
				try
				{
					using (SqlConnection connection = new SqlConnection("Data Source=" + name + ";Initial Catalog=master;Integrated Security=SSPI;Connect Timeout=5"))
					{
						connection.Open();
						string instance = name.IndexOf('\\') > 0 ? name.Substring(name.IndexOf('\\') + 1) : "";
						table.Rows.Add(name, server, instance, false, connection.ServerVersion, isLocal);
					}
				}
				catch (Exception)
				{
				}
			}
			return table;
		}
	}
}
