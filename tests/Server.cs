using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KBpModalBD.Tests
{
    /// <summary>
    /// Runs the stand-in server under Mono on a free port (or the one given), keeps the lines it
    /// prints, and kills it in Dispose.
    /// </summary>
    public sealed class Server : IDisposable
    {
        private const string Exe = "stubs/KBpModalServer/bin/Debug/net48/KBpModalServer.exe";
        private readonly List<string> lines = new List<string>();
        private readonly Process process;
        public readonly int Port;

        public Server() : this(0) { }

        internal Server(int port)
        {
            // With port 0, a loopback listener is bound to port 0 so the system picks a free port.
            // It is read and then released for the server to take.
            if (port == 0)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
            }
            Port = port;
            var dir = AppContext.BaseDirectory;
            // Each loop moves up one parent folder from the test's output folder. At the root
            // GetDirectoryName returns null, which throws.
            while (!File.Exists(Path.Combine(dir, Exe)))
                dir = Path.GetDirectoryName(dir) ?? throw new FileNotFoundException(Exe);
            process = Process.Start(new ProcessStartInfo("mono", $"{Path.Combine(dir, Exe)} {port}") { RedirectStandardOutput = true })!;
            // Output events arrive on another thread, hence the lock. Null Data marks the end of
            // the stream.
            process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            // Waiting for this line means connections are only made after the host is open. If the
            // wait fails, the process is killed here, because a throwing constructor leaves
            // nothing for the caller to dispose.
            try { WaitFor("Listening on"); }
            catch { Dispose(); throw; }
        }

        public List<string> Lines { get { lock (lines) return lines.ToList(); } }

        /// <summary>Waits for a printed line that starts with the given text; returns its index.</summary>
        public int WaitFor(string start)
        {
            // Polls every 50 ms for up to 30 seconds, each time searching a fresh copy of the
            // lines.
            for (var until = DateTime.Now.AddSeconds(30); DateTime.Now < until; Thread.Sleep(50))
            {
                var index = Lines.FindIndex(l => l.StartsWith(start));
                if (index >= 0)
                    return index;
            }
            throw new TimeoutException($"No line '{start}' in:\n{string.Join("\n", Lines)}");
        }

        public KBpModal Connect()
        {
            var modal = new KBpModal();
            modal.Set_Appserver("localhost", Port.ToString());
            return modal;
        }

        public KBpModal Login(string user = "usuario")
        {
            var modal = Connect();
            // The login's result code and outputs are ignored.
            modal.ProgramLogin(new object[] { user }, out _, out _);
            return modal;
        }

        public void Dispose()
        {
            process.Kill();
            // Waiting for exit ensures the process has ended before a new server reuses its port.
            process.WaitForExit();
        }
    }
}
