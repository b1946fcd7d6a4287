/*
 * Runs a Python script as a child process that serves a fresh temp folder and appends each request
 * it receives as a JSON line to record.jsonl. The constructor picks a port, starts the script,
 * waits for its first output line, then points the five URL settings at it. WaitForRecord polls
 * that log. Dispose kills the process, empties the settings and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GarleTro.Tests
{
    /// <summary>
    /// Runs the stand-in vendor server (stubs/VendorServer) on a free loopback port for a test
    /// class, and points the installer's URL settings at it.
    /// </summary>
    public sealed class VendorServer : IDisposable
    {
        private readonly Process m_Process;

        public VendorServer()
        {
            Files = Path.Combine(Path.GetTempPath(), "vs" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Files);
            Record = Path.Combine(Files, "record.jsonl");
            Port = FreePort();
            Url = "http://127.0.0.1:" + Port + "/";

            // Needs python3 on the PATH. The paths are quoted so folders with spaces survive.
            m_Process = Process.Start(new ProcessStartInfo("python3",
                string.Format("\"{0}\" --port {1} --files \"{2}\" --record \"{3}\"", Path.Combine(RepositoryRoot, "stubs", "VendorServer", "vendor_server.py"), Port, Files, Record))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the script writes its first line to standard output, which is taken as
            // the sign that it is ready.
            m_Process.StandardOutput.ReadLine();

            Properties.Settings settings = Properties.Settings.Default;
            settings.InstallApiUrl = Url;
            settings.AnalyticsUrl = Url;
            settings.AnalyticsNewUrl = Url;
            settings.TrackingUrl = Url;
            // Analytics hits arrive on the __utm.gif path, which the tests match in the record.
            settings.GoogleAnalyticsUrl = Url + "__utm.gif";
        }

        public string Files { get; }
        public string Record { get; }
        public int Port { get; }
        public string Url { get; }

        public static string RepositoryRoot
        {
            get
            {
                string folder = AppDomain.CurrentDomain.BaseDirectory;
                // Climbs from the output folder to the first ancestor that has stubs. The trailing
                // separator is trimmed because GetDirectoryName of "C:\repo\bin\" gives
                // "C:\repo\bin" rather than its parent.
                while (!Directory.Exists(Path.Combine(folder, "stubs")))
                    folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
                return folder;
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose a free loopback port. The listener stops at once so the
            // script can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The recorded requests, waiting up to ten seconds for one that matches.
        /// </summary>
        public List<JObject> WaitForRecord(Func<JObject, bool> match)
        {
            // 100 tries 100 ms apart make the ten seconds. The file is reread each time, and the
            // whole list is returned, not only the matches.
            for (int attempt = 0; attempt < 100; attempt++)
            {
                List<JObject> lines = File.Exists(Record) ? File.ReadAllLines(Record).Select(JObject.Parse).ToList() : new List<JObject>();
                if (lines.Any(match))
                    return lines;
                Thread.Sleep(100);
            }
            throw new TimeoutException("No such request reached the vendor server");
        }

        public void Dispose()
        {
            if (!m_Process.HasExited)
                m_Process.Kill();
            Properties.Settings settings = Properties.Settings.Default;
            settings.InstallApiUrl = settings.AnalyticsUrl = settings.AnalyticsNewUrl = settings.TrackingUrl = settings.GoogleAnalyticsUrl = string.Empty;
            Directory.Delete(Files, true);
        }
    }
}
