/*
 * Loads at Rhino startup, sets the working directory to the plug-in folder and preloads the DLLs
 * found there, then on the first Idle event runs an update check and starts a once-a-day license
 * expiry check in the background. The update path goes from check to CheckUpdates, which compares
 * remote feature versions with local ones for features on the HASP key, then to a dialog, then to
 * RunInstall. RunInstall either starts the online installer with two event handlers attached, or
 * falls back to manual installation from a folder of zip files. When installation ends, the
 * end-status handler sets RemoveRuis and offers a restart, and RhinoApp_Closing acts on that flag
 * at exit. State shared between these methods lives in the plug-in Settings under string keys such
 * as RemoveRuis, RestartRequest, UpdatesDisabled and licenseInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BelvaDor
{

  /// <summary>
  /// Instance is assigned in the constructor, before Rhino calls OnLoad, so OnLoad can already use
  /// Instance.Assembly and the command classes can reach the plug-in's Settings through it.
  /// </summary>
  public class BelvaDorPlugIn : Rhino.PlugIns.PlugIn
  {
    #region RhinoPlugin

    /// <summary>
    /// Library DLL plugin file path
    /// </summary>
    internal string _CURRENT_DLL { get { return Path.Combine(Path.GetDirectoryName(this.Assembly.Location), "r.dll"); } }

    /// <summary>
    /// HASP Driver install path
    /// </summary>
    internal string _CURRENT_HASP_DRIVERS { get { return Path.Combine(Path.GetDirectoryName(this.Assembly.Location), "haspdinst.exe"); } }

    /// <summary>
    /// HASP DLL install path
    /// </summary>
    internal string _CURRENT_HASP_DLLS { get { return Path.Combine(Path.GetDirectoryName(this.Assembly.Location), "Dll4HaspInstaller.msi"); } }

    /// <summary>
    /// Download page URL
    /// </summary>
    internal string _CURRENT_URL
    {
      get
      {
        // A stored DownloadUrl setting overrides the built-in default; the connection checks, the
        // feature list and the notice request all read the URL through this property.
        return Settings.GetString("DownloadUrl", @"https://updates.example/download");
      }
    }

    /// <summary>
    /// Remote version
    /// </summary>
    internal string _REMOTE_VERSION { get; private set; }

    /// <summary>
    /// Singleton
    /// </summary>
    public static BelvaDorPlugIn Instance { get; private set; }

    /// <summary>
    /// Loading time during Rhino Startup.
    /// </summary>
    public override Rhino.PlugIns.PlugInLoadTime LoadTime => Rhino.PlugIns.PlugInLoadTime.AtStartup;

    protected override Rhino.PlugIns.LoadReturnCode OnLoad(ref string errorMessage)
    {
      // Work is deferred to the first Idle event so the update dialogs appear only once Rhino is
      // running; OnIdle unsubscribes itself so it runs once per session.
      Rhino.RhinoApp.Idle += OnIdle;
      Rhino.RhinoApp.Closing += RhinoApp_Closing;

      // Change the folder to the installation path to solve all the assembly resolution problem
      Environment.CurrentDirectory = Path.GetDirectoryName(Instance.Assembly.Location);
      Rhino.RhinoApp.WriteLine("Norviren Plugin Installer Release " + this.Version);

      var path = Environment.CurrentDirectory;
      // The presence of Mono.Cecil.dll in the plug-in folder gates preloading of every DLL in that
      // folder; without it nothing is preloaded and only a message is written.
      if (File.Exists(Path.Combine(path, "Mono.Cecil.dll")))
      {
        foreach (var assemblyFile in Directory.GetFiles(path, "*.dll"))
        {
          // A DLL that fails to load is reported and skipped, so the remaining files are still
          // tried and OnLoad still reaches the base call.
          try
          {
            Assembly.LoadFrom(assemblyFile);
          }
          catch (Exception ex)
          {
            Rhino.RhinoApp.WriteLine($"Loading exception: {assemblyFile} -> {ex.Message}");
          }
        }
      }
      else
        Rhino.RhinoApp.WriteLine("Dlls not found");

      // The base result is returned unchanged; a non-empty error message is also shown in a
      // message box.
      var retCode = base.OnLoad(ref errorMessage);
      if (!string.IsNullOrEmpty(errorMessage))
        MessageBox.Show(errorMessage);

      return retCode;
    }

    private void RhinoApp_Closing(object sender, EventArgs e)
    {
      // RemoveRuis is set when an installation ends or by MIBERIO_ResetToolbars; the RUI files for
      // the running Rhino version are removed at this exit only.
      if (Settings.GetBool("RemoveRuis", false))
        Norviren.net.Installer.Helpers.InstHelper.RemoveRuiFiles(Rhino.RhinoApp.ExeVersion);

      // The flag is cleared and saved here so the removal is not repeated on the next exit.
      Settings.SetBool("RemoveRuis", false);
      SaveSettings();
    }
    private void OnIdle(object sender, EventArgs e)
    {
      // Idle fires repeatedly, so unsubscribing first limits this startup work to a single run.
      Rhino.RhinoApp.Idle -= this.OnIdle;

      Settings.GetBool("FirstInstall", true);
      // Setting RestartRequest here lets the end-status handler ask for a restart when an
      // installation started in this session completes.
      Settings.SetBool("RestartRequest", true);
      Settings.SetBool("FirstInstall", false);
      check(true);

      // License stuff
      Task.Run(licenseInfo);
    }

    /// <summary>
    /// Runs on a thread-pool thread, so it copies Rhino's language setting into that thread's
    /// culture before any form is built.
    /// </summary>
    private void licenseInfo()
    {
      var cul = new System.Globalization.CultureInfo(Rhino.ApplicationSettings.AppearanceSettings.LanguageIdentifier);
      Thread.CurrentThread.CurrentUICulture = cul;
      Thread.CurrentThread.CurrentCulture = cul;

      // Throttled to once a day: with no stored date (MinValue) it runs; otherwise only after at
      // least one full day. Example: last check at 10:00 yesterday and now 09:59 gives 0.999 days,
      // so it is skipped until 10:00.
      var lastInfoCheck = Settings.GetDate("licenseInfo", DateTime.MinValue);
      if (lastInfoCheck == DateTime.MinValue || (DateTime.Now - lastInfoCheck).TotalDays >= 1)
      {
        Norviren.net.Installer.Helpers.InstHelper.GetActiveFeatures(out string[] _nearExpiring, out string[] _expired);
        var active = Norviren.net.HASP.MIBERIOFeature.GetActiveFeatures(true);
        // The expiry form is only created when at least one feature is active; Init gets false
        // here, while NorvirenLicenseInfo passes true.
        if (active != null && active.Length > 0)
        {
          var m = new Forms.frmOnExpiring();
          m.Init(active, false);
        }
        // The date is stored whether or not a form was shown, so the next check waits another day
        // either way.
        Settings.SetDate("licenseInfo", DateTime.Now);
      }
    }

    private void check(bool showDialog)
    {
      // With no installation pending, updates are checked online and offered in a dialog; with one
      // pending, RunInstall starts directly with its dialog shown and its CheckUpdates argument
      // taken from showDialog.
      if (!Norviren.net.Installer.Helpers.InstHelper.InstallationOnGoing())
      {
        if (CheckUpdates(out List<int> features))
        {
          var dlgR = new Forms.frmUpdates() { TopMost = true }.ShowDialog();
          // Abort disables automatic updates persistently and returns early, which also skips the
          // RhinoScript step below.
          if (dlgR == DialogResult.Abort) // Disable Automatic Updates
          {
            Settings.SetBool("UpdatesDisabled", true);
            MessageBox.Show("Automatic updates are disabled.\r\nTo check the updates manually use the command \"MIBERIO_CheckUpdates\"", "Norviren.net", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
          }

          // Only Yes starts the installer; any other dialog result falls through to the script
          // step.
          if (dlgR == DialogResult.Yes)
            RunInstall(showDialog);
        }
      }
      else // Auto updates
        RunInstall(true, showDialog);

      // Install the script manager
      try
      {
        // The script is run only when RhinoScript is not enabled for this Rhino version; failures
        // are written to the command line and do not stop startup.
        if (!Norviren.net.Installer.Helpers.InstHelper.CheckRhinoScriptEnabled(Rhino.RhinoApp.ExeVersion))
          Rhino.RhinoApp.RunScript(Norviren.net.Installer.Helpers.InstHelper.RhinoScriptInstall(Rhino.RhinoApp.ExeVersion), false);
      }
      catch(Exception ex) { Rhino.RhinoApp.WriteLine($"Installing Rhinoscript: {ex.Message}"); }
    }
    #endregion //RhinoPlugin

    #region Constructor
    public BelvaDorPlugIn()
    {
      Instance = this;
      AppDomain.CurrentDomain.SetupInformation.ApplicationBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    }

    #endregion //Constructor

    #region Methods

    /// <summary>
    /// Save the settings and close the current application instance
    /// </summary>
    public void CloseAndRestart()
    {
      // Loops while more than one Rhino instance is counted, recounting after each Retry. Example:
      // with 2 instances the user closes one and presses Retry, the count becomes 1 and the loop
      // ends; Cancel returns without saving or exiting.
      for(int i = Norviren.net.Installer.MIBERIOInstallHelper.CheckRhinoInstances(); i > 1; i = Norviren.net.Installer.MIBERIOInstallHelper.CheckRhinoInstances())
        if(MessageBox.Show("Please, close ALL the other Rhinoceros sessions to continue", "Norviren.net",
          MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
        {
          return;
        }
      // Settings are saved before Exit so values set during installation, such as RemoveRuis,
      // persist.
      SavePluginSettings(Id);
      Rhino.RhinoApp.Exit();
    }

    /// <summary>
    /// Run the installation routine
    /// </summary>
    /// <param name="showDialog"></param>
    /// <param name="CheckUpdates"></param>
    public void RunInstall(bool showDialog, bool CheckUpdates = true)
    {
      // Without the HASP DLL the installation state is marked done and nothing is installed; the
      // same call ends the manual path and the end-status handler.
      if (!Norviren.net.Installer.MIBERIOInstallHelper.Dll4HaspInstalled)
      {
        Norviren.net.Installer.Helpers.InstHelper.SetInstallationDone();
        Rhino.UI.Dialogs.ShowMessage("Missing Norviren.net libraries. Please reinstall the tool before to continue", "Smart3.net Libraries");
        return;
      }
      // Same instance-count loop as in CloseAndRestart; Cancel abandons the installation before
      // any handler is attached.
      for(int i = Norviren.net.Installer.MIBERIOInstallHelper.CheckRhinoInstances(); i>1 ; i = Norviren.net.Installer.MIBERIOInstallHelper.CheckRhinoInstances())
        if (MessageBox.Show("Please, close ALL the other Rhinoceros sessions to continue", "Norviren.net",
          MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Cancel) { return; }
      // IF Connection Lost - Manual install
      if (Norviren.net.Installer.MIBERIOInstallHelper.HasConnection(_CURRENT_URL))   // Normal install
      {
        // Both handlers are attached before the installer starts; they are detached in
        // InstallationExit, or in the end-status handler if it throws, so later runs do not add
        // duplicate subscriptions.
        Norviren.net.Installer.MIBERIOInstallHelper.InstallationEndStatus += MIBERIOInstallHelper_InstallationEndStatus;
        Norviren.net.Installer.MIBERIOInstallHelper.InstallationExit += MIBERIOInstallHelper_InstallationExit;
        Norviren.net.Installer.MIBERIOInstallHelper.DownloadPath = null; // force new downloads and then install
        Norviren.net.Installer.MIBERIOInstallHelper.StartInstaller(Assembly.GetAssembly(GetType()), Rhino.RhinoApp.ExeVersion, false, showDialog);
        // Inside this method CheckUpdates is the bool parameter, which hides the CheckUpdates
        // method; it is assigned only after StartInstaller returns.
        Norviren.net.Installer.MIBERIOInstallHelper.CheckUpdates = CheckUpdates;
      }
      else
      {
        var dlg = Rhino.UI.Dialogs.ShowMessage("Missing internet connection. Do you wish to perform manual installation?",
          "Norviren.net", Rhino.UI.ShowMessageButton.YesNo, Rhino.UI.ShowMessageIcon.Question);
        if (dlg == Rhino.UI.ShowMessageResult.Yes)
        {
          // The default folder is a subfolder of the user's Documents folder, created if missing
          // so the folder browser can open there.
          var dstFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Norviren.net");
          if (!Directory.Exists(dstFolder))
            Directory.CreateDirectory(dstFolder);
          FolderBrowserDialog dlgFolder = new FolderBrowserDialog()
          {
            SelectedPath = dstFolder,
            Description = "Select the folder containing the updates. "
          };
          if (dlgFolder.ShowDialog() == DialogResult.OK)
          {
            dstFolder = dlgFolder.SelectedPath;
            Settings.SetString("LastUpdateFolder", dstFolder);
            // Only zip files whose names start with F in the top folder are taken, matching the F
            // followed by id naming used for features in CheckUpdates.
            var _files = Directory.GetFiles(dstFolder, "F*.zip", SearchOption.TopDirectoryOnly);
            if(_files.Length > 0)
            {
              // HOT upgrade
              _files.Where(f => Norviren.net.Installer.MIBERIOInstallHelper.CheckName(f)).
                GroupBy(f => Norviren.net.Installer.MIBERIOInstallHelper.FeatureFile(f)).
                Select(f => new { Id = f.Key, Items = f.AsQueryable().ToList() }).ToList();
              // The installer form receives every matched file and is shown modeless.
              var frmInstall = new Forms.frmInstall(_files);
              frmInstall.Show();
            }
            else
              Rhino.UI.Dialogs.ShowMessage("No update files found.", "Norviren.net", Rhino.UI.ShowMessageButton.OK, Rhino.UI.ShowMessageIcon.Error);
          }
          // Reached after Yes whether or not a folder was chosen or files were found.
          Norviren.net.Installer.Helpers.InstHelper.SetInstallationDone();
        }

        // Manual install
        var sb = new System.Text.StringBuilder();
        // This command hint is shown on every offline path, including when the user answered No.
        sb.AppendLine("To run the updates use the following commands:\r\n");
        sb.AppendLine("- MIBERIO_ManualUpdates: Load manually all features for your software");
        sb.AppendLine("- MIBERIO_CheckUpdates: Check the updates online and install only the upgraded pluings");
        Rhino.UI.Dialogs.ShowMessage(sb.ToString(), "Norviren.net", Rhino.UI.ShowMessageButton.OK, Rhino.UI.ShowMessageIcon.Information);
      }
    }

    /// <summary>
    /// New Installer version available
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MIBERIOInstallHelper_InstallationExit(object sender, EventArgs e)
    {
      // Detaches both installer handlers so the next RunInstall starts with a fresh pair.
      Norviren.net.Installer.MIBERIOInstallHelper.InstallationEndStatus -= MIBERIOInstallHelper_InstallationEndStatus;
      Norviren.net.Installer.MIBERIOInstallHelper.InstallationExit -= MIBERIOInstallHelper_InstallationExit;
    }

    /// <summary>
    /// Restart prerequisites
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MIBERIOInstallHelper_InstallationEndStatus(object sender, EventArgs e)
    {
      try
      {
        // Marks the installation done and sets RemoveRuis so RhinoApp_Closing removes the RUI
        // files at the next exit.
        Norviren.net.Installer.Helpers.InstHelper.SetInstallationDone();
        Settings.SetBool("RemoveRuis", true);

        // The prompt appears only when RestartRequest is set; Yes closes the open SmartForm, if
        // any, and the installer window, then goes through CloseAndRestart, which can still be
        // cancelled while other Rhino instances are open.
        if (Settings.GetBool("RestartRequest", false) && MessageBox.Show("Rhinoceros needs to be restarted to apply the updates.\r\nDo you wish to close Rhino now?", "Norviren.net", MessageBoxButtons.YesNo) == DialogResult.Yes)
        {
          Forms.SmartForm.Instance?.Close();
          Norviren.net.Installer.MIBERIOInstallHelper.RunCloseInstallWindow(); // Legacy
          CloseAndRestart();
        }
      }
      catch
      {
        // Any exception detaches both handlers, so this run receives no further installer events.
        Norviren.net.Installer.MIBERIOInstallHelper.InstallationEndStatus -= MIBERIOInstallHelper_InstallationEndStatus;
        Norviren.net.Installer.MIBERIOInstallHelper.InstallationExit -= MIBERIOInstallHelper_InstallationExit;
      }
    }

    /// <summary>
    /// Check for updates
    /// </summary>
    /// <param name="features">List of the features to update</param>
    /// <returns>True => update required</returns>
    internal bool CheckUpdates(out List<int> features, bool ForceCheck = false, bool InstallEnvironment = false)
    {
      // id starts as an empty collection so the finally block has a value even if GetKeyFeatures
      // throws; after that call it may be null, which both the update check and the notice loop
      // test.
      var id = new Norviren.net.Installer.Helpers.MIBERIOInstallFeatureCollection();
      features = new List<int>();
      string validationMessage = null;
      try
      {
        id = Norviren.net.Installer.Helpers.InstHelper.GetKeyFeatures();
        // Checks run when no UpdatesDisabled value is stored, when it is false, or when ForceCheck
        // is set. Example: stored true with ForceCheck false makes both sides false, so the
        // disabled message is written.
        if (!Settings.TryGetBool("UpdatesDisabled", out bool disabled) || (!disabled || ForceCheck))
        {
          // Without a connection this returns false, but the finally block below still runs.
          if (!Norviren.net.Installer.MIBERIOInstallHelper.HasConnection(_CURRENT_URL))
            return false;
          Norviren.net.Installer.MIBERIOInstallHelper.SetPlugin(false);
          // InstallEnvironment lets the check continue without a Sentinel environment, but the
          // HASP DLL is still required.
          if (!Norviren.net.Installer.MIBERIOInstallHelper.SentinelEnvironment && !InstallEnvironment)
            // The Sentinel Environment is not valid, cannot continue updating
          { Rhino.RhinoApp.WriteLine("Missing Sentinel environment."); return false; }
          if (!Norviren.net.Installer.MIBERIOInstallHelper.Dll4HaspInstalled)
            // The HASP dll is not installed, cannot continue updating
          { Rhino.RhinoApp.WriteLine("HASP dll not correctly installed."); return false; }

          var isUpdate = false;
          if (Norviren.net.Installer.Helpers.InstHelper.CheckIsValidFeature(0, ref validationMessage) && id != null) // HASP Check1
          {
            // All the features available on the web site
            var _features = Norviren.net.Installer.MIBERIOInstallHelper.GetFeatures(_CURRENT_URL, Rhino.RhinoApp.ExeVersion);
            foreach (var ft in _features)
            {
              // Remote features are matched to key features by the letter F plus the numeric Id;
              // Id 12 matches F12. The list collects FeatureId, a separate property from that Id.
              string _f = $"F{ft.Id}";
              if (id.Contains(_f))
              {
                string current = Norviren.net.Installer.MIBERIOInstallHelper.CurrentLocalVersion(ft);
                // A feature is listed only when the remote version is greater than the local one.
                if (Norviren.net.Installer.Helpers.MIBERIOExtFeature.IsGreater(ft.Version, current))
                {
                  features.Add(ft.FeatureId);
                  Rhino.RhinoApp.WriteLine($"Feature {ft.Name} needs to be updated");
                  isUpdate = true;
                }
              }
            }
            // The loop does not stop at the first hit, so every outdated feature is listed and
            // logged before true is returned.
            return isUpdate;
          }
          Rhino.RhinoApp.WriteLine("HASP key not found or no features enabled");
          return false; // No valid key or features found
        }
        Rhino.RhinoApp.WriteLine("Norviren.net: Automatic updates are disabled. Check new deployments manually using MIBERIO_CheckUpdates command.");
        return false; // Updates disabled
      }
      finally
      {
        // Check for new notices to display
        var notices = Norviren.net.Installer.MIBERIOInstallHelper.GetNotices(_CURRENT_URL);
        // This runs on every exit path, including the early false returns and exceptions, and is
        // skipped when notices or id is null.
        if (notices != null && id != null)
        {
          foreach (var notice in notices)
          {
            var _f = $"F{notice.Feature}";
            if (id.Contains(_f))
            {
              string current = Norviren.net.Installer.MIBERIOInstallHelper.CurrentLocalNoticeVersion(notice.Feature);
              // A notice is shown only when its version equals the recorded local notice version
              // for that feature, and only when the form's HidePopUp is false.
              if (notice.Version == current)
              {
                var frm = new Forms.frmNotice(notice);
                frm.StartPosition = FormStartPosition.CenterScreen;
                frm.TopMost = true;
                if (!frm.HidePopUp)
                  frm.ShowDialog();
              }
            }
          }
        }
      }
    }
    #endregion // Methods
  }
}
