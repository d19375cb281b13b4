/*
 * Installer component that copies files embedded in this assembly into three places: a folder
 * found through the 64-bit local machine registry, the installer's own folder, and a fixed-name
 * subfolder beside it. On uninstall it deletes those files again. Install and Uninstall first wait
 * until no matching application process is running. Commit and Uninstall both get the target
 * folder from GetRhino6x64Path, which builds a key from the registry root properties and lets
 * SearchSpecificRegKey read a path value. Resource names are routed by substring and stripped of a
 * fixed prefix to form file names.
 */
using Norviren.RhinoDllManager.Helpers;
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;

namespace Norviren.RhinoDllManager
{
    /// <summary>
    /// RunInstaller(true) lets installer tooling that scans the assembly, such as InstallUtil,
    /// create and run this class.
    /// </summary>
    [RunInstaller(true)]
    public class RhinoDllManager : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Designer container, created in InitializeComponent and released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public RhinoDllManager()
        {
            InitializeComponent();
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            // Runs before base.Install, so a cancelled prompt throws before any installer work
            // begins.
            RhinoHelper.CheckRhinoOpen();
            base.Install(stateSaver);
        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            // Waits until the application is closed, so the files deleted below are not held open
            // by it.
            RhinoHelper.CheckRhinoOpen();
            base.Uninstall(savedState);
            // May be null when the registry key or its values are missing; Directory.Exists(null)
            // returns false, so nothing is deleted in that case.
            string rhinoSystemPath = GetRhino6x64Path();
            string firefoxDllFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Firefox64");
            // Commit writes copies of the same files into the installer's own folder, so that
            // folder is cleaned here too.
            string destDllFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (Directory.Exists(rhinoSystemPath))
            {
                Assembly assembly = Assembly.GetAssembly(typeof(RhinoDllManager));
                if (assembly != null)
                {
                    foreach (string resource in assembly.GetManifestResourceNames())
                    {
                        // A failure for one resource is ignored and the loop continues with the
                        // next resource.
                        try
                        {
                            if (resource.Contains(".Dlls"))
                            {
                                // Example: resource "Norviren.RhinoDllManager.Dlls.Foo.dll" maps
                                // to file name "Foo.dll".
                                string filename = resource.Replace("Norviren.RhinoDllManager.Dlls.", "");
                                string file = Path.Combine(rhinoSystemPath, filename);
                                if (File.Exists(file))
                                {
                                    File.Delete(file);
                                }

                                string destFile = Path.Combine(destDllFolder, filename);
                                if (File.Exists(destFile))
                                {
                                    File.Delete(destFile);
                                }
                            }
                            // Not an else-if, so a name containing both substrings is handled by
                            // both branches.
                            if (resource.Contains(".Firefox64"))
                            {
                                string filename = resource.Replace("Norviren.RhinoDllManager.Firefox64.", "");
                                string file = Path.Combine(firefoxDllFolder, filename);
                                if (File.Exists(file))
                                {
                                    File.Delete(file);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);
            string rhinoSystemPath = GetRhino6x64Path();
            string firefoxDllFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Firefox64");
            string destDllFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Created even when the registry lookup fails, so the subfolder exists after every
            // commit; CreateDirectory does nothing if the folder is already there.
            Directory.CreateDirectory(firefoxDllFolder);

            if (Directory.Exists(rhinoSystemPath))
            {
                Assembly assembly = Assembly.GetAssembly(typeof(RhinoDllManager));

                if (assembly != null)
                {
                    foreach (string resource in assembly.GetManifestResourceNames())
                    {
                        try
                        {
                            // Every resource is read, even one matching neither prefix; a read
                            // failure aborts the commit through the catch below.
                            byte[] bytes = GetResource(resource, assembly);
                            if (resource.Contains(".Dlls"))
                            {
                                string filename = resource.Replace("Norviren.RhinoDllManager.Dlls.", "");
                                string file = Path.Combine(rhinoSystemPath, filename);
                                // If the old file cannot be deleted, for example because it is in
                                // use, the catch below aborts the commit with the resource's name.
                                if (File.Exists(file))
                                {
                                    File.Delete(file);
                                }
                                // The same bytes go to the located system folder and, below, to
                                // the installer's own folder.
                                File.WriteAllBytes(file, bytes);

                                string destFile = Path.Combine(destDllFolder, filename);
                                if (File.Exists(destFile))
                                {
                                    File.Delete(destFile);
                                }
                                File.WriteAllBytes(destFile, bytes);
                            }
                            if (resource.Contains(".Firefox64"))
                            {
                                string filename = resource.Replace("Norviren.RhinoDllManager.Firefox64.", "");
                                string file = Path.Combine(firefoxDllFolder, filename);
                                if (File.Exists(file))
                                {
                                    File.Delete(file);
                                }
                                File.WriteAllBytes(file, bytes);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Prefixes the resource name to the message; e.g. a missing resource
                            // ends up as "Commit: name GetResource name not found."
                            throw new Exception(string.Format("Commit: {0} {1}", resource, ex.Message));
                        }
                    }
                }
            }
        }

        private static string GetRhino6x64Path()
        {
            // Appends \Install to the version root, giving the key whose InstallPath or
            // executable.x64 value is read.
            string keyName = string.Format("{0}\\Install", RhinoRegistryRoot);
            return SearchSpecificRegKey(keyName);
        }

        private static string GetRhiExecPath()
        {
            // Same lookup under McNeelRegistryRoot with RhiExec appended, reading the same two
            // value names.
            string keyName = string.Format("{0}\\RhiExec", McNeelRegistryRoot);
            return SearchSpecificRegKey(keyName);
        }

        /// <summary>
        /// Gets the McNeel registry root.
        /// </summary>
        public static string McNeelRegistryRoot
        {
            get { return @"Software\McNeel"; }
        }

        /// <summary>
        /// Gets the Rhino 6 registry root.
        /// </summary>
        public static string RhinoRegistryRoot
        {
            get
            {
                // Builds the version-specific key from McNeelRegistryRoot and the fixed major
                // number 6, so the key ends in 6.0.
                return string.Format(@"{0}\Rhinoceros\{1}.0",
                                     McNeelRegistryRoot, 6);
            }
        }

        /// <summary>
        /// Helper function to search a specific key in the 64-bit local machine registry.
        /// </summary>
        private static string SearchSpecificRegKey(string keyName)
        {
            // Opens the 64-bit view explicitly, so even a 32-bit installer process reads the
            // 64-bit keys rather than the redirected ones.
            using (var baseKey = Microsoft.Win32.RegistryKey
                .OpenBaseKey(
                    Microsoft.Win32.RegistryHive.LocalMachine,
                    Microsoft.Win32.RegistryView.Registry64))
            using (var key = baseKey.OpenSubKey(keyName))
            {
                if (key != null)
                {
                    // InstallPath takes precedence: if it is R, the result is R\System. Only when
                    // it is missing or empty is executable.x64 returned, and then unchanged.
                    var value = key.GetValue("InstallPath") as string;

                    if (!string.IsNullOrEmpty(value))
                    {
                        return Path.Combine(value, "System");
                    }

                    value = key.GetValue("executable.x64") as string;

                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }
            }

            // Null when the key is absent or neither value is a non-empty string.
            return null;
        }

        /// <summary>
        /// With the default Overwrite=true an existing file is replaced; with false it is kept. A
        /// null or empty resource, or any write error, surfaces as an exception that names the
        /// resource.
        /// </summary>
        private static void UnpackResource(string ResourceName, string DestinationPath, bool Overwrite = true)
        {
            try
            {
                byte[] file = GetResource(ResourceName);
                if (file != null && file.Length > 0)
                {
                    if (Overwrite || !File.Exists(DestinationPath))
                    {
                        File.WriteAllBytes(DestinationPath, file);
                    }
                }
                else
                {
                    // Rewrapped by the catch below, so the message becomes "UnpackResource: name
                    // Unpack error".
                    throw new Exception("Unpack error");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("UnpackResource: {0} {1}", ResourceName, ex.Message));
            }
        }

        /// <summary>
        /// Get a resource from the assembly
        /// </summary>
        private static byte[] GetResource(string resourceName, Assembly Caller = null)
        {
            try
            {
                // With no Caller, the executing assembly, the one containing this code, is
                // searched.
                Assembly assembly = Caller;
                if (assembly == null)
                {
                    assembly = Assembly.GetExecutingAssembly();
                }
                //get the embedded resource
                Stream embeddedResource = assembly.GetManifestResourceStream(resourceName);
                //throw error if the resource was not found
                if (embeddedResource == null)
                {
                    throw new Exception(string.Format("{0} not found.", resourceName));
                }
                //read file content
                byte[] result = null;
                using (var reader = new BinaryReader(embeddedResource))
                {
                    // Reads Length bytes in one call; disposing the reader also closes the
                    // resource stream.
                    result = reader.ReadBytes((int)embeddedResource.Length);
                }
                //return the resource as bytes
                return result;
            }
            catch (Exception ex)
            {
                // Every failure, not-found included, is rethrown with a GetResource prefix that
                // carries only the inner message.
                throw new Exception(string.Format("GetResource {0}", ex.Message));
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The container is released only on an explicit Dispose, not from a finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
