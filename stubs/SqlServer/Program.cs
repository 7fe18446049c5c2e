// Stand-in for SQL Server, which can't be had here: a TDS listener on a loopback port that hands every
// statement to SQLite through Mono.Data.Sqlite, one database file (<name>.db) per SQL Server database
// under a data folder. It rewrites only the T-SQL that this suite sends (see TSql.cs).
// Start: mono SqlServerStandIn.exe <port> <data folder>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: mono SqlServerStandIn.exe <port> <data folder>");
				return 2;
			}
			string dataFolder = Path.GetFullPath(args[1]);
			Directory.CreateDirectory(dataFolder);
			TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
			listener.Start();
			Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}, data in {1}", args[0], dataFolder);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				client.NoDelay = true;
				Thread thread = new Thread(() =>
				{
					SqlEngine engine = new SqlEngine(dataFolder);
					try
					{
						new TdsSession(client.GetStream(), engine).Run();
					}
					catch (IOException)
					{
					}
					catch (Exception e)
					{
						Console.Error.WriteLine(e);
					}
					finally
					{
						engine.Close();
						client.Close();
					}
				});
				thread.IsBackground = true;
				thread.Start();
			}
		}
	}
}
