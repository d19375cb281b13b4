/*
 * Runs the installer class through Install, Commit and Uninstall with a shared state table, then
 * checks which files appear and disappear: the HASP library in Rhino's System folder and in this
 * folder, and the Firefox64 folder. One test registers a temporary Rhino install path; the other
 * runs with no Rhino registered.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class RhinoDllManagerTests
    {
        /// <summary>
        /// The install path that the test writes here decides where Commit copies HaspKey.dll.
        /// </summary>
        const string Key = @"Software\McNeel\Rhinoceros\6.0\Install";
        static readonly string Own = Path.GetDirectoryName(typeof(Norviren.RhinoDllManager.RhinoDllManager).Assembly.Location);

        static void CommitAndUninstall(Action afterCommit, Action afterUninstall)
        {
            // The same table is passed to every step as the installer's state.
            var state = new Hashtable();
            var manager = new Norviren.RhinoDllManager.RhinoDllManager();
            manager.Install(state);
            manager.Commit(state);
            afterCommit();
            manager.Uninstall(state);
            afterUninstall();
        }

        [Fact]
        public void CommitWritesTheFilesAndUninstallRemovesThem()
        {
            var rhino = Host.NewFolder();
            var system = Directory.CreateDirectory(Path.Combine(rhino, "System")).FullName;
            // The 64-bit view of HKLM; writing there needs administrator rights.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(Key))
                key.SetValue("InstallPath", rhino);
            // Uninstall removes the library from this folder too, where the other tests load it.
            var hasp = File.ReadAllBytes(Path.Combine(Own, "HaspKey.dll"));
            try
            {
                CommitAndUninstall(() =>
                {
                    Assert.True(File.Exists(Path.Combine(system, "HaspKey.dll")));
                    Assert.True(File.Exists(Path.Combine(Own, "HaspKey.dll")));
                    Assert.True(File.Exists(Path.Combine(Own, "Firefox64", "placeholder.txt")));
                }, () =>
                {
                    Assert.False(File.Exists(Path.Combine(system, "HaspKey.dll")));
                    Assert.False(File.Exists(Path.Combine(Own, "Firefox64", "placeholder.txt")));
                });
            }
            finally
            {
                // Puts the library back and removes the whole McNeel tree so no Rhino stays
                // registered for the next test.
                File.WriteAllBytes(Path.Combine(Own, "HaspKey.dll"), hasp);
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\McNeel");
            }
        }

        [Fact]
        public void WithoutRhinoCommitWritesOnlyTheFirefoxFolder()
        {
            // Deleted first, so GetFiles succeeding on an empty folder shows that Commit itself
            // creates it.
            var firefox = Path.Combine(Own, "Firefox64");
            if (Directory.Exists(firefox))
                Directory.Delete(firefox, true);
            CommitAndUninstall(() => Assert.Empty(Directory.GetFiles(firefox)), () => { });
        }
    }
}
