using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using BelvaDor;
using Rhino.Runtime;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The plug-in loaded once through the host stand-in, and the download-server stand-in serving a
    /// folder: 6/F12_2.1.0.zip, 6/F15_1.0.0.zip and 7/F99_1.0.0.zip.
    /// </summary>
    static class Host
    {
        /// <summary>
        /// No initialiser, so the text that Load assigns while PlugIn is being initialised is not
        /// overwritten afterwards.
        /// </summary>
        public static string LoadOutput;
        public static readonly BelvaDorPlugIn PlugIn = Load();
        public static readonly string Url = StartServer();
        public static readonly string InstallPath = Path.GetDirectoryName(typeof(Norviren.net.Installer.MIBERIOInstallHelper).Assembly.Location);

        static BelvaDorPlugIn Load()
        {
            BelvaDorPlugIn plugIn = null;
            LoadOutput = Capture(() => plugIn = (BelvaDorPlugIn)HostUtils.LoadPlugIn(typeof(BelvaDorPlugIn).Assembly.Location));
            return plugIn;
        }

        public static string Capture(Action action)
        {
            var old = Console.Out;
            var text = new StringWriter();
            Console.SetOut(text);
            // The finally restores Console.Out even when action throws, and the exception still
            // propagates; anything other threads print in the meantime also lands in text.
            try { action(); }
            finally { Console.SetOut(old); }
            return text.ToString();
        }

        public static string NewFolder()
        {
            // Random name under the temp folder; callers get an empty, existing folder, and
            // nothing here deletes it.
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Zip(string folder, string name, string entry)
        {
            var path = Path.Combine(folder, name);
            Directory.CreateDirectory(folder);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                zip.CreateEntry(entry);
            return path;
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick an unused port, which is read back and released for the
            // caller to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string StartServer()
        {
            var root = NewFolder();
            Zip(Path.Combine(root, "6"), "F12_2.1.0.zip", "Tool12.rhp");
            Zip(Path.Combine(root, "6"), "F15_1.0.0.zip", "Tool15.rhp");
            Zip(Path.Combine(root, "7"), "F99_1.0.0.zip", "Tool99.rhp");
            var port = FreePort();
            // The root is quoted so a temp path with spaces stays one argument, and output is
            // redirected so the ReadLine below can see it.
            var server = Process.Start(new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(typeof(Host).Assembly.Location), "DownloadServer.exe"), $"\"{root}\" {port}") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Kill();
            // Blocks until the server prints its first line, which comes after listener.Start, so
            // no test sends a request before the server listens.
            server.StandardOutput.ReadLine();
            return $"http://127.0.0.1:{port}/download";
        }

        /// <summary>
        /// Runs start inside a WinForms message loop on this thread, as Rhino's UI thread, until done.
        /// </summary>
        public static void OnUiThread(Action start, Func<bool> done)
        {
            var old = SynchronizationContext.Current;
            // Posts made by the code under test come back to this thread's message loop, as they
            // would on Rhino's UI thread.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            var watch = Stopwatch.StartNew();
            var started = false;
            timer.Tick += (s, e) =>
            {
                // The first tick runs start inside the loop; later ticks poll done every 50 ms.
                if (!started)
                {
                    started = true;
                    start();
                }
                else if (done() || watch.Elapsed.TotalSeconds > 30)
                {
                    timer.Stop();
                    Application.ExitThread();
                }
            };
            timer.Start();
            Application.Run();
            SynchronizationContext.SetSynchronizationContext(old);
        }
    }
}
