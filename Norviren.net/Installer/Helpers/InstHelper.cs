using System;
using System.IO;
using System.Linq;
using Norviren.net.HASP;

namespace Norviren.net.Installer.Helpers
{
    public static class InstHelper
    {
        /// <summary>
        /// The Norviren.net install folder: features are installed under it, one folder F&lt;id&gt; each.
        /// </summary>
        public static string GetCurrentInstallPath()
        {
            return Path.GetDirectoryName(typeof(InstHelper).Assembly.Location);
        }

        private static string OnGoingFile => Path.Combine(GetCurrentInstallPath(), "installation.ongoing");

        /// <summary>
        /// The folder that Rhino of that version keeps for the user.
        /// </summary>
        private static string RhinoUserFolder(int rhinoVersion)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "McNeel", "Rhinoceros", rhinoVersion + ".0");
        }

        private static string ScriptManagerFile(int rhinoVersion)
        {
            return Path.Combine(RhinoUserFolder(rhinoVersion), "scripts", "MIBERIO_ScriptManager.rvb");
        }

        public static MIBERIOInstallFeatureCollection GetKeyFeatures()
        {
            var features = new MIBERIOInstallFeatureCollection();
            features.AddRange(MIBERIOFeature.GetActiveFeatures(false).Select(f => $"F{f.FeatureId}"));
            return features;
        }

        /// <summary>
        /// The key grants the feature; when not, message gets the key's answer.
        /// </summary>
        public static bool CheckIsValidFeature(int feature, ref string message)
        {
            var f = new MIBERIOFeature(feature);
            f.Init(feature);
            if (!f.IsValid)
                message = f.Status;
            return f.IsValid;
        }

        /// <summary>
        /// The key's features whose licence ends within 30 days, and those whose licence has ended.
        /// </summary>
        public static void GetActiveFeatures(out string[] nearExpiring, out string[] expired)
        {
            var features = MIBERIOFeature.OnKey().ToList();
            nearExpiring = features.Where(f => f.Expiring).Select(f => $"F{f.FeatureId}").ToArray();
            expired = features.Where(f => f.ExpirationDate < DateTime.Now).Select(f => $"F{f.FeatureId}").ToArray();
        }

        public static bool InstallationOnGoing()
        {
            return File.Exists(OnGoingFile);
        }

        internal static void SetInstallationOnGoing()
        {
            File.WriteAllText(OnGoingFile, DateTime.Now.ToString("o"));
        }

        public static void SetInstallationDone()
        {
            File.Delete(OnGoingFile);
        }

        /// <summary>
        /// Removes the toolbar files of the installed features' plug-ins, so that Rhino rebuilds them.
        /// </summary>
        public static void RemoveRuiFiles(int rhinoVersion)
        {
            var ui = Path.Combine(RhinoUserFolder(rhinoVersion), "UI", "Plug-ins");
            if (!Directory.Exists(ui))
                return;
            foreach (var dir in Directory.GetDirectories(GetCurrentInstallPath(), "F*"))
                foreach (var plugIn in Directory.GetFiles(dir, "*.rhp", SearchOption.AllDirectories))
                    File.Delete(Path.Combine(ui, Path.GetFileNameWithoutExtension(plugIn) + ".rui"));
        }

        public static bool CheckRhinoScriptEnabled(int rhinoVersion)
        {
            return File.Exists(ScriptManagerFile(rhinoVersion));
        }

        /// <summary>
        /// Copies the script manager from the install folder into Rhino's scripts folder and returns the
        /// script that loads it.
        /// </summary>
        public static string RhinoScriptInstall(int rhinoVersion)
        {
            var file = ScriptManagerFile(rhinoVersion);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.Copy(Path.Combine(GetCurrentInstallPath(), Path.GetFileName(file)), file, true);
            return $"_-LoadScript \"{file}\"";
        }
    }
}
