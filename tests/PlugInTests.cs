/*
 * Drives the plug-in loaded in Host through its commands, idle handler, install runs and forms,
 * then checks files, settings and the console output. Every instance reads and writes the same
 * settings object and install folder, so each test first sets the values it depends on. Install
 * runs wait on the WinForms loop from Host until the installer raises its end event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BelvaDor;
using BelvaDor.Forms;
using Norviren.net.Installer;
using Norviren.net.Installer.Helpers;
using Rhino.Runtime;
using Xunit;

namespace Tests
{
    public class PlugInTests
    {
        /// <summary>
        /// The plug-in's one settings object, shared by every test instance, so values persist from
        /// test to test.
        /// </summary>
        readonly Rhino.PersistentSettings Settings = Host.PlugIn.Settings;

        void Install(Action run)
        {
            // Install points the download URL at the fixture server and clears RestartRequest
            // before each run.
            Settings.SetString("DownloadUrl", Host.Url);
            Settings.SetBool("RestartRequest", false);
            var ended = false;
            EventHandler onEnd = (s, e) => ended = true;
            MIBERIOInstallHelper.InstallationEndStatus += onEnd;
            // Runs until InstallationEndStatus fires or the 30-second cap is reached; in the
            // latter case ended stays false and the assert below fails.
            Host.OnUiThread(run, () => ended);
            MIBERIOInstallHelper.InstallationEndStatus -= onEnd;
            MIBERIOInstallHelper.RunCloseInstallWindow();
            Assert.True(ended);
        }

        [Fact]
        public void StartupPrintsReleaseAndRunsTheCheckOnFirstIdle()
        {
            Assert.Contains("Norviren Plugin Installer Release " + Host.PlugIn.Version, Host.LoadOutput);
            // A port with no listener, so the idle check finds no server.
            Settings.SetString("DownloadUrl", $"http://127.0.0.1:{Host.FreePort()}/download");
            // Reset so that the wait below can tell when the popup stamps a new date.
            Settings.SetDate("licenseInfo", DateTime.MinValue);
            var output = Host.Capture(HostUtils.RaiseIdle);
            Assert.Contains("MIBERIO_ScriptManager.rvb", output);
            // The licence popup runs on a worker thread and stamps its date once done.
            for (int i = 0; i < 100 && Settings.GetDate("licenseInfo", DateTime.MinValue) == DateTime.MinValue; i++)
                Thread.Sleep(50);
            Assert.NotEqual(DateTime.MinValue, Settings.GetDate("licenseInfo", DateTime.MinValue));
        }

        [Fact]
        public void CheckUpdatesStopsAtTheLicenceCheck()
        {
            Settings.SetString("DownloadUrl", Host.Url);
            Assert.Contains("Missing Sentinel environment.", Host.Capture(() => HostUtils.RunCommand("MIBERIO_CheckUpdates")));
            Assert.False(InstHelper.InstallationOnGoing());
        }

        [Fact]
        public void ExitRemovesTheFeaturesToolbarsOnceAsked()
        {
            // Installs a zip holding Tool78.rhp; the two toolbar files below then show that only
            // the one named after it is removed.
            MIBERIOInstallHelper.InstallFeature(Host.Zip(Host.NewFolder(), "F78_1.0.0.zip", "Tool78.rhp"));
            var ui = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "McNeel", "Rhinoceros", "6.0", "UI", "Plug-ins");
            Directory.CreateDirectory(ui);
            File.WriteAllText(Path.Combine(ui, "Tool78.rui"), "");
            File.WriteAllText(Path.Combine(ui, "Other78.rui"), "");
            Settings.SetBool("RemoveRuis", true);
            // Exit ends the message loop that it runs in, as it ends the host's.
            Host.OnUiThread(Rhino.RhinoApp.Exit, () => false);
            Assert.False(File.Exists(Path.Combine(ui, "Tool78.rui")));
            Assert.True(File.Exists(Path.Combine(ui, "Other78.rui")));
            // The flag is cleared once the removal has run.
            Assert.False(Settings.GetBool("RemoveRuis", true));
            File.Delete(Path.Combine(ui, "Other78.rui"));
        }

        [Fact]
        public void NorvirenHelpStartsTheBrowser()
        {
            // Under Mono a program's process is named after mono: it is found by its command line.
            Func<Process[]> browsers = () => Process.GetProcesses().Where(p => File.Exists($"/proc/{p.Id}/cmdline")
                && File.ReadAllText($"/proc/{p.Id}/cmdline").Contains("NorvirenBrowser.exe")).ToArray();
            HostUtils.RunCommand("NorvirenHelp");
            // Waits up to 100 × 100 ms = 10 s, then kills every matching process so none is left
            // running.
            for (int i = 0; i < 100 && browsers().Length == 0; i++)
                Thread.Sleep(100);
            var started = browsers();
            Assert.NotEmpty(started);
            foreach (var browser in started)
                browser.Kill();
        }

        [Fact]
        public void RunInstallInstallsWhatIsNewerOnlyOnce()
        {
            // An older F12 is installed locally, so the server's 2.1.0 counts as newer.
            MIBERIOInstallHelper.InstallFeature(Host.Zip(Host.NewFolder(), "F12_2.0.0.zip", "Tool12.rhp"));
            Settings.SetBool("RemoveRuis", false);
            Install(() => Host.PlugIn.RunInstall(true));
            Assert.Equal("2.1.0", MIBERIOInstallHelper.CurrentLocalNoticeVersion(12));
            Assert.False(InstHelper.InstallationOnGoing());
            // A successful install sets RemoveRuis.
            Assert.True(Settings.GetBool("RemoveRuis", false));

            // With nothing newer on offer, a second run must leave this file in F12's folder.
            var marker = Path.Combine(Host.InstallPath, "F12", "marker");
            File.WriteAllText(marker, "");
            Install(() => Host.PlugIn.RunInstall(true));
            Assert.True(File.Exists(marker));
        }

        [Fact]
        public void ManualUpdatesInstallsEveryFeatureOffered()
        {
            // Clears every installed feature so that everything in the server's folder 6 is new;
            // F99 sits under 7 and stays uninstalled.
            foreach (var dir in Directory.GetDirectories(Host.InstallPath, "F*"))
                Directory.Delete(dir, true);
            Install(() => HostUtils.RunCommand("MIBERIO_ManualUpdates"));
            Assert.Equal("2.1.0", MIBERIOInstallHelper.CurrentLocalNoticeVersion(12));
            Assert.Equal("1.0.0", MIBERIOInstallHelper.CurrentLocalNoticeVersion(15));
            Assert.Null(MIBERIOInstallHelper.CurrentLocalNoticeVersion(99));
        }

        [Fact]
        public void NoticeTickedIsHiddenForThatVersionOnly()
        {
            // A random version ensures no earlier tick hides this notice.
            var notice = new MIBERIONotice { Feature = 12, Version = Guid.NewGuid().ToString(), Text = "Notice" };
            Assert.False(new frmNotice(notice).HidePopUp);
            // Ticking the box on one form is remembered for a new form of the same notice, but not
            // for another version.
            new frmNotice(notice).Controls.OfType<CheckBox>().Single().Checked = true;
            Assert.True(new frmNotice(notice).HidePopUp);
            Assert.False(new frmNotice(new MIBERIONotice { Feature = 12, Version = "other" }).HidePopUp);
        }

        [Fact]
        public void FrmInstallInstallsAcceptedZipsAndRefusesTheRest()
        {
            var folder = Host.NewFolder();
            // F32.zip has no version, so it is refused; the list shows one line per file, in the
            // order given.
            var files = new[] { Host.Zip(folder, "F31_1.2.0.zip", "Tool31.rhp"), Host.Zip(folder, "F32.zip", "Tool32.rhp") };
            var form = new frmInstall(files);
            var list = form.Controls.OfType<ListBox>().Single();
            // The loop ends once the second line reports the refusal.
            Host.OnUiThread(form.Show, () => list.Items[1].ToString().Contains("refused"));
            form.Close();
            Assert.Equal("1.2.0", MIBERIOInstallHelper.CurrentLocalNoticeVersion(31));
            Assert.Equal("F31_1.2.0.zip: installed", list.Items[0]);
            Assert.False(Directory.Exists(Path.Combine(Host.InstallPath, "F32")));
        }
    }
}
