// Plain stand-in for SQL Server Management Objects (Microsoft.SqlServer.Management.Smo), which ship with SQL
// Server only. It has the one member the setup calls. Where SMO finds servers through the SQL Browser, this one
// asks each data source named in the app setting SmoSqlServers (';' between them, each "host[,port]") for its
// version with a TDS PRELOGIN packet, which a server answers before any login; a server that does not answer is
// not listed.
using System;
using System.Configuration;
using System.Data;
using System.Net.Sockets;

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
					string[] hostPort = name.Split(',');
					string instance = name.IndexOf('\\') > 0 ? hostPort[0].Substring(name.IndexOf('\\') + 1) : "";
					table.Rows.Add(name, server, instance, false, preLoginVersion(server, hostPort.Length > 1 ? int.Parse(hostPort[1]) : 1433), isLocal);
				}
				catch (Exception)
				{
				}
			}
			return table;
		}

		// PRELOGIN with the VERSION option alone; the answer's VERSION is major, minor, build (big-endian).
		static string preLoginVersion(string host, int port)
		{
			using (TcpClient client = new TcpClient())
			{
				client.ReceiveTimeout = 5000;
				if (!client.ConnectAsync(host, port).Wait(5000)) throw new TimeoutException();
				NetworkStream stream = client.GetStream();
				byte[] request = { 0x12, 1, 0, 20, 0, 0, 1, 0, 0, 0, 6, 0, 6, 0xFF, 0, 0, 0, 0, 0, 0 };
				stream.Write(request, 0, request.Length);
				byte[] buffer = new byte[4096];
				int read = 0, length = 8;
				while (read < length)
				{
					int n = stream.Read(buffer, read, buffer.Length - read);
					if (n <= 0) throw new SocketException();
					read += n;
					if (read >= 4) length = (buffer[2] << 8) | buffer[3];
				}
				for (int i = 8; buffer[i] != 0xFF; i += 5)
				{
					if (buffer[i] != 0) continue;
					int offset = 8 + ((buffer[i + 1] << 8) | buffer[i + 2]);
					return string.Format("{0}.{1}.{2}", buffer[offset], buffer[offset + 1], (buffer[offset + 2] << 8) | buffer[offset + 3]);
				}
				throw new InvalidOperationException("no VERSION in the PRELOGIN answer");
			}
		}
	}
}
