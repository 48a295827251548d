// A stand-in for SQL Server (TDS 7.4 over SQLite) used to run MyWeb here, where SQL Server cannot be had.
// It speaks enough TDS 7.4 for Mono's System.Data.SqlClient (no TLS: PRELOGIN answers ENCRYPTION=NOT_SUP), accepts any
// login, keeps each database as the SQLite file <dataDir>/<name>.db and rewrites the T-SQL that MyWeb sends for SQLite.
//
//   dotnet SqlServer.dll <dataDir> [port]                      listen on 127.0.0.1:1433 (or port, or $SQLSERVER_STUB_PORT)
//   dotnet SqlServer.dll <dataDir> --run <dbName> <file.sql>   run a T-SQL script (statements separated by ';') and exit
//
// SQLSERVER_STUB_TRACE=1 prints every translated statement.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: SqlServer <dataDir> [port] | SqlServer <dataDir> --run <dbName> <file.sql>");
                return 2;
            }
            string dataDir = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(dataDir);
            if (args.Length >= 2 && args[1] == "--run")
            {
                return args.Length == 4 ? RunScript(dataDir, args[2], args[3]) : 2;
            }
            int port = 1433;
            string portText = args.Length >= 2 ? args[1] : Environment.GetEnvironmentVariable("SQLSERVER_STUB_PORT");
            if (!string.IsNullOrEmpty(portText))
            {
                port = int.Parse(portText);
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start(512);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", data in " + dataDir);
            while (true)
            {
                Socket socket = listener.AcceptSocket();
                socket.NoDelay = true;
                var session = new TdsSession(socket, dataDir);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }

        static int RunScript(string dataDir, string database, string file)
        {
            try
            {
                using (var engine = new SqlEngine(Path.Combine(dataDir, database + ".db")))
                {
                    int statements = 0;
                    engine.Execute(File.ReadAllText(file), null, result => statements++);
                    Console.WriteLine(file + ": " + statements + " statements run on " + database);
                    return 0;
                }
            }
            catch (SqlFault e)
            {
                Console.Error.WriteLine(file + ": error " + e.Number + ": " + e.Message);
                return 1;
            }
            catch (IOException e)
            {
                Console.Error.WriteLine(file + ": " + e.Message);
                return 1;
            }
        }
    }
}
