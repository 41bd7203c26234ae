// Starts the SQL Server stand-in (see TdsServer.cs):
// SqlServerStandIn [port] [data folder] [user] [password]
using System;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The default port is 14330, where a SQL Server default instance uses 1433.
            TdsServer server = new TdsServer(args.Length > 0 ? int.Parse(args[0]) : 14330,
                args.Length > 1 ? args[1] : "standin-data", args.Length > 2 ? args[2] : "ddc",
                args.Length > 3 ? args[3] : "StandIn#1");
            server.Log = Console.Out;
            server.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
