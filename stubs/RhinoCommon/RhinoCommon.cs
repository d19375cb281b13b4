// Stand-in for RhinoCommon, the SDK of Rhino (a CAD system, not rebuilt): only the members that the
// plug-in calls, plus the host-side calls (Rhino.Runtime.HostUtils) that example/Rhino uses to act as Rhino.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace Rhino
{
    public class RhinoDoc { }

    public static class RhinoApp
    {
        private static bool _closed;

        public static event EventHandler Idle;
        public static event EventHandler Closing;

        /// <summary>
        /// Always 6 here, whereas Rhino reports the major version of the Rhino that is running.
        /// </summary>
        public static int ExeVersion => 6;

        public static void WriteLine(string message) => Console.WriteLine(message);

        /// <summary>Prints the script and runs each line's command, its first word.</summary>
        public static bool RunScript(string script, bool echo)
        {
            Console.WriteLine(script);
            // Each line runs only its first word; words after it are ignored, unlike Rhino, where
            // they answer the command's prompts.
            foreach (var line in script.Split('\n'))
                Runtime.HostUtils.RunCommand(line);
            return true;
        }

        /// <summary>Raises Closing once and ends the host's message loop.</summary>
        public static void Exit()
        {
            if (_closed)
                return;
            _closed = true;
            Closing?.Invoke(null, EventArgs.Empty);
            Application.Exit();
        }

        internal static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);
    }

    public static class ApplicationSettings
    {
        public static class AppearanceSettings
        {
            public static int LanguageIdentifier => CultureInfo.CurrentUICulture.LCID;
        }
    }

    /// <summary>A plug-in's settings, kept as key=value lines in one file.</summary>
    public class PersistentSettings
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        internal PersistentSettings(string file)
        {
            if (File.Exists(file))
                foreach (var line in File.ReadAllLines(file).Where(l => l.Contains('=')))
                    _values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
        }

        internal void Save(string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, _values.Select(v => v.Key + "=" + v.Value));
        }

        public string GetString(string key, string defaultValue) => _values.TryGetValue(key, out string v) ? v : defaultValue;
        public void SetString(string key, string value) => _values[key] = value;
        public bool TryGetBool(string key, out bool value) => bool.TryParse(GetString(key, null), out value);
        public bool GetBool(string key, bool defaultValue) => TryGetBool(key, out bool v) ? v : defaultValue;
        public void SetBool(string key, bool value) => SetString(key, value.ToString());
        public void SetDate(string key, DateTime value) => SetString(key, value.ToString("o"));

        public DateTime GetDate(string key, DateTime defaultValue) =>
            DateTime.TryParse(GetString(key, null), null, DateTimeStyles.RoundtripKind, out DateTime v) ? v : defaultValue;
    }
}

namespace Rhino.PlugIns
{
    public enum PlugInLoadTime { WhenNeeded, AtStartup }

    public enum LoadReturnCode { Success, ErrorShowDialog, ErrorNoDialog }

    public abstract class PlugIn
    {
        private static readonly List<PlugIn> _loaded = new List<PlugIn>();
        private PersistentSettings _settings;

        protected PlugIn() => _loaded.Add(this);

        public Assembly Assembly => GetType().Assembly;
        public string Version => Assembly.GetName().Version.ToString();
        /// <summary>
        /// Here this is an MD5 hash of the type's full name; Rhino takes a plug-in's Id from the
        /// Guid attribute of its assembly.
        /// </summary>
        public Guid Id => new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(GetType().FullName)));
        public virtual PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;
        public PersistentSettings Settings => _settings ?? (_settings = new PersistentSettings(SettingsFile));

        /// <summary>One file per plug-in in the user's Rhino folder; a user may edit it between starts.</summary>
        public string SettingsFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "McNeel", "Rhinoceros", RhinoApp.ExeVersion + ".0", "Plug-ins", $"{Assembly.GetName().Name} ({Id})", "settings.txt");

        public void SaveSettings() => Settings.Save(SettingsFile);

        public static void SavePluginSettings(Guid pluginId)
        {
            foreach (var plugIn in _loaded.Where(p => p.Id == pluginId))
                plugIn.SaveSettings();
        }

        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;

        internal LoadReturnCode Load(ref string errorMessage)
        {
            _ = Settings;
            return OnLoad(ref errorMessage);
        }
    }
}

namespace Rhino.Commands
{
    public enum Result { Success, Cancel, Nothing, Failure }

    public enum RunMode { Interactive, Scripted }

    public abstract class Command
    {
        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        /// <summary>
        /// Every run gets a new, empty document and Interactive mode.
        /// </summary>
        internal Result Run() => RunCommand(new RhinoDoc(), RunMode.Interactive);
    }
}

namespace Rhino.UI
{
    // The values are WinForms' own, so each casts to its MessageBox counterpart.
    public enum ShowMessageButton { OK = 0, YesNo = 4 }

    public enum ShowMessageIcon { None = 0, Error = 16, Question = 32, Information = 64 }

    public enum ShowMessageResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public static class Dialogs
    {
        public static ShowMessageResult ShowMessage(string message, string title) =>
            ShowMessage(message, title, ShowMessageButton.OK, ShowMessageIcon.None);

        public static ShowMessageResult ShowMessage(string message, string title, ShowMessageButton buttons, ShowMessageIcon icon) =>
            (ShowMessageResult)MessageBox.Show(message, title, (MessageBoxButtons)buttons, (MessageBoxIcon)icon);
    }
}

namespace Rhino.Runtime
{
    using Rhino.Commands;
    using Rhino.PlugIns;

    /// <summary>Rhino's side: loads a plug-in and its commands, raises Idle and runs commands by name.</summary>
    public static class HostUtils
    {
        private static readonly Dictionary<string, Command> _commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

        public static PlugIn LoadPlugIn(string path)
        {
            // As Rhino does, a plug-in's own libraries are found in its folder.
            var folder = Path.GetDirectoryName(Path.GetFullPath(path));
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                var file = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            var types = Assembly.LoadFrom(path).GetTypes().Where(t => !t.IsAbstract).ToList();
            var plugIn = (PlugIn)Activator.CreateInstance(types.Single(t => typeof(PlugIn).IsAssignableFrom(t)));
            foreach (var command in types.Where(t => typeof(Command).IsAssignableFrom(t)).Select(t => (Command)Activator.CreateInstance(t)))
                _commands[command.EnglishName] = command;
            string errorMessage = null;
            // The load result and error message are ignored here, unlike Rhino, which reports a
            // plug-in that fails to load.
            plugIn.Load(ref errorMessage);
            return plugIn;
        }

        public static void RaiseIdle() => RhinoApp.RaiseIdle();

        /// <summary>Runs a command line's command, its first word, without Rhino's "_" and "-" prefixes.</summary>
        public static Result RunCommand(string line)
        {
            var name = line.Trim().Split(' ')[0];
            if (name.Length == 0)
                return Result.Nothing;
            if (_commands.TryGetValue(name.TrimStart('_', '-'), out Command command))
                return command.Run();
            Console.WriteLine("Unknown command: " + name);
            return Result.Failure;
        }
    }
}
