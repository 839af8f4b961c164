/*
 * Tests send requests to BaseUrl and compare what comes back with the served files under
 * StubsPath. The constructor first climbs from the test binaries' folder to the one that holds the
 * stubs, then reserves a port, starts the script and returns only once the port accepts
 * connections; Dispose kills the process if it is still running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Installer.Tests
{
    /// <summary>
    /// Starts stubs/server.py on a free port for the tests of the "Server" collection and stops it after them.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private readonly Process _process;

        public string RootPath { get; }

        public string StubsPath => Path.Combine(RootPath, "stubs");

        public string LogPath => Path.Combine(StubsPath, "server.log");

        public int Port { get; }

        public string BaseUrl => $"http://localhost:{Port}";

        public ServerFixture()
        {
            RootPath = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(RootPath, "stubs", "server.py")))
            {
                // TrimEnd comes first because GetDirectoryName of a path ending in a separator
                // returns that same folder, and the loop would never climb.
                RootPath = Path.GetDirectoryName(RootPath.TrimEnd(Path.DirectorySeparatorChar));
            }

            // Port 0 lets the OS pick a free port; the listener is stopped right away so that the
            // script can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            _process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(StubsPath, "server.py")}\" {Port}")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            });

            // Polls up to 100 times, 100 ms apart, about ten seconds in all, until a connection
            // succeeds.
            for (var attempt = 0; attempt < 100; attempt++)
            {
                try
                {
                    using (new TcpClient("localhost", Port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }

            throw new InvalidOperationException("stubs/server.py did not start");
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
            }

            _process.Dispose();
        }
    }

    /// <summary>
    /// Test classes marked [Collection("Server")] share one ServerFixture instance and do not run
    /// in parallel with each other.
    /// </summary>
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
