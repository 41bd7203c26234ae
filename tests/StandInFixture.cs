using System;
using System.IO;
using System.Threading;
using DataAccessLayer;
using SqlServerStandIn;

namespace DataAccessLayer.Tests
{
    // The SQL Server stand-in, in-process on a free loopback port with a temporary folder.
    public class StandInFixture : IDisposable
    {
        private const string Password = "StandIn#1";
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ddc-tests-" + Guid.NewGuid().ToString("N"));
        private readonly TdsServer server;
        private int databases;

        public StandInFixture()
        {
            // Port 0 leaves the port to the system; NewDatabase reads the chosen one from
            // server.Port.
            server = new TdsServer(0, folder, "ddc", Password);
            server.Start();
        }

        // A database of its own for each test
        public DatabaseInfo NewDatabase(string password = Password)
        {
            // Interlocked keeps names unique across parallel tests: Test1, Test2, and so on.
            // Passing a password other than the server's makes login fail.
            return new DatabaseInfo
            {
                ServerName = "127.0.0.1," + server.Port,
                DatabaseName = "Test" + Interlocked.Increment(ref databases),
                UserName = "ddc",
                Password = password
            };
        }

        public void Dispose()
        {
            // Stop before deleting, so the server no longer holds the folder's files.
            server.Stop();
            Directory.Delete(folder, true);
        }
    }
}
