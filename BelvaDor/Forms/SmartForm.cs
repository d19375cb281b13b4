/*
 * Builds the updates window. At construction it asks the server at the plug-in's current URL for
 * the features of the running Rhino version, and lists each one with its installed and available
 * version. The buttons call the plug-in's RunInstall or open frmBrowser for the selected row.
 * Instance refers to this window until it closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Norviren.net.Installer;
using Norviren.net.Installer.Helpers;

namespace BelvaDor.Forms
{
  /// <summary>
  /// The NorvirenUpdates window: the server's features for this Rhino version, installed and
  /// available.
  /// </summary>
  public partial class SmartForm : Form
  {
    /// <summary>
    /// Stays empty when the server doesn't answer, so the list and whatsNew then have nothing to
    /// show.
    /// </summary>
    private List<MIBERIOExtFeature> _features = new List<MIBERIOExtFeature>();

    /// <summary>
    /// The open SmartForm, null when none.
    /// </summary>
    public static SmartForm Instance { get; private set; }

    public SmartForm()
    {
      InitializeComponent();
      var url = BelvaDorPlugIn.Instance._CURRENT_URL;
      if (MIBERIOInstallHelper.HasConnection(url))
        _features = MIBERIOInstallHelper.GetFeatures(url, Rhino.RhinoApp.ExeVersion);
      // A feature F12 at 2.1 with no version.txt shows as "F12    installed: none    available:
      // 2.1".
      foreach (var f in _features)
        list.Items.Add($"{f.Name}    installed: {MIBERIOInstallHelper.CurrentLocalVersion(f) ?? "none"}    available: {f.Version}");
      Instance = this;
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      // Cleared before the base call so Instance stops naming this window once it has closed.
      Instance = null;
      base.OnFormClosed(e);
    }

    private void install_Click(object sender, EventArgs e)
    {
      BelvaDorPlugIn.Instance.RunInstall(true);
    }

    private void whatsNew_Click(object sender, EventArgs e)
    {
      // Rows were added in _features order into an unsorted list, so the selected index is also
      // the feature's index; -1 means no row is selected.
      if (list.SelectedIndex >= 0)
        new frmBrowser(_features[list.SelectedIndex].Id).Show();
    }
  }
}
