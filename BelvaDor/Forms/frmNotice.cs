using System;
using System.Windows.Forms;
using Norviren.net.Installer.Helpers;

namespace BelvaDor.Forms
{
  /// <summary>
  /// Shows a notice of the download server; "Do not show again" hides it for that feature version.
  /// </summary>
  public partial class frmNotice : Form
  {
    private readonly string _key;

    public frmNotice(MIBERIONotice notice)
    {
      InitializeComponent();
      _key = $"HideNotice_F{notice.Feature}_{notice.Version}";
      text.Text = notice.Text;
    }

    /// <summary>
    /// The user ticked "Do not show again" for this notice before.
    /// </summary>
    public bool HidePopUp => BelvaDorPlugIn.Instance.Settings.GetBool(_key, false);

    private void hide_CheckedChanged(object sender, EventArgs e)
    {
      BelvaDorPlugIn.Instance.Settings.SetBool(_key, hide.Checked);
    }
  }
}
