using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KNmRreceBD.Tests
{
    /// <summary>
    /// Runs the app server stand-in (stubs/AppServer) with mono on a free loopback port and a fresh
    /// database file, as long as the test class that uses it.
    /// </summary>
    public class AppServerProcess : IDisposable
    {
        public const string Name = "KNmRrece";
        public readonly string Address;
        readonly Process process;

        public AppServerProcess() : this(600)
        {
        }

        protected AppServerProcess(int limit)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(directory, "AppServer.exe") + "\" " + Address + " " + Name + " " + limit + " \"" + database + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            if (process.StandardOutput.ReadLine() == null) throw new InvalidOperationException("The app server stand-in did not start");
        }

        /// <summary>
        /// Mono's net.tcp listener loses a connection that comes in while the previous session is
        /// still closing on the server, so each new session waits a moment first.
        /// </summary>
        public KNmRrece Connect()
        {
            Thread.Sleep(200);
            KNmRrece com = new KNmRrece();
            com.Set_Appserver(Address, Name);
            return com;
        }

        public KNmRrece Login(string user = "ADMIN", string password = "admin123")
        {
            KNmRrece com = Connect();
            object data;
            string error;
            if (com.ProgramLogin(new object[] { user, password }, out data, out error) != 0) throw new InvalidOperationException(error);
            return com;
        }

        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }

    /// <summary>The stand-in with an inactivity limit of one second.</summary>
    public class IdleAppServerProcess : AppServerProcess
    {
        public IdleAppServerProcess() : base(1)
        {
        }
    }
}
