/*
 * Talks to a download server through plain text listings and installs feature zips into the
 * install folder. HasConnection records the server URL that Install later downloads from, so it
 * must run before StartInstaller. StartInstaller writes the on-going marker, optionally opens an
 * InstallWindow, then posts the work to a background task. Install picks the server's features,
 * downloads each into DownloadPath and unpacks it through InstallFeature, reporting through Log
 * and the two events. Installed versions live in each F<id>/version.txt, which CurrentLocalVersion
 * reads back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Norviren.net.Installer.Helpers;

namespace Norviren.net.Installer
{
    /// <summary>
    /// Finds the download server's features and installs them into the install folder.
    /// </summary>
    public static class MIBERIOInstallHelper
    {
        /// <summary>
        /// Group 1 is the feature number and group 2 a dotted version of at least two parts:
        /// "F12_2.1.zip" gives 12 and "2.1", while "F12_2.zip" fails because the version needs a
        /// dot; case is ignored.
        /// </summary>
        private const string NameRule = @"^F(\d+)_(\d+(?:\.\d+)+)\.";
        private static readonly Regex FeatureName = new Regex(NameRule + "zip$", RegexOptions.IgnoreCase);
        private static readonly Regex NoticeName = new Regex(NameRule + "txt$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Set only by HasConnection, so a later check against another server changes where an
        /// install fetches from.
        /// </summary>
        private static string _url;
        private static bool _plugin;
        /// <summary>
        /// Null while no install window is open; Log and RunCloseInstallWindow then skip it.
        /// </summary>
        private static InstallWindow _window;

        /// <summary>
        /// Both are raised with a null sender.
        /// </summary>
        public static event EventHandler InstallationEndStatus;
        public static event EventHandler InstallationExit;

        /// <summary>
        /// When still null at install time, Install sets it to a new random folder under the temp
        /// path, which later installs reuse.
        /// </summary>
        public static string DownloadPath { get; set; }
        /// <summary>
        /// When true, Install keeps only features newer than the installed version; when false it
        /// reinstalls every listed one.
        /// </summary>
        public static bool CheckUpdates { get; set; }

        /// <summary>
        /// The HASP library is in the install folder.
        /// </summary>
        public static bool Dll4HaspInstalled => File.Exists(Path.Combine(InstHelper.GetCurrentInstallPath(), "HaspKey.dll"));

        /// <summary>
        /// The Sentinel runtime, which HASP keys need, is installed as a service on this machine.
        /// </summary>
        public static bool SentinelEnvironment => Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\hasplms") != null;

        public static void SetPlugin(bool plugin)
        {
            _plugin = plugin;
        }

        public static int CheckRhinoInstances()
        {
            return Process.GetProcessesByName("Rhino").Length;
        }

        /// <summary>
        /// The server answers at url within a few seconds. The installer downloads from the last url
        /// checked here.
        /// </summary>
        public static bool HasConnection(string url)
        {
            // Stored before the request, so even a failed check replaces the URL Install will use.
            _url = url;
            try
            {
                Read(url + "/");
                return true;
            }
            catch (WebException ex)
            {
                // An HTTP error status still carries a response and counts as a connection; a
                // timeout or unreachable host has none.
                return ex.Response != null;
            }
        }

        private static string Read(string url)
        {
            var request = WebRequest.Create(url);
            request.Timeout = 3000;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        private static string[] List(string url)
        {
            return Read(url).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static List<MIBERIOExtFeature> GetFeatures(string url, int rhinoVersion)
        {
            // FeatureId is the match's position among the kept names, from 1, not the number in
            // the name: lines "readme", "F12_2.1.zip", "F7_1.0.3.zip" give Id 12 with FeatureId 1
            // and Id 7 with FeatureId 2.
            return List($"{url}/{rhinoVersion}/").Select(f => FeatureName.Match(f)).Where(m => m.Success).Select((m, i) => new MIBERIOExtFeature
            {
                Id = int.Parse(m.Groups[1].Value),
                FeatureId = i + 1,
                Name = $"F{m.Groups[1].Value}",
                Version = m.Groups[2].Value,
                FileName = m.Value
            }).ToList();
        }

        /// <summary>
        /// The server's notices, null when it can't be reached.
        /// </summary>
        public static List<MIBERIONotice> GetNotices(string url)
        {
            try
            {
                // Each notice's text takes its own request; a WebException from the listing or
                // from any text makes the whole result null.
                return List($"{url}/notices/").Select(f => NoticeName.Match(f)).Where(m => m.Success).Select(m => new MIBERIONotice
                {
                    Feature = int.Parse(m.Groups[1].Value),
                    Version = m.Groups[2].Value,
                    Text = Read($"{url}/notices/{m.Value}")
                }).ToList();
            }
            catch (WebException)
            {
                // Null tells an unreachable server apart from one with no notices, which gives an
                // empty list.
                return null;
            }
        }

        private static string LocalVersionFile(int feature)
        {
            return Path.Combine(InstHelper.GetCurrentInstallPath(), $"F{feature}", "version.txt");
        }

        /// <summary>
        /// The installed version of the feature, null when none.
        /// </summary>
        public static string CurrentLocalVersion(MIBERIOExtFeature feature)
        {
            // Looks up by Id, the number from the file name, not by FeatureId.
            return CurrentLocalNoticeVersion(feature.Id);
        }

        public static string CurrentLocalNoticeVersion(int feature)
        {
            var file = LocalVersionFile(feature);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        /// <summary>
        /// The file name follows the rule F&lt;id&gt;_&lt;version&gt;.zip.
        /// </summary>
        public static bool CheckName(string path)
        {
            return FeatureName.IsMatch(Path.GetFileName(path));
        }

        public static string FeatureFile(string path)
        {
            // For a name outside the rule, group 1 is empty and the result is just "F".
            return $"F{FeatureName.Match(Path.GetFileName(path)).Groups[1].Value}";
        }

        /// <summary>
        /// Installs one feature zip: extracts it into the install folder's F&lt;id&gt; and records its version.
        /// </summary>
        public static void InstallFeature(string path)
        {
            // A name outside the rule leaves group 1 empty, so int.Parse throws before anything on
            // disk changes.
            var m = FeatureName.Match(Path.GetFileName(path));
            var versionFile = LocalVersionFile(int.Parse(m.Groups[1].Value));
            var dir = Path.GetDirectoryName(versionFile);
            // ExtractToDirectory throws on a file that already exists, so the old folder goes
            // first; files the new version lacks go with it.
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            ZipFile.ExtractToDirectory(path, dir);
            // Written after extraction, so a version.txt inside the zip is replaced by the version
            // from the name.
            File.WriteAllText(versionFile, m.Groups[2].Value);
        }

        /// <summary>
        /// Marks an installation as on-going and, with showDialog, opens the install window. The work
        /// starts once the caller's message handler has returned; the events come back on its thread.
        /// </summary>
        public static void StartInstaller(Assembly plugin, int rhinoVersion, bool plugIn, bool showDialog)
        {
            InstHelper.SetInstallationOnGoing();
            // A default SynchronizationContext posts callbacks to the thread pool, so without a
            // caller's context the events and window updates don't come back on the caller's
            // thread.
            var ui = SynchronizationContext.Current ?? new SynchronizationContext();
            if (showDialog)
            {
                _window = new InstallWindow();
                _window.FormClosed += (s, e) => { _window = null; InstallationExit?.Invoke(null, EventArgs.Empty); };
                _window.Show();
            }
            // Task.Run keeps downloading and unpacking off the caller's thread.
            ui.Post(_ => Task.Run(() => Install(rhinoVersion, ui, showDialog)), null);
        }

        private static void Install(int rhinoVersion, SynchronizationContext ui, bool showDialog)
        {
            try
            {
                // With CheckUpdates, server 2.1 against installed 2.0 is kept, 2.1 against 2.1 is
                // dropped, and a feature never installed is kept.
                var features = GetFeatures(_url, rhinoVersion).Where(f => !CheckUpdates || MIBERIOExtFeature.IsGreater(f.Version, CurrentLocalVersion(f))).ToList();
                Directory.CreateDirectory(DownloadPath = DownloadPath ?? Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
                foreach (var feature in features)
                {
                    Log(ui, $"Downloading {feature.FileName}");
                    var file = Path.Combine(DownloadPath, feature.FileName);
                    using (var client = new WebClient())
                        client.DownloadFile($"{_url}/{rhinoVersion}/{feature.FileName}", file);
                    Log(ui, $"Installing {feature.Name} {feature.Version}");
                    // Each feature installs right after its download, so a failure part-way keeps
                    // the earlier ones and skips the rest.
                    InstallFeature(file);
                }
                Log(ui, $"{features.Count} feature(s) installed.");
                ui.Post(_ => InstallationEndStatus?.Invoke(null, EventArgs.Empty), null);
            }
            catch (Exception ex)
            {
                // The failure is only logged; InstallationEndStatus is not raised.
                Log(ui, "Installation failed: " + ex.Message);
            }
            // With a window, InstallationExit waits until the user closes it; without one it
            // follows success or failure here.
            if (!showDialog)
                ui.Post(_ => InstallationExit?.Invoke(null, EventArgs.Empty), null);
        }

        private static void Log(SynchronizationContext ui, string text)
        {
            // The console keeps a record even when no window is open.
            Console.WriteLine(text);
            ui.Post(_ => _window?.Log(text), null);
        }

        public static void RunCloseInstallWindow()
        {
            // Closing raises FormClosed, which clears _window and raises InstallationExit.
            _window?.Close();
        }
    }
}
