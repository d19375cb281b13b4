using System;
using System.IO;
using System.Windows.Forms;
using Norviren.net.Installer;

namespace BelvaDor.Forms
{
  /// <summary>
  /// Manual install from a folder: installs the update files whose name follows the feature rule.
  /// </summary>
  public partial class frmInstall : Form
  {
    private readonly string[] _files;

    public frmInstall(string[] files)
    {
      InitializeComponent();
      _files = files;
      foreach (var f in files)
        list.Items.Add(Path.GetFileName(f));
    }

    /// <summary>
    /// Installs once the list is on screen; each line then says what became of its file.
    /// </summary>
    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      for (int i = 0; i < _files.Length; i++)
      {
        var name = Path.GetFileName(_files[i]);
        if (!MIBERIOInstallHelper.CheckName(_files[i]))
          list.Items[i] = $"{name}: refused, not a feature update";
        else
        {
          try
          {
            MIBERIOInstallHelper.InstallFeature(_files[i]);
            list.Items[i] = $"{name}: installed";
          }
          catch (Exception ex) { list.Items[i] = $"{name}: failed, {ex.Message}"; }
        }
        list.Refresh();
      }
    }
  }
}
